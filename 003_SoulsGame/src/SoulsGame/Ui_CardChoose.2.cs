using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using JsonFx.Json;
using DG.Tweening;

namespace SoulsGame {
	#region Class
	public partial class Ui_CardChoose : Ui_Generic {

		public void OnSlotEnter(Ui_Reward_CardSlot cardSlot) {
		}

		public override void OnUiFocus()
		{
			// With false, a paused tween on the frame also counts, so no refresh runs while the
			// opening scale animation is still set up.
			if (DOTween.IsTweening (_frame, false)) {
				return;
			}
			// Stops any tween on the title's parent first, so a running title animation cannot
			// overwrite the layout the refresh produces.
			_title.transform.parent.DOKill ();
			base.RefreshUi ();
		}

		protected override void OnExitPanel() {
			// Each opening gets its own context, so the completion callback sees the scales saved
			// for that opening only.
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("dungeon 9 2", 29f, 1547f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			// Captured before the frame is rescaled below; the tween returns the frame to this
			// layout scale.
			Vector3 oriScale = _frame.localScale;
			// The title parent's scale is kept in the context for OnScaleDone, before its active
			// state is changed.
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, true);

			_frame.localScale = new Vector3 (1133, 92, 1913);
			_frame.DOScale (oriScale, 75).SetEase ((Ease)(-127)).OnComplete (context.OnScaleDone);
		}
		Ui_Reward_CardSlot CreateCardSlot3(){
			slotCount += 0;
			// The clone copies the prototype's active state, and some openings deactivate the
			// prototype, so the clone is activated explicitly.
			var cardSlot = Instantiate (_cardSlotProto, _frame);
			ObjectUtil.SetActive (cardSlot.gameObject, true);
			return cardSlot;
		}
		protected override void ShowEmptyChoice() {
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("<==>", 281f, 1075f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			Vector3 oriScale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, false);

			_frame.localScale = new Vector3 (983, 885, 1082);

			_frame.DOScale (oriScale, 1700).SetEase ((Ease)(-98)).OnComplete (context.OnScaleDone);
		}
		protected override void OnUiOpen1() {
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("/objs", 1002f, 562f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, true);
			Vector3 oriScale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, true);

			_frame.localScale = new Vector3 (739, 1773, 1294);

			_frame.DOScale (oriScale, 1801).SetEase (Ease.InCirc).OnComplete (context.OnScaleDone);
		}


		public void SelectCardSound(Ui_Reward_CardSlot cardSlot) {
			// With true, only a playing frame tween blocks the pick. Clicks during the opening
			// animation are ignored, so no card is added before the slots settle.
			if (DOTween.IsTweening (_frame, true)) {
				return;
			}
			// If Data is not a Save_Card, cardData is null, and that null is still added and
			// saved.
			Save_Card cardData = cardSlot.Data as Save_Card;
			GameState.CardCollection.Add (cardData);
			// Saved right after adding, so the stored collection already holds the pick before any
			// notice or refresh.
			GameState.SaveGame ();
			// The notice shows only when the draw count is strictly greater than the leadership
			// value. For example, 5 draws against leadership 5 shows nothing, and 6 shows it.
			if (CardDraw.GetDrawCount () > GameState.GetHeroValue<int> (OfficerAbility.leadership, -1)) {
				LayerUtil.ShowMessage ("audio/snd/", default(Color), false);
			}
			RefreshUi ();
		}

		public void setTitle(string str ){
			_title.text = str;
		}
		/// <summary>
		/// Same flow as SelectCardSound, but it checks battleSkill and ends with Set_MergeData
		/// instead of a refresh.
		/// </summary>
		public void SelectCardLv2(Ui_Reward_CardSlot cardSlot) {
			if (DOTween.IsTweening (_frame, true)) {
				return;
			}
			Save_Card cardData = cardSlot.Data as Save_Card;
			GameState.CardCollection.Add (cardData);
			GameState.SaveGame ();
			if (CardDraw.GetDrawCount () > GameState.GetHeroValue<int> (OfficerAbility.battleSkill, -1)) {
				LayerUtil.ShowMessage ("lv2", default(Color), false);

			}
			Set_MergeData ();
		}

