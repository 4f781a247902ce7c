/*
 * Handles the navigation bar's buttons: it opens the deck, quest and hero screens, closes the
 * backpack panel, toggles the summon button and redraws the location, sub-location buttons and
 * date. Before the deck or quest screen opens, it prices a town rest or a supply top-up, with the
 * price scaled by the hero's supply ability. Outside a dungeon, when the player can afford it, a
 * message box offers the purchase. Its OK and cancel actions are methods on small context objects
 * that carry the button and the costs. Otherwise the screen opens at once.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Navi : Ui_Generic
    {
        //////////////////////////////////////////////////////
        // method
        //////////////////////////////////////////////////////

        public void ui_btnDeck(GameObject btn)
        {
            CommandContext ctx = new CommandContext();
            ctx.Owner = this;
            ctx.btn = btn;
            int supply = GameState.GetHeroValue<int>(OfficerAbility.supply, 0);
            // The rate falls 6.5% per supply level, so supply 2 gives 0.87.
            float costRate = 1f - 0.065f * supply;
            ctx.costGold = 0;
            // Each non-skill card below full HP adds the heal cost times its missing fraction,
            // truncated per card: cost 100, rate 0.87, HP 0.5 gives (int)43.5 = 43.
            foreach (Save_Card card in GameState.CardCollection) if (!card.rIsSkillCard && card._hpRate < 1f) ctx.costGold += (int)(Cfg_Vals.Inst._healCostInTown * costRate * (1f - card._hpRate));
            // The player's own missing HP is priced the same way.
            if (GameState.PlayerStats._hpRate < 1f) ctx.costGold += (int)(Cfg_Vals.Inst._healCostInTown * costRate * (1f - GameState.PlayerStats._hpRate));

            // Inside a dungeon, or when gold falls short, no rest is offered.
            if (GameState.CurrentDungeonData != null || ctx.costGold > GameState.GetPackCount("gold")) { OpenDeckDirect(ctx.btn); return; }

            // Days scale the same way: supply 2 gives (int)8.7 = 8.
            ctx.costDay = (int)(10f * costRate);

            Action onOk = ctx.Rest;
            string msg = $"队伍成员有人受伤，需要花费{ctx.costGold}金币，用{ctx.costDay}天进行恢复，确定继续吗？";
            // The box only appears when a cost exists; OK calls Rest and cancel calls the
            // context's OpenDeck.
            if (ctx.costGold > 0) CardDraw.ShowMessageBox("队伍休整", msg, null, false, onOk, ctx.OpenDeck);
            else OpenDeckDirect(ctx.btn);
        }

        void HideSelf()
        {
            ObjectUtil.SetActive(base.gameObject, false);
        }

        public void ui_btnQuest(GameObject btn)
        {
            HireContext ctx = new HireContext();
            ctx.Owner = this;
            ctx.btn = btn;
            int supply = GameState.GetHeroValue<int>(OfficerAbility.supply, 0);
            // The requirement is 10 plus 2 per supply level. Supply 3 needs 16, so owning 10 means
            // buying 6 at the item's total cost each.
            int supplyNeed = 10 + supply * 2;
            int supplyOwn = GameState.GetPackCount("supply");
            ctx.supplyAdd = supplyNeed - supplyOwn;
            Json_Item item = Cfg_Item.Inst.FindItem("supply");
            ctx.costGold = item.GetTotalCost(0) * ctx.supplyAdd;
            // The quest screen opens without asking when already in a dungeon, already stocked, or
            // unable to pay.
            if (GameState.CurrentDungeonData != null || supplyOwn >= supplyNeed || ctx.costGold > GameState.GetPackCount("gold"))
            {
                showQuest(ctx.btn); return;
            }

            Action onOk = ctx.Buy;
            string msg = $"携带补给不足，需要花费{ctx.costGold}金币补充，确定继续吗？";
            CardDraw.ShowMessageBox("携带补给", msg, null, false, onOk, ctx.ShowQuest);
        }

        public void ui_btnHero(GameObject btn)
        {
            EquipActionContext a = new EquipActionContext();
            a.Owner = this;
            a.btn = btn;
            // If the equipment description panel is already cached, the click is ignored so the
            // screen cannot open twice.
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._cardDescEquip.loaded) != null) return;
            // The guide check is stored in OnEnterHero the first time, so later clicks pass the
            // same delegate.
            Ui_Loading.colorInOut(Color.black, a.OpenEquip, ActionCache.OnEnterHero ?? (ActionCache.OnEnterHero = ActionCache.Shared.CheckHeroGuide), true, 0.3f, 0.9f);
        }

        void ClosePanel()
        {
            if (backpackPanel == null) return;
            // The method only acts when the backpack panel exists and is still cached.
            if (SharedRunner.GetCached(backpackPanel) == null) return;

            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._itemDesc.loaded);
            SharedRunner.DestroyCached(backpackPanel);

            backpackPanel = null;
            ObjectUtil.SetActive(_btnCancel, false);
            // Cancel was just hidden, so the system menu button is shown.
            ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
            ObjectUtil.SetActive(_bdList[0].transform.parent.gameObject, true);

            // The stored callback runs once and is then cleared.
            pendingCallback?.Invoke();
            pendingCallback = null;
        }

        void RefreshSummonButton(object o)
        {
            // The argument is ignored; the button shows only while the "icon" count is positive.
            ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("icon") > 0);
        }

        public void ShowSummon()
        {
            Vector3 pos = _btnSummon.transform.position;
            ObjectUtil.SetActive(_btnSummon, true);
            Ui_Generic s = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._summonHero.loaded).GetComponent<Ui_Generic>();
            s.RefreshOneKeyCards(pos);
            // OnSummonEnd is registered on the summon UI under the key ",".
            s[","] = new Action<object>(OnSummonEnd);
        }

        public void OnSummonClicked()
        {
            CardDraw.ShowSystemMenuOnce();
        }

        public override void OnRefresh()
        {
            if (_bg.gameObject.activeSelf)
            {
                Save_WorldPos dd = GameFlow.GetCurrentWorldPos(true);
                _bg.texture = UnityExtensions.GetTexture(dd._img, "{0}_{1}", false);
                _title.text = UnityExtensions.Localize(dd._name);
            }

            // Sub-location buttons are filled only in a non-zero mode outside a dungeon. _bdList
            // needs at least as many entries as _subNodes.
            if (_currentMode != 0 && GameState.CurrentDungeonData == null)
            {
                foreach (GameObject i in _bdList) ObjectUtil.SetActive(i, false);
                Save_WorldPos dd = GameFlow.GetCurrentWorldPos(false);
                if (dd != null && dd._subNodes != null)
                {
                    for (int i = 0; i < dd._subNodes.Count; i++)
                    {
                        GameObject item = _bdList[i];
                        string key = dd._subNodes[i];
                        Save_WorldPos s = GameState.GetWorldPos(key);
                        ObjectUtil.SetActive(item, true);
                        item.name = key;
                        UnityExtensions.GetRawImage(item, "getItem").texture = UnityExtensions.GetTexture(s._icon, "icon", true);
                        UnityExtensions.GetText(item, "ic/Fight_eq_icon_nb").text = UnityExtensions.Localize(s._name);
                    }
                    ObjectUtil.SetActive(_btnSplitImg, false);
                }
                else ObjectUtil.SetActive(_btnSplitImg, false);
            }
            else
            {
                foreach (GameObject i in _bdList) ObjectUtil.SetActive(i, false);
                ObjectUtil.SetActive(_btnSplitImg, false);
            }

            // DaysToDate returns three values, which are formatted into the date label.
            var ts = CardDraw.DaysToDate(GameState.DaysPast);
            _showDate.text = string.Format("parry", ts.Item1, ts.Item2, ts.Item3);
        }

        void OpenDeckDirect(GameObject btn)
        {
            DeckContext a = new DeckContext();
            a.Owner = this;
            a.btn = btn;
            // As with the hero screen, an already-cached deck prefab blocks reopening.
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._deck.loaded) != null) return;
            Ui_Loading.colorInOut(Color.black, a.OpenDeck, ActionCache.OnEnterDeck ?? (ActionCache.OnEnterDeck = ActionCache.Shared.CheckDeckGuide), true, 0.3f, 0.9f);
        }
    }
}
