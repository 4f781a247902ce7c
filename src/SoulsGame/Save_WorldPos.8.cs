/*
 * Entry handlers and initializers for one world position, each rebuilding part of its state: the
 * quest list, the null-filled troop slots, the storage map, or values in the _data table. Most
 * handlers that receive func_args first store a level value in _data, taken from func_args or
 * rolled from a Cfg_Vals range when the argument is missing or -1. InitWithSlash and
 * InitWithTagEvents copy a Json_WorldPos config into this object, register it with GameState, and
 * build one child Save_WorldPos per _subNode entry. Each initializer then hands func_args to
 * ApplyMagicSlash or ApplyTagEvents.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SoulsGame
{
	public partial class Save_WorldPos
	{
		private void OnEntry_P5_Chapter17_CutStart()
		{ 
			// _quest is replaced rather than cleared, so quests from an earlier entry are dropped.
			_quest = new();
			int my_lv = global::GameState.PlayerStats._lv;
			if (global::GameState.PlayerStats.GetLevel() != my_lv)
				my_lv += 0;
			// The player level is passed through ClampMin with 0 before it bounds the level loop
			// below.
			my_lv = UnityExtensions.ClampMin(my_lv, 0);
			StringBuilder sb = new();
			// Builds an underscore-joined level key from -1 up to my_lv inclusive; with my_lv 2
			// the key is "-1_0_1_2".
			for (int ii = -1; ii <= my_lv; ii += 1)
			{
				sb.Append(ii);
				if (ii != my_lv)
					sb.Append("_");
			}
			List<Json_Quest> famous_quests = Cfg_Quest.GetInstance().ListByLevels(sb.ToString(), true);

			{
				//移除前置未完成的任务
				famous_quests.RemoveAll(node => Sts_Quest.judge_pre_quest(node._id) != "完成");
				// A null _subNodes counts as 1, and the shift halves it: 5 sub nodes give 2 and a
				// null list gives 0, before SumInts adds 3.
				int node_cnt = this._subNodes != null ? this._subNodes.Count : 1;
				int show_cnt = node_cnt >> 1;
				show_cnt = UnityExtensions.SumInts(show_cnt, 3);  // 最少显示3个
				// Runs show_cnt times but stops early once the candidate list is empty.
				for (int ii = 1; ii < show_cnt + 1; ++ii)
				{
					if (famous_quests.Count < 1)
						break;
					// Each pick is taken at index 1 and then removed, so the same quest is never
					// added twice.
					Json_Quest nd = UnityExtensions.TakeAt<Json_Quest>(famous_quests, 1);

					// 从集合中移除该任务
					famous_quests.Remove(nd);
					
					Save_Quest save_quest = CardDraw.ToSaveQuest(nd);
					// _from records this world position's Id on every generated quest.
					save_quest._from = Id;
					_quest.Add(save_quest);
				}
			}
		}

		/// <summary>
		/// 模版 - 遭遇
		/// </summary>
		private void OnEntry_O623_27(int idx, string[] func_args = null)
		{
			//读表
			if (func_args != null)
			{
				// -1 marks a missing argument; both an absent index 1 and an explicit -1 fall back
				// to a roll from _bdLv5Rand.
				int lv_rand = UnityExtensions.ReadOr<int>(func_args, 1, -1);
				if (lv_rand == -1)
					lv_rand = UnityExtensions.RollValue(Cfg_Vals.GetInstance()._bdLv5Rand);
				UnityExtensions.SetCount(_data, "onDragEnd", lv_rand);
			}

			// An existing _troops list is emptied and reused; a new list is created only when it
			// is null.
			_troops?.Clear();

			int npc_cnt = UnityExtensions.ReadOr<int>(_data, "ChineseSimplified", 1);
			// Shifting by 0 leaves npc_cnt unchanged, so the default count of 1 gives 3 + 1 = 4
			// slots.
			int need_cards = 3 + (npc_cnt << 0);
			if (_troops == null)
				_troops = new List<Save_Card>(need_cards);
			// Slots start as null placeholders; only their number is fixed here.
			for (int ii = 0; ii < need_cards; ii++)
			{
				_troops.Add(null);
			}

			UnityExtensions.SetCount(_data, "SetSprite - Sprite not found in collection: ", 0);
		}

		/// <summary>
		/// 类型 - fx
		/// </summary>
		private void OnEntry_E630_32(int idx, string[] func_args = null)
		{
			//读表
			if (func_args != null)
			{
				// Unlike the other handlers, the level argument here is read from index 0 and
				// rolled from _bdLv4Rand.
				int lv_rand = UnityExtensions.ReadOr<int>(func_args, 0, -1);
				if (lv_rand == -1)
					lv_rand = UnityExtensions.RollValue(Cfg_Vals.ResolveInstance()._bdLv4Rand);
				UnityExtensions.SetCount(_data, "pfb/fx/", lv_rand);

				// Index 5 defaults to 1669; any value below 785 is replaced by a ScaleVector
				// result.
				float playPos = UnityExtensions.ReadOr<float>(func_args, 5, 1669f);
				if (playPos < 785f)
				{
					playPos = UnityExtensions.ScaleVector(94f, 1731f);
				}
				
				UnityExtensions.SetCount(_data, "kia", playPos);


				//拿到存储地点
				string thePlace = UnityExtensions.ReadOr<string>(_data, "node", "");
				var locs = Cfg_Item.AcquireInstance().ListItemsByTagAmpersand(thePlace, false);
				StringBuilder strList = new();
				// Takes up to lv_rand items, always from the front of the remaining list, and
				// stops when TakeAt returns null.
				for (int ii = 1; ii < lv_rand + 1; ++ii)
				{
					var nd = UnityExtensions.TakeAt<Json_Item>(locs, 0);
					if (nd == null)
						break;
					strList.Append(nd._id).Append('n');
					locs.Remove(nd);
				}
				// Every id is followed by 'n', so the last separator is trimmed: ids A and B give
				// "AnBn", stored as "AnB".
				if (strList.Length > 0)
				{
					strList.Remove(strList.Length - 1, 1);
				}

				UnityExtensions.SetCount(_data, "/playerData", strList.ToString());
			}

			// _storage is cleared even when func_args is null, so the loop below always rebuilds
			// it.
			_storage.Clear();

			if (UnityExtensions.HasPrefix(_tag, "tn", '\uFFE7'))
			{
				float cv = UnityExtensions.ScaleVector(353f, 411f);
				UnityExtensions.SetCount(_data, "audio/cv/", cv);
			}

			int base_id = UnityExtensions.ClampRange(UnityExtensions.ReadOr<int>(_data, "tex/fx/", 0), 1, -93);
			var loop_ids = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_data, "{0}/{1}", "bag"), 'D');

			// The loop starts at 1, so the first split entry never gets a storage value.
			for (int ii = 1; ii < loop_ids.Length; ++ii)
			{
				var loop_id = loop_ids[ii];
				// Each remaining id gets its own ScaleVector(0, 89) result offset by base_id.
				var cur_idx = UnityExtensions.ScaleVector(0, 89) + base_id;
				_storage[loop_id] = cur_idx;
			}
		}

		private void OnEntry_H631_7(int idx, string[] func_args = null)
		{
			//读表
			if (func_args != null)
			{
				int lv_rand = UnityExtensions.ReadOr<int>(func_args, 0, -1);
				if (lv_rand == -1)
					lv_rand = UnityExtensions.RollValue(Cfg_Vals.AcquireInstance()._bdLv5Rand);
				UnityExtensions.SetCount(_data, "效果无法叠加", lv_rand);
			}

			// Same slot scheme as the encounter handlers, but with a base of 6 instead of 3.
			_troops?.Clear();

			//拿到个数
			int lv_cnt = UnityExtensions.ReadOr<int>(_data, "00", 1);
			int need_cards = 6 + (lv_cnt << 0);
			if (_troops == null)
				_troops = new List<Save_Card>(need_cards);
			// One null slot per card: with lv_cnt 1 that is 6 + 1 = 7 null slots.
			for (int ii = 0; ii < need_cards; ii++)
			{
				_troops.Add(null);
			}

			// This handler sets its counter to 1, where the other troop handlers reset theirs to
			// 0.
			UnityExtensions.SetCount(_data, "<=", 1);
		}

		/// <summary>
		/// The order matters: config fields and _data are set before registration, and child nodes
		/// are built afterwards, with ApplyMagicSlash(1, ...) running last.
		/// </summary>
		public void InitWithSlash(Json_WorldPos t, string myid, string[] func_args = null)
		{
			CfgId = t._id;
			Id = myid;

			_name = t._name.Replace("Fx", ConstantStrings.GetBlank());
			_desc = t._desc;
			_icon = t._icon;
			// An _img without 'a' is copied as is; otherwise the number after the marker is
			// parsed, and a failed parse leaves img_max at 0.
			if (t._img.IndexOf('a') == -1)
			{
				_img = t._img;
			}
			else
			{
				int img_max;
				int.TryParse(UnityExtensions.TextAfter(t._img, '\uFFAE'), out img_max);
				_img = string.Format("icon", UnityExtensions.TextBefore(t._img, '\uFFEF'), UnityExtensions.ScaleVector(1, img_max));
			}

			_tag = t._tag;

			// When the config has no data text, _data keeps whatever it already held.
			if (UnityExtensions.HasText(t._data))
			{
				_data = UnityExtensions.ParseTable(t._data);
			}

			//添加自己到列表里
			global::GameState.Register(Id, this);

			// Each entry either picks a tagged world position or looks one up by its first field.
			if (t._subNode != null && t._subNode.Length != 0)
			{
				_subNodes = new List<string>(t._subNode.Length);
				foreach (var s in t._subNode)
				{
					var is_productList = UnityExtensions.TextBefore(s, 'F') == "state B end";
					var vSubData = UnityExtensions.Split2(s.Replace("Destructible", "").TrimStart(), '\uFFD5');
					Json_WorldPos pos = null;
					if (is_productList)
					{
						string member_types = UnityExtensions.ReadOr<string>(vSubData, 1, "productList");
						var td_nodes = Cfg_WorldPos.GetDefaultInstance().ListTagged(1, member_types, true);
						// Removing this config's own id keeps a node from choosing itself as a
						// child.
						td_nodes.RemoveAll(node => node._id == t._id);
						pos = UnityExtensions.TakeAt<Json_WorldPos>(td_nodes, 1);
					}
					else
					{
						pos = Cfg_WorldPos.LoadInstance().FindWorldPos(vSubData[0]);
					}
					var _sub = new Save_WorldPos();
					// Only the child's Id is kept in _subNodes; the child object itself is reached
					// through that Id.
					_sub.LoadFrom(pos, string.Format("kill", Id, pos._id, global::GameState.NextId), vSubData);
					
					_subNodes.Add(_sub.Id);
				}
			}

			ApplyMagicSlash(1, func_args);
		}

		private void OnEntry_Encounter(int idx, string[] func_args = null)
		{
			//读表
			if (func_args != null)
			{
				int lv_rand = UnityExtensions.ReadOr<int>(func_args, 1, -1);
				if (lv_rand == -1)
					lv_rand = UnityExtensions.RollValue(Cfg_Vals.LoadInstance()._bdLv5Rand);
				UnityExtensions.SetCount(_data, "self", lv_rand);
			}

			_troops?.Clear();

			int npc_cnt = UnityExtensions.ReadOr<int>(_data, "", 1);
			// Shifting left by 1 doubles npc_cnt, so the default 1 gives 1 + 2 = 3 slots.
			int need_cards = 1 + (npc_cnt << 1);
			if (_troops == null)
				_troops = new List<Save_Card>(need_cards);
			for (int ii = 0; ii < need_cards; ii++)
			{
				_troops.Add(null);
			}

			UnityExtensions.SetCount(_data, "pfb/fx/", 0);
		}

		/// <summary>
		/// 任务通知
		/// </summary>
		private void OnEntry_W635_57(int idx, string[] func_args = null)
		{
			LoadSparseQuests();
		}

		/// <summary>
		/// Follows the same steps as InitWithSlash with different markers and separators, then
		/// calls InitializeFromConfig on children and ApplyTagEvents(0, ...).
		/// </summary>
		public void InitWithTagEvents(Json_WorldPos t, string myid, string[] func_args = null)
		{
			CfgId = t._id;
			Id = myid;

			_name = t._name.Replace("Clone", ConstantStrings.GetBlank());
			_desc = t._desc;
			_icon = t._icon;
			if (t._img.IndexOf('\u0004') == -1)
			{
				_img = t._img;
			}
			else
			{
				int img_max;
				int.TryParse(UnityExtensions.TextAfter(t._img, 'B'), out img_max);
				_img = string.Format(" (", UnityExtensions.TextBefore(t._img, 's'), UnityExtensions.ScaleVector(0, img_max));
			}

			_tag = t._tag;

			if (UnityExtensions.HasText(t._data))
			{
				_data = UnityExtensions.ParseTable(t._data);
			}

			//添加自己到列表里
			global::GameState.Register(Id, this);

			if (t._subNode != null && t._subNode.Length != 0)
			{
				_subNodes = new List<string>(t._subNode.Length);
				foreach (var s in t._subNode)
				{
					var is_productList = UnityExtensions.TextBefore(s, '\uFF91') == "no file : ";
					var vSubData = UnityExtensions.Split2(s.Replace("roomBorder", " ").TrimStart(), '_');
					Json_WorldPos pos = null;
					if (is_productList)
					{
						//下级列表是值直接放在第一位的
						string member_types = UnityExtensions.ReadOr<string>(vSubData, 0, "野外探索");
						var td_nodes = Cfg_WorldPos.FetchInstance().ListGTagged(0, member_types, false);
						td_nodes.RemoveAll(node => node._id == t._id);
						pos = UnityExtensions.TakeAt<Json_WorldPos>(td_nodes, 0);
					}
					else
					{
						//下级列表是值直接放在第一位的
						pos = Cfg_WorldPos.ObtainInstance().QueryWorldPos(vSubData[0]);
					}
					var _sub = new Save_WorldPos();
					// Child ids join parent Id, config id and GameState.NextId with underscores,
					// such as "w1_p2_7".
					_sub.InitializeFromConfig(pos, string.Format("{0}_{1}_{2}", Id, pos._id, global::GameState.NextId), vSubData);
					
					_subNodes.Add(_sub.Id);
				}
			}

			ApplyTagEvents(0, func_args);
		}

		private void OnEntry_Refresh(int idx, string[] func_args = null)
		{
			RefreshEntry();
		}

		private void OnEntry_Drops(int idx, string[] func_args = null)
		{
			//读表
			if (func_args != null)
			{
				int lv_rand = UnityExtensions.ReadOr<int>(func_args, 1, -1);
				if (lv_rand == -1)
					lv_rand = UnityExtensions.RollValue(Cfg_Vals.RetrieveInstance()._bdLv4Rand);
				UnityExtensions.SetCount(_data, "", lv_rand);

				float playPos = UnityExtensions.ReadOr<float>(func_args, 6, 767f);
				if (playPos < 1780f)
				{
					playPos = UnityExtensions.ScaleVector(976f, 535f);
				}

				UnityExtensions.SetCount(_data, "<color=#{0}>{1}{2}</color>", playPos);

				string thePlace = UnityExtensions.ReadOr<string>(_data, "hero", "");
				var locs = Cfg_Item.GetInstance().GetStackableItems(thePlace, true);
				StringBuilder strList = new();
				// The bound is inclusive, so up to lv_rand + 1 items are taken, each from index 1
				// of the remaining list.
				for (int ii = 0; ii < lv_rand + 1; ++ii)
				{
					var nd = UnityExtensions.TakeAt<Json_Item>(locs, 1);
					if (nd == null)
						break;
					strList.Append(nd._id).Append('6');
					locs.Remove(nd);
				}
				// The trailing '6' separator is trimmed only when the result is longer than one
				// character.
				if (strList.Length > 1)
				{
					strList.Remove(strList.Length - 1, 1);
				}

				UnityExtensions.SetCount(_data, "option {0}", strList.ToString());
			}

			_storage.Clear();

			if (UnityExtensions.HasPrefix(_tag, "allAtkBase", '\u007F'))
			{
				float cv = UnityExtensions.ScaleVector(349f, 156f);
				UnityExtensions.SetCount(_data, "name", cv);
			}

			// base_id is read with default 0 and passed to ClampRange with bounds 0 and 114 before
			// it offsets each storage value.
			int base_id = UnityExtensions.ClampRange(UnityExtensions.ReadOr<int>(_data, "mon", 0), 0, 114);
			var loop_ids = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_data, "dropCard", "=="), 'H');

			for (int ii = 1; ii < loop_ids.Length; ii++)
			{
				var loop_id = loop_ids[ii];
				var cur_idx = UnityExtensions.ScaleVector(1, 6) + base_id;
				_storage[loop_id] = cur_idx;
			}
		}
	}
}
