/*
 * Declares this partial MonoBehaviour's public float settings, which Unity exposes in the
 * inspector, each with a default value.
 */
using UnityEngine;
namespace EpicToonFX
{
    public partial class BRAVOVIOMouseOrbit : MonoBehaviour
    {

        public float Distance = 5.0f;
        public float MouseXSpeed = 120.0f;
        public float ySpeed = 120.0f;

        public float MinPitch = -20f;
        public float MaxPitch = 80f;

        /// <summary>
        /// The default Distance of 5 lies within this 0.5 to 15 range.
        /// </summary>
        public float MinDistance = 0.5f;
        public float MaxDistance = 15f;

        public float SmoothSpeed = 2f;
    }
}
