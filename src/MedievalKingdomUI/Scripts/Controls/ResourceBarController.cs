/*
 * Writes a fill level into the material of an assigned UI image, doing nothing when no image is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MedievalKingdomUI.Scripts.Controls {
    public class ResourceBarController : MonoBehaviour {
        /// <summary>
        /// Looked up once, so each update passes an integer ID rather than the property name.
        /// </summary>
        private static readonly int FillLevelId = Shader.PropertyToID("_FillLevel");

        public Image FillImage;

        public ResourceBarController() {
        }

        public void ApplyValue(float value) {
            if (FillImage == null) {
                return;
            }
            
            FillImage.material.SetFloat(FillLevelId, value);
        }
    }
}
