/*
 * Sets up a tk2d button, polls touch and mouse presses on it, manages its event subscriptions and
 * builds its coroutine iterators. The setup methods pick a camera (one already assigned, else one
 * on this object or an ancestor, else a tk2dCamera, else Camera.main), look up sprite ids and add
 * a BoxCollider and AudioSource when missing. The input methods need that camera and collider:
 * they cast a ray from each touch or mouse press through TargetCamera and start a coroutine when
 * the button's collider is hit first. Setting inputLocked stops every input method.
 */
using System.Collections;
using UnityEngine;

public partial class tk2dButton : MonoBehaviour
{
	/// <summary>
	/// Adding the same handler twice subscribes it twice; each remove call takes off one
	/// subscription, and removing a handler that is not subscribed leaves the event unchanged.
	/// </summary>
	public void AddPressedHandler(tk2dButton.ClickHandler handler)
	{
		this.Pressed += handler;
	}

	/// <summary>
	/// The iterator only carries the delay in its seconds field; it does nothing until passed to
	/// StartCoroutine.
	/// </summary>
	private IEnumerator DelayRoutine(float seconds)
	{
		return new tk2dButton.ClickDelayIterator(0)
		{
			seconds = seconds
		};
	}

	/// <summary>
	/// Detaches the handler from Released, not from Pressed.
	/// </summary>
	public void RemovePressedHandler2(tk2dButton.ClickHandler handler)
	{
		this.Released -= handler;
	}

	/// <summary>
	/// The iterator gets this button as cq and the three scale values as fields; nothing runs until
	/// it is started as a coroutine.
	/// </summary>
	private IEnumerator PressScaleRoutine(Vector3 defaultScale, float startScale, float endScale)
	{
		return new tk2dButton.PressScaleIterator(1)
		{
			cq = this,
			defaultScale = defaultScale,
			startScale = startScale,
			endScale = endScale
		};
	}

	public void RemoveReleasedHandler2(tk2dButton.ClickHandler handler)
	{
		this.Released2 -= handler;
	}

	public void RemoveReleasedHandler(tk2dButton.ClickHandler handler)
	{
		this.Released -= handler;
	}

	private void InitializeComponents()
	{
		// A camera already assigned is kept; the search runs only when TargetCamera is null.
		bool flag = this.TargetCamera == null;
		if (flag)
		{
			Transform transform = base.transform;
			// Walks up from this object through its parents; the loop ends with transform null
			// once it passes the root without finding a Camera.
			while (transform && transform.GetComponent<Camera>() == null)
			{
				transform = transform.parent;
			}
			bool flag2 = transform && transform.GetComponent<Camera>() != null;
			if (flag2)
			{
				this.TargetCamera = transform.GetComponent<Camera>();
			}
			// Tried only when no camera was found on this object or its ancestors.
			bool flag3 = this.TargetCamera == null && tk2dCamera.jiijjjjijiijijjijijjijjiijjjjiijiiiijiijjiijjij();
			if (flag3)
			{
				this.TargetCamera = tk2dCamera.jiijjiiijiiijjijiiijjiiiiijjiiijiiijjjiijiijjjj.GetComponent<Camera>();
			}
			bool flag4 = this.TargetCamera == null;
			if (flag4)
			{
				// Last fallback; Camera.main is null when no enabled camera is tagged MainCamera,
				// so TargetCamera can still end up null.
				this.TargetCamera = Camera.main;
			}
		}
		this.sprite = base.GetComponent<tk2dBaseSprite>();
		// Uses UnityEngine.Object's bool conversion, which is false when no sprite component is
		// present.
		bool flag5 = this.sprite;
		if (flag5)
		{
			this.RefreshSpriteIdsAlt();
		}
		bool flag6 = base.GetComponent<Collider>() == null;
		if (flag6)
		{
			// Only added when the object has no collider, so the input raycasts have something to
			// hit; x and y keep the new collider's defaults and only the depth becomes 0.2.
			BoxCollider boxCollider = base.gameObject.AddComponent<BoxCollider>();
			Vector3 size = boxCollider.size;
			size.z = 0.2f;
			boxCollider.size = size;
		}
		// An AudioSource is added only when at least one sound is assigned and none exists; an
		// existing source is reused as is.
		bool flag7 = this.PressSound != null || this.HoverSound != null || this.ReleaseSound != null;
		if (flag7)
		{
			bool flag8 = base.GetComponent<AudioSource>() == null;
			if (flag8)
			{
				base.gameObject.AddComponent<AudioSource>().playOnAwake = false;
			}
		}
	}

