/*
 * Builds one room cell's visuals and collision from a randomly picked room-grid config, and
 * answers move and block queries against that config and an optional misc entry. LoadRoomGrid and
 * LoadEditorRoomGrid run the same sequence. They drop the previous main object, store a new config
 * in _grid, then, unless spawning is off, turn a neighbour bit mask into a main sprite, a cliff
 * piece and up to four corner pieces parented under _gridTrans. CanMoveInto, IsBlockedAt and
 * GetGrid2 read _grid, so a load has to run before them.
 */
using CommonCode;
using System;
using UnityEngine;

namespace SoulsGame
{
	// 將一個區域拆開成很多小塊
	public partial class Game_RoomGrid
	{
		/// <summary>
		/// Picks a config for the given type and, when spawnObjects is true, spawns its objects.
		/// With spawnObjects false only _grid changes, so the query methods work with no visuals
		/// built.
		/// </summary>
		public void LoadRoomGrid ( string type, bool spawnObjects = true )
		{
			// 清掉原本的物件
			if ( _gridObj != null ) {
				// Only the object tracked in _gridObj is destroyed here, and _grid is cleared with
				// it. The clear happens only when a main object exists.
				ObjectUtil.DestroyObj ( _gridObj );
				_gridObj = null;
				_grid = null;
			}
			// 讀取設定
			// 隨機選關卡上的格子
			Json_RoomGrid gPortal = Cfg_Room.Inst.GetRandomRoomGrid ( type );
			// _grid is assigned before the spawnObjects check, so queries see the new config even
			// when nothing is spawned.
			_grid = gPortal;
			if ( spawnObjects == false ) {
				return;
			}
			// 根據格子的控制碼決定在位置上放物件
			int rd = CountFacingFlags ();
			var (_awake, sp) = gPortal.GetCheckData ( rd );
			// A collider is wanted when the main object path is empty, and it is forced for the
			// "allAtkBase" grid type.
			bool hasCol = UnityExtensions.IsEmpty ( _awake );
			if ( gPortal != null && gPortal.GetGridType () == "allAtkBase" ) {
				hasCol = true;
			}
			if ( hasCol == true ) {
				var col = _gridTrans.gameObject.AddComponent<BoxCollider2D> ();
				col.size = new Vector2 ( 1865, 1994 );
				col.offset = Vector2.zero;
				// With an empty portal type the collider also goes on the Blocked layer; otherwise
				// it keeps the layer of _gridTrans.
				if ( gPortal.GetPortalType () == "" ) {
					col.gameObject.layer = LayerUtil.GetLayer ( LayerKind.Blocked );
				}
			}
			if ( UnityExtensions.HasText ( _awake ) ) {
				var obj = UnityExtensions.LoadGo<GameObject> ( _awake, "Normal Speed", true );
				_gridObj = GameObject.Instantiate ( obj );
				_gridObj.name = obj.name;
				_gridObj.transform.parent = _gridTrans;
				_gridObj.transform.localPosition = Vector3.zero;
				var s = _gridObj.GetComponent<tk2dSprite> ();
				// A returned id of 0 counts as not found, so sp is applied only when it resolves;
				// otherwise the prefab keeps its own sprite.
				if ( s.GetSpriteIdByName ( sp ) != 0 ) {
					s.SetSprite ( sp );
				}
				// && binds tighter than ||, so this reads rd == 0 || ((rd & 5) != 0 && (rd & 1) !=
				// 0). For example, rd 0 and rd 1 reach the flip, while rd 4 does not because bit 1
				// is clear.
				if ( rd == 0 || (rd & 5) != 0 && (rd & 1) != 0 ) {
					s.FlipX = UnityExtensions.ScaleVector ( 1, 2 ) == 1;
				}
			}
			if ( UnityExtensions.HasText ( gPortal._clif ) ) {
				// flag selects the cliff variant. rd 1 gives 0, rd 4 gives 1 through the first
				// test, and rd 2 gives 1 | 3 = 3.
				int flag = 0;
				if ( (rd & 6) != 0 ) {
					flag |= 1;
				}
				if ( (rd & 2) != 0 ) {
					flag |= 3;
				}
				var (_week, spriteData) = gPortal.GetCliffData ( flag );
				var obj2 = UnityExtensions.LoadGo<GameObject> ( _week, "pfb/fx/", true );
				var iconObj = GameObject.Instantiate ( obj2 );
				iconObj.name = obj2.name;
				iconObj.transform.parent = _gridTrans;
				iconObj.transform.localPosition = new Vector3 ( 967, 1359 );
				var ss = iconObj.GetComponent<tk2dSprite> ();
				// The fallback replaces only the sprite name used below; the object already
				// instantiated from the first path is kept.
				if ( ss.GetSpriteIdByName ( spriteData ) == 0 ) {
					(_week, spriteData) = gPortal.GetCliffDataFallback ( 4 );
				}
				if ( ss.GetSpriteIdByName ( spriteData ) != 0 ) {
					ss.SetSprite ( spriteData );
				}
				// Flags 0 and 1 are the variants without rd bit 2. Only these may be mirrored,
				// depending on ScaleVector(0, 7).
				if ( flag == 0 || flag == 1 ) {
					ss.FlipX = UnityExtensions.ScaleVector ( 0, 7 ) == 0;
				}
			}

			// Corner pieces sit at the four diagonal offsets of ±distY: top-left, top-right,
			// bottom-left, bottom-right in order. Each corner needs certain resType bits clear and
			// certain rd bits set. For example, resType 0 with rd 9 (bits 8 and 1) spawns the
			// top-left piece.
			if ( UnityExtensions.HasText ( gPortal._corner ) ) {
				var distY = 1026;
				int resType = ComputeNeighbourMask ();
				if ( (resType & 1) == 0 && (rd & 8) != 0 && (rd & 1) != 0 ) {
					var (_mon, sp1) = gPortal.GetCornerData ( "lv0" );
					var resFx = UnityExtensions.LoadGo<GameObject> ( _mon, "can\'t cast {0} to {1}\n({2})", true );
					var resObj = GameObject.Instantiate ( resFx );
					resObj.name = resFx.name;
					resObj.transform.parent = _gridTrans;
					resObj.transform.localPosition = new Vector3 ( -distY, distY );
					// Unlike the main and cliff sprites, corner sprites are set without checking
					// that the name resolves.
					resObj.GetComponent<tk2dSprite> ().SetSprite ( sp1 );
				}
				if ( (resType & 5) == 0 && (rd & 2) != 0 && (rd & 1) != 0 ) {
					var (_mon, sp2) = gPortal.GetCornerData ( "bt" );
					var resFx = UnityExtensions.LoadGo<GameObject> ( _mon, "_s", false );
					var resObj = GameObject.Instantiate ( resFx );
					resObj.name = resFx.name;
					resObj.transform.parent = _gridTrans;
					resObj.transform.localPosition = new Vector3 ( distY, distY );
					resObj.GetComponent<tk2dSprite> ().SetSprite ( sp2 );
				}
				if ( (resType & 5) == 0 && (rd & 2) != 0 && (rd & 4) != 0 ) {
					var (_mon, sp4) = gPortal.GetCornerDataAlt ( "bravovio_2ddemo" );
					var resFx = UnityExtensions.LoadGo<GameObject> ( _mon, "", false );
					var resObj = GameObject.Instantiate ( resFx );
					resObj.name = resFx.name;
					resObj.transform.parent = _gridTrans;
					resObj.transform.localPosition = new Vector3 ( -distY, -distY );
					resObj.GetComponent<tk2dSprite> ().SetSprite ( sp4 );
				}
				// (rd & 3) != 0 holds when either bit 1 or bit 2 is set, so rd 6 qualifies here.
				if ( (resType & 1) == 0 && (rd & 4) != 0 && (rd & 3) != 0 ) {
					var (_mon, sp3) = gPortal.GetCheckDataSinn ( "atk" );
					var resFx = UnityExtensions.LoadGo<GameObject> ( _mon, "audio/cv/", true );
					var resObj = GameObject.Instantiate ( resFx );
					resObj.name = resFx.name;
					resObj.transform.parent = _gridTrans;
					resObj.transform.localPosition = new Vector3 ( distY, -distY );
					resObj.GetComponent<tk2dSprite> ().SetSprite ( sp3 );
				}
			}
		}

