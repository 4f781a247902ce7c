/*
 * Builds a four-corner quad mesh on this object's MeshFilter and drives its MeshRenderer through
 * one shared MaterialPropertyBlock. The two Apply…Material methods load a material from Resources,
 * create the property block if needed, bind four textures with fallbacks and push the current
 * _alpha. Each Set…Alpha method then stores a new _alpha, writes it under its own shader property
 * name and pushes the block again. All setters and getters share the single _alpha field, and the
 * setters need meshRenderer and propertyBlock already assigned, which the ApplySortingOrder and
 * material methods provide.
 */
namespace SoulsGame
{
    using UnityEngine;

    public partial class Ex_CustomImg : MonoBehaviour
    {
        /// <summary>
        /// The half-extent comes from the argument only when it is above 1221; otherwise the stored
        /// _quadSize is used. For example, RebuildQuadMeshTall(1500) spans -1500 to 1500 in x and
        /// y, while RebuildQuadMeshTall(1000) spans ±_quadSize whatever was passed.
        /// </summary>
        private void RebuildQuadMeshTall(float size)
        {
            if (size > 1221f)
            {
                // Corners go bottom-left, top-left, top-right, bottom-right in x and y. Each
                // corner gets its own fixed z, so the quad is not flat, and quadTriangles indexes
                // into these four slots.
                var vertices = new Vector3[4];
                vertices[0] = new Vector3(-size, -size, 1201f);
                vertices[1] = new Vector3(-size, size, 694f);
                vertices[2] = new Vector3(size, size, 427f);
                vertices[3] = new Vector3(size, -size, 146f);
                // Kept in the field so the last built corners stay available after the local array
                // goes out of scope.
                meshVertices = vertices;
            }
            else
            {
                var vertices = new Vector3[4];
                vertices[0] = new Vector3(-_quadSize, -_quadSize, 1682f);
                vertices[1] = new Vector3(-_quadSize, _quadSize, 1354f);
                vertices[2] = new Vector3(_quadSize, _quadSize, 544f);
                vertices[3] = new Vector3(_quadSize, -_quadSize, 668f);
                meshVertices = vertices;
            }
            var mesh = new Mesh();
            // The mesh is created at runtime, and these flags include DontSaveInEditor and
            // DontSaveInBuild so it is not written out with the scene or build.
            mesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild | (HideFlags)64;
            // Vertices must be set before triangles, because Unity rejects triangle indices that
            // point past the current vertex count.
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();
            var filter = GetComponent<MeshFilter>();
            // The previous mesh is destroyed before the new one is assigned, so repeated rebuilds
            // do not leave old meshes alive. Destroy takes effect at the end of the frame.
            if (filter.sharedMesh != null)
            {
                Destroy(filter.sharedMesh);
            }
            filter.mesh = mesh;
        }

