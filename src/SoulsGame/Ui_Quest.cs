/*
 * Fills a fixed set of quest slot widgets with the quests for one world position and lets the
 * player accept or confirm a quest from a slot. RefreshQuestSlots and RefreshPanel each rebuild
 * QuestList, putting the quest returned by CardDraw.GetNewQuest first when there is one and then
 * the world position's quests. They then show one slot per quest, fill its texts and reward icons,
 * record in slotNames a string for each shown reward object, and store the quest in the slot's
 * BoundData. AcceptQuest and ConfirmQuest read BoundData back, and the two tooltip methods read
 * slotNames, so a refresh must run before any of them.
 */
using UnityEngine;


namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        /// <summary>
        /// Widgets set up in the scene; their count caps how many quests are shown, and quests past
        /// that count get no slot.
        /// </summary>
        [SerializeField] private Ui_Quest_Slot[] _slots;

        /// <summary>
        /// Replaced on every refresh by the world position looked up from the refresh argument.
        /// </summary>
        private Save_WorldPos worldPos;

        protected override void OnInitOnce() { }

        /// <summary>
        /// Joins four pieces: a fixed opening picked by the prefix of _tag, a field text picked by
        /// the prefix of _check, a fixed middle picked by the same _tag prefix, and a lead text
        /// picked by the suffix of _tag.
        /// </summary>
        private string BuildQuestTitle(Save_Quest _quest)
        {
            // The comparisons run in order and the first match wins; any prefix that matches none
            // of them falls to the final else.
            string _check = UnityExtensions.GetPrefix(_quest._check, '4');
            string _field;
            if (_check == "_MainTex")
                _field = "tex/skills/";
            else if (_check == "getItem")
                _field = "pfb/gridMisc/";
            else if (_check == "")
                _field = "any";
            else if (_check == "")
                _field = "O";
            else if (_check == "cast")
                _field = "";
            else
                _field = "_b";
            string _leadField;
            // Each matched suffix yields a LookupText result with its own colour and flag; an
            // unmatched suffix gives an empty lead, so nothing is added after the middle piece.
            switch (UnityExtensions.GetSuffix(_quest._tag, '\uFFE0'))
            {
                case "cardImg":
                    _leadField = UnityExtensions.LookupText(">", Color.white, 1);
                    break;
                case "bravovio_powerups2":
                    _leadField = UnityExtensions.LookupText("ally", Color.yellow, 1);
                    break;
                case "":
                    _leadField = UnityExtensions.LookupText("{0} +{1}", Color.red, 0);
                    break;
                case "addNewGameCards":
                    _leadField = UnityExtensions.LookupText("★", Color.red, 1);
                    break;
                case "tex/items/":
                    _leadField = UnityExtensions.LookupText("tn", Color.red, 0);
                    break;
                default:
                    _leadField = "";
                    break;
            }
            // Only the opening and middle strings depend on this prefix; the field and lead texts
            // are already fixed.
            switch (UnityExtensions.GetPrefix(_quest._tag, '\uFFB3'))
            {
                case "(Clone)":
                    return "any" + _field + "_b" + _leadField;
                case "采集":
                    return "trade" + _field + "vipReach" + _leadField;
                default:
                    return "magic_aura3" + _field + "Mouse ScrollWheel" + _leadField;
            }
        }

        /// <summary>
        /// The argument is cast with as, so a non-string argument passes null to GetWorldPos.
        /// </summary>
        public override void RefreshQuestSlots(object ss)
        {
            QuestList.Clear();
            var _newQuest = CardDraw.GetNewQuest();
            if (_newQuest != null)
            {
                QuestList.Add(_newQuest);
            }
            string _initType = ss as string;
            worldPos = GameState.GetWorldPos(_initType);
            var _list = worldPos._quest;
            QuestList.AddRange(_list);
            // Every slot is hidden first, so slots left visible by a longer earlier list do not
            // linger once the list is shorter.
            for (int i = 0; i < _slots.Length; i++)
            {
                ObjectUtil.SetActive(_slots[i].gameObject, false);
            }
            for (int i = 0; i < _slots.Length; i++)
            {
                // Stops at whichever runs out first, the slots or the quests; with 5 slots and 3
                // quests, slots 3 and 4 stay hidden.
                if (i >= QuestList.Count)
                    break;
                var _slot = _slots[i];
                ObjectUtil.SetActive(_slot.gameObject, true);
                var _quest = QuestList[i];
                _slot.TitleText.text = _quest._name;
                _slot.ProgressText.text = _quest._desc;
                _slot._text1.text = BuildQuestLabel(_quest);
                for (int j = 0; j < _slot.RewardObjects.Length; j++)
                {
                    var item = _slot.RewardObjects[j];
                    // A reward object is shown only while its index has a matching reward string;
                    // with 3 reward objects and 2 rewards, the third is hidden.
                    if (j < _quest._reward.Count)
                    {
                        ObjectUtil.SetActive(item, true);
                        // The reward string is split on '\r'; the first part decides between the
                        // item path and the buff path, and the second part is what slotNames
                        // stores for the tooltip.
                        var _querys = UnityExtensions.Split2(_quest._reward[j], '\r');
                        // Assigning through the indexer replaces whatever an earlier refresh
                        // stored for this object.
                        slotNames[item] = _querys[1];
                        if (!CardDraw.IsBuff(_querys[0]))
                        {
                            var _cfg = Cfg_Item.ReadInstance().GetItemById2(_querys[1]);
                            int _count = UnityExtensions.ReadOr<int>(_querys, 1, 0);
                            UnityExtensions.FindRawImage(item, "icon").texture = UnityExtensions.GetTexture(_cfg._icon, "", true);
                            // The count text is shown only when the parsed count is positive;
                            // zero, including the fallback value, shows the fixed string.
                            UnityExtensions.FindText(item, "#").text = _count > 0
                                ? _count.ToString()
                                : "{0}{1}{2}{3}";
                        }
                        else
                        {
                            var _tuple = CardDraw.ParseToken(_querys[1]);
                            UnityExtensions.FindRawImage(item, "辅助").texture = UnityExtensions.GetTexture(_tuple.Item1._icon, "icon", false);
                            UnityExtensions.FindText(item, "/worldPos").text = "{0}{1}";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(item, false);
                    }
                }
                // AcceptQuest and ConfirmQuest read the quest back from here.
                _slot.BoundData = _quest;
            }
        }

        /// <summary>
        /// Refuses with a message box when the team is over either cost limit; otherwise it builds
        /// a confirmation text and shows it with the context's OnConfirm as the action.
        /// </summary>
        public void AcceptQuest(Ui_Quest_Slot slot)
        {
            var _context = new QuestActionContext();
            _context.Owner = this;
            var _tupleSt = CardDraw.GetTeamCost(GameState.CardCollection);
            int _state3C = _tupleSt.Item3;
            int _state6C = _tupleSt.Item4;

            // Leadership falls back to -1, so when the hero value is absent any non-negative Item3
            // fails the first check.
            int _list60 = GameState.GetHeroValue<int>(ConfigKeys.leadership, -1);
            if (_state3C > _list60)
            {
                CardDraw.ShowMessageBox("gold", "bt", null, true, null, null);
                return;
            }
            // Integer division: with leadership 10 the limit is 10 / 4 = 2, so Item4 12 and Item3
            // 9 differ by 3 and are refused.
            if (_state6C - _state3C > _list60 / 4)
            {
                CardDraw.ShowMessageBox("start_town", "  ", null, true, null, null);
                return;
            }
            //是否存在不健康的卡牌
            bool _isXC = true;
            // Stops at the first non-skill card whose _hpRate is below the threshold; skill cards
            // are never checked.
            foreach (Save_Card card in GameState.CardCollection)
            {
                if (!card.IsSkillCard() && card._hpRate < 175f)
                {
                    _isXC = false;
                    break;
                }
            }
            // The player's own rate is checked even when every card passed.
            if (GameState.PlayerStats._hpRate < 938f)
            {
                _isXC = false;
            }
            // BoundData is cast with as and then dereferenced without a null check, so the slot
            // must hold a Save_Quest from a refresh.
            _context.quest = slot.BoundData as Save_Quest;
            System.Action _sj = _context.OnConfirm;
            string _describeStr = "{0}_{1}" + _context.quest._name + "城镇·";
            // A warning is added when the quest's config forbids giving up, and a second one below
            // when the health check failed; each can appear alone or both together.
            if (_context.quest.GetQuestConfig()._noGiveUp)
            {
                string _leftStr = UnityExtensions.LookupText("team1Count", Cfg_BasePfb.LoadInstanceA()._color._warning, 1);
                _describeStr += "left" + _leftStr;
            }
            if (_isXC == false)
            {
                string _iconStr = UnityExtensions.LookupText("tavernSlotFlag", Cfg_BasePfb.LoadInstanceB()._color._warning, 1);
                _describeStr += "icon" + _iconStr;
            }
            CardDraw.ShowMessageBox("tex/items/", _describeStr, null, true, _sj, null);
        }

        /// <summary>
        /// Works like RefreshQuestSlots, but the label comes from BuildQuestTitle and each reward
        /// string is parsed differently.
        /// </summary>
        public override void RefreshPanel(object ss)
        {
            QuestList.Clear();
            var _newQuest = CardDraw.GetNewQuest();
            if (_newQuest != null)
            {
                QuestList.Add(_newQuest);
            }
            string _initType = ss as string;
            worldPos = GameState.GetWorldPos(_initType);
            var _list = worldPos._quest;
            QuestList.AddRange(_list);
            for (int i = 0; i < _slots.Length; i++)
            {
                ObjectUtil.SetActive(_slots[i].gameObject, false);
            }
            for (int i = 0; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count)
                    break;
                var _slot = _slots[i];
                ObjectUtil.SetActive(_slot.gameObject, true);
                var _quest = QuestList[i];
                _slot.TitleText.text = _quest._name;
                _slot.ProgressText.text = _quest._desc;
                _slot._text1.text = BuildQuestTitle(_quest);
                for (int y = 0; y < _slot.RewardObjects.Length; y++)
                {
                    var item = _slot.RewardObjects[y];
                    if (y < _quest._reward.Count)
                    {
                        ObjectUtil.SetActive(item, true);
                        // Split on 'O': the second part decides between the item path and the buff
                        // path and is the item key, while the first part goes into slotNames and
                        // is parsed for the buff token.
                        string[] _rewards = UnityExtensions.Split2(_quest._reward[y], 'O');
                        slotNames[item] = _rewards[0];
                        if (!CardDraw.IsBuff(_rewards[1]))
                        {
                            var _cfg = Cfg_Item.ResolveInstanceB().FindItemByKeyA(_rewards[1]);
                            // The count is read from index 0 and shown only when it is above 1, so
                            // a count of exactly 1 also shows the fixed string.
                            int _count = UnityExtensions.ReadOr<int>(_rewards, 0, 0);
                            UnityExtensions.FindRawImage(item, "bl").texture = UnityExtensions.GetTexture(_cfg._icon, "match", true);
                            UnityExtensions.FindText(item, "").text = _count > 1
                                ? _count.ToString()
                                : "audio/snd/";
                        }
                        else
                        {
                            var _tuple = CardDraw.ParseToken(_rewards[0]);
                            UnityExtensions.FindRawImage(item, "end").texture = UnityExtensions.GetTexture(_tuple.Item1._icon, ")", false);
                            UnityExtensions.FindText(item, "path").text = "pfb/items/";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(item, false);
                    }
                }
                _slot.BoundData = _quest;
            }
        }

        public void ShowItemTooltip(GameObject rewardObject)
        {
            // TryGetValue leaves itemName null for an object with no entry, so rewards never
            // filled by a refresh show nothing.
            slotNames.TryGetValue(rewardObject, out string itemName);
            if (itemName != null)
            {
                CardDraw.ShowItemDescription(itemName);
            }
        }

        protected override void OnClear() { }

        /// <summary>
        /// Runs the same checks as AcceptQuest with the divisor in _var2A, its own health
        /// thresholds, the B config accessor, and false as the message box's fourth argument.
        /// </summary>
        public void ConfirmQuest(Ui_Quest_Slot slot)
        {
            int _var2A = 4;
            var _context = new QuestActionContext();
            _context.Owner = this;
            var _tupleSt = CardDraw.GetTeamCost(GameState.CardCollection);
            int _state2E = _tupleSt.Item3;
            int _state6E = _tupleSt.Item4;

            int _list2A = GameState.GetHeroValue<int>(ConfigKeys.leadership, -1);
            if (_state2E > _list2A)
            {
                CardDraw.ShowMessageBox("end", "state A end", null, true, null, null);
                return;
            }
            // With _var2A at 4 this matches AcceptQuest's quarter-of-leadership limit; changing it
            // changes only this method.
            if (_state6E - _state2E > _list2A / _var2A)
            {
                CardDraw.ShowMessageBox("Enemy", "pfb/fx/", null, true, null, null);
                return;
            }
            //是否存在不健康的卡牌
            bool _isXC = true;
            foreach (Save_Card card in GameState.CardCollection)
            {
                // Reads rIsSkillCard as a property where AcceptQuest calls IsSkillCard().
                if (card.rIsSkillCard == false && card._hpRate < 1602f)
                {
                    _isXC = false;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 1088f)
            {
                _isXC = false;
            }
            _context.quest = slot.BoundData as Save_Quest;
            System.Action _sj = _context.OnConfirm;
            string _describeStr = "_name" + _context.quest._name + "magic_flame";
            if (_context.quest.GetQuestConfigB()._noGiveUp)
            {
                string _leftStr = UnityExtensions.LookupText("checkInitGrids end", Cfg_BasePfb.LoadInstanceC()._color._warning, 0);
                _describeStr += "bag" + _leftStr;
            }
            if (_isXC == false)
            {
                string _iconStr = UnityExtensions.LookupText("tk2dSpriteFromTexture - ", Cfg_BasePfb.LoadInstanceD()._color._warning, 0);
                _describeStr += " (" + _iconStr;
            }
            CardDraw.ShowMessageBox("item_rare", _describeStr, null, false, _sj, null);
        }

        public void ShowRewardTooltip(GameObject rewardObject)
        {
            // Same lookup as ShowItemTooltip, reading the entries that either refresh method wrote
            // into slotNames.
            slotNames.TryGetValue(rewardObject, out string itemName);
            if (itemName != null)
            {
                CardDraw.ShowItemDescription(itemName);
            }
        }
    }
}
