using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// UI Text input box, using Unity's TouchScreenKeyboard to capture input, you can put value
/// in placeholder text when using TouchScreenKeyboard
/// (Built copy: the fields and setters of this piece with the consistent copies of the focus, typing,
/// display and placeholder steps of the other pieces moved in; its coroutine is in tk2dUITextInput.Keyboard.cs.)
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUITextInput")]
public partial class tk2dUITextInput : MonoBehaviour
{
	// The item clicked to focus the field.
	public tk2dUIItem UiItem;
	
	public tk2dTextMesh TextMesh;
	
	// Shows the placeholder Text while the field is empty and not focused.
	public tk2dTextMesh CaretMesh;
	
	public GameObject CaretObject;
	
	public GameObject ActiveObject;
	
	// The caret, placed behind the text.
	public GameObject BorderObject;
	
	public bool IsPassword = false;
	
	public Action<tk2dUITextInput> OnChange;
	
	[SerializeField]
	[HideInInspector]
	private tk2dUILayout layoutItem;
	
	private bool isFocused = false;
	
	private bool IsActive = false;
	
	private bool IsReadOnly = false;
	
	private TouchScreenKeyboard Keyboard = null;
	
	private bool isMobilePlatform = false;
	
	private bool IsBusy = false;
	
	private bool isPlaceHolderShown = false;
	
	public string Text;
	
	public float MaxWidth = 1f;
	
	// max legth we allow, maybe use a label's width is more reasonable
	public int MaxLength = 30;
	
	// The character we use for mask password input
	public string DefaultText = "*";
	
	public string MessageName = "";
	
	private string CurrentText = "";
	
	#region Text Input
	
	public void SetLayout (tk2dUILayout value)
	{
		// Unsubscribing from the old layout before subscribing to the new one keeps a single
		// Reshaped handler. Passing the same layout again changes nothing.
		if (layoutItem != value) {
			if (layoutItem != null) {
				layoutItem.Reshaped -= LayoutReshaped;
			}
			
			layoutItem = value;
			if (layoutItem != null) {
				layoutItem.Reshaped += LayoutReshaped;
			}
		}
	}
	
	void OnDisable ()
	{
		if (tk2dUIManager.ExistingInstance != null) {
			tk2dUIManager.Instance.Tick -= CheckFocusLost;
			// On iPhone, Input values are not updated while the Keyboard is open.
			// Therefore we need to add a special OnInputUpdate method that takes care of that.
			if (!isMobilePlatform && IsBusy) {
				tk2dUIManager.Instance.PostUpdate -= ReadInputText;
			}
		}
		
		IsReadOnly = false;
		UiItem.OnClick -= ShowKeyboardFocused;
		IsBusy = false;
		
		if (layoutItem != null) {
			layoutItem.Reshaped -= LayoutReshaped;
		}
	}
	
	public void SetSendMessageTarget (GameObject value)
	{
		if (UiItem != null && UiItem.MessageTarget != value) {
			UiItem.MessageTarget = value;
		}
	}
	
	public string GetText ()
	{
		return CurrentText;
	}
	
	public tk2dUILayout GetLayout ()
	{
		return layoutItem;
	}
	
	public GameObject GetSendMessageTarget ()
	{
		if (UiItem != null) {
			return UiItem.MessageTarget;
		}
		return null;
	}
	
	private void ShowPlaceHolder ()
	{
		if (!isPlaceHolderShown) {
			isPlaceHolderShown = true;
			if (CaretMesh != null) {
				CaretMesh.text = Text;
				CaretMesh.Commit();
				tk2dUIBaseItemControl.ChangeGameObjectActiveState(CaretMesh.gameObject, true);
			}
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(TextMesh.gameObject, false);
		}
	}
	
