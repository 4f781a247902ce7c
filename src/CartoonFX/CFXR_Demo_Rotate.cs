/*
 * Orbits this object every frame around a world-space pivot point and axis.
 */
using UnityEngine;

namespace CartoonFX {
    public class CFXR_Demo_Rotate : MonoBehaviour {

        public Vector3 Pivot;
        public Vector3 RotationAxis = new Vector3(0f, 1f, 0f);
        public float RotationSpeed = 1f;

        void Update() {
            // Scaling by deltaTime makes RotationSpeed degrees per second, independent of frame
            // rate.
            transform.RotateAround(Pivot, RotationAxis, RotationSpeed * Time.deltaTime);
        }

    }
}
