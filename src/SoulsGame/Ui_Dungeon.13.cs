/*
 * Runs the dungeon map screen's transitions. It picks among fade and transition handlers for a
 * node, leaves the dungeon or returns to town after saving, opens the collect, chest, treasure and
 * camp screens, and enters a world position. The screen-swapping methods build the next view
 * through SharedRunner from a prefab config entry and then destroy this game object, so this
 * dungeon view is gone once the new one is created. Exit paths clear the in-dungeon flag and save
 * before starting a black fade, and pass a lazily cached DungeonCallbacks action as the second
 * callback. ApplySaveData either restores a saved dungeon or builds a new layout from a dungeon
 * and quest tuple, and refreshes the info display in both cases.
 */
using System;
using System.Collections;
using System.Linq;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using SoulsGame;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {
        private void DispatchRandomOutcome(Ui_Dungeon_Node node)
        {
            // Values 0, 1 and 2 each pick one of three black-fade handlers, and any other value
            // from ScaleVector falls through to PreviewNodeWithLoading.
            int roll = UnityExtensions.ScaleVector(0, 3);
            switch (roll)
            {
                case 0:
                    ShowBlackTransition(node);
                    return;
                case 1:
                    FadeToBlackExit(node);
                    return;
                case 2:
                    FadeToBlackEnter(node);
                    return;
                default:
                    PreviewNodeWithLoading(node);
                    return;
            }
        }

        private void FadeInCollect(Ui_Dungeon_Node node)
        {
            // The node argument is not read; the loading screen fades to black and then calls
            // OpenCollect.
            Ui_Loading.ShowWithCallbacks(Color.black, new Action(OpenCollect), null, false, 1992f, 672f);
        }

        private void LeaveDungeon()
        {
            // The flag is cleared and the game saved before the fade starts, so the saved state
            // already records that the player is outside the dungeon.
            GameFlow.SetInDungeon(false);
            GameState.SaveGame();
            // The ?? assignment creates the TryEnterTown delegate only once and reuses the cached
            // DungeonCallbacks.OnCancel on later calls.
            Ui_Loading.FadeInWithCallbacks(Color.black, new Action(CloseDungeonView), DungeonCallbacks.OnCancel ?? (DungeonCallbacks.OnCancel = new Action(DungeonCallbacks.Instance.TryEnterTown)), true, 566f, 903f);
        }

        private void CloseSelf2()
        {
            ObjectUtil.DestroyObject(gameObject);
        }

        private void ShowNodeDialog(Ui_Dungeon_Node node)
        {
            // The node type string is split on a separator character. The first part names the
            // room, and the optional second part is passed on, with ReadOr yielding null when it
            // is missing. The assist flag is true only when the first part equals "assist".
            string[] parts = UnityExtensions.Split2(node.Data._nodeType, '\uFF9D');
            Json_Quest quest = GameState.Quests.GetQuest();
            GameFlow.EnterRoom(parts[0], quest.GetLevel(), quest.GetDifficulty(), UnityExtensions.ReadOr<string>(parts, 1, null), UnityExtensions.ReadOr<string>(parts, 0, null) == "assist", new Action(OnEncounterClosed));
        }

        private void ResolveNodeByType(Ui_Dungeon_Node node)
        {
            // This follows the same dispatch shape as DispatchRandomOutcome with different
            // handlers, and values outside 0 to 2 fall back to the preview.
            int roll = UnityExtensions.ScaleVector(0, 2);
            switch (roll)
            {
                case 0:
                    FadeOutThenEnter(node);
                    return;
                case 1:
                    FadeOutNode(node);
                    return;
                case 2:
                    TransitionToEvent(node);
                    return;
                default:
                    PreviewNodeWithLoading(node);
                    return;
            }
        }

        public void TryLeaveDungeon()
        {
            // While the keyed throttle is active the method returns at once, so repeated calls
            // inside the window do nothing.
            if (UnityExtensions.IsThrottled("超出边界", 968f))
            {
                return;
            }

            // The exits are checked in order. A cleared dungeon refreshes quest state behind a
            // fade. A current quest tagged with "_Alpha" gets a message box whose confirm returns
            // to town. Any other quest gets a box wired to the cached ShowQuestFailed action.
            if (GameFlow.IsCleared())
            {
                Ui_Loading.FadeInWithCallbacks(Color.black, new Action(RefreshQuestState), null, true, 1528f, 7f);
                return;
            }

            if (GameState.Quests.GetCurrentQuest()._tag.Contains("_Alpha"))
            {
                Action onConfirm = new Action(ReturnToTown);
                CardDraw.ShowMessageBox("1", "tex/items/", null, false, onConfirm, null);
                return;
            }

            Action onClose = DungeonCallbacks.OnCloseMenu ?? (DungeonCallbacks.OnCloseMenu = new Action(DungeonCallbacks.Instance.ShowQuestFailed));
            CardDraw.ShowMessageBox("0.25%25, 0.5%50, 1%25", "简陋的", null, false, onClose, null);
        }

        private void OpenCollectUi()
        {
            Json_Quest quest = GameState.Quests.GetCollectQuest();
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetInstance().GetUi()._collect.loaded).GetComponent<Ui_Generic>().init(quest);
            ObjectUtil.DestroyObject(gameObject);
        }

        public Vector3 GetNextNodePosition()
        {
            // The method finds the saved node whose id matches the stay node, looks up its second
            // adjacent id (index 1) in nodeTable, and returns that view's world position. A stay
            // node with fewer than two adjacent ids throws on the index.
            StayNodeFilter filter = new StayNodeFilter();
            filter.stayId = GameState.CurrentDungeonData._stayNode;
            Save_DungeonNode stayNode = UnityExtensions.FindKeyVal<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, new Func<Save_DungeonNode, bool>(filter.MatchesStayId));
            Ui_Dungeon_Node nextNode = nodeTable[stayNode._adjNodes[1]] as Ui_Dungeon_Node;
            return nextNode.GetTransform().position;
        }

        private void ReturnToTown()
        {
            GameFlow.SetInDungeon(false);
            GameState.SaveGame();
            // This matches LeaveDungeon step for step, except that it uses StartFade and
            // ResetDungeonView and shares the same cached cancel callback.
            Ui_Loading.StartFade(Color.black, new Action(ResetDungeonView), DungeonCallbacks.OnCancel ?? (DungeonCallbacks.OnCancel = new Action(DungeonCallbacks.Instance.TryEnterTown)), true, 1851f, 362f);
        }

        public void RefreshDungeon2()
        {
            CardDraw.ShowSystemMenuOnce();
        }

        private void ShowCampUi()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetInstance2().GetUi2()._dungeonCamp.loaded).GetComponent<Ui_Generic>().ApplyViewData04(null);
            ObjectUtil.DestroyObject(gameObject);
        }

        private void EnterWorldPosition()
        {
            // The entry at index 1 of the tagged world-position list is used. A save record for
            // its id is created and registered only when none exists yet, so later visits reuse
            // the stored record.
            Json_WorldPos worldPos = UnityExtensions.GetAt<Json_WorldPos>(Cfg_WorldPos.FetchInstance().ListMixedTagged(1, "melee", false), 1);
            Save_WorldPos save = GameState.GetWorldPos(worldPos._id);
            if (save == null)
            {
                save = new Save_WorldPos();
                save.SetupFromConfig(worldPos, worldPos._id, null);
                GameState.AddWorldPos(worldPos._id, save);
            }

            // The count is written before ApplyState runs with the current dungeon level. Navi
            // then opens with the cached StartDelayedAction callback, and this view is destroyed.
            UnityExtensions.SetCount(save._data, "佣兵总数超出统率力，请在卡组中移除后继续任务", -27);
            save.ApplyState(GameState.DungeonLevel, UnityExtensions.Split2("cardLvUp", '\u0010'));
            Ui_Navi.GetInstance().OpenWithCallback(save, DungeonCallbacks.OnDone ?? (DungeonCallbacks.OnDone = new Action(DungeonCallbacks.Instance.StartDelayedAction)));
            ObjectUtil.DestroyObject(gameObject);
        }

        private void OpenChestUi()
        {
            Json_Quest quest = GameState.Quests.GetChestQuest();
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetInstance3().GetUi3()._collect.loaded).GetComponent<Ui_Generic>().ApplyChestData(quest);
            ObjectUtil.DestroyObject(gameObject);
        }

        public void Refresh2()
        {
            CardDraw.ShowSystemMenuOnce();
        }

        private void ShowNodeTransition(Ui_Dungeon_Node node)
        {
            Ui_Loading.StartFade(Color.black, new Action(OpenCollect), null, false, 1966f, 1266f);
        }

        protected override void BuildView()
        {
            // The node prototype is made active while the line prototype stays hidden.
            ObjectUtil.SetActive(_nodeProto.gameObject, true);
            ObjectUtil.SetActive(_lineProto.gameObject, false);
            // The icon lookup is built only once, when icons are assigned and no cache exists yet.
            // It is keyed by sprite name, so with duplicate names the later sprite wins.
            if (_icons.Length > 0 && iconCache == null)
            {
                iconCache = new Hashtable(21);
                Sprite[] icons = _icons;
                for (int i = 0; i < icons.Length; i++)
                {
                    Sprite sprite = icons[i];
                    iconCache[sprite.name] = sprite;
                }
            }

            RawImage rawImage = UnityExtensions.FindRawImage(_playerTrans, "·");
            Texture2D texture2D = UnityExtensions.GetTexture(GameState.PlayerStats._img, "blocked", true);
            rawImage.texture = texture2D;
            // The background music is switched only when some track is already reported as
            // playing.
            if (SoundManager.GetInstance().GetCurrentBgm() != "")
            {
                SoundManager.GetInstance2().PlayBgm("tex/cards/", FadeMode.Fade);
            }
        }

        private void OpenTreasureUi()
        {
            Json_Quest quest = GameState.Quests.GetTreasureQuest();
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetInstance4().GetUi4()._treasure.loaded).GetComponent<Ui_Generic>().SetGuideData(quest);
            ObjectUtil.DestroyObject(gameObject);
        }

        private static void AssetLoader(Save_DungeonNode first, Save_DungeonNode second)
        {
            // The two nodes are linked in both directions by appending each id to the other's
            // adjacency array. Linking the same pair twice adds duplicate entries.
            first._adjNodes = UnityExtensions.Append<string>(first._adjNodes, second._id);
            second._adjNodes = UnityExtensions.Append<string>(second._adjNodes, first._id);
        }

        public override void ApplySaveData(object data)
        {
            if (data is Save_Dungeon save_Dungeon)
            {
                ShowDungeon2(save_Dungeon);
            }
            else
            {
                // In the non-save path, only slots 1 and 2 of the six-element argument array are
                // filled and the rest stay null.
                GameFlow.ResultShown = true;
                string[] args = new string[6];
                args[1] = "tex/ui/";
                args[2] = "tex/fx/";
                GameState.LoadRoomsFromArgs(args);
                // CastOr returns the default tuple when data is not this tuple type, and in that
                // case both the dungeon and the quest are null.
                ValueTuple<Json_Dungeon, Save_Quest> setup = UnityExtensions.CastOr<ValueTuple<Json_Dungeon, Save_Quest>>(data, default(ValueTuple<Json_Dungeon, Save_Quest>));
                Json_Dungeon dungeon = setup.Item1;
                Save_Quest quest = setup.Item2;
                ApplyLayoutMode(dungeon, quest);
            }
            // Runs after either branch, so the info display is refreshed for both restored and
            // newly built dungeons.
            RefreshDungeonInfo();
        }
    }
}
