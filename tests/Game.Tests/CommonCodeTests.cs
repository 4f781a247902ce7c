/*
 * Tests the shared runtime helpers and the MedievalKingdomUI controls inside a SceneTest. These
 * cover language switching with live labels, async asset loading and preload, the sound manager's
 * music crossfade and sources, the debug console, the state machine, texture resizing, tweens,
 * HTTP requests against a local listener, and the window, slider, button and toggle controls.
 * Components are built with Place, private serialized fields are filled with Wire.Set, and updates
 * are driven by Engine frames or seconds.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using CommonCode;
using MedievalKingdomUI.Scripts.Controls;
using MedievalKingdomUI.Scripts.Domain;
using MedievalKingdomUI.Scripts.Window;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LangPackTests : SceneTest
    {
        [Fact]
        public void SettingTheLanguage_SavesItAndTranslatesLabels()
        {
            // Setting rwLang at once saves the language under "langRegion" and switches lookups. A
            // key with no translation comes back as the key itself.
            LangPack.rwLang = "ChineseSimplified";
            Assert.Equal("ChineseSimplified", PlayerPrefs.GetString("langRegion", ""));
            Assert.Equal("开始", LangPack.GetLang("start"));
            Assert.Equal("no key", LangPack.GetLang("no key"));

            // The label's text "exit" is taken as its key. After one frame it shows the Chinese
            // pack's entry for that key.
            var label = Place<LangPack_Comp>("Label", c => c.GetComponent<Text>().text = "exit");
            Engine.RunFrames(1);
            Assert.Equal("退出", label.GetComponent<Text>().text);

            // A language without a pack falls back to English, and labels follow.
            LangPack.rwLang = "Klingon";
            Assert.Equal("English", PlayerPrefs.GetString("langRegion", ""));
            // No frame runs here, so the labels follow a language change as it happens.
            Assert.Equal("Exit", label.GetComponent<Text>().text);
        }
    }

    public class RefResTests : SceneTest
    {
        [Fact]
        public void AsyncLoad_GivesEveryWaitingCallbackTheAsset_AndPreloadReportsProgress()
        {
            // Both assignments to asyncLoad take effect: the test expects each callback to get the
            // same loaded LangPack, and loaded to hold it, within two frames.
            var res = new RefObject { rwAssetPath = "lang/English" };
            UnityEngine.Object a = null, b = null;
            res.asyncLoad = o => a = o;
            res.asyncLoad = o => b = o;
            Engine.RunFrames(2);
            Assert.IsType<LangPack>(a);
            Assert.Same(a, b);
            Assert.IsType<LangPack>(res.loaded);

            float progress = 0;
            // The preload runs as a coroutine through SharedRunner; its progress callback must
            // reach 1 within three frames.
            SharedRunner.StartRoutine(GlbPreload.Inst.PreloadBaseRes(p => progress = p));
            Engine.RunFrames(3);
            Assert.Equal(1f, progress);
        }
    }

    public class SoundManagerTests : SceneTest
    {
        // The shared Glb object (Resources "Glb") carries the game's SoundManager and SaveLoad.
        static SoundManager Sound() => MonoSingleton<SoundManager>.Instance;
        /// <summary>
        /// Looks up an AudioSource child by name; the tests rely on the children "bgmSource",
        /// "sndSource" and "ambSource".
        /// </summary>
        static AudioSource Source(SoundManager m, string name) => m.transform.Find(name).GetComponent<AudioSource>();

        [Fact]
        public void Music_FadesOutTheOldClip_ThenInTheNew()
        {
            var sound = Sound();
            // SaveLoad's singleton must live on the same GameObject as the sound manager.
            Assert.Same(MonoSingleton<SaveLoad>.Instance.gameObject, sound.gameObject);
            var bgm = Source(sound, "bgmSource");
            // One-second mono clips at 44100 Hz; their content does not matter, only which clip is
            // set.
            var town = AudioClip.Create("town", 44100, 1, 44100, false);
            var battle = AudioClip.Create("battle", 44100, 1, 44100, false);
            // Starting from no music, the new clip is set straight away and fades in: about half
            // volume at 0.5 seconds, full by 1.1 seconds.
            sound.FadeToBgmClip(town);
            Engine.RunSeconds(0.5f);
            Assert.Same(town, bgm.clip);
            Assert.InRange(bgm.volume, 0.4f, 0.6f);
            Engine.RunSeconds(0.6f);
            Assert.Equal(1f, bgm.volume);

            // With music already playing, the old clip fades out first and is still set, at about
            // half volume, at 0.5 seconds. The new clip then fades in and is at full volume and
            // playing by 2.1 seconds.
            sound.FadeToBgmClip(battle);
            Engine.RunSeconds(0.5f);
            Assert.Same(town, bgm.clip);
            Assert.InRange(bgm.volume, 0.4f, 0.6f);
            Engine.RunSeconds(1.6f);
            Assert.Same(battle, bgm.clip);
            Assert.Equal(1f, bgm.volume);
            Assert.True(bgm.isPlaying);
        }

        [Fact]
        public void EffectsAndAmbience_PlayThroughTheirSources()
        {
            var sound = Sound();
            var hit = AudioClip.Create("hit", 4410, 1, 44100, false);
            // The effect goes through sndSource as a one-shot; PlayedOneShots lists what was
            // played that way.
            UnityExtensions.PlaySound(hit);
            Engine.RunFrames(1);
            Assert.Equal(new[] { hit }, Source(sound, "sndSource").PlayedOneShots);

            // SndMute is applied at once to the effects source's mute.
            sound.SndMute = true;
            Assert.True(Source(sound, "sndSource").mute);

            var rain = AudioClip.Create("rain", 44100, 1, 44100, false);
            // The ambience clip is set on ambSource and has faded up to full volume by 1.2
            // seconds.
            sound.playAmbSnd(rain);
            Engine.RunSeconds(1.2f);
            var amb = Source(sound, "ambSource");
            Assert.Same(rain, amb.clip);
            Assert.True(amb.isPlaying);
            Assert.Equal(1f, amb.volume);
        }
    }

    public class DebugConsoleTests : SceneTest
    {
        // The console is made once a process, on the first log line: an earlier test's log may
        // have made it (and the scene reset removed it), so this test starts as a new process.
        public DebugConsoleTests() =>
            typeof(DebugConsole).GetField("_isInited", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);

        [Fact]
        public void Console_KeepsTheLastLines_AndShowsErrors()
        {
            // A new run: the console is made once per run, and an earlier test's scene is gone.
            typeof(DebugConsole).GetField("_isInited", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            ((System.Collections.Generic.Queue<string>)typeof(DebugConsole).GetField("_logs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            // Four red lines go in and only the last three stay, each wrapped in a colour tag in
            // hex RGBA. Clearing the static queue first keeps earlier tests' lines out.
            for (int i = 1; i <= 4; i++) DebugConsole.log("line " + i, Color.red);
            // The console is a GameObject named "DebugConsole" with children "_log" and "_error".
            var console = GameObject.Find("DebugConsole");
            var log = console.transform.Find("_log").GetComponent<Text>().text;
            Assert.Equal("<color=#ff0000ff>line 2</color>\n<color=#ff0000ff>line 3</color>\n<color=#ff0000ff>line 4</color>", log);
            var error = console.transform.Find("_error").gameObject;
            // The error text stays hidden until Debug.LogError, which shows it with the message
            // first.
            Assert.False(error.activeSelf);
            UnityEngine.Debug.LogError("boom");
            Assert.True(error.activeSelf);
            Assert.StartsWith("boom", error.GetComponent<Text>().text);
        }
    }

    public class FsmObjTests : SceneTest
    {
        [Fact]
        public void GotoState_EntersTheNamedState()
        {
            // TitleState.Log is static and shared, so it is cleared before the states write to it.
            TitleState.Log.Clear();
            var fsm = new FsmObj<ITestState>();
            // States are named by type name, with an optional argument. The log expects the old
            // state's exit before the new state's entry, and "title in 0" when no argument is
            // given.
            Assert.True(fsm.GotoState("BattleState", "orc"));
            Assert.True(fsm.GotoState("TitleState"));
            Assert.Equal(new[] { "battle in orc", "battle out", "title in 0" }, TitleState.Log);
            Assert.IsType<TitleState>(fsm.rCurState);
        }
    }

    public class TextureResizerTests : SceneTest
    {
        [Fact]
        public void Resize_NearestPicksSourcePixels_BilinearBlends()
        {
            var tex = new Texture2D(4, 4);
            var pixels = new Color[16];
            // Each pixel's red is its index over 15, so rounding red times 15 recovers the index
            // despite float error.
            for (int i = 0; i < 16; i++) pixels[i] = new Color(i / 15f, 0, 0, 1);
            tex.SetPixels(pixels);
            TextureResizer.ResizeNearest(tex, 2, 2);
            Assert.Equal(2, tex.width);
            // Nearest keeps indices 0, 2, 8 and 10: every second pixel of every second row,
            // starting at the first.
            Assert.Equal(new[] { 0f, 2f, 8f, 10f }, Array.ConvertAll(tex.GetPixels(), c => (float)Math.Round(c.r * 15f)));

            var wide = new Texture2D(3, 2);
            wide.SetPixels(new[] { Color.black, Color.white, Color.black, Color.black, Color.white, Color.black });
            TextureResizer.ResizeBilinear(wide, 2, 2);
            // The 3 by 2 rows of black, white, black come out as black then white in both rows.
            Assert.Equal(new[] { 0f, 1f, 0f, 1f }, Array.ConvertAll(wide.GetPixels(), c => c.r));
        }
    }

    public class CommonTweenTests : SceneTest
    {
        /// <summary>
        /// A straight ramp from 0 to 1 over one second, so time equals progress.
        /// </summary>
        static AnimationCurve Linear() => AnimationCurve.Linear(0, 0, 1, 1);

        [Fact]
        public void TweenPos_MovesFromStartByTheCurve_AndEndsOnce()
        {
            int ended = 0;
            var tween = Place<TweenPos>("Flag", t =>
            {
                // Starting at (0, 5, 0) with _to (10, 0, 0), the test expects x near 5 at half
                // time while y stays 5, so _to is added to the start. After 1.5 seconds _onEnd has
                // fired exactly once and the tween has disabled itself.
                Wire.Set(t, "_to", new Vector3(10, 0, 0));
                Wire.Set(t, "_curve", Linear());
                var onEnd = new UnityEngine.Events.UnityEvent();
                onEnd.AddListener(() => ended++);
                Wire.Set(t, "_onEnd", onEnd);
                t.transform.localPosition = new Vector3(0, 5, 0);
            });
            Engine.RunSeconds(0.5f);
            Assert.InRange(tween.transform.localPosition.x, 4.5f, 5.5f);
            Assert.Equal(5f, tween.transform.localPosition.y);
            Engine.RunSeconds(1f);
            Assert.Equal(1, ended);
            Assert.False(tween.enabled);
        }

        [Fact]
        public void TweenColor_ColoursEveryChildGraphic_AndSprites()
        {
            var panel = Place<TweenColor_uGui>("Panel", t =>
            {
                // The panel gets an Image and a Text child. Halfway from white to black, every
                // Graphic under it has a red of about 0.5.
                new GameObject("Icon").AddComponent<Image>().transform.SetParent(t.transform, false);
                new GameObject("Label").AddComponent<Text>().transform.SetParent(t.transform, false);
                Wire.Set(t, "_from", Color.white);
                Wire.Set(t, "_to", Color.black);
                Wire.Set(t, "_curve", Linear());
            });
            Engine.RunSeconds(0.5f);
            foreach (var g in panel.GetComponentsInChildren<Graphic>())
                Assert.InRange(g.color.r, 0.45f, 0.55f);

            var sprite = Place<TweenColor_tk2d>("Torch", t =>
            {
                Wire.Set(t, "_from", Color.white);
                Wire.Set(t, "_to", Color.red);
                Wire.Set(t, "_curve", Linear());
            });
            // After its full second and a bit, the tk2d sprite rests at red: red 1, green 0, to 3
            // places.
            Engine.RunSeconds(1.1f);
            var c = sprite.GetComponent<tk2dSprite>().color;
            Assert.Equal(1f, c.r, 3);
            Assert.Equal(0f, c.g, 3);
        }

        [Fact]
        public void TweenAlpha_FadesEveryChildGraphic_KeepingItsColour()
        {
            var panel = Place<TweenAlpha_Graphic>("Hint", t =>
            {
                // The Image on the panel starts red. The tween changes only alpha, from 0, so at
                // half time every Graphic's alpha is about 0.5 while the Image keeps its red of 1.
                t.gameObject.AddComponent<Image>().color = Color.red;
                new GameObject("Label").AddComponent<Text>().transform.SetParent(t.transform, false);
                Wire.Set(t, "_from", 0f);
                Wire.Set(t, "_curve", Linear());
            });
            Engine.RunSeconds(0.5f);
            foreach (var g in panel.GetComponentsInChildren<Graphic>())
                Assert.InRange(g.color.a, 0.45f, 0.55f);
            Assert.Equal(1f, panel.GetComponent<Image>().color.r);
        }

        [Fact]
        public void TweenScale_PingPong_ComesBack()
        {
            var tween = Place<TweenScale>("Pulse", t =>
            {
                Wire.Set(t, "_from", Vector3.one);
                Wire.Set(t, "_to", new Vector3(2, 2, 2));
                Wire.Set(t, "_curve", Linear());
                // PingPong: near 2 after one second, then heading back to between 1 and 1.2 at 1.9
                // seconds.
                Wire.Set(t, "_tweenType", CommonCode.Tween.TweenType.PingPong);
            });
            Engine.RunSeconds(1f);
            Assert.InRange(tween.transform.localScale.x, 1.9f, 2.01f);
            Engine.RunSeconds(0.9f);
            Assert.InRange(tween.transform.localScale.x, 1f, 1.2f);
        }
    }

    public class NetHttpResolverTests : SceneTest
    {
        /// <summary>
        /// Web requests finish only as frames run, and the listener answers on another thread. The
        /// helper therefore pumps frames with 1 ms sleeps until done or 10 seconds have passed,
        /// then returns done's last value.
        /// </summary>
        static bool RunUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000) { Engine.Frame(); Thread.Sleep(1); }
            return done();
        }

        [Fact]
        public void GetAndPost_ReachTheServer_AndFailuresGoToTheErrorCallback()
        {
            var listener = new HttpListener();
            int port = 0;
            // Tries ports 18431 to 18530 with a fresh listener each time, keeping the first that
            // starts. A port of 0 means none could be opened.
            for (int p = 18431; p < 18531 && port == 0; p++)
            {
                try { listener = new HttpListener(); listener.Prefixes.Add($"http://127.0.0.1:{p}/"); listener.Start(); port = p; }
                catch (HttpListenerException) { }
            }
            Assert.NotEqual(0, port);
            // A background thread echoes each request as method, path and body separated by
            // spaces. GetContext throws once Stop is called, which ends the loop.
            var serving = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    string body = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + body);
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                string got = null, posted = null, failed = null;
                // The GET has no body, so its echo ends in a space; the POST form arrives as
                // "name=knight".
                NetHttpResolver.Get($"http://127.0.0.1:{port}/ping", r => got = r.downloadHandler.text);
                var form = new WWWForm();
                form.AddField("name", "knight");
                NetHttpResolver.Post($"http://127.0.0.1:{port}/save", form, r => posted = r.downloadHandler.text);
                // Nothing is expected to listen on port 1, so the request should fail and reach
                // the error callback, the third argument, instead of the success one.
                NetHttpResolver.Get("http://127.0.0.1:1/closed", r => failed = "ok", r => failed = r.error);
                Assert.True(RunUntil(() => got != null && posted != null && failed != null));
                Assert.Equal("GET /ping ", got);
                Assert.Equal("POST /save name=knight", posted);
                Assert.NotEqual("ok", failed);
            }
            finally { listener.Stop(); }
        }
    }

    public class MedievalKingdomUiTests : SceneTest
    {
        [Fact]
        public void WindowController_OpenWindow_HidesTheCurrentOne()
        {
            var main = new GameObject("Main");
            var options = new GameObject("Options");
            options.SetActive(false);
            // The frame lets the controller take DefaultWindow as the current window before
            // OpenWindow swaps which one is active.
            var windows = Place<WindowController>("Windows", w => w.DefaultWindow = main);
            Engine.RunFrames(1);
            windows.OpenWindow(options);
            Assert.False(main.activeSelf);
            Assert.True(options.activeSelf);
            windows.OpenWindow(main);
            Assert.True(main.activeSelf);
            Assert.False(options.activeSelf);
        }

        [Fact]
        public void AnimatedWindow_StartsItsAnimation_TheClipsEventSwitchesTheWindow()
        {
            var main = new GameObject("Main");
            var options = new GameObject("Options");
            options.SetActive(false);
            var windows = Place<AnimatedWindowController>("Windows", w =>
            {
                w.DefaultWindow = main;
                w.WindowRaycaster = w.gameObject.AddComponent<GraphicRaycaster>();
                w.WindowAnimator = w.gameObject.AddComponent<Animator>();
            });
            Engine.RunFrames(1);
            // With an animator, OpenWindow only starts the animation, sets "RunAnimation" and
            // enables the raycaster; the window stays as it was. Proceed, called by the clip's
            // event, does the swap and disables the raycaster again.
            windows.OpenWindow(options);
            Assert.True(windows.WindowAnimator.GetBool("RunAnimation"));
            Assert.True(windows.WindowRaycaster.enabled);
            Assert.False(options.activeSelf);
            windows.Proceed(); // the animation's event
            Assert.True(options.activeSelf);
            Assert.False(main.activeSelf);
            Assert.False(windows.WindowRaycaster.enabled);
        }

        [Fact]
        public void NationPick_NextAndPrevious_WrapAround()
        {
            NationProperties Nation(string name) => new NationProperties { name = name, character = new GameObject(name + "Char"), descriptionEmblem = new GameObject(name + "Emblem") };
            var nations = new[] { Nation("North"), Nation("South"), Nation("East") };
            var pick = Place<NationPickController>("Pick", p => { p.nations = nations; p.nameLabel = p.gameObject.AddComponent<Text>(); });
            Engine.RunFrames(1);
            // From the first nation, Previous wraps to the last and shows its character while
            // hiding the first's. Next then wraps back to the first, and a negative index throws
            // ArgumentException.
            pick.Previous();
            Assert.Equal("East", pick.nameLabel.text);
            Assert.True(nations[2].character.activeSelf);
            Assert.False(nations[0].character.activeSelf);
            pick.Next();
            Assert.Equal("North", pick.nameLabel.text);
            pick.ChangeNation(1);
            Assert.Equal("South", pick.nameLabel.text);
            Assert.Throws<ArgumentException>(() => pick.ChangeNation(-1));
        }

        [Fact]
        public void Sliders_ShowTheirValues()
        {
            var step = Place<SliderStepController>("Quality", c =>
            {
                c.ValueLabel = new GameObject("Label").AddComponent<Text>();
                c.StepSlider = new GameObject("Slider").AddComponent<Slider>();
                c.Options = new[] { "Low", "Mid", "High" };
            });
            Engine.RunFrames(1);
            // The listener is added after the first frame. The test expects the value 1.6 to snap
            // to 2 and the label to show the third option.
            step.StepSlider.onValueChanged.AddListener(step.UpdatePercentValue);
            step.StepSlider.value = 1.6f;
            Assert.Equal(2f, step.StepSlider.value);
            Assert.Equal("High", step.ValueLabel.text);

            var binary = Place<BinarySliderController>("Sound", c =>
            {
                c.ValueLabel = new GameObject("OnOff").AddComponent<Text>();
                c.ValueSlider = new GameObject("Switch").AddComponent<Slider>();
                c.Labels = new[] { "Off", "On" };
                c.Colors = new[] { Color.red, Color.green };
            });
            Engine.RunFrames(1);
            // Turn(true) sets the slider to 1, and the label shows Labels at that value.
            binary.Turn(true);
            Assert.Equal(1f, binary.ValueSlider.value);
            Assert.Equal("On", binary.ValueLabel.text);

            var values = Place<SliderValueController>("Volume", c => { c.ValueLabel = new GameObject("V").AddComponent<Text>(); c.gameObject.AddComponent<Slider>().maxValue = 100; });
            // The value is rounded (35.6 to 36) and shown over the maxValue of the Slider on the
            // same object.
            values.UpdatePercentValue(35.6f);
            Assert.Equal("36/100", values.ValueLabel.text);

            var percent = Place<SliderPercentController>("Music", c => c.ValueText = c.gameObject.AddComponent<Text>());
            var bar = percent.gameObject.AddComponent<Slider>();
            bar.maxValue = 100;
            bar.onValueChanged.AddListener(percent.UpdatePercentValue);
            // The value 72.4 is shown rounded as "72 %".
            bar.value = 72.4f;
            Assert.Equal("72 %", percent.ValueText.text);
        }

        [Fact]
        public void Buttons_QuitFireAndFill()
        {
            int fired = 0;
            var invoker = Place<EventTriggerInvoker>("Trigger", t => { t.TriggeredEvent = new UnityEngine.Events.UnityEvent(); t.TriggeredEvent.AddListener(() => fired++); });
            invoker.Trigger();
            Assert.Equal(1, fired);

            var bar = Place<ResourceBarController>("Gold", b => b.FillImage = b.gameObject.AddComponent<Image>());
            // The fill level goes to the Image material's "_FillLevel".
            bar.ApplyValue(0.25f);
            Assert.Equal(0.25f, bar.FillImage.material.GetFloat("_FillLevel"));

            Place<MedievalKingdomUI.Scripts.ExitButtonController>("Exit").Exit();
            // Application.HasQuit records that Exit asked the application to quit.
            Assert.True(Application.HasQuit);
        }

        [Fact]
        public void TransformInRect_ScalesItsTargetWithThePanel()
        {
            var art = new GameObject("Art").transform;
            art.localPosition = new Vector3(10, 20, 0);
            Place<MedievalKingdomUI.Scripts.Controls.Transform.TransformInRect>("Panel", t =>
            {
                ((RectTransform)t.transform).sizeDelta = new Vector2(200, 100);
                t.referenceResolution = new Vector2(200, 100);
                t.useCanvasPixelAdjust = true;
                t.targetTransform = art;
            });
            Assert.Equal(Vector3.one, art.localScale);
            ((RectTransform)GameObject.Find("Panel").transform).sizeDelta = new Vector2(400, 200);
            Assert.Equal(new Vector3(2, 2, 1), art.localScale);
            Assert.Equal(new Vector3(20, 40, 0), art.localPosition);
        }

        [Fact]
        public void ScrollAndToggle_FollowTheirControls()
        {
            var scroll = Place<ScrollController>("List", c => c.gameObject.AddComponent<Scrollbar>());
            Engine.RunFrames(1);
            // Two Increase calls give 0.2, so each step is 0.1. Three Decrease calls then stop at
            // 0 rather than going below it.
            scroll.Increase();
            scroll.Increase();
            Assert.Equal(0.2f, scroll.GetComponent<Scrollbar>().value, 3);
            scroll.Decrease();
            scroll.Decrease();
            scroll.Decrease();
            Assert.Equal(0f, scroll.GetComponent<Scrollbar>().value, 3);

            var highlight = Place<HighlightToggle>("Tab", c =>
            {
                c.gameObject.AddComponent<Toggle>();
                c.OnColor = Color.yellow; c.OffColor = Color.gray;
                c.TargetGraphic = new GameObject("Bg").AddComponent<Image>();
            });
            Engine.RunFrames(1);
            // After the first frame the toggle's off colour is shown; switching isOn repaints the
            // target graphic straight away.
            Assert.Equal(Color.gray, highlight.TargetGraphic.color);
            highlight.GetComponent<Toggle>().isOn = true;
            Assert.Equal(Color.yellow, highlight.TargetGraphic.color);
        }
    }
}
