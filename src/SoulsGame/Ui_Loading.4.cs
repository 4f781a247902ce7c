/*
 * Drives a loading overlay from static calls. Progress methods show the fill bar, hide the bar's
 * parent container and update the rate label. Tip methods swap the character texture and message,
 * and input-lock methods toggle a blocking object. Fades share one static fadeRoutine slot: each
 * starter returns early while the slot is non-null, otherwise it stores a freshly built fade
 * enumerator there and starts it as a coroutine. Private setup methods write this component into
 * the Singleton slot that GetInstance reads, keep it across scene loads and apply a starting
 * visibility layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Runtime;
using UnityEngine.Playables;
using UnityEngine.Rendering;

namespace SoulsGame
{
    public partial class Ui_Loading : Ui_Generic
    {
        /// <summary>
        /// Pushes a progress value into the bar and shows the bar, rate label and tip frame, while
        /// hiding the glow and the bar's parent. The value goes straight to fillAmount, which
        /// Unity's Image clamps to 0..1, so 0.25 shows a quarter bar and 1.7 shows a full one.
        /// </summary>
        public static void SetProgress3(float progress)
        {
            // The null checks let a layout without a bar or rate label still use this method; the
            // tip frame and glow below are touched with no check.
            if (LoadingUi()._loadBar != null)
            {
                ObjectUtil.SetActive(LoadingPanel()._loadBar.gameObject, true);
                CurrentLoading()._loadBar.fillAmount = progress;
                // The parent is checked separately because a bar at the root of the hierarchy has
                // no container to hide.
                if (LoadingScreen()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(ActiveLoading()._loadBar.transform.parent.gameObject, false);
                }
            }
            if (MainLoading()._loadRate != null)
            {
                ObjectUtil.SetActive(ActiveLoading()._loadRate.gameObject, true);
                LoadingView()._loadRate.text = string.Format("警告", progress);
            }
            ObjectUtil.SetActive(LoadInstance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(LoadingOverlay()._glow, false);
        }

        /// <summary>
        /// Builds the fade enumerator without starting it; the caller passes it to StartCoroutine
        /// and keeps it in fadeRoutine. BuildFade and BuildFadeOut below construct the same object
        /// from the same arguments.
        /// </summary>
        private static IEnumerator CreateFadeRoutine(bool fadeIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1) { FadeIn = fadeIn, Color2 = fadeColor, Duration = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        /// <summary>
        /// Applies the idle layout: the bar, its parent and the rate label are hidden, and the tip
        /// frame and glow are shown.
        /// </summary>
        private void InitializeUi()
        {
            // Whichever setup method ran last decides which object the Singleton slot holds.
            Singleton<Ui_Loading>.instance = this;
            // The object and the coroutines it runs survive scene loads, so a fade started before
            // a load keeps running after it.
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
            ObjectUtil.SetActive(_tipFrame.gameObject, true);
            ObjectUtil.SetActive(_glow, true);
        }

        /// <summary>
        /// Shows or hides the input-blocking object; GetInputLock reports that object's own active
        /// flag.
        /// </summary>
        public static void SetInputLock(bool SetLayoutItemValue)
        {
            ObjectUtil.SetActive(SharedInstance()._inputLock.gameObject, SetLayoutItemValue);
        }

        /// <summary>
        /// Fades in after switching to the fade layout: bar hidden, its parent shown, rate label
        /// and tip frame hidden, glow shown.
        /// </summary>
        public static void Show(Color fadeColor, float duration = 1f, Action onEnd = null, bool autoLock = true)
        {
            // Only one fade runs at a time; a call made while fadeRoutine is set is dropped
            // entirely, so its onEnd is never invoked.
            if (fadeRoutine != null)
            {
                return;
            }
            if (OverlayInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetSharedInstance()._loadBar.gameObject, false);
                if (ShownInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(LoadingOverlay()._loadBar.transform.parent.gameObject, true);
                }
            }
            if (LoadingOverlay()._loadRate != null)
            {
                ObjectUtil.SetActive(CurrentLoading()._loadRate.gameObject, false);
            }
            ObjectUtil.SetActive(ShownInstance()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(ActiveInstance()._glow, true);
            // The assignment happens inside the argument, so fadeRoutine is already set before
            // StartCoroutine runs the routine's first step.
            SharedInstance2().StartCoroutine(fadeRoutine = CreateFadeRoutine5(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Matches InitializeUi except that the rate label starts visible.
        /// </summary>
        private void ResetUi()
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
                ObjectUtil.SetActive(_loadRate.gameObject, true);
            }
            ObjectUtil.SetActive(_tipFrame.gameObject, true);
            ObjectUtil.SetActive(_glow, true);
        }

        /// <summary>
        /// Passes fadeIn false and defaults to 0.3s where Show defaults to 1s; unlike Show, it
        /// leaves the overlay's child visibility unchanged.
        /// </summary>
        public static void FadeOut(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }
            GetInstance().StartCoroutine(fadeRoutine = CreateFadeOutRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Writes the character texture and the message text; ApplyTip, UpdateTip and SetTipText
        /// perform the same two writes.
        /// </summary>
        public static void SetTip3(Texture2D texture, string tipText)
        {
            TipInstance()._charImg.texture = texture;
            GetSharedInstance()._tipMsg.text = tipText;
        }

        public static void ApplyTip(Texture2D texture, string tipText)
        {
            CurrentInstance()._charImg.texture = texture;
            LoadInstance()._tipMsg.text = tipText;
        }

        /// <summary>
        /// Chains a fade in and a fade out. The fade-in settings go to ShowFade now. onEndIn,
        /// onFadeOutEnd, durationOut and the lock flag are parked on a FadeOptions object whose
        /// InvokeThenFade becomes the fade-in's end callback.
        /// </summary>
        public static void StartFade(Color fadeColor, Action onEndIn = null, Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            Ui_Loading.FadeOptions cc = new Ui_Loading.FadeOptions();
            cc.onEndIn = onEndIn;
            cc.Tint = fadeColor;
            cc.timeOut = durationOut;
            cc.onEndOut = onFadeOutEnd;
            cc.bAutoLock = autoLock;
            // The delegate holds a reference to cc, which keeps the parked options reachable after
            // this method returns.
            ShowFade(cc.Tint, durationIn, new Action(cc.InvokeThenFade), cc.bAutoLock);
        }

        public static void UpdateTip(Texture2D texture, string tipText)
        {
            TipPanel()._charImg.texture = texture;
            TipPanel()._tipMsg.text = tipText;
        }

        /// <summary>
        /// Returns the Singleton slot that the setup methods in this class assign.
        /// </summary>
        private static Ui_Loading GetInstance()
        {
            return Singleton<Ui_Loading>.instance;
        }

        /// <summary>
        /// Fades in with a 0.3s default and without the layout changes Show makes first.
        /// </summary>
        public static void FadeInFast(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }
            ActiveLoading().StartCoroutine(fadeRoutine = CreateFadeRoutineHidden(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Works like SetProgress3, except the rate label is hidden and the glow is shown. For
        /// example, 0.6 leaves the bar 60% filled.
        /// </summary>
        public static void UpdateProgress(float progress)
        {
            if (ProgressInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(LoadingUi()._loadBar.gameObject, true);
                LoadingScreen()._loadBar.fillAmount = progress;
                if (LoadingScreen()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, false);
                }
            }
            if (GetInstance2()._loadRate != null)
            {
                ObjectUtil.SetActive(GetInstance()._loadRate.gameObject, false);
                LoadingUi()._loadRate.text = string.Format("pfb/fx/", progress);
            }
            ObjectUtil.SetActive(ActiveLoading()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance2._glow, true);
        }

        public static void SetInputLockActive(bool SetLayoutItemValue)
        {
            ObjectUtil.SetActive(LoadingPanel()._inputLock.gameObject, SetLayoutItemValue);
        }

        /// <summary>
        /// Applies the loading layout: the bar, its parent and the rate label are shown, and the
        /// tip frame and glow are hidden.
        /// </summary>
        private void ResetLoading()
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
            ObjectUtil.SetActive(_glow, false);
        }

        /// <summary>
        /// Works like ResetLoading, except the rate label is hidden and the glow stays visible.
        /// </summary>
        private void ShowLoading()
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
            ObjectUtil.SetActive(_glow, true);
        }

        public static void SetInputLockState(bool SetLayoutItemValue)
        {
            ObjectUtil.SetActive(GetLoadingInstance()._inputLock.gameObject, SetLayoutItemValue);
        }

        /// <summary>
        /// activeSelf reads only the object's own flag, so this returns true after locking even
        /// when an inactive parent keeps the blocker off screen.
        /// </summary>
        public static bool GetInputLock()
        {
            return ShownInstance()._inputLock.gameObject.activeSelf;
        }

        public static void SetInputLockValue(bool SetLayoutItemValue)
        {
            ObjectUtil.SetActive(LoadingView()._inputLock.gameObject, SetLayoutItemValue);
        }

        public static void SetTipText(Texture2D texture, string tipText)
        {
            ActiveInstance()._charImg.texture = texture;
            LoadingPanel()._tipMsg.text = tipText;
        }

        /// <summary>
        /// Builds the same fade enumerator again; the direction comes from the fadeIn argument, not
        /// from the method's name.
        /// </summary>
        private static IEnumerator BuildFadeOut(bool fadeIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1) { FadeIn = fadeIn, Color2 = fadeColor, Duration = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        private static IEnumerator BuildFade(bool fadeIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1) { FadeIn = fadeIn, Color2 = fadeColor, Duration = duration, onEnd = onEnd, bAutoLock = autoLock };
        }
    }
}
