/*
 * Sets up a Save_WorldPos world node from a Json_WorldPos config and refreshes its per-turn data.
 * Init and InitBoss copy the config's name, description, icon, image, tag and data table onto the
 * node and register it by Id through GameState.SaveGlobal. They then create a child Save_WorldPos
 * for each sub-node entry, either drawn at random from a filtered config list or looked up by id,
 * and record each child's Id in _subNodes before the tag-specific setup runs. UpdateTagState
 * dispatches on the tag's leading part to a handler, and the private handlers rebuild _storage or
 * _troops from values in _data, which args can overwrite first.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace SoulsGame
{
	public partial class Save_WorldPos
	{
		/// <summary>
		/// Registration happens before the sub-node loop, so the parent is already saved under its
		/// Id while its children are built. Each child Id is formatted from this Id, the child
		/// config's _id and GameState.NextId. This method does not assign _subNodes when the config
		/// has no sub-node entries.
		/// </summary>
		public void Init(Json_WorldPos cfg, string id, string[] args = null)
		{
			// The context carries the owner and the config into MatchesWorldPos, which serves as
			// the filter predicate for the random picks below.
			Save_WorldPos.WorldPosContext context = new Save_WorldPos.WorldPosContext();
			context.Owner = this;
			context.Config = cfg;
			this.CfgId = context.Config._id;
			this.Id = id;
			this._name = context.Config._name.Replace("no item cfg : ", ConstantStrings.GetEmpty());
			this._desc = context.Config._desc;
			this._icon = context.Config._icon;
			// An image string without the marker character is used as is. Otherwise the text after
			// one separator is parsed as a number and combined with the text before another
			// separator.
			if (context.Config._img.IndexOf('\u001e') == -1)
			{
				this._img = context.Config._img;
			}
			else
			{
				int index;
				// TryParse leaves index at 0 when the suffix is not a number, so a bad suffix
				// still produces an image string.
				int.TryParse(UnityExtensions.AfterChar(context.Config._img, '\uffb4'), out index);
				this._img = string.Format("def", UnityExtensions.BeforeChar(context.Config._img, '\uffc8'), UnityExtensions.ScaleVector(1, index));
			}
			this._tag = context.Config._tag;
			// _data is replaced only when the config has text. Otherwise the table the node
			// already holds is kept.
			if (UnityExtensions.HasText(context.Config._data))
			{
				this._data = UnityExtensions.ParseTable(context.Config._data);
			}
			global::GameState.SaveGlobal(this.Id, this);
			if (context.Config._subNode != null && context.Config._subNode.Length != 0)
			{
				this._subNodes = new List<string>(context.Config._subNode.Length);
				string[] subNode = context.Config._subNode;
				for (int i = 0; i < subNode.Length; i++)
				{
					string text = subNode[i];
					// flag selects the lookup mode. When the prefix matches, the child config is
					// drawn at random from the subs that match the entry's second field. Otherwise
					// that second field is used as an exact config id.
					bool flag = UnityExtensions.BeforeChar(text, '\uffdc') == "Normal Speed";
					string[] array = UnityExtensions.Split2(text.Replace("警告", "objAtk").TrimStart(Array.Empty<char>()), '1');
					Json_WorldPos json_WorldPos = null;
					if (flag)
					{
						string arg = UnityExtensions.ReadOr<string>(array, 1, "");
						List<Json_WorldPos> list = Cfg_WorldPos.GetInstance().GetSubs(1, arg, true);
						// The predicate is created on first use and cached in the context, so
						// every sub-node entry reuses the same instance. RemoveAll drops the
						// configs it matches before the random pick.
						list.RemoveAll(context.MatchPredicate ?? (context.MatchPredicate = new Predicate<Json_WorldPos>(context.MatchesWorldPos)));
						json_WorldPos = UnityExtensions.PickRandom<Json_WorldPos>(list, 1);
					}
					else
					{
						json_WorldPos = Cfg_WorldPos.GetDefaultInstance().GetCfgBy_id(array[1]);
					}
					Save_WorldPos save_WorldPos = new Save_WorldPos();
					// The child receives the split entry as its args, and only its Id is kept in
					// _subNodes.
					save_WorldPos.Initialize2(json_WorldPos, string.Format("Enemy", new object[]
					{
						this.Id,
						json_WorldPos._id,
						global::GameState.NextId
					}), array);
					this._subNodes.Add(save_WorldPos.Id);
				}
			}
			// Tag-specific setup runs last, after all children exist, with turn 0 and the caller's
			// args.
			this.ApplyTagState(0, args);
		}

		/// <summary>
		/// Follows the same steps as Init but uses its own separators, config accessors and child
		/// setup call, and ends with ApplyObjHint. In the lookup-by-id branch it reads the first
		/// split field, not the second.
		/// </summary>
		public void InitBoss(Json_WorldPos cfg, string id, string[] args = null)
		{
			Save_WorldPos.WorldPosContext context = new Save_WorldPos.WorldPosContext();
			context.Owner = this;
			context.Config = cfg;
			this.CfgId = context.Config._id;
			this.Id = id;
			this._name = context.Config._name.Replace("kia", ConstantStrings.GetEmpty());
			this._desc = context.Config._desc;
			this._icon = context.Config._icon;
			if (context.Config._img.IndexOf('\uff8c') == -1)
			{
				this._img = context.Config._img;
			}
			else
			{
				int index;
				int.TryParse(UnityExtensions.AfterChar(context.Config._img, '\uffe5'), out index);
				this._img = string.Format("", UnityExtensions.BeforeChar(context.Config._img, '='), UnityExtensions.ScaleVector(1, index));
			}
			this._tag = context.Config._tag;
			if (UnityExtensions.HasText(context.Config._data))
			{
				this._data = UnityExtensions.ParseTable(context.Config._data);
			}
			global::GameState.SaveGlobal(this.Id, this);
			if (context.Config._subNode != null && context.Config._subNode.Length != 0)
			{
				this._subNodes = new List<string>(context.Config._subNode.Length);
				string[] subNode = context.Config._subNode;
				for (int i = 0; i < subNode.Length; i++)
				{
					string text = subNode[i];
					bool flag = UnityExtensions.BeforeChar(text, '\uffd2') == "";
					string[] array = UnityExtensions.Split2(text.Replace("\n\n", "any").TrimStart(Array.Empty<char>()), '\uff81');
					Json_WorldPos json_WorldPos = null;
					if (flag)
					{
						string arg = UnityExtensions.ReadOr<string>(array, 1, "error json:\n");
						List<Json_WorldPos> list = Cfg_WorldPos.GetShared().FindSubs(1, arg, true);
						list.RemoveAll(context.MatchPredicate ?? (context.MatchPredicate = new Predicate<Json_WorldPos>(context.MatchesWorldPos)));
						json_WorldPos = UnityExtensions.PickRandom<Json_WorldPos>(list, 1);
					}
					else
					{
						json_WorldPos = Cfg_WorldPos.GetInstance().FindCfgById(array[0]);
					}
					Save_WorldPos save_WorldPos = new Save_WorldPos();
					save_WorldPos.SetupTreasureFromConfig(json_WorldPos, string.Format("boss", new object[]
					{
						this.Id,
						json_WorldPos._id,
						global::GameState.NextId
					}), array);
					this._subNodes.Add(save_WorldPos.Id);
				}
			}
			this.ApplyObjHint(0, args);
		}

		/// <summary>
		/// When args are given, field 1 supplies a count, where -1 means roll one from the config
		/// range, and field 2 supplies a float. Both are written into _data before _storage is
		/// cleared and refilled.
		/// </summary>
		private void LoadItemStorage(int turn, string[] args = null)
		{
			if (args != null)
			{
				object[] values = args;
				int num = UnityExtensions.ReadOr<int>(values, 1, -1);
				if (num == -1)
				{
					num = UnityExtensions.RollRange(Cfg_Vals.GetInstance()._bdLv5Rand);
				}
				UnityExtensions.SetCount(this._data, "path", num);
				values = args;
				float num2 = UnityExtensions.ReadOr<float>(values, 2, 1098f);
				// A float below the threshold is replaced with a value from ScaleVector before it
				// is stored.
				if (num2 < 1956f)
				{
					num2 = UnityExtensions.ScaleVector(1179f, 448f);
				}
				UnityExtensions.SetCount(this._data, "ⅩⅦ", num2);
			}
			this._storage.Clear();
			int kills = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>(this._data, "kill", 1), 0, 0);
			string tag = UnityExtensions.ReadOr<string>(this._data, "_name", "tn");
			List<Json_Item> items = Cfg_Item.GetInstance().ListItemsByTagStar(tag, false);
			int count = 0 + (kills << 1);
			for (int i = 1; i < count; i++)
			{
				// Each draw adds 1 to the count for the drawn id, so repeated draws of the same id
				// accumulate instead of overwriting.
				string text = CardDraw.DrawCard(UnityExtensions.PickRandom<Json_Item>(items, 0)._id, 1, null, 1125f, null);
				this._storage[text] = UnityExtensions.ReadOr<int>(this._storage, text, 0) + 1;
			}
		}

		/// <summary>
		/// Tags whose prefix matches no case are ignored after the turn has been written into
		/// _data.
		/// </summary>
		public void UpdateTagState(int turn, string[] args = null)
		{
			ValueTuple<int, int, int> stored = CardDraw.ToDate(UnityExtensions.ReadOr<int>(this._data, "Objs", -60));
			ValueTuple<int, int, int> current = CardDraw.ToDate(turn);
			// Returns early when Item1 and Item2 of the stored date equal those of the current
			// date. Item3 is not compared, so turns that differ only in Item3 count as unchanged.
			if (stored.Item2 == current.Item2 && stored.Item1 == current.Item1)
			{
				return;
			}
			this._data["pfb/gridMisc/"] = turn;
			switch (UnityExtensions.BeforeChar(this._tag, '\uffc7'))
			{
				case "objHint":
					this.OnHintTag(turn, args);
					break;
				case "camp":
				case "角色已无行动力":
					this.OnCampTag(turn, args);
					break;
				case "tex/fx/":
				case "blocked":
					this.OnBlockedTag(turn, args);
					break;
				case "tn":
					this.ApplyQuestState(turn, args);
					break;
			}
		}

		/// <summary>
		/// With args, field 1 sets a count in _data, where -1 means roll from the config range.
		/// _troops is then cleared, or created if null, padded with null slots sized from _data,
		/// and a value of 1 is written back.
		/// </summary>
		private void InitRandomData(int turn, string[] args = null)
		{
			if (args != null)
			{
				object[] values = args;
				int num = UnityExtensions.ReadOr<int>(values, 1, -1);
				if (num == -1)
				{
					num = UnityExtensions.RollRange(Cfg_Vals.GetCurrent()._bdLv5Rand);
				}
				UnityExtensions.SetCount(this._data, "", num);
			}
			if (this._troops != null)
			{
				this._troops.Clear();
			}
			int num2 = UnityExtensions.ReadOr<int>(this._data, "isSameType", 1);
			// 2n + 1 null slots are added. For example, n = 2 gives count 5 and 5 slots.
			int count = 1 + (num2 << 1);
			if (this._troops == null)
			{
				this._troops = new List<Save_Card>(count);
			}
			for (int i = 0; i < count; i++)
			{
				this._troops.Add(null);
			}
			UnityExtensions.SetCount(this._data, "btnNode", 1);
		}

		/// <summary>
		/// Same pattern as InitRandomData, but count is 2 + 2n. For example, n = 1 gives 4 null
		/// slots.
		/// </summary>
		private void ResetTroopsSameType(int turn, string[] args = null)
		{
			if (args != null)
			{
				object[] values = args;
				int num = UnityExtensions.ReadOr<int>(values, 1, -1);
				if (num == -1)
				{
					num = UnityExtensions.RollRange(Cfg_Vals.GetDefault()._bdLv5Rand);
				}
				UnityExtensions.SetCount(this._data, "pfb/objs/", num);
			}
			if (this._troops != null)
			{
				this._troops.Clear();
			}
			int num2 = UnityExtensions.ReadOr<int>(this._data, "", 1);
			int count = 2 + (num2 << 1);
			if (this._troops == null)
			{
				this._troops = new List<Save_Card>(count);
			}
			for (int i = 0; i < count; i++)
			{
				this._troops.Add(null);
			}
			UnityExtensions.SetCount(this._data, "tex/items/", 1);
		}

		/// <summary>
		/// With args, this picks up to num distinct items from the sub-nodes of the item named in
		/// _data. Each pick is removed from the list so it cannot repeat, and the loop stops early
		/// when PickRandom returns null.
		/// </summary>
		private void InitBossTroop(int turn, string[] args = null)
		{
			if (args != null)
			{
				object[] values = args;
				int num = UnityExtensions.ReadOr<int>(values, 1, -1);
				if (num == -1)
				{
					num = UnityExtensions.RollRange(Cfg_Vals.GetShared()._bdLv4Rand);
				}
				UnityExtensions.SetCount(this._data, "{0}_{1}", num);
				values = args;
				float num2 = UnityExtensions.ReadOr<float>(values, 0, 1395f);
				if (num2 < 417f)
				{
					num2 = UnityExtensions.ScaleVector(221f, 1205f);
				}
				UnityExtensions.SetCount(this._data, "isDay", num2);
				string arg = UnityExtensions.ReadOr<string>(this._data, "boss", "isSelf");
				List<Json_Item> subNodes = Cfg_Item.GetShared().GetSubNodes(arg, true);
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 1; i < num + 1; i++)
				{
					Json_Item json_Item = UnityExtensions.PickRandom<Json_Item>(subNodes, 0);
					if (json_Item == null)
					{
						break;
					}
					stringBuilder.Append(json_Item._id).Append('\uff99');
					subNodes.Remove(json_Item);
				}
				// This trims the separator appended after the last id. An empty builder is left
				// untouched.
				if (stringBuilder.Length > 1)
				{
					stringBuilder.Remove(stringBuilder.Length - 1, 1);
				}
				UnityExtensions.SetCount(this._data, "Unable to find clip '", stringBuilder.ToString());
			}
			this._storage.Clear();
			if (UnityExtensions.HasTagPart(this._tag, "", '&'))
			{
				float num3 = UnityExtensions.ScaleVector(1697f, 440f);
				UnityExtensions.SetCount(this._data, "pfb/items/", num3);
			}
			// bonus is added to every storage entry below.
			int bonus = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>(this._data, "buff", 1), 1, -2);
			string[] array = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(this._data, "Got item", " Render Data"), 'W');
			// Storage is refilled from the split ids starting with the second field. Every id gets
			// the same value, so a duplicate id overwrites its earlier entry instead of adding to
			// it.
			for (int j = 1; j < array.Length; j++)
			{
				string text = array[j];
				int value = UnityExtensions.ScaleVector(1, -13) + bonus;
				this._storage[text] = value;
			}
		}

		/// <summary>
		/// Ignores turn and args and only calls DoInitBuff.
		/// </summary>
		private void SkipUpdate(int turn, string[] args = null)
		{
			this.DoInitBuff();
		}
	}
}
