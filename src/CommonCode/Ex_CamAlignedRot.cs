/*
 * Each LateUpdate turns the object toward the main camera around the parent's negative right axis,
 * by removing that axis's part from the camera direction. The camera is fetched in Awake and
 * fetched again in the editor if lost.
 */
using UnityEngine;

namespace CommonCode
{
    [ExecuteInEditMode]
    public class Ex_CamAlignedRot : MonoBehaviour
    {
        #region Private Members

        private Transform cachedTransform;
        private Transform cameraTransform;

        #endregion

        #region Methods

        private void LateUpdate()
        {
            // ensure the correct refeference to the camera transform
            if (Application.isEditor)
            {
                if (cameraTransform == null)
                    cameraTransform = Camera.main.transform;
            }
            else if (cameraTransform == null)
                return;

            // we use the right as the aligned up vector
            var upDirection = -cachedTransform.parent.right; // normalized
            var toTarget = (cameraTransform.position - cachedTransform.position).normalized;

            float dotProduct = Vector3.Dot(upDirection, toTarget);

            // when too close, we skip rotation to avoid weird results
            if (Mathf.Abs(dotProduct) > 0.999999f)
                return;

            upDirection *= dotProduct;
            toTarget -= upDirection;

            // Both branches give the same up direction: the scaled axis flips sign between a dot
            // of 0.5 and -0.5, and swapping the cross operands cancels that flip.
            cachedTransform.rotation = dotProduct > 0f
                ? Quaternion.LookRotation(toTarget, Vector3.Cross(upDirection, toTarget))
                : Quaternion.LookRotation(toTarget, Vector3.Cross(toTarget, upDirection));
        }

        private void Awake()
        {
            cachedTransform = transform;
            cameraTransform = Camera.main.transform;
        }

        #endregion
    }
}
