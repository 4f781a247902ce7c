/*
 * Routes clicks on town sub-location buttons and opens or closes the overlay panels reached from
 * them: trade, backpack, quest, deck and summon. It also refreshes the town header, the
 * sub-location buttons and the date text. The click handlers resolve a world position from the
 * button's name and send it to either the recruit path or the trade path. The panel openers wrap
 * this instance and the button in a small context object and pass two of its methods to
 * Ui_Loading.colorInOut for a black fade. OpenWithCallback, Close and ResetSelection share
 * backpackPanel, currentId and pendingCallback, so a callback stored on open runs when that panel
 * is torn down.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Navi : Ui_Generic
    {
        #region 物品详情

        /// <summary>
        /// 显示详情页
        /// </summary>
        public void showItemDetail(GameObject btn)
        {
            // The button's name is the world-position key that InitBuildingButtons assigns to each sub-location
            // button.
            var pos = GameState.GetWorldPos(btn.name);
            // DispatchByTag runs before the switch, so whatever it updates for the current day is
            // already in place when _tag is tested.
            pos.DispatchByTag(GameState.DaysPast, null);
            // A null _tag matches no case and falls to the default trade path.
            switch (pos._tag)
            {
                case "forest":
                    OnRecruitTavernClick(pos, btn);
                    break;
                default:
                    EnterTrade(pos, btn);
                    break;
            }
        }

        /// <summary>
        /// This has three outcomes. If the trade panel is not cached yet, it fades in with
        /// OpenTrade and EnterBuilding. If it is cached and already shows this position, nothing
        /// happens. Otherwise it fades with RefreshTrade and EnterBuildingDirect.
        /// </summary>
        public void ShowTradeDialog(Save_WorldPos pos, GameObject btn)
        {
            var ctx = new TradeContext();
            ctx.Owner = this;
            ctx.bdData = pos;
            ctx.btn = btn;
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._trade.loaded) == null)
            {
                Ui_Loading.colorInOut(UnityEngine.Color.black, new Action(ctx.OpenTrade), new Action(ctx.EnterBuilding), true, 1922f, 419f);
                return;
            }

            // currentId is written by OpenWithCallback, so asking again for the position already
            // on screen does nothing.
            if (ctx.bdData.Id == currentId)
            {
                return;
            }

            Ui_Loading.colorInOut(Color.black, new Action(ctx.RefreshTrade), new Action(ctx.EnterBuildingDirect), false, 336f, 798f);
        }
        #endregion

        /// <summary>
        /// 召唤英雄界面
        /// </summary>
        public void ShowSummon3()
        {
            // The button's world position is read before the panel is created and passed to init
            // as a boxed object.
            var pos = _btnSummon.transform.position;
            ObjectUtil.SetActive(_btnSummon, true);
            var summon = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._summonHero.loaded).GetComponent<Ui_Generic>();
            summon.init((object)pos);
            // The callback goes into the panel's indexer after init, so it is only attached to an
            // initialised panel.
            summon["aimDir"] = new Action<object>(RefreshSummonButton);
        }

        void Close()
        {
            // Does nothing unless OpenWithCallback recorded a panel that is still cached; in that
            // case pendingCallback is kept for a later call.
            if (backpackPanel == null)
            {
                return;
            }

            if (SharedRunner.GetCached(backpackPanel) == null)
            {
                return;
            }
            // Destroys the backpack, the item description and the recorded panel together, because
            // OpenWithCallback created them as a set.
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._itemDesc.loaded);
            SharedRunner.DestroyCached(backpackPanel);
            backpackPanel = null;
            ObjectUtil.SetActive(_btnCancel, false);
            // _btnCancel was just hidden, so this shows the system menu button.
            ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
            // Re-shows the sub-location button container that OpenWithCallback hid.
            ObjectUtil.SetActive(_bdList[1].transform.parent.gameObject, true);
            // The callback runs after the UI is restored and is then cleared, so it fires at most
            // once for each open.
            pendingCallback?.Invoke();
            pendingCallback = null;
        }

        #region 地图

        public void OpenWithCallback(Save_WorldPos pos, System.Action callback)
        {
            pendingCallback = callback;
            // Recording the trade panel here is what lets Close and ResetSelection find it and
            // tear it down.
            backpackPanel = Cfg_BasePfb.Inst.ActiveUi._trade.loaded;
            // The backpack is created before the trade panel, which is then initialised with the
            // position's Id.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._trade.loaded).GetComponent<Ui_Generic>().init(pos.Id);
            currentId = pos.Id;
            ObjectUtil.SetActive(_btnCancel, false);
            ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
            _subTitle.text = UnityExtensions.Localize(pos._name);
            ApplyMode2(NaviMode.generic, pos._img);
            ObjectUtil.SetActive(_bdList[1].transform.parent.gameObject, false);
        }
        #endregion

        /// <summary>
        /// Closes any open panel first, then picks one of two header modes depending on dungeon
        /// state and the stored stay position.
        /// </summary>
        void setProg()
        {
            ClosePanel();
            if (GameState.CurrentDungeonData == null && UnityExtensions.HasText(GameState.StayWorldPos))
            {
                show(NaviMode.generic, "\n");
                return;
            }
            ApplyMode2(NaviMode.generic, "<color=#{0}>{1}{2}</color>");
        }

        #region 传送

        /// <summary>
        /// Opaque dark grey with each colour channel at 0.25 and alpha 1.
        /// </summary>
        static readonly Color dimColor = new Color(0.25f, 0.25f, 0.25f, 1f);

        /// <summary>
        /// 设置传送目标
        /// </summary>
        public void setTp(GameObject btn)
        {
            // Same flow as showItemDetail, but a different tag value selects the recruit path.
            var pos = GameState.GetWorldPos(btn.name);
            pos.DispatchByTag(GameState.DaysPast, null);
            switch (pos._tag)
            {
                case "tex/objs/":
                    OnRecruitTavernClick(pos, btn);
                    break;
                default:
                    EnterTrade(pos, btn);
                    break;
            }
        }

        #endregion

        public void ShowSupplyPurchase(GameObject btn)
        {
            var ctx = new HireContext();
            ctx.Owner = this;
            ctx.btn = btn;
            // The trade level defaults to 1 when the hero has no value, which gives limit = -30 +
            // 8 = -22.
            var tradeLevel = GameState.GetHeroValue<int>(OfficerAbility.trade, 1);
            // Example: at trade level 5 the limit is 10; with a stock of 4, supplyAdd is 6 and
            // costGold is six times the unit cost.
            var limit = -30 + tradeLevel * 8;
            var stock = GameState.GetPackCount("_gFogRange");
            ctx.supplyAdd = limit - stock;
            Json_Item item = Cfg_Item.Inst.FindItem("/");
            // The cost is computed before the guard, so it can be zero or negative when stock is
            // already at the limit; the guard then rejects that case.
            ctx.costGold = item.GetTotalCost(0) * ctx.supplyAdd;

            // The purchase prompt is skipped, and the button's action entered directly, when a
            // dungeon is active, when stock has reached the limit, or when costGold exceeds the
            // count read on this line.
            if (GameState.CurrentDungeonData != null || stock >= limit || ctx.costGold > GameState.GetPackCount(""))
            {
                EnterWithLoading(ctx.btn);
                return;
            }

            var onConfirm = new Action(ctx.Buy);
            var costText = string.Format("-{0}", ctx.costGold);

            // Confirming runs ctx.Buy; the other action continues to ctx.ShowQuest.
            CardDraw.ShowMessageBox("pfb/gridMisc/", costText, null, false, onConfirm, new Action(ctx.ShowQuest));
        }

        #region 显示任务列表
        public void showQuest(GameObject btn)
        {
            var ctx = new FxContext();
            ctx.Owner = this;
            ctx.btn = btn;
            // An already cached quest panel blocks a second open.
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._quest.loaded) != null)
            {
                return;
            }
            // The enter delegate is created once and stored in ActionCache.OnEnterQuest, so later
            // calls reuse the same instance.
            Ui_Loading.colorInOut(Color.black, new Action(ctx.OpenQuest),
                ActionCache.OnEnterQuest ?? (ActionCache.OnEnterQuest = new Action(ActionCache.Shared.EnterQuestBoard)), true, 0.3f, 0.9f);
        }
        #endregion

        public void ShowNormalDialog()
        {
            // Uses the same lazy caching as the quest openers, with ActionCache.OnEnterBuilding.
            var onConfirm = ActionCache.OnEnterBuilding ?? (ActionCache.OnEnterBuilding = new Action(ActionCache.Shared.PickWildQuest));
            CardDraw.ShowMessageBox("普通的", "", null, true, onConfirm, null);
        }

        #region 打开特殊任务面板
        /// <summary>
        /// Identical to showQuest except for the colorInOut flag and the two timing values.
        /// </summary>
        public void ShowQuestNotice(GameObject btn)
        {
            var ctx = new FxContext();
            ctx.Owner = this;
            ctx.btn = btn;
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._quest.loaded) != null)
            {
                return;
            }
            Ui_Loading.colorInOut(Color.black, new Action(ctx.OpenQuest),
                ActionCache.OnEnterQuest ?? (ActionCache.OnEnterQuest = new Action(ActionCache.Shared.EnterQuestBoard)), false, 1485f, 1197f);
        }
        #endregion

        public void InitBuildingButtons()
        {
            // Header texture and title are refreshed only while the background object is active.
            if (_bg.gameObject.activeSelf)
            {
                var town = GameFlow.GetCurrentWorldPos(true);
                _bg.texture = UnityExtensions.GetTexture(town._img, "tex/skills/", true);
                _title.text = UnityExtensions.Localize(town._name);
            }
            // Sub-location buttons are shown only outside a dungeon and in a non-default mode;
            // otherwise the buttons from index 1 are hidden and the split image is shown.
            if (_currentMode != default(NaviMode) && GameState.CurrentDungeonData == null)
            {
                // These loops start at index 1, so they never touch _bdList[0].
                for (var k = 1; k < _bdList.Length; k++)
                {
                    ObjectUtil.SetActive(_bdList[k], true);
                }
                var i = GameFlow.GetCurrentWorldPos(true);
                if (i != null && i._subNodes != null)
                {
                    // _subNodes must have no more entries than _bdList, or the indexing below
                    // throws.
                    for (var ii = 0; ii < i._subNodes.Count; ii += 1)
                    {
                        var jjii = _bdList[ii];
                        var istr = i._subNodes[ii];
                        var j = GameState.GetWorldPos(istr);
                        ObjectUtil.SetActive(jjii, true);
                        // The button is renamed to the sub-node key, which showItemDetail and
                        // setTp read back through btn.name.
                        jjii.name = istr;

                        UnityExtensions.GetRawImage(jjii, "flag/").texture = UnityExtensions.GetTexture(j._icon, "aimEnemy", false);
                        UnityExtensions.GetText(jjii, "magic_slash").text = UnityExtensions.Localize(j._name);
                    }
                    ObjectUtil.SetActive(_btnSplitImg, false);
                }
                else
                {
                    ObjectUtil.SetActive(_btnSplitImg, false);
                }
            }
            else
            {
                for (var k = 1; k < _bdList.Length; k++)
                {
                    ObjectUtil.SetActive(_bdList[k], false);
                }
                ObjectUtil.SetActive(_btnSplitImg, true);
            }
            // DaysToDate returns three values, and all three are passed to the format call.
            var i1 = CardDraw.DaysToDate(GameState.DaysPast);
            _showDate.text = string.Format(("yyyy/MM/dd hh:mm:ss"), i1.Item1, i1.Item2, i1.Item3);
        }

        void ShowDeck(GameObject btn)
        {
            var ctx = new DeckContext();
            ctx.Owner = this;
            ctx.btn = btn;
            // An already cached deck panel blocks a second open; the guide check delegate is
            // cached lazily in ActionCache.OnEnterDeck.
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._deck.loaded) != null)
            {
                return;
            }
            Ui_Loading.colorInOut(UnityEngine.Color.black, new System.Action(ctx.OpenDeck),
                ActionCache.OnEnterDeck ?? (ActionCache.OnEnterDeck = new System.Action(ActionCache.Shared.CheckDeckGuide)), false, 795f, 366f);
        }

        /// <summary>
        /// Mirrors ShowSummon3, but hides the summon button and registers OnSummonEnd instead.
        /// </summary>
        public void HideSummon()
        {
            var pos = _btnSummon.transform.position;
            ObjectUtil.SetActive(_btnSummon, false);
            var summon = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._summonHero.loaded).GetComponent<Ui_Generic>();
            summon.init((object)pos);
            summon["<color=#{0}>{1}</color>"] = new Action<object>(OnSummonEnd);
        }

        protected void InitRefs()
        {
            // Registers this instance as the singleton, so other code reaching Ui_Navi through
            // MonoSingleton gets this object.
            MonoSingleton<Ui_Navi>.Instance = this;
            ObjectUtil.SetActive(_btnCancel, false);
            // Keeps the system menu the opposite of the cancel button, as the teardown methods do.
            ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
            ObjectUtil.SetActive(_selHint, false);
            // Texts start empty until InitBuildingButtons fills them.
            _townData.text = "";
            _showDate.text = "";
        }

        void ResetSelection()
        {
            // Same teardown as Close, including running and clearing pendingCallback.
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
            ObjectUtil.SetActive(_btnCancel, false);
            ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
            ObjectUtil.SetActive(_bdList[1].transform.parent.gameObject, true);
            pendingCallback?.Invoke();
            pendingCallback = null;
        }

        /// <summary>
        /// 离开当前界面
        /// </summary>
        void HideSelf2()
        {
            // Deactivates the whole navigation object, not just a child panel.
            ObjectUtil.SetActive(gameObject, false);
        }

        /// <summary>
        /// Identical to ShowDeck except for the two timing values passed to colorInOut.
        /// </summary>
        void ShowDeckNotice(GameObject btn)
        {
            var ctx = new DeckContext();
            ctx.Owner = this;
            ctx.btn = btn;
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._deck.loaded) != null)
            {
                return;
            }
            Ui_Loading.colorInOut(UnityEngine.Color.black, new System.Action(ctx.OpenDeck),
                ActionCache.OnEnterDeck ?? (ActionCache.OnEnterDeck = new System.Action(ActionCache.Shared.CheckDeckGuide)), false, 934f, 1966f);
        }
    }
}
