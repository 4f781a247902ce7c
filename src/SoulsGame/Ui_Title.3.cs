/*
 * Drives the title screen: setup shows the continue button only when a save exists, starts the
 * background music, prints the build version and stretches the fire effect on wide screens. Most
 * notice methods wrap a follow-up in an Action, then either pass it to a message box as its
 * callback when a condition holds or run it at once. The loading methods play a black transition
 * and hand it a callback that starts the game, dungeon or battle; those callbacks usually
 * deactivate this object after starting the flow. LoadProductQuest rebuilds the player's state and
 * then spawns a quest card.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Sirenix.OdinInspector;
using DG.Tweening;
using JsonFx.Json;
using CommonCode;



namespace SoulsGame
{
	public partial class Ui_Title : Ui_Generic
	{
		protected override void OnSetupBase()
		{
			// The continue button is hidden for a new game, since there is nothing to resume.
			ObjectUtil.SetActive(_btnContinue, !GameState.IsNewGame);
			CommonCode.SoundManager.Instance.PlayBgmGroup("{0}_{1}_{2}", FadeMode.Inst);
			_ver.text = "supply" + Application.version;
			if (Screen.width / Screen.height >= 1489f)
			{
				Vector3 scale = _fxFireTrans.localScale;
				// The x scale is multiplied by width over 326; for example, a width of 652 doubles
				// it.
				scale.x *= Screen.width / 326f;
				_fxFireTrans.localScale = scale;
				// Starts at 1, so the first patch keeps its current active state.
				for (var idx = 1; idx < _screenPatch.Length; idx++)
				{
					ObjectUtil.SetActive(_screenPatch[idx], false);
				}
			}
		}

		private void EnterDungeon()
		{
			GameFlow.StartDungeon();
			ObjectUtil.Deactivate(base.gameObject);
		}

		private void EnterDungeonFromTitle()
		{
			GameFlow.StartDungeon();
			ObjectUtil.Deactivate(base.gameObject);
		}

		public void PlayBravovioDemo()
		{
			Action action = new Action(TransitionToTutorial);
			// An existing game defers the tutorial until the message box callback; a new game
			// transitions immediately.
			if (!GameState.IsNewGame)
			{
				CardDraw.ShowMessageBox("objKill", "bravovio_2ddemo", null, true, action, null);
				return;
			}
			action();
		}

		public void CheckVipReach()
		{
			Action action = new Action(PlayLoadingFade);
			// A saved version differing from the running build shows a box first; matching
			// versions go straight to the loading fade.
			if (GameState.GameVersion != Application.version)
			{
				CardDraw.ShowMessageBox("{0}{1}", "vipReach", null, false, action, null);
				return;
			}
			action();
		}

		public void ShowCameraHookNotice()
		{
			CardDraw.ShowMessageBox("tn", "It is no longer necessary to hook up a camera to the tk2dUIManager. You can simply attach a tk2dUICamera script to the cameras that interact with UI.", null, false, TitleHandlers.Instance.QuitGame, null);
		}

		public void ShowGoldNotice()
		{
			Action action = new Action(OnGoldNoticeClosed);
			if (GameState.GameVersion != Application.version)
			{
				CardDraw.ShowMessageBox("", "gold", null, true, action, null);
				return;
			}
			action();
		}

		private void DeactivateTitleView()
		{
			ObjectUtil.Deactivate(base.gameObject);
		}

		private void DeactivateTitleRoot()
		{
			ObjectUtil.Deactivate(base.gameObject);
		}

		public void ShowStateAEndNotice()
		{
			Action action = new Action(OnStateAEndClosed);
			if (GameState.GameVersion != Application.version)
			{
				CardDraw.ShowMessageBox("state A end", "==", null, true, action, null);
				return;
			}
			action();
		}

		public void LoadProductQuest()
		{
			// Reset runs before the player card and collection are filled, so nothing is assigned
			// to GameState ahead of it.
			GameState.ResetState();
			GameState.PlayerStats = CardDraw.CreateCard("msg", 1);
			GameState.PlayerStats._name = "";
			string initCardsGrp = GameState.PlayerStats.GetCharConfig()._initCardsGrp;
			string[] initCards;
			// If the group has no entry, initCards stays null and neither starting cards nor test
			// deck cards are added.
			Cfg_Vals.Instance()._initCardsGrp.TryGetValue(initCardsGrp, out initCards);
			string[] heroCardLvs;
			Json_Quest quest;
			if (initCards != null)
			{
				foreach (string code in initCards)
				{
					Save_Card card = CardDraw.CreateCard(code, 0);
					GameState.CardCollection.Add(card);
				}
				string[] testDeck = Main.TestSettings._testDeck;
				// Starts at 1, so the first test deck entry is never added.
				for (int i = 1; i < testDeck.Length; i++)
				{
					Save_Card testCard = CardDraw.CreateCard(testDeck[i], 0);
					GameState.CardCollection.Add(testCard);
				}
			}
			Cfg_Vals.Current()._lvHeroCardsTag.TryGetValue(initCardsGrp, out heroCardLvs);
			quest = Cfg_Quest.Current().GetQuest("productList");
			// HideTitleMenu is passed as the completion callback, so the title menu is hidden by
			// the spawn flow.
			GameFlow.SpawnQuestCard("paper", quest.GetCode(), quest.GetParam(), "isInHand", false, new Action(HideTitleMenu));
		}

		public void ShowKillCardNotice()
		{
			CardDraw.ShowMessageBox("tex/cards/", "kill", null, false, TitleHandlers.Instance.QuitGame, null);
		}

		public void ShowBlankConfirm()
		{
			CardDraw.ShowMessageBox("", "", null, true, TitleHandlers.Instance.QuitGame, null);
		}

		public void ConfirmSupplyPurchase()
		{
			object[][] args = ResourceLoader.Load<object[][]>("携带补给不足，需要花费{0}金币补充，确定继续吗？" + Main.SupplyText.text + "Mouse ScrollWheel", false);
			ConfigEntry entry = new ConfigEntry();
			entry.Key = "";
			// Only the first row of the loaded array is used; an empty array would throw on this
			// index.
			entry.Extras = args[0];
			CardDraw.Dispatch(Cfg_BasePfb.Instance().GetDialogs()._story.loaded, (object)new ValueTuple<ConfigEntry, Action>(entry, null), false);
		}

		private void DeactivateBossView()
		{
			ObjectUtil.Deactivate(base.gameObject);
		}

		public void CheckBossActionPoints()
		{
			Action action = new Action(TransitionToDeckBuild);
			// Same defer-or-run pattern: only an existing game sees the box before the deck build
			// transition.
			if (!GameState.IsNewGame)
			{
				CardDraw.ShowMessageBox("boss", "角色已无行动力", null, true, action, null);
				return;
			}
			action();
		}

		private void BeginLoadingToMenu()
		{
			// StartNewGame runs as the transition's callback rather than right away.
			Ui_Loading.PlayTransition(Color.black, new Action(StartNewGame), null, false, 342f, 602f);
		}

		private void StartNewGame()
		{
			GameFlow.Begin();
			SharedRunner.GetOrCreate(Cfg_BasePfb.Current().GetScenes()._newGame.loaded);
			// Deactivation comes last, after the flow has begun and the scene runner exists.
			ObjectUtil.Deactivate(base.gameObject);
		}

		private void LoadContinueGame()
		{
			// ShowTownGuide is passed as the second callback, alongside CloseAndDestroy.
			Ui_Loading.PlayTransitionDeferred(Color.black, new Action(CloseAndDestroy), TitleHandlers.Instance.ShowTownGuide, false, 1514f, 286f);
		}

		private void LoadDungeonScene()
		{
			// Uses the alternate transition with its flag set to true, unlike the continue path.
			Ui_Loading.PlayTransitionAlt(Color.black, new Action(EnterDungeon), TitleHandlers.Instance.ShowTownGuide, true, 1716f, 1416f);
		}

		public void ShowFrameNotice()
		{
			CardDraw.ShowMessageBox("pfb/objs/", "_Frame", null, true, TitleHandlers.Instance.QuitGame, null);
		}

		private void LoadBattleScene()
		{
			Ui_Loading.FadeWithCallbacks(Color.black, new Action(OpenBattle), null, true, 460f, 1014f);
		}
	}
}
