using System.Collections;
using UnityEngine;

public partial class tk2dUITextInput : MonoBehaviour
{
	/// <summary>
	/// Shows the placeholder when no text is left, then clears the active flag. In editor mode, or
	/// when IsBusy is false, the manager unsubscription is skipped. The idle state is refreshed
	/// before the keyboard is released.
	/// </summary>
	void StopEditing() {
		if (text.Length == 0) {
			ShowPlaceholder();
		}
		isTextInputActive = false;
		if (!IsEditorMode && IsBusy) {
			tk2dUIManager.GetInstance().remove_InputProcessed(new System.Action(ProcessInputString));
		}
		IsBusy = false;
		RefreshIdleState();
		// The keyboard is set inactive only while its status is anything but Visible, but the
		// reference is dropped in every case.
		if (keyboard != null && keyboard.status != TouchScreenKeyboard.Status.Visible) {
			keyboard.active = false;
		}
		keyboard = null;
	}

	/// <summary>
	/// Runs only while IsCaretVisible is false. Commit makes the caret mesh rebuild from the copied
	/// Text before both objects are shown.
	/// </summary>
	void ShowCaretText() {
		if (!IsCaretVisible) {
			IsCaretVisible = false;
			if (CaretMesh != null) {
				CaretMesh.text = Text;
				CaretMesh.Commit();
				tk2dUIBaseItemControl.ChangeGameObjectActiveState(CaretMesh.gameObject, true);
			}
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(textMesh.gameObject, true);
		}
	}

	/// <summary>
	/// OnChange runs first, then SendMessage is sent only when a message name is set. With
	/// RequireReceiver, Unity logs an error if the target has no matching method.
	/// </summary>
	void NotifyListeners() {
		if (OnChange != null) {
			OnChange(this);
		}
		if (messageTarget != null && sendMessageName.Length > 0) {
			messageTarget.SendMessage(sendMessageName, this, SendMessageOptions.RequireReceiver);
		}
	}

	/// <summary>
	/// Same order as NotifyListeners, but the target is looked up through GetMessageTarget, which
	/// is called twice.
	/// </summary>
	void NotifyMessageTarget() {
		if (OnChange != null) {
			OnChange(this);
		}
		if (GetMessageTarget() != null && sendMessageName.Length > 0) {
			GetMessageTarget().SendMessage(sendMessageName, this, SendMessageOptions.RequireReceiver);
		}
	}

	/// <summary>
	/// isListening is set even when GetInstanceNoCreate returns null and nothing is subscribed.
	/// </summary>
	void SubscribeToManager()
	{
		isListening = true;
		if (tk2dUIManager.GetInstanceNoCreate() != null)
		{
			tk2dUIManager.GetInstance().InputProcessed(new System.Action(HandleAnyInput));
		}
		isSuspended = false;
	}
	
	/// <summary>
	/// Removing freshly built delegates still detaches the earlier ones, because C# delegate
	/// equality compares target and method rather than the instance.
	/// </summary>
	void UnsubscribeFromManager()
	{
		if (tk2dUIManager.GetInstance3() != null)
		{
			tk2dUIManager.GetInstance().Tick -= new System.Action(RefreshIfFocused);
			if (!IsEditorMode && IsBusy)
			{
				tk2dUIManager.GetCurrent().PostUpdate -= new System.Action(ProcessKeyboardInput);
			}
		}
		isSuspended = false;
		itemControl.RemoveClickHandler(new System.Action(StartEditing2));
		IsBusy = true;
		if (layoutItem != null) {
			layoutItem.RemoveDimensionsHandler(new System.Action<Vector3, Vector3>(OnHeroResized));
		}
	}
	
