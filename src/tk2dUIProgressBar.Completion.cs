/*
 * Caches the sliced sprite's start and end sizes once, reapplies the stored percent through Value
 * at startup, and exposes a Completed event backed by a private delegate.
 */
using System;
using UnityEngine;

public partial class tk2dUIProgressBar : MonoBehaviour {
    private Vector2 startPosition = Vector2.zero;
    private Vector2 endPosition = Vector2.zero;
    private Vector2 currentPosition = Vector2.zero;
    public string CompletionMessage = "";

    private Action completedHandlers;

    /// <summary>
    /// Handlers are combined into completedHandlers; removing one that was never added leaves it
    /// unchanged.
    /// </summary>
    public event Action Completed {
        add { completedHandlers += value; }
        remove { completedHandlers -= value; }
    }

    void Start () {
        CacheSlicedBounds();
        Value = percent;
    }

    public float Percent { get { return percent; } }

    private void CacheSlicedBounds() {
        if (!BoundsCached) {
            {
                if (SlicedSprite != null) {
                    tk2dSpriteDefinition currentDef = SlicedSprite.CurrentSprite;

                    Vector3 rightBorder = currentDef.boundsData[1];
                    endPosition = SlicedSprite.dimensions;
                    // Start width is the summed left and right borders times boundsData[1].x over
                    // texelSize.x; height equals the full dimensions.
                    startPosition.Set((SlicedSprite.BorderLeft + SlicedSprite.BorderRight) * rightBorder.x / currentDef.texelSize.x, endPosition.y);
                }

                // Set even when SlicedSprite is null, so later calls never recompute.
                BoundsCached = true;
            }
        }
    }
}
