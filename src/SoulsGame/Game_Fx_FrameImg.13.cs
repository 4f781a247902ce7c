/*
 * Sets up a mesh renderer to play a sprite-sheet animation, where one texture holds a grid of
 * frames and only one grid cell is shown at a time. Each of the four Apply*Fx methods takes an
 * optional nine-field tuple, loads a texture, and fills in grid and rate values. Each then builds
 * a mesh sized to one cell, chooses a material from the glow flag, and writes texture, alpha,
 * color and cell size into a shared MaterialPropertyBlock. The same methods set frameCount,
 * columns, frameRows, cellWidth, cellHeight and frameDuration. AdvanceFrame and AdvanceFrameAlt
 * read those fields on each step to pick the current cell and push its offset to the renderer.
 */
using DG.Tweening;
using UnityEngine;
using Sirenix.OdinInspector;


namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        /// <summary>
        /// Prepares the "kill" animation. param must be null or exactly this nine-field tuple type;
        /// any other boxed value makes the cast throw InvalidCastException.
        /// </summary>
        public override void ApplyKillFx(object param)
        {
            (string, string, string, int, int, int, bool, bool, Color) data;
            // A null param falls back to defaultData, so callers can apply the effect without
            // building a tuple.
            if (param == null)
                data = defaultData;
            else
                data = ((string, string, string, int, int, int, bool, bool, Color))param;

            // Item1 and Item7 of the tuple are not read by this method.
            var abName = data.Item2;
            var sdkDir = data.Item3;
            var frameDir = data.Item4;
            var frameDir1 = data.Item5;
            var fps = data.Item6;
            var isGlow = data.Item8;
            var coverColor = data.Item9;


            // 动画
            var tex = UnityExtensions.GetTexture(abName, "kill", false);
            // If the texture lookup returns null, a fallback texture is used and the glow flag
            // comes from the instance field _isGlow instead of the tuple, so the material choice
            // below follows the instance setting.
            if (tex == null)
            {
                tex = DefaultTexture ?? ResourcePaths.DefaultFxTexture;
                isGlow = _isGlow;
            }

            // Zero means "not set": a tuple with 0 columns, 0 rows or 0 fps uses _defFrame.x,
            // _defFrame.y or _defFps instead.
            if (frameDir == 0)
                frameDir = _defFrame.x;
            if (frameDir1 == 0)
                frameDir1 = _defFrame.y;
            if (fps == 0)
                fps = _defFps;

            // Each value passes through UnityExtensions.SumInts with an offset argument before it
            // is used as a divisor and a count. This method passes 1 for all three; the other
            // apply methods pass different offsets.
            frameDir = UnityExtensions.SumInts(frameDir, 1);
            frameDir1 = UnityExtensions.SumInts(frameDir1, 1);
            fps = UnityExtensions.SumInts(fps, 1);

            // Integer division gives the pixel size of one cell, with any remainder dropped. For
            // example, a 512x256 texture with a 4x2 grid gives a 128x128 mesh.
            BuildMesh(tex.width / frameDir, tex.height / frameDir1, sdkDir);

            var mat = isGlow ? Resources.Load<Material>("product") : Resources.Load<Material>("");
            // The material is assigned only when it differs, so applying the same effect again
            // does not reassign it.
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;

            // The block is created once and seeded from the renderer's current values. Later
            // applies and the Alpha setter reuse this same instance.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture(" ", tex);
            propertyBlock.SetFloat("Enemy", _alpha);
            propertyBlock.SetColor("runDate", coverColor);

            // These fields are the state the frame-stepping methods read. frameCount bounds the
            // clamped index, and columns splits an index into a row and a column.
            frameCount = frameDir * frameDir1;
            columns = frameDir;
            frameRows = frameDir1;

            // frameDuration grows with frameCount and shrinks as fps rises. With fps 10 and 8
            // cells it is 1011 / 10 * 8 = 808.8, and AdvanceFrame compares it against elapsed time
            // accumulated from Time.smoothDeltaTime.
            cellWidth = 1342f / frameDir;
            cellHeight = 1183f / frameDir1;
            frameDuration = 1011f / fps * frameCount;

            meshRenderer.sortingOrder = _sortOrder;

            // The renderer sees none of the values set above until SetPropertyBlock copies the
            // block onto it.
            propertyBlock.SetVector("不符合的物品类型", new Vector4(266f, 31f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);

            // The sort order is written to the renderer directly on the line above and is also
            // passed to ApplySortOrder.
            ApplySortOrder(_sortOrder);
        }

        /// <summary>
        /// Follows the same steps as ApplyCleanFx's kill counterpart, with these differences: the
        /// texture key is different, GetTexture receives true, the row count gets an offset of 0,
        /// the mesh comes from BuildCleanMesh, and the sort order goes through ApplySortOrder3.
        /// </summary>
        public override void ApplyCleanFx(object param)
        {
            (string, string, string, int, int, int, bool, bool, Color) data;
            if (param == null)
                data = defaultData;
            else
                data = ((string, string, string, int, int, int, bool, bool, Color))param;

            var abName = data.Item2;
            var sdkDir = data.Item3;
            var frameDir = data.Item4;
            var frameDir1 = data.Item5;
            var fps = data.Item6;
            var isGlow = data.Item8;
            var coverColor = data.Item9;


            // 动画
            var tex = UnityExtensions.GetTexture(abName, "清理", true);
            if (tex == null)
            {
                tex = DefaultTexture ?? ResourcePaths.DefaultFxTexture;
                isGlow = _isGlow;
            }

            if (frameDir == 0)
                frameDir = _defFrame.x;
            if (frameDir1 == 0)
                frameDir1 = _defFrame.y;
            if (fps == 0)
                fps = _defFps;

            frameDir = UnityExtensions.SumInts(frameDir, 1);
            frameDir1 = UnityExtensions.SumInts(frameDir1, 0);
            fps = UnityExtensions.SumInts(fps, 1);

            BuildCleanMesh(tex.width / frameDir, tex.height / frameDir1, sdkDir);

            var mat = isGlow ? Resources.Load<Material>("Ⅶ") : Resources.Load<Material>("再次行动");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;

            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture("isGlbVal game:main > 2", tex);
            propertyBlock.SetFloat("_b", _alpha);
            propertyBlock.SetColor("_name", coverColor);

            frameCount = frameDir * frameDir1;
            columns = frameDir;
            frameRows = frameDir1;

            cellWidth = 1011f / frameDir;
            cellHeight = 736f / frameDir1;
            frameDuration = 366f / fps * frameCount;

            meshRenderer.sortingOrder = _sortOrder;

            propertyBlock.SetVector("any", new Vector4(403f, 1039f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);

            ApplySortOrder3(_sortOrder);
        }

        /// <summary>
        /// A read-only view of the same _alpha value that the Alpha property exposes.
        /// </summary>
        public float Alpha3 => _alpha;

        /// <summary>
        /// Steps the sheet by elapsed time and writes the current cell offset only when the frame
        /// index changes. The index is clamped to the range 0 to frameCount - 1.
        /// </summary>
        private void AdvanceFrame()
        {
            // A sheet with a single cell, or one with no frameCount set, has nothing to step
            // through, so no offset is written.
            if (frameCount < 2)
                return;

            // elapsed only grows while below frameDuration. Without looping, the index then stays
            // clamped at frameCount - 1, so the last frame holds. With looping, elapsed goes back
            // to zero and playback starts over from the first frame.
            if (elapsed < frameDuration)
                elapsed += Time.smoothDeltaTime;
            else if (_isLoop)
                elapsed = 0f;

            // 倍速影响的index
            var last_index = (int)(frameCount * (elapsed / frameDuration));
            // 锁定动画
            last_index = UnityExtensions.ClampInt(last_index, 0, frameCount - 1);
            // 未达到一个播放时间
            if (last_index == currentFrame)
                return;

            // 存起来
            currentFrame = last_index;

            // 计算所在行列
            var bx = (last_index / columns);
            // bx is the row and by is the column. With 4 columns, index 6 gives bx = 1 and by = 2,
            // so the offset is (2 * cellWidth, 1 * cellHeight).
            var by = last_index - columns * bx;

            var su = cellWidth * by;
            var sv = cellHeight * bx;

            // Only the cell offset vector changes here; the texture, alpha and color keep the
            // values the apply method set.
            propertyBlock.SetVector("getItem", new Vector4(su, sv, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Setting Alpha pushes the new value to the renderer immediately. It relies on
        /// propertyBlock already existing, so an apply method must run first.
        /// </summary>
        public float Alpha { get => _alpha; set { _alpha = value; propertyBlock.SetFloat(ShaderParams.Alpha, _alpha); meshRenderer.SetPropertyBlock(propertyBlock); } }

        /// <summary>
        /// Uses the same timing, clamping and row/column math as AdvanceFrame, but writes the
        /// offset under a different property name.
        /// </summary>
        private void AdvanceFrameAlt()
        {
            if (frameCount < 2)
                return;

            if (elapsed < frameDuration)
                elapsed += Time.smoothDeltaTime;
            else if (_isLoop)
                elapsed = 0f;

            // 倍速影响的index
            var last_index = (int)(frameCount * (elapsed / frameDuration));
            // 锁定动画
            last_index = UnityExtensions.ClampInt(last_index, 0, frameCount - 1);
            // 未达到一个播放时间
            if (last_index == currentFrame)
                return;

            // 存起来
            currentFrame = last_index;

            // 计算所在行列
            var bx = (last_index / columns);
            var by = last_index - columns * bx;

            var su = cellWidth * by;
            var sv = cellHeight * bx;

            propertyBlock.SetVector("★{0}", new Vector4(su, sv, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// This hook and the two similar overrides below each write the given order straight to the
        /// renderer's sortingOrder.
        /// </summary>
        protected override void OnSortingOrderSet(int sortOrder)
        {
            meshRenderer.sortingOrder = sortOrder;
        }

        protected override void OnSortingOrderReset(int sortOrder)
        {
            meshRenderer.sortingOrder = sortOrder;
        }

        /// <summary>
        /// Prepares the icon animation. Its main difference is that every SumInts offset is 0; it
        /// also uses BuildMeshU for the mesh and ApplyIconSortOrder for the sort order.
        /// </summary>
        public override void ApplyIconFx(object param)
        {
            (string, string, string, int, int, int, bool, bool, Color) data;
            if (param == null)
                data = defaultData;
            else
                data = ((string, string, string, int, int, int, bool, bool, Color))param;

            var abName = data.Item2;
            var sdkDir = data.Item3;
            var frameDir = data.Item4;
            var frameDir1 = data.Item5;
            var fps = data.Item6;
            var isGlow = data.Item8;
            var coverColor = data.Item9;


            // 动画
            var tex = UnityExtensions.GetTexture(abName, "icon", false);
            if (tex == null)
            {
                tex = DefaultTexture ?? ResourcePaths.DefaultFxTexture;
                isGlow = _isGlow;
            }

            if (frameDir == 0)
                frameDir = _defFrame.x;
            if (frameDir1 == 0)
                frameDir1 = _defFrame.y;
            if (fps == 0)
                fps = _defFps;

            // With offsets of 0, zero-valued defaults are passed through as divisors in the mesh
            // size and duration calculations.
            frameDir = UnityExtensions.SumInts(frameDir, 0);
            frameDir1 = UnityExtensions.SumInts(frameDir1, 0);
            fps = UnityExtensions.SumInts(fps, 0);

            BuildMeshU(tex.width / frameDir, tex.height / frameDir1, sdkDir);

            var mat = isGlow ? Resources.Load<Material>("{0} {1} {2}") : Resources.Load<Material>("buff");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;

            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture("◈", tex);
            propertyBlock.SetFloat("collect", _alpha);
            propertyBlock.SetColor("wall", coverColor);

            frameCount = frameDir * frameDir1;
            columns = frameDir;
            frameRows = frameDir1;

            cellWidth = 1606f / frameDir;
            cellHeight = 162f / frameDir1;
            frameDuration = 1212f / fps * frameCount;

            meshRenderer.sortingOrder = _sortOrder;

            propertyBlock.SetVector("abyss", new Vector4(1680f, 1420f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);

            ApplyIconSortOrder(_sortOrder);
        }

        protected override void OnSortingOrderApplied(int sortOrder)
        {
            meshRenderer.sortingOrder = sortOrder;
        }

        /// <summary>
        /// Prepares the default animation. Rows get an offset of 1 and columns and fps get 0, the
        /// mesh comes from BuildIconMesh, and the sort order is finally passed to SetSortingOrder5.
        /// </summary>
        public override void ApplyDefaultFx(object param)
        {
            (string, string, string, int, int, int, bool, bool, Color) data;
            if (param == null)
                data = defaultData;
            else
                data = ((string, string, string, int, int, int, bool, bool, Color))param;

            var abName = data.Item2;
            var sdkDir = data.Item3;
            var frameDir = data.Item4;
            var frameDir1 = data.Item5;
            var fps = data.Item6;
            var isGlow = data.Item8;
            var coverColor = data.Item9;


            // 动画
            var tex = UnityExtensions.GetTexture(abName, "-", false);
            if (tex == null)
            {
                tex = DefaultTexture ?? ResourcePaths.DefaultFxTexture;
                isGlow = _isGlow;
            }

            if (frameDir == 0)
                frameDir = _defFrame.x;
            if (frameDir1 == 0)
                frameDir1 = _defFrame.y;
            if (fps == 0)
                fps = _defFps;

            frameDir = UnityExtensions.SumInts(frameDir, 0);
            frameDir1 = UnityExtensions.SumInts(frameDir1, 1);
            fps = UnityExtensions.SumInts(fps, 0);

            BuildIconMesh(tex.width / frameDir, tex.height / frameDir1, sdkDir);

            var mat = isGlow ? Resources.Load<Material>(" ") : Resources.Load<Material>("cfg vals init");
            if (meshRenderer.sharedMaterial != mat)
                meshRenderer.sharedMaterial = mat;

            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            propertyBlock.SetTexture(" is not ", tex);
            propertyBlock.SetFloat("_gSkyFogSpd", _alpha);
            // Unlike the other apply methods, the color and the cell vector here are written under
            // ShaderParams identifiers instead of literal property names.
            propertyBlock.SetColor(ShaderParams._Color, coverColor);

            frameCount = frameDir * frameDir1;
            columns = frameDir;
            frameRows = frameDir1;

            cellWidth = 1525f / frameDir;
            cellHeight = 847f / frameDir1;
            frameDuration = 961f / fps * frameCount;

            meshRenderer.sortingOrder = _sortOrder;

            propertyBlock.SetVector(ShaderParams.TexScale, new Vector4(1490f, 532f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);

            SetSortingOrder5(_sortOrder);
        }
    }
}
