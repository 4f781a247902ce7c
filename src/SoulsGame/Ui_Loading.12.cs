/*
 * Drives a loading overlay that persists across scenes, through static members that act on the
 * singleton Instance. The static fadeRoutine field guards the fade starters: while it holds a
 * routine, further fade requests return at once, so they are dropped rather than queued.
 * FadeRoutine2 instances built by the factory helpers carry a fade's direction, color, duration,
 * end callback and auto-lock flag, and run through StartCoroutine on Instance. Each setup method
 * registers the component as the singleton, keeps it alive across scene loads, and then applies
 * its own mix of visible and hidden elements.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Loading : Ui_Generic
    {
        /// <summary>
        /// The lock is the active flag of the _inputLock object. Reading it returns activeSelf,
        /// which is that object's own flag whatever its parents' state.
        /// </summary>
        public static bool IsInputLocked
        {
            set { ObjectUtil.SetActive(Instance._inputLock.gameObject, value); }
            get { return Instance._inputLock.gameObject.activeSelf; }
        }

        /// <summary>
        /// Has the same effect as the IsInputLocked setter, written as a method call.
        /// </summary>
        public static void SetInputLocked3(bool value)
        {
            ObjectUtil.SetActive(Instance._inputLock.gameObject, value);
        }

        /// <summary>
        /// Builds a FadeRoutine2 at state 0 and fills its public fields from the arguments. Nothing
        /// runs until the enumerator is stepped.
        /// </summary>
        static IEnumerator CreateFadeRoutine4(bool fadeIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0) { fadeIn = fadeIn, targetColor = fadeColor, time = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        /// <summary>
        /// Builds a FadeRoutine2 exactly as CreateFadeRoutine4 does.
        /// </summary>
        static IEnumerator CreateFadeRoutineAlt2(bool fadeIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0) { fadeIn = fadeIn, targetColor = fadeColor, time = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        /// <summary>
        /// Builds a FadeRoutine2 exactly as CreateFadeRoutine4 does.
        /// </summary>
        static IEnumerator BuildFadeRoutine(bool fadeIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0) { fadeIn = fadeIn, targetColor = fadeColor, time = duration, onEnd = onEnd, bAutoLock = autoLock };
        }

        /// <summary>
        /// Passes fadeIn false. If a fade is already running, the call is ignored, and onEnd from
        /// the ignored call is never invoked.
        /// </summary>
        public static void FadeFromColor(Color fadeColor, float duration = 0.3f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
                return;

            // The enumerator is assigned to fadeRoutine before StartCoroutine receives it, so the
            // guard is set by the time the coroutine begins running.
            Instance.StartCoroutine(fadeRoutine = CreateFadeRoutineCancel(false, fadeColor, duration, onEnd, autoLock));
        }

        public static void FadeIn4(Color fadeColor, float duration = 0.3f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
                return;

            // Same guard and start as FadeFromColor, but with fadeIn true.
            Instance.StartCoroutine(fadeRoutine = CreateFadeRoutineHidden(true, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Before the fade starts, this hides the bar and its parent, shows the rate label and tip
        /// frame, and hides the glow. When a fade is already running, this layout change is skipped
        /// as well.
        /// </summary>
        public static void FadeOutTimed(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null)
                return;

            // _loadBar and _loadRate are null-checked, but _tipFrame and _glow are used directly,
            // so they must be assigned.
            if (Instance._loadBar != null)
            {
                ObjectUtil.SetActive(Instance._loadBar.gameObject, false);
                if (Instance._loadBar.transform.parent != null)
                    ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, false);
            }

            if (Instance._loadRate != null)
            {
                ObjectUtil.SetActive(Instance._loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(Instance._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance._glow, false);

            Instance.StartCoroutine(fadeRoutine = CreateFadeRoutine(false, fadeColor, duration, onEnd, autoLock));
        }

        /// <summary>
        /// Layout: bar shown, bar parent hidden, rate label hidden, tip frame shown, glow shown.
        /// </summary>
        void ShowLoadingScreen()
        {
            Singleton<Ui_Loading>.instance = this;

            // DontDestroyOnLoad keeps the root object, and with it the overlay, alive when scenes
            // change. Calling it again on later setups does no harm.
            DontDestroyOnLoad(gameObject);

            if (_loadBar != null)
            {
                ObjectUtil.SetActive(_loadBar.gameObject, true);
                if (_loadBar.transform.parent != null)
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, false);
            }

            if (_loadRate != null)
            {
                ObjectUtil.SetActive(_loadRate.gameObject, false);
            }

            ObjectUtil.SetActive(_tipFrame.gameObject, true);
            ObjectUtil.SetActive(_glow, true);
        }

        /// <summary>
        /// Layout: bar shown, bar parent hidden, rate label shown, tip frame hidden, glow shown.
        /// </summary>
        void Init()
        {
            Singleton<Ui_Loading>.instance = this;

            DontDestroyOnLoad(gameObject);

            if (_loadBar != null)
            {
                ObjectUtil.SetActive(_loadBar.gameObject, true);
                if (_loadBar.transform.parent != null)
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, false);
            }

            if (_loadRate != null)
            {
                ObjectUtil.SetActive(_loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(_tipFrame.gameObject, false);
            ObjectUtil.SetActive(_glow, true);
        }

        /// <summary>
        /// Layout: bar hidden, bar parent shown, rate label shown, tip frame hidden, glow hidden.
        /// </summary>
        void HideLoadingScreen()
        {
            Singleton<Ui_Loading>.instance = this;

            DontDestroyOnLoad(gameObject);

            if (_loadBar != null)
            {
                ObjectUtil.SetActive(_loadBar.gameObject, false);
                if (_loadBar.transform.parent != null)
                    ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, true);
            }

            if (_loadRate != null)
            {
                ObjectUtil.SetActive(_loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(_tipFrame.gameObject, false);
            ObjectUtil.SetActive(_glow, false);
        }

        /// <summary>
        /// Replaces the character image and the tip text together. ApplyTip2 does the same.
        /// </summary>
        public static void SetTip4(Texture2D texture, string tipText)
        {
            Instance._charImg.texture = texture;
            Instance._tipMsg.text = tipText;
        }

        public static void ApplyTip2(Texture2D texture, string tipText)
        {
            Instance._charImg.texture = texture;
            Instance._tipMsg.text = tipText;
        }

        /// <summary>
        /// progressRate is written to the Image fillAmount, which Unity clamps to 0..1. For a
        /// Filled image, 0.5 shows half the bar. Then the bar, its parent and the rate label are
        /// hidden, and the tip frame and glow are shown.
        /// </summary>
        public static void SetProgressWithTip(float progressRate)
        {
            if (Instance._loadBar != null)
            {
                ObjectUtil.SetActive(Instance._loadBar.gameObject, false);

                // The fill is set even though the bar was just deactivated, so it shows the
                // current value once another layout reactivates it.
                Instance._loadBar.fillAmount = progressRate;
                if (Instance._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, false);
                }
            }

            if (Instance._loadRate != null)
            {
                ObjectUtil.SetActive(Instance._loadRate.gameObject, false);

                Instance._loadRate.text = string.Format(".", progressRate);
            }

            ObjectUtil.SetActive(Instance._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance._glow, true);
        }

        /// <summary>
        /// Shows only the bar with the new fill, and hides its parent, the rate label, the tip
        /// frame and the glow.
        /// </summary>
        public static void SetProgressBarOnly(float progressRate)
        {
            if (Instance._loadBar != null)
            {
                ObjectUtil.SetActive(Instance._loadBar.gameObject, true);

                Instance._loadBar.fillAmount = progressRate;
                if (Instance._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, false);
                }
            }

            if (Instance._loadRate != null)
            {
                ObjectUtil.SetActive(Instance._loadRate.gameObject, false);

                Instance._loadRate.text = string.Format("hp", progressRate);
            }

            ObjectUtil.SetActive(Instance._tipFrame.gameObject, false);
            ObjectUtil.SetActive(Instance._glow, false);
        }

        /// <summary>
        /// Shows the bar, its parent, the rate label and the glow, and hides the tip frame.
        /// </summary>
        public static void UpdateProgressWithGlow(float progressRate)
        {
            if (Instance._loadBar != null)
            {
                ObjectUtil.SetActive(Instance._loadBar.gameObject, true);

                Instance._loadBar.fillAmount = progressRate;
                if (Instance._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
                }
            }

            if (Instance._loadRate != null)
            {
                ObjectUtil.SetActive(Instance._loadRate.gameObject, true);

                Instance._loadRate.text = string.Format("kill", progressRate);
            }

            ObjectUtil.SetActive(Instance._tipFrame.gameObject, false);
            ObjectUtil.SetActive(Instance._glow, true);
        }

        private sealed partial class FadeRoutine2 : System.Collections.Generic.IEnumerator<object>, IEnumerator, System.IDisposable
        {
            /// <summary>
            /// Enumerator position, set to 0 by the constructor.
            /// </summary>
            private int state;
            private object current;
            /// <summary>
            /// The public fields are set by the factory helpers through an object initializer.
            /// </summary>
            public bool bAutoLock;
            public float time;
            public bool fadeIn;
            public Color targetColor;
            public System.Action onEnd;
            private float elapsed;
            private Color fromColor;
            private Color toColor;

            /// <summary>
            /// Stores only the starting state; all the fade inputs arrive through the initializer.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            public FadeRoutine2(int state)
            {
                this.state = state;
            }

            /// <summary>
            /// Dispose is empty, so stopping the routine early releases nothing and does not invoke
            /// onEnd.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            void System.IDisposable.Dispose()
            {
            }
        }
    }
}
