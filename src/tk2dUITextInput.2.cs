/*
 * A partial class for a text input field. Its public methods turn focus requests into beginning
 * editing or losing focus, and one method moves a reshape handler from one layout to another.
 * Private methods enter the edit state, switch the caret and border objects on the focus flag, and
 * place the border object after the rendered text. They also write text into a text mesh, masking
 * it for passwords and trimming it until its width fits MaxWidth. The handler methods hook or
 * unhook manager callbacks, change the UI item's click handler, and set IsReadOnly and IsBusy.
 */
using UnityEngine;
using System;

public partial class tk2dUITextInput : MonoBehaviour
{
    #region Public Methods
    /// <summary>
    /// Sets the focus.
    /// </summary>
    public void SetFocus()
    {
        SetFocus(true);
    }

    /// <summary>
    /// Gets or sets the message target of the UIItem associated with this text input field
    /// </summary>
    public GameObject messageTarget
    {
        get
        {
            // Returns null when there is no UiItem instead of dereferencing it.
            if (UiItem != null)
            {
                return UiItem.MessageTarget;
            }
            return null;
        }
        set
        {
            // Skips the assignment when there is no UiItem or when the target already holds this
            // value.
            if (UiItem != null && UiItem.MessageTarget != value)
            {
                UiItem.MessageTarget = value;
            }
        }
    }

    /// <summary>
    /// Gives focus to this text field.
    /// </summary>
    public void ShowInput2()
    {
        // Passes true, so editing begins only if text input is not already active.
        SetFocusState(true);
    }

    /// <summary>
    /// Swaps the layout item, moving the reshape handler to the new one.
    /// </summary>
    public void SetLayoutItem3(tk2dUILayout value)
    {
        // Only acts on a different value: it detaches a handler from the old layout before
        // replacing it, and a null value just leaves no layout attached.
        if (layoutItem != value)
        {
            if (layoutItem != null)
            {
                layoutItem.RemoveReshapeHandler(new Action<Vector3, Vector3>(OnLayoutResized));
            }
            layoutItem = value;
            if (layoutItem != null)
            {
                layoutItem.AddReshapeHandler(new Action<Vector3, Vector3>(OnLayoutBoundsChanged));
            }
        }
    }

    public void SetFocusState(bool focus)
    {
        bool expected = true;
        // Focusing while not focused begins editing. Unfocusing while focused loses focus. Any
        // other combination does nothing.
        if (IsTextInputActive() != expected && focus)
        {
            BeginEdit();
            return;
        }
        if (HasFocus && !focus)
        {
            LoseFocus();
        }
    }

    /// <summary>
    /// Mirrors SetFocusState, keyed on GetIsFocused and IsInputShown: true while unfocused calls
    /// ShowKeyboard2 and returns, false while input is shown calls ShowInput, and other
    /// combinations do nothing.
    /// </summary>
    public void ApplyFocus(bool focus)
    {
        bool expected = true;
        if (GetIsFocused() != expected && focus)
        {
            ShowKeyboard2();
            return;
        }
        if (IsInputShown() && !focus)
        {
            ShowInput();
        }
    }
    #endregion

    #region Text Input Handling Methods
    /// <summary>
    /// Gains focus and opens the native keyboard where the platform has one.
    /// </summary>
    private void BeginEdit2()
    {
        // Empty text calls HideKeyboard before any flags change.
        if (CurrentText.Length == 0)
        {
            HideKeyboard();
        }
        // In RefreshVisuals2 a false flag activates CaretObject and deactivates ActiveObject and
        // BorderObject.
        IsFocused2 = false;
        // The callback is registered only outside editor mode and only while not busy; setting
        // IsBusy just after stops a second call from registering it again.
        if (!IsEditorMode && !IsBusy)
        {
            tk2dUIManager.Instance__NoCreate.RegisterInputCallback(new Action(OnInputTick));
        }
        IsBusy = true;
        RefreshVisuals();
        AlignCursorLeft();

        // Opens the touch keyboard on every platform except the Windows player and the macOS
        // editor, with secure entry set from IsPassword; WatchKeyboard starts only after the
        // keyboard exists.
        if (Application.platform != RuntimePlatform.WindowsPlayer &&
            Application.platform != RuntimePlatform.OSXEditor)
        {
            TouchScreenKeyboard.hideInput = true;
            Keyboard = TouchScreenKeyboard.Open(CurrentText, TouchScreenKeyboardType.Default, true, false,
                                                IsPassword, false);
            StartCoroutine(WatchKeyboard());
        }
    }