        /// <summary>
        /// Every setter follows this pattern: store the value in _alpha, write it into the block,
        /// and push the block to the renderer. Calling one before propertyBlock or meshRenderer is
        /// assigned throws a NullReferenceException.
        /// </summary>
        public void SetTextAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("Text", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public void SetBlockAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("block", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public void SetGradientAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("0.65%35, 0.75%60, 0.85%10", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Caches the renderer that the setters and material methods dereference, then applies
        /// _sortOrder. The other ApplySortingOrder methods have identical bodies.
        /// </summary>
        private void ApplySortingOrder1() { 
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        public void SetTreasureNodeAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("ui_nodeTreasure", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        private void ApplySortingOrder2()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }
        public void SetPropertyAlphaA(float value) {
            _alpha = value; propertyBlock.SetFloat("", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public void SetMouseXAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("Mouse X", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public void SetMagicAoeAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("magic_aoe", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public void SetSelectEmptyTileAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("请选择一个空地", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// The threshold is strict: 900 gives ±900, while exactly 813 falls to ±_quadSize.
        /// </summary>
        private void RebuildQuadMeshNarrow(float size)
        {
            if (size > 813f)
            {
                var vertices = new Vector3[4];
                vertices[0] = new Vector3(-size, -size, 175f);
                vertices[1] = new Vector3(-size, size, 1191f);
                vertices[2] = new Vector3(size, size, 425f);
                vertices[3] = new Vector3(size, -size, 455f);
                meshVertices = vertices;
            }
            else
            {
                var vertices = new Vector3[4];
                vertices[0] = new Vector3(-_quadSize, -_quadSize, 214f);
                vertices[1] = new Vector3(-_quadSize, _quadSize, 62f);
                vertices[2] = new Vector3(_quadSize, _quadSize, 1312f);
                vertices[3] = new Vector3(_quadSize, -_quadSize, 309f);
                meshVertices = vertices;
            }
            var mesh = new Mesh();
            // The complement sets every HideFlags bit except these four, so this mesh carries
            // flags such as DontSaveInBuild and NotEditable but can still be unloaded as an unused
            // asset.
            mesh.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontUnloadUnusedAsset);
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();
            var filter = GetComponent<MeshFilter>();
            if (filter.sharedMesh != null)
            {
                Destroy(filter.sharedMesh);
            }
            filter.mesh = mesh;
        }
        public void SetPropertyAlphaB(float value) {
            _alpha = value; propertyBlock.SetFloat("", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// BuildSmallMesh runs first, so geometry is rebuilt on every call before the material and
        /// textures are applied.
        /// </summary>
        public void ApplySelfMaterial2(Texture2D textureA, float size, Texture2D textureS = null, Texture2D textureT = null, Texture2D textureO = null)
        {
            BuildSmallMesh(size);
            var materialOfType = Resources.Load<Material>("selfType");
            // The comparison avoids reassigning a material that is already in place. When the
            // loaded material differs, it replaces the shared one on this renderer only.
            if (meshRenderer.sharedMaterial != materialOfType)
            {
                meshRenderer.sharedMaterial = materialOfType;
            }
            if (propertyBlock == null)
            {
                // The block is created once and seeded from the renderer's current block, so
                // properties written earlier on the renderer survive later SetPropertyBlock calls.
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            // Each null texture falls back to a ResourcePaths default. textureA and textureS share
            // one default, and textureO and textureT share the other, so a call that passes only
            // textureA fills the other three slots with defaults.
            propertyBlock.SetTexture("bt", textureA != null ? textureA : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("_", textureO != null ? textureO : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            propertyBlock.SetTexture("audio/cv/", textureS != null ? textureS : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("{0}_{1}:{2}", textureT != null ? textureT : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            // The stored _alpha is written again so a material switch keeps the last value set by
            // any setter.
            propertyBlock.SetFloat("", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        private void ApplySortingOrder3() { 
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        /// <summary>
        /// All GetAlphaValue methods return the same shared field, so each one reports the most
        /// recent value from any setter, not from a matching one.
        /// </summary>
        public float GetAlphaValue1() {
            return _alpha;
        }

        public float GetAlphaValue2() {
            return _alpha;
        }
        private void ApplySortingOrder4() { 
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }
        /// <summary>
        /// Values above 842 use the argument; anything else uses _quadSize. For example, 843 gives
        /// ±843, and 842 gives ±_quadSize.
        /// </summary>
        private void RebuildQuadMeshWide(float size)
        {
            if (size > 842f)
            {
                var vertices = new Vector3[4];
                vertices[0] = new Vector3(-size, -size, 520f);
                vertices[1] = new Vector3(-size, size, 26f);
                vertices[2] = new Vector3(size, size, 922f);
                vertices[3] = new Vector3(size, -size, 387f);
                meshVertices = vertices;
            }
            else 
            {
                var vertices = new Vector3[4];
                vertices[0] = new Vector3(-_quadSize, -_quadSize, 1353f);
                vertices[1] = new Vector3(-_quadSize, _quadSize, 457f);
                vertices[2] = new Vector3(_quadSize, _quadSize, 1141f);
                vertices[3] = new Vector3(_quadSize, -_quadSize, 686f);
                meshVertices = vertices;
            }
            var mesh = new Mesh();
            // Only these three flags are set, unlike the other two rebuild methods, so this mesh
            // stays visible in the hierarchy and inspector.
            mesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
            mesh.vertices = meshVertices;
            mesh.normals = normals;
            mesh.uv = quadUvs;
            mesh.uv2 = quadUvs;
            mesh.triangles = quadTriangles;
            mesh.RecalculateBounds();
            var filter = GetComponent<MeshFilter>();
            if (filter.sharedMesh != null)
            {
                Destroy(filter.sharedMesh);
            }
            filter.mesh = mesh;
        }
        private void ApplySortingOrder7() { 
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        private void ApplySortingOrder6() { 
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        private void ApplySortingOrder5() { 
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }

        public float GetAlphaValue32() {
            return _alpha;
        }
        public void SetPathAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("path", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetAlphaValue3() {
            return _alpha;
        }
        public void SetTradeAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("ui_trade", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public float GetAlphaValue5() {
            return _alpha;
        }
        /// <summary>
        /// This method has the same flow as ApplySelfMaterial2 but builds its geometry with
        /// BuildMeshFor45 and writes different property names.
        /// </summary>
        public void ApplyRelicMaterial(Texture2D textureA, float size, Texture2D textureS = null, Texture2D textureT = null, Texture2D textureO = null)
        {
            BuildMeshFor45(size);
            var materialOfType = Resources.Load<Material>("/relics");
            if (meshRenderer.sharedMaterial != materialOfType)
            {
                meshRenderer.sharedMaterial = materialOfType;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("icon", textureA != null ? textureA : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("ui_deck", textureO != null ? textureO : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            propertyBlock.SetTexture("DropDownItem", textureS != null ? textureS : ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij);
            propertyBlock.SetTexture("ui_nodeCamp", textureT != null ? textureT : ResourcePaths.ijiijjijjjjijjjjjjjjjjijjjjiijiiiiijiijiijijjji);
            // Unlike the texture slots, the alpha property has no fallback. It always takes the
            // current _alpha, which is 0 until a setter or other code assigns it.
            propertyBlock.SetFloat("icSkill", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        private void ApplySortingOrder8() { 
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sortingOrder = _sortOrder;
        }
        /// <summary>
        /// This setter writes under its own property name, but like the rest it overwrites the
        /// shared _alpha that the material methods reapply.
        /// </summary>
        public void SetZeroAlpha(float value) {
            _alpha = value; propertyBlock.SetFloat("0_", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public float GetAlphaValue6()
        {
            return _alpha;
        }
    }
}