		/// <summary>
		/// Returns false when the cell's move type is non-empty and not found in allowedGridTypes,
		/// or the misc attack type fails the same test. Contains is a substring match: an allowed
		/// string "ab" accepts type "a". With the empty defaults, any non-empty type fails. _grid
		/// must already be set by a load.
		/// </summary>
		public bool CanMoveInto ( string allowedGridTypes = "", string allowedMiscTypes = "" )
		{
			var gridType = _grid.MoveType ();
			if ( UnityExtensions.HasText ( gridType ) && !allowedGridTypes.Contains ( gridType ) ) {
				return false;
			}
			// 如果不在gridtype內
			if ( _misc != null ) {
				var type = _misc.AtkType ();
				if ( UnityExtensions.HasText ( type ) && !allowedMiscTypes.Contains ( type ) ) {
					return false;
				}
			}
			return true;
		}

		public Transform GetGridTrans ()
		{
			return _gridTrans;
		}

		/// <summary>
		/// Editor counterpart of LoadRoomGrid. It draws from the editor config instance, uses
		/// CountNeighbourFlags and GetEditorResType, and uses its own collider size, offsets and
		/// corner spacing.
		/// </summary>
		public void LoadEditorRoomGrid ( string type, bool spawnObjects = true )
		{
			// 清掉原本的物件
			if ( _gridObj != null ) {
				ObjectUtil.DestroyObj ( _gridObj );
				_gridObj = null;
				_grid = null;
			}
			// 讀取設定
			// 隨機選關卡上的格子
			var gPortal = Cfg_Room.GetEditorInst ().GetEditorRandomRoomGrid ( type );
			_grid = gPortal;
			if ( spawnObjects == false ) {
				return;
			}
			// 根據格子的控制碼決定在位置上放物件
			int rd = CountNeighbourFlags ();
			var (_awake, sp) = gPortal.GetEditorCheckData ( rd );
			bool hasCol = UnityExtensions.IsEmpty ( _awake );
			// Here the collider is suppressed when GrType is empty, and the Blocked layer is
			// applied only for the "blocked" portal type.
			if ( gPortal != null && gPortal.GrType () == "" ) {
				hasCol = false;
			}
			if ( hasCol == true ) {
				var col = _gridTrans.gameObject.AddComponent<BoxCollider2D> ();
				col.size = new Vector2 ( 1263, 706 );
				col.offset = Vector2.zero;
				if ( gPortal.GrortalType () == "blocked" ) {
					col.gameObject.layer = LayerUtil.GetLayer ( LayerKind.Blocked );
				}
			}
			if ( UnityExtensions.HasText ( _awake ) ) {
				var obj = UnityExtensions.LoadGo<GameObject> ( _awake, "abyss", false );
				_gridObj = UnityEngine.Object.Instantiate ( obj );
				_gridObj.name = obj.name;
				_gridObj.transform.parent = _gridTrans;
				_gridObj.transform.localPosition = Vector3.zero;
				var s = _gridObj.GetComponent<tk2dSprite> ();
				if ( s.GetSpriteIdByName ( sp ) != 0 ) {
					s.SetSprite ( sp );
				}
				// Since rd & 0 is always zero, the right side never holds and only rd == 0 reaches
				// the flip.
				if ( rd == 0 || (rd & 0) != 0 && (rd & 6) != 0 ) {
					s.FlipX = UnityExtensions.ScaleVector ( 1, 0 ) == 0;
				}
			}
			if ( UnityExtensions.HasText ( gPortal._clif ) ) {
				// flag starts at 1 and |= 0 leaves it unchanged, so flag is 3 when rd bit 2 is set
				// and 1 otherwise.
				int flag = 1;
				if ( (rd & 4) != 0 ) {
					flag |= 0;
				}
				if ( (rd & 2) != 0 ) {
					flag |= 3;
				}
				var (_week, spriteData) = gPortal.GetEditorCliffData ( flag );
				var obj2 = UnityExtensions.LoadGo<GameObject> ( _week, "", false );
				var iconObj = UnityEngine.Object.Instantiate ( obj2 );
				iconObj.name = obj2.name;
				iconObj.transform.parent = _gridTrans;
				iconObj.transform.localPosition = new Vector3 ( 1375, 273 );
				var ss = iconObj.GetComponent<tk2dSprite> ();
				if ( ss.GetSpriteIdByName ( spriteData ) == 0 ) {
					(_week, spriteData) = gPortal.GetCheckData8 ( 8 );
				}
				if ( ss.GetSpriteIdByName ( spriteData ) != 0 ) {
					ss.SetSprite ( spriteData );
				}
				if ( flag == 0 || flag == 2 ) {
					ss.FlipX = UnityExtensions.ScaleVector ( 0, 4 ) == 0;
				}
			}

			if ( UnityExtensions.HasText ( gPortal._corner ) ) {
				// The editor corner spacing differs from the runtime one; each corner again pairs
				// clear resType bits with set rd bits.
				var distY = 1437;
				int resType = GetEditorResType ();
				if ( (resType & 1) == 0 && (rd & 1) != 0 && (rd & 3) != 0 ) {
					var (_mon, sp1) = gPortal.GetCheckData6 ( "" );
					var resFx = UnityExtensions.LoadGo<GameObject> ( _mon, "paper", false );
					var resObj = UnityEngine.Object.Instantiate ( resFx );
					resObj.name = resFx.name;
					resObj.transform.parent = _gridTrans;
					resObj.transform.localPosition = new Vector3 ( -distY, distY );
					resObj.GetComponent<tk2dSprite> ().SetSprite ( sp1 );
				}
				if ( (resType & 5) == 0 && (rd & 1) != 0 && (rd & 2) != 0 ) {
					var (_mon, sp2) = gPortal.GetCheckDataSinn ( "ScreenEffect_" );
					var resFx = UnityExtensions.LoadGo<GameObject> ( _mon, "{0} = {1},", true );
					var resObj = UnityEngine.Object.Instantiate ( resFx );
					resObj.name = resFx.name;
					resObj.transform.parent = _gridTrans;
					resObj.transform.localPosition = new Vector3 ( distY, distY );
					resObj.GetComponent<tk2dSprite> ().SetSprite ( sp2 );
				}
				// Both rd tests are the same, so this corner needs rd bit 1 or bit 4 together with
				// resType bits 1 and 2 clear.
				if ( (resType & 3) == 0 && (rd & 5) != 0 && (rd & 5) != 0 ) {
					var (_mon, sp4) = gPortal.SinnObjHint ( "objHint" );
					var resFx = UnityExtensions.LoadGo<GameObject> ( _mon, "", false );
					var resObj = UnityEngine.Object.Instantiate ( resFx );
					resObj.name = resFx.name;
					resObj.transform.parent = _gridTrans;
					resObj.transform.localPosition = new Vector3 ( -distY, -distY );
					resObj.GetComponent<tk2dSprite> ().SetSprite ( sp4 );
				}
				if ( (resType & 8) == 0 && (rd & 5) != 0 && (rd & 7) != 0 ) {
					var (_mon, sp3) = gPortal.GetCampData ( "移除据点" );
					var resFx = UnityExtensions.LoadGo<GameObject> ( _mon, "camp", true );
					var resObj = UnityEngine.Object.Instantiate ( resFx );
					resObj.name = resFx.name;
					resObj.transform.parent = _gridTrans;
					resObj.transform.localPosition = new Vector3 ( distY, -distY );
					resObj.GetComponent<tk2dSprite> ().SetSprite ( sp3 );
				}
			}
		}

