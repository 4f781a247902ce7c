/*
 * Plays a sprite-sheet animation by mapping elapsed time to a cell index, then sending that cell's
 * UV offset and size to the renderer only when the cell changes.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        private void Update()
        {
            // With fewer than two frames there is nothing to animate.
            if (frameCount < 2)
            {
                return;
            }
            if (elapsed < frameDuration)
            {
                elapsed += Time.smoothDeltaTime;
            }
            else if (_isLoop)
            {
                elapsed = 0f;
            }
            // With 8 frames and elapsed at half the duration, this gives frame 4. When elapsed
            // reaches the full duration it gives 8, which the clamp holds at the last frame.
            int num = (int)((float)frameCount * (elapsed / frameDuration));
            num = UnityExtensions.Clamp(num, 0, frameCount - 1);
            if (num == currentFrame)
            {
                return;
            }
            currentFrame = num;
            // This is row-major indexing: with 4 columns, frame 6 is row 1, column 2.
            int num2 = num / columns;
            int num3 = num - columns * num2;
            float x = cellWidth * (float)num3;
            float y = cellHeight * (float)num2;
            propertyBlock.SetVector("_UvOff", new Vector4(x, y, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
