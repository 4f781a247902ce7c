/*
 * Each frame, and in the editor because of ExecuteInEditMode, sets the Shadow's effectDistance
 * from the serialized offset passed through Rotate with the negated local z angle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Shadow))]
    public class Ex_UiShadowFix : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private Shadow _shadow;
        [SerializeField]
        private Vector2 _offset;
        private Transform _transform;
        /// <summary>
        /// Falls back to the required Shadow only when none was assigned, and caches the transform
        /// that Update reads.
        /// </summary>
        private void Awake()
        {
            if (_shadow == null)
            {
                _shadow = GetComponent<Shadow>();
            }
            _transform = this.transform;
        }

        #endregion

        #region Methods

        void Update()
        {
            // localEulerAngles.z is in degrees.
            var _angle = _transform.localEulerAngles.z;
            _shadow.effectDistance = _offset.Rotate(-_angle);
        }

        #endregion
    }
}
