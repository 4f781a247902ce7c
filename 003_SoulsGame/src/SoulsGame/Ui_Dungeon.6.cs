using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
	public partial class Ui_Dungeon : Ui_Generic {

        private void UpdateQuestMsg() {
            Save_Quest sv         = GameState.CurrentQuest;
            Json_Quest cfg        = sv == null ? null : sv.QuestData;
            Save_Dungeon dungeonSv = GameState.CurrentDungeonData;

            // With no current quest this falls back to "clear any" with its defaults, so the
            // current dungeon data must still exist.
            string[] arrCheck = sv == null ? new []{ "clear" } : UnityExtensions.Split2(sv._check, ' ');
            // An unrecognised check type also leaves _questMsg as it was.
            switch (arrCheck[0]) {
                case "kill": {
                    string killType = UnityExtensions.ReadOr<string>(arrCheck, 1, "any");
                    int reqFrags    = UnityExtensions.ReadOr<int>(arrCheck, 2, 1);
                    if (killType == "boss") {
                        var curFrags = GameState.GetKillCount("kill", "boss");
                        _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_killBoss"), curFrags, reqFrags);
                    } else if (killType == "elite") {
                        var curFrags = GameState.GetKillCount("kill", "elite");
                        _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_killElite"), curFrags, reqFrags);
                    } else {
                        Dictionary<string, object> dicKill = GameState.GetKillCount("kill");
                        var curFrags = 0;
                        if (dicKill!=null) {
                            foreach (var kv in dicKill) {
                                // Boss and elite kills have their own hints, so the "any" total
                                // counts only the other kill types.
                                if (kv.Key=="boss" || kv.Key=="elite") continue;
                                curFrags += (int)kv.Value;
                            }
                        }
                        _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_killAny"), curFrags, reqFrags);
                    }
                    break;
                }
                case "getItem": {
                    var itemId   = UnityExtensions.ReadOr<string>(arrCheck, 1, "gold");
                    int reqFrags = UnityExtensions.ReadOr<int>(arrCheck, 2, 1);
                    int curFrags = GameState.GetKillCount("getItem", itemId);
                    Json_Item cfgItem = Cfg_Item.Inst.FindItemByKeyC(itemId);
                    _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_getItem"), cfgItem.rName, curFrags, reqFrags);
                    break;
                }
                case "clear": {
                    string nodeType = UnityExtensions.ReadOr<string>(arrCheck, 1, "any");
                    // Read as a float because for "any" it is a fraction of the dungeon's nodes,
                    // not a count.
                    float reqFrags  = UnityExtensions.ReadOr<float>(arrCheck, 2, 1f);
                    int nodeCount   = 1;
                    int curFrags    = 0;
                    //通关地牢
                    if (nodeType=="any") {
                        // One node is left out of the total before the fraction is applied. For
                        // example, 11 nodes with a fraction of 0.5 gives (11-1)*0.5 = 5 nodes to
                        // clear.
                        nodeCount      = UnityExtensions.ToInt((dungeonSv._nodes.Length-1)*reqFrags);
                        Dictionary<string, object> dicNode = GameState.GetKillCount("clear");
                        if (dicNode!=null) {
                            foreach (var kv in dicNode) {
                                curFrags +=(int)kv.Value;
                            }
                        }
                        _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearAny"), curFrags, nodeCount);
                    } else { //清理房间
                        nodeCount   = 0;
                        foreach (Save_DungeonNode node in dungeonSv._nodes) {
                            if (UnityExtensions.ContainsToken(node._nodeType, nodeType, ' ')) nodeCount++;
                        }
                        Dictionary<string, object> dicNode = GameState.GetKillCount("clear");
                        if (dicNode!=null) {
                            foreach (var kv in dicNode) {
                                // A node type key may hold several space-separated tokens, and any
                                // key containing the requested token adds to the total.
                                if (UnityExtensions.ContainsToken(kv.Key, nodeType, ' ')) curFrags += (int)kv.Value;
                            }
                        }

                        // Node types other than these four leave the previous hint text unchanged.
                        switch (nodeType) {
                            case "room":    _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearElite"), curFrags, nodeCount); break;
                            case "collect": _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearMine"), curFrags, nodeCount); break;
                            case "trade":   _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearTrade"), curFrags, nodeCount); break;
                            case "treasure":_questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearTreasure"), curFrags, nodeCount); break;
                        }
                    }
                    break;
                }
                case "reach": {
                    _questMsg.text = UnityExtensions.Localize("ui_questHint_reach");
                    break;
                }
                case "vipReach":
                    _questMsg.text = UnityExtensions.Localize("ui_questHint_vipReach");
                    break;
            }

            // Quests marked _noGiveUp hide the exit button whenever leaving is not allowed. Other
            // quests keep the button visible and only switch off its two glow children.
            if (cfg != null && cfg._noGiveUp) ObjectUtil.SetActive(_btnExit, GameFlow.IsCleared());
            else if (!GameFlow.IsCleared()) {
                ObjectUtil.SetActive(((Component)UnityExtensions.FindChild(_btnExit, "manaGlow")).gameObject, false);
                ObjectUtil.SetActive(((Component)UnityExtensions.FindChild(_btnExit, "imgGlow")).gameObject, false);
            }

            var timeArr = CardDraw.ConvertDate(GameState.CurrentDate);
            _showDate.text    = $"{timeArr.Item1}年{timeArr.Item2}月{timeArr.Item3}";

            var supply         = GameState.GetPackCount("supply");
            _supplyNum.text    = $"x{supply}";
        }


        private void EnterNodeWithLoading(Ui_Dungeon_Node node) {
            Ui_Loading.StartFade(Color.black, new Action(OpenCollect), null, true, 352f, 1034f);
        }
        static void UpdateAdjNode(Save_DungeonNode srcSv, Save_DungeonNode adjSv) {
            // Both sides are appended so adjacency stays symmetric. Nothing checks for an existing
            // link, so calling this twice stores the id twice.
            srcSv._adjNodes = UnityExtensions.Append<string>(srcSv._adjNodes, adjSv._id);
            adjSv._adjNodes = UnityExtensions.Append<string>(adjSv._adjNodes, srcSv._id);
        }

        private void ExitNodeWithLoading(Ui_Dungeon_Node node) {
            Ui_Loading.StartFade(Color.black, new Action(OnExitFadeDone), null, false, 947f, 1384f);
        }

        private void ExitDungeon3() {
            // The camp UI is fetched or created and its chest data reset before this screen is
            // destroyed.
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetInst().ActiveUi._dungeonCamp.loaded).GetComponent<Ui_Generic>().ApplyChestData(null);
            ObjectUtil.Destroy(this.gameObject);
        }

        private void PreviewNodeWithLoading(Ui_Dungeon_Node node) {
            Ui_Loading.PlayTransitionCustom(Color.black, new Action(OnPreviewFadeDone), null, true, 388f, 4f);
        }
    }
}
