/*
 * Holds references to one item reward slot's icon, name, count text and root object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
	public class Ui_Reward_ItemSlot : MonoBehaviour {
		public RawImage				Icon;
		public Text					NameText;
		public Text					CountText;
		public GameObject			ItemRoot;
	}
}