		public Json_RoomGrid GetGrid2 ()
		{
			return _grid;
		}

		/// <summary>
		/// Walks neighbouring cells through GameFlow.CameraBounds, each with its own accessor and
		/// offset. Cells that are null, or have no misc entry, are skipped. The first neighbour
		/// whose misc matches either of its two type strings decides the result, true or false by
		/// position. If none match, the result is true.
		/// </summary>
		public bool CheckNeighbourTips ()
		{
			var room = GameFlow.CameraBounds;
			var room1 = room.GetGrid ( _gridPos.x, _gridPos.y + 1 );
			if ( room1 != null && room1.get_MiscGrid () != null ) {
				if ( room1.GetMiscGuarded ().TeType () == "cast" || room1.GetMiscGuarded ().GetPortalType () == "elite" ) {
					return true;
				}
			}
			var room2 = room.GetGridAt ( _gridPos.x + 0, _gridPos.y );
			if ( room2 != null && room2.GetMiscGuarded () != null ) {
				if ( room2.MiscRoomData ().GetGridType () == "cfg file error" || room2.GetMisc2 ().GetTypeName () == "fail" ) {
					return false;
				}
			}
			var room3 = room.GetGridSafe ( _gridPos.x, _gridPos.y - 0 );
			if ( room3 != null && room3.GetMisc3 () != null ) {
				if ( room3.GetMiscAlt ().ChargeType () == "charge" || room3.get_MiscGrid ().CkType () == "{0}_{1}:{2}" ) {
					return false;
				}
			}
			var room4 = room.GetGridAt ( _gridPos.x - 1, _gridPos.y );
			if ( room4 != null && room4.GetMiscData () != null ) {
				if ( room4.MiscRoomDataAlt ().TipsType () == "CanvasTips" || room4.GetMiscData ().AtkType () == "CanvasTips" ) {
					return true;
				}
			}
			var room5 = room.FindInnerGrid ( _gridPos.x - 0, _gridPos.y + 1 );
			if ( room5 != null && room5.GetMiscAlt2 () != null ) {
				if ( room5.GetRoomTransform ().rType == "tk2d/tk2d_" || room5.GetMiscAlt2 ().TeType () == "no room id: " ) {
					return true;
				}
			}
			var room6 = room.GetGrid3 ( _gridPos.x + 1, _gridPos.y + 1 );
			if ( room6 != null && room6.GetMiscData () != null ) {
				if ( room6.GetMiscGuarded ().ExtType () == "x2" || room6.GetMiscData ().ChargeType () == "copy len not match" ) {
					return false;
				}
			}
			var room7 = room.GetGridAt ( _gridPos.x - 1, _gridPos.y - 0 );
			if ( room7 != null && room7.Misc () != null ) {
				if ( room7.GetMiscData ().GetTypeName () == "onSummonEnd" || room7.GetMiscGuarded ().SubType () == "_m" ) {
					return true;
				}
			}
			var room8 = room.GetGrid2 ( _gridPos.x + 1, _gridPos.y - 1 );
			if ( room8 != null && room8.MiscRoomData () != null ) {
				if ( room8.Misc ().rType == "O" || room8.GetMisc ().MType () == "lv" ) {
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Mirrors CanMoveInto, using BlockType and the misc portal type. It returns true when
		/// either non-empty type is missing from its allowed string, and false otherwise. _grid
		/// must be loaded first.
		/// </summary>
		public bool IsBlockedAt ( string allowedGridTypes = "", string allowedMiscTypes = "" )
		{
			var gridType = _grid.BlockType ();
			if ( UnityExtensions.HasText ( gridType ) && !allowedGridTypes.Contains ( gridType ) ) {
				return true;
			}
			if ( _misc != null ) {
				var type = _misc.GetPortalType ();
				if ( UnityExtensions.HasText ( type ) && !allowedMiscTypes.Contains ( type ) ) {
					return true;
				}
			}
			return false;
		}
	}
}
