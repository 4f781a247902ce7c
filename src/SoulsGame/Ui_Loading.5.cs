/*
 * Drives a loading overlay kept as a single scene-surviving instance reached through static calls.
 * One of two Init methods registers the instance and sets the starting visibility of the progress
 * bar, rate text, tip frame and glow. ShowTip, ShowProgress and ShowLoading2 each switch that set
 * of widgets into a different layout, and SetTip and UpdateTip fill the tip picture and message.
 * The colour fades share the static fadeRoutine: a fade starts only while it is null, and the
 * routine is stored there as it is started on the instance. SetInputLock and IsInputLocked share
 * the active flag of the _inputLock object.
 */
using JsonFx.Json;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using DG.Tweening;
//=============================================
namespace SoulsGame
{
    /**
     * @brief   加载界面
     */
    public partial class Ui_Loading : Ui_Generic
    {

        /// <summary>
        /// Registers this object as the shared instance and sets the tip layout: the bar is
        /// switched on, but its parent is switched off, so the bar stays hidden until a later call
        /// shows that parent. The rate text is hidden, the tip frame is shown and the glow is off.
        /// </summary>
        private void InitWithTip()
        {
            Singleton<Ui_Loading>.Instance = this;
            // Keeps the overlay alive across scene loads, so static calls made after a scene
            // change still reach this instance.
            Object.DontDestroyOnLoad(base.gameObject);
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
            ObjectUtil.SetActive(_glow, false);
        }

