using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UI Layout. Moves and resizes a set of layout items when the layout is reshaped.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/Core/tk2dUILayout")]
public class tk2dUILayout : MonoBehaviour
{
    public Vector3 MinOffset = new Vector3(0, -1, 0);
    public Vector3 MaxOffset = new Vector3(1, 0, 0);

    /// <summary>
    /// List of items that belong in this layout.	
    /// </summary>
    public List<tk2dUILayoutItem> Items = new List<tk2dUILayoutItem>();

    /// <summary>
    /// Optional event handler callback. Invoked when the layout is reshaped.
    /// </summary>
    public event System.Action<Vector3, Vector3> Reshaped;

    /// <summary>
    /// When set, the box collider on this object is moved and resized along with the layout.
    /// </summary>
    public bool ColliderNeedsSync;

    /// <summary>
    /// This is the main reshape method. For an object with children it will move the children around, rather than
    /// reshape the object itself.
    /// </summary>
    /// <param name="dMin">
    /// The change of the bottom-left of the layout (unscaled local space).
    /// </param>
    /// <param name="dMax">
    /// The change of the top-right of the layout (unscaled local space).
    /// </param>
    /// <param name="specifyBestFit">
    /// If true, items snapped to an edge are moved or resized along with that edge.
    /// </param>
    public virtual void Reshape(Vector3 dMin, Vector3 dMax, bool specifyBestFit)
    {
        foreach (tk2dUILayoutItem item in Items)
        {
            // World positions are recorded before the transform moves. Items that follow it can
            // then have that drag undone below, so only the snapped edges move them.
            item.oldPos = item.gameObj.transform.position;
        }

        MinOffset += dMin;
        MaxOffset += dMax;

        // Keep the origin at the top-left corner of the layout
        Vector3 boundsChange = new Vector3(MinOffset.x, MaxOffset.y);
        // Recentres the transform so that MinOffset.x and MaxOffset.y become zero, keeping the
        // origin at the top-left. For example, offsets (0,-1) and (1,0) with changes (0.5,0) and
        // (0,0.25) give a bounds change of (0.5,0.25). After it, MinOffset is (0,-1.25) and
        // MaxOffset is (0.5,0).
        transform.position += transform.localToWorldMatrix.MultiplyVector(boundsChange);

        MinOffset -= boundsChange;
        MaxOffset -= boundsChange;

        // move colliders
        if (ColliderNeedsSync)
        {
            BoxCollider collider = GetComponent<BoxCollider>();
            if (collider != null)
            {
                // The centre shifts by the mean of the two edge changes, less the transform move
                // already applied.
                collider.center += (dMin + dMax) * 0.5f - boundsChange;
                collider.size += dMax - dMin;
            }
        }

        // apply moves
        foreach (tk2dUILayoutItem child in Items)
        {
		    Vector3 moveChange = transform.worldToLocalMatrix.MultiplyVector(child.gameObj.transform.position - child.oldPos);
            Vector3 min = -moveChange;
            Vector3 max = -moveChange;

            if (specifyBestFit)
            {
                // For each edge, snapLeft and snapBottom win over their opposites. An item snapped
                // to one side only is translated by that side's change, not resized.
                min.x += child.snapLeft ? dMin.x : (child.snapRight ? dMax.x : 0f);
                min.y += child.snapBottom ? dMin.y : (child.snapTop ? dMax.y : 0f);
                max.x += child.snapRight ? dMax.x : (child.snapLeft ? dMin.x : 0f);
                max.y += child.snapTop ? dMax.y : (child.snapBottom ? dMin.y : 0f);
            }
            
		    // Only items with a sprite, mask or layout have min and max re-expressed through this
		    // matrix.
		    if (child.sprite != null || child.UIMask != null || child.layout != null)
		    {
			    Matrix4x4 m = (child.gameObj.transform.worldToLocalMatrix) * (transform.localToWorldMatrix);
			    min = m.MultiplyVector(min);
			    max = m.MultiplyVector(max);
		    }
            
		    // Only the first of sprite, UIMask and layout that is present is reshaped.
		    if (child.sprite != null)
		    {
			    child.sprite.ReshapeBounds(min, max);
		    }
            else if (child.UIMask != null)
            {
                child.UIMask.ReshapeBounds(min, max);
            }
		    else if (child.layout != null)
		    {
			    // Nested layouts always follow snapping, even when specifyBestFit is false.
			    child.layout.Reshape(min, max, true);
		    }
		    else 
		    {
                // Plain objects are only moved. If snapped to both sides on an axis, they move by
                // the mean of the two edge changes.
                Vector3 deltaPos = min;
                if (child.snapLeft && child.snapRight) {
                    deltaPos.x = 0.5f * (min.x + max.x);
                }
                if (child.snapTop && child.snapBottom) {
                    deltaPos.y = 0.5f * (min.y + max.y);
                }
			    child.gameObj.transform.position += deltaPos;
		    }
        }

        if (Reshaped != null)
        {
            // Listeners get the requested edge changes, not the offsets after recentring.
            Reshaped(dMin, dMax);
        }
    }
    
