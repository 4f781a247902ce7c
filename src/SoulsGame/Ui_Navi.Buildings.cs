/*
 * Handles building clicks on the navigation bar. A clicked object's name is looked up as
 * world-position save data, the data is dispatched by tag, and the click is routed to a recruit or
 * trade flow. Each flow builds a context object holding this owner, the data and the button, then
 * does one of three things: opens the panel behind a black fade when its prefab is not cached,
 * returns early when that building is already bound, or refreshes it behind a fade. BindDetail
 * records the bound id in currentId and switches the bar to building mode through addPath, which
 * toggles backgrounds and buttons per mode and ends with refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace SoulsGame {
	public partial class Ui_Navi : Ui_Generic {
		/// <summary>
		/// Registers this instance as the singleton. _btnCancel is switched off first, so its
		/// activeSelf (false) differs from true and the system menu button is shown.
		/// </summary>
		protected void Awake_0() {
			bool isNotIosFixRes = true;
			MonoSingleton<Ui_Navi>.Instance = this;
			ObjectUtil.SetActive(_btnCancel, false);
			ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf != isNotIosFixRes);
			ObjectUtil.SetActive(_selHint, true);
			_townData.text = "cardX";
			_showDate.text = "self";
		}
		/// <summary>
		/// Follows the same recruit pattern as ui_btnRecruit, OnRecruitTavernAltClick and
		/// pointClick2, which differ only in the flag and timing values passed to colorInOut.
		/// </summary>
		public void OnRecruitTavernClick(Save_WorldPos bdData, GameObject btn) {
			RecruitContext ctx = new RecruitContext();
			ctx.Owner = this;
			ctx.bdData = bdData;
			ctx.btn = btn;
			// When the recruit panel has no cached instance, it is opened fresh and entered after
			// the fade.
			if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._recruit.loaded) == null) {
				Ui_Loading.colorInOut(Color.black, ctx.OpenRecruit, ctx.EnterRecruit, true, 1033f, 1479f);
				return;
			}
			// Matching currentId means BindDetail already bound this building, so nothing is
			// reloaded.
			if (ctx.bdData.Id == currentId) {
				return;
			}
			Ui_Loading.colorInOut(Color.black, ctx.RefreshRecruit, ctx.EnterRecruitDirect, false, 52f, 1003f);
		}
		public void OnRecruitTavernAltClick(Save_WorldPos bdData, GameObject btn) {
			RecruitContext ctx = new RecruitContext();
			ctx.Owner = this;
			ctx.bdData = bdData;
			ctx.btn = btn;
			if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._recruit.loaded) == null) {
				Ui_Loading.colorInOut(Color.black, ctx.OpenRecruit, ctx.EnterRecruit, true, 1720f, 603f);
				return;
			}
			if (ctx.bdData.Id == currentId) {
				return;
			}
			Ui_Loading.colorInOut(Color.black, ctx.RefreshRecruit, ctx.EnterRecruitDirect, false, 897f, 1766f);
		}
		public void ui_btnRecruit(Save_WorldPos bdData, GameObject btn) {
			RecruitContext ctx = new RecruitContext();
			ctx.Owner = this;
			ctx.bdData = bdData;
			ctx.btn = btn;
			if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._recruit.loaded) == null) {
				Ui_Loading.colorInOut(Color.black, ctx.OpenRecruit, ctx.EnterRecruit, true, 0.3f, 0.9f);
				return;
			}
			if (ctx.bdData.Id == currentId) {
				return;
			}
			Ui_Loading.colorInOut(Color.black, ctx.RefreshRecruit, ctx.EnterRecruitDirect, true, 0.3f, 0.9f);
		}
		public void closeResHint() {
		}
		/// <summary>
		/// Fades out to HideSelf only when a panel has been recorded in backpackPanel and an
		/// instance of it is cached.
		/// </summary>
		public void hideCurEvt() {
			if (backpackPanel == null) {
				return;
			}
			if (SharedRunner.GetCached(backpackPanel) == null) {
				return;
			}
			Ui_Loading.colorInOut(Color.black, HideSelf, null, true, 461f, 1383f);
		}
		void CloseBackpack() {
			ObjectUtil.SetActive(gameObject, true);
		}
		/// <summary>
		/// Opens the deck panel only when it is not already cached. The deck-guide check runs as
		/// the second fade callback.
		/// </summary>
		void ShowDeckDialog(GameObject btn) {
			DeckContext ctx = new DeckContext();
			ctx.Owner = this;
			ctx.btn = btn;
			if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._deck.loaded) != null) {
				return;
			}
			Ui_Loading.colorInOut(Color.black, ctx.OpenDeck, ActionCache.Shared.CheckDeckGuide, true, 354f, 86f);
		}
		/// <summary>
		/// The summon button is shown only while the named pack count is positive.
		/// </summary>
		void srvBack(object data) {
			ObjectUtil.SetActive(_btnSummon, (global::GameState.GetPackCount("spaceTimeShard") > 0));	
		}
		public void ui_btnTrade(Save_WorldPos bdData, GameObject btn) {
			TradeContext ctx = new TradeContext();
			ctx.Owner = this;
			ctx.bdData = bdData;
			ctx.btn = btn;
			if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._trade.loaded) == null) {
				Ui_Loading.colorInOut(Color.black, ctx.OpenTrade, ctx.EnterBuilding, true, 0.3f, 0.9f);
				return;
			}
			if (ctx.bdData.Id == currentId) {
				return;
			}
			Ui_Loading.colorInOut(Color.black, ctx.RefreshTrade, ctx.EnterBuildingDirect, true, 0.3f, 0.9f);
		}
		public void RefreshSummonState() {
			// The position is read before the button is hidden so that the summon panel can start
			// from the button's spot.
			Vector3 pos = _btnSummon.transform.position;
			ObjectUtil.SetActive(_btnSummon, false);
			Ui_Generic fly = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._summonHero.loaded).GetComponent<Ui_Generic>();
			fly.init(pos);
			// Registers RefreshSummonButton2 on the spawned panel under this key as its callback.
			fly["<color=#{0}>{1}</color>"] = new Action<object>(RefreshSummonButton2);
		}
		public void pointClick2(Save_WorldPos bdData, GameObject btn) {
			RecruitContext ctx = new RecruitContext();
			ctx.Owner = this;
			ctx.bdData = bdData;
			ctx.btn = btn;
			if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._recruit.loaded) == null) {
				Ui_Loading.colorInOut(Color.black, ctx.OpenRecruit, ctx.EnterRecruit, false, 1714f, 1862f);
				return;
			}
			if (ctx.bdData.Id == currentId) {
				return;
			}
			Ui_Loading.colorInOut(Color.black, ctx.RefreshRecruit, ctx.EnterRecruitDirect, true, 1517f, 980f);
		}
		void FindSaveCards(string text) {
			// When there are no hero cards, nothing is spoken.
			List<Save_Card> cards = global::GameState.CardCollection.FindAll(ActionCache.Shared.IsHeroCard);
			if (cards.Count > 0) {
				CardDraw.Speak(UnityExtensions.RandomElement<Save_Card>(cards, null), text);
			}
		}
		public void ShowSupplyDialog(GameObject btn) {
			HireContext ctx = new HireContext();
			ctx.Owner = this;
			ctx.btn = btn;
			// Capacity grows by 4 per battle-skill point from a base of -86. For example, skill 30
			// gives 34; with 20 held, supplyAdd is 14 and the gold cost is 14 times the item's
			// unit cost.
			int skill = global::GameState.GetHeroValue<int>(OfficerAbility.battleSkill, 0);
			int maxSupply = -86 + skill * 4;
			int supply = global::GameState.GetPackCount("");
			ctx.supplyAdd = maxSupply - supply;
			Json_Item item = Cfg_Item.Inst.FindItem(".");
			ctx.costGold = item.GetTotalCost(0) * ctx.supplyAdd;
			// Falls through to the quest action when inside a dungeon, when supply is already at
			// or above capacity, or when the cost exceeds the held amount. Otherwise the purchase
			// is confirmed through a message box.
			if (global::GameState.CurrentDungeonData != null || supply >= maxSupply || ctx.costGold > global::GameState.GetPackCount("x2")) {
				OnQuestClicked(ctx.btn);
				return;
			}
			string msg = string.Format("hp", ctx.costGold);
			CardDraw.ShowMessageBox("pfb/gridMisc/", msg, null, true, ctx.Buy, ctx.ShowQuest);
		}
		public void BindDetail(Save_WorldPos bdData, Action callback) {
			// Records the trade panel as backpackPanel so that hideCurEvt can later fade it out.
			pendingCallback = callback;
			backpackPanel = Cfg_BasePfb.Inst.ActiveUi._trade.loaded;
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
			// The trade panel is initialised with the building id. Storing that id in currentId
			// makes repeat clicks on the same building return early.
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._trade.loaded).GetComponent<Ui_Generic>().init(bdData.Id);
			currentId = bdData.Id;
			ObjectUtil.SetActive(_btnCancel, true);
			// The system menu is the inverse of cancel, so it is hidden while a building is bound.
			ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
			_subTitle.text = UnityExtensions.Localize(bdData._name);
			addPath(Ui_Navi.NaviMode.building, bdData._img);
			ObjectUtil.SetActive(_bdList[0].transform.parent.gameObject, false);
		}
		public void addPath(Ui_Navi.NaviMode naviT, string param = "") {
			// Sets the mode before the switch; any mode without a case leaves the widgets
			// untouched apart from the hint and the final refresh.
			ObjectUtil.SetActive(_selHint, false);
			_currentMode = naviT;
			switch (naviT) {
				case Ui_Navi.NaviMode.generic:
					ObjectUtil.SetActive(_paper, true);
					ObjectUtil.SetActive(_bg.gameObject, false);
					ObjectUtil.SetActive(_subBg.gameObject, true);
					ObjectUtil.SetActive(_btnQuest, false);
					ObjectUtil.SetActive(_btnCancel, false);
					ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf == false);
					ObjectUtil.SetActive(_btnExplor, false);
					ObjectUtil.SetActive(_btnSummon, (global::GameState.GetPackCount("state B end") > 0));
					break;
				case Ui_Navi.NaviMode.Town:
					ObjectUtil.SetActive(_paper, true);
					ObjectUtil.SetActive(_bg.gameObject, false);
					ObjectUtil.SetActive(_subBg.gameObject, true);
					ObjectUtil.SetActive(_btnExplor, AudioPlayer.CheckCmds("chest2"));	
					ObjectUtil.SetActive(_btnQuest, false);
					ObjectUtil.SetActive(_btnSummon, (global::GameState.GetPackCount("wave") > 1));
					break;
				case Ui_Navi.NaviMode.building:
					ObjectUtil.SetActive(_paper, false);
					ObjectUtil.SetActive(_bg.gameObject, false);
					ObjectUtil.SetActive(_subBg.gameObject, false);
					ObjectUtil.SetActive(_btnExplor, false);
					// The quest button appears in building mode only inside a dungeon or when a
					// stay position is set.
					ObjectUtil.SetActive(_btnQuest, (global::GameState.CurrentDungeonData != null || UnityExtensions.HasText(global::GameState.StayWorldPos)));
					_subBg.texture = UnityExtensions.GetTexture(param, "Unnamed", false);
					ObjectUtil.SetActive(_btnSummon, true);
					break;
			}
			// Runs after every mode change so the rest of the bar reflects _currentMode.
			refresh();
		}
		public void ui_btnBd(GameObject obj) {
			// The clicked object's name is used as the world-position key. DispatchByTag is called
			// before the tag is read.
			Save_WorldPos bdData = global::GameState.GetWorldPos(obj.name);
			bdData.DispatchByTag(global::GameState.DaysPast, null);
			string tag = bdData._tag;
			// Only the "tavern" tag leads to recruiting; every other tag opens trade.
			if (tag == "tavern") {
				ui_btnRecruit(bdData, obj);
			}
			else {
				ui_btnTrade(bdData, obj);
			}
		}
		public void pointClick2(GameObject obj) {
			Save_WorldPos bdData = global::GameState.GetWorldPos(obj.name);
			bdData.DispatchByTag(global::GameState.DaysPast, null);
			string tag = bdData._tag;
			// This overload differs from ui_btnBd only in the tag it compares against.
			if (tag == "") {
				ui_btnRecruit(bdData, obj);
			}
			else {
				ui_btnTrade(bdData, obj);
			}
		}
		public void OnDestroy2() {
			CardDraw.ShowSystemMenuOnce();
		}
	}
}
