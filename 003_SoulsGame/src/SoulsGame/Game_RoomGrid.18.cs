using UnityEngine;

using DG.Tweening;
using CommonCode;

namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        public Vector2I GridPos
        { get { return _gridPos; } }

        public Json_RoomGrid Grid
        { get { return _grid; } }

        public Json_RoomGrid Misc()
        {
            // This returns null while no object exists, even when SetMisc stored data with
            // createObject false.
            if (_miscObj == null) { return null; }

            return _misc;
        }

        /// <summary>最低显示级别背景, 地面或者洞穴洞口等. 传入空字符为清除.</summary>
        /// <param name="_misc">背景编号.</param>
        public void SetMisc(string _misc, bool createObject = true)
        {
            // The old object is destroyed before the lookup, so an id the config cannot resolve
            // leaves the cell with no object.
            if (_miscObj != null)
            {
                ObjectUtil.Destroy(_miscObj);

                _miscObj = null;
                this._misc = null;
            }

            Json_RoomGrid tData = Cfg_Room.I.Get_RoomGrid(_misc);
            if (tData == null) { return; }

            if (tData.rType == "Trail")
            {
                // The data is stored before the createObject check, so it is kept even when no
                // object is spawned.
                this._misc = tData;
                if (!createObject) { return; }

                var prefab = GameUtil.LoadRes<GameObject>(GameUtil.LoadOrDefault(GameUtil.FormatRes(tData._ground, unchecked((char)(-3))), default(System.ValueTuple<string, int>)).Item1, "_UvOff", true);
                if (prefab == null) { return; }

                _miscObj = GameObject.Instantiate(prefab);
                _miscObj.name = prefab.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;

                if (GameUtil.ScaleVector(0, 2) == 1)
                {
                    Vector3 scale = _miscObj.transform.localScale;
                    scale.x = -scale.x;
                    _miscObj.transform.localScale = scale;
                }

                if (GameUtil.HasText(tData._scaleRotOff))
                {
                    // Both bounds read index 1 and differ only in their fallbacks; scaling applies
                    // only when max exceeds min.
                    float tScaleMin = GameUtil.ReadOr(tData._scaleRotOff, 1, 1f);  // 1 = [纵缩放最小值,横缩放最小值]
                    float tScaleMax = GameUtil.ReadOr(tData._scaleRotOff, 1, 1.125f);
                    if (tScaleMax > tScaleMin)
                        _miscObj.transform.localScale *= GameUtil.ScaleVector(tScaleMin, tScaleMax);

                    float tRotMax = GameUtil.ReadOr(tData._scaleRotOff, 8, 0f);   // 8 = 斜向旋转
                    if (tRotMax > 0)
                        _miscObj.transform.localEulerAngles = new Vector3(0, 0, GameUtil.ScaleVector(tRotMax));

                    float tRandX = GameUtil.ReadOr(tData._scaleRotOff, 3, 0f);    // 3 = x偏移
                    float tRandY = GameUtil.ReadOr(tData._scaleRotOff, 6, 0f);    // 6 = y偏移
                    if (tRandX > 0 || tRandY > 0)
                    {
                        // The random offset is applied from the cell's world position, not its
                        // local one.
                        Vector3 newPos = _gridTrans.position + new Vector3(GameUtil.ScaleVector(tRandX), GameUtil.ScaleVector(tRandY));
                        _miscObj.transform.position = StatCalculator.ToPosition(newPos);
                    }
                }
            }
            else
            {
                this._misc = tData;
                if (!createObject) { return; }

                int tIndex = GetTransId();
                var tPrefabAndIcon = tData.GetBuilds(tIndex);
                var prefab = GameUtil.LoadRes<GameObject>(tPrefabAndIcon.Item1, "any", true);
                if (prefab == null) { return; }

                _miscObj = GameObject.Instantiate(prefab);
                _miscObj.name = prefab.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;

                var sprite = _miscObj.GetComponent<tk2dSprite>();
                // A sprite id of 0 for the chosen name falls back to the sprite of build index 7.
                if (sprite.GetSpriteIdByName(tPrefabAndIcon.Item2) == 0)
                {
                    var tUnit = tData.GetBuilds(7);
                    sprite.SetSprite(tUnit.Item2);
                }
                else
                {
                    sprite.SetSprite(tPrefabAndIcon.Item2);
                }

                // Only indices 0 and 4 get a random Id_RollBackup.
                if (tIndex == 0 || tIndex == 4)
                {
                    sprite.Id_RollBackup = GameUtil.ScaleVector(1, 8) == 0;
                }

                if (GameUtil.HasText(tData._scaleRotOff))
                {
                    float tRotMax = GameUtil.ReadOr(tData._scaleRotOff, 0, 0f);   // 0 = 垂直旋转
                    if (tRotMax > 0)
                        _miscObj.transform.localEulerAngles = new Vector3(0, 0, GameUtil.ScaleVector(tRotMax));

                    // 1 = [缩放min,缩放max]
                    float tScaleMin = GameUtil.ReadOr(tData._scaleRotOff, 1, -1f);
                    float tScaleMax = GameUtil.ReadOr(tData._scaleRotOff, 1, 1f);
                    if (tScaleMax > tScaleMin)
                        sprite.Id_NewBound *= GameUtil.ScaleVector(tScaleMin, tScaleMax);
                }
            }

            // Every path that reaches this point has created _miscObj, because each branch returns
            // early when createObject is false or the prefab fails to load.
            if (this._misc.IsRender() == "")
            {
                var collider = _miscObj.AddComponent<BoxCollider2D>();
                // The fixed 17 by 17 box is centred on the cell.
                collider.size = new Vector2(17, 17);
                collider.offset = Vector2.zero;
            }
        }

        public bool HasWalkableFloor(string excludedGrids = "", string excludedMiscs = "")
        {
            string gridType = _grid.GetTypeName();
            // Contains is a substring match, so a type name that appears inside any listed name
            // also counts as excluded.
            if (GameUtil.HasText(gridType) && !excludedGrids.Contains(gridType))
            {
                return true;
            }

            if (_misc != null)
            {
                string miscType = _misc.GetMiscType();
                if (GameUtil.HasText(miscType) && !excludedMiscs.Contains(miscType))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
