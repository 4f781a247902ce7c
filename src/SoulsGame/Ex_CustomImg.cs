/*
 * Builds a single camera-facing square quad and draws it with a material loaded from Resources,
 * feeding per-renderer textures, floats and colors through one MaterialPropertyBlock. Each
 * Show*Effect method rebuilds the mesh, swaps in its material, creates the property block on first
 * use and then writes its textures and the stored _alpha. The alpha setters always store _alpha
 * but only reach the renderer once a block exists, and the color setters do nothing before that.
 * meshRenderer is assigned in ApplySortingOrder2, so it has to run before any Show*Effect or
 * setter that writes to the renderer.
 */
using UnityEngine;

namespace SoulsGame
{
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public partial class Ex_CustomImg  : MonoBehaviour
    {
        /// <summary>
        /// Copied onto the renderer's sortingOrder by ApplySortingOrder2, which orders this quad
        /// among renderers in the same sorting layer.
        /// </summary>
        [SerializeField]
        private int _sortOrder = 0;
        
        /// <summary>
        /// Cached by ApplySortingOrder2; every Show*Effect and every setter writes to it without
        /// checking it for null.
        /// </summary>
        private MeshRenderer 		meshRenderer;
        /// <summary>
        /// Stays null until the first Show*Effect call, and every setter tests it for null to
        /// decide whether to push anything to the renderer.
        /// </summary>
        private MaterialPropertyBlock propertyBlock;
        // One quad, corners in the order the mesh builders write them: bottom-left, top-left,
        // top-right, bottom-right, facing the camera.
        private static readonly Vector3[] normals = { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
        private static readonly Vector2[] quadUvs = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        /// <summary>
        /// Two triangles, 0-1-2 and 0-2-3. Seen from the camera, these corners wind clockwise,
        /// which is Unity's front face, and that matches the Vector3.back normals.
        /// </summary>
        private static readonly int[] quadTriangles = { 0, 1, 2, 0, 2, 3 };
        
        /// <summary>
        /// Holds the corner positions from the most recent rebuild; each rebuild replaces the whole
        /// array.
        /// </summary>
        private Vector3[] meshVertices;

        /// <summary>
        /// The half-extent is width when width is above 1931 and _quadSize otherwise. For example,
        /// width 2000 gives corners at ±2000 (a 4000-unit square), while width 500 falls back to
        /// ±_quadSize.
        /// </summary>
        private void RebuildMeshTall(float width)
        {
            if(width > 1931){
                meshVertices = new Vector3[]{new Vector3(-width, -width, 0), new Vector3(-width, width, 0), new Vector3(width, width, 0), new Vector3(width, -width, 0)};
            }else{
                meshVertices = new Vector3[]{new Vector3(-_quadSize, -_quadSize, 0), new Vector3(-_quadSize, _quadSize, 0), new Vector3(_quadSize, _quadSize, 0), new Vector3(_quadSize, -_quadSize, 0)};
                }

            Mesh mesh = new Mesh();
            mesh.hideFlags = ~(HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild);
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            // This runs after the vertices are set, so the bounds that drive culling match the new
            // size.
            mesh.RecalculateBounds();

            var meshFilter = GetComponent<MeshFilter>();
            // The previous mesh is destroyed before the new one is assigned; without this, every
            // rebuild would leave an orphaned Mesh alive.
            if (meshFilter.sharedMesh != null)
            {
                Destroy(meshFilter.sharedMesh);
            }

            meshFilter.mesh = mesh;
        }

        /// <summary>
        /// Same as RebuildMeshTall but with a cutoff of 828. Width 900 gives ±900, and width 828
        /// itself is not above the cutoff, so it falls back to ±_quadSize.
        /// </summary>
        private void RebuildMeshShort(float width)
        {
            if(width > 828){
                meshVertices = new Vector3[]{new Vector3(-width, -width, 0), new Vector3(-width, width, 0), new Vector3(width, width, 0), new Vector3(width, -width, 0)};
            }else{
                meshVertices = new Vector3[]{new Vector3(-_quadSize, -_quadSize, 0), new Vector3(-_quadSize, _quadSize, 0), new Vector3(_quadSize, _quadSize, 0), new Vector3(_quadSize, -_quadSize, 0)};
                }

            Mesh mesh = new Mesh();
            mesh.hideFlags = (HideFlags)64;
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();

            var meshFilter = GetComponent<MeshFilter>();
            if (meshFilter.sharedMesh != null)
            {
                Destroy(meshFilter.sharedMesh);
            }

            meshFilter.mesh = mesh;
        }
        /// <summary>
        /// GetAlphaCopy, GetAlphaValue4, GetAlphaLevel2 and the Alpha2 getter return this same
        /// stored value.
        /// </summary>
        public float GetAlphaValue() {
            return _alpha;
        }
         
        public float GetAlphaCopy() {  
            return _alpha;
        }

        /// <summary>
        /// Null texture arguments are replaced: the main texture and self fall back to white, while
        /// Trail and discard fall back to clear. Argument Trail goes to property ui_nodeEvent and
        /// argument self goes to property Trail.
        /// </summary>
        public void ShowAoeEffect(Texture2D texture, float quadSize, Texture2D self = null, Texture2D discard = null, Texture2D Trail = null)
        {
            // The mesh is rebuilt through the 1931 cutoff, so a quadSize of 1931 or less yields a
            // ±_quadSize quad.
            RebuildMeshTall(quadSize);
            Material material = Resources.Load<Material>("aoeEnemy");
            // The material is reassigned only when it differs, so repeated calls with the same
            // material leave the renderer's material as it is.
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
  
            // GetPropertyBlock fills the new block with any overrides the renderer already has, so
            // they survive. This happens only on the first effect.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture("isSelf", texture != null ? texture : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("ui_nodeEvent", Trail != null ? Trail : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("Trail", self != null ? self : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("isItemNum", discard != null ? discard : ResourcePaths.ClearTexture);
            // This pushes whatever _alpha holds now, which is how a value given to Alpha2 or
            // SetCard/SetElite/SetPaper before any effect finally reaches the shader.
            propertyBlock.SetFloat("ParticleSysDisplayCanvas", _alpha);
            // Changes to the block take effect only when it is set on the renderer again, which is
            // why every writer here ends with this call.
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetAlphaValue4()
        {
            return _alpha;
        }

        public float Alpha2
        {
            get
            {
                return _alpha;
            }
            // Before any Show*Effect call only _alpha is stored; the next effect pushes it.
            set
            {
                _alpha = value;
                if (propertyBlock == null)
                {
                    return;
                }
                // The value is written under _Alpha, while each effect wrote its alpha under its
                // own property name, so this may not touch the property the active effect's shader
                // reads.
                propertyBlock.SetFloat("_Alpha", _alpha);
                meshRenderer.SetPropertyBlock(propertyBlock);
            }
        }

        public float GetAlphaLevel2()
        {
            return _alpha;
        }

        /// <summary>
        /// SetCard, SetElite and SetPaper all write the same _alpha. The last call wins for every
        /// alpha getter. Like Alpha2, before the block exists they only store _alpha.
        /// </summary>
        public void SetCard(float t)
        {
            _alpha = t;

            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetFloat("isCard", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetElite(float t)
        {
            _alpha = t;

            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetFloat("elite", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetPaper(float t)
        {
            _alpha = t;

            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetFloat("paper", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Unlike the alpha setters, the color is not stored anywhere, so a color given before the
        /// first Show*Effect is dropped.
        /// </summary>
        public void SetPrimaryColor(Color c)
        {
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetColor("1", c);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// This is dropped before the first effect in the same way as SetPrimaryColor, because
        /// nothing keeps the color for later.
        /// </summary>
        public void SetPackColor(Color c)
        {
            if (propertyBlock == null)
            {
                return;
            }

            propertyBlock.SetColor("packNum", c);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Must run before any Show*Effect or setter, because those methods use meshRenderer
        /// directly.
        /// </summary>
        private void ApplySortingOrder2()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        /// <summary>
        /// Uses the 1931 cutoff through RebuildMeshTall and the same null-texture fallbacks as
        /// ShowAoeEffect, writing them under its own property names.
        /// </summary>
        public void ShowDropEffect(Texture2D texture, float quadSize, Texture2D self = null, Texture2D discard = null, Texture2D Trail = null)
        {
            RebuildMeshTall(quadSize);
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

            propertyBlock.SetTexture("dropCard", texture != null ? texture : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("超出边界", Trail != null ? Trail : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("no cmdType : ", self != null ? self : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("vipReach", discard != null ? discard : ResourcePaths.ClearTexture);
            propertyBlock.SetFloat("treasure", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// The cutoff here is 383: width 400 gives ±400, and width 383 or less falls back to
        /// ±_quadSize.
        /// </summary>
        private void RebuildMeshCompact(float width)
        {
            if(width > 383){
                meshVertices = new Vector3[]{new Vector3(-width, -width, 0), new Vector3(-width, width, 0), new Vector3(width, width, 0), new Vector3(width, -width, 0)};
            }else{
                meshVertices = new Vector3[]{new Vector3(-_quadSize, -_quadSize, 0), new Vector3(-_quadSize, _quadSize, 0), new Vector3(_quadSize, _quadSize, 0), new Vector3(_quadSize, -_quadSize, 0)};
                }
            Mesh mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave | HideFlags.NotEditable | HideFlags.HideInInspector | (HideFlags)64;
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();

            var meshFilter = GetComponent<MeshFilter>();
            if (meshFilter.sharedMesh != null)
            {
                Destroy(meshFilter.sharedMesh);
            }

            meshFilter.mesh = mesh;
        }

        /// <summary>
        /// This is the only effect that rebuilds through RebuildMeshShort, so a quadSize above 828
        /// already sets the quad size directly.
        /// </summary>
        public void ShowSelfEffect(Texture2D texture, float quadSize, Texture2D self = null, Texture2D discard = null, Texture2D Trail = null)
        {
            RebuildMeshShort(quadSize);
            Material material = Resources.Load<Material>("_b");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
  
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture("isSelf", texture != null ? texture : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("self", Trail != null ? Trail : ResourcePaths.ClearTexture);
            propertyBlock.SetTexture("ⅩⅤ", self != null ? self : ResourcePaths.WhiteTexture);
            propertyBlock.SetTexture("1", discard != null ? discard : ResourcePaths.ClearTexture);
            propertyBlock.SetFloat("Discarding unnecessary tk2dUIManager instance.", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Like the other color setters, this is a silent no-op until an effect has created the
        /// property block.
        /// </summary>
        public void SetDungeonNodeColor(Color c)
        {
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetColor("dungeonNode", c);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
