/*
 * Base component that drives a value along an AnimationCurve over time. After an optional delay,
 * Update advances a timer, wraps or ends it according to the play mode, and calls the subclass's
 * ApplyTween, which reads the curve through CurveValue. Awake caches the inverse duration, may
 * randomize the start time, and calls SetupTween before any Update. replay restarts the timing,
 * but only after Update has run at least once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CommonCode
{
    public abstract class Tween : MonoBehaviour
    {
        public enum TweenType
        {
            Once,
            Loop,
            PingPong,
        }

        [SerializeField] protected float _delay = 0f;
        [SerializeField] protected float _duration = 1f;
        [SerializeField] protected TweenType _tweenType = TweenType.Once;
        /// <summary>
        /// The default curve is a linear ramp that maps normalized time t in 0..1 to the same t.
        /// </summary>
        [SerializeField] protected AnimationCurve _curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        [SerializeField] protected bool _useTimeScale = true;
        [SerializeField] protected bool _randStartTime = false;
        [SerializeField] protected bool _replayOnEnable = false;
        [SerializeField] UnityEvent _onEnd;
        float _delayTime;
        float _time;
        float _invDuration;
        bool _started;

        protected abstract void SetupTween();
        protected abstract void ApplyTween();

        void Awake()
        {
            // Normalized time is _time * _invDuration; a duration of 2 gives 0.5, so 1 second in
            // is 0.5.
            _invDuration = 1f / _duration;
            // Starts partway through the cycle, anywhere from 0 to one duration in; the delay
            // still elapses first.
            if (_randStartTime) _time = Random.Range(0f, _duration);
            SetupTween();
        }
        protected void OnEnable()
        {
            // replay does nothing until Update has run, so this has no effect on the very first
            // enable.
            if (_replayOnEnable) replay();
        }
        void Update()
        {
            // replay checks this flag before it will restart.
            if (!_started) _started = true;

            // The delay uses its own counter, and no curve is applied while waiting.
            if (_delayTime < _delay)
            {
                // smoothDeltaTime is scaled by Time.timeScale, so a timeScale of 0 also holds the
                // tween still.
                if (_useTimeScale) _delayTime += Time.smoothDeltaTime;
                else _delayTime += Time.unscaledDeltaTime;
                return;
            }
            switch (_tweenType)
            {
                case TweenType.Once:
                    // This is checked before the timer advances, so the frame that pushes _time
                    // past _duration still applies the curve. The next frame fires _onEnd and
                    // disables the component, which stops Update.
                    if (_time > _duration)
                    {
                        _onEnd.Invoke();
                        enabled = false;
                        return;
                    }
                    if (_useTimeScale) _time += Time.smoothDeltaTime;
                    else _time += Time.unscaledDeltaTime;
                    _curve.Evaluate(_time * _invDuration);
                    break;
                case TweenType.Loop:
                    if (_useTimeScale) _time += Time.smoothDeltaTime;
                    else _time += Time.unscaledDeltaTime;
                    if (_time > _duration)
                    {
                        // Subtracting instead of resetting keeps the overshoot: with duration 1, a
                        // time of 1.1 becomes 0.1.
                        _time -= _duration;
                        _onEnd.Invoke();
                    }
                    _curve.Evaluate(_time * _invDuration);
                    break;
                case TweenType.PingPong:
                    if (_useTimeScale) _time += Time.smoothDeltaTime;
                    else _time += Time.unscaledDeltaTime;
                    if (_time > _duration)
                    {
                        // Wraps to the negative side: with duration 1, a time of 1.1 becomes -0.9.
                        // Abs then makes normalized time run from 0.9 down to 0 and back up.
                        _time -= _duration * 2f;
                        _onEnd.Invoke();
                    }
                    _curve.Evaluate(Mathf.Abs(_time * _invDuration));
                    break;
            }
            ApplyTween();
        }

        protected float CurveValue
        {
            get
            {
                // In PingPong, _time ranges from -duration to duration, so only that mode takes
                // the absolute value.
                switch (_tweenType)
                {
                    case TweenType.Once:
                        return _curve.Evaluate(_time * _invDuration);
                    case TweenType.Loop:
                        return _curve.Evaluate(_time * _invDuration);
                    case TweenType.PingPong:
                        return _curve.Evaluate(Mathf.Abs(_time * _invDuration));
                }
                return 0f;
            }
        }

        public void replay()
        {
            // Before the first Update this call is ignored. Otherwise it re-enables a finished
            // Once tween and applies the curve at time zero at once.
            if (!_started) return;

            enabled = true;
            _delayTime = 0f;
            _time = 0f;
            ApplyTween();
        }
    }
}