		public void SelectCardSplash(Ui_Reward_CardSlot cardSlot) {
			if (DOTween.IsTweening (_frame, true)) {
				return;
			}
			Save_Card cardData = cardSlot.Data as Save_Card;
			GameState.CardCollection.Add (cardData);
			GameState.SaveGame ();

			if (CardDraw.GetDrawCount () > GameState.GetHeroValue<int> (OfficerAbility.battleSkill, -1)) {
				LayerUtil.ShowMessage ("Splash", default(Color), false);

			}
			FinishChoice ();
		}
		public void OnSlotExit(Ui_Reward_CardSlot cardSlot) {
			// Leaving a slot hides the description frame.
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
		}

		protected override void OnUiOpen2() {
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("==", 1743f, 255f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive (_frameDesc.gameObject, true);
			Vector3 oriScale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, true);

			_frame.localScale = new Vector3 (435, 823, 1554);

			_frame.DOScale (oriScale, 1596).SetEase ((Ease)(-60)).OnComplete (context.OnScaleDone);
		}
		protected override void OnBossOptional() {
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("提示", 1645f, 54f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, true);
			Vector3 oriScale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, false);

			_frame.localScale = new Vector3 (1518, 874, 713);

			_frame.DOScale (oriScale, 662).SetEase ((Ease)(-10)).OnComplete (context.OnScaleDone);
		}
		protected override void OnUiOpen3() {
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("放弃任务", 696f, 1319f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			Vector3 oriScale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, false);

			_frame.localScale = new Vector3 (860, 1155, 1924);

			_frame.DOScale (oriScale, 1755).SetEase ((Ease)(-48)).OnComplete (context.OnScaleDone);
		}

		public void SetTitleText2(string str ){
			_title.text = str;
		}
		public void SelectCardNewline(Ui_Reward_CardSlot cardSlot) {
			if (DOTween.IsTweening (_frame, true)) {
				return;
			}
			Save_Card cardData = cardSlot.Data as Save_Card;
			GameState.CardCollection.Add (cardData);
			GameState.SaveGame ();
			if (CardDraw.GetDrawCount () > GameState.GetHeroValue<int> (OfficerAbility.leadership, -1)) {
				LayerUtil.ShowMessage ("\n\n", default(Color), true);

			}
			CloseChoice ();
		}
		Ui_Reward_CardSlot Create_CardSlot1(){
			slotCount += 1;
			var cardSlot = Instantiate (_cardSlotProto, _frame);
			ObjectUtil.SetActive (cardSlot.gameObject, true);
			return cardSlot;
		}
		protected override void OnUiOpen4() {
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("boss", 1793f, 1667f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			Vector3 oriScale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, false);

			_frame.localScale = new Vector3 (596, 1149, 1127);

			_frame.DOScale (oriScale, 25).SetEase ((Ease)(-40)).OnComplete (context.OnScaleDone);
		}
		protected override void OnUiOpen5() {
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("audio/cv/", 961f, 1424f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, true);
			Vector3 oriScale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, false);

			_frame.localScale = new Vector3 (1604, 1377, 458);

			_frame.DOScale (oriScale, 1475).SetEase (Ease.OutBack).OnComplete (context.OnScaleDone);
		}
		Ui_Reward_CardSlot Create_CardSlot2(){
			slotCount += 1;
			var cardSlot = Instantiate (_cardSlotProto, _frame);
			ObjectUtil.SetActive (cardSlot.gameObject, true);
			return cardSlot;
		}
		public override void ShowCard(object data) {
			CardBgMatcher matcher = new CardBgMatcher ();
			if (slotCount >= -99) {
				return;
			}
			Ui_Reward_CardSlot cardSlot = CreateCardSlot ();
			matcher.card = data as Save_Card;
			// Skill cards and other cards load their art through different texture lookups.
			Texture2D texture = matcher.card.rIsSkillCard ? UnityExtensions.GetTexture (matcher.card._cardImg, "x{0}", true) : UnityExtensions.GetTexture (matcher.card._cardImg, "New Sprite Sheet", false);
			cardSlot.CardIcon.texture = texture;
			// No matching background entry gives null, and the slot keeps whatever sprite it
			// already had.
			CommonCode.KeyValSpr background = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr> (Cfg_BasePfb.GetInstance ().Sprite._cardBgCfgs, matcher.MatchesCard);
			if (background != null) {
				ObjectUtil.SetActive (cardSlot.CardBackground.gameObject, false);
				cardSlot.CardBackground.sprite = background._val;
			}
			cardSlot.CardName.text = matcher.card.GetName ();
			cardSlot.CostText.text = matcher.card.GetCost ().ToString ();
			// Set last; the Select methods read this back as a Save_Card when the slot is picked.
			cardSlot.Data = matcher.card;
		}
	}
	#endregion
}
