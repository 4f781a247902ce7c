/*
 * Builds, reads and rebuilds '+'-separated item keys (id, count, enchant, tag, defect) and uses
 * them to grant chest loot and collected items. GrantChestLoot picks entries from a quest's
 * weighted chest list, turns equipment into keys through BuildItemKey and records counters before
 * granting packs. The rest are position helpers: a range check against the game context, a
 * zone-of-control test, placement checks that return a message string or "true", and casts that
 * stop a move at scene or abyss geometry.
 */
using System.Collections.Generic;
using System.Text;
using SoulsGame;
using UnityEngine;

public static partial class CardDraw
{
    public static string BuildItemKey(this string id,
        int count = 0,
        string enchant = null,
        float defectRate = 0.65f,
        string tag = null)
    {
        Json_Item item = Cfg_Item.Inst.FindItem(id);
        if (item == null) {
            UnityExtensions.Log(id, Color.red, "no item cfg : ");
            return null;
        }
        // Non-equipment returns the bare id with no '+', so IsItemKey is false for it and
        // GetItemId must not be called on it.
        if (!item.rIsEquip) {
            return id;
        }
        // With no enchant given, one is picked from the "enchant" group only when ScaleVector(0,
        // 1) is below the configured rate. A given name that is not itself a true name is treated
        // as a group; an empty group clears the enchant to "".
        if (UnityExtensions.IsEmpty(enchant)){
            if (UnityExtensions.ScaleVector(0f, 1f) < Cfg_Vals.Inst._enchantEquipRate) {
                enchant = UnityExtensions.PickWeighted<Json_TrueName>(
                    Cfg_TrueName.Inst.GetStackableItems("enchant", false), 0)._id;
            }
        }
        else if (Cfg_TrueName.Inst.PeekTrueName(enchant) == null) {
            List<Json_TrueName> candidates = Cfg_TrueName.Inst.GetStackableItems(enchant, false);
            if (candidates.Count > 0) {
                enchant = UnityExtensions.PickWeighted<Json_TrueName>(candidates, 0)._id;
            }
            else {
                enchant = "";
            }
        }
        string defect = "";
        // A defect can only be added to an enchanted item, with chance defectRate (0.65 by
        // default).
        if (UnityExtensions.HasText(enchant) 
            && UnityExtensions.ScaleVector(0f, 1f) < defectRate) {
            defect = UnityExtensions.PickWeighted<Json_TrueName>(
                Cfg_TrueName.Inst.GetStackableItems("defect", false), 0)._id;
        }

        // Key layout is id+count+enchant+tag+defect, with empty slots kept, e.g. "sword" with
        // enchant "fire" and no tag or defect gives "sword+0+fire++".
        StringBuilder builder = new StringBuilder();
        builder.Append(id).
            Append('+').Append(count);
        builder.Append('+').Append(enchant ?? "");
        builder.Append('+').Append(tag ?? "");
        builder.Append('+').Append(defect);
        return builder.ToString();
    }

    public static bool IsItemKey(this string key)
    {
        return key.IndexOf('+') != -1;
    }

    /// <summary>
    /// Precondition: the key contains '+'. Otherwise IndexOf returns -1 and Substring throws.
    /// </summary>
    public static string GetItemId(this string key)
    {
        int index = key.IndexOf('+');
        return key.Substring(0, index);
    }
    
    public static (Json_Item, int, Json_TrueName, string, Json_TrueName) ParseItemKey(
        this string key)
    {
        // Missing trailing parts fall back to defaults, so a short key still parses. The count
        // defaults to 0, and the enchant, tag and defect default to null. Empty enchant or defect
        // ids also yield null.
        string[] parts = key.Split('+');
        string id = UnityExtensions.ReadOr<string>(parts, 0, "");
        Json_Item item = Cfg_Item.Inst.FindItem(id);
        int count = UnityExtensions.ReadOr<int>(parts, 1, 0);
        string enchantId = UnityExtensions.ReadOr<string>(parts, 2, null);
        Json_TrueName enchant = UnityExtensions.HasText(enchantId) ? Cfg_TrueName.Inst.PeekTrueName(enchantId) : null;
        string tag = UnityExtensions.ReadOr<string>(parts, 3, null);
        string defectId = UnityExtensions.ReadOr<string>(parts, 4, null);
        Json_TrueName defect = UnityExtensions.HasText(defectId) ? Cfg_TrueName.Inst.PeekTrueName(defectId) : null;
        return (item, count, enchant, tag, defect);
    }

