/*
 * Runs a card-choice panel: several open and exit animations, handlers that commit a picked card
 * to the save, slot builders that fill a card's visuals, and hover handlers that place and fill a
 * description box. Each animation first shows or hides the slot prototype, the description frame
 * (`_frameDesc`) and the title. It then snaps `_frame` to a fixed start scale and tweens it back
 * to the scale it had before. A `ChoiceContext` holding the owner and the title's original scale
 * goes to the tween's completion callback. The slot builders count against `slotCount` and store
 * the card in `slot.Data`, which the pick and hover handlers later read back.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using JsonFx.Json;
using DG.Tweening;

namespace SoulsGame {
	#region Class
	public partial class Ui_CardChoose : Ui_Generic {

		/// <summary>
		/// Has an empty body, so entering a slot through this handler changes nothing.
		/// </summary>
		public void OnSlotEnter(Ui_Reward_CardSlot cardSlot) {
		}

		/// <summary>
		/// Returns early while any tween on `_frame` exists; passing false to `IsTweening` makes
		/// paused tweens count too. Otherwise it stops tweens on the title's parent and runs the
		/// base refresh.
		/// </summary>
		public override void OnUiFocus()
		{
			if (DOTween.IsTweening (_frame, false)) {
				return;
			}
			_title.transform.parent.DOKill ();
			base.RefreshUi ();
		}

		protected override void OnExitPanel() {
			// The context outlives this method: it carries the owner and the title's original
			// scale to the completion callback that runs when the scale tween ends.
			ChoiceContext context = new ChoiceContext ();
			context.Owner = this;
			UnityExtensions.PlaySound ("dungeon 9 2", 29f, 1547f);
			ObjectUtil.SetActive (_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
			// The current scale must be read before the next assignments overwrite it, because it
			// is the tween's target; read afterwards, the tween would animate to the start value
			// itself.
			Vector3 oriScale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive (_title.transform.parent.gameObject, true);

			_frame.localScale = new Vector3 (1133, 92, 1913);
			// `DOScale` animates from the scale just set back to `oriScale` over a duration of 75.
			// The completion callback only fires if the tween finishes rather than being killed.
			_frame.DOScale (oriScale, 75).SetEase ((Ease)(-127)).OnComplete (context.OnScaleDone);
		}
		/// <summary>
		/// Clones the prototype under `_frame` and activates the clone. The counter step adds zero,
		/// so `slotCount` is not raised here, unlike `Create_CardSlot1` and `Create_CardSlot2`.
		/// </summary>
		Ui_Reward_CardSlot CreateCardSlot3(){
			slotCount += 0;
			var cardSlot = Instantiate (_cardSlotProto, _frame);
			ObjectUtil.SetActive (cardSlot.gameObject, true);
			return cardSlot;
		}
		/// <summary>
		/// Same pattern as `OnExitPanel`: shows the prototype and hides both the description frame
		/// and the title before scaling `_frame` back over 1700.
		/// </summary>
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
		/// <summary>
		/// Shows the prototype, the description frame and the title, then eases `_frame` back with
		/// `InCirc` over 1801.
		/// </summary>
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


		/// <summary>
		/// Commits the hovered card. Nothing happens while a tween on `_frame` is actively playing
		/// (true means paused tweens are ignored), so a pick cannot land mid-animation.
		/// </summary>
		public void SelectCardSound(Ui_Reward_CardSlot cardSlot) {
			if (DOTween.IsTweening (_frame, true)) {
				return;
			}
			// If `Data` is not a `Save_Card`, the `as` cast yields null, and that null is what
			// gets passed to `Add`.
			Save_Card cardData = cardSlot.Data as Save_Card;
			GameState.CardCollection.Add (cardData);
			// Saving happens right after adding, before the message or the refresh, so the pick is
			// persisted whatever the later steps do.
			GameState.SaveGame ();
			// Strict comparison: with a draw count of 5 and a leadership value of 4, 5 > 4 shows
			// the message; at a draw count of 4 it stays hidden.
			if (CardDraw.GetDrawCount () > GameState.GetHeroValue<int> (OfficerAbility.leadership, -1)) {
				LayerUtil.ShowMessage ("audio/snd/", default(Color), false);
			}
			RefreshUi ();
		}

		/// <summary>
		/// Writes straight into `_title.text`; `SetTitleText2`, `SetTitle2`, `SetCaption` and
		/// `SetHeaderText` do exactly the same.
		/// </summary>
		public void setTitle(string str ){
			_title.text = str;
		}
		/// <summary>
		/// Same commit flow as `SelectCardSound`, but the threshold is the hero's `battleSkill`
		/// value, and it ends by calling `Set_MergeData` instead of refreshing.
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

		/// <summary>
		/// Same commit flow, using the `battleSkill` threshold, and ends with `FinishChoice`.
		/// </summary>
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
		/// <summary>
		/// Hides the description box when the pointer leaves a slot, whichever handler showed it.
		/// </summary>
		public void OnSlotExit(Ui_Reward_CardSlot cardSlot) {
			ObjectUtil.SetActive (_frameDesc.gameObject, false);
		}

		/// <summary>
		/// Hides the prototype and shows the description frame and title before the scale tween.
		/// </summary>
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
		/// <summary>
		/// Shows the prototype and description frame, hides the title, and tweens over 662.
		/// </summary>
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
		/// <summary>
		/// Hides the prototype, the description frame and the title, so only `_frame` itself
		/// animates.
		/// </summary>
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
		/// <summary>
		/// Same commit flow with the `leadership` threshold. Its message call passes true as the
		/// last flag, unlike the other pick handlers, and it then closes the choice.
		/// </summary>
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
		/// <summary>
		/// Clones and activates a slot and raises `slotCount` by one, so repeated calls move toward
		/// the limits checked by the binders.
		/// </summary>
		Ui_Reward_CardSlot Create_CardSlot1(){
			slotCount += 1;
			var cardSlot = Instantiate (_cardSlotProto, _frame);
			ObjectUtil.SetActive (cardSlot.gameObject, true);
			return cardSlot;
		}
		/// <summary>
		/// Shows the prototype, hides the description frame and title, and uses the shortest
		/// duration here, 25.
		/// </summary>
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
		/// <summary>
		/// Shows the prototype and description frame, hides the title, and eases back with
		/// `OutBack`, which overshoots the target before settling.
		/// </summary>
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
		/// <summary>
		/// Identical to `Create_CardSlot1`: it clones, activates and counts one slot.
		/// </summary>
		Ui_Reward_CardSlot Create_CardSlot2(){
			slotCount += 1;
			var cardSlot = Instantiate (_cardSlotProto, _frame);
			ObjectUtil.SetActive (cardSlot.gameObject, true);
			return cardSlot;
		}
		/// <summary>
		/// Builds one slot for a card unless `slotCount` has already reached 10. `CreateCardSlot`
		/// does not change `slotCount`, so this gate only moves when other code raises the counter.
		/// </summary>
		public override void ShowCard(object data) {
			CardBgMatcher matcher = new CardBgMatcher ();
			if (slotCount >= 10) {
				return;
			}
			Ui_Reward_CardSlot cardSlot = CreateCardSlot ();
			matcher.card = data as Save_Card;
			// Skill cards and other cards load the texture through different lookup arguments,
			// including a different final flag.
			Texture2D texture = matcher.card.rIsSkillCard ? UnityExtensions.GetTexture (matcher.card._cardImg, "x{0}", true) : UnityExtensions.GetTexture (matcher.card._cardImg, "New Sprite Sheet", false);
			cardSlot.CardIcon.texture = texture;
			// The matcher holds the card so its `MatchesCard` predicate can test each background
			// config. If none matches, the background keeps whatever sprite and active state it
			// already had.
			CommonCode.KeyValSpr background = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr> (Cfg_BasePfb.GetInstance ().Sprite._cardBgCfgs, matcher.MatchesCard);
			if (background != null) {
				ObjectUtil.SetActive (cardSlot.CardBackground.gameObject, true);
				cardSlot.CardBackground.sprite = background._val;
			}
			cardSlot.CardName.text = matcher.card.GetName ();
			cardSlot.CostText.text = matcher.card.GetCost ().ToString ();
			// `Data` is set last; the pick and hover handlers read the card back from this field.
			cardSlot.Data = matcher.card;
		}

        /// <summary>
        /// Unlike the other pick handlers, it uses the one-argument `IsTweening` overload, so a
        /// paused tween on `_frame` also blocks the pick. It compares `GetCardCount` against the
        /// `leadership` value, then calls `_cache`.
        /// </summary>
        public void PickLeaderCard(Ui_Reward_CardSlot slot)
        {
            if (DOTween.IsTweening(_frame))
            {
                return;
            }

            var savedCard = slot.Data as Save_Card;
            GameState.CardCollection.Add(savedCard);
            GameState.SaveGame();
            
            if (CardDraw.GetCardCount() > GameState.GetHeroValue<int>(OfficerAbility.leadership, -1))
            {
                LayerUtil.ShowMessage("", default(Color), false);
            }
            _cache();
        }

        /// <summary>
        /// Returns an inactive clone under `_frame` and leaves `slotCount` untouched.
        /// </summary>
        private Ui_Reward_CardSlot CreateCardSlot()
        {
            var slot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        /// <summary>
        /// Only shows the description frame; its position and text are left as the last hover
        /// handler set them.
        /// </summary>
        public void RevealDescFrame(Ui_Reward_CardSlot slot)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
        }

        /// <summary>
        /// Hides the prototype and description frame, shows the title, and tweens over 1545 with
        /// `InOutFlash` before the context's completion callback runs.
        /// </summary>
        protected override void PlayEnterAnimation()
        {
            var context = new ChoiceContext();
            context.Owner = this;
            UnityExtensions.PlaySound("bt", 704, 1426);
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            

            var originScale = _frame.localScale;
            context.oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
            _frame.localScale = new Vector3(1547, 1867, 1073);
            _frame
                .DOScale(originScale, 1545)
                .SetEase(Ease.InOutFlash)
                .OnComplete(context.yq);
        }

        public void SetTitle2(string s)
        {
            _title.text = s;
        }

        /// <summary>
        /// Commits the slot's card like the pick handlers: it ignores paused tweens, compares
        /// `GetCardCount` to the `battleSkill` value, and finishes with `_closeQuiet`.
        /// </summary>
        public void ui_onSlotEnter1(Ui_Reward_CardSlot slot)
        {
            if (DOTween.IsTweening(_frame, true))
            {
                return;
            }

            var savedCard = slot.Data as Save_Card;
            GameState.CardCollection.Add(savedCard);
            GameState.SaveGame();

            if (CardDraw.GetCardCount() > GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1))
            {
                LayerUtil.ShowMessage("", default(Color), false);
            }
            _closeQuiet();
        }

        /// <summary>
        /// Places the description box at the slot's world position plus `_descShowOffset` and fills
        /// it from the card's skill description at the card's level, but sets the box inactive
        /// rather than visible.
        /// </summary>
        public void ShowCardDesc(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            var desc = context.card._cardSkill.describeSkill(context.card._lv, context.ys);
            // The attribute cache is only refreshed outside battle, and only after the description
            // string was already built.
            if (!GameFlow.IsInBattle)
            {
                context.card.cacheArsAttr();
            }

            // The usage suffix is applied only when the card has uses left; at zero, the plain
            // description is kept.
            if (context.card.usageLeft() > 0)
            {
                desc = string.Format("Horizontal", desc, context.card.usageTotal());
            }

            _desc.text = UnityExtensions.LookupText(desc, 67);
        }

        /// <summary>
        /// Mirrors `ShowCardDesc` with the range description, the range cache and `usageRange`, and
        /// also leaves the box inactive.
        /// </summary>
        public void ShowRangeDesc(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            var desc = context.card._cardSkill.skillRangeDesc(context.card._lv, context.ys);
            if (!GameFlow.IsInBattle)
            {
                context.card.cacheRangeAttr();
            }

            if (context.card.usageLeft() > 0)
            {
                desc = string.Format("range", desc, context.card.usageRange());
            }

            _desc.text = UnityExtensions.LookupText(desc, 107);
        }

        /// <summary>
        /// Same effect as `RevealDescFrame`.
        /// </summary>
        public void ShowDescFrame(Ui_Reward_CardSlot slot)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
        }

        public void SetCaption(string s)
        {
            _title.text = s;
        }

        /// <summary>
        /// Has an empty body, so this handler does nothing.
        /// </summary>
        public void ui_onSlotEnter4(Ui_Reward_CardSlot slot)
        {
        }

        /// <summary>
        /// Binder with a limit of 30 slots that uses `CreateSlotHidden`. When a background matches,
        /// its sprite is assigned but its object is set inactive, so the sprite is not visible.
        /// </summary>
        public override void BindCardSlot(object o)
        {
            var matcher = new CardBgMatcher();
            if (slotCount >= 30)
            {
                return;
            }
            var slot = CreateSlotHidden();
            matcher.card = o as Save_Card;
            var icon = matcher.card.rIsSkillCard ? UnityExtensions.GetTexture(matcher.card._cardImg, "ui_recruit", false) : UnityExtensions.GetTexture(matcher.card._cardImg, "", false);
            slot.icon.texture = icon;
            
            var spr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.getDefault().Sprite._cardBgCfgs, matcher.yr);
            if (spr != null)
            {
                ObjectUtil.SetActive(slot.CardBackground.gameObject, false);
                slot.CardBackground.sprite = spr._val;
            }
            slot.CardName.text = matcher.card.getDisplayName();
            slot.CostText.text = matcher.card.getCost().ToString();
            slot.Data = matcher.card;
        }

        /// <summary>
        /// Inactive clone under `_frame` with no change to `slotCount`.
        /// </summary>
        private Ui_Reward_CardSlot CreateSlotInstance()
        {
            var slot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        /// <summary>
        /// Shows the description box at the slot offset with the card's tavern description. The
        /// format step runs only when the tavern level is above 1, so levels 0 and 1 keep the plain
        /// text.
        /// </summary>
        public void ui_onSlotEnter2(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            var desc = context.card._cardSkill.skillTavernDesc(context.card._lv, context.ys);
            if (!GameFlow.IsInBattle)
            {
                context.card.cacheTavernAttr();
            }

            if (context.card.tavernLevel() > 1)
            {
                desc = string.Format("tavernSlotFlag", desc, context.card.usageTotal());
            }

            _desc.text = UnityExtensions.LookupText(desc, 58);
        }

        /// <summary>
        /// Shows the box with the skill description. The trade suffix applies only when
        /// `tradeCount()` is positive, and outside battle the trade cache is refreshed first.
        /// </summary>
        public void ShowTradeDesc(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            var desc = context.card._cardSkill.skillDesc(context.card._lv, context.ys);
            if (!GameFlow.IsInBattle)
            {
                context.card.cacheTradeAttr();
            }

            if (context.card.tradeCount() > 0)
            {
                desc = string.Format("ui_trade", desc, context.card.tradeValue());
            }

            _desc.text = UnityExtensions.LookupText(desc, -20);
        }

        public void HideDescFrame(Ui_Reward_CardSlot slot)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
        }

        /// <summary>
        /// Same visibility as `PlayEnterAnimation`, with a different start scale, a duration of
        /// 1913 and an ease given as an integer cast.
        /// </summary>
        protected override void _onOpen4()
        {
            var context = new ChoiceContext();
            context.Owner = this;
            UnityExtensions.PlaySound("stop", 1556, 42);
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            

            var originScale = _frame.localScale;
            context.oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
            _frame.localScale = new Vector3(754, 937, 564);
            _frame
                .DOScale(originScale, 1913)
                .SetEase((Ease)45)
                .OnComplete(context.yq);
        }

        /// <summary>
        /// Binder with a limit of 10 slots. The name comes from `rName` and the cost text from
        /// `getLevelValue()` rather than a cost getter; a matched background stays inactive, as in
        /// `BindCardSlot`.
        /// </summary>
        public override void BindCardData(object o)
        {
            var matcher = new CardBgMatcher();
            if (slotCount >= 10)
            {
                return;
            }
            var slot = CreateSlotHidden();
            matcher.card = o as Save_Card;
            var icon = matcher.card.rIsSkillCard ? UnityExtensions.GetTexture(matcher.card._cardImg, "0.25%25, 0.5%50, 1%25", true) : UnityExtensions.GetTexture(matcher.card._cardImg, "Chunk ", false);
            slot.icon.texture = icon;

            var spr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.getCurrent().Sprite._cardBgCfgs, matcher.yr);
            if (spr != null)
            {
                ObjectUtil.SetActive(slot.CardBackground.gameObject, false);
                slot.CardBackground.sprite = spr._val;
            }
            slot.CardName.text = matcher.card.rName;
            slot.CostText.text = matcher.card.getLevelValue().ToString();
            slot.Data = matcher.card;
        }

        public void SetHeaderText(string s)
        {
            _title.text = s;
        }

        /// <summary>
        /// Raises `slotCount` before cloning and returns the clone active.
        /// </summary>
        private Ui_Reward_CardSlot CreateHiddenSlot()
        {
            slotCount++;
            var slot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, true);
            return slot;
        }
	}
	#endregion
}
