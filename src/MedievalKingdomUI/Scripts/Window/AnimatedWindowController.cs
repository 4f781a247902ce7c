/*
 * Delays window changes until an animation has played. Each overridden window call only turns the
 * GraphicRaycaster on or off, stores the target window in one shared field and fires a single
 * Animator trigger, without calling the base implementation. The parameterless methods later run a
 * chosen base call on that stored window and then set the raycaster again, so the base window
 * change happens only when one of them runs. Because every override writes the same field, a
 * second override before completion replaces the window that the completion acts on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MedievalKingdomUI.Scripts.Window
{
    public class AnimatedWindowController : WindowController
    {
        [Header("Window References")]
        public GraphicRaycaster WindowRaycaster;
        public Animator WindowAnimator;
        /// <summary>
        /// Holds the window from the most recent override. It is null until an override runs, and
        /// any completion method called before then passes that null to its base call.
        /// </summary>
        GameObject MyAttachedGameObject;
        /// <summary>
        /// Hashed once for the class so SetTrigger takes an int instead of resolving the string on
        /// every call. The Animator controller must define a trigger parameter with exactly this
        /// name.
        /// </summary>
        private static readonly int RunAnimation = Animator.StringToHash("RunAnimation");
        
        
        /// <summary>
        /// The raycaster is enabled before the animation starts, so this canvas accepts pointer
        /// input until a completion method sets it again.
        /// </summary>
        public override void SwitchToWindow02(GameObject window)
        {
            WindowRaycaster.enabled = true;
            MyAttachedGameObject = window;
            // A trigger stays set until an Animator transition consumes it, so two overrides
            // before that point still start only one transition.
            WindowAnimator.SetTrigger(RunAnimation);
            
        }
        
        public override void ShowDialog(GameObject window)
        {
            WindowRaycaster.enabled = true;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }


        /// <summary>
        /// Disabling the raycaster first blocks clicks on this canvas during the hide animation,
        /// before ConcealWindow performs the base hide.
        /// </summary>
        public override void HideWindowPair04(GameObject window)
        {
            WindowRaycaster.enabled = false;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void HideMenu(GameObject window)
        {
            WindowRaycaster.enabled = false;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void OpenWindow(GameObject window)
        {
            WindowRaycaster.enabled = true;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void ShowMenu(GameObject window)
        {
            WindowRaycaster.enabled = true;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void SwitchToWindow06(GameObject window)
        {
            WindowRaycaster.enabled = true;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void SwitchToWindow03(GameObject window)
        {
            WindowRaycaster.enabled = true;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void HideOverlay(GameObject window)
        {
            WindowRaycaster.enabled = false;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void SwitchWindowOff02(GameObject window)
        {
            WindowRaycaster.enabled = false;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void HideBanner(GameObject window)
        {
            WindowRaycaster.enabled = true;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void ShowWindowFromDefault01(GameObject window)
        {
            WindowRaycaster.enabled = false;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void HideWindowPair02(GameObject window)
        {
            WindowRaycaster.enabled = false;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void SwitchWindowOff01(GameObject window)
        {
            WindowRaycaster.enabled = true;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        public override void HideWindowPair03(GameObject window)
        {
            WindowRaycaster.enabled = false;
            MyAttachedGameObject = window;
            WindowAnimator.SetTrigger(RunAnimation);
        }

        /// <summary>
        /// The raycaster is set after the base call, so it ends disabled no matter what the earlier
        /// override left.
        /// </summary>
        public void CloseWindow()
        {
            base.ShowWindowPair01(MyAttachedGameObject);
            WindowRaycaster.enabled = false;
        }

        public void RestoreWindow()
        {
            base.SwitchToWindow02(MyAttachedGameObject);
            WindowRaycaster.enabled = true;
        }

        /// <summary>
        /// The ShowWindowFromDefault01 override turned the raycaster off, and this turns it back on
        /// after the base call. Input is therefore off while the animation plays and on afterwards.
        /// </summary>
        public void ResumeWindow()
        {
            base.ShowWindowFromDefault01(MyAttachedGameObject);
            WindowRaycaster.enabled = true;
        }

        public void RevealWindow()
        {
            base.SwitchToWindow06(MyAttachedGameObject);
            WindowRaycaster.enabled = true;

        }

        public void DismissWindow()
        {
            base.HideWindowPair02(MyAttachedGameObject);
            WindowRaycaster.enabled = false;
        }

        public void ConcealWindow()
        {
            base.HideWindowPair04(MyAttachedGameObject);
            WindowRaycaster.enabled = false;
        }

        public void WithdrawWindow()
        {
            base.HideWindowPair03(MyAttachedGameObject);
            WindowRaycaster.enabled = false;

        }

        public void RetractWindow()
        {
            base.SwitchWindowOff02(MyAttachedGameObject);
            WindowRaycaster.enabled = false;
        }

        /// <summary>
        /// Pairs the base OpenWindow with a disabled raycaster, the opposite of the OpenWindow
        /// override, which enabled it. Because this assignment runs last, its value is the one that
        /// stays.
        /// </summary>
        public void Proceed()
        {
            base.OpenWindow(MyAttachedGameObject);
            WindowRaycaster.enabled = false;
        }

    }
}
