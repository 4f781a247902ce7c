/*
 * Drives a persistent full-screen loading overlay through static entry points. Each fade starter
 * returns early while the shared static fadeRoutine is non-null; otherwise it stores the new
 * coroutine there and starts it on a component instance, so only one fade is in flight at a time.
 * The two-phase transition methods pack the fade-out duration, both callbacks and the lock flag
 * into a FadeOptions object. They hand that object's InvokeThenFade method to a fade-in starter as
 * its completion callback. Awake registers the singleton, keeps the object across scene loads and
 * hides the spinner, percentage and tip widgets, which the show and progress methods later
 * re-enable in different combinations.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using SoulsGame;

namespace SoulsGame
{
    public partial class Ui_Loading : Ui_Generic
    {
        /// <summary>
        /// 屏幕遮挡
        /// </summary>
        public static void ShowLoading(Color fadeColor, float duration = 1, Action onEnd = null, bool autoLock = true)
        {
            // Any fade still held in fadeRoutine makes this call a no-op, including all widget
            // changes below, and onEnd is then never invoked.
            if (fadeRoutine != null)
                return ;

            // 显示转盘, 隐藏转盘父节点
            if (Instance2._loadBar != null)
            {
                // The bar is activated but its parent is deactivated right after, so in the
                // hierarchy the bar stays hidden until SetLoadProgress or ShowLoadingScreen
                // reactivates the parent.
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, true);
                if (Instance2._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, false);
                }
            }

            // 显示加载
            if (Instance2._loadRate != null)
            {
                // The percentage text is shown while the tip frame and glow below stay hidden.
                ObjectUtil.SetActive(GetOwnerInstance()._loadRate.gameObject, true);
            }

            // 隐藏提示
            ObjectUtil.SetActive(GetLoadingInstance()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(Instance2._glow, false);

            // The assignment inside the call stores the enumerator in fadeRoutine before the
            // coroutine starts, so a second call in the same frame already sees it and returns;
            // the first argument is true here, while StartLoadRoutine passes false.
            GetSharedInstance().StartCoroutine(fadeRoutine = CreateFadeRoutineCancel(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 屏幕遮挡 0.3 透明度过渡
        /// </summary>
        public static void PlayLoadTransition(Color fadeColor, Action onFadeInEnd = null, Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            // Only durationIn goes directly to the fade starter; durationOut is stored as timeOut
            // next to both callbacks and the lock flag, and waits in this object until the fade-in
            // completes and calls InvokeThenFade, e.g. 0.3 s and 0.9 s with the defaults.
            FadeOptions a = new FadeOptions();

            a.onEndIn = onFadeInEnd;
            a.Tint = fadeColor;
            a.timeOut = durationOut;
            a.onEndOut = onFadeOutEnd;
            a.bAutoLock = autoLock;

            // If a fade is already running, StartLoadRoutine returns without starting anything, so
            // InvokeThenFade never runs and neither callback fires.
            StartLoadRoutine(a.Tint, durationIn, new System.Action(a.InvokeThenFade), a.bAutoLock);
        }

        /// <summary>
        /// 屏幕遮挡 0.3 透明度过渡
        /// </summary>
        public static void PlayTransitionAlt(Color fadeColor, Action onFadeInEnd = null, Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            FadeOptions a = new FadeOptions();

            a.onEndIn = onFadeInEnd;
            a.Tint = fadeColor;
            a.timeOut = durationOut;
            a.onEndOut = onFadeOutEnd;
            a.bAutoLock = autoLock;

            // Same packing as PlayLoadTransition; only the fade-in starter differs, here
            // StartFade.
            StartFade(a.Tint, durationIn, new System.Action(a.InvokeThenFade), a.bAutoLock);
        }

        /// <summary>
        /// 屏幕遮挡 0.3 透明度过渡
        /// </summary>
        public static void PlayTransitionCustom(Color fadeColor, Action onFadeInEnd = null, Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            FadeOptions a = new FadeOptions();

            a.onEndIn = onFadeInEnd;
            a.Tint = fadeColor;
            a.timeOut = durationOut;
            a.onEndOut = onFadeOutEnd;
            a.bAutoLock = autoLock;

            // StartFadeCustom receives the fade-in duration and the options object's completion
            // method.
            StartFadeCustom(a.Tint, durationIn, new System.Action(a.InvokeThenFade), a.bAutoLock);
        }

        private void Awake()
        {
            // The singleton slot is overwritten by whichever Ui_Loading awakes last;
            // DontDestroyOnLoad keeps this overlay alive across scene changes so a fade can span a
            // load.
            Singleton<Ui_Loading>.instance = this;
            DontDestroyOnLoad(gameObject);

            // 隐藏转盘
            if (_loadBar != null)
            {
                // Initial state hides the spinner, its parent, the percentage text, the tip frame
                // and the glow; _loadBar and _loadRate are optional, but _tipFrame is dereferenced
                // without a null check and must be assigned.
                ObjectUtil.SetActive(_loadBar.gameObject, false);
                if (_loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, false);
                }
            }

            // 隐藏加载
            if (_loadRate != null)
            {
                ObjectUtil.SetActive(_loadRate.gameObject, false);
            }

            // 隐藏提示
            ObjectUtil.SetActive(_tipFrame.gameObject, false);
            ObjectUtil.SetActive(_glow, false);
        }

        /// <summary>
        /// 更新图像, 提示
        /// </summary>
        public static void SetTipImage(Texture2D texture, string tipText)
        {
            // Sets the character image and tip text without toggling visibility; they appear only
            // once the tip frame is shown by SetLoadProgress or ShowLoadingScreen.
            GetOwnerInstance()._charImg.texture = texture;
            LoadInstance()._tipMsg.text = tipText;
        }

        /// <summary>
        /// 屏幕遮挡
        /// </summary>
        public static void StartLoadRoutine(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
                return ;

            // FadeRoutine receives false as its first argument, unlike the true used by
            // ShowLoading and StartLoadRoutineDelayed.
            Instance2.StartCoroutine(fadeRoutine = FadeRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 屏幕遮挡
        /// </summary>
        public static void StartLoadRoutineDelayed(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
                return ;

            Instance2.StartCoroutine(fadeRoutine = CreateFadeRoutineHidden(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 屏幕遮挡 0.3 透明度过渡
        /// </summary>
        public static void PlayTransitionDeferred(Color fadeColor, Action onFadeInEnd = null, Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            FadeOptions a = new FadeOptions();

            a.onEndIn = onFadeInEnd;
            a.Tint = fadeColor;
            a.timeOut = durationOut;
            a.onEndOut = onFadeOutEnd;
            a.bAutoLock = autoLock;

            StartFade(a.Tint, durationIn, new System.Action(a.InvokeThenFade), a.bAutoLock);
        }

        /// <summary>
        /// 屏幕遮挡
        /// </summary>
        public static void StartLoadRoutineFade(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
                return ;

            Instance2.StartCoroutine(fadeRoutine = CreateFadeOutRoutine3(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 屏幕输入屏蔽是否显示
        /// </summary>
        public static bool IsInputLocked5()
        {
            // activeSelf is the object's own flag, so this reports true even when a parent of the
            // lock object is inactive.
            return Instance2._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// 显示|关闭 屏幕输入屏蔽
        /// </summary>
        public static void SetInputLocked(bool SetLayoutItemValue)
        {
            // The flag sets the blocker's active state directly; true shows it.
            ObjectUtil.SetActive(SharedInstance2()._inputLock.gameObject, SetLayoutItemValue);
        }

        /// <summary>
        /// 显示 加载进度
        /// </summary>
        public static void SetLoadProgress(float progress)
        {
            // progress is written to fillAmount, which Unity clamps to 0..1, so 0.45 fills the bar
            // to 45 percent; unlike ShowLoading, this also reactivates the bar's parent so the bar
            // becomes visible.
            if (ShownInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetLoadingInstance()._loadBar.gameObject, true);
                GetCanvasInstance()._loadBar.fillAmount = progress;
                if (GetRootInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
                }
            }
            if (Instance2._loadRate != null)
            {
                ObjectUtil.SetActive(SharedInstance()._loadRate.gameObject, true);
                Instance2._loadRate.text = string.Format("bigBoss", progress);
            }

            // The tip frame and glow are switched on at every call, so repeated progress updates
            // keep the full progress view visible.
            ObjectUtil.SetActive(Instance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(GetLoadingInstance()._glow, true);
        }

        /// <summary>
        /// 设置img显示
        /// </summary>
        public static void SetTipImageAlt(Texture2D texture, string tipText)
        {
            Instance2._charImg.texture = texture;
            GetLoadingInstance()._tipMsg.text = tipText;
        }

        /// <summary>
        /// 设置img显示
        /// </summary>
        public static void SetTipContent(Texture2D texture, string tipText)
        {
            GetRootInstance()._charImg.texture = texture;
            GetRootInstance()._tipMsg.text = tipText;
        }

        /// <summary>
        /// 设置img显示
        /// </summary>
        public static void UpdateTipContent(Texture2D texture, string tipText)
        {
            Instance2._charImg.texture = texture;
            Instance2._tipMsg.text = tipText;
        }

        /// <summary>
        /// 屏幕输入屏蔽是否显示
        /// </summary>
        public static bool IsInputLocked()
        {
            // Same activeSelf check as IsInputLocked5.
            return GetCanvasInstance()._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// 屏幕遮挡
        /// </summary>
        public static void ShowLoadingScreen(Color fadeColor, float duration = 1, Action onEnd = null, bool autoLock = true)
        {
            // Same guard as ShowLoading: an active fade leaves every widget untouched.
            if (fadeRoutine != null)
                return ;

            // 显示转盘
            if (Instance2._loadBar != null)
            {
                // Here the parent is activated, so the bar is visible, while the percentage text
                // is hidden and the tip frame shown, the reverse of ShowLoading's mix.
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, true);
                if (Instance2._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(ShownInstance()._loadBar.transform.parent.gameObject, true);
                }
            }

            // 隐藏加载
            if (ActiveInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(SharedInstance2()._loadRate.gameObject, false);
            }

            // 显示提示
            ObjectUtil.SetActive(ActiveInstance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance2._glow, false);

            // BuildFade receives false as its first argument, and the coroutine is stored in
            // fadeRoutine so later starters return early.
            SharedInstance().StartCoroutine(fadeRoutine = BuildFade(false, fadeColor, duration, onEnd, autoLock));
        }
    }
}
