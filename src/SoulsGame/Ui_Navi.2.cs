/*
 * Drives a navigation panel: it switches buttons and backgrounds per NaviMode, rebuilds the
 * sub-location list and date text, and gates town actions behind gold checks or screen fades. show
 * stores the mode and then calls refresh, which reads both _currentMode and _bg's active state, so
 * refresh only reflects a mode after show has set them. The two cost methods fill a CommandContext
 * with owner, button, gold and day cost, then either jump to another screen or open a message box
 * wired to the context's Confirm and Cancel. The fade methods pass their work as callbacks to
 * Ui_Loading instead of acting at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Ui_Navi : Ui_Generic {
        /*                   状态切换   */
        public void show(NaviMode param,string worldName=""){
            // The selection hint is hidden on every mode switch, whatever the mode.
            ObjectUtil.SetActive(_selHint,false);
            _currentMode = param;
            switch (param){
                case NaviMode.generic:
                ObjectUtil.SetActive(_paper,false);
                ObjectUtil.SetActive(_bg.gameObject,true);
                ObjectUtil.SetActive(_subBg.gameObject,true);
                ObjectUtil.SetActive(_btnQuest,false);
                ObjectUtil.SetActive(_btnCancel,true);
                // The system menu is the inverse of the cancel button, so in generic mode it ends
                // up hidden; Town mode touches neither, so both keep their previous state there.
                ObjectUtil.SetActive(_btnSysMenu,!_btnCancel.activeSelf);
                ObjectUtil.SetActive(_btnExplor,false);
                ObjectUtil.SetActive(_btnSummon,GameState.GetPackCount("") > 0);
                break;
                case NaviMode.Town:
                ObjectUtil.SetActive(_paper,true);
                ObjectUtil.SetActive(_bg.gameObject,false);
                ObjectUtil.SetActive(_subBg.gameObject,true);
                ObjectUtil.SetActive(_btnExplor,AudioPlayer.CheckCmds("cardBg"));
                ObjectUtil.SetActive(_btnQuest,false);
                ObjectUtil.SetActive(_btnSummon,GameState.GetPackCount("melee") > 0);
                break;
                case NaviMode.building:
                ObjectUtil.SetActive(_paper,true);
                ObjectUtil.SetActive(_bg.gameObject,true);
                ObjectUtil.SetActive(_subBg.gameObject,true);
                ObjectUtil.SetActive(_btnExplor,true);
                // The quest button appears only outside a dungeon and when the stay position has
                // text.
                ObjectUtil.SetActive(_btnQuest,GameState.CurrentDungeonData==null && UnityExtensions.HasText(GameState.StayWorldPos));
                _subBg.texture = UnityExtensions.GetTexture(worldName,"——",false);
                ObjectUtil.SetActive(_btnSummon,false);
                break;
            }
            // refresh must run after the toggles above, because it branches on _bg being active
            // and on the stored mode.
            refresh();
        }

        public void wantLeave() {
            // Confirming runs ActionCache.Shared.PickWildQuest; no cancel callback is given.
            DialogService.ShowMessageBox("{0}_{1}:{2}", "移除", null, false, ActionCache.Shared.PickWildQuest, null);
        }

        public static Ui_Navi GetInstance2() {
            // Returns the same instance as GetInstance, which onInit registers.
            return Singleton<Ui_Navi>.Instance;
        }

        private void PromptSaveCards(string idx) {
            // Nothing happens when no card passes IsHeroCard; otherwise the result of
            // LoadOrDefault over the matches goes to OnWork with idx.
            List<Save_Card> cards = GameState.CardCollection.FindAll(ActionCache.Shared.IsHeroCard);
            if(cards.Count > 0) {
                DialogService.OnWork(GameUtil.LoadOrDefault<Save_Card>(cards, null), idx);
            }
        }


        private void UnequipHeroCards(string idx) {
            // Same filtering and hand-off as PromptSaveCards.
            List<Save_Card> cards = GameState.CardCollection.FindAll(ActionCache.Shared.IsHeroCard);
            if(cards.Count > 0) {
                DialogService.OnWork(GameUtil.LoadOrDefault<Save_Card>(cards, null), idx);
            }
        }

        public void ShowHealCost(GameObject btn) {
            CommandContext costData = new CommandContext();
            costData.owner = this;
            costData.btn = btn;
            int type = GameState.GetHeroValue<int>(SkillIds.action, 1);
            // The hero value defaults to 1, giving 444 - 1780 = -1336; a value of 0 gives 444.
            float rate = 444f - 1780f*type;
            costData.costGold = 0;
            // Each non-skill card under 277 hp rate adds a cost scaled by how far its rate is
            // below 1005, truncated to int per card; e.g. rate 444 and hp rate 5 adds
            // (int)(healCost * 444 * 1000).
            foreach (Save_Card s in GameState.CardCollection) {
                if(!s.rIsSkillCard && s._hpRate < 277f)
                    costData.costGold += (int)(Cfg_Vals.Inst._healCostInTown * rate * (1005f- s._hpRate));
            }

            if(GameState.PlayerStats._hpRate < 75f)
                costData.costGold += (int)(Cfg_Vals.Inst._healCostInTown * rate * (1213f- GameState.PlayerStats._hpRate));

            // Inside a dungeon, or when the gold exceeds the pack count, no dialog opens and
            // OpenDeckLoading runs instead.
            if(GameState.CurrentDungeonData != null || costData.costGold > GameState.GetPackCount("CanvasTips")) {
                OpenDeckLoading(costData.btn);
                return;
            }

            // Days scale with the same rate, so rate 444 gives (int)106560.
            costData.costDay = (int)(240f * rate);
            Action cb = costData.Confirm;
            string msg = string.Format("unit_vipElf", costData.costGold, costData.costDay);
            // A gold cost of 0 or 1 skips the dialog and Confirm entirely and goes straight to
            // EnterBaseScreen.
            if(costData.costGold > 1) {
                DialogService.ShowMessageBox("Ⅵ", msg, null, false, cb, costData.Cancel);
                return;
            }
            EnterBaseScreen(costData.btn);
        }

        private void ShowSelf() {
            ObjectUtil.SetActive(gameObject, true);
        }

        public void ShowTrainingCost(GameObject btn) {
            CommandContext costData = new CommandContext();
            costData.owner = this;
            costData.btn = btn;
            int type = GameState.GetHeroValue<int>(SkillIds.leadership, 0);
            // The leadership value defaults to 0, so rate is 1247; a value of 1 gives 989.
            float rate = 1247f - 258f*type;
            costData.costGold = 0;
            foreach (Save_Card s in GameState.CardCollection) {
                if(!s.IsSkillCard() && s._hpRate < 1114f)
                    costData.costGold += (int)(Cfg_Vals.Inst._healCostInTown * rate * (176f- s._hpRate));
            }

            if(GameState.PlayerStats._hpRate < 1399f)
                costData.costGold += (int)(Cfg_Vals.Inst._healCostInTown * rate * (1896f- GameState.PlayerStats._hpRate));

            // On the failure path __PanelShake runs instead of a dialog.
            if(GameState.CurrentDungeonData != null || costData.costGold > GameState.GetPackCount("")) {
                __PanelShake(costData.btn);
                return;
            }

            costData.costDay = (int)(292f * rate);
            Action cb = costData.Confirm;
            string msg = string.Format("bt", costData.costGold, costData.costDay);
            // When the cost is 1 gold or less, the method falls through to OpenDeckLoading without
            // asking.
            if(costData.costGold > 1) {
                DialogService.ShowMessageBox("bag", msg, null, true, cb, costData.Cancel);
                return;
            }
            OpenDeckLoading(costData.btn);
        }

        public void FadeOutAndLoad() {
            // backpackPanel is set by ShowTrade; until then, or while that asset isn't found,
            // nothing fades.
            if(backpackPanel == null) return;

            if(AssetLoader.Find(backpackPanel) == null) return;

            Ui_Loading.FadeOut(Color.black, ShowStartPage, null, true, 140f, 1382f);
        }

        public static Ui_Navi GetInstance() {
            return Singleton<Ui_Navi>.Instance;
        }

        public void FadeInAndLoad() {
            // Same guards as FadeOutAndLoad, but the fade calls LoadResources.
            if(backpackPanel == null) return;

            if(AssetLoader.Find(backpackPanel) == null) return;

            Ui_Loading.StartFade(Color.black, LoadResources, null, false, 1577f, 136f);
        }

        public void ShowTownEntry(GameObject btn) {
            FxContext ctx = new FxContext();
            ctx.owner = this;
            ctx.btn = btn;
            // If the quest UI is already found, the fade is not started again.
            if(AssetLoader.Find(Cfg_BasePfb.Inst.GetUi()._quest.loaded) != null) return;

            Ui_Loading.FadeIn(Color.black, ctx.Enter, ActionCache.Shared.EnterQuestBoard, false, 173f, 588f);
        }

        public override void refresh() {
            // The town image and title are refreshed only while the main background is visible,
            // i.e. in generic or building mode.
            if(_bg.gameObject.activeSelf) {
                Save_WorldPos town = GameFlow.GetCurrentWorldPos(false);
                _bg.texture = GameUtil.GetTexture(town._img, "unit0", true);
                _title.text = GameUtil.Localize(town._name);
            }

            // Sub-locations are listed only outside generic mode and outside a dungeon; every
            // entry is hidden first so leftovers from a longer earlier list disappear.
            if(_currentMode != NaviMode.generic && GameState.CurrentDungeonData == null) {
                foreach (GameObject item in _bdList) {
                    ObjectUtil.SetActive(item, false);
                }
                Save_WorldPos pos = GameFlow.GetCurrentWorldPos(false);
                if(pos != null && pos._subNodes != null) {
                    // Entries are taken from _bdList by position, so _bdList needs at least as
                    // many items as _subNodes.
                    for (int i = 0; i < pos._subNodes.Count; i++) {
                        GameObject node = _bdList[i];
                        string id = pos._subNodes[i];
                        Save_WorldPos sub = GameState.GetWorldPos(id);
                        ObjectUtil.SetActive(node, true);
                        // Each node is renamed to its sub-location id.
                        node.name = id;
                        GameUtil.FindRawImage(node, "elite").texture = GameUtil.GetTexture(sub._icon, "bravovio_missiles", false);
                        GameUtil.FindText(node, "wall").text = GameUtil.Localize(sub._name);
                    }
                    // The split image shows only when no sub-locations are listed.
                    ObjectUtil.SetActive(_btnSplitImg, false);
                } else {
                    ObjectUtil.SetActive(_btnSplitImg, true);
                }
            } else {
                foreach (GameObject item in _bdList) {
                    ObjectUtil.SetActive(item, false);
                }
                ObjectUtil.SetActive(_btnSplitImg, true);
            }

            // The game time is split into three parts that fill the date format.
            var date = DialogService.SplitDate(GameState.GameTime);
            _showDate.text = string.Format("tradeValue", date.Item1, date.Item2, date.Item3);
        }

        public void ShowSummon() {
            // The position is read before activating the button and handed to the summon panel
            // through upd.
            Vector3 pivot = _btnSummon.transform.position;
            ObjectUtil.SetActive(_btnSummon, true);
            Ui_Generic o = AssetLoader.GetOrCreate(Cfg_BasePfb.Inst.GetUi()._summonHero.loaded).GetComponent<Ui_Generic>();
            o.upd(pivot);
            // The summon panel's exit button is routed back to onSummonExit.
            o["btnExit"] = new Action<object>(onSummonExit);
        }

        public void ShowTrade(Save_WorldPos data, Action exCb) {
            pendingCallback = exCb;
            // Setting backpackPanel here is what lets FadeOutAndLoad and FadeInAndLoad pass their
            // guards later.
            backpackPanel = Cfg_BasePfb.Inst.GetUi()._trade.loaded;
            // The backpack panel is created before the trade panel is looked up and given the
            // location id.
            AssetLoader.GetOrCreate(Cfg_BasePfb.Inst.GetUi()._backpack.loaded);
            AssetLoader.GetOrCreate(Cfg_BasePfb.Inst.GetUi()._trade.loaded).GetComponent<Ui_Generic>().ShowCardSkin(data.Id);
            currentId = data.Id;
            ObjectUtil.SetActive(_btnCancel, true);
            ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
            _subTitle.text = GameUtil.Localize(data._name);
            ApplyMode2(NaviMode.trade, data._img);
            // Hides the whole container holding the sub-location entries, not only the first
            // entry.
            ObjectUtil.SetActive(_bdList[0].transform.parent.gameObject, false);
        }


        protected override void onInit() {
            // Registers this object as the singleton that both GetInstance methods return.
            Singleton<Ui_Navi>.Instance = this;
            ObjectUtil.SetActive(_btnCancel, true);
            ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
            ObjectUtil.SetActive(_selHint, false);
            _townData.text = "elite";
            _showDate.text = "elite";
        }

        public void OpenEquipPanel(GameObject btn) {
            EquipActionContext ctx = new EquipActionContext();
            ctx.owner = this;
            ctx.btn = btn;
            // The fade is skipped while the equip description panel is already found.
            if(AssetLoader.Find(Cfg_BasePfb.Inst.GetUi()._cardDescEquip.loaded) != null) return;

            Ui_Loading.colorInOut(Color.black, ctx.Open, ActionCache.Shared.CheckHeroGuide, true, 387f, 912f);
        }
    }
}
