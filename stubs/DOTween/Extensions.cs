// Stand-in for DOTween's (DG.Tweening) settings and control extensions on tweens: SetEase, SetDelay,
// SetLoops, the callbacks, Kill, Complete, Play, Pause, Restart and the state queries.
using System;
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) { t.ease = ease; t.curve = null; } return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { if (t != null) { t.ease = ease; t.overshoot = overshoot; t.curve = null; } return t; }
        /// <summary>
        /// The period is dropped and the amplitude is kept only as the overshoot, which the Elastic
        /// eases here never read; in DOTween, amplitude and period shape the Elastic curves.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween => t.SetEase(ease, amplitude);
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { if (t != null) { t.curve = animCurve; t.ease = Ease.INTERNAL_Custom; } return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) { t.delay = delay; t.delayLeft = delay; } return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { if (t != null) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; } return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { if (t != null) t.autoKill = autoKillOnCompletion; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        /// <summary>
        /// This stub only fills an empty target, so the link acts only through the safe-mode check
        /// for a destroyed target; DOTween keeps the target and kills the tween when the linked
        /// GameObject is destroyed.
        /// </summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { if (t != null && t.target == null) t.target = gameObject; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null && !t.started) t.relative = isRelative; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independentUpdate = isIndependentUpdate; return t; }
        /// <summary>
        /// The update type is ignored, so every tween advances once a frame after LateUpdate;
        /// DOTween runs Fixed tweens in FixedUpdate and Manual ones only on DOTween.ManualUpdate.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween => t;
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween => t.SetUpdate(isIndependentUpdate);
        /// <summary>
        /// Speed-based mode is ignored and the duration stays in seconds; in DOTween it turns the
        /// duration into a speed in units per second.
        /// </summary>
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween => t;
        public static T SetRecyclable<T>(this T t, bool recyclable = true) where T : Tween => t;
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPlay = action; return t; }
        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPause = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onRewind = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) => s.Append(t);
        public static Sequence Join(this Sequence s, Tween t) => s.Join(t);
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.Insert(atPosition, t);
        public static Sequence AppendInterval(this Sequence s, float interval) => s.AppendInterval(interval);
        public static Sequence AppendCallback(this Sequence s, TweenCallback cb) => s.AppendCallback(cb);
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback cb) => s.InsertCallback(atPosition, cb);
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete it first jumps to its end (OnComplete fires).</summary>
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.Kill(complete); }
        public static void Complete(this Tween t) => t.Complete(false);
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t == null || !t.active || t.loops < 0) return;
            t.Goto(t.FullDuration, withCallbacks);
        }
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) { t.isBackwards = false; if (!t.playing) { t.playing = true; t.Fire(t.onPlay); } } return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active && t.playing) { t.playing = false; t.Fire(t.onPause); } return t; }
        public static void TogglePause(this Tween t) { if (t == null) return; if (t.playing) t.Pause(); else t.Play(); }
        public static void PlayForward(this Tween t) { if (t != null && t.active) { t.isBackwards = false; t.playing = true; } }
        public static void PlayBackwards(this Tween t) { if (t != null && t.active) { t.isBackwards = true; t.playing = true; } }
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null || !t.active) return;
            if (changeDelayTo >= 0f) t.delay = changeDelayTo;
            t.delayLeft = includeDelay ? t.delay : 0f;
            t.isComplete = false; t.isBackwards = false;
            if (t.started) { t.position = 0f; t.Render(); }
            t.playing = true;
        }
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active) return;
            t.isComplete = false; t.playing = false;
            t.delayLeft = includeDelay ? t.delay : 0f;
            if (t.started) { t.position = 0f; t.Render(); }
            t.Fire(t.onRewind);
        }
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active) return;
            t.Goto(to, false);
            t.playing = andPlay && t.active;
        }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;
        public static bool IsComplete(this Tween t) => t != null && t.active && t.isComplete;
        public static bool IsBackwards(this Tween t) => t != null && t.isBackwards;
        public static float Duration(this Tween t, bool includeLoops = true) => t == null ? 0f : includeLoops ? t.FullDuration : t.duration;
        public static float Elapsed(this Tween t, bool includeLoops = true) => t == null ? 0f : includeLoops ? t.position : t.position - t.completedLoops * t.duration;
        public static float ElapsedPercentage(this Tween t, bool includeLoops = true) => t == null || t.duration <= 0f ? 1f : Elapsed(t, includeLoops) / Duration(t, includeLoops);
        public static int CompletedLoops(this Tween t) => t == null ? 0 : t.completedLoops;
        public static float Delay(this Tween t) => t == null ? 0f : t.delay;
        /// <summary>For yield in a coroutine: waits until the tween is killed or complete.</summary>
        public static IEnumerator WaitForCompletion(this Tween t) => new WaitWhile(() => t != null && t.active && !t.isComplete);
        public static IEnumerator WaitForKill(this Tween t) => new WaitWhile(() => t != null && t.active);
    }
}