    /// <summary>
    /// Inverse of ParseItemKey. Item1 must be non-null; null enchant, tag or defect are written as
    /// empty slots so the five-part layout stays intact.
    /// </summary>
    public static string ToItemKey(
        this (Json_Item, int, Json_TrueName, string, Json_TrueName) parsed)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(parsed.Item1._id).
            Append('+').Append(parsed.Item2);
        builder.Append('+').Append(parsed.Item3 != null ? parsed.Item3._id : "");
        builder.Append('+').Append(parsed.Item4 ?? "");
        builder.Append('+').Append(parsed.Item5 != null ? parsed.Item5._id : "");
        return builder.ToString();
    }

    public static void GrantChestLoot
        (this Json_Quest quest, string chestKey,
        int count,
        float keepChance = -1)
    {
        string items = "";
        // Unknown chest keys fall back to the first chest's item list.
        switch (chestKey)
        {
            case "chest0":
                items = quest._chestItems0;
                break;
            case "chest1":
                items = quest._chestItems1;
                break;
            case "chest2":
                items = quest._chestItems2;
                break;
            default:
                items = quest._chestItems0;
                break;
        }

        // Each of the count iterations draws one entry. Drawn results are summed in gained, keyed
        // by item key or currency name, so repeated identical keys stack into one grant.
        var pool = UnityExtensions.ParseWeighted(items, ',');
        Dictionary<string, int> gained =
            new Dictionary<string, int>(16);
        for (int i = 0; i < count; i++) {
            string entry = UnityExtensions.PickWeighted<string>(pool, 0).Item1;
            // Currency entries are read as "name min max" split on spaces, with min and max
            // defaulting to 1. For "gold 5 10" the amount comes from ScaleVector(5, 11).
            if(entry.Contains("soul") || entry.Contains("gold")){
                string[] parts = UnityExtensions.SplitTrimmed(entry, ' ');
                int min = UnityExtensions.ReadOr<int>(parts, 1, 1);
                int max = UnityExtensions.ReadOr<int>(parts, 2, 1);
                int amount = UnityExtensions.ScaleVector(min, max + 1);
                UnityExtensions.SetEntry(
                    gained, parts[0],
                    UnityExtensions.ReadOr<int>(gained, parts[0], 0) + amount);
                GameState.AddCounter(
                    "getItem", parts[0],
                    amount, true);
            }
            else{
                string itemId = entry;
                Json_Item found = Cfg_Item.Inst.
                    FindItem(
                        itemId);
                // An exact item id wins. Otherwise the entry is looked up as a group and one
                // member is picked by weight.
                List<Json_Item> candidates =
                    new List<Json_Item>(8);
                if (found != null) {
                    candidates.Add(found);
                }
                else {
                    candidates = Cfg_Item.Inst.GetStackableItems(
                        itemId, false);
                }

                if (candidates.Count >= 1) {
                    var picked = UnityExtensions.PickWeighted<Json_Item>(candidates, 1);
                    string itemKey = picked._id.
                        BuildItemKey();
                    if (itemKey != null){
                        UnityExtensions.SetEntry(
                            gained, itemKey,
                            UnityExtensions.ReadOr<int>(gained, itemKey, 0) + 1);
                    }
                    // The counter is recorded with the plain item id, not the built key, and
                    // before the keep roll below, so items that end up not granted are still
                    // counted.
                    GameState.AddCounter(
                        "getItem",
                        picked._id, 1, true);
                }
            }
        }

        foreach (KeyValuePair<string, int> pair in
            gained) {
            // Each stacked reward is granted only when ScaleVector(0, 1) is at or above
            // keepChance. Otherwise it is still shown, with the final flag set to false, and
            // nothing is added.
            if (UnityExtensions.ScaleVector(0f, 1f) >= keepChance) {
                GameState.AddPack(
                    pair.Key, pair.Value);
                ShowReward(
                    "Got item", pair.Key, 
                    pair.Value, true);
            }
            else {
                ShowReward(
                    "Got item", pair.Key, 
                    pair.Value, false);
            }
        }
    }

    /// <summary>
    /// Unlike GrantChestLoot there is no roll here. Every entry is added, shown and counted with
    /// its full amount.
    /// </summary>
    public static void GrantCollectedItems(
        this Dictionary<string, int> items) {
        foreach (var pair in
            items) {
            GameState.AddPack(
                pair.Key, pair.Value);
            ShowReward(
                "Got item", pair.Key, 
                pair.Value, true);
            GameState.AddCounter(
                "getItem",
                pair.Key, pair.Value, true);
        }
    }

    public static void
        ShowGameUi(this string uiKey,
            object data)
    {   
        GameObject prefab = null;
        // Only "unlock" and "collect" are handled. Any other key leaves prefab null, and the
        // GetComponent call then throws.
        switch(uiKey)
        {
            case "unlock":
                prefab = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._uiGame_unlock.loaded);
                break;
            case "collect":
                prefab = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._uiGame_collect.loaded);
                break;
        }
        prefab.GetComponent<Ui_Generic>().init(data);
    }

    public static bool IsWithinRange(
        this Vector3 position,
        float range)
    {
        // The distance is measured in the XY plane only, because the Vector2 cast drops z. Squared
        // lengths avoid a square root, and the boundary itself counts as out of range.
        if (((Vector2)(GameFlow.Context.transform.position -
            position)).sqrMagnitude <
            range * range)
        {
            return true;
        }
        return false;
    }
    
    public static bool IsInZoneOfControl(
        this Vector3 position)
    {

        foreach (var obj in Game_XObj.AllObjects) {
            var radius = CalcStat(
                    obj, ModType.zoc, 0f);
            
            // Objects whose zone-of-control stat is below 64 are ignored, so small or absent zones
            // never block.
            if (radius < 64) continue;
            if (((Vector2)(obj.transform.position -
                 position)).sqrMagnitude < radius * radius)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Callers test the result against the string "true". Any other value is a message to show.
    /// </summary>
    public static string CheckPlacement(this Vector3 position,float radius)
    {
        if (GameFlow.CameraBounds.GetGridAt(position) == null)
        {
            return "超出边界";
        }
        
        int mask = LayerUtil.ToLayerMask(LayerKind.scene) | LayerUtil.ToLayerMask(LayerKind.abyss);
        mask |= LayerUtil.ToLayerMask(LayerKind.Team);
        mask |= LayerUtil.ToLayerMask(LayerKind.team_1);
        
        // A cast with distance 0 works as an overlap test of the circle at the position. It covers
        // scene, abyss and both team layers.
        if (Physics2D.CircleCast(position, radius,
            Vector2.up, 0, mask))
        {
            return "必须放置于空地";
        }
        return "true";
    }

    private static string CheckPlacementBox(
        this Vector3 position,
        float radius)
    {
        if (GameFlow.CameraBounds.GetGridAt(position) == null)
        {
            return "超出边界";
        }

        int mask = LayerUtil.ToLayerMask(LayerKind.scene) | LayerUtil.ToLayerMask(LayerKind.abyss);
        mask |= LayerUtil.ToLayerMask(LayerKind.Team);
        mask |= LayerUtil.ToLayerMask(LayerKind.team_1);

        // Doubling turns the radius into the box side length, so the box fully encloses the circle
        // of that radius.
        radius *= 2;
        if (Physics2D.BoxCast(position,
            new Vector2(radius, radius), 0, Vector2.up,
            0, mask))
        {
            return "必须放置于空地";
        }

        return "true";
    }

    public static Vector3 LinecastHitPoint(
        this Vector3 from, Vector3 to)
    {
        // Only scene and abyss layers stop the line. Units on team layers do not.
        int mask = LayerUtil.ToLayerMask(LayerKind.scene) | LayerUtil.ToLayerMask(LayerKind.abyss);
        RaycastHit2D hit = Physics2D.Linecast(from,
            to, mask);
        if (!hit)
        {
            return to;
        }

        return ToPosition((Vector3)hit.point);
    }
    
    public static Vector3 CircleCastHitPoint(
        this Vector3 from, Vector3 to,float radius)
    {
        int mask = LayerUtil.ToLayerMask(LayerKind.scene) | LayerUtil.ToLayerMask(LayerKind.abyss);
        // Converting to Vector2 drops z, so the cast and its distance are planar. If from equals
        // to, direction is zero and the cast has zero length.
        Vector2 delta = to - from;
        Vector2 direction = delta.normalized;
        float distance = delta.magnitude;
        RaycastHit2D hit = Physics2D.CircleCast(from,
            radius, direction,
            distance, mask);
        if (!hit)
        {
            return to;
        }

        // The centroid is the circle's center at contact, pulled back 4 units along the path. For
        // example, a move from (0,0) to (100,0) with radius 10 against a wall at x=50 hits with
        // centroid x=40 and passes x=36 to ToPosition.
        return ToPosition((Vector3)(hit.centroid - direction * 4f));}
}
