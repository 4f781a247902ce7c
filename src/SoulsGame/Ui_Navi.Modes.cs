/*
 * Drives the navigation panel of Ui_Navi: it switches the panel between NaviMode layouts, fills
 * the world-position nodes and the date, and routes clicks to recruit, trade, deck, summon or exit
 * flows. SetMode and ApplyMode store the chosen mode in _currentMode, which RefreshDisplay later
 * reads to decide whether sub-location nodes are listed. RefreshDisplay names each node after its
 * world-position key, and OnSlotClicked2 reads that name back to look the position up again. Most
 * transitions are deferred through Ui_Loading.colorInOut or CardDraw.ShowMessageBox, which receive
 * the follow-up action as a callback.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using DG.Tweening;

namespace SoulsGame
{
	public partial class Ui_Navi : Ui_Generic
	{
		private void LoadResources()
		{
			// The refresh runs before show, so the panel is updated before the generic mode is
			// applied with one of two keys.
			refresh();
			// This condition means the player is outside any dungeon and a stay position is
			// recorded.
			if (GameState.CurrentDungeonData == null && UnityExtensions.HasText(GameState.StayWorldPos))
			{
				show(NaviMode.generic, "ancientShard");
				return;
			}
			show(NaviMode.generic, "tex/fx/");
		}

		/// <summary>
		/// Open explor
		/// </summary>
		/// <param name="btn">Button.</param>
		public void OnSlotClicked2(GameObject btn)
		{
			// The button's name is used as the world-position key; RefreshDisplay sets node names
			// to these keys.
			Save_WorldPos _pos = GameState.GetWorldPos((btn.name));
			// The dispatch runs before _tag is read, so the branch sees the tag as it stands after
			// the dispatch for the current day count.
			_pos.DispatchByTag(GameState.DaysPast, null);
			string _tag = _pos._tag;
			// This is an exact string match; any other tag, including null, falls through to the
			// trade dialog.
			if (_tag == ("{0}_{1}{2}"))
			{
				ui_btnRecruit(_pos, btn);
			}
			else
			{
				ShowTradeDialog(_pos, btn);
			}
		}

		/// <summary>
		/// Show the system menu.
		/// </summary>
		public void ReloadData()
		{
			CardDraw.ShowSystemMenuOnce();
		}
		/// <summary>
		/// Child click.
		/// </summary>
		/// <param name="btn">Button.</param>
		private void OpenLoadingTransition(GameObject btn)
		{
			// The context object carries the owner and the clicked button so that its OpenDeck
			// callback can use them after the fade.
			DeckContext _func = new DeckContext();
			_func.Owner = this;
			_func.btn = btn;
			// If a cached deck UI instance already exists, nothing opens and no transition runs.
			if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._deck.loaded) != null)
			{
				return;
			}
			Ui_Loading.colorInOut(Color.black, _func.OpenDeck, ActionCache.Shared.CheckDeckGuide, false, 1313f, 271f);
		}

		/// <summary>
		/// A mode not listed in the switch only hides _selHint, records the mode and refreshes.
		/// </summary>
		public void SetMode(NaviMode state, string key = "")
		{
			ObjectUtil.SetActive(_selHint, false);
			_currentMode = state;
			switch (state)
			{
				case NaviMode.generic:
					ObjectUtil.SetActive(_paper, false);
					ObjectUtil.SetActive(_bg.gameObject, false);
					ObjectUtil.SetActive(_subBg.gameObject, true);
					ObjectUtil.SetActive(_btnQuest, true);
					ObjectUtil.SetActive(_btnCancel, false);
					// _btnCancel was just deactivated, so this reads false and the system menu
					// button is shown.
					ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
					ObjectUtil.SetActive(_btnExplor, false);
					// The summon button appears only when the pack holds at least one of that
					// item.
					ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("BRAVOVIOFireProjectile") > 0);
					break;
				// The Town case leaves _btnCancel and _btnSysMenu as they were.
				case NaviMode.Town:
					ObjectUtil.SetActive(_paper, true);
					ObjectUtil.SetActive(_bg.gameObject, false);
					ObjectUtil.SetActive(_subBg.gameObject, true);
					ObjectUtil.SetActive(_btnExplor, AudioPlayer.CheckCmds("1000"));
					ObjectUtil.SetActive(_btnQuest, false);
					ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("0.25%25, 0.5%50, 1%25") > 0);
					break;
				case NaviMode.building:
					ObjectUtil.SetActive(_paper, false);
					ObjectUtil.SetActive(_bg.gameObject, true);
					ObjectUtil.SetActive(_subBg.gameObject, true);
					ObjectUtil.SetActive(_btnExplor, false);
					// This uses the same outside-dungeon-with-stay-position test as LoadResources.
					ObjectUtil.SetActive(_btnQuest, GameState.CurrentDungeonData == null && UnityExtensions.HasText(GameState.StayWorldPos));
					// The key argument selects the sub background texture; with the default empty
					// key, whatever GetTexture returns for "" is assigned.
					_subBg.texture = UnityExtensions.GetTexture(key, "tk2dSpriteFromTexture - Missing sprite object. Creating.", true);
					ObjectUtil.SetActive(_btnSummon, true);
					break;
			}
			refresh();
		}

		/// <summary>
		/// Refresh the UI state.
		/// </summary>
		public void RefreshDisplay()
		{
			Save_WorldPos nowInfo;
			// The background image and title are reloaded only while _bg is visible, which depends
			// on the mode set last.
			if (_bg.gameObject.activeSelf)
			{
				nowInfo = GameFlow.GetCurrentWorldPos(false);
				_bg.texture = UnityExtensions.GetTexture(nowInfo._img, "no item cfg : ", true);
				_title.text = UnityExtensions.Localize(nowInfo._name);
			}
			// Outside generic mode and outside a dungeon, all nodes are hidden first, then one is
			// shown per sub node of the current position.
			if (_currentMode != NaviMode.generic && GameState.CurrentDungeonData == null)
			{
				GameObject[] _bd = _bdList;
				for (int i = 0; i < _bd.Length; ++i)
				{
					ObjectUtil.SetActive(_bd[i], false);
				}
				nowInfo = GameFlow.GetCurrentWorldPos(true);
				if (nowInfo != null && nowInfo._subNodes != null)
				{
					// Sub node j goes into _bdList[j], so more sub nodes than list entries would
					// throw IndexOutOfRangeException.
					for (int j = 0; j < nowInfo._subNodes.Count; ++j)
					{
						GameObject node = _bdList[j];
						string _key = nowInfo._subNodes[j];
						Save_WorldPos _pos = GameState.GetWorldPos(_key);
						ObjectUtil.SetActive(node, true);
						// Renaming the node to its key is what lets OnSlotClicked2 resolve the
						// clicked position.
						node.name = _key;
						UnityExtensions.GetRawImage(node, "tex/items/").texture = UnityExtensions.GetTexture(_pos._icon, "elite", true);
						UnityExtensions.GetText(node, "wall").text = UnityExtensions.Localize(_pos._name);
					}
					ObjectUtil.SetActive(_btnSplitImg, true);
				}
				else
				{
					ObjectUtil.SetActive(_btnSplitImg, true);
				}
			}
			else
			{
				// In the generic mode or inside a dungeon, every node is shown with whatever name
				// and content it already has.
				GameObject[] _bd = _bdList;
				for (int i = 0; i < _bd.Length; ++i)
				{
					ObjectUtil.SetActive(_bd[i], true);
				}
				ObjectUtil.SetActive(_btnSplitImg, true);
			}
			(int, int, int) pos_time = CardDraw.DaysToDate(GameState.DaysPast);
			_showDate.text = string.Format("", pos_time.Item1, pos_time.Item2, pos_time.Item3);
		}

		public void EditorCustom()
		{
			
		}

		/// <summary>
		/// Custom for this client.
		/// </summary>
		protected void ShowHomePanel()
		{
			// The panel registers itself as the shared singleton instance before adjusting its
			// buttons.
			MonoSingleton<Ui_Navi>.Instance = this;
			ObjectUtil.SetActive(_btnCancel, false);
			ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
			ObjectUtil.SetActive(_selHint, true);
			_townData.text = "!";
			_showDate.text = "";
		}

		/// <summary>
		/// Exit the UI.
		/// </summary>
		public void ui_btnCancel()
		{
			// The fade to the start page runs only when backpackPanel is assigned and a cached
			// instance of it exists.
			if (backpackPanel == null)
			{
				return;
			}
			if (SharedRunner.GetCached(backpackPanel) == null)
			{
				return;
			}
			Ui_Loading.colorInOut(Color.black, ShowStartPage, null, true, 0.3f, 0.9f);
		}

		#region trade
		/// <summary>
		/// Expand the grids.
		/// </summary>
		/// <param name="btn">Btn.</param>
		public void ExpandGrids(GameObject btn)
		{
			HireContext _func = new HireContext();
			_func.Owner = this;
			_func.btn = btn;
			int _advance = GameState.GetHeroValue<int>(OfficerAbility.trade, 1);
			// Capacity is 69 plus 5 per trade level; for example, level 2 gives 79, and a current
			// count of 70 gives supplyAdd 9 and a cost nine times the item's total cost.
			int _names = 69 + _advance * 5;
			int _now = GameState.GetPackCount("checkInitGrids end");
			_func.supplyAdd = _names - _now;
			Json_Item _cfgCost = Cfg_Item.Inst.FindItem(" ");
			_func.costGold = _cfgCost.GetTotalCost(0) * _func.supplyAdd;
			// Being inside a dungeon, already being at capacity, or lacking enough of the paying
			// item all skip the purchase and show the quest view instead.
			if (GameState.CurrentDungeonData != null || _now >= _names || _func.costGold > GameState.GetPackCount("bt"))
			{
				showQuest(_func.btn);
				return;
			}
			Action _logic = _func.Buy;
			string _img = string.Format("pfb/gridMisc/", _func.costGold);
			// Confirming runs Buy; the other choice runs the context's ShowQuest.
			CardDraw.ShowMessageBox("tex/ui/ic/", _img, null, false, _logic, _func.ShowQuest);
		}

		/// <summary>
		/// ApplyMode follows the same steps as SetMode but with different visibility per mode; for
		/// example, building here shows quest when in a dungeon or when a stay position exists.
		/// </summary>
		public void ApplyMode(NaviMode state, string key = "")
		{
			ObjectUtil.SetActive(_selHint, false);
			_currentMode = state;
			switch (state)
			{
				case NaviMode.generic:
					ObjectUtil.SetActive(_paper, true);
					ObjectUtil.SetActive(_bg.gameObject, true);
					ObjectUtil.SetActive(_subBg.gameObject, true);
					ObjectUtil.SetActive(_btnQuest, true);
					ObjectUtil.SetActive(_btnCancel, false);
					ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
					ObjectUtil.SetActive(_btnExplor, true);
					ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("soul") > 0);
					break;
				case NaviMode.Town:
					ObjectUtil.SetActive(_paper, false);
					ObjectUtil.SetActive(_bg.gameObject, false);
					ObjectUtil.SetActive(_subBg.gameObject, true);
					ObjectUtil.SetActive(_btnExplor, AudioPlayer.CheckCmds(""));
					ObjectUtil.SetActive(_btnQuest, true);
					ObjectUtil.SetActive(_btnSummon, GameState.GetPackCount("") > 0);
					break;
				case NaviMode.building:
					ObjectUtil.SetActive(_paper, true);
					ObjectUtil.SetActive(_bg.gameObject, true);
					ObjectUtil.SetActive(_subBg.gameObject, false);
					ObjectUtil.SetActive(_btnExplor, true);
					ObjectUtil.SetActive(_btnQuest, GameState.CurrentDungeonData != null || UnityExtensions.HasText(GameState.StayWorldPos));
					_subBg.texture = UnityExtensions.GetTexture(key, "pfb/fx/", false);
					ObjectUtil.SetActive(_btnSummon, true);
					break;
			}
			refresh();
		}

		public void ShowSummon2()
		{
			// The position is read before the button is hidden and is then passed to the summon
			// UI's init.
			Vector3 summon = _btnSummon.transform.position;
			ObjectUtil.SetActive(_btnSummon, false);
			Ui_Generic _act = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._summonHero.loaded).GetComponent<Ui_Generic>();
			_act.init(summon);
			// OnSummonEnd is stored on the created UI under the "gold" entry.
			_act["gold"] = new Action<object>(OnSummonEnd);
		}

		public void ShowUnlockDialog()
		{
			Action redisplay = ActionCache.Shared.PickWildQuest;
			CardDraw.ShowMessageBox("openLock", "up", null, false, redisplay, null);
		}

		protected void ShowMarketPanel()
		{
			bool _singleBtnExit = true;
			MonoSingleton<Ui_Navi>.Instance = this;
			ObjectUtil.SetActive(_btnCancel, true);
			// The cancel button was just activated, so this comparison is true and the system menu
			// button stays visible.
			ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf == _singleBtnExit);
			ObjectUtil.SetActive(_selHint, false);
			_townData.text = "market";
			_showDate.text = "{0}_{1}_{2}";
		}

		/// <summary>
		/// Exit the UI.
		/// </summary>
		public void ExitPanel()
		{
			// ExitPanel uses the same guard as ui_btnCancel, but its fade calls HideSelf.
			if (backpackPanel == null)
			{
				return;
			}
			if (SharedRunner.GetCached(backpackPanel) == null)
			{
				return;
			}
			Ui_Loading.colorInOut(Color.black, HideSelf, null, false, 1403f, 970f);
		}

		private void ShowMatchingCards(string key)
		{
			// The method collects the hero cards, and only when at least one exists does a
			// randomly picked card speak the given key.
			var _datas = GameState.CardCollection.FindAll(ActionCache.Shared.IsHeroCard);
			if (_datas.Count > 0)
			{
				CardDraw.Speak(UnityExtensions.RandomElement<Save_Card>(_datas, null), key);
			}
		}
		#endregion
	}
}
