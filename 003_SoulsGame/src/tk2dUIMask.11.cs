using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
    /// <summary>
    /// Grows or shrinks the masking region by the given offsets, keeping its anchor point in place, and rebuilds it.
    /// </summary>
    public void ReshapeBounds(Vector3 dMin, Vector3 dMax)
    {
        Vector3 adjustedSize = new Vector3(MaskSize.x, MaskSize.y);

        Vector3 offset = Vector3.zero;
        switch (AnchorPoint)
        {
            case tk2dBaseSprite.Anchor.LowerLeft:
                offset.Set(0, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerCenter:
                offset.Set(0.5f, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerRight:
                offset.Set(1, 0, 0);
                break;

            case tk2dBaseSprite.Anchor.MiddleLeft:
                offset.Set(0, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleCenter:
                offset.Set(0.5f, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleRight:
                offset.Set(1, 0.5f, 0);
                break;

            case tk2dBaseSprite.Anchor.UpperLeft:
                offset.Set(0, 1, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperCenter:
                offset.Set(0.5f, 1, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperRight:
                offset.Set(1, 1, 0);
                break;
        }

        // Lower-left corner relative to the pivot. For example, MiddleCenter on 10x10 gives
        // (-5,-5).
        offset = Vector3.Scale(offset, adjustedSize) * -1;

        // New size. For example, dMin (0,0) and dMax (4,0) on 10x10 give 14x10.
        Vector3 extraSize = (adjustedSize + dMax) - (dMin);
        // Same corner at the new size, (-7,-5) here. A zero dimension yields 0 rather than
        // dividing by zero.
        Vector3 scale = new Vector3(
            Mathf.Approximately(adjustedSize.x, 0) ? 0 : offset.x * extraSize.x / adjustedSize.x,
            Mathf.Approximately(adjustedSize.y, 0) ? 0 : offset.y * extraSize.y / adjustedSize.y);

        // Pivot shift keeping the anchor fraction: (-5,-5) + (0,0) - (-7,-5) = (2,0).
        Vector3 finalOffset = offset + (dMin) - scale; 
        finalOffset.z = 0;

        // The offset is local, so the object's rotation and scale apply.
        transform.position = transform.TransformPoint(finalOffset);

        MaskSize = new Vector2(extraSize.x, extraSize.y);

        Build();
    }
}
