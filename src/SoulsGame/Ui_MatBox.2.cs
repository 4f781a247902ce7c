/*
 * Closes the Ui_MatBox panel: confirm and close run the stored completion callback and then
 * destroy its game object, while cancel destroys it without invoking the callback.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_MatBox : Ui_Generic
    {
        public void OnConfirm()
        {
            completionCallback?.Invoke();
            // Unity's overloaded null check is false once this object is destroyed, so if the
            // callback already destroyed it, a second destroy is skipped.
            if (this != null)
            {
                ObjectUtil.Destroy(gameObject);
            }

        }

        public void OnClose()
        {
            completionCallback?.Invoke();
            if (this != null)
            {
                ObjectUtil.Destroy(gameObject);
            }
        }

        public void OnCancel()
        {
            // The callback is not invoked on cancel.
            if (this != null)
            {
                ObjectUtil.Destroy(gameObject);
            }
        }
    }
}
