/*
 * Moves this object's local position between two vectors by the curve value from the base tween,
 * in relative mode as an offset from the position recorded in Start.
 */
using UnityEngine;

namespace CommonCode
{
    public class TweenPos : Tween
    {
        [SerializeField]
        private Vector3 _from;
        [SerializeField]
        private Vector3 _to;
        
        private Transform mTrans;

        [SerializeField]
        private bool _isRelative = true;
        
        private Vector3 mOriFrom;

        void Start()
        {
            // Needs SetupTween to have run first, or mTrans is null.
            mOriFrom = mTrans.localPosition;
            ApplyTween();
        }

        protected override void SetupTween()
        {
            mTrans = base.transform;
        }

        protected override void ApplyTween()
        {
            if (_isRelative)
            {
               // Unclamped, so curve values outside 0 to 1 overshoot; from (0,0,0), to (2,0,0) at
               // 0.5 gives origin plus (1,0,0).
               var a= mOriFrom + Vector3.LerpUnclamped(_from, _to, CurveValue);
               mTrans.localPosition = a;
                return;
            }

            var b = Vector3.LerpUnclamped(_from, _to, CurveValue);
            mTrans.localPosition = b;

        }
    }
}
