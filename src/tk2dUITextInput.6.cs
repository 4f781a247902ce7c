/*
 * A text input control's editing behavior. Typed characters or native keyboard text go into
 * CurrentText, and FitTextToWidth draws that text into TextMesh, cutting it to fit MaxWidth.
 * BeginEditing and ShowKeyboard2 set IsBusy and register an input callback with the UI manager. On
 * some platforms they also open a TouchScreenKeyboard and start a coroutine that polls it.
 * IsFocused2 drives which caret, active and border objects are shown, and layoutItem is the layout
 * whose reshape events change MaxWidth and reapply the text.
 */
using System;
using UnityEngine;

public partial class tk2dUITextInput : MonoBehaviour
{
    /// <summary>
    /// While the text is wider than MaxWidth, drops its first character and measures again, so the
    /// end of the text stays visible. An empty result outside editing shows the default text
    /// instead.
    /// </summary>
    private void FitTextToWidth(string str)
    {
        // Masking keeps only the length. For example, "abc" with DefaultText "x" becomes "xxx",
        // and an empty DefaultText pads with 'f'. The masked string is what gets measured and
        // trimmed.
        if (IsPassword)
        {
            int numOfChar = str.Length;
            char padChar = DefaultText.Length > 0 ? DefaultText[0] : 'f';
            str = "";
            str = str.PadRight(numOfChar, padChar);
        }

        TextMesh.text = str;
        TextMesh.ForceBuild();

        // Dividing the world bounds width by the world x scale gives local units. For example,
        // bounds 4 with lossyScale.x 2 gives 2, so scaling the object does not change the
        // comparison with MaxWidth.
        float textWidth = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;

        while (textWidth > MaxWidth)
        {
            // Removes one leading character per pass, and Commit rebuilds the mesh before each new
            // measurement.
            str = str.Substring(1, str.Length - 1);

            TextMesh.text = str;
            TextMesh.Commit();
            textWidth = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        }

        // IsBusy marks an edit in progress, so an empty field keeps showing nothing while the user
        // is typing.
        if (str.Length == 0 && !IsBusy)
        {
            ShowDefaultText();
            return;
        }
        else
        {
            HandleEnabled();
        }
    }
    
    private void BeginEditing()
    {
        if (CurrentText.Length == 0)
        {
            HandleEnabled();
        }
        
        IsFocused2 = false;
        // Checking IsBusy before it is set keeps the callback from being added twice when editing
        // starts again.
        if (!IsEditorMode && !IsBusy)
            tk2dUIManager.GetInstance2().AddUpdateCallback(ProcessKeyboardInput);
        IsBusy = true;
        UpdateGameObjectStates();
        PositionLeftText();
        
        if (Application.platform != (RuntimePlatform)5 && Application.platform != RuntimePlatform.OSXEditor)
        {
            TouchScreenKeyboard.hideInput = true;
            // The keyboard opens with CurrentText, so native edits continue from the current
            // value. The coroutine started next follows the keyboard.
            Keyboard = TouchScreenKeyboard.Open(CurrentText, TouchScreenKeyboardType.Default, true, true, IsPassword, true);
            StartCoroutine(KeyboardPollCoroutine());
        }
    }
    
    public tk2dUILayout GetLayoutItem()
    {
        return layoutItem;
    }
    
    public void SetHoverObject(GameObject value)
    {
        // Assigns only when the target actually changes.
        if (UiItem != null && UiItem.MessageTarget != value)
        {
            UiItem.MessageTarget = value;
        }
    }
    
    private void RefreshActiveStates()
    {
        bool s = true;
        // Caret, active and border objects all follow IsFocused2. Comparing with s gives the same
        // value as IsFocused2 itself.
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretObject, IsFocused2 == s);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(ActiveObject, IsFocused2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveState(BorderObject, IsFocused2);
    }
    
    private void OnLayoutResized2(Vector3 dMin, Vector3 dMax)
    {
        // Grows MaxWidth by the change in x extent. For example, dMin.x -1 and dMax.x 2 add 3. The
        // saved text is then passed to ApplyText.
        MaxWidth += dMax.x - dMin.x;
        string name = CurrentText;
        CurrentText = "{0}_{1}_{2}";
        ApplyText(name);
    }
    
    public void SetLayoutItem2(tk2dUILayout value)
    {
        // Passing the same layout does nothing, and a null value clears the reference without
        // subscribing.
        if (layoutItem != value)
        {
            if (layoutItem != null)
            {
                layoutItem.OnReshape -= OnLayoutResized2;
            }

            layoutItem = value;
            if (layoutItem != null)
            {
                layoutItem.OnReshape += OnLayoutResized;
            }
        }
    }
    
    public void SetText2(string text)
    {
        if (CurrentText != text)
        {
            CurrentText = text;
            // Keeps the start of overlong text. For example, "hello" with MaxLength 3 becomes
            // "hel". Equal text skips formatting entirely.
            if (CurrentText.Length > MaxLength)
            {
                CurrentText = CurrentText.Substring(0, MaxLength);
            }

            FormatText(CurrentText);

            // The cursor is realigned only while the field is focused.
            if (IsFocused2)
            {
                AlignCursorLeft();
            }
        }
    }
    
    private void OnHeroResized(Vector3 dMin, Vector3 dMax)
    {
        MaxWidth += dMax.x - dMin.x;
        string name = CurrentText;
        CurrentText = "hero";
        ApplyText(name);
    }
    
    private void RefreshActiveStates2()
    {
        bool s = true;
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretObject, IsFocused2 == s);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(ActiveObject, IsFocused2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveState(BorderObject, IsFocused2);
    }
    
