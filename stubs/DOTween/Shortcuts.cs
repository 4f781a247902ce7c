// Stand-in for DOTween's (DG.Tweening) shortcut extensions: tweens of a Transform's position,
// rotation and scale, shakes, colours of materials and sprites, and the uGUI module (Graphic
// colour and alpha, CanvasGroup alpha, RectTransform anchored position in 2D and 3D). Each
// shortcut's target is the object it was called on, so DOKill and DOTween.Kill/IsTweening find it.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static T Target<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        static TweenerCore<Vector3, Vector3, VectorOptions> V3(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration, bool snapping)
            => DOTween.To(get, v => set(Snap(v, snapping)), end, duration).Target(target);
        static TweenerCore<Vector3, Vector3, VectorOptions> AxisTween(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, int axis, float end, float duration, bool snapping)
        {
            // The axis tween is a Vector3 tween whose other axes follow the current value each step.
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(get, v => { var p = get(); p[axis] = Snap(v[axis], snapping); set(p); },
                Vector3.zero, duration, () => get(), Vector3.LerpUnclamped, (a, b) => a + b);
            t.target = target;
            t.endValue[axis] = end;
            return t;
        }

        // Position
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => V3(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, false, 0, endValue, duration, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, false, 1, endValue, duration, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, false, 2, endValue, duration, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, true, 0, endValue, duration, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, true, 1, endValue, duration, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, true, 2, endValue, duration, snapping);
        static TweenerCore<Vector3, Vector3, VectorOptions> MoveAxis(Transform target, bool local, int axis, float end, float duration, bool snapping)
            => local ? AxisTween(target, () => target.localPosition, v => target.localPosition = v, axis, end, duration, snapping)
                     : AxisTween(target, () => target.position, v => target.position = v, axis, end, duration, snapping);

        // Rotation: Fast takes the short way on each axis, FastBeyond360 turns the full difference.
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, false, endValue, duration, mode);
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, true, endValue, duration, mode);
        static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(Transform target, bool local, Vector3 end, float duration, RotateMode mode)
        {
            Func<Vector3> read = () => local ? target.localEulerAngles : target.eulerAngles;
            var t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(
                () => local ? target.localRotation : target.rotation,
                q => { if (local) target.localRotation = q; else target.rotation = q; },
                end, duration, () => read(),
                (a, b, f) =>
                {
                    Vector3 d = b - a;
                    if (mode == RotateMode.Fast) d = new Vector3(Mathf.DeltaAngle(a.x, b.x), Mathf.DeltaAngle(a.y, b.y), Mathf.DeltaAngle(a.z, b.z));
                    return Quaternion.Euler(a + d * f);
                }, (a, b) => a + b);
            t.target = target;
            t.plugOptions.rotateMode = mode;
            // WorldAxisAdd and LocalAxisAdd both become a relative tween that adds Euler angles.
            // In DOTween these modes turn the object around the world axes or its local axes.
            if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd) t.relative = true;
            return t;
        }
        public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            var t = new TweenerCore<Quaternion, Quaternion, NoOptions>(() => target.rotation, q => target.rotation = q, endValue, duration, () => target.rotation, Quaternion.SlerpUnclamped, null);
            t.target = target;
            return t;
        }

        // Scale
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) => AxisTween(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration, false);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration) => AxisTween(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration, false);

        // Punch: moves out by the punch and back, vibrating.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato);
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato);
        /// <summary>
        /// Both punches ignore elasticity, and DOPunchPosition also ignores snapping. In DOTween,
        /// elasticity sets how far the vibration goes past the start on the way back, and snapping
        /// rounds the values. Here the offset is a sine with max(1, vibrato) half-waves that
        /// shrinks linearly to zero.
        /// </summary>
        static Tweener Punch(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 punch, float duration, int vibrato)
        {
            Vector3 start = Vector3.zero;
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(get, set, punch, duration, () => { start = get(); return start; },
                (a, p, f) => start + p * (Mathf.Sin(f * Mathf.PI * Math.Max(1, vibrato)) * (1f - f)), null);
            t.target = target; t.ease = Ease.Linear;
            return t;
        }

        // Shakes: vibrate around the start and come back to it.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => DOShakePosition(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => DOTween.Shake(() => target.localPosition, v => target.localPosition = Snap(v, snapping), duration, strength, vibrato, randomness, fadeOut).Target(target);
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => DOShakeRotation(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => DOTween.Shake(() => target.localEulerAngles, v => target.localEulerAngles = v, duration, strength, vibrato, randomness, fadeOut).Target(target);
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => DOTween.Shake(() => target.localScale, v => target.localScale = v, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut).Target(target);
        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => DOShakePosition(target.transform, duration, strength, vibrato, randomness, false, fadeOut).Target(target);

        // Colours
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration)
            => DOTween.To(() => target.color, c => target.color = c, endValue, duration).Target(target);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration)
            => Fade(target, () => target.color, c => target.color = c, endValue, duration);
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Light target, Color endValue, float duration)
            => DOTween.To(() => target.color, c => target.color = c, endValue, duration).Target(target);
        internal static TweenerCore<Color, Color, ColorOptions> Fade(object target, DOGetter<Color> get, DOSetter<Color> set, float alpha, float duration)
        {
            var t = new TweenerCore<Color, Color, ColorOptions>(get, c => { var now = get(); now.a = c.a; set(now); },
                new Color(0f, 0f, 0f, alpha), duration, () => get(), Color.LerpUnclamped, null);
            t.target = target; t.plugOptions.alphaOnly = true;
            return t;
        }

        // Kill and complete the tweens of a target.
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);
        public static int DOPause(this Component target) => DOTween.Pause(target);
        public static int DOPlay(this Component target) => DOTween.Play(target);
    }

    /// <summary>The sprite module: SpriteRenderer colour and alpha.</summary>
    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => DOTween.To(() => target.color, c => target.color = c, endValue, duration).Target(target);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => ShortcutExtensions.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }

    /// <summary>The uGUI module: Graphic colour and alpha, CanvasGroup alpha, RectTransform anchors.</summary>
    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.To(() => target.color, c => target.color = c, endValue, duration).Target(target);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
            => ShortcutExtensions.Fade(target, () => target.color, c => target.color = c, endValue, duration);
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).Target(target);
        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
            => DOTween.To(() => target.fillAmount, a => target.fillAmount = a, Mathf.Clamp01(endValue), duration).Target(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v, endValue, duration).Target(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.anchoredPosition3D, v => target.anchoredPosition3D = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v, endValue, duration).Target(target);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) => AnchorAxis(target, 0, endValue, duration, snapping);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) => AnchorAxis(target, 1, endValue, duration, snapping);
        static TweenerCore<Vector2, Vector2, VectorOptions> AnchorAxis(RectTransform target, int axis, float end, float duration, bool snapping)
        {
            var t = new TweenerCore<Vector2, Vector2, VectorOptions>(() => target.anchoredPosition,
                v => { var p = target.anchoredPosition; p[axis] = snapping ? Mathf.Round(v[axis]) : v[axis]; target.anchoredPosition = p; },
                Vector2.zero, duration, () => target.anchoredPosition, Vector2.LerpUnclamped, (a, b) => a + b);
            t.target = target;
            t.endValue[axis] = end;
            return t;
        }
        /// <summary>
        /// The snapping argument is ignored here, unlike DOTween, where it rounds the size to whole
        /// values.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration).Target(target);
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => DOShakeAnchorPos(target, duration, new Vector2(strength, strength), vibrato, randomness, snapping, fadeOut);
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => DOTween.Shake(() => (Vector3)target.anchoredPosition, v => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : (Vector2)v,
                duration, new Vector3(strength.x, strength.y, 0f), vibrato, randomness, fadeOut).Target(target);
    }
}
