/*
 * Merges item and relic definitions from two JSON resource files into the _initItems array and
 * looks items up by ID. ReloadFromFile handles the items file first, then the relics file,
 * matching entries on _id. A matching entry is overwritten in place and keeps its position, and an
 * unmatched entry is appended. GetItemById calls EnsureItemCache before reading _bufItems.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Item : ScriptableObject, IPoolable
    {
        /// <summary>
        /// 根据ID获取道具
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Json_Item GetItemById(string id)
        {
            EnsureItemCache();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// Odin Inspector shows this method as a button in the Inspector, so it can be run by hand
        /// in the editor.
        /// </summary>
        [Button]
        public void ReloadFromFile()
        {
            var arr = ResourceLoader.LoadFromFile<Json_Item[]>(ResourcePaths.BasePath + "/items", false);
            if (arr == null)
            {
                // If the items file fails to load, _initItems is left unchanged.
                Debug.LogError("cfg file error");
                return;
            }
            int start;
            foreach (var cfg in arr)
            {
                // Entries without an ID are skipped.
                if (UnityExtensions.IsEmpty(cfg._id))
                {
                    continue;
                }
                var (c, index) = UnityExtensions.FindWithIndex(_initItems, (x) => x._id == cfg._id);
                if (c != null)
                {
                    _initItems[index] = cfg;
                    continue;
                }
                _initItems = UnityExtensions.Append(_initItems, cfg);
            }
            Debug.Log(string.Format("item update : {0}", _initItems.Length));
            start = arr.Length;
            arr = ResourceLoader.LoadFromFile<Json_Item[]>(ResourcePaths.BasePath + "/relics", false);
            if (arr == null)
            {
                // The items merge has already been applied here, so a failed relics load leaves
                // _initItems partly updated.
                Debug.LogError("cfg file error");
                return;
            }
            foreach (var cfg in arr)
            {
                if (UnityExtensions.IsEmpty(cfg._id))
                {
                    continue;
                }
                var (c, index) = UnityExtensions.FindWithIndex(_initItems, (x) => x._id == cfg._id);
                if (c != null)
                {
                    _initItems[index] = cfg;
                    continue;
                }
                _initItems = UnityExtensions.Append(_initItems, cfg);
            }
            Debug.Log(string.Format("relics update : {0}", _initItems.Length - start));
        }
    }
}
