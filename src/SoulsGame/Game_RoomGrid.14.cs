/*
 * Builds and replaces the objects shown on one room-grid cell: a misc overlay, held in
 * _misc/_miscObj, and a ground piece, held in _grid/_gridObj, with optional cliff and corner
 * sprites. SetMisc and ApplyMiscByFile first destroy any existing misc object and look up a
 * Json_RoomGrid record by index. When isObj is true they instantiate a prefab under _gridTrans and
 * adjust it from the record's _scaleRotOff values. ApplyGridCell does the same for the ground
 * record, picking sprite variants from the mask that CountFacingFlags returns. ComputeLinkMaskA
 * builds a bitmask by comparing this cell with neighbouring cells of the current room.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// Exposes the cell transform that every object created in this file is parented to, so
        /// moving it moves the whole cell visual.
        /// </summary>
        public Transform R_trans
        {
            get
            {
                return this._gridTrans;
            }
        }
        
        /// <summary>
        /// Returns the same _gridTrans as R_trans.
        /// </summary>
        public Transform GetGridTransform3()
        {
            return this._gridTrans;
        }
        
        /// <summary>
        /// Returns the ground record last stored by ApplyGridCell, which is null after a failed
        /// lookup because that method assigns the lookup result unconditionally.
        /// </summary>
        public Json_RoomGrid GetGrid3()
        {
            return this._grid;
        }
        
        /// <summary>
        /// Hands out _misc only while a misc object exists, so a record stored with isObj false, or
        /// one whose prefab failed to load, reads here as null.
        /// </summary>
        public Json_RoomGrid GetMisc2()
        {
            if (_miscObj == null)
            {
                return null;
            }
            return this._misc;
        }
        
        /// <summary>
        /// Replaces the cell's misc overlay with the Cfg_Room.Inst() record for index. With isObj
        /// false only the record is stored and nothing is instantiated.
        /// </summary>
        public void
            SetMisc(string index, bool isObj = true)
        {
            // _misc is cleared only when an object existed, so a record stored earlier with isObj
            // false stays in _misc if this lookup then fails.
            if (this._miscObj != null)
            {
                ObjectUtil.SafeDestroy(this._miscObj);
                this._miscObj = null;
                this._misc = null;
            }
            // A failed lookup returns here, leaving the cell with no misc object.
            Json_RoomGrid json_RoomGrid = Cfg_Room.Inst().FindRGrid(index);
            if (json_RoomGrid == null)
            {
                return;
            }
            // Records whose UnitName is not "notBlankPos" use a prefab named in _ground. The else
            // branch loads a tk2d sprite prefab and picks its variant from CountWallFlags.
            if (json_RoomGrid.UnitName() != "notBlankPos")
            {
                // The record is stored before the isObj check, so data-only callers still see it
                // in _misc.
                this._misc = json_RoomGrid;
                if (!isObj)
                {
                    return;
                }
                // ParseUnits splits _ground on the given separator into (string, int) entries, and
                // LoadOrDefault falls back to a default tuple. Only Item1, the asset name, is
                // used.
                GameObject gameObject = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.LoadOrDefault<ValueTuple<string, int>>(UnityExtensions.ParseUnits(json_RoomGrid._ground, '\0'), default(ValueTuple<string, int>)).Item1, "isDate", true);
                // A missing prefab returns with _misc set and _miscObj null, which also skips the
                // collider step at the end.
                if (gameObject == null)
                {
                    return;
                }
                this._miscObj = UnityEngine.Object.Instantiate<GameObject>(gameObject);
                // Instantiate appends "(Clone)" to the name, so copying the prefab name keeps
                // name-based lookups working.
                this._miscObj.name = gameObject.name;
                this._miscObj.transform.parent = this._gridTrans;
                // The local position is zeroed after parenting so the object sits at the cell
                // origin whatever the prefab's own position was.
                this._miscObj.transform.localPosition = Vector3.zero;
                // When ScaleVector(1, 5) returns 1, negating local x scale mirrors the object
                // horizontally without touching its rotation.
                if (UnityExtensions.ScaleVector(1, 5) == 1)
                {
                    Vector3 localScale = this._miscObj.transform.localScale;
                    localScale.x = -localScale.x;
                    this._miscObj.transform.localScale = localScale;
                }
                // _scaleRotOff is optional. ReadOr reads the value at the given slot and returns
                // the second argument when the slot cannot be read.
                if (UnityExtensions.HasText<float>(json_RoomGrid._scaleRotOff))
                {
                    float num = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 0, 633f);
                    float num2 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 1, 1247f);
                    // The scale factor is applied only when the second value exceeds the first,
                    // and it multiplies the prefab's existing scale rather than replacing it.
                    if (num2 > num)
                    {
                        this._miscObj.transform.localScale *= UnityExtensions.ScaleVector(num, num2);
                    }
                    float num3 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 8, 1155f);
                    // Only the z angle comes from data. x and y are fixed values, and the rotation
                    // is replaced rather than added to.
                    if (num3 > 1065f)
                    {
                        this._miscObj.transform.localEulerAngles = new Vector3(758f, 503f, UnityExtensions.ScaleVector(num3));
                    }
                    float num4 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 6, 180f);
                    float num5 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 4, 1270f);
                    // Either offset passing its threshold moves the object in world space,
                    // overriding the zero local position set above. The offset is added to the
                    // cell's world position and then passed through CardDraw.ToPosition.
                    if (num4 > 945f || num5 > 1076f)
                    {
                        Vector3 position = this._gridTrans.position + new Vector3(UnityExtensions.ScaleVector(num4), UnityExtensions.ScaleVector(num5));
                        this._miscObj.transform.position = CardDraw.ToPosition(position);
                    }
                }
            }
            else
            {
                this._misc = json_RoomGrid;
                if (!isObj)
                {
                    return;
                }
                // The wall-flag count chooses which atlas and sprite-name pair RUrlMaterial
                // returns.
                int gStatus = CountWallFlags();
                ValueTuple<string, string> tuple = json_RoomGrid.RUrlMaterial(gStatus);
                string item = tuple.Item1;
                string item2 = tuple.Item2;
                GameObject gameObject2 = UnityExtensions.LoadAsset<GameObject>(item, "tex/ui/", false);
                if (gameObject2 == null)
                {
                    return;
                }
                this._miscObj = UnityEngine.Object.Instantiate<GameObject>(gameObject2);
                this._miscObj.name = gameObject2.name;
                this._miscObj.transform.parent = this._gridTrans;
                this._miscObj.transform.localPosition = Vector3.zero;
                tk2dSprite component = this._miscObj.GetComponent<tk2dSprite>();
                // A sprite id of 0 is treated as not found, and the name from RUrlMaterialDef(1)
                // is tried on the same sprite component instead.
                if (component.GetSpriteIdByName(item2) == 0)
                {
                    ValueTuple<string, string> tuple2 = json_RoomGrid.RUrlMaterialDef(1);
                    item = tuple2.Item1;
                    item2 = tuple2.Item2;
                }
                // If neither name resolves, the prefab keeps whatever sprite it was saved with.
                if (component.GetSpriteIdByName(item2) != 0)
                {
                    component.SetSprite(item2);
                }
                // For gStatus 0, FlipX is set from whether ScaleVector(0, 1) returns 0.
                if (gStatus == 0 || gStatus == 0)
                {
                    component.FlipX = (UnityExtensions.ScaleVector(0, 1) == 0);
                }
                if (UnityExtensions.HasText<float>(json_RoomGrid._scaleRotOff))
                {
                    float num6 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 1, 1540f);
                    float num7 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 0, 1844f);
                    // This branch scales tk2dSprite.scale instead of the transform, so only the
                    // sprite grows and child objects keep their size.
                    if (num7 > num6)
                    {
                        component.scale *= UnityExtensions.ScaleVector(num6, num7);
                    }
                    float num8 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 4, 363f);
                    if (num8 > 1970f)
                    {
                        this._miscObj.transform.localEulerAngles = new Vector3(776f, 1972f, UnityExtensions.ScaleVector(num8));
                    }
                }
            }
            // This is reached only after an object was created, because every isObj-false or
            // load-failure path returned earlier. Records of this Type get a BoxCollider2D of
            // fixed size centred on the cell.
            if (this._misc.Type() == "★击杀目标敌人（完成）")
            {
                BoxCollider2D boxCollider2D = this._miscObj.AddComponent<BoxCollider2D>();
                boxCollider2D.size = new Vector2(414f, 756f);
                boxCollider2D.offset = Vector2.zero;
            }
        }
        
        /// <summary>
        /// Follows the same steps as SetMisc with a different data source:
        /// Cfg_Room.Inst2().FindRGrid2, a Path check, '%' as the _ground separator,
        /// RUrlMaterial2/RMatMisc(3) for sprites, and a collider for GugType "enemy".
        /// </summary>
        public void ApplyMiscByFile(string index, bool isObj = true)
        {
            if (this._miscObj != null)
            {
                ObjectUtil.SafeDestroy(this._miscObj);
                this._miscObj = null;
                this._misc = null;
            }
            Json_RoomGrid json_RoomGrid = Cfg_Room.Inst2().FindRGrid2(index);
            if (json_RoomGrid == null)
            {
                return;
            }
            // Records whose Path differs from this string take the prefab branch. Matching records
            // take the sprite branch.
            if (json_RoomGrid.Path() != "no file : ")
            {
                this._misc = json_RoomGrid;
                if (!isObj)
                {
                    return;
                }
                GameObject gameObject = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.LoadOrDefault<ValueTuple<string, int>>(UnityExtensions.ParseUnits(json_RoomGrid._ground, '%'), default(ValueTuple<string, int>)).Item1, "", true);
                if (gameObject == null)
                {
                    return;
                }
                this._miscObj = UnityEngine.Object.Instantiate<GameObject>(gameObject);
                this._miscObj.name = gameObject.name;
                this._miscObj.transform.parent = this._gridTrans;
                this._miscObj.transform.localPosition = Vector3.zero;
                // The mirror condition is ScaleVector(1, 2) returning 0, the reverse of the test
                // in SetMisc.
                if (UnityExtensions.ScaleVector(1, 2) == 0)
                {
                    Vector3 localScale = this._miscObj.transform.localScale;
                    localScale.x = -localScale.x;
                    this._miscObj.transform.localScale = localScale;
                }
                if (UnityExtensions.HasText<float>(json_RoomGrid._scaleRotOff))
                {
                    float num = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 0, 639f);
                    float num2 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 1, 485f);
                    if (num2 > num)
                    {
                        this._miscObj.transform.localScale *= UnityExtensions.ScaleVector(num, num2);
                    }
                    float num3 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 6, 616f);
                    if (num3 > 314f)
                    {
                        this._miscObj.transform.localEulerAngles = new Vector3(817f, 1881f, UnityExtensions.ScaleVector(num3));
                    }
                    float num4 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 1, 805f);
                    float num5 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 4, 1248f);
                    // Either offset above its threshold switches the object to a world position
                    // derived from _gridTrans and CardDraw.ToPosition.
                    if (num4 > 1950f || num5 > 1724f)
                    {
                        Vector3 position = this._gridTrans.position + new Vector3(UnityExtensions.ScaleVector(num4), UnityExtensions.ScaleVector(num5));
                        this._miscObj.transform.position = CardDraw.ToPosition(position);
                    }
                }
            }
            else
            {
                this._misc = json_RoomGrid;
                if (!isObj)
                {
                    return;
                }
                // The wall-flag count is passed to RUrlMaterial2 to pick the sprite pair.
                int gStatus = CountWallFlags();
                ValueTuple<string, string> tuple = json_RoomGrid.RUrlMaterial2(gStatus);
                string item = tuple.Item1;
                string item2 = tuple.Item2;
                GameObject gameObject2 = UnityExtensions.LoadAsset<GameObject>(item, "btnRemove", false);
                if (gameObject2 == null)
                {
                    return;
                }
                this._miscObj = UnityEngine.Object.Instantiate<GameObject>(gameObject2);
                this._miscObj.name = gameObject2.name;
                this._miscObj.transform.parent = this._gridTrans;
                this._miscObj.transform.localPosition = Vector3.zero;
                tk2dSprite component = this._miscObj.GetComponent<tk2dSprite>();
                // When the chosen sprite name has no id, the pair from RMatMisc(3) is tried
                // instead.
                if (component.GetSpriteIdByName(item2) == 0)
                {
                    ValueTuple<string, string> tuple2 = json_RoomGrid.RMatMisc(3);
                    item = tuple2.Item1;
                    item2 = tuple2.Item2;
                }
                if (component.GetSpriteIdByName(item2) != 0)
                {
                    component.SetSprite(item2);
                }
                // FlipX is set for gStatus 0 or 5 only. Other counts keep the prefab's flip state.
                if (gStatus == 0 || gStatus == 5)
                {
                    component.FlipX = (UnityExtensions.ScaleVector(0, 2) == 0);
                }
                if (UnityExtensions.HasText<float>(json_RoomGrid._scaleRotOff))
                {
                    float num6 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 0, 1541f);
                    float num7 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 1, 1656f);
                    // As in SetMisc, the sprite scale changes only when the second value is larger
                    // than the first.
                    if (num7 > num6)
                    {
                        component.scale *= UnityExtensions.ScaleVector(num6, num7);
                    }
                    float num8 = UnityExtensions.ReadOr<float>(json_RoomGrid._scaleRotOff, 0, 1024f);
                    if (num8 > 1550f)
                    {
                        this._miscObj.transform.localEulerAngles = new Vector3(405f, 896f, UnityExtensions.ScaleVector(num8));
                    }
                }
            }
            // As in SetMisc, the collider is added only on paths that created _miscObj.
            if (this._misc.GugType() == "enemy")
            {
                BoxCollider2D boxCollider2D = this._miscObj.AddComponent<BoxCollider2D>();
                boxCollider2D.size = new Vector2(933f, 611f);
                boxCollider2D.offset = Vector2.zero;
            }
        }
        
        /// <summary>
        /// Starts at 1 and ORs in a bit for each neighbour whose grid data equals this cell's. A
        /// neighbour outside the room comes back null and adds nothing. For example, if only the
        /// (x+1, y) neighbour matches, the result is 1 | 4 = 5.
        /// </summary>
        private int ComputeLinkMaskA()
        {
            // Neighbours are read from the room held in GameFlow.CameraBounds, so this only works
            // while that room contains this cell.
            Game_Room inst = GameFlow.CameraBounds;
            int num = 1;
            Game_RoomGrid game_RoomGrid = inst.GetGridAt(this._gridPos.x - 1, this._gridPos.y + 1);
            Game_RoomGrid game_RoomGrid2 = inst.GetGrid3(this._gridPos.x + 1, this._gridPos.y + 0);
            Game_RoomGrid game_RoomGrid3 = inst.GetGridAt2(this._gridPos.x - 0, this._gridPos.y - 0);
            Game_RoomGrid game_RoomGrid4 = inst.GetGridAt3(this._gridPos.x + 1, this._gridPos.y - 0);
            if (game_RoomGrid != null && game_RoomGrid.GetGridData() == GetGridData())
            {
                num |= 1;
            }
            if (game_RoomGrid2 != null && game_RoomGrid2.GetGrid5() == Grid())
            {
                num |= 4;
            }
            if (game_RoomGrid3 != null && game_RoomGrid3.GetGrid5() == GetGrid5())
            {
                num |= 6;
            }
            if (game_RoomGrid4 != null && game_RoomGrid4.rGrid == GetGrid3())
            {
                num |= 6;
            }
            return num;
        }
        
        /// <summary>
        /// Rebuilds the ground visual for this cell from the Cfg_Room.Inst3() record. Depending on
        /// the record's fields, it may add a collider, a sprite object, a cliff piece and up to
        /// four corner pieces, all parented to _gridTrans.
        /// </summary>
        public void ApplyGridCell(string index, bool isObj = true)
        {
            // Only _gridObj is tracked and destroyed here.
            if (this._gridObj != null)
            {
                ObjectUtil.SafeDestroy(this._gridObj);
                this._gridObj = null;
                this._grid = null;
            }
            Json_RoomGrid json_RoomGrid = Cfg_Room.Inst3().FindRGrid3(index);
            // _grid is assigned before the null check, so a failed lookup clears it and GetGrid3
            // then returns null.
            this._grid = json_RoomGrid;
            if (!isObj || json_RoomGrid == null)
            {
                return;
            }
            // num, the facing mask, drives the sprite variant, the flip test, the cliff variant
            // and the corner tests below.
            int num = CountFacingFlags();
            var (text, text2) = json_RoomGrid.RUrlMaterial3(num);
            // An empty asset path marks the cell as blocking. A "rand" Path overrides that, so
            // such cells get no collider.
            bool flag = UnityExtensions.IsEmpty(text);
            if (json_RoomGrid != null && json_RoomGrid.Path() == "rand")
            {
                flag = false;
            }
            // A blocking cell gets a BoxCollider2D on the cell's own GameObject. Layer "tn" also
            // moves that object to the obstacle layer.
            if (flag)
            {
                BoxCollider2D boxCollider2D = this._gridTrans.gameObject.AddComponent<BoxCollider2D>();
                boxCollider2D.size = new Vector2(111f, 537f);
                boxCollider2D.offset = Vector2.zero;
                if (json_RoomGrid.Layer() == "tn")
                {
                    this._gridTrans.gameObject.layer = LayerUtil.GetLayer(LayerKind.Obstacle);
                }
            }
            if (UnityExtensions.HasText(text))
            {
                GameObject gameObject = UnityExtensions.LoadAsset<GameObject>(text, "collect", false);
                GameObject gameObject2 = this._gridObj = UnityEngine.Object.Instantiate<GameObject>(gameObject);
                gameObject2.name = gameObject.name;
                gameObject2.transform.parent = this._gridTrans;
                gameObject2.transform.localPosition = Vector3.zero;
                tk2dSprite component = gameObject2.GetComponent<tk2dSprite>();
                if (component.GetSpriteIdByName(text2) != 0)
                {
                    component.SetSprite(text2);
                }
                // Flips when num is 0 or has both bit 4 and bit 2 set. For example, num = 6
                // qualifies, while num = 4 leaves FlipX unchanged.
                if (num == 0 || (num & 4) != 0 && (num & 2) != 0)
                {
                    component.FlipX = (UnityExtensions.ScaleVector(1, 5) == 0);
                }
            }
            // The cliff piece is a separate child at a fixed local offset and is not stored in any
            // field.
            if (UnityExtensions.HasText(json_RoomGrid._clif))
            {
                int num2 = 0;
                // num2 ends up 1 when num shares a bit with mask 6 or mask 3, and 0 otherwise. For
                // example, num = 2 gives 1 and num = 8 gives 0.
                if ((num & 6) != 0)
                {
                    num2 |= 1;
                }
                if ((num & 3) != 0)
                {
                    num2 |= 1;
                }
                var (text3, text4) = json_RoomGrid.RUrlMatClif(num2);
                GameObject original = UnityExtensions.LoadAsset<GameObject>(text3, "lv0", false);
                GameObject gameObject3 = UnityEngine.Object.Instantiate<GameObject>(original);
                gameObject3.name = original.name;
                gameObject3.transform.parent = this._gridTrans;
                gameObject3.transform.localPosition = new Vector3(1547f, 495f);
                tk2dSprite component2 = gameObject3.GetComponent<tk2dSprite>();
                // A sprite name with no id falls back to the pair from RUrlMatClifDef(5).
                if (component2.GetSpriteIdByName(text4) == 0)
                {
                    ValueTuple<string, string> tuple = json_RoomGrid.RUrlMatClifDef(5);
                    text3 = tuple.Item1;
                    text4 = tuple.Item2;
                }
                if (component2.GetSpriteIdByName(text4) != 0)
                {
                    component2.SetSprite(text4);
                }
                if (num2 == 0 || num2 == 0)
                {
                    component2.FlipX = (UnityExtensions.ScaleVector(1, 4) == 0);
                }
            }
            // Each corner piece is placed at one diagonal of the cell, (±num3, ±num3). A corner is
            // drawn only when its bit in ComputeLinkMaskB's result is clear and the two facing
            // bits tested with it are set.
            if (UnityExtensions.HasText(json_RoomGrid._corner))
            {
                float num3 = 271f;
                int num4 = ComputeLinkMaskB();
                // Corner at local (-num3, num3). It needs num4 bit 1 clear and num bits 1 and 8
                // set.
                if ((num4 & 1) == 0 && (num & 1) != 0 && (num & 8) != 0)
                {
                    ValueTuple<string, string> tuple2 = json_RoomGrid.RUrlMatCorner("0101");
                    string item = tuple2.Item1;
                    string item2 = tuple2.Item2;
                    GameObject original2 = UnityExtensions.LoadAsset<GameObject>(item, "_desc", false);
                    GameObject gameObject4 = UnityEngine.Object.Instantiate<GameObject>(original2);
                    gameObject4.name = original2.name;
                    gameObject4.transform.parent = this._gridTrans;
                    gameObject4.transform.localPosition = new Vector3(-num3, num3);
                    // Corner sprites are set without the GetSpriteIdByName check used for the
                    // ground and cliff pieces.
                    gameObject4.GetComponent<tk2dSprite>().SetSprite(item2);
                }
                // Corner at local (num3, num3). It needs num4 bit 1 clear and num bits 2 and 1
                // set.
                if ((num4 & 1) == 0 && (num & 2) != 0 && (num & 1) != 0)
                {
                    ValueTuple<string, string> tuple3 = json_RoomGrid.RUrlMatCorner2("Enemy");
                    string item3 = tuple3.Item1;
                    string item4 = tuple3.Item2;
                    GameObject original3 = UnityExtensions.LoadAsset<GameObject>(item3, "cardX", true);
                    GameObject gameObject5 = UnityEngine.Object.Instantiate<GameObject>(original3);
                    gameObject5.name = original3.name;
                    gameObject5.transform.parent = this._gridTrans;
                    gameObject5.transform.localPosition = new Vector3(num3, num3);
                    gameObject5.GetComponent<tk2dSprite>().SetSprite(item4);
                }
                // Corner at local (-num3, -num3). It needs num4 bit 4 clear and num bits 1 and 8
                // set.
                if ((num4 & 4) == 0 && (num & 1) != 0 && (num & 8) != 0)
                {
                    ValueTuple<string, string> tuple4 = json_RoomGrid.RUrlMatCorner3("?");
                    string item5 = tuple4.Item1;
                    string item6 = tuple4.Item2;
                    GameObject original4 = UnityExtensions.LoadAsset<GameObject>(item5, "hitCard", false);
                    GameObject gameObject6 = UnityEngine.Object.Instantiate<GameObject>(original4);
                    gameObject6.name = original4.name;
                    gameObject6.transform.parent = this._gridTrans;
                    gameObject6.transform.localPosition = new Vector3(-num3, -num3);
                    gameObject6.GetComponent<tk2dSprite>().SetSprite(item6);
                }
                // Corner at local (num3, -num3). It needs num4 bit 2 clear, num bit 4 set, and num
                // sharing a bit with mask 6.
                if ((num4 & 2) == 0 && (num & 4) != 0 && (num & 6) != 0)
                {
                    ValueTuple<string, string> tuple5 = json_RoomGrid.RUrlMatCorner4("{0}/{1}");
                    string item7 = tuple5.Item1;
                    string item8 = tuple5.Item2;
                    GameObject original5 = UnityExtensions.LoadAsset<GameObject>(item7, "wall", false);
                    GameObject gameObject7 = UnityEngine.Object.Instantiate<GameObject>(original5);
                    gameObject7.name = original5.name;
                    gameObject7.transform.parent = this._gridTrans;
                    gameObject7.transform.localPosition = new Vector3(num3, -num3);
                    gameObject7.GetComponent<tk2dSprite>().SetSprite(item8);
                }
            }
        }

    }
}
