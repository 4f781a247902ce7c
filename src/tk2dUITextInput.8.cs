/*
 * Part of a text input component that subscribes to and unsubscribes from a UI manager's tick and
 * input events, the layout item's reshape event and the item control's click event. Editing sets
 * isTextInputActive and IsBusy, refreshes the visuals and the cursor, and opens a touch-screen
 * keyboard outside the desktop editors. Changes go out to the OnChange delegate and to the item
 * control's send-message target. The isListening and isSuspended flags decide whether enabling
 * re-attaches the manager tick.
 */
using UnityEngine;

public partial class tk2dUITextInput : MonoBehaviour
{
    void OnEnable()
    {
        // The manager tick is re-attached only while listening and not suspended, and only when
        // CachedInstance already holds a manager.
        if (isListening && !isSuspended && tk2dUIManager.CachedInstance != null)
        {
            tk2dUIManager.Instance.Tick += OnKeyboardUpdate;
        }

        if (layoutItem != null)
        {
            layoutItem.OnReshape += ShowTextInput;
        }

        itemControl.OnClick += ShowKeyboardFocused;
    }

    public string Text2()
    {
        return text;
    }

    private void Activate()
    {
        isListening = true;
        if (tk2dUIManager.Instance3() != null)
        {
            tk2dUIManager.Instance.AddInputListener(RefreshIfFocused);
        }
        isSuspended = false;
    }

    private void BeginEdit()
    {
        if (text.Length == 0)
        {
            DeactivateTextObjects();
        }

        isTextInputActive = true;
        // Because IsBusy is set only after this check, repeated calls register PollInput with the
        // manager once; editor mode skips the registration entirely.
        if (!IsEditorMode && !IsBusy)
        {
            tk2dUIManager.GetInstance2().AddFrameListener(PollInput);
        }
        IsBusy = true;

        RefreshVisuals2();
        UpdateCursorPosition2();
        // In the Windows and macOS editors no keyboard or coroutine starts. Elsewhere, hideInput
        // is set before Open so the native input field stays hidden, and the secure flag follows
        // IsPassword.
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
        {
            TouchScreenKeyboard.hideInput = true;
            keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.ASCIICapable, true, false, IsPassword, true);
            StartCoroutine(KeyboardCoroutine());
        }
    }

    private void RaiseChanged()
    {
        if (OnChange != null)
        {
            OnChange(this);
        }

        // Both conditions must hold before the message is sent, and DontRequireReceiver means a
        // target without a matching method is ignored.
        if (GetMessageReceiver() != null && sendMessageName.Length > 1)
        {
            GetSendMessageTarget().SendMessage(sendMessageName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void RegisterHandlers()
    {
        isListening = false;
        if (tk2dUIManager.CachedInstance != null)
        {
            tk2dUIManager.GetInstance().Tick += RefreshFocus;
        }
        isSuspended = true;
    }

    private void SubscribeEvents2()
    {
        if (isListening && !isSuspended && tk2dUIManager.CachedInstance != null)
        {
            tk2dUIManager.FindInstance().AddInputListener(OnInputUpdate);
        }

        if (layoutItem != null)
        {
            layoutItem.AddReshapeListener(OnLayoutChanged);
        }

        itemControl.AddClickListener(StartEditing2);
    }

    private void RestoreDisplay()
    {
        if (!IsCaretVisible)
        {
            IsCaretVisible = false;
            if (CaretMesh != null)
            {
                CaretMesh.text = Text;
                CaretMesh.Commit();
                tk2dUIBaseItemControl.ChangeGameObjectActiveState(CaretMesh.gameObject, true);
            }
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(textMesh.gameObject, false);
        }
    }

    private void ShowKeyboardMultiline()
    {
        if (text.Length == 0)
        {
            ShowTextLabel();
        }

        isTextInputActive = true;
        if (!IsEditorMode && !IsBusy)
        {
            tk2dUIManager.GetInstance().AddTouchCallback(OnTouchUpdate);
        }
        IsBusy = true;

        RefreshTextObjects();
        UpdateCursorPosition();
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
        {
            TouchScreenKeyboard.hideInput = true;
            // Unlike BeginEdit, this Open call passes false for autocorrection.
            keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.ASCIICapable, false, false, IsPassword, true);
            StartCoroutine(CreateInputCoroutine());
        }
    }

    public bool IsTextInputActive()
    {
        return isTextInputActive;
    }

    public void ResetFocus()
    {
        SetFocus(false);
    }

    /// <summary>
    /// Gaining focus while unfocused starts editing and returns. Losing focus stops editing only if
    /// input is active. Any other combination does nothing.
    /// </summary>
    public void HandleFocusChange(bool focus)
    {
        if (!IsFocused() && focus)
        {
            StartEditing();
            return;
        }

        if (IsTextInputActive() && !focus)
        {
            StopEditing();
        }
    }

    public void RaiseLabelChanged(GameObject value)
    {
        // The target is reassigned only when itemControl exists and the value actually differs.
        if (itemControl != null && itemControl.sendMessageTarget != value)
        {
            itemControl.sendMessageTarget = value;
        }
    }

    public GameObject GetSendMessageTarget()
    {
        // With no item control there is no target, so callers such as RaiseChanged must handle
        // null.
        if (itemControl != null)
        {
            return itemControl.sendMessageTarget;
        }
        return null;
    }
}
