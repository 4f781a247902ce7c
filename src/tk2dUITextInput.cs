/*
 * Drives a text input field. Public setters switch focus, editing, activity and enabled state, and
 * private methods render the text, poll typed characters and the touch-screen keyboard, and report
 * changes to listeners. Typed text goes from PollInput into ApplyText, and the Set...Text methods
 * mask it for passwords and trim it to fit maxWidth. The methods share state through flags:
 * isTextInputActive gates focus checks, IsBusy and IsEditorMode decide whether the update handler
 * is removed, and isListening with isSuspended decide whether Tick is subscribed.
 */
using System;
using System.Collections;
using UnityEngine;



[AddComponentMenu("2D Toolkit/UI/tk2dUITextInput")]
[ExecuteInEditMode]
public partial class tk2dUITextInput : MonoBehaviour
{
	public void SetFocused(bool state)
	{
		// Acts only on a change of state. Focusing an already focused field, or clearing an
		// unfocused one, does nothing.
		bool flag = !GetIsFocused();
		if (flag & state)
		{
			ShowKeyboardFocused();
			return;
		}
		bool flag2 = GetIsFocused() && !state;
		if (flag2)
		{
			ClearFocus();
		}
	}

	/// <summary>
	/// Ends an editing session. An empty text first clears the display, and the flags are then
	/// reset so that the later steps see the field as idle.
	/// </summary>
	private void FinishInput()
	{
		bool flag = text.Length == 0;
		if (flag)
		{
			ClearDisplay();
		}
		isTextInputActive = false;
		// The update handler is removed only under the same conditions in which this class adds
		// one: not in editor mode, and busy.
		bool flag2 = !IsEditorMode && IsBusy;
		if (flag2)
		{
			tk2dUIManager.GetManager().RemoveUpdateHandler(new Action(OnUpdateInput));
		}
		IsBusy = false;
		// This runs after IsBusy is cleared, so the object states it sets reflect a field that is
		// no longer busy.
		UpdateGameObjectStates();
		// Only a keyboard whose status is Visible is deactivated. With any other status the
		// reference is simply dropped.
		bool flag3 = keyboard != null && keyboard.status == TouchScreenKeyboard.Status.Visible;
		if (flag3)
		{
			keyboard.active = false;
		}
		// The keyboard reference is always dropped here, so a later session needs a new keyboard
		// instance.
		keyboard = null;
	}

	public void Deselect()
	{
		SetSelected(false);
	}

	private void Initialize()
	{
		// IsEditorMode is recomputed on every call. FinishInput and RegisterEvents read it when
		// deciding whether to remove an update handler.
		IsEditorMode = (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == (RuntimePlatform)100);
		ApplySettings();
		ApplyLayout();
	}

	/// <summary>
	/// Activation needs isSelected to be false, but finishing needs GetIsFocused to be true. The
	/// two directions test different state.
	/// </summary>
	public void SetActive2(bool state)
	{
		bool flag = isSelected == false;
		if (flag & state)
		{
			ActivateInput();
			return;
		}
		bool flag2 = GetIsFocused() && !state;
		if (flag2)
		{
			FinishInput();
		}
	}

	/// <summary>
	/// Unsubscribes everything this class hooks up. It also marks the field suspended and not busy.
	/// The manager calls are skipped when no manager instance exists, but the pressed and bounds
	/// handlers are still removed.
	/// </summary>
	private void RegisterEvents()
	{
		bool flag = tk2dUIManager.GetInstance3() != null;
		if (flag)
		{
			tk2dUIManager.GetManager().Tick -= new Action(HandleTick);
			bool flag2 = !IsEditorMode && IsBusy;
			if (flag2)
			{
				tk2dUIManager.GetManager().RemoveUpdateHandler(new Action(PollInput));
			}
		}
		isSuspended = true;
		itemControl.RemovePressedHandler(new Action(OnPressed));
		IsBusy = false;
		bool flag3 = layoutItem != null;
		if (flag3)
		{
			layoutItem.RemoveBoundsHandler(new Action<Vector3, Vector3>(OnLayoutBoundsChanged));
		}
	}

	/// <summary>
	/// The coroutine starts in state 1, which MoveNext treats the same as 0. Owner must be set
	/// before the first MoveNext, because that call reads Owner.Keyboard straight away.
	/// </summary>
	private IEnumerator WaitAndActivate()
	{
		return new tk2dUITextInput.ActivationCoroutine(1)
		{
			Owner = this
		};
	}

	public void SetEditing(bool state)
	{
		bool flag = !GetFocusState();
		if (flag & state)
		{
			ShowKeyboardFocused();
			return;
		}
		bool flag2 = isSelected && !state;
		if (flag2)
		{
			EndEditing();
		}
	}

	private void StartListening()
	{
		// Because isSuspended is also set below, the Tick subscription in UnregisterEvents stays
		// skipped until isSuspended is cleared again.
		isListening = true;
		bool flag = tk2dUIManager.CachedInstance != null;
		if (flag)
		{
			tk2dUIManager.GetInstance().InputProcessed(new Action(OnInputProcessed));
		}
		isSuspended = true;
	}

