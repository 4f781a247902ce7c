// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. Listeners added from code are kept
// and invoked in order; they are not part of a copy (Instantiate), as in the engine. Calls set in
// an asset file (a button's handler, "calls": [{ "target": "#", "method": "ui_btnOk" }]) are part
// of the copy and run first, as the engine's persistent calls do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }
    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    /// <summary>A call set in an asset file: the target (a component, or a GameObject whose first
    /// component with that method is called), the method's name and its argument, if any.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;
        public Object objectArgument;

        internal void Invoke(object[] eventArgs)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var targets = target is GameObject go ? go.GetComponents<Component>().Cast<object>() : new object[] { target };
            foreach (var t in targets)
            {
                if (t == null) continue;
                var m = t.GetType().GetMethods(flags).FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
                if (m == null) continue;
                var ps = m.GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    var pt = ps[0].ParameterType;
                    // A file names the argument by its object; a component parameter takes that object's component.
                    if (objectArgument != null) args = new object[] { objectArgument is GameObject ago && typeof(Component).IsAssignableFrom(pt) ? ago.GetComponent(pt) : objectArgument };
                    else if (argument != null) args = new object[] { pt.IsEnum ? Enum.Parse(pt, argument) : Convert.ChangeType(argument, pt, System.Globalization.CultureInfo.InvariantCulture) };
                    else args = new object[] { eventArgs.Length > 0 ? eventArgs[0] : (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
                }
                m.Invoke(t, args);
                return;
            }
            Debug.LogWarning($"no method {method} on {(target != null ? target.name : "null")}");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> calls = new List<PersistentCall>();
        internal void InvokePersistent(params object[] args)
        {
            foreach (var c in calls.ToArray())
            {
                try { c.Invoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
        [NonSerialized] internal List<Delegate> m_Listeners = new List<Delegate>();
        internal void Add(Delegate d) { if (d != null) m_Listeners.Add(d); }
        internal void Remove(Delegate d) { int i = m_Listeners.LastIndexOf(d); if (i >= 0) m_Listeners.RemoveAt(i); }
        internal List<Delegate> Snapshot() => m_Listeners == null ? new List<Delegate>() : new List<Delegate>(m_Listeners);
        public void RemoveAllListeners() => m_Listeners?.Clear();
        public int GetPersistentEventCount() => calls.Count;
        public string GetPersistentMethodName(int index) => calls[index].method;
        public Object GetPersistentTarget(int index) => calls[index].target;
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        /// <summary>How many listeners code has added (a stand-in helper for tests and the Player).</summary>
        public int ListenerCount => m_Listeners?.Count ?? 0;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(arg0, arg1, arg2); foreach (UnityAction<T0, T1, T2> a in Snapshot()) a(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { InvokePersistent(arg0, arg1, arg2, arg3); foreach (UnityAction<T0, T1, T2, T3> a in Snapshot()) a(arg0, arg1, arg2, arg3); }
    }
}
