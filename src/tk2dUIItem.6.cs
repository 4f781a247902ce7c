/*
 * Handles a UI item leaving hover, ending or exiting a press, and passing "currently over" notices
 * up a chain of items linked by parentItem. Hover-out clears the hovered flag after firing its
 * delegates. It then hands the hover-out to the parent, unless the newly hovered item is the
 * parent or lies under it. ExitPress repeats its steps on each ancestor in turn.
 */
using UnityEngine;

public partial class tk2dUIItem : MonoBehaviour
{
	public bool InternalGetIsChildOfAnotherUIItem() { return isChildOfAnotherUIItem; }


	/// <summary>
	/// When prevHover is null the parent takes the no-target path. Otherwise the parent stays
	/// hovered if prevHover is the parent or one of its child items.
	/// </summary>
	public void HoverOutToParent(tk2dUIItem prevHover) {
		if (isHovered) {
			if (Released4 != null) {
				Released4();
			}
			
			if (HoverStarted != null) {
				HoverStarted(this);
			}
			
			isHovered = false;
		}
		
		if (parentItem != null && parentItem.HoverEnabled) {
			if (prevHover == null) {
				parentItem.HoverOutNoTarget(prevHover); // Treat it as though it went over the void
			}
			else if (!parentItem.IsChildItemOfMe(prevHover) && prevHover != parentItem) {
				parentItem.HoverOutToItem(prevHover);
			}
		}
	}
	

    public void ReleasePress() {
        if (IsPressed) {
            IsPressed = false;
            
            if (Pressed2 != null) {
                Pressed2();
            }

            if (OnPressItem != null) {
                OnPressItem(this);
            }
            
            DoSendMessage(ReleaseMessage);
        }
    }

	public bool isUIItemChild() {
		return isChildOfAnotherUIItem;
	}

	public bool GetHoverEnabled() {
		return HoverEnabled;
	}
	
	public tk2dUIItem Parent {
		get { return parentItem; }
	}
	
	public void InternalSetIsChildOfAnotherUIItem(bool state) {
		isChildOfAnotherUIItem = state;
	}
	
	public void InternalSetParentUIItem(tk2dUIItem parent) {
		parentItem = parent;
	}
	
	public void SetParentUIItem(tk2dUIItem parent) {
		parentItem = parent;
	}
	
	/// <summary>
	/// Unlike HoverOutToParent, this recurses through HoverOut itself. The hover-out climbs until
	/// it reaches a parent with hover disabled or one that contains prevHover.
	/// </summary>
	public void HoverOut(tk2dUIItem prevHover) {
		if (isHovered) {
			
			if (Released4 != null) {
				Released4();			
			}
			
			if (HoverStarted != null) {
				HoverStarted(this);
			}
			isHovered = false ;
		}
		
		if (parentItem != null && parentItem.HoverEnabled) {
	    	if (prevHover == null) {
	    		parentItem.HoverOut(prevHover);
	    	}
			else if (!parentItem.CheckIsUIItemChildOfMe(prevHover) && prevHover != parentItem) {
				parentItem.HoverOut(prevHover);
			}
	    }
	}

    public bool CheckTouch(TouchData touch) {
		return CheckTouchWithItem(touch, null);
	}

	/// <summary>
	/// Acts only when already pressed, so IsPressed stays true while the delegates and
	/// ReleaseMessage fire again.
	/// </summary>
	public void RefreshPress() {
        if (IsPressed) {
            IsPressed = true;
            if (Pressed2 != null) {
                Pressed2();
            }
            if (OnPressItem != null) {
                OnPressItem(this);
            }
            SendMessageToTarget(ReleaseMessage);
        }
    }

    #region Up/Down Functions

    /// <summary>
    /// Walks ancestors starting at item's parent, so item itself is never compared. Example: with A
    /// over B over C, A.IsUIItemChildOfMe(C) visits B, then A, and returns false. A null item
    /// returns true.
    /// </summary>
    public bool IsUIItemChildOfMe(tk2dUIItem item) {
		tk2dUIItem current = null;
		bool canEmitEvent = true;
		if (item != null) {
			current = item.parentItem;
		}
        while (current != null) {
            if (current == this)
            {
                canEmitEvent = false;
            }
            current = current.parentItem;
        }
        return canEmitEvent;
    }

	/// <summary>
	/// Ignores this item itself. While pressed, events update and the notice climbs only if
	/// overUIItem is not under this.
	/// </summary>
	public void HandleCurrentOverUIItem(tk2dUIItem overUIItem) {
        if (overUIItem != this) {
			if (IsPressed)
	        {
				if (!IsUIItemUnderMe(overUIItem))
	        	{
		            UpdateStateEvents();
		            if (parentItem != null) {
                        parentItem.CurrentOverUIItem(overUIItem);
		            }
				}
	        }
			else if (parentItem != null) {
                parentItem.ForwardOverUIItem(overUIItem);
			}
		}
	}
	#endregion


    public void ExitPress() {
        if (IsPressed) {
            IsPressed = false;
            
            if (Pressed2 != null) {
                Pressed2();
            }

            if (OnPressItem != null) {
                OnPressItem(this);
            }
            
            TrySendMessage(ReleaseMessage);

            if (OnRelease != null) {
                OnRelease();
            }

            if (Pressed != null) {
                Pressed(this);
            }

            SendMessageToTarget(ClickMessage);
        }

        // These fire whether or not the item was pressed.
        if (Clicked2 != null) {
            Clicked2();
        }

        if (Released2 != null) {
            Released2(this);
        }

        TrySendMessage(CancelMessage);

        // Each ancestor runs the same exit steps.
        if (parentItem != null) {
            parentItem.ExitPress();
        }
    }
}
