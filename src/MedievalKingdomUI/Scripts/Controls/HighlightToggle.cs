/*
 * Keeps a graphic's color matched to the Toggle on the same object: Start paints the current
 * state, then every value change swaps TargetGraphic between OnColor and OffColor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MedievalKingdomUI.Scripts.Controls
{
    [RequireComponent(typeof(Toggle))]
    public class HighlightToggle : MonoBehaviour
    {
        public Color OnColor;
        public Color OffColor;
        public Graphic TargetGraphic;

        void Start()
        {
            var toggle = GetComponent<Toggle>();
            // Set the color once here, because the listener added below only runs on later
            // changes.
            TargetGraphic.color = toggle.isOn ? OnColor : OffColor;
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        private void OnToggleValueChanged(bool isOn)
        {
            TargetGraphic.color = isOn ? OnColor : OffColor;
        }
    }
}
