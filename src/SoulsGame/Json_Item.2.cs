/*
 * Item data accessors for localized name and description, weight, a use-command check and
 * per-level object modifier arrays, which are split on first request and cached in _rtObjMod.
 */
using UnityEngine;

namespace SoulsGame
{
	public partial class Json_Item : IIndexed
	{
		public string GetDescLocalized()
		{
			return UnityExtensions.Localize(_desc);
		}

		public int GetWeight2()
		{
			return _weight;
		}

		public bool HasObjModsOrNull()
		{
			return _objMod == null || _objMod.Length > 1;
		}

		public string GetNameTextAlt()
		{
			return UnityExtensions.Localize(_name);
		}

		public bool HasUseCmd()
		{
			return UnityExtensions.HasText(_useCmd);
		}

		public bool HasObjModsAny()
		{
			return _objMod != null && _objMod.Length != 0;
		}

		public Json_XObjMod[] GetObjModsFromZero(int lv = -1)
		{
			if (_objMod == null || _objMod.Length < 1)
			{
				return null;
			}
			if (lv == -1)
			{
				lv = 0;
			}
			// All entries are split together on the first call, and later calls reuse the cache.
			if (_rtObjMod == null)
			{
				_rtObjMod = new Json_XObjMod[_objMod.Length][];
				for (int i = 0; i < _objMod.Length; i++)
				{
					_rtObjMod[i] = ModApplier.splitSelectedObjMod(_objMod[i], 0);
				}
			}
			// Out-of-range levels are clamped; with three entries, lv 5 returns index 2.
			lv = Mathf.Clamp(lv, 0, _objMod.Length - 1);
			return _rtObjMod[lv];
		}

		public bool HasEmptyTag()
		{
			return _tag.Contains("");
		}
	}
}