    /// <summary>
    /// Repositions the children without changing the size of the layout.
    /// </summary>
    public void Refresh()
    {
        // With normalised offsets this moves nothing. It recentres offsets edited by hand and
        // raises Reshaped.
        Reshape (Vector3.zero, Vector3.zero, true);
    }
	  
    /// <summary>
    /// Sets the bounds of the layout from world space corner positions, moving
	/// and resizing the children accordingly.
	/// </summary>
    public void SetBounds(Vector3 newViewPos, Vector3 newDimensions) {
		Matrix4x4 worldToLocal = transform.worldToLocalMatrix;
		// The arguments are world-space min and max corners, turned into changes from the current
		// offsets.
		Reshape (worldToLocal.MultiplyPoint(newViewPos) - MinOffset, worldToLocal.MultiplyPoint(newDimensions) - MaxOffset, true);
	}
    
    
    /// <summary>
    /// Find the minimum bounds of the object (world space)
    /// </summary>
    /// <returns></returns>
    public Vector3 GetMinBounds ()
    {
        return transform.localToWorldMatrix.MultiplyPoint (MinOffset);
    }

    /// <summary>
    /// Find the maximum bounds of the object (world space)
    /// </summary>
    /// <returns></returns>
    public Vector3 GetMaxBounds ()
    {
        return transform.localToWorldMatrix.MultiplyPoint (MaxOffset);
    }

    public Vector3 GetMinWorldPoint ()
    {
        return transform.localToWorldMatrix.MultiplyPoint (MinOffset);
    }

    public Vector3 GetMaxWorldPoint ()
    {
        return transform.localToWorldMatrix.MultiplyPoint (MaxOffset);
    }
	
	public int Count {
		get { return Items.Count; }
	}

    private void Reset()
    {
        if (GetComponent<Collider>() != null)
        {
            BoxCollider bCollider = GetComponent<Collider>() as BoxCollider;
            if (bCollider != null)
            {
                Bounds bounds = bCollider.bounds;
                Matrix4x4 worldToLocal = transform.worldToLocalMatrix;
                Vector3 oldTransformPos = transform.position;

                // Fits the layout to the existing box collider. Children and the collider centre
                // are then shifted back by the transform move, so nothing shifts in the world.
                Reshape(worldToLocal.MultiplyPoint(bounds.min) - MinOffset, worldToLocal.MultiplyPoint(bounds.max) - MaxOffset, true);
                Vector3 deltaOffset = worldToLocal.MultiplyVector(transform.position - oldTransformPos);

                Transform t = transform;
                for (int i = 0; i < t.childCount; ++i)
                {
                    Transform child = t.GetChild(i);
                    child.localPosition = child.localPosition - deltaOffset;
                }

                bCollider.center = bCollider.center - deltaOffset;

                ColliderNeedsSync = true;
            }
        }
    }
}