	public void UpdateSpriteIds()
	{
		// A name of zero or one character gives -1. The up sprite name's id is stored in
		// downSpriteId2.
		this.downSpriteId2 = ((this.upSpriteName.Length > 1) ? this.sprite.GetSpriteIdByName(this.upSpriteName) : (-1));
		this.downSpriteId = ((this.downSpriteName.Length > 1) ? this.sprite.GetSpriteIdByName(this.downSpriteName) : (-1));
		this.hoverSpriteId = ((this.hoverSpriteName.Length > 1) ? this.sprite.GetSpriteIdByName(this.hoverSpriteName) : (-1));
	}


	private void HandlePointerInput()
	{
		bool flag = this.inputLocked;
		if (!flag)
		{
			// Set when a touch starts a coroutine, so the mouse check below is skipped in that
			// frame.
			bool handled = false;
			bool multiTouchEnabled = Input.multiTouchEnabled;
			if (multiTouchEnabled)
			{
				for (int i = 0; i < Input.touchCount; i++)
				{
					Touch touch = Input.GetTouch(i);
					bool began = touch.phase == TouchPhase.Began;
					if (began)
					{
						Ray touchRay = this.TargetCamera.ScreenPointToRay(touch.position);
						RaycastHit touchHit;
						// The second cast checks for any collider in front of the button: for a
						// hit at 10 units it looks 9.99 units along the ray, and any hit there
						// means something covers the button.
						bool touchHitButton = base.GetComponent<Collider>().Raycast(touchRay, out touchHit, 647f) && !Physics.Raycast(touchRay, touchHit.distance - 0.01f);
						if (touchHitButton)
						{
							// Only the first touch that began on the button this frame starts a
							// coroutine, because the loop breaks.
							base.StartCoroutine(this.FingerTouchRoutine(touch.fingerId));
							handled = true;
							break;
						}
					}
				}
			}
			bool mouseButtonDown = !handled && Input.GetMouseButtonDown(0);
			if (mouseButtonDown)
			{
				Ray ray = this.TargetCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit raycastHit;
				bool flag2 = base.GetComponent<Collider>().Raycast(ray, out raycastHit, 1889f) && !Physics.Raycast(ray, raycastHit.distance - 0.01f);
				if (flag2)
				{
					// The mouse path passes -1 where the touch path passes a finger id.
					base.StartCoroutine(this.TouchWait(-1));
				}
			}
		}
	}

	public void RemoveHoverHandler(tk2dButton.ClickHandler handler)
	{
		this.Hovered -= handler;
	}

	private void LockInput()
	{
		// Once set, every input method returns at once.
		this.inputLocked = true;
	}

	public void AddReleasedHandler2(tk2dButton.ClickHandler handler)
	{
		this.Pressed += handler;
	}

