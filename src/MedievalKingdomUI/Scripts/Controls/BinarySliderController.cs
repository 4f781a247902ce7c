/*
 * Shows an on/off setting as a slider, label text and label color, which Turn sets together; Start
 * disables the object unless two labels, two colors and both controls are present.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace MedievalKingdomUI.Scripts.Controls
{
  public class BinarySliderController: MonoBehaviour
  {
    public Text  ValueLabel;
    public Slider ValueSlider;
    public string[] Labels;
    public Color[] Colors;

    void Start()
    {
      if (Labels.Length != 2 || Colors.Length != 2 || ValueLabel == null || ValueSlider == null)
         gameObject.SetActive(false);
    }

    public void Turn(bool isOn)
    {
      int index;
      index = isOn ? 1 : 0;
      // Off writes 0, not minValue; on writes maxValue.
      this.ValueSlider.value = this.ValueSlider.maxValue * index;
      this.ValueLabel.text = this.Labels[index];
      this.ValueLabel.color = this.Colors[index];
    }
  }
}
