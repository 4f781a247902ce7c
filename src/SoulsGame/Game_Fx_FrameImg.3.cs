/*
 * Plays a sprite-sheet animation on a mesh. ApplyCardFrame, ApplyGuideFrame and PlayJudge each
 * unpack a nine-field tuple, or defaultData when given null, and load a texture, falling back to a
 * default one. They fill zero frame counts and rate from defaults, build the quad mesh, pick a
 * shared material by the glow flag and derive the cell size and total duration. The update methods
 * then turn elapsed time into a cell offset in the same MaterialPropertyBlock, which the alpha
 * setters also write into. meshRenderer must be cached before these run, and the alpha setters
 * need a block that one of the three entry methods has already created.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Assertions;
using CommonCode;

namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        /// <summary>
        /// Any non-null paras must box exactly this nine-element tuple type, or the cast throws
        /// InvalidCastException; null selects defaultData instead.
        /// </summary>
        public override void ApplyCardFrame(object paras)
        {
            var (name, imgPath, psPath, frameW, frameH, frameRate, isLoop, isGlow, color) = paras == null ? defaultData : ((string name, string imgPath, string psPath, int frameW, int frameH, int frameRate, bool isLoop, bool isGlow, Color color))paras;

            // #1. 载入资源图片
            var img = UnityExtensions.GetTexture(imgPath, "tex/cards/", true);
            // When the texture cannot be loaded, the fallback image is used and the loop and glow
            // flags revert to the component's own _isLoop and _isGlow, so the caller's flags are
            // ignored for the fallback image.
            if (img == null)
            {
                img = DefaultTexture ?? ResourcePaths.DefaultImage;
                isLoop = _isLoop;
                isGlow = _isGlow;
            }
            // A zero grid size or rate means "use the component default", so a caller can pass 0
            // for any of the three.
            if (frameW == 0)
            {
                frameW = _defFrame.x;
            }
            if (frameH == 0)
            {
                frameH = _defFrame.y;
            }
            if (frameRate == 0)
            {
                frameRate = _defFps;
            }

            frameW = UnityExtensions.SumInts(frameW, 1);
            frameH = UnityExtensions.SumInts(frameH, 0);
            frameRate = UnityExtensions.SumInts(frameRate, 0);

            // Integer division gives the pixel size of one cell, e.g. a 512x256 sheet split 4 by 2
            // gives 128x128; a frame count larger than the image dimension yields 0.
            BuildCellMesh(img.width / frameW, img.height / frameH, psPath);

            // #2. sharedMaterial, materialPropBlock

            #region 图片材质共享

            // 备注：共享材质用于确定渲染方式，比如图片混叠模式等信息
            var mate1 = isGlow ? Resources.Load<Material>("rand") : Resources.Load<Material>("sand");
            // The shared material is reassigned only when it differs, so repeated calls with the
            // same glow flag leave the renderer's material untouched.
            if (meshRenderer.sharedMaterial != mate1)
            {
                meshRenderer.sharedMaterial = mate1;
            }

            // 备注：图片特效属性，比如主图片，透明度，颜色等信息
            if (propertyBlock == null)
            {
                // The block is created once and seeded from the renderer's current block, so
                // values set earlier on the renderer survive; later calls reuse this same block.
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("_MainTex", img);
            propertyBlock.SetFloat("caster", _alpha);
            propertyBlock.SetColor("Rotate Camera", color);
            #endregion

            // 动画属性
            frameCount = frameW * frameH;
            columns = frameW;
            frameRows = frameH;
            // Cell size and duration are derived from the grid: with frameW 4, frameH 2 and
            // frameRate 10, frameCount is 8, cellWidth 250.5, cellHeight 295 and frameDuration
            // 137.9 * 8 = 1103.2.
            cellWidth = 1002f / frameW;
            cellHeight = 590f / frameH;
            frameDuration = 1379f / frameRate * frameCount;
            meshRenderer.sortingOrder = this._sortOrder;

            propertyBlock.SetVector("tex/cards/", new Vector4(1700f, 330f, cellWidth, cellHeight));
            // Nothing written to the block reaches the renderer until SetPropertyBlock is called,
            // so this push must follow all the Set calls above.
            meshRenderer.SetPropertyBlock(propertyBlock);

            ApplySortOrder3(_sortOrder);
        }


        /// <summary>
        /// 修改返回图片的显示部分（用于多次显示）
        /// </summary>
        void UpdateAnimation2()
        {
            // Sheets with fewer than 4 cells are not animated here; their offset stays at whatever
            // the entry method set.
            if (frameCount < 4) return;

            if (this.elapsed < this.frameDuration)
            {
                this.elapsed += Time.smoothDeltaTime;
            }
            else
            {
                // At the end of the duration, a looping effect restarts from 0, while a
                // non-looping one keeps elapsed where it is, so it holds on the last frame.
                if (this._isLoop)
                {
                    this.elapsed = 0f;
                }
            }

            // The frame index is the elapsed fraction times the frame count, e.g. 8 frames at half
            // the duration gives index 4; at exactly the full duration it would be 8, which the
            // clamp turns into 7.
            int index = (int)(this.frameCount * (this.elapsed / this.frameDuration));
            index = UnityExtensions.Clamp(index, 0, frameCount - 1);

            // Skipping an unchanged frame avoids pushing the property block every tick.
            if (currentFrame == index)
            {
                return;
            }
            currentFrame = index;

            // Here x is the row and y the column: index 5 with 4 columns gives row 1, column 1, so
            // the offset becomes (cellWidth, cellHeight).
            int x = index / this.columns;
            int y = (index - this.columns * x);

            float offsetX = this.cellWidth * y;
            float offsetY = this.cellHeight * x;

            propertyBlock.SetVector("objHit", new Vector4(offsetX, offsetY, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Takes the first MeshRenderer on this object or its children; it must run before any
        /// method that touches meshRenderer.
        /// </summary>
        private void CacheRenderer2()
        {
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }

        /// <summary>
        /// Follows the same load, default, mesh, material and property steps as ApplyCardFrame, but
        /// with its own material names, property names, constants and mesh builder.
        /// </summary>
        public override void ApplyGuideFrame(object paras)
        {
            var (name, imgPath, psPath, frameW, frameH, frameRate, isLoop, isGlow, color) = paras == null ? defaultData : ((string name, string imgPath, string psPath, int frameW, int frameH, int frameRate, bool isLoop, bool isGlow, Color color))paras;

            // #1. 载入资源图片
            var img = UnityExtensions.GetTexture(imgPath, "tex/cards/", true);
            if (img == null)
            {
                img = DefaultTexture ?? ResourcePaths.DefaultImage;
                isLoop = _isLoop;
                isGlow = _isGlow;
            }
            if (frameW == 0)
            {
                frameW = _defFrame.x;
            }
            if (frameH == 0)
            {
                frameH = _defFrame.y;
            }
            if (frameRate == 0)
            {
                frameRate = _defFps;
            }

            frameW = UnityExtensions.SumInts(frameW, 0);
            frameH = UnityExtensions.SumInts(frameH, 0);
            frameRate = UnityExtensions.SumInts(frameRate, 0);

            BuildFrameMesh3(img.width / frameW, img.height / frameH, psPath);

            // #2. sharedMaterial, materialPropBlock

            #region 图片材质共享

            // 备注：共享材质用于确定渲染方式，比如图片混叠模式等信息
            var mate1 = isGlow ? Resources.Load<Material>("{0} +{1}") : Resources.Load<Material>("_desc");
            if (meshRenderer.sharedMaterial != mate1)
            {
                meshRenderer.sharedMaterial = mate1;
            }

            // 备注：图片特效属性，比如主图片，透明度，颜色等信息
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("guide_relicBtn", img);
            propertyBlock.SetFloat("guide_3", _alpha);
            propertyBlock.SetColor("_desc", color);
            #endregion

            // 动画属性
            frameCount = frameW * frameH;
            columns = frameW;
            frameRows = frameH;
            cellWidth = 722f / frameW;
            cellHeight = 1482f / frameH;
            frameDuration = 1098f / frameRate * frameCount;
            meshRenderer.sortingOrder = this._sortOrder;

            propertyBlock.SetVector("zaku", new Vector4(1438f, 193f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);

            UIGuideAfterPlay(_sortOrder);
        }

        /// <summary>
        /// Same pipeline again, except the texture lookup passes false as its third argument and
        /// uses a different prefix, and the rate goes through SumInts with 1 instead of 0.
        /// </summary>
        public override void PlayJudge(object paras)
        {
            var (name, imgPath, psPath, frameW, frameH, frameRate, isLoop, isGlow, color) = paras == null ? defaultData : ((string name, string imgPath, string psPath, int frameW, int frameH, int frameRate, bool isLoop, bool isGlow, Color color))paras;

            // #1. 载入资源图片
            var img = UnityExtensions.GetTexture(imgPath, "pushTip", false);
            if (img == null)
            {
                img = DefaultTexture ?? ResourcePaths.DefaultImage;
                isLoop = _isLoop;
                isGlow = _isGlow;
            }
            if (frameW == 0)
            {
                frameW = _defFrame.x;
            }
            if (frameH == 0)
            {
                frameH = _defFrame.y;
            }
            if (frameRate == 0)
            {
                frameRate = _defFps;
            }

            frameW = UnityExtensions.SumInts(frameW, 0);
            frameH = UnityExtensions.SumInts(frameH, 0);
            frameRate = UnityExtensions.SumInts(frameRate, 1);

            BuildPrimaryFrameMesh(img.width / frameW, img.height / frameH, psPath);

            // #2. sharedMaterial, materialPropBlock

            #region 图片材质共享

            // 备注：共享材质用于确定渲染方式，比如图片混叠模式等信息
            var mate1 = isGlow ? Resources.Load<Material>("请选择一个空地") : Resources.Load<Material>(" Render Data");
            if (meshRenderer.sharedMaterial != mate1)
            {
                meshRenderer.sharedMaterial = mate1;
            }

            // 备注：图片特效属性，比如主图片，透明度，颜色等信息
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("_MainTex", img);
            propertyBlock.SetFloat("down", _alpha);
            propertyBlock.SetColor("gold", color);
            #endregion

            // 动画属性
            frameCount = frameW * frameH;
            columns = frameW;
            frameRows = frameH;
            cellWidth = 666f / frameW;
            cellHeight = 1012f / frameH;
            frameDuration = 952f / frameRate * frameCount;
            meshRenderer.sortingOrder = this._sortOrder;

            propertyBlock.SetVector("mana", new Vector4(1078f, 1886f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);

            RefreshSortingOrder(_sortOrder);
        }

        /// <summary>
        /// Needs propertyBlock to exist already, so one of the entry methods must have run; the new
        /// alpha is also stored in _alpha for later setup calls.
        /// </summary>
        public void SetBaseAlpha(float value)
        {
            this._alpha = value;
            this.propertyBlock.SetFloat("_Alpha", this._alpha);
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }

        /// <summary>
        /// Builds a four-vertex quad sized from the cell dimensions and anchored by the first
        /// segment of psPath, with an optional scale in the second segment.
        /// </summary>
        private void BuildQuadMesh(int width, int height, string psPath)
        {
            float sizeX;
            float sizeY;
            Vector2 offset;
            sizeX = width * 1073f;
            sizeY = height * 688f;
            // The first segment picks a named anchor; an unmatched value is read as two numbers
            // split on a second separator.
            string[] parts = UnityExtensions.Split2(psPath, '\uFFFE');
            string key = parts[0];
            switch (key)
            {
                case ")\n":
                    offset = new Vector2(-sizeX, sizeY);
                    break;
                case "Select Next Particle Effect":
                    offset = new Vector2(1992f, -sizeY);
                    break;
                case "name":
                    offset = new Vector2(1225f, height);
                    break;
                case "A unity camera must be attached to the tk2dCamera script":
                    offset = new Vector2(sizeX, -sizeY);
                    break;
                case "magic_meshglow":
                    offset = new Vector2(sizeX, 1198f);
                    break;
                // A null key takes the same anchor as the named case below it, since a C# switch
                // on a string matches null explicitly.
                case null:
                case "Discarding unnecessary tk2dUIManager instance.":
                    offset = new Vector2(1776f, 1138f);
                    break;
                case "Glb":
                    offset = new Vector2(-sizeX, 396f);
                    break;
                case "":
                    offset = new Vector2(-sizeX, -sizeY);
                    break;
                case "Override":
                    offset = new Vector2(sizeX, sizeY);
                    break;
                // Each coordinate falls back to its constant when that value is missing or cannot
                // be read, and is added to the negative half-size.
                default:
                    string[] values = key.Split('\uFFB0');
                    offset = new Vector2(-sizeX + UnityExtensions.ReadOr<float>(values, 0, 1868f), -sizeY + UnityExtensions.ReadOr<float>(values, 1, 840f));
                    break;
            }
            float scale;
            // Scale defaults to a constant when no second segment is given, and it multiplies both
            // the half-sizes and the anchor offset.
            scale = UnityExtensions.ReadOr<float>(parts, 1, 1593f);
            sizeX *= scale;
            sizeY *= scale;
            offset = new Vector2(offset.x * scale, offset.y * scale);
            // Every corner is shifted by minus the offset; for the "Override" key, offset equals
            // (sizeX, sizeY), so the quad spans -2*sizeX..0 by -2*sizeY..0.
            vertices = new Vector3[4]
            {
                new Vector3(-sizeX - offset.x, -sizeY - offset.y, 847f),
                new Vector3(-sizeX - offset.x, sizeY - offset.y, 1471f),
                new Vector3(sizeX - offset.x, sizeY - offset.y, 1588f),
                new Vector3(sizeX - offset.x, -sizeY - offset.y, 1613f)
            };
            var mesh = new Mesh();
            mesh.hideFlags = ~HideFlags.HideInInspector;
            mesh.vertices = vertices;
            mesh.normals = Normals;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            MeshFilter meshF = GetComponentInChildren<MeshFilter>();
            // The previous mesh is destroyed before the new one is assigned, so each rebuild does
            // not leave the earlier generated mesh alive.
            if (meshF.sharedMesh != null)
            {
                GameObject.Destroy(meshF.sharedMesh);
            }
            meshF.mesh = mesh;
        }

        private void CacheQuadRenderer()
        {
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }

        /// <summary>
        /// Same timing and cell logic as UpdateAnimation2, but it skips sheets under 7 cells and
        /// writes a different vector property.
        /// </summary>
        void UpdateCastAnimation()
        {
            if (frameCount < 7) return;

            if (this.elapsed < this.frameDuration)
            {
                this.elapsed += Time.smoothDeltaTime;
            }
            else
            {
                if (this._isLoop)
                {
                    this.elapsed = 0f;
                }
            }

            int index = (int)(this.frameCount * (this.elapsed / this.frameDuration));
            index = UnityExtensions.Clamp(index, 0, frameCount - 1);

            if (currentFrame == index)
            {
                return;
            }
            currentFrame = index;

            int x = index / this.columns;
            int y = (index - this.columns * x);

            float offsetX = this.cellWidth * y;
            float offsetY = this.cellHeight * x;

            propertyBlock.SetVector("cast", new Vector4(offsetX, offsetY, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Like SetBaseAlpha, it updates _alpha and needs an existing property block, but it writes
        /// a different property name.
        /// </summary>
        public void SetDeckAlpha(float value)
        {
            this._alpha = value;
            this.propertyBlock.SetFloat("ui_deck", this._alpha);
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }

        /// <summary>
        /// Returns the value last stored by any alpha setter, or by the constructor-time field
        /// value if none has run.
        /// </summary>
        public float GetAlpha4()
        {
            return this._alpha;
        }

        /// <summary>
        /// Writes the same _alpha into yet another property name; the last setter called decides
        /// what GetAlpha4 reports.
        /// </summary>
        public void SetMainAlpha(float value)
        {
            this._alpha = value;
            this.propertyBlock.SetFloat("main", this._alpha);
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }

        private void CacheDeckRenderer()
        {
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }
    }
}