        /// <summary>
        /// Starts a fade with fadeIn false and a default length of 0.3 seconds. If any fade is
        /// already stored in fadeRoutine, the call returns at once and onEnd is never invoked.
        /// </summary>
        public static void colorOutAlt(Color fadeColor, float duration = 0.3f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }
            // Storing the routine in fadeRoutine as it starts is what makes the early return block
            // overlapping fades.
            GetUiInstance().StartCoroutine(fadeRoutine = CreateFadeOutRoutineAlt(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Wraps the arguments in a FadeRoutine2 built with 1. The Queued, Auto and Timed builders
        /// below produce the same object.
        /// </summary>
        private static IEnumerator CreateFadeRoutineBasic(bool fadeIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1)
            {
                fadeIn = fadeIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        private static IEnumerator CreateFadeRoutineQueued(bool fadeIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1)
            {
                fadeIn = fadeIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        /// <summary>
        /// Returns the shared instance, which is null until one of the Init methods has run.
        /// GetLoadingScreen, GetScreen, GetLoadingView and GetLoadingPanel return the same
        /// instance.
        /// </summary>
        private static Ui_Loading GetLoadingUi()
        {
            return Singleton<Ui_Loading>.Instance;
        }

        private static Ui_Loading GetLoadingScreen()
        {
            return Singleton<Ui_Loading>.Instance;
        }

        /// <summary>
        /// Switches to the tip layout and hides the bar and its parent, along with the rate text.
        /// The tip frame and glow are shown.
        /// </summary>
        public static void ShowTip(float rate)
        {
            if (CurrentInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetViewInstance()._loadBar.gameObject, false);
                // The fill is written even though the bar is hidden, so the value is already
                // current when a later layout shows it. Unity clamps fillAmount to the range 0 to
                // 1.
                GetPanelInstance()._loadBar.fillAmount = rate;
                if (ShownInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetLoadingUi()._loadBar.transform.parent.gameObject, false);
                }
            }
            if (GetInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(GetCanvasInstance()._loadRate.gameObject, false);
                GetSharedInstance()._loadRate.text = string.Format("enemy", rate);
            }
            ObjectUtil.SetActive(GetScreenInstance()._tipFrame.gameObject, true);
            ObjectUtil.SetActive(GetLoadingView()._glow, true);
        }

        /// <summary>
        /// Matches InitWithTip except that the rate text starts visible.
        /// </summary>
        private void InitWithRate()
        {
            Singleton<Ui_Loading>.Instance = this;
            Object.DontDestroyOnLoad(base.gameObject);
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
                ObjectUtil.SetActive(_loadRate.gameObject, true);
            }
            ObjectUtil.SetActive(_tipFrame.gameObject, true);
            ObjectUtil.SetActive(_glow, false);
        }

        private static IEnumerator CreateFadeRoutineAuto(bool fadeIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1)
            {
                fadeIn = fadeIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        /// <summary>
        /// Puts the texture into the character image and the text into the tip message. UpdateTip
        /// below does the same through other accessors.
        /// </summary>
        public static void SetTip(UnityEngine.Texture2D texture, string tipText)
        {
            GetInstance()._charImg.texture = texture;
            GetCanvasInstance()._tipMsg.text = tipText;
        }

        /// <summary>
        /// The only builder that passes 0 to FadeRoutine2 instead of 1.
        /// </summary>
        private static IEnumerator CreateFadeRoutineCancel(bool fadeIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0)
            {
                fadeIn = fadeIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        private static Ui_Loading GetScreen()
        {
            return Singleton<Ui_Loading>.Instance;
        }

        public static void UpdateTip(UnityEngine.Texture2D texture, string tipText)
        {
            Instance2._charImg.texture = texture;
            GetScreenInstance()._tipMsg.text = tipText;
        }

        /// <summary>
        /// Reads activeSelf, which reflects only the lock object's own flag set by SetInputLock,
        /// not whether its parents are active.
        /// </summary>
        public static bool IsInputLocked()
        {
            return Instance2._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// Does nothing at all while a fade is running, not even the widget changes. Otherwise it
        /// hides the bar but shows the bar's parent, shows the rate text, and hides the tip frame
        /// and glow. It then starts a fade-in with a default length of 1 second.
        /// </summary>
        public static void ShowLoading2(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }
            if (GetRootInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetLoadingOwner()._loadBar.gameObject, false);
                if (SharedInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(ActiveInstance()._loadBar.transform.parent.gameObject, true);
                }
            }
            if (Instance()._loadRate != null)
            {
                ObjectUtil.SetActive(SharedInstance()._loadRate.gameObject, true);
            }
            ObjectUtil.SetActive(ShownInstance()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(LoadInstance()._glow, false);
            GetInstance2().StartCoroutine(fadeRoutine = CreateShowRoutine(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Shows the lock object when the flag is true and hides it when false. IsInputLocked
        /// reports this same state.
        /// </summary>
        public static void SetInputLock(bool SetLayoutItemValue)
        {
            ObjectUtil.SetActive(GetRootInstance()._inputLock.gameObject, SetLayoutItemValue);
        }

        /// <summary>
        /// Works like colorOutAlt but uses CreateFadeRoutineSoft, with the same 0.3-second default
        /// and the same early return.
        /// </summary>
        public static void colorOutSoft(Color fadeColor, float duration = 0.3f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }
            GetOwnerInstance().StartCoroutine(fadeRoutine = CreateFadeRoutineSoft(false, fadeColor, duration, onEnd, autoLock));
        }

        private static Ui_Loading GetLoadingView()
        {
            return Singleton<Ui_Loading>.Instance;
        }

        private static IEnumerator CreateFadeRoutineTimed(bool fadeIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1)
            {
                fadeIn = fadeIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        /// <summary>
        /// Chains two fades. The first runs through colorOut for durationIn, which defaults to 0.3
        /// seconds. Its end callback is options.InvokeThenFade, and the options carry onEndIn,
        /// onEndOut, the tint and durationOut (default 0.9) for that next step. If colorOut
        /// declines to start, none of the stored callbacks run.
        /// </summary>
        public static void colorInOut(Color fadeColor, System.Action onFadeInEnd = null, System.Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            FadeOptions options = new FadeOptions();
            options.onEndIn = onFadeInEnd;
            options.Tint = fadeColor;
            options.timeOut = durationOut;
            options.onEndOut = onFadeOutEnd;
            options.bAutoLock = autoLock;
            colorOut(options.Tint, durationIn, new System.Action(options.InvokeThenFade), options.bAutoLock);
        }

        /// <summary>
        /// Progress layout: the bar is hidden while its parent is shown, and the rate text and tip
        /// frame are hidden while the glow is shown. The rate is written to the bar's fill and
        /// passed to the format call as well.
        /// </summary>
        public static void ShowProgress(float rate)
        {
            if (SharedInstance()._loadBar != null)
            {
                ObjectUtil.SetActive(GetPanelInstance()._loadBar.gameObject, false);
                Instance()._loadBar.fillAmount = rate;
                if (ActiveInstance()._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(GetScreen()._loadBar.transform.parent.gameObject, true);
                }
            }
            if (GetLoadingInstance()._loadRate != null)
            {
                ObjectUtil.SetActive(Instance()._loadRate.gameObject, false);
                SharedInstance2()._loadRate.text = string.Format("超出边界", rate);
            }
            ObjectUtil.SetActive(ShownInstance()._tipFrame.gameObject, false);
            ObjectUtil.SetActive(GetRootInstance()._glow, true);
        }

        private static Ui_Loading GetLoadingPanel()
        {
            return Singleton<Ui_Loading>.Instance;
        }
    }
}