    public tk2dUILayout GetLayoutRef()
    {
        return layoutItem;
    }
    
    public bool IsFocused()
    {
        return IsFocused2;
    }
    
    private void ShowKeyboard2()
    {
        if (CurrentText.Length == 0)
        {
            HandleDisabled();
        }
        IsFocused2 = false;
        if (!IsEditorMode && !IsBusy)
        {
            tk2dUIManager.Instance.AddTouchCallback(ProcessKeyboardInput);
        }

        IsBusy = true;
        UpdateGameObjectStates2();
        PositionRightText();
        // Unlike BeginEditing, this path opens an ASCII keyboard with its input field shown.
        if (Application.platform != (RuntimePlatform)3 && Application.platform != RuntimePlatform.OSXEditor)
        {
            TouchScreenKeyboard.hideInput = false;
            Keyboard = TouchScreenKeyboard.Open(CurrentText, TouchScreenKeyboardType.ASCIICapable, false, false, IsPassword, false);
            StartCoroutine(KeyboardPollCoroutine2());
        }
    }
    
    private void ShowTextLabel()
    {
        // Runs only when the caret is already visible, and then shows the caret and text objects.
        if (IsCaretVisible)
        {
            IsCaretVisible = true;
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretMesh.gameObject, true);
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(TextMesh.gameObject, true);
        }
    }
    
    private void ReadTypedInput()
    {
        bool changed = false;
        string newText = CurrentText;
        string newInputManagerDisplayName = Input.inputString;
        {
            char c;
            // Handles Input.inputString in order. Backspace shortens the text, and newline,
            // carriage return and control codes 25 and 3 are ignored. Every other character is
            // appended.
            for (int i = 0; i < newInputManagerDisplayName.Length; i++)
            {
                c = newInputManagerDisplayName[i];
                if (c == '\b')
                {
                    if (CurrentText.Length != 0)
                    {
                        newText = CurrentText.Substring(0, CurrentText.Length - 1);
                        changed = true;
                    }
                }
                else if (c == '\n' || c == '\r' || c == 25 || c == 3)
                {
                }
                else
                {
                    newText += c.ToString();
                    changed = true;
                }
            }
        }
        newInputManagerDisplayName = Keyboard.text;
        // When the native keyboard's text differs from CurrentText, it replaces everything
        // gathered from the typed characters.
        if (!newInputManagerDisplayName.Equals(CurrentText))
        {
            newText = newInputManagerDisplayName;
            changed = true;
        }
        // Listeners are notified at most once per call, and only after the text has been set.
        if (changed)
        {
            set_Text(newText);
            NotifyListeners();
        }
    }
    
    public void SetLayoutTarget(tk2dUILayout value)
    {
        if (layoutItem != value)
        {
            if (layoutItem != null)
            {
                layoutItem.OnReshape -= OnLayoutBoundsChanged;
            }

            layoutItem = value;
            if (layoutItem != null)
            {
                layoutItem.OnReshape += OnLayoutReshaped;
            }
        }
    }
    
    private void RefreshIdleState2()
    {
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretObject, !IsFocused2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(ActiveObject, IsFocused2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveState(BorderObject, IsFocused2);
    }
    
    private void CheckFocusLost()
    {
        // Focus counts as lost when the manager reports a pressed item other than this control's
        // UiItem.
        if (IsFocused2 && tk2dUIManager.GetManager().GetPressedItem() != UiItem)
        {
            ShowInput();
        }
    }
    
    public tk2dUILayout GetLayoutSource()
    {
        return layoutItem;
    }
    
    public void SetFocus(bool focus)
    {
        bool s = true;
        // Starts input only when focus is requested and the control is not already focused. It
        // ends input only when input is active and unfocus is requested, and otherwise does
        // nothing.
        if (GetFocusState() != s && focus)
        {
            BeginTextInput();
            return;
        }

        if (IsTextInputActive() && !focus)
        {
            EndTextInput();
        }
    }
    
    private void UnsubscribeEvents()
    {
        // The manager is accessed only if its cached instance exists. The PostUpdate handler is
        // removed only in the state where polling would have been registered: not in editor mode
        // and busy.
        if (tk2dUIManager.CachedInstance != null)
        {
            tk2dUIManager.GetManager().Tick -= OnManagerTick;
            if (!IsEditorMode && IsBusy)
            {
                tk2dUIManager.GetInstance2().PostUpdate -= PollInput;
            }
        }
        IsReadOnly = true;
        UiItem.RemoveClickHandler(BeginEdit2);
        IsBusy = true;
        // A null layout has no handler to detach.
        if (layoutItem != null)
        {
            layoutItem.OnReshape -= OnLayoutChanged;
        }
    }
    
    private void UpdatePlatformFlags()
    {
        // Sets the platform flag first, because the state and display refreshes that follow read
        // it.
        IsEditorMode = Application.platform != RuntimePlatform.IPhonePlayer && Application.platform == (RuntimePlatform)40;
        UpdateGameObjectStates();
        RefreshDisplay();
    }
    
    public tk2dUILayout GetLayoutHandle()
    {
        return layoutItem;
    }
    
    private void ResetVisualState()
    {
        // Runs only when the caret is hidden. It copies Text into the caret mesh, rebuilds and
        // hides the caret, and keeps the main text shown.
        if (!IsCaretVisible)
        {
            IsCaretVisible = false;
            if (CaretMesh != null)
            {
                CaretMesh.text = Text;
                CaretMesh.Commit();
                tk2dUIBaseItemControl.ChangeGameObjectActiveState(CaretMesh.gameObject, false);
            }
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(TextMesh.gameObject, true);
        }
    }
    
}
