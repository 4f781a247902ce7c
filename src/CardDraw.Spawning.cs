/*
 * Spawns game objects, grid props, item and soul drops and UI panels, and also handles calendar
 * conversion and skill card draws. SpawnObj records the spawned id in GameState and, when asked,
 * moves the object to a free grid before instantiating and initialising it. DropSouls works out
 * how many soul drops to make and what grade each one is, then makes each drop through DropSoul.
 * TryDrawCards spends SkillExp and then opens a shared card choice panel for each offered card
 * through ShowUi.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public static partial class CardDraw
{
    public static SoulsGame.Game_XObj SpawnObj(this String id, Vector3 pos, int lv = 0, Hashtable args = null, bool isCheckPos = true, String monType = "", bool isStartAi = false, bool isForceMove = false, float extraSize = 0)
    {
        // Looks up the config for the id, then hands all other arguments through unchanged.
        return SpawnObj(SoulsGame.ObjectConfig.Inst.GetObjCfg(id), pos, lv, args, isCheckPos, monType, isStartAi, isForceMove, extraSize);
    }

    public static SoulsGame.Game_XObj SpawnObj(this SoulsGame.Json_XObj cfg, Vector3 pos, int lv = 0, Hashtable args = null, bool isCheckPos = true, String monType = "", bool isStartAi = false, bool isForceMove = false, float extraSize = 0)
    {
        // An empty monType records the id as the last monster, "elite" and "boss" record it in
        // their own fields, and any other type records nothing.
        if (isCheckPos)
        {
            if (UnityExtensions.IsEmpty(monType))
                GameState.LastGenMon = cfg._id;
            else if (monType == "elite")
                GameState.LastGenElite = cfg._id;
            else if (monType == "boss")
                GameState.LastGenBoss = cfg._id;
        }

        // The `|` is evaluated after `!=`, so the object is relocated when the placement check
        // does not return "true" or when isForceMove is set.
        if (isCheckPos)
            if (CheckPlacement(pos,
                    cfg._colSize + extraSize) !=
                "true" | isForceMove)
            {
                Vector3 startPos = SoulsGame.GameFlow.CameraBounds.GetStartGrid().rGridTrans.position;
                bool hasOption = false;
                Vector3 genPos = pos;
                // At most 30 grids are tried, and the first one that passes both tests wins.
                for (int i = 0; i < 30; i++)
                {
                    genPos = SoulsGame.GameFlow.CameraBounds.PickRandomGrid("", "").rGridTrans.position;
                    // 25600 is 160 squared, so a grid closer than 160 units to the start grid in x
                    // and y is skipped.
                    if (((Vector2) (genPos - startPos)).sqrMagnitude < 25600f) continue;
                    if (CheckPlacement(genPos, cfg._colSize + extraSize) != "true") continue;
                    hasOption = true;
                    break;
                }

                // When no grid is found, the object is never created, so callers must handle a
                // null result.
                if (!hasOption)
                {
                    UnityExtensions
                        .Log(String.Format("gen {0} at pos({1}, {2}) failed, its too large",
                                cfg._id, pos.x,
                                pos.y),
                            default, "");
                    return null;
                }

                pos = genPos;
            }

        GameObject pfb = UnityExtensions
                .LoadResource<GameObject>(
                    cfg._pfb, "pfb/objs/", false);
        // A missing prefab falls back to the shared base object prefab instead of failing.
        if (pfb == null) pfb = SoulsGame.Cfg_BasePfb.Inst._battle._objBase.loaded;
        GameObject game = MonoBehaviour.Instantiate(pfb);
        SoulsGame.Game_XObj script = game.GetComponent<SoulsGame.Game_XObj>();
        // init runs before the position is set, so it sees the prefab's own position and not pos.
        script.init(cfg, lv,
            args, isCheckPos,
            monType,
            extraSize);

        // Both this method and SpawnGridMisc pass the position through ToPosition before assigning
        // it.
        game.transform.position = ToPosition(
            pos);
        if (isStartAi) script.startAiAwake();

        return script;
    }

    public static GameObject SpawnGridMisc(this String name, Vector3 pos)
    {
        GameObject pfb = UnityExtensions
            .LoadResource<GameObject>(name,
                "pfb/gridMisc/", false);
        // Unlike SpawnObj, there is no fallback prefab here: the name is logged in red and null is
        // returned.
        if (pfb == null)
        {
            UnityExtensions
                .Log(name,
                    Color.red, "no pfb :");
            return null;
        }

        GameObject obj = MonoBehaviour.Instantiate(pfb);
        obj.transform.position =
            ToPosition(
                pos);
        return obj;
    }

    public static SoulsGame.Game_Drop DropGold(this Vector3 pos,
        (int, int) range, float dropForce = 0)
    {
        SoulsGame.Game_Drop gold =
            MonoBehaviour.Instantiate(UnityExtensions
                .LoadResource<GameObject>("drop_gold", "pfb/items/", false)).GetComponent<
                    SoulsGame.Game_Drop>();
        // The amount comes from UnityExtensions.ScaleVector called with the lower bound and the
        // upper bound plus one.
        gold.init("gold",
            UnityExtensions.ScaleVector(
                range.Item1,
                range.Item2 + 1),
            pos);
        // Only a force above 1 calls DropToGround, so the default of 0 leaves the drop where it
        // was placed.
        if (dropForce > 1)
        {
            gold.DropToGround(160, dropForce,
                UnityExtensions.ScaleVector(0.8f, 1.2f));
        }

        return gold;
    }

    public static SoulsGame.Game_Drop DropItem(this Vector3 pos, String itemTag,
        bool isRare = false, float dropForce = 0)
    {
        // isRare chooses between the rare and common prefab, and the drop always holds a count of
        // 1.
        SoulsGame.Game_Drop drop =
            MonoBehaviour.Instantiate(isRare
                ? UnityExtensions.LoadResource<GameObject>("drop_rare", "pfb/items/", false)
                : UnityExtensions.LoadResource<GameObject>("drop_common", "pfb/items/", false)).GetComponent<
                SoulsGame.Game_Drop>();

        drop.init(itemTag, 1, pos);
        if (dropForce > 1)
        {
            drop.DropToGround(160, dropForce,
                UnityExtensions.ScaleVector(0.8f, 1.2f));
        }

        return drop;
    }

    public static SoulsGame.Game_Drop DropSoul(this Vector3 pos,
        int grade, int count,
        float dropForce = 0)
    {
        string tag = "soul";

        // Grades 1 to 4 pick a coloured soul, and grade 0 or any other value keeps the plain
        // "soul" tag. The prefab name is "drop_" plus the tag.
        switch (grade)
        {
            case 1:
                tag = "soulBlue";
                break;
            case 2:
                tag = "soulRed";
                break;
            case 3:
                tag = "soulPurple";
                break;
            case 4:
                tag = "soulGold";
                break;
        }

        SoulsGame.Game_Drop drop =
            MonoBehaviour.Instantiate(UnityExtensions
                .LoadResource<GameObject>("drop_" + tag, "pfb/items/", false)).GetComponent<
                    SoulsGame.Game_Drop>();

        drop.init(tag, count, pos);
        if (dropForce > 1)
        {
            drop.DropToGround(160, dropForce,
                UnityExtensions.ScaleVector(0.8f, 1.2f));
        }

        return drop;
    }

    public static void DropSouls(this SoulsGame.Game_XObj obj, int minCount,
        int maxCount)
    {
        int lv = GameState.GetHeroValue<int>(
            OfficerAbility.soul, 0);
        // Each soul level adds 10% more drops. Example: 10 drops at level 3 gives (int)(10*0.3) =
        // 3 before Max.
        float real = 0.1f * lv;
        // Example: amount 4 at soul level 2 gives (int)(4*0.2) = 0, which Max raises to 1, so 5
        // drops are made.
        int amount = UnityExtensions.ScaleVector(minCount,
            maxCount);
        if (lv > 0)
        {
            int add = (int) (amount * real);
            add = UnityExtensions.Max(add, 1);
            amount += add;
        }

        bool hasElite = obj.Label
            .Contains("elite");
        bool hasBoss =
            obj.Label.Contains(
                "boss");
        // Despite its name, hasGoblin is true when the label does not contain "goblin".
        bool hasGoblin = !obj.Label
            .Contains("goblin");
        for (int i = 0; i < amount; i++)
        {
            int randIndex = UnityExtensions.PickWeightedIndex(SoulsGame
                .Cfg_Vals
                .Inst
                ._dropSoulRand);
            // The non-short-circuit `&` needs both a Cost under 3 and a label without "goblin".
            // Only then can a boss or elite roll against its rate table, indexed by Cost with a
            // default of 1.
            if (obj.Cost < 3 &
                hasGoblin)
            {
                bool isUp = false;
                if (hasBoss)
                {
                    isUp = UnityExtensions.ScaleVector(0, 100) <
                           UnityExtensions.ReadOr<int>(
                               SoulsGame.Cfg_Vals.Inst._bossSoulLvUpRate,
                               obj.Cost,
                               1);
                }
                else if (hasElite)
                {
                    isUp = UnityExtensions.ScaleVector(0, 100) <
                           UnityExtensions.ReadOr<int>(
                               SoulsGame.Cfg_Vals.Inst._eliteSoulLvUpRate,
                               obj.Cost,
                               1);
                }

                // A passed roll lets the grade reach Cost+1 and not just Cost. Example: Cost 1 and
                // randIndex 3 give grade 2 (soulRed) on a pass and grade 1 (soulBlue) otherwise.
                randIndex = isUp
                    ? UnityExtensions.Min(
                        randIndex, obj.Cost +
                                   1)
                    : UnityExtensions.Min(
                        randIndex, obj.Cost
                    );
            }
            else
            {
                randIndex = UnityExtensions.Min(
                    randIndex, obj.Cost
                );
            }

            // The grades below 3 get a count computed from _baseSoulDrop_x and then truncated by
            // the cast, while higher grades always count 1.
            float scale = randIndex < 3
                ? UnityExtensions.ScaleVector(1f,
                    SoulsGame.Cfg_Vals.Inst._baseSoulDrop_x + 0.95f)
                : 1;

            // Each drop is thrown with force 400, which is above the threshold of 1 that DropSoul
            // checks before calling DropToGround.
            DropSoul(obj.transform.position, randIndex, (int)scale, 400f);
        }
    }

    public static SoulsGame.Ui_Generic ShowUi(this GameObject pfb, Object data, bool isShared = false)
    {
        // With isShared, the instance comes from SharedRunner.GetOrCreate, while otherwise each
        // call makes a new instance. Either way, the component is initialised with data.
        SoulsGame.Ui_Generic comp = (isShared
            ? SharedRunner.GetOrCreate(
                pfb)
            : MonoBehaviour.Instantiate(pfb)).GetComponent<
            SoulsGame.Ui_Generic>();

        comp.init(data);
        return comp;
    }

    public static (int, int, int) TimeToDate(this float time)
    {
        // Dividing time by 3 gives the day count, so one day passes every 3 time units.
        return DaysToDate((int) (time * 0.33333334f));
    }

    /// <summary>
    /// The calendar has 360-day years of twelve 30-day months, and year 0 is shown as 1322.
    /// Example: 395 days gives year 1, month (395-360)/30+1 = 2 and day 395%30+1 = 6, which is
    /// (1323, 2, 6).
    /// </summary>
    public static (int, int, int) DaysToDate(this int days)
    {
        int year = days / 360;
        int month = (days - year * 360) / 30 + 1;
        // days%30 matches the remainder within the year, because 360 is a multiple of 30.
        int day = days % 30 + 1;
        return (year + 1322, month, day);
    }

    /// <summary>
    /// Example: (1, 2, 6) gives 360 + 30 + 5 = 395. The year is multiplied as given.
    /// </summary>
    public static int ToDays(this (int y, int mon, int d) date)
    {
        return 360 * date.Item1 +
               30 * (date.Item2 - 1) + date.Item3 -
               1;
    }

    public static (int, int, int, int) CountCards(
        this List<SoulsGame.Save_Card> cards)
    {
        int r = 0, b = 0, n = 0, rareCount = 0;
        // Skill cards are left out of all four counts. The fourth value counts every other card,
        // so it always equals r + b + n.
        foreach (SoulsGame.Save_Card card in cards)
        {
            if (card.rIsSkillCard)
                continue;
            rareCount++;
            // Cards that match the hero are split by whether their tag contains "rand", and cards
            // that do not match are counted in n.
            if (card.rObjCfg.rTagMatchHero)
            {
                if (card.rObjCfg._tag.Contains("rand"))
                {
                    r++;
                }
                else
                {
                    b++;
                }
            }
            else
            {
                n++;
            }
        }

        return (r, b, n, rareCount);
    }

    /// <summary>
    /// 技能卡数量
    /// </summary>
    public static int CountSkillCards()
    {
        int count = 0;
        foreach (SoulsGame.Save_Card item in GameState.CardCollection)
        {
            if (item.rIsSkillCard)
                count++;
        }

        return count;
    }

    public static bool TryDrawCards()
    {
        // Cost grows by 3 per owned skill card and is combined with 10 through Max.
        int needSoul = (int)(CountSkillCards() * 3f);
        // Example: 5 skill cards cost 15, while 2 cards give 6, which Max raises to 10.
        needSoul = UnityExtensions.Max(needSoul, 10);

        if (GameState.SkillExp < needSoul)
            return false;
        // SkillExp is spent before any card is drawn, and true is returned once the offer is
        // shown.
        GameState.SkillExp -= needSoul;

        string grpTag = GameState.PlayerStats
            .rObjCfg._initCardsGrp;
        string[] tags;
        // The hero's card group picks a tag array, and the hero level indexes into it with "" as
        // the default.
        SoulsGame.Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(grpTag, out tags);
        string randTag = UnityExtensions.ReadOr<string>(tags,
            GameState.PlayerStats._lv, "");

        // When the comparison with 0.3f passes, the offer holds two commons and one card drawn
        // without the common suffix. Otherwise it holds three commons.
        if (UnityExtensions.ScaleVector(0f, 1f) < 0.3f)
        {
            CardDraw.NewCardFinder l =
                new CardDraw.NewCardFinder();
            l.newCards = DrawSkillCards(2, randTag + " common");
            List<SoulsGame.Save_Card> rares =
                DrawSkillCards(3, randTag);
            // Candidates that share an _objTypeId with either common are removed, and the first
            // remaining candidate is added.
            rares.RemoveAll(l.HasNewCard);
            l.newCards.Add(rares[0]);
            foreach (SoulsGame.Save_Card card in l.newCards)
            {
                ShowUi(SoulsGame.Cfg_BasePfb.Inst.ActiveUi._cardChoose.loaded, card,
                    true);
            }
        }
        else
        {
            foreach (SoulsGame.Save_Card card in DrawSkillCards(3, randTag + " common"))
            {
                ShowUi(SoulsGame.Cfg_BasePfb.Inst.ActiveUi._cardChoose.loaded, card,
                    true);
            }
        }

        return true;
    }

    /// <summary>
    /// The commons of one card offer, which a rare of the same hero may not repeat.
    /// </summary>
    sealed class NewCardFinder
    {
        /// <summary>
        /// Must be set before HasNewCard is used as a predicate.
        /// </summary>
        public List<SoulsGame.Save_Card> newCards;

        /// <summary>
        /// Matches on _objTypeId only, so any copy of an offered card's object type counts as a
        /// match.
        /// </summary>
        public bool HasNewCard(SoulsGame.Save_Card card)
        {
            return newCards.Exists(c => c._objTypeId == card._objTypeId);
        }
    }
}
