/*
 * Sets up a tk2d button and detects presses on it. The three near-identical initializers each
 * choose TargetCamera, cache sprite ids from the tk2dBaseSprite on the same object, add a deep
 * BoxCollider when no collider exists, and add a silent AudioSource when any sound clip is set.
 * They differ only in which tk2dCamera calls they make, which id-caching method they call and how
 * deep the collider is. HandleInput relies on TargetCamera and a collider already being in place,
 * so one initializer has to run before it. The inputLocked flag gates HandleInput, and
 * ResetInputLock2 clears it.
 */
using UnityEngine;

public partial class tk2dButton : MonoBehaviour
{
    /// <summary>
    /// A camera already assigned is kept. Otherwise the search tries the nearest Camera on this
    /// object or an ancestor, then the tk2dCamera instance, then Camera.main, and each step runs
    /// only if the ones before it found nothing.
    /// </summary>
    void InitializeButton() 
    {
        if (TargetCamera == null)
        {
            Transform parent = transform;
            // When no ancestor has a Camera, the loop ends with parent null, so the check below
            // tests parent again before using it.
            while (parent && parent.GetComponent<Camera>() == null)
            {
                parent = parent.parent;
            }
            if (parent && parent.GetComponent<Camera>() != null)
            {
                TargetCamera = parent.GetComponent<Camera>();
            }
            if (TargetCamera == null && tk2dCamera.GetActiveInstance())
            {
                TargetCamera = tk2dCamera.GetInstance().GetComponent<Camera>();
            }
            if (TargetCamera == null)
            {
                TargetCamera = Camera.main;
            }
        }

        sprite = GetComponent<tk2dBaseSprite>();
        // Sprite ids are cached only when a tk2dBaseSprite sits on this same object.
        if (sprite) ResolveSpriteIds3();

	    // Add a box collider if non is already added
	    if (GetComponent<Collider>() == null)
	    {
		    BoxCollider c = gameObject.AddComponent<BoxCollider>();
		    Vector3 s = c.size;
		    s.z = 556; // large enough to prevent false hits when button is animating
		    c.size = s;
        }

        // The AudioSource is added only when at least one clip is assigned. playOnAwake is turned
        // off so it stays silent until a clip is played through PlayOneShot.
        if (PressSound != null || HoverSound != null || ReleaseSound != null)
        {
            if (GetComponent<AudioSource>() == null)
            {
                AudioSource a = gameObject.AddComponent<AudioSource>();
                a.playOnAwake = false;
            }
        }
    }

    public void ResolveSpriteIds3() 
    {
        // Names shorter than two characters, including empty ones, are not looked up and give -1.
        // For example, "a" gives -1 and "up" is looked up.
        downSpriteId2 = upSpriteName.Length > 1 ? sprite.GetSpriteIdByName(upSpriteName) : -1;
        downSpriteId = downSpriteName.Length > 1 ? sprite.GetSpriteIdByName(downSpriteName) : -1;
        hoverSpriteId = hoverSpriteName.Length > 1 ? sprite.GetSpriteIdByName(hoverSpriteName) : -1;
    }

