/*
 * Moves the sibling Scrollbar's value down or up by StepSize, skipping the step when the value is
 * within 0.05 of the end it moves toward. Start caches the Scrollbar, so Decrease and Increase
 * need Start to have run first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MedievalKingdomUI.Scripts.Controls
{
    [RequireComponent(typeof(Scrollbar))]
    public class ScrollController : MonoBehaviour
    {
        private Scrollbar scrollbar;

        public float StepSize = 0.1f;

        public void Decrease()
        {
            // A value of 0.03 is skipped, while 0.08 steps on to -0.02.
            if (Math.Abs(scrollbar.value) < 0.05)
            {
                return;
            }

            scrollbar.value = scrollbar.value -
                              StepSize;
        }

        public void Increase()
        {
            if (Math.Abs(scrollbar.value - 1f) < 0.05)
            {
                return;
            }

            scrollbar.value = scrollbar.value +
                              StepSize;
        }

        private void Start()
        {
            scrollbar = GetComponent<Scrollbar>();
        }
    }
}
