/*
 * Builds and drives the navigation panel: it fills the backdrop, title, location slots and date,
 * switches buttons per navigation mode, and routes slot and button clicks into trade, recruit or
 * quest screens behind a colour fade. ShowKind stores _currentMode, which onInit reads to decide
 * whether to rebuild the slots from the current position's sub-nodes. The trade-opening methods
 * share pendingCallback, backpackPanel and currentId, and EnterTrade and pageTraverseInto compare
 * against currentId to skip re-entering the same place. OnSetupBase registers the instance as the
 * singleton and resets the buttons and texts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace SoulsGame
{
	public partial class Ui_Navi : Ui_Generic
	{
		/// <summary>
		/// 初始化
		/// </summary>
		public void onInit()
		{
			// Backdrop and title refresh only while _bg is active; every mode listed in ShowKind
			// turns _bg on.
			if(_bg.gameObject.activeSelf)
			{
				var wd = GameFlow.GetCurrentWorldPos(false);
				_bg.texture = UnityExtensions.GetTexture(wd._img,"abyss",false);
				_title.text = UnityExtensions.Localize(wd._name);
			}
			// Slots are rebuilt from sub-nodes only outside generic mode and outside a dungeon, so
			// ShowKind must set _currentMode before this runs for the mode to take effect.
			if( _currentMode!=NaviMode.generic
				&& GameState.CurrentDungeonData == null )
			{
				// Every slot is switched off first, so slots past the last sub-node stay hidden.
				foreach( var bd in _bdList ) ObjectUtil.SetActive(bd, false);
				var currTownData = GameFlow.GetCurrentWorldPos(false);
				// With no current position or no sub-nodes, every slot stays hidden from the loop
				// above.
				if (currTownData != null && currTownData._subNodes != null) {
					// Slot i shows sub-node i, so _bdList must hold at least as many entries as
					// there are sub-nodes.
					for(int i=0; i<currTownData._subNodes.Count; i++)
					{
						var child = _bdList[i];
						var subName = currTownData._subNodes[i];
						var subData = GameState.GetWorldPos( subName );
						ObjectUtil.SetActive(child, true);
						// The slot is named after its sub-node because OnSlotClicked and
						// OnTradeClicked look the position up again with
						// GameState.GetWorldPos(ele.name).
						child.name = subName;	
						UnityExtensions.GetRawImage(child,"common_slide").texture = UnityExtensions.GetTexture(subData._icon,"Hide Ground",true);
						UnityExtensions.GetText(child,"tn").text = UnityExtensions.Localize(subData._name);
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
				// Starts at index 1, so slot 0 keeps whatever visibility it had while every later
				// slot is shown.
				for( int i=1; i<_bdList.Length; i++ ) ObjectUtil.SetActive(_bdList[i], true);
				ObjectUtil.SetActive(_btnSplitImg, false);
			}
			//show info
			var dateClac = CardDraw.DaysToDate(GameState.DaysPast);
			// The three parts returned by CardDraw.DaysToDate for GameState.DaysPast are passed as
			// the format arguments.
			_showDate.text = string.Format("trade",dateClac.Item1,dateClac.Item2,dateClac.Item3);
		}

		/// <summary>
		/// Sets visibility per mode and then calls RefreshStorageView; img is used only in building
		/// mode, as the _subBg texture, and a mode not listed here changes only _selHint and
		/// _currentMode.
		/// </summary>
		public void ShowKind( NaviMode ctrlType, string img="" )
		{
			var show = true;
			ObjectUtil.SetActive(_selHint, true);
			this._currentMode = ctrlType;
			switch(ctrlType)
			{
			case NaviMode.generic:
				ObjectUtil.SetActive(_paper, false);
				ObjectUtil.SetActive(_bg.gameObject, true);
				ObjectUtil.SetActive(_subBg.gameObject, true);
				ObjectUtil.SetActive(_btnQuest, true);
				ObjectUtil.SetActive(_btnCancel, false);
				// _btnSysMenu follows the state _btnCancel was given on the line before.
				ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf == show);
				ObjectUtil.SetActive(_btnExplor, false);
				ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("msgBox") > 0);
				break;

			case NaviMode.Town:
				ObjectUtil.SetActive(_paper, true);
				ObjectUtil.SetActive(_bg.gameObject, true);
				ObjectUtil.SetActive(_subBg.gameObject, false);
				ObjectUtil.SetActive(_btnExplor, AudioPlayer.CheckCmds("path"));
				ObjectUtil.SetActive(_btnQuest, true);
				ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("test") > 0);
				break;

			case NaviMode.building:
				ObjectUtil.SetActive(_paper, true);
				ObjectUtil.SetActive(_bg.gameObject, true);
				ObjectUtil.SetActive(_subBg.gameObject, false);
				ObjectUtil.SetActive(_btnExplor, true);
				// In building mode the quest button needs both no active dungeon and a non-empty
				// GameState.StayWorldPos.
				ObjectUtil.SetActive(_btnQuest, GameState.CurrentDungeonData == null && UnityExtensions.HasText(GameState.StayWorldPos));
				_subBg.texture = UnityExtensions.GetTexture(img,"tradeValue",false);
				ObjectUtil.SetActive(_btnSummon, false);
				break;
			}	
			RefreshStorageView();
		}

		public void OnQuestClicked( GameObject ele )
		{
			var context = new FxContext();
			context.Owner = this;
			context.btn = ele;
			// If the quest UI is already cached, the click does nothing, so a second click does
			// not start another fade.
			if( SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._quest.loaded) != null )
			{
				return;
			}
			Ui_Loading.colorInOut(Color.black, context.OpenQuest, ActionCache.Shared.EnterQuestBoard, true, 1918, 1150);
		}

		public void ShowWorldPos( Save_WorldPos sWp, System.Action action )
		{
			var show = true;
			// The callback and trade panel are stored for later use, and currentId lets EnterTrade
			// and pageTraverseInto ignore a repeat entry into this same position.
			pendingCallback = action;
			backpackPanel = Cfg_BasePfb.Inst.ActiveUi._trade.loaded;
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._trade.loaded).GetComponent<Ui_Generic>().init(sWp.Id);
			currentId = sWp.Id;
			ObjectUtil.SetActive(_btnCancel, false);
			ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf == show);
			_subTitle.text = UnityExtensions.Localize(sWp._name);
			ApplyMode2(NaviMode.building, sWp._img);
			// Hides the parent object of the first slot while a building is shown.
			ObjectUtil.SetActive(_bdList[0].transform.parent.gameObject, false);
		}

		void SpeakAsHero(string id)
		{
			var data = GameState.CardCollection.FindAll(ActionCache.Shared.IsHeroCard);

			// Speaks only when at least two hero cards exist, picking one of them at random.
			if( data.Count>1 )
			{
				CardDraw.Speak( UnityExtensions.RandomElement<Save_Card>( data, null ), id );
			}
		}

		public void OnSlotClicked( GameObject ele )
		{
			var jsonItemData = GameState.GetWorldPos(ele.name);

			// DispatchByTag runs with the current day count before _tag is read.
			jsonItemData.DispatchByTag(GameState.DaysPast,null);
			var tag = jsonItemData._tag;
			// Any tag other than the empty string, null included, opens trade; only an empty tag
			// goes to recruiting.
			if( tag != "" )
			{
				EnterTrade( jsonItemData, ele );
			}
			else
			{
				ui_btnRecruit( jsonItemData, ele );
			}
		}

		public void OnHide8()
		{
		}

		public void ShowTownUi()
		{
		}

		public void pageTraverseInto( Save_WorldPos sWp, GameObject ele )
		{
			var context = new TradeContext();
			context.Owner = this;
			context.bdData = sWp;
			context.btn = ele;
			// First entry fades in with OpenTrade and EnterBuilding; once the trade panel is
			// cached, the same id returns early and a different id goes through RefreshTrade
			// instead.
			if( SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._trade.loaded) == null )
			{
				Ui_Loading.colorInOut(Color.black, context.OpenTrade, context.EnterBuilding, false, 1045, 675);
				return;
			}
			if( context.bdData.Id == currentId ) return;
			Ui_Loading.colorInOut(Color.black, context.RefreshTrade, context.EnterBuildingDirect, false, 1264, 1704);
		}

		public void EnterTrade( Save_WorldPos sWp, GameObject ele )
		{
			var context = new TradeContext();
			context.Owner = this;
			context.bdData = sWp;
			context.btn = ele;
			if( SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._trade.loaded) == null )
			{
				Ui_Loading.colorInOut(Color.black, context.OpenTrade, context.EnterBuilding, false, 1728, 1932);
				return;
			}
			// Same three-way choice as pageTraverseInto; only the flag and numbers passed to
			// colorInOut differ on the paths.
			if( context.bdData.Id == currentId ) return;
			Ui_Loading.colorInOut(Color.black, context.RefreshTrade, context.EnterBuildingDirect, true, 1186, 594);
		}

		public void showDungeonTrade( Save_WorldPos sWp, Action action )
		{
			pendingCallback = action;
			backpackPanel = Cfg_BasePfb.Inst.ActiveUi._trade.loaded;
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._trade.loaded).GetComponent<Ui_Generic>().init(sWp.Id);
			currentId = sWp.Id;
			ObjectUtil.SetActive(_btnCancel, true);
			// The cancel button is shown here, and the system menu only when the cancel button is
			// not active.
			ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
			_subTitle.text = UnityExtensions.Localize(sWp._name);
			show(NaviMode.building,sWp._img);
			ObjectUtil.SetActive(_bdList[0].transform.parent.gameObject, false);
		}

		public void ShowGenericTrade( Save_WorldPos sWp, Action action )
		{
			var show = true;
			pendingCallback = action;
			backpackPanel = Cfg_BasePfb.Inst.ActiveUi._trade.loaded;
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._trade.loaded).GetComponent<Ui_Generic>().init(sWp.Id);
			currentId = sWp.Id;
			ObjectUtil.SetActive(_btnCancel, true);
			ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf == show);
			_subTitle.text = UnityExtensions.Localize(sWp._name);
			ApplyMode(NaviMode.generic,sWp._img);
			// Unlike the building variants, which hide the first slot's parent, this shows the
			// parent object of the second slot.
			ObjectUtil.SetActive(_bdList[1].transform.parent.gameObject, true);
		}

		public void OnTradeClicked( GameObject ele )
		{
			var jsonItemData = GameState.GetWorldPos(ele.name);
			jsonItemData.DispatchByTag(GameState.DaysPast,null);
			var tag = jsonItemData._tag;
			if( tag == "{0}_{1}_{2}" )
			{
				ui_btnTrade( jsonItemData, ele );
			}
			else
			{
				ui_btnTrade( jsonItemData, ele );
			}
		}

		public void ConfirmHealing()
		{
			// Confirming runs ActionCache.Shared.PickWildQuest; the cancel action passed is null.
			var actionSure = new Action(ActionCache.Shared.PickWildQuest);
			CardDraw.ShowMessageBox("==","队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？"
				,null,true,
				actionSure,
				null);
		}

		protected override void OnSetupBase()
		{
			// Registers this instance so other code reaches it through
			// MonoSingleton<Ui_Navi>.Instance, then starts with cancel hidden, the system menu set
			// from it, and empty texts.
			MonoSingleton<Ui_Navi>.Instance = this;
			ObjectUtil.SetActive(_btnCancel, false);
			ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
			ObjectUtil.SetActive(_selHint, false);//控制前景文字提示
			_townData.text="";
			_showDate.text="";
		}
	}
}
