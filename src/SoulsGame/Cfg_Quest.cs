/*
 * A quest table stored as a ScriptableObject and reached through a lazily loaded shared instance.
 * Quest entries live in a serialized array; lookups by id and by tag go through a hashtable that
 * is built from that array on the first query and then reused. Inspector buttons count quests per
 * dungeon, merge entries read from a file into the array by id, or empty the array, all without
 * touching the hashtable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    [CreateAssetMenu(menuName = "Cfg/Cfg_Quest")]
    public class Cfg_Quest : ScriptableObject, IPoolable
    {
        #region Member

        private static Cfg_Quest _inst = null;

		#region Property
		
		public static Cfg_Quest Inst
        {
            get
            {
                if (_inst == null)
                {
                    // Loads the asset named after the class from a Resources folder; if none is
                    // found, the field stays null and the load is tried again on the next access.
                    _inst = Resources.Load<Cfg_Quest>(nameof(Cfg_Quest));
				}

                return _inst;
            }
        }
		
		#endregion
		
		#region Field
        
		[SerializeField] private Json_Quest[] _initQuests;
        private Hashtable _bufQuests = null;
		
		#endregion

		#region Method

		#region GM
		
		private void _InitHash()
        {
            if (_bufQuests == null)
            {
                _bufQuests = new Hashtable(128);
                foreach (var config in _initQuests)
                {
                    // Keyed by quest id, so when two entries share an id the later one in the
                    // array wins.
                    _bufQuests[config._id] = config;
                }
            }
        }

        [Button]
        public void SummarizeByKey0()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            StringBuilder sb = new StringBuilder();
            foreach (var data in _initQuests)
            {
                // Counts quests per dungeon value; three quests with the same dungeon end up
                // logged as that dungeon "x3".
                var cnt = UnityExtensions.ReadOr<int>(dic, data._dungeon, 0);
                UnityExtensions.SetEntry(dic, data._dungeon, ++cnt);
            }
            foreach (var kv in dic)
            {
                sb.Append($"{kv.Key} x{kv.Value}" + "\n");
            }
            Debug.Log(sb.ToString());
        }

        [Button]
        public void ReloadFromFile()
        {
            var loaded = ResourceLoader.LoadFromFile<Json_Quest[]>(ResourcePaths.BasePath + "/quest", false);
            if (loaded == null)
            {
                Debug.LogError("cfg file error");
                return;
            }
            foreach (var cfg in loaded)
            {
                QuestIdMatcher matcher = new QuestIdMatcher();
                matcher.Quest = cfg;
                // Entries whose id is empty are skipped, so they are never merged.
                if (!UnityExtensions.IsEmpty(matcher.Quest._id))
                {
                    // An existing entry with the same id is replaced in place, keeping its array
                    // position; an unknown id is appended at the end.
                    var (data, index) = UnityExtensions.FindWithIndex(_initQuests, matcher.MatchesId);
                    if (data != null)
                    {
                        _initQuests[index] = matcher.Quest;
                    }
                    else
                    {
                        _initQuests = UnityExtensions.Append(_initQuests, matcher.Quest);
                    }
                }
            }

            Debug.Log($"quest update : {_initQuests.Length}");
		}

        [Button]
        public void ResetTable()
        {
            _initQuests = new Json_Quest[0];
        }
		
		#endregion

		#region Finder

        private sealed class QuestIdMatcher
        {
            public Json_Quest Quest;

            internal bool MatchesId(Json_Quest val)
            {
                return val._id == Quest._id;
            }
        }
		
		#endregion

		public Json_Quest GetQuestByIdAlt(string key)
        {
            _InitHash();
            // The Hashtable indexer yields null for an unknown id, so a missing quest returns null
            // rather than throwing.
            return _bufQuests[key] as Json_Quest;
        }

        public List<Json_Quest> GetQuestsByTag(string tag, bool IncludeAll = false)
        {
            _InitHash();
            List<Json_Quest> list = new List<Json_Quest>(16);
            foreach (DictionaryEntry entry in _bufQuests)
            {
                var quest = entry.Value as Json_Quest;
                // With an empty tag every quest is returned. Tags are space-separated: for the
                // query "a b", a quest tagged "b c" passes when IncludeAll is false (any token
                // shared) but not when it is true (every token required).
                if (UnityExtensions.HasText(tag))
                {
                    if (!IncludeAll)
                    {
                        if (!UnityExtensions.ContainsAnyToken(quest._tag, tag, ' '))
                        {
                            continue;
                        }
                    }
                    else if (!UnityExtensions.ContainsAllTokens(quest._tag, tag, ' '))
                    {
                        continue;
                    }
                }
                list.Add(quest);
            }
            // Order follows hashtable enumeration, not the array.
            return list;
        }

        #endregion

        #endregion
    }
}
