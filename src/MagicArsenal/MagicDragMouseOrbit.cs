/*
 * Holds part of a MonoBehaviour's state: a target transform, two angles and their velocities.
 */
namespace MagicArsenal
{
    using UnityEngine;

    public partial class MagicDragMouseOrbit : MonoBehaviour
    {
        /// <summary>
        /// Public, so Unity serializes it and it can be assigned in the Inspector.
        /// </summary>
        public Transform Target;
        private float yaw;
        private float pitch;
        private float yawVelocity;
        private float pitchVelocity;
    }
}
