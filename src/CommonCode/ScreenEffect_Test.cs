/*
 * Each rendered frame, copies four inspector values into the inherited material and draws the
 * camera image through it, or passes the image through unchanged when no material is set.
 */
using UnityEngine;

namespace CommonCode
{
    public class ScreenEffect_Test : ScreenEffect
    {
        [Range(0, 2)]
        [SerializeField] private float _s = 1;
        [Range(0, 2)]
        [SerializeField] private float _b = 1;
        [Range(-0.5f, 0.5f)]
        [SerializeField] private float _h;
        [SerializeField] private Color _overlay = new Color(1, 1, 1, 1);
        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            if (material != null)
            {
                // These string keys must match the shader's property names for the values to reach
                // it.
                material.SetFloat("_h", _h);
                material.SetFloat("_s", _s);
                material.SetFloat("_b", _b);
                material.SetColor("_overlay", _overlay);
                Graphics.Blit(src, dst, material);
            }
            else
            {
                // Copying the frame even without a material keeps the destination filled.
                Graphics.Blit(src, dst);
            }
        }
    }
}
