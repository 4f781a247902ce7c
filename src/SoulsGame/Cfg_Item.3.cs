/*
 * Keeps one shared Cfg_Item asset, loaded on first request from a Resources asset named after the
 * class, and looks items up by id in a Hashtable that each FindItemByKey method prepares before
 * reading. A lookup returns null when the id is absent or the stored value is not a Json_Item.
 * CompareItemSortOrder resolves alias keys and then uses these lookups to order two item ids.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame {
    public partial class Cfg_Item : ScriptableObject, IPoolable {

        public Json_Item FindItemByKeyB(string id) {
            EnsureItemTable();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// If Resources.Load finds no asset, _inst stays null and the next call tries the load
        /// again.
        /// </summary>
        public static Cfg_Item get_Instance() {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
            return _inst;
        }

        public Json_Item FindItemByKeyE(string id) {
            EnsureItemIndex();
            return _bufItems[id] as Json_Item;
        }

        public Json_Item FindItemByKeyC(string id) {
            EnsureItemCache();
            return _bufItems[id] as Json_Item;
        }

        public Json_Item FindItemByKeyJ(string id) {
            EnsureItemBufferFromSecond();
            return _bufItems[id] as Json_Item;
        }

        public Json_Item FindItemByKeyD(string id) {
            EnsureItemsLoaded();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// Returns the difference of the two sort orders, so a at 3 and b at 7 gives -4 and a sorts
        /// first.
        /// </summary>
        public static int CompareItemSortOrder(string a, string b) {
            var he = SortKeyRules.IsAliasKey(a)
                ? LoadInstanceAlt().FindItemByCode(SortKeyRules.ResolveAliasKey(a))
                : LoadInstanceB().GetItemById2(a);
            var me = SortKeyRules.IsAliasKey(b)
                ? Inst.FindItemByCode(SortKeyRules.ResolveAliasKey(b))
                : LoadInstanceC().EnsureItemBufferOnce(b);
            return he._sortOrder - me._sortOrder;
        }

        private void EnsureItemTable() {
            // The table is built only while it is null, so later changes to _initItems are not
            // picked up, and a duplicate _id keeps the last entry.
            if (_bufItems == null) {
                _bufItems = new Hashtable(166);
                foreach (var v in _initItems)
                    _bufItems[v._id] = v;
            }
        }

        public Json_Item FindItemByKeyF(string id) {
            EnsureItemsReady();
            return _bufItems[id] as Json_Item;
        }

        public Json_Item FindItemByKeyG(string id) {
            EnsureItemBuffer2();
            return _bufItems[id] as Json_Item;
        }

        public Json_Item FindItemByKeyH(string id) {
            EnsureItemsBuilt();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// Shares _inst with get_Instance, so whichever runs first loads the asset for both.
        /// </summary>
        public static Cfg_Item LoadInstance() {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
            return _inst;
        }

        /// <summary>
        /// Any table already built in _bufItems is left as it is.
        /// </summary>
        public void ClearInitItems2() {
            _initItems = new Json_Item[0];
        }

        public Json_Item FindItemByKeyI(string id) {
            EnsureItemsIndexed();
            return _bufItems[id] as Json_Item;
        }
    }
}
