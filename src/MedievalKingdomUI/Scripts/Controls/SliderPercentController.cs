/*
 * Writes a float into a UI Text label as a whole-number percentage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MedievalKingdomUI.Scripts.Controls
{
    public class SliderPercentController : MonoBehaviour
    {
        public Text ValueText;

        public void UpdatePercentValue(float value)
        {
            // F0 rounds to no decimals, so 42.6 shows as "43 %"; the value is not scaled.
            ValueText.text = string.Format("{0:F0} %", value);
        }
    }
}
