/*
 * Builds a four-vertex quad mesh for this object's MeshFilter and drives its MeshRenderer through
 * one shared MaterialPropertyBlock. The Apply methods rebuild the mesh, load a material from
 * Resources, create the property block on first use, bind four textures and the _alpha value, then
 * push the block to the renderer. The color setters write one color into that same block and push
 * it again, so they do nothing until an Apply method has run. meshRenderer has to be assigned
 * before any Apply call; the sorting methods assign it and apply _sortOrder.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ex_CustomImg : MonoBehaviour
    {
        public void SetTintColor(Color color)
        {
            // The block stays null until ApplySelfMaterial or ApplyFallbackMaterial creates it, so
            // color calls made before that are silently dropped.
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetColor("", color);
            // Changes to the block only reach the renderer when the block is set on it again.
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public float GetAlpha2()
        {
            // Returns the same _alpha field as GetOpacity3, GetFadeAlpha and GetBlendAlpha.
            return _alpha;
        }
        private void BuildSelfMesh(float size)
        {
            // Only sizes above 1790 are used directly. For example, size 2000 puts the corners at
            // ±2000 in x and y, while size 500 falls back to ±_quadSize. Each corner gets its own
            // fixed z, so the quad is not flat.
            if (size > 1790f)
            {
                meshVertices = new Vector3[]
                {
                    new Vector3(-size, -size, 856f),
                    new Vector3(-size, size, 1348f),
                    new Vector3(size, size, 1153f),
                    new Vector3(size, -size, 1630f)
                };
            }
            else
            {
                meshVertices = new Vector3[]
                {
                    new Vector3(-_quadSize, -_quadSize, 1470f),
                    new Vector3(-_quadSize, _quadSize, 311f),
                    new Vector3(_quadSize, _quadSize, 892f),
                    new Vector3(_quadSize, -_quadSize, 1806f)
                };
            }
            Mesh mesh = new Mesh();
            // Hidden and not saved, so the runtime mesh is neither shown in the hierarchy nor
            // written into a scene.
            mesh.hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
            mesh.vertices = meshVertices;
            // normals, quadUvs and quadTriangles are shared fields reused on every rebuild. They
            // must match the four vertices above in this order: bottom-left, top-left, top-right,
            // bottom-right.
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            // Bounds are recomputed from the new vertices so that culling follows the size just
            // chosen.
            mesh.RecalculateBounds();
            MeshFilter component = base.GetComponent<MeshFilter>();
            if (component.sharedMesh != null)
            {
                // Frees the previously generated mesh before it is replaced. Object.Destroy takes
                // effect at the end of the frame.
                Object.Destroy(component.sharedMesh);
            }
            component.mesh = mesh;
        }
        public float GetOpacity3()
        {
            return _alpha;
        }
        public void SetGlobalColor(Color color)
        {
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetColor("isGlbVal", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        private void BuildSimpleQuadMesh(float size)
        {
            // Any positive size is used as the half-width; for example, size 0.5 gives a 1×1
            // square at z 0. A size of zero or below uses ±_quadSize.
            if (size > 0f)
            {
                meshVertices = new Vector3[]
                {
                    new Vector3(-size, -size, 0f),
                    new Vector3(-size, size, 0f),
                    new Vector3(size, size, 0f),
                    new Vector3(size, -size, 0f)
                };
            }
            else
            {
                meshVertices = new Vector3[]
                {
                    new Vector3(-_quadSize, -_quadSize, 0f),
                    new Vector3(-_quadSize, _quadSize, 0f),
                    new Vector3(_quadSize, _quadSize, 0f),
                    new Vector3(_quadSize, -_quadSize, 0f)
                };
            }
            Mesh mesh = new Mesh();
            // DontSave keeps this mesh out of saved scenes but, unlike BuildSelfMesh, leaves it
            // visible in the hierarchy.
            mesh.hideFlags = HideFlags.DontSave;
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();
            MeshFilter component = base.GetComponent<MeshFilter>();
            if (component.sharedMesh != null)
            {
                Object.Destroy(component.sharedMesh);
            }
            component.mesh = mesh;
        }
        public void ApplySelfMaterial(Texture2D baseTexture, float size, Texture2D detailTexture = null, Texture2D overlayTexture = null, Texture2D maskTexture = null)
        {
            BuildSelfMesh(size);
            // The material is looked up on every call, and sharedMaterial is only reassigned when
            // it differs from the current one.
            Material material = Resources.Load<Material>("self");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                // Created once and seeded from the renderer's current block, so values already on
                // the renderer are kept and later setters have a block to write into.
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            // Any null texture falls back to one of two ResourcePaths defaults, so every slot is
            // always bound. The mask argument is declared last but fills the second slot.
            propertyBlock.SetTexture("Fatal error - font from sprite collection is has an invalid material", baseTexture != null ? baseTexture : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("kill", maskTexture != null ? maskTexture : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            propertyBlock.SetTexture("boss", detailTexture != null ? detailTexture : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("showUi", overlayTexture != null ? overlayTexture : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            // The current _alpha is written in at apply time; a later change to _alpha needs
            // another apply to show.
            propertyBlock.SetFloat("name", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public void SetShadowColor(Color color)
        {
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetColor("[^0-9.]", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public void SetGlowColor(Color color)
        {
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetColor("imgGlow", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public float GetFadeAlpha()
        {
            return _alpha;
        }
        private void CacheRendererSorting()
        {
            meshRenderer = base.GetComponent<MeshRenderer>();
            // sortingOrder comes from _sortOrder, and the meshRenderer cached here is the one
            // every other method in this file uses.
            meshRenderer.sortingOrder = _sortOrder;
        }
        private void RefreshRendererSorting()
        {
            // Same steps as CacheRendererSorting; calling any of the three re-caches the renderer
            // and reapplies the sorting order.
            meshRenderer = base.GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }
        private void ResetRendererSorting()
        {
            meshRenderer = base.GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }
        public float GetBlendAlpha()
        {
            return _alpha;
        }
        public void SetBaseColor(Color color)
        {
            if (propertyBlock == null)
            {
                return;
            }
            propertyBlock.SetColor("", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public void ApplyFallbackMaterial(Texture2D baseTexture, float size, Texture2D detailTexture = null, Texture2D overlayTexture = null, Texture2D maskTexture = null)
        {
            // The mesh comes from a different builder than ApplySelfMaterial's, while the
            // remaining steps match but use their own material and property names.
            ijiiiiiijjjjjiijijjiijjjjjijiiijijjjijjjiijjjij(size);
            Material material = Resources.Load<Material>("no saveFile : ");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            // Defaults follow ApplySelfMaterial: base and detail fall back to one ResourcePaths
            // texture, and mask and overlay fall back to the other.
            propertyBlock.SetTexture("audio/cv/", baseTexture != null ? baseTexture : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("objKill", maskTexture != null ? maskTexture : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            propertyBlock.SetTexture("isDaysPast", detailTexture != null ? detailTexture : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("Fatal error - font from sprite collection is has an invalid material", overlayTexture != null ? overlayTexture : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            propertyBlock.SetFloat("0100", _alpha);
            // Pushes all four textures and the alpha value in a single call.
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
