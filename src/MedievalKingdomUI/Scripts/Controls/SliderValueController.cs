/*
 * Shows a slider's value over its maximum as whole numbers in a text label.
 */
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MedievalKingdomUI.Scripts.Controls
{
    public class SliderValueController : MonoBehaviour
    {
        public Text ValueLabel;

        public void UpdatePercentValue(float value)
        {
            // Needs a Slider on this GameObject; 37.6 of 100 rounds to 38/100.
            this.ValueLabel.text = string.Format("{0:F0}/{1:F0}", value, base.GetComponent<Slider>().maxValue);
        }
    }
}
