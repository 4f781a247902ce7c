/*
 * Exercises the game's shared helpers in a running scene: music groups and one-shot sounds, the
 * typewriter, script commands run or checked by AudioPlayer, the game calendar, tips, floating
 * texts, tweens, UI lookup by name and the light-and-darkness components. Each test builds what it
 * needs. It either places a component whose fields are set by name through Wire.Set before it
 * runs, or loads a panel through SharedRunner as Main does. It then advances time with
 * Engine.RunFrames or RunSeconds and asserts on the result. GameState.ResetGame comes first
 * wherever a test reads or changes game state, so cards, days and packs from other tests do not
 * leak in. The second class covers drops and the tracked-object registry inside a battle room.
 */
using System.Linq;
using CommonCode;
using SoulsGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Core helpers the game calls from its screens and rooms: music groups, the typewriter,
    /// script commands on cards, UI lookups by name and the darkness camera.</summary>
    public class CoreJobsTests : SceneTest
    {
        [Fact]
        public void MusicGroups_PlayAClipOfTheGroupByKey()
        {
            // The clip's name differs from the group key; the test only needs the group entry
            // keyed "boss" to hold it.
            var boss = AudioClip.Create("boss#1", 44100, 1, 44100, false);
            var entry = new KeyRefAudio { _key = "boss", _val = new RefAudioClip() };
            Wire.Set(entry._val, "_res", boss);
            // The three sources are separate named objects, so GameObject.Find("bgmSource") below
            // reaches the same source the manager plays through.
            var sound = Place<SoundManager>("sound", s =>
            {
                foreach (var name in new[] { "bgmSource", "ambSource", "sndSource" })
                    Wire.Set(s, name, new GameObject(name).AddComponent<AudioSource>());
                Wire.Set(s, "_bgmList", new[] { entry });
            });
            sound.PlayBgmGroup("boss", FadeMode.Fade);
            // Four seconds lets the fade finish before the clip and the current key are read.
            Engine.RunSeconds(4f);
            Assert.Equal("boss", sound.CurBgmGrpKey);
            Assert.Same(boss, GameObject.Find("bgmSource").GetComponent<AudioSource>().clip);
            // An unknown key keeps the group.
            sound.PlayBgmGroup("nothing", FadeMode.Fade);
            Assert.Equal("boss", sound.CurBgmGrpKey);
            // Every test ends the same way: any error logged during the test fails it, with all of
            // them joined one per line as the message.
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ShippedMusicAndSounds_PlayFromTheirFiles()
        {
            // Uses the shipped manager and its loaded files instead of clips wired by hand, so the
            // clip names come from the game's own data.
            var sound = SoundManager.Instance;
            sound.PlayBgmGroup("boss", FadeMode.Fade);
            Engine.RunSeconds(2f);
            var bgm = sound.transform.Find("bgmSource").GetComponent<AudioSource>();
            Assert.Equal("boss", bgm.clip.name);
            Assert.True(bgm.isPlaying);
            // RunCmds reports success as a bool; the one-shot is checked two frames later on the
            // effects source.
            Assert.True(AudioPlayer.RunCmds("snd parry"));
            Engine.RunFrames(2);
            Assert.Contains("parry", sound.transform.Find("sndSource").GetComponent<AudioSource>().PlayedOneShots.Select(c => c.name));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void TheLockGamesSounds_LoadTheirFilesThroughCfgBasePfb()
        {
            bool opened = false;
            // The callback only flips a flag, so the test can tell the lock opened once the right
            // press lands.
            CardDraw.ShowGameUi("unlock", (1, (System.Action)(() => opened = true)));
            var game = Object.FindObjectOfType<UiGame_Unlock>();
            // The list of one-shots is read once; Last() then gives the most recent sound after
            // each press.
            var played = SoundManager.Instance.transform.Find("sndSource").GetComponent<AudioSource>().PlayedOneShots;
            ScreensSZTests.PressAndRelease(game, false); // off the key's line: a miss
            Engine.RunFrames(1);
            // A missed press plays the failed-lock clip; only the second, on-line press plays the
            // open clip and fires the callback.
            Assert.Equal("openLockFailed", played.Last().name);
            ScreensSZTests.PressAndRelease(game, true);
            Engine.RunFrames(1);
            Assert.Equal("openLock", played.Last().name);
            Assert.True(opened);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void NewGameCardsCommand_GivesTheHerosStartingGroup()
        {
            // Reset first so the collection holds only what the command adds; the starting group
            // depends on the hero in PlayerStats, so that is set before the command runs.
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            Assert.True(AudioPlayer.RunCmds("addNewGameCards"));
            // Order matters too: three slashes then two heavy slashes, compared by skill id.
            Assert.Equal(new[] { "slash", "slash", "slash", "heavySlash", "heavySlash" },
                GameState.CardCollection.Select(c => c._cardSkill.id));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Typewriter_ShowsTheLineLetterByLetter_AndFinishShowsItAll()
        {
            var text = new GameObject("line").AddComponent<Text>();
            // Ten letters over one second is about one letter per tenth of a second.
            CardDraw.TypeText(text, "0123456789", 1f);
            Engine.RunSeconds(0.5f);
            // At 0.5 seconds about five letters are shown; the range 3 to 7 leaves room for frame
            // timing.
            Assert.InRange(text.text.Length, 3, 7);
            // The shown text is the expected prefix here: the check is that the full line begins
            // with what is on screen.
            Assert.StartsWith(text.text, "0123456789");
            // FinishTypewriter returns true while a line is still typing; the second call, after
            // the line is complete, returns false.
            Assert.True(CardDraw.FinishTypewriter(text));
            Assert.Equal("0123456789", text.text);
            Assert.False(CardDraw.FinishTypewriter(text));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Typewriter_ANewLineStopsTheLineStillTyping()
        {
            var text = new GameObject("line").AddComponent<Text>();
            CardDraw.TypeText(text, "first line", 1f);
            Engine.RunSeconds(0.2f);
            // The second line replaces the first midway; finishing at once must still report a
            // line in progress.
            CardDraw.TypeText(text, "second line", 1f);
            Assert.True(CardDraw.FinishTypewriter(text));
            // Two more seconds confirm the first line never resumes and overwrites the text.
            Engine.RunSeconds(2f);
            Assert.Equal("second line", text.text);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ScriptCommands_HealLevelUpAndAddCards()
        {
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_knight", 0);
            var merc = CardDraw.CreateCard("merc_militia", 0);
            // Half health makes the heal easy to trace: 0.5 + 0.2 = 0.7.
            merc._hpRate = 0.5f;
            GameState.CardCollection.Add(merc);

            // Two commands in one string, separated by a comma, both take effect.
            Assert.True(AudioPlayer.RunCmds("heal merc 0.2 noUi,addCard mon_goblin 2 1 noUi"));
            Assert.Equal(0.7f, merc._hpRate, 3);
            // addCard with mon_goblin and 2 leaves two goblin cards in the collection.
            Assert.Equal(2, GameState.CardCollection.Count(c => c.rObjCfg._id == "mon_goblin"));
            Assert.True(AudioPlayer.RunCmds("addSkillCard slash 2 noUi"));
            // Skill cards are counted apart from unit cards through rIsSkillCard.
            Assert.Equal(2, GameState.CardCollection.Count(c => c.rIsSkillCard && c._cardSkill.id == "slash"));
            // A card at its top level (one data row: level 0) is not levelled.
            GameState.PlayerStats._lv = 1;
            // A second knight in the collection is the target of the level-up command.
            var knight = CardDraw.CreateCard("hero_knight", 0);
            GameState.CardCollection.Add(knight);
            // The command still succeeds, yet the knight's level stays 0.
            Assert.True(AudioPlayer.RunCmds("cardLvUp hero_knight 1 noUi"));
            Assert.Equal(0, knight._lv);
            // The box is looked for after one frame, once the command has had a frame to build it.
            Assert.True(AudioPlayer.RunCmds("msgBox null 好"));
            Engine.RunFrames(1);
            Assert.NotNull(Object.FindObjectOfType<Ui_MsgBox>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void DateConditions_ReadTheGameCalendar()
        {
            GameState.ResetGame();
            // 360-day years of 30-day months: day 400 is year 1 (shown as 1323), month 2, day 11.
            GameState.DaysPast = 400;
            Assert.Equal((1323, 2, 11), GameState.CurrentDate);
            // Comma-separated conditions must all hold; a leading ! negates one, so the current
            // day passes >= but fails >.
            Assert.True(AudioPlayer.CheckCmds("isDate >= 1/2/11,!isDate > 1/2/11,isDaysPast > 399,isMonth 1/2,isDay 11"));
            // A date without its day is never met, and text months match as written.
            Assert.False(AudioPlayer.CheckCmds("isDate == 1/2,isMonth 02", false));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void TheTownShowsTheDateOfTheDaysPast()
        {
            GameState.ResetGame();
            GameState.DaysPast = 400; // a year of 360 days and a month of 30 on: year 1 (shown from 1322), month 2, day 11
            // The town position is registered and chosen as the stay, so the navigation bar has a
            // town to show the date for.
            GameState.SetWorldPos("town1", new Save_WorldPos { Id = "town1", _tag = "town" });
            GameState.StayWorldPos = "town1";
            var navi = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._navi.loaded).GetComponent<Ui_Navi>();
            // refresh rebuilds the bar's text from GameState before the date label is read.
            navi.refresh();
            // The expected text joins year, month and day with the shown markers; the day-400
            // trace gives 1323, 2 and 11.
            Assert.Equal("1323年2月11", navi.transform.Find("_showDate").GetComponent<Text>().text);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void TipCommand_ShowsItsWordsInTheTipBanner()
        {
            // The banner is loaded first; the command writes into its _frame/_msg text.
            var tip = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tip.loaded); // as Main makes it
            // With only a style word and no message, the command is refused.
            Assert.False(AudioPlayer.RunCmd("showTip red"));
            // The first word after showTip picks the style and the rest is the message; default
            // gives white text, checked below.
            Assert.True(AudioPlayer.RunCmd("showTip default the gate opens"));
            Engine.RunFrames(1);
            var msg = tip.transform.Find("_frame/_msg").GetComponent<Text>();
            Assert.Equal("the gate opens", msg.text);
            Assert.Equal(Color.white, msg.color);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void RandomNames_ComeFromTheLanguagesNameLists()
        {
            // Language picks which name list files are read.
            ConstantStrings.Language = "ChineseSimplified";
            // Lines are joined into one string so it holds every letter of every town name, and
            // each letter of a generated name can be checked against it.
            string town = string.Concat(Resources.Load<TextAsset>("townNames_ChineseSimplified").text.Split('\n'));
            // Twenty draws, since names are random and one draw could pass by chance.
            for (int i = 0; i < 20; i++)
            {
                // One letter of one town name joined to the rest of another.
                string name = ConstantStrings.GetRandomName();
                Assert.InRange(name.Length, 2, 3);
                Assert.All(name, c => Assert.Contains(c, town));
                Assert.False(string.IsNullOrEmpty(ConstantStrings.GetRandomLastName()));
            }
            // A language without lists names nobody.
            ConstantStrings.Language = "Klingon";
            // The fallback name returned when the language has no lists.
            Assert.Equal("无名", ConstantStrings.GetRandomName());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void FloatingMessages_OfOneSlotRiseOneAfterAnother()
        {
            // Counts live Text objects showing a message, so a text counts only while it exists.
            static int Shown(string m) => Object.FindObjectsOfType<Text>().Count(t => t.text == m);
            // Both messages use slot 7, so the second waits for the first.
            CardDraw.ShowFloatingMessage(Vector3.zero, "resist", Color.white, 1f, 7);
            CardDraw.ShowFloatingMessage(Vector3.zero, "poison", Color.yellow, 1f, 7);
            Engine.RunSeconds(0.8f);
            // After 0.8 seconds only the first is up; the second has not started.
            Assert.Equal((1, 0), (Shown("resist"), Shown("poison")));
            Engine.RunSeconds(0.8f);
            // By 1.6 seconds the first has ended and the second is showing.
            Assert.Equal(1, Shown("poison"));
            // Each text goes when its fade ends.
            Engine.RunSeconds(1.5f);
            Assert.Equal((0, 0), (Shown("resist"), Shown("poison")));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void FpsLabel_ShowsTheAverageRateOfEachInterval()
        {
            // The label lives on its own object; the component only writes to it.
            var label = new GameObject("fps").AddComponent<Text>();
            var fps = Place<Ui_Fps>("ui_fps", f => { f.FpsText = label; f.UpdateInterval = 0.5f; });
            Engine.RunSeconds(0.6f);
            // After 0.6 seconds one 0.5-second interval has ended; with frames of equal length the
            // average is 1/deltaTime, written with no decimals and followed by " FPS".
            Assert.Equal(string.Format("{0:F0} FPS", 1f / Time.deltaTime), label.text);
            // Without a label it turns itself off.
            var bare = Place<Ui_Fps>("bare");
            Engine.RunFrames(1);
            // One frame is enough for it to disable itself.
            Assert.False(bare.enabled);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void HsbScreenEffect_HandsItsValuesToTheShaderEachFrame()
        {
            var cam = MainCamera();
            // The camera is made inactive before the component is added, so its fields can be set
            // before Unity calls Awake and OnEnable, which run only when the object becomes
            // active.
            cam.SetActive(false);
            var hsb = cam.AddComponent<ScreenEffect_Hsb>();
            Wire.Set(hsb, "_h", 0.25f);
            Wire.Set(hsb, "_s", 0.5f);
            cam.SetActive(true);
            // Two frames let the effect create its material and pass the values on.
            Engine.RunFrames(2);
            Assert.Equal("Hidden/screenHsb", hsb.material.shader.name);
            // _b was never set, so 1 is its value unchanged.
            Assert.Equal((0.25f, 0.5f, 1f), (hsb.material.GetFloat("_h"), hsb.material.GetFloat("_s"), hsb.material.GetFloat("_b")));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void NextBattleBuff_AddsOncePerDay()
        {
            GameState.ResetGame();
            // Clears earlier buffs kept under the "bt" group, so the sums below start from zero.
            SharedRunner.ClearGroup("bt");
            var tip = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tip.loaded);
            // Day 3 is the day the first buffs are added.
            GameState.DaysPast = 3;
            Assert.True(AudioPlayer.RunCmd("buffNextBattle ally atk 10%"));
            // An ally buff and an enemy buff are separate entries, so both are accepted; 10% is a
            // percentage and 2 a flat amount.
            Assert.True(AudioPlayer.RunCmd("buffNextBattle enemy atk 2"));
            // The same buff again that day is refused with a tip; the next day it adds up.
            Assert.False(AudioPlayer.RunCmd("buffNextBattle ally atk 10%"));
            // The tip text is read one frame after the refusal.
            Engine.RunFrames(1);
            Assert.Equal("效果无法叠加", tip.transform.Find("_frame/_msg").GetComponent<Text>().text);
            GameState.DaysPast = 4;
            Assert.True(AudioPlayer.RunCmd("buffNextBattle ally atk 10%"));
            // Two 10% buffs on two days: 0.1 + 0.1 = 0.2 on the ally entry, key prefix 0.
            Assert.Equal(0.2f, SharedRunner.GetValue("bt", "0_atk").numPctAdd, 4);
            // The enemy entry, prefix 1, holds the flat 2 and no percentage.
            Assert.Equal((2f, 0f), SharedRunner.GetValue("bt", "1_atk"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AGlow_FadesInFollowsItsCasterAndFadesOutWhenItGoes()
        {
            var caster = new GameObject("caster");
            var glow = Place<LightDark_Light>("glow", l =>
            {
                // Alpha 0.8 is the target the fade-in reaches.
                l.GetComponent<SpriteRenderer>().color = new Color(1, 0.5f, 0, 0.8f);
                // Linear curves make the fade easy to bound.
                Wire.Set(l, "_curveFadeIn", AnimationCurve.Linear(0, 0, 1, 1));
                Wire.Set(l, "_curveFadeOut", AnimationCurve.Linear(0, 0, 1, 1));
            }, caster.transform);
            var sprite = glow.GetComponent<SpriteRenderer>();
            Engine.RunFrames(1);
            // After its first frame the glow no longer has the caster as parent, yet, as checked
            // below, it still follows the caster's position.
            Assert.Null(glow.transform.parent);
            Engine.RunSeconds(0.2f);
            Assert.Equal(0.8f, sprite.color.a, 3);
            // Moving the caster moves the glow on the next frame.
            caster.transform.position = new Vector3(3, 4, 0);
            Engine.RunFrames(1);
            Assert.Equal(new Vector3(3, 4, 0), glow.transform.position);

            // Destroying the caster starts the fade-out.
            Object.Destroy(caster);
            Engine.RunSeconds(0.3f);
            // Midway through the fade, the alpha sits between full and gone.
            Assert.InRange(sprite.color.a, 0.05f, 0.7f);
            Engine.RunSeconds(0.5f);
            // Unity's == on a destroyed object is true, so this checks the glow removed itself
            // once faded.
            Assert.True(glow == null);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AnEventWithALevelComesBackThatManyDaysAfterItWasSeen()
        {
            GameState.ResetGame();
            // Clears loaded entries so only the asset below is found.
            ConfigEntry.ClearAllEntries();
            // The asset's name carries the key, the trigger and the level, split by '#'; its first
            // list holds the conditions and the second the actions.
            ConfigEntry.ApplyAsset(new TextAsset("[\"isItemNum gold >= 1\"],[\"msg:? rest\"]") { name = "inn_rest#onEnterBd#2" });
            // One gold makes the condition hold.
            GameState.AddPack("gold", 1);

            // Level 2: it waits two days after being marked, and its conditions must hold.
            GameState.MarkEvent("inn_rest");
            // Right after marking, the event is not due.
            Assert.Null(ConfigEntry.FindEntryStrict(ConfigEntry.onEnterBd));
            GameState.DaysPast += 2;
            // Two days on, it is found again under its key.
            Assert.Equal("inn_rest", ConfigEntry.FindEntryStrict(ConfigEntry.onEnterBd).Key);
            GameState.AddPack("gold", -1);
            // Spending the gold breaks the condition, so the event is not found though it is due.
            Assert.Null(ConfigEntry.FindEntryStrict(ConfigEntry.onEnterBd));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AHeroSaysItsLineForAnEvent_InTheHeroTip()
        {
            var panel = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tipHero.loaded); // as Main makes it
            // Removing first keeps lines from earlier tests off the knight.
            EffectFunctionTestModule.RemoveHeroLuaFunctionInformation("hero_knight");
            EffectFunctionTestModule.AddHeroLuaFunctionInformation("hero_knight", "onKillElite", "为了荣耀", "");
            var knight = CardDraw.CreateCard("hero_knight", 0);
            // The line goes to the first slot of the panel.
            CardDraw.Speak(knight, "onKillElite");
            // An event without lines says nothing.
            CardDraw.Speak(knight, "onHpLow");
            // One second gives the panel time to show the line.
            Engine.RunSeconds(1f);
            Assert.Equal("为了荣耀", panel.transform.Find("slot0").GetComponent<Ui_TipHero_Slot>().SlotText.text);
            // The second slot stays hidden, since onHpLow had no line.
            Assert.False(panel.transform.Find("slot1").gameObject.activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void RotationAndPanelAlphaTweens_FollowTheirCurves()
        {
            var spin = Place<TweenRot>("spin", t =>
            {
                // The starting angle is 10, and the target of 90 is added to it.
                t.transform.localEulerAngles = new Vector3(0, 0, 10);
                Wire.Set(t, "_to", new Vector3(0, 0, 90));
                // Each tween gets an empty end event, so finishing invokes nothing else.
                Wire.Set(t, "_onEnd", new UnityEngine.Events.UnityEvent());
            });
            var panel = Place<TweenAlpha_uGui>("panel", t =>
            {
                // The panel starts at alpha 0.
                Wire.Set(t, "_from", 0f);
                Wire.Set(t, "_onEnd", new UnityEngine.Events.UnityEvent());
            });
            Engine.RunFrames(1);
            // One frame in, alpha has barely moved.
            Assert.InRange(panel.GetComponent<CanvasGroup>().alpha, 0f, 0.1f);
            Engine.RunSeconds(0.5f);
            // Relative: added to the angle it started at.
            Assert.InRange(spin.transform.localEulerAngles.z, 50f, 60f);
            // Halfway through, the alpha is about half.
            Assert.InRange(panel.GetComponent<CanvasGroup>().alpha, 0.45f, 0.6f);
            Engine.RunSeconds(1f);
            // The end angle is 10 + 90 = 100.
            Assert.Equal(100f, spin.transform.localEulerAngles.z, 3);
            Assert.Equal(1f, panel.GetComponent<CanvasGroup>().alpha);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void RotationHelpers_HoldAWorldAngleAndOrbitTheParent()
        {
            var pivot = new GameObject("pivot");
            // The label is asked to keep a world angle of 30, whatever its parent does.
            var label = Place<Ex_FixRot>("label", f => Wire.Set(f, "_angles", new Vector3(0, 0, 30)), pivot.transform);
            // The moon starts 10 units from the pivot along local x.
            var moon = Place<Ex_RotAroundLocal>("moon", null, pivot.transform);
            moon.transform.localPosition = new Vector3(10, 0, 0);
            // Turning the pivot by 45 would swing the label too if it did not hold its angle.
            pivot.transform.eulerAngles = new Vector3(0, 0, 45);
            Engine.RunSeconds(1f);
            // 90 degrees a second about the parent's up axis; the label keeps its world angle.
            Assert.Equal(30f, label.transform.eulerAngles.z, 3);
            // Orbiting keeps the distance at 10.
            Assert.Equal(10f, Vector3.Distance(moon.transform.position, pivot.transform.position), 3);
            // After a quarter turn about up, the x offset of 10 has moved to z; the range allows
            // for frame timing.
            Assert.InRange(Mathf.Abs(moon.transform.localPosition.z), 9.5f, 10f);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AHintOnAPanel_ShowsItsTextAboveTheElement()
        {
            // The hint's text is looked up in this language.
            LangPack.rwLang = "ChineseSimplified";
            // The message box supplies ui_showTip and ui_hideTip.
            var box = CardDraw.ShowMessageBox("t", "m", null, true, null, null);
            var hint = Place<Ex_DataComp>("hint", d =>
            {
                d.transform.position = new Vector3(100, 50, 0);
                // The first datum is the text key and the second the height above the element.
                Wire.Set(d, "_data", new[] { new Ex_DataComp_pair { _dataStr = "exit" }, new Ex_DataComp_pair { _dataStr = "20" } });
            });
            // The handler a pointer-enter trigger calls.
            box.ui_showTip(hint);
            Engine.RunFrames(2);
            var tip = Object.FindObjectOfType<Ui_FloatTip>();
            // 50 + 20 = 70: the frame sits 20 units above the element.
            Assert.Equal(new Vector3(100, 70, 0), tip.transform.Find("_frame").position);
            // The key is shown translated, not as written.
            Assert.Contains(tip.GetComponentsInChildren<Text>(), t => t.text == "退出");
            box.ui_hideTip();
            // Hiding deactivates the tip at once.
            Assert.False(tip.gameObject.activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AFlame_FlickersBetweenItsBrightnesses()
        {
            var caster = new GameObject("torch");
            var flame = Place<LightDark_Flame>("flame", l =>
            {
                Wire.Set(l, "_curveFadeIn", AnimationCurve.Linear(0, 0, 1, 1));
                Wire.Set(l, "_curveFadeOut", AnimationCurve.Linear(0, 0, 1, 1));
                // A brightness range of 0.3 to 0.9 and a flicker speed of 3.
                Wire.Set(l, "_bright", new ValMinMax(0.3f, 0.9f));
                Wire.Set(l, "_flareSpeed", 3f);
            }, caster.transform);
            // 0.3 seconds lets the fade-in finish before sampling.
            Engine.RunSeconds(0.3f);
            var seen = new System.Collections.Generic.HashSet<float>();
            for (int i = 0; i < 30; i++)
            {
                Engine.RunFrames(1);
                float a = flame.GetComponent<SpriteRenderer>().color.a;
                // Each sampled alpha must stay within the brightness range.
                Assert.InRange(a, 0.3f, 0.9f);
                seen.Add(a);
            }
            // More than ten distinct values in thirty frames shows the brightness keeps changing.
            Assert.True(seen.Count > 10);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void UiByName_GetsMessagesAndIsDestroyed()
        {
            var box = CardDraw.ShowMessageBox("t", "m", null, true, null, null);
            Engine.RunFrames(1);
            // The box is found by its name.
            Assert.Same(box, LayerUtil.GetUi("ui_msgBox"));
            LayerUtil.SendUiMessage("ui_msgBox", "refresh", null);
            // Unity destroys objects at the end of a frame, so the lookup is checked two frames
            // later.
            LayerUtil.DestroyUi("ui_msgBox");
            Engine.RunFrames(2);
            Assert.Null(LayerUtil.GetUi("ui_msgBox"));
            // An empty name refreshes every live panel; a name nobody has is ignored.
            LayerUtil.RefreshUi("");
            // Destroying a name nobody has logs no error, as the final check shows.
            LayerUtil.DestroyUi("ui_none");
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Darkness_FollowsTheMainCamera_AndTakesALightPreset()
        {
            var main = MainCamera().GetComponent<Camera>();
            // The darkness camera must copy this size, which is changed below.
            main.orthographicSize = 5;
            // A darkness of 128 gives an ambient blend of 0.5, and the sight of 3 becomes
            // LightAlpha.
            var cfg = new LightCfg { _id = "cave", _darkness = 128, _exCharSight = 3, _amb = Color.red };
            // Layer 8 is the only layer the darkness camera draws.
            var dark = Place<LightDark>("dark", d => { Wire.Set(d, "_lightCfgs", new[] { cfg }); Wire.Set(d, "_layer", new[] { (LayerKind)8 }); });
            // Placing the component makes it the instance.
            Assert.Same(dark, LightDark.Instance);
            LightDark.Instance.changeLight("cave");
            Assert.Equal(0.5f, dark.ambientBlend);
            Assert.Equal(3f, dark.LightAlpha);
            Assert.Equal(Color.red, RenderSettings.ambientLight);
            // The main camera's size changes after setup to check that the darkness camera follows
            // it.
            main.orthographicSize = 8;
            Engine.RunFrames(1);
            // The darkness camera is a child, so the component's own object is skipped.
            var cam = dark.GetComponentsInChildren<Camera>().First(c => c.gameObject != dark.gameObject);
            Assert.Equal(8, cam.orthographicSize);
            // One bit set for layer 8: 1 << 8 = 256.
            Assert.Equal(1 << 8, cam.cullingMask);
            // It draws into a texture, which the image below shows.
            Assert.NotNull(cam.targetTexture);
            // A screen image shows what the darkness camera draws.
            var image = Place<LightDark_ToImage>("darkImage");
            Engine.RunFrames(1);
            Assert.Same(cam.targetTexture, image.GetComponent<RawImage>().texture);
            // An unknown preset lights everything.
            dark.changeLight("none");
            // A blend of 1 means no darkness.
            Assert.Equal(1f, dark.ambientBlend);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    /// <summary>
    /// Drop and registry tests inside a battle room made by NewRoom.
    /// </summary>
    public class CoreDropTests : BattleTest
    {
        [Fact]
        public void DroppedItemsAndSouls_FlyToThePlayerIntoThePack()
        {
            // NewRoom provides enemies; the first is the spot to drop from.
            NewRoom();
            Game_XObj goblin = Game_XObj.OtherTeamObjs.First();
            // A rare item drop and a soul drop of 3, both with 400 as the last argument.
            var sword = CardDraw.DropItem(goblin.transform.position, "sword", true, 400f);
            var soul = CardDraw.DropSoul(goblin.transform.position, 1, 3, 400f);
            // Prefab names show which drop was made: rare for the sword, blue for the soul.
            Assert.Equal(("drop_rare(Clone)", "drop_soulBlue(Clone)"), (sword.name, soul.name));
            // 2.5 seconds lets both reach the player and be picked up.
            Engine.RunSeconds(2.5f);
            Assert.True(sword == null && soul == null);
            // One sword and three blue souls end up in the pack.
            Assert.Equal((1, 3), (GameState.GetPackCount("sword"), GameState.GetPackCount("soulBlue")));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void TrackedObjects_AnIdleUnitIsPrunedAsFinished_OtherEntriesStayUntilRemoved()
        {
            NewRoom();
            // A fresh registry, apart from any in the game.
            var registry = new TrackedObjectRegistry();
            registry.AddTrackedObject(Game_XObj.OtherTeamObjs.First());
            // The same unit is added twice.
            registry.AddTrackedObject(Game_XObj.OtherTeamObjs.First());
            // Any object, here a string, can be tracked.
            registry.AddTrackedObject("note");
            // Pruning drops the idle unit as finished and leaves the note: count 1.
            Assert.Equal(1, registry.PruneAndCount());
            registry.RemoveTrackedObject("note");
            // Removing the note empties the registry.
            Assert.Equal(0, registry.TrackedCount);
        }
    }
}
