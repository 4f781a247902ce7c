/*
 * Checks that a start reads the age of the stamp in the save. Each start clears PlayerPrefs and
 * stores one save whose "_data" maps the application version to a tick count some hours back. It
 * then starts the game and runs two frames. A 19-hour-old stamp leaves the title screen up with no
 * "d(Clone)" notice, while a 21-hour-old one brings up the notice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The 20-hour check at start, read from the first-start stamp of the save.</summary>
    public class ExpiryTests : SceneTest, IDisposable
    {
        public ExpiryTests() => GameStartTests.NewProcess();

        /// <summary>
        /// The base teardown runs first, and GameStartTests.NewProcess then runs again as it did in
        /// the constructor.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
            GameStartTests.NewProcess();
        }

        // A start from a save whose stamp was stored the given hours ago.
        static void StartStampedHoursAgo(int hours)
        {
            Engine.Reset();
            GameStartTests.NewProcess();
            PlayerPrefs.DeleteAll();
            // One hour is 36,000,000,000 ticks, so a 19-hour stamp is the local now less
            // 684,000,000,000 ticks.
            long stamp = DateTime.Now.Ticks - TimeSpan.FromHours(hours).Ticks;
            PlayerPrefs.SetString("save", "{\"_data\":{\"" + Application.version + "\":\"" + stamp + "\"}}");
            GameStartTests.Start();
            Engine.RunFrames(2);
        }

        [Fact]
        public void Start_PlaysOnWithin20Hours_ShowsTheNoticeOnceOlder()
        {
            StartStampedHoursAgo(19);
            Assert.Null(GameObject.Find("d(Clone)"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<SoulsGame.Ui_Title>());

            StartStampedHoursAgo(21);
            var notice = GameObject.Find("d(Clone)");
            Assert.NotNull(notice.GetComponent<Canvas>());
            Assert.NotNull(notice.transform.Find("panel").GetComponent<Image>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    public class FactoryTestTests : SceneTest
    {
        [Fact]
        public void FactoryTest_RunsBothProductsMadeByName()
        {
            var log = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => log.Add(text);
            Application.logMessageReceived += onLog;
            Place<FactoryTest>("FactoryTest");
            // The handler is detached right after placing, so only what is logged while
            // FactoryTest is placed is compared, in order, with the two expected lines.
            Application.logMessageReceived -= onLog;
            Assert.Equal(new[] { "ProductCustomA run", "ProductCustomB run" }, log);
        }
    }
}
