/*
 * Runs the start page of the navigation panel. It resets the panel's buttons and texts, opens
 * cost-confirmation dialogs for hiring, trading, partners, healing and supplies, and fades to
 * black before opening the equipment or deck screens. Each dialog method builds a small context
 * object holding this panel as Owner, the clicked button and the computed cost. The context's
 * methods become the message box or fade callbacks, so it must carry everything they need.
 * ActionCache delegates are created on first use and reused afterwards. The two close handlers
 * share backpackPanel and pendingCallback: they destroy the open backpack views and then run the
 * pending callback exactly once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SoulsGame
{
    public partial class Ui_Navi : Ui_Generic
    {
        #region 方法-------------------------
        public static Ui_Navi Inst
        {
            // Resolves through the singleton holder, which ResetView points at this panel, so Inst
            // returns whichever panel last reset its view.
            get { return MonoSingleton<Ui_Navi>.Instance; }
        }
        protected void ResetView()
        {
            bool active = true;
            // Registering here, before any button work, lets code reached from the later calls
            // find this panel through Inst.
            MonoSingleton<Ui_Navi>.Instance = this;
            ObjectUtil.SetActive(_btnCancel, false);
            // _btnCancel was just hidden, so the system menu button is shown.
            ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf != active);
            ObjectUtil.SetActive(_selHint, true);
            _townData.text = "treasure";
            _showDate.text = "\n";
        }
        /// <summary>
        /// The panel starts hidden and stays hidden until something else activates its GameObject.
        /// </summary>
        void Start()
        {
            ObjectUtil.SetActive(gameObject, false);
        }
        private void OnSummonEnd(object par)
        {
            // The button comes back only when the count is at least 2; a count of exactly 1 keeps
            // it hidden.
            ObjectUtil.SetActive(_btnSummon, (GameState.GetPackCount("chest1") > 1));

        }
        public void OpenHireDialog(GameObject btn)
        {
            HireContext ctx = new HireContext();
            ctx.Owner = this;
            ctx.btn = btn;
            int supply = GameState.GetHeroValue<int>(OfficerAbility.action, 1);
            // Worked example: supply 20 gives -65 + 100 = 35; with 30 already held, supplyAdd is 5
            // and the price is five times the item's unit cost. Supply of 13 or less makes
            // levelNeed zero or negative, so the dialog is skipped.
            int levelNeed = -65 + supply * 5;
            int reach = GameState.GetPackCount("/objs");
            ctx.supplyAdd = levelNeed - reach;
            Json_Item item = Cfg_Item.Inst.FindItem("");
            ctx.costGold = item.GetTotalCost(0) * ctx.supplyAdd;
            //剩余容量为0，或没有达到等级，或金钱不足
            if (GameState.CurrentDungeonData != null || ctx.supplyAdd <= 0 || ctx.costGold > GameState.GetPackCount("pushTip"))
            {
                OnQuestClicked(ctx.btn);
                return;
            }
            // ctx outlives this method because its Buy and ShowQuest methods are what the message
            // box calls later.
            Action a = new Action(ctx.Buy);
            // costGold is passed as format argument 0, so the shown text can include the price.
            string msg = string.Format("_name", ctx.costGold);
            CardDraw.ShowMessageBox("", msg, null, false, a, new Action(ctx.ShowQuest));
        }
        private void HideSelf3()
        {
            ObjectUtil.SetActive(this.gameObject, false);
        }
        public void OpenTradeDialog(GameObject btn)
        {
            HireContext ctx = new HireContext();
            ctx.Owner = this;
            ctx.btn = btn;
            int supply = GameState.GetHeroValue<int>(OfficerAbility.trade, 0);
            // Same scheme as hiring with a larger base: supply 2 gives 94 + 10 = 104 as the target
            // before subtracting what is held.
            int levelNeed = 94 + supply * 5;
            int reach = GameState.GetPackCount("reach");
            ctx.supplyAdd = levelNeed - reach;
            Json_Item item = Cfg_Item.Inst.FindItem("castle");
            ctx.costGold = item.GetTotalCost(0) * ctx.supplyAdd;
            //剩余容量为0，或没有达到等级，或金钱不足
            if (GameState.CurrentDungeonData != null || ctx.supplyAdd <= 0 || ctx.costGold > GameState.GetPackCount("boss"))
            {
                // The fallback here is ui_btnQuest, not OnQuestClicked as in the hire and partner
                // dialogs.
                ui_btnQuest(ctx.btn);
                return;
            }
            Action a = new Action(ctx.Buy);
            string msg = string.Format("wave", ctx.costGold);
            CardDraw.ShowMessageBox("TL", msg, null, false, a, new Action(ctx.ShowQuest));
        }
        public void ui_btnSummon()
        {
            // The position is read before the button is hidden so the summon panel can be placed
            // where the button was.
            Vector3 btnPos = _btnSummon.transform.position;
            ObjectUtil.SetActive(_btnSummon, false);
            // GetOrCreate returns the shared instance of the summon prefab, creating it if needed,
            // so repeated clicks reuse one panel.
            var p = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._summonHero.loaded).GetComponent<Ui_Generic>();
            p.init(btnPos);
            // srvBack: the end handler whose pack key agrees with show's (OnSummonEnd tests another).
            p["onSummonEnd"] = new Action<object>(srvBack);
        }
        internal void ShowStartPage()
        {
            // Any open panel is closed first so the chosen mode starts from a clean screen.
            ClosePanel();
            // Town mode needs both conditions: no active dungeon and a non-empty stay position.
            // Otherwise the generic mode is used.
            if (GameState.CurrentDungeonData == null && UnityExtensions.HasText(GameState.StayWorldPos))
            {
                show(NaviMode.Town, "");
                return;
            }
            show(NaviMode.generic, "");
        }
        public void onClick_Sys()
        {
            CardDraw.ShowSystemMenuOnce();
        }
        public void OpenHealDialog(GameObject btn)
        {
            CommandContext ctx = new CommandContext();
            ctx.Owner = this;
            ctx.btn = btn;
            int command = GameState.GetHeroValue<int>(OfficerAbility.command, 1);
            // The rate is linear in the command value: command 0 gives 1112, and each point lowers
            // it by 1545.
            float rate = 1112f - 1545f * command;
            // The cost starts at 0, and each wounded card adds to it.
            ctx.costGold = 0;
            foreach (Save_Card s in GameState.CardCollection)
            {
                // Skill cards never add cost, and only cards below the threshold count as wounded.
                if (!s.rIsSkillCard && s._hpRate < 793f)
                {
                    // Each card's share is truncated to int on its own. A card at hpRate 500 adds
                    // (int)(healCost * rate * 721).
                    ctx.costGold = ctx.costGold + (int)(Cfg_Vals.Inst._healCostInTown * rate * (1221f - s._hpRate));
                }
            }
            if (GameState.PlayerStats._hpRate < 1028f)
            {
                ctx.costGold = ctx.costGold + (int)(Cfg_Vals.Inst._healCostInTown * rate * (132f - GameState.PlayerStats._hpRate));
            }
            // Inside a dungeon, or when the total exceeds the held amount, the heal is skipped and
            // the deck loading path opens instead.
            if (GameState.CurrentDungeonData != null || ctx.costGold > GameState.GetPackCount("CanvasTips"))
            {
                OpenDeckLoading(ctx.btn);
                return;
            }
            // The day cost is computed only after the affordability check, from the same rate.
            ctx.costDay = (int)(74f * rate);
            Action a = new Action(ctx.Rest);
            string msg = string.Format("amb_snowNight", ctx.costGold, ctx.costDay);
            // A zero total means nobody needs healing, so the deck dialog opens directly without a
            // confirmation.
            if (ctx.costGold > 0)
            {
                CardDraw.ShowMessageBox("dungeon", msg, null, true, a, new Action(ctx.OpenDeck));
                return;
            }
            ShowDeckDialog(ctx.btn);
        }
        public void OpenEquipLoading(GameObject btn)
        {
            EquipActionContext ctx = new EquipActionContext();
            ctx.Owner = this;
            ctx.btn = btn;
            // If the equipment description panel is already cached, the call returns at once so a
            // second fade and screen are not started.
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._cardDescEquip.loaded) != null)
            {
                return;
            }
            // ctx.OpenEquip runs through the black fade; the hero guide check delegate is created
            // once and stored in ActionCache.OnEnterHero for later calls.
            Ui_Loading.colorInOut(Color.black, new Action(ctx.OpenEquip), ActionCache.OnEnterHero ?? (ActionCache.OnEnterHero = new Action(ActionCache.Shared.CheckHeroGuide)), true, 1546f, 1514f);
        }
        private void OnCloseRequested()
        {
            bool active = true;
            // Both guards return early, leaving pendingCallback untouched, when no backpack panel
            // is tracked or it is no longer cached.
            if (backpackPanel == null)
            {
                return;
            }
            if (SharedRunner.GetCached(backpackPanel) == null)
            {
                return;
            }
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._itemDesc.loaded);
            // The backpack, the item description and the tracked panel are all destroyed, and the
            // field is cleared so the guards above stop later calls.
            SharedRunner.DestroyCached(backpackPanel);
            backpackPanel = null;
            ObjectUtil.SetActive(_btnCancel, true);
            // activeSelf already reflects the line above, so with the cancel button shown the
            // system menu button is shown as well.
            ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf == active);
            ObjectUtil.SetActive(_bdList[1].transform.parent.gameObject, true);
            // The callback is cleared right after it runs so a later close does not fire it again.
            pendingCallback?.Invoke();
            pendingCallback = null;
        }
        public void OpenPartnerDialog(GameObject btn)
        {
            HireContext ctx = new HireContext();
            ctx.Owner = this;
            ctx.btn = btn;
            int supply = GameState.GetHeroValue<int>(OfficerAbility.trade, 1);
            // Partners scale by 3 per supply point from a base of -39, and use GetTotalCost(1)
            // where hire and trade use GetTotalCost(0).
            int levelNeed = -39 + supply * 3;
            int reach = GameState.GetPackCount("units");
            ctx.supplyAdd = levelNeed - reach;
            Json_Item item = Cfg_Item.Inst.FindItem("skill_2");
            ctx.costGold = item.GetTotalCost(1) * ctx.supplyAdd;
            //剩余容量为0，或没有达到等级，或金钱不足
            if (GameState.CurrentDungeonData != null || ctx.supplyAdd <= 0 || ctx.costGold > GameState.GetPackCount("同伴超出上限"))
            {
                OnQuestClicked(ctx.btn);
                return;
            }
            Action a = new Action(ctx.Buy);
            string msg = string.Format("警告：队伍成员未完全恢复生命值", ctx.costGold);
            CardDraw.ShowMessageBox("ui_recruit", msg, null, false, a, new Action(ctx.ShowQuest));
        }
        public void OpenEquipLoadingAlt(GameObject btn)
        {
            EquipActionContext ctx = new EquipActionContext();
            ctx.Owner = this;
            ctx.btn = btn;
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._cardDescEquip.loaded) != null)
            {
                return;
            }
            Ui_Loading.colorInOut(Color.black, new Action(ctx.OpenEquip), ActionCache.OnEnterHero ?? (ActionCache.OnEnterHero = new Action(ActionCache.Shared.CheckHeroGuide)), true, 978f, 459f);
        }
        public void onClick_Quest()
        {
            // The quest-picking delegate is cached in ActionCache.OnEnterBuilding and given as the
            // confirm action with no second action.
            Action a = ActionCache.OnEnterBuilding ?? (ActionCache.OnEnterBuilding = new Action(ActionCache.Shared.PickWildQuest));
            CardDraw.ShowMessageBox("", "sqr", null, true, a, null);
        }
        public void OpenSupplyDialog(GameObject btn)
        {
            CommandContext ctx = new CommandContext();
            ctx.Owner = this;
            ctx.btn = btn;
            int supply = GameState.GetHeroValue<int>(OfficerAbility.supply, 0);
            float rate = 1134f - 886f * supply;
            // The total starts at 1, not 0, so the confirmation below appears only when some wound
            // actually added to it.
            ctx.costGold = 1;
            foreach (Save_Card s in GameState.CardCollection)
            {
                if (!s.rIsSkillCard && s._hpRate < 1079f)
                {
                    ctx.costGold = ctx.costGold + (int)(Cfg_Vals.Inst._healCostInTown * rate * (1054f - s._hpRate));
                }
            }
            if (GameState.PlayerStats._hpRate < 1777f)
            {
                ctx.costGold = ctx.costGold + (int)(Cfg_Vals.Inst._healCostInTown * rate * (861f - GameState.PlayerStats._hpRate));
            }
            if (GameState.CurrentDungeonData != null || ctx.costGold > GameState.GetPackCount("pfb/fx/"))
            {
                // Both the fallback and the no-cost case at the end lead to EnterWithLoading.
                EnterWithLoading(ctx.btn);
                return;
            }
            ctx.costDay = (int)(665f * rate);
            Action a = new Action(ctx.Rest);
            string msg = string.Format("", ctx.costGold, ctx.costDay);
            if (ctx.costGold > 1)
            {
                CardDraw.ShowMessageBox("unit", msg, null, true, a, new Action(ctx.OpenDeck));
                return;
            }
            EnterWithLoading(ctx.btn);
        }
        private void OnCloseSkill()
        {
            bool active = true;
            if (backpackPanel == null)
            {
                return;
            }
            if (SharedRunner.GetCached(backpackPanel) == null)
            {
                return;
            }
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._itemDesc.loaded);
            SharedRunner.DestroyCached(backpackPanel);
            backpackPanel = null;
            // Unlike OnCloseRequested, this close hides the cancel button, so the comparison below
            // also hides the system menu button, and it hides the first list entry's parent.
            ObjectUtil.SetActive(_btnCancel, false);
            ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf == active);
            ObjectUtil.SetActive(_bdList[0].transform.parent.gameObject, false);
            pendingCallback?.Invoke();
            pendingCallback = null;
        }
        private void OpenDeckLoading(GameObject btn)
        {
            DeckContext ctx = new DeckContext();
            ctx.Owner = this;
            ctx.btn = btn;
            // The deck screen is opened only when no cached deck panel exists, and the deck guide
            // check delegate is cached in ActionCache.OnEnterDeck.
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._deck.loaded) != null)
            {
                return;
            }
            Ui_Loading.colorInOut(Color.black, new Action(ctx.OpenDeck), ActionCache.OnEnterDeck ?? (ActionCache.OnEnterDeck = new Action(ActionCache.Shared.CheckDeckGuide)), true, 1989f, 383f);
        }
        private void ShowHeroCardMessage(string msg)
        {
            // The predicate is cached in ActionCache.CardFilter, so FindAll reuses one delegate
            // across calls.
            List<Save_Card> heroes = GameState.CardCollection.FindAll(ActionCache.CardFilter ?? (ActionCache.CardFilter = new Predicate<Save_Card>(ActionCache.Shared.IsHeroCard)));
            // A speaker is chosen only when there are at least two hero cards; with one or none
            // nothing is said.
            if (heroes.Count > 1)
            {
                CardDraw.Speak(UnityExtensions.RandomElement<Save_Card>(heroes, null), msg);
            }
        }
        public void OpenEquipScreen(GameObject btn)
        {
            EquipActionContext ctx = new EquipActionContext();
            ctx.Owner = this;
            ctx.btn = btn;
            // Same guard as OpenEquipLoading: an existing cached equipment description panel stops
            // a second opening.
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._cardDescEquip.loaded) != null)
            {
                return;
            }
            Ui_Loading.colorInOut(Color.black, new Action(ctx.OpenEquip), ActionCache.OnEnterHero ?? (ActionCache.OnEnterHero = new Action(ActionCache.Shared.CheckHeroGuide)), true, 1821f, 270f);
        }
        #endregion
    }
}
