/*
 * Interprets short text commands that act either as conditions or as actions on game state. A
 * command string is split on commas into commands, and each command is split on spaces into words;
 * the first word picks a handler in RunCmd, and a leading "!" inverts that handler's result.
 * Condition handlers read GameState values, dates or pack counts and compare them through
 * IsCompareTrue. Action handlers change GameState, the card collection or the UI, and most of them
 * return true. ApplyBuff and AddBuff serve battle buffs: they build a key from a team digit and an
 * attribute and pass a flat or percent amount to SharedRunner.AddValue.
 */
using System.Collections.Generic;
using System.Text;
using SoulsGame;
using UnityEngine;

public static class AudioPlayer
{
    /// <summary>
    /// Command words matched by the switch in RunCmd. The match is exact and case-sensitive, and it
    /// is made after any leading '!' has been removed.
    /// </summary>
    public const string uid_glbVal = "isGlbVal";
    public const string uid_date = "isDate";
    public const string uid_days = "isDaysPast";
    public const string uid_month = "isMonth";
    public const string uid_day = "isDay";
    public const string uid_anyItemInNum = "isItemNum";
    public const string uid_glbData = "glbVal";
    public const string uid_showTip = "showTip";

    public static object customData;

    public const string uid_playSound = "snd";
    public const string uid_additem = "addItem";
    public const string uid_addNewGameCards = "addNewGameCards";
    public const string uid_heal = "heal";
    /// <summary>
    /// Besides naming the command, this text is passed to PlaySound at the end of CardLvUp, so it
    /// is also the sound played on level-up.
    /// </summary>
    public const string uid_cardLvUp = "cardLvUp";
    public const string uid_addcard = "addCard";
    public const string uid_addSkillCard = "addSkillCard";
    public const string uid_saveAfricanChief = "saveAfricanChief";
    public const string uid_MsgBox = "msgBox";
    public const string uid_buffNextBattle = "buffNextBattle";

    /// <summary>
    /// Keys that BuffNextBattle has applied on the day stored in lastBuffDay. The set is cleared
    /// when the day changes.
    /// </summary>
    private static HashSet<string> usedBuffKeys = new HashSet<string>();
    /// <summary>
    /// Starts at int.MinValue so the first BuffNextBattle call, for any ordinary day count, records
    /// the day and clears the set.
    /// </summary>
    private static int lastBuffDay = int.MinValue;
    /// <summary>
    /// Separators AddBuff uses inside one formula term, so "self:hp*2" splits into "self", "hp" and
    /// "2".
    /// </summary>
    private static readonly char[] partSeparators = new char[] { ':', '*' };

    /// <summary>
    /// 是否这些标记
    /// 以","隔开标记 
    /// isAnd为真时，所有条件都为真才为真；否则任一个为真则为真。
    /// </summary>
    public static bool CheckCmds(this string cmds, bool isAnd = true)
    {
        // The commas split the text into separate commands, and each piece is trimmed before it is
        // run, so "isDay 1, snd a" gives two commands.
        return UnityExtensions.SplitTrimmed(cmds, ',').CheckCmds(isAnd);
    }
    /// <summary>
    /// 是否这些标记
    /// isAnd为真时，所有条件都为真才为真；否则任一个为真则为真。
    /// </summary>
    public static bool CheckCmds(this string[] cmds, bool isAnd = true)
    {
        // A null array is false in both modes. An empty array is true in AND mode because no
        // command fails, and false in OR mode because none succeeds.
        if (cmds == null)
            return false;

        if (isAnd)
        {
            // 所有条件都必须为true
            foreach (var item in cmds)
            {
                // Stops at the first failure, so later commands, including actions with side
                // effects, do not run; "isDay 1,addItem x" adds the item only on day 1.
                if (!RunCmd(item))
                    return false;
            }
            return true;
        }
        else
        {
            // 任一条件为true即可
            foreach (var item in cmds)
            {
                // Returns at the first success, so commands after it are not evaluated or
                // executed.
                if (RunCmd(item))
                    return true;
            }
            return false;
        }

    }

    /// <summary>
    /// 依次执行多个标记
    /// 以","隔开标记 
    /// stopOnFail为真时，遇到失败的标记就返回false
    /// </summary>
    public static bool RunCmds(this string cmds, bool stopOnFail = false)
    {
        return UnityExtensions.SplitTrimmed(cmds, ',').RunCmds(stopOnFail);
    }

    /// <summary>
    /// 依次执行多个标记
    /// stopOnFail为真时，遇到失败的标记就返回false
    /// </summary>
    public static bool RunCmds(this string[] cmds, bool stopOnFail = false)
    {
        if (cmds == null)
            return false;

        // Without stopOnFail every command runs and the result is true even if some fail. With
        // stopOnFail, commands after the first failure are skipped.
        foreach (var item in cmds)
        {
            var isSuccess = RunCmd(item);
            if (stopOnFail && !isSuccess)
                return false;
        }
        return true;

    }

