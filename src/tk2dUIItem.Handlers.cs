using System;
using UnityEngine;

/// <summary>
/// Base UI widget class for tk2dUI
/// </summary>
public partial class tk2dUIItem : MonoBehaviour
{
    /// <summary>
    /// Removes from OnHoverOut, just as RemoveReleasedHandler does; removing a handler that was
    /// never added does nothing.
    /// </summary>
    public void UnsubscribeClicked(Action handler) { OnHoverOut -= handler; }

    public TouchData GetCurrentState() { return CurrentState; }

    public void RemoveReleasedHandler(Action handler) { OnHoverOut -= handler; }

    /// <summary>
    /// Handlers go on OnClickItem and receive this item.
    /// </summary>
    public void SubscribeItemEvent(Action<tk2dUIItem> handler) { OnClickItem += handler; }

    public void SetIsChildFlag(bool flag) { isChildOfAnotherUIItem = flag; }


    /// <summary>
    /// Adds the handler to OnHoverOut, not OnRelease, so it runs whenever OnHoverOut is raised.
    /// </summary>
    public void SubscribeClicked(Action handler) { OnHoverOut += handler; }
}


[System.Serializable]
public class tk2dUILayoutItem
{
    public float fillPercentage = -1; // how much of the available empty space this object takes up, if it's inside a stackable
    public float sizeProportion = 1; // the amount of the available size given to this script to fill
    public Vector3 oldPos = Vector3.zero; // in local space

    public tk2dBaseSprite sprite;
    public tk2dUIMask UIMask;
    public tk2dUILayout layout;
    public GameObject gameObj;
    public bool snapLeft, snapRight, snapTop, snapBottom; // edge the object should stick to, if fixedSize is true
    public bool fixedSize;
    public bool inLayoutList;
    public int childDepth = 0; //for animations: depth of the layoutItem in its parent
}
