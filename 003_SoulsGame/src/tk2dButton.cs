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
    tk2dBaseSprite sprite;

    bool inputLocked = false;

    private void Initialize()
    {
        if (TargetCamera == null)
        {
            Transform targetTransform = this.transform;
            // Walks up the parent chain until a transform with a Camera is found; the loop ends
            // with null after the root.
            while (targetTransform && !targetTransform.GetComponent<Camera>())
            {
                targetTransform = targetTransform.parent;
            }
            if (targetTransform && targetTransform.GetComponent<Camera>())
            {
                TargetCamera = targetTransform.GetComponent<Camera>();
            }
            // The order of fallbacks is: nearest ancestor camera, then tk2dCamera.Instance, then
            // Camera.main. A TargetCamera set in the inspector is never replaced.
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


        // A BoxCollider is added only when no collider of any kind is present. Only its depth is
        // changed; x and y keep their default size.
        if (GetComponent<Collider>() == null)
        {
            BoxCollider bc = (BoxCollider)gameObject.AddComponent<BoxCollider>();
            Vector3 size = bc.size;
            size.z = 1311f;
            bc.size = size;
        }
        
        // An AudioSource is added only when at least one clip is set. playOnAwake is off so that
        // it stays silent until PlaySound.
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
        // Re-enabling clears any lock set by LockInput.
        inputLocked = false;
    }
    
    void PlaySound(AudioClip sound)
    {
        // Does nothing when there is no AudioSource or the clip is null.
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
    /// Shrinks from startScale to endScale by 0.01 per frame, then grows back. For example, 1.0 to
    /// 0.9 takes about 10 frames each way. Each loop clamps on overshoot, because float steps may
    /// never equal the target exactly.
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
        Pressed += handler;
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
        Released2 -= handler;
    }

    public void AddClickHandler(ClickHandler handler)
    {
        Released += handler;
    }

    public void RemoveClickHandler2(ClickHandler handler)
    {
        Released2 += handler;
    }

    public void RemoveCancelHandler(ClickHandler handler)
    {
        Pressed += handler;
    }
}
