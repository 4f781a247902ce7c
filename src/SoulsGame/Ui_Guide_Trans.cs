/*
 * Registers this object's transform with Ui_Guide on Awake and removes it on destroy, keyed by
 * _id, or by the object name when _id is empty.
 */
using UnityEngine;

namespace SoulsGame {
    public class Ui_Guide_Trans : MonoBehaviour {
        [SerializeField]
        private string _id;
        void OnDestroy() {
            // The key must match the one from Awake, so renaming the object in between would make
            // this removal use a different key.
            Ui_Guide.remove(UnityExtensions.IsEmpty(_id) ? name : _id);
        }
        void Awake() {
            Ui_Guide.AddTarget(UnityExtensions.IsEmpty(_id) ? name : _id, transform);
        }
        public Ui_Guide_Trans() {
        }
    }
}
