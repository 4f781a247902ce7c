/*
 * Orbits this object around its parent's position, about the parent's up axis, turning a set
 * number of degrees each second.
 */
using UnityEngine;

namespace CommonCode
{
    public class Ex_RotAroundLocal : MonoBehaviour
    {
        /// <summary>
        /// Degrees per second; at 90, one full orbit takes about four seconds.
        /// </summary>
        [SerializeField] private float angleSpeed = 90;

        private Transform cachedTransform;

        private void Awake()
        {
            cachedTransform = transform;
        }

        #region Update

        private void Update()
        {
            // Without a parent there is no pivot, so the object stays still.
            if (cachedTransform == null || cachedTransform.parent == null)
                return;

            cachedTransform.RotateAround(cachedTransform.parent.position,
                cachedTransform.parent.up,
                angleSpeed * Time.smoothDeltaTime);
        }

        #endregion

    }
}
