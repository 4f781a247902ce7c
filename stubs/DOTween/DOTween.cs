// Stand-in for DOTween (DG.Tweening), the tween library: tweens run in the stand-in player loop
// (UnityEngine.StandIn.Engine.LateFrame). Values move over time with their ease; OnStart, OnUpdate,
// OnStepComplete, OnComplete and OnKill fire; Kill stops a tween. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum ShakeRandomnessMode { Full, Harmonic }

    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>A running animation: a time line of its duration (times loops, after its delay).</summary>
    public abstract class Tween
    {
        public object target;
        public object id;
        public float timeScale = 1f;
        public TweenCallback onPlay, onStart, onUpdate, onStepComplete, onComplete, onKill, onPause, onRewind;

        internal float duration, delay, position, delayLeft;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = DOTween.defaultEaseType;
        internal float overshoot = 1.70158f;
        internal AnimationCurve curve;
        internal bool active = true, playing = true, started, isComplete, autoKill = DOTween.defaultAutoKill, relative, independentUpdate, isBackwards;
        internal Sequence parent;

        internal Tween() { DOTween.Register(this); }

        /// <summary>Reads the start values (on the first update after the delay).</summary>
        internal virtual void Startup() { }
        /// <summary>Sets the value for the eased progress 0..1 of one loop.</summary>
        internal abstract void Apply(float eased, float rawTime);

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Advances by dt seconds; returns false once the tween is over.</summary>
        internal bool Advance(float dt)
        {
            if (!active) return false;
            if (!playing) return true;
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f) return true;
                dt = -delayLeft; delayLeft = 0f;
            }
            return Goto(position + (isBackwards ? -dt : dt), true);
        }

        /// <summary>Moves to the given time (in loops), fires the callbacks on the way; false when it ended.</summary>
        internal bool Goto(float to, bool callbacks)
        {
            if (!started)
            {
                started = true;
                Startup();
                if (callbacks) Fire(onStart);
                if (!active) return false;
            }
            float full = FullDuration;
            bool ended = false;
            if (to >= full) { to = full; ended = true; }
            if (to <= 0f && isBackwards) { to = 0f; ended = true; }
            if (to < 0f) to = 0f;
            int oldLoop = duration > 0f ? (int)(position / duration) : 0;
            position = to;
            Render();
            if (!active) return false;
            if (callbacks) Fire(onUpdate);
            int newLoop = duration > 0f ? (int)(position / duration) : loops;
            if (callbacks && newLoop > oldLoop && !ended) Fire(onStepComplete);
            if (ended)
            {
                isComplete = !isBackwards;
                playing = false;
                if (callbacks)
                {
                    Fire(onStepComplete);
                    if (!isBackwards) Fire(onComplete);
                }
                if (autoKill && parent == null) { Kill(false); return false; }
            }
            return active;
        }

        internal void Render()
        {
            float full = FullDuration;
            float t;
            int loop = 0;
            if (duration <= 0f) { t = 1f; loop = Math.Max(0, loops - 1); }
            else
            {
                loop = (int)(position / duration);
                float local = position - loop * duration;
                if (position >= full && loops > 0) { loop = loops - 1; local = duration; }
                t = local / duration;
                // LoopType.Incremental plays like Restart in this stub; in DOTween each
                // incremental loop starts from the end value of the loop before.
                if (loopType == LoopType.Yoyo && (loop & 1) == 1) t = 1f - t;
            }
            completedLoops = loop;
            float e = curve != null ? curve.Evaluate(t) : EaseMath.Evaluate(ease, t, duration, overshoot);
            Apply(e, t);
        }

        internal void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && !isComplete)
            {
                if (loops < 0) { position = duration; Render(); }
                else Goto(FullDuration, true);
                if (!active) return;
            }
            active = false;
            playing = false;
            Fire(onKill);
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>A group of tweens laid out on one time line.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> m_Items = new List<(float, Tween)>();
        readonly List<(float at, TweenCallback cb)> m_Callbacks = new List<(float, TweenCallback)>();
        float m_LastAppend, m_Rendered = -1f;
        internal Sequence() { ease = Ease.Linear; }

        internal void Add(float at, Tween t)
        {
            if (t == null) return;
            t.parent = this;
            DOTween.Unregister(t);
            float end = at + t.delay + t.FullDuration;
            m_Items.Add((at + t.delay, t));
            if (!float.IsInfinity(end)) duration = Math.Max(duration, end);
        }
        public Sequence Append(Tween t) { float at = duration; Add(at, t); m_LastAppend = at; return this; }
        public Sequence Join(Tween t) { Add(m_LastAppend, t); return this; }
        public Sequence Insert(float atPosition, Tween t) { Add(atPosition, t); return this; }
        public Sequence Prepend(Tween t)
        {
            float d = t.delay + t.FullDuration;
            for (int i = 0; i < m_Items.Count; i++) m_Items[i] = (m_Items[i].at + d, m_Items[i].tween);
            for (int i = 0; i < m_Callbacks.Count; i++) m_Callbacks[i] = (m_Callbacks[i].at + d, m_Callbacks[i].cb);
            duration += d;
            Add(0f, t);
            return this;
        }
        public Sequence AppendInterval(float interval) { m_LastAppend = duration; duration += interval; return this; }
        public Sequence PrependInterval(float interval) => Prepend(new Sequence().AppendInterval(interval));
        public Sequence AppendCallback(TweenCallback cb) { m_Callbacks.Add((duration, cb)); return this; }
        public Sequence InsertCallback(float atPosition, TweenCallback cb) { m_Callbacks.Add((atPosition, cb)); duration = Math.Max(duration, atPosition); return this; }
        public Sequence PrependCallback(TweenCallback cb) { m_Callbacks.Add((0f, cb)); return this; }

        internal override void Apply(float eased, float rawTime)
        {
            // The Sequence's own ease is ignored here because the time line follows rawTime; in
            // DOTween, SetEase on a Sequence eases its whole time line.
            float now = rawTime * duration;
            foreach (var (at, tw) in m_Items.ToArray())
            {
                if (!tw.active) continue;
                float local = now - at;
                if (local < 0f && !tw.started) continue;
                tw.Goto(Math.Max(0f, local), true);
            }
            foreach (var (at, cb) in m_Callbacks.ToArray())
                if (at <= now && (at > m_Rendered || (m_Rendered < 0f && at <= 0f))) Fire(cb);
            m_Rendered = now;
        }
    }

    /// <summary>Eases progress t (0..1) the way each Ease names.</summary>
    internal static class EaseMath
    {
        const float HalfPi = (float)(Math.PI / 2), TwoPi = (float)(Math.PI * 2);
        public static float Evaluate(Ease ease, float t, float duration, float overshoot)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * HalfPi);
                case Ease.OutSine: return Mathf.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return 1f + u * u * u * u * u; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: { float u = t - 1f; return Mathf.Sqrt(1f - u * u); }
                case Ease.InOutCirc:
                    return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * TwoPi / 3f);
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * TwoPi / 3f) + 1f;
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t;
                    return t < 0.5f
                        ? -0.5f * Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * TwoPi / 4.5f)
                        : 0.5f * Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * TwoPi / 4.5f) + 1f;
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.InOutBack:
                {
                    float s = overshoot * 1.525f;
                    if (t < 0.5f) { float u = 2f * t; return 0.5f * (u * u * ((s + 1f) * u - s)); }
                    float w = 2f * t - 2f; return 0.5f * (w * w * ((s + 1f) * w + s) + 2f);
                }
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * t)) : 0.5f * Bounce(2f * t - 1f) + 0.5f;
                // The Flash eases run linearly in this stub; in DOTween they flash back and forth,
                // with the overshoot value setting the number of flashes.
                case Ease.Flash: case Ease.InFlash: case Ease.OutFlash: case Ease.InOutFlash:
                    return t;
                case Ease.INTERNAL_Zero: return 1f;
                default: return -t * (t - 2f);
            }
        }
        static float Bounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }

    /// <summary>The tween manager: creates tweens and runs them once a frame after LateUpdate.</summary>
    public static class DOTween
    {
        static readonly List<Tween> s_Running = new List<Tween>();
        static bool s_Hooked;
        public static float timeScale = 1f;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;
        public static bool useSafeMode = true;

        internal static void Register(Tween t)
        {
            Hook();
            s_Running.Add(t);
        }
        internal static void Unregister(Tween t) => s_Running.Remove(t);

        static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            UnityEngine.StandIn.Engine.LateFrame += Update;
            UnityEngine.StandIn.Engine.Resetting += () => { s_Running.Clear(); timeScale = 1f; };
        }

        static void Update()
        {
            foreach (var t in s_Running.ToArray())
            {
                if (!t.active) { s_Running.Remove(t); continue; }
                if (useSafeMode && t.target is UnityEngine.Object o && o == null) { t.active = false; s_Running.Remove(t); continue; }
                float dt = (t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * timeScale * t.timeScale;
                bool alive;
                try { alive = t.Advance(dt); }
                catch (Exception e) { Debug.LogException(e); t.active = false; alive = false; }
                if (!alive) s_Running.Remove(t);
            }
        }

        static IEnumerable<Tween> Live() => s_Running.Where(t => t.active);
        static bool Matches(Tween t, object targetOrId) => Equals(t.target, targetOrId) || (t.id != null && Equals(t.id, targetOrId));

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, () => getter(), (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        public static TweenerCore<double, double, NoOptions> To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
            => new TweenerCore<double, double, NoOptions>(getter, setter, endValue, duration, () => getter(), (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, () => getter(), (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), (a, b) => a + b);
        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, () => getter(), Vector2.LerpUnclamped, (a, b) => a + b);
        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, () => getter(), Vector3.LerpUnclamped, (a, b) => a + b);
        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, () => getter(), Color.LerpUnclamped, (a, b) => a + b);

        /// <summary>Shakes a Vector3 value around its start and brings it back there at the end.</summary>
        public static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool ignoreZAxis = true, bool fadeOut = true)
            => Shake(getter, setter, duration, new Vector3(strength, strength, ignoreZAxis ? 0f : strength), vibrato, randomness, fadeOut);
        public static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            var offsets = ShakeOffsets(duration, strength, vibrato, randomness, fadeOut);
            Vector3 start = Vector3.zero;
            return new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions>(getter, setter, offsets, duration,
                () => { start = getter(); return offsets; },
                (s, o, t) =>
                {
                    if (t >= 1f || o.Length == 0) return start;
                    float f = t * o.Length;
                    int i = Mathf.Clamp((int)f, 0, o.Length - 1);
                    Vector3 from = i == 0 ? Vector3.zero : o[i - 1];
                    return start + Vector3.LerpUnclamped(from, o[i], f - i);
                }, null) { ease = Ease.Linear };
        }

        /// <summary>The shake's way points: one per vibration, in turning directions, fading out if asked.</summary>
        internal static Vector3[] ShakeOffsets(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int count = Math.Max(2, (int)(Math.Abs(vibrato) * Math.Max(duration, 0.01f)));
            var pts = new Vector3[count];
            // The seed comes only from the point count and randomness, so equal calls give the
            // same shake; DOTween picks fresh random directions on every shake.
            var rnd = new System.Random(count * 31 + (int)(randomness * 7));
            float angle = (float)rnd.NextDouble() * 360f;
            for (int i = 0; i < count - 1; i++)
            {
                float fade = fadeOut ? 1f - (float)i / count : 1f;
                angle = angle - 180f + ((float)rnd.NextDouble() * 2f - 1f) * randomness;
                float rad = angle * Mathf.Deg2Rad;
                pts[i] = new Vector3(Mathf.Cos(rad) * strength.x, Mathf.Sin(rad) * strength.y, (float)(rnd.NextDouble() * 2 - 1) * strength.z) * fade;
            }
            pts[count - 1] = Vector3.zero;
            return pts;
        }

        public static Sequence Sequence() => new Sequence();

        /// <summary>Kills the tweens whose target or id is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in Live().Where(t => Matches(t, targetOrId)).ToArray()) { t.Kill(complete); n++; }
            return n;
        }
        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (var t in Live().ToArray()) { t.Kill(complete); n++; }
            return n;
        }
        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            int n = 0;
            foreach (var t in Live().Where(t => Matches(t, targetOrId)).ToArray()) { t.Goto(t.FullDuration, withCallbacks); n++; }
            return n;
        }
        /// <summary>
        /// These set the playing flag directly, so OnPause and OnPlay never fire and every matching
        /// tween is counted; DOTween fires those callbacks and counts only tweens whose state
        /// actually changed.
        /// </summary>
        public static int Pause(object targetOrId) { int n = 0; foreach (var t in Live().Where(t => Matches(t, targetOrId))) { t.playing = false; n++; } return n; }
        public static int Play(object targetOrId) { int n = 0; foreach (var t in Live().Where(t => Matches(t, targetOrId))) { t.playing = true; n++; } return n; }
        /// <summary>True if a live tween has this target or id (and, if asked, is playing).</summary>
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
            => Live().Any(t => Matches(t, targetOrId) && (!alsoCheckIfIsPlaying || t.playing));
        public static int TotalPlayingTweens() => Live().Count(t => t.playing);
        public static List<Tween> TweensByTarget(object target, bool playingOnly = false)
        {
            var l = Live().Where(t => Equals(t.target, target) && (!playingOnly || t.playing)).ToList();
            return l.Count == 0 ? null : l;
        }
        public static void Init() { Hook(); }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float v = from;
            return DOTween.To(() => v, x => { v = x; onVirtualUpdate?.Invoke(x); }, to, duration);
        }
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            float v = 0f;
            return DOTween.To(() => v, x => v = x, 1f, delay).SetEase(Ease.Linear).SetUpdate(ignoreTimeScale).OnComplete(callback);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween of one value read by a getter and written by a setter.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        public T2 startValue, endValue, changeValue;
        public TPlugOptions plugOptions;
        readonly Func<T2> m_ReadStart;
        readonly Func<T2, T2, float, T1> m_Evaluate;
        readonly Func<T2, T2, T2> m_Add;
        bool m_From;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T2> readStart, Func<T2, T2, float, T1> evaluate, Func<T2, T2, T2> add)
        {
            this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = Math.Max(0f, duration);
            m_ReadStart = readStart; m_Evaluate = evaluate; m_Add = add;
        }

        internal override void Startup()
        {
            T2 now = m_ReadStart();
            if (m_From) { startValue = relative && m_Add != null ? m_Add(now, endValue) : endValue; endValue = now; }
            else { startValue = now; if (relative && m_Add != null) endValue = m_Add(now, endValue); }
        }

        internal override void Apply(float eased, float rawTime) => setter(m_Evaluate(startValue, endValue, eased));

        /// <summary>Plays from the given value (or the current end value) to the current one.</summary>
        public TweenerCore<T1, T2, TPlugOptions> From(bool isRelative = false) { m_From = true; relative = isRelative; return this; }
        /// <summary>
        /// Only the end value changes here, plus the start value if asked, and the position is
        /// kept; DOTween's ChangeEndValue also rewinds the tween without pausing it.
        /// </summary>
        public TweenerCore<T1, T2, TPlugOptions> ChangeEndValue(T2 newEndValue, bool snapStartValue = false)
        {
            endValue = newEndValue;
            if (snapStartValue && started) startValue = m_ReadStart();
            return this;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
    /// <summary>
    /// The snapping and alphaOnly fields are never read in this stub; in DOTween, snapping rounds
    /// tweened values to whole numbers and alphaOnly tweens only a color's alpha.
    /// </summary>
    public struct FloatOptions { public bool snapping; }
    public struct VectorOptions { public bool snapping; }
    public struct ColorOptions { public bool alphaOnly; }
    public struct QuaternionOptions { public RotateMode rotateMode; }
    public struct Vector3ArrayOptions { public bool snapping; }
    public struct StringOptions { public bool richTextEnabled; }
}
namespace DG.Tweening.Plugins.Core.PathCore { public enum ConnectionType { Linear, CatmullRom } }
namespace DG.Tweening.Plugins.Core { public interface ITweenPlugin { } }
