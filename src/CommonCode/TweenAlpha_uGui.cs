/*
 * Fades a CanvasGroup's alpha between two serialized values by the base tween's curve value;
 * SetupTween caches the group that ApplyTween writes.
 */
using UnityEngine;

namespace CommonCode {
    [RequireComponent(typeof(CanvasGroup))]
    public class TweenAlpha_uGui : Tween {
        [SerializeField] private float _from = 1f;
        [SerializeField] private float _to = 1f;

        private CanvasGroup _canvasGroup;

        protected override void ApplyTween() {
            var value = UnityExtensions.Lerp(_from, _to, CurveValue);
            _canvasGroup.alpha = value;
        }

        protected override void SetupTween() {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Start() {
            // Sets the alpha once at Start; this needs SetupTween to have cached the CanvasGroup
            // first.
            ApplyTween();
        }
    }
}
