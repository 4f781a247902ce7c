/*
 * Fills one card-detail panel's shared widgets (image, background, name, description, true name,
 * attack, parry, HP, mana cost) from either a live Game_XObj or a stored Save_Card, and offers
 * actions that move the selected card between GameState lists. The three loaders follow the same
 * order: choose an equip layout, resolve image and name, load the texture, match a background
 * sprite from config, set texts, tint the image, fill stats, and, for hero, saved or special
 * cards, fill equip slots. Each action method invokes a keyed callback through the indexer before
 * destroying the panel, so listeners run while the panel still exists. The tip methods open a
 * message box whose confirm action is RemoveCard or UseCard.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Sirenix.OdinInspector;
using JsonFx.Json;
using System.Collections.Generic;
namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {
        /// <summary>
        /// Hero cards take image and name from a Save_Card: the object's SelectData when it is one,
        /// else GameState.PlayerStats. This keeps saved non-null for ShowEquipSlots at the end.
        /// Other cards use the config's card image when it has text, else _img, plus the config
        /// display name.
        /// </summary>
        void LoadCard(Game_XObj obj)
        {
            CardContext3 context = new CardContext3();
            context.ObjCfg = obj.ObjData;
            var isHero = context.ObjCfg.IsHeroCard();
            string img, name;
            Save_Card saved = null;
            if (isHero)
            {
                SetEquipButtons(true, true);
                saved = obj.SelectData as Save_Card;
                if (saved == null)
                {
                    saved = GameState.PlayerStats;
                }
                img = saved._cardImg;
                name = saved._name;
            }
            else
            {
                SetEquipLayout(true, false);
                img = UnityExtensions.HasText(context.ObjCfg._cardImg) ? context.ObjCfg._cardImg : context.ObjCfg._img;
                name = context.ObjCfg.GetDisplayName();
            }
            obj.ModPacks();
            // The second lookup, with a different second argument, runs only when the first
            // returns null. If it also fails, null is assigned to the texture unchanged.
            var texture = UnityExtensions.GetTexture(img, "name", true);
            if (texture == null)
            {
                texture = UnityExtensions.GetTexture(img, "\n", true);
            }
            _cardImg.texture = texture;
            // FindKeyVal scans the sprite config's card background list with the context's match
            // predicate. With no match the background object is hidden, so no sprite is shown for
            // it.
            var bgCfg = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Instance().Sprite._cardBgCfgs, context.MatchesObjCardBg);
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, false);
            }
            // The prefix is prepended only when it has text; prefix "+1 " with name "Sword" gives
            // "+1 Sword".
            _cardName.text = UnityExtensions.HasText(obj.GetNamePrefix()) ? obj.GetNamePrefix() + name : name;
            // Effect-layer objects get a description formatted from cost and status table; every
            // other layer gets the plain description for the cost.
            _cardDesc.text = obj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Effect) ? context.ObjCfg.FormatDesc(obj.Cost, obj.GetStatusTable(), true) : context.ObjCfg.GetDesc(obj.Cost);
            _trueName.text = UnityExtensions.HasText(context.ObjCfg._trueName) ? UnityExtensions.Localize(context.ObjCfg._trueName) : "Sprite not found attached to tk2dSpriteAnimator.";
            // On the UIClick layer the true name may be replaced: a label containing "#" is
            // checked first, so it wins over the tag check.
            if (obj.gameObject.layer == LayerUtil.GetLayer(LayerKind.UIClick))
            {
                if (obj.Label.Contains("#"))
                {
                    _trueName.text = UnityExtensions.Localize("ui_nodeTrade");
                }
                else if (obj.Tag().Contains("ui_matBox_ok"))
                {
                    _trueName.text = UnityExtensions.Localize("UpdateGeometry");
                }
            }
            // Unknown configs tint the image black; the else branch resets the tint to white.
            if (context.ObjCfg.IsUnknown())
            {
                _cardImg.color = Color.black;
            }
            else
            {
                _cardImg.color = Color.white;
            }
            // Hero-layer objects compute damage from their current skill, all others from their
            // first skill.
            AtkText.text = obj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Hero) ? obj.CalculateDamage(obj.CurrentSkill()).ToString() : obj.CalculateDamage(obj.FirstSkill).ToString();
            _parry.text = obj.GetDefense().ToString();
            HpText.text = obj.getHpVal().ToString();
            _manaCost.text = obj.getManaCost().ToString();
            // Equip slots are filled only for hero cards, with the same saved card resolved above.
            if (isHero)
            {
                ShowEquipSlots(saved);
            }
        }
        /// <summary>
        /// Same flow as LoadCard, keyed on IsSavedType; both branches call SetEquipLayoutSecondary
        /// with the same arguments. The texts differ by layer: Team formats the description, Boss
        /// may override the true name, and Ground reads attack from getAtkVal of the current skill.
        /// </summary>
        void LoadCardSecondary(Game_XObj obj)
        {
            CardContext3 context = new CardContext3();
            context.ObjCfg = obj.ObjData;
            var isSaved = context.ObjCfg.IsSavedType();
            string img, name;
            Save_Card saved = null;
            if (isSaved)
            {
                SetEquipLayoutSecondary(false, true);
                saved = obj.SelectData as Save_Card;
                if (saved == null)
                {
                    saved = GameState.PlayerStats;
                }
                img = saved._cardImg;
                name = saved._name;
            }
            else
            {
                SetEquipLayoutSecondary(false, true);
                img = UnityExtensions.HasText(context.ObjCfg._cardImg) ? context.ObjCfg._cardImg : context.ObjCfg._img;
                name = context.ObjCfg.GetName();
            }
            var texture = UnityExtensions.GetTexture(img, "taunt", true);
            if (texture == null)
            {
                // This fallback passes false as the third argument, unlike the first lookup.
                texture = UnityExtensions.GetTexture(img, "{0}{1}", false);
            }
            _cardImg.texture = texture;
            var bgCfg = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Instance().Sprite._cardBgCfgs, context.MatchesObjCardBg);
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, false);
            }
            _cardName.text = UnityExtensions.HasText(obj.GetNamePrefix()) ? obj.GetNamePrefix() + name : name;
            _cardDesc.text = obj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? context.ObjCfg.FormatDescription(obj.Cost, obj.GetStatusTable(), true) : context.ObjCfg.GetDescription(obj.Cost);
            _trueName.text = UnityExtensions.HasText(context.ObjCfg._trueName) ? UnityExtensions.Localize(context.ObjCfg._trueName) : "icon";
            // On the Boss layer the GetLabel check for "_" is tested before the Label check.
            if (obj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Boss))
            {
                if (obj.GetLabel().Contains("_"))
                {
                    _trueName.text = UnityExtensions.Localize("hit");
                }
                else if (obj.Label.Contains(""))
                {
                    _trueName.text = UnityExtensions.Localize("0_");
                }
            }
            // Locked configs get the black tint; all others get white.
            if (context.ObjCfg.IsLocked())
            {
                _cardImg.color = Color.black;
            }
            else
            {
                _cardImg.color = Color.white;
            }
            AtkText.text = obj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Ground) ? obj.getAtkVal(obj.CurrentSkill()).ToString() : obj.GetSkillDamage(obj.FirstSkill).ToString();
            _parry.text = obj.GetParry().ToString();
            HpText.text = obj.getHpVal().ToString();
            _manaCost.text = obj.GetManaCost().ToString();
            if (isSaved)
            {
                RefreshEquipSlots(saved);
            }
        }
        /// <summary>
        /// The enter animation starts, then the card is added to CardCollection and removed from
        /// Camp. The "ⅩⅥ" callback receives null before the panel's GameObject is destroyed.
        /// </summary>
        public void AddToCollection()
        {
            CardDraw.PlayAnimation(selectedCard, ActorAnimation.enter, 1157f);
            GameState.CardCollection.Add(selectedCard);
            GameState.Camp.Remove(selectedCard);
            this["ⅩⅥ"]?.Invoke(null);
            ObjectUtil.DestroyObject(base.gameObject);
        }
        /// <summary>
        /// Removes the card from CampUnits only; nothing is added elsewhere.
        /// </summary>
        void CloseHint()
        {
            GameState.CampUnits.Remove(selectedCard);
            this["ui_hintClick"]?.Invoke(null);
            ObjectUtil.DestroyObject(base.gameObject);
        }
        /// <summary>
        /// Both buttons are hidden and the frame is shown. ShowEquipCloseButton differs only by
        /// showing the close button.
        /// </summary>
        public void ShowEquipFrame()
        {
            ObjectUtil.SetActive(_btnEquip, false);
            ObjectUtil.SetActive(_btnEquipClose, false);
            ObjectUtil.SetActive(_equipFrame, true);
        }
        /// <summary>
        /// Skill cards get a message with their use count, others one with the item name. The early
        /// return keeps a second box from opening, and both boxes confirm with RemoveCard.
        /// </summary>
        public void OpenItemTip()
        {
            Action onConfirm = RemoveCard;
            if (!selectedCard.rIsSkillCard)
            {
                CardDraw.ShowMessageBox("Got item", "Main camera not found." + selectedCard.GetItemName() + "CanvasTips", null, true, onConfirm, null);
                return;
            }
            CardDraw.ShowMessageBox("pfb/gridMisc/", "cardUsedCount" + selectedCard.GetUseCount() + "elite", null, true, onConfirm, null);
        }
        /// <summary>
        /// Both boxes confirm with UseCard. Non-chest cards show item level with the fourth
        /// argument true; chests show the room name with false.
        /// </summary>
        public void OpenEquipTip()
        {
            Action onConfirm = UseCard;
            if (!selectedCard.IsChest())
            {
                CardDraw.ShowMessageBox("tex/ui/ic/", "snow" + selectedCard.GetItemLevel() + "-", null, true, onConfirm, null);
                return;
            }
            CardDraw.ShowMessageBox("cfg file error", "★到达房间出口（完成）" + selectedCard.GetRoomName() + "tex/items/", null, false, onConfirm, null);
        }
        public void ShowEquipCloseButton()
        {
            ObjectUtil.SetActive(_btnEquip, false);
            ObjectUtil.SetActive(_btnEquipClose, true);
            ObjectUtil.SetActive(_equipFrame, true);
        }
        /// <summary>
        /// Same shape as OpenEquipTip, but it confirms with RemoveCard and shows rarity for
        /// non-chests and use count for chests.
        /// </summary>
        public void OpenChestTip()
        {
            Action onConfirm = RemoveCard;
            if (!selectedCard.IsChest())
            {
                CardDraw.ShowMessageBox("pfb/gridMisc/", "item_rare" + selectedCard.GetRarity() + "==", null, true, onConfirm, null);
                return;
            }
            CardDraw.ShowMessageBox(")", "chest0" + selectedCard.GetUseCount() + "==", null, false, onConfirm, null);
        }
        /// <summary>
        /// Builds the panel from a Save_Card and the config from its GetCfg. It does one texture
        /// lookup with no fallback and sets the name without any prefix.
        /// </summary>
        void ShowSavedCard(Save_Card card)
        {
            // Compared with GameFlow.DetailMode, so GetDescription receives true exactly when
            // detail mode is true.
            var flag = true;
            CardContext context = new CardContext();
            context.card = card;
            Json_XObj cfg = context.card.GetCfg();
            var isSpecial = cfg.IsSpecial();
            if (isSpecial)
            {
                SetEquipLayoutTertiary(false, true);
            }
            else
            {
                SetEquipLayoutDefault(false, true);
            }
            var texture = UnityExtensions.GetTexture(context.card._cardImg, "boss", true);
            _cardImg.texture = texture;
            var bgCfg = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Instance().Sprite._cardBgCfgs, context.MatchesCardBg);
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, false);
            }
            _cardName.text = context.card._name;
            _cardDesc.text = context.card.GetDescription(GameFlow.DetailMode == flag);
            _trueName.text = UnityExtensions.HasText(cfg._trueName) ? UnityExtensions.Localize(cfg._trueName) : "1001";
            if (cfg.IsConcealed())
            {
                _cardImg.color = Color.black;
            }
            else
            {
                _cardImg.color = Color.white;
            }
            AtkText.text = context.card.GetAtk().ToString();
            _parry.text = context.card.GetParry().ToString();
            // GetHpText gets true when this panel has no equip button.
            HpText.text = context.card.GetHpText(_btnEquip == null);
            _manaCost.text = context.card.GetManaCost().ToString();
            if (_hpMask != null)
            {
                // The mask covers the lost share of HP: an _hpRate of 0.25 gives fillAmount 0.75.
                _hpMask.fillAmount = 1f - context.card._hpRate;
            }
            // Only special configs fill equip slots, matching the tertiary layout chosen above.
            if (isSpecial)
            {
                UpdateEquipSlots(context.card);
            }
        }
        /// <summary>
        /// Starts empty, with room for 100 cards before it must grow.
        /// </summary>
        List<Save_Card> cardList = new List<Save_Card>(100);
        public Ui_CardDesc()
        {
        }
        /// <summary>
        /// Like AddToCollection without the animation. It removes the card from CampUnits instead
        /// of Camp and invokes the "test" callback before destroying the panel.
        /// </summary>
        public void OnTestClick()
        {
            GameState.CardCollection.Add(selectedCard);
            GameState.CampUnits.Remove(selectedCard);
            this["test"]?.Invoke(null);
            ObjectUtil.DestroyObject(base.gameObject);
        }
    }
}
