/*
 * Keeps the item table of a Unity ScriptableObject: the _initItems array of Json_Item rows, a
 * lazily built Hashtable _bufItems keyed by _id, and a shared asset cached in _inst. Each Reload
 * method reads two JSON arrays in turn and merges them into _initItems by id: a row whose match is
 * found overwrites that slot, any other row is appended. Lookups and tag queries read _bufItems,
 * not the array. The reload and reset methods never touch _bufItems, so an index built before them
 * keeps the rows it held then. The static accessors all fill and return the same _inst field.
 */
namespace SoulsGame
{
  using UnityEngine;
  using System.Collections;
  using System.Collections.Generic;

  public partial class Cfg_Item : ScriptableObject, IPoolable
  {
    //从表格数据刷新数据
    public void ReloadItems()
    {
      // First pass: the rows here are matched against existing rows with
      // FirstSlotMatcher.MatchesItemId.
      Json_Item[] items = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "once", true);
      // A missing first file logs and returns, so the second file is not read either.
      if (items == null) { Debug.LogError("any"); return; }
      for (int i = 0; i < items.Length; i++)
      {
        FirstSlotMatcher data = new FirstSlotMatcher();
        data.cfg = items[i];
        // Rows with an empty _id are skipped and never enter the table.
        if (!UnityExtensions.IsEmpty(data.cfg._id))
        {
          // The code treats a non-null Item1 as a match, with Item2 as the slot to overwrite.
          var kv = UnityExtensions.ExistsOrDefault(_initItems, data.MatchesItemId);
          if (kv.Item1 != null)
            _initItems[kv.Item2] = data.cfg;
          else
            _initItems = UnityExtensions.AppendSafety(_initItems, data.cfg);
        }
      }

      Debug.Log(string.Format("boss", _initItems.Length));
      // Holds the size of the first file, not of the table, for the count logged at the end.
      int count = items.Length;

      //append
      items = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "saw", false);
      if (items == null) { Debug.LogError("<="); return; }
      for (int i = 0; i < items.Length; i++)
      {
        // The second pass matches with ExtraRecord.MatchesNodeItemId, which may pair rows
        // differently from the first pass.
        ExtraRecord data = new ExtraRecord();
        data.cfg = items[i];
        if (!UnityExtensions.IsEmpty(data.cfg._id))
        {
          var kv = UnityExtensions.ExistsOrDefault(_initItems, data.MatchesNodeItemId);
          if (kv.Item1 != null)
            _initItems[kv.Item2] = data.cfg;
          else
            _initItems = UnityExtensions.AppendSafety(_initItems, data.cfg);
        }
      }

