using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts from an empty scene at time 0 and records the errors logged.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly List<string> Errors = new List<string>();
        readonly Application.LogCallback onLog;

        protected SceneTest()
        {
            Engine.Reset();
            // The floating messages wait in static queues per slot (a unit's instance id) with the
            // time of their last release: a test starts with none, as a new run does.
            const System.Reflection.BindingFlags statics = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
            ((System.Collections.IDictionary)typeof(CardDraw).GetField("FloatingMessages", statics).GetValue(null)).Clear();
            typeof(CardDraw).GetField("pendingRoutine", statics).SetValue(null, null);
            onLog = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) Errors.Add(text); };
            Application.logMessageReceived += onLog;
        }

        public void Dispose() => Application.logMessageReceived -= onLog;

        /// <summary>Adds a component as a scene would: the object stays inactive until wired.</summary>
        protected static T Place<T>(string name, Action<T> wire = null, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            wire?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        protected static GameObject MainCamera()
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            return cam;
        }
    }
}
