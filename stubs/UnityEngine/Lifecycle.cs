// The stand-in engine's component lifecycle: AddComponent, Awake/OnEnable/OnDisable on activation,
// messages by name (SendMessage, Invoke, the lifecycle calls), Invoke/InvokeRepeating.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Lifecycle
    {
        internal static Component AddComponent(GameObject go, Type type, bool runLifecycle)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError($"Cannot add component of type {type.Name}: it is abstract or not a component.");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t, runLifecycle);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.RegisterBehaviour(mb);
                if (runLifecycle && go.activeInHierarchy) Awaken(mb);
            }
            return c;
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Invoke(mb, "Awake");
            }
            if (Object.IsAlive(mb) && mb.m_Enabled && mb.gameObject.activeInHierarchy) Messages.Invoke(mb, "OnEnable");
        }

        internal static List<(GameObject go, bool wasActive)> SnapshotActive(GameObject root)
            => Hierarchy.Walk(root, true).Select(g => (g, g.activeInHierarchy)).ToList();

        internal static void ApplyActiveChanges(List<(GameObject go, bool wasActive)> before)
        {
            foreach (var (go, was) in before)
            {
                if (!Object.IsAlive(go)) continue;
                bool now = go.activeInHierarchy;
                if (now == was) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || !Object.IsAlive(mb)) continue;
                    if (now)
                    {
                        if (go.activeInHierarchy) Awaken(mb);
                    }
                    else if (mb.m_Awoken && mb.m_Enabled)
                    {
                        Messages.Invoke(mb, "OnDisable");
                        Coroutines.Stop(mb, _ => true);
                    }
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (mb.m_Enabled)
            {
                if (!mb.m_Awoken) Awaken(mb);
                else Messages.Invoke(mb, "OnEnable");
            }
            else if (mb.m_Awoken) Messages.Invoke(mb, "OnDisable");
        }
    }

    /// <summary>Calls a component's methods by name, as the engine's messages do.</summary>
    public static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_Cache.TryGetValue(key, out var m)) return m;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            s_Cache[key] = m;
            return m;
        }

        /// <summary>Calls a parameterless method by name; a thrown exception is logged, as the engine does.</summary>
        public static bool Invoke(MonoBehaviour mb, string name) => Call(mb, name, null, false, out _);

        internal static object InvokeForResult(MonoBehaviour mb, string name, object arg, bool withArg = true)
        {
            Call(mb, name, arg, withArg && arg != null, out var result);
            return result;
        }

        /// <summary>Calls a parameterless method of any object by name, if it has one.</summary>
        internal static void InvokePlain(object target, string name)
        {
            var m = Find(target.GetType(), name, 0);
            if (m == null) return;
            try { m.Invoke(m.IsStatic ? null : target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        /// <summary>SendMessage: the method with one parameter gets the value, or one with none.</summary>
        internal static bool Send(MonoBehaviour mb, string name, object value) => Call(mb, name, value, true, out _);

        static bool Call(MonoBehaviour mb, string name, object arg, bool withArg, out object result)
        {
            result = null;
            var type = mb.GetType();
            MethodInfo m = withArg ? Find(type, name, 1) ?? Find(type, name, 0) : Find(type, name, 0);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null)) };
            try
            {
                result = m.Invoke(m.IsStatic ? null : mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }
    }

    /// <summary>Invoke and InvokeRepeating: methods called by name after a delay, in game time.</summary>
    internal static class Invokes
    {
        class Entry { public MonoBehaviour Target; public string Method; public float Due; public float Rate; public bool Cancelled; }
        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour mb, string method, float delay, float rate)
            => s_Entries.Add(new Entry { Target = mb, Method = method, Due = Time.time + Mathf.Max(0f, delay), Rate = rate });

        internal static void Cancel(MonoBehaviour mb, string method)
        {
            foreach (var e in s_Entries) if (e.Target == (object)mb && (method == null || e.Method == method)) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
            => s_Entries.Any(e => !e.Cancelled && e.Target == (object)mb && (method == null || e.Method == method));

        internal static void Run()
        {
            foreach (var e in s_Entries.ToArray())
            {
                if (e.Cancelled) continue;
                if (!Object.IsAlive(e.Target)) { e.Cancelled = true; continue; }
                if (e.Due > Time.time + 1E-6f || !e.Target.gameObject.activeInHierarchy) continue;
                if (e.Rate > 0f) e.Due += e.Rate; else e.Cancelled = true;
                Messages.Invoke(e.Target, e.Method);
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static void Clear() => s_Entries.Clear();
    }
}