    /// <summary>
    /// Shows the caret and border objects according to the focus state.
    /// </summary>
    private void RefreshVisuals2()
    {
        // BorderObject uses the variant without a null check, so it must be assigned.
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretObject, !IsFocused2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(ActiveObject, IsFocused2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveState(BorderObject, IsFocused2);
    }

    /// <summary>
    /// Places the cursor object behind the displayed text, depending on the text anchor.
    /// </summary>
    private void UpdateCursorPosition2()
    {
        // Default multiplier and offset; the anchor check replaces the multiplier for the listed
        // anchors.
        float multiplier = 234f;
        float offset = 199f;
        if (TextMesh.anchor == TextAnchor.LowerLeft || TextMesh.anchor == TextAnchor.UpperCenter || TextMesh.anchor == TextAnchor.UpperLeft)
        {
            multiplier = 730f;
        }
        else if (TextMesh.anchor == TextAnchor.UpperCenter || TextMesh.anchor == TextAnchor.UpperLeft || TextMesh.anchor == TextAnchor.LowerLeft)
        {
            multiplier = 1359f;
            offset = 1551f;
        }
        float halfWidth;
        if (CurrentText.EndsWith(""))
        {
            tk2dFontChar fontChar;
            if (TextMesh.font.inst.useDictionary)
            {
                fontChar = TextMesh.font.inst.charDict[-122];
            }
            else
            {
                fontChar = TextMesh.font.inst.chars[-56];
            }
            // Adds the character's advance, scaled by the mesh x scale and divided by a constant,
            // to the offset.
            offset += fontChar.advance * TextMesh.scale.x / 346f;
        }
        // Dividing the world extent by this object's lossy x scale gives a local half width; for
        // example, halfWidth 10 with the defaults moves the border by (10 + 199) * 234 = 48906
        // from the text x, and y and z stay unchanged.
        halfWidth = TextMesh.GetComponent<Renderer>().bounds.extents.x / gameObject.transform.lossyScale.x;
        BorderObject.transform.localPosition = new Vector3(TextMesh.transform.localPosition.x + (halfWidth + offset) * multiplier, BorderObject.transform.localPosition.y, BorderObject.transform.localPosition.z);
    }

    /// <summary>
    /// Writes the text into the text mesh, cutting characters off the end until it fits the maximum width.
    /// </summary>
    private void SetDisplayText(string value)
    {
        float width;
        if (IsPassword)
        {
            // Each character is replaced by DefaultText's first character, or by the code fallback
            // when DefaultText is empty; for example, "abc" with DefaultText "*" becomes "***".
            int length = value.Length;
            int code = DefaultText.Length < 1 ? -50 : DefaultText[0];
            char maskChar = (char)code;
            value = "";
            value = value.PadRight(length, maskChar);
        }
        // Commit rebuilds the mesh so the renderer bounds reflect the new text before it is
        // measured.
        TextMesh.text = value;
        TextMesh.Commit();
        width = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        // Removes one character from the end per pass, committing and remeasuring each time, until
        // the width fits or nothing is left.
        while (width > MaxWidth && value.Length > 0)
        {
            value = value.Substring(0, value.Length - 1);
            TextMesh.text = value;
            TextMesh.Commit();
            width = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        }
        // An empty result while not busy shows the default text; otherwise HandleDisabled runs.
        if (value.Length == 0 && !IsBusy)
        {
            ShowDefaultText();
            return;
        }
        HandleDisabled();
    }

    /// <summary>
    /// Writes the text into the text mesh, cutting characters off the start until it fits the maximum width.
    /// </summary>
    private void SetTrimmedDisplayText(string value)
    {
        float width;
        if (IsPassword)
        {
            int length = value.Length;
            // Same masking as SetDisplayText, with 'U' as the fallback character.
            char maskChar = DefaultText.Length > 0 ? DefaultText[0] : 'U';
            value = "";
            value = value.PadRight(length, maskChar);
        }
        TextMesh.text = value;
        TextMesh.Commit();
        width = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        // Trims from the start so the end of the text stays visible; for example, "hello" two
        // characters too wide becomes "llo".
        while (width > MaxWidth && value.Length > 0)
        {
            value = value.Substring(1, value.Length - 1);
            TextMesh.text = value;
            TextMesh.Commit();
            width = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        }
        // An empty result while not busy calls RestoreDisplay; otherwise the text label is shown.
        if (value.Length == 0 && !IsBusy)
        {
            RestoreDisplay();
            return;
        }
        ShowTextLabel();
    }
    #endregion

    #region Update Loops
    /// <summary>
    /// Each call returns a new enumerator with Owner set to this component.
    /// </summary>
    private System.Collections.IEnumerator KeyboardPollCoroutine()
    {
        return new ActivationCoroutine(0) { Owner = this };
    }

    private System.Collections.IEnumerator KeyboardWaitCoroutine()
    {
        return new ActivationCoroutine(0) { Owner = this };
    }
    #endregion

    #region Handler Registration
    private void UnsubscribeFromManager2()
    {
        // Unsubscribes only when the manager instance exists; the PostUpdate removal runs only
        // outside editor mode while IsBusy is still set, since it is cleared below.
        if (tk2dUIManager.GetInstance3() != null)
        {
            tk2dUIManager.Instance__NoCreate.Tick -= new Action(OnManagerTick);
            if (!IsEditorMode && IsBusy)
            {
                tk2dUIManager.Instance__NoCreate.PostUpdate -= new Action(ReadInputText);
            }
        }
        IsReadOnly = false;
        // Clicking now routes to BeginEditing2, with read-only and busy both cleared.
        UiItem.SetClickHandler(new Action(BeginEditing2));
        IsBusy = false;
        if (layoutItem != null)
        {
            layoutItem.RemoveReshapeListener(new Action<Vector3, Vector3>(OnLayoutReshaped));
        }
    }

    /// <summary>
    /// Counterpart to UnsubscribeFromManager2: it removes manager callbacks under the same guards,
    /// then sets IsReadOnly and IsBusy, routes clicks to ShowKeyboard2 and adds a layout listener.
    /// </summary>
    private void ReattachHandlers()
    {
        if (tk2dUIManager.GetInstance3() != null)
        {
            tk2dUIManager.Instance__NoCreate.Tick -= new Action(CheckFocusLost);
            if (!IsEditorMode && IsBusy)
            {
                tk2dUIManager.GetInstance2().PostUpdate -= new Action(PollInput);
            }
        }
        IsReadOnly = true;
        UiItem.SetClickHandler(new Action(ShowKeyboard2));
        IsBusy = true;
        if (layoutItem != null)
        {
            layoutItem.AddReshapeListener(new Action<Vector3, Vector3>(OnLayoutChanged));
        }
    }

    private void DisableFocusHandlers()
    {
        // IsActive is set before the manager check, so it changes even when no manager instance
        // exists.
        IsActive = true;
        if (tk2dUIManager.Instance__NoCreate != null)
        {
            tk2dUIManager.GetInstance2().InputProcessed(new Action(CheckFocusLost));
        }
        IsReadOnly = false;
    }
    #endregion
}
