/*
 * Drives a loading overlay through static calls that start fade coroutines and switch its widgets:
 * the load bar, the rate text, the tip frame, the glow object and an input-lock object. All fade
 * starters share the static fadeRoutine slot. A new fade starts only while that slot is null, and
 * the started enumerator is stored there, so calls made while it holds a routine do nothing. The
 * progress methods set the bar's fill and choose which widgets show. PersistAcrossScenes registers
 * the component as the Singleton instance and sets the starting widget visibility.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using System;

namespace SoulsGame
{

    public partial class Ui_Loading : Ui_Generic
    {

        public static void Show2(
            Color fadeColor,
            float duration = 0.3f,
            Action onEnd = null,
            bool autoLock = true)
        {
            // A call made while fadeRoutine is set is dropped, and onEnd is never run for it. This
            // start passes fadeIn as true, while every other fade starter here passes false.
            if (null == fadeRoutine)
            {
                ActiveInstance().StartCoroutine(fadeRoutine = CreateFadeRoutine3(true, fadeColor, duration, onEnd,
                    autoLock));
            }
        }

        /// <summary>
        /// The texture and the tip text are written through two different instance getters.
        /// </summary>
        public static void SetTip(Texture2D texture, string tipText)
        {
            GetMainInstance()._charImg.texture = texture;
            GetLoadingInstance()._tipMsg.text = tipText;
        }

        public static bool isShowInputLock
        {
            // Reads activeSelf, the object's own flag, so it can report true even if a parent is
            // inactive.
            get { return GetInstance()._inputLock.gameObject.activeSelf; }
        }

        static IEnumerator FadeRoutine(
            bool fadeIn,
            Color fadeColor,
            float duration,
            Action onEnd,
            bool autoLock)
        {
            // Builds the enumerator object directly from the arguments instead of using a yield
            // body. The fields are set in the initializer, so they are in place before the first
            // MoveNext.
            return new FadeRoutine2(1)
            {
                fadeIn = fadeIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        public static void Hide(Color fadeColor, float duration = 0.3f,
            Action onEnd = null,
            bool autoLock = true)
        {
            if (null == fadeRoutine)
            {
                GetUiInstance().StartCoroutine(fadeRoutine = CreateFadeRoutineAlt3(false, fadeColor, duration, onEnd,
                    autoLock));
            }
        }

        public static void Dismiss(Color fadeColor, float duration = 0.3f,
            Action onEnd = null,
            bool autoLock = true)
        {
            if (null == fadeRoutine)
            {
                GetMainInstance().StartCoroutine(fadeRoutine = CreateFadeRoutineAlt(false, fadeColor, duration, onEnd,
                    autoLock));
            }
        }

        /// <summary>
        /// Hides the bar object itself but still writes its fill and shows its parent. It shows the
        /// rate text and the tip frame and hides the glow. SetProgress is the same except that it
        /// shows the bar and the glow and hides the tip frame.
        /// </summary>
        public static void ShowLoadProgress2(float loadRate)
        {
            if (LoadInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetLoaderInstance()._loadBar.gameObject, false);
                GetOverlayInstance()._loadBar.fillAmount = loadRate;
                // Only checked when _loadBar exists, so a missing bar skips the parent step too.
                if (GetViewInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(ActiveInstance()._loadBar.transform.parent.gameObject, true);
                }
            }

            if (GetInstance2()._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, true);
                // loadRate is passed as a format argument. The result depends on whether the
                // format string has a placeholder.
                SharedInstance2()._loadRate.text = string.Format("hitSkill", loadRate);
            }

            ObjectUtil.SetActive(GetMainInstance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(GetPanelInstance()._glow, false);
        }

        /// <summary>
        /// Use this when the bar should fill visibly, for example SetProgress(0.5f) shows a
        /// half-filled bar with the glow on and no tip frame.
        /// </summary>
        public static void SetProgress(float loadRate)
        {
            if (GetScreenInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetInstance2()._loadBar.gameObject, true);
                GetViewInstance()._loadBar.fillAmount = loadRate;
                if (GetSharedInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetRootInstance()._loadBar.transform.parent.gameObject, true);
                }
            }

            if (GetPanelInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(GetCanvasInstance()._loadRate.gameObject, true);
                GetOwnerInstance()._loadRate.text = string.Format("tex/cards/",
                    loadRate);
            }

            ObjectUtil.SetActive(Instance()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(GetUiInstance()._glow, true);
        }

        /// <summary>
        /// Packs the second-stage settings into a FadeOptions object. Only the first fade is
        /// started here, using timeIn. inOnEnd, onFadeOutEnd and durationOut are reached only
        /// through d.InvokeThenFade, which is passed as that fade's end callback.
        /// </summary>
        public static void ShowWithCallbacks(
            Color fadeColor,
            Action inOnEnd = null,
            Action onFadeOutEnd = null,
            bool autoLock = true,
            float timeIn = 0.3f,
            float durationOut = 0.9f)
        {
            var d = new FadeOptions
            {
                onEndIn = inOnEnd,
                Tint = fadeColor,
                timeOut = durationOut,
                onEndOut = onFadeOutEnd,
                bAutoLock = autoLock,
            };

            // The colour and autoLock come from d rather than the parameters, so both stages use
            // the same values.
            FadeOut3(d.Tint, timeIn, d.InvokeThenFade, d.bAutoLock);
        }

        public static void HideSilentlyWithDelay(Color fadeColor, float duration = 1f,
            Action onEnd = null,
            bool autoLock = true)
        {
            // The widget changes below sit inside the guard, so a call dropped because a fade is
            // running leaves the widgets as they were.
            if (null == fadeRoutine)
            {
                // This gives the same layout as HideSilently: bar hidden with its parent shown,
                // rate shown, tip frame hidden, glow shown. The fade's default duration is 1
                // second.
                if (GetRootInstance()._loadBar != null)
                {
                    ObjectUtil.SetActive(LoadInstance()._loadBar.gameObject, false);

                    if (GetLoadingInstance()._loadBar.transform.parent != null)
                    {
                        ObjectUtil.SetActive(GetUiInstance()._loadBar.transform.parent.gameObject,
                            true);
                    }
                }

                if (GetPanelInstance()._loadRate != null)
                {
                    ObjectUtil.SetActive(SharedInstance()._loadRate.gameObject, true);
                }

                ObjectUtil.SetActive(SharedInstance()._tipFrame.gameObject, false);
                ObjectUtil.SetActive(LoadInstance()._glow, true);
                GetUiInstance().StartCoroutine(fadeRoutine = CreateFadeRoutineAuto(false, fadeColor, duration, onEnd,
                    autoLock));
            }
        }

        public static void ShowImmediate(Color fadeColor, float duration = 0.3f,
            Action onEnd = null,
            bool autoLock = true)
        {
            if (null == fadeRoutine)
            {
                // Despite the method's name, this still starts a timed routine, with fadeIn false
                // and a default of 0.3 seconds.
                GetScreenInstance().StartCoroutine(fadeRoutine = CreateLoadRoutine(false, fadeColor, duration,
                    onEnd, autoLock));
            }
        }

        public static void AsLoadBar(Color fadeColor, float duration = 1f,
            Action onEnd = null,
            bool autoLock = true)
        {
            if (null == fadeRoutine)
            {
                // This is the opposite layout to HideSilentlyWithDelay: the bar is shown and the
                // rate text, tip frame and glow are hidden.
                if (GetOverlayInstance()._loadBar != null)
                {
                    ObjectUtil.SetActive(ShownInstance()._loadBar.gameObject, true);

                    if (GetPanelInstance()._loadBar.transform.parent != null)
                    {
                        ObjectUtil.SetActive(GetMainInstance()._loadBar.transform.parent.gameObject,
                            true);
                    }
                }

                if (ActiveInstance()._loadRate != null)
                {
                    ObjectUtil.SetActive(GetSharedInstance()._loadRate.gameObject, false);
                }

                ObjectUtil.SetActive(GetInstance2()._tipFrame.gameObject, false);
                ObjectUtil.SetActive(GetScreenInstance()._glow, false);
                LoadInstance().StartCoroutine(fadeRoutine = CreateFadeRoutine2(false, fadeColor, duration, onEnd,
                    autoLock));
            }
        }

        /// <summary>
        /// This does not fade. It writes the fill to a hidden bar and hides the tip frame. The bar
        /// and glow states differ from ShowLoadProgress2, which shows the tip frame and hides the
        /// glow.
        /// </summary>
        public static void HideSilently(float loadRate)
        {
            if (CurrentInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetUiInstance()._loadBar.gameObject, false);
                GetUiInstance()._loadBar.fillAmount = loadRate;
                if (GetRootInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(CurrentInstance()._loadBar.transform.parent.gameObject, true);
                }
            }

            if (GetOwnerInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(GetPanelInstance()._loadRate.gameObject, true);
                GetMainInstance()._loadRate.text = string.Format("/buffs",
                    loadRate);
            }

            ObjectUtil.SetActive(SharedInstance2()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(GetSharedInstance()._glow, true);
        }

        /// <summary>
        /// Blocking is done by the _inputLock object being active. The three readers below report
        /// its activeSelf flag.
        /// </summary>
        public static void SetInputLock(bool active)
        {
            ObjectUtil.SetActive(GetUiInstance()._inputLock.gameObject, active);
        }

        public static bool IsInputLockActive3()
        {
            return GetScreenInstance()._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// Registers this component as Singleton&lt;Ui_Loading&gt;.Instance and marks its
        /// GameObject to survive scene loads.
        /// </summary>
        private void PersistAcrossScenes()
        {
            Singleton<Ui_Loading>.Instance = this;
            DontDestroyOnLoad(gameObject);
            // The starting layout is the same as ShowLoadProgress2's, except that the tip frame is
            // hidden. _loadBar and _loadRate may be absent and are checked. _tipFrame and _glow
            // are not checked, so both must be assigned.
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
                ObjectUtil.SetActive(_loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(_tipFrame.gameObject, false);
            ObjectUtil.SetActive(_glow, false);
        }

        public static bool IsInputLockEngaged()
        {
            // Reads the same flag as isShowInputLock and IsInputLockActive3, through a different
            // instance getter.
            return ActiveInstance()._inputLock.gameObject.activeSelf;
        }
    }
}
