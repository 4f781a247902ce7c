/*
 * Unity component that holds a battle card's UI references, ids and save data, with no logic.
 */
using UnityEngine;
using UnityEngine.UI;
namespace SoulsGame
{
	public class Ui_Battle_Card : MonoBehaviour
	{
		public CanvasGroup canvasGroup;
		public RawImage artImage;
		public Image frameImage;
		public Text titleText;
		public Text infoText;
		public int cardId;
		[HideInInspector]
		public int slotIndex;
		public Save_Card saveCard;
		/// <summary>
		/// The "as" cast yields null if this transform is not a RectTransform.
		/// </summary>
		public RectTransform Rect { get => transform as RectTransform; }
	}
}
