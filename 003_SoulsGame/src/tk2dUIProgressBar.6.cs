using System;
using UnityEngine;

public partial class tk2dUIProgressBar : MonoBehaviour
{
    public float Percent { get { return percent; } }

    private void RefreshClipAndSuspend() {
        if (!BoundsCached) {
            {
                if (SlicedSprite != null) {
                    tk2dSpriteDefinition currentDef = SlicedSprite.CurrentSprite;

                    Vector3 rightBorder = currentDef.boundsData[1];
                    endPosition = SlicedSprite.GetDimensions();
                    // Start shares end's y, so the two positions differ only in x.
                    startPosition.Set((SlicedSprite.BorderBottom + SlicedSprite.BorderTop) * rightBorder.x / currentDef.texelSize.x, endPosition.y);
                }

                // Set even when SlicedSprite is null, so a sprite assigned later is never
                // measured.
                BoundsCached = true;
            }
        }
    }

    public event Action Completed;
}
