/*
 * Shows the option string matching a whole-number slider position, sizing the slider to the option
 * count at start or hiding itself if unconfigured.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MedievalKingdomUI.Scripts.Controls
{
    public class SliderStepController : MonoBehaviour
    {
        public Text ValueLabel;

        public Slider StepSlider;

        public string[] Options;

        public void UpdatePercentValue(float value)
        {
            ValueLabel.text = Options[(int)value];
        }

        private void Start()
        {
            if (ValueLabel == null || StepSlider == null || Options == null || Options.Length == 0)
            {
                base.gameObject.SetActive(value: false);
                return;
            }
            // With three options maxValue becomes 2, so positions 0, 1 and 2 each index an option
            // in UpdatePercentValue.
            StepSlider.maxValue = Options.Length - 1;
            StepSlider.wholeNumbers = true;
        }
    }
}