	public void SetEnabledState(bool state)
	{
		bool flag = !isSelected && state;
		if (flag)
		{
			Awake2();
			return;
		}
		bool flag2 = GetFocusState() && !state;
		if (flag2)
		{
			LoseFocus();
		}
	}

	/// <summary>
	/// Does nothing while text input is inactive, so LoseFocus can run only during an active
	/// session.
	/// </summary>
	private void CheckFocus()
	{
		bool flag = isTextInputActive;
		if (flag)
		{
			// Focus is lost when the last touch the manager recorded landed on a different item.
			bool flag2 = tk2dUIManager.GetManager().GetLastTouchItem() != itemControl;
			if (flag2)
			{
				LoseFocus();
			}
		}
	}

	private void Setup()
	{
		IsEditorMode = (Application.platform != RuntimePlatform.WindowsEditor && Application.platform == (RuntimePlatform)75);
		RefreshVisuals();
		UpdateLayout();
	}

	/// <summary>
	/// Shows the Text string on CaretMesh and hides the main textMesh.
	/// </summary>
	private void ShowPlaceholder()
	{
		// This runs only once until IsCaretVisible is cleared elsewhere.
		bool flag = !IsCaretVisible;
		if (flag)
		{
			IsCaretVisible = true;
			// The implicit Unity bool conversion treats a destroyed CaretMesh the same as a null
			// one.
			bool flag2 = CaretMesh;
			if (flag2)
			{
				CaretMesh.SetText(Text);
				CaretMesh.ForceBuild();
				tk2dUIBaseItemControl.ChangeGameObjectActiveState(CaretMesh.gameObject, true);
			}
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(textMesh.gameObject, false);
		}
	}

	/// <summary>
	/// Builds the same coroutine as WaitAndActivate, in the same starting state and with the same
	/// owner.
	/// </summary>
	private IEnumerator WaitAndReset()
	{
		return new tk2dUITextInput.ActivationCoroutine(1)
		{
			Owner = this
		};
	}

	/// <summary>
	/// OnChange listeners run before SendMessage. The message is sent only when sendMessageName is
	/// non-empty, so that field must not be null.
	/// </summary>
	private void NotifyChange()
	{
		bool flag = OnChange != null;
		if (flag)
		{
			OnChange(this);
		}
		bool flag2 = GetMessageTarget() != null && sendMessageName.Length > 0;
		if (flag2)
		{
			// RequireReceiver makes Unity log an error when no component on the target handles the
			// message.
			GetMessageReceiver().SendMessage(sendMessageName, this, SendMessageOptions.RequireReceiver);
		}
	}

	/// <summary>
	/// The counterpart of RegisterEvents: it adds the pressed handler and the layout bounds
	/// handler, and it subscribes Tick only when listening and not suspended.
	/// </summary>
	private void UnregisterEvents()
	{
		bool flag = isListening && !isSuspended && tk2dUIManager.CachedInstance != null;
		if (flag)
		{
			tk2dUIManager.GetCurrent().Tick += new Action(HandleTick);
		}
		bool flag2 = layoutItem != null;
		if (flag2)
		{
			layoutItem.AddBoundsHandler(new Action<Vector3, Vector3>(OnLayoutChanged));
		}
		itemControl.AddPressedHandler(new Action(BeginEditing));
	}

	/// <summary>
	/// Chooses a direction factor and an offset from the text anchor, then widens the offset by one
	/// font character's advance when the text ends with the "block" suffix.
	/// </summary>
	private void UpdateCaretPosition2()
	{
		float num = 312f;
		float num2 = 781f;
		bool flag = textMesh.GetAnchor() == TextAnchor.MiddleLeft || textMesh.GetAnchor() == TextAnchor.MiddleRight || textMesh.Alignment() == TextAnchor.UpperLeft;
		if (flag)
		{
			num = 1304f;
		}
		else
		{
			bool flag2 = textMesh.anchor == TextAnchor.LowerRight || textMesh.Alignment() == TextAnchor.LowerLeft || textMesh.GetTextAnchor() == TextAnchor.LowerLeft;
			if (flag2)
			{
				num = 243f;
				num2 = 1277f;
			}
		}
		bool flag3 = text.EndsWith("block");
		if (flag3)
		{
			tk2dFontChar tk2dFontChar = (textMesh.GetFont().GetFontInfo().useDictionary) ? textMesh.GetFont().GetCharDictionary().charDict[32] : textMesh.GetFont().GetCharTable().chars[32];
			num2 += tk2dFontChar.advance * textMesh.scale.x / 1519f;
		}
		// extents.x is half the rendered width, converted to local units through this object's
		// scale.
		float num3 = textMesh.GetComponent<Renderer>().bounds.extents.x / base.gameObject.transform.lossyScale.x;
		// The border's x becomes the text's x plus (half width + offset) × factor, while y and z
		// stay unchanged. For example, a half width of 2 and an offset of 1 with a factor of 1
		// moves the border 3 units.
		BorderObject.transform.localPosition = new Vector3(textMesh.transform.localPosition.x + (num3 + num2) * num, BorderObject.transform.localPosition.y, BorderObject.transform.localPosition.z);
	}

