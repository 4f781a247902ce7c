/*
 * Closes the mat box by passing its game object to ObjectUtil.DestroyMe; CloseView, ResetSlotsView
 * and CloseWindow2 first invoke completionCallback, while the other four methods only destroy.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_MatBox : Ui_Generic
    {
        public void HideView()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // repeated call skips the destroy.
            if (this != null)
            {
                ObjectUtil.DestroyMe(gameObject);
            }
        }

        public void DismissView()
        {
            if (this != null)
            {
                ObjectUtil.DestroyMe(gameObject);
            }
        }

        public void ResetView()
        {
            if (this != null)
            {
                ObjectUtil.DestroyMe(gameObject);
            }
        }

        public void CloseView()
        {
            // The callback fires before the destroy and sits outside the null check, so it runs on
            // every call, even after destruction.
            completionCallback?.Invoke();
            if (this != null)
            {
                ObjectUtil.DestroyMe(gameObject);
            }
        }

        public void ResetSlotsView()
        {
            completionCallback?.Invoke();
            if (this != null)
            {
                ObjectUtil.DestroyMe(gameObject);
            }
        }

        public void CloseWindow2()
        {
            completionCallback?.Invoke();
            if (this != null)
            {
                ObjectUtil.DestroyMe(gameObject);
            }
        }

        public void HideWindow()
        {
            if (this != null)
            {
                ObjectUtil.DestroyMe(gameObject);
            }
        }
    }
}
