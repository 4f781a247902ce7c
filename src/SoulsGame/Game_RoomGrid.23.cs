/*
 * Loads a grid cell's decoration from a room-grid config entry and spawns it under the grid
 * transform. Each call first removes any previous object and config, then looks up the named
 * entry. Entries whose category is "Game End" get a sprite chosen from the count of wall flags;
 * every other entry gets a prefab named by the first field of _ground. Both paths then apply
 * optional scale and rotation from _scaleRotOff, and an "aimCaster" type also gets a box collider.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Object = UnityEngine.Object;
using CommonCode;
using SoulsGame;
namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// Returns null when no object was spawned, for example after a call with updateObj false
        /// or when the prefab is missing, even though _misc may hold the config.
        /// </summary>
        public Json_RoomGrid LoadedMisc => _miscObj == null ? null : _misc;

        
        public void LoadMisc2(string misc, bool updateObj = true)
        {
            // 销毁旧物体
            if (_miscObj != null)
            {
                ObjectUtil.DestroyObject(_miscObj);
                _miscObj = null;
                _misc = null;
            }
            
            // 查找配置
            var cfg = Cfg_Room.GetInstance().FindRoomGrid(misc);
            // An unknown name returns here after the old object has already been destroyed, so the
            // cell is left empty.
            if (cfg == null) return;
            
            if (cfg.GetCategory() != "Game End")
            {
                _misc = cfg;

                if (!updateObj)
                    return;
                // _ground is split on 'ω', and only the first part is used as the asset name in
                // the "all" group. If that asset is missing, _misc stays set but no object is
                // created.
                var prefabObj = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.LoadOrDefault<(string _ground, int)>(UnityExtensions.SplitEntry(cfg._ground, 'ω'), default).Item1, "all");
                
                if(prefabObj == null)
                    return;

                _miscObj = Object.Instantiate(prefabObj);
                _miscObj.name = prefabObj.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                if (UnityExtensions.ScaleVector(0, 3) == 1)
                {
                    var bscal = _miscObj.transform.localScale;
                    bscal.x = -bscal.x;
                    _miscObj.transform.localScale = bscal;
                }
                
                // In this branch, fields 0 and 1 of _scaleRotOff are the scale range (defaults 1
                // and 2), field 2 is the rotation, and fields 5 and 6 are the offsets. A range of
                // 1 to 1 fails the check, so the scale is left unchanged.
                if (UnityExtensions.HasText(cfg._scaleRotOff))
                {
                    var jsmin = UnityExtensions.ReadOr(cfg._scaleRotOff, 0, 1f);
                    var jsmax = UnityExtensions.ReadOr(cfg._scaleRotOff, 1, 2f);
                    if (jsmax > jsmin)
                        _miscObj.transform.localScale *= UnityExtensions.ScaleVector(jsmin, jsmax);
                    var sRot = UnityExtensions.ReadOr(cfg._scaleRotOff, 2, 0f);
                    if (sRot > 0f)
                        _miscObj.transform.localEulerAngles = new(0f, 0f, UnityExtensions.ScaleVector(sRot));
                    var pXmin = UnityExtensions.ReadOr(cfg._scaleRotOff, 5, 0f);
                    var pXmax = UnityExtensions.ReadOr(cfg._scaleRotOff, 6, 0f);
                    if (pXmin > 0f || pXmax > 0f)
                    {
                        var posit = _gridTrans.position + new Vector3(UnityExtensions.ScaleVector(pXmin), UnityExtensions.ScaleVector(pXmax));
                        // The offset is added to the grid's world position, then passed through
                        // CardDraw.ToPosition.
                        _miscObj.transform.position = CardDraw.ToPosition(posit);
                    }
                }
            }
            else
            {
                // 游戏结束
                _misc = cfg;
                if (!updateObj)
                    return;

                // The wall-flag count picks the sprite mapping. It also decides below whether the
                // sprite may be flipped.
                var stepOfGridSize = CountWallFlags();
                var (sprName, anmName) = cfg.GetSpriteMapping(stepOfGridSize);
                
                var prefabObj = UnityExtensions.LoadAsset<GameObject>(sprName, "sqr");
                if (prefabObj == null)
                    return;

                _miscObj = Object.Instantiate(prefabObj);
                _miscObj.name = prefabObj.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                var spr = _miscObj.GetComponent<tk2dSprite>();
                // A sprite id of 0 is treated as a missing name, so the mapping for 7 is tried
                // instead. If that name is also missing, the prefab's own sprite stays.
                if (spr.GetSpriteIdByName(anmName) == 0)
                {
                    (sprName, anmName) = cfg.GetFallbackSpriteMapping(7);
                }
                if (spr.GetSpriteIdByName(anmName) != 0)
                {
                    spr.SetSprite(anmName);
                }
                if (stepOfGridSize is 0 or 4)
                    spr.FlipX = UnityExtensions.ScaleVector(0, 3) == 0;
                // Here field 6 holds the rotation, and the scale range defaults to 0 and 0. No
                // scaling happens unless field 1 exceeds field 0.
                if (UnityExtensions.HasText(cfg._scaleRotOff))
                {
                    var xmin = UnityExtensions.ReadOr(cfg._scaleRotOff, 0, 0f);
                    var xmax = UnityExtensions.ReadOr(cfg._scaleRotOff, 1, 0f);
                    if (xmax > xmin)
                        spr.scale *= UnityExtensions.ScaleVector(xmin, xmax);
                    var cnm = UnityExtensions.ReadOr(cfg._scaleRotOff, 6, 0f);
                    if (cnm > 0f)
                        _miscObj.transform.localEulerAngles = new(0f, 0f, UnityExtensions.ScaleVector(cnm));
                }
            }

            // This is reached only when an object was spawned, because every path that creates
            // none returns earlier.
            if (_misc.rType == "aimCaster")
            {
                var collider = _miscObj.AddComponent<BoxCollider2D>();
                collider.size = new(0.7f, 0.9f);
                collider.offset = Vector2.zero;
            }
        }
    }
}
