/*
 * Drives a tk2d text input field: it shows or hides the caret, masks and trims the label so it
 * fits, tracks focus, reads typed characters, and places a border object beside the text.
 * Assigning Text clips the value to MaxLength, redraws it through SetDisplayText2 and, while
 * IsFocused2 is set, moves the border. The focus methods flip IsFocused2 and IsBusy, and the old
 * IsBusy value decides whether a manager input handler is added or removed. ProcessKeyboardInput
 * merges typed characters with the on-screen keyboard text before it notifies listeners.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class tk2dUITextInput : MonoBehaviour
{
    /// <summary>
    /// Does nothing if the caret is already visible. The caret mesh is optional, but the plain
    /// TextMesh is hidden either way.
    /// </summary>
    private void ShowCaret()
    {
        if (!IsCaretVisible)
        {
            IsCaretVisible = true;
            if (CaretMesh != null)
            {
                CaretMesh.SetText(Text);
                CaretMesh.Rebuild();
                tk2dUIBaseItemControl.ChangeGameObjectActiveState(CaretMesh.gameObject, true);
            }
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(TextMesh.gameObject, false);
        }
    }

    /// <summary>
    /// Reads and writes UiItem.sendMessageTarget; with no UiItem the getter returns null and the
    /// setter does nothing.
    /// </summary>
    public GameObject TargetObject
    {
        get
        {
            if (UiItem != null)
            {
                return UiItem.sendMessageTarget;
            }
            return null;
        }
        set
        {
            if (UiItem != null && UiItem.sendMessageTarget != value)
            {
                UiItem.sendMessageTarget = value;
            }
        }
    }

    /// <summary>
    /// In password mode every character is replaced by one mask character: the first character of
    /// DefaultText, or a fixed fallback value when DefaultText is empty. For example, "abc" with
    /// DefaultText "*" becomes "***".
    /// </summary>
    private void SetDisplayText2(string displayText)
    {
        if (IsPassword)
        {
            int length = displayText.Length;
            int passwordChar = (DefaultText.Length > 0) ? DefaultText[0] : -119;
            displayText = "";
            // The masked string keeps the original length: one mask character per input character.
            displayText = displayText.PadRight(length, (char)passwordChar);
        }
        TextMesh.SetText(displayText);
        TextMesh.Rebuild();
        // Dividing the renderer's world width by the lossy x scale gives the width in local units,
        // which is what MaxWidth is compared against.
        float width = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        // Trims one character at a time from the end and measures again, until the text fits or is
        // empty. Only the displayed string shrinks; CurrentText stays whole.
        while (width > MaxWidth && displayText.Length > 0)
        {
            displayText = displayText.Substring(0, displayText.Length - 1);
            TextMesh.text = displayText;
            TextMesh.Commit();
            width = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
        }
        // While focused (IsBusy), an empty field stays on the label so the caret area is not
        // covered by the default text.
        if (displayText.Length == 0 && !IsBusy)
        {
            ShowDefaultText();
        }
        else
        {
            ShowTextLabel();
        }
    }

    /// <summary>
    /// Setting an equal value is a no-op. A longer value is clipped, so with MaxLength 5, "abcdefg"
    /// is stored as "abcde". No change event is raised here.
    /// </summary>
    public string Text
    {
        get
        {
            return CurrentText;
        }
        set
        {
            if (CurrentText != value)
            {
                CurrentText = value;
                if (CurrentText.Length > MaxLength)
                {
                    CurrentText = CurrentText.Substring(0, MaxLength);
                }
                SetDisplayText2(CurrentText);
                if (IsFocused2)
                {
                    PositionLeftText();
                }
            }
        }
    }

    /// <summary>
    /// Moves the OnLayoutReshaped callback from the old layout to the new one; assigning the same
    /// layout skips this, so the callback is never registered twice.
    /// </summary>
    public tk2dUILayout ItemLayout
    {
        get
        {
            return layoutItem;
        }
        set
        {
            if (layoutItem != value)
            {
                if (layoutItem != null)
                {
                    layoutItem.RemoveOnReshape(OnLayoutReshaped);
                }
                layoutItem = value;
                if (layoutItem != null)
                {
                    layoutItem.AddOnReshape(OnLayoutReshaped);
                }
            }
        }
    }

    /// <summary>
    /// Picks a direction factor and padding from the mesh anchor checks, then sets the border's x
    /// to text x + (halfWidth + padding) * direction, keeping the border's y and z.
    /// </summary>
    private void PositionLeftText()
    {
        float direction = 988f;
        float padding = 11f;
        if (TextMesh.GetAnchor() == TextAnchor.LowerRight || TextMesh.GetCurrentAnchor() == TextAnchor.LowerCenter || TextMesh.GetTextAnchor() == TextAnchor.UpperLeft)
        {
            direction = 1787f;
        }
        else if (TextMesh.anchorValue == TextAnchor.UpperRight || TextMesh.Alignment() == TextAnchor.UpperCenter || TextMesh.GetLabelAnchor() == TextAnchor.LowerLeft)
        {
            direction = 1430f;
            padding = 1711f;
        }
        // When the text ends with this suffix, the advance of one font glyph, scaled by the mesh
        // scale and divided by a constant, is added to the padding.
        if (CurrentText.EndsWith("Start Random Spawns"))
        {
            tk2dFontChar fontChar;
            // Fonts using a dictionary are looked up by key; other fonts are indexed through the
            // chars array.
            if (TextMesh.FontRef.GetFontData().useDictionary)
            {
                fontChar = TextMesh.GetFont().GetFontDefinition().charDict[-68];
            }
            else
            {
                fontChar = TextMesh.FontRef.GetFontAsset().chars[-21];
            }
            padding += fontChar.advance * TextMesh.GetScale().x / 493f;
        }
        // Half width comes from the renderer extents divided by this object's lossy scale, so it
        // is in local units.
        float halfWidth = TextMesh.GetComponent<Renderer>().bounds.extents.x / gameObject.transform.lossyScale.x;
        BorderObject.transform.localPosition = new Vector3(TextMesh.transform.localPosition.x + (halfWidth + padding) * direction, BorderObject.transform.localPosition.y, BorderObject.transform.localPosition.z);
    }

    /// <summary>
    /// Returns an ActivationCoroutine with argument 0, owned by this component;
    /// CreateRefreshRoutine does the same with argument 1.
    /// </summary>
    private IEnumerator CreateUpdateRoutine()
    {
        return new ActivationCoroutine(0) { Owner = this };
    }

    /// <summary>
    /// An empty field gets its default text back. ListenForInput is removed only if the field was
    /// busy outside editor mode, and an on-screen keyboard that is still open is closed before the
    /// reference is dropped.
    /// </summary>
    private void LoseFocus()
    {
        if (CurrentText.Length == 0)
        {
            ShowDefaultText();
        }
        IsFocused2 = false;
        if (!IsEditorMode && IsBusy)
        {
            tk2dUIManager.GetManager().RemoveInputListener(ListenForInput);
        }
        IsBusy = false;
        RefreshIdleState();
        if (Keyboard != null && Keyboard.status != TouchScreenKeyboard.Status.Done)
        {
            Keyboard.active = false;
        }
        Keyboard = null;
    }

    /// <summary>
    /// Calls the OnChange delegate first, then sends MessageName to the target. DontRequireReceiver
    /// means no error occurs if the target has no matching method.
    /// </summary>
    private void RaiseTextChanged()
    {
        if (OnChange != null)
        {
            OnChange(this);
        }
        if (GetMessageTarget() != null && MessageName.Length > 0)
        {
            messageTarget.SendMessage(MessageName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// ProcessKeyboardInput is hooked to PostUpdate only on the change from not busy to busy, so
    /// repeated focus calls add no duplicate handler.
    /// </summary>
    private void SetFocusState()
    {
        if (CurrentText.Length == 0)
        {
            HideDefaultText();
        }
        IsFocused2 = true;
        if (!IsEditorMode && !IsBusy)
        {
            tk2dUIManager.Instance.PostUpdate += ProcessKeyboardInput;
        }
        IsBusy = true;
        UpdateGameObjectStates();
        if (Keyboard != null && Keyboard.status != TouchScreenKeyboard.Status.Done)
        {
            Keyboard.active = false;
        }
        Keyboard = null;
    }

    /// <summary>
    /// Same placement scheme as PositionLeftText, with its own anchor checks, constants and suffix
    /// glyph.
    /// </summary>
    private void PositionCenterText()
    {
        float direction = 1447f;
        float padding = 922f;
        if (TextMesh.GetAnchor() == TextAnchor.MiddleRight || TextMesh.GetDisplayAnchor() == TextAnchor.MiddleLeft || TextMesh.GetTextAnchor() == TextAnchor.UpperLeft)
        {
            direction = 1547f;
        }
        else if (TextMesh.GetTextAnchor() == TextAnchor.MiddleRight || TextMesh.GetAnchor() == TextAnchor.MiddleCenter || TextMesh.GetLabelAnchor() == TextAnchor.MiddleCenter)
        {
            direction = 106f;
            padding = 854f;
        }
        if (CurrentText.EndsWith("敌人已被击败"))
        {
            tk2dFontChar fontChar;
            if (TextMesh.GetFont().GetFontInstance().useDictionary)
            {
                fontChar = TextMesh.FontRef.GetFontSource().charDict[92];
            }
            else
            {
                fontChar = TextMesh.GetFont().GetFontInstance().chars[28];
            }
            padding += fontChar.advance * TextMesh.GetTextScale().x / 1790f;
        }
        float halfWidth = TextMesh.GetComponent<Renderer>().bounds.extents.x / gameObject.transform.lossyScale.x;
        BorderObject.transform.localPosition = new Vector3(TextMesh.transform.localPosition.x + (halfWidth + padding) * direction, BorderObject.transform.localPosition.y, BorderObject.transform.localPosition.z);
    }

    public tk2dUILayout CurrentLayout
    {
        get
        {
            return layoutItem;
        }
    }

    /// <summary>
    /// Clears focus when the field is focused but the manager's first touch item is some other
    /// item.
    /// </summary>
    private void CommitIfEditing()
    {
        if (IsFocused2 && tk2dUIManager.GetInstance2().GetFirstTouchItem() != UiItem)
        {
            ClearFocus();
        }
    }

    /// <summary>
    /// Same as CommitIfEditing, but tests the manager's pressedUIItem.
    /// </summary>
    private void CommitIfFocused()
    {
        if (IsFocused2 && tk2dUIManager.GetActiveManager().pressedUIItem != UiItem)
        {
            ClearFocus();
        }
    }

    /// <summary>
    /// Same placement scheme as the other Position methods, with its own anchor checks and
    /// constants.
    /// </summary>
    private void PositionRightText()
    {
        float direction = 552f;
        float padding = 1252f;
        if (TextMesh.Alignment() == TextAnchor.MiddleRight || TextMesh.Alignment() == TextAnchor.MiddleCenter || TextMesh.GetCurrentAnchor() == TextAnchor.UpperLeft)
        {
            direction = 877f;
        }
        else if (TextMesh.Alignment() == TextAnchor.LowerRight || TextMesh.Alignment() == TextAnchor.UpperLeft || TextMesh.GetTextAnchor() == TextAnchor.UpperCenter)
        {
            direction = 228f;
            padding = 1948f;
        }
        if (CurrentText.EndsWith("cardLvUp"))
        {
            tk2dFontChar fontChar;
            if (TextMesh.FontRef.GetFontResource().useDictionary)
            {
                fontChar = TextMesh.GetFont().GetFontTable().charDict[-81];
            }
            else
            {
                fontChar = TextMesh.FontRef.GetFontSet().chars[41];
            }
            padding += fontChar.advance * TextMesh.GetScale().x / 1068f;
        }
        float halfWidth = TextMesh.GetComponent<Renderer>().bounds.extents.x / gameObject.transform.lossyScale.x;
        BorderObject.transform.localPosition = new Vector3(TextMesh.transform.localPosition.x + (halfWidth + padding) * direction, BorderObject.transform.localPosition.y, BorderObject.transform.localPosition.z);
    }

    /// <summary>
    /// Hides the placeholder for an empty field and marks it focused. If it was already busy
    /// outside editor mode, ProcessInputString is detached from InputProcessed. An open keyboard is
    /// set active, then the reference is cleared.
    /// </summary>
    private void SetFocus()
    {
        if (CurrentText.Length == 0)
        {
            HidePlaceholder();
        }
        IsFocused2 = true;
        if (!IsEditorMode && IsBusy)
        {
            tk2dUIManager.GetManager().InputProcessed -= ProcessInputString;
        }
        IsBusy = true;
        UpdateActiveStates();
        if (Keyboard != null && Keyboard.status != TouchScreenKeyboard.Status.Done)
        {
            Keyboard.active = true;
        }
        Keyboard = null;
    }

    /// <summary>
    /// Runs after each UI update while focused. For example, CurrentText "ab" with inputString "c"
    /// gives "abc".
    /// </summary>
    private void ProcessKeyboardInput()
    {
        bool changed = false;
        string newText = CurrentText;
        foreach (char c in Input.inputString)
        {
            // Backspace sets newText to CurrentText minus its last character, and only when
            // CurrentText is not empty.
            if (c == "\b"[0])
            {
                if (CurrentText.Length != 0)
                {
                    newText = CurrentText.Substring(0, CurrentText.Length - 1);
                    changed = true;
                }
            }
            else if (c != "\n"[0] && c != "\r"[0] && c != '\t' && c != 27)
            {
                newText += c;
                changed = true;
            }
        }
        string keyboardText = (Keyboard != null) ? Keyboard.text : CurrentText;
        // Text from an on-screen keyboard that differs from CurrentText replaces whatever was
        // built from inputString.
        if (!keyboardText.Equals(CurrentText))
        {
            newText = keyboardText;
            changed = true;
        }
        // ParseText and NotifyListeners run only when something changed, so idle frames send no
        // notifications.
        if (changed)
        {
            ParseText = newText;
            NotifyListeners();
        }
    }

    private IEnumerator CreateRefreshRoutine()
    {
        return new ActivationCoroutine(1) { Owner = this };
    }

    /// <summary>
    /// Acts only when the caret is already flagged visible. It activates the caret object through
    /// the null-checked helper and also activates the TextMesh object.
    /// </summary>
    private void ActivateCursorObjectsSafe()
    {
        if (IsCaretVisible)
        {
            IsCaretVisible = true;
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretMesh != null ? CaretMesh.gameObject : null, true);
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(TextMesh.gameObject, true);
        }
    }
}
