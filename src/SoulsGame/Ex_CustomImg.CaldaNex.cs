/*
 * Builds a square mesh for this component and drives its material through a MaterialPropertyBlock.
 * Each mesh builder takes corner positions from the size argument when it passes that method's
 * threshold, and from the _quadSize field otherwise. It then assembles a new Mesh from the shared
 * normals, quadUvs and quadTriangles and swaps it into the MeshFilter. The Apply*Textures methods
 * rebuild the mesh, load a material, create the property block on first use and push four textures
 * plus the current _alpha. The alpha and colour setters then change single properties on that
 * block, all through meshRenderer, which Initialize assigns.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ex_CustomImg : MonoBehaviour
    {
        /// <summary>
        /// Sizes above 63 put the corners at ±size, each with its own z. Smaller sizes take the
        /// corners from _quadSize and ignore the argument. For example, size 100 gives
        /// (-100,-100,1700), (-100,100,1011), (100,100,1410) and (100,-100,560).
        /// </summary>
        private void ApplyWideMesh(float size)
        {
            if (size > 63f)
            {
                Vector3[] vertices = new[]
                {
                    new Vector3(-size, -size, 1700f),
                    new Vector3(-size, size, 1011f),
                    default(Vector3),
                    default(Vector3),
                };
                vertices[2] = new Vector3(size, size, 1410f);
                vertices[3] = new Vector3(size, -size, 560f);
                meshVertices = vertices;
            }
            else
            {
                Vector3[] vertices = new Vector3[2];
                vertices[1] = new Vector3(-_quadSize, -_quadSize, 1531f);
                vertices[0] = new Vector3(-_quadSize, _quadSize, 1874f);
                vertices[1] = new Vector3(_quadSize, _quadSize, 1447f);
                vertices[0] = new Vector3(_quadSize, -_quadSize, 1909f);
                meshVertices = vertices;
            }

            // Vertices are assigned before triangles so the triangle indices refer to vertices
            // that already exist. Bounds are recalculated last, once the positions are final.
            Mesh mesh = new Mesh();
            mesh.hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector | (HideFlags)64;
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            // The old mesh is destroyed before the new one is assigned, so repeated rebuilds do
            // not leave unreferenced meshes behind.
            if (meshFilter.sharedMesh != null)
            {
                UnityEngine.Object.Destroy(meshFilter.sharedMesh);
            }
            meshFilter.mesh = mesh;
        }

        /// <summary>
        /// Same pipeline as ApplyWideMesh, with a threshold of 1045. Above it, the array has eight
        /// slots, and slots 2, 5, 6 and 7 stay at the zero vector. quadTriangles indexes into
        /// whichever array is built here.
        /// </summary>
        private void ApplyTallMesh(float size)
        {
            if (size > 1045f)
            {
                meshVertices = new[]
                {
                    new Vector3(-size, -size, 1038f),
                    new Vector3(-size, size, 1808f),
                    default(Vector3),
                    new Vector3(size, size, 115f),
                    new Vector3(size, -size, 355f),
                    default(Vector3),
                    default(Vector3),
                    default(Vector3),
                };
            }
            else
            {
                Vector3[] vertices = new Vector3[7];
                vertices[1] = new Vector3(-_quadSize, -_quadSize, 1794f);
                vertices[0] = new Vector3(-_quadSize, _quadSize, 1010f);
                vertices[0] = new Vector3(_quadSize, _quadSize, 1579f);
                vertices[3] = new Vector3(_quadSize, -_quadSize, 1865f);
                meshVertices = vertices;
            }

            Mesh mesh = new Mesh();
            // The complement sets every HideFlags bit except HideInInspector and NotEditable.
            mesh.hideFlags = ~(HideFlags.HideInInspector | HideFlags.NotEditable);
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter.sharedMesh != null)
            {
                UnityEngine.Object.Destroy(meshFilter.sharedMesh);
            }
            meshFilter.mesh = mesh;
        }

        /// <summary>
        /// Stores the value in the shared _alpha and pushes it to the renderer. There is no null
        /// check, so propertyBlock must already exist, which one of the Apply*Textures methods
        /// ensures.
        /// </summary>
        public void SetAlpha(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Before any Apply*Textures call, propertyBlock is null and this returns without doing
        /// anything. The alpha setters do not return early like this.
        /// </summary>
        public void SetCenterColor(Color value)
        {
            if (propertyBlock == null) return;
            propertyBlock.SetColor("center", value);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetDefaultColor(Color value)
        {
            if (propertyBlock == null) return;
            propertyBlock.SetColor("", value);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Every alpha setter writes the same _alpha field, so each getter returns whichever setter
        /// ran last. Any later Apply*Textures call re-sends that value under its own property name.
        /// </summary>
        public void SetAlphaHash(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("#", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetAlpha3() => _alpha;

        public void SetAlphaExit(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("btnExit", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetAlpha2() => _alpha;

        /// <summary>
        /// Must run before any Apply or Set method, because all of them call through meshRenderer.
        /// </summary>
        private void Initialize()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        /// <summary>
        /// The material is assigned only when it differs from the current sharedMaterial, so
        /// repeated calls with the same resource skip the reassignment.
        /// </summary>
        public void ApplyDefaultTextures(Texture2D mainTexture, float size, Texture2D secondTexture = null, Texture2D thirdTexture = null, Texture2D fourthTexture = null)
        {
            BuildBoxMesh(size);
            var material = Resources.Load<Material>("");
            if (meshRenderer.sharedMaterial != material)
                meshRenderer.sharedMaterial = material;
            // The block is created once and seeded from the renderer, which keeps values already
            // set there. Later calls reuse it, so colours set earlier survive a texture change.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            // Null textures fall back to defaults: the main and second textures to
            // ResourcePaths.DefaultTexture, the third and fourth to
            // ResourcePaths.DefaultMaskTexture.
            propertyBlock.SetTexture("wall", mainTexture != null ? mainTexture : ResourcePaths.DefaultTexture);
            propertyBlock.SetTexture("ⅩⅥ", fourthTexture != null ? fourthTexture : ResourcePaths.DefaultMaskTexture);
            propertyBlock.SetTexture("relics update : {0}", secondTexture != null ? secondTexture : ResourcePaths.DefaultTexture);
            propertyBlock.SetTexture("tn", thirdTexture != null ? thirdTexture : ResourcePaths.DefaultMaskTexture);
            propertyBlock.SetFloat("", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetAlphaHighlight() => _alpha;

        public void SetAlphaGlyph(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("地狱", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetAlphaEmpty(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("Empty", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetNameColor2(Color value)
        {
            if (propertyBlock == null) return;
            propertyBlock.SetColor("<nameF>", value);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetAlphaIcon(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("ic/Effect_eq_icon_nb", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetBagColor(Color value)
        {
            if (propertyBlock == null) return;
            propertyBlock.SetColor("bag", value);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Same sequence as ApplyDefaultTextures, but it builds the mesh with BuildSinMesh, loads
        /// the "sin" material and writes different property names.
        /// </summary>
        public void ApplySinTextures(Texture2D mainTexture, float size, Texture2D secondTexture = null, Texture2D thirdTexture = null, Texture2D fourthTexture = null)
        {
            BuildSinMesh(size);
            var material = Resources.Load<Material>("sin");
            if (meshRenderer.sharedMaterial != material)
                meshRenderer.sharedMaterial = material;
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("<color=#{0}>{1}{2}</color>", mainTexture != null ? mainTexture : ResourcePaths.DefaultTexture);
            propertyBlock.SetTexture("tex/ui/ic/", fourthTexture != null ? fourthTexture : ResourcePaths.DefaultMaskTexture);
            propertyBlock.SetTexture("还有未打开的宝箱，确定离开吗？", secondTexture != null ? secondTexture : ResourcePaths.DefaultTexture);
            propertyBlock.SetTexture("cmdFalse", thirdTexture != null ? thirdTexture : ResourcePaths.DefaultMaskTexture);
            propertyBlock.SetFloat("==", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Same sequence again, with BuildMeshFor45 and the "_gSinTime" material. Whichever Apply
        /// method runs last decides the material and mesh; the property block is shared across all
        /// of them.
        /// </summary>
        public void ApplySinTimeTextures(Texture2D mainTexture, float size, Texture2D secondTexture = null, Texture2D thirdTexture = null, Texture2D fourthTexture = null)
        {
            BuildMeshFor45(size);
            var material = Resources.Load<Material>("_gSinTime");
            if (meshRenderer.sharedMaterial != material)
                meshRenderer.sharedMaterial = material;
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture(" is not ", mainTexture != null ? mainTexture : ResourcePaths.DefaultTexture);
            propertyBlock.SetTexture("致命", fourthTexture != null ? fourthTexture : ResourcePaths.DefaultMaskTexture);
            propertyBlock.SetTexture("melee", secondTexture != null ? secondTexture : ResourcePaths.DefaultTexture);
            propertyBlock.SetTexture("Play - Invalid clip id '", thirdTexture != null ? thirdTexture : ResourcePaths.DefaultMaskTexture);
            propertyBlock.SetFloat("{0}_{1}", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetAlpha4() => _alpha;

        /// <summary>
        /// The threshold is 573. For size 600 the corners are (-600,-600,65), (-600,600,1361),
        /// (600,600,697) and (600,-600,989). For size 500 the corners use ±_quadSize with z values
        /// 745, 242, 1370 and 337.
        /// </summary>
        private void BuildQuadMesh(float size)
        {
            if (size > 573f)
            {
                Vector3[] vertices = new Vector3[4];
                vertices[0] = new Vector3(-size, -size, 65f);
                vertices[1] = new Vector3(-size, size, 1361f);
                vertices[2] = new Vector3(size, size, 697f);
                vertices[3] = new Vector3(size, -size, 989f);
                meshVertices = vertices;
            }
            else
            {
                Vector3[] vertices = new Vector3[4];
                vertices[0] = new Vector3(-_quadSize, -_quadSize, 745f);
                vertices[1] = new Vector3(-_quadSize, _quadSize, 242f);
                vertices[2] = new Vector3(_quadSize, _quadSize, 1370f);
                vertices[3] = new Vector3(_quadSize, -_quadSize, 337f);
                meshVertices = vertices;
            }

            Mesh mesh = new Mesh();
            // The complement sets every HideFlags bit except HideInHierarchy, HideInInspector and
            // DontSave.
            mesh.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSave);
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();
            // As in the other builders, the previous shared mesh is destroyed before the
            // replacement is assigned through meshFilter.mesh.
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter.sharedMesh != null)
            {
                UnityEngine.Object.Destroy(meshFilter.sharedMesh);
            }
            meshFilter.mesh = mesh;
        }
    }
}
