using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// The game's flow: the player's unit, card and current room, the battle state and its pool
    /// (PoolRecycler), entering rooms and dungeons, the turn loop, and the end of a room or quest.
    /// </summary>
    public static class GameFlow
    {
        public enum Enum_PlanAction
        {
            none,
            select,     // the player picks what to do: hints show on hover
        }

        /// <summary>The player's unit in the current room; null outside a room.</summary>
        public static Game_XObj Context;

        /// <summary>The current room; null outside a room.</summary>
        public static Game_Room CameraBounds;

        /// <summary>The card whose details are open (the card screen sets it, the backpack equips
        /// to it); null when none is.</summary>
        public static Save_Card Session;

        /// <summary>The battle's state and its object pool.</summary>
        public static readonly GameFlow_Battle PoolRecycler = new GameFlow_Battle();

        /// <summary>The unit to escort to the exit, when the room has one.</summary>
        public static Game_XObj ExitTarget;

        /// <summary>The card played last in this room.</summary>
        public static Save_Card LastPlayedCard;

        /// <summary>Set when a room's battle runs; cleared by ClearRoom.</summary>
        public static bool IsRunning { get; private set; }

        /// <summary>Set once the application quits: objects being torn down then skip their
        /// clean-up calls.</summary>
        public static bool IsQuitting { get; private set; }

        /// <summary>Set when a quest's result screen has been shown for the current node.</summary>
        public static bool ResultShown;

        /// <summary>Set while the title screen is up (until Close).</summary>
        public static bool isTitle { get; private set; } = true;

        /// <summary>Set when the hand or the hero changed; the battle screen rebuilds its cards
        /// and clears it.</summary>
        public static bool IsDirty;

        static bool _inDungeon;
        static IEnumerator _turnLoop;
        static bool _roomWon;

        static GameFlow()
        {
            Application.quitting += () => IsQuitting = true;
        }

        /// <summary>A room's battle runs with the player's unit in it.</summary>
        public static bool IsInBattle => IsRunning && CameraBounds != null && Context != null;

        /// <summary>A dungeon map is open (a quest has left town).</summary>
        public static bool IsInDungeon() => _inDungeon;

        /// <summary>The current quest is the new-game quest.</summary>
        public static bool IsNewGameQuest =>
            GameState.CurrentQuest != null && GameState.CurrentQuest._id == Cfg_Vals.Inst._newGameQuest;

        /// <summary>The game runs as a web build.</summary>
        public static bool IsH5 => Application.platform == RuntimePlatform.WebGLPlayer;

        /// <summary>A guide is running in the battle.</summary>
        public static bool IsGuiding => PoolRecycler.GuideStage > 0;

        /// <summary>The current quest's goal is reached. Its first word names the goal as the quest
        /// screens read it: "kill [boss|elite|any] [count]" counts this quest's kills, "getItem id
        /// [count]" its pickups, "clear [type|any] [share]" the map nodes it entered (of the
        /// type: all of them; any: that share of the nodes beyond the start); "reach" is met only
        /// by entering the map's end node, which opens the quest clear screen itself
        /// (Ui_Dungeon.EnterNode), so it is never met here; any other goal is read as condition
        /// commands.</summary>
        public static bool IsCleared()
        {
            Save_Quest quest = GameState.CurrentQuest;
            if (quest == null || !UnityExtensions.HasText(quest._check)) return false;
            string[] goal = UnityExtensions.SplitTrimmed(quest._check, ' ');
            int count = UnityExtensions.ReadOr<int>(goal, 2, 1);
            switch (goal[0])
            {
                case "kill": return QuestKills(UnityExtensions.ReadOr<string>(goal, 1, "any")) >= count;
                case "getItem": return GameState.GetQuestCounter("getItem", UnityExtensions.ReadOr<string>(goal, 1, "gold")) >= count;
                case "reach": return false;
                case "clear": return GameState.CurrentDungeonData != null && QuestClears(UnityExtensions.ReadOr<string>(goal, 1, "any"), UnityExtensions.ReadOr<float>(goal, 2, 1f), out int need) >= need;
                default: return AudioPlayer.CheckCmds(quest._check, true);
            }
        }

        /// <summary>This quest's kills of bosses, of elites, or of any other monster (boss and elite
        /// kills have their own goals, so the other total leaves them out).</summary>
        internal static int QuestKills(string kind)
        {
            if (kind == "boss" || kind == "elite") return GameState.GetQuestCounter("kill", kind);
            Dictionary<string, object> kills = GameState.GetQuestCounter("kill");
            int total = 0;
            if (kills != null)
                foreach (KeyValuePair<string, object> kv in kills)
                    if (kv.Key != "boss" && kv.Key != "elite") total += Convert.ToInt32(kv.Value);
            return total;
        }

        /// <summary>This quest's clears of the current map's nodes of a type (any: of every type; a
        /// key of several space-separated types counts for each), and how many its goal needs: all
        /// the nodes of the type, or for any that share of the nodes, one (the start) left out
        /// before the share is applied (11 nodes at 0.5: 5).</summary>
        internal static int QuestClears(string type, float share, out int need)
        {
            Save_Dungeon map = GameState.CurrentDungeonData;
            need = type == "any" ? Mathf.RoundToInt((map._nodes.Length - 1) * share) : 0;
            int done = 0;
            if (type != "any")
                foreach (Save_DungeonNode node in map._nodes)
                    if (UnityExtensions.ContainsAnyToken(node._nodeType, type, ' ')) need++;
            Dictionary<string, object> clears = GameState.GetQuestCounter("clear");
            if (clears != null)
                foreach (KeyValuePair<string, object> kv in clears)
                    if (type == "any" || UnityExtensions.ContainsAnyToken(kv.Key, type, ' ')) done += Convert.ToInt32(kv.Value);
            return done;
        }

        /// <summary>The current room's goal is reached and the room is won.</summary>
        public static bool IsRoomCleared() => PoolRecycler.State == BattleState.End && _roomWon;

        public static bool ijjjjiijjjijjjiiiijjiiijijiiijjjjiiiijijjijjiij => IsInBattle && !PoolRecycler.IsLocked;

        // ------------------------------------------------------------------ game and quest

        /// <summary>Starts a game session: any room left from before is cleared and the save is
        /// loaded.</summary>
        public static void Begin()
        {
            ClearRoom();
            ResultShown = false;
            _inDungeon = false;
            IsQuitting = false;
            if (!GameState.IsLoaded) GameState.LoadGame();
        }

        /// <summary>The title screen is left for the game.</summary>
        public static void Close()
        {
            isTitle = false;
        }

        /// <summary>Going back to the title: the room, the dungeon screen and the battle screen
        /// are closed.</summary>
        public static void hideCommonAndOtherUi()
        {
            ClearRoom();
            _inDungeon = false;
            HideUi(Ui(u => u._dungeon));
            HideUi(Ui(u => u._battle));
            isTitle = true;
        }

        /// <summary>Leaves town for a quest's dungeon: the quest becomes current and the dungeon
        /// screen opens, which generates the map from the dungeon's config.</summary>
        public static void StartDungeon(string dungeonId, Save_Quest quest)
        {
            ClearRoom();
            GameState.CurrentQuest = quest;
            if (quest != null) quest._startDay = GameState.DaysPast;
            GameState.CurrentDungeonData = null;
            ResultShown = false;
            _inDungeon = true;
            Json_Dungeon cfg = Cfg_Dungeon.Inst.Get(dungeonId);
            ShowUi(Ui(u => u._dungeon), (cfg, quest));
        }

        /// <summary>Leaves (false) or marks (true) the dungeon; leaving drops the dungeon map.</summary>
        public static void SetInDungeon(bool inDungeon)
        {
            _inDungeon = inDungeon;
            if (!inDungeon) GameState.CurrentDungeonData = null;
        }

        /// <summary>Days pass on the calendar.</summary>
        public static void PassDays(int days)
        {
            if (days <= 0) return;
            GameState.DaysPast += days;
        }

        /// <summary>The place the player stays at; with townOnly, the town that holds it.</summary>
        public static Save_WorldPos GetCurrentWorldPos(bool townOnly)
        {
            Save_WorldPos pos = GameState.GetWorldPos(GameState.StayWorldPos);
            if (!townOnly || pos == null || pos._tag.Contains("town")) return pos;
            foreach (Save_WorldPos town in GameState.TownPositions())
            {
                if (town._subNodes != null && town._subNodes.Contains(pos.Id)) return town;
            }
            return pos;
        }

        /// <summary>Marks the next town visit as a new one (its offers are rolled again) or not.</summary>
        public static void SetNewTown(bool isNew)
        {
            GameState.SetData("town", "new", isNew);
        }

        /// <summary>The current quest is given up: its fail commands run and the quest and its
        /// dungeon are dropped. Nothing happens without a current quest.</summary>
        public static void Release()
        {
            Save_Quest quest = GameState.CurrentQuest;
            if (quest == null) return;
            GameState.CurrentQuest = null;
            SetInDungeon(false);
            if (quest._cmdFail != null) AudioPlayer.RunCmds(quest._cmdFail, false);
            if (UnityExtensions.HasText(quest._from)) GameState.StayWorldPos = quest._from;
        }

        /// <summary>The current quest is done: its end commands run, it becomes the cleared quest
        /// and its dungeon is dropped.</summary>
        public static void PopupUploadQuest(bool cleared)
        {
            Save_Quest quest = GameState.CurrentQuest;
            if (quest == null) return;
            if (!cleared)
            {
                Release();
                return;
            }
            GameState.CurrentQuest = null;
            GameState.ClearedQuest = quest;
            SetInDungeon(false);
            if (quest._cmdEnd != null) AudioPlayer.RunCmds(quest._cmdEnd, false);
        }

        /// <summary>After a screen over the game closes: the battle screen shows again in a room;
        /// on the dungeon map the dungeon screen shows again, rebuilt from the saved map when it
        /// was closed.</summary>
        public static void ResumeGame()
        {
            GameObject pfb = IsInBattle ? Ui(u => u._battle) : _inDungeon ? Ui(u => u._dungeon) : null;
            if (pfb == null) return;
            GameObject screen = SharedRunner.GetCached(pfb);
            if (screen != null)
                ObjectUtil.SetActive(screen, true);
            else if (!IsInBattle && GameState.CurrentDungeonData != null)
                ShowUi(pfb, GameState.CurrentDungeonData);
        }

        // ------------------------------------------------------------------ rooms

        /// <summary>Builds the room with its units and the player's unit, starts its battle and
        /// opens the battle screen. onEnter runs once the room stands.</summary>
        public static void EnterRoom(string roomId, (string, string, string, string, string, string) monList,
            (string, string, string, string, string, string) dropList, string endCheck, bool aiStartAwake, Action onEnter)
        {
            ClearRoom();
            Json_Room cfg = Cfg_Room.Inst.GetRoom(roomId);
            if (cfg == null)
            {
                Debug.LogError("no room " + roomId);
                return;
            }
            var room = new Game_Room();
            CameraBounds = room;
            room.initAll(cfg);
            room.initDatas(monList, dropList, endCheck, aiStartAwake);

            Save_Card player = GameState.PlayerStats;
            if (player != null)
            {
                Game_RoomGrid start = room.GetStartGrid();
                Vector3 pos = start != null ? start.rGridTrans.position : Vector3.zero;
                Context = SpawnCardUnit(player, pos);
                // The hero's own rule: a slide card after its own strike.
                if (Context != null) Context.gameObject.AddComponent<Game_ExPlayerRule>();
            }

            PoolRecycler.Begin(GameState.CardCollection);
            ResultShown = false;
            IsRunning = true;
            IsDirty = true;
            ShowUi(Ui(u => u._battle), null);

            _turnLoop = TurnLoop();
            SharedRunner.StartRoutine(_turnLoop);
            onEnter?.Invoke();
        }

        /// <summary>Clears the room and its battle: units, room objects, piles, counters and pooled
        /// objects. The battle screen is hidden.</summary>
        public static void ClearRoom()
        {
            if (_turnLoop != null)
            {
                SharedRunner.StopRoutine(_turnLoop);
                _turnLoop = null;
            }
            if (CameraBounds != null) CameraBounds.end();
            CameraBounds = null;
            Context = null;
            ExitTarget = null;
            LastPlayedCard = null;
            PoolRecycler.Clear();
            IsRunning = false;
            IsDirty = true;
            HideUi(Ui(u => u._battle));
        }

        /// <summary>The room's exit has been reached (by the player's unit, or by the escorted
        /// unit when the room has one): reaching it locks the room's input.</summary>
        public static bool tryEnterEnd()
        {
            Game_XObj runner = ExitTarget != null ? ExitTarget : Context;
            return IsRunning && PoolRecycler.IsLocked && runner != null && runner.IsAlive();
        }

        static bool IsPlayerDead() => Context == null || !Context.IsAlive();

        /// <summary>There are units of the player's side besides the player's unit.</summary>
        public static bool HasHeroes()
        {
            foreach (Game_XObj obj in Game_XObj.AllObjects)
            {
                if (obj != null && obj != Context && obj.IsAlive()) return true;
            }
            return false;
        }

        // ------------------------------------------------------------------ cards

        /// <summary>No card's cast is still running, so another skill card may be played.</summary>
        public static bool CheckOptionIdle()
        {
            return Game_CardSkill.RunningRoutines.Count == 0 && PoolRecycler.ActiveCount == 0;
        }

        /// <summary>The card is in the hand.</summary>
        public static bool IsCardInPlay(Save_Card card) => card != null && PoolRecycler.Hands.Contains(card);

        /// <summary>A unit card from the hand is placed at pos: its unit joins the player's side.</summary>
        public static void PlaceObjCard(Save_Card card, Vector3 pos)
        {
            if (!PayCard(card)) return;
            Game_XObj obj = SpawnCardUnit(card, pos);
            Broadcast(MsgNames.CardUse, card, obj, pos);
        }

        /// <summary>A skill card from the hand is cast at pos through its card skill.</summary>
        public static void CastSkillCard(Save_Card card, Vector3 pos)
        {
            if (!PayCard(card)) return;
            Game_CardSkill skill = card._cardSkill.rSkillPfb;
            Broadcast(MsgNames.CardFire, card, null, pos);
            if (skill == null) return;
            IEnumerator routine = null;
            routine = skill.coCast(card, pos, () => Game_CardSkill.RunningRoutines.Remove(routine));
            Game_CardSkill.RunningRoutines.Add(routine);
            SharedRunner.StartRoutine(Finish(routine));
        }

        /// <summary>Sends a battle message to every unit and card, in the shape the units' buffs and
        /// skills read: (player's unit, target (the player's unit when none), what it is about,
        /// position, target position).</summary>
        static void Broadcast(string msg, object about, Game_XObj target, Vector3? pos)
        {
            if (Context == null) return;
            Game_XObj to = target != null ? target : Context;
            Vector3 from = Context.transform.position;
            CombatUtil.BroadcastEvent(msg, (Context, to, about, pos ?? from, to.transform.position));
        }

        /// <summary>The unit of a unit card, on the player's side, with the card's equipment.</summary>
        static Game_XObj SpawnCardUnit(Save_Card card, Vector3 pos)
        {
            Game_XObj obj = CardDraw.SpawnObj(card.rObjCfg, pos, card._lv, null, false);
            if (obj == null) return null;
            // The unit keeps its card, and the card hears the unit (its hp share on "saveCardData").
            obj.obj = card;
            obj.addCell(card);
            if (card._equips != null)
            {
                obj.ApplyItemMap(card._equips);
                obj.reCalData(true, true, true, true);
            }
            // The unit enters at the Hp share its card keeps from the last room (1 Hp at the least).
            UnityExtensions.SetModValue(obj.ExtraData, ModType.Hp, Mathf.Max(1f, Mathf.Round(UnityExtensions.GetModValue(obj.MaxData, ModType.Hp, 1f) * card._hpRate)));
            return obj;
        }

        static IEnumerator Finish(IEnumerator routine)
        {
            yield return routine;
            Game_CardSkill.RunningRoutines.Remove(routine);
        }

        static bool PayCard(Save_Card card)
        {
            if (card == null || !IsInBattle || PoolRecycler.State != BattleState.Operate) return false;
            if (!PoolRecycler.Hands.Contains(card)) return false;
            int cost = card.rManaCost();
            if (PoolRecycler.ItemCount < cost) return false;
            PoolRecycler.ItemCount -= cost;
            PoolRecycler.Use(card);
            LastPlayedCard = card;
            IsDirty = true;
            return true;
        }

        /// <summary>Draws count cards into the hand, one a frame.</summary>
        public static IEnumerator DrawCards(int count)
        {
            for (int i = 0; i < count; i++)
            {
                List<Save_Card> drawn = PoolRecycler.Draw(1);
                if (drawn.Count == 0) yield break;
                IsDirty = true;
                Broadcast(MsgNames.CardDraw, drawn[0], null, null);
                yield return null;
            }
        }

        /// <summary>Discards count cards from the hand, one a frame.</summary>
        public static IEnumerator DropCards(int count)
        {
            for (int i = 0; i < count; i++)
            {
                List<Save_Card> dropped = PoolRecycler.Drop(1);
                if (dropped.Count == 0) yield break;
                IsDirty = true;
                Broadcast(MsgNames.CardDrop, dropped[0], null, null);
                yield return null;
            }
        }

        // ------------------------------------------------------------------ turns

        /// <summary>The player ends the turn.</summary>
        public static void FinishTurn()
        {
            if (PoolRecycler.State == BattleState.Operate) PoolRecycler.IsPlayerEnd = true;
        }

        /// <summary>Rounds until the room ends: the player's turn (points, draw, cards until the
        /// turn is ended), then each monster's command, waiting for every unit to settle.</summary>
        static IEnumerator TurnLoop()
        {
            yield return null;
            while (IsRunning && !PoolRecycler.gameEnd)
            {
                // player's turn
                PoolRecycler.TurnCount++;
                // A wave room's reinforcements due at this turn enter before the player acts.
                while (CameraBounds.SpawnNextWave(PoolRecycler.TurnCount)) { }
                PoolRecycler.LogicTick++;
                PoolRecycler.IsPlayerEnd = false;
                PoolRecycler.ItemCount = GameFlow_Battle.TurnPoints;
                PoolRecycler.State = BattleState.Operate;
                PoolRecycler.planAction = Enum_PlanAction.select;
                // Each living unit of the player's side gets its action (HintReady) for the turn.
                foreach (Game_XObj obj in Game_XObj.AllObjects) if (obj != null && obj.IsAlive()) obj.HintReady = true;
                Broadcast(MsgNames.NewTurn, PoolRecycler.TurnCount, null, null);
                yield return DrawCards(GameFlow_Battle.TurnDraw);
                while (!PoolRecycler.IsPlayerEnd && CheckRoom()) yield return null;
                if (!CheckRoom()) break;
                PoolRecycler.planAction = Enum_PlanAction.none;
                while (!CheckOptionIdle()) yield return null;
                yield return DropCards(PoolRecycler.Hands.Count);
                Broadcast(MsgNames.PlayerEnd, PoolRecycler.TurnCount, null, null);

                // monsters' turn
                PoolRecycler.State = BattleState.Enemy;
                foreach (Game_XObj obj in new List<Game_XObj>(Game_XObj.OtherTeamObjs))
                {
                    if (!CheckRoom()) break;
                    if (obj == null || !obj.IsAlive()) continue;
                    PoolRecycler.LogicTick++;
                    obj.ai();
                    if (!obj.aiAction()) continue;
                    while (obj != null && obj.IsAlive() && !obj.IsTurnReady()) yield return null;
                }
                while (PoolRecycler.ActiveCount > 0) yield return null;
                Broadcast(MsgNames.EndTurn, PoolRecycler.TurnCount, null, null);
                foreach (var units in new[] { Game_XObj.AllObjects, Game_XObj.OtherTeamObjs }) foreach (Game_XObj obj in new List<Game_XObj>(units)) obj.updateBuffTime();
                if (!CheckRoom()) break;
                PoolRecycler.Round++;
            }
            _turnLoop = null;
            if (PoolRecycler.State == BattleState.End) AfterRoom(_roomWon);
        }

        /// <summary>The room goes on while the player lives and its goal is not reached. The
        /// goal is the room's end check: "kill" (no monster, or none of the named ones, left), "wave" (no wave and no monster
        /// left), or, without one, the exit reached.</summary>
        static bool CheckRoom()
        {
            if (!IsRunning || PoolRecycler.gameEnd) return false;
            if (IsPlayerDead() || (ExitTarget != null && !ExitTarget.IsAlive()))
            {
                EndRoom(false);
                return false;
            }
            string[] endCheck = CameraBounds.get_EndCheckData();
            string goal = endCheck != null && endCheck.Length > 0 ? endCheck[0] : null;
            bool won;
            if (goal == "kill") won = KillTargetsLeft(endCheck.Length > 1 ? endCheck[1] : "") == 0;
            else if (goal == "wave") won = Game_XObj.OtherTeamObjs.Count == 0 && CameraBounds.RemainingWaveCount() == 0;
            else won = tryEnterEnd();
            if (won)
            {
                EndRoom(true);
                return false;
            }
            return true;
        }

        /// <summary>Enemies left that a "kill" goal counts: all of them, or those whose label holds
        /// the target name.</summary>
        static int KillTargetsLeft(string targetName)
        {
            if (string.IsNullOrEmpty(targetName)) return Game_XObj.OtherTeamObjs.Count;
            int count = 0;
            foreach (Game_XObj obj in Game_XObj.OtherTeamObjs)
            {
                if (obj != null && UnityExtensions.ContainsAnyToken(obj.Label, targetName, ' ')) count++;
            }
            return count;
        }

        /// <summary>The room is won or lost: no more turns start and its input is locked until
        /// the next room's start clears the battle.</summary>
        static void EndRoom(bool won)
        {
            PoolRecycler.gameEnd = true;
            PoolRecycler.IsLocked = true;
            PoolRecycler.State = BattleState.End;
            PoolRecycler.planAction = Enum_PlanAction.none;
            _roomWon = won;
        }

        /// <summary>After the room: lost, the room stays for the quest failed screen, which the
        /// death of the player's unit (or of the escorted one) opens (CombatUtil.onKill); won,
        /// the quest clear screen opens when the quest's goal is reached (the room of a quest
        /// outside a dungeon is its goal), else the room is cleared and the dungeon map shows
        /// again.</summary>
        static void AfterRoom(bool won)
        {
            if (!won) return;
            Save_Quest quest = GameState.CurrentQuest;
            bool questDone = quest != null && (!_inDungeon || IsCleared());
            if (questDone)
            {
                ShowUi(Ui(u => u._questClear), null);
                return;
            }
            ClearRoom();
            ResumeGame();
        }

        // ------------------------------------------------------------------ screens

        static GameObject Ui(Func<Cfg_BasePfb_Ui, RefGameObject> pick)
        {
            Cfg_BasePfb cfg = Cfg_BasePfb.Inst;
            Cfg_BasePfb_Ui ui = cfg == null ? null : cfg.ActiveUi;
            RefGameObject res = ui == null ? null : pick(ui);
            return res == null ? null : res.loaded;
        }

        /// <summary>Opens a shared screen (shown again when it was hidden) with its data.</summary>
        static void ShowUi(GameObject pfb, object data)
        {
            if (pfb == null) return;
            Ui_Generic ui = CardDraw.ShowUi(pfb, data, true);
            if (ui != null) ObjectUtil.SetActive(ui.gameObject, true);
        }

        static void HideUi(GameObject pfb)
        {
            GameObject screen = pfb == null ? null : SharedRunner.GetCached(pfb);
            if (screen != null) ObjectUtil.SetActive(screen, false);
        }
    }
}
