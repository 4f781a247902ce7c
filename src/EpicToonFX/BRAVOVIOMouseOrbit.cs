/*
 * Declares a Unity component's target transform plus yaw and pitch angles with their velocities.
 */
using UnityEngine;

namespace EpicToonFX {
    public partial class BRAVOVIOMouseOrbit : MonoBehaviour {
        public Transform Target;
    
        private float yaw = 0.0f;
        private float pitch = 0.0f;
    
        /// <summary>
        /// Left uninitialized, so both velocities start at zero.
        /// </summary>
        private float yawVelocity;
        private float pitchVelocity;
    }
}
