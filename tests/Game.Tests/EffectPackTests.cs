/*
 * Drives the effect components in a running scene and checks their positions, lifetimes and UI
 * text. The components covered are pooling, the legacy demo, rotators, light fades and flickers,
 * projectiles, launchers, orbit cameras, beams, the turret demo and the effect library. Fx builds
 * prefab assets that stay out of the scene and finds live instances by exact name, so clones are
 * looked up with the "(Clone)" suffix. Each test places components, advances the engine by frames
 * or seconds, and then asserts. Several expected values follow from box colliders one unit deep: a
 * face sits half a unit in front of the box's centre.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Prefab assets as a scene references them: outside the scene until instantiated.</summary>
    static class Fx
    {
        /// <summary>
        /// Each component type is listed under "$type" by its full name, so a type must resolve
        /// from that name. The result is an asset that Live never returns, because Live only
        /// searches scene objects.
        /// </summary>
        public static GameObject Prefab(string name, params Type[] components) =>
            Prefabs.Build(new JObject { ["name"] = name, ["components"] = new JArray(components.Select(t => new JObject { ["$type"] = t.FullName })) }, name);

        /// <summary>
        /// An empty array means no instance is alive, which the tests use to confirm that something
        /// was destroyed.
        /// </summary>
        public static GameObject[] Live(string name) => Engine.AllGameObjects().Where(g => g.name == name).ToArray();
    }

    public class SpawnSystemTests : SceneTest
    {
        /// <summary>
        /// The frame after placement lets the spawner preload its copies before any request. The
        /// prefab is returned because GetNextObject is keyed by the prefab asset, not by the pool.
        /// </summary>
        static (CFX_SpawnSystem, GameObject) Pool(int count, bool roundRobin, bool expand)
        {
            // The prefab carries an auto-destruct component so the test can check that pooled
            // copies were switched to deactivate only.
            var prefab = Fx.Prefab("Spark", typeof(ParticleSystem), typeof(CFX_AutoDestructShuriken));
            var pool = Place<CFX_SpawnSystem>("Spawner", s =>
            {
                s.prefabs = new[] { prefab }; s.preloadCounts = new[] { count };
                s.UseRoundRobin = roundRobin; s.AutoExpandPool = expand;
            });
            Engine.Frame();
            return (pool, prefab);
        }

        [Fact]
        public void PreloadsInactiveCopiesThatOnlyDeactivateAndHandsThemOutInTurn()
        {
            // This pool has two copies, no round robin and no expansion.
            var (pool, prefab) = Pool(2, false, false);
            Assert.True(CFX_SpawnSystem.AllObjectsLoaded);
            Assert.Equal(2, pool.transform.childCount);
            Assert.All(pool.GetComponentsInChildren<CFX_AutoDestructShuriken>(true), a => Assert.True(a.DeactivateOnly));
            var a1 = CFX_SpawnSystem.GetNextObject(prefab);
            var b = CFX_SpawnSystem.GetNextObject(prefab);
            Assert.True(a1.activeSelf);
            Assert.NotSame(a1, b);
            // The third request returns the first copy even though it is still active: with two
            // copies the order runs 0, 1, 0.
            Assert.Same(a1, CFX_SpawnSystem.GetNextObject(prefab));
        }

        [Fact]
        public void RoundRobinSkipsActiveCopiesAndExpandsWhenAllAreBusy()
        {
            // There is one copy, with round robin and expansion on. The first request takes that
            // copy and makes it active, so the second finds none free and adds a new child, giving
            // two children.
            var (pool, prefab) = Pool(1, true, true);
            var first = CFX_SpawnSystem.GetNextObject(prefab);
            var second = CFX_SpawnSystem.GetNextObject(prefab);
            Assert.NotSame(first, second);
            Assert.Equal(2, pool.transform.childCount);
        }

        [Fact]
        public void RoundRobinWithoutExpandingGivesNothingWhenAllAreBusy()
        {
            // Without expansion, a request that finds every copy busy returns null.
            var (_, prefab) = Pool(1, true, false);
            CFX_SpawnSystem.GetNextObject(prefab);
            Assert.Null(CFX_SpawnSystem.GetNextObject(prefab));
        }

        [Fact]
        public void UnloadDestroysThePoolAndLaterRequestsAreRefused()
        {
            var (pool, prefab) = Pool(2, false, false);
            // The frame lets Unity's deferred Destroy remove the copies. After that a request for
            // the unloaded prefab gives null and logs exactly one error.
            CFX_SpawnSystem.UnloadObjects(prefab);
            Engine.Frame();
            Assert.Equal(0, pool.transform.childCount);
            Assert.Null(CFX_SpawnSystem.GetNextObject(prefab));
            Assert.Single(Errors);
        }

        [Fact]
        public void AFinishedPooledEffectGoesBackToThePool()
        {
            // Stopping with StopEmittingAndClear leaves no particles, so the auto-destruct
            // component ends the effect within 0.6 s. Because the pool set it to deactivate only,
            // the object is switched off. The truthiness check confirms it was not destroyed, so
            // it can be handed out again.
            var (_, prefab) = Pool(1, false, false);
            var fx = CFX_SpawnSystem.GetNextObject(prefab);
            Engine.Frame();
            fx.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            Engine.RunSeconds(0.6f);
            Assert.False(fx.activeSelf);
            Assert.True(fx);
        }
    }

    public class LegacyDemoTests : SceneTest
    {
        /// <summary>
        /// The rotation flag is static and shared with other tests, so it is set here. The three
        /// child effects loop and start inactive; the test expects the demo to sort them by name as
        /// Aura, Blast, Fire.
        /// </summary>
        CFX_Demo_New Demo()
        {
            MainCamera().transform.position = new Vector3(0, 1, -10);
            CFX_Demo_RotateCamera.RotationEnabled = true;
            var canvas = new GameObject("Canvas");
            return Place<CFX_Demo_New>("Demo", demo =>
            {
                foreach (var n in new[] { "Fire", "Aura", "Blast" })
                {
                    var fx = new GameObject(n);
                    fx.transform.SetParent(demo.transform, false);
                    var main = fx.AddComponent<ParticleSystem>().main;
                    main.loop = true;
                    fx.SetActive(false);
                }
                Placeholders.FillSerialized(demo, canvas.transform, 0);
            });
        }

        [Fact]
        public void EffectsAreSortedByNameAndArrowKeysWrap()
        {
            var demo = Demo();
            // The first effect by name is Aura, and the counter is one-based with two digits.
            // LeftArrow from the first wraps to the last (Fire), and OnNextEffect from Fire wraps
            // back to 01/03.
            Assert.Equal("Aura", demo.NameLabel.text);
            Assert.Equal("01/03", demo.CounterLabel.text);
            Input.TapKey(KeyCode.LeftArrow);
            Engine.Frame();
            Assert.Equal("Fire", demo.NameLabel.text);
            demo.OnNextEffect();
            Assert.Equal("01/03", demo.CounterLabel.text);
        }

        [Fact]
        public void AClickOnTheGroundSpawnsTheEffectThatStopsAndRemovesItself()
        {
            var demo = Demo();
            // The camera sits at (0,1,-10), and the centre ray runs along z at height 1. The
            // ground box at z 5 has its near face at 4.5, so the effect should spawn at (0,1,4.5).
            var ground = (BoxCollider)demo.GroundCollider;
            ground.size = new Vector3(10, 10, 1);
            ground.transform.position = new Vector3(0, 1, 5);
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            var spawned = Fx.Live("Aura(Clone)").Single();
            Assert.Equal(new Vector3(0, 1, 4.5f), spawned.transform.position);
            Assert.NotNull(spawned.GetComponent<CFX_AutoStopLoopedEffect>());
            // By 3 s the auto-stop component has ended emission, but the clone stays until its
            // particles die.
            Engine.RunSeconds(3f);
            Assert.False(spawned.GetComponent<ParticleSystem>().isEmitting);
            // Gone once its last particles (5 s lifetime) have died.
            Engine.RunSeconds(5.5f);
            Assert.Empty(Fx.Live("Aura(Clone)"));
        }

        [Fact]
        public void TogglesSwitchGroundSlowMotionAndCameraRotation()
        {
            var demo = Demo();
            // The tertiary panel image and the secondary label drop to alpha 0.33 when their
            // toggles go off. Time.timeScale is global, so the second slow-motion toggle restores
            // 1 and later tests run at full speed.
            demo.OnToggleGround();
            Assert.False(demo.GroundRenderer.enabled);
            Assert.Equal(0.33f, demo.TertiaryPanelImage.color.a);
            demo.OnToggleSlowMo();
            Assert.Equal(0.33f, Time.timeScale);
            demo.OnToggleCamera();
            Assert.False(CFX_Demo_RotateCamera.RotationEnabled);
            Assert.Equal(0.33f, demo.SecondaryPanelLabel.color.a);
            demo.OnToggleSlowMo();
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void TheWheelMovesTheCameraOneUnitAndTheMiddleButtonPutsItBack()
        {
            Demo();
            // A wheel value of -0.3 moves the camera back a full unit, from z -10 to -11, and the
            // middle button returns it to its starting z.
            Input.SetAxis("Mouse ScrollWheel", -0.3f);
            Engine.Frame();
            Assert.Equal(-11f, Camera.main.transform.position.z, 3);
            Input.TapKey(KeyCode.Mouse2);
            Engine.Frame();
            Assert.Equal(-10f, Camera.main.transform.position.z, 3);
        }
    }

    public class EffectBehaviourTests : SceneTest
    {
        [Fact]
        public void AutoRotatorsTurnByTheirSpeedPerSecond()
        {
            // The first rotator turns 90° in one second at 90°/s. The second, left at its
            // defaults, is expected to reach 40° about y.
            var cfx = Place<CFX_AutoRotate>("A", r => r.RotationSpeed = new Vector3(0, 90, 0));
            var cfx2 = Place<CFX2_AutoRotate>("B");
            Engine.RunSeconds(1f);
            Assert.Equal(90f, cfx.transform.eulerAngles.y, 1);
            Assert.Equal(40f, cfx2.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void EpicAndMagicRotationsTurnInLocalOrWorldSpace()
        {
            // Local space multiplies the spin after the tilt, and world space multiplies it
            // before. With a 90° tilt about x the two results differ, so each assertion tells the
            // spaces apart.
            var tilted = Quaternion.Euler(90, 0, 0);
            var local = Place<EpicToonFX.BRAVOVIORotation>("L", r => { r.RotationSpeed = new Vector3(0, 0, 90); r.transform.rotation = tilted; });
            var world = Place<MagicArsenal.MagicRotation>("W", r => { r.RotationSpeed = new Vector3(0, 0, 90); r.Space = MagicArsenal.MagicRotation.RotationSpace.World; r.transform.rotation = tilted; });
            Engine.RunSeconds(1f);
            Assert.Equal(0f, Quaternion.Angle(tilted * Quaternion.Euler(0, 0, 90), local.transform.rotation), 1);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 0, 90) * tilted, world.transform.rotation), 1);
        }

        [Fact]
        public void AutoStopStopsTheLoopAndTheDemoMoverAfterItsDelay()
        {
            // The object stays inactive while its components are added, so ResetDelay is already 1
            // when enabling starts them together. At 0.9 s the system still emits; at 1.1 s it has
            // stopped and the mover is disabled.
            var go = new GameObject("Loop");
            go.SetActive(false);
            go.AddComponent<ParticleSystem>();
            var mover = go.AddComponent<CFX_Demo_Translate>();
            go.AddComponent<CFX_AutoStopLoopedEffect>().ResetDelay = 1f;
            go.SetActive(true);
            Engine.RunSeconds(0.9f);
            Assert.True(go.GetComponent<ParticleSystem>().isEmitting);
            Engine.RunSeconds(0.2f);
            Assert.False(go.GetComponent<ParticleSystem>().isEmitting);
            Assert.False(mover.enabled);
        }

        [Fact]
        public void AnEmptyHolderDestroysItself()
        {
            // With a child the holder survives a frame. After the child is destroyed, two frames
            // are needed: one for Destroy to take effect and one for the holder to notice and
            // remove itself.
            var holder = Place<CFX_AutodestructWhenNoChildren>("Holder");
            var child = new GameObject("Child");
            child.transform.SetParent(holder.transform);
            Engine.Frame();
            Assert.True(holder);
            UnityEngine.Object.Destroy(child);
            Engine.RunFrames(2);
            Assert.False(holder);
        }

        [Fact]
        public void LightFadeWaitsItsDelayThenFadesAndDestroys()
        {
            // The light starts at intensity 2 and is disabled during the 0.5 s delay. At 1 s it is
            // half way through its 1 s fade, so 2 × 0.5 = 1. By 1.6 s the fade ended at 1.5 s and
            // DestroyOnFinish has removed the component.
            var fade = Place<CFX_LightIntensityFade>("Light", f =>
            {
                f.GetComponent<Light>().intensity = 2f;
                f.StartDelay = 0.5f; f.FadeDuration = 1f; f.DestroyOnFinish = true;
            });
            var light = fade.GetComponent<Light>();
            Assert.False(light.enabled);
            Engine.RunSeconds(1f);
            Assert.True(light.enabled);
            Assert.Equal(1f, light.intensity, 1);
            Engine.RunSeconds(0.6f);
            Assert.False(fade);
        }

        [Fact]
        public void EpicLightFadeRemovesTheLightAndMagicLightFadeTheObject()
        {
            // At 0.1 s the epic light is expected near half of 2. By 0.25 s its Light component is
            // removed while the object stays, whereas the magic fade has destroyed its whole
            // object.
            var epic = Place<EpicToonFX.BRAVOVIOLightFade>("Epic", f => f.gameObject.AddComponent<Light>().intensity = 2f);
            var magic = Place<MagicArsenal.MagicLightFade>("Magic", f => f.gameObject.AddComponent<Light>().intensity = 2f);
            Engine.RunSeconds(0.1f);
            Assert.InRange(epic.GetComponent<Light>().intensity, 0.9f, 1.1f);
            Engine.RunSeconds(0.15f);
            Assert.Null(epic.GetComponent<Light>());
            Assert.True(epic);
            Assert.False(magic);
        }

        /// <summary>
        /// Each case gives the multiplier expected at a quarter phase. Sine peaks at 1, the
        /// triangle is at 0, square is 1, sawtooth equals the phase 0.25 and its inverse 0.75, and
        /// an unknown name leaves the colour unscaled.
        /// </summary>
        [Theory]
        [InlineData("sin", 1f)]
        [InlineData("tri", 0f)]
        [InlineData("sqr", 1f)]
        [InlineData("saw", 0.25f)]
        [InlineData("inv", 0.75f)]
        [InlineData("other", 1f)]
        public void FlickerScalesTheColourByItsWaveform(string waveform, float factor)
        {
            // At game time 0.5 s with frequency 0.5 the phase is a quarter.
            var flicker = Place<MagicArsenal.MagicLightFlicker>("Flicker", f => { f.gameObject.AddComponent<Light>().color = new Color(1, 0.5f, 0, 1); f.waveform = waveform; });
            Engine.RunFrames(30);
            // Only green is checked. It starts at 0.5, so the expected value is factor × 0.5, for
            // example 0.125 for "saw".
            Assert.Equal(factor * 0.5f, flicker.GetComponent<Light>().color.g, 3);
        }

        [Fact]
        public void NoiseFlickerStaysWithinItsAmplitude()
        {
            // Noise changes every frame, so the check runs over 20 frames. With offset 1 and
            // amplitude 0.5, red must stay within 1 ± 0.5.
            var flicker = Place<MagicArsenal.MagicLightFlicker>("Flicker", f => { f.gameObject.AddComponent<Light>(); f.waveform = "noise"; f.amplitude = 0.5f; f.offset = 1f; });
            for (int i = 0; i < 20; i++)
            {
                Engine.Frame();
                Assert.InRange(flicker.GetComponent<Light>().color.r, 0.5f, 1.5f);
            }
        }

        [Fact]
        public void DemoMoversTravelAtTheirSpeed()
        {
            // At 6 units per second, both movers cover 6 units in one second. The straight one,
            // with no rotation, ends at z 6; the random one picks a direction whose x and y are
            // expected to be non-negative with an AxisScale of one.
            var straight = Place<CFX_Demo_Translate>("Straight", t => { t.moveSpeed = 6f; t.RotationScale = Vector3.zero; });
            var random = Place<CFX_Demo_RandomDirectionTranslate>("Random", t => { t.Speed = 6f; t.AxisScale = Vector3.one; });
            Engine.RunSeconds(1f);
            Assert.Equal(6f, straight.transform.position.z, 2);
            Assert.Equal(6f, random.transform.position.magnitude, 2);
            Assert.True(random.transform.position.x >= 0 && random.transform.position.y >= 0);
        }

        [Fact]
        public void TheDemoCameraCirclesItsTargetWhileRotationIsOn()
        {
            CFX_Demo_RotateCamera.RotationEnabled = true;
            // The camera starts 5 units behind the target on -z. At 90°/s one second is a quarter
            // turn, bringing it to x -5, and it holds there while the static flag is off. The flag
            // is set back at the end because other tests share it.
            var cam = Place<CFX_Demo_RotateCamera>("Cam", c => { c.Target = new GameObject("Target").transform; c.RotationSpeed = 90f; c.transform.position = new Vector3(0, 0, -5); });
            Engine.RunSeconds(1f);
            Assert.Equal(-5f, cam.transform.position.x, 2);
            CFX_Demo_RotateCamera.RotationEnabled = false;
            Engine.RunSeconds(1f);
            Assert.Equal(-5f, cam.transform.position.x, 2);
            CFX_Demo_RotateCamera.RotationEnabled = true;
        }

        [Fact]
        public void ThreadFixClearsTheSystemsAndReplaysThemAFrameLater()
        {
            // Half a second of play gives the system particles. Adding the fix clears them and
            // stops emission at once, and two frames later the system emits again.
            var go = new GameObject("Fx");
            var ps = go.AddComponent<ParticleSystem>();
            Engine.RunSeconds(0.5f);
            Assert.NotEqual(0, ps.particleCount);
            go.AddComponent<CFX_ShurikenThreadFix>();
            Assert.Equal(0, ps.particleCount);
            Assert.False(ps.isEmitting);
            Engine.RunFrames(2);
            Assert.True(ps.isEmitting);
        }

        [Fact]
        public void AutoDestroyPSWaitsTheDurationAndOneLifetime()
        {
            // The object is kept inactive so duration and lifetime are set before the system
            // starts. It is destroyed after duration plus one lifetime, 1 + 0.5 = 1.5 s, so it is
            // alive at 1.4 s and gone at 1.6 s.
            var go = new GameObject("Burst");
            go.SetActive(false);
            var main = go.AddComponent<ParticleSystem>().main;
            main.duration = 1f; main.startLifetime = 0.5f;
            go.AddComponent<AutoDestroyPS>();
            go.SetActive(true);
            Engine.RunSeconds(1.4f);
            Assert.True(go);
            Engine.RunSeconds(0.2f);
            Assert.False(go);
        }

        [Fact]
        public void PitchRandomizerVariesThePitchByUpToItsPercent()
        {
            // Ten percent of pitch 2 is 0.2, giving the 1.8–2.2 range. The inequality checks that
            // the pitch actually changed.
            var r = Place<EpicToonFX.BRAVOVIOPitchRandomizer>("Sound", p => { p.gameObject.AddComponent<AudioSource>().pitch = 2f; p.randomPercent = 10f; });
            Engine.Frame();
            Assert.InRange(r.GetComponent<AudioSource>().pitch, 1.8f, 2.2f);
            Assert.NotEqual(2f, r.GetComponent<AudioSource>().pitch);
        }

        [Fact]
        public void EpicLoopRespawnsTheEffectWithItsLightAndSoundOff()
        {
            // Each spawned copy has its Light and AudioSource disabled. After RespawnDelay the old
            // copy is replaced, so only one is ever live.
            var prefab = Fx.Prefab("Boom", typeof(Light), typeof(AudioSource));
            Place<EpicToonFX.BRAVOVIOLoopScript>("Loop", l => { l.EffectPrefab = prefab; l.RespawnDelay = 1f; });
            Engine.Frame();
            var first = Fx.Live("Boom(Clone)").Single();
            Assert.False(first.GetComponent<Light>().enabled);
            Assert.False(first.GetComponent<AudioSource>().enabled);
            Engine.RunSeconds(1f);
            var second = Fx.Live("Boom(Clone)").Single();
            Assert.NotSame(first, second);
        }

        [Fact]
        public void MagicLoopDestroysAndRespawnsTheEffectEachDelay()
        {
            // After EffectDelay the first copy is destroyed and exactly one new copy replaces it.
            var prefab = Fx.Prefab("Spell");
            Place<MagicArsenal.MagicLoopScript>("Loop", l => { l.effectPrefab = prefab; l.EffectDelay = 1f; });
            Engine.Frame();
            var first = Fx.Live("Spell(Clone)").Single();
            Engine.RunSeconds(1f);
            Assert.False(first);
            Assert.Single(Fx.Live("Spell(Clone)"));
        }
    }

    public class ProjectileTests : SceneTest
    {
        /// <summary>
        /// The box is 10 × 10 and one unit deep, centred on "at", so its near face lies at at.z −
        /// 0.5. The tag lets a test mark the box as destructible.
        /// </summary>
        internal static GameObject Wall(Vector3 at, string tag = "Untagged")
        {
            var wall = new GameObject("Wall") { tag = tag };
            wall.transform.position = at;
            wall.AddComponent<BoxCollider>().size = new Vector3(10, 10, 1);
            return wall;
        }

        [Fact]
        public void EpicProjectileSphereCastsItsStepAndOnHitSpawnsTheImpactAndLetsTheTrailGo()
        {
            // The wall centred at 1.5 has its face at 1.
            Wall(new Vector3(0, 0, 1.5f));
            var projectile = Place<BRAVOVIOProjectileScript>("Shot", p =>
            {
                p.gameObject.AddComponent<ParticleSystem>();
                p.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
                var body = p.gameObject.AddComponent<Rigidbody>();
                // Gravity is off so the shot flies straight along z at 60 units per second. Each
                // step is sphere-cast, which is why the hit lands at the face instead of past it.
                body.useGravity = false; body.velocity = new Vector3(0, 0, 60);
                p.HitEffect = Fx.Prefab("Impact");
                p.TrailEffect = Fx.Prefab("Fire Trail", typeof(ParticleSystem));
                p.LaunchEffect = Fx.Prefab("Flash");
                p.SurfaceOffset = 0.15f;
            });
            Engine.Frame();
            Assert.True(projectile);
            Assert.Single(Fx.Live("Flash(Clone)"));
            var trail = Fx.Live("Fire Trail(Clone)").Single();
            // The wall's face is at z 1; a 0.5 sphere touches it at 0.5, less the surface offset.
            Engine.RunFrames(2);
            // On the hit the projectile is destroyed and the trail is unparented so it can finish.
            // About 2 s later the trail and the launch flash are gone, while the impact remains.
            Assert.False(projectile);
            var impact = Fx.Live("Impact(Clone)").Single();
            Assert.Equal(0.35f, impact.transform.position.z, 3);
            Assert.Null(trail.transform.parent);
            Engine.RunSeconds(2.1f);
            Assert.False(trail);
            Assert.Empty(Fx.Live("Flash(Clone)"));
            Assert.True(impact);
        }

        [Fact]
        public void MagicProjectileCollisionSpawnsTheImpactDestroysDestructiblesAndKeepsNamedTrailParts()
        {
            // The crate is tagged Destructible. "Sparks" is a child of the trail prefab and is
            // listed in ChildObjects, so it is expected to outlive the projectile.
            var crate = Wall(new Vector3(0, 0, 2), "Destructible");
            var trailPrefab = Fx.Prefab("Trail");
            var sparks = new GameObject("Sparks");
            sparks.transform.SetParent(trailPrefab.transform, false);
            var projectile = Place<MagicProjectileScript>("Shot", p =>
            {
                p.trailEffect = trailPrefab;
                p.ImpactEffect = Fx.Prefab("Impact");
                p.ChildObjects = new[] { sparks };
            });
            Engine.Frame();
            var hit = new Collision { collider = crate.GetComponent<Collider>() };
            // The second collision message must not add a second impact: only one Impact clone is
            // expected. The live "Sparks" is the one from the instantiated trail, because prefab
            // children are not in the scene.
            projectile.SendMessage("OnCollisionEnter", hit);
            projectile.SendMessage("OnCollisionEnter", hit);
            Engine.Frame();
            Assert.False(projectile);
            Assert.False(crate);
            Assert.Single(Fx.Live("Impact(Clone)"));
            Assert.Single(Fx.Live("Sparks"));
        }
    }

    public class LauncherTests : SceneTest
    {
        /// <summary>
        /// The trail field is set by reflection because the magic script names it trailEffect and
        /// the epic one TrailEffect. The trail prefab's name is what the HUDs are expected to
        /// display.
        /// </summary>
        static GameObject Projectile<T>(string name, string trail) where T : Component
        {
            var prefab = Fx.Prefab(name, typeof(Rigidbody), typeof(T));
            var script = prefab.GetComponent<T>();
            script.GetType().GetField(typeof(T) == typeof(MagicProjectileScript) ? "trailEffect" : "TrailEffect").SetValue(script, Fx.Prefab(trail));
            return prefab;
        }

        /// <summary>
        /// The HUD writes into the Text child of the title object, so the test keeps that child to
        /// read it.
        /// </summary>
        static Text Hud(string name, out GameObject title)
        {
            title = new GameObject(name);
            var text = new GameObject("Text").AddComponent<Text>();
            text.transform.SetParent(title.transform, false);
            return text;
        }

        [Fact]
        public void EpicHudShowsTheCurrentProjectileAndTheLauncherStepsAndFires()
        {
            MainCamera();
            var text = Hud("Title", out var title);
            var hud = Place<EpicToonFX.BRAVOVIOButtonScript>("Hud", h => h.MenuTitle = title);
            var launcher = Place<EpicToonFX.BRAVOVIOFireProjectile>("BRAVOVIOFireProjectile", l =>
            {
                l.projectiles = new[] { Projectile<BRAVOVIOProjectileScript>("Fireball", "FireTrail"), Projectile<BRAVOVIOProjectileScript>("Iceball", "IceTrail") };
                l.selectedProjectileButton = hud;
            });
            Engine.Frame();
            // The label shows the current projectile's trail name. RightArrow steps forward and A
            // steps back, each needing two frames before the text updates. A centre click fires
            // the selected Iceball at 50 units per second along z.
            Assert.Equal("FireTrail", text.text);
            Input.TapKey(KeyCode.RightArrow);
            Engine.RunFrames(2);
            Assert.Equal("IceTrail", text.text);
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            var shot = Fx.Live("Iceball(Clone)").Single();
            Assert.Equal(new Vector3(0, 0, 50), shot.GetComponent<Rigidbody>().velocity);
            Input.TapKey(KeyCode.A);
            Engine.RunFrames(2);
            Assert.Equal("FireTrail", text.text);
        }

        // A click at the screen centre fires the projectile along the camera's view.
        static GameObject FireAtCentre(string clone)
        {
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            return Fx.Live(clone).Single();
        }

        [Fact]
        public void EpicShotFliesToTheWallHitsItAndSpawnsItsImpact()
        {
            MainCamera();
            // At 50 units per second, 6 frames at 1/60 s are 0.1 s, which puts the shot near z 5.
            // The wall at z 10 has its face at 9.5, where the impact should appear.
            ProjectileTests.Wall(new Vector3(0, 0, 10));
            var prefab = Projectile<BRAVOVIOProjectileScript>("Fireball", "FireTrail");
            prefab.GetComponent<BRAVOVIOProjectileScript>().HitEffect = Fx.Prefab("Impact");
            Place<EpicToonFX.BRAVOVIOFireProjectile>("BRAVOVIOFireProjectile", l => l.projectiles = new[] { prefab });
            Engine.Frame();
            var shot = FireAtCentre("Fireball(Clone)");
            Engine.RunFrames(6);
            Assert.InRange(shot.transform.position.z, 4f, 6f);
            Engine.RunSeconds(0.2f);
            Assert.False(shot);
            Assert.Equal(9.5f, Fx.Live("Impact(Clone)").Single().transform.position.z, 1);
        }

        [Fact]
        public void MagicShotsDestroyTheCrateThenHitTheWallBehindIt()
        {
            MainCamera();
            var wall = ProjectileTests.Wall(new Vector3(0, 0, 10));
            // The crate in front is destroyed together with the first shot, leaving one impact.
            // The second shot reaches the untagged wall, which survives, and the total becomes two
            // impacts.
            var crate = ProjectileTests.Wall(new Vector3(0, 0, 5), "Destructible");
            var prefab = Projectile<MagicProjectileScript>("Bolt", "BoltTrail");
            prefab.AddComponent<SphereCollider>();
            prefab.GetComponent<MagicProjectileScript>().ImpactEffect = Fx.Prefab("Impact");
            Place<MagicArsenal.MagicFireProjectile>("MagicFireProjectile", l => l.projectilePrefabs = new[] { prefab });
            Engine.Frame();
            var shot = FireAtCentre("Bolt(Clone)");
            Engine.RunSeconds(0.2f);
            Assert.False(shot);
            Assert.False(crate);
            Assert.Single(Fx.Live("Impact(Clone)"));
            shot = FireAtCentre("Bolt(Clone)");
            Engine.RunSeconds(0.3f);
            Assert.False(shot);
            Assert.True(wall);
            Assert.Equal(2, Fx.Live("Impact(Clone)").Length);
        }

        [Fact]
        public void MagicHudShowsTheCurrentProjectileAndNoShotLeavesFromOverTheButtons()
        {
            MainCamera();
            var text = Hud("HudRoot", out var root);
            // HitWidth and HitHeight mark the button area, and clicks inside it must not fire.
            // LeftArrow from the first projectile wraps to Orb.
            var hud = Place<MagicArsenal.MagicButtonScript>("Hud", h => { h.HudRoot = root; h.HitWidth = 100; h.HitHeight = 50; });
            Place<MagicArsenal.MagicFireProjectile>("MagicFireProjectile", l =>
            {
                l.projectilePrefabs = new[] { Projectile<MagicProjectileScript>("Bolt", "BoltTrail"), Projectile<MagicProjectileScript>("Orb", "OrbTrail") };
                l.hudButtons = hud;
            });
            Engine.Frame();
            Assert.Equal("BoltTrail", text.text);
            Input.TapKey(KeyCode.LeftArrow);
            Engine.RunFrames(2);
            Assert.Equal("OrbTrail", text.text);
            // The top-left corner of the screen is over the button.
            Input.mousePosition = new Vector3(10, Screen.height - 10, 0);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            Assert.Empty(Fx.Live("Orb(Clone)"));
        }
    }

    public class OrbitCameraTests : SceneTest
    {
        [Fact]
        public void EpicOrbitTurnsWithTheMouseWhileTheLeftButtonIsHeldClampsPitchAndZooms()
        {
            // One frame before any input puts the camera at its rest pose: yaw 0, 5 units from the
            // target at the origin.
            var orbit = Place<EpicToonFX.BRAVOVIOMouseOrbit>("Camera", o => o.Target = new GameObject("Target").transform);
            Engine.Frame();
            // All three axes are set before the same frame. Mouse Y -100 pins the pitch at the
            // clamp, and the wheel takes the distance from 5 to 4.
            Input.PressKey(KeyCode.Mouse0);
            Input.SetAxis("Mouse X", 1f);
            Input.SetAxis("Mouse Y", -100f);
            Input.SetAxis("Mouse ScrollWheel", 0.2f);
            Engine.Frame();
            // Yaw speed 120 x distance 5 x 0.02; the pitch clamps at 80; the wheel takes 1 unit.
            Assert.Equal(12f, orbit.transform.eulerAngles.y, 2);
            Assert.Equal(80f, orbit.transform.eulerAngles.x, 2);
            Assert.Equal(4f, orbit.transform.position.magnitude, 3);
            Input.ReleaseKey(KeyCode.Mouse0);
            Input.SetAxis("Mouse X", 0f);
            Engine.Frame();
            // Released, it coasts on: the velocity eases off by deltaTime x SmoothSpeed.
            Assert.InRange(orbit.transform.eulerAngles.y, 23f, 24f);
        }

        [Fact]
        public void MagicOrbitTurnsOnlyWhileTheRightButtonIsHeld()
        {
            // Without the right button, Mouse X is ignored for two frames. Holding it gives the
            // same 12° as the epic orbit (120 × 5 × 0.02).
            var orbit = Place<MagicArsenal.MagicDragMouseOrbit>("Camera", o => o.Target = new GameObject("Target").transform);
            Input.SetAxis("Mouse X", 1f);
            Engine.RunFrames(2);
            Assert.Equal(0f, orbit.transform.eulerAngles.y, 2);
            Assert.Equal(5f, orbit.transform.position.magnitude, 3);
            Input.PressKey(KeyCode.Mouse1);
            Engine.Frame();
            Assert.Equal(12f, orbit.transform.eulerAngles.y, 2);
            // Its own ClampAngle holds the pitch at MinPitch (-20).
            Input.SetAxis("Mouse Y", 100f);
            Engine.Frame();
            // Euler angles read back in 0–360, so a pitch of -20 appears as 340.
            Assert.Equal(340f, orbit.transform.eulerAngles.x, 2);
        }

        [Fact]
        public void BothOrbitsStopInFrontOfAWallBetweenTheTargetAndTheCamera()
        {
            // The wall at z -2 is one unit deep, so its face toward the target is at -1.5. Both
            // orbits would rest 5 units back on -z, so the wall blocks them.
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(0, 0, -2);
            wall.AddComponent<BoxCollider>().size = new Vector3(20, 20, 1);
            var target = new GameObject("Target").transform;
            var epic = Place<EpicToonFX.BRAVOVIOMouseOrbit>("Epic", o => o.Target = target);
            var magic = Place<MagicArsenal.MagicDragMouseOrbit>("Magic", o => o.Target = target);
            Engine.RunFrames(5);
            // The wall's near face lies 1.5 from the target: the camera comes in to it, not behind it.
            Assert.Equal(new Vector3(0, 0, -1.5f), epic.transform.position);
            Assert.Equal(new Vector3(0, 0, -1.5f), magic.transform.position);
        }
    }

    public class BeamTests : SceneTest
    {
        /// <summary>
        /// Each wall is 20 × 20 and one unit deep, so its face toward -z lies at z − 0.5.
        /// </summary>
        static void Wall(float z) { var w = new GameObject("Wall"); w.transform.position = new Vector3(0, 0, z); w.AddComponent<BoxCollider>().size = new Vector3(20, 20, 1); }

        [Fact]
        public void MouseBeamRunsFromTheCasterToShortOfTheHitWhileHeldAndSwitchesWithTheArrows()
        {
            // The wall's face is at 9.5, and the offset slider set to 0.5 pulls the beam's end
            // back to 9.
            MainCamera().transform.position = new Vector3(0, 0, -10);
            Wall(10);
            var beam = Place<MagicArsenal.MagicBeamScript>("Caster", b =>
            {
                b.SpellPrefabs = new[] { Fx.Prefab("Ray", typeof(LineRenderer)), Fx.Prefab("Lightning", typeof(LineRenderer)) };
                b.startPrefabs = new[] { Fx.Prefab("Start"), Fx.Prefab("Start") };
                b.endPrefabs = new[] { Fx.Prefab("End"), Fx.Prefab("End") };
                b.nameLabel = new GameObject("Label").AddComponent<Text>();
                b.offsetSlider = new GameObject("Offset").AddComponent<Slider>();
                b.scrollSpeedSlider = new GameObject("Scroll").AddComponent<Slider>();
                b.scrollSpeedSlider.maxValue = 10;
            });
            // The scene wires the sliders to the demo's handlers.
            beam.offsetSlider.onValueChanged.AddListener(_ => beam.OnOffsetSliderUpdated());
            beam.scrollSpeedSlider.onValueChanged.AddListener(_ => beam.ReadWidthFromSlider());
            Engine.Frame();
            Assert.Equal("Ray", beam.nameLabel.text);
            // On start the demo sets the scroll slider to 8 out of 10. After one frame at 1/60 s
            // the texture offset becomes -8/60.
            Assert.Equal(8f, beam.scrollSpeedSlider.value);
            beam.offsetSlider.value = 0.5f;
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Input.PressKey(KeyCode.Mouse0);
            Engine.Frame();
            var line = Fx.Live("Ray(Clone)").Single().GetComponent<LineRenderer>();
            Assert.Equal(new Vector3(0, 0, 9f), line.GetPosition(1));
            Assert.Equal(new Vector3(0, 0, 9f), Fx.Live("End(Clone)").Single().transform.position);
            Assert.Equal(3f, line.sharedMaterial.mainTextureScale.x, 3);
            Assert.Equal(-8f / 60f, line.sharedMaterial.mainTextureOffset.x, 4);
            // Releasing the button removes the beam within two frames.
            Input.ReleaseKey(KeyCode.Mouse0);
            Engine.RunFrames(2);
            Assert.Empty(Fx.Live("Ray(Clone)"));
            Input.TapKey(KeyCode.RightArrow);
            Engine.Frame();
            Assert.Equal("Lightning", beam.nameLabel.text);
            Input.TapKey(KeyCode.A);
            // A and LeftArrow are tapped in the same frame, yet the label is expected to move back
            // only one step, from Lightning to Ray.
            Input.TapKey(KeyCode.LeftArrow);
            Engine.Frame();
            Assert.Equal("Ray", beam.nameLabel.text);
        }

        [Fact]
        public void StaticBeamSpawnsOnEnableStopsAtTheHitAndGoesOnDisable()
        {
            // The wall's face is at 4.5, so HitOffset 0.5 ends the beam at 4. With the raycast
            // off, the beam runs its full BeamLength of 20. Disabling the object removes the line,
            // start and end copies.
            Wall(5);
            var beam = Place<MagicArsenal.MagicBeamStatic>("Beam", b =>
            {
                b.BeamPrefab = Fx.Prefab("Line", typeof(LineRenderer));
                b.StartEffectPrefab = Fx.Prefab("Start");
                b.EndEffectPrefab = Fx.Prefab("End");
                b.HitOffset = 0.5f; b.BeamLength = 20f;
            });
            Engine.RunFrames(2);
            var line = beam.GetComponentInChildren<LineRenderer>();
            Assert.Equal(new Vector3(0, 0, 4f), line.GetPosition(1));
            Assert.Equal(new Vector3(0, 0, 4f), Fx.Live("End(Clone)").Single().transform.position);
            beam.UseRaycast = false;
            Engine.RunFrames(2);
            Assert.Equal(new Vector3(0, 0, 20f), line.GetPosition(1));
            beam.gameObject.SetActive(false);
            Engine.Frame();
            Assert.Empty(Fx.Live("Line(Clone)").Concat(Fx.Live("Start(Clone)")).Concat(Fx.Live("End(Clone)")));
        }

        [Fact]
        public void StaticBeamWithoutAStartEffectTurnsItsEndEffectBackToTheBeamsOrigin()
        {
            // With no start effect and no HitOffset set, the end sits on the face at 4.5 and turns
            // to face the origin (forward z -1). No error may be logged.
            Wall(5);
            Place<MagicArsenal.MagicBeamStatic>("Beam", b =>
            {
                b.BeamPrefab = Fx.Prefab("Line", typeof(LineRenderer));
                b.EndEffectPrefab = Fx.Prefab("End");
            });
            Engine.RunFrames(2);
            Assert.Empty(Errors);
            var end = Fx.Live("End(Clone)").Single().transform;
            Assert.Equal(new Vector3(0, 0, 4.5f), end.position);
            Assert.Equal(-1f, end.forward.z, 3);
        }
    }

    public class TurretDemoTests : SceneTest
    {
        /// <summary>
        /// The wall at z 10 is wide enough to catch any aim. Shots are expected to spawn at the
        /// muzzle point (0,1,0).
        /// </summary>
        DemoShooting Turret()
        {
            var cam = MainCamera();
            cam.transform.position = new Vector3(0, 0, -10);
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(0, 0, 10);
            wall.AddComponent<BoxCollider>().size = new Vector3(40, 40, 1);
            return Place<DemoShooting>("Turret", d =>
            {
                d.MainCamera = cam.GetComponent<Camera>();
                d.RayDistance = 100f;
                d.Prefabs = new[] { Fx.Prefab("Rocket"), Fx.Prefab("Laser") };
                d.SpawnPoint = new GameObject("Muzzle");
                d.SpawnPoint.transform.position = new Vector3(0, 1, 0);
                d.ShotAnimation = d.gameObject.AddComponent<Animation>();
                d.ShotAnimation.clip = new AnimationClip { name = "Recoil" };
            });
        }

        [Fact]
        public void ClickFiresTheCurrentPrefabFromTheSpawnPointAndTheTurretAimsAtTheMouse()
        {
            var turret = Turret();
            // A mouse at three quarters of the width aims right of centre, so the turret's forward
            // must gain positive x. The click plays the recoil animation and a "Fire rate:" label
            // is drawn.
            Input.mousePosition = new Vector3(Screen.width * 0.75f, Screen.height / 2f, 0);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            Assert.Equal(new Vector3(0, 1, 0), Fx.Live("Rocket(Clone)").Single().transform.position);
            Assert.True(turret.ShotAnimation.isPlaying);
            Assert.True(turret.transform.forward.x > 0.1f);
            Assert.Contains("Fire rate:", GUI.Labels);
        }

        [Fact]
        public void HoldingDSwitchesEveryFourTenthsAndTheRightButtonFiresAtTheSliderRate()
        {
            Turret();
            // Holding D for 0.5 s covers one switch at 0.4 s, selecting Laser. Slider 0 is set to
            // 0.25, and one second with the right button held is expected to give 4 or 5 lasers;
            // the range allows for frame rounding.
            Input.PressKey(KeyCode.D);
            Engine.RunSeconds(0.5f);
            Input.ReleaseKey(KeyCode.D);
            GUI.DragSlider(0, 0.25f);
            Engine.Frame();
            Input.PressKey(KeyCode.Mouse1);
            Engine.RunSeconds(1f);
            Assert.Empty(Fx.Live("Rocket(Clone)"));
            Assert.InRange(Fx.Live("Laser(Clone)").Length, 4, 5);
        }

        [Fact]
        public void AShotFliesAlongTheTurretsAimAndItsHitEffectLandsOnTheWall()
        {
            var turret = Turret();
            // The spawn point is reparented keeping its world position, so it turns with the
            // turret.
            turret.SpawnPoint.transform.SetParent(turret.transform, true);
            var shot = Fx.Prefab("Bolt", typeof(ParticleSystem), typeof(ParticleCollisionInstance));
            var ps = shot.GetComponent<ParticleSystem>();
            var main = ps.main; main.loop = false; main.startSpeed = 20f;
            var emission = ps.emission; emission.rateOverTime = 0f; emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 1) });
            // One particle bursts at 20 units per second. World collision with lifetimeLoss 1 ends
            // it on the wall, and collision messages let ParticleCollisionInstance spawn the
            // spark, detached from the emitter.
            var collision = ps.collision; collision.enabled = true; collision.type = ParticleSystemCollisionType.World; collision.lifetimeLoss = 1f; collision.sendCollisionMessages = true;
            var hit = shot.GetComponent<ParticleCollisionInstance>();
            hit.Prefabs = new[] { Fx.Prefab("Spark") };
            hit.DetachSpawned = true;
            turret.Prefabs = new[] { shot };
            Input.mousePosition = new Vector3(Screen.width * 0.75f, Screen.height / 2f, 0);
            // This frame lets the turret aim at the mouse before the click fires.
            Engine.Frame();
            Input.TapKey(KeyCode.Mouse0);
            Engine.RunSeconds(1f);
            // The spark stands on the wall's face where the aim meets it, to the right of the centre.
            var spark = Fx.Live("Spark(Clone)").Single().transform.position;
            Assert.Equal(9.5f, spark.z, 3);
            Assert.True(spark.x > 1f);
        }
    }

    public class EffectLibraryTests : SceneTest
    {
        /// <summary>
        /// The ground box centred at the origin has its face toward the camera at z -0.5. Smoke has
        /// offset (0,1,0) and lifetime 0; Sparks lives 2 s.
        /// </summary>
        ParticleEffectsLibrary Library()
        {
            MainCamera().transform.position = new Vector3(0, 0, -10);
            var ground = new GameObject("Ground");
            ground.AddComponent<BoxCollider>().size = new Vector3(40, 40, 1);
            var library = Place<ParticleEffectsLibrary>("Library", l =>
            {
                l.Prefabs = new[] { Fx.Prefab("Smoke"), Fx.Prefab("Sparks") };
                l.SpawnOffsets = new[] { new Vector3(0, 1, 0), Vector3.zero };
                l.Lifetimes = new[] { 0f, 2f };
            });
            Place<UICanvasManager>("Canvas", c =>
            {
                c.EffectNameText = new GameObject("Name").AddComponent<Text>();
                c.ToolTipText = new GameObject("Tip").AddComponent<Text>();
            });
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            return library;
        }

        /// <summary>
        /// The library is expected to give spawned effects names starting with "PE_".
        /// </summary>
        static GameObject[] Spawned() => Engine.AllGameObjects().Where(g => g.name.StartsWith("PE_")).ToArray();

        [Fact]
        public void AClickSpawnsTheCurrentEffectAtItsOffsetAndDKeepsOnlyTimedOnes()
        {
            Library();
            Engine.Frame();
            var canvas = UICanvasManager.Instance;
            // The label reads "name (index of count)", one-based.
            Assert.Equal("Smoke (1 of 2)", canvas.EffectNameText.text);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            var smoke = Spawned().Single();
            // The hit on the face at z -0.5 plus Smoke's offset of 1 in y gives (0,1,-0.5).
            Assert.Equal(new Vector3(0, 1, -0.5f), smoke.transform.position);
            Input.TapKey(KeyCode.D);
            Engine.Frame();
            Assert.Equal("Sparks (2 of 2)", canvas.EffectNameText.text);
            // Switching away destroys the Smoke with lifetime 0. The Sparks spawned next ends on
            // its own after 2 s.
            Assert.False(smoke);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            Assert.Single(Spawned());
            Engine.RunSeconds(2.1f);
            Assert.Empty(Spawned());
        }

        [Fact]
        public void ATimedEffectLivesOutItsLifetimeAfterSteppingAwayFromAKeptOne()
        {
            Library();
            Engine.Frame();
            Input.TapKey(KeyCode.D);
            Engine.Frame();
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            var sparks = Spawned().Single();
            Input.TapKey(KeyCode.A);
            Engine.Frame();
            Input.TapKey(KeyCode.D);
            Engine.Frame();
            // Stepping away from and back to a timed effect leaves it alone until its 2 s run out.
            Assert.True(sparks);
            Engine.RunSeconds(2f);
            Assert.False(sparks);
        }

        [Fact]
        public void HoveringAButtonShowsItsTipAndLocksClicksAndItsClickCycles()
        {
            Library();
            var button = Place<PEButtonScript>("Previous", b => { b.gameObject.AddComponent<Button>(); b.direction = CycleDirection.Previous; });
            Engine.Frame();
            // A null event is passed because only the hover matters. Hovering shows the tip and
            // locks input, so the click that follows spawns nothing.
            button.OnPointerEnter(null);
            var canvas = UICanvasManager.Instance;
            Assert.Equal("Select Previous Particle Effect", canvas.ToolTipText.text);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            Assert.Empty(Spawned());
            button.OnButtonClicked();
            // Previous from Smoke wraps to the last effect.
            Assert.Equal("Sparks (2 of 2)", canvas.EffectNameText.text);
            button.OnPointerExit(null);
            Assert.False(canvas.IsInputLocked);
            Assert.Equal("", canvas.ToolTipText.text);
        }

        [Fact]
        public void ParticleCollisionsSpawnEachPrefabAtTheHitAndTheEmitterGoesAfterwards()
        {
            var emitter = Place<ParticleCollisionInstance>("Emitter", c =>
            {
                c.gameObject.AddComponent<ParticleSystem>();
                c.Prefabs = new[] { Fx.Prefab("Splash") };
                c.SpawnOffset = 0.5f; c.DestroyDelay = 1f;
            });
            Engine.Frame();
            var other = new GameObject("Floor");
            // The collision event carries a hit point at (2,0,0) with an upward normal. The splash
            // lands at the hit point plus the normal × 0.5, (2,0.5,0), and stays parented to the
            // emitter because DetachSpawned is not set.
            emitter.GetComponent<ParticleSystem>().AddCollisionEvent(other, new ParticleCollisionEvent { intersection = new Vector3(2, 0, 0), normal = Vector3.up });
            emitter.SendMessage("OnParticleCollision", other);
            var splash = Fx.Live("Splash(Clone)").Single();
            Assert.Equal(new Vector3(2, 0.5f, 0), splash.transform.position);
            Assert.Same(emitter.transform, splash.transform.parent);
            // With DestroyDelay 1, the emitter is expected to be gone by 1.6 s.
            Engine.RunSeconds(1.6f);
            Assert.False(emitter);
        }
    }
}
