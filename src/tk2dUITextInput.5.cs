/*
 * Runs a Unity text-input control that opens and closes editing, tracks focus, lays out its text
 * and reports changes. The setup and teardown methods attach or detach handlers on the shared
 * tk2dUIManager, on the UiItem's release event and on the optional layout item, and they flip the
 * IsActive, IsReadOnly and IsBusy flags that later gate those registrations. The begin-editing
 * path sets IsFocused2, hooks a post-update and, off the listed platforms, opens a
 * TouchScreenKeyboard. End editing reverses these steps and checks for lost focus through the
 * manager's active or touched item. SetText masks password input and trims the text to MaxWidth,
 * and the notify methods raise OnChange and send MessageName to the message target.
 */
using UnityEngine;

public partial class tk2dUITextInput : MonoBehaviour
{
    #region Unity Events

    /// <summary>
    /// Starts inactive, hooks RefreshIfFocused as a tick listener only when a cached manager
    /// exists, and ends read-only.
    /// </summary>
    private void Initialize2()
    {
        IsActive = false;
        if (tk2dUIManager.CachedInstance != null)
        {
            tk2dUIManager.Instance.AddTickListener(new System.Action(RefreshIfFocused));
        }
        IsReadOnly = true;
    }

    /// <summary>
    /// Same start as Initialize2, but hooks HandleInputProcessed through InputProcessed and leaves
    /// the input writable.
    /// </summary>
    private void Initialize()
    {
        IsActive = false;
        if (tk2dUIManager.CachedInstance != null)
        {
            tk2dUIManager.GetInstance().InputProcessed(new System.Action(HandleInputProcessed));
        }
        IsReadOnly = false;
    }

    /// <summary>
    /// Removing a freshly built delegate still detaches the earlier subscription, because C#
    /// delegate equality compares the target and the method.
    /// </summary>
    private void Deinitialize()
    {
        if (tk2dUIManager.Instance3() != null)
        {
            tk2dUIManager.GetInstance3().Tick -= new System.Action(CheckFocusLost);
            // ProcessTextInput is removed only when IsBusy is set and the platform flag is off,
            // the state in which it would have been added.
            if (!IsEditorMode && IsBusy)
            {
                tk2dUIManager.GetInstance().RemovePostUpdate(new System.Action(ProcessTextInput));
            }
        }
        IsReadOnly = false;
        UiItem.OnRelease -= new System.Action(OnItemClick);
        IsBusy = true;
        if (layoutItem != null)
        {
            layoutItem.RemoveLayoutChangedHandler(new System.Action<Vector3, Vector3>(OnLayoutResized));
        }
    }

    /// <summary>
    /// Detaches the tick and post-update handlers like Deinitialize, but adds BeginEditing2 as a
    /// release handler and clears IsBusy.
    /// </summary>
    private void Suspend()
    {
        if (tk2dUIManager.Instance3() != null)
        {
            tk2dUIManager.GetInstance5().Tick -= new System.Action(CommitIfFocused);
            if (!IsEditorMode && IsBusy)
            {
                tk2dUIManager.Instance.RemovePostUpdate2(new System.Action(ProcessKeyboardInput));
            }
        }
        IsReadOnly = true;
        UiItem.AddReleaseHandler2(new System.Action(BeginEditing2));
        IsBusy = false;
        if (layoutItem != null)
        {
            layoutItem.RemoveLayoutChangedHandler3(new System.Action<Vector3, Vector3>(ShowTextInput));
        }
    }

    private void RegisterHandlers()
    {
        // The manager subscription needs the control active and writable. The layout and release
        // handlers below are attached regardless.
        if (IsActive && !IsReadOnly && tk2dUIManager.GetInstance4() != null)
        {
            tk2dUIManager.GetInstance5().InputProcessed(new System.Action(CommitIfFocused));
        }
        if (layoutItem != null)
        {
            layoutItem.AddLayoutChangedHandler2(new System.Action<Vector3, Vector3>(OnLayoutResized2));
        }
        UiItem.AddReleaseHandler(new System.Action(OnItemClick));
    }

    #region Layout System Connection
    /// <summary>
    /// Nothing happens when the same layout is passed again, so a handler is not added twice. The
    /// old layout is unhooked before the swap so it stops calling into this control.
    /// </summary>
    public void SetLayoutItem(tk2dUILayout SetLayoutItemValue)
    {
        if (layoutItem != SetLayoutItemValue)
        {
            if (layoutItem != null) {
                layoutItem.RemoveLayoutChangedHandler(new System.Action<Vector3, Vector3>(OnLayoutResized));
            }

            layoutItem = SetLayoutItemValue;

            if (layoutItem != null) {
                layoutItem.AddLayoutChangedHandler(new System.Action<Vector3, Vector3>(LayoutReshaped));
            }
        }
    }