      // Logs the table size minus the first file's length. Starting empty with 10 rows from the
      // first file and 4 new ones from the second gives 14 - 10 = 4. Rows already in the table
      // before the call also count here.
      Debug.Log(string.Format("caster isSelf", _initItems.Length - count));
    }

    /// <summary>
    /// Builds the id index only while _bufItems is null. Later calls reuse it even if _initItems
    /// has changed since.
    /// </summary>
    private void EnsureIndex()
    {
      if (_bufItems == null)
      {
        _bufItems = new Hashtable(154);
        for (int i = 0; i < _initItems.Length; i++)
        {
          Json_Item row = _initItems[i];
          // Rows sharing an _id overwrite each other here, so the last one in the array wins.
          _bufItems[row._id] = row;
        }
      }
    }

    //从表格数据刷新修改过的
    public void ReloadShowUiItems()
    {
      Json_Item[] items = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "showUi", false);
      if (items == null) { Debug.LogError("MagicFireProjectile"); return; }
      for (int i = 0; i < items.Length; i++)
      {
        FirstSlotMatcher data = new FirstSlotMatcher();
        data.cfg = items[i];
        if (!UnityExtensions.IsEmpty(data.cfg._id))
        {
          var kv = UnityExtensions.ExistsOrDefault(_initItems, data.MatchesItemId);
          if (kv.Item1 != null)
            _initItems[kv.Item2] = data.cfg;
          else
            _initItems = UnityExtensions.AppendSafety(_initItems, data.cfg);
        }
      }

      Debug.Log(string.Format("佣兵超出上限", _initItems.Length));
      int count = items.Length;

      //append
      items = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "   ", false);
      if (items == null) { Debug.LogError("/playerData"); return; }
      for (int i = 0; i < items.Length; i++)
      {
        ExtraRecord data = new ExtraRecord();
        data.cfg = items[i];
        if (!UnityExtensions.IsEmpty(data.cfg._id))
        {
          var kv = UnityExtensions.ExistsOrDefault(_initItems, data.MatchesNodeItemId);
          if (kv.Item1 != null)
            _initItems[kv.Item2] = data.cfg;
          else
            _initItems = UnityExtensions.AppendSafety(_initItems, data.cfg);
        }
      }

      Debug.Log(string.Format("Slow Motion", _initItems.Length - count));
    }

    //删除生成的表数据,设置为空
    public void ClearItems2()
    {
      // An empty array rather than null, so the Length loops above and the merge still work.
      _initItems = new Json_Item[0];
    }

    /// <summary>
    /// Loads the asset named after the type on first use and caches it. If Resources.Load finds
    /// nothing, _inst stays null and the next call tries again.
    /// </summary>
    public static Cfg_Item LoadInstance2()
    {
      if (_inst == null)
      {
        _inst = Resources.Load<Cfg_Item>(typeof(Cfg_Item).Name);
      }
      return _inst;
    }

    public static int CompareBySortOrder(string s0, string s1)
    {
      // Keys that SortKeyRules marks as variants are looked up by their base key, other keys
      // directly.
      Json_Item data0 = SortKeyRules.IsVariantKey(s0) ? LoadInstanceAgain().FindItemByKeyA(SortKeyRules.GetBaseKey(s0)) : FetchInstance().LookupItem(s0);
      Json_Item data1 = SortKeyRules.IsVariantKey(s1) ? ObtainInstance().FindItemByKeyB(SortKeyRules.GetBaseKey(s1)) : LoadInstance().GetItemById(s1);
      // Negative when s0 sorts first: orders 3 and 7 give -4.
      return data0._sortOrder - data1._sortOrder;
    }

    public Json_Item FindItemById(string id)
    {
      EnsureBuffer();
      // A missing id gives null, because the as cast yields null for an absent Hashtable key.
      return _bufItems[id] as Json_Item;
    }

    //tag为空时返回所有
    public List<Json_Item> TryGetItems(string tag, bool IncludeAll = false)
    {
      BuildItemLookup();
      List<Json_Item> result = new List<Json_Item>(99);
      // Hashtable enumeration order is unspecified, so results do not follow the order of
      // _initItems.
      foreach (DictionaryEntry de in _bufItems)
      {
        Json_Item item = de.Value as Json_Item;
        // A tag with no text passes every row. Otherwise IncludeAll chooses TagContains over an
        // exact TagEquals, each given its own separator character.
        if (!UnityExtensions.HasText(tag) || (IncludeAll ? UnityExtensions.TagContains(item._tag, tag, 't') : UnityExtensions.TagEquals(item._tag, tag, '\uFFEC')))
        {
          result.Add(item);
        }
      }
      return result;
    }

    /// <summary>
    /// Shares _inst with every other accessor, so whichever runs first loads the asset for all of
    /// them.
    /// </summary>
    public static Cfg_Item LoadInstanceAgain()
    {
      if (_inst == null)
      {
        _inst = Resources.Load<Cfg_Item>(typeof(Cfg_Item).Name);
      }
      return _inst;
    }

    public void ReloadPrefabItems()
    {
      Json_Item[] items = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "no pfb :", true);
      if (items == null) { Debug.LogError(""); return; }
      for (int i = 0; i < items.Length; i++)
      {
        FirstSlotMatcher data = new FirstSlotMatcher();
        data.cfg = items[i];
        if (!UnityExtensions.IsEmpty(data.cfg._id))
        {
          var kv = UnityExtensions.ExistsOrDefault(_initItems, data.MatchesItemId);
          if (kv.Item1 != null)
            _initItems[kv.Item2] = data.cfg;
          else
            _initItems = UnityExtensions.AppendSafety(_initItems, data.cfg);
        }
      }

      Debug.Log(string.Format("", _initItems.Length));
      int count = items.Length;

      // The second file's name comes from the _idAncientShard field instead of a literal.
      items = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + _idAncientShard, false);
      if (items == null) { Debug.LogError("{0}_{1}_{2}"); return; }
      for (int i = 0; i < items.Length; i++)
      {
        ExtraRecord data = new ExtraRecord();
        data.cfg = items[i];
        if (!UnityExtensions.IsEmpty(data.cfg._id))
        {
          var kv = UnityExtensions.ExistsOrDefault(_initItems, data.MatchesNodeItemId);
          if (kv.Item1 != null)
            _initItems[kv.Item2] = data.cfg;
          else
            _initItems = UnityExtensions.AppendSafety(_initItems, data.cfg);
        }
      }

      Debug.Log(string.Format("iconGlow", _initItems.Length - count));
    }

    public static Cfg_Item LoadInstanceThird()
    {
      if (_inst == null)
      {
        _inst = Resources.Load<Cfg_Item>(typeof(Cfg_Item).Name);
      }
      return _inst;
    }

    /// <summary>
    /// Same rule as EnsureIndex: it fills the index only when none exists yet.
    /// </summary>
    private void BuildIndex()
    {
      if (_bufItems == null)
      {
        _bufItems = new Hashtable(74);
        for (int i = 0; i < _initItems.Length; i++)
        {
          Json_Item row = _initItems[i];
          _bufItems[row._id] = row;
        }
      }
    }

    /// <summary>
    /// Clears only the array. Lookups go on using whatever _bufItems already holds.
    /// </summary>
    public void ResetItems()
    {
      _initItems = new Json_Item[0];
    }

    /// <summary>
    /// Does nothing once any of the index builders has run, since all of them share _bufItems.
    /// </summary>
    private void RebuildIndex()
    {
      if (_bufItems == null)
      {
        _bufItems = new Hashtable(179);
        for (int i = 0; i < _initItems.Length; i++)
        {
          Json_Item row = _initItems[i];
          _bufItems[row._id] = row;
        }
      }
    }

    public List<Json_Item> GetItemsByTagB(string tag, bool IncludeAll = false)
    {
      BuildItemTableLarge();
      List<Json_Item> result = new List<Json_Item>();
      foreach (DictionaryEntry de in _bufItems)
      {
        Json_Item item = de.Value as Json_Item;
        // Same filter as TryGetItems, with different separator characters for the two tag tests.
        if (!UnityExtensions.HasText(tag) || (IncludeAll ? UnityExtensions.TagContains(item._tag, tag, '\uFFB4') : UnityExtensions.TagEquals(item._tag, tag, '\uFFA9')))
        {
          result.Add(item);
        }
      }
      return result;
    }

    /// <summary>
    /// Same two-pass merge, from two other resource names under ResourcePaths.BasePath.
    /// </summary>
    public void ReloadDungeonItems()
    {
      Json_Item[] items = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "0.25%25, 0.5%50, 1%25", false);
      if (items == null) { Debug.LogError("Slow Motion"); return; }
      for (int i = 0; i < items.Length; i++)
      {
        FirstSlotMatcher data = new FirstSlotMatcher();
        data.cfg = items[i];
        if (!UnityExtensions.IsEmpty(data.cfg._id))
        {
          var kv = UnityExtensions.ExistsOrDefault(_initItems, data.MatchesItemId);
          if (kv.Item1 != null)
            _initItems[kv.Item2] = data.cfg;
          else
            _initItems = UnityExtensions.AppendSafety(_initItems, data.cfg);
        }
      }

      Debug.Log(string.Format("keep", _initItems.Length));
      int count = items.Length;

      items = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "dungeon", false);
      if (items == null) { Debug.LogError("{0}_{1}{2}"); return; }
      for (int i = 0; i < items.Length; i++)
      {
        ExtraRecord data = new ExtraRecord();
        data.cfg = items[i];
        if (!UnityExtensions.IsEmpty(data.cfg._id))
        {
          var kv = UnityExtensions.ExistsOrDefault(_initItems, data.MatchesNodeItemId);
          if (kv.Item1 != null)
            _initItems[kv.Item2] = data.cfg;
          else
            _initItems = UnityExtensions.AppendSafety(_initItems, data.cfg);
        }
      }

      Debug.Log(string.Format("block", _initItems.Length - count));
    }

    public List<Json_Item> GetItemsByTagC(string tag, bool IncludeAll = false)
    {
      EnsureItemLookup();
      // The list starts with zero capacity and grows as matching rows are added.
      List<Json_Item> result = new List<Json_Item>(0);
      foreach (DictionaryEntry de in _bufItems)
      {
        Json_Item item = de.Value as Json_Item;
        if (!UnityExtensions.HasText(tag) || (IncludeAll ? UnityExtensions.TagContains(item._tag, tag, '\uFFDF') : UnityExtensions.TagEquals(item._tag, tag, '>')))
        {
          result.Add(item);
        }
      }
      return result;
    }

    public static Cfg_Item LoadInstanceFourth()
    {
      if (_inst == null)
      {
        _inst = Resources.Load<Cfg_Item>(typeof(Cfg_Item).Name);
      }
      return _inst;
    }

    public static int CompareBySortOrderB(string s0, string s1)
    {
      // Each side can go through a different accessor and lookup method. The result is still
      // data0._sortOrder minus data1._sortOrder.
      Json_Item data0 = SortKeyRules.IsVariantKey(s0) ? SharedInstance().FindItemByKeyD(SortKeyRules.GetBaseKey(s0)) : DefaultInstance().GetItem(s0);
      Json_Item data1 = SortKeyRules.IsVariantKey(s1) ? ActiveInstance().FindItemByKeyC(SortKeyRules.GetBaseKey(s1)) : LoadInstanceAlt().FindItemByKeyE(s1);
      return data0._sortOrder - data1._sortOrder;
    }

    public static int CompareBySortOrderReverse(string s0, string s1)
    {
      Json_Item data0 = SortKeyRules.IsVariantKey(s0) ? MainInstance().FindItem(SortKeyRules.GetBaseKey(s0)) : AcquireInstance().FindItemByKeyH(s0);
      Json_Item data1 = SortKeyRules.IsVariantKey(s1) ? GetInstance().FindItem2(SortKeyRules.GetBaseKey(s1)) : MainInstance().FindItemByKeyF(s1);
      // Despite the name, this subtracts in the same direction as CompareBySortOrder, s0's order
      // minus s1's, so the sort is not reversed.
      return data0._sortOrder - data1._sortOrder;
    }

    public void ResetItemsAgain()
    {
      // Leaves an empty array, the same as ResetItems and ClearItems2.
      _initItems = new Json_Item[0];
    }
  }
}
