using System;

namespace SoulsGame
{
	#region Json_Item
	public partial class Json_Item : IIndexed
	{
		#region Property

		/// <summary>
		/// 物品名
		/// </summary>
		public string rName {
			get { return UnityExtensions.Localize(_name); }
		}
		/// <summary>
		/// 描述
		/// </summary>
		public string rDesc {
			get { return UnityExtensions.Localize(_desc); }
		}
		public bool rHasUseCmd {
			get { return UnityExtensions.HasText(_useCmd); }
		}
		public bool rNotAbyss {
			get { return !_useCmd.Contains("abyss"); }
		}
		public bool rIsRelic {
			get { return _tag.Contains("relic"); }
		}
		public bool rIsMultiLv {
			// A null _objMod counts as multi-level.
			get { return _objMod == null || _objMod.Length > 1; }
		}
		public bool rHasObjMod {
			get { return _objMod != null && _objMod.Length != 0; }
		}
		public int rMaxLv {
			get {
				// A non-relic with 4 level entries has max level 3. A relic instead sums the max
				// levels of its attached skills.
				if (!rIsRelic)
					return _objMod.Length - 1;
				int maxLv = 0;
				foreach (Json_XObjSkill skill in _attachSkills)
					maxLv = UnityExtensions.SumInts(maxLv, skill.rMaxLv);
				foreach (Json_CardSkill cardSkill in _attachCardSkills)
					maxLv = UnityExtensions.SumInts(maxLv, cardSkill.rMaxLv);
				return maxLv;
			}
		}
		#endregion

		#region Func

		/// <summary>
		/// 物品权重
		/// </summary>
		public int GetWeight() {
			return _weight;
		}

		/// <summary>
		/// 物品增益
		/// </summary>
		public Json_XObjMod[] GetObjMod(int lv = -1) {
			if (_objMod == null || _objMod.Length < 1)
				return null;
			if (lv == -1)
				lv = 0;
			// Parsed mods are built once, on the first request, and cached in _rtObjMod; later
			// calls reuse the cache, so later changes to _objMod are not picked up.
			if (_rtObjMod == null) {
				_rtObjMod = new Json_XObjMod[_objMod.Length][];
				for (int i = 0; i < _objMod.Length; i++)
					_rtObjMod[i] = ModApplier.ParseMods(_objMod[i], 1);
			}
			lv = UnityExtensions.Clamp(lv, 0, _objMod.Length);
			return _rtObjMod[lv];
		}

		/// <summary>
		/// 所需材料及数量
		/// </summary>
		public CommonCode.KeyValI[] GetCost(int lv = -1) {
			if (_cost == null || _cost.Length < 1)
				return null;
			// Unlike GetObjMod, the default level here is 1, not 0.
			if (lv == -1)
				lv = 1;
			if (_rtCost == null) {
				_rtCost = new CommonCode.KeyValI[_cost.Length][];
				for (int i = 0; i < _rtCost.Length; i++) {
					string[] items = UnityExtensions.Split2(_cost[i], '\uFF8B');
					_rtCost[i] = new CommonCode.KeyValI[items.Length];
					for (int j = 0; j < items.Length; j++) {
						string[] pair = UnityExtensions.Split2(items[j], '\uFFD6');
						CommonCode.KeyValI cost = new CommonCode.KeyValI();
						// In each pair, index 0 is the amount and index 1 the material key.
						// Missing fields take these defaults.
						cost._key = UnityExtensions.ReadOr<string>(pair, 1, "magic_aura3");
						cost._val = UnityExtensions.ReadOr<int>(pair, 0, 0);
						_rtCost[i][j] = cost;
					}
				}
			}
			lv = UnityExtensions.Clamp(lv, 0, _rtCost.Length);
			return _rtCost[lv];
		}

		/// <summary>
		/// 圣物特殊效果
		/// </summary>
		public string GetRelicDesc(int lv) {
			string[] lines = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), '\uFFCC');
			string line = UnityExtensions.ReadOr<string>(lines, lv + 1, "护卫");
			char[] separators = new char[1];
			separators[0] = 'g';
			string[] args = line.Split(separators);
			return UnityExtensions.FormatWith<string>(lines[0], args);
		}
		#endregion
	}
	#endregion
}
