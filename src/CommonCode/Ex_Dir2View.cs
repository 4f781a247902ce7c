/*
 * Turns the object each Update so it faces the camera, or faces away when _reverse is set. It then
 * restores the object's own local z roll and adds YawOffset to the local y angle. With _dirWithRot
 * it aims along the line between camera and object; otherwise it copies the camera's forward.
 * _dirWithY keeps the vertical part of that direction; without it, y is zeroed. With _runOnce,
 * Start applies a single update and then removes the component.
 */
using UnityEngine;

namespace CommonCode
{
    [ExecuteInEditMode]
    public class Ex_Dir2View : MonoBehaviour
    {
        [SerializeField]
        bool _reverse;
        [SerializeField]
        bool _dirWithY;
        [SerializeField]
        bool _dirWithRot;
        [SerializeField]
        bool _runOnce;
        Transform _selfTransform;
        Transform _cameraTransform;
        /// <summary>
        /// Degrees added to local yaw after aiming. YawOffset and both getters read this value.
        /// </summary>
        float _deltaAngle;
        Vector3 _eulerAngles;
        static Vector3 _flatCameraForward;
        static int _lastFrame = -1;

        public float YawOffset
        {
            get { return _deltaAngle; }
            set { _deltaAngle = value; }
        }

        public float GetYawOffset2() { return _deltaAngle; }

        public float GetYawOffset4() { return _deltaAngle; }

        void Awake()
        {
            _selfTransform = transform;
            _cameraTransform = Camera.main.transform;
        }

        void Update()
        {
            if (_cameraTransform == null)
                return;
            // The roll is saved first because assigning forward rebuilds the whole rotation and
            // would discard it.
            float angle2View = _selfTransform.localEulerAngles.z;
            if (_dirWithRot)
            {
                if (_dirWithY)
                {
                    _eulerAngles = _selfTransform.position - _cameraTransform.position;
                    // Without _reverse, forward is the object-to-camera vector, so the object
                    // points at the camera.
                    _selfTransform.forward = _reverse ? _eulerAngles : -_eulerAngles;
                }
                else
                {
                    Vector3 flatDir = _selfTransform.position - _cameraTransform.position;
                    // Zeroing y keeps the object upright, so it turns only around the vertical
                    // axis.
                    flatDir.y = 0;
                    _selfTransform.forward = _reverse ? flatDir : -flatDir;
                }
            }
            else
            {
                if (_dirWithY)
                    _selfTransform.forward = _reverse ? _cameraTransform.forward : -_cameraTransform.forward;
                else
                {
                    if (_lastFrame != Time.frameCount)
                    {
                        Vector3 camForward = _cameraTransform.forward;
                        camForward.y = 0;
                        _flatCameraForward = camForward.normalized;
                    }
                    _selfTransform.forward = _reverse ? _flatCameraForward : -_flatCameraForward;
                }
            }
            _eulerAngles = _selfTransform.localEulerAngles;
            _eulerAngles.z = angle2View;
            // Example: a yaw of 90 with YawOffset 15 gives 105.
            _eulerAngles.y += _deltaAngle;
            _selfTransform.localEulerAngles = _eulerAngles;
        }

        void Start()
        {
            if (_runOnce)
            {
                Update();
                // Only this component is destroyed, so the object keeps its last rotation.
                Destroy(this);
            }
        }
    }
}
