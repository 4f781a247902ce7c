/*
 * Shows, hides and animates a persistent loading overlay through static calls. Each fade entry
 * point first sets which parts are visible (bar, rate text, tip frame, glow) and then starts a
 * single coroutine stored in the shared fadeRoutine field; while that field is non-null, further
 * fade requests are ignored. The private layout methods also register the calling object as the
 * singleton instance and keep it alive across scene loads. The two callback helpers chain a second
 * stage onto a fade through a FadeOptions object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Ui_Loading : Ui_Generic
    {
        #region *** method ***

        public static void FadeInWithCallbacks(Color fadeColor,
            Action onFadeInEnd = null,
            Action onFadeOutEnd = null,
            bool autoLock = true,
            float durationIn = 0.3f,
            float durationOut = 0.9f)
        {
            // The options object carries the second stage (tint, out duration, onEndOut, lock
            // flag), so its InvokeThenFade method, passed as FadeIn's completion callback, can
            // reach these values after the first fade ends.
            var loadingAction = new Ui_Loading.FadeOptions() { };

            loadingAction.onEndIn = onFadeInEnd;

            loadingAction.Tint = fadeColor;
            loadingAction.timeOut = durationOut;
            loadingAction.onEndOut = onFadeOutEnd;
            loadingAction.bAutoLock = autoLock;

            // Only durationIn is passed to FadeIn here; durationOut reaches the second stage only
            // through the stored timeOut field. With the defaults, the first stage runs for 0.3
            // seconds and the stored value is 0.9.
            FadeIn(loadingAction.Tint, durationIn, loadingAction.InvokeThenFade, loadingAction.bAutoLock);
        }

        public static bool IsInputLocked7()
        {
            // activeSelf reads only the lock object's own flag, so this can return true even when
            // an inactive parent hides the lock.
            return GetInstance2()._inputLock.gameObject.activeSelf;
        }

        private void ShowLoadingBar()
        {
            // Registering here and calling DontDestroyOnLoad keeps this overlay as the shared
            // instance and stops Unity from destroying it when a new scene loads. The static
            // methods then rely on that instance.
            Singleton<Ui_Loading>.instance = this;
            DontDestroyOnLoad(gameObject);

            // _loadBar and _loadRate are optional and null-checked, but _tipFrame is not. The
            // bar's parent is toggled with it so any frame around the bar appears or disappears
            // together with it.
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

            ObjectUtil.SetActive(_tipFrame.gameObject, true);

            // This layout shows bar, rate and tip with the glow off.
            ObjectUtil.SetActive(_glow, false);
        }

        /// <summary>
        /// Like ShowLoadingBar, but only the bar and its parent stay visible; rate text, tip frame
        /// and glow are hidden.
        /// </summary>
        private void ShowProgressBarOnly()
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
                ObjectUtil.SetActive(_loadRate.gameObject, false);
            }

            ObjectUtil.SetActive(_tipFrame.gameObject, false);

            ObjectUtil.SetActive(_glow, false);
        }

        public static void SetLoadProgress7(float progress)
        {
            // In this method the bar and its parent are hidden even though fillAmount is written,
            // and the rate text and tip frame are shown.
            if (GetLoadingInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(SharedInstance2()._loadBar.gameObject, false);

                GetBarInstance()._loadBar.fillAmount = progress;

                if (GetBarOwner()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetOwnerInstance()._loadBar.transform.parent.gameObject, false);
                }
            }

            if (GetRateInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(GetRateOwner()._loadRate.gameObject, true);

                GetTextInstance()._loadRate.text = string.Format("bottom", progress);
            }

            ObjectUtil.SetActive(GetCanvasInstance()._tipFrame.gameObject, true);

            ObjectUtil.SetActive(GetInstance2()._glow, false);
        }

        public static void FadeOut3(Color fadeColor,
            float duration = 0.3f,
            Action onEnd = null,
            bool autoLock = true)
        {
            // A fade already in progress makes this call return at once, so onEnd is never
            // scheduled for the rejected request.
            if (fadeRoutine != null) return;

            // The coroutine runs on the overlay's own MonoBehaviour, so it stops if that object is
            // disabled or destroyed. The false argument selects the other direction from FadeIn2's
            // true.
            GetLoadingInstance().StartCoroutine(fadeRoutine = CreateLoadRoutineAlt(false,
                fadeColor,
                duration,
                onEnd,
                autoLock));
        }

        public static void FadeIn2(Color fadeColor,
            float duration = 1f,
            Action onEnd = null,
            bool autoLock = true)
        {
            if (fadeRoutine != null) return;

            // Before fading in, every progress element is hidden and only the glow is shown.
            if (GetCanvasInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetBarOwner()._loadBar.gameObject, false);

                if (GetCanvasInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetPanelInstance()._loadBar.transform.parent.gameObject, false);
                }
            }

            if (GetRateOwner()._loadRate != null)
            {
                ObjectUtil.SetActive(GetRateOwner()._loadRate.gameObject, false);
            }

            ObjectUtil.SetActive(ActiveInstance()._tipFrame.gameObject, false);

            ObjectUtil.SetActive(LoadInstance()._glow, true);

            // The routine is assigned to fadeRoutine in the same expression that starts it, so the
            // guard above blocks any overlapping fade from that moment.
            Instance2.StartCoroutine(fadeRoutine = CreateFadeRoutine5(true,
                fadeColor,
                duration,
                onEnd,
                autoLock));
        }

        public static bool IsInputLockedCheck()
        {
            return SharedInstance2()._inputLock.gameObject.activeSelf;
        }

        public static void FadeOutWithProgress(Color fadeColor,
            float duration = 1f,
            Action onEnd = null,
            bool autoLock = true)
        {
            if (fadeRoutine != null) return;

            // This layout shows bar and rate with the glow, but hides the tip frame.
            if (GetSharedInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetOwnerInstance()._loadBar.gameObject, true);

                if (GetSharedInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
                }
            }

            if (GetPanelInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(GetRateInstance()._loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(GetFrameInstance()._tipFrame.gameObject, false);

            ObjectUtil.SetActive(GetCanvasInstance()._glow, true);

            GetInstance2().StartCoroutine(fadeRoutine = CreateFadeRoutine5(false,
                fadeColor,
                duration,
                onEnd,
                autoLock));
        }

        /// <summary>
        /// Resets the overlay to the fade-in layout: no bar, rate or tip, glow on. It also claims
        /// the singleton and survives scene loads.
        /// </summary>
        private void ResetLoadingState()
        {
            Singleton<Ui_Loading>.instance = this;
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

            ObjectUtil.SetActive(_tipFrame.gameObject, false);

            ObjectUtil.SetActive(_glow, true);
        }

        public static void FadeOutWithTip(Color fadeColor,
            float duration = 1f,
            Action onEnd = null,
            bool autoLock = true)
        {
            if (fadeRoutine != null) return;

            // The tip variant hides the bar, shows rate and tip, and turns the glow off, then uses
            // a different routine factory from FadeOutWithProgress.
            if (ShownInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetViewInstance()._loadBar.gameObject, false);

                if (GetRootInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, false);
                }
            }

            if (GetOwnerInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(Instance()._loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(GetBarInstance()._tipFrame.gameObject, true);

            ObjectUtil.SetActive(GetPanelInstance()._glow, false);

            GetRunnerInstance().StartCoroutine(fadeRoutine = CreateFadeOutRoutine2(false,
                fadeColor,
                duration,
                onEnd,
                autoLock));
        }

        public static bool IsInputLockedState()
        {
            // Same check as IsInputLocked7, reached through a different accessor.
            return GetLockInstance()._inputLock.gameObject.activeSelf;
        }

        public static bool IsInputLockedFlag2()
        {
            return GetRootInstance()._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// Only swaps the character image and tip message; it does not change visibility, so the
        /// tip appears only when a layout activates _tipFrame.
        /// </summary>
        public static void SetTip(Texture2D texture,
            string tipText)
        {
            CurrentInstance()._charImg.texture = texture;
            GetCanvasInstance()._tipMsg.text = tipText;
        }

        public static void DismissWithCallbacks(Color fadeColor,
            Action onFadeInEnd = null,
            Action onFadeOutEnd = null,
            bool autoLock = true,
            float durationIn = 0.3f,
            float durationOut = 0.9f)
        {
            // Same chaining as FadeInWithCallbacks, but the first stage goes through Dismiss, with
            // InvokeThenFade again run when it completes.
            var loadingAction = new Ui_Loading.FadeOptions() { };

            loadingAction.onEndIn = onFadeInEnd;

            loadingAction.Tint = fadeColor;
            loadingAction.timeOut = durationOut;
            loadingAction.onEndOut = onFadeOutEnd;
            loadingAction.bAutoLock = autoLock;

            Dismiss(loadingAction.Tint, durationIn, loadingAction.InvokeThenFade, loadingAction.bAutoLock);
        }

        #endregion
    }
}
