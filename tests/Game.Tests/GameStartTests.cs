using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CommonCode;
using SoulsGame;
using UnityEngine;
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
        static void Start()
        {
            MainCamera();
            Place<Main>("Main", m =>
            {
                Wire.Set(m, "_testEvt", Resources.Load<TextAsset>("evt/ChineseSimplified/town_welcome#onEnterTown"));
                Wire.Set(m, "_testData", new TestData { _testDeck = new string[0], _testItem = new string[0], _testRelic = new string[0], _testItemEnchant = new string[0] });
            });
        }

        // Each start is a new process: the mobile flag (read from a file once) starts unset, and the
        // debug console (made once a process, on the first log line) is not made yet.
        static void NewProcess()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(Main).GetField("forceMobileUi", statics).SetValue(null, false);
            typeof(DebugConsole).GetField("_isInited", statics).SetValue(null, false);
        }

        public GameStartTests() => NewProcess();

        void IDisposable.Dispose()
        {
            Dispose();
            NewProcess();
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
            Assert.Empty(Errors);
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
