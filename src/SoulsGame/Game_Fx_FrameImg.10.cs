/*
 * Plays a flip-book animation from a texture sheet split into a grid of frames, drawn by a
 * MeshRenderer through a MaterialPropertyBlock. Each Apply method unpacks an optional boxed
 * 9-tuple and loads the sheet, with fallbacks. It fills in default grid values, builds a mesh
 * sized to one cell, picks a material, and writes texture, alpha, color and a first cell rectangle
 * into the block. It also sets frameCount, columns, cellWidth, cellHeight and frameDuration, which
 * CustomUpdate and UpdateCardAnimation read to choose and write the current cell. An Apply method
 * must run before SetAlpha3 or the update methods, because it creates propertyBlock.
 */
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using JsonFx.Json;

namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        public override void ApplyTavernSlot(object customSaveData)
        {
            // A null argument falls back to defaultData. Any other value must be this exact boxed
            // 9-tuple, or the cast throws InvalidCastException.
            var data = customSaveData == null ?
           defaultData
           : ((string, string, string, int, int, int, bool, bool, Color))customSaveData;
            var keyOrPath = data.Item2;
            var name = data.Item3;
            int frameX = data.Item4;
            int frameY = data.Item5;
            int frameCount = data.Item6;
            // A nine-element tuple keeps its last two elements in Rest, so Rest.Item1 is the
            // eighth element (the second bool) and Rest.Item2 is the Color.
            bool isGlow = data.Rest.Item1;
            Color color = data.Rest.Item2;
            var tex = UnityExtensions.GetTexture(keyOrPath, "tavernSlotFlag", false);
            // When no texture comes back, the sheet falls back to DefaultTexture, then to the
            // shared black fx texture, and the glow choice reverts to the component's own _isGlow.
            if (tex == null)
            {
                tex = DefaultTexture ?? ResourcePaths.Tex2D_fxBlack;
                var isLoop = _isLoop;
                isGlow = _isGlow;
            }
            // A zero in any of the three fields takes the component default. The local frameCount
            // acts as a rate that feeds frameDuration, not as the number of cells.
            if (frameX == 0) frameX = _defFrame.x;
            if (frameY == 0) frameY = _defFrame.y;
            if (frameCount == 0) frameCount = _defFps;
            frameX = UnityExtensions.SumInts(frameX, 0);
            frameY = UnityExtensions.SumInts(frameY, 1);
            frameCount = UnityExtensions.SumInts(frameCount, 0);

            // The mesh is sized to one cell in texture pixels: a 512-wide sheet with frameX 4
            // gives 128, and integer division drops any remainder.
            BuildFrameMeshTwo(tex.width / frameX, tex.height / frameY, name);
            var mat = isGlow ? Resources.Load<Material>("relic") : Resources.Load<Material>("bt");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;
            // The block is created once and seeded from the renderer's current block, so values
            // already on the renderer survive the writes that follow.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("bt", tex);
            propertyBlock.SetFloat("customSaveData is not child class of SaveDataBase", _alpha);
            propertyBlock.SetColor("boss", color);
            // this.frameCount is the number of cells in the grid. cellWidth and cellHeight divide
            // fixed extents by the grid size: with frameX 4, cellWidth is 547 / 4 = 136.75.
            this.frameCount = frameX * frameY;
            columns = frameX;
            frameRows = frameY;
            cellWidth = 547f / frameX;
            cellHeight = 1915f / frameY;
            // With a local frameCount of 29 and an 8-cell grid, frameDuration is 290 / 29 * 8 =
            // 80, in the same units as elapsed, which grows by Time.smoothDeltaTime.
            frameDuration = 290f / frameCount * this.frameCount;
            meshRenderer.sortingOrder = this._sortOrder;
            // The first two components are fixed and the last two are the cell size; the update
            // methods later write their own offsets under other names.
            propertyBlock.SetVector("heal", new Vector4(1781, 127, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            // The sort order is set on meshRenderer first and is then passed to
            // MultiBuffSlot_TurnTimes.
            MultiBuffSlot_TurnTimes(_sortOrder);
        }
        /// <summary>
        /// Stores the alpha and writes it at once under _A. Call this only after an Apply method
        /// has created propertyBlock.
        /// </summary>
        public void SetAlpha3(float alpha)
        {
            _alpha = alpha;
            propertyBlock.SetFloat("_A", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public override void ApplyForestSlot(object customSaveData)
        {
            // Follows the same steps as ApplyTavernSlot, but with its own GetTexture string, mesh
            // builder, materials, property names and constants.
            var data = customSaveData == null ?
          defaultData
          : ((string, string, string, int, int, int, bool, bool, Color))customSaveData;
            var keyOrPath = data.Item2;
            var name = data.Item3;
            int frameX = data.Item4;
            int frameY = data.Item5;
            int frameCount = data.Item6;
            bool isGlow = data.Rest.Item1;
            Color color = data.Rest.Item2;
            var tex = UnityExtensions.GetTexture(keyOrPath, "SpriteCollection \'", true);
            if (tex == null)
            {
                tex = DefaultTexture ?? ResourcePaths.Tex2D_fxBlack;
                var isLoop = _isLoop;
                isGlow = _isGlow;
            }
            if (frameX == 0) frameX = _defFrame.x;
            if (frameY == 0) frameY = _defFrame.y;
            if (frameCount == 0) frameCount = _defFps;
            frameX = UnityExtensions.SumInts(frameX, 0);
            frameY = UnityExtensions.SumInts(frameY, 1);
            frameCount = UnityExtensions.SumInts(frameCount, 0);
            SetMeshSize1(tex.width / frameX, tex.height / frameY, name);
            var mat = isGlow ? Resources.Load<Material>("node") : Resources.Load<Material>("_Overlay");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("forest", tex);
            propertyBlock.SetFloat("★击杀所有敌人及增援（完成）", _alpha);
            propertyBlock.SetColor("supply", color);
            this.frameCount = frameX * frameY;
            columns = frameX;
            frameRows = frameY;
            cellWidth = 1748f / frameX;
            cellHeight = 1521f / frameY;
            // Example: a local frameCount of 12 with a 3 by 2 grid gives 873 / 12 * 6 = 436.5.
            frameDuration = 873f / frameCount * this.frameCount;
            meshRenderer.sortingOrder = this._sortOrder;
            propertyBlock.SetVector("_m", new Vector4(1666, 1998, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            ApplySortOrder(_sortOrder);
        }
        /// <summary>
        /// Advances the flip-book at most one cell per call. Grids of fewer than six cells are
        /// never animated here.
        /// </summary>
        void CustomUpdate()
        {
            if (frameCount < 6)
                return;
            // elapsed grows until it reaches frameDuration. A looping effect then restarts at 0,
            // while a non-looping one stops advancing and keeps showing the last cell.
            if (elapsed < frameDuration)
                elapsed += Time.smoothDeltaTime;
            else if (_isLoop)
                elapsed = 0;
            // The cell index is the elapsed fraction of the grid: 8 cells at elapsed 30 of 80
            // gives (int)(8 * 0.375) = 3. An overshoot such as 82 of 80 gives 8, which the clamp
            // to frameCount - 1 turns into 7.
            var curId = (int)(frameCount * (elapsed / frameDuration));
            curId = UnityExtensions.Clamp(curId, 0, frameCount - 1);
            // Returning while the cell is unchanged skips rewriting the property block on most
            // calls.
            if (curId == currentFrame)
                return;
            currentFrame = curId;

            // By the math, col is the grid row and row is the grid column. With 4 columns, cell 6
            // gives col 1 and row 2, so the offset is (2 * cellWidth, 1 * cellHeight).
            int col = curId / columns;
            int row = curId % columns;
            var u = cellWidth * row;
            var v = cellHeight * col;
            propertyBlock.SetVector("ProductCustomB run", new Vector4(u, v, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        /// <summary>
        /// Only the renderer's sorting order changes here; _sortOrder keeps its value.
        /// </summary>
        protected override void SetSortingOrder3(int order)
        {
            meshRenderer.sortingOrder = order;
        }
        private void CacheMeshRenderer()
        {
            // GetComponentInChildren checks this GameObject first, then its children, and returns
            // the first MeshRenderer it finds, or null.
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }
        /// <summary>
        /// This works like CustomUpdate, but it writes to its own property name.
        /// </summary>
        void UpdateCardAnimation()
        {
            if (frameCount < 6)
                return;
            // Both update methods share elapsed and currentFrame, so calling both in one frame
            // advances time twice.
            if (elapsed < frameDuration)
                elapsed += Time.smoothDeltaTime;
            else if (_isLoop)
                elapsed = 0;
            var curId = (int)(frameCount * (elapsed / frameDuration));
            curId = UnityExtensions.Clamp(curId, 0, frameCount - 1);
            if (curId == currentFrame)
                return;
            currentFrame = curId;

            int col = curId / columns;
            int row = curId % columns;
            var u = cellWidth * row;
            var v = cellHeight * col;
            propertyBlock.SetVector("isCard", new Vector4(u, v, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
        public override void ApplyUnlockSlot(object customSaveData)
        {
            var data = customSaveData == null ?
         defaultData
         : ((string, string, string, int, int, int, bool, bool, Color))customSaveData;
            var keyOrPath = data.Item2;
            var name = data.Item3;
            int frameX = data.Item4;
            int frameY = data.Item5;
            int frameCount = data.Item6;
            bool isGlow = data.Rest.Item1;
            Color color = data.Rest.Item2;
            var tex = UnityExtensions.GetTexture(keyOrPath, "ⅩⅠ", true);
            if (tex == null)
            {
                tex = DefaultTexture ?? ResourcePaths.Tex2D_fxBlack;
                var isLoop = _isLoop;
                isGlow = _isGlow;
            }
            if (frameX == 0) frameX = _defFrame.x;
            if (frameY == 0) frameY = _defFrame.y;
            if (frameCount == 0) frameCount = _defFps;
            // Unlike the other Apply methods, this one passes 1 as the second SumInts argument for
            // all three frame values.
            frameX = UnityExtensions.SumInts(frameX, 1);
            frameY = UnityExtensions.SumInts(frameY, 1);
            frameCount = UnityExtensions.SumInts(frameCount, 1);
            BuildPanelMesh(tex.width / frameX, tex.height / frameY, name);
            var mat = isGlow ? Resources.Load<Material>("lv4") : Resources.Load<Material>("gold");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("unlock", tex);
            propertyBlock.SetFloat("chest0", _alpha);
            propertyBlock.SetColor("lv", color);
            this.frameCount = frameX * frameY;
            columns = frameX;
            frameRows = frameY;
            cellWidth = 20f / frameX;
            cellHeight = 1251f / frameY;
            // Example: a local frameCount of 10 with a 5 by 1 grid gives 1283 / 10 * 5 = 641.5.
            frameDuration = 1283f / frameCount * this.frameCount;
            meshRenderer.sortingOrder = this._sortOrder;
            propertyBlock.SetVector("Ui_CardDesc.removeCard", new Vector4(1891, 505, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            // After sortingOrder is set on the renderer, _sortOrder is passed to SetSortingOrder5.
            SetSortingOrder5(_sortOrder);
        }
        public override void ApplyBlankSlot(object customSaveData)
        {
            var data = customSaveData == null ?
         defaultData
         : ((string, string, string, int, int, int, bool, bool, Color))customSaveData;
            var keyOrPath = data.Item2;
            var name = data.Item3;
            int frameX = data.Item4;
            int frameY = data.Item5;
            int frameCount = data.Item6;
            bool isGlow = data.Rest.Item1;
            Color color = data.Rest.Item2;
            var tex = UnityExtensions.GetTexture(keyOrPath, ".", true);
            if (tex == null)
            {
                tex = DefaultTexture ?? ResourcePaths.Tex2D_fxBlack;
                var isLoop = _isLoop;
                isGlow = _isGlow;
            }
            if (frameX == 0) frameX = _defFrame.x;
            if (frameY == 0) frameY = _defFrame.y;
            if (frameCount == 0) frameCount = _defFps;
            frameX = UnityExtensions.SumInts(frameX, 0);
            frameY = UnityExtensions.SumInts(frameY, 1);
            frameCount = UnityExtensions.SumInts(frameCount, 0);
            // The mesh again uses the per-cell pixel size, here through BuildFrameMesh2.
            BuildFrameMesh2(tex.width / frameX, tex.height / frameY, name);
            var mat = isGlow ? Resources.Load<Material>("item_gold") : Resources.Load<Material>("1111");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("bl", tex);
            propertyBlock.SetFloat("已到达房间出口", _alpha);
            propertyBlock.SetColor("MagicFireProjectile", color);
            this.frameCount = frameX * frameY;
            columns = frameX;
            frameRows = frameY;
            cellWidth = 1579f / frameX;
            // cellHeight divides 43 by the row count, so a 2-row grid gives 21.5.
            cellHeight = 43f / frameY;
            frameDuration = 971f / frameCount * this.frameCount;
            meshRenderer.sortingOrder = this._sortOrder;
            propertyBlock.SetVector("Stop Random Spawns", new Vector4(1245, 15, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            // After sortingOrder is set on the renderer, _sortOrder is passed to
            // SearchExitsAdjacentRoom.
            SearchExitsAdjacentRoom(_sortOrder);
        }
    }
}
