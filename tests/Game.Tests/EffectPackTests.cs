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
        public static GameObject Prefab(string name, params Type[] components) =>
            Prefabs.Build(new JObject { ["name"] = name, ["components"] = new JArray(components.Select(t => new JObject { ["$type"] = t.FullName })) }, name);

        public static GameObject[] Live(string name) => Engine.AllGameObjects().Where(g => g.name == name).ToArray();
    }

    public class SpawnSystemTests : SceneTest
    {
        static (CFX_SpawnSystem, GameObject) Pool(int count, bool roundRobin, bool expand)
        {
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
            var (pool, prefab) = Pool(2, false, false);
            Assert.True(CFX_SpawnSystem.AllObjectsLoaded);
            Assert.Equal(2, pool.transform.childCount);
            Assert.All(pool.GetComponentsInChildren<CFX_AutoDestructShuriken>(true), a => Assert.True(a.DeactivateOnly));
            var a1 = CFX_SpawnSystem.GetNextObject(prefab);
            var b = CFX_SpawnSystem.GetNextObject(prefab);
            Assert.True(a1.activeSelf);
            Assert.NotSame(a1, b);
            Assert.Same(a1, CFX_SpawnSystem.GetNextObject(prefab));
        }

        [Fact]
        public void RoundRobinSkipsActiveCopiesAndExpandsWhenAllAreBusy()
        {
            var (pool, prefab) = Pool(1, true, true);
            var first = CFX_SpawnSystem.GetNextObject(prefab);
            var second = CFX_SpawnSystem.GetNextObject(prefab);
            Assert.NotSame(first, second);
            Assert.Equal(2, pool.transform.childCount);
        }

        [Fact]
        public void RoundRobinWithoutExpandingGivesNothingWhenAllAreBusy()
        {
            var (_, prefab) = Pool(1, true, false);
            CFX_SpawnSystem.GetNextObject(prefab);
            Assert.Null(CFX_SpawnSystem.GetNextObject(prefab));
        }

        [Fact]
        public void UnloadDestroysThePoolAndLaterRequestsAreRefused()
        {
            var (pool, prefab) = Pool(2, false, false);
            CFX_SpawnSystem.UnloadObjects(prefab);
            Engine.Frame();
            Assert.Equal(0, pool.transform.childCount);
            Assert.Null(CFX_SpawnSystem.GetNextObject(prefab));
            Assert.Single(Errors);
        }

        [Fact]
        public void AFinishedPooledEffectGoesBackToThePool()
        {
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
            var ground = (BoxCollider)demo.GroundCollider;
            ground.size = new Vector3(10, 10, 1);
            ground.transform.position = new Vector3(0, 1, 5);
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Input.TapKey(KeyCode.Mouse0);
            Engine.Frame();
            var spawned = Fx.Live("Aura(Clone)").Single();
            Assert.Equal(new Vector3(0, 1, 4.5f), spawned.transform.position);
            Assert.NotNull(spawned.GetComponent<CFX_AutoStopLoopedEffect>());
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
            Input.SetAxis("Mouse ScrollWheel", -0.3f);
            Engine.Frame();
            Assert.Equal(-11f, Camera.main.transform.position.z, 3);
            Input.TapKey(KeyCode.Mouse2);
            Engine.Frame();
            Assert.Equal(-10f, Camera.main.transform.position.z, 3);
        }
    }
}
