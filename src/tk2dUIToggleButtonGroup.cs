/*
 * Keeps a set of toggle buttons mutually exclusive, like radio buttons. On Awake each button is
 * made toggleable, switched off and subscribed to HandleToggle, then the serialized selectedIndex
 * is applied. HandleToggle turns off every other button, records the current one, recomputes the
 * index and notifies listeners through the event and an optional SendMessage.
 */
using System;
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUIToggleButtonGroup")]
public class tk2dUIToggleButtonGroup : MonoBehaviour {
	[SerializeField]
	private tk2dUIToggleButton[] toggleBtns;
	public GameObject SendMessageTarget;
	 public event Action<tk2dUIToggleButtonGroup> SelectionChanged;

    public string SendMessageMethodName = "";

    private void HandleToggle(tk2dUIToggleButton btn)
    {
        // Null means no selection, so every button is turned off. A non-null button reporting that
        // it switched off is ignored.
        if (btn == null || btn.IsOn)
        {
            foreach (tk2dUIToggleButton otherBtn in toggleBtns)
            {
                if (otherBtn != btn)
                {
                    otherBtn.IsOn = false;
                }
            }

            // Listeners are notified only on a real change; re-selecting the current button just
            // re-clears the others.
            if (btn != currentBtn)
            {
                currentBtn = btn;
                UpdateSelectedIndex();

                if (SelectionChanged != null)
                {
                    SelectionChanged(this);
                }

                if(SendMessageTarget != null && SendMessageMethodName.Length > 0)
                {
                    // With RequireReceiver, Unity logs an error if the target has no receiver for
                    // this method.
                    SendMessageTarget.SendMessage(SendMessageMethodName, this, SendMessageOptions.RequireReceiver);
                }
            }
        }
    }
	
	protected virtual void Awake()
    {
        InitButtons();
    }

    [SerializeField]
    private int selectedIndex;

    tk2dUIToggleButton currentBtn = null;

	// Properties

    public tk2dUIToggleButton[] ToggleButtons
    {
        get { return toggleBtns; }
    } 

    public int SelectedToggleButton
    {
        get { return selectedIndex; }

        set
        {
            // Out-of-range values, such as 5 in a three-button group, become -1 in
            // UpdateSelectedBtn and clear the selection.
            if (selectedIndex != value)
            {
                selectedIndex = value;
                UpdateSelectedBtn();
            }
        }

    }

    public tk2dUIToggleButton CurrentToggleButton
    {
        get { return currentBtn; }
        // Assigning a button that is off does nothing; assigning null clears the selection.
        set { HandleToggle(value); }
    }

    // Functions

    protected void InitButtons()
    {
        foreach (tk2dUIToggleButton btn in toggleBtns)
        {
            if (btn != null)
            {
                btn.CanToggle = true;
                btn.IsOn = false;
                // Called again by AddNewToggleButtons, which unsubscribes the old buttons first so
                // handlers are not doubled.
                btn.ToggleChanged += HandleToggle;
            }
        }
        UpdateSelectedBtn();
    }

    private void UpdateSelectedIndex()
    {
        // Stays -1 when currentBtn is null or not in the array.
        selectedIndex = -1;
        for (int i = 0; i < toggleBtns.Length; ++i)
        {
            if (toggleBtns[i] == currentBtn)
            {
                selectedIndex = i;
                break;
            }
        }
    }
    private void UpdateSelectedBtn()
    {
        tk2dUIToggleButton btn = null;
        if (selectedIndex >= 0 && selectedIndex < toggleBtns.Length)
        {
            btn = toggleBtns[selectedIndex];
            // Only switches the button on; currentBtn is not set here.
            btn.IsOn = true;
            return;
        }

        selectedIndex = -1;

        HandleToggle(null);

    }

    public void AddNewToggleButtons(tk2dUIToggleButton[] btns)
    {

        // selectedIndex is kept and reapplied to the new array.
        RemoveEventHandle();

        toggleBtns = btns;


        InitButtons();   

    }

	private void RemoveEventHandle()
    {
        if (toggleBtns != null && toggleBtns.Length>0)
        {
            foreach (tk2dUIToggleButton btn in toggleBtns)
            {
                btn.CanToggle = false;
                btn.ToggleChanged -= HandleToggle;
                btn.IsOn = false;
            }
        }
    }
}