    /// <summary>
    /// 是否这个标记
    /// 以" "隔开参数</summary>
    public static bool RunCmd(this string cmd)
    {
        // "isGlbVal gold >= 10" becomes ["isGlbVal","gold",">=","10"]. The whole array, command
        // word included, is handed on, so handlers read their arguments from index 1.
        return RunCmd(UnityExtensions.SplitTrimmed(cmd, ' '));
    }
    /// <summary>
    /// 是否这个标记
    /// 开头"!"取反</summary>
    private static bool RunCmd(this string[] args)
    {
        // A missing or empty first word counts as failure.
        var cmd = UnityExtensions.ReadOr(args, 0, "");
        if (UnityExtensions.IsEmpty(cmd))
            return false;
        // "!isDay 1" runs isDay and inverts its result. The same inversion applies to actions, so
        // "!heal player" still heals and then returns false.
        var isNotp = cmd[0] == '!';
        if (isNotp)
            cmd = cmd.Remove(0, 1);
        System.Func<string[], bool> func = null;
        switch (cmd)
        {
            case uid_glbVal: func = CompareVal; break;
            case uid_date: func = CheckDate; break;
            case uid_days: func = CheckDaysPast; break;
            case uid_month: func = CheckMonth; break;
            case uid_day: func = CheckDay; break;
            case uid_anyItemInNum: func = CheckItemNum; break;
            case uid_glbData: func = SetGlbVal; break;
            case uid_showTip: func = ShowTip; break;
            case uid_playSound: func = PlaySnd; break;
            case uid_additem: func = AddItem; break;
            case uid_addNewGameCards: func = AddNewGameCards; break;
            case uid_heal: func = Heal; break;
            case uid_cardLvUp: func = CardLvUp; break;
            case uid_addcard: func = AddCard; break;
            case uid_addSkillCard: func = AddSkillCard; break;
            case uid_saveAfricanChief: func = SaveAfricanChief; break;
            case uid_MsgBox: func = ShowMsgBox; break;
            case uid_buffNextBattle: func = BuffNextBattle; break;
            // Unknown command words return false before negation is applied, so "!unknownCmd" is
            // false as well.
            default: UnityExtensions.Log($"no cmdType : {cmd}", default(Color), ""); return false;
        }
        // args[0] still holds the word with its '!' prefix, but no handler reads index 0.
        var isS = func(args);

        if (!isNotp)
            return isS;
        return !isS;
    }

    /// <summary>
    /// 那个值对比
    /// isGlbVal key == 4
    /// key:idx 取子值
    /// </summary>
    private static bool CompareVal(this string[] args)
    {
        // A key of the form "name:sub" is read through the two-part GetData overload; a plain key
        // uses the single-key overload.
        var key = UnityExtensions.ReadOr(args, 1, "");
        var way = UnityExtensions.ReadOr(args, 2, "==");
        var valStr = UnityExtensions.ReadOr(args, 3, "");
        var isS = !(key.IndexOf(':') == -1);
        // The first character of the value picks the comparison type. A digit or '-' means
        // numeric; anything else means a string comparison.
        switch (valStr[0])
        {
            case '-':
            case '0':
            case '1':
            case '2':
            case '3':
            case '4':
            case '5':
            case '6':
            case '7':
            case '8':
            case '9':
                // A '.' in the value selects float comparison, otherwise int. In both cases a
                // missing key reads as -1, so "isGlbVal gold < 0" is true for an unset key.
                if (valStr.Contains("."))
                {
                    var newVal = UnityExtensions.ReadOr(args, 3, -1f);
                    var oldVal = !isS
                        ? GameState.GetData(key, -1f)
                        : GameState.GetData(UnityExtensions.SubstringBefore(key, ':'), UnityExtensions.SubstringAfter(key, ':'), -1f);
                    return oldVal.IsCompareTrue(way, newVal);
                }
                else
                {
                    var newVal = UnityExtensions.ReadOr(args, 3, -1);
                    var oldVal = !isS
                        ? GameState.GetData(key, -1)
                        : GameState.GetData(UnityExtensions.SubstringBefore(key, ':'), UnityExtensions.SubstringAfter(key, ':'), -1);
                    return oldVal.IsCompareTrue(way, newVal);
                }
            default:
                {
                    // String mode: a missing key reads as "?", so "isGlbVal name == ?" matches an
                    // unset key.
                    var cmpStr = UnityExtensions.ReadOr(args, 3, "");
                    var curStr = !isS
                        ? GameState.GetData(key, "?")
                        : GameState.GetData(UnityExtensions.SubstringBefore(key, ':'), UnityExtensions.SubstringAfter(key, ':'), "?");
                    // "contains" is a plain substring test on the stored text.
                    if (way == "contains")
                        return curStr.Contains(cmpStr);
                    if (way == "match")
                    {
                        // '/' is used for token lists because spaces already separate the
                        // command's words. It is turned back into ' ' before the token check.
                        cmpStr = cmpStr.Replace('/', ' ');
                        return UnityExtensions.ContainsAnyToken(curStr, cmpStr, ' ');
                    }
                    if (way == "matchAll")
                    {
                        cmpStr = cmpStr.Replace('/', ' ');
                        return UnityExtensions.ContainsAllTokens(curStr, cmpStr, ' ');
                    }
                    // Every other way value, whatever operator it names, is treated as exact
                    // equality in string mode.
                    return curStr == cmpStr;
                }
        }
    }

