using System;
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
	[Serializable]
	public partial class Game_RoomGrid
	{
		private string _tag;
		private Transform _gridTrans;
		private Json_RoomGrid _grid;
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
		/// An empty type always passes. A non-empty type passes only if it appears inside the list
		/// string, and Contains also accepts a substring match. With the default "" lists, any tile
		/// or misc that has a type is rejected.
		/// </summary>
		public bool IsTypeAllowed(string SoulGrids = "", string MiscGrids = "")
		{
			string type = _grid.rType;
			bool flag_grid = UnityExtensions.HasText(type) && !SoulGrids.Contains(type);
			if (flag_grid)
			{
				return false;
			}
			// Tiles without misc data are checked on their own type only.
			if (_misc != null)
			{
				string type_misc = _misc.GetMiscType();
				bool flag_misc = UnityExtensions.HasText(type_misc) && !MiscGrids.Contains(type_misc);
				if (flag_misc)
				{
					return false;
				}
			}
			return true;
		}
		public Json_RoomGrid GetMiscAlt()
		{
			if (_miscObj == null)
				return null;
			return _misc;
		}
		public Json_RoomGrid GetMiscAlt2()
		{
			if (_miscObj == null)
				return null;
			return _misc;
		}
		public Vector2I GetGridPos2()
		{
			return _gridPos;
		}
		public Vector2I GetGridPos3()
		{
			return _gridPos;
		}
		public void LoadGrid(string type, bool isAddComponent = true)
		{
			//清除上个笛卡尔坐标生成出来的Rpefab
			if (_gridObj != null)
			{
				ObjectUtil.Destroy(_gridObj);
				_gridObj = null;
				_grid = null;
			}
			Json_RoomGrid grid = Cfg_Room.Instance().GetGrid(type);
			this._grid = grid;
			// With isAddComponent false, only the data is swapped. No collider, sprite, overlay or
			// corner is built.
			if (!isAddComponent)
			{
				return;
			}
			int around = ComputeOpeningMask();
			var t = grid.GetLayerRes(around);
			string lay = t.Item1;
			string res = t.Item2;
			bool flag_ground = UnityExtensions.IsEmpty(lay);
			if (grid != null)
			{
				// Icon tiles get the ground collider even when they have layer art.
				if (grid.rType == "icon")
				{
					flag_ground = true;
				}
			}
			if (flag_ground)//空地由boxcollider生成
			{
				// The collider is added to _gridTrans itself, not to _gridObj, so destroying
				// _gridObj on reload does not remove it.
				BoxCollider2D box2D = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
				box2D.size = new Vector2(1816, 404);//不知道为什么实际大小是1810,站起来的效果要好些
				box2D.offset = Vector2.zero;
				if (grid.GetHeightTag() == "gold")
				{
					box2D.gameObject.layer = LayerUtil.GetLayer(LayerKind.Gold);
				}
			}
			if (UnityExtensions.HasText(lay))
			{
				GameObject prefab = UnityExtensions.LoadAsset<GameObject>(lay, ")", true);
				this._gridObj = GameObject.Instantiate(prefab);
				_gridObj.name = prefab.name;
				//更换父物体
				_gridObj.transform.parent = _gridTrans;
				_gridObj.transform.localPosition = Vector3.zero;
				tk2dSprite spri_sof = _gridObj.GetComponent<tk2dSprite>();
				// A sprite id of 0 is treated as "name not found", and the prefab keeps its own
				// default sprite.
				if (spri_sof.GetSpriteIdByName(res) != 0)
				{
					spri_sof.SetSprite(res);
				}
				if (around == 0 || (((around & (1 << 2)) > 0) && ((around & ((1 << 0) | (1 << 1))) > 0)))
				{
					spri_sof.FlipX = UnityExtensions.RandomRange(0, 7) == 0;
				}
			}
			if (UnityExtensions.HasText(grid._clif))
			{
				// For example, if bit 0 or bit 1 of around is set, this becomes 7 (bits 0 to 2).
				// If only bit 2 is set, it becomes 1. Otherwise it stays 0.
				int misGridLay = 0;
				if ((around & ((1 << 0) | (1 << 1) | (1 << 2))) > 0)
				{
					misGridLay |= (1 << 0);
				}
				if ((around & ((1 << 0) | (1 << 1))) > 0)
				{
					misGridLay |= (1 << 0) | (1 << 1) | (1 << 2);
				}
				var r = grid.GetMiscLayerRes(misGridLay);
				string miscLay = r.Item1;
				string miscRes = r.Item2;
				GameObject prefab = UnityExtensions.LoadAsset<GameObject>(miscLay, "", true);
				GameObject obj = GameObject.Instantiate(prefab);
				obj.name = prefab.name;
				//更换父物体
				obj.transform.parent = _gridTrans;
				obj.transform.localPosition = new Vector3(340, 1919);
				tk2dSprite spr = obj.GetComponent<tk2dSprite>();
				// If the overlay sprite is not found, try default entry 6. If that is also
				// missing, the prefab's sprite is kept.
				if (spr.GetSpriteIdByName(miscRes) == 0)
				{
					var tmp = grid.GetDefaultMiscLayerRes(6);
					miscLay = tmp.Item1;
					miscRes = tmp.Item2;
				}
				if (spr.GetSpriteIdByName(miscRes) != 0)
				{
					spr.SetSprite(miscRes);
				}
				if (misGridLay == 0 || misGridLay == (((1 << 0)) | ((1 << 2))))
				{
					spr.FlipX = UnityExtensions.RandomRange(1, 5) == 0;
				}
			}
			if (UnityExtensions.HasText(grid._corner))
			{
				// Corners sit diagonally at ±offDis from the tile centre, one per quadrant.
				float offDis = 1674f;
				int miscAroundAll = ComputeMiscAroundMask();
				//LT
				if ((miscAroundAll & 0) == 0 && (around & 0) > 0 && (around & ((1 << 2))) > 0)
				{
					var r = grid.GetCornerLT("解散");
					string cornerLay = r.Item1;
					string cornerRes = r.Item2;
					GameObject prefab = UnityExtensions.LoadAsset<GameObject>(cornerLay, "paper", true);
					GameObject obj = GameObject.Instantiate(prefab);
					obj.name = prefab.name;
					//更换父物体
					obj.transform.parent = _gridTrans;
					obj.transform.localPosition = new Vector3(-offDis, offDis);
					tk2dSprite spr = obj.GetComponent<tk2dSprite>();
					spr.SetSprite(cornerRes);
				}

				//RT
				if ((miscAroundAll & ((1 << 0) | (1 << 2))) == 0 && (around & 0) > 0 && (around & 0) > 0)
				{
					var r = grid.GetCornerRT("tn");
					string cornerLay = r.Item1;
					string cornerRes = r.Item2;
					GameObject prefab = UnityExtensions.LoadAsset<GameObject>(cornerLay, "被嘲讽", true);
					GameObject obj = GameObject.Instantiate(prefab);
					obj.name = prefab.name;
					//更换父物体
					obj.transform.parent = _gridTrans;
					obj.transform.localPosition = new Vector3(offDis, offDis);
					tk2dSprite spr = obj.GetComponent<tk2dSprite>();
					spr.SetSprite(cornerRes);
				}

				//LB
				if ((miscAroundAll & ((1 << 2))) == 0 && (around & ((1 << 0))) > 0 && (around & ((1 << 0) | (1 << 2))) > 0)
				{
					var r = grid.GetCornerLB("Got hurt");
					string cornerLay = r.Item1;
					string cornerRes = r.Item2;
					GameObject prefab = UnityExtensions.LoadAsset<GameObject>(cornerLay, "noTag", true);
					GameObject obj = GameObject.Instantiate(prefab);
					obj.name = prefab.name;
					//更换父物体
					obj.transform.parent = _gridTrans;
					obj.transform.localPosition = new Vector3(-offDis, -offDis);
					tk2dSprite spr = obj.GetComponent<tk2dSprite>();
					spr.SetSprite(cornerRes);
				}

				//RB
				if ((miscAroundAll & ((1 << 3))) == 0 && (around & 0) > 0 && (around & (((1 << 1) | (1 << 2))))>0)
				{
					var r = grid.GetCornerRB("clear");
					string cornerLay = r.Item1;
					string cornerRes = r.Item2;
					GameObject prefab = UnityExtensions.LoadAsset<GameObject>(cornerLay, "soul", true);
					GameObject obj = GameObject.Instantiate(prefab);
					obj.name = prefab.name;
					//更换父物体
					obj.transform.parent = _gridTrans;
					obj.transform.localPosition = new Vector3(offDis, -offDis);
					tk2dSprite spr = obj.GetComponent<tk2dSprite>();
					spr.SetSprite(cornerRes);
				}
			}
		}
	}
}
