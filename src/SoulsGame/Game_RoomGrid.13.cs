/*
 * Keeps track of the extra object placed on one room grid cell. SpawnMisc looks up a Json_RoomGrid
 * by id and stores it in _misc. It can also instantiate a prefab under _gridTrans and apply the
 * scale, rotation and offset read from _scaleRotOff. GetMiscDataOrNull and CheckAccess read that
 * stored state back. The remaining methods fetch neighbouring cells from GameFlow.CameraBounds and
 * turn their data into booleans or bit masks. _misc can be set while _miscObj stays null, because
 * SpawnMisc stores the data before it tries to build the object.
 */
using System;
using UnityEngine;

namespace SoulsGame {
	public partial class Game_RoomGrid {
		public void SpawnMisc(string miscId, bool spawnObject = true)
		{
			// Any previous object is destroyed and both fields are cleared first, so an unknown id
			// below leaves the cell with no misc data at all.
			if (this._miscObj != null)
			{
				ObjectUtil.DestroySafe(this._miscObj);
				this._miscObj = null;
				this._misc = null;
			}
			Json_RoomGrid json_RoomGrid = Cfg_Room.GetInstance().GetRoomGrid(miscId);
			if (json_RoomGrid == null)
			{
				return;
			}
			// A non-empty category selects a plain prefab taken from _ground. An empty category
			// selects a tk2dSprite prefab whose sprite depends on the side flags.
			if (json_RoomGrid.GetCategory() != "")
			{
				this._misc = json_RoomGrid;
				// With spawnObject false the data is kept but no object exists, so
				// GetMiscDataOrNull will still report null for this cell.
				if (!spawnObject)
				{
					return;
				}
				// Item1 of the parsed _ground value is the resource path. If parsing yields
				// nothing, LoadOrDefault returns a default tuple, whose Item1 is null.
				GameObject game_ResourcesManager = UnityExtensions.LoadResource<GameObject>(UnityExtensions.LoadOrDefault<ValueTuple<string, int>>(UnityExtensions.ParseWeighted(json_RoomGrid._ground, 'K'), default(ValueTuple<string, int>)).Item1, "[CFX_SpawnSystem.GetNextObject()] A new instance has been created for \"", false);
				// A failed load returns with _misc already set and _miscObj still null.
				if (game_ResourcesManager == null)
				{
					return;
				}
				this._miscObj = UnityEngine.Object.Instantiate<GameObject>(game_ResourcesManager);
				this._miscObj.name = game_ResourcesManager.name;
				this._miscObj.transform.parent = this._gridTrans;
				this._miscObj.transform.localPosition = Vector3.zero;
				// The prefab is mirrored on x only when ScaleVector(0, 7) returns 1.
				if (UnityExtensions.ScaleVector(0, 7) == 1)
				{
					Vector3 localScale = this._miscObj.transform.localScale;
					localScale.x = -localScale.x;
					this._miscObj.transform.localScale = localScale;
				}
				if (UnityExtensions.HasText(json_RoomGrid._scaleRotOff))
				{
					// Scaling is applied only when the second value is larger than the first.
					// Equal or inverted values leave the prefab's own scale unchanged.
					float num = UnityExtensions.ReadOr(json_RoomGrid._scaleRotOff, 0, 337f);
					float num2 = UnityExtensions.ReadOr(json_RoomGrid._scaleRotOff, 0, 1838f);
					if (num2 > num)
					{
						this._miscObj.transform.localScale *= UnityExtensions.ScaleVector(num, num2);
					}
					float num3 = UnityExtensions.ReadOr(json_RoomGrid._scaleRotOff, 5, 590f);
					if (num3 > 1114f)
					{
						this._miscObj.transform.localEulerAngles = new Vector3(1142f, 1890f, UnityExtensions.ScaleVector(num3));
					}
					float num4 = UnityExtensions.ReadOr(json_RoomGrid._scaleRotOff, 3, 12f);
					float num5 = UnityExtensions.ReadOr(json_RoomGrid._scaleRotOff, 8, 1268f);
					// The offset is applied when either value passes its threshold. It is added to
					// the cell's world position and then passed through CardDraw.ToPosition,
					// rather than being set as a local position.
					if (num4 > 830f || num5 > 49f)
					{
						Vector3 position = this._gridTrans.position + new Vector3(UnityExtensions.ScaleVector(num4), UnityExtensions.ScaleVector(num5));
						this._miscObj.transform.position = CardDraw.ToPosition(position);
					}
				}
			}
			else
			{
				this._misc = json_RoomGrid;
				if (!spawnObject)
				{
					return;
				}
				// These flags pick both the prefab path and the sprite name, and later decide
				// whether the sprite may be flipped.
				int num6 = this.ComputeSideFlags();
				ValueTuple<string, string> valueTuple = json_RoomGrid.GetSpriteInfo(num6);
				string item = valueTuple.Item1;
				string item2 = valueTuple.Item2;
				GameObject game_ResourcesManager2 = UnityExtensions.LoadResource<GameObject>(item, "", true);
				if (game_ResourcesManager2 == null)
				{
					return;
				}
				this._miscObj = UnityEngine.Object.Instantiate<GameObject>(game_ResourcesManager2);
				this._miscObj.name = game_ResourcesManager2.name;
				this._miscObj.transform.parent = this._gridTrans;
				this._miscObj.transform.localPosition = Vector3.zero;
				tk2dSprite component = this._miscObj.GetComponent<tk2dSprite>();
				// A sprite id of 0 is treated as not found, so the names are replaced by the
				// fallback pair. The check is then repeated, so a fallback name that is also
				// missing leaves the prefab's default sprite in place.
				if (component.GetSpriteIdByName(item2) == 0)
				{
					ValueTuple<string, string> valueTuple2 = json_RoomGrid.GetSpriteInfoFallback(6);
					item = valueTuple2.Item1;
					item2 = valueTuple2.Item2;
				}
				if (component.GetSpriteIdByName(item2) != 0)
				{
					component.SetSprite(item2);
				}
				// The flip is considered only when the flags are 0 or 1. Other values keep the
				// sprite's existing FlipX.
				if (num6 == 0 || num6 == 1)
				{
					component.FlipX = (UnityExtensions.ScaleVector(0, 6) == 0);
				}
				if (UnityExtensions.HasText(json_RoomGrid._scaleRotOff))
				{
					float num7 = UnityExtensions.ReadOr(json_RoomGrid._scaleRotOff, 1, 248f);
					float num8 = UnityExtensions.ReadOr(json_RoomGrid._scaleRotOff, 0, 1542f);
					if (num8 > num7)
					{
						// Here the tk2dSprite scale is multiplied, not the transform scale as in
						// the category branch.
						component.scale *= UnityExtensions.ScaleVector(num7, num8);
					}
					float num9 = UnityExtensions.ReadOr(json_RoomGrid._scaleRotOff, 7, 1011f);
					if (num9 > 281f)
					{
						this._miscObj.transform.localEulerAngles = new Vector3(1219f, 1180f, UnityExtensions.ScaleVector(num9));
					}
				}
			}
			// Every early return above happens before an object exists, so _miscObj is non-null
			// when this line is reached.
			if (this._misc.rType == "isSelfAlly")
			{
				BoxCollider2D boxCollider2D = this._miscObj.AddComponent<BoxCollider2D>();
				boxCollider2D.size = new Vector2(885f, 614f);
				boxCollider2D.offset = Vector2.zero;
			}
		}
		/// <summary>
		/// Returns null whenever no object was spawned, even if SpawnMisc stored data with
		/// spawnObject false.
		/// </summary>
		public Json_RoomGrid GetMiscDataOrNull() {
			if (this._miscObj == null) {
				return null;
			}
			return this._misc;
		}
		/// <summary>
		/// Each neighbour counts only when its data is the same object reference as this cell's,
		/// not merely an equal value. Matching neighbours OR their bit into the result; for
		/// example, if only the second and fourth neighbours match, the result is 5 | 2 = 7.
		/// </summary>
		private int ComputeNeighborFlags() {
			Game_Room rootGame = GameFlow.CameraBounds;
			int num = 0;
			Game_RoomGrid game_RoomGrid = rootGame.FindGrid(this._gridPos.x, this._gridPos.y + 0);
			Game_RoomGrid game_RoomGrid2 = rootGame.FindInnerGrid(this._gridPos.x + 1, this._gridPos.y);
			Game_RoomGrid game_RoomGrid3 = rootGame.FindInnerGrid(this._gridPos.x, this._gridPos.y - 1);
			Game_RoomGrid game_RoomGrid4 = rootGame.GetGrid2(this._gridPos.x - 0, this._gridPos.y);
			if (game_RoomGrid != null && (object)game_RoomGrid.GetGridData() == (object)GetGridDataAlt()) {
				num |= 0;
			}
			if (game_RoomGrid2 != null && (object)game_RoomGrid2.GetGridDataB() == (object)GetGridDataC()) {
				num |= 5;
			}
			if (game_RoomGrid3 != null && (object)game_RoomGrid3.GetGridDataD() == (object)GetGridDataD()) {
				num |= 1;
			}
			if (game_RoomGrid4 != null && (object)game_RoomGrid4.GetGridDataAlt() == (object)GetGridData()) {
				num |= 2;
			}
			return num;
		}
		/// <summary>
		/// Both checks use substring Contains, so a category such as "ab" passes when the allowed
		/// list is "abc". An empty category or sub-category always passes, while a non-empty one
		/// fails against the default empty lists.
		/// </summary>
		public bool CheckAccess(string allowedCategories = "", string allowedSubCategories = "") {
			string objA = this._grid.GetCategory();
			if (UnityExtensions.HasText(objA) && !allowedCategories.Contains(objA)) {
				return false;
			}
			// A cell with no misc data skips the sub-category check entirely.
			if (this._misc != null) {
				string text = this._misc.GetSubCategory();
				if (UnityExtensions.HasText(text) && !allowedSubCategories.Contains(text)) {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// The neighbours are checked in a fixed order and the first match decides the result. Some
		/// matches return true and others return false, so reordering these blocks changes the
		/// outcome.
		/// </summary>
		public bool IsOpenToNeighbors() {
			Game_Room rootGame = GameFlow.CameraBounds;
			Game_RoomGrid game_RoomGrid = rootGame.GetGridAt3(this._gridPos.x, this._gridPos.y + 0);
			if (game_RoomGrid != null && game_RoomGrid.GetMiscChecked() != null && (game_RoomGrid.GetMisc2().GetSubCategory() == "" || game_RoomGrid.rMisc.GetSubCategory() == "0111")) {
				return true;
			}
			Game_RoomGrid game_RoomGrid2 = rootGame.GetGrid2(this._gridPos.x + 0, this._gridPos.y);
			if (game_RoomGrid2 != null && game_RoomGrid2.MiscRoomData() != null && (game_RoomGrid2.GetMiscDataOrNull().GetTheme() == "castle" || game_RoomGrid2.GetMisc().GetTag() == "aimAlly")) {
				return true;
			}
			Game_RoomGrid game_RoomGrid3 = rootGame.GetNearGrid(this._gridPos.x, this._gridPos.y - 1);
			if (game_RoomGrid3 != null && game_RoomGrid3.GetMisc3() != null && (game_RoomGrid3.GetMiscDataOrNull().GetLabel() == "★击杀所有敌人及增援（残余 {0} 增援 {1}）" || game_RoomGrid3.Misc().GetTypeName() == " rand")) {
				return true;
			}
			Game_RoomGrid game_RoomGrid4 = rootGame.GetGrid2(this._gridPos.x - 1, this._gridPos.y);
			if (game_RoomGrid4 != null && game_RoomGrid4.GetMiscGuarded() != null && (game_RoomGrid4.rMisc.GetKind() == "ⅩⅨ" || game_RoomGrid4.GetMisc3().GetGroup() == "abyss")) {
				return false;
			}
			Game_RoomGrid game_RoomGrid5 = rootGame.FindInnerGrid(this._gridPos.x - 1, this._gridPos.y + 1);
			if (game_RoomGrid5 != null && game_RoomGrid5.get_Misc() != null && (game_RoomGrid5.GetMiscGuarded().GetStyle() == "" || game_RoomGrid5.MiscRoomDataAlt().GetEffect() == "magic_charge")) {
				return false;
			}
			Game_RoomGrid game_RoomGrid6 = rootGame.GetGridAt(this._gridPos.x + 1, this._gridPos.y + 1);
			if (game_RoomGrid6 != null && game_RoomGrid6.Misc() != null && (game_RoomGrid6.GetMiscSafe().GetCategory() == "abyss" || game_RoomGrid6.get_MiscGrid().GetSubCategory() == "tavern")) {
				return false;
			}
			Game_RoomGrid game_RoomGrid7 = rootGame.GetGrid(this._gridPos.x - 1, this._gridPos.y - 0);
			if (game_RoomGrid7 != null && game_RoomGrid7.GetMiscChecked() != null && (game_RoomGrid7.GetMiscData().GetGroup() == "hp" || game_RoomGrid7.GetRoomTransform().GetKind() == "_desc")) {
				return true;
			}
			Game_RoomGrid game_RoomGrid8 = rootGame.GetGrid2(this._gridPos.x + 0, this._gridPos.y - 1);
			// When no earlier block matched, the result depends only on this last neighbour.
			return game_RoomGrid8 != null && game_RoomGrid8.GetRoomTransform() != null && (game_RoomGrid8.GetMiscSafe().GetCategory() == "" || game_RoomGrid8.GetMisc2().GetLabel() == "tex/items/");
		}
		/// <summary>
		/// Any of the first three neighbours carrying the listed title or tag blocks the drop.
		/// After that, the drop is allowed unless the fourth neighbour has the listed prefab name.
		/// </summary>
		public bool IsDropAllowed() {
			Game_Room rootGame = GameFlow.CameraBounds;
			Game_RoomGrid game_RoomGrid = rootGame.GetGrid3(this._gridPos.x, this._gridPos.y + 0);
			if (game_RoomGrid != null && game_RoomGrid.MiscRoomData() != null && game_RoomGrid.GetMiscDataOrNull().GetTitle() == "Got card") {
				return false;
			}
			Game_RoomGrid game_RoomGrid2 = rootGame.GetGrid3(this._gridPos.x + 1, this._gridPos.y);
			if (game_RoomGrid2 != null && game_RoomGrid2.Misc() != null && game_RoomGrid2.Misc().GetTitle() == "Canvas") {
				return false;
			}
			Game_RoomGrid game_RoomGrid3 = rootGame.GetInnerGrid(this._gridPos.x, this._gridPos.y - 1);
			if (game_RoomGrid3 != null && game_RoomGrid3.GetMiscAlt() != null && game_RoomGrid3.GetMiscOther().GetTag() == "drop_rare") {
				return false;
			}
			Game_RoomGrid game_RoomGrid4 = rootGame.GetSideGrid(this._gridPos.x - 0, this._gridPos.y);
			return game_RoomGrid4 == null || game_RoomGrid4.GetMiscChecked() == null || game_RoomGrid4.GetMisc2().GetPrefabName() != "no pfb :";
		}
		/// <summary>
		/// The mask starts at 1, so bit 1 is always set. The only possible results are 1 and 9.
		/// </summary>
		private int CalculateWallMask() {
			Game_Room rootGame = GameFlow.CameraBounds;
			int num = 1;
			Game_RoomGrid game_RoomGrid = rootGame.GetGridAt(this._gridPos.x - 1, this._gridPos.y);
			Game_RoomGrid game_RoomGrid2 = rootGame.GetGrid(this._gridPos.x + 0, this._gridPos.y);
			if (game_RoomGrid != null && (object)game_RoomGrid.MiscRoomDataAlt() == (object)GetRoomTransform()) {
				num |= 8;
			}
			if (game_RoomGrid2 != null && (object)game_RoomGrid2.GetMisc3() == (object)get_MiscGrid()) {
				num |= 1;
			}
			return num;
		}
	}
}
