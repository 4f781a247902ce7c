/*
 * Drives a loading and fade overlay through static calls that act on the Ui_Loading singleton. One
 * of the Init...View methods registers an instance, keeps it alive across scene loads and sets
 * which of the load bar, rate text, tip frame and glow are visible. Fade requests share the static
 * fadeRoutine slot. A request made while that slot is non-null is dropped; otherwise a routine is
 * built, stored there and started as a coroutine on the instance. The progress and tip setters
 * change widgets directly, and the input-lock queries read whether the lock object is active.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Loading : Ui_Generic
    {
        /// <summary>
        /// Starts a fade-out (fadeIn false) unless another fade is already running.
        /// </summary>
        public static void FadeOut(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            // A running fade wins. The new request, including its onEnd callback, is discarded
            // rather than queued or invoked.
            if (fadeRoutine != null)
            {
                return;
            }

            // The assignment runs before StartCoroutine, so fadeRoutine is already set when the
            // coroutine's first step executes. Any further call in the same frame is therefore
            // rejected.
            GetMainInstance().StartCoroutine(fadeRoutine = CreateLoadRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Same guard as FadeOut, but it passes true as the fadeIn flag.
        /// </summary>
        public static void FadeIn(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }

            GetFadeInstance().StartCoroutine(fadeRoutine = BuildFade(true, fadeColor, duration, onEnd, autoLock));
        }

        public static void FadeOutQuick(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }

            GetRootInstance().StartCoroutine(fadeRoutine = CreateFadeOutRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Uses activeSelf, so the result stays true while the lock object is switched on, even if
        /// one of its parents is hidden.
        /// </summary>
        public static bool IsInputLocked8()
        {
            return ShownInstance()._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// Neither reference is null-checked, so an Init...View method must have registered the
        /// singleton before this is called.
        /// </summary>
        public static void SetTipContent2(Texture2D texture, string tipText)
        {
            GetOwnerInstance()._charImg.texture = texture;
            GetRootInstance()._tipMsg.text = tipText;
        }

        /// <summary>
        /// Two-phase fade. Only the first fade, lasting durationIn, is started here.
        /// </summary>
        public static void FadeInOut(Color fadeColor, Action onFadeInEnd = null, Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            // The second phase's colour, duration and callback are stored on the options object,
            // so they stay available after this method returns.
            FadeOptions options = new FadeOptions() { onEndIn = onFadeInEnd, Tint = fadeColor, timeOut = durationOut, onEndOut = onFadeOutEnd, bAutoLock = autoLock };
            // options.InvokeThenFade is passed as the end callback. The options object therefore
            // decides what happens when the first fade finishes.
            StartFade(options.Tint, durationIn, options.InvokeThenFade, options.bAutoLock);
        }

        /// <summary>
        /// Switches the overlay to the progress layout and then fades. If a fade is running,
        /// nothing happens, widgets included.
        /// </summary>
        public static void ShowProgress(Color fadeColor, float duration = 1f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }

            // The bar's parent is only activated when the bar has one. Without the check, a bar at
            // the hierarchy root would throw.
            if (GetProgressInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(LoadInstance()._loadBar.gameObject, true);
                if (GetLoadingInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetLoadingInstance()._loadBar.transform.parent.gameObject, true);
                }
            }
            if (GetLoadingInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(GetCanvasInstance()._loadRate.gameObject, true);
            }
            // Leaves the same layout as InitProgressView, except that the glow is turned off here.
            ObjectUtil.SetActive(ShownInstance()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(GetGlowInstance()._glow, false);

            CurrentInstance().StartCoroutine(fadeRoutine = CreateProgressRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Wraps the fade parameters in a FadeRoutine2 enumerator. It differs from
        /// CreateTransitionRoutine2 only in the constructor argument. CreateFadeOutRoutine2 builds
        /// an identical object.
        /// </summary>
        static IEnumerator CreateTransitionRoutine(bool fadeIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0) { FadeIn = fadeIn, Color2 = fadeColor, Duration = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        /// <summary>
        /// Returns the registered singleton. It is null until an Init...View method has run.
        /// </summary>
        static Ui_Loading GetRootInstance()
        {
            return Singleton<Ui_Loading>.instance;
        }

        static Ui_Loading GetLoadingInstance()
        {
            return Singleton<Ui_Loading>.instance;
        }

        /// <summary>
        /// Shows the bar and the rate text and fills both from the same value. For example, v =
        /// 0.25 sets the bar a quarter full, and 0.25 is formatted into the rate string's {0} slot.
        /// </summary>
        public static void SetLoadProgress6(float v)
        {
            if (CurrentInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(Instance()._loadBar.gameObject, true);
                // Unity clamps fillAmount to 0..1, but the text still prints v unclamped. For
                // example, v = 3 gives a full bar and 3 in the text.
                GetBarInstance()._loadBar.fillAmount = v;
                if (LoadInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetTipInstance()._loadBar.transform.parent.gameObject, true);
                }
            }
            if (GetSharedInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(CurrentInstance()._loadRate.gameObject, true);
                GetRateInstance()._loadRate.text = string.Format("★击杀所有敌人及增援（残余 {0}）", v);
            }
            // Hides the tip frame, so the tip and the progress readout never show together through
            // this path.
            ObjectUtil.SetActive(GetOwnerInstance()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(SharedInstance2()._glow, true);
        }

        public static void SetTipContentLoaded(Texture2D texture, string tipText)
        {
            GetCanvasInstance()._charImg.texture = texture;
            CurrentInstance()._tipMsg.text = tipText;
        }

        static Ui_Loading GetCanvasInstance()
        {
            return Singleton<Ui_Loading>.instance;
        }

        /// <summary>
        /// Loading layout: the bar is active but its parent is hidden, the rate text is hidden, and
        /// the tip frame and glow are shown.
        /// </summary>
        void InitLoadingView()
        {
            // Each Init...View method overwrites the singleton, so the last one to run decides
            // which instance the static calls act on.
            Singleton<Ui_Loading>.instance = this;

            // Keeps the overlay across scene loads, so a fade or tip started before a load remains
            // visible after it.
            DontDestroyOnLoad(gameObject);
            if (_loadBar != null)
            {
                ObjectUtil.SetActive(_loadBar.gameObject, true);
                if (_loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, false);
                }
            }
            if (_loadRate != null)
            {
                ObjectUtil.SetActive(_loadRate.gameObject, false);
            }
            ObjectUtil.SetActive(_tipFrame.gameObject, true);
            ObjectUtil.SetActive(_glow, true);
        }

        static IEnumerator CreateTransitionRoutine2(bool fadeIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1) { FadeIn = fadeIn, Color2 = fadeColor, Duration = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        /// <summary>
        /// Progress layout: the bar, its parent and the rate text are shown, the tip frame is
        /// hidden, and the glow stays on.
        /// </summary>
        void InitProgressView()
        {
            Singleton<Ui_Loading>.instance = this;

            DontDestroyOnLoad(gameObject);
            if (_loadBar != null)
            {
                ObjectUtil.SetActive(_loadBar.gameObject, true);
                if (_loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, true);
                }
            }
            if (_loadRate != null)
            {
                ObjectUtil.SetActive(_loadRate.gameObject, true);
            }
            ObjectUtil.SetActive(_tipFrame.gameObject, false);
            ObjectUtil.SetActive(_glow, true);
        }

        /// <summary>
        /// Switches to the same layout InitFadeView sets (bar hidden, parent shown, rate and tip
        /// hidden, glow on) and then fades out. As in ShowProgress, nothing happens while another
        /// fade is running.
        /// </summary>
        public static void ShowGlowFade(Color fadeColor, float duration = 1f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }

            if (GetActiveInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(SharedInstance()._loadBar.gameObject, false);
                if (GetRootInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetRootInstance()._loadBar.transform.parent.gameObject, true);
                }
            }
            if (GetCanvasInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(GetRunnerInstance()._loadRate.gameObject, false);
            }
            ObjectUtil.SetActive(GetBarInstance()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(GetSharedInstance()._glow, true);

            GetRunnerInstance().StartCoroutine(fadeRoutine = CreateFadeRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        public static void SetLoadTip(Texture2D texture, string tipText)
        {
            GetImageInstance()._charImg.texture = texture;
            GetTipInstance()._tipMsg.text = tipText;
        }

        static Ui_Loading GetActiveInstance()
        {
            return Singleton<Ui_Loading>.instance;
        }

        /// <summary>
        /// Same lock check as IsInputLocked8.
        /// </summary>
        public static bool IsInputLockActive2()
        {
            return GetActiveInstance()._inputLock.gameObject.activeSelf;
        }

        static Ui_Loading GetOwnerInstance()
        {
            return Singleton<Ui_Loading>.instance;
        }

        public static bool IsInputLockEnabled()
        {
            return LoadInstance()._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// Fade-only layout: the bar is hidden but its parent container stays visible, and only the
        /// glow is shown with it.
        /// </summary>
        void InitFadeView()
        {
            Singleton<Ui_Loading>.instance = this;

            DontDestroyOnLoad(gameObject);
            if (_loadBar != null)
            {
                ObjectUtil.SetActive(_loadBar.gameObject, false);
                if (_loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, true);
                }
            }
            if (_loadRate != null)
            {
                ObjectUtil.SetActive(_loadRate.gameObject, false);
            }
            ObjectUtil.SetActive(_tipFrame.gameObject, false);
            ObjectUtil.SetActive(_glow, true);
        }

        /// <summary>
        /// Fade-in counterpart of the guarded starters above, using the same shared fadeRoutine
        /// slot.
        /// </summary>
        public static void BeginFadeIn(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }

            GetInstance().StartCoroutine(fadeRoutine = CreateFadeInRoutine(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Builds the same fade object as CreateTransitionRoutine, with constructor argument 0.
        /// </summary>
        static IEnumerator CreateFadeOutRoutine2(bool fadeIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0) { FadeIn = fadeIn, Color2 = fadeColor, Duration = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        static Ui_Loading GetViewInstance()
        {
            return Singleton<Ui_Loading>.instance;
        }
    }
}
