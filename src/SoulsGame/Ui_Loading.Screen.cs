/*
 * Static facade over the scene-persistent loading-screen singleton that Awake registers. It runs
 * full-screen colour fades as coroutines, shows a load bar with percentage text, a tip picture and
 * message, and an input-lock overlay. Only one fade may run while fadeRoutine is set, so later
 * colorIn and colorOut calls are ignored until it is cleared.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>
    /// 加载界面.
    /// </summary>
    public partial class Ui_Loading : Ui_Generic
    {
        /// <summary>
        /// Whether this image's GameObject is active is the input-lock state read and written by
        /// InputLocked.
        /// </summary>
        [SerializeField] Image _inputLock;
        [SerializeField] Image _colorScreen;
        [SerializeField] bool _useAbsTime;
        [SerializeField] Image _loadBar;
        [SerializeField] Text _loadRate;
        [SerializeField] AnimationCurve _colorCurve;
        [SerializeField] RectTransform _tipFrame;
        [SerializeField] RawImage _charImg;
        [SerializeField] Text _tipMsg;
        [SerializeField] GameObject _glow;
        /// <summary>
        /// Holds the running fade coroutine and acts as a guard, since colorIn and colorOut refuse
        /// to start while it is non-null.
        /// </summary>
        private static IEnumerator fadeRoutine = null;

        public static void colorInOut(Color c, System.Action onEndIn = null, System.Action onEndOut = null, bool bAutoLock = true, float time = 0.3f, float timeOut = 0.9f)
        {
            // Fade-out is started from inside the fade-in's completion callback, so it begins only
            // after onEndIn has run.
            colorIn(c, time, () =>
            {
                if (onEndIn != null)
                    onEndIn();
                colorOut(c, timeOut, onEndOut, bAutoLock);
            }, bAutoLock);
        }

        public static void showLoadRate(float rate)
        {
            if (Instance._loadBar != null)
            {
                // Awake hides the bar, its parent and the rate text, so the first progress update
                // has to activate them again.
                ObjectUtil.SetActive(Instance._loadBar.gameObject, true);

                // rate is a 0..1 fraction.
                Instance._loadBar.fillAmount = rate;

                if (Instance._loadBar.transform.parent != null)
                    ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, true);
            }

            if (Instance._loadRate != null)
            {
                ObjectUtil.SetActive(Instance._loadRate.gameObject, true);

                // The format prints one decimal place as a percentage, so 0.456 becomes "45.6%"
                // and 1 becomes "100.0%".
                Instance._loadRate.text = string.Format("{0:#0.0%}", rate);
            }

            ObjectUtil.SetActive(Instance._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance._glow, true);
        }

        /**  显示tip  */
        public static void showTip(Texture2D texture, string tipText)
        {
            Instance._charImg.texture = texture;
            Instance._tipMsg.text = tipText;
        }

        // 界面实例
        private static Ui_Loading              Instance { get { return MonoSingleton<Ui_Loading>.Instance; } }

        public static bool InputLocked
        {
            // Uses activeSelf, so this reports the overlay's own flag even when a parent object is
            // inactive.
            get { return Instance._inputLock.gameObject.activeSelf; }
            set { ObjectUtil.SetActive(Instance._inputLock.gameObject, value); }
        }

        private void Awake()
        {
            // Must run before any static call, since all of them go through Instance.
            MonoSingleton<Ui_Loading>.Instance = this;
            // Keeps the loading screen and its singleton reference alive across scene loads.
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
            ObjectUtil.SetActive(_glow, false);
        }

        public static void colorOut(Color fadeColor, float duration = 0.3f, System.Action onEnd = null, bool autoLock = true)
        {
            // A call made during a running fade is dropped without starting anything, and its
            // onEnd callback is never invoked.
            if (fadeRoutine != null)
            {
                return;
            }
            // The coroutine is stored before it starts, so a call made within the same frame
            // already sees the guard.
            Instance.StartCoroutine(fadeRoutine = LerpColorScreen_Coroutine(autoLock, duration, false, fadeColor, onEnd));
        }

        public static void colorIn(Color fadeColor, float duration = 0.3f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
            {
                return;
            }
            Instance.StartCoroutine(fadeRoutine = LerpColorScreen_Coroutine(autoLock, duration, true, fadeColor, onEnd));
        }
    }
}
