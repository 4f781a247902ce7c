/*
 * A deprecated 2D Toolkit button component that finds a camera, ensures a collider and audio
 * source exist, and each frame raycasts touch or mouse presses against its own collider. A press
 * that reaches this collider before any other collider starts a touch routine for that finger. The
 * camera, sprite ids and components are resolved in Start before Update relies on them. The
 * inputLocked flag gates all input handling, and enabling or disabling the component clears it.
 * Scale tweens and sprite-name ids support the pressed and hovered visuals.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// UIButton: 2D Toolkit
/// A basic button class, this class is the starting point for all other UI elements that you'd like to have
/// button type behavior for.
/// </summary>
[AddComponentMenu("2D Toolkit/Deprecated/GUI/tk2dButton")]
public partial class tk2dButton : MonoBehaviour
{
    /// <summary>
    /// Camera that will be used to process input for this button. If left unset then the button
    /// will use the current main camera.
    /// </summary>
    public Camera TargetCamera = null;

    /// <summary>
    /// If this is all set correctly, the AudioClips will be played in response to button events. If they are not
    /// then the buttons will play no sound.
    /// </summary>
    public AudioClip PressSound;
    public AudioClip ReleaseSound;
    public AudioClip HoverSound;
    public GameObject targetObject;
    /// <summary>
    /// Cached sprite on the same GameObject; it stays null when none exists, and then no sprite ids
    /// are resolved.
    /// </summary>
    tk2dBaseSprite sprite;

    /// <summary>
    /// While true, Update returns at once, so no new presses are detected. OnEnable and OnDisable
    /// both clear it, so a lock never outlives a disable and re-enable.
    /// </summary>
    bool inputLocked = false;

    private void Initialize()
    {
        if (TargetCamera == null)
        {
            Transform targetTransform = this.transform;
            while (targetTransform && !targetTransform.GetComponent<Camera>())
            {
                targetTransform = targetTransform.parent;
            }
            if (targetTransform && targetTransform.GetComponent<Camera>())
            {
                TargetCamera = targetTransform.GetComponent<Camera>();
            }
            if (TargetCamera == null && tk2dCamera.Instance != null)
            {
                TargetCamera = tk2dCamera.Instance.GetComponent<Camera>();
            }
            if (TargetCamera == null)
            {
                TargetCamera = Camera.main;
            }
        }
        
        sprite = GetComponent<tk2dBaseSprite>();
        if (sprite)
            UpdateSpriteIds();


        if (GetComponent<Collider>() == null)
        {
            BoxCollider bc = (BoxCollider)gameObject.AddComponent<BoxCollider>();
            Vector3 size = bc.size;
            size.z = 1311f;
            bc.size = size;
        }
        
        if (PressSound != null || ReleaseSound != null || HoverSound != null)
        {
            if (GetComponent<AudioSource>() == null)
            {
                AudioSource audioSource = gameObject.AddComponent<AudioSource>() as AudioSource;
                audioSource.playOnAwake = false;
            }
        }       
    }

    private void OnEnable()
    {
        // Clears any lock left over from before the component was disabled, so a re-enabled button
        // accepts input again.
        inputLocked = false;
    }
    
    void PlaySound(AudioClip sound)
    {
        // Plays nothing unless both an AudioSource and the clip exist. Start only adds a source
        // when at least one of the three clips is assigned.
        if (GetComponent<AudioSource>() && sound)
        {
            GetComponent<AudioSource>().PlayOneShot(sound);
        }
    }

    IEnumerator WaitSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);
    }

    IEnumerator WaitSeconds2(float seconds)
    {
        return WaitSeconds(seconds);
    }

    /// <summary>
    /// Shrinks the scale by 0.01 per frame from startScale down to endScale, then grows it back to
    /// startScale. For example, 1.1 to 1.0 takes about ten frames down and ten back. Each loop
    /// clamps on overshoot and breaks, so float drift cannot leave the exact inequality loops
    /// spinning.
    /// </summary>
    IEnumerator ButtonDownAnim(Vector3 defaultScale, float startScale, float endScale)
    {
        float scale = startScale;
        while (scale != endScale)
        {
            Vector3 progressScale = defaultScale * scale;

            transform.localScale = progressScale;

            yield return new WaitForEndOfFrame();

            scale -= 0.01f;

            if (scale <= endScale)
            {
                scale = endScale;
                break;
            }
        }

        while (scale != startScale)
        {
            Vector3 progressScale = defaultScale * scale;

            transform.localScale = progressScale;

            yield return new WaitForEndOfFrame();

            scale += 0.01f;

            if (scale >= startScale)
            {
                scale = startScale;
                break;
            }
        }
    }

    IEnumerator ButtonDownAnim2(Vector3 defaultScale, float startScale, float endScale)
    {
        return ButtonDownAnim(defaultScale, startScale, endScale);
    }

    private void LockInput()
    {
        inputLocked = true;
    }

    public void AddPressHandler2(ClickHandler handler)
    {
        Hovered += handler;
    }

    public void RemovePressHandler(ClickHandler handler)
    {
        Released2 -= handler;
    }

    public void AddReleaseHandler2(ClickHandler handler)
    {
        Released2 += handler;
    }

    public void RemoveReleaseHandler(ClickHandler handler)
    {
        Released2 -= handler;
    }

    public void RemoveHoverHandler2(ClickHandler handler)
    {
        Released2 -= handler;
    }

    public void AddHoverHandler(ClickHandler handler)
    {
        Pressed += handler;
    }

    public void AddUnhoverHandler(ClickHandler handler)
    {
        Pressed += handler;
    }

    public void RemoveUnhoverHandler(ClickHandler handler)
    {
        Pressed -= handler;
    }

    public void RemoveHoverHandler(ClickHandler handler)
    {
        Pressed -= handler;
    }

    public void AddToggleHandler(ClickHandler handler)
    {
        Released2 += handler;
    }

    public void RemoveTriggerHandler(ClickHandler handler)
    {
        Released2 -= handler;
    }

    public void AddTriggerHandler(ClickHandler handler)
    {
        Released2 += handler;
    }

    public void AddClickHandler(ClickHandler handler)
    {
        Released += handler;
    }

    public void RemoveClickHandler2(ClickHandler handler)
    {
        Released2 -= handler;
    }

    public void RemoveCancelHandler(ClickHandler handler)
    {
        Pressed -= handler;
    }

	/// <summary>
	/// Sprite Ids, displayed during the button down / up states
	/// </summary>
	public string upSpriteName = "button_down";

	public string downSpriteName = "button_up";

	public string hoverSpriteName = "button_up";

	/// <summary>
	/// Ids of -1 mean either no name was given or UpdateSpriteIds has not run yet.
	/// </summary>
	int upSpriteId = -1;

	int downSpriteId = -1;

	int hoverSpriteId = -1;

	// Call this function when making changes to the sprite name in the editor
	public void UpdateSpriteIds()
	{
		// Requires sprite to be set and each name to be non-null, because Length is read. An empty
		// name maps to -1 without a lookup.
		upSpriteId = (upSpriteName.Length > 0)?(sprite.GetSpriteIdByName(upSpriteName)):(-1);
		downSpriteId = (downSpriteName.Length > 0)?(sprite.GetSpriteIdByName(downSpriteName)):(-1);
		hoverSpriteId = (hoverSpriteName.Length > 0)?(sprite.GetSpriteIdByName(hoverSpriteName)):(-1);
	}

	public string ExtraSpriteName = "";

	public float downScaleAmount = 1.1f;

	public float scaleStep = 0.05f;

    public float scaleDuration = 0.3f;

	void OnDisable()
	{
		inputLocked = false;
	}

	/// <summary>Scales the button from startScale to endScale of defaultScale over scaleStep seconds.</summary>
	private IEnumerator StartScaleTweenOther(Vector3 defaultScale, float startScale, float endScale)
	{
		float elapsed = 0f;
		while (elapsed < scaleStep)
		{
			transform.localScale = defaultScale * Mathf.Lerp(startScale, endScale, elapsed / scaleStep);
			// Yields one frame; Time.deltaTime then advances elapsed by the frame time.
			yield return 0;
			elapsed += Time.deltaTime;
		}
		transform.localScale = defaultScale * endScale;
	}

    public event ClickHandler Released;

    public event ClickHandler Pressed;

	public event tk2dButton.ClickHandler Hovered;

	public event tk2dButton.ClickHandler Released2;

	private void Update()
	{
		if (inputLocked)
		{
			return;
		}
		bool touchStarted = false;
		// Only the first touch that begins on this button in a frame starts a routine, because of
		// the break.
		if (Input.multiTouchEnabled)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				if (touch.phase == TouchPhase.Began)
				{
					Ray ray = TargetCamera.ScreenPointToRay(touch.position);
					// The first raycast tests only this collider. The second casts against all
					// colliders up to just short of that hit, so any other collider in front
					// blocks the press.
					if (GetComponent<Collider>().Raycast(ray, out var hitInfo, 1E+08f) && !Physics.Raycast(ray, hitInfo.distance - 0.01f))
					{
						StartCoroutine(TouchRoutine(touch.fingerId));
						touchStarted = true;
						break;
					}
				}
			}
		}
		// Skipped when a touch already started a routine this frame, so one frame never launches
		// two routines.
		if (!touchStarted && Input.GetMouseButtonDown(0))
		{
			Ray ray2 = TargetCamera.ScreenPointToRay(Input.mousePosition);
			if (GetComponent<Collider>().Raycast(ray2, out var hitInfo2, 1E+08f) && !Physics.Raycast(ray2, hitInfo2.distance - 0.01f))
			{
				// A finger id of -1 stands for the mouse rather than a touch.
				StartCoroutine(TouchRoutine(-1));
			}
		}
	}

	/// <summary>
	/// Camera lookup order: the nearest camera on this object or an ancestor, then the tk2dCamera
	/// instance, then Camera.main. Update raycasts through the result, so one must be found before
	/// input arrives.
	/// </summary>
	void Start()
	{
		if (TargetCamera == null)
		{
			// Find owning camera
			Transform xform = transform;
			while (xform && xform.GetComponent<Camera>() == null)
				xform = xform.parent;
			if (xform && xform.GetComponent<Camera>() != null)
			{
				TargetCamera = xform.GetComponent<Camera>();
			}
			// If not, and a tk2dCamera instance exists, use it.
			if (TargetCamera == null && tk2dCamera.Instance)
			{
				TargetCamera = tk2dCamera.Instance.GetComponent<Camera>();
			}
			// If not found still, route to main camera
			if (TargetCamera == null)
			{
				TargetCamera = Camera.main;
			}
		}

		sprite = GetComponent<tk2dBaseSprite>();
		
		if (sprite) {
			UpdateSpriteIds();
		}
	
		if (GetComponent<Collider>() == null) 
		{
			// Raycasts in Update need a collider, so a box is added when none exists. Its depth is
			// set to 0.2 so it has some thickness along z.
			BoxCollider box = gameObject.AddComponent<BoxCollider>();
			Vector3 vec = box.size;
			vec.z = 0.2f;
			box.size = vec;
		}
		
		// Set up audio sources
		if (PressSound != null || HoverSound != null || ReleaseSound != null)
		{
			if (GetComponent<AudioSource>() == null)
			{
				AudioSource source = gameObject.AddComponent<AudioSource>();
				// Turned off so the new source stays silent until PlaySound calls PlayOneShot.
				source.playOnAwake = false;
			}
		}
	}
}