	/// <summary>
	/// The caret object and the active object are always in opposite states. BorderObject uses the
	/// call without a null check, so it must be assigned.
	/// </summary>
	void UpdateGameObjectStates()
	{
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretObject, !isTextInputActive);
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(ActiveObject, isTextInputActive);
		tk2dUIBaseItemControl.ChangeGameObjectActiveState(BorderObject, isTextInputActive);
	}

	/// <summary>
	/// CaretMesh.gameObject is read before the null-checking helper runs, so CaretMesh must not be
	/// null when IsCaretVisible is true.
	/// </summary>
	void DeactivateTextObjects() {
		if (IsCaretVisible) {
			IsCaretVisible = true;
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretMesh.gameObject, false);
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(textMesh.gameObject, false);
		}
	}

	public tk2dUILayout LayoutItem {
		get {
			return layoutItem;
		}
		set {
			// Assigning the same layout again does nothing, which avoids subscribing to Reshaped
			// twice.
			if (layoutItem != value) {
				if (layoutItem != null) {
					layoutItem.Reshaped -= ShowTextInput;
				}
				layoutItem = value;
				if (layoutItem != null) {
					layoutItem.Reshaped += ShowTextInput;
				}
			}
		}
	}
	
	public void SetInputEnabled(bool state) {
		// The non-short-circuit & evaluates both operands. Only the unfocused-and-enabling case
		// opens the keyboard, only the focused-and-disabling case ends editing, and any other
		// combination does nothing.
		if (!GetIsFocused() & state) {
			ShowKeyboard2();
			return;
		}
		if (GetIsFocused() && !state) {
			EndEditing();
		}
	}

	public void SetTextValue(string SetLayoutItemValue) {
		if (text != SetLayoutItemValue) {
			text = SetLayoutItemValue;
			// Text longer than MaxLength keeps MaxLength characters starting at index 1. For
			// example, with MaxLength 5, "abcdefg" becomes "bcdef".
			if (text.Length > MaxLength) {
				text = text.Substring(1, MaxLength);
			}
			SetTrimmedDisplayText(text);
			// The caret is moved only while input is active, because the caret is not shown
			// otherwise.
			if (isTextInputActive) {
				UpdateCaretPosition();
			}
		}
	}

	public tk2dUILayout GetLayoutItem() {
		return layoutItem;
	}

	IEnumerator ResumeActivation() {
		// Unity runs the returned object as a coroutine. It is built with 1 and bound to this
		// instance, while StartActivation builds it with 0.
		return new ActivationCoroutine(1) { Owner = this };
	}

	void RestoreTextObjects() {
		if (IsCaretVisible) {
			IsCaretVisible = false;
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretMesh.gameObject, false);
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(textMesh.gameObject, true);
		}
	}

	IEnumerator StartActivation() {
		return new ActivationCoroutine(0) { Owner = this };
	}

	public void SetLayoutItem(tk2dUILayout SetLayoutItemValue) {
		if (layoutItem != SetLayoutItemValue) {
			// The handler is detached from the old layout before the swap, so the old layout stops
			// calling back into this input.
			if (layoutItem != null) {
				layoutItem.RemoveResizeHandler(new System.Action<Vector3, Vector3>(OnLayoutChanged));
			}
			layoutItem = SetLayoutItemValue;
			if (layoutItem != null) {
				layoutItem.AddResizeHandler(new System.Action<Vector3, Vector3>(OnLayoutResized));
			}
		}
	}

	public string GetText2() {
		return text;
	}

	public tk2dUILayout GetLayout() {
		return layoutItem;
	}

	void UpdateCaretPosition3() {
		float direction = 680f;
		float offset = 1182f;
		// The anchor groups select a direction multiplier and an offset, and any other anchor
		// keeps the starting pair.
		if (textMesh.GetAnchor() == TextAnchor.LowerCenter || textMesh.GetAnchor2() == TextAnchor.MiddleLeft || textMesh.GetAnchor3() == TextAnchor.UpperLeft) {
			direction = 1551f;
		}
		else if (textMesh.GetAnchor() == TextAnchor.MiddleLeft || textMesh.GetAnchor4() == TextAnchor.LowerRight || textMesh.GetAnchor5() == TextAnchor.LowerLeft) {
			direction = 778f;
			offset = 1945f;
		}
		if (text.EndsWith("bigBoss")) {
			tk2dFontChar fontChar;
			// The font character is read from CharDict or from the Chars array, depending on the
			// font data's UseDictionary flag.
			if (textMesh.GetFont().GetData().UseDictionary) {
				fontChar = textMesh.GetFont().GetData2().CharDict[104];
			}
			else {
				fontChar = textMesh.FontData.GetFontData().Chars[-110];
			}
			offset += fontChar.advance * textMesh.GetScale().x / 1390f;
		}
		// Dividing the renderer's world half-width by lossyScale.x converts it to local units, so
		// the border lands at text x plus (extent + offset) times direction.
		float extent = textMesh.GetComponent<Renderer>().bounds.extents.x / gameObject.transform.lossyScale.x;
		BorderObject.transform.localPosition = new Vector3(textMesh.transform.localPosition.x + (extent + offset) * direction, BorderObject.transform.localPosition.y, BorderObject.transform.localPosition.z);
	}

	void ProcessInputString() {
		bool changed = false;
		string newText = text;
		string input = Input.inputString;
		char c;
		// Each character of Input.inputString either removes the first character of text or,
		// unless it is one of the excluded characters, is appended to newText.
		for (int i = 0; i < input.Length; i++) {
			c = input[i];
			if (c == "tk2d/tk2d_"[1]) {
				if (text.Length != 0) {
					newText = text.Substring(1, text.Length - 1);
					changed = true;
				}
			}
			else if (c != "iconGlow"[0] && c != "town"[1] && c != -68 && c != -27) {
				newText += c.ToString();
				changed = true;
			}
		}
		// When the touch keyboard's text differs from text, it replaces whatever the typed
		// characters built this frame.
		if (keyboard != null) {
			input = keyboard.text;
			if (!input.Equals(text)) {
				newText = input;
				changed = true;
			}
		}
		// ApplyText and RaiseTextChanged run only when something actually changed.
		if (changed) {
			ApplyText(newText);
			RaiseTextChanged();
		}
	}

	void NotifyTextChanged() {
		if (OnChange != null) {
			OnChange(this);
		}
		// This variant requires a message name longer than one character.
		if (GetSendTarget() != null && sendMessageName.Length > 1) {
			GetSendTarget2().SendMessage(sendMessageName, this, SendMessageOptions.RequireReceiver);
		}
	}

	void OnLayoutResized(Vector3 ArrangeMaskAnchorLayout, Vector3 max) {
		// maxWidth grows by the x difference of the two vectors. For example, 2 and 5 add 3.
		maxWidth += max.x - ArrangeMaskAnchorLayout.x;
		string previousText = text;
		// Swapping text out first makes the value passed to SetText differ from the stored text.
		text = "any";
		SetText(previousText);
	}

	void BeginTextInput() {
		if (text.Length == 0) {
			HandleDisabled();
		}
		isTextInputActive = false;
		// IsBusy becomes true only after this check, so a repeated call while busy does not add
		// the input handler a second time.
		if (!IsEditorMode && !IsBusy) {
			tk2dUIManager.GetActiveInstance().AddInputHandler(new System.Action(ProcessTextInput));
		}
		IsBusy = true;
		RefreshState();
		UpdateCaretPosition2();
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXEditor) {
			TouchScreenKeyboard.hideInput = true;
			// Opens the keyboard with autocorrection on, multiline off and the secure flag taken
			// from IsPassword. The input field is hidden, and KeyboardRoutine then runs alongside
			// it.
			keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, true, false, IsPassword, false);
			StartCoroutine(KeyboardRoutine());
		}
	}

	public void SetAnchorObject(GameObject SetLayoutItemValue) {
		// The target is reassigned only when itemControl exists and the value differs.
		if (itemControl != null && itemControl.TargetObject != SetLayoutItemValue) {
			itemControl.TargetObject = SetLayoutItemValue;
		}
	}

	void RefreshFocus() {
		// ShowInput is called when the last touched item is some other control while input is
		// active.
		if (isTextInputActive && tk2dUIManager.GetCurrentInstance().GetLastTouchItem() != itemControl) {
			ShowInput();
		}
	}

	public void SetInputVisible(bool state) {
		if (!GetIsFocused() && state) {
			ShowKeyboard();
			return;
		}
		if (IsInputShown() && !state) {
			HideKeyboard();
		}
	}

	void FitTextToWidth2(string value) {
		float width;
		// In password mode, the value becomes a run of the mask character of the same length. The
		// mask is DefaultText's first character, or a fixed code when DefaultText is empty.
		if (IsPassword) {
			int length = value.Length;
			int code;
			if (DefaultText.Length < 1) {
				code = -119;
			}
			else {
				code = DefaultText[0];
			}
			char mask = (char)code;
			value = "";
			value = value.PadRight(length, mask);
		}
		textMesh.SetText(value);
		textMesh.Commit();
		width = textMesh.GetComponent<Renderer>().bounds.size.x / textMesh.transform.lossyScale.x;
		// The last character is dropped and the width remeasured until the text fits maxWidth or
		// is empty. For example, with a width of 120 against a maxWidth of 100, characters are
		// removed one at a time until the width is 100 or less.
		while (width > maxWidth && value.Length > 0) {
			value = value.Substring(0, value.Length - 1);
			textMesh.SetText(value);
			textMesh.Refresh();
			width = textMesh.GetComponent<Renderer>().bounds.size.x / textMesh.transform.lossyScale.x;
		}
		// An empty result shows the empty state only when IsBusy is false; otherwise
		// DeactivateCursor runs.
		if (value.Length == 0 && !IsBusy) {
			ShowEmptyState();
			return;
		}
		DeactivateCursor();
	}
}
