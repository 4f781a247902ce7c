/*
 * Every frame, in edit mode as well as play mode, overwrites the chosen Euler axes of this
 * object's rotation with fixed values, in local or world space, and keeps the other axes as they
 * are.
 */
using UnityEngine;

namespace CommonCode
{
    [ExecuteInEditMode]
    public class Ex_FixedRot : MonoBehaviour
    {
        /// <summary>
        /// Only the components whose axis flag is set are used.
        /// </summary>
        [SerializeField]
        private Vector3    _fixedEuler;

        [SerializeField]
        private bool    _x;

        [SerializeField]
        private bool    _y;

        [SerializeField]
        private bool    _z;

        [SerializeField]
        private bool    _isLocal;

        private void Start()
        {
            // Applies the pinned axes before the first frame renders.
            Update();
        }

        private void Update()
        {
            // Reads and writes in the same space.
            Vector3 eulerAngles = _isLocal ? transform.localEulerAngles : transform.eulerAngles;
            if (_x)
            {
                eulerAngles.x   = _fixedEuler.x;
            }
            if (_y)
            {
                eulerAngles.y   = _fixedEuler.y;
            }
            if (_z)
            {
                eulerAngles.z   = _fixedEuler.z;
            }
            if (_isLocal)
            {
                transform.localEulerAngles  = eulerAngles;
            }
            else
            {
                transform.eulerAngles       = eulerAngles;
            }
        }
    }
}
