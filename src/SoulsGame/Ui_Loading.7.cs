/*
 * Runs a loading overlay that persists across scenes and is driven through static methods on
 * Instance2. Each method shows or hides a mix of the load bar, its parent, the percentage text,
 * the tip frame and the glow, and some then start a fade coroutine. Show, ShowLoadBar and
 * ShowLoadRate do nothing while the static fadeRoutine is set, which stops a second fade from
 * starting through them while one is stored. The input lock is simply the active flag of the
 * _inputLock GameObject, which the setter methods write and the query methods read.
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
        /// Registers this object as the singleton and starts in the tip layout: the bar and the
        /// percentage text are hidden, while the bar's parent, the tip frame and the glow are
        /// shown.
        /// </summary>
        private void Initialize()
        {
            Singleton<Ui_Loading>.Instance = this;
            // Keeps the overlay alive across scene loads, so it can stay on screen while the next
            // scene loads.
            DontDestroyOnLoad(gameObject);
            if (_loadBar != null)
            {
                ObjectUtil.SetActive(_loadBar.gameObject, false);
                // The bar's parent is switched separately because hiding the bar alone leaves its
                // container as it was.
                if (_loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, true);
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
        /// Each factory wraps the parameters into a FadeRoutine2 so that callers can hand the
        /// result straight to StartCoroutine.
        /// </summary>
        private static IEnumerator CreateFadeRoutine5(bool bIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0)
            {
                fadeIn = bIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        private static IEnumerator CreateFadeRoutineAlt(bool bIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1)
            {
                fadeIn = bIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        private static IEnumerator CreateFadeRoutineHidden(bool bIn, Color fadeColor, float duration, Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(1)
            {
                fadeIn = bIn,
                targetColor = fadeColor,
                Duration = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        public static void SetInputLockActive(bool value)
        {
            // Toggles only this GameObject's own flag, so the lock stays hidden while any parent
            // is inactive, even when this is set to true.
            ObjectUtil.SetActive(Instance2._inputLock.gameObject, value);
        }

        public static void SetInputLockActiveAlt(bool value)
        {
            ObjectUtil.SetActive(Instance2._inputLock.gameObject, value);
        }

        public static void SetInputLockActiveFlag(bool value)
        {
            ObjectUtil.SetActive(Instance2._inputLock.gameObject, value);
        }

        public static bool IsInputLocked2()
        {
            // Reads activeSelf rather than activeInHierarchy, so this reports true after
            // SetInputLockActive(true) even when a parent object is inactive.
            return Instance2._inputLock.gameObject.activeSelf;
        }

        public static bool IsInputLockedAlt()
        {
            return Instance2._inputLock.gameObject.activeSelf;
        }

        public static bool IsInputLockedFlag()
        {
            return Instance2._inputLock.gameObject.activeSelf;
        }

        /// <summary>
        /// 显示界面
        /// </summary>
        public static void Show(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            // Storing the coroutine in fadeRoutine before starting it is what makes this early
            // return block overlapping calls.
            if (fadeRoutine != null) return;
            Instance2.StartCoroutine(fadeRoutine = CreateFadeInRoutine(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 进度显示
        /// </summary>
        public static void ShowLoadBar(Color fadeColor, float duration = 1f, Action onEnd = null, bool autoLock = true)
        {
            // Switches to the bar layout, with the bar and its parent shown and the text and tip
            // hidden, before the fade starts, so the fade reveals the bar rather than the tip.
            if (fadeRoutine != null) return;
            if (Instance2._loadBar != null)
            {
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, true);
                if (Instance2._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
                }
            }

            if (Instance2._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, false);
            }

            ObjectUtil.SetActive(Instance2._tipFrame.gameObject, false);
            ObjectUtil.SetActive(Instance2._glow, true);
            Instance2.StartCoroutine(fadeRoutine = CreateFadeOutRoutineAuto(true, fadeColor, duration, onEnd, autoLock));
        }

        public static void ShowLoadRate(Color fadeColor, float duration = 1f, Action onEnd = null, bool autoLock = true)
        {
            // Shows both the bar and the percentage text and turns off the glow, unlike
            // ShowLoadBar, which keeps the text hidden and the glow on.
            if (fadeRoutine != null) return;
            if (Instance2._loadBar != null)
            {
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, true);
                if (Instance2._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
                }
            }

            if (Instance2._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(Instance2._tipFrame.gameObject, false);
            ObjectUtil.SetActive(Instance2._glow, false);
            Instance2.StartCoroutine(fadeRoutine = CreateFadeRoutine(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// 隐藏界面
        /// </summary>
        public static void Hide(Color fadeColor, Action onEndOut = null, Action onFadeOutEnd = null, bool autoLock = true,
            float timeOut = 0.3f, float durationOut = 0.9f)
        {
            // The names cross over here: onEndOut is stored as info.onEndIn, durationOut as
            // info.timeOut, and onFadeOutEnd as info.onEndOut, while timeOut itself becomes the
            // duration of the first fade.
            FadeOptions info = new FadeOptions();
            info.onEndIn = onEndOut;
            info.Tint = fadeColor;
            info.timeOut = durationOut;
            info.onEndOut = onFadeOutEnd;
            info.bAutoLock = autoLock;
            // info.InvokeThenFade is passed as the completion callback, so the stored options stay
            // with the callback until the first fade finishes. This path does not check
            // fadeRoutine.
            FadeIn4(info.Tint, timeOut, info.InvokeThenFade, info.bAutoLock);
        }

        public static void SetTip(Texture2D texture, string tipText)
        {
            // Sets the image and the message only; visibility is left to whichever layout method
            // runs.
            Instance2._charImg.texture = texture;
            Instance2._tipMsg.text = tipText;
        }

        /// <summary>
        /// Updates the bar and keeps the tip view visible. The percentage text is written while it
        /// stays hidden, so it is already current when a later call shows it.
        /// </summary>
        public static void SetLoadProgress5(float process)
        {
            if (Instance2._loadBar != null)
            {
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, true);
                // Image.fillAmount is clamped to 0..1, so process is expected as a fraction and
                // not as a percentage.
                Instance2._loadBar.fillAmount = process;
                if (Instance2._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
                }
            }

            if (Instance2._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, false);
                // Rich-text sizes make the number large and the sign small. For example, process
                // 0.456 gives 45.6, which rounds to 46 and becomes
                // "<size=80>46</size><size=40>%</size>". Mathf.RoundToInt rounds halves to even,
                // so 0.125 gives 12.
                Instance2._loadRate.text = string.Format("<size=80>{0}</size><size=40>%</size>", Mathf.RoundToInt(process * 100f));
            }

            ObjectUtil.SetActive(Instance2._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance2._glow, false);
        }

        /// <summary>
        /// The text-only layout hides the bar together with its parent and the tip frame, so only
        /// the percentage text remains on screen. The fill is still updated for later use.
        /// </summary>
        public static void SetLoadProgressHidden(float process)
        {
            if (Instance2._loadBar != null)
            {
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, false);
                Instance2._loadBar.fillAmount = process;
                if (Instance2._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, false);
                }
            }

            if (Instance2._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, true);
                Instance2._loadRate.text = string.Format("_name", process);
            }

            ObjectUtil.SetActive(Instance2._tipFrame.gameObject, false);
            ObjectUtil.SetActive(Instance2._glow, false);
        }



        /// <summary>
        /// Shows every element except the glow, with the bar, its parent, the text and the tip all
        /// active at once.
        /// </summary>
        public static void UpdateLoadProcess_New2(float process)
        {
            if (Instance2._loadBar != null)
            {
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, true);
                Instance2._loadBar.fillAmount = process;
                if (Instance2._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
                }
            }

            if (Instance2._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, true);
                Instance2._loadRate.text = string.Format("fixedSkillData", process);
            }

            ObjectUtil.SetActive(Instance2._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance2._glow, false);
        }

        /// <summary>
        /// Hides the bar itself but keeps its parent visible, and shows the text, the tip frame and
        /// the glow.
        /// </summary>
        public static void UpdateLoadProcess_New3(float process)
        {
            if (Instance2._loadBar != null)
            {
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, false);
                Instance2._loadBar.fillAmount = process;
                if (Instance2._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
                }
            }

            if (Instance2._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, true);
                Instance2._loadRate.text = string.Format("", process);
            }

            ObjectUtil.SetActive(Instance2._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance2._glow, true);
        }

    }
}
