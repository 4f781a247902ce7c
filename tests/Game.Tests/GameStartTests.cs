using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CommonCode;
using Newtonsoft.Json.Linq;
using SoulsGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The game's start, as the Player does it: Main on a new object in an empty scene
    /// (its test assets set as the first scene sets them), then frames.</summary>
    public class GameStartTests : SceneTest, IDisposable
    {
        // The first scene: its event system, its camera carrying the 2D light and the camera follow
        // that the rooms use (as stubs/Player/Scene.cs sets them), and Main with its test assets.
        internal static void Start()
        {
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            var cam = MainCamera();
            cam.SetActive(false);
            cam.GetComponent<Camera>().orthographic = true; // the game's 2D camera
            cam.GetComponent<Camera>().orthographicSize = 360;
            Component light = cam.AddComponent<LightDark>(), follow = cam.AddComponent<Game_CamMgr>();
            JsonFields.Apply(light, JObject.Parse(@"{ ""_lightCfgs"": [ { ""_id"": ""dungeon"", ""_darkness"": 96, ""_amb"": [0.7, 0.7, 0.8, 1], ""_ambPower"": 1 } ] }"), cam);
            JsonFields.Apply(follow, JObject.Parse(@"{ ""_defCamState"": [ { ""_tag"": ""normal"", ""_chaseOffset"": [0, 0, -10] } ] }"), cam);
            Placeholders.FillSerialized(light, cam.transform, 0);
            Placeholders.FillSerialized(follow, cam.transform, 0);
            cam.SetActive(true);
            Place<Main>("Main", m =>
            {
                Wire.Set(m, "_testEvt", Resources.Load<TextAsset>("evt/ChineseSimplified/town_welcome#onEnterTown"));
                Wire.Set(m, "_testData", new TestData { _testDeck = new string[0], _testItem = new string[0], _testRelic = new string[0], _testItemEnchant = new string[0] });
            });
        }

        // Each start is a new process: the mobile flag (read from a file once) starts unset, no fade
        // is running, and the debug console (made once a process, on the first log line) is not
        // made yet.
        internal static void NewProcess()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(Main).GetField("forceMobileUi", statics).SetValue(null, false);
            typeof(Ui_Loading).GetField("fadeRoutine", statics).SetValue(null, null);
            typeof(DebugConsole).GetField("_isInited", statics).SetValue(null, false);
        }

        public GameStartTests() => NewProcess();

        void IDisposable.Dispose()
        {
            Dispose();
            NewProcess();
        }

        internal static void Click(string button) => GameObject.Find(button).GetComponent<Button>().Press();

        // A new game from the title: the leader browsed to (leader steps on from the first), the
        // name entered and the first room opens.
        internal static void NewGame(int leader = 0)
        {
            PlayerPrefs.DeleteAll();
            Start();
            Engine.RunSeconds(1.5f);
            Click("_btnOk");
            Click("_btnStart");
            Engine.RunSeconds(1.5f);
            for (int i = 0; i < leader; i++) Click("_btnNext");
            GameObject.Find("_charName").GetComponent<InputField>().text = "阿尔托";
            Click("_btnOk");
            Engine.RunSeconds(0.5f);
        }

        static string Shown(GameObject root, string child) => root.transform.Find(child).GetComponent<Text>().text;

        [Fact]
        public void Start_OpensTitleThenTrialNotice_StoresTimestampOnce()
        {
            PlayerPrefs.DeleteAll();
            Start();
            Engine.RunFrames(2);

            Assert.Null(Object.FindObjectOfType<Main>());
            var title = Object.FindObjectOfType<Ui_Title>();
            Assert.Equal("ui_title(Clone)", title.name);
            Assert.True(title.transform.Find("_btnStart").gameObject.activeSelf);
            Assert.False(title.transform.Find("_btnContinue").gameObject.activeSelf);
            Assert.Equal("v" + Application.version, Shown(title.gameObject, "_ver"));
            Assert.Equal("title", CommonCode.SoundManager.inst.bgmGrpKey);
            Assert.Null(Object.FindObjectOfType<Ui_MsgBox>());

            Engine.RunSeconds(1.5f);
            var notice = Object.FindObjectOfType<Ui_MsgBox>();
            Assert.Contains("当前版本为试玩", Shown(notice.gameObject, "_msg"));
            Assert.Equal("确定", Shown(notice.gameObject, "_btnOk/_btnText"));

            string stamp = MonoSingleton<SaveLoad>.Instance.getData(Application.version, "");
            Assert.NotEqual("", stamp);
            notice.transform.Find("_btnOk").GetComponent<Button>().Press();
            Engine.RunFrames(1);
            Assert.Null(Object.FindObjectOfType<Ui_MsgBox>());

            // A second start finds the panels made and the stamp kept.
            Start();
            Engine.RunSeconds(1.5f);
            Assert.Single(Object.FindObjectsOfType<Ui_Loading>(true));
            Assert.Single(Object.FindObjectsOfType<Ui_Battle>(true));
            Assert.Equal(stamp, MonoSingleton<SaveLoad>.Instance.getData(Application.version, ""));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The title's view callbacks show Continue only when a save exists.
        [Fact]
        public void Title_ViewCallbacks_ShowContinueOnlyWithASave()
        {
            PlayerPrefs.DeleteAll();
            Start();
            Engine.RunFrames(2);
            var title = Object.FindObjectOfType<Ui_Title>();
            var btnContinue = title.transform.Find("_btnContinue").gameObject;
            foreach (string callback in new[] { "OnViewInit", "OnViewShow", "OnViewOpen", "OnViewRefresh", "OnViewEnable" })
                foreach (bool newGame in new[] { true, false })
                {
                    GameState.IsNewGame = newGame;
                    typeof(Ui_Title).GetMethod(callback, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(title, null);
                    Assert.True(btnContinue.activeSelf == !newGame, callback);
                }
        }

        // The scene's pointer, as a player moves and presses it (a scene without an event system
        // gets one).
        internal static PointerInputModule Pointer => (PointerInputModule)(EventSystem.current
            ?? new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)).GetComponent<EventSystem>()).currentInputModule;

        // Drags an object with the pointer onto the shown object of that name or path (found once
        // the drag has begun, which may show it) and drops it there.
        internal static void DragOnto(GameObject dragged, string target)
        {
            Pointer.PointerDown(dragged, dragged.transform.position);
            Pointer.PointerMove(dragged, dragged.transform.position);
            var over = GameObject.Find(target);
            Pointer.PointerMove(over, over.transform.position);
            Pointer.PointerUp(over, over.transform.position);
        }

        // Drags a hand card (its event trigger hands the drag to the battle screen) or a unit of the
        // room with the pointer onto a point of the room, then lets seconds pass.
        internal static void DragToRoom(Component dragged, Vector3 world, float seconds = 1f)
        {
            Vector2 at = Camera.main.WorldToScreenPoint(world);
            Pointer.PointerDown(dragged.gameObject, dragged.transform.position);
            Pointer.PointerMove(null, at);
            Pointer.PointerUp(null, at);
            Engine.RunSeconds(seconds);
        }

        // The tip's message, as the game shows it for a refused action.
        internal static Text Tip => GameObject.Find("ui_tip(Clone)").transform.Find("_frame/_msg").GetComponent<Text>();

        // The first card of the hand onto the nearest goblin.
        internal static void PlayFirstCard() => DragToRoom(
            Object.FindObjectsOfType<Ui_Battle_Card>().First(c => c.saveCard == GameFlow.PoolRecycler.Hands[0]),
            Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).First().transform.position);

        [Fact]
        public void NewGame_FirstRoom_WinningTheBattle_ClearsTheQuestAndSaves_NextStartLoadsIt()
        {
            NewGame();

            Assert.True(GameFlow.IsInBattle);
            Assert.Equal("阿尔托", GameState.PlayerStats._name);
            Assert.Equal(2, Game_XObj.OtherTeamObjs.Count(o => o.ObjData._id == "mon_goblin"));
            Assert.Equal(GameFlow_Battle.TurnDraw, GameFlow.PoolRecycler.Hands.Count);
            Assert.Equal(GameFlow_Battle.TurnPoints, GameFlow.PoolRecycler.ItemCount);

            PlayFirstCard();
            Assert.Single(Game_XObj.OtherTeamObjs);
            Assert.Equal(GameFlow_Battle.TurnDraw - 1, GameFlow.PoolRecycler.Hands.Count);
            int hp = GameFlow.Context.getHpVal();
            GameFlow.FinishTurn();
            Engine.RunSeconds(3f);
            Assert.True(GameFlow.Context.getHpVal() < hp, "the goblin strikes the hero in its turn");
            Assert.Equal(2, GameFlow.PoolRecycler.TurnCount);
            Assert.Equal(SoulsGame.BattleState.Operate, GameFlow.PoolRecycler.State);

            PlayFirstCard();
            Assert.Empty(Game_XObj.OtherTeamObjs);
            Engine.RunSeconds(1f);
            Assert.NotNull(Object.FindObjectOfType<Ui_QuestClear>());
            Click("_btnReturn");
            Engine.RunSeconds(1.5f);
            var info = Object.FindObjectOfType<Ui_QuestInfo>();
            info.ui_onFadeEnd(); // the screen's fade-in animation ends
            Assert.Equal("questEnd", CommonCode.SoundManager.inst.bgmGrpKey);
            var back = info.transform.Find("_btnReturn").gameObject;
            for (int i = 0; i < 60 && !back.activeSelf; i++) { info.ui_touchScreen(); Engine.RunFrames(10); }
            Assert.True(back.activeSelf);
            Assert.Equal("x2", Shown(info.gameObject, "_killMon/count"));
            Assert.Equal(20, GameState.GetPackCount("gold")); // the quest's reward
            Assert.Contains("阿尔托", PlayerPrefs.GetString("save", ""));
            Click("_btnReturn");
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_QuestInfo>());
            Assert.NotNull(Object.FindObjectOfType<Ui_Navi>()); // the town shows
            var story = Object.FindObjectOfType<Ui_Story>(); // its welcome, then the town guide
            for (int i = 0; i < 20 && Object.FindObjectOfType<Ui_Guide>() == null; i++) { story.ui_tapScreen(); Engine.RunSeconds(0.5f); }
            Assert.Contains("在公会接下委托", Shown(Object.FindObjectOfType<Ui_Guide>().gameObject, "_msgFrame/_msg"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));

            // The next start loads that save and offers Continue, which leaves the title for the town.
            Engine.Reset();
            NewProcess();
            Start();
            Engine.RunSeconds(1.5f);
            Assert.Equal("阿尔托", GameState.PlayerStats._name);
            Assert.Equal(5, GameState.CardCollection.Count);
            Click("_btnOk");
            Click("_btnContinue");
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_Title>());
            Assert.NotNull(Object.FindObjectOfType<Ui_Navi>());
            Assert.NotNull(Object.FindObjectOfType<Ui_Guide>()); // the first town entry's guide
            Assert.Equal("阿尔托", GameState.PlayerStats._name);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void NewGame_HeroFallsInTheFirstRoom_QuestFailedLeadsBackToTheTitle_WithoutContinue()
        {
            NewGame();
            for (int turn = 0; turn < 20 && GameFlow.Context.IsAlive(); turn++) { GameFlow.FinishTurn(); Engine.RunSeconds(3f); }

            var failed = Object.FindObjectOfType<Ui_QuestFailed>();
            Assert.Equal("你倒下了", Shown(failed.gameObject, "_title"));
            Assert.False(failed.transform.Find("_btnReturn").gameObject.activeSelf);
            Click("_btnDead");
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_QuestFailed>());
            var title = Object.FindObjectOfType<Ui_Title>();
            Assert.False(title.transform.Find("_btnContinue").gameObject.activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Start_WithForceMobileUiFile_UsesMobileSet()
        {
            PlayerPrefs.DeleteAll();
            File.WriteAllText("forceMobileUi", "");
            try
            {
                Start();
                Engine.RunSeconds(1.5f);
            }
            finally
            {
                File.Delete("forceMobileUi");
            }
            Assert.Equal("ui_title_m(Clone)", Object.FindObjectOfType<Ui_Title>().name);
            Assert.Same(Object.FindObjectOfType<Ui_Title>(), Ui_Generic.getUi("ui_title"));
            Assert.Equal("ui_msgBox_m(Clone)", Object.FindObjectOfType<Ui_MsgBox>().name);
        }
    }
}
