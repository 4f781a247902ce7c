/*
 * Declares the component's public tuning fields and their defaults, which Unity serializes and
 * shows in the inspector.
 */
using UnityEngine;

namespace MagicArsenal
{
    public partial class MagicDragMouseOrbit : MonoBehaviour
    {
        public float Distance = 5f;
        public float YawSpeed = 120f;
        public float PitchSpeed = 120f;
        public float MinPitch = -20f;
        public float MaxPitch = 80f;
        /// <summary>
        /// The default Distance of 5 lies inside this 0.5 to 15 range.
        /// </summary>
        public float MinDistance = 0.5f;
        public float MaxDistance = 15f;
        public float Damping = 2f;
    }
}