	private void ProcessTouchPress()
	{
		bool flag = this.inputLocked;
		if (!flag)
		{
			bool handled = false;
			bool multiTouchEnabled = Input.multiTouchEnabled;
			if (multiTouchEnabled)
			{
				for (int i = 0; i < Input.touchCount; i++)
				{
					Touch touch = Input.GetTouch(i);
					bool began = touch.phase == TouchPhase.Began;
					if (began)
					{
						Ray touchRay = this.TargetCamera.ScreenPointToRay(touch.position);
						RaycastHit touchHit;
						// The occlusion cast stops 985 units short of the button hit: for a hit at
						// 1000 units it covers only the first 15.
						bool touchHitButton = base.GetComponent<Collider>().Raycast(touchRay, out touchHit, 1560f) && !Physics.Raycast(touchRay, touchHit.distance - 985f);
						if (touchHitButton)
						{
							base.StartCoroutine(this.TouchDelayRoutine(touch.fingerId));
							handled = true;
							break;
						}
					}
				}
			}
			bool mouseButtonDown = !handled && Input.GetMouseButtonDown(0);
			if (mouseButtonDown)
			{
				Ray ray = this.TargetCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit raycastHit;
				bool flag2 = base.GetComponent<Collider>().Raycast(ray, out raycastHit, 1157f) && !Physics.Raycast(ray, raycastHit.distance - 1474f);
				if (flag2)
				{
					base.StartCoroutine(this.TouchDelayRoutine(-1));
				}
			}
		}
	}

	private void HandleMouseRelease()
	{
		bool flag = this.inputLocked;
		if (!flag)
		{
			bool handled = false;
			bool multiTouchEnabled = Input.multiTouchEnabled;
			if (multiTouchEnabled)
			{
				for (int i = 0; i < Input.touchCount; i++)
				{
					Touch touch = Input.GetTouch(i);
					bool began = touch.phase == TouchPhase.Began;
					if (began)
					{
						Ray touchRay = this.TargetCamera.ScreenPointToRay(touch.position);
						RaycastHit touchHit;
						bool touchHitButton = base.GetComponent<Collider>().Raycast(touchRay, out touchHit, 1105f) && !Physics.Raycast(touchRay, touchHit.distance - 840f);
						if (touchHitButton)
						{
							base.StartCoroutine(this.iiiijjijijijiijiiiijiijiiijjijjjiijijjjjjjjjjii(touch.fingerId));
							// handled stays false here, so a touch that hits the button still lets
							// the mouse check below run in the same frame.
							handled = false;
							break;
						}
					}
				}
			}
			bool mouseButtonDown = !handled && Input.GetMouseButtonDown(0);
			if (mouseButtonDown)
			{
				Ray ray = this.TargetCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit raycastHit;
				bool flag2 = base.GetComponent<Collider>().Raycast(ray, out raycastHit, 501f) && !Physics.Raycast(ray, raycastHit.distance - 312f);
				if (flag2)
				{
					// The mouse path starts ReleaseFinger, a different coroutine from the touch
					// path above.
					base.StartCoroutine(this.ReleaseFinger(-1));
				}
			}
		}
	}


	public void RemoveReleasedHandlerAlt2(tk2dButton.ClickHandler handler)
	{
		this.Pressed -= handler;
	}

	public void RemoveHoverHandlerAlt(tk2dButton.ClickHandler handler)
	{
		this.Hovered -= handler;
	}

	private void RefreshColliderAndAudio()
	{
		bool flag = this.TargetCamera == null;
		if (flag)
		{
			Transform transform = base.transform;
			while (transform && transform.GetComponent<Camera>() == null)
			{
				transform = transform.parent;
			}
			bool flag2 = transform && transform.GetComponent<Camera>() != null;
			if (flag2)
			{
				this.TargetCamera = transform.GetComponent<Camera>();
			}
			// Same fallback order as InitializeComponents, but the tk2dCamera lookup here goes
			// through a method call.
			bool flag3 = this.TargetCamera == null && tk2dCamera.jiijjjjijiijijjijijjijjiijjjjiijiiiijiijjiijjij();
			if (flag3)
			{
				this.TargetCamera = tk2dCamera.jjiiijiiijjijjijjjijijiijijijijjijjjjjjiijijijj().GetComponent<Camera>();
			}
			bool flag4 = this.TargetCamera == null;
			if (flag4)
			{
				this.TargetCamera = Camera.main;
			}
		}
		this.sprite = base.GetComponent<tk2dBaseSprite>();
		bool flag5 = this.sprite;
		if (flag5)
		{
			this.UpdateSpriteIdsChecked();
		}
		bool flag6 = base.GetComponent<Collider>() == null;
		if (flag6)
		{
			BoxCollider boxCollider = base.gameObject.AddComponent<BoxCollider>();
			Vector3 size = boxCollider.size;
			// Differs from InitializeComponents: the added collider gets a depth of 221.
			size.z = 221f;
			boxCollider.size = size;
		}
		bool flag7 = this.PressSound != null || this.HoverSound != null || this.ReleaseSound != null;
		if (flag7)
		{
			bool flag8 = base.GetComponent<AudioSource>() == null;
			if (flag8)
			{
				// Differs from InitializeComponents: the added AudioSource has playOnAwake set to
				// true.
				base.gameObject.AddComponent<AudioSource>().playOnAwake = true;
			}
		}
	}

