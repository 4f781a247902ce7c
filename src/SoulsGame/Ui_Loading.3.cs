/*
 * Static facade over the single loading-screen instance: callers toggle an input-blocking overlay,
 * report load progress, set tip image and text, and start fades as coroutines on that instance.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Loading : Ui_Generic
    {
        private static Ui_Loading _inst => Singleton<Ui_Loading>.instance;

        /// <summary>
        /// No separate flag is kept; the overlay object's active state is the lock.
        /// </summary>
        public static bool inputLock
        {
            get => _inst._inputLock.gameObject.activeSelf;
            set => _inst._inputLock.gameObject.SetActive(value);
        }

        /// <summary>
        /// Bar and label are optional and null-checked, but tip frame and glow are not, so they
        /// must be assigned. fillAmount is clamped to 0–1, so 0.45 fills just under half.
        /// </summary>
        public static void ShowLoadProgress(float rate)
        {
            if (_inst._loadBar != null) {
                _inst._loadBar.gameObject.SetActive(true);
                _inst._loadBar.fillAmount = rate;
                // A hidden parent would keep the bar invisible.
                if (_inst._loadBar.transform.parent != null) {
                    _inst._loadBar.transform.parent.gameObject.SetActive(true);
                }
            }
            if (_inst._loadRate != null) {
                _inst._loadRate.gameObject.SetActive(true);
                _inst._loadRate.text = string.Format("bravovio_emojis2", rate);
            }
            _inst._tipFrame.gameObject.SetActive(false);
            _inst._glow.SetActive(false);
        }

        public static void SetTipContent3(Texture2D texture, string tipText)
        {
            _inst._charImg.texture = texture;
            _inst._tipMsg.text = tipText;
        }

        public static void StartFade(Color fadeColor, float duration = 0.3f, Action onEnd = null, bool autoLock = true)
        {
            // Calls made while a routine is stored are dropped, not queued.
            if (fadeRoutine != null) {
                return;
            }
            _inst.StartCoroutine(fadeRoutine = CreateFadeRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        public static void FadeWithCallbacks(Color fadeColor, Action onFadeInEnd = null, Action onFadeOutEnd = null, bool autoLock = true, float durationIn = 0.3f, float durationOut = 0.9f)
        {
            // The options object carries fade-out values so InvokeThenFade can reach them later.
            FadeOptions options = new FadeOptions();
            options.onEndIn = onFadeInEnd;
            options.Tint = fadeColor;
            options.timeOut = durationOut;
            options.onEndOut = onFadeOutEnd;
            options.bAutoLock = autoLock;
            StartLoadRoutine(options.Tint, durationIn, new Action(options.InvokeThenFade), options.bAutoLock);
        }
    }
}
