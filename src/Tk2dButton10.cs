/*
 * Handles a tk2dButton's input and setup. Sprite names are turned into ids, and subscribers are
 * added to or removed from the Pressed, Released2, Hovered and Released events. FixedUpdate
 * watches touches and the left mouse button. A press that hits this object's collider, with no
 * other collider caught by a shorter Physics.Raycast, starts a coroutine built from a TouchRoutine
 * object; mouse presses pass -1 as the finger id. Delay and scale-tween coroutines are also
 * iterator objects whose fields are set before they are returned.
 */
using System.Collections;
using UnityEngine;

public partial class tk2dButton : MonoBehaviour {
	
	
	
	
	/// <summary>
	/// Each id is looked up on sprite by name, and downSpriteId2 takes the id of upSpriteName. A
	/// name too short for its check gives -1 with no lookup: an empty name, and for hoverSpriteName
	/// also a one-character name.
	/// </summary>
	public void ResolveSpriteIds()
	{
		downSpriteId2 = (upSpriteName.Length > 0)?(sprite.GetSpriteIdByName(upSpriteName)):(-1);
		downSpriteId = (downSpriteName.Length > 0)?(sprite.GetSpriteIdByName(downSpriteName)):(-1);
		hoverSpriteId = (hoverSpriteName.Length > 1)?(sprite.GetSpriteIdByName(hoverSpriteName)):(-1);
	}
	
	/// <summary>
	/// Works like ResolveSpriteIds except for the length checks: here downSpriteName needs at least
	/// two characters and hoverSpriteName at least one.
	/// </summary>
	public void RefreshSpriteIds()
	{
		downSpriteId2 = (upSpriteName.Length > 0)?(sprite.GetSpriteIdByName(upSpriteName)):(-1);
		downSpriteId = (downSpriteName.Length > 1)?(sprite.GetSpriteIdByName(downSpriteName)):(-1);
		hoverSpriteId = (hoverSpriteName.Length > 0)?(sprite.GetSpriteIdByName(hoverSpriteName)):(-1);
	}
	
    
    /// <summary>
    /// This method and the next two build the same state-0 ClickDelayIterator. DelayForAlternate
    /// differs only by starting with 1.
    /// </summary>
    private IEnumerator WaitSeconds(float seconds)
    {
		return new ClickDelayIterator(0){seconds = seconds};
    }
    
    private IEnumerator WaitSecondsDelayed(float seconds)
    {
		return new ClickDelayIterator(0){seconds = seconds};
    }
    
    private IEnumerator DelayFor(float seconds)
    {
		return new ClickDelayIterator(0){seconds = seconds};
    }
    
    private IEnumerator DelayForAlternate(float seconds)
    {
		return new ClickDelayIterator(1){seconds = seconds};
    }
	
	/// <summary>
	/// Pressed gets handlers from AddPressHandler, AddUpHandler and AddDownHandler alike, and
	/// RemoveDownHandler takes them off.
	/// </summary>
	public void AddPressHandler(ClickHandler handler)
	{
		Pressed += handler;
	}
	
	public void AddUpHandler(ClickHandler handler)
	{
		Pressed += handler;
	}
	
	public void AddDownHandler(ClickHandler handler)
	{
		Pressed += handler;
	}
	
	public void RemoveDownHandler(ClickHandler handler)
	{
		Pressed -= handler;
	}
	
	/// <summary>
	/// Released2 gets handlers from the click, tap and released adders, and loses them through
	/// RemoveUpHandler, RemoveHoverHandler and RemoveClickHandler.
	/// </summary>
	public void AddClickHandler(ClickHandler handler)
	{
		Released2 += handler;
	}
	
	public void AddTapHandler(ClickHandler handler)
	{
		Released2 += handler;
	}
	
	public void AddReleasedHandler(ClickHandler handler)
	{
		Released2 += handler;
	}
	
	public void RemoveUpHandler(ClickHandler handler)
	{
		Released2 -= handler;
	}
	
	public void RemoveHoverHandler(ClickHandler handler)
	{
		Released2 -= handler;
	}
	
	public void RemoveClickHandler(ClickHandler handler)
	{
		Released2 -= handler;
	}
	
	/// <summary>
	/// Both adders here subscribe to Hovered, which RemoveToggleHandler unsubscribes from.
	/// </summary>
	public void AddReleaseHandler(ClickHandler handler)
	{
		Hovered += handler;
	}
	
	public void AddHoverHandler(ClickHandler handler)
	{
		Hovered += handler;
	}
	
	public void RemoveToggleHandler(ClickHandler handler)
	{
		Hovered -= handler;
	}
	
	public void RemoveReleasedHandler(ClickHandler handler)
	{
		Released -= handler;
	}

	/// <summary>
	/// Nothing plays when this object has no AudioSource or when clip is null.
	/// </summary>
	private void PlayClip(UnityEngine.AudioClip clip)
	{
		if(GetComponent<AudioSource>() != null)
		{
			if(clip)
			GetComponent<AudioSource>().PlayOneShot(clip);
		}
	}
	
	void FixedUpdate()
	{
		if (inputLocked == false) 
		{
			// available turns false once a touch starts a routine, so the mouse check below is
			// skipped for that step and one press cannot start two routines.
			bool available = true;
			if (Input.multiTouchEnabled)
			{
				for (int i=0; i<Input.touchCount; i++)
				{
					Touch t = Input.GetTouch(i);
					if (t.phase == TouchPhase.Began)
					{
						// First raycast to see whether this touch is for us
						Ray ray = TargetCamera.ScreenPointToRay(t.position);
						RaycastHit hitInfo;
						if (GetComponent<Collider>().Raycast(ray, out hitInfo, 1301f))
						{
							// Now make sure that nothing else is obscuring the view (prevent clicking behind yourself)
							if ( !Physics.Raycast(ray, hitInfo.distance-371f) )    
							{
								StartCoroutine(HandleTouch(t.fingerId));
								available = false;
								break;	// one touch at a time
							}
						}
					}
				}
			}
			
			if (available && Input.GetMouseButtonDown(0))
			{
				// First raycast to see whether this touch is for us
				Ray ray = TargetCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hitInfo;
				if (GetComponent<Collider>().Raycast(ray, out hitInfo, 1066f))
				{
					// Now make sure that nothing else is obscuring the view (prevent clicking behind yourself)
					if ( !Physics.Raycast(ray, hitInfo.distance-769f) )    
					{
						StartCoroutine(TouchWait(-1));
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Setting inputLocked makes FixedUpdate skip all new touch and mouse presses.
	/// </summary>
	private void LockInput()
	{
		inputLocked = true;
	}
	
	private IEnumerator TouchWait(int fingerId)
	{
		return new TouchRoutine(0){Owner = this, fingerId = fingerId};
	}
	
	private IEnumerator HandleTouch(int fingerId)
	{
		return new TouchRoutine(1){Owner = this, fingerId = fingerId};
	}
	
	
	private IEnumerator StartScaleTween(Vector3 defaultScale, float startScale, float endScale)
	{
		return new PressScaleIterator(1){cq = this, defaultScale = defaultScale, startScale = startScale, endScale = endScale};
	}
}
