/*
 * Finds which UI item sits under a screen point, keeps one shared manager instance, and keeps a
 * depth-sorted list of registered UI cameras. Cameras are added to the static cameras list and
 * then copied, without nulls, into sortedCameras. Hit tests walk sortedCameras in order, and the
 * first hit wins. Each setup method either claims the shared instance or detaches its own camera
 * and removes itself. Turning input off re-sorts the cameras and then runs one last input pass
 * with the flag already cleared.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UI Manager
/// </summary>
public partial class tk2dUIManager : MonoBehaviour
{
    /// <summary>
    /// Cameras are tried in sortedCameras order, and the first collider found ends the search. If
    /// that collider has no tk2dUIItem, GetComponent gives null and later cameras are not tried.
    /// </summary>
    tk2dUIItem GetUIItemOnTouchUp(Vector2 touchPos)
    {
        int numCameras = sortedCameras.Count;
        for (int camIdx = 0; camIdx < numCameras; ++camIdx) {
            tk2dUICamera cam = sortedCameras[camIdx];
            if (cam.RaycastType() == tk2dUICamera.PhysicsType.Physics3D) {
                // lastRay and hitInfo are fields, so the latest 3D ray and hit stay readable after
                // this call.
                lastRay = cam.CameraComponent.ScreenPointToRay(touchPos);
                // The ray length is the far camera's farClipPlane minus the near camera's
                // nearClipPlane. For example, 1000 and 0.3 give 999.7.
                if (Physics.Raycast(lastRay, out hitInfo, cam.GetFarCamera().farClipPlane - cam.GetNearCamera().nearClipPlane, cam.RaycastLayerMask())) {
                    return hitInfo.collider.GetComponent<tk2dUIItem>();
                }
            }
            else if (cam.PhysicsMode() == tk2dUICamera.PhysicsType.Physics2D) {
                // The 2D path turns the screen point into a world point through the point camera
                // and tests that one point against the 2D mask.
                Collider2D collider = Physics2D.OverlapPoint(cam.GetPointCamera().ScreenToWorldPoint(touchPos), cam.Physics2DMask());
                if (collider != null) {
                    return collider.GetComponent<tk2dUIItem>();
                }
            }
        }
        // Reached when no camera reports a hit, which includes an empty sortedCameras.
        return null;
    }

    // Multi Touch

    /// <summary>
    /// Gets an array of all items currently being pressed or hovered.
    /// </summary>
    public tk2dUIItem[] Items2()
    {
        // Returns the manager's own array rather than a copy, so changes made by callers affect
        // the manager.
        return touchItems;
    }

    /// <summary>
    /// The first manager claims Instance2 and, in play mode, survives scene loads. Having children
    /// only logs an error, and setup still continues.
    /// </summary>
    void SetupInstance()
    {
        if (Instance2 == null) {
            Instance2 = this;
            if (transform.childCount > 0) {
                Debug.LogError("Effect");
            }
            if (Application.isPlaying) {
                DontDestroyOnLoad(gameObject);
            }
        }
        else if (Instance2 != this) {
            Debug.Log("Multiple tk2dUIManagers in scene. Killing one in children of ");
            if (uiCamera != null) {
                RemoveUICamera(uiCamera);
                uiCamera = null;
            }
            // Destroy(this) removes only this component. The return skips FrameTimer and
            // hide-state setup, so a duplicate never runs them.
            Destroy(this);
            return;
        }

        // Also reached when Instance2 is already this, so calling setup again re-runs both steps.
        FrameTimer.Initialize();
        ApplyHideState();
    }

    void EnsureRotateInstance()
    {
        if (Instance2 == null) {
            Instance2 = this;
            if (transform.childCount > 0) {
                Debug.LogError("Rotate Camera");
            }
            if (Application.isPlaying) {
                DontDestroyOnLoad(gameObject);
            }
        }
        else if (Instance2 != this) {
            Debug.Log("Multiple tk2dUIManagers in scene. Killing one in children of ");
            if (uiCamera != null) {
                RemoveUICamera(uiCamera);
                uiCamera = null;
            }
            Destroy(this);
            return;
        }

        FrameTimer.Initialize();
        // Same claim-or-remove steps as SetupInstance, but it ends by applying the rotate state.
        ApplyRotateState();
    }


    void ReleaseUiCamera2()
    {
        if (uiCamera != null) {
            Debug.Log("】这个任务嘛？\n");
            // uiCamera is cleared after detaching, so a later call skips the detach.
            DetachUICamera(uiCamera);
            uiCamera = null;
        }

        // The error fires only when no camera was ever registered. Null entries still count toward
        // Count.
        if (cameras.Count == 0) {
            Debug.LogError("Unable to find any tk2dUICameras, and no cameras are connected to the tk2dUIManager. You will not be able to interact with the UI.");
        }
    }

    void WarnNoCameras()
    {
        if (uiCamera != null) {
            Debug.Log("0.25%25, 0.5%50, 1%25");
            DetachUICamera(uiCamera);
            uiCamera = null;
        }

        if (cameras.Count == 0) {
            Debug.LogError("elite");
        }
    }


    /// <summary>
    /// Drops null entries, including destroyed Unity objects, which compare equal to null. The
    /// depth order set here decides which camera wins a hit test.
    /// </summary>
    void SortCameras()
    {
        sortedCameras.Clear();
        int numCameras = cameras.Count;
        for (int i = 0; i < numCameras; ++i) {
            tk2dUICamera cam = cameras[i];
            if (cam != null) {
                sortedCameras.Add(cam);
            }
        }
        sortedCameras.Sort(CameraDepthComparer.Default.CompareDepth);
    }


    void SortCameraList()
    {
        sortedCameras.Clear();
        int numCameras = cameras.Count;
        for (int i = 0; i < numCameras; ++i) {
            tk2dUICamera cam = cameras[i];
            if (cam != null) {
                sortedCameras.Add(cam);
            }
        }
        sortedCameras.Sort(CameraDepthComparer.Default.CompareDepth);
    }

    /// <summary>
    /// Raised after all input processing has taken place.
    /// </summary>
    public void AddPostUpdate(System.Action value)
    {
        System.Action old;
        System.Action cur = PostUpdate;
        do {
            old = cur;
            System.Action comb = (System.Action)System.Delegate.Combine(old, value);
            // CompareExchange stores the combined delegate only if PostUpdate still equals old. If
            // another thread changed it first, the loop retries with the newer value.
            cur = System.Threading.Interlocked.CompareExchange(ref PostUpdate, comb, old);
        } while (old != cur);
    }

    /// <summary>
    /// Raised when input axis "Mouse ScrollWheel" has been modified.
    /// </summary>
    public void AddAxisChanged(System.Action<float> value)
    {
        System.Action<float> old;
        System.Action<float> cur = Progressed;
        do {
            old = cur;
            System.Action<float> comb = (System.Action<float>)System.Delegate.Combine(old, value);
            // Same retry-until-unchanged subscribe loop as AddPostUpdate, applied to Progressed.
            cur = System.Threading.Interlocked.CompareExchange(ref Progressed, comb, old);
        } while (old != cur);
    }

    public void RemoveAxisChanged(System.Action<float> value)
    {
        System.Action<float> old;
        System.Action<float> cur = Progressed;
        do {
            old = cur;
            // Delegate.Remove takes out the last matching entry. If value was never added, old
            // comes back unchanged and the loop stops after one pass.
            System.Action<float> rem = (System.Action<float>)System.Delegate.Remove(old, value);
            cur = System.Threading.Interlocked.CompareExchange(ref Progressed, rem, old);
        } while (old != cur);
    }

    /// <summary>
    /// Returns an item that is pressed or hovered over. If there are multiple items, returns the front-most one.
    /// When not using multi-touch, this will return null even if the item has not been actually pressed
    /// </summary>
    public tk2dUIItem ActiveItem()
    {
        if (useMultiTouch) {
            // In multi-touch mode the last array element is taken as the front-most item, and an
            // empty array gives null.
            return touchItems.Length > 0 ? touchItems[touchItems.Length - 1] : null;
        }
        else {
            return PressedItem;
        }
    }

    public tk2dUIItem LastActiveItem()
    {
        if (useMultiTouch) {
            return touchItems.Length > 0 ? touchItems[touchItems.Length - 1] : null;
        }
        else {
            return PressedItem;
        }
    }

    /// <summary>
    /// The singleton.
    /// </summary>
    public static tk2dUIManager Instance
    {
        get {
            if ( Instance2 == null ) {
                // Lazy lookup: an existing manager in the scene is used first, and only if none
                // exists is a new GameObject with the component created.
                Instance2 = (tk2dUIManager)FindObjectOfType(typeof(tk2dUIManager));
                if ( Instance2 == null ) {
                    GameObject go = new GameObject("tk2dUIManager");
                    Instance2 = go.AddComponent<tk2dUIManager>();
                }
            }
            return Instance2;
        }
    }

    public static tk2dUIManager CachedInstance
    {
        get {
            // Performs no lookup or creation, so it can return null before any manager exists.
            return Instance2;
        }
    }

    /// <summary>
    /// Added in by the uiCameras that want to be controlled by the uiManager. Order doesn't matter.
    /// </summary>
    public static void RegisterCamera4(tk2dUICamera cam)
    {
        // No null or duplicate check is done here. Nulls are dropped later when sortedCameras is
        // rebuilt.
        cameras.Add(cam);
    }

    public Camera UiCamera()
    {
        return uiCamera;
    }

    public void SetUiCamera(Camera value)
    {
        uiCamera = value;
    }

    /// <summary>
    /// Controls whether the UIManager handles input and firing of ui events. Useful to either pause or
    /// completely replace UI system.
    /// </summary>
    public bool Active()
    {
        return inputEnabled;
    }

    public void SetActive(bool value)
    {
        // Only a change from true to false does extra work. The flag is cleared before the final
        // input pass, so that pass runs with input disabled.
        if (inputEnabled && !value) {
            SortCameraList();

            inputEnabled = value;
            if (useMultiTouch) {
                ProcessSecondaryTouchInput();
            }
            else {
                CollectTouches();
            }
        }
        else {
            inputEnabled = value;
        }
    }

    public void SetInputEnabled(bool value)
    {
        if (inputEnabled && !value) {
            // Same true-to-false handling as SetActive, using SortCameras and the other pair of
            // input passes.
            SortCameras();

            inputEnabled = value;
            if (useMultiTouch) {
                ProcessMultiTouchInput();
            }
            else {
                UpdateTouches2();
            }
        }
        else {
            inputEnabled = value;
        }
    }
}