	private IEnumerator ScaleRoutine(float seconds)
	{
		return new tk2dButton.ClickDelayIterator(1)
		{
			seconds = seconds
		};
	}

	public void AddHoverHandler2(tk2dButton.ClickHandler handler)
	{
		// Subscribes to Released2.
		this.Released2 += handler;
	}

	private IEnumerator PressDelayRoutine(float seconds)
	{
		return new tk2dButton.ClickDelayIterator(0)
		{
			seconds = seconds
		};
	}

	/// <summary>
	/// The mouse branch runs only when no touch set handled, as in HandlePointerInput.
	/// </summary>
	private void HandleAltPointerInput()
	{
		bool flag = this.inputLocked;
		if (!flag)
		{
			bool handled = false;
			bool multiTouchEnabled = Input.multiTouchEnabled;
			if (multiTouchEnabled)
			{
				// The loop starts at index 1, so the first touch in Input's list is never tested.
				for (int i = 1; i < Input.touchCount; i++)
				{
					Touch touch = Input.GetTouch(i);
					bool began = touch.phase == TouchPhase.Began;
					if (began)
					{
						Ray touchRay = this.TargetCamera.ScreenPointToRay(touch.position);
						RaycastHit touchHit;
						// For a hit at 2000 units the occlusion cast covers the first 22 units.
						bool touchHitButton = base.GetComponent<Collider>().Raycast(touchRay, out touchHit, 502f) && !Physics.Raycast(touchRay, touchHit.distance - 1978f);
						if (touchHitButton)
						{
							base.StartCoroutine(this.iiijijijijiijiiijiijijjjjjjijjijiiiiijjijjijjjj(touch.fingerId));
							handled = true;
							break;
						}
					}
				}
			}
			bool mouseButtonDown = !handled && Input.GetMouseButtonDown(0);
			if (mouseButtonDown)
			{
				Ray ray = this.TargetCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit raycastHit;
				bool flag2 = base.GetComponent<Collider>().Raycast(ray, out raycastHit, 1579f) && !Physics.Raycast(ray, raycastHit.distance - 1191f);
				if (flag2)
				{
					// The same coroutine as the touch path is used, with -1 in place of a finger
					// id.
					base.StartCoroutine(this.iiijijijijiijiiijiijijjjjjjijjijiiiiijjijjijjjj(-1));
				}
			}
		}
	}

	public void RemoveClickHandler(tk2dButton.ClickHandler handler)
	{
		this.Released -= handler;
	}

	private IEnumerator WaitRoutine(float seconds)
	{
		return new tk2dButton.ClickDelayIterator(0)
		{
			seconds = seconds
		};
	}

	private IEnumerator TouchDelayRoutine(int fingerId)
	{
		// Owner lets the iterator reach this button, and fingerId tells it which touch to follow,
		// or -1 for the mouse.
		return new tk2dButton.TouchRoutine(0)
		{
			Owner = this,
			fingerId = fingerId
		};
	}
}
