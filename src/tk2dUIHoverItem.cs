using UnityEngine;
using System;

[AddComponentMenu("2D Toolkit/UI/tk2dUIHoverItem")]
/// <summary>
/// UI hover item - shows the hover object while the pointer is over the item, the idle object otherwise
/// </summary>
public class tk2dUIHoverItem : tk2dUIBaseItemControl
{    
    public GameObject IdleObject;
    public GameObject HoverObject;

    private bool isOver = false;
    public bool IsOver {
        get {
            return isOver;
        }
        set {
            // Acts only on a real change, so repeated hover events neither re-fire StateChanged
            // nor resend the message.
            if (this.isOver != value) {
                isOver = value;
                
                // Visuals update before listeners run, so they see the new state.
                SetState();
                
                if (StateChanged != null) {
                    StateChanged( this );
                }
                ForwardMessageToItem(sendSignal, this);
            }
        }
    }

    public string sendSignal = "";

    /// <summary>
    /// Event fired when the button goes from IsOver to !IsOver and vice versa
    /// </summary>
	public event Action<tk2dUIHoverItem> StateChanged;
	
	private void OnEnable()
	{
		if(Item)
		{
			Item.OnHoverOver += HoverOver;
			Item.OnHoverOut += HoverOut;
		}
	}
	
	/// <summary>
	/// Mirrors OnEnable so a disabled item stops reacting to hover.
	/// </summary>
	private void OnDisable()
    {
		if(Item)
		{
			Item.OnHoverOver -= HoverOver;
			Item.OnHoverOut -= HoverOut;
		}
	}
	
    /// <summary>
    /// The setter never runs for the initial false, so the starting visuals are applied here.
    /// </summary>
    private void Start() {
        SetState();
    }
	
	private void HoverOver()
	{
		IsOver = true;
	}
	
	private void HoverOut()
	{
		IsOver = false;
	}
    
    public void SetState() {
        bool hoverState = true;
        ChangeGameObjectActiveStateWithNullCheck(HoverObject, this.isOver == hoverState);
        ChangeGameObjectActiveStateWithNullCheck(IdleObject, this.isOver != hoverState);
    }
}