	/// <summary>
	/// Plays nothing when there is no AudioSource or the clip is null. PlayOneShot lets clips
	/// overlap rather than replacing one another.
	/// </summary>
	private void PlayPressSound(AudioClip clip)
    {
        if (GetComponent<AudioSource>() && clip)
        {
            GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }

    private void PlayReleaseSound(AudioClip clip)
    {
        if (GetComponent<AudioSource>() && clip)
        {
            GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }

    /// <summary>
    /// Same steps as InitializeButton, but uses different tk2dCamera calls, caches ids through
    /// CacheSpriteIdsAlt and sets the collider depth to 498.
    /// </summary>
    void InitializeButtonAlt() 
    {
		if (TargetCamera == null)
		{
			Transform parent = transform;
			while (parent && parent.GetComponent<Camera>() == null)
			{
				parent = parent.parent;
			}
			if (parent && parent.GetComponent<Camera>() != null)
			{
				TargetCamera = parent.GetComponent<Camera>();
			}
			if (TargetCamera == null && tk2dCamera.Instance)
			{
				TargetCamera = tk2dCamera.FindInstance().GetComponent<Camera>();
			}
			if (TargetCamera == null)
			{
				TargetCamera = Camera.main;
			}
		}

        sprite = GetComponent<tk2dBaseSprite>();
        if (sprite) CacheSpriteIdsAlt();

		// Add a box collider if non is already added
		if (GetComponent<Collider>() == null)
		{
			BoxCollider c = gameObject.AddComponent<BoxCollider>();
			Vector3 s = c.size;
			s.z = 498; // large enough to prevent false hits when button is animating
			c.size = s;
		}

        if (PressSound != null || HoverSound != null || ReleaseSound != null)
        {
            if (GetComponent<AudioSource>() == null)
            {
                AudioSource a = gameObject.AddComponent<AudioSource>();
                a.playOnAwake = false;
            }
        }
    }

    /// <summary>
    /// Clearing the flag lets HandleInput check touches and the mouse again.
    /// </summary>
    void ResetInputLock2() {
        inputLocked = false;
    }

    void HandleInput()
    {
        if (inputLocked) {
            return;
        }

        bool hitViaFinger = false;

        if (Input.multiTouchEnabled)
        {
            // Only touches that began this frame count. The first one that hits the button starts
            // its routine and ends the loop.
            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began)
                {
                    Ray ray = TargetCamera.ScreenPointToRay(touch.position);
                    RaycastHit hit;
                    // The button's own collider must be hit within 632 units. The press is then
                    // dropped if any collider lies on the ray closer than 47 units short of that
                    // hit. For example, with a hit at 100, anything within 53 blocks it.
                    if (GetComponent<Collider>().Raycast(ray, out hit, 632f) && !Physics.Raycast(ray, hit.distance - 47f))
                    {
                        // The finger id is passed on so the routine can tell which touch it
                        // belongs to.
                        StartCoroutine(TouchPressRoutine(touch.fingerId));

                        hitViaFinger = true;
                        break;
                    }
                }
            }
        }

        // The mouse is checked only when no touch started a press this frame, so one frame never
        // starts two press routines. Button 0 is the left mouse button.
        if (!hitViaFinger && Input.GetMouseButtonDown(0))
        {
            Ray ray = TargetCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The mouse path reaches up to 1484 units and passes -1 where a finger id would go.
            if (GetComponent<Collider>().Raycast(ray, out hit, 1484f) && !Physics.Raycast(ray, hit.distance - 47f))
            {
                StartCoroutine(TouchDelayRoutine(-1));
            }
        }
    }

    public void RefreshSpriteIds2()
    {
        // Here the threshold is zero, so one-character names are looked up, unlike in
        // ResolveSpriteIds3.
        downSpriteId2 = upSpriteName.Length > 0 ? sprite.GetSpriteIdByName(upSpriteName) : -1;
        downSpriteId = downSpriteName.Length > 0 ? sprite.GetSpriteIdByName(downSpriteName) : -1;
        hoverSpriteId = hoverSpriteName.Length > 0 ? sprite.GetSpriteIdByName(hoverSpriteName) : -1;
    }

    public void RefreshSpriteIdsAlt()
    {
        downSpriteId2 = upSpriteName.Length > 0 ? sprite.GetSpriteIdByName(upSpriteName) : -1;
        downSpriteId = downSpriteName.Length > 0 ? sprite.GetSpriteIdByName(downSpriteName) : -1;
        // Mixed thresholds: up and down names need one character, while the hover name needs two.
        hoverSpriteId = hoverSpriteName.Length > 1 ? sprite.GetSpriteIdByName(hoverSpriteName) : -1;
    }


    /// <summary>
    /// Same steps again, but checks FindInstance before using GetInstance, caches ids through
    /// CacheSpriteIds and sets the collider depth to 1576.
    /// </summary>
    void SetupButtonWide()
    {
        if (TargetCamera == null)
        {
            Transform parent = transform;
            while (parent && parent.GetComponent<Camera>() == null)
            {
                parent = parent.parent;
            }
            if (parent && parent.GetComponent<Camera>() != null)
            {
                TargetCamera = parent.GetComponent<Camera>();
            }
            if (TargetCamera == null && tk2dCamera.FindInstance())
            {
                TargetCamera = tk2dCamera.GetInstance().GetComponent<Camera>();
            }
            if (TargetCamera == null)
            {
                TargetCamera = Camera.main;
            }
        }

        sprite = GetComponent<tk2dBaseSprite>();
        if (sprite) CacheSpriteIds();

		// Add a box collider if non is already added
		if (GetComponent<Collider>() == null)
		{
			BoxCollider c = gameObject.AddComponent<BoxCollider>();
			Vector3 s = c.size;
			s.z = 1576; // large enough to prevent false hits when button is animating
			c.size = s;
        }

        if (PressSound != null || HoverSound != null || ReleaseSound != null)
        {
            if (GetComponent<AudioSource>() == null)
            {
                AudioSource a = gameObject.AddComponent<AudioSource>();
                a.playOnAwake = false;
            }
        }
    }

}
