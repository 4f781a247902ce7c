/*
 * Copies slider values into the beam's tuning fields; each field changes only when its method
 * runs.
 */
using UnityEngine;

namespace MagicArsenal
{
    public partial class MagicBeamScript : MonoBehaviour
    {
        public float hitOffset = 1f;
        public float scrollSpeed = 8f;
        public float tileLength = 3f;

        /// <summary>
        /// Overwrites scrollSpeed with the slider's current value.
        /// </summary>
        public void ReadWidthFromSlider()
        {
            scrollSpeed = scrollSpeedSlider.value;
        }

        public void ReadOffsetFromSlider()
        {
            hitOffset = offsetSlider.value;
        }
    }
}
