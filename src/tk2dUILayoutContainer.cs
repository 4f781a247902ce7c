using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A layout that places its items itself: when it is reshaped, the subclass sets the bounds of each
/// item's layout and records the size the items take up.
/// </summary>
public abstract class tk2dUILayoutContainer : tk2dUILayout
{
    /// <summary>
    /// Size the items take up (local space), set by the last layout.
    /// </summary>
    protected Vector2 numVerticalSections = Vector2.zero;

    /// <summary>
    /// Invoked after the items have been laid out.
    /// </summary>
    public event System.Action OnChangeContent;

    protected List<tk2dUILayoutItem> items {
        get { return Items; }
    }

    public Vector2 GetInnerSize() {
        return numVerticalSections;
    }

    protected abstract void ArrangeItems();

    public override void Reshape(Vector3 dMin, Vector3 dMax, bool updateChildren) {
        base.Reshape(dMin, dMax, updateChildren);
        ArrangeItems();
        if (OnChangeContent != null) {
            OnChangeContent();
        }
    }
}
