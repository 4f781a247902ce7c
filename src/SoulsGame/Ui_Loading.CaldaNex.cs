/*
 * Drives a persistent loading and fade overlay through static calls on one registered instance.
 * Each fade entry point returns at once while the shared fadeRoutine is set. Otherwise it switches
 * the load bar, its parent, the rate text, the tip frame and the glow into one layout, then starts
 * a fade coroutine on the instance and stores it in fadeRoutine. Every static member reaches the
 * object through Singleton<Ui_Loading>.Instance, so InitializeSingleton has to run before any of
 * them. SetLoadProgress3 and SetPreview only change what is shown and skip the fadeRoutine guard.
 */
namespace SoulsGame
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections;

    public partial class Ui_Loading:Ui_Generic
    {

        /// <summary>
        /// Reports whether the input lock object is active, which serves as the signal that the
        /// overlay is in use.
        /// </summary>
        public static bool isLoadInterface
        {
            get { return  Ui_Loading.Instance._inputLock.gameObject.activeSelf; }
        }

        /// <summary>
        /// Gives the same answer as isLoadInterface, since both read the input lock's active flag.
        /// </summary>
        public static bool IsInputLocked3
        {
            get { return Instance._inputLock.gameObject.activeSelf; }
        }

        private static Ui_Loading Instance
        {
            get { return Singleton<Ui_Loading>.Instance; }
        }

        private static Ui_Loading SharedInstance2
        {
            get { return Singleton<Ui_Loading>.Instance; }
        }

        /// <summary>
        /// Tip layout: the bar, its parent and the rate text are hidden, the tip frame is shown and
        /// the glow is off.
        /// </summary>
        public static void ShowTipScreen(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
        {
            // Because fadeRoutine is shared, a call made while any fade is still stored here is
            // dropped, and its onEnd never runs.
            if (fadeRoutine != null) return;

            if (Instance._loadBar != null)
            {
                ObjectUtil.SetActive(Instance._loadBar.gameObject, false);
				// The bar's parent is toggled on its own, so a deactivated parent hides the bar
				// even when the bar itself is active.
				if (Instance._loadBar.transform.parent != null) {
                	ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, false);
				}
            }

            if (Instance._loadRate != null)
            {
                ObjectUtil.SetActive(Instance._loadRate.gameObject, false);
            }

            ObjectUtil.SetActive(Instance._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance._glow, false);

            // The routine is stored before StartCoroutine runs, so the guard in the other methods
            // sees it at once.
            Instance.StartCoroutine(fadeRoutine = CreateTipFadeRoutine(false, fadeColor, duration, onEnd, autoLock));

        }

		/// <summary>
		/// Loading layout: the parent and the rate text are shown but the bar image is off, and the
		/// glow is on in place of the tip frame.
		/// </summary>
		public static void ShowLoadScreen(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
		{
			if (fadeRoutine != null) return;
			
			if (Instance._loadBar != null)
			{
				ObjectUtil.SetActive(Instance._loadBar.gameObject, false);
				if (Instance._loadBar.transform.parent != null) {
					ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, true);
				}
			}
			
			if (Instance._loadRate != null) {
				ObjectUtil.SetActive(Instance._loadRate.gameObject, true);
			}
			
			ObjectUtil.SetActive(Instance._tipFrame.gameObject, false);
			ObjectUtil.SetActive(Instance._glow, true);

			Instance.StartCoroutine(fadeRoutine = BuildFadeOut(false, fadeColor, duration, onEnd, autoLock));
			
		}

		/// <summary>
		/// Can be called while a fade is running. rate is written straight to the image fillAmount,
		/// which Unity clamps to 0..1, so 0.5 fills half the bar.
		/// </summary>
		public static void SetLoadProgress3(float rate)
		{
			if (Instance._loadBar != null)
			{
				ObjectUtil.SetActive(Instance._loadBar.gameObject, true);
				Instance._loadBar.fillAmount = rate;
				if (Instance._loadBar.transform.parent != null) {
					ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, true);
				}
			}
			
			if (Instance._loadRate != null) {
				ObjectUtil.SetActive(Instance._loadRate.gameObject, true);
				Instance._loadRate.text = string.Format("packNum", rate);
			}
			ObjectUtil.SetActive(Instance._tipFrame.gameObject, false);
			ObjectUtil.SetActive(Instance._glow, false);
		}

        /// <summary>
        /// This is the only entry point that passes true as the first routine argument. The bar,
        /// its parent and the rate text are all shown.
        /// </summary>
        public static void ShowLoadBar(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
        {
            if (fadeRoutine != null) return;
            if (Instance._loadBar != null)
            {
                ObjectUtil.SetActive(Instance._loadBar.gameObject, true);
                if (Instance._loadBar.transform.parent != null)
                {
                    ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, true);
                }
            }

            if (Instance._loadRate != null)
            {
                ObjectUtil.SetActive(Instance._loadRate.gameObject, true);
            }

            ObjectUtil.SetActive(Instance._tipFrame.gameObject, false);
            ObjectUtil.SetActive(Instance._glow, false);

            Instance.StartCoroutine(fadeRoutine = CreateFadeOutRoutineAlt(true, fadeColor, duration, onEnd, autoLock));
        }

		/// <summary>
		/// The bar object stays active, but its parent and the rate text are hidden, so nothing of
		/// the bar can be seen.
		/// </summary>
		public static void HideLoadBar(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
		{
			if (fadeRoutine != null) return;
			if (Instance._loadBar != null)
			{
				ObjectUtil.SetActive(Instance._loadBar.gameObject, true);
				if (Instance._loadBar.transform.parent != null) {
					ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, false);
				}
			}
			
			if (Instance._loadRate != null) {
				ObjectUtil.SetActive(Instance._loadRate.gameObject, false);
			}
			
			ObjectUtil.SetActive(Instance._tipFrame.gameObject, false);
			ObjectUtil.SetActive(Instance._glow, false);
			Instance.StartCoroutine(fadeRoutine = CreateFadeRoutineAuto(false, fadeColor, duration, onEnd, autoLock));
		}

		/// <summary>
		/// Every element is hidden, which leaves only the fade colour on screen.
		/// </summary>
		public static void colorOut(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
		{
			if (fadeRoutine != null) return;
			if (Instance._loadBar != null)
			{
				ObjectUtil.SetActive(Instance._loadBar.gameObject, false);
				if (Instance._loadBar.transform.parent != null) {
					ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, false);
				}
			}
			
			if (Instance._loadRate != null) {
				ObjectUtil.SetActive(Instance._loadRate.gameObject, false);
			}
			
			ObjectUtil.SetActive(Instance._tipFrame.gameObject, false);
			ObjectUtil.SetActive(Instance._glow, false);
			Instance.StartCoroutine(fadeRoutine = CreateColorOutRoutine(false, fadeColor, duration, onEnd, autoLock));
		}

		public static void FadeInScreen(Color fadeColor, float duration = 1f, System.Action onEnd = null, bool autoLock = true)
		{
			if (fadeRoutine != null) return;
			if (Instance._loadBar != null)
			{
				ObjectUtil.SetActive(Instance._loadBar.gameObject, false);
				if (Instance._loadBar.transform.parent != null) {
					ObjectUtil.SetActive(Instance._loadBar.transform.parent.gameObject, true);
				}
			}
			
			if (Instance._loadRate != null) {
				ObjectUtil.SetActive(Instance._loadRate.gameObject, true);
			}
			
			ObjectUtil.SetActive(Instance._tipFrame.gameObject, false);
			ObjectUtil.SetActive(Instance._glow, false);
			Instance.StartCoroutine(fadeRoutine = CreateFadeRoutine5(false, fadeColor, duration, onEnd, autoLock));
		}

        private void InitializeSingleton()
        {
            // Registration must happen first, because every static accessor reads this slot.
            // DontDestroyOnLoad keeps the overlay alive through scene changes.
            Singleton<Ui_Loading>.Instance = this;
            Object.DontDestroyOnLoad(gameObject);
            if (_loadBar != null)
            {
                // Starting state: the bar is active under an inactive parent, so the later layouts
                // only have to toggle the parent to reveal it.
                ObjectUtil.SetActive(_loadBar.gameObject, true);
                if (_loadBar.transform.parent != null) {
					ObjectUtil.SetActive(_loadBar.transform.parent.gameObject, false);
				}
            }

            if (_loadRate != null) {
				ObjectUtil.SetActive(_loadRate.gameObject, false);
			}

            ObjectUtil.SetActive(_tipFrame.gameObject, false);
            ObjectUtil.SetActive(_glow, true);
        }

        /// <summary>
        /// Wraps the arguments in a FadeRoutine2 enumerator so that StartCoroutine can drive it.
        /// CreateFadeOutRoutine builds an identical object.
        /// </summary>
        private static IEnumerator CreateFadeRoutine(bool bIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0)
            {
                fadeIn = bIn,
                targetColor = fadeColor,
                time = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

        /// <summary>
        /// Two-phase fade. The out-phase settings, meaning colour, durationOut (default 0.9s),
        /// onFadeOutEnd and lock flag, are kept in a FadeOptions object. Its InvokeThenFade method
        /// becomes the callback that FadeIn runs after timeIn (default 0.3s).
        /// </summary>
        public static void FadeScreen(Color fadeColor, System.Action onEndIn = null, System.Action onFadeOutEnd = null, bool autoLock = true, float timeIn = 0.3f, float durationOut = 0.9f)
        {
            Ui_Loading.FadeOptions a = new Ui_Loading.FadeOptions();
            a.onEndIn = onEndIn;
            a.Tint = fadeColor;
            a.timeOut = durationOut;
            a.onEndOut = onFadeOutEnd;
            a.bAutoLock = autoLock;
            Ui_Loading.FadeIn(a.Tint, timeIn, new System.Action(a.InvokeThenFade), a.bAutoLock);
        }

        private static IEnumerator CreateFadeOutRoutine(bool bIn, Color fadeColor, float duration, System.Action onEnd, bool autoLock)
        {
            return new FadeRoutine2(0)
            {
                fadeIn = bIn,
                targetColor = fadeColor,
                time = duration,
                onEnd = onEnd,
                bAutoLock = autoLock
            };
        }

		/// <summary>
		/// Sets the preview texture and tip text directly. This does not change which elements are
		/// visible, so ShowTipScreen still has to show the tip frame.
		/// </summary>
		public static void SetPreview(Texture2D texture,string tipText)
		{
			Instance._charImg.texture = texture;
			Instance._tipMsg.text = tipText;
		}
    }

}
