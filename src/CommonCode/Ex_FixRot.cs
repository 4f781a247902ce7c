/*
 * Overwrites this object's rotation with the serialized Euler angles on each Update, in the editor
 * too, undoing any rotation set elsewhere since.
 */
using UnityEngine;

namespace CommonCode
{
    [ExecuteInEditMode]
    public class Ex_FixRot : MonoBehaviour
    {
        [SerializeField] private Vector3 _angles;
        [SerializeField] private bool    _isLocal;

        private Transform _transform;

        private void Awake()
        {
            _transform=transform;
        }

        private void Update()
        {
            // Local angles are relative to the parent; otherwise the angles apply in world space.
            if (_isLocal)
            {
                _transform.localEulerAngles=_angles;
                return;
            }

            _transform.eulerAngles=_angles;
        }
    }
}
