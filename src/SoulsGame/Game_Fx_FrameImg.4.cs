/*
 * Plays a grid-of-cells texture animation on a MeshRenderer by rewriting a MaterialPropertyBlock.
 * Each SetData variant unpacks a nine-item tuple (or defaultData), falls back to a default
 * texture, grid and fps where values are missing, builds a mesh, picks a material, and stores
 * frameCount, columns, cell size and frameDuration. The per-frame update methods then advance
 * elapsed by Time.smoothDeltaTime, turn it into a cell index and push that cell's offset into the
 * same property block. A SetData method must run before the update methods or the FxAlpha setters,
 * because propertyBlock is only created there, and meshRenderer must already be assigned, for
 * example by CacheRenderer3.
 */
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using SoulsGame;
using SoulsGame.Plot;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        private void UpdateFrameAnimation()
        {
            // Sheets with fewer than three frames are never advanced by this method, so they keep
            // whatever cell SetData wrote.
            if (frameCount < 3)
            {
                return;
            }
            // Time only accumulates until frameDuration is reached. A looping effect then resets
            // to zero on that frame and shows cell 0. A non-looping one stays at frameDuration, so
            // its index stays at frameCount.
            if (elapsed < frameDuration)
            {
                elapsed += Time.smoothDeltaTime;
            }
            else
            {
                if (_isLoop)
                {
                    elapsed = 0f;
                }
            }
            // Maps elapsed time proportionally onto the frames: with frameCount 12, frameDuration
            // 2 and elapsed 0.5, the index is (int)(12 * 0.25) = 3. The call below gets bounds 0
            // and frameCount - 1, which covers the held index of frameCount.
            var frameIndex = (int)(frameCount * (elapsed / frameDuration));
            frameIndex = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(frameIndex, 0, frameCount - 1);
            // Skipping unchanged indices avoids resending the property block on frames where the
            // cell does not change.
            if (frameIndex == currentFrame)
            {
                return;
            }
            currentFrame = frameIndex;
            // Row-major cell lookup: with columns 3 and frame 7, row is 2 and column is 7 - 6 = 1,
            // so the offset is (cellWidth, 2 * cellHeight).
            var row = frameIndex / columns;
            var column = frameIndex - columns * row;
            var offsetX = cellWidth * column;
            var offsetY = cellHeight * row;
            propertyBlock.SetVector("bravovio_fire", new Vector4(offsetX, offsetY, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public override void SetDataGold(object data)
        {
            // A null argument uses defaultData. The tuple has nine items, so the eighth (glow
            // flag) and ninth (tint) are reached through Rest.Item1 and Rest.Item2.
            var setup = data != null ? ((string, string, string, int, int, int, bool, bool, Color))data : defaultData;
            string textureName = setup.Item2;
            var meshKey = setup.Item3;
            var columnCount = setup.Item4;
            var rowCount = setup.Item5;
            var fps = setup.Item6;
            bool useGlow = setup.Rest.Item1;
            var tint = setup.Rest.Item2;
            var texture = UnityExtensions.GetTexture(textureName, "gold", false);
            // When the named texture cannot be loaded, the fallback texture is used, and the glow
            // choice comes from _isGlow instead of the caller.
            if (texture == null)
            {
                texture = DefaultTexture ?? ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij;
                useGlow = _isGlow;
            }
            // A zero grid size or fps means "use the component defaults" from _defFrame and
            // _defFps.
            if (columnCount == 0)
            {
                columnCount = _defFrame.x;
            }
            if (rowCount == 0)
            {
                rowCount = _defFrame.y;
            }
            if (fps == 0)
            {
                fps = _defFps;
            }
            columnCount = UnityExtensions.SumInts(columnCount, 0);
            rowCount = UnityExtensions.SumInts(rowCount, 1);
            fps = UnityExtensions.SumInts(fps, 1);
            // The mesh size is the pixel size of one cell, using integer division: a
            // 512-pixel-wide texture with 4 columns gives 128.
            BuildFrameMeshFour(texture.width / columnCount, texture.height / rowCount, meshKey);
            Material material = useGlow ? UnityEngine.Resources.Load<Material>("target") : UnityEngine.Resources.Load<Material>("failed");
            // The material is only reassigned when it differs from the current one.
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            // The block is created once and seeded from the renderer, so values already set on the
            // renderer are kept rather than wiped.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("0.25%25, 0.5%50, 1%25", texture);
            propertyBlock.SetFloat("dungeon", _alpha);
            propertyBlock.SetColor("CanvasTips", tint);
            // These fields are the shared state that the update methods read every frame.
            frameCount = columnCount * rowCount;
            columns = columnCount;
            frameRows = rowCount;
            // Cell size is a fixed extent split by the grid: 4 columns give 1651 / 4 = 412.75.
            cellWidth = 1651f / columnCount;
            cellHeight = 1114f / rowCount;
            // Duration grows with frame count: fps 12 and 16 frames give 432 / 12 * 16 = 576.
            frameDuration = 432f / fps * frameCount;
            meshRenderer.sortingOrder = _sortOrder;
            // The first two components are fixed here. Only the update methods replace them with
            // the current cell offset.
            propertyBlock.SetVector("tr", new Vector4(164f, 290f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            ijjjijjiijjjiijijjijiijiijjjiijiijijiijjijijjij(_sortOrder);
        }

        /// <summary>
        /// Same flow as SetDataGold, but it builds the mesh with BuildCellMesh, uses its own
        /// texture category, material and property names and scale constants, and finishes with
        /// SetSortingOrder5.
        /// </summary>
        public override void SetDataAlt(object data)
        {
            var setup = data != null ? ((string, string, string, int, int, int, bool, bool, Color))data : defaultData;
            string textureName = setup.Item2;
            var meshKey = setup.Item3;
            var columnCount = setup.Item4;
            var rowCount = setup.Item5;
            var fps = setup.Item6;
            bool useGlow = setup.Rest.Item1;
            var tint = setup.Rest.Item2;
            var texture = UnityExtensions.GetTexture(textureName, " is not ", false);
            if (texture == null)
            {
                texture = DefaultTexture ?? ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij;
                useGlow = _isGlow;
            }
            if (columnCount == 0)
            {
                columnCount = _defFrame.x;
            }
            if (rowCount == 0)
            {
                rowCount = _defFrame.y;
            }
            if (fps == 0)
            {
                fps = _defFps;
            }
            columnCount = UnityExtensions.SumInts(columnCount, 1);
            rowCount = UnityExtensions.SumInts(rowCount, 1);
            fps = UnityExtensions.SumInts(fps, 0);
            BuildCellMesh(texture.width / columnCount, texture.height / rowCount, meshKey);
            Material material = useGlow ? UnityEngine.Resources.Load<Material>("野外探索") : UnityEngine.Resources.Load<Material>("");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("★击杀所有敌人及增援（完成）", texture);
            propertyBlock.SetFloat(" of ", _alpha);
            propertyBlock.SetColor("00", tint);
            frameCount = columnCount * rowCount;
            columns = columnCount;
            frameRows = rowCount;
            // Here the extents are 1139 and 54, so 2 rows give a cell height of 27.
            cellWidth = 1139f / columnCount;
            cellHeight = 54f / rowCount;
            frameDuration = 99f / fps * frameCount;
            meshRenderer.sortingOrder = _sortOrder;
            propertyBlock.SetVector("onDragEnd", new Vector4(364f, 1696f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            SetSortingOrder5(_sortOrder);
        }

        /// <summary>
        /// Only the renderer's sorting order changes. The stored _sortOrder is left as is, so a
        /// later SetData call reapplies _sortOrder.
        /// </summary>
        protected override void ApplySortOrder(int order)
        {
            meshRenderer.sortingOrder = order;
        }

        /// <summary>
        /// Same flow again, with its own mesh builder, texture category, materials, property names
        /// and constants, and ending in SetSortingOrder5.
        /// </summary>
        public override void SetDataDefault(object data)
        {
            var setup = data != null ? ((string, string, string, int, int, int, bool, bool, Color))data : defaultData;
            string textureName = setup.Item2;
            var meshKey = setup.Item3;
            var columnCount = setup.Item4;
            var rowCount = setup.Item5;
            var fps = setup.Item6;
            bool useGlow = setup.Rest.Item1;
            var tint = setup.Rest.Item2;
            var texture = UnityExtensions.GetTexture(textureName, "", false);
            if (texture == null)
            {
                texture = DefaultTexture ?? ResourcePaths.jiiijjijjijjjijiijijiiiijijjjijiiiijjijjiijjjij;
                useGlow = _isGlow;
            }
            if (columnCount == 0)
            {
                columnCount = _defFrame.x;
            }
            if (rowCount == 0)
            {
                rowCount = _defFrame.y;
            }
            if (fps == 0)
            {
                fps = _defFps;
            }
            columnCount = UnityExtensions.SumInts(columnCount, 1);
            rowCount = UnityExtensions.SumInts(rowCount, 1);
            fps = UnityExtensions.SumInts(fps, 1);
            iijijjjjjjiijiijiijiiijjijiijjiijiiijiiiijjjiij(texture.width / columnCount, texture.height / rowCount, meshKey);
            Material material = useGlow ? UnityEngine.Resources.Load<Material>("path") : UnityEngine.Resources.Load<Material>("tex/cards/");
            if (meshRenderer.sharedMaterial != material)
            {
                meshRenderer.sharedMaterial = material;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("bag", texture);
            propertyBlock.SetFloat("range", _alpha);
            propertyBlock.SetColor("x2", tint);
            frameCount = columnCount * rowCount;
            columns = columnCount;
            frameRows = rowCount;
            cellWidth = 551f / columnCount;
            cellHeight = 1152f / rowCount;
            // With fps 10 and 8 frames the duration is 527 / 10 * 8 = 421.6.
            frameDuration = 527f / fps * frameCount;
            meshRenderer.sortingOrder = _sortOrder;
            propertyBlock.SetVector("self", new Vector4(1038f, 1402f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
            SetSortingOrder5(_sortOrder);
        }

        /// <summary>
        /// Same stepping as UpdateFrameAnimation, but the early return fires only for a negative
        /// frameCount, and the offset goes to a different property name.
        /// </summary>
        private void UpdateIdleFrames()
        {
            if (frameCount < 0)
            {
                return;
            }
            if (elapsed < frameDuration)
            {
                elapsed += Time.smoothDeltaTime;
            }
            else
            {
                if (_isLoop)
                {
                    elapsed = 0f;
                }
            }
            var frameIndex = (int)(frameCount * (elapsed / frameDuration));
            frameIndex = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(frameIndex, 0, frameCount - 1);
            if (frameIndex == currentFrame)
            {
                return;
            }
            currentFrame = frameIndex;
            var row = frameIndex / columns;
            var column = frameIndex - columns * row;
            var offsetX = cellWidth * column;
            var offsetY = cellHeight * row;
            propertyBlock.SetVector("", new Vector4(offsetX, offsetY, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Same stepping again, but sheets with fewer than five frames are left untouched.
        /// </summary>
        private void UpdateTrailFrames()
        {
            if (frameCount < 5)
            {
                return;
            }
            if (elapsed < frameDuration)
            {
                elapsed += Time.smoothDeltaTime;
            }
            else
            {
                if (_isLoop)
                {
                    elapsed = 0f;
                }
            }
            var frameIndex = (int)(frameCount * (elapsed / frameDuration));
            frameIndex = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(frameIndex, 0, frameCount - 1);
            if (frameIndex == currentFrame)
            {
                return;
            }
            currentFrame = frameIndex;
            var row = frameIndex / columns;
            var column = frameIndex - columns * row;
            var offsetX = cellWidth * column;
            var offsetY = cellHeight * row;
            propertyBlock.SetVector("tn", new Vector4(offsetX, offsetY, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Stores the alpha and pushes it at once. It needs propertyBlock from a SetData call, and
        /// the value is also reused by the next SetData call.
        /// </summary>
        public float FxAlpha
        {
            set
            {
                _alpha = value;
                propertyBlock.SetFloat("target", _alpha);
                meshRenderer.SetPropertyBlock(propertyBlock);
            }
        }

        /// <summary>
        /// Same as FxAlpha but writes a different property name. Both share _alpha, so the last one
        /// set wins for later SetData calls.
        /// </summary>
        public float FxAlphaAlt
        {
            set
            {
                _alpha = value;
                propertyBlock.SetFloat("  ", _alpha);
                meshRenderer.SetPropertyBlock(propertyBlock);
            }
        }

        private void CacheRenderer3()
        {
            // Takes the first MeshRenderer found on this object or its children. Every other
            // method here reads meshRenderer, so this must run first.
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }
    }
}