	private void PositionCaret ()
	{
		float direction = 1f;
		float offset = 0.002f;
		// Left anchors put the caret right of the text and right anchors put it to the left. Other
		// anchors keep direction 1 and the default offset.
		if (TextMesh.anchor == TextAnchor.MiddleLeft || TextMesh.anchor == TextAnchor.LowerLeft || TextMesh.anchor == TextAnchor.UpperLeft) {
			direction = 2f;
		} else if (TextMesh.anchor == TextAnchor.MiddleRight || TextMesh.anchor == TextAnchor.LowerRight || TextMesh.anchor == TextAnchor.UpperRight) {
			direction = -2f;
			offset = 0.012f;
		}
		// A trailing space adds half its advance, scaled by the mesh's x scale, to the caret
		// offset.
		if (CurrentText.EndsWith(" ")) {
			tk2dFontChar spaceChar;
			if (TextMesh.font.inst.UseCharDictionary) {
				// Character code 32 is the space in both the dictionary and array lookups.
				spaceChar = TextMesh.font.inst.CharDictionary[32];
			} else {
				spaceChar = TextMesh.font.inst.Chars[32];
			}
			offset += spaceChar.advance * TextMesh.scale.x / 2f;
		}
		float extent = TextMesh.GetComponent<Renderer>().bounds.extents.x / gameObject.transform.lossyScale.x;
		BorderObject.transform.localPosition = new Vector3(TextMesh.transform.localPosition.x + (extent + offset) * direction, BorderObject.transform.localPosition.y, BorderObject.transform.localPosition.z);
	}
	
	public void SetActive (bool isActive)
	{
		if (!isFocused && isActive) {
			ShowKeyboardFocused();
			return;
		}
		
		if (isFocused && !isActive) {
			EndEditing();
		}
	}
	
	public void SetText(string content)
	{
		if (CurrentText != content) {
			CurrentText = content;
			if (CurrentText.Length > MaxLength) {
				CurrentText = CurrentText.Substring(0, MaxLength);
			}
			SetDisplayText(CurrentText);
			if (isFocused) {
				PositionCaret();
			}
		}
	}
	
	private void Awake()
    {
        // True only on iPhone and Android players. There, focus changes skip removing the input
        // listener.
        isMobilePlatform = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
        RefreshIdleState();
        ShowPlaceHolder();
    }
	
    private void OnEnable()
    {
        if (IsActive && !IsReadOnly && tk2dUIManager.ExistingInstance != null)
        {
            tk2dUIManager.Instance.Tick += CheckFocusLost;
        }
        if (layoutItem != null)
        {
            layoutItem.Reshaped += LayoutReshaped;
        }
        UiItem.OnClick += ShowKeyboardFocused;
    }
	
    private void Start()
    {
        IsActive = true;
        // Subscribes to Tick only when a manager already exists.
        if (tk2dUIManager.ExistingInstance != null)
        {
            tk2dUIManager.Instance.Tick += CheckFocusLost;
        }
        IsReadOnly = true;
    }
	
    public bool IsFocused
    {
        get { return isFocused; }
    }
	
	/// <summary>
	/// Masks the value when IsPassword is set, then drops leading characters until the rendered
	/// width fits MaxWidth, so the end of the text (the most recently typed part) stays visible.
	/// For example, if "abcdefgh" is too wide, "bcdefgh", then "cdefgh" and so on are tried until
	/// one fits.
	/// </summary>
	private void SetDisplayText(string value)
	{
		if (IsPassword)
		{
			// The length is read before value is replaced, so the mask has one character per input
			// character.
			int length = value.Length;
			// Uses the first character of DefaultText as the mask character, or '*' when
			// DefaultText is empty.
			char c = (DefaultText.Length > 0) ? DefaultText[0] : '*';
			value = "";
			value = value.PadRight(length, c);
		}
		TextMesh.text = value;
		TextMesh.Commit();
		// Renderer bounds are in world units. Dividing by lossyScale.x gives local width, which is
		// what MaxWidth is compared against. A world width of 4 at scale 2 counts as 2.
		float num = TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x;
		while (num > MaxWidth)
		{
			value = value.Substring(1, value.Length - 1);
			TextMesh.text = value;
			TextMesh.Commit();
			num = (TextMesh.GetComponent<Renderer>().bounds.size.x / TextMesh.transform.lossyScale.x);
		}
		// An empty value shows the empty state only while not busy. While busy, the text objects
		// stay as they are.
		if (value.Length == 0 && !IsBusy)
		{
			ShowPlaceHolder();
		}
		else
		{
			HidePlaceHolder();
		}
	}
	
