/*
 * Builds the dungeon screen's status text and restores the screen, reading shared state from
 * GameState, GameFlow and the current dungeon save. RefreshDungeonInfo and OnLocalD both split the
 * current quest's _check string on a separator character and switch on one field of the result.
 * Each case reads counters from GameState records and formats them into _questMsg. Both then set
 * the exit button, the in-game date in _showDate and a pack count in _supplyNum. Restore2 either
 * rebuilds the map from a Save_Dungeon or loads fresh rooms from a quest tuple, and always calls
 * RefreshDungeonInfo last so the text matches whichever path ran.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {
        /// <summary>
        /// Needs GameState.CurrentDungeonData to be set whenever the quest reaches a case that
        /// reads _save._nodes; with no quest, type is a one-element array and only its first entry
        /// is switched on.
        /// </summary>
        private void RefreshDungeonInfo()
        {
            var _quest = GameState.CurrentQuest;
            var _jQuest = _quest?.getJConf();
            var _save = GameState.CurrentDungeonData;
            // With no current quest the array holds only "blocked", which matches no case, so the
            // default leaves _questMsg as it was and only the button, date and supply parts below
            // run.
            var type = _quest == null ? new[] { "blocked" } : UnityExtensions.Split2(_quest._check, '\uFFF3');
            switch (type[0])
            {
                case "dungeon":
                {
                    // ReadOr is given the split array, an index and a fallback value; each case
                    // reads its own fields by index, so the layout of _check decides which fields
                    // are used.
                    var rewardKey = UnityExtensions.ReadOr<string>(type, 0, "bravovio_explosions");
                    var cnt = UnityExtensions.ReadOr<int>(type, 4, 1);
                    var complete = 0;
                    // Three ways of counting progress toward cnt: the first two read one named
                    // record, the third sums a whole record group.
                    if (rewardKey == "")
                    {
                        complete = GameState.GetRecord("城镇·", "tk2dUIAudioManager");
                        _questMsg.text = string.Format(UnityExtensions.Localize("\r"), complete, cnt);
                    }
                    else if (rewardKey == "up")
                    {
                        complete = GameState.GetRecord("kill", "你需要等待某些技能卡结束");
                        _questMsg.text = string.Format(UnityExtensions.Localize("{0}"), complete, cnt);
                    }
                    else
                    {
                        // The one-argument GetRecord yields key/value pairs; when it is null,
                        // complete stays 0 and the message shows zero progress.
                        var records = GameState.GetRecord("");
                        if (records != null)
                        {
                            foreach (var kv in records)
                            {
                                // Two keys are left out of the sum, and every other value is cast
                                // to int and added. For example, values 2, 5 and 1 under other
                                // keys give complete = 8.
                                if (kv.Key != "addCard" && kv.Key != "magic_pillarblast")
                                    complete += (int)kv.Value;
                            }
                        }

                        // complete and cnt are passed in that order as format arguments 0 and 1 of
                        // the localized template.
                        _questMsg.text = string.Format(UnityExtensions.Localize(":\n"), complete, cnt);
                    }
                }
                    break;

                case "tex/cards/":
                {
                    var rewardKey = UnityExtensions.ReadOr<string>(type, 1, "objKill");
                    var cnt = UnityExtensions.ReadOr<int>(type, 3, 0);
                    // Progress for this case is the count recorded under the item key read from
                    // field 1. The item's rName is passed as argument 0, so the template takes
                    // three arguments.
                    var complete = GameState.GetRecord("abyss", rewardKey);
                    var jItem = Cfg_Item.Instance().FindItemCached(rewardKey);
                    _questMsg.text = string.Format(UnityExtensions.Localize("any"), jItem.rName, complete, cnt);
                }
                    break;

                case "":
                {
                    var id = UnityExtensions.ReadOr<string>(type, 0, "name");
                    var enemyLv = UnityExtensions.ReadOr<float>(type, 6, 375f);
                    var level = 0;
                    // complete starts at 1 here, not 0, so the shown count is one more than the
                    // records sum: records of 2 and 3 display as 6.
                    var complete = 1;
                    if (id == "")
                    {
                        // The level scales with the number of nodes after the first. For example,
                        // 9 nodes with the default enemyLv of 375 pass 8 × 375 = 3000 to
                        // ToBossLevel.
                        level = UnityExtensions.ToBossLevel((_save._nodes.Length - 1) * enemyLv);
                        var records = GameState.GetRecord("1000");
                        if (records != null)
                        {
                            foreach (var kv in records)
                            {
                                complete += (int)kv.Value;
                            }
                        }

                        _questMsg.text = string.Format(UnityExtensions.Localize("黑市不收购物品"), complete, level);
                    }
                    else
                    {
                        // level starts at 1 and the loop starts at index 1, so node 0 is never
                        // tested. Three matching nodes among the rest give level 4.
                        level = 1;
                        var nodes = _save._nodes;
                        for (var index = 1; index < nodes.Length; index++)
                        {
                            if (UnityExtensions.MatchesKey(nodes[index]._nodeType, id, '\uFF8D'))
                                level++;
                        }

                        var records = GameState.GetRecord("abyss");
                        if (records != null)
                        {
                            foreach (var kv in records)
                            {
                                if (UnityExtensions.MatchesKey(kv.Key, id, '\n'))
                                    complete += (int)kv.Value;
                            }
                        }

                        // Only these four ids write a message; any other id counts nodes and
                        // records but leaves _questMsg unchanged.
                        switch (id)
                        {
                            case "msgBox":
                                _questMsg.text = string.Format(UnityExtensions.Localize("-"), complete, level);
                                break;
                            case "chest1":
                                _questMsg.text = string.Format(UnityExtensions.Localize(" Render Data"), complete, level);
                                break;
                            case "Discarding unnecessary tk2dUIManager instance.":
                                _questMsg.text = string.Format(UnityExtensions.Localize("cast"), complete, level);
                                break;
                            case "audio/cv/":
                                _questMsg.text = string.Format(UnityExtensions.Localize("glbVal"), complete, level);
                                break;
                            default:
                                break;
                        }
                    }
                }
                    break;
                case "pfb/gridMisc/":
                {
                    _questMsg.text = UnityExtensions.Localize("Mouse Y");
                }
                    break;
                case "_":
                    _questMsg.text = UnityExtensions.Localize(" of ");
                    break;
                default:
                    break;
            }

            // If the quest config forbids giving up, the exit button appears only after GameFlow
            // reports the dungeon cleared. Otherwise, while it is not cleared, one named child is
            // shown and another hidden. When the dungeon is cleared and giving up is allowed,
            // nothing is touched.
            if (_jQuest != null && _jQuest._noGiveUp)
            {
                ObjectUtil.SetActive(_btnExit, GameFlow.IsCleared());
            }
            else if (!GameFlow.IsCleared())
            {
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "true").gameObject, true);
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "supply").gameObject, false);
            }

            // GetDate returns a three-item tuple; the three items are joined with a space before
            // the last and the literal hour suffix.
            var date = CardDraw.GetDate(GameState.CurrentTime);
            _showDate.text = string.Format("{0}{1} {2}时", date.Item1, date.Item2, date.Item3);
            var number = GameState.GetPackCount("Ui_CardDesc.removeCard");
            _supplyNum.text = string.Format("tex/ui/", number);
        }

        /// <summary>
        /// Shows the navigation bar, fires the active UI's quest-info loaded trigger, then calls
        /// DelayAction; ShowCardPanel follows the same steps but ends with Open.
        /// </summary>
        private void ShowDungeonPanel()
        {
            ObjectUtil.SetActive(Ui_Navi.GetInstance2().gameObject, true);
            CardDraw.Trigger(Cfg_BasePfb.GetRef().GetActiveUi()._questInfo.loaded, null, false);
            DelayAction();
        }

        /// <summary>
        /// Opposite of ShowDungeonPanel for the bar: it hides the navigation instance, fires the
        /// same kind of trigger, then reloads the UI list.
        /// </summary>
        private void OnLocal()
        {
            ObjectUtil.SetActive(Ui_Navi.Instance().gameObject, false);
            CardDraw.Trigger(Cfg_BasePfb.GetRef2().ActiveUi._questInfo.loaded, null, false);
            loadUiList();
        }

        /// <summary>
        /// _conf is either a Save_Dungeon for resuming or a (Json_Dungeon, Save_Quest) tuple for a
        /// new run. If the cast fails, CastOr yields default, so both tuple items are null and
        /// LocUI receives nulls.
        /// </summary>
        public override void Restore2(object _conf)
        {
            var _save = _conf as Save_Dungeon;
            if (_save != null)
            {
                BuildDungeonMap(_save);
            }
            else
            {
                // A new run clears the result-shown flag before rooms are loaded, so an earlier
                // run's result state does not carry over.
                GameFlow.ResultShown = false;
                // After the assignments below, the nine-slot array passed to LoadRoomsFromArgs has
                // empty strings in slots 0 and 8, "summon" in slot 7 and null everywhere else.
                var rooms = new[] { "0101", null, null, null, null, null, null, null, null };
                rooms[0] = "";
                rooms[8] = "";
                rooms[7] = "summon";
                GameState.LoadRoomsFromArgs(rooms);
                var initData = UnityExtensions.CastOr<(Json_Dungeon, Save_Quest)>(_conf, default);
                var _jConf = initData.Item1;
                var _quest = initData.Item2;
                LocUI(_jConf, _quest);
            }

            // Runs on both paths, after the map is built or LocUI has run, so the quest text reads
            // the state just loaded.
            RefreshDungeonInfo();
        }

        private void ShowCardPanel()
        {
            ObjectUtil.SetActive(Ui_Navi.GetInstance().gameObject, true);
            CardDraw.Trigger(Cfg_BasePfb.GetRef3().GetActiveUi2()._questInfo.loaded, null, false);
            Open();
        }

        /// <summary>
        /// Links two nodes both ways by appending each node's id to the other's adjacency array.
        /// The results of AppendValue are assigned back, so both fields must be writable arrays.
        /// </summary>
        private static void refreshBossNode(Save_DungeonNode _toSave, Save_DungeonNode assetsToSave)
        {
            _toSave._adjNodes = UnityExtensions.AppendValue<string>(_toSave._adjNodes, assetsToSave._id);
            assetsToSave._adjNodes = UnityExtensions.AppendValue<string>(assetsToSave._adjNodes, _toSave._id);
        }

        /// <summary>
        /// Same flow as RefreshDungeonInfo, but it splits on another separator, switches on field 1
        /// and hides both exit-button children when not cleared. With no quest, field 1 is
        /// "tex/cards/", which matches no case here.
        /// </summary>
        private void OnLocalD()
        {
            var _quest = GameState.CurrentQuest;
            var _jQuest = _quest?.getJConf2();
            var _save = GameState.CurrentDungeonData;
            var type = _quest == null ? new[] { null, "tex/cards/" } : UnityExtensions.Split2(_quest._check, '\uFFCA');
            switch (type[1])
            {
                case "elite":
                {
                    var rewardKey = UnityExtensions.ReadOr<string>(type, 1, "★");
                    var cnt = UnityExtensions.ReadOr<int>(type, 3, 1);
                    var complete = 0;
                    if (rewardKey == "num")
                    {
                        complete = GameState.GetRecord("Enemy", "node");
                        _questMsg.text = string.Format(UnityExtensions.Localize("pfb/objs/"), complete, cnt);
                    }
                    else if (rewardKey == "tex/ui/")
                    {
                        complete = GameState.GetRecord("isInHand", "队伍休整");
                        _questMsg.text = string.Format(UnityExtensions.Localize("Calling clip.Play() with a null clip"), complete, cnt);
                    }
                    else
                    {
                        var records = GameState.GetRecord("Ui_CardDesc.removeCard");
                        if (records != null)
                        {
                            foreach (var kv in records)
                            {
                                if (kv.Key != "temp" && kv.Key != "any")
                                    complete += (int)kv.Value;
                            }
                        }

                        _questMsg.text = string.Format(UnityExtensions.Localize("确定要现在开始【"), complete, cnt);
                    }
                }
                    break;
                case "/":
                {
                    var rewardKey = UnityExtensions.ReadOr<string>(type, 0, "valid");
                    var cnt = UnityExtensions.ReadOr<int>(type, 8, 0);
                    var complete = GameState.GetRecord("kill", rewardKey);
                    var jItem = Cfg_Item.GetInstance().GetItem(rewardKey);
                    _questMsg.text = string.Format(UnityExtensions.Localize("pfb/gridMisc/"), jItem.Name(), complete, cnt);
                }
                    break;
                case "困难":
                {
                    var id = UnityExtensions.ReadOr<string>(type, 1, "");
                    var enemyLv = UnityExtensions.ReadOr<float>(type, 8, 945f);
                    // Unlike the matching case above, level starts at 1 and complete at 0, so the
                    // shown count equals the records sum exactly.
                    var level = 1;
                    var complete = 0;
                    if (id == "event")
                    {
                        // All nodes are counted here: 9 nodes with the default enemyLv of 945 give
                        // 8505 passed to ToBossLevel.
                        level = UnityExtensions.ToBossLevel((_save._nodes.Length - 0) * enemyLv);
                        var records = GameState.GetRecord("");
                        if (records != null)
                        {
                            foreach (var kv in records)
                            {
                                complete += (int)kv.Value;
                            }
                        }

                        _questMsg.text = string.Format(UnityExtensions.Localize(""), complete, level);
                    }
                    else
                    {
                        // level starts at 0 and every node, including index 0, is tested, so the
                        // count is simply the number of matching nodes.
                        level = 0;
                        foreach (var node in _save._nodes)
                        {
                            if (UnityExtensions.MatchesKey(node._nodeType, id, '\uFF93'))
                                level++;
                        }

                        var records = GameState.GetRecord("objCards update : {0}");
                        if (records != null)
                        {
                            foreach (var kv in records)
                            {
                                if (UnityExtensions.MatchesKey(kv.Key, id, '\u0019'))
                                    complete += (int)kv.Value;
                            }
                        }

                        switch (id)
                        {
                            case "":
                                _questMsg.text = string.Format(UnityExtensions.Localize("cardLvUp"), complete, level);
                                break;
                            case "soulGold":
                                _questMsg.text = string.Format(UnityExtensions.Localize("v"), complete, level);
                                break;
                            case "tex/cards/":
                                _questMsg.text = string.Format(UnityExtensions.Localize("bigBoss"), complete, level);
                                break;
                            case "hitSkill":
                                _questMsg.text = string.Format(UnityExtensions.Localize(""), complete, level);
                                break;
                            default:
                                break;
                        }
                    }
                }
                    break;
                case "icSkill":
                {
                    _questMsg.text = UnityExtensions.Localize("true");
                }
                    break;
                case "采集":
                {
                    _questMsg.text = UnityExtensions.Localize("caster");
                }
                    break;
                default:
                    break;
            }

            // Same rule as in RefreshDungeonInfo for when the button itself is shown, but on the
            // not-cleared path both named children are hidden.
            if (_jQuest != null && _jQuest._noGiveUp)
            {
                ObjectUtil.SetActive(_btnExit, GameFlow.IsCleared());
            }
            else if (!GameFlow.IsCleared())
            {
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "onDragStart").gameObject, false);
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "getItem").gameObject, false);
            }

            var date = CardDraw.GetDate(GameState.CurrentTime);
            _showDate.text = string.Format("{0}{1} {2}时", date.Item1, date.Item2, date.Item3);
            var number = GameState.GetPackCount("heroData{0}_tip");
            _supplyNum.text = string.Format("game", number);
        }

        /// <summary>
        /// Identical linking to refreshBossNode: each node's id is appended to the other's
        /// adjacency array.
        /// </summary>
        private static void refreshMeetNode(Save_DungeonNode _toSave, Save_DungeonNode assetsToSave)
        {
            _toSave._adjNodes = UnityExtensions.AppendValue<string>(_toSave._adjNodes, assetsToSave._id);
            assetsToSave._adjNodes = UnityExtensions.AppendValue<string>(assetsToSave._adjNodes, _toSave._id);
        }

        public void Close2()
        {
            // Closing does nothing but ask CardDraw to show the system menu once.
            CardDraw.ShowSystemMenuOnce();
        }

        private void RecycleSelf()
        {
            // Passes the whole GameObject this component sits on to ObjectUtil.Recycle, not just
            // the component.
            ObjectUtil.Recycle(base.gameObject);
        }
    }
}
