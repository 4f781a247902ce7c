/*
 * Holds a ScriptableObject table of Json_WorldPos entries, which are looked up by _id through a
 * lazily filled Hashtable. The static getters share one cached asset. LoadMatchWorldPos merges
 * extra entries into _initWorldPosList. The listing methods filter table entries by game level
 * and, optionally, by tag.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Collections;

namespace SoulsGame
{
	/// <summary>
	/// 配置->世界坐标
	/// </summary>
	public partial class Cfg_WorldPos : ScriptableObject, IPoolable
	{
		/// <summary>
		/// Runs only while the table is null, so entries merged into the list later are not picked
		/// up by this method.
		/// </summary>
		private void EnsureBufferTableMid ()
		{
			if (_bufWorldPosTable == null) {
				_bufWorldPosTable = new Hashtable (104);
				for (var i = 0; i < _initWorldPosList.Length; ++i) {
					var worldPos = _initWorldPosList [i];
					// If two entries share an _id, the later one in the list overwrites the
					// earlier one.
					_bufWorldPosTable [worldPos._id] = worldPos;
				}
			}
		}
		public Json_WorldPos GetWorldPos (string id)
		{
			BuildIndexAll ();
			// The Hashtable indexer returns null for an unknown id, so a missing id yields null
			// rather than throwing.
			return _bufWorldPosTable [id] as Json_WorldPos;
		}
		public Json_WorldPos PeekWorldPos (string id)
		{
			EnsureTableBuilt ();
			return _bufWorldPosTable [id] as Json_WorldPos;
		}
		public Json_WorldPos QueryWorldPos (string id)
		{
			EnsureTableLoaded ();
			return _bufWorldPosTable [id] as Json_WorldPos;
		}
		public static Cfg_WorldPos GetInstance ()
		{
			// The four getters all share _inst. If Resources.Load finds nothing, _inst stays null
			// and the next call tries again.
			if (_inst == null)
				_inst = Resources.Load<Cfg_WorldPos> (typeof(Cfg_WorldPos).Name);
			return _inst;
		}
		public static Cfg_WorldPos GetSharedInstance ()
		{
			if (_inst == null)
				_inst = Resources.Load<Cfg_WorldPos> (typeof(Cfg_WorldPos).Name);
			return _inst;
		}
		public static Cfg_WorldPos GetCachedInstance ()
		{
			if (_inst == null)
				_inst = Resources.Load<Cfg_WorldPos> (typeof(Cfg_WorldPos).Name);
			return _inst;
		}
		public static Cfg_WorldPos GetDefaultInstance ()
		{
			if (_inst == null)
				_inst = Resources.Load<Cfg_WorldPos> (typeof(Cfg_WorldPos).Name);
			return _inst;
		}
		public void LoadMatchWorldPos ()
		{
			var loaded = ResourceLoader.Load<Json_WorldPos[]> (ResourcePaths.BasePath + "?", true);
			// A failed load logs an error and leaves the list untouched.
			if (loaded == null) {
				UnityEngine.Debug.LogError ("match");
				return;
			}
			for (var i = 0; i < loaded.Length; ++i) {
				var matcher = new IdMatcher ();
				matcher.cfg = loaded [i];
				// Entries with an empty _id are skipped entirely.
				if (!UnityExtensions.IsEmpty (matcher.cfg._id)) {
					var found = UnityExtensions.FindWithIndex (_initWorldPosList, matcher.MatchesId);
					var existing = found.Item1;
					var index = found.Item2;
					// The matched slot is replaced in place, and anything unmatched is appended.
					// For example, list [A,B] merged with [B2,C], where B2 matches B, gives
					// [A,B2,C].
					if (existing != null)
						_initWorldPosList [index] = matcher.cfg;
					else
						_initWorldPosList = UnityExtensions.Append (_initWorldPosList, matcher.cfg);
				}
			}
		}
		public void ResetInitListCopy ()
		{
			// Uses an empty array rather than null, so later loops over Length and Append still
			// work.
			_initWorldPosList = new Json_WorldPos[0];
		}
		public List<Json_WorldPos> ListZTagged (int gameLv, string tag, bool includeAll = false)
		{
			EnsureTableCompact ();
			var result = new List<Json_WorldPos> (42);
			// Hashtable enumeration order is unspecified, so the order of the results is too.
			foreach (DictionaryEntry entry in _bufWorldPosTable) {
				var worldPos = entry.Value as Json_WorldPos;
				// Entries above gameLv are dropped. With no tag text, every remaining entry is
				// returned.
				if (worldPos._gameLv <= gameLv) {
					if (UnityExtensions.HasText (tag)) {
						if (!includeAll) {
							if (!UnityExtensions.ContainsAnyTag (worldPos._tag, tag, 'z'))
								continue;
						} else if (!UnityExtensions.ContainsAllTags (worldPos._tag, tag, '!')) {
							continue;
						}
					}
					result.Add (worldPos);
				}
			}
			return result;
		}
		public List<Json_WorldPos> ListGTagged (int gameLv, string tag, bool includeAll = false)
		{
			BuildIndexAll ();
			var result = new List<Json_WorldPos> (100);
			foreach (DictionaryEntry entry in _bufWorldPosTable) {
				var worldPos = entry.Value as Json_WorldPos;
				if (worldPos._gameLv <= gameLv) {
					if (UnityExtensions.HasText (tag)) {
						// includeAll switches from the any-tag check to the all-tags check, and
						// each check passes its own separator character.
						if (!includeAll) {
							if (!UnityExtensions.ContainsAnyTag (worldPos._tag, tag, '\uff97'))
								continue;
						} else if (!UnityExtensions.ContainsAllTags (worldPos._tag, tag, 'g')) {
							continue;
						}
					}
					result.Add (worldPos);
				}
			}
			return result;
		}
	}
}