	private void HidePlaceHolder() {
		if (isPlaceHolderShown) {
			isPlaceHolderShown = false;
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretMesh != null ? CaretMesh.gameObject : null, false);
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(TextMesh.gameObject, true);
		}
	}
	
	private void LayoutReshaped(Vector3 dMin, Vector3 dMax) {
		MaxWidth += dMax.x - dMin.x;
		string tmpStr = CurrentText;
		// Clearing CurrentText makes SetText treat the old text as new, so it is re-trimmed for the
		// new width.
		CurrentText = "";
		SetText(tmpStr);
	}
	
    private void RefreshIdleState()
    {
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(CaretObject, !isFocused);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(ActiveObject, isFocused);
        tk2dUIBaseItemControl.ChangeGameObjectActiveState(BorderObject, isFocused);
    }
	
    private void ShowKeyboardFocused()
    {
        if (CurrentText.Length == 0)
        {
            HidePlaceHolder();
        }
        isFocused = true;
        // The PostUpdate handler is added once, only when not already busy.
        if (!isMobilePlatform && !IsBusy)
        {
            tk2dUIManager.Instance.PostUpdate += ReadInputText;
        }

        IsBusy = true;
        RefreshIdleState();
        PositionCaret();
        // The platform keyboard is opened only outside the Windows and macOS editors.
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
        {
            TouchScreenKeyboard.hideInput = false;
            Keyboard = TouchScreenKeyboard.Open(CurrentText, TouchScreenKeyboardType.Default, false, false, IsPassword, false);
            StartCoroutine(CreateInputCoroutine());
        }
    }
	
    /// <summary>
    /// Loses focus, stops listening for keyboard text and closes the native keyboard.
    /// </summary>
    private void EndEditing()
    {
        if (CurrentText.Length == 0)
        {
            ShowPlaceHolder();
        }
        isFocused = false;
        // The unsubscribe is guarded by the same conditions as the registration, and IsBusy is
        // cleared only after this check.
        if (!isMobilePlatform && IsBusy)
        {
            tk2dUIManager.Instance.PostUpdate -= new Action(ReadInputText);
        }
        IsBusy = false;
        RefreshIdleState();
        // Only a keyboard that has not reached Done is closed here. Clearing the reference
        // afterwards makes the input loop fall back to typed characters.
        if (Keyboard != null && Keyboard.status != TouchScreenKeyboard.Status.Done)
        {
            Keyboard.active = false;
        }
        Keyboard = null;
    }
	
    /// <summary>
    /// Drops focus when another item has been pressed.
    /// </summary>
    private void CheckFocusLost()
    {
        // Editing ends on any frame where the pressed item is not this field's UiItem.
        if (isFocused && tk2dUIManager.Instance.GetLastTouchItem() != UiItem)
        {
            EndEditing();
        }
    }
	
    /// <summary>
    /// Reads the characters typed this frame and syncs with the native keyboard.
    /// </summary>
    private void ReadInputText()
    {
        bool changed = false;
        string newText = CurrentText;
        string input = Input.inputString;
        char c;
        for (int i = 0; i < input.Length; i++)
        {
            c = input[i];
            if (c == '\b')
            {
                if (CurrentText.Length != 0)
                {
                    newText = CurrentText.Substring(0, CurrentText.Length - 1);
                    changed = true;
                }
            }
            else if (c != '\r' && c != '\n' && c != (char)63232 && c != (char)63233)  // filter out 'special' characters used to move the cursor when using a keyboard
            {
                newText += c.ToString();
                changed = true;
            }
        }

        // Sync with native keyboard
        input = (Keyboard == null) ? newText : Keyboard.text; // During native/editor testing keyboard is null
        // The native keyboard text wins whenever it differs from CurrentText. With no keyboard the
        // compared value is the text built from this frame's typed characters.
        if (!input.Equals(CurrentText))
        {
            newText = input;
            changed = true;
        }
        // The text is applied before listeners are notified, so they read the new value.
        if (changed)
        {
            SetText(newText);
            InvokeChangeHandlers();
        }
    }
	
    private void InvokeChangeHandlers()
    {
        // OnChange runs before the SendMessage target is told.
        if (OnChange != null)
        {
            OnChange(this);
        }

        // A message is sent only when there is a target and a non-empty MessageName;
        // RequireReceiver makes Unity log an error if nothing on the target handles it.
        if (GetSendMessageTarget() != null && MessageName.Length > 0)
        {
            GetSendMessageTarget().SendMessage(MessageName, this, SendMessageOptions.RequireReceiver);
        }
    }
	
    private IEnumerator CreateInputCoroutine()
    {
        return new ActivationCoroutine(0) { Owner = this };
    }
	
	#endregion Text Input
}
