/*
 * Animates local scale by interpolating two serialized vectors at the base tween's CurveValue,
 * either as absolute scales or as multipliers of the scale captured in Start, which also applies
 * the first frame.
 */
using UnityEngine;

namespace CommonCode
{
    public class TweenScale : Tween
    {
        [SerializeField]
        private Vector3 _from = new Vector3(1.0f, 1.0f, 1.0f);
        [SerializeField]
        private Vector3 _to = new Vector3(1.0f, 1.0f, 1.0f);
        /// <summary>
        /// When true, _from and _to are per-axis factors of the starting scale instead of absolute
        /// scales.
        /// </summary>
        [SerializeField]
        private bool _isRelative = true;

        /// <summary>
        /// Same computation as ApplyTween.
        /// </summary>
        protected void ApplyScaleLerp()
        {
            Vector3 a;
            if (_isRelative)
            {
                a = Vector3.LerpUnclamped(_from, _to, CurveValue);
                a.x *= _initialScale.x;
                a.y *= _initialScale.y;
                a.z *= _initialScale.z;
                _transform.localScale = a;
            }
            else
            {
                Vector3 b = Vector3.LerpUnclamped(_from, _to, CurveValue);
                _transform.localScale = b;
            }
        }

        protected void CacheTransformOnAwake()
        {
            _transform = base.transform;
        }

        protected void CacheTransform()
        {
            _transform = base.transform;
        }

        protected void CacheTransformOnStart()
        {
            _transform = base.transform;
        }

        protected override void SetupTween()
        {
            _transform = base.transform;
        }

        private Transform _transform;
        /// <summary>
        /// Captured once in Start; relative mode multiplies by it.
        /// </summary>
        private Vector3 _initialScale;

        protected override void ApplyTween()
        {
            Vector3 a;
            if (_isRelative)
            {
                // Unclamped, so curve values outside 0..1 overshoot; from (1,1,1) to (2,2,2) at
                // 0.5 gives (1.5,1.5,1.5), and initial scale (2,1,1) makes it (3,1.5,1.5).
                a = Vector3.LerpUnclamped(_from, _to, CurveValue);
                a.x *= _initialScale.x;
                a.y *= _initialScale.y;
                a.z *= _initialScale.z;
                _transform.localScale = a;
            }
            else
            {
                Vector3 b = Vector3.LerpUnclamped(_from, _to, CurveValue);
                _transform.localScale = b;
            }
        }

        private void Start()
        {
            // Reads _transform, so SetupTween or a Cache method must have run first.
            _initialScale = _transform.localScale;
            ApplyTween();
        }
    }
}
