/*
 * Holds the shared logic behind card skills, and subclasses supply the cast coroutine itself.
 * canCast checks a card before casting: it finds the aimed object and runs the placement,
 * line-of-sight and condition checks. It returns an error code, or stores the found object in the
 * static PendingTarget and returns null. onMsg handles trigger messages: each condition row whose
 * first word matches the message runs its action if every condition passes, and a per-card count
 * of firings is kept for the current round. Actions add stat values through SharedRunner.AddValue,
 * apply buffs, or change mana and cards. CastAnimation tweens the player's image according to the
 * skill's animation data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    /// <summary>
    /// Every field here is static, so all skill instances share the target and trigger state.
    /// </summary>
    public abstract class Game_CardSkill : MonoBehaviour
    {
        /// <summary>
        /// Written by canCast only after every check passes, and can be null when the card needs no
        /// target. Stat terms and "target" conditions read whatever value was stored last.
        /// </summary>
        public static Game_XObj PendingTarget;
        /// <summary>
        /// Read by buff actions, both in the "#" form and for "target" when the message payload is
        /// a Save_Card.
        /// </summary>
        public static Game_XObj FallbackTarget;
        
        public static HashSet<IEnumerator> RunningRoutines = new HashSet<IEnumerator>();

        /// <summary>
        /// Maps a card's hash code to the number of times any of its trigger rows fired this round.
        /// onMsg clears it when the round changes, and the "trigger" condition reads it.
        /// </summary>
        private static Dictionary<int, int> statTriggerRec = new Dictionary<int, int>(32);
        /// <summary>
        /// Starts at int.MinValue so that the first onMsg call sees a different round and clears
        /// the record, unless Round itself is int.MinValue.
        /// </summary>
        private static int statTriggerRound = int.MinValue;
        /// <summary>
        /// A stat term accepts either separator, so "mana*2" and "mana:2" both split to
        /// ["mana","2"].
        /// </summary>
        private static readonly char[] statArgSeparators = new char[] { ':', '*' };
        
        public abstract IEnumerator coCast(Save_Card rrIt, Vector3 ctrlPt, Action onComplete);
        
        /// <summary>
        /// Runs the checks in order and returns the first failure code: "noObj", "notBlankPos",
        /// "blocked" or "cmdFalse". It returns null on success.
        /// </summary>
        public string canCast(Save_Card card, string selectTag, Vector3 ctrlPt)
        {
            
            Json_CardSkill rInfo = card._cardSkill;
            
            // Despite its name, this is the object aimed at through selectTag. It is null for aoe
            // or unknown tags.
            Game_XObj caster = FindTarget(selectTag, ctrlPt);

            // A missing object is an error only for cards that require a selected target.
            if (card.rNeedSelectTarget() && caster == null)
            {
                return "noObj";
            }
            
            // The placement check must return exactly the string "true". Any other result rejects
            // the point.
            if (selectTag.Contains("blankPos") && CardDraw.CheckPlacement(ctrlPt, GameFlow.Context.ColliderRadius) != "true")
            {
                return "notBlankPos";
            }
            
            // Casts a ray from the player's position toward ctrlPt and checks the scene and abyss
            // layers. The ray length is the distance to the point, so only obstacles in between
            // count. z is dropped when converting to Vector2.
            if (selectTag.Contains("noBlock"))
            {
                int mask = LayerUtil.ToLayerMask(LayerKind.scene);
                mask |= LayerUtil.ToLayerMask(LayerKind.abyss);
                Vector3 startPos = GameFlow.Context.transform.position;
                Vector2 diff = ctrlPt - startPos;
                RaycastHit2D hit = Physics2D.Raycast(startPos, diff.normalized, diff.magnitude, mask);
                
                if(hit)
                {
                    return "blocked";
                }    
            }
            
            
            
            // The first two entries of rCastTypeData are skipped. Each later entry reads "subject
            // cmd [op value]", for example "self hp < 50%". Subjects self, caster and player test
            // the player, "target" tests the found object, and any other subject is ignored.
            for (int i = 2; i < rInfo.rCastTypeData.Length; i++)
            {
                var aRaw = rInfo.rCastTypeData[i];
                var param = UnityExtensions.SplitTrimmed(aRaw, ' ');

                switch (param[0])
                {
                    case "self":
                    case "caster":
                    case "player":
                        if (!isCmdSelfTarget(GameFlow.Context, param))
                        {
                            return "cmdFalse";
                        }
                        break;
                    case "target":
                        if (!isCmdSelfTarget(caster, param))
                        {
                            return "cmdFalse";
                        }
                        break;
                    default:
                        break;
                }
            }

            // If an earlier check fails, this line is never reached and PendingTarget keeps its
            // previous value.
            PendingTarget = caster;

            return null;
        }

        /// <summary>
        /// Only the first space-separated word of selectTag matters. The aim tags search near
        /// ctrlPt with the range tuple (0, 4) on the ally or enemy layer mask. The aoe tags and
        /// unknown tags yield null.
        /// </summary>
        protected Game_XObj FindTarget(string selectTag, Vector3 ctrlPt)
        {
            Game_XObj rTarget = null;
            string rTargetTag = UnityExtensions.SubstringBefore(selectTag, ' ');
            
            switch (rTargetTag)
            {
                case "aimAlly":
                {
                    var res = CardDraw.FindTarget(ctrlPt, (0f, 4f), LayerUtil.ToLayerMask(LayerKind.Team), null, null);
                    if (res.Item1 == null)
                    {
                        return null;
                    }
                    rTarget = res.Item1;
                    break;
                }
                case "aimEnemy":
                {
                    var res = CardDraw.FindTarget(ctrlPt, (0f, 4f), LayerUtil.ToLayerMask(LayerKind.team_1), null, null);
                    if (res.Item1 == null)
                    {
                        return null;
                    }
                    rTarget = res.Item1;
                    break;
                }
                case "aoeAlly":
                    break;
                case "aoeEnemy":
                    break;
                default:
                    break;
            }

            return rTarget;
        }

        /// <summary>
        /// A null target always fails. isEnemy compares layers with the player. isAlly needs the
        /// same layer but a different object than the player. isSelf needs the player itself. Any
        /// other command is read as a ModType name, with op defaulting to "==" and value to "1".
        /// </summary>
        private bool isCmdSelfTarget(Game_XObj target, string[] param)
        {
            if (target == null)
            {
                return false;
            }
            
            string rCmd = UnityExtensions.ReadOr(param, 1, "");
            switch (rCmd)
            {
                case "isEnemy":
                    return target.gameObject.layer != GameFlow.Context.gameObject.layer;
                case "isAlly":
                    return target != GameFlow.Context && target.gameObject.layer == GameFlow.Context.gameObject.layer;
                case "isSelf":
                    return target == GameFlow.Context;
                default:
                    ModType sTag = UnityExtensions.ParseEnum<ModType>(rCmd, "");
                    string sTarget = UnityExtensions.ReadOr(param, 2, "==");
                    string sVal = UnityExtensions.ReadOr(param, 3, "1");
                    // A value ending in "%" compares current over maximum instead of the raw
                    // value. For example, "hp < 50%" with hp 30 and max 80 gives 0.375 < 0.5, so
                    // the check passes. A zero maximum fails the check, and an unparsable number
                    // becomes 0.
                    if (sVal.Substring(sVal.Length - 1) == "%")
                    {
                        float.TryParse(sVal.Substring(0, sVal.Length - 1), out var f1);
                        f1 *= 0.01f;
                        var a = UnityExtensions.GetModValue<ModType>(target.ExtraData, sTag, 0f);
                        var b = UnityExtensions.GetModValue<ModType>(target.MaxData, sTag, 1f);
                        if (b == 0f)
                        {
                            return false;
                        }
                        return AudioPlayer.IsCompareTrue<float>(a / b, sTarget, f1);
                    }
                    float fVal;
                    float.TryParse(sVal, out fVal);
                    float fTarVal = UnityExtensions.GetModValue<ModType>(target.ExtraData, sTag, 0f);
                    return AudioPlayer.IsCompareTrue<float>(fTarVal, sTarget, fVal);
            }
        }
        
        /// <summary>
        /// The payload is either a Save_Card or a boxed tuple (source, target, object, Vector3,
        /// Vector3), as the casts further down require. Condition rows come from the card's command
        /// data at its current level.
        /// </summary>
        public void onMsg(Save_Card rCard, string rMsg, object _ = null)
        {
            // Clears the counts whenever the round number changes, so "trigger" conditions only
            // count firings within the current round.
            if (statTriggerRound != GameFlow.PoolRecycler.Round)
            {
                statTriggerRound = GameFlow.PoolRecycler.Round;
                statTriggerRec.Clear();
            }
            
            foreach (string[] aCond in rCard._cardSkill.GetCmdAndData(rCard._lv).Item2)
            {
                // The action string at index 0 starts with the message name. The remaining entries
                // are conditions.
                if (UnityExtensions.SubstringBefore(aCond[0], ' ') != rMsg)
                {
                    continue;
                }

                // Conditions are AND-ed and checking stops at the first failure. A row with no
                // conditions always fires.
                bool flag = true;
                for (int i = 1; i < aCond.Length; i++)
                {
                    if (!chkTriggerCond(rCard, aCond[i], _))
                    {
                        flag = false;
                        break;
                    }
                }

                if (flag)
                {
                    // The count rises only after the action, so conditions see earlier firings
                    // only. With "trigger < 2", a card's rows can fire twice per round: counts 0
                    // and 1 pass, and 2 fails.
                    checkCondTrigger(rCard, aCond[0], _);
                    // The key is per card, not per row, so every row of one card adds to the same
                    // count.
                    int key = rCard.GetHashCode();
                    statTriggerRec.TryGetValue(key, out int iVal);
                    statTriggerRec[key] = ++iVal;
                }
            }
        }

#region Fx_C分枝
        //执行trigger的行为分枝
        private void checkCondTrigger(Save_Card rCard, string _rCmd, object _)
        {
            // Action layout: word 0 is the message, word 1 the kind, word 2 the stat name prefix,
            // word 3 the value and word 4 an optional "keep". For example, "onHit self atk 5" adds
            // 5 under "atk" plus the card's hash code.
            var param = UnityExtensions.SplitTrimmed(_rCmd, ' ');
            // An action with fewer than two words does nothing.
            if (param.Length < 2)
            {
                return;
            }

            string target = param[1];
            switch (target)
            {
                case "self":
                    string raw = UnityExtensions.ReadOr(param, 2, "");
                    checkMathCondSubArr($"{raw}{rCard.GetHashCode()}", param);
                    return;
                // Using the skill id as the suffix makes every card of the same skill share one
                // stat key.
                case "sameType":
                    string raw2 = UnityExtensions.ReadOr(param, 2, "");
                    checkMathCondSubArr(raw2 + rCard._cardSkill.id, param);
                    return;
                // Keys the stat to the card played last, and does nothing if no card has been
                // played yet.
                case "playCard":
                    if (GameFlow.LastPlayedCard == null)
                    {
                        return;
                    }
                    string newRaw2 = UnityExtensions.ReadOr(param, 2, "");
                    checkMathCondSubArr($"{newRaw2}{GameFlow.LastPlayedCard.GetHashCode()}", param);
                    return;
                // Same as playCard, but keyed by skill id and only for skill cards.
                case "playCardType":
                    if (GameFlow.LastPlayedCard == null || !GameFlow.LastPlayedCard.rIsSkillCard)
                    {
                        return;
                    }
                    string newRaw3 = UnityExtensions.ReadOr(param, 2, "");
                    checkMathCondSubArr(newRaw3 + GameFlow.LastPlayedCard._cardSkill.id, param);
                    return;
                // case order does not affect matching, so glb, buff, mana and the other labels
                // below are still reached directly. Only unlisted kinds land here.
                default:
                    {
                        if (UnityExtensions.SubstringBefore(param[1], ':') == "rand")
                        {
                            //选择随机相关
                            var tagFilter = new TagFilter();
                            
                            List<Save_Card> candidates =
                                new List<Save_Card>(GameFlow.PoolRecycler.Hands);
                            // When the text after the last ':' equals the whole word, there is no
                            // filter and every hand card is a candidate.
                            tagFilter.tag = UnityExtensions.SubstringAfterLast(param[1], ':');
                            if (tagFilter.tag != param[1])
                            {
                                // "hasCost" keeps cards that cost at least 1 mana. Any other tag
                                // keeps only cards whose rTag contains it.
                                if (tagFilter.tag == "hasCost")
                                {
                                    candidates.RemoveAll(val => val.rManaCost() < 1);
                                }
                                else
                                {
                                    candidates.RemoveAll(tagFilter.NotTagged);
                                }
                            }
                            

                            // An empty candidate list skips the action silently.
                            if (candidates.Count > 0)
                            {
                                Save_Card res = UnityExtensions.RandomElement<Save_Card>(candidates, null);
                                string newRaw4 = UnityExtensions.ReadOr(param, 2, "");
                                // Non-skill cards get a "0_" prefix in front of their key.
                                if (res.rIsSkillCard)
                                {
                                    checkMathCondSubArr($"{newRaw4}{res.GetHashCode()}", param);
                                    return;
                                }
                                checkMathCondSubArr($"0_{newRaw4}{res.GetHashCode()}", param);
                            }

                            return;
                        }
                        // Any other kind word is used literally as the key suffix.
                        string newRaw6 = UnityExtensions.ReadOr(param, 2, "");
                        checkMathCondSubArr(newRaw6 + param[1], param);
                    }
                    return;
                // A global stat: the key is just the prefix, with no card identity attached.
                case "glb":
                {
                    string newRaw = UnityExtensions.ReadOr(param, 2, "");
                    checkMathCondSubArr(newRaw, param);
                    return;
                }
                case "buff":
                    executeTriggerBuff(rCard, param, _);
                    return;
                case "mana":
                    executeTriggerModifyMana(param, _);
                    return;
                case "drawCard":
                    executeTriggerDrawCard(param, _);
                    return;
                case "dropCard":
                    executeTriggerDropCard(param, _);
                    return;
                case "addCard":
                    executeTriggerGetCard(rCard, param, _);
                    return;
            }
        }

        /// <summary>
        /// The value at index 3 is read directly, so the action needs at least four words. A plain
        /// number adds a flat amount. A trailing "%" adds num * 0.01 as the percent argument, so
        /// "10%" adds 0.1. "keep" at index 4 chooses the "bt" table, and anything else chooses
        /// "tn".
        /// </summary>
        private void checkMathCondSubArr(string rSignKey, string[] param)
        {
            bool flag = UnityExtensions.ReadOr(param, 3, "").LastIndexOf('%') != -1;
            string raw_ = param[3];
            if (flag)
            {
                raw_ = raw_.Substring(0, raw_.Length - 1);
            }

            if (float.TryParse(raw_, out var num))
            {
                string newStatTag = UnityExtensions.ReadOr(param, 4, "") == "keep" ? "bt" : "tn";
                if (!flag)
                {
                    SharedRunner.AddValue(newStatTag, rSignKey, num, 0f);
                }
                else
                {
                    SharedRunner.AddValue(newStatTag, rSignKey, 0f, num * 0.01f);
                }
            }
            else
            {
                // Values that aren't numbers are '/'-separated terms that get summed. For example,
                // "team1Count*2/mana" with 3 other-team objects and 4 mana gives 3*2 + 4*1 = 10.
                string[] array = UnityExtensions.ReadOr(param, 3, "").Split('/');

                float num2 = 0f;
                for (int i = 0; i < array.Length; i++)
                {
                    string[] array2 = array[i].Split(statArgSeparators);
                    switch (array2[0])
                    {
                        case "team0Count":
                        {
                            float num3 = UnityExtensions.ReadOr(array2, 1, 1.0f);
                            // Counts every object minus one, then scales by the multiplier.
                            float num4 = (Game_XObj.AllObjects.Count - 1) * num3;
                            num2 += num4;
                            continue;
                        }
                        case "team1Count":
                        {
                            float num5 = UnityExtensions.ReadOr(array2, 1, 1.0f);
                            float num6 = Game_XObj.OtherTeamObjs.Count * num5;
                            num2 += num6;
                            continue;
                        }
                        case "mana":
                        {
                            float num8 = UnityExtensions.ReadOr(array2, 1, 1.0f);
                            float num9 = GameFlow.PoolRecycler.ItemCount * num8;
                            num2 += num9;
                            continue;
                        }
                        // The ':' form, as in "handCardsCount:tag*2", breaks out to the tag count
                        // below. The plain form scales the whole hand size.
                        case "handCardsCount":
                            if (array[i].IndexOf(':') != -1)
                            {
                                break;
                            }

                            float num11 = UnityExtensions.ReadOr(array2, 1, 1.0f);
                            float num12 = GameFlow.PoolRecycler.Hands.Count * num11;
                            num2 += num12;
                            continue;
                        default:
                            // "self" reads from the player. Any other first word reads from
                            // PendingTarget, and a null object adds nothing.
                            Game_XObj target = array2[0] == "self"
                                ? GameFlow.Context
                                : PendingTarget;

                            if (target != null)
                            {
                                // allAtk uses the queued skill's attack value and allAtkBase uses
                                // the first skill's. Any other stat name is a ModType looked up in
                                // ExtraData and scaled by index 2. For example, "target:hp:0.5"
                                // with hp 40 adds 20.
                                if (UnityExtensions.ReadOr(array2, 1, "hp") == "allAtk")
                                {
                                    num2 += target.getAtkVal(target.QueuedSkill);
                                }
                                else if (UnityExtensions.ReadOr(array2, 1, "hp") == "allAtkBase")
                                {
                                    num2 += target.getAtkVal(target.FirstSkill);
                                }
                                else
                                {
                                    ModType rTag = UnityExtensions.ParseEnum<ModType>(UnityExtensions.ReadOr(array2, 1, "hp"), "");
                                    
                                    float rMultVal = UnityExtensions.ReadOr(array2, 2, 1.0f);
                                    float rAddVal = UnityExtensions.GetModValue<ModType>(target.ExtraData, rTag, 0f) * rMultVal;
                                    
                                    num2 += rAddVal;
                                }
                            }
                            continue;
                    }

                    // Only the colon form of handCardsCount reaches this point. It counts hand
                    // cards whose rTag contains word 1 and scales by word 2.
                    TargetTagFilter key = new TargetTagFilter
                        { tTag = UnityExtensions.ReadOr(array2, 1, "") };
                    var hands = GameFlow.PoolRecycler.Hands.FindAll(key.MatchesTag);
                    int itemCount = hands?.Count ?? 0;
                    
                    float num13 = UnityExtensions.ReadOr(array2, 2, 1.0f);
                    float num14 = itemCount * num13;
                    num2 += num14;
                }

                // A zero total records nothing. Computed totals always go in as flat amounts,
                // never as percents.
                if (num2 != 0f)
                    SharedRunner.AddValue(UnityExtensions.ReadOr(param, 4, "") == "keep" ? "bt" : "tn", rSignKey, num2, 0f);
            }
        }
        
        /// <summary>
        /// When word 2 is missing or starts with '#', every word from index 2 goes straight to
        /// ApplyBuff, with the player and FallbackTarget. Otherwise word 2 names the recipient and
        /// word 3 the buff tag.
        /// </summary>
        private void executeTriggerBuff(Save_Card rCard, string[] param, object _)
        {
            if (UnityExtensions.ReadOr(param, 2, "#")[0] == '#')
            {
                string[] nParam = new string[param.Length - 2];
                for  (int i = 0; i < nParam.Length; i++)
                {
                    nParam[i] = UnityExtensions.ReadOr(param, i + 2, "");
                }
                AudioPlayer.ApplyBuff(GameFlow.Context, FallbackTarget, nParam);
                return;
            }

            Game_XObj caster;
            // With a Save_Card payload, the recipient is the player or FallbackTarget. Any other
            // payload must be the boxed five-part tuple, and its source or target is used. An
            // unrecognized word picks the player.
            if (_ is Save_Card)
            {
                switch (UnityExtensions.ReadOr(param, 2, ""))
                {
                    case "caster":
                        caster = GameFlow.Context;
                        break;
                    case "target":
                        caster = FallbackTarget;
                        break;
                    default:
                        caster = GameFlow.Context;
                        break;
                }
            }
            else
            {
                var (castSrc, castTar, _0, _1, _2) = ((Game_XObj, Game_XObj, object, Vector3, Vector3))_;
                switch (UnityExtensions.ReadOr(param, 2, ""))
                {
                    case "caster":
                        caster = castSrc;
                        break;
                    case "target":
                        caster = castTar;
                        break;
                    default:
                        caster = GameFlow.Context;
                        break;
                }
            }

            // A null or dead recipient gets nothing.
            if (caster == null || !caster.IsAlive())
            {
                return;
            }
            string rBuffTag = UnityExtensions.ReadOr<string>(param, 3, null);
            // "ready" only flags the recipient to act again and shows floating text. It adds no
            // buff.
            if (rBuffTag == "ready")
            {
                CardDraw.ShowMessageText(caster.transform, "再次行动", Color.white, 4f);
                caster.HintReady = true;
                return;
            }
            
            // Amount, max and turns default to 1. The card's stat bonus for this tag is added to
            // the amount only.
            int rAddBuff = UnityExtensions.ReadOr(param, 4, 1);
            int rAddMax = UnityExtensions.ReadOr(param, 5, 1);
            int rAddTurn = UnityExtensions.ReadOr(param, 6, 1);
            rAddBuff += CardDraw.GetStatBonus(rCard, rBuffTag);
            caster.addBuff(rBuffTag, rAddBuff, rAddMax, rAddTurn, 1f);
            Ui_Battle.Instance.refresh();
        }
        
        private void executeTriggerModifyMana(string[] param, object _)
        {
            // Adds word 2 (default 1) to the shared mana counter. A negative value subtracts.
            int amount = UnityExtensions.ReadOr(param, 2, 1);
            GameFlow.PoolRecycler.ItemCount += amount;
            LayerUtil.RefreshUi("除错了 里面的东西");
        }

        private void executeTriggerDrawCard(string[] param, object _)
        {
            // Draws at least one card even if the value given is zero or negative.
            int rCount = UnityExtensions.Max(UnityExtensions.ReadOr(param, 2, 1), 1);
            // The draw runs as a coroutine, so it finishes after this method returns.
            SharedRunner.StartRoutine(GameFlow.DrawCards(rCount));
        }

        private void executeTriggerDropCard(string[] param, object _)
        {
            // Like drawCard, it discards at least one card through a coroutine.
            int rCount = UnityExtensions.Max(UnityExtensions.ReadOr(param, 2, 1), 1);
            SharedRunner.StartRoutine(GameFlow.DropCards(rCount));
        }

        /// <summary>
        /// Word 2 is the card id. An empty id, or a hand of 10 or more cards, does nothing.
        /// </summary>
        private void executeTriggerGetCard(Save_Card stat, string[] param, object _)
        {
            string rCardID = UnityExtensions.ReadOr(param, 2, "");
            if (UnityExtensions.IsEmpty(rCardID))
            {
                return;
            }
            
            if (GameFlow.PoolRecycler.Hands.Count >= 10)
            {
                return;
            }

            //执行者也要复制属性
            var nCard = CardDraw.CreateCard(rCardID, 0);
            
            // The level is set before the recompute so the new card's values match the source
            // card's level.
            nCard._lv = stat._lv;
            nCard.Json_Placeholder(); //重算
            
            // The card goes into the draw pile, and then one draw is started.
            GameFlow.PoolRecycler.DrawPile.Add(nCard);
            SharedRunner.StartRoutine(GameFlow.DrawCards(1));
        }
#endregion
        /// <summary>
        /// The first word picks the kind of check. Unknown kinds fail, and so do hasMana and noMana
        /// when their test is false.
        /// </summary>
        private bool chkTriggerCond(Save_Card stat, string checkData, object _)
        {
            var raw = UnityExtensions.SplitTrimmed(checkData, ' ');
            string target = raw[0];
            
            switch (target)
            {
                // Passes the card itself as payload, so "self isSelf" holds whenever the card is
                // in play.
                case "self":
                    return checkCmdUsed(stat, raw, stat, false);
                case "card":
                    return checkCmdUsed(stat, raw, _, false);
                // cardX and hitCard set the reverse flag, which skips the in-play requirement.
                case "cardX":
                {
                    return checkCmdUsed(stat, raw, _, true);
                }

                // For a Save_Card payload, "caster" means the player and "target" means
                // PendingTarget. For a tuple payload, they mean the tuple's source and target.
                case "caster":
                    if (_ is Save_Card)
                    {
                        return checkCmdUsed(GameFlow.Context, raw);
                    }
                    var (castSrc, castTar, _0, _1, _2) = ((Game_XObj, Game_XObj, object, Vector3, Vector3))_;
                    var src = castSrc;
                    return checkCmdUsed(src, raw);
                case "target":
                    if (_ is Save_Card)
                    {
                        return checkCmdUsed(PendingTarget, raw);
                    }
                    var (castSrc3, castTar3, _3, _4, _5) = ((Game_XObj, Game_XObj, object, Vector3, Vector3))_;
                    var tar = castTar3;
                    return checkCmdUsed(tar, raw);
                case "hitCard":
                    // Passes only when the tuple's third element is a Save_Card.
                    var (_0_, _1_, hitCard, _2_, _3_) = ((Game_XObj, Game_XObj, object, Vector3, Vector3))_;
                    if (!(hitCard is Save_Card))
                    {
                        return false;
                    }

                    return checkCmdUsed(stat, raw, hitCard, true);
                // Layout is "cardUsedCount tag op value [clear]". A missing tag counts as 0. With
                // the default "clear", a true result resets the counter, so "cardUsedCount x >= 3"
                // passes once per three uses.
                case "cardUsedCount":
                    string tag = UnityExtensions.ReadOr(raw, 1, ""); 
                    int res2 = UnityExtensions.ReadOr<int>((IDictionary)GameFlow.PoolRecycler.CardUsedCount, tag, 0);
                    string tarSign = UnityExtensions.ReadOr(raw, 2, "==");
                    int val = UnityExtensions.ReadOr(raw, 3, 1);
                    var result = AudioPlayer.IsCompareTrue<int>(res2, tarSign, val);
                    if (result && UnityExtensions.ReadOr(raw, 4, "clear") == "clear")
                    {
                        GameFlow.PoolRecycler.CardUsedCount[tag] = 0;
                    }
                    return result;
                case "handCardsCount":
                    int count = GameFlow.PoolRecycler.Hands.Count;
                    string sign = UnityExtensions.ReadOr(raw, 1, "==");
                    int val0 = UnityExtensions.ReadOr(raw, 2, 1);
                    return AudioPlayer.IsCompareTrue<int>(count, sign, val0);
                // Both mana checks fall through to the final false when their test fails.
                case "hasMana":
                    if (GameFlow.PoolRecycler.ItemCount > 0)
                    {
                        return true;
                    }
                    break;
                case "noMana":
                    if (GameFlow.PoolRecycler.ItemCount < 1)
                    {
                        return true;
                    }
                    break;
                case "trigger":
                    int rTriggerCount;
                    // A card with no firings this round reads as 0.
                    statTriggerRec.TryGetValue(stat.GetHashCode(), out rTriggerCount);
                    string rSign = UnityExtensions.ReadOr(raw, 1, "==");
                    int targetCount = UnityExtensions.ReadOr(raw, 2, 1);
                    return AudioPlayer.IsCompareTrue<int>(rTriggerCount, rSign, targetCount);
                // Always passes.
                case "hitSkill":
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Checks a card's relation to the payload card. Unless reversed, the owning card must be
        /// in play. isSelf needs the same object. isSameType needs a different card with the same
        /// skill id. isInHand tests whether the payload card is in play.
        /// </summary>
        private bool checkCmdUsed(Save_Card _, string[] checkDataArr, object __, bool isReverse)
        {
            if (!isReverse && !GameFlow.IsCardInPlay(_)) //若场上没有则直接返回
            {
                return false;
            }

            Save_Card castCard = __ as Save_Card;
            
            string rCmd = UnityExtensions.ReadOr(checkDataArr, 1, "isSelf");
            
            switch (rCmd)
            {
                case "isSelf":
                    return _ == castCard;
                case "isSameType":
                    if (castCard != null && _ != castCard)
                    {
                        return _._cardSkill.id == castCard._cardSkill.id;
                    }
                    return false;
                case "isInHand":
                    return GameFlow.IsCardInPlay(castCard);
                default:
                {
                    // Any other command fails when the payload is the card itself. Otherwise the
                    // command word is matched against the payload card's tags.
                    if (_ == castCard) //避免被攻击的匡是this
                    {
                        return false;
                    }
                }
                    break;
            }

            return UnityExtensions.ContainsAnyToken(rCmd, castCard.rTag, ' ');
        }
        
        /// <summary>
        /// Follows the same rules as isCmdSelfTarget, but uses "isPlayer" instead of "isSelf" for
        /// the player check.
        /// </summary>
        private bool checkCmdUsed(Game_XObj target, string[] checkDataArr)
        {
            if (target == null)
            {
                return false;
            }
            string rCmd = UnityExtensions.ReadOr(checkDataArr, 1, "");
            switch (rCmd)
            {
                case "isEnemy":
                    return target.gameObject.layer != GameFlow.Context.gameObject.layer;
                case "isAlly":
                    return target != GameFlow.Context && target.gameObject.layer == GameFlow.Context.gameObject.layer;
                case "isPlayer":
                    return target == GameFlow.Context;
                default:
                    ModType sTag = UnityExtensions.ParseEnum<ModType>(rCmd, "");
                    string sTarget = UnityExtensions.ReadOr(checkDataArr, 2, "==");
                    string sVal = UnityExtensions.ReadOr(checkDataArr, 3, "1");
                    if (sVal.Substring(sVal.Length - 1) == "%")
                    {
                        float.TryParse(sVal.Substring(0, sVal.Length - 1), out var f1);
                        f1 *= 0.01f;
                        var a = UnityExtensions.GetModValue<ModType>(target.ExtraData, sTag, 0f);
                        var b = UnityExtensions.GetModValue<ModType>(target.MaxData, sTag, 1f);
                        if (b == 0f)
                        {
                            return false;
                        }
                        return AudioPlayer.IsCompareTrue<float>(a / b, sTarget, f1);
                    }
                    float fVal;
                    float.TryParse(sVal, out fVal);
                    float fTarVal = UnityExtensions.GetModValue<ModType>(target.ExtraData, sTag, 0f);
                    return AudioPlayer.IsCompareTrue<float>(fTarVal, sTarget, fVal);
            }
        }
        
        /// <summary>
        /// Runs only when there are at least four animation entries and entry 0 matches timePt.
        /// Entry 1 decides whether to wait ("async" does not). Entry 2 set to "col" keeps the
        /// hitbox on. Entry 3 is the type, entry 4 the duration (default 0.1) and entry 5 the
        /// amplitude.
        /// </summary>
        protected IEnumerator CastAnimation(Save_Card card, string timePt, Vector3 ctrlDir)
        {
            Game_XObj caster = GameFlow.Context;
            string[] rAniData = card._cardSkill.rAniData;
            if (rAniData == null || rAniData.Length < 4)
            {
                yield break;
            }
            if (timePt != rAniData[0])
            {
                yield break;
            }
            
            
            
            Transform transform = caster.ImageTransform;
            
            bool isAsync = UnityExtensions.ReadOr(rAniData, 1, "async") == "async"; //等待/立即 执行后面的逻辑
            bool isCaster = UnityExtensions.ReadOr(rAniData, 2, "col") == "col"; //禁用自己的碰撞器
            
            string rAniType = UnityExtensions.ReadOr(rAniData, 3, "");
            float rAniDur = UnityExtensions.ReadOr(rAniData, 4, 0.1f);
            // "jump" is also the fallback for unknown types. It spawns a ground effect and raises
            // the image to the amplitude height (160 by default), with the shadow following.
            // "punch" moves it toward ctrlDir scaled by 20, and "shake" uses strength 8 with
            // vibrato 30.
            switch (rAniType)
            {
                case "jump":
                default:
                {
                    Vector3 ctrlPos = caster.transform.position;
                    UnityExtensions.Spawn<Game_Fx>(Cfg_BasePfb.Inst.Effects._roleFallGround.loaded, ctrlPos).Init(null);
                    float aDir = UnityExtensions.ReadOr(rAniData, 5, 160f);
                    transform.DOLocalMoveY(aDir, rAniDur).SetEase(Cfg_BasePfb.Inst._curve._para).OnUpdate(()=>caster.updateShadow(transform.localPosition.y)).OnComplete(() => caster.updateShadow(0f));
                    break;
                }
                case "punch":
                {
                    float aDir = UnityExtensions.ReadOr(rAniData, 5, 20f);
                    transform.DOLocalMove(ctrlDir * aDir, rAniDur).SetEase(Cfg_BasePfb.Inst._curve._para).OnUpdate(()=>caster.updateShadow(0f)).OnComplete(() => caster.updateShadow(0f));
                    break;
                }
                case "shake":
                {
                    float aDir = UnityExtensions.ReadOr(rAniData, 5, 8f);
                    transform.DOShakePosition(rAniDur, aDir, 30).OnUpdate(()=>caster.updateShadow(0f)).OnComplete(() => caster.updateShadow(0f));
                    break;
                }
            }

            //NoCtrl 需要禁用自己的
            if (!isCaster)
            {
                // The hitbox turns off when entry 2 is not "col". With "async" there is no wait,
                // so it turns back on before the coroutine ends.
                caster.hitbox.enabled = false;
            }
            
            // In synchronous mode, a caller that yields on this coroutine waits the full duration.
            if (!isAsync)
            {
                if (rAniDur > 0f)
                {
                    yield return new WaitForSeconds(rAniDur);
                }
            }

            if (!isCaster)
            {
                caster.hitbox.enabled = true;
            }
        }

        /// <summary>
        /// Predicate for RemoveAll: it drops hand cards whose rTag does not contain the random
        /// filter tag.
        /// </summary>
        private sealed class TagFilter
        {
            public string tag;

            internal bool NotTagged(Save_Card val)
            {
                return !val.rTag.Contains(tag);
            }
        }

        /// <summary>
        /// Predicate for FindAll: it keeps hand cards whose rTag contains the tag from the stat
        /// term.
        /// </summary>
        private sealed class TargetTagFilter
        {
            public string tTag;

            internal bool MatchesTag(Save_Card iter)
            {
                return iter.rTag.Contains(tTag);
            }
        }
    }
}
