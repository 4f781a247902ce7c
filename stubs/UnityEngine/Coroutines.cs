// Stand-in for the engine's coroutines and their yield instructions: a routine steps once when
// started, then resumes in the player loop when what it waits on is done.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float ResumeAt;
        internal bool Done;
        internal int StartedFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_End = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0f) m_End = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_End - 1E-6f;
                if (!wait) m_End = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        /// <summary>
        /// Progress is only ever 0 or 1 here, and allowSceneActivation and priority are plain
        /// stored values; in Unity progress rises gradually and holds at 0.9 while
        /// allowSceneActivation is false.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        Action<AsyncOperation> m_Completed;
        internal void Complete() { isDone = true; m_Completed?.Invoke(this); m_Completed = null; }
    }
}

namespace UnityEngine.StandIn
{
    public static class Coroutines
    {
        public enum Phase { Update, Fixed, EndOfFrame }
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName, StartedFrame = Time.frameCount };
            c.Stack.Push(routine);
            owner.m_Coroutines.Add(c);
            s_All.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (var c in owner.m_Coroutines.ToArray())
                if (which(c)) { c.Done = true; owner.m_Coroutines.Remove(c); s_All.Remove(c); }
        }

        internal static void Clear() => s_All.Clear();

        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.Waiting)
            {
                case null: return phase == Phase.Update && c.StartedFrame != Time.frameCount;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= c.ResumeAt - 1E-5f;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case Coroutine other: return phase == Phase.Update && other.Done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                case IEnumerator e: return phase == Phase.Update && !e.MoveNext();
                default: return phase == Phase.Update;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (var c in s_All.ToArray())
            {
                if (c.Done) { s_All.Remove(c); continue; }
                if (!Object.IsAlive(c.Owner)) { c.Done = true; s_All.Remove(c); continue; }
                if (!Ready(c, phase)) continue;
                Step(c);
            }
        }

        static void Step(Coroutine c)
        {
            c.Waiting = null;
            while (!c.Done && c.Stack.Count > 0)
            {
                var top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.Done) return;
                if (!moved) { c.Stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case null:
                        c.Waiting = null; c.StartedFrame = Time.frameCount; return;
                    case WaitForSeconds w:
                        c.Waiting = w; c.ResumeAt = Time.time + w.m_Seconds; return;
                    case CustomYieldInstruction cy:
                        if (!cy.keepWaiting) continue;
                        c.Waiting = cy; return;
                    case IEnumerator nested:
                        c.Stack.Push(nested); continue;
                    case Coroutine other:
                        if (other.Done) continue;
                        c.Waiting = other; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.Waiting = op; return;
                    default:
                        c.Waiting = y; c.StartedFrame = Time.frameCount; return;
                }
            }
            if (c.Stack.Count == 0) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.Done = true;
            c.Owner?.m_Coroutines.Remove(c);
            s_All.Remove(c);
        }
    }
}
