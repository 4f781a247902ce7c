/*
 * Spins the attached object every frame by RotationSpeed, read as degrees per second on each axis,
 * turning about its own axes or the world axes as Space selects.
 */
using UnityEngine;

namespace MagicArsenal
{
    public class MagicRotation : MonoBehaviour
    {
        public enum RotationSpace
        {
            Local,
            World
        }

        public RotationSpace Space;
        public Vector3 RotationSpeed = Vector3.zero;

        void Start() {
		}
        void Update() {
            // Rotate without a space argument turns about the object's own axes.
            if (Space == RotationSpace.Local) {
                // Scaling by deltaTime keeps the rate independent of frame rate: a speed of (0,
                // 90, 0) over a 0.02 second frame turns the object 1.8 degrees.
                this.transform.Rotate(RotationSpeed * Time.deltaTime);
            }

            if (Space == RotationSpace.World) {
                this.transform.Rotate(RotationSpeed * Time.deltaTime, UnityEngine.Space.World);
            }
        }
    }
}
