/*
 * Drives a persistent loading overlay: static calls start a colour fade, show or hide a progress
 * bar and percentage text, set a tip picture and message, and read or toggle an input-blocking
 * object. A static fadeRoutine field means only one fade starts at a time, and any open, close or
 * chained fade requested while it is set is silently dropped. Awake must run first, since it
 * registers the singleton instance and hides the progress widgets. Two-stage fades pack their
 * second-stage settings into a FadeOptions object and hand its InvokeThenFade method on as the
 * first fade's onEnd.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Loading: Ui_Generic
    {
        /// <summary>
        /// 打开页面并显示进度条
        /// </summary>
        /// <param name="autoLock">自动锁定输入</param>
        public static void PageOpenWithProgress(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
        {
            // While a fade coroutine is stored here, the request is ignored, so onEnd is never
            // invoked for the dropped call.
            if (fadeRoutine != null)
            {
                return;
            }

            // _loadBar is optional, so the bar and its parent container are touched only when it
            // is assigned; the parent is activated too because a child stays hidden under an
            // inactive parent.
            if (MainInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(Instance()._loadBar.gameObject, true);
                if (PageInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetLoadingInstance()._loadBar.transform.parent.gameObject, true);
                }
            }

            if (SharedInstance2()._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, true);
            }

            // _tipFrame and _glow are dereferenced without a null check, so they must be assigned
            // in the scene.
            ObjectUtil.SetActive(PageInstance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(GetRootInstance()._glow, true);

            // The coroutine is stored in fadeRoutine in the same expression that starts it, so the
            // guard above takes effect at once.
            PageInstance().StartCoroutine(fadeRoutine = FadeRoutine(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 贴士展示
        /// </summary>
        public static void SetTip2(Texture2D texture, string tipText)
        {
            // _charImg takes a Texture2D directly through its texture property; the tip frame's
            // visibility is left as it is.
            GetRootInstance()._charImg.texture = texture;
            TipInstance()._tipMsg.text = tipText;
        }

        public static bool IsInputLocked6()
        {
            // The input lock is just a GameObject whose active state is the lock flag.
            return TipInstance()._inputLock.gameObject.activeSelf;
        }

        public static bool IsInputBlocked()
        {
            return LockInstance()._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// 打开页面
        /// </summary>
        /// <param name="autoLock">自动锁定输入</param>
        public static void PageOpen(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
        {
            // Same guard as the progress variant; this path hides the bar and rate text for a
            // plain fade.
            if (fadeRoutine != null)
            {
                return;
            }

            if (Instance2._loadBar != null)
            {
                ObjectUtil.SetActive(GetInstance2()._loadBar.gameObject, false);
                if (ActiveInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(BarInstance()._loadBar.transform.parent.gameObject, false);
                }
            }

            if (SharedInstance2()._loadRate != null)
            {
                ObjectUtil.SetActive(ShownInstance()._loadRate.gameObject, false);
            }

            ObjectUtil.SetActive(Instance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(GetOwnerInstance()._glow, true);

            GetOwnerInstance().StartCoroutine(fadeRoutine = CreateFadeRoutineHidden(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 贴士展示
        /// </summary>
        public static void SetTipWithImage(Texture2D texture, string tipText)
        {
            GetOwnerInstance()._charImg.texture = texture;
            TipInstance2()._tipMsg.text = tipText;
        }

        private void Awake()
        {
            // Registering here is what makes the static accessors resolve, so no static member
            // works before this object has awoken.
            Singleton<Ui_Loading>.instance = this;
            // The overlay survives scene loads, which lets it stay on screen across a scene
            // transition.
            DontDestroyOnLoad(gameObject);
            if (_loadBar != null)
            {
                ObjectUtil.SetActive(_loadBar.gameObject, false);
                if (_loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, false);
                }
            }

            if (_loadRate != null)
            {
                ObjectUtil.SetActive(_loadRate.gameObject, false);
            }

            // The tip frame starts hidden but the glow starts shown.
            ObjectUtil.SetActive(_tipFrame.gameObject, false);
            ObjectUtil.SetActive(_glow, true);
        }

        /// <param name="autoLock">自动锁定输入</param>
        public static void PageClose(Color fadeColor, float duration = 0.3f, System.Action onEnd = null, bool autoLock = true)
        {
            // Closing obeys the same one-fade guard, so a close requested during an open fade is
            // dropped and onEnd is not called.
            if (fadeRoutine != null)
            {
                return;
            }

            FadeInstance().StartCoroutine(fadeRoutine = CreateFadeRoutine2(true, fadeColor, duration, onEnd, autoLock));
        }

        public static void SetProgress2(float progress)
        {
            // Calling this also reveals the bar, rate text, tip frame and glow, so a progress
            // update alone is enough to show them.
            if (GetInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetInstance()._loadBar.gameObject, true);
                // fillAmount is read in the 0 to 1 range; for example 0.45 fills just under half
                // the bar.
                ActiveInstance()._loadBar.fillAmount = progress;
                if (GetRootInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetInstance()._loadBar.transform.parent.gameObject, true);
                }
            }

            if (GetInstance2()._loadRate != null)
            {
                ObjectUtil.SetActive(SharedInstance2()._loadRate.gameObject, true);
                // The text uses rich-text tags for a line break and a larger size; {0:P1}
                // multiplies by 100 with one decimal, so 0.4567 shows as 45.7 with the current
                // culture's percent sign.
                GetCanvasInstance()._loadRate.text = string.Format("数据量大，请耐心等候···<br><size=88>{0:P1}</size>", progress);
            }

            ObjectUtil.SetActive(FrameInstance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(GetCanvasInstance()._glow, true);
        }

        /// <summary>
        /// 打开页面
        /// </summary>
        /// <param name="autoLock">自动锁定输入</param>
        public static void PageOpen_2s_isBlackBg(Color fadeColor, float duration = 0.3f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }

            // Shortest default open duration (0.3 s) compared with PageOpen's 1 s.
            Instance().StartCoroutine(fadeRoutine = BuildFade(true, fadeColor, duration, onEnd, autoLock));
        }

        public static void FadeInThenOut(Color fadeColor, System.Action onFadeInEnd = null, System.Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            // FadeOptions carries the out-phase colour, duration, callback and lock flag past the
            // first fade, since only the in-phase values are passed directly.
            FadeOptions options = new FadeOptions();
            options.onEndIn = onFadeInEnd;
            options.Tint = fadeColor;
            options.timeOut = durationOut;
            options.onEndOut = onFadeOutEnd;
            options.bAutoLock = autoLock;
            // The first stage runs for durationIn; InvokeThenFade is passed as its onEnd, so the
            // stored out-phase values reach the second stage only through that callback.
            StartFadeIn(options.Tint, durationIn, new System.Action(options.InvokeThenFade), options.bAutoLock);
        }

        public static bool IsLoadingLocked()
        {
            return MainInstance()._inputLock.gameObject.activeSelf;
        }

        public static void SetInputLocked2(bool SetLayoutItemValue)
        {
            // Shows or hides the lock object directly, independent of any running fade or its
            // autoLock setting.
            ObjectUtil.SetActive(LockInstance2()._inputLock.gameObject, SetLayoutItemValue);
        }

        public static void PageOpen_2s(Color fadeColor, System.Action onFadeInEnd = null, System.Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            FadeOptions options = new FadeOptions();
            options.onEndIn = onFadeInEnd;
            options.Tint = fadeColor;
            options.timeOut = durationOut;
            options.onEndOut = onFadeOutEnd;
            options.bAutoLock = autoLock;
            // Routed through PageOpen_2s_isBlackBg, so if a fade is already running the whole
            // two-stage chain, both callbacks included, is discarded.
            PageOpen_2s_isBlackBg(options.Tint, durationIn, new System.Action(options.InvokeThenFade), options.bAutoLock);
        }

        private static Ui_Loading GetInstance2()
        {
            // Returns the instance registered in Awake; it is null before that.
            return Singleton<Ui_Loading>.instance;
        }

        private static Ui_Loading GetSharedInstance()
        {
            return Singleton<Ui_Loading>.instance;
        }

        /// <summary>
        /// 贴士展示
        /// </summary>
        public static void SetTipAndImage(Texture2D texture, string tipText)
        {
            // Same effect as the other tip setters: swaps the picture and message without changing
            // visibility.
            TipInstance()._charImg.texture = texture;
            CurrentInstance()._tipMsg.text = tipText;
        }

        public static bool IsLoadingInputLocked()
        {
            return InputInstance()._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// 贴士展示
        /// </summary>
        public static void SetTipVisuals(Texture2D texture, string tipText)
        {
            GetInstance()._charImg.texture = texture;
            TipInstance3()._tipMsg.text = tipText;
        }

        public static void FadeInAndOutSoft(Color fadeColor, System.Action onFadeInEnd = null, System.Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            FadeOptions options = new FadeOptions();
            options.onEndIn = onFadeInEnd;
            options.Tint = fadeColor;
            options.timeOut = durationOut;
            options.onEndOut = onFadeOutEnd;
            options.bAutoLock = autoLock;
            // Same two-stage packing as FadeInThenOut, but the first stage is started through
            // StartFade instead of StartFadeIn.
            StartFade(options.Tint, durationIn, new System.Action(options.InvokeThenFade), options.bAutoLock);
        }

        /// <summary>
        /// 进度
        /// </summary>
        public static void ShowProgress(float progress)
        {
            // Mirrors SetProgress2: fills the bar, writes the percentage text and turns on the tip
            // frame and glow.
            if (TipInstance3()._loadBar != null)
            {
                ObjectUtil.SetActive(BarInstance()._loadBar.gameObject, true);
                Instance2._loadBar.fillAmount = progress;
                if (Instance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetInstance2()._loadBar.transform.parent.gameObject, true);
                }
            }

            if (ProgressInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(RateInstance()._loadRate.gameObject, true);
                // Identical format string to SetProgress2, so both progress calls render the same
                // text for the same value.
                LoadInstance()._loadRate.text = string.Format("数据量大，请耐心等候···<br><size=88>{0:P1}</size>", progress);
            }

            ObjectUtil.SetActive(ProgressInstance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(MainInstance()._glow, true);
        }
    }
}
