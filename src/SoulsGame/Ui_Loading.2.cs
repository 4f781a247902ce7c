/*
 * Static front end for a loading overlay that sits on a single instance of Ui_Loading. Each fade
 * entry point refuses to start while the shared static fadeRoutine is set, stores the new
 * coroutine there, and runs it on the instance. The progress and tip methods show or hide the load
 * bar, its parent, the rate text, the tip frame and the glow. The input lock is a game object
 * whose active flag is the lock state. The sequence helpers pack a second duration and callback
 * into FadeOptions and pass its InvokeThenFade as the first fade's end callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Loading : Ui_Generic
    {
        /// <summary>
        /// Every static member reaches the panel's fields through this property, so the panel
        /// instance must be reachable before any of them is called.
        /// </summary>
        private static Ui_Loading _inst { get { return Singleton<Ui_Loading>.instance; } }

        /// <summary>
        /// 设置提示内容
        /// </summary>
        /// <param name="texture">图像</param>
        /// <param name="tipText">提示内容</param>
        public static void SetTipContent(Texture2D texture, string tipText)
        {
            // Only the image and the text are set; whether the tip frame is visible is left to the
            // progress methods.
            _inst._charImg.texture = texture;
            _inst._tipMsg.text = tipText;
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="fadeColor">下降颜色</param>
        /// <param name="duration">下降时间, 单位: 秒</param>
        /// <param name="onEnd">下降结束回调</param>
        /// <param name="autoLock">自动输入锁定</param>
        public static void FadeInWithProgress(UnityEngine.Color fadeColor, float duration = 1.0f, Action onEnd = null, bool autoLock = true)
        {
            // A fade already stored in fadeRoutine makes this call a silent no-op: nothing starts
            // and onEnd is not invoked.
            if (fadeRoutine != null) return;

            // The bar and its parent are both hidden, so neither a bare bar nor an empty frame
            // stays on screen during the fade; the rate text alone stays visible.
            if (_inst._loadBar != null)
            {
                ObjectUtil.SetActive(_inst._loadBar.gameObject, false);
                if (_inst._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_inst._loadBar.transform.parent.gameObject, false);
                }
            }

            if (_inst._loadRate != null)
            {
                ObjectUtil.SetActive(_inst._loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(_inst._tipFrame.gameObject, false);
            ObjectUtil.SetActive(_inst._glow, false);

            // The assignment is evaluated before StartCoroutine runs, so the routine's first
            // synchronous step and any reentrant call already see fadeRoutine set.
            _inst.StartCoroutine(fadeRoutine = FadeRoutine(true, fadeColor, duration, onEnd, autoLock));
        }

        public static void FadeOutAndHideProgress(UnityEngine.Color fadeColor, float duration = 1.0f, Action onEnd = null, bool autoLock = true)
        {
            // Same guard as FadeInWithProgress; a second request during a running fade is dropped.
            if (fadeRoutine != null) return;

            if (_inst._loadBar != null)
            {
                ObjectUtil.SetActive(_inst._loadBar.gameObject, false);
                if (_inst._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_inst._loadBar.transform.parent.gameObject, false);
                }
            }

            // Unlike the fade-in variant, the rate text is hidden as well, so no progress element
            // stays visible.
            if (_inst._loadRate != null)
            {
                ObjectUtil.SetActive(_inst._loadRate.gameObject, false);
            }

            ObjectUtil.SetActive(_inst._tipFrame.gameObject, false);
            ObjectUtil.SetActive(_inst._glow, false);

            // The first argument false selects the outgoing direction, where FadeInWithProgress
            // passes true.
            _inst.StartCoroutine(fadeRoutine = CreateLoadRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="fadeColor">下降颜色</param>
        /// <param name="onEndIn">下降结束回调</param>
        /// <param name="onFadeOutEnd">恢复正常结束回调</param>
        /// <param name="autoLock">自动输入锁定</param>
        /// <param name="duration">下降时间, 单位: 秒</param>
        /// <param name="durationOut">下降结束时恢复正常</param>
        public static void StartFadeSequence(UnityEngine.Color fadeColor, Action onEndIn = null, Action onFadeOutEnd = null, bool autoLock = true, float duration = 0.3f, float durationOut = 0.9f)
        {
            // The options object holds the out-stage settings (timeOut, onEndOut) until the first
            // stage ends; only Tint, duration, InvokeThenFade and bAutoLock reach StartFade.
            FadeOptions options = new FadeOptions();
            options.onEndIn = onEndIn;
            options.Tint = fadeColor;
            options.timeOut = durationOut;
            options.onEndOut = onFadeOutEnd;
            options.bAutoLock = autoLock;
            StartFade(options.Tint, duration, new Action(options.InvokeThenFade), options.bAutoLock);
        }

        /// <summary>
        /// Same packing as StartFadeSequence; only the first stage differs, going through
        /// StartLoadRoutineDelayed.
        /// </summary>
        public static void StartLoadSequence(UnityEngine.Color fadeColor, Action onEndIn = null, Action onFadeOutEnd = null, bool autoLock = true, float duration = 0.3f, float durationOut = 0.9f)
        {
            FadeOptions options = new FadeOptions();
            options.onEndIn = onEndIn;
            options.Tint = fadeColor;
            options.timeOut = durationOut;
            options.onEndOut = onFadeOutEnd;
            options.bAutoLock = autoLock;
            StartLoadRoutineDelayed(options.Tint, duration, new Action(options.InvokeThenFade), options.bAutoLock);
        }

        /// <summary>
        /// Same packing again, with FadeOutAlt as the first stage, so it is subject to FadeOutAlt's
        /// fadeRoutine guard.
        /// </summary>
        public static void StartAltFadeSequence(UnityEngine.Color fadeColor, Action onEndIn = null, Action onFadeOutEnd = null, bool autoLock = true, float duration = 0.3f, float durationOut = 0.9f)
        {
            FadeOptions options = new FadeOptions();
            options.onEndIn = onEndIn;
            options.Tint = fadeColor;
            options.timeOut = durationOut;
            options.onEndOut = onFadeOutEnd;
            options.bAutoLock = autoLock;
            FadeOutAlt(options.Tint, duration, new Action(options.InvokeThenFade), options.bAutoLock);
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="fadeColor">下降颜色</param>
        /// <param name="duration">下降时间, 单位: 秒</param>
        /// <param name="onEnd">下降结束回调</param>
        /// <param name="autoLock">自动输入锁定</param>
        public static void FadeOutCoroutine(UnityEngine.Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            // Like the other entry points, this drops the request when fadeRoutine is set and
            // otherwise starts the routine with direction false.
            if (fadeRoutine != null) return;

            _inst.StartCoroutine(fadeRoutine = CreateFadeOutRoutineAuto(false, fadeColor, duration, onEnd, autoLock));
        }

        public static void FadeOutAlt(UnityEngine.Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null) return;

            _inst.StartCoroutine(fadeRoutine = CreateFadeOutRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Starts the fade-in counterpart (direction true) under the same single-fade guard.
        /// </summary>
        public static void FadeIn3(UnityEngine.Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null) return;

            _inst.StartCoroutine(fadeRoutine = CreateFadeInRoutine(true, fadeColor, duration, onEnd, autoLock));
        }

        public static void FadeInAlt(UnityEngine.Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null) return;

            _inst.StartCoroutine(fadeRoutine = CreateFadeRoutineAlt2(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Builds a FadeRoutine2 enumerator, passing 1 to its constructor and copying the five
        /// arguments into its fields; the caller still has to start it.
        /// </summary>
        private static System.Collections.IEnumerator CreateFadeRoutine3(bool fadeIn, UnityEngine.Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1) { fadeIn = fadeIn, targetColor = fadeColor, Duration = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        /// <summary>
        /// Builds the same FadeRoutine2 as CreateFadeRoutine3, with the same constructor argument
        /// and field values.
        /// </summary>
        private static System.Collections.IEnumerator CreateFadeRoutineAlt3(bool fadeIn, UnityEngine.Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1) { fadeIn = fadeIn, targetColor = fadeColor, Duration = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        /// <summary>
        /// 禁输入
        /// </summary>
        public static bool IsLocked { set { ObjectUtil.SetActive(_inst._inputLock.gameObject, value); } }

        /// <summary>
        /// activeSelf reads the lock object's own flag, so this returns true even when an inactive
        /// parent keeps the lock from appearing in the scene.
        /// </summary>
        public static bool IsInputLockVisible { get { return _inst._inputLock.gameObject.activeSelf; } }

        /// <summary>
        /// Returns the same value as IsInputLockVisible.
        /// </summary>
        public static bool IsInputLockActive { get { return _inst._inputLock.gameObject.activeSelf; } }

        /// <summary>
        /// 设置加载进度
        /// </summary>
        /// <param name="rate">加载进度, 区间: [0, 1]</param>
        public static void SetLoadProgress2(float rate)
        {
            // Each progress element is null-checked separately, so a layout without a bar or
            // without rate text still works.
            if (_inst._loadBar != null)
            {
                ObjectUtil.SetActive(_inst._loadBar.gameObject, false);

                // The fill is written while the bar is hidden, so a later SetLoadProgressValue
                // shows an already current bar.
                _inst._loadBar.fillAmount = rate;

                if (_inst._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_inst._loadBar.transform.parent.gameObject, false);
                }
            }

            if (_inst._loadRate != null)
            {
                ObjectUtil.SetActive(_inst._loadRate.gameObject, false);

                _inst._loadRate.text = string.Format("", rate);
            }

            // Unlike the fade entry points, this shows the tip frame, so the tip stays visible
            // while the progress elements are hidden and the glow is off.
            ObjectUtil.SetActive(_inst._tipFrame.gameObject, true);
            ObjectUtil.SetActive(_inst._glow, false);
        }

        /// <summary>
        /// 显示加载进度
        /// </summary>
        /// <param name="rate">加载进度, 区间: [0, 1]</param>
        public static void SetLoadProgressValue(float rate)
        {
            // SetLoadProgressValue is the visible counterpart of SetLoadProgress2: the bar, its
            // parent, the rate text, the tip frame and the glow are all shown.
            if (_inst._loadBar != null)
            {
                ObjectUtil.SetActive(_inst._loadBar.gameObject, true);

                // Per the doc comment, rate is expected in [0, 1], e.g. 0.25 gives a
                // quarter-filled bar.
                _inst._loadBar.fillAmount = rate;

                if (_inst._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_inst._loadBar.transform.parent.gameObject, true);
                }
            }

            if (_inst._loadRate != null)
            {
                ObjectUtil.SetActive(_inst._loadRate.gameObject, true);

                _inst._loadRate.text = string.Format("Mouse ScrollWheel", rate);
            }

            ObjectUtil.SetActive(_inst._tipFrame.gameObject, true);
            ObjectUtil.SetActive(_inst._glow, true);
        }
    }
}
