/*
 * Tracks a single current window GameObject and toggles its active state against a window passed
 * in by a caller, such as a UI event. Each public method follows the same three steps: it sets the
 * tracked window's active flag, sets the argument's flag, and then makes the argument the tracked
 * window. The methods differ only in the pair of flags they write: false/true, true/false,
 * true/true or false/false. Start seeds the tracked window from DefaultWindow, so DefaultWindow
 * must be assigned and Start must have run before any switch call.
 */
using UnityEngine;

namespace MedievalKingdomUI.Scripts.Window
{
    public class WindowController : MonoBehaviour
    {
        /// <summary>
        /// Treated as the current window until the first switch call.
        /// </summary>
        public GameObject DefaultWindow;

        /// <summary>
        /// Replaced by the argument on every call, whether that window was left active or inactive.
        /// </summary>
        private GameObject _currentWindow;

        private void Start()
        {
            _currentWindow = DefaultWindow;
        }

        /// <summary>
        /// For example, with A current, OpenWindow(B) hides A, shows B and tracks B. OpenWindow(A)
        /// leaves A active, because the second SetActive call wins.
        /// </summary>
        public virtual void OpenWindow(GameObject window)
        { 
            _currentWindow.SetActive(false);
            window.SetActive(true);
             _currentWindow = window; 
        } 

        public virtual void SwitchToWindow02(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(true);
            _currentWindow = window;
        }

        /// <summary>
        /// Shows the tracked window and hides the argument while still tracking it, so a later
        /// OpenWindow(C) hides the already hidden argument and the earlier window stays visible.
        /// </summary>
        public virtual void ShowMenu(GameObject window)
        {
            _currentWindow.SetActive(true);
            window.SetActive(false);
            _currentWindow = window;
        }

        public virtual void SwitchToWindow03(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(true);
            _currentWindow = window;
        }

        /// <summary>
        /// Leaves both windows active.
        /// </summary>
        public virtual void ShowWindowPair01(GameObject window)
        {
            _currentWindow.SetActive(true);
            window.SetActive(true);
            _currentWindow = window;
        }

        /// <summary>
        /// Hides both windows, and the hidden argument becomes current.
        /// </summary>
        public virtual void HideWindowPair02(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(false);
            _currentWindow = window;
        }

        public virtual void HideOverlay(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(false);
            _currentWindow = window;
        }

        public virtual void SwitchToWindow06(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(true);
            _currentWindow = window;
        }

        public virtual void HideMenu(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(true);
            _currentWindow = window;
        }

        public virtual void SwitchWindowOff01(GameObject window)
        {
            _currentWindow.SetActive(true);
            window.SetActive(true);
            _currentWindow = window;
        }

        public virtual void HideWindowPair03(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(false);
            _currentWindow = window;
        }

        public virtual void HideBanner(GameObject window)
        {
            _currentWindow.SetActive(true);
            window.SetActive(false);
            _currentWindow = window;
        }

        public virtual void SwitchWindowOff02(GameObject window)
        {
            _currentWindow.SetActive(true);
            window.SetActive(false);
            _currentWindow = window;
        }

        public virtual void HideWindowPair04(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(false);
            _currentWindow = window;
        }

        public virtual void ShowWindowFromDefault01(GameObject window)
        {
            _currentWindow.SetActive(false);
            window.SetActive(false);
            _currentWindow = window;
        }

        public virtual void ShowDialog(GameObject window)
        {
            _currentWindow.SetActive(true);
            window.SetActive(false);
            _currentWindow = window;
        }
    }
}