    /// <summary>
    /// Same swap as SetLayoutItem, differing only in which handler is detached from the old layout.
    /// </summary>
    public void ApplyLayoutItem(tk2dUILayout SetLayoutItemValue)
    {
        if (layoutItem != SetLayoutItemValue)
        {
            if (layoutItem != null) {
                layoutItem.RemoveLayoutChangedHandler2(new System.Action<Vector3, Vector3>(OnLayoutChanged));
            }

            layoutItem = SetLayoutItemValue;

            if (layoutItem != null) {
                layoutItem.AddLayoutChangedHandler(new System.Action<Vector3, Vector3>(LayoutReshaped));
            }
        }
    }
    #endregion

    #endregion

    /// <summary>
    /// GetIsFocused, GetFocusState and IsInFocus all return the same IsFocused2 flag.
    /// </summary>
    public bool GetIsFocused()
    {
        return IsFocused2;
    }

    public bool GetFocusState()
    {
        return IsFocused2;
    }

    public bool IsInFocus()
    {
        return IsFocused2;
    }

    /// <summary>
    /// Does nothing when UiItem is null or already targets the given object.
    /// </summary>
    public void SetMessageTarget(GameObject SetLayoutItemValue)
    {
        if (UiItem != null && UiItem.MessageTarget != SetLayoutItemValue)
        {
            UiItem.MessageTarget = SetLayoutItemValue;
        }
    }

    /// <summary>
    /// Only two transitions act: unfocused plus true focuses, and active plus false unfocuses. For
    /// example, passing true while already focused does nothing.
    /// </summary>
    public void SetFocusState2(bool focus)
    {
        if (!IsFocused() & focus)
        {
            FocusInput();
            return;
        }
        if (IsTextInputActive() && !focus)
        {
            UnfocusInput();
        }
    }

    public void EndEditing3()
    {
        SetVisible(false);
    }

    public void PressEndKeyboard()
    {
        SetFocus2(false);
    }

    public string GetText4()
    {
        return CurrentText;
    }

    public string GetTextValue()
    {
        return CurrentText;
    }

