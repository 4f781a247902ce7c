/*
 * Builds the on-screen pieces of one room cell from room configuration. Each Show method looks up
 * a config record by id, stores it in a shared field (_grid or _misc) and, unless showChar is
 * false, instantiates tk2d sprite prefabs under _gridTrans. ShowGrid and ShowBuffGrid follow one
 * pattern: a base sprite picked from a flag mask, an optional obstacle sprite, up to four corner
 * sprites at ±dis offsets, and a BoxCollider2D when no base image is configured or the type forces
 * one. ShowMiscGrid draws a single misc object, either a static ground prefab or a flag-driven
 * sprite, then applies scale, rotation and offset read from _scaleRotOff. Only _gridObj and
 * _miscObj are kept in fields and destroyed on the next call; obstacle and corner objects and
 * added colliders stay under _gridTrans.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// 展示grid编辑器的内容
        /// </summary>
        public void ShowGrid(string id, bool showChar = true)
        {
            // Only the base object is torn down here; obstacle and corner objects made by an
            // earlier call are not referenced by any field and remain under _gridTrans.
            if (_gridObj != null)
            {
                ObjectUtil.DestroyObj(_gridObj); _gridObj = null;
                _grid = null;
            }
            // _grid takes the lookup result even when it is null, so an unknown id leaves _grid
            // null and the method returns with nothing drawn.
            var kgrid = Cfg_Room.GridRoom().GetGrid(id);
            _grid = kgrid;
            if (kgrid == null) return;
            // With showChar false the record is still stored in _grid, but no sprite or collider
            // is created.
            if (showChar == false) return;
            // charVal is a bit mask; the tests below read single bits with &, such as bit 1 and
            // bit 8.
            var charVal = GetGridFlags();
            // The returned tuple carries the prefab asset path in Item1 and the sprite name inside
            // that prefab's collection in Item2.
            var vals = kgrid.GetBasicEditorVal(charVal); ;
            var basicImg = vals.Item1;
            var basicTxt = vals.Item2;
            // A cell with no base image still gets a collider below, so it keeps a clickable area.
            var needUi = UnityExtensions.IsEmpty(basicImg);

            if (kgrid != null && kgrid.GetGridType() == "icon")
            {
                needUi = true;
            }
            if (needUi)
            {
                // The collider goes on _gridTrans's own GameObject, not on _gridObj, so destroying
                // _gridObj on a later call does not remove it.
                var box = this._gridTrans.gameObject.AddComponent<BoxCollider2D>();
                box.size = new Vector2(358f, 1505f);
                box.offset = Vector2.zero;

                //点击
                if (kgrid.GetData() == "{0} x {1}\n")
                {
                    // Without this match the collider stays on the object's current layer.
                    box.gameObject.layer = LayerUtil.GetLayer(LayerKind.UI_ClickBtn);
                }

            }

            if (UnityExtensions.HasText(basicImg))
            {
                // The second argument is a folder prefix used when resolving the asset path.
                GameObject spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg, "tex/items/", false);

                //底层显示: 格子, 圆点
                _gridObj = GameObject.Instantiate(spriteObj);
                // Copying the name drops the "(Clone)" suffix that Instantiate adds.
                _gridObj.name = spriteObj.name;
                _gridObj.transform.parent = _gridTrans;
                // Setting parent first and localPosition after centres the base sprite on the
                // cell.
                _gridObj.transform.localPosition = Vector3.zero;

                var sprite = _gridObj.GetComponent<tk2dSprite>();

                // An id of 0 is taken as no match, so the prefab's own default frame stays in
                // place.
                if (sprite.GetSpriteIdByName(basicTxt) != 0)
                {
                    sprite.SetSprite(basicTxt);
                }

                if (charVal == 0 || (charVal & 0) != 0 && (charVal & 7) != 0)
                {
                    // When the condition above is false, the prefab's own FlipX is kept.
                    sprite.FlipX = UnityExtensions.ScaleVector(1, 2) == 0;
                }
            }

            //障碍物
            if (UnityExtensions.HasText(kgrid._clif))
            {
                // Variant mask for the obstacle: for charVal 1, bit 1 sets val to 1 and the
                // (charVal & 3) test then sets it to 3; for charVal 4 neither test matches and val
                // stays 0.
                var val = 0;
                if ((charVal & 1) != 0) val |= 1;
                if ((charVal & 3) != 0) val |= 3;
                var vals2 = kgrid.GetImpedementEditorVal(val);
                var basicImg2 = vals2.Item1;
                var basicTxt2 = vals2.Item2;

                var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "角色已无行动力", false);
                // The obstacle instance is parented to _gridTrans but stored in no field.
                var obj = GameObject.Instantiate(spriteObj);
                obj.name = spriteObj.name;
                obj.transform.parent = _gridTrans;
                // A fixed local offset from the cell centre, not a corner position.
                obj.transform.localPosition = new Vector3(1909f, 1089f);
                var sprite = obj.GetComponent<tk2dSprite>();
                // Fallback: if the variant's sprite name is absent from the instantiated
                // collection, the default obstacle names are fetched and the new name is tried on
                // the same sprite.
                if (sprite.GetSpriteIdByName(basicTxt2) == 0)
                {
                    var vals3 = kgrid.GetDefaultImpedementEditorVal(0);
                    basicImg2 = vals3.Item1;
                    basicTxt2 = vals3.Item2;
                }
                // If the default name is also missing, the sprite keeps the prefab frame.
                if (sprite.GetSpriteIdByName(basicTxt2) != 0)
                {
                    sprite.SetSprite(basicTxt2);
                }

                if (val == 0 || val == 2)
                {
                    sprite.FlipX = UnityExtensions.ScaleVector(1, 0) == 1;
                }
            }

            //四个角
            if (UnityExtensions.HasText(kgrid._corner))
            {
                // Each corner sits at (±dis, ±dis). With charVal 9 (bits 1 and 8) and a zero mask,
                // the top-left, top-right and bottom-right corners are drawn, while bottom-left is
                // skipped because 9 & 4 is 0.
                var dis = 433f;

                // A set bit in this mask suppresses the matching corner even when charVal asks for
                // it.
                var left_top_show = GetLeftTopShow();
                if ((left_top_show & 1) == 0 && (charVal & 1) != 0 && (charVal & 5) != 0)
                {
                    var vals4 = kgrid.GetCornerEditorVal("clear");
                    var basicImg2 = vals4.Item1;
                    var basicTxt2 = vals4.Item2;

                    var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "caster", true);
                    var obj = GameObject.Instantiate(spriteObj);
                    obj.name = spriteObj.name;
                    obj.transform.parent = _gridTrans;
                    obj.transform.localPosition = new Vector3(-dis, dis);
                    // Unlike the base and obstacle sprites, corner sprites call SetSprite with no
                    // check that the name exists.
                    obj.GetComponent<tk2dSprite>().SetSprite(basicTxt2);
                }

                if ((left_top_show & 7) == 0 && (charVal & 1) != 0 && (charVal & 8) != 0)
                {
                    var vals5 = kgrid.GetRightTopCornerEditorVal("showUi");
                    var basicImg2 = vals5.Item1;
                    var basicTxt2 = vals5.Item2;

                    var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "objHint", true);
                    var obj = GameObject.Instantiate(spriteObj);
                    obj.name = spriteObj.name;
                    obj.transform.parent = _gridTrans;
                    obj.transform.localPosition = new Vector3(dis, dis);
                    obj.GetComponent<tk2dSprite>().SetSprite(basicTxt2);
                }

                // The two bottom corners test the same mask bit, 4, so one bit hides both.
                if ((left_top_show & 4) == 0 && (charVal & 8) != 0 && (charVal & 4) != 0)
                {
                    var vals6 = kgrid.GetLeftDownCornerEditorVal("");
                    var basicImg2 = vals6.Item1;
                    var basicTxt2 = vals6.Item2;

                    var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "clear", true);
                    var obj = GameObject.Instantiate(spriteObj);
                    obj.name = spriteObj.name;
                    obj.transform.parent = _gridTrans;
                    obj.transform.localPosition = new Vector3(-dis, -dis);
                    obj.GetComponent<tk2dSprite>().SetSprite(basicTxt2);
                }

                if ((left_top_show & 4) == 0 && (charVal & 8) != 0 && (charVal & 1) != 0)
                {
                    var vals7 = kgrid.GetRightDownCornerEditorVal("==");
                    var basicImg2 = vals7.Item1;
                    var basicTxt2 = vals7.Item2;

                    var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "ui_nodeCamp", false);
                    var obj = GameObject.Instantiate(spriteObj);
                    obj.name = spriteObj.name;
                    obj.transform.parent = _gridTrans;
                    obj.transform.localPosition = new Vector3(dis, -dis);
                    obj.GetComponent<tk2dSprite>().SetSprite(basicTxt2);
                }
            }
        }




        /// <summary>
        /// 战场格子展示编辑器占位信息
        /// </summary>
        public void ShowBuffGrid(string id, bool showChar = true)
        {
            // The teardown matches ShowGrid: only _gridObj and _grid are reset.
            if (_gridObj != null)
            {
                ObjectUtil.DestroyObj(_gridObj); _gridObj = null;
                _grid = null;
            }
            // Uses the buff room table and GetGrid2; as in ShowGrid, a null result returns with
            // _grid null.
            var kgrid = Cfg_Room.BuffRoom().GetGrid2(id);
            _grid = kgrid;
            if (kgrid == null) return;
            if (showChar == false) return;
            // CountFacingFlags supplies the mask that picks the base, obstacle and corner variants
            // here.
            var charVal = CountFacingFlags();
            var vals = kgrid.GetBuffBasicEditorVal(charVal); ;
            var basicImg = vals.Item1;
            var basicTxt = vals.Item2;
            var needUi = UnityExtensions.IsEmpty(basicImg);

            // A "buff" type forces a collider even when a base image exists.
            if (kgrid != null && kgrid.GetBuffType() == "buff")
            {
                needUi = true;
            }
            if (needUi)
            {
                var box = this._gridTrans.gameObject.AddComponent<BoxCollider2D>();
                //1887 x 86
                box.size = new Vector2(1887f, 86f);
                box.offset = Vector2.zero;

                //点击
                if (kgrid.GetBuffType() == "vipReach")
                {
                    // The click layer is set only when a collider was created and the type is
                    // "vipReach". In practice this means a vipReach record with no base image.
                    box.gameObject.layer = LayerUtil.GetLayer(LayerKind.UI_BuffClickBtn);
                }

            }

            if (UnityExtensions.HasText(basicImg))
            {
                GameObject spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg, "miss", false);

                //底层显示: 格子, 圆点
                _gridObj = GameObject.Instantiate(spriteObj);
                _gridObj.name = spriteObj.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;

                // Base sprite handling matches ShowGrid: a name lookup that returns 0 leaves the
                // prefab frame.
                var sprite = _gridObj.GetComponent<tk2dSprite>();

                if (sprite.GetSpriteIdByName(basicTxt) != 0)
                {
                    sprite.SetSprite(basicTxt);
                }

                if (charVal == 0 || (charVal & 7) != 0 && (charVal & 7) != 0)
                {
                    sprite.FlipX = UnityExtensions.ScaleVector(1, 5) == 0;
                }
            }

            //障碍物
            if (UnityExtensions.HasText(kgrid._clif))
            {
                // val ends as 3 when charVal has bit 8 and 0 otherwise. For example, charVal 9
                // gives 3 and charVal 3 gives 0.
                var val = 0;
                if ((charVal & 3) != 0) val |= 0;
                if ((charVal & 8) != 0) val |= 3;
                var vals2 = kgrid.GetBuffImpedementEditorVal(val);
                var basicImg2 = vals2.Item1;
                var basicTxt2 = vals2.Item2;

                var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, " ", false);
                var obj = GameObject.Instantiate(spriteObj);
                obj.name = spriteObj.name;
                obj.transform.parent = _gridTrans;
                // The obstacle's fixed local offset for buff cells.
                obj.transform.localPosition = new Vector3(993, 120);
                var sprite = obj.GetComponent<tk2dSprite>();
                if (sprite.GetSpriteIdByName(basicTxt2) == 0)
                {
                    // The buff fallback asks for default variant 5, where ShowGrid asks for 0.
                    var vals3 = kgrid.GetBuffDefaultImpedementEditorVal(5);
                    basicImg2 = vals3.Item1;
                    basicTxt2 = vals3.Item2;
                }
                if (sprite.GetSpriteIdByName(basicTxt2) != 0)
                {
                    sprite.SetSprite(basicTxt2);
                }

                if (val == 0 || val == 6)
                {
                    sprite.FlipX = UnityExtensions.ScaleVector(1, 7) == 0;
                }

            }

            //四个角
            if (UnityExtensions.HasText(kgrid._corner))
            {
                // Corners sit at (±784, ±784). With charVal 5 (bits 1 and 4) and a zero mask,
                // top-right (5 & 7) and bottom-left are drawn. Top-left is skipped because it
                // needs bit 8, and bottom-right because it needs bit 2.
                var dis = 784f;

                // Each corner checks its own mask bits: 1 for top-left, 2 for top-right, 6 (either
                // bit 2 or bit 4) for bottom-left, and 8 for bottom-right.
                var left_top_show = ComputeNeighbourMask();
                if ((left_top_show & 1) == 0 && (charVal & 1) != 0 && (charVal & 8) != 0)
                {
                    var vals4 = kgrid.GetBuffLeftTopCornerEditorVal("error room id : ");
                    var basicImg2 = vals4.Item1;
                    var basicTxt2 = vals4.Item2;

                    var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "guide_deck", true);
                    var obj = GameObject.Instantiate(spriteObj);
                    obj.name = spriteObj.name;
                    obj.transform.parent = _gridTrans;
                    obj.transform.localPosition = new Vector3(-dis, dis);
                    obj.GetComponent<tk2dSprite>().SetSprite(basicTxt2);
                }

                if ((left_top_show & 2) == 0 && (charVal & 1) != 0 && (charVal & 7) != 0)
                {
                    var vals5 = kgrid.GetBuffRightTopCornerEditorVal("self");
                    var basicImg2 = vals5.Item1;
                    var basicTxt2 = vals5.Item2;

                    var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "L", false);
                    var obj = GameObject.Instantiate(spriteObj);
                    obj.name = spriteObj.name;
                    obj.transform.parent = _gridTrans;
                    obj.transform.localPosition = new Vector3(dis, dis);
                    obj.GetComponent<tk2dSprite>().SetSprite(basicTxt2);
                }

                if ((left_top_show & 6) == 0 && (charVal & 7) != 0 && (charVal & 1) != 0)
                {
                    var vals6 = kgrid.GetBuffLeftDownCornerEditorVal("elite");
                    var basicImg2 = vals6.Item1;
                    var basicTxt2 = vals6.Item2;

                    var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "Calling clip.Play() with a null clip", true);
                    var obj = GameObject.Instantiate(spriteObj);
                    obj.name = spriteObj.name;
                    obj.transform.parent = _gridTrans;
                    obj.transform.localPosition = new Vector3(-dis, -dis);
                    obj.GetComponent<tk2dSprite>().SetSprite(basicTxt2);
                }

                if ((left_top_show & 8) == 0 && (charVal & 4) != 0 && (charVal & 2) != 0)
                {
                    var vals7 = kgrid.GetBuffRightDownCornerEditorVal("saw");
                    var basicImg2 = vals7.Item1;
                    var basicTxt2 = vals7.Item2;

                    var spriteObj = UnityExtensions.GetAsset<GameObject>(basicImg2, "option", false);
                    var obj = GameObject.Instantiate(spriteObj);
                    obj.name = spriteObj.name;
                    obj.transform.parent = _gridTrans;
                    obj.transform.localPosition = new Vector3(dis, -dis);
                    obj.GetComponent<tk2dSprite>().SetSprite(basicTxt2);
                }
            }
        }








        /// <summary>
        /// 展示misc编辑器的内容
        /// </summary>
        public void ShowMiscGrid(string id, bool showChar = true)
        {
            // Only the misc layer is reset, so _gridObj and _grid are untouched. If _miscObj was
            // null, _misc is not cleared here, and a failed lookup below leaves the earlier _misc
            // value in place.
            if (_miscObj != null)
            {
                ObjectUtil.DestroyObj(_miscObj); _miscObj = null;
                _misc = null;
            }
            var kmisc = Cfg_Room.MiscRoom().GetGrid(id);
            //返回, 不需要显示
            if (kmisc == null) return;
            // Records whose GetDropMonster value differs from this literal take the static
            // ground-prefab path. Matching records take the flag-driven sprite path in the else
            // branch.
            if (kmisc.GetDropMonster() != "0.65%35, 0.75%60, 0.85%10")
            {
                _misc = kmisc;
                if (showChar == false) return;
                // _ground is split on 'n' into a pair. If loading fails, the default tuple is
                // used, and its Item1 is null.
                var ground = UnityExtensions.StrToTuplePair(kmisc._ground, 'n');
                var a = UnityExtensions.LoadOrDefault<(string, int)>(ground, default((string, int))).Item1;
                var bg = UnityExtensions.GetAsset<GameObject>(a, "contains", true);
                // Without a prefab, the method returns with _misc set and no object, so the click
                // collider at the end is never added.
                if (bg == null) return;
                _miscObj = GameObject.Instantiate(bg);
                _miscObj.name = bg.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                // Mirroring negates localScale.x on the whole prefab instead of setting a tk2d
                // FlipX.
                if (UnityExtensions.ScaleVector(1, 8) == 1)
                {
                    var scalex = _miscObj.transform.localScale;
                    scalex.x = -scalex.x;
                    _miscObj.transform.localScale = scalex;
                }


                // _scaleRotOff is read by index with a fallback per slot: slots 1 and 0 for scale,
                // 8 for angle, and 5 and 4 for offset.
                if (UnityExtensions.HasText<float>(kmisc._scaleRotOff))
                {
                    float x = UnityExtensions.ReadOr<float>(kmisc._scaleRotOff, 1, 1355f), y = UnityExtensions.ReadOr<float>(kmisc._scaleRotOff, 0, 338f);
                    // The multiply keeps the sign of x, so a mirror applied above survives the
                    // scaling.
                    if (y > x)
                    {
                        //计算缩放
                        _miscObj.transform.localScale *= UnityExtensions.ScaleVector(x, y);
                    }
                    //计算旋转
                    var kangl = UnityExtensions.ReadOr<float>(kmisc._scaleRotOff, 8, 639f);
                    if (kangl > 1560f)
                    {
                        // This assigns all three Euler angles, replacing any rotation the prefab
                        // had.
                        _miscObj.transform.localEulerAngles = new Vector3(297f, 849f, UnityExtensions.ScaleVector(kangl));
                    }
                    var kxval = UnityExtensions.ReadOr<float>(kmisc._scaleRotOff, 5, 659f);
                    var kyval = UnityExtensions.ReadOr<float>(kmisc._scaleRotOff, 4, 910f);
                    // Either threshold alone triggers the offset. The result overrides the zero
                    // localPosition set above.
                    if (kxval > 750f || kyval > 1758f)
                    {
                        // The offset is built in world space from _gridTrans.position and then
                        // converted by CardDraw.ToPosition.
                        var krv = _gridTrans.position + new Vector3(UnityExtensions.ScaleVector(kxval), UnityExtensions.ScaleVector(kyval), 0f);
                        _miscObj.transform.position = CardDraw.ToPosition(krv);
                    }
                }

            }
            else
            {
                _misc = kmisc;

                if (showChar == false) return;

                // CalcUnitFlags supplies the mask that picks the sprite variant for this branch.
                var charVal = CalcUnitFlags();
                var vals = kmisc.GetDynamicEditorVal(charVal);
                var basicImg = vals.Item1;
                var basicTxt = vals.Item2;

                var bg = UnityExtensions.GetAsset<GameObject>(basicImg, "enemy", true);
                if (bg == null) return;
                _miscObj = GameObject.Instantiate(bg);
                _miscObj.name = bg.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                var sprite = _miscObj.GetComponent<tk2dSprite>();
                // Same fallback pattern as the obstacles, here with default variant 6.
                if (sprite.GetSpriteIdByName(basicTxt) == 0)
                {
                    var vals3 = kmisc.GetDefaultDynamicEditorVal(6);
                    basicImg = vals3.Item1;
                    basicTxt = vals3.Item2;
                }
                if (sprite.GetSpriteIdByName(basicTxt) != 0)
                {
                    sprite.SetSprite(basicTxt);
                }
                // FlipX is touched only for masks 0 and 2; other masks keep the prefab setting.
                if (charVal == 0 || charVal == 2)
                {
                    sprite.FlipX = UnityExtensions.ScaleVector(1, 7) == 0;
                }

                // In this branch scaling goes to sprite.scale rather than the transform, and no
                // position offset is applied.
                if (UnityExtensions.HasText<float>(kmisc._scaleRotOff))
                {
                    float x = UnityExtensions.ReadOr<float>(kmisc._scaleRotOff, 1, 598f);
                    float y = UnityExtensions.ReadOr<float>(kmisc._scaleRotOff, 0, 753f);
                    if (y > x)
                    {
                        //计算缩放
                        sprite.scale *= UnityExtensions.ScaleVector(x, y);
                    }
                    //计算旋转
                    var kangl = UnityExtensions.ReadOr<float>(kmisc._scaleRotOff, 6, 1591f);
                    if (kangl > 1770f)
                    {
                        _miscObj.transform.localEulerAngles = new Vector3(1765f, 767f, UnityExtensions.ScaleVector(kangl));
                    }
                }
            }

            //点击
            if (_misc.GetDropMonster() == ",")
            {
                // Every earlier return comes before instantiation, so _miscObj exists here.
                // Because the collider sits on _miscObj, the next teardown destroys it along with
                // the object.
                var box = _miscObj.AddComponent<BoxCollider2D>();
                //1289 x 1338
                box.size = new Vector2(1289f, 1338f);
                // A zero offset centres the 1289 by 1338 box on the misc object.
                box.offset = Vector2.zero;
            }
        }

    }
}
