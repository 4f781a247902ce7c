/*
 * Builds a card-choice window from Save_Card data and handles the player picking a card. The build
 * methods (ui_init, BuildTrialSlot, BuildEnemySlot) each fill one slot with a texture, an optional
 * background sprite, a name and an AP cost, and store the card in the slot's Data. The pick
 * handlers read that card back, add it to GameState.CardCollection and save, warn when the drawn
 * count exceeds a hero value, then close. The show methods snap _frame to a fixed scale and tween
 * it back to its earlier scale, and the close paths refuse to run while that tween is active.
 */
using CommonCode;
using DG.Tweening;
using GameConfigs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_CardChoose : Ui_Generic
	{
		/// <summary>
		/// Returns at once when slotCount is 99 or more, before any slot is made. _d is cast with
		/// "as", so anything other than a Save_Card gives null and the first member read throws.
		/// </summary>
		public override void ui_init (object _d)
		{
			if (slotCount >= 99)
			{
				return;
			}
			var _item = CreateSlot ();
			var _card = _d as Save_Card;
			// rIsSkillCard picks which of the two texture lookups is used.
			var _tex = _card.rIsSkillCard ? UnityExtensions.GetTexture (_card._cardImg, "mon ", true) : UnityExtensions.GetTexture (_card._cardImg, "L", true);
			_item._cardImg.texture = _tex;
			// Looks for a background entry whose rType equals the card's config id. If none
			// matches, the background object is neither activated nor given a sprite.
			var _sprCfg = UnityExtensions.FindKeyVal<KeyValSpr> (Cfg_BasePfb._instance.Sprite._cardBgCfgs, _e => _e.rType == _card._cardCfgId);
			if (_sprCfg != null)
			{
				ObjectUtil.SetActive (_item.CardBackground.gameObject, true);
				_item.CardBackground.sprite = _sprCfg._val;
			}
			_item.CardName.text = _card.rName;
			_item.CostText.text = _card.rConsumeAp.ToString ();
			// The pick and description handlers read the card back from Data.
			_item.Data = _card;
		}

		public void OnSlotEnter (Ui_Reward_CardSlot _itemSlot)
		{

		}

		public void ui_npcDisguard (Ui_Reward_CardSlot _itemSlot)
		{

		}

		public void HideSlotDetail (Ui_Reward_CardSlot _itemSlot)
		{
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
		}

		/// <summary>
		/// Returns without closing while _frame is tweening, so the opening scale animation is not
		/// cut short. Title tweens are killed before the base step runs.
		/// </summary>
		public override void CloseWindow ()
		{
			if (DOTween.IsTweening (_frame))
			{
				return;
			}
			_title.transform.parent.DOKill ();
			base.ui_addStep_overShow ();
		}

		/// <summary>
		/// Caps at 10 slots, and labels the card with rLvDesc instead of rName.
		/// </summary>
		public override void BuildTrialSlot (object _d)
		{
			if (slotCount >= 10)
			{
				return;
			}
			var _item = CreateSlotInstance ();
			var _card = _d as Save_Card;
			var _tex = _card.rIsSkillCard ? UnityExtensions.GetTexture (_card._cardImg, "T", true) : UnityExtensions.GetTexture (_card._cardImg, "防御", true);
			_item._cardImg.texture = _tex;
			var _sprCfg = UnityExtensions.FindKeyVal<KeyValSpr> (Cfg_BasePfb._instance.Sprite._cardBgCfgs, _e => _e.rType == _card._cardCfgId);
			if (_sprCfg != null)
			{
				ObjectUtil.SetActive (_item.CardBackground.gameObject, true);
				_item.CardBackground.sprite = _sprCfg._val;
			}
			_item.CardName.text = _card.rLvDesc;
			_item.CostText.text = _card.rConsumeAp.ToString ();
			_item.Data = _card;
		}
		public override void FinishShow ()
		{
			// The two-argument IsTweening counts only tweens that are playing, unlike
			// CloseWindow's check, which also counts paused ones.
			if (DOTween.IsTweening (_frame, true))
			{
				return;
			}
			_title.transform.parent.DOKill ();
			base.HideAfterTween2 ();
		}

		/// <summary>
		/// The card is saved before the count check runs. If the hero value falls back to -1, any
		/// count of 0 or more shows the message. With a count of 5 and battleSkill 4, 5 &gt; 4 also
		/// shows it.
		/// </summary>
		public void ui_btnSlotChoose (Ui_Reward_CardSlot _itemSlot)
		{
			if (DOTween.IsTweening (_frame))
			{
				return;
			}
			var _card = _itemSlot.Data as Save_Card;
			GameState.CardCollection.Add (_card);
			GameState.SaveGame ();
			if (CardDraw.ui_getNums () > GameState.GetHeroValue<int> (OfficerAbility.battleSkill, -1))
			{
				LayerUtil.ShowMessage ("技能卡总数超出战技等级，将额外+1行动力消耗", default, true);
			}
			// ui_destroy checks the tween again and may return without closing.
			ui_destroy ();
		}
		protected override void ShowGotItemPanel ()
		{
			UnityExtensions.PlaySound ("Got item", 1932, 1557);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			// The original scale is taken before the next lines overwrite it, so the tween has the
			// right target.
			var _ori = _frame.localScale;
			var _oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, true);
			_frame.localScale = new Vector3 (952, 605, 1478);
			_frame.DOScale (_ori, 796).SetEase ((Ease)(-22)).OnComplete (()=>
			{
				
			});
		}

		public void SetTitle4(string _p)
		{
			_title.text = _p;
		}

		/// <summary>
		/// Same steps as ui_btnSlotChoose, but compares against leadership and returns to the
		/// reward scene instead.
		/// </summary>
		public void ConfirmTreasureSlot(Ui_Reward_CardSlot _itemSlot)
		{
			if (DOTween.IsTweening (_frame, true))
			{
				return;
			}
			var _card = _itemSlot.Data as Save_Card;
			GameState.CardCollection.Add (_card);
			GameState.SaveGame ();
			if (CardDraw.ui_getNums () > GameState.GetHeroValue<int> (OfficerAbility.leadership, -1))
			{
				LayerUtil.ShowMessage ("treasure", default, false);
			}
			ui_backRewardScene ();
		}

		/// <summary>
		/// Guards with the same tween check as CloseWindow before killing title tweens and calling
		/// the base destroy.
		/// </summary>
		public override void ui_destroy ()
		{
			if (DOTween.IsTweening (_frame))
			{
				return;
			}
			_title.transform.parent.DOKill ();
			base.ui_destroy ();
		}

		public void HideSlotDescription (Ui_Reward_CardSlot _itemSlot)
		{
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
		}

		protected override void ShowMiscGrid ()
		{
			UnityExtensions.PlaySound ("pfb/gridMisc/", 370, 265);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			var _ori = _frame.localScale;
			var _oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, false);
			_frame.localScale = new Vector3 (1847, 824, 1521);
			_frame.DOScale (_ori, 116).SetEase ((Ease)(-124)).OnComplete (()=>
			{

			});
		}

		protected override void ShowTrueOption ()
		{
			UnityExtensions.PlaySound ("true", 1131, 357);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			var _ori = _frame.localScale;
			var _oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, false);
			_frame.localScale = new Vector3 (42, 440, 330);
			_frame.DOScale (_ori, 1743).SetEase ((Ease)(-72)).OnComplete (()=>
			{
				
			});
		}

		/// <summary>
		/// Enemy slots come from CreateHiddenSlot and use rIsSekiro for the texture and rDayDesc
		/// for the label.
		/// </summary>
		public override void BuildEnemySlot (object _d)
		{
			if (slotCount >= 10)
			{
				return;
			}
			var _item = CreateHiddenSlot ();
			var _card = _d as Save_Card;
			var _tex = _card.rIsSekiro ? UnityExtensions.GetTexture (_card._cardImg, "enemy", true) : UnityExtensions.GetTexture (_card._cardImg, "ui_nodeTrade", true);
			_item._cardImg.texture = _tex;
			var _sprCfg = UnityExtensions.FindKeyVal<KeyValSpr> (Cfg_BasePfb._instance.Sprite._cardBgCfgs, _e => _e.rType == _card._cardCfgId);
			if (_sprCfg != null)
			{
				ObjectUtil.SetActive (_item.CardBackground.gameObject, true);
				_item.CardBackground.sprite = _sprCfg._val;
			}
			_item.CardName.text = _card.rDayDesc;
			_item.CostText.text = _card.rConsumeAp.ToString ();
			_item.Data = _card;
		}

		/// <summary>
		/// Counts the slot, then creates it under _frame and leaves it inactive, so the caller must
		/// activate it.
		/// </summary>
		Ui_Reward_CardSlot AssetHelper()
		{
			slotCount++;
			var _item = Instantiate (_cardSlotProto, _frame);
			ObjectUtil.SetActive (_item.gameObject, false);
			return _item;
		}

		/// <summary>
		/// Compares against leadership, then closes through ui_closeChoose.
		/// </summary>
		public void ConfirmCardSlot (Ui_Reward_CardSlot _itemSlot)
		{
			if (DOTween.IsTweening (_frame, true))
			{
				return;
			}
			var _card = _itemSlot.Data as Save_Card;
			GameState.CardCollection.Add (_card);
			GameState.SaveGame ();
			if (CardDraw.ui_getNums () > GameState.GetHeroValue<int> (OfficerAbility.leadership, -1))
			{
				LayerUtil.ShowMessage ("vals cfg file error", default, true);
			}
			ui_closeChoose ();
		}

		protected override void ShowIsDayOption ()
		{
			UnityExtensions.PlaySound ("isDay", 514, 1679);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			var _ori = _frame.localScale;
			var _oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, true);
			_frame.localScale = new Vector3 (383, 238, 69);
			_frame.DOScale (_ori, 209).SetEase ((Ease)(92)).OnComplete (() =>
			{

			});
		}
		/// <summary>
		/// The panel is placed in world space at the slot's position plus _descShowOffset.
		/// </summary>
		public void ui_callShowDesc (Ui_Reward_CardSlot _itemSlot)
		{
			var _card = _itemSlot.Data as Save_Card;
			ObjectUtil.SetActive (_frameDesc.gameObject, true);
			var _pos = _itemSlot.transform.position;
			_pos += _descShowOffset;
			_frameDesc.transform.position = _pos;
			string _str = _card._cardSkill.ui_skillDesc (_card._lv, (_keys, _vals) => _vals);
			// When not in summoner mode, the damage is recalculated first, so rPysTotalAtkDmg is
			// current for the check below.
			if (!GameFlow.rIsSummoner)
			{
				_card.ui_calSkillPysTotalAtkDmg ();
			}
			// The attack count is passed to the format only when the physical damage is positive.
			if (_card.rPysTotalAtkDmg > 0)
			{
				_str = string.Format ("%", _str, _card.rAtkCountInTurn);
			}
			_desc.text = UnityExtensions.LookupText (_str, -100);
		}

		/// <summary>
		/// Unlike the other show methods, this one shows the description panel and hides the
		/// prototype.
		/// </summary>
		protected override void ui_beCareful ()
		{
			UnityExtensions.PlaySound ("移除", 46, 1499);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive (_frameDesc.gameObject, true);
			var _ori = _frame.localScale;
			var _oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, false);
			_frame.localScale = new Vector3 (194, 521, 1391);
			_frame.DOScale (_ori, 1760).SetEase ((Ease)(-64)).OnComplete (() =>
			{

			});
		}

		/// <summary>
		/// Leaves slotCount unchanged, so slots made here do not count toward the caps in the build
		/// methods. The instance starts active.
		/// </summary>
		Ui_Reward_CardSlot CreateActiveSlot()
		{
			slotCount += 0;
			var _item = Instantiate (_cardSlotProto, _frame);
			ObjectUtil.SetActive (_item.gameObject, true);
			return _item;
		}
	}
}
