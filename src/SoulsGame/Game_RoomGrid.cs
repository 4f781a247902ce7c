/*
 * Builds and holds one cell of a room grid: a GameObject named after its coordinates, a ground
 * layer taken from Cfg_Room and an optional misc layer on top. RebuildGrid and SetMisc each
 * destroy what they built before. They then look up the named config and instantiate prefabs under
 * the cell's transform. Sprites are chosen from bitmasks of which neighbouring cells, fetched
 * through GameFlow.CameraBounds.GetGridAt, hold the same config. Because those masks read the
 * neighbours' current state, a neighbour only counts once its own RebuildGrid or SetMisc has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
	[Serializable]
	public partial class Game_RoomGrid
	{
		/// <summary>
		/// Set in the constructor to the GameObject's name, which has the form "x_y".
		/// </summary>
		private string _tag;
		private Transform _gridTrans;
		/// <summary>
		/// Ground config, replaced by every RebuildGrid call; null when the requested name has no
		/// config.
		/// </summary>
		private Json_RoomGrid _grid;
		/// <summary>
		/// Misc config set by SetMisc; it can stay set while _miscObj is null (createObject false),
		/// which is why rMisc and GetMiscAlt check _miscObj first.
		/// </summary>
		private Json_RoomGrid _misc;
		private GameObject _gridObj;
		private GameObject _miscObj;
		public Vector2I GetGridPos()
		{
			return _gridPos;
		}
		public Json_RoomGrid GetGrid()
		{
			return _grid;
		}
		/// <summary>
		/// Returns false when the ground type, or the misc type if a misc config exists, has text
		/// and is not found in the matching list. Contains is a substring test on the list string,
		/// so "floor,abyss" allows "floor". With the default empty lists any type with text fails.
		/// </summary>
		public bool IsTypeAllowed(string gridTypes = "", string miscTypes = "")
		{
			string type = _grid.rType;
			bool flag_grid = UnityExtensions.HasText(type) && !gridTypes.Contains(type);
			if (flag_grid)
			{
				return false;
			}
			// Reads _misc directly, so a misc stored without an object is still checked here.
			if (_misc != null)
			{
				string type_misc = _misc.rType;
				bool flag_misc = UnityExtensions.HasText(type_misc) && !miscTypes.Contains(type_misc);
				if (flag_misc)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Gives the same result as rMisc.
		/// </summary>
		public Json_RoomGrid GetMiscAlt()
		{
			if (_miscObj == null)
				return null;
			return _misc;
		}
		/// <summary>
		/// Identical to GetMiscAlt.
		/// </summary>
		public Json_RoomGrid GetMiscAlt2()
		{
			if (_miscObj == null)
				return null;
			return _misc;
		}
		/// <summary>
		/// Same value as GetGridPos and rGridPos.
		/// </summary>
		public Vector2I GetGridPos2()
		{
			return _gridPos;
		}
		public Vector2I GetGridPos3()
		{
			return _gridPos;
		}

        /// <summary>
        /// Stays (-1,-1) only until the constructor writes the real coordinates.
        /// </summary>
        private Vector2I _gridPos = new Vector2I(-1,-1);
        /// <summary>
        /// Cliff and corner objects added by RebuildGrid; its next call destroys and clears them.
        /// The ground object is tracked separately in _gridObj.
        /// </summary>
        private readonly List<GameObject> _gridParts = new List<GameObject>();

        /// <summary>
        /// Creates the cell's GameObject under the current room root at tempPos; cell (3, 5) is
        /// named "3_5". GameFlow.CameraBounds must already be set, and no ground or misc is built
        /// until RebuildGrid or SetMisc is called.
        /// </summary>
        public Game_RoomGrid(int x,int y,Vector3 tempPos)
        {
            GameObject go = new GameObject(string.Format("{0}_{1}",x,y));
            _tag = go.name;
            _gridPos.x = x;
            _gridPos.y = y;
            _gridTrans = go.transform;
            _gridTrans.parent = GameFlow.CameraBounds.rRoot;
            _gridTrans.position = tempPos;
        }

        /// <summary>
        /// True when any of the four orthogonal neighbours has a misc of type "wall", checking up,
        /// right, down, left and stopping at the first match. rMisc is null without a misc object,
        /// so a config stored with createObject false is not seen.
        /// </summary>
        public bool bWall()
        {
            Game_Room room = GameFlow.CameraBounds;
            Game_RoomGrid up = room.GetGridAt(_gridPos.x,_gridPos.y + 1);
            if(up != null && up.rMisc != null)
            {
                if(up.rMisc.rType == "wall")
                    return true;
            }
            Game_RoomGrid right = room.GetGridAt(_gridPos.x + 1,_gridPos.y);
            if(right != null && right.rMisc != null)
            {
                if(right.rMisc.rType == "wall")
                    return true;
            }
            Game_RoomGrid down = room.GetGridAt(_gridPos.x,_gridPos.y - 1);
            if(down != null && down.rMisc != null)
            {
                if(down.rMisc.rType == "wall")
                    return true;
            }
            Game_RoomGrid left = room.GetGridAt(_gridPos.x - 1,_gridPos.y);
            if(left != null && left.rMisc != null)
            {
                if(left.rMisc.rType == "wall")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Whether a block that can't be crushed may stand here: none of the four orthogonal
        /// neighbours may already hold a "block" misc, so placed blocks never join into a line
        /// that closes a passage. Missing cells and cells without misc don't count.
        /// </summary>
        public bool IsCrushable()
        {
            Game_Room room = GameFlow.CameraBounds;
            Game_RoomGrid[] sides =
            {
                room.GetGridAt(_gridPos.x, _gridPos.y + 1),
                room.GetGridAt(_gridPos.x + 1, _gridPos.y),
                room.GetGridAt(_gridPos.x, _gridPos.y - 1),
                room.GetGridAt(_gridPos.x - 1, _gridPos.y),
            };
            // rMisc requires the neighbour's misc object to exist, so a block config stored
            // without an object does not count.
            foreach (Game_RoomGrid side in sides)
            {
                if (side != null && side.rMisc != null && side.rMisc.rType == "block")
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the ground layer from the config named _nm. With _add false the old objects are
        /// removed and _grid takes the new config, but nothing is built. Otherwise a neighbour mask
        /// picks the ground sprite, then cliff and corner pieces are added when the config names
        /// them.
        /// </summary>
        public void RebuildGrid(string _nm, bool _add = true)
        {
            // Clears the previous build so a rebuild doesn't stack objects: the ground object,
            // the cliff and corner pieces and the cell's collider.
            if (_gridObj != null)
            {
                ObjectUtil.SafeDestroy(_gridObj);
                _gridObj = null;
                _grid = null;
            }
            foreach (var part in _gridParts)
                ObjectUtil.SafeDestroy(part);
            _gridParts.Clear();
            var oldCollider = _gridTrans.GetComponent<BoxCollider2D>();
            if (oldCollider != null)
                UnityEngine.Object.Destroy(oldCollider);

            // Assigned before the _add check, so neighbours' masks and IsTypeAllowed see the new
            // config even when no objects are built.
            var grid = Cfg_Room.Inst.GetRoomGrid(_nm);
            _grid = grid;
            if (!_add || grid == null)
            {
                return;
            }

            // Bits are 1 up, 2 right, 4 down and 8 left, set for neighbours holding the same
            // ground config.
            var dir = ComputeGridFlags();
            var (sceneNm, sprNm) = grid.GetGroundByMask(dir);
            // A ground with no prefab name, or any abyss ground, gets an 80 by 80 box collider on
            // the cell object itself.
            var noCollide = UnityExtensions.IsEmpty(sceneNm);
            if (grid != null && grid.rType == "abyss")
            {
                noCollide = true;
            }

            if (noCollide)
            {
                var boxCollider = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                boxCollider.size = new Vector2(80f, 80f);
                boxCollider.offset = Vector2.zero;
                if (grid.rType == "abyss")
                {
                    // The layer is set on the collider's GameObject, which is the cell object, so
                    // the whole cell moves to the abyss layer.
                    boxCollider.gameObject.layer = LayerUtil.ToLayerIndex(LayerKind.abyss);
                }
            }

            if (UnityExtensions.HasText(sceneNm))
            {
                var gridPrefab = UnityExtensions.LoadResource<GameObject>(sceneNm, "pfb/gridMisc/", false);
                _gridObj = GameObject.Instantiate(gridPrefab);
                _gridObj.name = gridPrefab.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;
                var spr = _gridObj.GetComponent<tk2dSprite>();
                // A sprite id of 0 is treated as not found, which leaves the prefab's own sprite
                // in place.
                if (spr.GetSpriteIdByName(sprNm) != 0)
                {
                    spr.SetSprite(sprNm);
                }

                // Flip candidates are cells with no matching neighbour (dir 0) or with both right
                // and left matching, such as dir 10 or 15. They are flipped when ScaleVector(0, 2)
                // returns 1.
                if (dir == 0 || ((dir & 1 << 1) != 0 && (dir & 1 << 3) != 0))
                {
                    spr.FlipX = UnityExtensions.ScaleVector(0, 2) == 1;
                }
            }

            if (UnityExtensions.HasText(grid._clif))
            {
                // Folds the horizontal neighbours into two bits: a matching right neighbour (dir
                // bit 2) sets 1 and a matching left one (dir bit 8) sets 2, so dir 10 or 15 gives
                // type 3.
                var type = 0;
                if ((dir & 1 << 1) != 0)
                {
                    type |= 1 << 0;
                }

                if ((dir & 1 << 3) != 0)
                {
                    type |= 1 << 1;
                }

                var (clifNm, clifSprNm) = grid.GetClif(type);
                var clifPrefab = UnityExtensions.LoadResource<GameObject>(clifNm, "pfb/gridMisc/", false);
                var clif = GameObject.Instantiate(clifPrefab);
                clif.name = clifPrefab.name;
                _gridParts.Add(clif);
                clif.transform.parent = _gridTrans;
                // The cliff sits 80 units below the cell centre.
                clif.transform.localPosition = new Vector3(0, -80f);
                var spr = clif.GetComponent<tk2dSprite>();
                // When the chosen sprite is missing, the name comes from GetClif(3) instead. The
                // prefab already instantiated is kept; only the sprite name is replaced.
                if (spr.GetSpriteIdByName(clifSprNm) == 0)
                {
                    (clifNm, clifSprNm) = grid.GetClif(3);
                }

                if (spr.GetSpriteIdByName(clifSprNm) != 0)
                {
                    spr.SetSprite(clifSprNm);
                }

                // Uses the same flip rule as the ground, applied to cliff type 0 or 3.
                if (type == 0 || type == (1 << 0 | 1 << 1))
                {
                    spr.FlipX = UnityExtensions.ScaleVector(0, 2) == 1;
                }
            }

            if (UnityExtensions.HasText(grid._corner))
            {
                // Corner pieces sit 20 units from the cell centre along each diagonal.
                var grad = 20f;
                var cornerType = GetDiagonalMask();
                // Top-left piece is placed when the up and left neighbours match but the up-left
                // diagonal does not. For example, dir 9 with a diagonal mask of 0 places it at
                // (-20, 20).
                if ((cornerType & 1 << 0) == 0 && (dir & 1) != 0 && (dir & 1 << 3) != 0)
                {
                    var (name, item) = grid.GetCorner("tl");
                    var cornerPref = UnityExtensions.LoadResource<GameObject>(name, "pfb/gridMisc/", false);
                    var corner = GameObject.Instantiate(cornerPref);
                    corner.name = cornerPref.name;
                    _gridParts.Add(corner);
                    corner.transform.parent = _gridTrans;
                    corner.transform.localPosition = new Vector3(-grad, grad);
                    corner.GetComponent<tk2dSprite>().SetSprite(item);
                }

                // Top-right piece is placed when up and right match but the up-right diagonal does
                // not.
                if ((cornerType & 1 << 1) == 0 && (dir & 1) != 0 && (dir & 1 << 1) != 0)
                {
                    var (name, item) = grid.GetCorner("tr");
                    var cornerPref = UnityExtensions.LoadResource<GameObject>(name, "pfb/gridMisc/", false);
                    var corner = GameObject.Instantiate(cornerPref);
                    corner.name = cornerPref.name;
                    _gridParts.Add(corner);
                    corner.transform.parent = _gridTrans;
                    corner.transform.localPosition = new Vector3(grad, grad);
                    corner.GetComponent<tk2dSprite>().SetSprite(item);
                }

                // Bottom-left piece is placed when down and left match but the down-left diagonal
                // does not.
                if ((cornerType & 1 << 2) == 0 && (dir & 1 << 2) != 0 && (dir & 1 << 3) != 0)
                {
                    var (name, item) = grid.GetCorner("bl");
                    var cornerPref = UnityExtensions.LoadResource<GameObject>(name, "pfb/gridMisc/", false);
                    var corner = GameObject.Instantiate(cornerPref);
                    corner.name = cornerPref.name;
                    _gridParts.Add(corner);
                    corner.transform.parent = _gridTrans;
                    corner.transform.localPosition = new Vector3(-grad, -grad);
                    corner.GetComponent<tk2dSprite>().SetSprite(item);
                }

                // Bottom-right piece is placed when down and right match but the down-right
                // diagonal does not.
                if ((cornerType & 1 << 3) == 0 && (dir & 1 << 2) != 0 && (dir & 1 << 1) != 0)
                {
                    var (name, item) = grid.GetCorner("br");
                    var cornerPref = UnityExtensions.LoadResource<GameObject>(name, "pfb/gridMisc/", false);
                    var corner = GameObject.Instantiate(cornerPref);
                    corner.name = cornerPref.name;
                    _gridParts.Add(corner);
                    corner.transform.parent = _gridTrans;
                    corner.transform.localPosition = new Vector3(grad, -grad);
                    corner.GetComponent<tk2dSprite>().SetSprite(item);
                }
            }
        }

        /// <summary>
        /// Ors one bit per orthogonal neighbour whose rGrid equals this cell's; cells GetGridAt
        /// doesn't return add nothing. If the up and left neighbours match, the result is 1 | 8 =
        /// 9.
        /// </summary>
        private int ComputeGridFlags()
        {
            var room = GameFlow.CameraBounds;
            var type = 0;
            var grid1 = room.GetGridAt(_gridPos.x, _gridPos.y + 1); //up
            var grid2 = room.GetGridAt(_gridPos.x + 1, _gridPos.y); //right
            var grid3 = room.GetGridAt(_gridPos.x, _gridPos.y - 1); //bottom
            var grid4 = room.GetGridAt(_gridPos.x - 1, _gridPos.y); //left
            if (grid1 != null && grid1.rGrid == rGrid)
            {
                type |= 1;
            }

            if (grid2 != null && grid2.rGrid == rGrid)
            {
                type |= 2;
            }

            if (grid3 != null && grid3.rGrid == rGrid)
            {
                type |= 4;
            }

            if (grid4 != null && grid4.rGrid == rGrid)
            {
                type |= 8;
            }

            return type;
        }

        /// <summary>最低显示级别背景, 地面或者洞穴洞口等. 传入空字符为清除.</summary>
        /// <param name="_misc">背景编号.</param>
        public void SetMisc(string _misc, bool createObject = true)
        {
            // Removal happens before the lookup, so a name with no config leaves the cell without
            // a misc object.
            if (_miscObj != null)
            {
                ObjectUtil.SafeDestroy(_miscObj);

                _miscObj = null;
                this._misc = null;
            }

            Json_RoomGrid tData = Cfg_Room.Inst.GetRoomGrid(_misc);
            if (tData == null) { return; }

            // A "Trail" misc takes its prefab from RandomElement over the weighted list parsed out
            // of _ground, loaded from "_UvOff". Every other type picks its ground entry from the
            // horizontal mask.
            if (tData.rType == "Trail")
            {
                this._misc = tData;
                // With createObject false the config is stored, but rMisc stays null because no
                // object exists.
                if (!createObject) { return; }

                var prefab = UnityExtensions.LoadResource<GameObject>(UnityExtensions.RandomElement(UnityExtensions.ParseWeighted(tData._ground, unchecked((char)(-3))), default(System.ValueTuple<string, int>)).Item1, "_UvOff", true);
                if (prefab == null) { return; }

                _miscObj = GameObject.Instantiate(prefab);
                _miscObj.name = prefab.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;

                // Flips the whole object by negating its x scale, whereas the non-trail branch
                // flips the sprite.
                if (UnityExtensions.ScaleVector(0, 2) == 1)
                {
                    Vector3 scale = _miscObj.transform.localScale;
                    scale.x = -scale.x;
                    _miscObj.transform.localScale = scale;
                }

                // _scaleRotOff indices read here are 0 and 1 for the scale bounds, 8 for rotation,
                // and 3 and 6 for the x and y offsets.
                if (UnityExtensions.HasItems(tData._scaleRotOff))
                {
                    // Index 0 is the lower and index 1 the upper bound; scaling applies only when
                    // max exceeds min.
                    float tScaleMin = UnityExtensions.ReadOr(tData._scaleRotOff, 0, 1f);  // 0 = [纵缩放最小值,横缩放最小值]
                    float tScaleMax = UnityExtensions.ReadOr(tData._scaleRotOff, 1, 1.125f);
                    if (tScaleMax > tScaleMin)
                        _miscObj.transform.localScale *= UnityExtensions.ScaleVector(tScaleMin, tScaleMax);

                    float tRotMax = UnityExtensions.ReadOr(tData._scaleRotOff, 8, 0f);   // 8 = 斜向旋转
                    if (tRotMax > 0)
                        _miscObj.transform.localEulerAngles = new Vector3(0, 0, UnityExtensions.ScaleVector(tRotMax));

                    float tRandX = UnityExtensions.ReadOr(tData._scaleRotOff, 3, 0f);    // 3 = x偏移
                    float tRandY = UnityExtensions.ReadOr(tData._scaleRotOff, 6, 0f);    // 6 = y偏移
                    if (tRandX > 0 || tRandY > 0)
                    {
                        // The offsets are added to the cell's world position and passed through
                        // CardDraw.ToPosition, overriding the zero local position set above.
                        Vector3 newPos = _gridTrans.position + new Vector3(UnityExtensions.ScaleVector(tRandX), UnityExtensions.ScaleVector(tRandY));
                        _miscObj.transform.position = CardDraw.ToPosition(newPos);
                    }
                }
            }
            else
            {
                this._misc = tData;
                if (!createObject) { return; }

                // Result ranges 0 to 3: 2 for a matching left misc and 1 for a matching right one.
                int tIndex = ComputeHorizontalMask();
                var tPrefabAndIcon = tData.GetGround(tIndex);
                var prefab = UnityExtensions.LoadResource<GameObject>(tPrefabAndIcon.Item1, "any", true);
                if (prefab == null) { return; }

                _miscObj = GameObject.Instantiate(prefab);
                _miscObj.name = prefab.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;

                var sprite = _miscObj.GetComponent<tk2dSprite>();
                // A missing sprite falls back to the sprite name of GetGround(7).
                if (sprite.GetSpriteIdByName(tPrefabAndIcon.Item2) == 0)
                {
                    var tUnit = tData.GetGround(7);
                    sprite.SetSprite(tUnit.Item2);
                }
                else
                {
                    sprite.SetSprite(tPrefabAndIcon.Item2);
                }

                // Index 0, with no matching horizontal neighbour, flips the sprite when
                // ScaleVector(0, 2) returns 1.
                if (tIndex == 0 || tIndex == 4)
                {
                    sprite.FlipX = UnityExtensions.ScaleVector(0, 2) == 1;
                }

                // Here index 2 is the rotation. The scale, with fallbacks -1 and 1, multiplies the
                // tk2d sprite's scale rather than the transform.
                if (UnityExtensions.HasItems(tData._scaleRotOff))
                {
                    float tRotMax = UnityExtensions.ReadOr(tData._scaleRotOff, 2, 0f);   // 2 = 垂直旋转
                    if (tRotMax > 0)
                        _miscObj.transform.localEulerAngles = new Vector3(0, 0, UnityExtensions.ScaleVector(tRotMax));

                    // 0, 1 = [缩放min,缩放max]
                    float tScaleMin = UnityExtensions.ReadOr(tData._scaleRotOff, 0, -1f);
                    float tScaleMax = UnityExtensions.ReadOr(tData._scaleRotOff, 1, 1f);
                    if (tScaleMax > tScaleMin)
                        sprite.scale *= UnityExtensions.ScaleVector(tScaleMin, tScaleMax);
                }
            }

            // Only a misc whose type is the empty string gets a 17 by 17 collider. Reaching this
            // line means _miscObj was created, since every path that builds no object returns
            // earlier.
            if (this._misc.rType == "")
            {
                var collider = _miscObj.AddComponent<BoxCollider2D>();
                collider.size = new Vector2(17, 17);
                collider.offset = Vector2.zero;
            }
        }

        /// <summary>
        /// A matching left neighbour adds 2 and a matching right one 1, so both give 3.
        /// </summary>
        int ComputeHorizontalMask() {
          var room = GameFlow.CameraBounds;

          int idx = 0;

          // Neighbours that GetGridAt doesn't return add nothing to the mask.
          var xm = room.GetGridAt(_gridPos.x - 1, _gridPos.y);
          var xp = room.GetGridAt(_gridPos.x + 1, _gridPos.y);
          if (xm != null && xm.GetMiscAlt() == GetMiscAlt())
          { idx |= 2; }
          if (xp != null && xp.rMisc == rMisc)
          { idx |= 1; }

          return idx;
        }

        /// <summary>
        /// Ground config from the last RebuildGrid, set even when nothing was built.
        /// </summary>
        public Json_RoomGrid rGrid
        {
            //grid obj
            get
            {
                return _grid;
            }
        }

		/// <summary>
		/// Null whenever no misc object exists, even if SetMisc stored a config with createObject
		/// false.
		/// </summary>
		public Json_RoomGrid rMisc {
			get {
				if (this._miscObj == null) {
					return null;
				}
				return this._misc;
			}
		}

        public Transform rGridTrans
        {
            get => _gridTrans;
        }

        public Vector2I rGridPos
        {
            get
            {
                return _gridPos;
            }
        }

        /// <summary>
        /// Bitmask of diagonal neighbours holding the same ground config. RebuildGrid places a
        /// corner piece only where the matching diagonal bit is clear.
        /// </summary>
        int GetDiagonalMask()
        {
            Game_Room r = GameFlow.CameraBounds;
            int i = 0;
            
            Game_RoomGrid lt = r.GetGridAt(_gridPos.x - 1, _gridPos.y + 1); // 左上格位置
            Game_RoomGrid rt = r.GetGridAt(_gridPos.x + 1, _gridPos.y + 1); // 右上格位置
            Game_RoomGrid lb = r.GetGridAt(_gridPos.x - 1, _gridPos.y - 1); // 左下格位置
            Game_RoomGrid rb = r.GetGridAt(_gridPos.x + 1, _gridPos.y - 1); // 右下格位置
            
            // 朝向bit:1=上左，2=上右，4=下左，8=下右
            if (lt is not null && lt.rGrid == rGrid) i |= 1; // 左上一样
            if (rt is not null && rt.rGrid == rGrid) i |= 2; // 右上一样
            if (lb is not null && lb.rGrid == rGrid) i |= 4; // 左下一样
            if (rb is not null && rb.rGrid == rGrid) i |= 8; // 右下一样
            // For example, matching up-left and down-right neighbours give 1 | 8 = 9.
            return i;
        }
	}
}
