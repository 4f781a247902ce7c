/*
 * Fires the UnityEvent assigned to TriggeredEvent whenever Trigger is called, running each
 * listener wired to it.
 */
using UnityEngine;

namespace MedievalKingdomUI.Scripts.Controls {
    public class EventTriggerInvoker : MonoBehaviour
    {
        public UnityEngine.Events.UnityEvent TriggeredEvent;

        public void Trigger()
        {
            TriggeredEvent.Invoke();
        }
    }
}
