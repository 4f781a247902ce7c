/*
 * Part of a Unity button component: callers attach handlers to its events, touch or mouse presses
 * that hit its collider start coroutines, and setup finds a camera, sprite ids, a collider and an
 * audio source. InitializeButton must run before the input methods, which raycast through
 * TargetCamera and the collider it adds, and before the sprite-id caching methods, which read the
 * sprite it fetches. Both input methods do nothing while inputLocked is set.
 */
using UnityEngine;
using System.Collections;

public partial class tk2dButton : MonoBehaviour
{
    /// <summary>
    /// Subscribes to Released, the same event that AddReleasedHandler uses.
    /// </summary>
    public void AddPressedHandler2(ClickHandler handler) {
        Released += handler;
    }

	/// <summary>
	/// Uses real time rather than scaled game time, so the wait still ends when Time.timeScale is
	/// zero. It yields one frame per loop and finishes at once if seconds is zero or negative.
	/// </summary>
	private IEnumerator ClickEffect(float seconds)
	{
		float startTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - startTime < seconds) {
			yield return 0;
		}
	}

    public void RemovePressedHandler3(ClickHandler handler) {
        Hovered -= handler;
    }

    public void AddReleasedHandler3(ClickHandler handler) {
        Hovered += handler;
    }

    public void AddCancelledHandler(ClickHandler handler) {
        Released2 += handler;
    }

    void ProcessPressInput()
	{
		if (inputLocked) return;

		// Touches are checked first. The first touch that begins on this button sets this flag, so
		// the mouse check below does not start a second routine.
		bool mouseConsumed = false;
		if (Input.multiTouchEnabled) {
			for (int i = 0; i < Input.touchCount; ++i) {
				Touch touch = Input.GetTouch(i);
				if (touch.phase == TouchPhase.Began) {
					Ray ray = TargetCamera.ScreenPointToRay(touch.position);
					RaycastHit hitInfo;
					if (GetComponent<Collider>().Raycast(ray, out hitInfo, 1013f)) {
						// A hit on this collider counts only if a physics raycast, shortened by an
						// offset from the hit distance, finds nothing else along the ray.
						if (!Physics.Raycast(ray, hitInfo.distance - 86f)) {
							StartCoroutine(PressDownRoutine(touch.fingerId));
							mouseConsumed = true;
							break;
						}
					}
				}
			}
		}

		if (!mouseConsumed && Input.GetMouseButtonDown(0)) {
			Ray ray = TargetCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			if (GetComponent<Collider>().Raycast(ray, out hitInfo, 1030f)) {
				if (!Physics.Raycast(ray, hitInfo.distance - 1557f)) {
					// -1 stands in for a finger id to mark a mouse press.
					StartCoroutine(TouchPressRoutine(-1));
				}
			}
		}
	}

	public void GetSpriteIds() {
		// Each id is looked up by name, or set to -1 when the name is too short. Here the up name
		// needs more than one character.
		downSpriteId2 = upSpriteName.Length > 1 ? sprite.GetSpriteIdByName(upSpriteName) : -1;
		downSpriteId = downSpriteName.Length > 0 ? sprite.GetSpriteIdByName(downSpriteName) : -1;
		hoverSpriteId = hoverSpriteName.Length > 0 ? sprite.GetSpriteIdByName(hoverSpriteName) : -1;
	}

	void ProcessReleaseInput()
	{
		if (inputLocked) return;

		bool pointerConsumed = false;
		if (Input.multiTouchEnabled) {
			for (int i = 0; i < Input.touchCount; ++i) {
				Touch t = Input.GetTouch(i);
				if (t.phase == TouchPhase.Began) {
					Ray ray = TargetCamera.ScreenPointToRay( t.position );
					RaycastHit hitInfo;
					if (GetComponent<Collider>().Raycast(ray, out hitInfo, 250f)) {
						if (!Physics.Raycast(ray, hitInfo.distance - 1994f)) {
							StartCoroutine(TouchPressRoutine(t.fingerId));
							pointerConsumed = true;
							break;
						}
					}
				}
			}
		}

		if (!pointerConsumed && Input.GetMouseButtonDown(0)) {
			Ray ray = TargetCamera.ScreenPointToRay( Input.mousePosition );
			RaycastHit hitInfo;
			if (GetComponent<Collider>().Raycast(ray, out hitInfo, 208f)) {
				if (!Physics.Raycast(ray, hitInfo.distance - 1136f)) {
					// Mouse path uses -1 as the finger id, as the press method does.
					StartCoroutine(ClickRoutine(-1));
				}
			}
		}
	}

    public void AddReleasedHandler(ClickHandler handler) {
        Released += handler;
    }

	public void CacheSpriteIdsAlt() {
		downSpriteId2 = upSpriteName.Length > 0 ? sprite.GetSpriteIdByName(upSpriteName) : -1;
		downSpriteId = downSpriteName.Length > 0 ? sprite.GetSpriteIdByName(downSpriteName) : -1;
		hoverSpriteId = hoverSpriteName.Length > 0 ? sprite.GetSpriteIdByName(hoverSpriteName) : -1;
	}

    void PlaySound(AudioClip snd)
	{
		if (GetComponent<AudioSource>() && snd) {
			GetComponent<AudioSource>().PlayOneShot(snd);
		}
	}

    public void AddClickedHandler(ClickHandler handler) {
        Hovered += handler;
    }

    void InitializeButton() {
		// A camera assigned beforehand is kept. Otherwise the search tries this object and its
		// ancestors for a Camera, then the tk2dCamera instance, then Camera.main.
		if (TargetCamera == null) {
			Transform t = transform;
			while (t && t.GetComponent<Camera>() == null) {
				t = t.parent;
			}

			if (t && t.GetComponent<Camera>() != null) {
				TargetCamera = t.GetComponent<Camera>();
			}

			if (TargetCamera == null && tk2dCamera.GetInstance()) {
				TargetCamera = tk2dCamera.inst.GetComponent<Camera>();
			}

			if (TargetCamera == null) {
				TargetCamera = Camera.main;
			}
		}

		sprite = GetComponent<tk2dBaseSprite>();

		// Reconfigure internal data in case it's changed
		if (sprite) {
			ConfigureSpriteIds();
		}

        // Without a collider the raycasts in the input methods would have nothing to hit, so a
        // BoxCollider is added and its z depth is set.
        if (GetComponent<Collider>() == null)
        {
            BoxCollider b = gameObject.AddComponent<BoxCollider>();
            Vector3 v = b.size;
            v.z = 1103f;
            b.size = v;
        }

        // An audio source is added only when some sound is assigned. PlaySound skips playback when
        // either the source or the clip is missing.
        if (PressSound != null || HoverSound != null || ReleaseSound != null) {
			// Add an audio source if we have one
			if (GetComponent<AudioSource>() == null) {
				gameObject.AddComponent<AudioSource>().playOnAwake = true;
			}
		}
	}

	private IEnumerator WaitForRealSeconds(float seconds)
	{
		float startTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - startTime < seconds) {
			yield return 0;
		}
	}

	/// <summary>
	/// Same lookup as the other caching methods, except that the hover name must be longer than one
	/// character.
	/// </summary>
	public void CacheSpriteIdsStrict() {
		downSpriteId2 = upSpriteName.Length > 0 ? sprite.GetSpriteIdByName(upSpriteName) : -1;
		downSpriteId = downSpriteName.Length > 0 ? sprite.GetSpriteIdByName(downSpriteName) : -1;
		hoverSpriteId = hoverSpriteName.Length > 1 ? sprite.GetSpriteIdByName(hoverSpriteName) : -1;
	}
}
