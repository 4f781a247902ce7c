/*
 * Holds references to one card reward slot's image, name, background, root object, cost text and
 * data.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
	public class Ui_Reward_CardSlot : MonoBehaviour {
		public RawImage				CardImage;
		public Text					CardName;
		public Image				CardBackground;
		public GameObject			CardRoot;
		public Text					CostText;
		public object				Data;
	}
}
