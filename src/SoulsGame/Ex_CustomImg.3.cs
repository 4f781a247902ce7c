/*
 * Builds a square quad mesh for this object and drives its MeshRenderer's material through a
 * MaterialPropertyBlock. Each render method first rebuilds the mesh and then loads a material from
 * Resources. It then creates the property block if needed, fills four texture slots and one float
 * taken from _alpha, and pushes the block to the renderer; a null texture argument falls back to a
 * ResourcePaths default. The color and value setters write into that same block later, so they
 * depend on a render call having created it, and the render methods depend on meshRenderer being
 * assigned, which the sorting-order helpers do. _alpha is shared state: setters update it, getters
 * return it, and every render call writes it into the block again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    //自定义 图片渲染  //可以自定义一些shader参数
    public partial class Ex_CustomImg : MonoBehaviour
    {
        /// <summary>
        /// Chooses the quad's half-size: refWidth when it is strictly greater than 1030, otherwise
        /// _quadSize; refWidth 1200 gives corners at ±1200, while 1030 or 800 gives ±_quadSize.
        /// Corners go bottom-left, top-left, top-right, bottom-right, each branch with its own
        /// fixed depth per corner.
        /// </summary>
        private void BuildMeshFor1030(float refWidth)
        {
            if (refWidth > 1030)
            {
                meshVertices = new Vector3[4];
                meshVertices[0] = new Vector3(-refWidth, -refWidth, 1907);
                meshVertices[1] = new Vector3(-refWidth, refWidth, 1486);
                meshVertices[2] = new Vector3(refWidth, refWidth, 587);
                meshVertices[3] = new Vector3(refWidth, -refWidth, 1459);
            }
            else
            {
                meshVertices = new Vector3[4];
                meshVertices[0] = new Vector3(-_quadSize, -_quadSize, 27);
                meshVertices[1] = new Vector3(-_quadSize, _quadSize, 731);
                meshVertices[2] = new Vector3(_quadSize, _quadSize, 257);
                meshVertices[3] = new Vector3(_quadSize, -_quadSize, 240);
            }

            // The new mesh reuses the normals, quadUvs (for both UV channels) and quadTriangles
            // arrays, so those fields must be set before this runs; bounds are recalculated so
            // culling follows the new corners.
            Mesh mesh = new Mesh();
            // DontSave keeps the mesh out of saved scenes and out of automatic unloading, which is
            // why the previous mesh is destroyed explicitly below.
            mesh.hideFlags = HideFlags.DontSave;
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();

            var meshFilt = GetComponent<MeshFilter>();
            // The old mesh is destroyed before the new one is assigned, otherwise each rebuild
            // would leave an orphaned mesh; Unity defers Destroy to the end of the frame.
            if (meshFilt.sharedMesh != null)
                Destroy(meshFilt.sharedMesh);

            meshFilt.mesh = mesh;
        }

        /// <summary>
        /// Rebuilds the mesh with the 1030 threshold, then applies material and shader inputs; t
        /// and MoveHUV fall back to ResourcePaths.PrimaryTexture, the other two textures to
        /// SecondaryTexture.
        /// </summary>
        public void Render(Texture2D t, float refWidth, Texture2D MoveHUV = null, Texture2D WaveUVOfst = null, Texture2D WaveUVScale = null)
        {
            BuildMeshFor1030(refWidth);

            var mat = Resources.Load<Material>("目标通路被障碍所阻挡");
            // Assigning only when the material differs avoids resetting sharedMaterial when the
            // same loaded material is already in place.
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;

            // Created once and kept; GetPropertyBlock seeds it with whatever the renderer already
            // holds, so those values survive the SetPropertyBlock call below.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture("wave", t != null ? t : ResourcePaths.PrimaryTexture);
            propertyBlock.SetTexture("_WaveUVScale", WaveUVScale != null ? WaveUVScale : ResourcePaths.SecondaryTexture);
            propertyBlock.SetTexture("objHint", MoveHUV != null ? MoveHUV : ResourcePaths.PrimaryTexture);
            propertyBlock.SetTexture("caster", WaveUVOfst != null ? WaveUVOfst : ResourcePaths.SecondaryTexture);
            // The current _alpha is written on every render, so a value set earlier through a
            // setter is carried into the rebuilt state.
            propertyBlock.SetFloat("{0}年{1}月{2}", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Same construction as BuildMeshFor1030 but with threshold 45: refWidth 100 yields corners
        /// at ±100, while 45 or less falls back to ±_quadSize.
        /// </summary>
        private void BuildMeshFor45(float refWidth)
        {
            if (refWidth > 45)
            {
                meshVertices = new Vector3[4];
                meshVertices[0] = new Vector3(-refWidth, -refWidth, 780);
                meshVertices[1] = new Vector3(-refWidth, refWidth, 399);
                meshVertices[2] = new Vector3(refWidth, refWidth, 1426);
                meshVertices[3] = new Vector3(refWidth, -refWidth, 1868);
            }
            else
            {
                meshVertices = new Vector3[4];
                meshVertices[0] = new Vector3(-_quadSize, -_quadSize, 1335);
                meshVertices[1] = new Vector3(-_quadSize, _quadSize, 1839);
                meshVertices[2] = new Vector3(_quadSize, _quadSize, 1965);
                meshVertices[3] = new Vector3(_quadSize, -_quadSize, 1230);
            }

            Mesh mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave;
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();

            var meshFilt = GetComponent<MeshFilter>();
            if (meshFilt.sharedMesh != null)
                Destroy(meshFilt.sharedMesh);

            meshFilt.mesh = mesh;
        }

        /// <summary>
        /// Returns without effect if no render call has created the block yet, so a color set
        /// before the first render is dropped, not stored.
        /// </summary>
        public void SetTint(Color color)
        {
            if (propertyBlock == null)
                return;

            propertyBlock.SetColor("{0}年{1}月{2}", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Caches the MeshRenderer in meshRenderer and applies _sortOrder; SyncSortingOrder,
        /// ResetSortingOrder and RefreshSortingOrder do exactly the same, and these are the only
        /// places in this file that assign meshRenderer.
        /// </summary>
        private void ApplySortingOrder()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        /// <summary>
        /// Unlike the color setters this has no null check, so propertyBlock must already exist
        /// from a render call; _alpha is stored first so later renders reuse it.
        /// </summary>
        public void SetBlendValue(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat(" (", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetHighlightColor(Color color)
        {
            if (propertyBlock == null)
                return;

            propertyBlock.SetColor("keep", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// GetBlendValue, GetIntensity, GetOpacity and GetAlphaValue all return the same _alpha
        /// field.
        /// </summary>
        public float GetBlendValue()
        {
            return _alpha;
        }

        /// <summary>
        /// Follows the same steps as Render but rebuilds the mesh through RebuildMeshShape715 and
        /// loads a different material that uses its own property names.
        /// </summary>
        public void RenderWithCenter(Texture2D t, float refWidth, Texture2D MoveHUV = null, Texture2D WaveUVOfst = null, Texture2D WaveUVScale = null)
        {
            RebuildMeshShape715(refWidth);

            var mat = Resources.Load<Material>("DemoShader/DownColorBar");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;

            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture("_Decal", t != null ? t : ResourcePaths.PrimaryTexture);
            propertyBlock.SetTexture("Fire rate:", WaveUVScale != null ? WaveUVScale : ResourcePaths.SecondaryTexture);
            propertyBlock.SetTexture("node", MoveHUV != null ? MoveHUV : ResourcePaths.PrimaryTexture);
            propertyBlock.SetTexture("end", WaveUVOfst != null ? WaveUVOfst : ResourcePaths.SecondaryTexture);
            propertyBlock.SetFloat("center", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Same precondition as SetBlendValue: an earlier render call must have created
        /// propertyBlock, and _alpha is updated before it is written.
        /// </summary>
        public void SetAlphaValue(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("boss", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        private void SyncSortingOrder()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        private void ResetSortingOrder()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        public float GetIntensity()
        {
            return _alpha;
        }

        /// <summary>
        /// Same sequence as Render, with BuildOffsetMesh shaping the quad and another material and
        /// set of property names applied.
        /// </summary>
        public void RenderWithOffset(Texture2D t, float refWidth, Texture2D MoveHUV = null, Texture2D WaveUVOfst = null, Texture2D WaveUVScale = null)
        {
            BuildOffsetMesh(refWidth);

            var mat = Resources.Load<Material>("classAssist");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;

            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture("Mouse Y", t != null ? t : ResourcePaths.PrimaryTexture);
            propertyBlock.SetTexture("_RUVScale", WaveUVScale != null ? WaveUVScale : ResourcePaths.SecondaryTexture);
            propertyBlock.SetTexture("_HUVM", MoveHUV != null ? MoveHUV : ResourcePaths.PrimaryTexture);
            propertyBlock.SetTexture("_UvOff", WaveUVOfst != null ? WaveUVOfst : ResourcePaths.SecondaryTexture);
            propertyBlock.SetFloat("SpriteCollection '", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetOpacity()
        {
            return _alpha;
        }

        /// <summary>
        /// Threshold 1513: refWidth 2000 gives corners at ±2000, while 1513 or less gives
        /// ±_quadSize, each branch with its own fixed depth values.
        /// </summary>
        private void BuildMeshFor1513(float refWidth)
        {
            if (refWidth > 1513)
            {
                meshVertices = new Vector3[4];
                meshVertices[0] = new Vector3(-refWidth, -refWidth, 1612);
                meshVertices[1] = new Vector3(-refWidth, refWidth, 555);
                meshVertices[2] = new Vector3(refWidth, refWidth, 720);
                meshVertices[3] = new Vector3(refWidth, -refWidth, 331);
            }
            else
            {
                meshVertices = new Vector3[4];
                meshVertices[0] = new Vector3(-_quadSize, -_quadSize, 6);
                meshVertices[1] = new Vector3(-_quadSize, _quadSize, 1905);
                meshVertices[2] = new Vector3(_quadSize, _quadSize, 791);
                meshVertices[3] = new Vector3(_quadSize, -_quadSize, 1013);
            }

            Mesh mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave;
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();

            var meshFilt = GetComponent<MeshFilter>();
            if (meshFilt.sharedMesh != null)
                Destroy(meshFilt.sharedMesh);

            meshFilt.mesh = mesh;
        }

        public float GetAlphaValue()
        {
            return _alpha;
        }

        /// <summary>
        /// Like SetTint, this does nothing until a render call has created the block.
        /// </summary>
        public void SetErrorColor(Color color)
        {
            if (propertyBlock == null)
                return;

            propertyBlock.SetColor("cfg file error", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        private void RefreshSortingOrder()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        /// <summary>
        /// Writes into the shared block, so textures, floats and other colors already set on it
        /// stay applied when the block is pushed again.
        /// </summary>
        public void SetMarkColor(Color color)
        {
            if (propertyBlock == null)
                return;

            propertyBlock.SetColor("Ⅴ", color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetAlphaValue()
        {
            return _alpha;
        }
    }
}