    /// <summary>
    /// 这个日期对比
    /// isDate == 1/1/2
    /// </summary>
    private static bool CheckDate(this string[] args)
    {
        var way = UnityExtensions.ReadOr(args, 1, "==");
        // "1/3/1" is split on '/' into year, month and day, in that order.
        var date = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr(args, 2, ""), '/');
        // Fewer than three parts makes the condition false instead of filling in the rest.
        if (date.Length < 3)
            return false;
        // A part that cannot be read as a number defaults to 1.
        var year = UnityExtensions.ReadOr(date, 0, 1);
        var month = UnityExtensions.ReadOr(date, 1, 1);
        var day = UnityExtensions.ReadOr(date, 2, 1);
        // The date is turned into a day count and compared with GameState.DaysPast, so "isDate >=
        // 1/3/1" means on or after that day.
        var dayCount = CardDraw.ToDays((year, month, day));
        return GameState.DaysPast.IsCompareTrue(way, dayCount);
    }

    /// <summary>
    /// 已经过去了多少天
    /// isDaysPast > 110
    /// </summary>
    private static bool CheckDaysPast(this string[] args)
    {
        var way = UnityExtensions.ReadOr(args, 1, "==");
        // Defaults are "==" and 1, so a bare "isDaysPast" tests whether exactly one day has
        // passed.
        var val = UnityExtensions.ReadOr(args, 2, 1);
        return GameState.DaysPast.IsCompareTrue(way, val);
    }

    /// <summary>
    /// 判断月份
    /// isMonth 1/2/3
    /// </summary>
    private static bool CheckMonth(this string[] args)
    {
        // "isMonth 3/4/5" is true when the current month's text equals one of the listed entries.
        // Because text is compared, "03" does not match month 3.
        var months = UnityExtensions.ReadOr(args, 1, "").Split('/');
        var month = GameState.CurrentDate.Item2;
        return UnityExtensions.ContainsItem(months, month.ToString());
    }

    /// <summary>
    /// 判断日子
    /// isDay 1/15
    /// </summary>
    private static bool CheckDay(this string[] args)
    {
        // Same text match against the current day of the month, taken from Item3 of CurrentDate.
        var days = UnityExtensions.ReadOr(args, 1, "").Split('/');
        var day = GameState.CurrentDate.Item3;
        return UnityExtensions.ContainsItem(days, day.ToString());
    }

    ///<summary>
    ///说明:物品量
    ///isItemNum id >= 3</summary>
    private static bool CheckItemNum(this string[] args)
    {
        var id = UnityExtensions.ReadOr(args, 1, "");
        var way = UnityExtensions.ReadOr(args, 2, "==");
        // A missing target count defaults to -1, so "isItemNum potion >=" is always true for any
        // non-negative count.
        var targetNum = UnityExtensions.ReadOr(args, 3, -1);
        return GameState.GetPackCount(id).IsCompareTrue(way, targetNum);
    }

    /// <summary>
    /// 设置值
    /// glbVal key + 4
    /// </summary>
    private static bool SetGlbVal(this string[] args)
    {
        var key = UnityExtensions.ReadOr(args, 1, "");
        // The default way "=" is not one of Calc's operators, so it falls to Calc's replacement
        // branch and simply stores the value.
        var way = UnityExtensions.ReadOr(args, 2, "=");
        var valStr = UnityExtensions.ReadOr(args, 3, "");
        var isS = !(key.IndexOf(':') == -1);
        // Same rule as CompareVal: the first character picks numeric or string mode, and '.' picks
        // float over int.
        switch (valStr[0])
        {
            case '-':
            case '0':
            case '1':
            case '2':
            case '3':
            case '4':
            case '5':
            case '6':
            case '7':
            case '8':
            case '9':

                if (valStr.Contains("."))
                {
                    // The old value defaults to -1, so "glbVal gold + 5" on an unset key stores 4.
                    var oldVal = !isS
                        ? GameState.GetData(key, -1f)
                        : GameState.GetData(UnityExtensions.SubstringBefore(key, ':'), UnityExtensions.SubstringAfter(key, ':'), -1f);
                    // If parsing fails, newVal stays 0, so "glbVal x = 1.5q" stores 0.
                    float.TryParse(valStr, out var newVal);
                    if (!isS)
                    {
                        GameState.SetData(key, Calc(oldVal, way, newVal));
                    }
                    else
                    {
                        GameState.SetData(
                        UnityExtensions.SubstringBefore(key, ':'),
                        UnityExtensions.SubstringAfter(key, ':'),
                        Calc(oldVal, way, newVal));
                    }
                }
                else
                {
                    var oldVal = !isS
                        ? GameState.GetData(key, -1)
                        : GameState.GetData(UnityExtensions.SubstringBefore(key, ':'), UnityExtensions.SubstringAfter(key, ':'), -1);
                    // Integer mode uses int Calc, so division truncates: with a stored 7, "glbVal
                    // n / 2" stores 3.
                    int.TryParse(valStr, out var newVal);
                    if (!isS)
                    {
                        GameState.SetData(key, Calc(oldVal, way, newVal));
                    }
                    else
                    {
                        GameState.SetData(
                        UnityExtensions.SubstringBefore(key, ':'),
                        UnityExtensions.SubstringAfter(key, ':'),
                        Calc(oldVal, way, newVal));
                    }
                }
                break;
            default:
                {
                    // String values are stored as given and the way word is ignored. Because
                    // arguments split on spaces, only one word can be stored.
                    if (!isS)
                    {
                        GameState.SetData(key, valStr);
                    }
                    else
                    {
                        GameState.SetData(
                        UnityExtensions.SubstringBefore(key, ':'),
                        UnityExtensions.SubstringAfter(key, ':'),
                        valStr);
                    }
                }
                break;
        }
        // Always reports success, whatever was stored.
        return true;
    }

    /// <summary>
    /// 显示提示
    /// showTip 颜色 文本...
    /// </summary>
    private static bool ShowTip(this string[] args)
    {
        // Needs the command word, a color and at least one word of text.
        if (args.Length < 3)
            return false;
        var colorStr = UnityExtensions.ReadOr(args, 1, "");
        // "default" maps to white; any other word is converted by ToColor.
        var color = colorStr == "default" ? Color.white : UnityExtensions.ToColor(colorStr);
        var sb = new StringBuilder();
        // The text words were split apart by RunCmd, so they are joined again with single spaces.
        for (int i = 2; i < args.Length; i++)
        {
            sb.Append(args[i]).Append(' ');
        }
        // Removes the trailing space. The length check above guarantees at least one word was
        // appended, so there is always a space to remove.
        sb.Remove(sb.Length - 1, 1);
        Ui_Tip.Instance.showTip(sb.ToString(), color, false);
        return true;
    }

    /// <summary>
    /// 播放声音
    /// snd 名字(或 a/b/c) 次数 间隔
    /// </summary>
    private static bool PlaySnd(this string[] args)
    {
        var sndName = UnityExtensions.ReadOr(args, 1, "");
        var count = UnityExtensions.ReadOr(args, 2, 1);
        var interval = UnityExtensions.ReadOr(args, 3, 0.35f);
        // "a/b/c" chooses a random name separately for each repetition, so three plays may use
        // three different sounds.
        if (sndName.IndexOf('/') != -1)
        {
            var names = sndName.Split('/');
            for (int i = 0; i < count; i++)
            {
                // The second argument grows by interval for each repetition: for count 3 and the
                // default 0.35 it is 0, 0.35 and 0.7.
                UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(names, null), i * interval, 1f);
            }
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                UnityExtensions.PlaySound(sndName, i * interval, 1f);
            }
        }
        return true;
    }

    /// <summary>
    /// 添加物品
    /// addItem id:参数:0.65 数量 showUi
    /// </summary>
    private static bool AddItem(this string[] args)
    {
        // The key may carry extras as "id:extra:rate"; the parts after the id are read below from
        // the split.
        var key = UnityExtensions.ReadOr(args, 1, "");
        var count = UnityExtensions.ReadOr(args, 2, 1);
        var isShowUi = UnityExtensions.ReadOr(args, 3, "showUi") == "showUi";
        var parts = key.Split(':');
        // Without a colon the key is left whole, and extra and rate take their defaults "" and
        // 0.65.
        if (parts.Length > 1)
            key = parts[0];
        var extra = UnityExtensions.ReadOr(parts, 1, "");
        var rate = UnityExtensions.ReadOr(parts, 2, 0.65f);
        // An exact item id is tried first. Only when it is not found is the key treated as a
        // weighted, tag-based choice.
        var item = Cfg_Item.Inst.FindItem(key);
        var items = new List<Json_Item>(8);
        if (item != null)
        {
            items.Add(item);
        }
        else
        {
            // The key is read as '|'-separated weighted entries and one is picked. Its '/' tags
            // become space-separated tokens for GetStackableItems.
            key = UnityExtensions.PickWeighted(UnityExtensions.ParseWeighted(key, '|'), 0).Item1;
            key = key.Replace('/', ' ');
            items = Cfg_Item.Inst.GetStackableItems(key, true);
        }
        // No matching item is not treated as failure: the command returns true and adds nothing.
        if (items.Count < 1)
            return true;
        // One item is created, and count copies of it are added to the pack.
        var itemUid = CardDraw.BuildItemKey(UnityExtensions.PickWeighted(items, 1)._id, 0, extra, rate, null);
        GameState.AddPack(itemUid, count);
        if (isShowUi)
        {
            CardDraw.ShowReward(UnityExtensions.Localize("Got item"), itemUid, count, true);
        }
        return true;
    }

    /// <summary>
    /// 添加新游戏的初始卡组
    /// </summary>
    private static bool AddNewGameCards(this string[] args)
    {
        // The starting-card group is named by the player's config. Its card ids come from
        // Cfg_Vals, and a group with no entry adds no cards.
        var grp = GameState.PlayerStats.rObjCfg._initCardsGrp;
        Cfg_Vals.Inst._initCardsGrp.TryGetValue(grp, out string[] cardIds);
        if (cardIds != null)
        {
            foreach (var cardId in cardIds)
            {
                // Every starting card is created at level 0; the command's own arguments are not
                // read.
                var card = CardDraw.CreateCard(cardId, 0);
                GameState.CardCollection.Add(card);
            }
        }
        return true;
    }

    /// <summary>
    /// 治疗卡牌
    /// heal select/player/id/tag 0.2 showUi</summary>
    private static bool Heal(this string[] args)
    {
        // Accepts "select", "player", a card config id, a '/'-joined tag list, or "all".
        var idOrTag = UnityExtensions.ReadOr(args, 1, "");
        var rate = UnityExtensions.ReadOr(args, 2, 0.2f);
        var isShowUi = UnityExtensions.ReadOr(args, 3, "showUi") == "showUi";
        var player = GameState.PlayerStats;
        var cards = GameState.CardCollection;
        Save_Card target = null;
        if (idOrTag == "select")
        {
            // "select" heals the card last played in GameFlow.
            target = GameFlow.LastPlayedCard;
        }
        else
        {
            // An id search takes the first non-skill card in the collection whose config id
            // matches.
            target = idOrTag == "player" ? player : cards.Find(card => !card.rIsSkillCard && card.rObjCfg._id == idOrTag);
        }
        var targets = new List<Save_Card>(8);
        // When no single target is found, which includes "select" with no last played card, the
        // word is used as a tag list instead.
        if (target != null)
        {
            targets.Add(target);
        }
        else
        {
            idOrTag = idOrTag.Replace('/', ' ');
            // "all" takes every non-skill card and then the player. A tag list takes every
            // non-skill card, and the player, whose tags include all the listed tokens.
            targets = cards.FindAll(card => !card.rIsSkillCard && (idOrTag == "all" || UnityExtensions.ContainsAllTokens(card.rObjCfg._tag, idOrTag, ' ')));
            if (idOrTag == "all")
            {
                targets.Add(player);
            }
            else if (UnityExtensions.ContainsAllTokens(player.rObjCfg._tag, idOrTag, ' '))
            {
                targets.Add(player);
            }
        }
        // Sorting by CompareBySort fixes the order in which targets are healed and reward popups
        // appear.
        targets.Sort(Save_Card.CompareBySort);
        foreach (var item in targets)
        {
            // oldVal records whether the target was below full health, so the cure popup appears
            // only for cards that actually gained health. Example: 0.9 + 0.2 = 1.1 is clamped to
            // 1, and 0.3 - 0.5 stops at 0.01.
            var oldVal = item._hpRate < 1f;
            //此处改变
            item._hpRate += rate;
            //取值域
            item._hpRate = UnityExtensions.Clamp(item._hpRate, 0.01f, 1f);
            if (isShowUi)
            {
                if (rate > 0f & oldVal)
                {
                    CardDraw.ShowReward(UnityExtensions.Localize("Got cure"), item, true);
                }
                else if (rate < 0f)
                {
                    // The hurt popup appears for any negative rate, even when the value was
                    // already at the 0.01 floor.
                    CardDraw.ShowReward(UnityExtensions.Localize("Got hurt"), item, true);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// 卡牌升级
    /// cardLvUp id/tag 数量 showUi</summary>
    private static bool CardLvUp(this string[] args)
    {
        var idOrTag = UnityExtensions.ReadOr(args, 1, "");
        // Count is at least 1, so 0 or a negative number still upgrades one card.
        var count = UnityExtensions.Max(UnityExtensions.ReadOr(args, 2, 1), 1);
        var isShowUi = UnityExtensions.ReadOr(args, 3, "showUi") == "showUi";
        var player = GameState.PlayerStats;
        var cards = GameState.CardCollection;
        // The exact match compares the config id for normal cards and the skill id for skill
        // cards.
        var target = cards.Find(card => !card.rIsSkillCard ? card.rObjCfg._id == idOrTag : card._cardSkill.id == idOrTag);
        var lst = new List<Save_Card>(8);
        if (target != null)
        {
            // An exact target is levelled only when its rNextLv does not exceed the player's
            // level. Both searches skip cards whose rNextLv is -1 (fully levelled).
            if (target.rNextLv <= player._lv && target.rNextLv != -1)
                lst.Add(target);
        }
        else
        {
            idOrTag = idOrTag.Replace('/', ' ');
            // The tag search uses rTag and, unlike Heal, does not exclude skill cards. "all" takes
            // every card that is allowed to level.
            lst = cards.FindAll(card => card.rNextLv <= player._lv && card.rNextLv != -1 && (idOrTag == "all" || UnityExtensions.ContainsAllTokens(card.rTag, idOrTag, ' ')));
        }

        // Up to count distinct cards are picked at random. Each pick is removed from the list, so
        // no card is upgraded twice in one call, and the loop ends early when the list runs out.
        for (var i = 0; i < count; i++)
        {
            if (lst.Count < 1)
                break;
            var rcard = UnityExtensions.RandomElement<Save_Card>(lst, null);
            lst.Remove(rcard);
            rcard.upgradeNextLv();
            if (isShowUi)
            {
                CardDraw.ShowReward(UnityExtensions.Localize("Level up"), rcard, true);
            }
        }
        // The level-up sound plays even when no card was upgraded.
        UnityExtensions.PlaySound(uid_cardLvUp, -1f, 1f);
        return true;
    }

    /// <summary>
    /// 添加新卡牌进卡组
    /// addCard id/tag 数量 等级 showUi</summary>
    private static bool AddCard(this string[] args)
    {
        var key = UnityExtensions.ReadOr(args, 1, "");
        // Count is at least 1. The level is clamped to 0..4, so "addCard x 1 7" creates level-4
        // cards.
        var count = UnityExtensions.Max(UnityExtensions.ReadOr(args, 2, 1), 1);
        var lv = UnityExtensions.Clamp(UnityExtensions.ReadOr(args, 3, 0), 0, 4);
        var isShowUi = UnityExtensions.ReadOr(args, 4, "showUi") == "showUi";
        // An exact object id is tried first. Otherwise the key is a weighted '|' choice, and the
        // picked entry's '/' tags select candidates through ObjectConfig.Select.
        var obj = ObjectConfig.Inst.GetObjCfg(key);
        var objs = new List<Json_XObj>(8);
        if (obj != null)
        {
            objs.Add(obj);
        }
        else
        {
            key = UnityExtensions.PickWeighted(UnityExtensions.ParseWeighted(key, '|'), 0).Item1;
            key = key.Replace('/', ' ');
            objs = ObjectConfig.Inst.Select(key, true);
        }
        // No candidates means nothing is added, but the command still returns true.
        if (objs.Count < 1)
            return true;
        for (var i = 0; i < count; i++)
        {
            // Each copy picks independently, so with count > 1 a tag match can yield different
            // cards.
            var rcard = CardDraw.CreateCard(UnityExtensions.PickWeighted(objs, 1)._id, lv);
            GameState.CardCollection.Add(rcard);
            if (isShowUi)
            {
                CardDraw.ShowReward(UnityExtensions.Localize("Got char"), rcard, true);
            }
        }
        return true;
    }

    /// <summary>
    /// 添加技能卡进卡组
    /// addSkillCard id/tag 数量 showUi</summary>
    private static bool AddSkillCard(this string[] args)
    {
        var key = UnityExtensions.ReadOr(args, 1, "");
        var count = UnityExtensions.Max(UnityExtensions.ReadOr(args, 2, 1), 1);
        var isShowUi = UnityExtensions.ReadOr(args, 3, "showUi") == "showUi";
        // A found card is not added itself. Like tag matches, it only supplies the skill id for a
        // new card created below.
        var card = Cfg_Card.Inst.FindCardById(key);
        var cards = new List<Save_Card>(8);
        if (card != null)
        {
            cards.Add(card);
        }
        else
        {
            key = UnityExtensions.PickWeighted(UnityExtensions.ParseWeighted(key, '|'), 0).Item1;
            key = key.Replace('/', ' ');
            // Tag lookup works like AddCard's: one weighted entry is picked, and its '/' tags
            // become space tokens.
            cards = Cfg_Card.Inst.FilterCardsByTag(key, true);
        }
        if (cards.Count < 1)
            return true;
        for (var i = 0; i < count; i++)
        {
            // Skill cards are always created at level 0; there is no level argument.
            var rcard = CardDraw.CreateCard(UnityExtensions.PickWeighted(cards, 1)._cardSkill.id, 0);
            GameState.CardCollection.Add(rcard);
            if (isShowUi)
            {
                CardDraw.ShowReward(UnityExtensions.Localize("Got card"), rcard, true);
            }
        }
        return true;
    }

    /// <summary>
    /// 直接存储一个非洲酋长数据
    /// saveAfricanChief common/super
    /// </summary>
    private static bool SaveAfricanChief(this string[] args)
    {
        var chiefType = UnityExtensions.ReadOr(args, 1, "");
        // "common" adds 1000 to AfricanChief and "super" adds 1000 to SuperAfricanChief. Any other
        // word, or none, adds 1000 to both.
        if (chiefType == "common")
        {
            GameState.AfricanChief += 1000;
        }
        else if (chiefType == "super")
        {
            GameState.SuperAfricanChief += 1000;
        }
        else
        {
            GameState.AfricanChief += 1000;
            GameState.SuperAfricanChief += 1000;
        }
        return true;
    }

    /// <summary>
    /// 弹窗
    /// msgBox 标题 内容
    /// </summary>
    private static bool ShowMsgBox(this string[] args)
    {
        var title = UnityExtensions.ReadOr(args, 1, "");
        var content = UnityExtensions.ReadOr(args, 2, "");
        // The literal word "null" gives an empty title while still letting content be the third
        // word.
        if (title == "null")
            title = "";
        // Content is the single word at index 2, because the command was split on spaces.
        CardDraw.ShowMessageBox(title, content, null, true, null, null);
        return true;
    }

    /// <summary>
    /// 下一场战斗的buff，同一天内不能叠加
    /// buffNextBattle select/ally/enemy 属性 值(%)
    /// </summary>
    private static bool BuffNextBattle(this string[] args)
    {
        var target = UnityExtensions.ReadOr(args, 1, "");
        var use_arr_String = UnityExtensions.ReadOr(args, 2, "");
        var use_val = UnityExtensions.ReadOr(args, 3, "");
        // "20%" is flagged as a percent and trimmed to "20" before parsing.
        var isPercent = !(use_val.LastIndexOf('%') == -1);
        if (isPercent)
        {
            use_val = use_val.Substring(0, use_val.Length - 1);
        }
        // usedBuffKeys and lastBuffDay are static and are reset only when GameState.DaysPast
        // differs from the last call, so each buff key can succeed once per game day.
        if (lastBuffDay != GameState.DaysPast)
        {
            lastBuffDay = GameState.DaysPast;
            usedBuffKeys.Clear();
        }
        // For "select", the key uses the last played card's hash code; otherwise it uses the
        // target word. Attribute and value are appended, so the same attribute with a different
        // value counts as a new key.
        var keyName = target == "select"
            ? string.Format("{0} {1} {2}", GameFlow.LastPlayedCard.GetHashCode(), use_arr_String, use_val)
            : target + " " + use_arr_String + " " + use_val;
        if (usedBuffKeys.Contains(keyName))
        {
            // A repeated key shows the no-stacking message and fails without adding anything.
            LayerUtil.ShowMessage("效果无法叠加", default(Color), true);
            return false;
        }
        // The key is recorded before the value is parsed, so an unparsable value still uses up
        // that key for the day.
        usedBuffKeys.Add(keyName);
        string uiUid = "";
        // "ally" gives "0_attr" and "enemy" gives "1_attr". Any other target, including "select",
        // gives "0_" + attr + the last played card's hash. These are the same key shapes ApplyBuff
        // builds.
        switch (target)
        {
            case "ally":
                uiUid = "0_" + use_arr_String;
                break;
            case "enemy":
                uiUid = "1_" + use_arr_String;
                break;
            default:
                uiUid = string.Format("0_{0}{1}", use_arr_String, GameFlow.LastPlayedCard.GetHashCode());
                break;
        }

        // An unparsable value adds nothing, but the command still returns true.
        if (float.TryParse(use_val, out var fnum))
        {
            var tip = "bt";

            if (!isPercent)
            {
                // A flat "20" goes in the third argument; "20%" becomes 0.2 in the fourth.
                SharedRunner.AddValue(tip, uiUid, fnum, 0f);
            }
            else
            {
                SharedRunner.AddValue(tip, uiUid, 0f, fnum * 0.01f);
            }
        }
        return true;
    }

    /// <summary>
    /// 判断比较值是否成功
    /// </summary>
    public static bool IsCompareTrue<T>(this T a, string way, T b) where T : System.IComparable
    {
        // Uses CompareTo, so numbers compare by value and strings by CompareTo order. An unknown
        // operator, such as a single "=", gives false.
        return way
        switch
        {
            "==" => a.CompareTo(b) == 0,
            "!=" => a.CompareTo(b) != 0,
            "<" => a.CompareTo(b) < 0,
            ">" => a.CompareTo(b) > 0,
            "<=" => a.CompareTo(b) <= 0,
            ">=" => a.CompareTo(b) >= 0,
            _ => false
        };

    }

    /// <summary>
    /// 处理val的一些数学计算 +-*/
    /// </summary>
    private static float Calc(float a, string way, float b)
    {
        // Any way other than the four operators returns b, which is how "=" replaces the stored
        // value.
        return way switch
        {
            "+" => a + b,
            "-" => a - b,
            "*" => a * b,
            "/" => a / b,
            _ => b
        };
    }

    /// <summary>
    /// 处理val的一些数学计算 +-*/
    /// </summary>
    private static int Calc(int a, string way, int b)
    {
        // Integer version for int keys: "/" truncates, so 7 / 2 gives 3.
        return way switch
        {
            "+" => a + b,
            "-" => a - b,
            "*" => a * b,
            "/" => a / b,
            _ => b
        };
    }

    /// <summary>
    /// 施加buff到目标上
    /// =self/selfType/targetType/ally/enemy 属性 值 keep
    /// =mana 数量
    /// =drawCard 数量
    /// =dropCard 数量</summary>
    public static void ApplyBuff(Game_XObj self, Game_XObj target, string[] args)
    {
        //最少2个数据
        if (args.Length < 2)
            return;
        // The first character of args[0] is dropped, so "=ally" becomes "ally".
        var otherBuff = args[0].Substring(1);
        // Any word containing "self", and "ally", applies to self. Every other word, including
        // "targetType", applies to target.
        var buffToGo = otherBuff.Contains("self") || otherBuff == "ally" ? self : target;
        // The key's leading digit is 0 for an object on the Team layer and 1 for any other layer.
        int buffTypeLayer = buffToGo.gameObject.layer == (int)LayerKind.Team ? 0 : 1;
        var targetType = UnityExtensions.ReadOr(args, 1, "");
        switch (otherBuff)
        {
            case "selfType":
            case "targetType":
                // The key ends with the object's config id, so every object sharing that id shares
                // the buff.
                AddBuff(string.Format("{0}_{1}{2}", buffTypeLayer, targetType, buffToGo.ObjData._id), args, self, target);
                break;
            case "ally":
            case "enemy":
                // Ally and enemy are judged from self's layer. For a Team-layer self, ally is 0
                // and enemy is 1; for any other layer they swap. The key has no object suffix, so
                // it covers the whole side.
                if (otherBuff == "ally")
                {
                    buffTypeLayer = self.gameObject.layer == (int)LayerKind.Team ? 0 : 1;
                }
                else
                {
                    buffTypeLayer = self.gameObject.layer == (int)LayerKind.Team ? 1 : 0;
                }
                AddBuff(string.Format("{0}_{1}", buffTypeLayer, targetType), args, self, target);
                break;
            case "mana":
                // Adds to the mana pool in GameFlow.PoolRecycler without a lower limit, so a
                // negative number removes mana. The UI is refreshed afterwards.
                var num = UnityExtensions.ReadOr(args, 1, 1);
                GameFlow.PoolRecycler.ItemCount += num;
                LayerUtil.RefreshUi("");
                break;
            case "drawCard":
                // Draw and drop take at least one card and run as coroutines started through
                // SharedRunner.
                SharedRunner.StartRoutine(GameFlow.DrawCards(UnityExtensions.Max(UnityExtensions.ReadOr(args, 1, 1), 1)));
                break;
            case "dropCard":
                SharedRunner.StartRoutine(GameFlow.DropCards(UnityExtensions.Max(UnityExtensions.ReadOr(args, 1, 1), 1)));
                break;
            default:
                // Plain words such as "self" or "target" tie the key to one object: the hash of
                // its Target when that is set, otherwise its own hash.
                var hash = buffToGo.Target != null ? buffToGo.Target.GetHashCode() : buffToGo.GetHashCode();
                AddBuff(string.Format("{0}_{1}{2}", buffTypeLayer, targetType, hash), args, self, target);
                break;
        }
    }

    /// <summary>
    /// 添加buff值，值可以是数字(%)或者 a:1/b*2 组合
    /// </summary>
    private static void AddBuff(string uiUid, string[] args, Game_XObj self, Game_XObj target)
    {
        // The value at index 2 is either a number, with an optional '%', or a formula.
        var isPercent = !(UnityExtensions.ReadOr(args, 2, "").LastIndexOf('%') == -1);
        var valStr = args[2];
        if (isPercent)
        {
            valStr = valStr.Substring(0, valStr.Length - 1);
        }
        if (float.TryParse(valStr, out var fnum))
        {
            //buff实现方式 keep/tn
            var valTypeStr = UnityExtensions.ReadOr(args, 3, "") == "keep" ? "bt" : "tn";
            if (!isPercent)
            {
                SharedRunner.AddValue(valTypeStr, uiUid, fnum, 0f);
                return;
            }
            // "15%" is passed as 0.15 in the percent slot; a plain number goes in the flat slot.
            SharedRunner.AddValue(valTypeStr, uiUid, 0f, fnum * 0.01f);
            return;
        }
        // A formula is a '/'-separated list of terms whose values are summed.
        // "team1Count*2/self:hp*0.5" with 3 other-team objects and a hp value of 40 gives 6 + 20 =
        // 26.
        var parts = UnityExtensions.ReadOr(args, 2, "").Split('/');
        float total = 0f;
        for (int i = 0; i < parts.Length; i++)
        {
            var part = parts[i].Split(partSeparators);
            switch (part[0])
            {
                case "team0Count":
                    // Counts every object in AllObjects minus one, times the optional multiplier.
                    total += (Game_XObj.AllObjects.Count - 1) * UnityExtensions.ReadOr(part, 1, 1f);
                    continue;
                case "team1Count":
                    total += Game_XObj.OtherTeamObjs.Count * UnityExtensions.ReadOr(part, 1, 1f);
                    continue;
                case "handCardsCount":
                    total += GameFlow.PoolRecycler.Hands.Count * UnityExtensions.ReadOr(part, 1, 1f);
                    continue;
                case "mana":
                    total += GameFlow.PoolRecycler.ItemCount * UnityExtensions.ReadOr(part, 1, 1f);
                    continue;
            }
            // Any other first word reads an object: "self" reads self and everything else reads
            // target. A null object contributes nothing.
            var obj = part[0] == "self" ? self : target;
            if (obj != null)
            {
                var attr = UnityExtensions.ReadOr(part, 1, "hp");
                if (attr == "allAtk")
                {
                    // allAtk and allAtkBase take the attack value for the queued skill or the
                    // first skill. No multiplier is applied to them.
                    total += obj.getAtkVal(obj.QueuedSkill);
                }
                else if (attr == "allAtkBase")
                {
                    total += obj.getAtkVal(obj.FirstSkill);
                }
                else
                {
                    // Any other attribute is parsed as a ModType, read from the object's ExtraData
                    // with a default of 0, and scaled by the third piece, which defaults to 1.
                    var modType = UnityExtensions.ParseEnum<ModType>(UnityExtensions.ReadOr(part, 1, "hp"), "");
                    var mul = UnityExtensions.ReadOr(part, 2, 1f);
                    total += UnityExtensions.GetModValue(obj.ExtraData, modType, 0f) * mul;
                }
            }
        }
        // A zero total adds nothing. The total is always passed as a flat amount, never as a
        // percent.
        if (total != 0f)
        {
            SharedRunner.AddValue(UnityExtensions.ReadOr(args, 3, "") == "keep" ? "bt" : "tn", uiUid, total, 0f);
        }
    }
}
