// The stand-in player loop: it keeps the live scene (roots, objects, behaviours), runs a frame
// (Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, render callbacks, OnGUI, end of frame, destruction) and
// advances time by a fixed step, so that runs repeat exactly. Tests and the Player drive it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>Length of one frame in unscaled seconds.</summary>
        public const float FrameStep = 1f / 60f;

        static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<GameObject> s_All = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
        internal static readonly List<Object> s_Assets = new List<Object>();

        /// <summary>Called each frame after LateUpdate (tweens and other engine-driven systems hook in here).</summary>
        public static event Action LateFrame;
        /// <summary>Called once after each whole frame.</summary>
        public static event Action FrameEnded;
        /// <summary>Called by Reset, so that stand-ins with their own static state start over.</summary>
        public static event Action Resetting;

        public static int ErrorCount { get; internal set; }
        public static bool InFrame { get; private set; }

        internal static void Register(GameObject go)
        {
            s_All.Add(go);
            if (go.transform.parent == null) s_Roots.Add(go);
        }
        internal static void RegisterBehaviour(MonoBehaviour mb) => s_Behaviours.Add(mb);
        internal static void AddRoot(GameObject go) { if (!go.m_Asset && !s_Roots.Contains(go) && s_All.Contains(go)) s_Roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => s_Roots.Remove(go);
        internal static int RootIndex(GameObject go) => s_Roots.IndexOf(go);
        internal static void SetRootIndex(GameObject go, int index)
        {
            if (!s_Roots.Remove(go)) return;
            s_Roots.Insert(Mathf.Clamp(index, 0, s_Roots.Count), go);
        }

        public static IEnumerable<GameObject> Roots() => s_Roots.Where(Object.IsAlive).ToArray();
        public static IEnumerable<GameObject> AllGameObjects()
        {
            // Hierarchy order: each root, then its children depth first.
            foreach (var r in Roots())
                foreach (var g in Hierarchy.Walk(r, true)) yield return g;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
                foreach (var g in AllGameObjects())
                {
                    if (!includeInactive && !g.activeInHierarchy) continue;
                    if (type == typeof(GameObject) || type == typeof(Object)) { if (type == typeof(GameObject)) { yield return g; continue; } }
                    foreach (var c in g.m_Components.ToArray())
                        if (Object.IsAlive(c) && type.IsInstanceOfType(c)) yield return c;
                }
            else if (type == typeof(GameObject))
                foreach (var g in AllGameObjects()) { if (includeInactive || g.activeInHierarchy) yield return g; }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                foreach (var a in s_Assets.ToArray())
                    if (Object.IsAlive(a) && type.IsInstanceOfType(a)) yield return a;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add((obj, Time.time + Mathf.Max(0f, delay)));
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>Runs frames until the game time has advanced by at least the given seconds.</summary>
        public static void RunSeconds(float seconds)
        {
            float end = Time.time + seconds;
            int guard = 0;
            while (Time.time < end - 1E-5f && guard++ < 1000000) Frame();
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            InFrame = true;
            try
            {
                // Time moves by the same step every frame, so delta time never varies as it does
                // with Unity's measured frame times.
                Time.Advance(FrameStep);
                RunStarts();
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1E-6f)
                {
                    Time.BeginFixedStep();
                    EachBehaviour("FixedUpdate");
                    Coroutines.Resume(Coroutines.Phase.Fixed);
                    Collisions.Step();
                    Triggers2D.Step();
                    Time.EndFixedStep();
                }
                EachBehaviour("Update");
                Invokes.Run();
                Coroutines.Resume(Coroutines.Phase.Update);
                RunStarts();
                EachBehaviour("LateUpdate");
                EachBehaviour("OnRenderObject");
                RenderImages();
                GUI.BeginPass();
                // OnGUI runs once per frame here, while Unity calls it several times a frame, once
                // for each GUI event such as layout and repaint.
                EachBehaviour("OnGUI");
                Safe(LateFrame);
                Coroutines.Resume(Coroutines.Phase.EndOfFrame);
                // Objects destroyed with no delay stay alive through OnGUI, the late-frame hooks
                // and end-of-frame coroutines, while Unity destroys them once the Update loop is
                // over, before rendering.
                FlushDestroyQueue();
                Input.EndFrame();
                Safe(FrameEnded);
            }
            finally { InFrame = false; }
        }

        static void Safe(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunStarts()
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!Object.IsAlive(mb) || mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                var r = Messages.InvokeForResult(mb, "Start", null, false);
                if (r is System.Collections.IEnumerator e && Object.IsAlive(mb)) Coroutines.Start(mb, e, null);
            }
        }

        static void EachBehaviour(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (Object.IsAlive(mb) && mb.m_Started && mb.isActiveAndEnabled)
                    Messages.Invoke(mb, message);
        }

        /// <summary>A camera's image effects get the frame (a blank texture) and no target, as on screen.</summary>
        static void RenderImages()
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!Object.IsAlive(mb) || !mb.m_Started || !mb.isActiveAndEnabled || mb.GetComponent<Camera>() == null) continue;
                var m = mb.GetType().GetMethod("OnRenderImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                try { m?.Invoke(mb, new object[] { new RenderTexture(Screen.width, Screen.height, 0), null }); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        static void FlushDestroyQueue()
        {
            var due = s_DestroyQueue.Where(d => d.time <= Time.time + 1E-6f).ToList();
            foreach (var d in due) s_DestroyQueue.Remove(d);
            foreach (var d in due) DestroyNow(d.obj);
            // Destroyed behaviours leave the per-frame lists, whichever way they were destroyed.
            s_Behaviours.RemoveAll(b => !Object.IsAlive(b));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) { var before = Lifecycle.SnapshotActive(go); go.m_ActiveSelf = false; Lifecycle.ApplyActiveChanges(before); }
                    foreach (var g in Hierarchy.Walk(go, true).Reverse().ToArray())
                    {
                        foreach (var c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb && mb.m_Awoken) Messages.Invoke(mb, "OnDestroy");
                        foreach (var c in g.m_Components) { c.m_Destroyed = true; if (c is MonoBehaviour mb) Coroutines.Stop(mb, _ => true); }
                        g.m_Destroyed = true;
                        s_All.Remove(g);
                        s_Roots.Remove(g);
                    }
                    if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is MonoBehaviour b)
                    {
                        if (b.m_Enabled && b.m_Awoken && b.gameObject.activeInHierarchy) Messages.Invoke(b, "OnDisable");
                        if (b.m_Awoken) Messages.Invoke(b, "OnDestroy");
                        Coroutines.Stop(b, _ => true);
                    }
                    c.m_Destroyed = true;
                    c.gameObject?.m_Components.Remove(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    s_Assets.Remove(obj);
                    break;
            }
        }

        /// <summary>Empties the scene and the engine's state: a new, empty scene at time 0.</summary>
        public static void Reset()
        {
            foreach (var r in s_Roots.ToArray()) { try { DestroyNow(r); } catch (Exception e) { Debug.LogException(e); } }
            s_Roots.Clear(); s_All.Clear(); s_Behaviours.Clear(); s_DestroyQueue.Clear(); s_Assets.Clear();
            Coroutines.Clear(); Invokes.Clear();
            Time.ResetClock();
            Input.ResetState();
            GUI.Reset();
            Resources.ClearCache();
            // The random generator starts from the same seed after every reset, unlike Unity,
            // which seeds it differently at each launch.
            Random.InitState(12345);
            ErrorCount = 0;
            Resetting?.Invoke();
        }
    }

    /// <summary>Hierarchy walks: the object and its descendants, depth first.</summary>
    public static class Hierarchy
    {
        public static IEnumerable<GameObject> Walk(GameObject root, bool includeInactive)
        {
            if (!Object.IsAlive(root)) yield break;
            if (!includeInactive && !root.activeInHierarchy) yield break;
            yield return root;
            foreach (var c in root.transform.m_Children.ToArray())
                foreach (var g in Walk(c.gameObject, includeInactive)) yield return g;
        }
    }
}
