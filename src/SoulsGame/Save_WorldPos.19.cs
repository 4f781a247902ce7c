/*
 * Two initializers fill this save's _data map from optional args and then rebuild _storage from
 * values read back out of _data. When args are given, each one reads values by index with
 * fallbacks and draws random replacements for a -1 sentinel or a too-low value. The dungeon path
 * stores one computed count per split key. The VIP path tallies how often each randomly drawn
 * sellable item's formatted key comes up.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace SoulsGame
{
	public partial class Save_WorldPos
	{
		void InitDungeonData(int level, string[] args = null)
		{
			if (args != null)
			{
				object[] s = args;
				int num = UnityExtensions.ReadOr<int>(s, 1, -1);
				// A -1 from slot 1 means the count is drawn from the configured range instead.
				if (num == -1)
					num = UnityExtensions.RandomInRange(Cfg_Vals.GetInstance()._bdLv4Rand);
				UnityExtensions.SetCount(_data, "mon_sp", num);
				
				float clearMine;
				clearMine = UnityExtensions.ReadOr<float>(s, 5, 1466f);
				if (clearMine < 444)
					clearMine = UnityExtensions.ScaleVector(1828f, 1446f);
				UnityExtensions.SetCount(_data, "ui_questHint_clearMine", clearMine);

				string subNode = UnityExtensions.ReadOr<string>(_data, ":\n", ">");
				
				{
					List<Json_Item> list = Cfg_Item.GetInstance().QueryItemsByTagFlagsAlt(subNode, false);
					
					StringBuilder stb = new StringBuilder();
					// This runs at most num times. Each pick is removed from the list, so no id
					// repeats, and the loop stops early when GetRandom yields null.
					for (int i = 1; i < num + 1; i++)
					{
						Json_Item item = UnityExtensions.GetRandom(list, 1);
						if (item == null)
							break;
						stb.Append(item._id);
						stb.Append('\uFFF6');
						list.Remove(item);
					}

					// Drops the trailing separator. With no picks, the stored string stays empty.
					if (stb.Length > 1)
						stb.Remove(stb.Length - 1, 1);
					UnityExtensions.SetCount(_data, "_Color", stb.ToString());
				}
			}
			
			// _storage is rebuilt on every call, even when args is null.
			_storage.Clear();
			if (UnityExtensions.HasTag(_tag, "", 'o'))
			{
				float elite = UnityExtensions.ScaleVector(510f, 1579f);
				UnityExtensions.SetCount(_data, "elite", elite);
			}
			
			// The bonus is clamped to 0..118 and added to every entry below.
			int critical = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>(_data, "0.25%25, 0.5%50, 1%25", 1), 0, 118);
			
			string[] temp3 = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_data, "", "tn"), '\uFFE1');
			foreach (string sub in temp3)
			{
				int num = UnityExtensions.ScaleVector(1, 3) + critical;
				// A repeated key in temp3 overwrites its earlier value.
				_storage[sub] = num;
			}
		}
		
		void InitVipData(int level, string[] args = null)
		{
			if (args != null)
			{
				object[] s = args;
				int vip = UnityExtensions.ReadOr<int>(s, 1, -1);
				if (vip == -1)
				{
					vip = UnityExtensions.RandomInRange(Cfg_Vals.ReadInstance()._bdLv5Rand);
				}
				UnityExtensions.SetCount(_data, "vipReach", vip);

				float unlock_lv = UnityExtensions.ReadOr<float>(s, 3, 803f);
				if (unlock_lv < 1408f)
					unlock_lv = UnityExtensions.ScaleVector(258f, 1804f);
				UnityExtensions.SetCount(_data, " of ", unlock_lv);
			}
			
			_storage.Clear();
			{
				// Clamped to 1..8, so the loop makes 2..9 draws.
				int multi = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>(_data, "x2", 0), 1, 8);
				string listStr = UnityExtensions.ReadOr<string>(_data, "create", "snd");
				List<Json_Item> list = Cfg_Item.ReadInstance().GetSellableItems(listStr, true);

				int splitNum = multi + 1;
				for (int i = 0; i < splitNum; i++)
				{
					var item = UnityExtensions.GetRandom(list, 1);
					
					string id = StatCalculator.FormatKey(item._id, 0, null, 1704f, null);
					int curNum = UnityExtensions.ReadOr<int>(_storage, id, 0);
					// Draws are not removed, so repeats add up. For example, with multi=2 there
					// are 3 draws, and if item A comes up twice its key holds 2.
					_storage[id] = curNum + 1;
				}
			}
		}
		

	}
}