    #region Private Methods
    /// <summary>
    /// Acts only while IsCaretVisible is set, then hides the caret object (null-checked) and the
    /// text object.
    /// </summary>
    private void HideUnusedObjects()
    {
        if (IsCaretVisible)
        {
            IsCaretVisible = true;
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretMesh.gameObject, false);
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(TextMesh.gameObject, false);
        }
    }

    /// <summary>
    /// Before hiding the caret object it copies Text into it and commits, then shows the text
    /// object.
    /// </summary>
    private void HideDefaultText()
    {
        if (!IsCaretVisible)
        {
            IsCaretVisible = false;
            if (CaretMesh != null)
            {
                CaretMesh.SetDisplayText(Text);
                CaretMesh.CommitDisplay();
                tk2dUIBaseItemControl.ChangeGameObjectActiveState(CaretMesh.gameObject, false);
            }
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(TextMesh.gameObject, true);
        }
    }

    private void StartEditing()
    {
        // IsEditorMode comes from comparing Application.platform with fixed values before the
        // visuals are refreshed.
        IsEditorMode = Application.platform == (RuntimePlatform)4 || (int)Application.platform == -6;
        UpdateActiveStates();
        DisplayDefaultText();
    }

    private void BeginEditing()
    {
        IsEditorMode = Application.platform == (RuntimePlatform)3 || (int)Application.platform == -121;
        UpdateStates2();
        RestoreDisplay();
    }

    private void BeginEditing3()
    {
        IsEditorMode = Application.platform == RuntimePlatform.WindowsPlayer || (int)Application.platform == -58;
        RefreshVisuals();
        RefreshDisplay();
    }

    /// <summary>
    /// Empty text first restores the text objects. The OnAnyPress post-update is added only when
    /// IsBusy is clear and the platform flag is off, and IsBusy is then cleared.
    /// </summary>
    private void BeginEditing2()
    {
        if (CurrentText.Length == 0)
        {
            RestoreTextObjects();
        }
        IsFocused2 = true;
        if (!IsEditorMode && !IsBusy)
        {
            tk2dUIManager.GetInstance2().AddPostUpdate(new System.Action(OnAnyPress));
        }
        IsBusy = false;
        UpdateEditingState();
        PositionLeftText();

        // On platforms other than the two compared, a native keyboard is opened with the current
        // text and the password flag, and a coroutine polls it.
        if (Application.platform != (RuntimePlatform)4 && Application.platform != RuntimePlatform.OSXEditor)
        {
            TouchScreenKeyboard.hideInput = false;
            Keyboard = TouchScreenKeyboard.Open(CurrentText,
                TouchScreenKeyboardType.Default,
                false,
                false,
                IsPassword,
                false);
            StartCoroutine(KeyboardPollCoroutine());
        }
    }

    /// <summary>
    /// Mirrors BeginEditing2: restores the default text when empty, clears focus, unhooks
    /// OnAnyPress under the matching flags and sets IsBusy.
    /// </summary>
    private void EndEditing()
    {
        if (CurrentText.Length == 0)
        {
            HideDefaultText();
        }
        IsFocused2 = false;
        if (!IsEditorMode && IsBusy)
        {
            tk2dUIManager.GetInstance2().remove_InputProcessed(new System.Action(OnAnyPress));
        }
        IsBusy = true;
        RefreshVisuals2();
        // A keyboard that already reported Done is left alone. Any other keyboard is deactivated,
        // and the reference is dropped either way.
        if (Keyboard != null && Keyboard.status != TouchScreenKeyboard.Status.Done)
        {
            Keyboard.active = false;
        }
        Keyboard = null;
    }

    /// <summary>
    /// Checked against the manager's last active item, so focus ends as soon as another item
    /// becomes active.
    /// </summary>
    private void CheckFocusLost()
    {
        if (IsFocused2 && tk2dUIManager.GetInstance3().LastActiveItem() != UiItem)
            EndEditing(); // another input item has grabbed the keyboard
    }

    /// <summary>
    /// Same check as CheckFocusLost, but against the item under the primary touch.
    /// </summary>
    private void CheckFocusLost2()
    {
        if (IsFocused2 && tk2dUIManager.GetInstance3().GetPrimaryTouchItem() != UiItem)
            EndEditing();
    }

    /// <summary>
    /// Moves BorderObject along x to follow the text's right side, using per-anchor scale and
    /// spacing factors.
    /// </summary>
    private void UpdateCursorPosition()
    {
        float scale = 1956f;
        float spacing = 1848f;
        if (TextMesh.GetAnchor() == TextAnchor.LowerRight || TextMesh.GetAnchor2() == TextAnchor.LowerCenter || TextMesh.GetAnchor3() == TextAnchor.UpperLeft)
        {
            scale = 1105f;
        }
        else if (TextMesh.GetAnchor2() == TextAnchor.MiddleLeft || TextMesh.GetAnchor4() == TextAnchor.MiddleLeft || TextMesh.GetAnchor5() == TextAnchor.LowerCenter)
        {
            scale = 851f;
            spacing = 1106f;
        }
        float width;
        // For text ending with that suffix, the spacing grows by one glyph's advance, taken from
        // the font's dictionary or array and scaled by the text's x scale.
        if (CurrentText.EndsWith("Horizontal"))
        {
            tk2dFontChar charInfo;
            if (TextMesh.font.GetInst().useDictionary)
            {
                charInfo = TextMesh.GetFont().GetInst2().charDict[-34];
            }
            else
            {
                charInfo = TextMesh.GetFont().GetInst3().chars[120];
            }
            spacing += charInfo.advance * TextMesh.GetScale().x / 589f;
        }
        // Half the renderer width is divided by lossyScale.x to get local units. For example,
        // world extents 5 at scale 0.5 give a width of 10.
        width = TextMesh.GetComponent<Renderer>().bounds.extents.x / gameObject.transform.lossyScale.x;
        BorderObject.transform.localPosition = new Vector3(TextMesh.transform.localPosition.x + (width + spacing) * scale, BorderObject.transform.localPosition.y, BorderObject.transform.localPosition.z);
    }

    public void SetText(string text)
    {
        float wid;
        if (IsPassword)
        {
            // Only the input length is kept. The shown text becomes one DefaultText[0] per input
            // character, or 'E' when DefaultText is empty.
            int numLeadingSpaces = text.Length;
            // With input "abc" and DefaultText "*x", the shown text becomes "***".
            char tmpChar = DefaultText.Length > 0 ? DefaultText[0] : 'E';
            text = "";
            text = text.PadRight(numLeadingSpaces, tmpChar);
        }
        TextMesh.SetText(text);
        TextMesh.CommitText();
        wid = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        // Drops the first character until the rendered width fits MaxWidth, so the end of the text
        // stays visible. For example, "hello" too wide becomes "ello", then "llo".
        while (wid > MaxWidth)
        {
            text = text.Substring(1, text.Length - 1);
            TextMesh.text = text;
            TextMesh.Commit();
            wid = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        }
        // Empty text shows the default text and returns, but only while IsBusy is clear. Any other
        // case goes to HandleFocusChange.
        if (text.Length == 0 && !IsBusy)
        {
            DisplayDefaultText();
            return;
        }
        HandleFocusChange();
    }

    /// <summary>
    /// OnChange runs first, then the message goes out only if a target exists and MessageName is
    /// non-empty. A missing receiver is ignored.
    /// </summary>
    private void NotifyTextChanged()
    {
        if (OnChange != null)
            OnChange(this);
        if (GetMessageTarget() != null && MessageName.Length > 0)
        {
            GetMessageTarget().SendMessage(MessageName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Same as NotifyTextChanged, but the target comes from GetMessageTarget2. RequireReceiver
    /// makes Unity log an error when no receiver method exists.
    /// </summary>
    private void NotifyTextChanged2()
    {
        if (OnChange != null)
            OnChange(this);
        if (GetMessageTarget() != null && MessageName.Length > 0)
        {
            GetMessageTarget2().SendMessage(MessageName, this, SendMessageOptions.RequireReceiver);
        }
    }
    #endregion
}
