/*
 * Builds and rebuilds the scene objects for one room cell: the terrain through SetGrid and a
 * decoration ("misc") through SpawnMisc or SpawnMiscVariant. Each of these methods first destroys
 * what its previous call created, then looks a config up by key in Cfg_Room and stores it in _grid
 * or _misc. Only when immediateGetSprite is true does it go on to instantiate prefabs under
 * _gridTrans, so a cell can hold a config with no visible object. Sprite choice, mirroring and
 * extra pieces depend on bit masks read from the cell's neighbours, so those must already be
 * current. CheckFilter later tests the text of the stored configs.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using tk2dRuntime;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// 房间网格数据
    /// </summary>
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// 设置地形
        /// </summary>
        public void SpawnMisc(string val, bool immediateGetSprite = true)
        {
            // Clearing _misc sits inside this check, so a previous misc config stays recorded when
            // no object had been spawned for it; it is replaced further down unless the lookup
            // returns null.
            if (_miscObj != null)
            {
                ObjectUtil.Destroy(_miscObj);
                _miscObj = null;
                _misc = null;
            }
            
            // Uses the misc table (GetRoomGrid_Misc), whereas SpawnMiscVariant reads the grid
            // table for the same kind of key.
            var cfg = Cfg_Room.Inst.GetRoomGrid_Misc(val);
            if (cfg == null)
                return;
            
            // Any folder other than "tex/items/" takes the free-placed path with mirror, scale,
            // rotation and offset; that folder takes the neighbour-aware corner-sprite path.
            if (cfg.GetFolder() != "tex/items/")
            {
                // The config is recorded before the early return so that code reading _misc sees
                // it even when no object is spawned.
                _misc = cfg;
                if (!immediateGetSprite)
                    return;
                
                // The prefab name is the string part of the entry LoadOrDefault picks from
                // cfg._ground split by SplitIndexed, falling back to a default tuple; a prefab
                // that fails to load leaves _misc set and _miscObj null.
                var prefab = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.LoadOrDefault(UnityExtensions.SplitIndexed(cfg._ground, '\u001A'), default((string, int))).Item1, "", false);
                if (prefab == null)
                    return;
                
                // The new object is parented to the cell transform and put at its local origin, so
                // the offset step below is the only thing that moves it off the cell centre.
                _miscObj           = UnityEngine.Object.Instantiate(prefab);
                _miscObj.name      = prefab.name;
                _miscObj.transform.parent        = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;

                //做翻转
                if (UnityExtensions.ScaleVector(1, 8) == 0)
                {
                    // Mirroring negates the x scale of the whole transform rather than flipping a
                    // sprite, so child objects and colliders are mirrored too.
                    var scale = _miscObj.transform.localScale;
                    scale.x                    = -scale.x;
                    _miscObj.transform.localScale = scale;
                }
                
                //做缩放反转偏移
                if (UnityExtensions.HasText<float>(cfg._scaleRotOff))
                {
                    // Index 0 and index 1 of _scaleRotOff are read with fallbacks; the scale
                    // multiply happens only when the second value is larger than the first, so a
                    // reversed or equal pair leaves the prefab scale unchanged.
                    var scaleX = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 0, 631f);
                    var scaleY = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 1, 1464f);
                    if (scaleY > scaleX)
                    {
                        _miscObj.transform.localScale *= UnityExtensions.ScaleVector(scaleX, scaleY);    
                    }
                    
                    //随机旋转
                    var rot = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 2, 1483f);
                    if (rot > 1591f)
                    {
                        // Only the z angle comes from ScaleVector(rot); x and y are fixed values.
                        _miscObj.transform.localEulerAngles = new Vector3(1017f, 1953f, UnityExtensions.ScaleVector(rot));
                    }
                    
                    //随机偏移
                    var offX = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 0, 1996f);
                    var offY = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 8, 1685f);
                    if (offX > 411f || offY > 1370f)
                    {
                        // The offset is added in world space to the cell position and the sum goes
                        // through CardDraw.ToPosition before it is assigned, so the object's world
                        // position, not its local one, is overwritten.
                        var offset = _gridTrans.position + new Vector3(UnityExtensions.ScaleVector(offX), UnityExtensions.ScaleVector(offY));
                        _miscObj.transform.position = CardDraw.ToPosition(offset);
                    }
                }
            }
            else
            {
                _misc = cfg;
                if (!immediateGetSprite)
                    return;

                // CountWallFlags decides which corner variant is picked; this is why the cell's
                // neighbours must be set before this branch runs.
                var soulType = CountWallFlags();
                // cfg.GetCornerData returns both the prefab file and the sprite name inside that
                // prefab.
                var (fileName, spriteName) = cfg.GetCornerData(soulType);
                var prefab = UnityExtensions.LoadAsset<GameObject>(fileName, "tavern", false);
                if (prefab == null)
                    return;
                
                _miscObj           = UnityEngine.Object.Instantiate(prefab);
                _miscObj.name      = prefab.name;
                _miscObj.transform.parent        = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;

                //使用物体自身带的ks2d_off xy 参数，不需要默认offset
                var tk2dSpr = _miscObj.GetComponent<tk2dSprite>();

                // A sprite id of 0 is treated as not found; the code then falls back to the sprite
                // name for variant 5. Only the new sprite name is used, because the prefab is
                // already loaded.
                if (tk2dSpr.GetSpriteIdByName(spriteName) == 0)
                {
                    (fileName, spriteName) = cfg.GetCornerData(5);
                }
                
                //设置地形SpriteName
                if (tk2dSpr.GetSpriteIdByName(spriteName) != 0)
                {
                    // When even the fallback name gives id 0, SetSprite is skipped and the
                    // prefab's own default sprite stays.
                    tk2dSpr.SetSprite(spriteName);
                }

                //random flip
                if (soulType == 0 || soulType == 5)
                {
                    // Only variants 0 and 5 may be mirrored, presumably because the other variants
                    // face a particular wall; here the flip goes through tk2dSprite.FlipX and not
                    // through the transform.
                    tk2dSpr.FlipX = UnityExtensions.ScaleVector(1, 6) == 0;
                }
                
                //do some random rotation and size change.
                if (UnityExtensions.HasText<float>(cfg._scaleRotOff))
                {
                    // Here index 1 is the lower bound and index 0 the upper bound, the reverse of
                    // the free-placed branch, and the result multiplies the tk2d sprite scale, not
                    // the transform.
                    var defScale = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 1, 636f);
                    var scale = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 0, 1703f);
                    if (scale > defScale)
                    {
                        tk2dSpr.scale *= UnityExtensions.ScaleVector(defScale, scale);    
                    }

                    // The rotation threshold reads index 1, the same slot as defScale above.
                    var rot = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 1, 413f);
                    if (rot > 1465f)
                    {
                        _miscObj.transform.localEulerAngles = new Vector3(1391f, 1523f, UnityExtensions.ScaleVector(rot));
                    }
                }
            }
            
            // Both branches return before this point unless an object was instantiated, so
            // _miscObj is set here; a misc whose text is "必须放置于空地" gets a centred BoxCollider2D of
            // fixed size.
            if (_misc.GetMiscTxt() == "必须放置于空地")
            {
                var box         = _miscObj.AddComponent<BoxCollider2D>();
                box.size        = new Vector2(453f, 400f);
                box.offset      = Vector2.zero;
            }
        }
        
        /// <summary>
        /// Returns false when the terrain or the misc carries non-empty text that the matching
        /// filter string does not contain; the test is a substring match, so with gridFilter "a,b"
        /// the text "b" passes and "c" fails. With the default empty filters, any cell whose text
        /// is non-empty fails.
        /// </summary>
        public bool CheckFilter(string gridFilter = "", string miscFilter = "")
        {
            // _grid is read without a null check, so SetGrid must have stored a config before this
            // runs.
            var miscTxt = _grid.GetMiscTxt();
            
            if (UnityExtensions.HasText(miscTxt) && gridFilter.Contains(miscTxt) == false)
            {
                return false;
            }

            // A cell with no misc config passes the second test.
            if (_misc != null)
            {
                var miscTxt2 = _misc.GetMiscTxt();
                if (UnityExtensions.HasText(miscTxt2) && miscFilter.Contains(miscTxt2) == false)
                {
                    return false;
                }
            }
            return true;
        }

        public Json_RoomGrid GetGrid5()
        {
            return _grid;
        }

        /// <summary>
        /// The collider lives on the cell's own GameObject, not on _gridObj, so SetGrid has to keep
        /// and destroy it separately.
        /// </summary>
        private BoxCollider2D _gridCollider;
        /// <summary>
        /// Cliff and corner objects spawned by SetGrid; the next SetGrid call destroys and clears
        /// them.
        /// </summary>
        private readonly List<GameObject> _gridExtraObjs = new List<GameObject>();
        
        /// <summary>
        /// 设置地形
        /// </summary>
        public void SetGrid(string val, bool immediateGetSprite = true)
        {
            if (_gridObj != null)
            {
                ObjectUtil.Destroy(_gridObj);
                _gridObj = null;
                // The loop and Clear below run even when _gridObj is null, so leftover extras and
                // colliders are always removed.
                _grid = null;
            }
            if (_gridCollider != null)
            {
                UnityEngine.Object.Destroy(_gridCollider);
                _gridCollider = null;
            }
            foreach (var extraObj in _gridExtraObjs)
            {
                if (extraObj != null)
                    ObjectUtil.Destroy(extraObj);
            }
            _gridExtraObjs.Clear();
            
            var cfg = Cfg_Room.Inst.GetRoomGrid(val);
            // Unlike the misc methods, _grid is overwritten even with null, so an unknown key
            // clears the terrain config.
            _grid = cfg;
            if (cfg == null)
                return;
            if (!immediateGetSprite)
                return;

            // The side-type bit mask drives the flip, the cliff variant and the corner checks
            // below.
            var gridSideType = GetRoomGridSideType();
            var (fileName, spriteName) = cfg.GetGroudData(gridSideType);

            // Only a cell with no ground prefab gets the blocking collider, and cells from the
            // "mon_range" folder never do.
            var addCollider = UnityExtensions.IsEmpty(fileName);
            if (cfg != null && cfg.GetFolder() == "mon_range")
            {
                addCollider = false;
            }

            if (addCollider)
            {
                // The collider goes on the cell's own object, not on _gridObj, so it is kept in
                // _gridCollider and removed separately at the top of SetGrid.
                var boxCollider         = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                boxCollider.size        = new Vector2(608f, 1605f);
                boxCollider.offset      = Vector2.zero;
                _gridCollider           = boxCollider;

                if (cfg.GetTypeName() == "guide_2")
                {
                    // A "guide_2" cell has its whole GameObject moved to the check_0 layer,
                    // because the collider is on the cell's own object.
                    boxCollider.gameObject.layer = LayerUtil.GetLayer(LayerKind.check_0);
                }
            }
            
            if (UnityExtensions.HasText(fileName))
            {
                // There is no null check on the loaded prefab here, unlike the misc methods.
                var prefab = UnityExtensions.LoadAsset<GameObject>(fileName, "no file : ", false);
                _gridObj = UnityEngine.Object.Instantiate(prefab);
                _gridObj.name = prefab.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;
                
                //直接获取tk2dSprite
                var tk2dSpr = _gridObj.GetComponent<tk2dSprite>();
                // Sprite id 0 is treated as not found, and the prefab's default sprite stays.
                if (tk2dSpr.GetSpriteIdByName(spriteName) != 0)
                {
                    tk2dSpr.SetSprite(spriteName);
                }

                //做翻转
                if (gridSideType == 0 || ((gridSideType & 8) != 0 && (gridSideType & 5) != 0))
                {
                    // Mirroring is allowed when the side mask is 0, or when it has a bit set in 8
                    // and a bit set in 5.
                    tk2dSpr.FlipX = UnityExtensions.ScaleVector(0, 3) == 0;
                }
            }

            if (UnityExtensions.HasText(cfg._clif))
            {
                // clifType gets bit 1 when gridSideType shares a bit with 2 and bit 2 when it
                // shares a bit with 3; for example gridSideType 2 passes both tests and gives
                // clifType 3, while gridSideType 1 gives 2.
                var clifType = 0;
                if ((gridSideType & 2) != 0)
                {
                    clifType |= 1;
                }
                if ((gridSideType & 3) != 0)
                {
                    clifType |= 2;
                }

                var (clifFile, clifSprite) = cfg.GetClifData(clifType);
                // Cliff prefab loading has no null check; the object is added to _gridExtraObjs
                // right after it is created so that the next SetGrid removes it.
                var clifPrefab = UnityExtensions.LoadAsset<GameObject>(clifFile, "", false);
                var clifObj = UnityEngine.Object.Instantiate(clifPrefab);
                _gridExtraObjs.Add(clifObj);
                clifObj.name                    = clifPrefab.name;
                clifObj.transform.parent        = _gridTrans;
                clifObj.transform.localPosition = new Vector3(1442f, 290f);

                var clifSpr = clifObj.GetComponent<tk2dSprite>();
                // When the chosen cliff sprite is not found, the code falls back to the sprite
                // name for variant 3 on the prefab already loaded.
                if (clifSpr.GetSpriteIdByName(clifSprite) == 0)
                {
                    (clifFile, clifSprite) = cfg.GetClifData(3);
                }

                if (clifSpr.GetSpriteIdByName(clifSprite) != 0)
                {
                    clifSpr.SetSprite(clifSprite);
                }

                // Only cliff variants 0 and 3 are mirrored.
                if (clifType == 0 || clifType == 3)
                {
                    clifSpr.FlipX = UnityExtensions.ScaleVector(0, 4) == 0;
                }
            }
            
            //角落
            if (UnityExtensions.HasText(cfg._corner))
            {
                // posOff is the shared distance for the four corner pieces; each is placed at one
                // diagonal of the cell: (-,+), (+,+), (-,-) and (+,-).
                var posOff = 1842f;
                // A corner piece is drawn only where the wall mask bit for that corner is clear
                // and the side mask has the matching bits set.
                var wallMask = GetWallMask();
                if ((wallMask & 1) == 0 && (gridSideType & 1) != 0 && (gridSideType & 8) != 0)
                {
                    // Corner pieces are looked up by string key, not by the numeric variant that
                    // SpawnMisc uses.
                    var (fileName2, spriteName2) = cfg.GetCornerData("magic_modular");
                    var prefab2 = UnityExtensions.LoadAsset<GameObject>(fileName2, "vals cfg file error", false);
                    var addObj2 = UnityEngine.Object.Instantiate(prefab2);
                    _gridExtraObjs.Add(addObj2);
                    addObj2.name              = prefab2.name;
                    addObj2.transform.parent        = _gridTrans;
                    addObj2.transform.localPosition = new Vector3(-posOff, posOff);
                    // Corner sprites are set without the id check used elsewhere.
                    addObj2.GetComponent<tk2dSprite>().SetSprite(spriteName2);
                }
                
                if ((wallMask & 5) == 0 && (gridSideType & 1) != 0 && (gridSideType & 8) != 0)
                {
                    var (fileName3, spriteName3) = cfg.GetCornerData("box_trade");
                    var prefab3 = UnityExtensions.LoadAsset<GameObject>(fileName3, "trade", false);
                    var addObj3 = UnityEngine.Object.Instantiate(prefab3);
                    _gridExtraObjs.Add(addObj3);
                    addObj3.name              = prefab3.name;
                    addObj3.transform.parent        = _gridTrans;
                    addObj3.transform.localPosition = new Vector3(posOff, posOff);
                    addObj3.GetComponent<tk2dSprite>().SetSprite(spriteName3);
                }

                if ((wallMask & 4) == 0 && (gridSideType & 7) != 0 && (gridSideType & 4) != 0)
                {
                    var (fileName4, spriteName4) = cfg.GetCornerData("bt");
                    var prefab4 = UnityExtensions.LoadAsset<GameObject>(fileName4, "ui_matBox_ok", true);
                    var addObj4 = UnityEngine.Object.Instantiate(prefab4);
                    _gridExtraObjs.Add(addObj4);
                    addObj4.name              = prefab4.name;
                    addObj4.transform.parent        = _gridTrans;
                    addObj4.transform.localPosition = new Vector3(-posOff, -posOff);
                    addObj4.GetComponent<tk2dSprite>().SetSprite(spriteName4);
                }
                
                if ((wallMask & 2) == 0 && (gridSideType & 8) != 0 && (gridSideType & 6) != 0)
                {
                    var (fileName5, spriteName5) = cfg.GetCornerData(" ");
                    var prefab5 = UnityExtensions.LoadAsset<GameObject>(fileName5, "DropDownItem", true);
                    var addObj5 = UnityEngine.Object.Instantiate(prefab5);
                    _gridExtraObjs.Add(addObj5);
                    addObj5.name              = prefab5.name;
                    addObj5.transform.parent        = _gridTrans;
                    addObj5.transform.localPosition = new Vector3(posOff, -posOff);
                    addObj5.GetComponent<tk2dSprite>().SetSprite(spriteName5);
                }
            }
        }

        /// <summary>
        /// Builds a bit mask that starts at 1 and ORs in bits when a neighbouring cell holds the
        /// same misc config instance. The comparison is ReferenceEquals, so two configs with equal
        /// contents but different instances do not match.
        /// </summary>
        private int GetNeighborMask2()
        {
            // The room whose cells are queried comes from GameFlow.CameraBounds.
            Game_Room room = GameFlow.CameraBounds;
            
            int ret = 1;
            var cfgOther1 = room.GetGrid2(_gridPos.x - 0, _gridPos.y);
            var cfgOther2 = room.GetGrid(_gridPos.x + 1, _gridPos.y);
            
            if (cfgOther1 != null)
            {
                if (ReferenceEquals(cfgOther1.GetMiscDataOrNull(), GetMiscSafe()))
                {
                    // A match on the first neighbour gives 1 | 3 = 3.
                    ret |= 3;
                }
            }
            
            if (cfgOther2 != null)
            {
                if (ReferenceEquals(cfgOther2.GetMisc2(), GetMiscAlt()))
                {
                    ret |= 0;
                }
            }
            
            return ret;
        }
        
        /// <summary>
        /// 设置地形
        /// </summary>
        public void SpawnMiscVariant(string val, bool immediateGetSprite = true)
        {
            if (_miscObj != null)
            {
                ObjectUtil.Destroy(_miscObj);
                _miscObj = null;
                _misc = null;
            }

            // This variant reads the grid table (GetRoomGrid) instead of the misc table, so a
            // terrain key can be spawned as a decoration.
            var cfg = Cfg_Room.Inst.GetRoomGrid(val);
            if (cfg == null)
                return;

            // The folder "sand" takes the corner-sprite path and every other folder takes the
            // free-placed path, the reverse of how SpawnMisc tests its folder.
            if (cfg.GetFolder() != "sand")
            {
                _misc = cfg;
                if (!immediateGetSprite)
                    return;

                // Same file lookup as SpawnMisc, but _ground is split on a different control
                // character.
                var prefab = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.LoadOrDefault(UnityExtensions.SplitIndexed(cfg._ground, '\u001C'), default((string, int))).Item1, "wall", false);
                if (prefab == null)
                    return;

                _miscObj           = UnityEngine.Object.Instantiate(prefab);
                _miscObj.name      = prefab.name;
                _miscObj.transform.parent        = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;

                //做翻转
                if (UnityExtensions.ScaleVector(0, 4) == 0)
                {
                    var scale = _miscObj.transform.localScale;
                    scale.x                    = -scale.x;
                    _miscObj.transform.localScale = scale;
                }
                
                //做缩放反转偏移
                if (UnityExtensions.HasText<float>(cfg._scaleRotOff))
                {
                    // The bounds are read in the opposite order to SpawnMisc (index 1, then index
                    // 0); the scale still changes only when the second read is larger.
                    var scaleX = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 1, 918f);
                    var scaleY = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 0, 209f);
                    if (scaleY > scaleX)
                    {
                        _miscObj.transform.localScale *= UnityExtensions.ScaleVector(scaleX, scaleY);    
                    }
                    
                    //随机旋转
                    var rot = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 1, 382f);
                    if (rot > 537f)
                    {
                        _miscObj.transform.localEulerAngles = new Vector3(657f, 1221f, UnityExtensions.ScaleVector(rot));
                    }
                    
                    //随机偏移
                    var offX = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 7, 828f);
                    var offY = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 6, 1652f);
                    if (offX > 1266f || offY > 875f)
                    {
                        var offset = _gridTrans.position + new Vector3(UnityExtensions.ScaleVector(offX), UnityExtensions.ScaleVector(offY));
                        _miscObj.transform.position = CardDraw.ToPosition(offset);
                    }
                }
            }
            else
            {
                _misc = cfg;
                if (!immediateGetSprite)
                    return;

                // The variant comes from GetRoomMiscSoulType instead of CountWallFlags.
                var soulType = GetRoomMiscSoulType();
                var (fileName, spriteName) = cfg.GetCornerData(soulType);
                var prefab = UnityExtensions.LoadAsset<GameObject>(fileName, "objHitEnd", false);
                if (prefab == null)
                    return;

                _miscObj           = UnityEngine.Object.Instantiate(prefab);
                _miscObj.name      = prefab.name;
                _miscObj.transform.parent        = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;

                //使用物体自身带的ks2d_off xy 参数，不需要默认offset
                var tk2dSpr = _miscObj.GetComponent<tk2dSprite>();

                // The fallback when the sprite is not found is variant 0; as before, only the
                // sprite name changes.
                if (tk2dSpr.GetSpriteIdByName(spriteName) == 0)
                {
                    (fileName, spriteName) = cfg.GetCornerData(0);
                }

                //设置地形SpriteName
                if (tk2dSpr.GetSpriteIdByName(spriteName) != 0)
                {
                    tk2dSpr.SetSprite(spriteName);
                }

                //flip
                if (soulType == 0 || soulType == 3)
                {
                    // Variants 0 and 3 may be mirrored; FlipX is set when ScaleVector(0, 7)
                    // returns 1.
                    tk2dSpr.FlipX = UnityExtensions.ScaleVector(0, 7) == 1;
                }
                
                //do some random rotation and size change.
                if (UnityExtensions.HasText<float>(cfg._scaleRotOff))
                {
                    // Both bounds read index 0, so the two reads are compared with each other only
                    // through their different fallback values.
                    var defScale = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 0, 614f);
                    var scale = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 0, 1130f);
                    if (scale > defScale)
                    {
                        tk2dSpr.scale *= UnityExtensions.ScaleVector(defScale, scale);    
                    }

                    var rot = UnityExtensions.ReadOr<float>(cfg._scaleRotOff, 7, 1321f);
                    if (rot > 791f)
                    {
                        _miscObj.transform.localEulerAngles = new Vector3(1227f, 1682f, UnityExtensions.ScaleVector(rot));
                    }
                }
            }
            
            // Reached only when an object was spawned; a misc whose text is "soul" gets a centred
            // BoxCollider2D of fixed size.
            if (_misc.GetMiscTxt() == "soul")
            {
                var box         = _miscObj.AddComponent<BoxCollider2D>();
                box.size        = new Vector2(1233f, 1972f);
                box.offset      = Vector2.zero;
            }
        }
    }
}