	/// <summary>
	/// With IsPassword set, a 4-character value becomes 4 copies of DefaultText's first character,
	/// or of the fallback character when DefaultText is empty.
	/// </summary>
	private void SetMaskedText(string value)
	{
		bool flag = IsPassword;
		if (flag)
		{
			int length = value.Length;
			char c = (DefaultText.Length > 0) ? DefaultText[0] : '\u0002';
			value = "";
			value = value.PadRight(length, c);
		}
		textMesh.SetText(value);
		textMesh.Commit();
		float num = textMesh.GetComponent<Renderer>().bounds.size.x / textMesh.transform.lossyScale.x;
		// Leading characters are removed one at a time until the rendered width fits. For example,
		// "abcdef" becomes "bcdef" and then "cdef", so the end of the text stays visible.
		while (num > maxWidth)
		{
			value = value.Substring(1, value.Length - 1);
			textMesh.text = value;
			textMesh.Commit();
			num = (textMesh.GetComponent<Renderer>().bounds.size.x / textMesh.transform.lossyScale.x);
		}
		bool flag2 = value.Length == 0 && !IsBusy;
		if (flag2)
		{
			ResetVisualState();
		}
		else
		{
			DeactivateTextObjects();
		}
	}

	private void NotifyChangeQuietly()
	{
		bool flag = OnChange != null;
		if (flag)
		{
			OnChange(this);
		}
		// Unlike NotifyChange, this needs a name longer than one character before the message is
		// sent.
		bool flag2 = GetMessageTarget() != null && sendMessageName.Length > 1;
		if (flag2)
		{
			// DontRequireReceiver sends the same message but stays silent when nothing handles it.
			GetMessageListener().SendMessage(sendMessageName, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Follows the same mask-then-trim steps as SetMaskedText, but it redraws through UpdateText
	/// and Refresh inside the loop and then calls different show and hide methods.
	/// </summary>
	private void SetTrimmedText(string value)
	{
		bool flag = IsPassword;
		if (flag)
		{
			int length = value.Length;
			char c = (DefaultText.Length > 0) ? DefaultText[0] : 'h';
			value = "";
			value = value.PadRight(length, c);
		}
		textMesh.text = value;
		textMesh.Commit();
		float num = textMesh.GetComponent<Renderer>().bounds.size.x / textMesh.transform.lossyScale.x;
		while (num > maxWidth)
		{
			value = value.Substring(1, value.Length - 1);
			textMesh.UpdateText(value);
			textMesh.Refresh();
			num = (textMesh.GetComponent<Renderer>().bounds.size.x / textMesh.transform.lossyScale.x);
		}
		bool flag2 = value.Length == 0 && !IsBusy;
		if (flag2)
		{
			ShowEmptyState();
		}
		else
		{
			HideKeyboard();
		}
	}

	private void PollInput()
	{
		bool flag = false;
		string newText = text;
		foreach (char c in Input.inputString)
		{
			bool flag2 = c == "Add%"[0];
			if (flag2)
			{
				bool flag3 = text.Length > 0;
				if (flag3)
				{
					newText = text.Substring(0, text.Length - 1);
					flag = true;
				}
			}
			else
			{
				// Characters not excluded here are appended to newText in the order they arrived
				// this frame.
				bool flag4 = c != "tn"[0] && c != "\n"[0] && c != -14 && c != -11;
				if (flag4)
				{
					newText += c.ToString();
					flag = true;
				}
			}
		}
		// PollInput reads keyboard unconditionally, so it must run only while a keyboard is
		// assigned. When the keyboard text differs from the current text, it replaces anything
		// gathered from inputString this frame.
		string keyboardText = keyboard.text;
		bool flag5 = !keyboardText.Equals(text);
		if (flag5)
		{
			newText = keyboardText;
			flag = true;
		}
		bool flag6 = flag;
		if (flag6)
		{
			// ApplyText and NotifyInput run only when a deletion, an append or a keyboard
			// difference set the flag.
			ApplyText(newText);
			NotifyInput();
		}
	}

	public tk2dUIItem itemControl;

	public tk2dTextMesh textMesh;

	public tk2dTextMesh CaretMesh;

	public GameObject CaretObject;

	public GameObject ActiveObject;

	public GameObject BorderObject;

	public string Text;

	public bool IsPassword = false;

	[SerializeField]
	[HideInInspector]
	private tk2dUILayout layoutItem;

	/// <summary>
	/// Set while a text session is active. CheckFocus reads it, and FinishInput clears it.
	/// </summary>
	private bool isTextInputActive = false;

	private bool isListening = false;

	private bool isSuspended = false;

	/// <summary>
	/// Dropped to null by FinishInput, so PollInput must not run again until a new keyboard is
	/// assigned.
	/// </summary>
	private TouchScreenKeyboard keyboard = null;

	private bool IsEditorMode = false;

	private bool IsBusy = false;

	/// <summary>
	/// ShowPlaceholder sets this, and it blocks any later call from redrawing the placeholder.
	/// </summary>
	private bool IsCaretVisible;

	public Action<tk2dUITextInput> OnChange;
}
