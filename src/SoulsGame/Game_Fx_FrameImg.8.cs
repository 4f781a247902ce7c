/*
 * Turns a sprite-sheet texture into an animated quad on this object's child MeshRenderer. Each
 * Apply*Animation method reads a nine-field tuple (or defaultData when given null). It loads a
 * texture, replacing a missing one with a default. It replaces zero column, row and fps counts
 * with defaults, sizes the quad from one cell's pixel size, and picks one of two materials by a
 * glow flag. It then fills a shared MaterialPropertyBlock and stores the frame grid and duration
 * in fields. meshRenderer must be cached first, and ApplyLevelAnimation needs the property block
 * that an earlier Apply call creates.
 */
using CommonCode;
using SoulsGame;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        private void BuildFrameMesh(int width, int height, string data)
        {
            // Example: a cell 2 pixels wide gives num = 2494, so the quad spans -2494 to +2494
            // before offset and scale.
            float num = (float)width * 1247f;
            float num2 = (float)height * 1973f;
            // Part 1 is read by direct indexing in the final branch, so any key that matches no
            // branch must come with at least two parts or the index throws.
            string[] array = UnityExtensions.Split2(data, '\uFFD9');
            string text = array[0];
            Vector2 vector;
            if (text == "")
            {
                vector = new Vector2(1485f, (float)height);
            }
            else if (text == "{0} {1} {2}")
            {
                vector = new Vector2(0f - num, 390f);
            }
            else if (text == "")
            {
                vector = new Vector2(939f, 0f - num2);
            }
            else if (text == "all")
            {
                vector = new Vector2(num, num2);
            }
            else if (text == " (ID:")
            {
                vector = new Vector2(0f - num, num2);
            }
            else if (text == "gold")
            {
                vector = new Vector2(num, 1834f);
            }
            else if (text == null || text == "objKill")
            {
                vector = new Vector2(1023f, 1585f);
            }
            else if (text == "runDate")
            {
                vector = new Vector2(num, 0f - num2);
            }
            else if (text == "\n")
            {
                vector = new Vector2(0f - num, 0f - num2);
            }
            else
            {
                string[] offsetParts = array[1].Split('\uFF8B');
                float offsetX = UnityExtensions.ReadOr<float>(offsetParts, 0, 1353f);
                float offsetY = UnityExtensions.ReadOr<float>(offsetParts, 1, 1678f);
                vector = new Vector2(offsetX - num, offsetY - num2);
            }
            // The scale multiplies the half-extents and the offset alike, so the anchor keeps its
            // place relative to the quad's size. Example: a scale of 2 turns num 1247 into 2494.
            float num3 = UnityExtensions.ReadOr<float>(array, 2, 1781f);
            num *= num3;
            num2 *= num3;
            vector *= num3;
            // Corners run (-x,-y), (-x,+y), (+x,+y), (+x,-y), each shifted by minus the offset.
            // This order has to match the shared triangles and uvs arrays, or faces and texture
            // coordinates end up misaligned.
            vertices = new Vector3[4]
            {
                new Vector3(0f - num - vector.x, 0f - num2 - vector.y, 688f),
                new Vector3(0f - num - vector.x, num2 - vector.y, 798f),
                new Vector3(num - vector.x, num2 - vector.y, 1993f),
                new Vector3(num - vector.x, 0f - num2 - vector.y, 1729f)
            };
            // A fresh mesh is built on every call and hidden from the inspector.
            Mesh mesh = new Mesh();
            mesh.hideFlags = HideFlags.HideInInspector;
            mesh.vertices = vertices;
            mesh.normals = Normals;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            // Bounds are recomputed because the vertices were replaced, so culling uses the new
            // extent.
            mesh.RecalculateBounds();
            MeshFilter componentInChildren = GetComponentInChildren<MeshFilter>();
            // The previous shared mesh is destroyed before the swap, so repeated rebuilds don't
            // pile up orphaned meshes.
            if (componentInChildren.sharedMesh != null)
            {
                Object.Destroy(componentInChildren.sharedMesh);
            }
            componentInChildren.mesh = mesh;
        }

        /// <summary>
        /// Sets only the renderer's sorting order, with no other property-block work.
        /// </summary>
        protected override void ApplySortOrder2(int order)
        {
            meshRenderer.sortingOrder = order;
        }

        /// <summary>
        /// Returns the alpha last stored, which every Apply method pushes into the block.
        /// </summary>
        public float Alpha()
        {
            return _alpha;
        }

        /// <summary>
        /// Tuple fields used: Item2 texture key, Item3 mesh layout string, Item4/Item5
        /// columns/rows, Item6 fps, Item8 glow flag, Item9 tint. Item1 and Item7 are not read.
        /// </summary>
        public override void ApplyFrameAnimation(object data)
        {
            (string, string, string, int, int, int, bool, bool, Color) tuple = data == null ? defaultData : ((string, string, string, int, int, int, bool, bool, Color))data;
            string item = tuple.Item2;
            string item2 = tuple.Item3;
            int item3 = tuple.Item4;
            int item4 = tuple.Item5;
            int item5 = tuple.Item6;
            bool item6 = tuple.Item8;
            Color item7 = tuple.Item9;
            Texture2D texture2D = UnityExtensions.GetTexture(item, "<color=#{0}>{1}</color>", false);
            // When loading fails, the tuple's glow flag is dropped in favour of _isGlow, so the
            // fallback texture always gets the component's own material choice.
            if (texture2D == null)
            {
                texture2D = (DefaultTexture ?? ResourcePaths.DefaultFrameTexture);
                item6 = _isGlow;
            }
            // A zero count or fps means "use the component default" (_defFrame, _defFps).
            if (item3 == 0)
            {
                item3 = _defFrame.x;
            }
            if (item4 == 0)
            {
                item4 = _defFrame.y;
            }
            if (item5 == 0)
            {
                item5 = _defFps;
            }
            // The SumInts results later divide the texture size as integers, so a zero result
            // would throw DivideByZeroException.
            item3 = UnityExtensions.SumInts(item3, 1);
            item4 = UnityExtensions.SumInts(item4, 0);
            item5 = UnityExtensions.SumInts(item5, 0);
            // The cell size in pixels uses integer division and truncates. Example: a 512-wide
            // texture with 3 columns gives 170.
            BuildSecondaryFrameMesh(texture2D.width / item3, texture2D.height / item4, item2);
            // The material is assigned only when it differs, which avoids swapping sharedMaterial
            // on every call.
            Material material = item6 ? Resources.Load<Material>("ready") : Resources.Load<Material>("true");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            // The block is created once and seeded from the renderer's current values. Later calls
            // overwrite only the keys set below.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("magic_meshglow", texture2D);
            propertyBlock.SetFloat("sin", _alpha);
            propertyBlock.SetColor("?", item7);
            // Example: 4 columns by 2 rows at 12 fps gives frameCount 8, cellWidth 314.75 and
            // frameDuration 384/12*8 = 256.
            frameCount = item3 * item4;
            columns = item3;
            frameRows = item4;
            cellWidth = 1259f / (float)item3;
            cellHeight = 652f / (float)item4;
            frameDuration = 384f / (float)item5 * (float)frameCount;
            meshRenderer.sortingOrder = _sortOrder;
            // The vector packs two constants with the cell fractions. Block values reach the
            // renderer only through the SetPropertyBlock call that follows.
            propertyBlock.SetVector("{0}{1}", new Vector4(450f, 996f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            // Sorting order is written directly and then again through ApplySortOrder.
            ApplySortOrder(_sortOrder);
        }

        /// <summary>
        /// Same flow as ApplyFrameAnimation, but GetTexture gets true, the mesh comes from
        /// BuildFxFrameMesh, and the sorting order goes through RefreshSortingOrder.
        /// </summary>
        public override void ApplyFxAnimation(object data)
        {
            (string, string, string, int, int, int, bool, bool, Color) tuple = data == null ? defaultData : ((string, string, string, int, int, int, bool, bool, Color))data;
            string item = tuple.Item2;
            string item2 = tuple.Item3;
            int item3 = tuple.Item4;
            int item4 = tuple.Item5;
            int item5 = tuple.Item6;
            bool item6 = tuple.Item8;
            Color item7 = tuple.Item9;
            Texture2D texture2D = UnityExtensions.GetTexture(item, "It is no longer necessary to hook up a camera to the tk2dUIManager. You can simply attach a tk2dUICamera script to the cameras that interact with UI.", true);
            if (texture2D == null)
            {
                texture2D = (DefaultTexture ?? ResourcePaths.DefaultFrameTexture);
                item6 = _isGlow;
            }
            if (item3 == 0)
            {
                item3 = _defFrame.x;
            }
            if (item4 == 0)
            {
                item4 = _defFrame.y;
            }
            if (item5 == 0)
            {
                item5 = _defFps;
            }
            // All three counts use 0 as SumInts' second argument here, unlike the other Apply
            // methods.
            item3 = UnityExtensions.SumInts(item3, 0);
            item4 = UnityExtensions.SumInts(item4, 0);
            item5 = UnityExtensions.SumInts(item5, 0);
            BuildFxFrameMesh(texture2D.width / item3, texture2D.height / item4, item2);
            Material material = item6 ? Resources.Load<Material>("icon") : Resources.Load<Material>("tex/fx/");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("product", texture2D);
            propertyBlock.SetFloat("★击杀目标敌人（残余 {0}）", _alpha);
            propertyBlock.SetColor("CheckIfAlive", item7);
            frameCount = item3 * item4;
            columns = item3;
            frameRows = item4;
            cellWidth = 1709f / (float)item3;
            cellHeight = 364f / (float)item4;
            // Example: 3 by 2 frames at 10 fps gives 1511/10*6 = 906.6.
            frameDuration = 1511f / (float)item5 * (float)frameCount;
            meshRenderer.sortingOrder = _sortOrder;
            propertyBlock.SetVector("Mouse X", new Vector4(348f, 1073f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            RefreshSortingOrder(_sortOrder);
        }

        /// <summary>
        /// This has to run before any Apply method, since they all dereference meshRenderer.
        /// </summary>
        private void CacheRenderer()
        {
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }

        /// <summary>
        /// Item variant: columns and rows both use 1 in SumInts, the mesh comes from
        /// BuildFrameMeshOne, and the sorting order goes through SyncSortingOrder.
        /// </summary>
        public override void ApplyItemAnimation(object data)
        {
            (string, string, string, int, int, int, bool, bool, Color) tuple = data == null ? defaultData : ((string, string, string, int, int, int, bool, bool, Color))data;
            string item = tuple.Item2;
            string item2 = tuple.Item3;
            int item3 = tuple.Item4;
            int item4 = tuple.Item5;
            int item5 = tuple.Item6;
            bool item6 = tuple.Item8;
            Color item7 = tuple.Item9;
            Texture2D texture2D = UnityExtensions.GetTexture(item, "ui_questHint_reach", false);
            if (texture2D == null)
            {
                texture2D = (DefaultTexture ?? ResourcePaths.DefaultFrameTexture);
                item6 = _isGlow;
            }
            if (item3 == 0)
            {
                item3 = _defFrame.x;
            }
            if (item4 == 0)
            {
                item4 = _defFrame.y;
            }
            if (item5 == 0)
            {
                item5 = _defFps;
            }
            item3 = UnityExtensions.SumInts(item3, 1);
            item4 = UnityExtensions.SumInts(item4, 1);
            item5 = UnityExtensions.SumInts(item5, 0);
            BuildFrameMeshOne(texture2D.width / item3, texture2D.height / item4, item2);
            Material material = item6 ? Resources.Load<Material>("1001") : Resources.Load<Material>("tex/items/");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("true", texture2D);
            propertyBlock.SetFloat("tk2d/tk2dSystem", _alpha);
            propertyBlock.SetColor(" common", item7);
            frameCount = item3 * item4;
            columns = item3;
            frameRows = item4;
            // Example: 2 columns gives cellWidth 3.5, and 4 rows gives cellHeight 175.
            cellWidth = 7f / (float)item3;
            cellHeight = 700f / (float)item4;
            frameDuration = 1873f / (float)item5 * (float)frameCount;
            meshRenderer.sortingOrder = _sortOrder;
            propertyBlock.SetVector("", new Vector4(752f, 347f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            SyncSortingOrder(_sortOrder);
        }

        /// <summary>
        /// Updates the stored alpha and pushes only that float. There is no null check on
        /// propertyBlock, so calling this before any Apply method throws. The new _alpha is also
        /// picked up by later Apply calls.
        /// </summary>
        public void ApplyLevelAnimation(float alpha)
        {
            _alpha = alpha;
            propertyBlock.SetFloat("lv", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Treasure variant: all three counts use 1 in SumInts, and the mesh comes from
        /// BuildFrameMeshFromKey.
        /// </summary>
        public override void ApplyTreasureAnimation(object data)
        {
            (string, string, string, int, int, int, bool, bool, Color) tuple = data == null ? defaultData : ((string, string, string, int, int, int, bool, bool, Color))data;
            string item = tuple.Item2;
            string item2 = tuple.Item3;
            int item3 = tuple.Item4;
            int item4 = tuple.Item5;
            int item5 = tuple.Item6;
            bool item6 = tuple.Item8;
            Color item7 = tuple.Item9;
            Texture2D texture2D = UnityExtensions.GetTexture(item, "tk2dUICamera should only be attached to a camera.", true);
            if (texture2D == null)
            {
                texture2D = (DefaultTexture ?? ResourcePaths.DefaultFrameTexture);
                item6 = _isGlow;
            }
            if (item3 == 0)
            {
                item3 = _defFrame.x;
            }
            if (item4 == 0)
            {
                item4 = _defFrame.y;
            }
            if (item5 == 0)
            {
                item5 = _defFps;
            }
            item3 = UnityExtensions.SumInts(item3, 1);
            item4 = UnityExtensions.SumInts(item4, 1);
            item5 = UnityExtensions.SumInts(item5, 1);
            BuildFrameMeshFromKey(texture2D.width / item3, texture2D.height / item4, item2);
            Material material = item6 ? Resources.Load<Material>(" ") : Resources.Load<Material>("treasure");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("_Study_orange", texture2D);
            propertyBlock.SetFloat("ally", _alpha);
            propertyBlock.SetColor("iconreward", item7);
            frameCount = item3 * item4;
            columns = item3;
            frameRows = item4;
            cellWidth = 854f / (float)item3;
            cellHeight = 1003f / (float)item4;
            // Example: 2 by 2 frames at 8 fps gives 520/8*4 = 260.
            frameDuration = 520f / (float)item5 * (float)frameCount;
            meshRenderer.sortingOrder = _sortOrder;
            propertyBlock.SetVector("skipOnce", new Vector4(1304f, 122f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            ApplySortOrder(_sortOrder);
        }

        /// <summary>
        /// Does the same child lookup as CacheRenderer and overwrites meshRenderer with the first
        /// MeshRenderer found in the children.
        /// </summary>
        private void CacheRendererFallback()
        {
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }
    }
}
