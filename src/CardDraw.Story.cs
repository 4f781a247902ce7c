/*
 * Static extension helpers for card skills, guides, stories and named one-shot events.
 * PreloadSkillAssets loads the effect prefabs, textures and sound clips named by a card's skill
 * data. TryShowGuide and TryShowStory open the guide or story UI through ShowUi once their checks
 * pass. RegisterEvent and Dispatch share the PendingEvents table, so actions queued under a name
 * run once, on the next dispatch of that name. The remaining static fields hold per-key state for
 * texts, floating messages and typewriter enumerators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SoulsGame;

public static partial class CardDraw
{
    public static void PreloadSkillAssets(this SoulsGame.Save_Card card)
    {
        // Each of the four effect slots is a pair of prefab name and texture name. The texture is
        // requested only when the prefab name has text, so a slot with an empty prefab name skips
        // both loads.
        SoulsGame.Json_CardSkill jsonDataCardSkill = card._cardSkill;
        var fx = jsonDataCardSkill.rFx;
        if (UnityExtensions.HasText(fx.Item1))
        {
            UnityExtensions.LoadResource<GameObject>(fx.Item1, "pfb/fx/", false);
            UnityExtensions.GetTexture(fx.Item2, "tex/fx/", false);
        }
        fx = jsonDataCardSkill.rFxCast;
        if (UnityExtensions.HasText(fx.Item1))
        {
            UnityExtensions.LoadResource<GameObject>(fx.Item1, "pfb/fx/", false);
            UnityExtensions.GetTexture(fx.Item2, "tex/fx/", false);
        }
        fx = jsonDataCardSkill.rFxHit;
        if (UnityExtensions.HasText(fx.Item1))
        {
            UnityExtensions.LoadResource<GameObject>(fx.Item1, "pfb/fx/", false);
            UnityExtensions.GetTexture(fx.Item2, "tex/fx/", false);
        }
        fx = jsonDataCardSkill.rFxEnd;
        if (UnityExtensions.HasText(fx.Item1))
        {
            UnityExtensions.LoadResource<GameObject>(fx.Item1, "pfb/fx/", false);
            UnityExtensions.GetTexture(fx.Item2, "tex/fx/", false);
        }
        (_, string[] preSndList, string[] postSndList, string[] loopSndList) = jsonDataCardSkill.rSndData;
        if (UnityExtensions.HasItems(preSndList))
        {
            foreach (var iter in preSndList)
            {
                UnityExtensions.GetAudioClip(iter, "audio/snd/", false);
            }
        }
        if (UnityExtensions.HasItems(postSndList))
        {
            foreach (var iter in postSndList)
            {
                UnityExtensions.GetAudioClip(iter, "audio/snd/", false);
            }
        }
        if (UnityExtensions.HasItems(loopSndList))
        {
            foreach (var iter in loopSndList)
            {
                UnityExtensions.GetAudioClip(iter, "audio/snd/", false);
            }
        }
    }
    public static bool TryShowGuide(this string guideKey)
    {
        // guide_3 needs guide_1 at step 1 or more, guide_relicBtn needs guide_deck, and
        // guide_relicBtnBt needs both guide_1 and guide_3. Any other key goes straight to the
        // already-shown check.
        switch (guideKey)
        {
            case "guide_3":
                if (GameState.GetGuideStep("guide_1") < 1)
                    return false;
                break;
            case "guide_relicBtn":
                if (GameState.GetGuideStep("guide_deck") < 1)
                    return false;
                break;
            case "guide_relicBtnBt":
                if (GameState.GetGuideStep("guide_1") < 1)
                    return false;
                if (GameState.GetGuideStep("guide_3") < 1)
                    return false;
                break;
        }
        // A step above zero means the guide was already reached, so it is not shown again and
        // false is returned.
        if (GameState.GetGuideStep(guideKey) > 0)
            return false;
        ShowUi(SoulsGame.Cfg_BasePfb.Inst.ActiveUi._guide.loaded, guideKey, true);
        return true;
    }
    public static bool TryShowStory(this string key, System.Action onEnd = null)
    {
        ConfigEntry entry = ConfigEntry.FindEntryStrict(key);
        if (entry == null)
            return false;
        // The story UI receives the entry and the optional callback together as one tuple. The
        // entry's key is marked only after the UI is shown.
        ShowUi(SoulsGame.Cfg_BasePfb.Inst.ActiveUi._story.loaded, (entry, onEnd), true);
        ConfigEntry.MarkEvent(entry.Key);
        return true;
    }
    public static bool IsStoryAllowed(this string key)
    {
        return true;
    }
    /// <summary>
    /// Maps event names to the actions waiting for their next Dispatch. A list is created on the
    /// first registration of a name.
    /// </summary>
    static readonly Dictionary<string, List<System.Action>> PendingEvents = new(8);
    /// <summary>
    /// Queues an action for the next Dispatch of the event (e.g. a guide shown on the next town entry).
    /// </summary>
    public static void RegisterEvent(this string eventName, System.Action action)
    {
        if (!PendingEvents.TryGetValue(eventName, out var list))
            PendingEvents[eventName] = list = new List<System.Action>(2);
        list.Add(action);
    }
    /// <summary>
    /// Runs the actions queued for the event once, in the order they were registered, and clears them.
    /// </summary>
    public static void Dispatch(this string eventName, object data)
    {
        if (!PendingEvents.TryGetValue(eventName, out var list))
            return;
        // The entry is removed before any action is invoked. An action that registers the same
        // event again therefore queues for the following Dispatch and does not change the list
        // being iterated. Null actions are skipped.
        PendingEvents.Remove(eventName);
        foreach (var action in list)
            action?.Invoke();
    }
    public static void ShowSystemMenuOnce()
    {
        // Nothing is shown while the recycler reports any active item.
        if (GameFlow.PoolRecycler.ActiveCount > 0)
            return;
        ShowUi(SoulsGame.Cfg_BasePfb.Inst.ActiveUi._sysMenu.loaded, null, true);
    }
    public static void CheckExpiry()
    {
        // When GameState reports this app version expired at the current time, a loaded prefab is
        // instantiated and scheduled for destruction.
        if (!GameState.IsExpired(Application.version, DateTime.Now.Ticks)) return;
        UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<GameObject>("d")), UnityExtensions.ScaleVector(1f, 5f));
    }
    static long LastTicks = -1;
    static long TickOffset = -1;

    static List<int> CumulativeWeights = new(128);

    static readonly string[] RoleTags = {
        "melee", "guard", "range", "aoe", "assist"};
    /// <summary>
    /// Per-key text state: the Text component, a message length, a flag and a reserved progress
    /// value, with capacity for 128 keys.
    /// </summary>
    static Dictionary<int, (Text comp, int msgLength, bool hasInter, int dstReservedProgress)> textCache = new(128);
    static Dictionary<int, TimedEffectQueue> FloatingMessages = new(128);

    const int reservedSeed = 8;
    /// <summary>
    /// Pairs each int key with an enumerator and a string.
    /// </summary>
    static Dictionary<int, (IEnumerator pid, string)> TypewriterRoutines = new();

}
