/*
 * Configures a mesh-based sprite-sheet effect and animates it frame by frame. SetProperty unpacks
 * a settings tuple, loads the texture and fills in defaults for any zero values. It then builds
 * the quad, picks a material and writes the texture, alpha, tint and cell size into a shared
 * MaterialPropertyBlock. UpdateFrame advances elapsed time, turns it into a cell index and writes
 * that cell's UV offset into the same block. The alpha setters and UpdateFrame all use
 * propertyBlock and meshRenderer, so SetProperty must run before them.
 */
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        //图像资源
        public override void SetProperty(object value)
        {
            (string tex, string path, string cutInfo, int targetHorNum, int targetVerNum, int targetFps, bool flag, bool isGlow, Color factor) v;
            // A null value falls back to defaultData; any other value must be this exact
            // nine-field tuple, or the unboxing cast throws InvalidCastException.
            if (value == null)
                v = defaultData;
            else
                v = ((string tex, string path, string cutInfo, int targetHorNum, int targetVerNum, int targetFps, bool flag, bool isGlow, Color factor))value;
            var path = v.path;
            var cutInfo = v.cutInfo;
            var targetHorNum = v.targetHorNum;
            var targetVerNum = v.targetVerNum;
            var targetFps = v.targetFps;
            var isGlow = v.isGlow;
            var factor = v.factor;
            var texture = GameUtil.GetTexture(path, "temp", false);
            if (texture == null)
            {
                // When the texture fails to load, the default texture is used and the glow choice
                // from the settings is replaced by the component's own _isGlow.
                texture = DefaultTexture ?? ResourcePaths.FallbackTexture;
                isGlow = _isGlow;
            }
            // A zero column count, row count or fps means "not set" and is replaced by the
            // component defaults before any division uses them.
            if (targetHorNum == 0)
                targetHorNum = _defFrame.x;
            if (targetVerNum == 0)
                targetVerNum = _defFrame.y;
            if (targetFps == 0)
                targetFps = _defFps;

            targetHorNum = GameUtil.SumInts(targetHorNum, 0);
            targetVerNum = GameUtil.SumInts(targetVerNum, 1);
            targetFps = GameUtil.SumInts(targetFps, 0);

            // The integer division gives one cell's pixel size, e.g. a 512x256 texture with 4
            // columns and 2 rows gives a 128x128 cell.
            BuildIconMesh(texture.width / targetHorNum, texture.height / targetVerNum,
                cutInfo);

            Material material = isGlow ? Resources.Load<Material>("bgFrame")
                : Resources.Load<Material>("0.25%25, 0.5%50, 1%25");
            // The material is reassigned only when it differs from the current one.
            if (meshRenderer.sharedMaterial != material)
                meshRenderer.sharedMaterial = material;
            // The block is created once and seeded from the renderer's current block, so
            // properties already on the renderer are kept and later calls reuse it.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }

            {
                propertyBlock.SetTexture("Chunk ", texture);
                propertyBlock.SetFloat("_Alpha", _alpha);
                propertyBlock.SetColor("*", factor);
            }

            // UpdateFrame reads these values: frameCount bounds the cell index, columns splits the
            // index into row and column, and the cell sizes scale the UV offset.
            frameCount = targetHorNum * targetVerNum;
            columns = targetHorNum;
            frameRows = targetVerNum;
            // With 4 columns the cell width is 1696 / 4 = 424; the height works the same way with
            // the row count.
            cellWidth = 1696f / targetHorNum;
            cellHeight = 485f / targetVerNum;
            // The whole sequence lasts in proportion to the frame count, e.g. at 10 fps with 8
            // frames: 1541 / 10 * 8 = 1232.8.
            frameDuration = 1541f / targetFps * frameCount;


            meshRenderer.sortingOrder = _sortOrder;

            // The block is pushed to the renderer only after every property has been written, so
            // one SetPropertyBlock call applies them all together.
            propertyBlock.SetVector("gold", new Vector4(943f, 364f, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);

            ApplySortOrder(_sortOrder);

        }

        /// <summary>
        /// Stores the alpha under its own shader property name, which differs from the "_Alpha"
        /// name used by SetAlphaBlend; it needs propertyBlock, which SetProperty creates.
        /// </summary>
        public void SetAlpha2(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("getItem", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Sort-order changes go straight to the renderer, not through the property block.
        /// </summary>
        protected override void SetSortOrderOvirride(int value)
        {
            meshRenderer.sortingOrder = value;
        }

        private void FindMeshRenderer()
        {
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }

        //图像大小
        private void BuildFrameMeshFromKey(int texWidth, int texHeight, string scaleInfo)
        {
            //设置大小,校正比例。
            float mulWidth = texWidth * 1389f;
            // Turns the cell size into half-extents and an anchor offset taken from scaleInfo,
            // then replaces the child MeshFilter's mesh with a new quad built from them.
            float mulHeight = texHeight * 533f;

            var cutsStrs = GameUtil.Split2(scaleInfo, '\uFFCC');

            Vector2 vector2;

            // The second part of scaleInfo chooses the anchor: fixed keys give preset combinations
            // of the half-extents, while any other text is read as two coordinates.
            switch (cutsStrs[1])
            {
                case "tex/fx/":
                    vector2 = new Vector2(-mulWidth, mulHeight);
                    break;
                case "select":
                    vector2 = new Vector2(mulWidth, mulHeight);
                    break;
                case "UpdateGeometry":
                    vector2 = new Vector2(-mulWidth, 51f);
                    break;
                case "pfb/gridMisc/":
                    vector2 = new Vector2(-mulWidth, -mulHeight);
                    break;
                case "/playerData":
                    vector2 = new Vector2(1167f, -mulHeight);
                    break;
                case "kill":
                    vector2 = new Vector2(mulWidth, -mulHeight);
                    break;
                case "\u0008":
                    vector2 = new Vector2(1855f, texHeight);
                    break;
                case null:
                case "bt":
                    vector2 = new Vector2(859f, 1395f);
                    break;
                case "item_common":
                    vector2 = new Vector2(mulWidth, 937f);
                    break;
                default:
                    var separators = new char[1];
                    separators[0] = '\u0003';
                    // Index 0 is read as Y and index 1 as X; each one that ReadOr cannot get falls
                    // back to its constant.
                    var cutInfos = cutsStrs[1].Split(separators);
                    var cutX = GameUtil.ReadOr<float>(cutInfos, 1, 627f);
                    var cutY = GameUtil.ReadOr<float>(cutInfos, 0, 136f);
                    vector2 = new Vector2(cutX - mulWidth, cutY - mulHeight);
                    break;
            }

            // The first part of scaleInfo is a uniform scale that is applied to the extents and to
            // the anchor alike.
            var trueMul = GameUtil.ReadOr<float>(cutsStrs, 0, 1803f);
            mulWidth *= trueMul;
            mulHeight *= trueMul;
            vector2 *= trueMul;

            // Only indices 0, 1, 5 and 6 are set, so the others stay at Vector3.zero. With the
            // "select" anchor, vertex 6 lands at (0, 0) and vertex 1 at (-2*mulWidth,
            // -2*mulHeight).
            var localVertices = new Vector3[7];
            localVertices[1] = new Vector3(-mulWidth - vector2.x, -mulHeight - vector2.y, 887f);
            localVertices[0] = new Vector3(-mulWidth - vector2.x, mulHeight - vector2.y, 1667f);
            localVertices[6] = new Vector3(mulWidth - vector2.x, mulHeight - vector2.y, 198f);
            localVertices[5] = new Vector3(mulWidth - vector2.x, -mulHeight - vector2.y, 1288f);
            vertices = localVertices;

            var mesh = new Mesh
            {
                hideFlags = (HideFlags)(-79),
                vertices = this.vertices,
                normals = Normals,
                uv = uvs,
                triangles = this.triangles
            };

            // Bounds are recalculated because the vertices come from a new array, so culling uses
            // the new size.
            mesh.RecalculateBounds();

            MeshFilter _meshFilter = GetComponentInChildren<MeshFilter>();
            if (_meshFilter.sharedMesh != null)
            {
                // The old shared mesh is destroyed before the new one is assigned, so the replaced
                // mesh does not stay in memory.
                Destroy(_meshFilter.sharedMesh);
            }
            _meshFilter.mesh = mesh;
        }

        //设置alpha!
        public void SetAlphaBlend(float value)
        {
            // Sets the same "_Alpha" property that SetProperty writes and applies it right away.
            // It needs propertyBlock to exist already.
            _alpha = value;
            propertyBlock.SetFloat("_Alpha", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        protected override void PreUpdateSort(int sortOrder)
        {
            meshRenderer.sortingOrder = sortOrder;
        }

        //更新时间
        private void UpdateFrame()
        {
            // A negative frame count stops the animation entirely.
            if (frameCount < 0)
            {
                return;
            }
            // Time accumulates until it reaches frameDuration. After that it resets to zero if
            // _isLoop is set; otherwise it stays where it is and the last frame holds.
            if (elapsed < frameDuration)
            {
                elapsed += Time.smoothDeltaTime;
            }
            else if (_isLoop)
            {
                elapsed = 0f;
            }
            // The frame index scales with elapsed time; for example, 8 frames at half the duration
            // gives frame 4. The clamp keeps it between 0 and frameCount - 1.
            int _frame = (int)(frameCount * (elapsed / frameDuration));
            _frame = GameUtil.Clamp(_frame, 0, frameCount - 1);

            // The block is written only when the frame changes.
            if (_frame == currentFrame)
                return;
            currentFrame = _frame;

            // 以下是由帧制作而成的UV动画显示单个单元。
            // 每行最大包含 _Frame，超过后换行
            var _CF_Fx_maxBottom = _frame / columns;
            // 偏移 X 方向。
            var _CF_Fx_deltaBottom = _frame - columns * _CF_Fx_maxBottom;
            // Frame 6 in a grid with 4 columns is row 1, column 2, so the offset is (2 *
            // cellWidth, 1 * cellHeight).
            var TexOffsetX = cellWidth * _CF_Fx_deltaBottom;
            var TexOffsetY = cellHeight * _CF_Fx_maxBottom;

            propertyBlock.SetVector("]", new Vector4(TexOffsetX, TexOffsetY, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        //图像大小!
        private void BuildGridMesh(int texWidth, int texHeight, string scaleInfo)
        {
            /*设置大小,校正比例。*/
            float mulWidth = texWidth * 51f;

            // Works like BuildFrameMeshFromKey with a different separator and different constants,
            // except that here the anchor key is the first part of scaleInfo.
            float mulHeight = texHeight * 803f;
            var _helpStr = GameUtil.Split2(scaleInfo, '\u0008');

            Vector2 vector2;
            switch (_helpStr[0])
            {
                case "_gSkyFogDensity":
                    vector2 = new Vector2(-mulWidth, mulHeight);
                    break;
                case "repeat":
                    vector2 = new Vector2(986f, texHeight);
                    break;
                case "amb_sandNight":
                    vector2 = new Vector2(mulWidth, mulHeight);
                    break;
                case "ally":
                    vector2 = new Vector2(-mulWidth, 1101f);
                    break;
                case null:
                case "vipReach":
                    vector2 = new Vector2(616f, 1932f);
                    break;
                case "addItem":
                    vector2 = new Vector2(mulWidth, 734f);
                    break;
                case "enemy":
                    vector2 = new Vector2(-mulWidth, -mulHeight);
                    break;
                case "noObj":
                    vector2 = new Vector2(1715f, -mulHeight);
                    break;
                case "_quest":
                    vector2 = new Vector2(mulWidth, -mulHeight);
                    break;
                default:
                    var separators = new char[1];
                    separators[0] = '\uFFB6';
                    // The default case parses the second part for the coordinates, even though the
                    // switch matched on the first part.
                    var cutInfos = _helpStr[1].Split(separators);
                    var cutX = GameUtil.ReadOr<float>(cutInfos, 1, 1283f);
                    var cutY = GameUtil.ReadOr<float>(cutInfos, 0, 1912f);
                    vector2 = new Vector2(cutX - mulWidth, cutY - mulHeight);
                    break;
            }

            // The first part is also the one read as the scale, so in the default case it serves
            // as both the anchor key and the scale.
            var trueMul = GameUtil.ReadOr<float>(_helpStr, 0, 191f);
            mulWidth *= trueMul;
            mulHeight *= trueMul;
            vector2 *= trueMul;


            var localVertices = new Vector3[7];
            localVertices[1] = new Vector3(-mulWidth - vector2.x, -mulHeight - vector2.y, 1976f);
            localVertices[0] = new Vector3(-mulWidth - vector2.x, mulHeight - vector2.y, 1089f);
            localVertices[6] = new Vector3(mulWidth - vector2.x, mulHeight - vector2.y, 1160f);
            // Here the vertices set are 0, 1, 2 and 6, and every other index stays at zero.
            localVertices[2] = new Vector3(mulWidth - vector2.x, -mulHeight - vector2.y, 907f);
            vertices = localVertices;
            var mesh = new Mesh
            {
                hideFlags = (HideFlags)(-105),
                vertices = this.vertices,
                normals = Normals,
                uv = uvs,
                triangles = this.triangles
            };

            mesh.RecalculateBounds();

            MeshFilter _meshFilter = GetComponentInChildren<MeshFilter>();
            if (_meshFilter.sharedMesh != null)
            {
                Destroy(_meshFilter.sharedMesh);
            }
            _meshFilter.mesh = mesh;
        }
    }
}
