using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Collect : Ui_Generic
	{
		protected override void HidePrototypeSlot()
		{
			// The template is kept inactive so it never appears as an item itself.
			this._itemSlotProto.gameObject.SetActive( false );
		}

		private Ui_Collect_ItemSlot InstantiateSlotShown()
		{
			// The clone goes under the template's parent so it joins the same layout. It copies
			// the template's inactive state, so it must be activated here to show.
			Ui_Collect_ItemSlot itemSlot = Object.Instantiate( this._itemSlotProto, this._itemSlotProto.transform.parent );
			itemSlot.gameObject.SetActive( true );
			return itemSlot;
		}

		protected override void HidePrototypeSlotOnExit()
		{
			this._itemSlotProto.gameObject.SetActive( false );
		}

		public void RefreshCollectSlots()
		{
			PlayFadeIn3();
		}

		private void ShowLoadingScreen()
		{
			Ui_Loading.StartFade( Color.black, new System.Action( this.OnLoadingCovered ), new System.Action( GameContext.ResumeAfterLoading ), true, 550f, 336f );
		}

		private void ShowLoadingQuick()
		{
			Ui_Loading.ShowWithCallbacks( Color.black, new System.Action( this.OnQuickLoadingCovered ), new System.Action( GameContext.ResumeAfterLoading ), true, 199f, 753f );
		}

		private Ui_Collect_ItemSlot InstantiateSlotCollapsed()
		{
			Ui_Collect_ItemSlot itemSlot = Object.Instantiate( this._itemSlotProto, this._itemSlotProto.transform.parent );
			// Set explicitly so the slot stays hidden whatever state the template is in.
			itemSlot.gameObject.SetActive( false );
			return itemSlot;
		}

		private void ShowLoadingFade2()
		{
			Ui_Loading.StartFadeSequence( Color.black, new System.Action( this.HidePanel ), new System.Action( GameContext.ResumeAfterLoading ), true, 1990f, 1023f );
		}

		protected override void HidePrototypeSlotOnDisable()
		{
			this._itemSlotProto.gameObject.SetActive( false );
		}
	}
}
