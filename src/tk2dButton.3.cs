/*
 * Sets up a clickable tk2d button and handles its input on a partial MonoBehaviour. The setup
 * methods pick a camera, cache sprite ids, and add a collider and audio source if the object has
 * none, so setup must run before PollInput, which casts rays from TargetCamera against that
 * collider. A hit starts a touch coroutine; the iterator factories return hand-built iterator
 * objects that carry this button as Owner plus their parameters. Listeners are added to and
 * removed from shared delegate fields through a lock-free compare-and-swap loop, and inputLocked
 * is shared state that stops polling until ResetInputLock clears it.
 */
using System;

using System.Collections;

using System.Threading;

using UnityEngine;

public partial class tk2dButton : MonoBehaviour
{
    /// <summary>
    /// Removes the handler from the Hovered delegate without a lock. The loop builds a new list
    /// from the snapshot and writes it only if Hovered still equals that snapshot; if another
    /// thread swapped in a list meanwhile, CompareExchange returns that list and the loop retries
    /// on it. Removing a handler that is not in the list leaves the list unchanged.
    /// </summary>
    public void remove_Pressed(ClickHandler handler)
    {
        ClickHandler current = Hovered;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref Hovered, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Resolves TargetCamera, caches sprite ids, and adds a collider and audio source if missing;
    /// PollInput needs both the camera and the collider.
    /// </summary>
    private void PrepareButton()
    {
        if (TargetCamera == null)
        {
            // Walks up from this transform to the first ancestor that has a Camera; the loop stops
            // with node null when none is found.
            Transform node = transform;
            for (; node && node.GetComponent<Camera>() == null; node = node.parent)
            {
            }
            if (node && node.GetComponent<Camera>() != null)
            {
                TargetCamera = node.GetComponent<Camera>();
            }
            // Fallbacks run in order: the tk2dCamera instance, then Camera.main, each only while
            // no camera has been found yet.
            if (TargetCamera == null && tk2dCamera.Instance != null)
            {
                TargetCamera = tk2dCamera.GetInstance().GetComponent<Camera>();
            }
            if (TargetCamera == null)
            {
                TargetCamera = Camera.main;
            }
        }
        sprite = GetComponent<tk2dBaseSprite>();
        if (sprite)
        {
            RefreshSpriteIdsAlt();
        }
        if (GetComponent<Collider>() == null)
        {
            // The new box keeps the x and y size it is created with, and its depth (z) is set to
            // 64 units.
            BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
            Vector3 size = boxCollider.size;
            size.z = 64f;
            boxCollider.size = size;
        }
        // An AudioSource is added only when at least one of the three clips is assigned, so
        // PlayClip has a source to use.
        if (PressSound != null || HoverSound != null || ReleaseSound != null)
        {
            if (GetComponent<AudioSource>() == null)
            {
                gameObject.AddComponent<AudioSource>().playOnAwake = true;
            }
        }
    }

    /// <summary>
    /// Stores -1 when a name is too short: up and down names need at least two characters, the
    /// hover name at least one. For example, an up name of length 1 gives downSpriteId2 = -1
    /// without a lookup. sprite must be set before any lookup runs.
    /// </summary>
    public void UpdateSpriteIds()
    {
        downSpriteId2 = upSpriteName.Length > 1 ? sprite.GetSpriteIdByName(upSpriteName) : -1;
        downSpriteId = downSpriteName.Length > 1 ? sprite.GetSpriteIdByName(downSpriteName) : -1;
        hoverSpriteId = hoverSpriteName.Length > 0 ? sprite.GetSpriteIdByName(hoverSpriteName) : -1;
    }

    /// <summary>
    /// Returns a TouchRoutine iterator started in state 0 that carries this button and the finger
    /// id.
    /// </summary>
    private IEnumerator TouchPressRoutine(int fingerId)
    {
        return new TouchRoutine(0) { Owner = this, fingerId = fingerId };
    }

    /// <summary>
    /// Adds the handler to Hovered with the same retry-until-unchanged compare-and-swap loop used
    /// by the remove accessors.
    /// </summary>
    public void add_Hovered(ClickHandler handler)
    {
        ClickHandler current = Hovered;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref Hovered, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Adds the handler to the Hovered delegate through the compare-and-swap loop.
    /// </summary>
    public void add_Drag(ClickHandler handler)
    {
        ClickHandler current = Hovered;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref Hovered, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Removes the handler from the Hovered delegate through the compare-and-swap loop.
    /// </summary>
    public void remove_Drag(ClickHandler handler)
    {
        ClickHandler current = Hovered;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref Hovered, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Checks new touches and the left mouse button against this button's collider and starts a
    /// coroutine on a hit. TargetCamera and the collider must already exist, so a setup method has
    /// to run first.
    /// </summary>
    private void PollInput()
    {
        if (inputLocked)
        {
            return;
        }
        // Set after a touch hit so the same frame does not also handle the mouse press.
        bool detected = false;
        if (Input.multiTouchEnabled)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                // Only touches that began this frame are tested, so a held finger does not start a
                // second routine.
                if (touch.phase == TouchPhase.Began)
                {
                    Ray ray = TargetCamera.ScreenPointToRay(touch.position);
                    RaycastHit hit;
                    // The collider ray reaches up to 701 units. The second ray stops 38 units
                    // short of the hit, so any other collider in that span blocks the press; with
                    // a hit at 100 the check covers 0 to 62.
                    if (GetComponent<Collider>().Raycast(ray, out hit, 701f) && !Physics.Raycast(ray, hit.distance - 38f))
                    {
                        StartCoroutine(TouchDelayRoutine(touch.fingerId));
                        detected = true;
                        // Only the first touch that hits starts a routine.
                        break;
                    }
                }
            }
        }
        if (!detected && Input.GetMouseButtonDown(0))
        {
            Ray ray = TargetCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The mouse ray reaches 567 units and uses the same 38-unit blocking check as touches.
            if (GetComponent<Collider>().Raycast(ray, out hit, 567f) && !Physics.Raycast(ray, hit.distance - 38f))
            {
                // The mouse path passes -1 where the touch path passes a finger id.
                StartCoroutine(FingerTouchRoutine(-1));
            }
        }
    }

    /// <summary>
    /// Removes the handler from the Released delegate through the compare-and-swap loop.
    /// </summary>
    public void remove_Hold(ClickHandler handler)
    {
        ClickHandler current = Released;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref Released, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Same setup steps as PrepareButton, but the new box depth is 153, CacheSpriteIds fills the
    /// ids, and an added AudioSource does not play on awake.
    /// </summary>
    private void SetupTrigger64()
    {
        if (TargetCamera == null)
        {
            Transform node = transform;
            for (; node && node.GetComponent<Camera>() == null; node = node.parent)
            {
            }
            if (node && node.GetComponent<Camera>() != null)
            {
                TargetCamera = node.GetComponent<Camera>();
            }
            if (TargetCamera == null && tk2dCamera.GetInstance() != null)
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
        {
            CacheSpriteIds();
        }
        if (GetComponent<Collider>() == null)
        {
            BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
            Vector3 size = boxCollider.size;
            size.z = 153f;
            boxCollider.size = size;
        }
        if (PressSound != null || HoverSound != null || ReleaseSound != null)
        {
            if (GetComponent<AudioSource>() == null)
            {
                gameObject.AddComponent<AudioSource>().playOnAwake = false;
            }
        }
    }

    /// <summary>
    /// Removes the handler from the Hovered delegate through the compare-and-swap loop.
    /// </summary>
    public void remove_Hover(ClickHandler handler)
    {
        ClickHandler current = Hovered;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref Hovered, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Removes the handler from the Pressed delegate through the compare-and-swap loop.
    /// </summary>
    public void remove_Click(ClickHandler handler)
    {
        ClickHandler current = Pressed;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref Pressed, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Clearing this flag lets PollInput handle input again.
    /// </summary>
    private void ResetInputLock()
    {
        inputLocked = false;
    }

    /// <summary>
    /// Returns a ClickDelayIterator started in state 0 that holds the wait in seconds.
    /// </summary>
    private IEnumerator DelayRoutine(float seconds)
    {
        return new ClickDelayIterator(0) { seconds = seconds };
    }

    /// <summary>
    /// Removes the handler from the Released2 delegate through the compare-and-swap loop.
    /// </summary>
    public void remove_Tap(ClickHandler handler)
    {
        ClickHandler current = Released2;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref Released2, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Same setup steps as PrepareButton, with a box depth of 606, CacheSpriteIdsAlt for the ids
    /// and the tk2dCamera instance checked through FindInstance.
    /// </summary>
    private void PrepareButtonAlt()
    {
        if (TargetCamera == null)
        {
            Transform node = transform;
            for (; node && node.GetComponent<Camera>() == null; node = node.parent)
            {
            }
            if (node && node.GetComponent<Camera>() != null)
            {
                TargetCamera = node.GetComponent<Camera>();
            }
            if (TargetCamera == null && tk2dCamera.FindInstance() != null)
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
        {
            CacheSpriteIdsAlt();
        }
        if (GetComponent<Collider>() == null)
        {
            BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
            Vector3 size = boxCollider.size;
            size.z = 606f;
            boxCollider.size = size;
        }
        if (PressSound != null || HoverSound != null || ReleaseSound != null)
        {
            if (GetComponent<AudioSource>() == null)
            {
                gameObject.AddComponent<AudioSource>().playOnAwake = true;
            }
        }
    }

    /// <summary>
    /// Plays the clip only when both an AudioSource and the clip exist. PlayOneShot lets clips
    /// overlap instead of cutting off one already playing.
    /// </summary>
    private void PlayClip(AudioClip clip)
    {
        if (GetComponent<AudioSource>() && clip)
        {
            GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }

    /// <summary>
    /// Same checks and one-shot playback as PlayClip.
    /// </summary>
    private void PlayClipOnce(AudioClip clip)
    {
        if (GetComponent<AudioSource>() && clip)
        {
            GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }

    /// <summary>
    /// Adds the handler to the Released2 delegate through the compare-and-swap loop.
    /// </summary>
    public void add_Tap(ClickHandler handler)
    {
        ClickHandler current = Released2;
        ClickHandler previous;
        do
        {
            previous = current;
            ClickHandler updated = (ClickHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref Released2, updated, previous);
        }
        while (!ReferenceEquals(current, previous));
    }

    /// <summary>
    /// Builds the same TouchRoutine iterator as TouchPressRoutine, with this button as owner and
    /// the given finger id.
    /// </summary>
    private IEnumerator BeginTouchRoutine(int fingerId)
    {
        return new TouchRoutine(0) { Owner = this, fingerId = fingerId };
    }

    /// <summary>
    /// Returns a PressScaleIterator started in state 0 that holds this button, the resting scale
    /// and the start and end scale factors.
    /// </summary>
    private IEnumerator ScaleRoutine(Vector3 defaultScale, float startScale, float endScale)
    {
        return new PressScaleIterator(0) { Owner = this, defaultScale = defaultScale, startScale = startScale, endScale = endScale };
    }

    /// <summary>
    /// Same setup steps as PrepareButton, with a box depth of 263, ResolveSpriteIds2 for the ids,
    /// and an added AudioSource that does not play on awake.
    /// </summary>
    private void SetupTrigger263()
    {
        if (TargetCamera == null)
        {
            Transform node = transform;
            for (; node && node.GetComponent<Camera>() == null; node = node.parent)
            {
            }
            if (node && node.GetComponent<Camera>() != null)
            {
                TargetCamera = node.GetComponent<Camera>();
            }
            if (TargetCamera == null && tk2dCamera.Instance != null)
            {
                TargetCamera = tk2dCamera.ResolveInstance().GetComponent<Camera>();
            }
            if (TargetCamera == null)
            {
                TargetCamera = Camera.main;
            }
        }
        sprite = GetComponent<tk2dBaseSprite>();
        if (sprite)
        {
            ResolveSpriteIds2();
        }
        if (GetComponent<Collider>() == null)
        {
            BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
            Vector3 size = boxCollider.size;
            size.z = 263f;
            boxCollider.size = size;
        }
        if (PressSound != null || HoverSound != null || ReleaseSound != null)
        {
            if (GetComponent<AudioSource>() == null)
            {
                gameObject.AddComponent<AudioSource>().playOnAwake = false;
            }
        }
    }
}
