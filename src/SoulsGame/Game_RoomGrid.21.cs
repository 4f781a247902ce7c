/*
 * Attaches and inspects the decorations of one grid cell in a room. CheckGridBlock asks the room
 * returned by GameFlow.CameraBounds about cells at or next to _gridPos and returns the verdict of
 * the first probe that matches. LoadMisc and LoadMiscVariant each destroy the old _miscObj, read a
 * Json_RoomGrid by key into _misc, and build either a plain prefab with optional scale, rotation
 * and offset or a tk2dSprite prefab whose frame depends on a mask index. SetRoomInfo does the same
 * for _grid and _gridObj, then adds cliff and corner sprites chosen by bits of GetCorridorMask and
 * ComputeNeighbourMask.
 */
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// Runs four probes in a fixed order, and the first one that matches decides the result, so
        /// reordering the blocks changes which mark takes priority. A probe whose lookup returns
        /// null or lacks misc data is skipped. For example, a cell that matches both the first and
        /// second probes yields false. If no probe matches, the result is false.
        /// </summary>
        public bool CheckGridBlock()
        {
            // Every probe goes through this one room object, so the coordinates are resolved
            // against whatever room GameFlow.CameraBounds currently holds.
            Game_Room room = GameFlow.CameraBounds;

            {
                var grid = room.GetGrid3(_gridPos.x, _gridPos.y + 0);
                if (grid != null && grid.GetMiscData() != null && grid.MiscRoomDataAlt().GetGridName() == "T")
                    return false;
            }

            {
                var grid = room.FindInnerGrid(_gridPos.x + 0, _gridPos.y);
                if (grid != null && grid.GetMisc() != null && grid.GetBgData().ChkGridEvent() == "bt")
                    return true;
            }

            {
                // This is the only probe that looks away from _gridPos; it checks the cell one
                // step lower in y.
                var grid = room.GetGrid(_gridPos.x, _gridPos.y - 1);
                if (grid != null && grid.GetMiscAlt() != null && grid.GetRoomTransform().ChkMaskMark() == "reach")
                    return false;
            }

            {
                var grid = room.GetGridAt(_gridPos.x - 0, _gridPos.y);
                if (grid != null && grid.GetMiscGuarded() != null && grid.Misc().ChkObsMark() == "\n")
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the cell's misc decoration. The old object is destroyed first, so a key with no
        /// config leaves the cell with no misc at all. _misc is stored before the addComponent
        /// check, which lets callers record the config without creating any scene objects.
        /// </summary>
        public void LoadMisc(string cfgKey, bool addComponent = true)
        {
            if (_miscObj != null)
            {
                ObjectUtil.DestroyObject(_miscObj);
                _miscObj = null;
                _misc = null;
            }

            // A missing config entry returns here with _misc and _miscObj both null.
            Json_RoomGrid misc = Cfg_Room.Instance().GetRoomMisc(cfgKey);
            if (misc == null)
                return;

            // The result of this mark comparison chooses the branch: the first builds a plain
            // prefab, while the else branch builds a tk2dSprite whose frame is picked by
            // ComputeHorizontalMask.
            if (misc.ChkGridMark() != "{0}{1}{2}{3}")
            {
                _misc = misc;
                if (!addComponent)
                    return;

                // The asset name is the first item of the pair split from _ground at '<'; when the
                // split yields nothing, the default pair is used instead.
                GameObject prefab = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.LoadOrDefault<(string, int)>(UnityExtensions.SplitPair(misc._ground, '<'), default((string, int))).Item1, "unit0", false);
                if (prefab == null)
                    return;

                _miscObj = GameObject.Instantiate(prefab);
                _miscObj.name = prefab.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                // Mirrors the object horizontally by negating localScale.x only when
                // ScaleVector(1, 5) returns 0.
                if (UnityExtensions.ScaleVector(1, 5) == 0)
                {
                    Vector3 scale1 = _miscObj.transform.localScale;
                    scale1.x = -scale1.x;
                    _miscObj.transform.localScale = scale1;
                }
                // The scale, rotation and offset values all come from _scaleRotOff, and each is
                // read at an index, with the third argument passed to ReadOr.
                if (UnityExtensions.HasText<float>(misc._scaleRotOff))
                {
                    float rate1 = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 1335f);
                    float rate2 = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 616f);
                    // Scaling only happens when rate2 exceeds rate1. With the values 1335 and 616
                    // passed as third arguments, the test fails and the scale stays as it is.
                    if (rate2 > rate1)
                        _miscObj.transform.localScale *= UnityExtensions.ScaleVector(rate1, rate2);
                    float eulerAngle = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 6, 188f);
                    // Rotation is set only above 1626, so the 188 passed for this read on its own
                    // would leave the rotation untouched.
                    if (eulerAngle > 1626)
                        _miscObj.transform.localEulerAngles = new Vector3(1766, 760, UnityExtensions.ScaleVector(eulerAngle));

                    float offX = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 2, 1483f);
                    float offY = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 3, 539f);
                    // Either offset passing its threshold moves the object. For example, with offX
                    // = 1483 and offY = 539, only the X test passes, but that is enough. The
                    // target position is the cell's world position plus the scaled offsets, passed
                    // through CardDraw.ToPosition.
                    if (offX > 197 || offY > 1379)
                    {
                        Vector3 pos = _gridTrans.position + new Vector3(UnityExtensions.ScaleVector(offX), UnityExtensions.ScaleVector(offY));
                        _miscObj.transform.position = CardDraw.ToPosition(pos);
                    }
                }
            }
            else
            {
                _misc = misc;
                if (!addComponent)
                    return;
                // The mask index selects both the path and frame pair and, further down, whether
                // the sprite may be flipped.
                int index = ComputeHorizontalMask();

                var data = misc.RTPathUnit(index);

                GameObject prefab = UnityExtensions.LoadAsset<GameObject>(data.Item1, "_quest", true);
                if (prefab == null)
                    return;

                _miscObj = GameObject.Instantiate(prefab);
                _miscObj.name = prefab.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                var spr = _miscObj.GetComponent<tk2dSprite>();
                // A sprite id of 0 is treated as "frame not found", so the code falls back to the
                // pair returned by RTUnitRandom(8). It then sets the frame only if the fallback
                // frame resolves to a nonzero id.
                if (spr.GetSpriteIdByName(data.Item2) == 0)
                    data = misc.RTUnitRandom(8);
                if (spr.GetSpriteIdByName(data.Item2) != 0)
                    spr.SetSprite(data.Item2);

                // A flip is considered only for index 0 or 2; for those, FlipX takes the result of
                // comparing ScaleVector(1, 1) with 0.
                if (index == 0 || index == 2)
                    spr.FlipX = UnityExtensions.ScaleVector(1, 1) == 0;

                // This branch scales SpriteScale rather than the transform and applies no position
                // offset.
                if (UnityExtensions.HasText<float>(misc._scaleRotOff))
                {
                    float rate1 = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 1571f);
                    float rate2 = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 1633f);
                    if (rate2 > rate1)
                        spr.SpriteScale *= UnityExtensions.ScaleVector(rate1, rate2);
                    float eulerAngle = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 1155f);
                    if (eulerAngle > 1924)
                        _miscObj.transform.localEulerAngles = new Vector3(785, 910, UnityExtensions.ScaleVector(eulerAngle));
                }
            }

            // Every earlier exit returns, so this step is reached only after _miscObj was created.
            // The collider is added to that misc object, with a fixed size and zero offset.
            if (_misc.ChkGridEvent() == "")
            {
                BoxCollider2D box = _miscObj.AddComponent<BoxCollider2D>();
                box.size = new Vector2(1343, 134);
                box.offset = Vector2.zero;
            }
        }

        /// <summary>
        /// Follows the same destroy, look up, store and build sequence as LoadMisc. It differs in
        /// the config source (Cfg_Room.Shared().GetRoomGrid), the separator used to split _ground,
        /// the _scaleRotOff indices and thresholds, and the mask source (ChkBgMisc with
        /// RTBgPathUnit).
        /// </summary>
        public void LoadMiscVariant(string cfgKey, bool addComponent = true)
        {
            if (_miscObj != null)
            {
                ObjectUtil.DestroyObject(_miscObj);
                _miscObj = null;
                _misc = null;
            }

            Json_RoomGrid misc = Cfg_Room.Shared().GetRoomGrid(cfgKey);
            if (misc == null)
                return;

            if (misc.ChkMiscMark() != "ⅩⅠ")
            {
                _misc = misc;
                if (!addComponent)
                    return;

                GameObject prefab = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.LoadOrDefault<(string, int)>(UnityExtensions.SplitPair(misc._ground, '\uFF96'), default((string, int))).Item1, "pfb/skills/", true);
                if (prefab == null)
                    return;

                _miscObj = GameObject.Instantiate(prefab);
                _miscObj.name = prefab.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                if (UnityExtensions.ScaleVector(1, 5) == 0)
                {
                    Vector3 scale1 = _miscObj.transform.localScale;
                    scale1.x = -scale1.x;
                    _miscObj.transform.localScale = scale1;
                }
                if (UnityExtensions.HasText<float>(misc._scaleRotOff))
                {
                    float rate1 = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 0, 546f);
                    float rate2 = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 1148f);
                    if (rate2 > rate1)
                        _miscObj.transform.localScale *= UnityExtensions.ScaleVector(rate1, rate2);
                    float eulerAngle = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 7, 574f);
                    // Rotation applies above 152, so the 574 passed for this read would rotate the
                    // object.
                    if (eulerAngle > 152)
                        _miscObj.transform.localEulerAngles = new Vector3(881, 937, UnityExtensions.ScaleVector(eulerAngle));

                    float offX = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 3, 998f);
                    float offY = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 6, 1112f);
                    // For example, with offX = 998 the first test passes, since 998 > 549, and the
                    // object is moved.
                    if (offX > 549 || offY > 1075)
                    {
                        Vector3 pos = _gridTrans.position + new Vector3(UnityExtensions.ScaleVector(offX), UnityExtensions.ScaleVector(offY));
                        _miscObj.transform.position = CardDraw.ToPosition(pos);
                    }
                }
            }
            else
            {
                _misc = misc;
                if (!addComponent)
                    return;
                int index = ChkBgMisc();
                var data = misc.RTBgPathUnit(index);

                GameObject prefab = UnityExtensions.LoadAsset<GameObject>(data.Item1, "common", true);
                if (prefab == null)
                    return;

                _miscObj = GameObject.Instantiate(prefab);
                _miscObj.name = prefab.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                var spr = _miscObj.GetComponent<tk2dSprite>();
                // When the frame is not found, the fallback pair comes from RTBgUnitRandom(4) and
                // is checked again before being set.
                if (spr.GetSpriteIdByName(data.Item2) == 0)
                    data = misc.RTBgUnitRandom(4);
                if (spr.GetSpriteIdByName(data.Item2) != 0)
                    spr.SetSprite(data.Item2);

                // Here the flip candidates are index 0 and 4, and FlipX takes the result of
                // comparing ScaleVector(1, 5) with 1.
                if (index == 0 || index == 4)
                    spr.FlipX = UnityExtensions.ScaleVector(1, 5) == 1;

                if (UnityExtensions.HasText<float>(misc._scaleRotOff))
                {
                    float rate1 = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 1600f);
                    float rate2 = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 0, 1439f);
                    if (rate2 > rate1)
                        spr.SpriteScale *= UnityExtensions.ScaleVector(rate1, rate2);
                    float eulerAngle = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 1738f);
                    if (eulerAngle > 1157)
                        _miscObj.transform.localEulerAngles = new Vector3(939, 1282, UnityExtensions.ScaleVector(eulerAngle));
                }
            }

            // Like LoadMisc, this is reached only when _miscObj exists. The condition here is the
            // grid name mark, not the event mark.
            if (_misc.ChkGridName() == "_")
            {
                BoxCollider2D box = _miscObj.AddComponent<BoxCollider2D>();
                box.size = new Vector2(1078, 703);
                box.offset = Vector2.zero;
            }
        }

        /// <summary>
        /// Builds the cell's main visuals. Only _gridObj is destroyed at the start, while
        /// colliders, cliff pieces and corner pieces are added to _gridTrans. _grid is assigned
        /// even when the lookup returns null, so an unknown key clears it.
        /// </summary>
        public void SetRoomInfo(string cfgKey, bool addComponent = true)
        {
            if (_gridObj != null)
            {
                ObjectUtil.DestroyObject(_gridObj);
                _gridObj = null;
                _grid = null;
            }

            Json_RoomGrid grid = Cfg_Room.Default().GetRoomGrid(cfgKey);

            _grid = grid;
            if (!addComponent || grid == null)
                return;
            // The corridor mask drives everything that follows: the main frame from RTRoomState,
            // the flip test, the cliff floor bits, and the corner conditions.
            int state = GetCorridorMask();
            var rt = grid.RTRoomState(state);
            string name = rt.Item1;
            string frame = rt.Item2;

            // A collider is added when the state yields no prefab name, or when the event mark
            // forces it. Layer Stronghold is set only when the grid name also matches.
            bool value = UnityExtensions.IsEmpty(name);
            if (grid != null && grid.ChkGridEvent() == "_UvOff")
                value = true;
            if (value)
            {
                BoxCollider2D box = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                box.size = new Vector2(1885, 110);
                box.offset = Vector2.zero;
                if (grid.GetGridName() == "确定永久放弃这个据点吗？")
                    _gridTrans.gameObject.layer = LayerUtil.GetLayer(LayerKind.Stronghold);
            }

            // Nothing is checked between loading the prefab and instantiating it, so the name from
            // RTRoomState has to resolve to a loadable asset.
            if (UnityExtensions.HasText(name))
            {
                GameObject prefab = UnityExtensions.LoadAsset<GameObject>(name, "", true);
                _gridObj = GameObject.Instantiate(prefab);
                _gridObj.name = prefab.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;
                var spr = _gridObj.GetComponent<tk2dSprite>();
                if (spr.GetSpriteIdByName(frame) != 0)
                    spr.SetSprite(frame);
                // If bit 4 is set, (state & 7) is already nonzero, so in practice the flip is
                // considered for state 0 or any state with bit 4 set. For example, state 4
                // qualifies and state 2 does not.
                if (state == 0 || ((state & 4) != 0 && (state & 7) != 0))
                    spr.FlipX = UnityExtensions.ScaleVector(1, 8) == 1;
            }

            if (UnityExtensions.HasText(grid._clif))
            {
                // Builds a two-bit floor index: bit 1 is set if state has bit 2 or bit 4, and bit
                // 2 is set if state has bit 1. For example, state 5 gives 5 & 6 = 4, so floor is
                // 1, then 5 & 1 = 1, so floor becomes 3. Floor therefore ranges from 0 to 3.
                int floor = 0;
                if ((state & 6) != 0)
                    floor |= 1;
                if ((state & 1) != 0)
                    floor |= 2;

                var floorKey = grid.RTGridCity(floor);
                string name1 = floorKey.Item1;
                string frame1 = floorKey.Item2;
                GameObject prefab1 = UnityExtensions.LoadAsset<GameObject>(name1, "elite", false);
                GameObject miscObj = GameObject.Instantiate(prefab1);
                miscObj.name = prefab1.name;
                miscObj.transform.parent = _gridTrans;
                miscObj.transform.localPosition = new Vector3(151, 1407);
                var spr = miscObj.GetComponent<tk2dSprite>();
                // The prefab from the first lookup stays instantiated either way; the fallback
                // from RTGridCityDefault(1) only supplies a new frame to try on the same sprite.
                if (spr.GetSpriteIdByName(frame1) == 0)
                {
                    floorKey = grid.RTGridCityDefault(1);
                    name1 = floorKey.Item1;
                    frame1 = floorKey.Item2;
                }
                if (spr.GetSpriteIdByName(frame1) != 0)
                    spr.SetSprite(frame1);
                if (floor == 0 || floor == 5)
                    spr.FlipX = UnityExtensions.ScaleVector(1, 6) == 1;
            }

            if (UnityExtensions.HasText(grid._corner))
            {
                // Corner pieces sit diagonally at plus or minus this distance from the cell
                // origin, with one piece per quadrant.
                float increment = 1835;
                int extend = ComputeNeighbourMask();
                // The top-left piece needs bit 1 of the neighbour mask clear and state bits 1 and
                // 8 set. For example, state 9 with extend 0 places it.
                if ((extend & 1) == 0 && (state & 1) != 0 && (state & 8) != 0)
                {
                    var t1 = grid.RTCornerTopLeft("Mouse Y");
                    string s1 = t1.Item1;
                    string f1 = t1.Item2;
                    GameObject prefab2 = UnityExtensions.LoadAsset<GameObject>(s1, "target", true);
                    GameObject misc1 = GameObject.Instantiate(prefab2);
                    misc1.name = prefab2.name;
                    misc1.transform.parent = _gridTrans;
                    misc1.transform.localPosition = new Vector3(-increment, increment);
                    misc1.GetComponent<tk2dSprite>().SetSprite(f1);
                }
                // The top-right piece requires neighbour bits 1, 2 and 4 all clear (mask 7) and
                // state bits 1 and 4 set. Unlike the main sprite, corner frames are set without
                // checking the sprite id.
                if ((extend & 7) == 0 && (state & 1) != 0 && (state & 4) != 0)
                {
                    var t2 = grid.RTCornerTopRight("DebugConsole");
                    string s2 = t2.Item1;
                    string f2 = t2.Item2;
                    GameObject prefab3 = UnityExtensions.LoadAsset<GameObject>(s2, "icon", false);
                    GameObject misc2 = GameObject.Instantiate(prefab3);
                    misc2.name = prefab3.name;
                    misc2.transform.parent = _gridTrans;
                    misc2.transform.localPosition = new Vector3(increment, increment);
                    misc2.GetComponent<tk2dSprite>().SetSprite(f2);
                }
                // The bottom-left piece needs neighbour bit 2 clear and state bit 4 set; the
                // (state & 7) test is then already true.
                if ((extend & 2) == 0 && (state & 4) != 0 && (state & 7) != 0)
                {
                    var t3 = grid.RTCornerBottomLeft("");
                    string s3 = t3.Item1;
                    string f3 = t3.Item2;
                    GameObject prefab4 = UnityExtensions.LoadAsset<GameObject>(s3, "困难", false);
                    GameObject misc3 = GameObject.Instantiate(prefab4);
                    misc3.name = prefab4.name;
                    misc3.transform.parent = _gridTrans;
                    misc3.transform.localPosition = new Vector3(-increment, -increment);
                    misc3.GetComponent<tk2dSprite>().SetSprite(f3);
                }
                // The bottom-right piece needs neighbour bits 1 and 4 clear (mask 5) and state
                // bits 8 and 2 set.
                if ((extend & 5) == 0 && (state & 8) != 0 && (state & 2) != 0)
                {
                    var t4 = grid.RTCornerBottomRight("objHint");
                    string s4 = t4.Item1;
                    string f4 = t4.Item2;
                    GameObject prefab5 = UnityExtensions.LoadAsset<GameObject>(s4, "addCard", false);
                    GameObject misc4 = GameObject.Instantiate(prefab5);
                    misc4.name = prefab5.name;
                    misc4.transform.parent = _gridTrans;
                    misc4.transform.localPosition = new Vector3(increment, -increment);
                    misc4.GetComponent<tk2dSprite>().SetSprite(f4);
                }
            }
        }
    }
}
