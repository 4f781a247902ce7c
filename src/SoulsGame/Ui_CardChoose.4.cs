/*
 * Runs a card-choice panel: it builds card slots from a prototype under `_frame`, fills each from
 * a `Save_Card`, and places a description popup next to a chosen slot. The three opening methods
 * set `_frame` to a fixed scale and tween it back to its stored scale. The close, hide and destroy
 * overrides return early while `_frame` is tweening, stop the tweens on the title's parent, then
 * hand off to the base class. `slotCount` is shared state: RefreshCard stops adding slots once it
 * reaches 10, and most slot factories increase it. Picking a card adds it to the saved collection,
 * may show a message, and destroys the panel.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_CardChoose : Ui_Generic
    {
        /// <summary>
        /// Shows the upgrade description above a slot, at the slot's world position plus
        /// `_descShowOffset`. `pSlot.Data` must hold a `Save_Card`, because the `as` cast gives
        /// null otherwise and the next member access throws. The text is taken from `local_getDesc`
        /// at the card's `_lv`. The advance JSON is initialised only while
        /// `GameFlow.IS_Advance_Loaded` is false, and the text is reformatted only when
        /// `is_elite()` is above zero.
        /// </summary>
        public void ui_init_desc_upgrade(Ui_Reward_CardSlot pSlot)
        {
            CardDescContext ctx = new CardDescContext();
            ctx.card = pSlot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            Vector3 pos = pSlot.transform.position + _descShowOffset;
            _frameDesc.transform.position = pos;
            string desc = ctx.card._cardSkill.local_getDesc(ctx.card._lv, ctx.ys);
            if (!GameFlow.IS_Advance_Loaded)
            {
                ctx.card.initJson_AdvanceSprite();
            }
            if (ctx.card.is_elite() > 0)
            {
                desc = string.Format("elite", desc, ctx.card.str_advanceDesc());
            }
            _desc.text = UnityExtensions.LookupText(desc, -76);
        }

        /// <summary>
        /// Opens the panel with the slot prototype visible and the description frame and title
        /// hidden.
        /// </summary>
        protected override void ui_createStart()
        {
            ChoiceContext ctx = new ChoiceContext();
            ctx.Owner = this;
            UnityExtensions.PlaySound("iconGlow", 830f, 38f);
            ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            Vector3 oriSc = _frame.localScale;
            /// title
            ctx.oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
            _frame.localScale = new Vector3(1804f, 1414f, 1038f);
            _frame.DOScale(oriSc, 222f).SetEase((Ease)(-73)).OnComplete(ctx.yq);
        }

        /// <summary>
        /// Adds one card slot for `pData`, up to a cap. When `slotCount` is 9, a call creates the
        /// tenth slot; every later call returns at once.
        /// </summary>
        public override void RefreshCard(object pData)
        {
            CardBgMatcher ctx = new CardBgMatcher();
            if (slotCount >= 10)
            {
                return;
            }
            // The slot counts toward the cap as soon as it is created, even if a later step
            // throws. It stays inactive, since nothing here turns it on.
            Ui_Reward_CardSlot newSlot = CreateSlotHidden();
            ctx.card = pData as Save_Card;
            Texture2D img = null;
            // `is_Diff()` decides which texture lookup is used and what is passed as the third
            // argument.
            if (ctx.card.is_Diff())
            {
                img = UnityExtensions.GetTexture(ctx.card._cardImg, "tex/ui/", true);
            }
            else
            {
                img = UnityExtensions.GetTexture(ctx.card._cardImg, "Horizontal", false);
            }
            newSlot._imgIcon.texture = img;
            // When no background entry matches, the background object keeps whatever state and
            // sprite the prototype had.
            CommonCode.KeyValSpr resultBg = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.BaseConfig().Sprite._cardBgCfgs, ctx.yr);
            if (resultBg != null)
            {
                ObjectUtil.SetActive(newSlot.CardBackground.gameObject, true);
                newSlot.CardBackground.sprite = resultBg._val;
            }
            newSlot.CardName.text = ctx.card.str_title();
            newSlot.CostText.text = ctx.card.lv().ToString();
            // `Data` is set last; the description and pick handlers later read it back with an `as
            // Save_Card` cast.
            newSlot.Data = ctx.card;
        }

        /// <summary>
        /// Same flow as the upgrade description, but it uses `local_getDescBase`. It reformats only
        /// when `upgrade_count()` is above 1, so a count of 1 keeps the plain text.
        /// </summary>
        public void ShowBaseDesc(Ui_Reward_CardSlot pSlot)
        {
            CardDescContext ctx = new CardDescContext();
            ctx.card = pSlot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            Vector3 pos = pSlot.transform.position + _descShowOffset;
            _frameDesc.transform.position = pos;
            string desc = ctx.card._cardSkill.local_getDescBase(ctx.card._lv, ctx.ys);
            if (!GameFlow.IS_Advance_Loaded)
            {
                ctx.card.initJson_Base();
            }
            if (ctx.card.upgrade_count() > 1)
            {
                desc = string.Format("", desc, ctx.card.extra_count());
            }
            _desc.text = UnityExtensions.LookupText(desc, 71);
        }

        /// <summary>
        /// Opening variant that hides the slot prototype and shows the description frame. The title
        /// stays hidden and `_frame` grows back from a fixed scale.
        /// </summary>
        protected override void ShowNoInitPanel()
        {
            ChoiceContext ctx = new ChoiceContext();
            ctx.Owner = this;
            UnityExtensions.PlaySound("no init state : ", 1584f, 232f);
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            Vector3 oriSc = _frame.localScale;
            /// title
            ctx.oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
            _frame.localScale = new Vector3(1295f, 967f, 1930f);
            _frame.DOScale(oriSc, 924f).SetEase((Ease)(-5)).OnComplete(ctx.yq);
        }

        /// <summary>
        /// Passing true to `IsTweening` blocks only while a `_frame` tween is actually playing. The
        /// title tweens are killed without completing, so they stop where they are.
        /// </summary>
        public override void HidePanel()
        {
            if (DOTween.IsTweening(_frame, true))
            {
                return;
            }
            DOTween.Kill(_title.transform.parent, false);
            base.ui_closeUi();
        }

        /// <summary>
        /// Description built from `local_getDescFull`. The text is reformatted with `stack_count()`
        /// only when `rUsageLeft` is above 1.
        /// </summary>
        public void ShowUsageDesc(Ui_Reward_CardSlot pSlot)
        {
            CardDescContext ctx = new CardDescContext();
            ctx.card = pSlot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            Vector3 pos = pSlot.transform.position + _descShowOffset;
            _frameDesc.transform.position = pos;
            string desc = ctx.card._cardSkill.local_getDescFull(ctx.card._lv, ctx.ys);
            if (!GameFlow.IS_Advance_Loaded)
            {
                ctx.card.initJson_Usage();
            }
            if (ctx.card.rUsageLeft > 1)
            {
                desc = string.Format(")\n", desc, ctx.card.stack_count());
            }
            _desc.text = UnityExtensions.LookupText(desc, 64);
        }

        /// <summary>
        /// Ignores the pick while any tween exists on `_frame`, so a click during the opening
        /// animation does nothing.
        /// </summary>
        public void OnCardPicked(Ui_Reward_CardSlot pSlot)
        {
            if (DOTween.IsTweening(_frame, false))
            {
                return;
            }
            Save_Card card = pSlot.Data as Save_Card;
            // The card is added and the game is saved before the skill-count check, so the message
            // check already counts the new card.
            GameState.CardCollection.Add(card);
            GameState.SaveGame();

            // For example, if `CountBattleSkills()` returns 5 and the hero value is 4, the message
            // is shown before the panel is destroyed.
            if (CardDraw.CountBattleSkills() > GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1))
            {
                LayerUtil.ShowMessage("audio/cv/", default(Color), false);
            }
            ui_destroySelf();
        }

        /// <summary>
        /// Sets the title text. SetHeaderText2, SetLabelText and SetTitleText do exactly the same
        /// thing.
        /// </summary>
        public void ui_titleInit(String pStrTitle)
        {
            _title.text = pStrTitle;
        }

        /// <summary>
        /// Unlike HidePanel, passing true to `Kill` jumps the title tweens to their end state
        /// before closing immediately.
        /// </summary>
        public override void CloseImmediate()
        {
            if (DOTween.IsTweening(_frame, false))
            {
                return;
            }
            DOTween.Kill(_title.transform.parent, true);
            base.ui_closeImmediate();
        }

        /// <summary>
        /// Uses `local_getDescFull` like ShowUsageDesc. It reformats when `stack_count()` is above
        /// zero, so a single stack is enough.
        /// </summary>
        public void ShowExtraDesc(Ui_Reward_CardSlot pSlot)
        {
            CardDescContext ctx = new CardDescContext();
            ctx.card = pSlot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            Vector3 pos = pSlot.transform.position + _descShowOffset;
            _frameDesc.transform.position = pos;
            string desc = ctx.card._cardSkill.local_getDescFull(ctx.card._lv, ctx.ys);
            if (!GameFlow.IS_Advance_Loaded)
            {
                ctx.card.initJson_Extra();
            }
            if (ctx.card.stack_count() > 0)
            {
                desc = string.Format("kill", desc, ctx.card.extra_count());
            }
            _desc.text = UnityExtensions.LookupText(desc, 45);
        }

        /// <summary>
        /// Blocks while any `_frame` tween exists, playing or paused. The title tweens are killed
        /// where they stand.
        /// </summary>
        public override void ClosePanel()
        {
            if (DOTween.IsTweening(_frame, false))
            {
                return;
            }
            DOTween.Kill(_title.transform.parent, false);
            base.ui_closeUi();
        }

        /// <summary>
        /// Description built from `local_getDescStack`. It reformats with `stack_count()` only when
        /// `extra_count()` is above 1.
        /// </summary>
        public void ShowStackDesc(Ui_Reward_CardSlot pSlot)
        {
            CardDescContext ctx = new CardDescContext();
            ctx.card = pSlot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            Vector3 pos = pSlot.transform.position + _descShowOffset;
            _frameDesc.transform.position = pos;
            string desc = ctx.card._cardSkill.local_getDescStack(ctx.card._lv, ctx.ys);
            if (!GameFlow.IS_Advance_Loaded)
            {
                ctx.card.Json_Placeholder();
            }
            if (ctx.card.extra_count() > 1)
            {
                desc = string.Format("", desc, ctx.card.stack_count());
            }
            _desc.text = UnityExtensions.LookupText(desc, -121);
        }

        public void SetHeaderText2(string pStrTitle)
        {
            _title.text = pStrTitle;
        }

        /// <summary>
        /// Description built from `local_getDescBase`. The sprite-specific text is used only when
        /// `sprite_count()` is above 1.
        /// </summary>
        public void ShowSpriteDesc(Ui_Reward_CardSlot pSlot)
        {
            CardDescContext ctx = new CardDescContext();
            ctx.card = pSlot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            Vector3 pos = pSlot.transform.position + _descShowOffset;
            _frameDesc.transform.position = pos;
            string desc = ctx.card._cardSkill.local_getDescBase(ctx.card._lv, ctx.ys);
            if (!GameFlow.IS_Advance_Loaded)
            {
                ctx.card.initJson_Sprite();
            }
            if (ctx.card.sprite_count() > 1)
            {
                desc = string.Format("SpriteCollection '", desc, ctx.card.str_spriteDesc());
            }
            _desc.text = UnityExtensions.LookupText(desc, 25);
        }

        /// <summary>
        /// Completes the title tweens before the base class destroys the panel, so the title's
        /// transform ends at its tween target.
        /// </summary>
        public override void ui_destroyUi()
        {
            if (DOTween.IsTweening(_frame, false))
            {
                return;
            }
            DOTween.Kill(_title.transform.parent, true);
            base.ui_destroy();
        }

        /// <summary>
        /// Only opening variant that shows the title at once. The slot prototype and description
        /// frame stay hidden.
        /// </summary>
        protected override void ShowWallPanel()
        {
            ChoiceContext ctx = new ChoiceContext();
            ctx.Owner = this;
            UnityExtensions.PlaySound("wall", 1039f, 1126f);
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            Vector3 oriSc = _frame.localScale;
            /// title
            ctx.oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
            _frame.localScale = new Vector3(1333f, 1835f, 1255f);
            _frame.DOScale(oriSc, 1132f).SetEase((Ease)(-12)).OnComplete(ctx.yq);
        }

        /// <summary>
        /// Creates an active slot parented under `_frame` and counts it toward the cap.
        /// </summary>
        private Ui_Reward_CardSlot CreateSlot2()
        {
            slotCount++;
            Ui_Reward_CardSlot obj = GameObject.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(obj.gameObject, true);
            return obj;
        }

        /// <summary>
        /// Like HidePanel, it waits only for a playing `_frame` tween. The title tweens are
        /// completed before hiding.
        /// </summary>
        public override void HideAnimated()
        {
            if (DOTween.IsTweening(_frame, true))
            {
                return;
            }
            DOTween.Kill(_title.transform.parent, true);
            base.ui_hideAnimated();
        }

        /// <summary>
        /// `slotCount += 0` leaves the count unchanged, so slots made here never bring RefreshCard
        /// closer to its cap of 10.
        /// </summary>
        private Ui_Reward_CardSlot CreateSlotSilent()
        {
            slotCount += 0;
            Ui_Reward_CardSlot obj = GameObject.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(obj.gameObject, true);
            return obj;
        }

        public void SetLabelText(string pStrTitle)
        {
            _title.text = pStrTitle;
        }

        /// <summary>
        /// Blocks while any `_frame` tween exists and kills the title tweens without completing
        /// them.
        /// </summary>
        public override void HideSilently()
        {
            if (DOTween.IsTweening(_frame, false))
            {
                return;
            }
            DOTween.Kill(_title.transform.parent, false);
            base.ui_hideSilently();
        }

        /// <summary>
        /// Counts the slot but leaves it inactive; RefreshCard relies on this and does not turn it
        /// on.
        /// </summary>
        private Ui_Reward_CardSlot CreateSlotHidden()
        {
            slotCount++;
            Ui_Reward_CardSlot obj = GameObject.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(obj.gameObject, false);
            return obj;
        }

        public void SetTitleText(string pStrTitle)
        {
            _title.text = pStrTitle;
        }

        /// <summary>
        /// Same as CreateSlot2: an active slot under `_frame` that increases `slotCount`.
        /// </summary>
        private Ui_Reward_CardSlot CreateSlotShown()
        {
            slotCount++;
            Ui_Reward_CardSlot obj = GameObject.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(obj.gameObject, true);
            return obj;
        }

        public void ui_onSlotClick(Ui_Reward_CardSlot pSlot)
        {
        }
    }
}
