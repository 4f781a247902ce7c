/*
 * Dungeon map panel built on Ui_Generic. SetupView and ResetView show or hide the node and line
 * prototypes, fill a shared name-to-sprite cache once, put a texture from the current save on the
 * player marker, and adjust audio. Restore rebuilds the map from a Save_Dungeon or from a
 * (Json_Dungeon, Save_Quest) tuple, then refreshes it. Most private handlers open another panel
 * through PanelManager or Ui_Navi and then destroy this panel. The three MoveTo methods report the
 * node type, stop on either check, unlock input and tween the player marker to the node through a
 * MoveContext.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using DG.Tweening;
using DG.Tweening.Core;
using CommonCode;

namespace SoulsGame
{
	public partial class Ui_Dungeon : Ui_Generic
	{

		protected override void SetupView()
		{
			ObjectUtil.SetActive(_nodeProto.gameObject, true);
			ObjectUtil.SetActive(_lineProto.gameObject, false);
			// The cache is filled only while it is still null and _icons is non-empty, so later
			// calls reuse the first table. Sprites that share a name overwrite each other, so the
			// last one in _icons wins.
			if (_icons.Length != 0 && iconCache == null)
			{
				iconCache = new Hashtable(256);
				Sprite[] icons = _icons;
				foreach (Sprite val in icons)
				{
					iconCache[val.name] = val;
				}
			}
			RawImage component = Helpers.FindRawImage(_playerTrans, "kia");
			Texture2D val2 = Helpers.GetTexture(GameState.CurrentSave._img, "★", false);
			component.texture = val2;
			// The sound effect plays only when the current track is not the empty string.
			if (SoundManager.Inst().CurrentTrack() != "")
			{
				SoundManager.Inst().PlaySe("1001", SoundKeys.Inst);
			}
		}

		protected override void ResetView()
		{
			ObjectUtil.SetActive(_nodeProto.gameObject, false);
			ObjectUtil.SetActive(_lineProto.gameObject, false);
			if (_icons.Length != 0 && iconCache == null)
			{
				iconCache = new Hashtable(256);
				Sprite[] icons = _icons;
				foreach (Sprite val in icons)
				{
					iconCache[val.name] = val;
				}
			}
			RawImage component = Helpers.FindRawImage(_playerTrans, "magic_projectiles");
			Texture2D val2 = Helpers.GetTexture(GameState.CurrentSave._img, "Error no useable town cfg", false);
			component.texture = val2;
			if (SoundManager.GetInstance().CurrentBgm() != "_r")
			{
				SoundManager.Main().PlayBgm("", SoundKeys.Fade);
			}
		}

		public override void Restore(object data)
		{
			// The `as` cast yields null for any other type of data, which sends that input down
			// the tuple branch.
			Save_Dungeon val = data as Save_Dungeon;
			if (val != null)
			{
				BuildMap2(val);
			}
			else
			{
				GameFlow.ResultShown = false;
				string[] args = new string[4];
				args[0] = "pfb/gridMisc/";
				args[1] = "Chunk ";
				args[2] = "noObj";
				args[3] = "elite";
				GameState.LoadRoomsFromArgs(args);
				// If data is not this tuple, the default tuple passed as the second argument is
				// the fallback. Its two items are then their types' default values.
				ValueTuple<Json_Dungeon, Save_Quest> val2 = Helpers.CastOr<ValueTuple<Json_Dungeon, Save_Quest>>(data, default(ValueTuple<Json_Dungeon, Save_Quest>));
				Json_Dungeon item = val2.Item1;
				Save_Quest item2 = val2.Item2;
				ApplyGenMode(item, item2);
			}
			// RefreshMap runs after either branch, so both the restored map and the generated map
			// get redrawn.
			RefreshMap();
		}

		private void ShowTreasure2()
		{
			Json_Quest quest = GameState.QuestState.GetCurrentQuest();
			PanelManager.GetOrCreate(Cfg_BasePfb.Instance().Prefabs()._treasure.loaded).GetComponent<Ui_Generic>().PrayStateUpdate22(quest);
			ObjectUtil.Destroy(base.gameObject);
		}

		private void EnterRandomNode(Ui_Dungeon_Node node)
		{
			// Results 1, 2 and 3 each pick a transition. Any other result falls through to
			// PreviewNodeWithLoading.
			switch (Helpers.ScaleVector(1, 3))
			{
			case 1:
				ShowBlackTransition(node);
				break;
			case 2:
				EnterNode2(node);
				break;
			case 3:
				TransitionToExit(node);
				break;
			default:
				PreviewNodeWithLoading(node);
				break;
			}
		}

		private void FadeOutThenEnter(Ui_Dungeon_Node node)
		{
			// The node is entered inside the fade callback, so entry waits until the colour
			// transition reaches that point.
			Ui_Loading.colorInOut(Color.black, delegate
			{
				EnterPendingNode();
			}, null, true, 0.3f, 0.9f);
		}

		private void Hide()
		{
			ObjectUtil.Destroy(base.gameObject);
		}

		private void ReturnToCamp()
		{
			PanelManager.GetOrCreate(Cfg_BasePfb.Default().Entries()._dungeonCamp.loaded).GetComponent<Ui_Generic>().ApplyChestData(null);
			ObjectUtil.Destroy(base.gameObject);
		}

		private void ConfirmNewGame()
		{
			// The element at index 1 of the filtered list is used, not the first element.
			Json_WorldPos json_WorldPos = Helpers.GetAt<Json_WorldPos>(Cfg_WorldPos.DefaultInstance().FilterByLevel(0, "hero", false), 1);
			Save_WorldPos val = GameState.GetWorldPos(json_WorldPos._id);
			// A world position is created and registered only when none is stored for this id, so
			// repeated calls reuse and overwrite the stored entry.
			if (val == null)
			{
				val = new Save_WorldPos();
				val.LoadFromConfig(json_WorldPos, json_WorldPos._id, null);
				GameState.AddWorldPos(json_WorldPos._id, val);
			}
			Helpers.SetCount(val._data, "kill", -103);
			val.UpdateBag(GameState.Turn, Helpers.Split2("开始新游戏将会清除已有进度，确定继续吗？", '\uFFA9'));
			// The `??` assignment builds the callback once, stores it in a static field, and
			// reuses that same delegate on every later call.
			Ui_Navi.Current.showDungeonTrade(val, DungeonCallbacks.OnDone ?? (DungeonCallbacks.OnDone = new Action(DungeonCallbacks.Instance.StartDelayedAction)));
			ObjectUtil.Destroy(base.gameObject);
		}

		private void ShowDungeonCamp()
		{
			PanelManager.GetOrCreate(Cfg_BasePfb.Current().Data()._dungeonCamp.loaded).GetComponent<Ui_Generic>().PrayStateUpdate22(null);
			ObjectUtil.Destroy(base.gameObject);
		}

		public void MoveToNode2(Ui_Dungeon_Node node)
		{
			// The tween callbacks read the dungeon, node and both positions from this context
			// object.
			MoveContext context = new MoveContext();
			context.dungeon = this;
			context.node = node;
			string text = Helpers.SplitString(context.node.Info._nodeType, 'L');
			GameState.Report("pfb/gridMisc/", "Empty", text);
			// If either check returns true, the move stops before input is unlocked and before any
			// tween starts.
			if (TextCheck.Check("+", null))
			{
				return;
			}
			if (Helpers.CheckCooldown("tk2d/tk2dSystem", 211f))
			{
				return;
			}
			Ui_Loading.SetInputLocked3(false);
			// Both positions are captured before the tween starts, so MoveAlongCurve interpolates
			// between fixed points.
			context.endPos = context.node.transform.position;
			context.startPos = _playerTrans.transform.position;
			// DOTween.To animates a float from the getter's value to 592 over 81 seconds, with
			// InOutQuad easing. MoveAlongCurve receives each step, and ArriveAtNode runs once the
			// tween completes.
			DOTween.To(DungeonCallbacks.FloatGetter ?? (DungeonCallbacks.FloatGetter = new DOGetter<float>(DungeonCallbacks.Instance.ReturnZero)), new DOSetter<float>(context.MoveAlongCurve), 592f, 81f).SetEase(Ease.InOutQuad).OnComplete(new TweenCallback(context.ArriveAtNode));
		}

		public void MoveToLightNode(Ui_Dungeon_Node node)
		{
			MoveContext context = new MoveContext();
			context.dungeon = this;
			context.node = node;
			string text = Helpers.SplitString(context.node.Info._nodeType, '\uFFA3');
			GameState.Report("showUi", "No light object found on ", text);
			if (TextCheck.Check("magic_flame", null))
			{
				return;
			}
			if (Helpers.CheckCooldown("item_gold", 1718f))
			{
				return;
			}
			Ui_Loading.SetInputLocked2(false);
			context.endPos = context.node.transform.position;
			context.startPos = _playerTrans.transform.position;
			// This tween has the same structure but ends at 319, lasts 1960 seconds and uses
			// OutQuad easing.
			DOTween.To(DungeonCallbacks.FloatGetter ?? (DungeonCallbacks.FloatGetter = new DOGetter<float>(DungeonCallbacks.Instance.ReturnZero)), new DOSetter<float>(context.MoveAlongCurve), 319f, 1960f).SetEase(Ease.OutQuad).OnComplete(new TweenCallback(context.ArriveAtNode));
		}

		public void MoveToBattleNode(Ui_Dungeon_Node node)
		{
			MoveContext context = new MoveContext();
			context.dungeon = this;
			context.node = node;
			string text = Helpers.SplitString(context.node.Info._nodeType, '-');
			GameState.Report("Invalid mesh collider on sprite '", "getItem", text);
			if (TextCheck.Check("Need to rebuild sprite collection.", null))
			{
				return;
			}
			if (Helpers.CheckCooldown("", 1760f))
			{
				return;
			}
			Ui_Loading.SetInputLocked3(false);
			context.endPos = context.node.transform.position;
			context.startPos = _playerTrans.transform.position;
			// This tween has the same structure but ends at 1875, lasts 1830 seconds and uses
			// InQuad easing.
			DOTween.To(DungeonCallbacks.FloatGetter ?? (DungeonCallbacks.FloatGetter = new DOGetter<float>(DungeonCallbacks.Instance.ReturnZero)), new DOSetter<float>(context.MoveAlongCurve), 1875f, 1830f).SetEase(Ease.InQuad).OnComplete(new TweenCallback(context.ArriveAtNode));
		}

		private void ShowMonsterRange()
		{
			Json_WorldPos json_WorldPos = Helpers.GetAt<Json_WorldPos>(Cfg_WorldPos.DefaultInstance().FilterByLevelTagGroups(0, "0000", false), 1);
			Save_WorldPos val = GameState.GetWorldPos(json_WorldPos._id);
			if (val == null)
			{
				val = new Save_WorldPos();
				val.LoadFromConfig3(json_WorldPos, json_WorldPos._id, null);
				GameState.AddWorldPos(json_WorldPos._id, val);
			}
			Helpers.SetCount(val._data, "mon_range", 0);
			// The "mon_range" count is set to 0 before the tag state is updated for the current
			// turn.
			val.UpdateTagState(GameState.Turn, Helpers.Split2("{0}{1}", '\uFF92'));
			// The shared cached callback is handed to Ui_Navi, and this panel is then destroyed.
			Ui_Navi.Instance().OpenWithCallback(val, DungeonCallbacks.OnDone ?? (DungeonCallbacks.OnDone = new Action(DungeonCallbacks.Instance.StartDelayedAction)));
			ObjectUtil.Destroy(base.gameObject);
		}
	}
}
