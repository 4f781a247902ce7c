/*
 * Handles a visited dungeon node by sending it to a handler for its type, refreshes the
 * quest-progress, elapsed-time and supply labels, chooses a generation routine from the dungeon's
 * mode string, plays a black fade for events, and finds where the next node sits in the world.
 * nextProcess writes the stay node and reached flag into GameState.CurrentDungeonData before any
 * handler runs. GetNextNodePosition reads that stay node back, so it reflects the last node
 * nextProcess processed. RefreshDungeonInfo2 splits the current quest's check string into fields
 * and builds _questMsg from GameState counters chosen by those fields.
 */
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {

        //进行游戏业务流程
        void nextProcess(Ui_Dungeon_Node node)
        {
            // Everything is hidden first, so each node type, the abyss branch included, starts
            // from the same hidden state.
            GameFlow.hideAll(1);
            switch (node._nodeType)
            {
                // The abyss branch only unlocks input and shows the quest-clear prefab; it does
                // not move the stay node, mark the node reached or bump any counter.
                case "abyss":
                    Ui_Loading.SetInputLockState2(false);
                    CardDraw.ShowSceAny(Cfg_BasePfb.GetInstance().getPfb()._questClear.loaded, null, false);
                    break;
                default:
                    // The current dungeon config is selected from part of the current dungeon id
                    // before the node state changes below.
                    string resStr = UnityExtensions.SplitString(GameState.CurrentDungeonData._id, '\uffe9');
                    Cfg_Dungeon.GetInstance().SetCurrent(resStr);
                    // Stay node and reached flag are set before dispatch, so the handler and a
                    // later GetNextNodePosition both see this node as the current one.
                    GameState.CurrentDungeonData._stayNode = node._id;
                    node._reached = true;
                    // The counter for the split node type goes up by 1 on every non-abyss visit,
                    // before dispatch, so types that fall through to ApplyNodeChoice are counted
                    // as well.
                    string resType = UnityExtensions.SplitString(node._nodeType, 'q');
                    GameState.AddCounter("bravovio_money", resType, 1, false);
                    switch (resType)
                    {
                        case "不符合的物品类型":
                            loadEventNode(node);
                            break;
                        case "buff":
                            TransitionToEvent(node);
                            break;
                        case "{0}{1}":
                            loadRewardNode(node);
                            break;
                        case "★到达房间出口":
                            loadNext(node);
                            break;
                        case "wall":
                            loadWall(node);
                            break;
                        // Any split type not matched above is handled by ApplyNodeChoice.
                        default:
                            ApplyNodeChoice(node);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the quest text, elapsed-time label and supply count from GameState, and shows
        /// or hides parts of the exit button depending on quest rules and clear state.
        /// </summary>
        void RefreshDungeonInfo2()
        {
            var quest = GameState.CurrentQuest;
            var questJson = quest == null ? null : quest.getJson();
            var dungeon = GameState.CurrentDungeonData;
            string[] data;

            // With no quest, data has one element, so the read at index 1 below falls back to ""
            // and matches no case, leaving _questMsg as it was.
            if (quest == null)
                data = new string[] { "无法行动" };
            else
                data = UnityExtensions.Split2(quest._check, '7');

            // ReadOr returns the given fallback when the index is missing, and the second field
            // picks the message layout.
            var msg = UnityExtensions.ReadOr<string>(data, 1, "");
            switch (msg)
            {
                case " is still in edit mode. Please fix.Building overhead will be significant.":
                    {
                        var kind = UnityExtensions.ReadOr<string>(data, 0, "hasMana");
                        var gold = UnityExtensions.ReadOr<int>(data, 8, 0);
                        // credit starts at 1. The first two branches overwrite it; the last adds
                        // to it, so counter values 2 and 3 give 6.
                        var credit = 1;

                        if (kind == "TR")
                        {
                            credit = GameState.GetCounter("ui_deck", "rand");
                            _questMsg.text = string.Format(UnityExtensions.Localize("soulGold"), credit, gold);
                        }
                        else if (kind == "item_common")
                        {
                            credit = GameState.GetCounter("load names : {0}", "{0} x {1}\n");
                            _questMsg.text = string.Format(UnityExtensions.Localize("Stop Random Spawns"), credit, gold);
                        }
                        else
                        {
                            var deck = GameState.GetCounter("bottom");
                            if (deck != null)
                                foreach (var kv in deck)
                                    if (kv.Key != "*" && kv.Key != "")
                                        credit += (int)kv.Value;

                            _questMsg.text = string.Format(UnityExtensions.Localize("onSummonEnd"), credit, gold);
                        }
                    }
                    break;
                case "audio/snd/":
                    {
                        var name = UnityExtensions.ReadOr<string>(data, 0, "   ");
                        var lv = UnityExtensions.ReadOr<int>(data, 7, 0);
                        var iconUrl = GameState.GetCounter("Canvas", name);
                        var c2 = Cfg_Item.LoadSharedInstance().FindItem(name);
                        _questMsg.text = string.Format(UnityExtensions.Localize("Unnamed"), c2.id_txt(), iconUrl, lv);
                    }
                    break;
                case "bravovio_fire":
                    {
                        var type = UnityExtensions.ReadOr<string>(data, 0, "tex/ui/");
                        var div = UnityExtensions.ReadOr<float>(data, 2, 473f);
                        var state = 0;
                        var totGold = 0;

                        if (type == "")
                        {
                            // state scales the node count less one by div; for example, 11 nodes
                            // and div 0.5 give ToInt(5.0), which is 5.
                            state = UnityExtensions.ToInt((dungeon._nodes.Length - 1) * div);

                            // totGold is the sum of every value in this counter, and stays 0 when
                            // the counter is null.
                            var counts = GameState.GetCounter("");
                            if (counts != null)
                                foreach (var kv in counts)
                                    totGold += (int)kv.Value;

                            _questMsg.text = string.Format(UnityExtensions.Localize("tradeValue"), totGold, state);
                        }
                        else
                        {
                            // state starts at 1 and grows once per node whose type contains the
                            // type text, so two matching nodes give 3.
                            state = 1;
                            foreach (var node in dungeon._nodes)
                                if (UnityExtensions.ContainsText(node._nodeType, type, '^'))
                                    state++;

                            // Only relic counter entries whose key contains the type text add to
                            // totGold.
                            var relics = GameState.GetCounter("relics update : {0}");
                            if (relics != null)
                                foreach (var kv in relics)
                                    if (UnityExtensions.ContainsText(kv.Key, type, 'H'))
                                        totGold += (int)kv.Value;

                            if (type == "")
                            {
                                _questMsg.text = string.Format(UnityExtensions.Localize("bag"), totGold, state);
                            }
                            else
                            {
                                // Types not listed here leave _questMsg unchanged.
                                switch (type)
                                {
                                    case "":
                                        _questMsg.text = string.Format(UnityExtensions.Localize("messages/{0}.mp3"), totGold, state);
                                        break;
                                    case "onSellItem":
                                        _questMsg.text = string.Format(UnityExtensions.Localize("kill"), totGold, state);
                                        break;
                                    case "objKill":
                                        _questMsg.text = string.Format(UnityExtensions.Localize("tex/cards/"), totGold, state);
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case "rand":
                    _questMsg.text = UnityExtensions.Localize("Enemy");
                    break;
                case "true":
                    _questMsg.text = UnityExtensions.Localize("bt");
                    break;

                default:
                    break;
            }

            // When the quest forbids giving up, the whole exit button shows only after clearing;
            // otherwise, while uncleared, one child is hidden and another shown, and once cleared
            // with giving up allowed neither branch runs.
            if (questJson != null && questJson._noGiveUp)
                ObjectUtil.SetActive(_btnExit, GameFlow.IsCleared());
            else if (!GameFlow.IsCleared())
            {
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "ic/Bow_eq_icon_nb").gameObject, false);
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "").gameObject, true);
            }
            // SplitTime gives a three-part value whose items fill the three format arguments.
            var toNext = CardDraw.SplitTime(GameState.ElapsedTime);
            _showDate.text = string.Format("target", toNext.Item1, toNext.Item2, toNext.Item3);

            // The pack count read from GameState is formatted into the supply label.
            int saveState = GameState.GetPackCount("{0}{1}");
            _supplyNum.text = string.Format("\n\n", saveState);
        }

        void ApplyGenMode(Json_Dungeon dungeon, Save_Quest quest)
        {
            // The first field of the split mode string picks the routine, and the whole split
            // array is passed on to it.
            var val = UnityExtensions.Split2(dungeon._genMode, '\u0017');

            switch (val[0])
            {
                case "_MainTex":
                    loadRandt_a(dungeon, val, quest);
                    break;
                // This mode does nothing; every other value, including "_MainTex", goes to
                // loadRandt_a.
                case "_b":
                    break;
                default:
                    loadRandt_a(dungeon, val, quest);
                    break;
            }
        }

        void ShowBlackTransition(Ui_Dungeon_Node node)
        {
            // Fades to black and back, passing eventClick as the callback along with the two
            // numeric arguments as given.
            Ui_Loading.FadeInThenOut(Color.black, eventClick, null, true, 404f, 686f);
        }

        public Vector3 GetNextNodePosition()
        {
            // The stay id is captured once so the lookup predicate compares each saved node
            // against a fixed value.
            var po = new
            {
                stayId = GameState.CurrentDungeonData._stayNode,
            };
            var stayNode = UnityExtensions.FindKeyVal<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, m => m._id == po.stayId);

            // The second adjacent id of the stay node (index 1) is looked up in nodeTable and cast
            // to Ui_Dungeon_Node, so the stay node needs at least two adjacent entries and that id
            // must be in nodeTable.
            return (nodeTable[stayNode._adjNodes[1]] as Ui_Dungeon_Node).getNodeTransform().transform.position;
        }


    }
}
