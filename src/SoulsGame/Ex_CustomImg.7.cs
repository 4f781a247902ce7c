/*
 * Feeds textures, an alpha value and a color to a MeshRenderer through one shared
 * MaterialPropertyBlock on a quad mesh. SetTextures must run first because it builds the quad,
 * assigns the material loaded from Resources and creates the block. Until then the Alpha and
 * HeroColor setters only store or drop their values.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ex_CustomImg : MonoBehaviour
    {
        public float Alpha
        {
            get => _alpha;
            set
            {
                // The value is kept even when no block exists yet, so a later SetTextures call
                // still applies it.
                _alpha = value;
                if (propertyBlock == null) return;
                propertyBlock.SetFloat("state B start", _alpha);
                meshRenderer.SetPropertyBlock(propertyBlock);
            }
        }

        /// <summary>
        /// Needs a MeshRenderer on the same GameObject; otherwise GetComponent yields null and
        /// setting sortingOrder throws.
        /// </summary>
        void InitRenderer()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        public Color HeroColor
        {
            set
            {
                // With no block the color is discarded rather than stored, so it must be set after
                // SetTextures.
                if (propertyBlock == null)
                {
                    return;
                }
                propertyBlock.SetColor("hero ", value);
                meshRenderer.SetPropertyBlock(propertyBlock);
            }
        }

        public void SetTextures(Texture2D mainTexture, float quadSize, Texture2D overlayTexture = null, Texture2D overlayMaskTexture = null, Texture2D maskTexture = null)
        {
            BuildSimpleQuadMesh(quadSize);
            Material material = Resources.Load<Material>("showUi");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                // Reading the renderer's current block first keeps values already set on it.
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            // A null argument falls back to a ResourcePaths texture; main and overlay share one
            // default, mask and overlay mask share the other.
            propertyBlock.SetTexture("num", mainTexture != null ? mainTexture : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("ui_questHint_clearElite", maskTexture != null ? maskTexture : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            propertyBlock.SetTexture("sp_endPos", overlayTexture != null ? overlayTexture : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("", overlayMaskTexture != null ? overlayMaskTexture : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            propertyBlock.SetFloat("黑市不收购物品", _alpha);
            // Block changes reach the renderer only after this call.
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        void InitRendererVariant4()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        /// <summary>
        /// Read-only view of the same stored alpha that Alpha returns.
        /// </summary>
        public float AlphaAlt => _alpha;
    }
}
