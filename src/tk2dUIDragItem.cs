/// <summary>
/// Makes a UI item follow the pointer while it is held. Pressing subscribes a position update to
/// the manager's PostUpdate event, and releasing or disabling unsubscribes it. Each update projects
/// the touch into world space and adds the offset captured on press.
/// </summary>
[UnityEngine.AddComponentMenu("2D Toolkit/UI/tk2dUIDragItem")]
public class tk2dUIDragItem
            : tk2dUIBaseItemControl
{
    public tk2dUIManager uiCamera;

    private bool isBeingDragged = false;
    /// <summary>
    /// World-space gap between the item and the projected touch, captured in ButtonDown.
    /// </summary>
    private UnityEngine.Vector3 offset = UnityEngine.Vector3.zero;

    void OnEnable()
    {
        if (Item)
        {
            Item.OnDown += ButtonDown;
            Item.OnRelease += ButtonRelease;
        }
    }

    void OnDisable()
    {
        if (Item)
        {
            Item.OnDown -= ButtonDown;
            Item.OnRelease -= ButtonRelease;
        }
        if (isBeingDragged)
        {
            // Checks ExistingInstance first, so disabling during shutdown doesn't go through
            // Instance after the manager is gone.
            if (tk2dUIManager.ExistingInstance != null)
            {
                tk2dUIManager.Instance.PostUpdate -= UpdatePosition;
            }
            isBeingDragged = false;
        }
    }

    void UpdatePosition()
    {
        transform.position = CalculateNewPos();
    }

    UnityEngine.Vector3 CalculateNewPos()
    {
        UnityEngine.Vector2 touchPos = Item.Touch.position;
        UnityEngine.Camera uiCam = tk2dUIManager.Instance.GetUICameraForControl(base.gameObject);
        // The z passed is the item's depth relative to the camera, so the touch lands on the
        // item's plane.
        UnityEngine.Vector3 newPos = uiCam.ScreenToWorldPoint(new UnityEngine.Vector3(touchPos.x, touchPos.y, transform.position.z - uiCam.transform.position.z));
        newPos.z = transform.position.z;
        newPos += offset;
        return newPos;
    }

    public void ButtonDown()
    {
        // The flag stops a second press from subscribing UpdatePosition twice.
        if (!isBeingDragged)
        {
            tk2dUIManager.Instance.PostUpdate += UpdatePosition;
        }
        isBeingDragged = true;
        // Offset is zeroed first so CalculateNewPos returns the raw touch position. For example,
        // an item at x=5 and a touch at x=3 give an offset of 2, so the item doesn't jump.
        offset = UnityEngine.Vector3.zero;
        UnityEngine.Vector3 newPos = CalculateNewPos();
        offset = transform.position - newPos;
    }

    public void ButtonRelease()
    {
        if (isBeingDragged)
        {
            tk2dUIManager.Instance.PostUpdate -= UpdatePosition;
        }
        isBeingDragged = false;
    }
}
