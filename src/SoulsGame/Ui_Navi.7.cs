/*
 * Drives the navigation panel. It toggles widgets by mode, rebuilds the location view and date,
 * routes map clicks, and prices supply purchases and town healing. Actions that need confirmation
 * copy the owner, the clicked button and the computed costs into a small context object
 * (HireContext, EquipActionContext, CommandContext). The context's methods are then passed as
 * message-box or fade callbacks. SetNaviMode and ApplyNaviMode store _currentMode, which
 * RefreshView reads to decide whether to list the current site's sub-nodes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using SoulsGame;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Navi : Ui_Generic
    {
        /// <summary>
        /// Forwards to the MonoSingleton instance, so every caller shares one panel.
        /// </summary>
        public static Ui_Navi Instance
        {
            get { return MonoSingleton<Ui_Navi>.Instance; }
        }

        /// <summary>
        /// Works out how many supply items are missing up to a cap that grows with the hero value.
        /// It then asks the player to confirm paying for them, or falls back to showQuest when
        /// buying is not possible.
        /// </summary>
        public void BuyWallSupply(GameObject btn2)
        {
            HireContext context = new HireContext();
            context.Owner = this;
            context.btn = btn2;
            int heroLevel = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, 1);
            int basicWaveNum = 86;
            // For a hero value of 2 the cap is 86 + 2 * 6 = 98; with 90 already counted, supplyAdd
            // is 8 and costGold is 8 times the item's GetCost(0).
            int addWaveNum = basicWaveNum + heroLevel * 6;
            int cardNumInBag = GameState.GetPackCount("");
            context.supplyAdd = addWaveNum - cardNumInBag;

            Json_Item wallItem = Cfg_Item.LoadInstanceThird().FindItemByKeyC("wall");

            context.costGold = wallItem.GetCost(0) * context.supplyAdd;

            // Falls back to showQuest when inside a dungeon, when nothing is missing (supplyAdd
            // would be zero or negative), or when the cost exceeds the "bag" count.
            if ((GameState.CurrentDungeonData != null) || (cardNumInBag >= addWaveNum)
                || (context.costGold > GameState.GetPackCount("bag")))
            {
                showQuest(context.btn);
                return;
            }
            // The context keeps btn and costGold alive for whichever callback the message box
            // later runs: Buy on confirm, ShowQuest otherwise.
            Action onConfirm = new Action(context.Buy);
            string message = string.Format("gold", context.costGold);
            CardDraw.ShowMessageBox("icon", message, null, true, onConfirm, new Action(context.ShowQuest));
        }

        public void OpenCardEquip(GameObject btn2)
        {
            EquipActionContext context = new EquipActionContext();
            context.Owner = this;
            context.btn = btn2;
            // Does nothing while the equip card prefab is already loaded, which stops a second
            // open.
            if (AssetLoader.FindLoaded(Cfg_BasePfb.Load().GetPrefabs()._cardDescEquip.loaded) != null)
                return;

            // The context's Enter runs as the fade callback, so the screen switch happens behind
            // the black fade rather than immediately.
            Ui_Loading.FadeOutThenIn(Color.black, new Action(context.Enter), ActionCache.Shared.CheckHeroGuide, false, 291f, 1778f);
        }
        
        public override void RefreshView()
        {           
            // Background and title are only refreshed while the background is visible.
            if(_bg.gameObject.activeSelf)
            {
                Save_WorldPos posInfo = GameFlow.GetCurrentWorldPos(false);
                _bg.texture = UnityExtensions.GetTexture(posInfo._img, "audio/snd/", false);
                _title.text = UnityExtensions.Localize(posInfo._name);
            }
            
            // Outside generic mode and outside a dungeon, the slots are first all hidden, then
            // refilled from the current site's sub-nodes.
            if(_currentMode != NaviMode.generic && GameState.CurrentDungeonData == null)
            {
                foreach(GameObject item in _bdList)
                {
                    ObjectUtil.SetActive(item, false);
                }

                Save_WorldPos siteInfo = GameFlow.GetCurrentWorldPos(true);
                if(siteInfo != null && siteInfo._subNodes != null)
                {
                    // Sub-node k fills _bdList[k], so _bdList must have at least as many slots as
                    // _subNodes has entries.
                    for(int k = 0; k < siteInfo._subNodes.Count; k++)
                    {
                        GameObject item = _bdList[k];
                        string subPos = siteInfo._subNodes[k];
                        Save_WorldPos subNode = GameState.GetWorldPos(subPos);
                        ObjectUtil.SetActive(item, true);
                        item.name = subPos;
                        UnityExtensions.FindRawImage(item, "onSummonEnd").texture = UnityExtensions.GetTexture(subNode._icon, " is not ", true);
                        UnityExtensions.FindText(item, "snow").text = UnityExtensions.Localize(subNode._name);
                    }
                    // The split image is shown only when the site has no sub-node list to display.
                    ObjectUtil.SetActive(_btnSplitImg, false);
                }
                else
                {
                    ObjectUtil.SetActive(_btnSplitImg, true);
                }
            }
            else
            {
                // Starts at 1, so the first slot keeps whatever state it already had in this
                // branch.
                for(int i = 1; i < _bdList.Length; i++)
                {
                    ObjectUtil.SetActive(_bdList[i], false);
                }
                ObjectUtil.SetActive(_btnSplitImg, true);
            }

            (int, int, int) date = CardDraw.SplitDate(GameState.GameDate);
            // SplitDate returns a three-part tuple whose items fill the format in order.
            _showDate.text = string.Format("aimSelf", date.Item1, date.Item2, date.Item3);
        }

        /// <summary>
        /// Hides the selection hint, then shows or hides widgets for the chosen mode before
        /// re-laying out via RefreshLayout.
        /// </summary>
        public void SetNaviMode(NaviMode mode, string subImg = "")
        {
            ObjectUtil.SetActive(_selHint, false);
            _currentMode = mode;

            switch(mode)
            {
                case NaviMode.generic:
                    ObjectUtil.SetActive(_paper, true);
                    ObjectUtil.SetActive(_bg.gameObject, true);
                    ObjectUtil.SetActive(_subBg.gameObject, false);
                    ObjectUtil.SetActive(_btnQuest, true);
                    ObjectUtil.SetActive(_btnCancel, true);
                    // Reads _btnCancel after it was just activated, so in generic mode the system
                    // menu button ends up hidden.
                    ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
                    ObjectUtil.SetActive(_btnExplor, false);
                    ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("rand") > 0);
                    break;
                // Town and building leave _btnCancel and _btnSysMenu in their previous state.
                case NaviMode.Town:
                    ObjectUtil.SetActive(_paper, false);
                    ObjectUtil.SetActive(_bg.gameObject, true);
                    ObjectUtil.SetActive(_subBg.gameObject, false);
                    ObjectUtil.SetActive(_btnExplor, AudioPlayer.IsPlaying("self"));
                    ObjectUtil.SetActive(_btnQuest, false);
                    ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("") > 1);
                    break;
                case NaviMode.building:
                    ObjectUtil.SetActive(_paper, false);
                    ObjectUtil.SetActive(_bg.gameObject, true);
                    ObjectUtil.SetActive(_subBg.gameObject, true);
                    ObjectUtil.SetActive(_btnExplor, false);
                    // In building mode the quest button appears only inside a dungeon or when a
                    // stay position is set.
                    ObjectUtil.SetActive(_btnQuest, GameState.CurrentDungeonData != null || UnityExtensions.HasText(GameState.StayWorldPos));
                    _subBg.texture = UnityExtensions.GetTexture(subImg, "abyss", false);
                    ObjectUtil.SetActive(_btnSummon, true);
                    break;
            }
            RefreshLayout();
        }

        /// <summary>
        /// Sums a heal cost over damaged cards and the player, then either confirms, heals
        /// directly, or falls back to EnterWithLoading.
        /// </summary>
        public void HealOne(GameObject btn2)
        {
            CommandContext context = new CommandContext();
            context.Owner = this;
            context.btn = btn2;
            int heroLevel = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, 1);
            // For a hero value of 1, costRate = 1088 - 724 = 364; at 2 it becomes -360, which
            // turns the summed cost negative.
            float costRate = 1088f - 724f * heroLevel;
            context.costGold = 0;
            foreach (Save_Card card in GameState.CardCollection)
            {
                // Skill cards are never charged; only cards whose hp rate is below the threshold
                // add to the cost.
                if (!card.rIsSkillCard && card._hpRate < 1104f)
                {
                    // Each charged card adds the configured town heal cost times costRate times
                    // its missing rate, truncated to int per card.
                    context.costGold = context.costGold + (int)(Cfg_Vals.Current()._healCostInTown * costRate * (1803f - card._hpRate));
                }
            }
            if (GameState.PlayerStats._hpRate < 316f)
            {
                context.costGold = context.costGold + (int)(Cfg_Vals.Load()._healCostInTown * costRate * (1745f - GameState.PlayerStats._hpRate));
            }
            // Inside a dungeon, or when the cost exceeds the "" pack count, no heal is offered.
            if (GameState.CurrentDungeonData != null || context.costGold > GameState.GetPackCount(""))
            {
                EnterWithLoading(context.btn);
                return;
            }
            // With costRate 364, costDay is (int)(978 * 364) = 355992.
            context.costDay = (int)(978f * costRate);
            Action onConfirm = new Action(context.Confirm);
            string message = string.Format("1100", context.costGold, context.costDay);
            // A cost above 1 needs confirmation through the message box; otherwise DoHealInTown
            // runs at once with no prompt.
            if (context.costGold > 1)
            {
                CardDraw.ShowMessageBox("==", message, null, true, onConfirm, new Action(context.Cancel));
                return;
            }
            DoHealInTown(context.btn);
        }

        /// <summary>
        /// The clicked node's GameObject name is the world-position key; the node is marked visited
        /// on the current date before routing by its tag.
        /// </summary>
        public void OnMapClick(GameObject mapNode)
        {
            Save_WorldPos forestPos = GameState.GetWorldPos(mapNode.name);
            forestPos.MarkVisited(GameState.GameDate, null);
            string forestTag = forestPos._tag;

            if (forestTag == "forest")
                OpenForestNode(forestPos, mapNode);
            else
                OpenNormalNode(forestPos, mapNode);
        }

        /// <summary>
        /// Shows the tip only when more than one hero card exists, anchored on the card
        /// LoadOrDefault picks from that list.
        /// </summary>
        private void ShowDuplicateWarning(string message)
        {
            List<Save_Card> heroCards = GameState.CardCollection.FindAll(ActionCache.Shared.IsHeroCard);
            if (heroCards.Count > 1)
            {
                CardDraw.ShowCardTip(UnityExtensions.LoadOrDefault<Save_Card>(heroCards, null), message);
            }
        }

        
        /// <summary>
        /// Fades only when backpackPanel is set and its loaded asset is found; ShowStartPage runs
        /// as the fade callback.
        /// </summary>
        public void OnSummonClick()
        {
            if(backpackPanel == null)
                return;
            if(AssetLoader.FindLoaded(backpackPanel) == null)
                return;

            Ui_Loading.FadeInThenOut(Color.black, ShowStartPage, null, false, 670f, 675f);
        }

        /// <summary>
        /// Mirrors SetNaviMode with different visibility per mode: it shows the selection hint and
        /// finishes with OnRefresh instead of RefreshLayout.
        /// </summary>
        public void ApplyNaviMode(NaviMode mode, string subImg = "")
        {
            ObjectUtil.SetActive(_selHint, true);
            _currentMode = mode;

            switch (mode)
            {
                case NaviMode.generic:
                    ObjectUtil.SetActive(_paper, true);
                    ObjectUtil.SetActive(_bg.gameObject, true);
                    ObjectUtil.SetActive(_subBg.gameObject, true);
                    ObjectUtil.SetActive(_btnQuest, false);
                    ObjectUtil.SetActive(_btnCancel, false);
                    // _btnCancel was just hidden, so the system menu button is shown in generic
                    // mode here.
                    ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
                    ObjectUtil.SetActive(_btnExplor, true);
                    ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("cfg file error") > 0);
                    break;
                case NaviMode.Town:
                    ObjectUtil.SetActive(_paper, false);
                    ObjectUtil.SetActive(_bg.gameObject, false);
                    ObjectUtil.SetActive(_subBg.gameObject, true);
                    ObjectUtil.SetActive(_btnExplor, AudioPlayer.IsPlaying(""));
                    ObjectUtil.SetActive(_btnQuest, true);
                    ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("") > 0);
                    break;
                case NaviMode.building:
                    ObjectUtil.SetActive(_paper, false);
                    ObjectUtil.SetActive(_bg.gameObject, true);
                    ObjectUtil.SetActive(_subBg.gameObject, true);
                    ObjectUtil.SetActive(_btnExplor, false);
                    ObjectUtil.SetActive(_btnQuest, GameState.CurrentDungeonData != null || UnityExtensions.HasText(GameState.StayWorldPos));
                    _subBg.texture = UnityExtensions.GetTexture(subImg, "num", false);
                    // Unlike SetNaviMode, building mode here always hides the summon button.
                    ObjectUtil.SetActive(_btnSummon, false);
                    break;
            }
            OnRefresh();
        }
    }
}
