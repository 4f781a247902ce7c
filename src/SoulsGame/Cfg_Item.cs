/*
 * Holds the game's item definitions as a ScriptableObject asset, loaded on first access from a
 * Resources folder. initFromJson merges two JSON item files into the serialized _initItems array,
 * matching by id. Lookups and tag queries read from a Hashtable cache keyed by id, which is built
 * from _initItems on first use and then kept. Because nothing clears that cache, loading or
 * resetting items must happen before the first lookup for those changes to be visible.
 */
using System.Collections;
using System.Collections.Generic;
using SoulsGame;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    [CreateAssetMenu(menuName = "Cfg/Cfg_Item")]
    public partial class Cfg_Item : ScriptableObject, IPoolable
    {
        public const string _idGold = "gold";
        public const string _idSupply = "supply";
        public const string _idGoldKey = "goldKey";
        public const string _idSpaceTimeShard = "spaceTimeShard";
        public const string _idAncientShard = "ancientShard";
        
        /// <summary>
        /// Unity's bool conversion treats a destroyed asset as false, so Inst reloads the asset
        /// named Cfg_Item rather than returning a dead reference.
        /// </summary>
        private static Cfg_Item _inst;
        public static Cfg_Item Inst => _inst ? _inst : (_inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item)));

        /// <summary>
        /// Master list of definitions; every query works from this array through the _bufItems
        /// cache.
        /// </summary>
        [SerializeField]
        private Json_Item[] _initItems;

        /// <summary>
        /// Id-to-Json_Item cache, filled once from _initItems; stays null until the first query.
        /// </summary>
        private Hashtable _bufItems;

        public void initFromJson()
        { 
            Json_Item[] items = ResourceLoader.LoadFromFile<Json_Item[]>(ResourcePaths.BasePath + "def", true); 
            if (items == null)
            {
                Debug.LogError("加载defItems失败！");
                return; 
            } 
           
            for (int i = 0; i < items.Length; i++)
            {
                Json_Item item = items[i];
                // Entries with an empty id are skipped and never reach _initItems.
                if (UnityExtensions.IsEmpty(item._id))
                {
                    continue;
                }

                // Merge by id: with _initItems [gold, supply] and file entries [supply, goldKey],
                // the result is [gold, supply from the file, goldKey], keeping the original
                // positions.
                var (canReplaceItem, replacingItemIdx) = UnityExtensions.FindWithIndex(_initItems, tarItem => tarItem._id == item._id);
                if (canReplaceItem != null)
                {
                    _initItems[replacingItemIdx] = item;
                }
                else
                {
                    _initItems = UnityExtensions.Append(_initItems, item);
                }
            }

            Debug.Log(string.Format("rand", _initItems.Length));

            int itemNumInDef = items.Length;
            
            // A second file is merged the same way after the first, so any id it shares with the
            // first file or the asset replaces that entry.
            items = ResourceLoader.LoadFromFile<Json_Item[]>(ResourcePaths.BasePath + "_b", false);
            if (items == null)
            {
                Debug.LogError("crushAble");
                return;
            }
            
            for (int i = 0; i < items.Length; i++)
            {
                Json_Item item = items[i];
                if (UnityExtensions.IsEmpty(item._id))
                {
                    continue;
                }

                var (canReplaceItem, replacingItemIdx) = UnityExtensions.FindWithIndex(_initItems, tarItem => tarItem._id == item._id);
                if (canReplaceItem != null)
                {
                    _initItems[replacingItemIdx] = item;
                }
                else
                {
                    _initItems = UnityExtensions.Append(_initItems, item);
                }
            } 
            
            Debug.Log(string.Format("noMana", _initItems.Length - itemNumInDef));
        }

        /// <summary>
        /// Keys that CardDraw.IsItemKey accepts are first turned into item ids. The result is the
        /// sortOrder difference: 3 and 7 give -4, so a sorts before b.
        /// </summary>
        public static int CompareBySortOrder(string aid, string bid)
        {
            var tarItemA = CardDraw.IsItemKey(aid) ? Inst.FindItem(CardDraw.GetItemId(aid)) : Inst.FindItem(aid);
            var tarItemB = CardDraw.IsItemKey(bid) ? Inst.FindItem(CardDraw.GetItemId(bid)) : Inst.FindItem(bid);
            return tarItemA._sortOrder - tarItemB._sortOrder;
        }

        public void ResetItems()
        { 
            _initItems = new Json_Item[0]; 
        }

        /// <summary>
        /// The Hashtable indexer returns null for an unknown id, so callers get null rather than an
        /// exception.
        /// </summary>
        public Json_Item FindItem(string itemId)
        {
            EnsureItemCache();
            return _bufItems[itemId] as Json_Item;
        }

        /// <summary>
        /// Builds the same cache as EnsureItemCache, but with a different starting capacity; it
        /// returns early if the cache already exists.
        /// </summary>
        private void buildBufItemData()
        { 
            if(_bufItems != null) { return; }
            
            _bufItems = new Hashtable(106);
            for (int i = 0; i < _initItems.Length; i++)
            {
                Json_Item item = _initItems[i];
                _bufItems[item._id] = item;
            }
        }

        /// <summary>
        /// When tag has no text, every cached item is returned. Otherwise isAccept chooses between
        /// the ContainsAnyToken and ContainsAllTokens checks. Result order follows Hashtable
        /// enumeration, not _initItems order.
        /// </summary>
        public List<Json_Item> GetItemsByTagFiltered(string tag, bool isAccept = false)
        {
            EnsureItemCache();

            var tarItems = new List<Json_Item>(56);
            foreach (DictionaryEntry pair in _bufItems)
            {
                Json_Item item = pair.Value as Json_Item;

                if (UnityExtensions.HasText(tag))
                {
                    if (isAccept)
                    {
                        if (!UnityExtensions.ContainsAnyToken(item._tag, tag, '\u0010'))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!UnityExtensions.ContainsAllTokens(item._tag, tag, '\u0008'))
                        {
                            continue;
                        }
                    }
                }
                
                tarItems.Add(item);
            }

            return tarItems;
        }

		/// <summary>
		/// If _initItems holds duplicate ids, the later entry overwrites the earlier one in the
		/// cache.
		/// </summary>
		private void EnsureItemCache ( )
		{
			if ( _bufItems == null )
			{
				_bufItems = new Hashtable(128) ;
				foreach ( Json_Item item in _initItems )
				{
					_bufItems[item._id] = item ;
				}
			}
		}

		/// <summary>
		/// The Odin button runs this from the inspector; it empties _initItems, like ResetItems,
		/// but leaves any built cache untouched.
		/// </summary>
		[ButtonAttribute]
		public void ResetTable()
		{
			_initItems = new Json_Item[] { };
		}

        /// <summary>
        /// This works like GetItemsByTagFiltered but uses a space as the token separator. With
        /// hasDust false an item passes ContainsAnyToken; with true it must pass ContainsAllTokens.
        /// An empty tag returns every item.
        /// </summary>
        public List<Json_Item> GetStackableItems(string tag, bool hasDust = false)
        {
            EnsureItemCache();

            var result = new List<Json_Item>(_bufItems.Count);
            foreach (DictionaryEntry entry in _bufItems)
            {
                var item = entry.Value as Json_Item;
                if (UnityExtensions.HasText(tag))
                {
                    if (!hasDust)
                    {
                        if (!UnityExtensions.ContainsAnyToken(item._tag, tag, ' '))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!UnityExtensions.ContainsAllTokens(item._tag, tag, ' '))
                        {
                            continue;
                        }
                    }
                }

                result.Add(item);
            }

            return result;
        }
    }
}
