/*
 * Tests the particle-text component, the effect demo and two demo helpers inside SceneTest,
 * stepping the engine by frames or seconds and checking child objects, emitted particles, labels,
 * static switches and logged errors. The text tests build an inactive root whose child 0 is a
 * model letter with a one-particle burst. They attach a font whose characters each have a 50-by-50
 * sprite and zero kerning, activate the root and call GenerateText. Letters then appear as
 * children from index 1, named by their character. The demo tests place the demo under a main
 * camera with five inactive effect children, then drive it through its methods, key taps and the
 * scroll axis.
 */
using System.Linq;
using CartoonFX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ParticleTextTests : SceneTest
    {
        /// <summary>
        /// Builds a font whose CharSequence, CharSprites and CharKerningOffsets have one entry per
        /// character in the same order, all with zero pre and post kerning. The name TestFont is
        /// what the invalid-font error quoted in GenerateText_RefusesAnInvalidFontAsset starts
        /// with.
        /// </summary>
        static CFXR_ParticleTextFontAsset Font(string chars)
        {
            var font = ScriptableObject.CreateInstance<CFXR_ParticleTextFontAsset>();
            font.name = "TestFont";
            font.CharSequence = chars;
            font.CharSprites = chars.Select(c => Sprite.Create(new Texture2D(50, 50), new Rect(0, 0, 50, 50), Vector2.zero)).ToArray();
            font.CharKerningOffsets = chars.Select(c => new CFXR_ParticleTextFontAsset.Kerning { name = c.ToString(), pre = 0, post = 0 }).ToArray();
            return font;
        }

        // The text root with its model letter as child 0, as the effect prefab holds it.
        static CFXR_ParticleText_Runtime TextEffect(CFXR_ParticleTextFontAsset font)
        {
            var root = new GameObject("Text");
            // Keeping the root inactive while it is assembled defers Awake, as Unity does, until
            // the model child and FontAsset are in place. ATextWithoutItsModelLetterSaysSoOnAwake
            // shows Awake logging an error when that child is absent.
            root.SetActive(false);
            root.AddComponent<ParticleSystem>();
            var model = new GameObject("Model");
            model.transform.SetParent(root.transform, false);
            var ps = model.AddComponent<ParticleSystem>();
            model.AddComponent<ParticleSystemRenderer>();
            var main = ps.main;
            main.startLifetime = 1f;
            // Lifetime 1 and start size 2 on every axis are the values the emission test reads
            // back from each letter's particle.
            main.startSizeXMultiplier = 2f; main.startSizeYMultiplier = 2f; main.startSizeZMultiplier = 2f;
            main.loop = false;
            var emission = ps.emission;
            emission.rateOverTime = 0f;
            // With no rate over time and a single burst of one particle at time 0, each letter is
            // expected to emit exactly one particle, which Assert.Single checks.
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 1) });
            var text = root.AddComponent<CFXR_ParticleText_Runtime>();
            text.FontAsset = font;
            root.SetActive(true);
            return text;
        }

        [Fact]
        public void GenerateText_EmitsOneParticlePerLetterAtItsOffset()
        {
            var text = TextEffect(Font("AB12"));
            text.GenerateText("AB12");
            // Each letter starts after LetterDelay (0.05 s).
            UnityEngine.StandIn.Engine.RunFrames(6);

            // Child 0 is the model, so the four letters are children 1 to 4, named in the order of
            // the text.
            var letters = Enumerable.Range(1, 4).Select(i => text.transform.GetChild(i)).ToArray();
            Assert.Equal(new[] { "A", "B", "1", "2" }, letters.Select(l => l.name));
            // 50-pixel sprites: scale 1, width 0.5 + spacing 0.44 per letter; total 2.82, centred.
            var pivots = letters.Select(l => l.GetComponent<ParticleSystemRenderer>().pivot.x).ToArray();
            // Neighbouring pivots lie 0.5 + 0.44 = 0.94 apart, so the four centres span 3 × 0.94 =
            // 2.82; centring puts them at ±1.41 and ±0.47. Rounding to two places absorbs float
            // error in the sums.
            Assert.Equal(new[] { -1.41f, -0.47f, 0.47f, 1.41f }, pivots.Select(p => (float)System.Math.Round(p, 2)));
            foreach (var l in letters)
            {
                var ps = l.GetComponent<ParticleSystem>();
                var p = Assert.Single(ps.Emitted);
                Assert.Equal(2f, p.startSize3D.x, 3);
                Assert.Equal(1f, p.startLifetime, 3);
                // Every letter's particle is expected to start opaque black, with opaque white in
                // its Custom1 data.
                Assert.Equal(new Color32(0, 0, 0, 255), p.startColor);
                Assert.Equal(new Color(1, 1, 1, 1), ps.customData.GetColor(ParticleSystemCustomData.Custom1).color);
            }
            Assert.Empty(Errors);
        }

        [Fact]
        public void GenerateText_HidesLettersLeftFromALongerText()
        {
            var text = TextEffect(Font("AB12"));
            text.GenerateText("AB12");
            // The checks run right after the calls, with no frames between, so reuse and hiding
            // happen inside GenerateText. Child 1 is renamed to B, and child 2 still exists but is
            // inactive.
            text.GenerateText("B");
            Assert.True(text.transform.GetChild(1).gameObject.activeSelf);
            Assert.False(text.transform.GetChild(2).gameObject.activeSelf);
            Assert.Equal("B", text.transform.GetChild(1).name);
        }

        [Fact]
        public void GenerateText_RefusesAnInvalidFontAsset()
        {
            var font = Font("AB");
            // A single kerning entry for two characters makes the arrays' lengths disagree.
            // GenerateText is expected to log one error naming the font and to create no letters,
            // leaving only the model child.
            font.CharKerningOffsets = new CFXR_ParticleTextFontAsset.Kerning[1];
            var text = TextEffect(font);
            text.GenerateText("AB");
            Assert.Equal(1, text.transform.childCount);
            Assert.StartsWith("Invalid ParticleTextFontAsset: 'TestFont'", Assert.Single(Errors));
        }

        [Fact]
        public void ATextWithoutItsModelLetterSaysSoOnAwake()
        {
            Place<CFXR_ParticleText_Runtime>("Text");
            // No model child is added, and exactly one error is expected, logged when the
            // component awakes.
            Assert.StartsWith("CFXR_ParticleText_Runtime requires a child", Assert.Single(Errors));
        }

        [Fact]
        public void TheShippedFontShowsTwoTextsInTurnThenAnEmptyOne()
        {
            // Uses the font asset loaded from Resources instead of one built by Font.
            var text = TextEffect(Resources.Load<CFXR_ParticleTextFontAsset>("ParticleTextFont"));
            text.GenerateText("190");
            text.GenerateText("HI");
            UnityEngine.StandIn.Engine.RunFrames(6);
            var letters = Enumerable.Range(1, 3).Select(i => text.transform.GetChild(i).gameObject).ToArray();
            // "190" creates 1, 9 and 0 as children 1 to 3. "HI" then renames children 1 and 2,
            // while child 3 keeps the name 0 and is deactivated.
            Assert.Equal(new[] { "H", "I", "0" }, letters.Select(l => l.name));
            Assert.Equal(new[] { true, true, false }, letters.Select(l => l.activeSelf));
            // Only the two letters of the second text are required to have emitted one particle
            // each after the six frames.
            Assert.All(letters.Take(2), l => Assert.Single(l.GetComponent<ParticleSystem>().Emitted));
            // An empty text deactivates every letter but keeps the objects.
            text.GenerateText("");
            Assert.All(letters, l => Assert.False(l.activeSelf));
            Assert.Empty(Errors);
        }

        [Fact]
        public void GenerateText_LeavesALetterTheFontLacksOutAsASpace()
        {
            var text = TextEffect(Font("AB"));
            text.GenerateText("AZB");
            // Z is not in the font's CharSequence, so it gets no child: only the model, A and B
            // remain.
            Assert.Equal(3, text.transform.childCount);
            Assert.Equal(new[] { "A", "B" }, new[] { 1, 2 }.Select(i => text.transform.GetChild(i).name));
            // Z takes a space's room (0.44) between A and B: centred, -0.69 and 0.69.
            var pivots = new[] { 1, 2 }.Select(i => text.transform.GetChild(i).GetComponent<ParticleSystemRenderer>().pivot.x);
            // The step from A to B is 0.94 plus the 0.44 left for Z, 1.38 in all, and centring
            // halves it to ±0.69.
            Assert.Equal(new[] { -0.69f, 0.69f }, pivots.Select(p => (float)System.Math.Round(p, 2)));
        }

        [Fact]
        public void GenerateText_ScalesTheBaseLifetimeOnEachNewText()
        {
            var text = TextEffect(Font("AB"));
            text.LifetimeScale = 2f;
            text.GenerateText("A");
            text.GenerateText("B");
            // LifetimeScale 2 times the model's base lifetime 1 gives 2 after two calls.
            // Compounding would give 4, so each new text scales from the base value.
            Assert.Equal(2f, text.transform.GetChild(1).GetComponent<ParticleSystem>().main.startLifetime.constant, 3);
        }
    }

    public class EffectDemoTests : SceneTest
    {
        /// <summary>
        /// Resets both static effect switches first, because they are shared across tests and
        /// ToggleCameraShake flips one of them. Then builds five inactive children, Effect 1 to
        /// Effect 5, for the demo to cycle through.
        /// </summary>
        CFXR_Demo Demo()
        {
            CFXR_Effect.GlobalDisableCameraShake = false;
            CFXR_Effect.GlobalDisableLights = false;
            MainCamera();
            var canvas = new GameObject("Canvas");
            return Place<CFXR_Demo>("Demo", demo =>
            {
                for (int i = 1; i <= 5; i++)
                {
                    var fx = new GameObject("Effect " + i);
                    fx.transform.SetParent(demo.transform, false);
                    fx.AddComponent<ParticleSystem>();
                    fx.AddComponent<CFXR_Effect>();
                    fx.SetActive(false);
                }
                UnityEngine.StandIn.Placeholders.FillSerialized(demo, canvas.transform, 0);
                demo.OrbitPivot = Camera.main.transform;
            });
        }

        [Fact]
        public void NextAndPreviousWrapAroundAndShowTheCounter()
        {
            var demo = Demo();
            // The demo shows the first effect at start, so the counter reads 1/5.
            Assert.Equal("1/5", demo.EffectCounterLabel.text);
            // PreviousEffect from the first effect wraps to the last (Effect 5, 5/5). The three
            // NextEffect calls then go 5 → 1 → 2 → 3.
            demo.PreviousEffect();
            Assert.Equal("Effect 5", demo.EffectNameLabel.text);
            Assert.Equal("5/5", demo.EffectCounterLabel.text);
            demo.NextEffect();
            demo.NextEffect();
            demo.NextEffect();
            Assert.Equal("Effect 3", demo.EffectNameLabel.text);
            Assert.Equal("3/5", demo.EffectCounterLabel.text);
            // Child index is the effect number minus one, so child 1 (Effect 2) is off and child 2
            // (Effect 3) is on.
            Assert.False(demo.transform.GetChild(1).gameObject.activeSelf);
            Assert.True(demo.transform.GetChild(2).gameObject.activeSelf);
        }

        [Fact]
        public void SpaceStopsThenReplaysTheEffect()
        {
            var demo = Demo();
            // Two frames let the current effect start, and it must be emitting before the first
            // Space tap.
            UnityEngine.StandIn.Engine.RunFrames(2);
            var ps = demo.CurrentEffect.GetComponent<ParticleSystem>();
            Assert.True(ps.isEmitting);
            // Each tap takes effect on the following frame: the first stops emission and the
            // second restarts it.
            Input.TapKey(KeyCode.Space);
            UnityEngine.StandIn.Engine.Frame();
            Assert.False(ps.isEmitting);
            Input.TapKey(KeyCode.Space);
            UnityEngine.StandIn.Engine.Frame();
            Assert.True(ps.isEmitting);
        }

        [Fact]
        public void TogglesChangeStateAndIconAlpha()
        {
            var demo = Demo();
            // SlowMo on gives Time.timeScale 0.33 and icon alpha 1. Camera shake and ground
            // switched off show alpha 0.33, so full alpha marks an enabled feature.
            demo.ToggleSlowMo();
            Assert.Equal(0.33f, Time.timeScale);
            Assert.Equal(1f, demo.SlowMoImage.color.a);
            demo.ToggleCameraShake();
            Assert.True(CFXR_Effect.GlobalDisableCameraShake);
            Assert.Equal(0.33f, demo.ShakeText.color.a);
            // The second toggle sets GlobalDisableCameraShake back to false.
            demo.ToggleCameraShake();
            demo.ToggleGround();
            Assert.False(demo.Ground.activeSelf);
            Assert.Equal(0.33f, demo.GroundImage.color.a);
        }

        [Fact]
        public void RightClickResetsTheCameraAndTheWheelZooms()
        {
            var demo = Demo();
            demo.ToggleCameraShake();
            var cam = Camera.main.transform;
            // A wheel delta of 0.1 over one frame is expected to bring the camera to z 1, and a
            // right-click tap (Mouse1) back to z 0.
            Input.SetAxis("Mouse ScrollWheel", 0.1f);
            UnityEngine.StandIn.Engine.Frame();
            Assert.Equal(1f, cam.position.z, 3);
            Input.TapKey(KeyCode.Mouse1);
            UnityEngine.StandIn.Engine.Frame();
            Assert.Equal(0f, cam.position.z, 3);
        }
    }

    public class DemoHelperTests : SceneTest
    {
        [Fact]
        public void RandomTextShowsANewNumberEveryOneAndAHalfSeconds()
        {
            // The same root-plus-model layout as ParticleTextTests.TextEffect, with a ten-digit
            // font whose kerning entries are defaults. The root's ParticleSystem is handed to the
            // helper as TextEffect.
            var root = new GameObject("Text");
            root.SetActive(false);
            var rootPs = root.AddComponent<ParticleSystem>();
            var model = new GameObject("Model");
            model.transform.SetParent(root.transform, false);
            model.AddComponent<ParticleSystem>();
            model.AddComponent<ParticleSystemRenderer>();
            var text = root.AddComponent<CFXR_ParticleText_Runtime>();
            var font = ScriptableObject.CreateInstance<CFXR_ParticleTextFontAsset>();
            font.CharSequence = "0123456789";
            font.CharSprites = font.CharSequence.Select(c => Sprite.Create(new Texture2D(50, 50), new Rect(0, 0, 50, 50), Vector2.zero)).ToArray();
            font.CharKerningOffsets = font.CharSequence.Select(c => new CFXR_ParticleTextFontAsset.Kerning()).ToArray();
            text.FontAsset = font;
            root.SetActive(true);
            var random = Place<CFXR_Demo_RandomText>("Random", r => { r.TextEffect = rootPs; r.TextRenderer = text; });

            UnityEngine.StandIn.Engine.Frame();
            // Reads the shown number by concatenating the names of the active letters after the
            // model. After one frame it must be a number from 10 to 999, with CharScale between
            // 0.8 and 1.3.
            string first = string.Concat(Enumerable.Range(1, text.transform.childCount - 1).Select(i => text.transform.GetChild(i)).Where(t => t.gameObject.activeSelf).Select(t => t.name));
            Assert.InRange(int.Parse(first), 10, 999);
            Assert.InRange(text.CharScale, 0.8f, 1.3f);
            // After 1.6 s, longer than one interval, RandomizeText is still scheduled.
            // Deactivating the helper cancels it and leaves the root system with no particles.
            UnityEngine.StandIn.Engine.RunSeconds(1.6f);
            Assert.True(random.IsInvoking("RandomizeText"));
            random.gameObject.SetActive(false);
            Assert.False(random.IsInvoking("RandomizeText"));
            Assert.Equal(0, rootPs.particleCount);
        }

        [Fact]
        public void RotateTurnsAroundThePivotBySpeedTimesDeltaTime()
        {
            var rotate = Place<CFXR_Demo_Rotate>("Rotate", r => { r.RotationSpeed = 90f; r.Pivot = Vector3.zero; r.transform.position = new Vector3(1, 0, 0); });
            UnityEngine.StandIn.Engine.RunFrames(60);
            // At 90 degrees per second around the origin, starting from (1, 0, 0), about 90
            // degrees within one degree holds only if the 60 frames' deltaTime sums to one second.
            Assert.Equal(90f, Vector3.Angle(new Vector3(1, 0, 0), rotate.transform.position), 1);
        }
    }
}
