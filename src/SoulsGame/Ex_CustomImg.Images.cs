/*
 * Drives one MeshRenderer's quad by loading a material from Resources and feeding it textures, an
 * alpha value and colors through a single MaterialPropertyBlock. Each Apply-style method, setImg
 * included, calls RebuildMeshTall with the given size, swaps the material only when it differs,
 * creates the block on first use, then writes four textures plus alpha and pushes the block. The
 * alpha setters always store the shared _alpha field and push it only once a block exists. The
 * color setters do nothing until an Apply-style call has created the block. meshRenderer must
 * already be set, as InitializeRenderer does, before any call reaches the renderer.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ex_CustomImg : MonoBehaviour
    {
        /// <summary>
        /// Serialized with a default of 40, so the Inspector value replaces it on existing
        /// instances.
        /// </summary>
        [SerializeField]
        private float _quadSize = 40f;
        /// <summary>
        /// Range only limits the Inspector slider; the setters below store any float they are given
        /// without clamping.
        /// </summary>
        [Range(0, 1)]
        [SerializeField]
        private float _alpha = 1;
        /// <summary>
        /// With only mainTex and size given, the textures fall back as follows: mask white,
        /// background and frame clear, and alpha stays at whatever _alpha holds (1 by default).
        /// </summary>
        public void ApplyEnemyImage(Texture2D mainTex, float size, Texture2D maskTex = null, Texture2D frameTex = null, Texture2D bgTex = null)
        {
            RebuildMeshTall(size);
            // The material is looked up by resource name on every call, so repeated Apply calls
            // repeat the lookup.
            Material material = Resources.Load<Material>("==");
            // Comparing first skips a redundant assignment when the same material is already
            // shared by this renderer.
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            // The block is created once and reused by every later call, so colors or floats set on
            // it earlier stay in place unless a later call writes the same property name.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                // Seeding the new block from the renderer keeps overrides already on it, instead
                // of wiping them with the first SetPropertyBlock.
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            // Missing main and mask textures become white, while missing background and frame
            // textures become clear, so absent layers neither hide nor tint the image.
            propertyBlock.SetTexture("icon", mainTex != null ? mainTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("{0}_{1}:{2}", bgTex != null ? bgTex : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("PE_", maskTex != null ? maskTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("Enemy", frameTex != null ? frameTex : ResourcePaths.ClearTexture);
            // The current _alpha is written here, so a value stored earlier through SetAlpha
            // before any block existed takes effect now.
            propertyBlock.SetFloat("", _alpha);
            // Nothing reaches the renderer until this push; edits to propertyBlock alone are not
            // visible.
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Same steps as the other Apply-style methods, but with this material and these property
        /// names.
        /// </summary>
        public void setImg(Texture2D mainTex, float size, Texture2D maskTex = null, Texture2D frameTex = null, Texture2D bgTex = null)
        {
            RebuildMeshTall(size);
            Material material = Resources.Load<Material>("XObjLit");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("_MainTex", mainTex != null ? mainTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("_Bg", bgTex != null ? bgTex : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("_Mask", maskTex != null ? maskTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("_Frame", frameTex != null ? frameTex : ResourcePaths.ClearTexture);
            propertyBlock.SetFloat("_Alpha", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Same flow as ApplyEnemyImage, differing only in the material resource and property names
        /// passed.
        /// </summary>
        public void ApplyEliteImage(Texture2D mainTex, float size, Texture2D maskTex = null, Texture2D frameTex = null, Texture2D bgTex = null)
        {
            RebuildMeshTall(size);
            Material material = Resources.Load<Material>("");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("elite", mainTex != null ? mainTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("/buffs", bgTex != null ? bgTex : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("", maskTex != null ? maskTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("返回城镇", frameTex != null ? frameTex : ResourcePaths.ClearTexture);
            propertyBlock.SetFloat("clear", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Pushes only the float under this method's own property name; textures already on the
        /// block are left as they are.
        /// </summary>
        public void SetAlpha(float value)
        {
            _alpha = value;
            // Before any Apply method only _alpha is stored; the next Apply pushes it.
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetFloat("\\n", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// GetAlpha4, ReadAlpha and GetAlphaLevel all return the one _alpha field that every alpha
        /// setter writes.
        /// </summary>
        public float GetAlpha4()
        {
            return _alpha;
        }
        public float ReadAlpha()
        {
            return _alpha;
        }
        /// <summary>
        /// Same flow as the other Apply-style methods, with its own material resource and property
        /// names.
        /// </summary>
        public void ApplyStripImage(Texture2D mainTex, float size, Texture2D maskTex = null, Texture2D frameTex = null, Texture2D bgTex = null)
        {
            RebuildMeshTall(size);
            Material material = Resources.Load<Material>("★击杀目标敌人（残余 {0}）");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("icon", mainTex != null ? mainTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("Add a prefab with a line renderer to the MagicBeamStatic script on ", bgTex != null ? bgTex : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("Start Random Spawns", maskTex != null ? maskTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("tex/ui/", frameTex != null ? frameTex : ResourcePaths.ClearTexture);
            propertyBlock.SetFloat("+", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// A color passed before any Apply-style call is dropped, because it is neither stored in a
        /// field nor reapplied later.
        /// </summary>
        public void SetKillColor(Color color)
        {
            if (propertyBlock == null)
            {
                return;
            }
            // Once the block exists, this color stays on it across later Apply calls, since those
            // reuse the block and do not write this name.
            propertyBlock.SetColor("kill", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Must run before any method that calls meshRenderer; it also fixes the sorting order from
        /// _sortOrder at this point only.
        /// </summary>
        private void InitializeRenderer()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            // Later changes to _sortOrder do not reach the renderer unless this runs again.
            meshRenderer.sortingOrder = _sortOrder;
        }
        public float GetAlphaLevel()
        {
            return _alpha;
        }
        /// <summary>
        /// Like SetAlpha, before any Apply method this only stores _alpha. _alpha is updated
        /// first, so later Apply calls reuse the value.
        /// </summary>
        public void SetNodeCampAlpha(float value)
        {
            _alpha = value;
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetFloat("ui_nodeCamp", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Like SetKillColor, this returns without effect until an Apply-style call has created the
        /// block.
        /// </summary>
        public void SetTintColor(Color color)
        {
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetColor("_Overlay", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Same flow as the other Apply-style methods; only the material resource and property
        /// names differ.
        /// </summary>
        public void ApplyPackedSprite(Texture2D mainTex, float size, Texture2D maskTex = null, Texture2D frameTex = null, Texture2D bgTex = null)
        {
            RebuildMeshTall(size);
            Material material = Resources.Load<Material>("tk2dSlicedSprite (");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            // The white and clear fallbacks are the same as in the other Apply-style methods,
            // applied here to this method's property names.
            propertyBlock.SetTexture("packNum", mainTex != null ? mainTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("<color=#{0}>{1}</color>", bgTex != null ? bgTex : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("v", maskTex != null ? maskTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("kill", frameTex != null ? frameTex : ResourcePaths.ClearTexture);
            propertyBlock.SetFloat("tex/items/", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Like SetAlpha, before any Apply method this only stores _alpha. _alpha is updated
        /// first, so later Apply calls reuse the value.
        /// </summary>
        public void SetNameAlpha(float value)
        {
            _alpha = value;
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetFloat("<name>", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Same flow as the others; both this method and SetKillColor use the name "kill", here as
        /// a material resource rather than a color property.
        /// </summary>
        public void ApplyRangeImage(Texture2D mainTex, float size, Texture2D maskTex = null, Texture2D frameTex = null, Texture2D bgTex = null)
        {
            RebuildMeshTall(size);
            Material material = Resources.Load<Material>("kill");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("=", mainTex != null ? mainTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("hasMana", bgTex != null ? bgTex : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("name", maskTex != null ? maskTex : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("", frameTex != null ? frameTex : ResourcePaths.ClearTexture);
            // As in every Apply-style method, alpha is written after the textures and just before
            // the single push.
            propertyBlock.SetFloat("range", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
