/*
 * Trade slot widget that shows an item's picture, name, count and price, and on a pointer click
 * hands its item object to CardDraw.ShowItemDescription.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;

namespace SoulsGame
{
	/// <summary>
	/// 交易槽
	/// </summary>
	public class Ui_Trade_Slot : MonoBehaviour,  IPointerClickHandler 
	{
		/// <summary>
		/// 物品的图片
		/// </summary>
		public RawImage ItemImage;
		/// <summary>
		/// 名字
		/// </summary>
		public Text NameText;
		public Text CountText;
		/// <summary>
		/// 价格
		/// </summary>
		public Text PriceText;
		
		/// <summary>
		/// While this stays null, clicks on the slot do nothing.
		/// </summary>
		public Object ItemData;

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			Object a = ItemData;
			// An empty slot returns here, so no description opens.
			if (a == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(a);
		}
	}
}
