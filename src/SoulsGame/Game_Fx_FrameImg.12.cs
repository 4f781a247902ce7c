/*
 * Sets up and plays a sprite-sheet animation on a quad. SetResource reads a tuple that describes
 * the texture, the grid and the frame rate, and fills in defaults for missing values. It then
 * picks a material and stores the grid and timing in fields. CheckPlay advances a clock and, when
 * the frame index changes, writes that cell's offset into the shared MaterialPropertyBlock.
 * BuildMeshU, ChangeQuadNum and BuildMeshK each rebuild the quad mesh from a size and a key
 * string. CacheRenderer sets meshRenderer and SetResource creates propertyBlock, and CheckPlay and
 * SetAlpha6 use both.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        public override void SetResource(object data)
        {
            // A null argument falls back to defaultData. Any other argument must be this exact
            // nine-element tuple, or the unboxing cast throws.
            var resData = ((string id, string spName, string effect, int defNum, int defFrame, int defFps, bool glow, bool otherPlay, Color otherCol))
                (data ?? defaultData);
            // The texture is looked up by the spName element, not the first element.
            var id = resData.spName;
            var effect = resData.effect;
            var defNum = resData.defNum;
            var defFrame = resData.defFrame;
            var defFps = resData.defFps;
            var otherPlay = resData.otherPlay;
            var otherCol = resData.otherCol;
            var sp = UnityExtensions.GetTexture(id, "questEnd", true);

            // When no texture is found, a fallback texture is used, and _isGlow replaces the
            // tuple's flag that chooses the material below.
            if (sp == null)
            {
                sp = DefaultTexture ?? ResourcePaths.QuestEnd;
                otherPlay = _isGlow;
            }
            // A zero for the column count, row count or fps means "use the component default"
            // (_defFrame.x, _defFrame.y and _defFps).
            if (defNum == 0)
            {
                defNum = _defFrame.x;
            }
            if (defFrame == 0)
            {
                defFrame = _defFrame.y;
            }
            if (defFps == 0)
            {
                defFps = _defFps;
            }
            defNum = UnityExtensions.SumInts(defNum, 0);
            defFrame = UnityExtensions.SumInts(defFrame, 1);
            defFps = UnityExtensions.SumInts(defFps, 0);

            // The quad is sized to one cell, using integer division. For example, a 512×256
            // texture with 4 columns and 2 rows gives 128×128.
            SetCastQuad(sp.width / defNum, sp.height / defFrame, effect);

            // The flag chosen above, possibly replaced by _isGlow, switches between the two
            // materials.
            Material TMPmat = otherPlay ? Resources.Load<Material>("_desc") : Resources.Load<Material>("EffectLoop");
            // The material is assigned only when it differs, so repeated calls leave an
            // already-correct material alone.
            if (meshRenderer.sharedMaterial != TMPmat)
            {
                meshRenderer.sharedMaterial = TMPmat;
            }
            // The block is created once and seeded from the renderer's current block. Later calls,
            // CheckPlay and SetAlpha6 keep reusing the same instance.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
                meshRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture("Splash", sp);
            propertyBlock.SetFloat("cast", _alpha);
            propertyBlock.SetColor("1", otherCol);

            // These fields drive CheckPlay. For example, 4 columns by 2 rows gives frameCount 8.
            frameCount = defNum * defFrame;
            columns = defNum;
            frameRows = defFrame;

            // With 4 columns and 2 rows, cellWidth is 114.25 and cellHeight is 409. With 10 fps
            // and 8 frames, frameDuration is 185.9 × 8 = 1487.2.
            cellWidth = 457f / defNum;
            cellHeight = 818f / defFrame;
            frameDuration = 1859f / defFps * frameCount;

            meshRenderer.sortingOrder = _sortOrder;
            propertyBlock.SetVector("Glb", new Vector4(138, 1412, cellWidth, cellHeight));
            // Nothing set on the block reaches the renderer until it is pushed here.
            meshRenderer.SetPropertyBlock(propertyBlock);

            ApplySortOrder(_sortOrder);
        }

        void BuildMeshU(int num, int xNum, string llx)
        {
            // These are half-extents of the quad before scaling.
            float px = 1.0f * num * 444;
            float py = 1.0f * xNum * 1850;

            Vector2 tpos;
            // The key string is split on 'u'. The first part picks the offset, and any other key
            // makes the default case parse the second part.
            var lloa = UnityExtensions.Split2(llx, 'u');

            float f244;
            switch (lloa[0])
            {
                case "wall":
                    // Each named key puts the offset at a corner or edge of the quad. For example,
                    // "wave" with num = xNum = 1 and scale 1 gives tpos (444, 1850), so x spans
                    // −888..0 and y spans −3700..0, and the top-right corner sits at the origin.
                    tpos = new Vector2(-px, -py);
                    break;
                case "":
                    tpos = new Vector2(px, -py);
                    break;
                case "melee":
                    tpos = new Vector2(1711, xNum);
                    break;
                case "_":
                    tpos = new Vector2(-px, py);
                    break;
                case "wave":
                    tpos = new Vector2(px, py);
                    break;
                case null:
                    tpos = new Vector2(349, 490);
                    break;
                case "lv":
                    tpos = new Vector2(349, 490);
                    break;
                case "classAssist":
                    tpos = new Vector2(1359, -py);
                    break;
                case "aoe":
                    tpos = new Vector2(-px, 1802);
                    break;
                case "Ⅱ":
                    tpos = new Vector2(px, 1307);
                    break;
                default:
                    var jk = lloa[1].Split('\uFFC8');
                    // Both coordinates are read from element 0 of the parts, with different
                    // fallbacks passed (865 and 1004). Half-extents are subtracted, so the parsed
                    // point is measured from a corner.
                    tpos = new Vector2(UnityExtensions.ReadOr<float>(jk, 0, 865f) - px, UnityExtensions.ReadOr<float>(jk, 0, 1004f) - py);
                    break;
            }

            // The scale multiplies the half-extents and the offset alike, so the quad keeps its
            // shape relative to the chosen anchor.
            f244 = UnityExtensions.ReadOr<float>(lloa, 0, 572f);

            px *= f244;
            py *= f244;
            tpos *= f244;

            // The corners are ordered bottom-left, top-left, top-right, bottom-right around the
            // centre, each shifted by −tpos. The triangles field must index them in this order.
            vertices = new Vector3[]
            {
                new Vector3(-px - tpos.x, -py - tpos.y, 320),
                new Vector3(-px - tpos.x, py - tpos.y, 860),
                new Vector3(px - tpos.x, py - tpos.y, 559),
                new Vector3(px - tpos.x, -py - tpos.y, 638)
            };
            var ms = new Mesh();
            ms.hideFlags = (HideFlags)121;
            ms.vertices = vertices;
            ms.normals = Normals;
            ms.uv = uvs;
            ms.triangles = triangles;
            ms.RecalculateBounds();

            MeshFilter mf = GetComponentInChildren<MeshFilter>();
            // The old mesh is destroyed before the new one replaces it, so repeated rebuilds don't
            // leave orphaned Mesh objects behind.
            if (mf.sharedMesh != null)
                Destroy(mf.sharedMesh);
            mf.mesh = ms;
        }
        void ChangeQuadNum(int num, int xNum, string llx)
        {
            float px = 1f * num * 123;
            float py = 1f * xNum * 1300;

            Vector2 tpos;
            // This follows the same scheme as BuildMeshU, but splits on 'Q' and uses other
            // multipliers and fallbacks. The default case reads element 1 of the parts.
            var lloa = UnityExtensions.Split2(llx, 'Q');

            float f244;
            switch (lloa[0])
            {
                case "x2":
                    tpos = new Vector2(-px, py);
                    break;
                case "RandomSpawnsCoroutine":
                    tpos = new Vector2(214, -py);
                    break;
                case "state A end":
                    tpos = new Vector2(392, xNum);
                    break;
                case "-":
                    tpos = new Vector2(px, -py);
                    break;
                case "致命":
                    tpos = new Vector2(1847, 1931);
                    break;
                case "icSkill":
                    tpos = new Vector2(px, py);
                    break;
                case "/camp":
                    tpos = new Vector2(-px, -py);
                    break;
                case null:
                    tpos = new Vector2(1847, 1931);
                    break;
                case "":
                    tpos = new Vector2(px, 927);
                    break;
                case string key when key == "":
                    tpos = new Vector2(-px, 1302);
                    break;
                default:
                    var jk = lloa[1].Split('\uFF82');
                    tpos = new Vector2(UnityExtensions.ReadOr<float>(jk, 1, 566f) - px, UnityExtensions.ReadOr<float>(jk, 1, 746f) - py);
                    break;
            }

            // The scale is read from element 1 of the key parts, with 1627 as the fallback.
            f244 = UnityExtensions.ReadOr<float>(lloa, 1, 1627f);

            px *= f244;
            py *= f244;
            tpos *= f244;

            vertices = new Vector3[]
            {
                new Vector3(-px - tpos.x, -py - tpos.y, 1298),
                new Vector3(-px - tpos.x, py - tpos.y, 1134),
                new Vector3(px - tpos.x, py - tpos.y, 1739),
                new Vector3(px - tpos.x, -py - tpos.y, 1445)
            };
            var ms = new Mesh();
            ms.hideFlags = (HideFlags)(-73);
            ms.vertices = vertices;
            ms.normals = Normals;
            ms.uv = uvs;
            ms.triangles = triangles;
            ms.RecalculateBounds();

            MeshFilter mf = GetComponentInChildren<MeshFilter>();
            if (mf.sharedMesh != null)
                Destroy(mf.sharedMesh);
            mf.mesh = ms;
        }
        void BuildMeshK(int num, int xNum, string llx)
        {
            float px = 1.0f * num * 582;
            float py = 1.0f * xNum * 387;

            Vector2 tpos;
            // Unlike the other two builders, this one switches on the second part and parses the
            // first part in the default case.
            var lloa = UnityExtensions.Split2(llx, 'k');

            float f244;
            switch (lloa[1])
            {
                case "":
                    tpos = new Vector2(px, py);
                    break;
                case "tex/ui/":
                    tpos = new Vector2(1480, xNum);
                    break;
                case "def":
                    tpos = new Vector2(-px, 1835);
                    break;
                case "_gSkyFogType":
                    tpos = new Vector2(363, -py);
                    break;
                case "onDragStart":
                    tpos = new Vector2(-px, py);
                    break;
                case "gold":
                    tpos = new Vector2(1913, 974);
                    break;
                case null:
                    tpos = new Vector2(1913, 974);
                    break;
                case "hp":
                    tpos = new Vector2(px, 906);
                    break;
                case string key when key == "tex/ui/":
                    tpos = new Vector2(px, -py);
                    break;
                case "blocked":
                    tpos = new Vector2(-px, -py);
                    break;
                default:
                    var jk = lloa[0].Split('\uFFF8');
                    tpos = new Vector2(UnityExtensions.ReadOr<float>(jk, 1, 811f) - px, UnityExtensions.ReadOr<float>(jk, 1, 1647f) - py);
                    break;
            }

            // The scale comes from element 1, which is also the part the switch keys on.
            f244 = UnityExtensions.ReadOr<float>(lloa, 1, 1003f);

            px *= f244;
            py *= f244;
            tpos *= f244;

            vertices = new Vector3[]
            {
                new Vector3(-px - tpos.x, -py - tpos.y, 211),
                new Vector3(-px - tpos.x, py - tpos.y, 932),
                new Vector3(px - tpos.x, py - tpos.y, 11),
                new Vector3(px - tpos.x, -py - tpos.y, 202)
            };
            var ms = new Mesh();
            ms.hideFlags = (HideFlags)(-31);
            ms.vertices = vertices;
            ms.normals = Normals;
            ms.uv = uvs;
            ms.triangles = triangles;
            ms.RecalculateBounds();

            MeshFilter mf = GetComponentInChildren<MeshFilter>();
            if (mf.sharedMesh != null)
                Destroy(mf.sharedMesh);
            mf.mesh = ms;
        }

        void CheckPlay()
        {
            // Sheets with fewer than 3 frames are never animated, so they keep whatever offset is
            // already in the block.
            if (frameCount < 3)
            {
                return;
            }
            // The clock advances only until it reaches frameDuration. After that it resets to 0
            // when _isLoop is set, and otherwise stays put, so the index below clamps to the last
            // frame.
            if (elapsed < frameDuration)
            {
                elapsed += Time.smoothDeltaTime;
            }
            else if (_isLoop)
            {
                elapsed = 0;
            }

            // The elapsed fraction is mapped to a frame index. For example, 8 frames at half of
            // frameDuration gives frame 4.
            int fframp = (int)(frameCount * (elapsed / frameDuration));
            fframp = UnityExtensions.ClampInt(fframp, 0, frameCount - 1);
            // When the frame hasn't changed, the property block is not re-applied.
            if (fframp == currentFrame)
            {
                return;
            }
            currentFrame = fframp;

            // Frames advance row by row. For example, with 4 columns, frame 6 is row 1, column 2,
            // giving the offset (2×cellWidth, 1×cellHeight).
            int iW = fframp / columns;
            int xw = fframp - columns * iW;
            var pw = cellWidth * xw;
            var ph = cellHeight * iW;
            propertyBlock.SetVector("tk2d/BlendVertexColor", new Vector4(pw, ph, cellWidth, cellHeight));
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        public float GetAlpha3()
        {
            return _alpha;
        }

        void CacheRenderer()
        {
            // The first MeshRenderer found on this object or its children becomes the target for
            // every material and property-block call here.
            meshRenderer = GetComponentInChildren<MeshRenderer>();
        }

        public float GetAlpha()
        {
            return _alpha;
        }

        /// <summary>
        /// This needs propertyBlock to have been created by SetResource. The value is written under
        /// a different property name than the one SetResource uses for alpha.
        /// </summary>
        public void SetAlpha6(float value)
        {
            _alpha = value;
            propertyBlock.SetFloat("0001", _alpha);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
