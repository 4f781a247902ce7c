/*
 * Rotates a transform by interpolating local Euler angles between two serialized vectors at the
 * base tween's curve value, either absolutely or offset from the angles recorded in Start.
 */
using UnityEngine;
namespace CommonCode
{
    public class TweenRot : Tween
    {
        [SerializeField]
        private Vector3 _from;
        [SerializeField]
        private Vector3 _to;
        private Transform _cachedTransform;
        private Vector3 _startAngles;
        private void Start()
        {
            // Needs SetupTween to have already cached the transform; these recorded angles are the
            // base for relative mode.
            _startAngles = _cachedTransform.localEulerAngles;
            ApplyTween();
        }
        protected override void SetupTween()
        {
            _cachedTransform = base.transform;
        }
        protected override void ApplyTween()
        {
            if (_isRelative)
            {
                // With from (0,0,0), to (0,90,0) and curve 0.5, this adds 45 degrees of Y to the
                // start angles; curve values outside 0..1 overshoot because the lerp is unclamped.
                Vector3 a = _startAngles + Vector3.LerpUnclamped(_from, _to, CurveValue);
                _cachedTransform.localEulerAngles = a;
            }
            else
            {
                Vector3 a = Vector3.LerpUnclamped(_from, _to, CurveValue);
                _cachedTransform.localEulerAngles = a;
            }
        }
        [SerializeField]
        private bool _isRelative = true;
    }
}
