/*
 * Shows a detail panel for one card or one in-scene object, and lets the player browse, equip,
 * level up, remove or move cards between the deck and the camp lists in GameState. init is the
 * single entry point and picks a path by argument type: a Save_Card is drawn as a unit card
 * (RenderCard) or a skill card (ShowSkillCard), a Game_XObj through RefreshHeroCard, and anything
 * else reshows cardList at selectedIndex with the equip frame open. OnSetupBase must build
 * cardList before any Save_Card or fallback call, since both read it. Button handlers change
 * GameState, then either redraw through init or fire the "Ui_CardDesc.removeCard" callback and
 * destroy the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {
	/// <summary>
	/// Hidden only on the fallback path of init.
	/// </summary>
	[SerializeField] private GameObject	_maskSmall;
	/// <summary>
	/// Hidden whenever the battle UI is active when init runs.
	/// </summary>
	[SerializeField] private GameObject	_maskScreen;
	[SerializeField] private Image		_cardBg;
	[SerializeField] private RawImage	_cardImg;
	[SerializeField] private Text		_cardName;
	[SerializeField] private Text		_cardDesc;
	[SerializeField] private Text		_trueName;
	[SerializeField] private Text		_atk;
	[SerializeField] private Text		_parry;
	[SerializeField] private Text		_hp;
	[SerializeField] private Image		_hpMask;
	[SerializeField] private Text		_manaCost;
	[SerializeField] private GameObject _equipFrame;
	/// <summary>
	/// Equipment slots filled in order by FillEquipSlots; each needs a UiComp_ItemSlot and children
	/// named "icon" and "msg".
	/// </summary>
	[SerializeField] private GameObject[] _slots;
	[SerializeField] private GameObject _btnEquip;
	[SerializeField] private GameObject _btnEquipClose;
	[SerializeField] private GameObject _btnRemoveCard;
	[SerializeField] private GameObject _btnAddCampHero;
	[SerializeField] private GameObject _btnAddCampUnit;
	[SerializeField] private GameObject _btnDismissUnit;
	[SerializeField] private GameObject _btnLvUp;
	/// <summary>
	/// Spawned once per hero or unit level-up in OnCardLevelUp.
	/// </summary>
	[SerializeField] private RefGameObject _fxHeroLvUp;
	/// <summary>
	/// Spawned four times in a row by PlaySkillLvUpFx for a skill card level-up.
	/// </summary>
	[SerializeField] private RefGameObject _fxSkillLvUp;
	/// <summary>
	/// Set from cardList.IndexOf, so a card not in the list stores -1. A later call with neither a
	/// card nor an object reshows the card at this position (at -1, the card shown).
	/// </summary>
	int		selectedIndex;
	/// <summary>
	/// The card that the buttons act on; set to null when init gets a Game_XObj.
	/// </summary>
	Save_Card selectedCard;
	/// <summary>
	/// Hero cards of the deck in sort order, with GameState.PlayerStats always at index 0; browsed
	/// by ui_onBtnChangeIndex.
	/// </summary>
	List<Save_Card>	cardList;

        public override void init(object obj)
        {
            var data = obj as Save_Card;
            // Kept before selectedCard is overwritten so that the fallback path can reshow it when
            // the index is -1.
            var shownCard = selectedCard;
            if (Ui_Battle.Instance.gameObject.activeSelf)
            {
                ObjectUtil.SetActive(_maskScreen, false);
            }
            selectedCard = data;
            GameFlow.Session = data;
            var xObj = obj as Game_XObj;
            if (data != null)
            {
                // Each of the three list buttons shows only while the deck layer is open and the
                // card is in the matching list; the player's own card can never be removed or sent
                // to the camp.
                ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.GetUi("ui_deck") != null && data != GameState.PlayerStats && GameState.CardCollection.Contains(data));
                ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.GetUi("ui_deck") != null && data != GameState.PlayerStats && GameState.Camp.Contains(data));
                ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.GetUi("ui_deck") != null && GameState.CampUnits.Contains(data));
                // Dismiss is offered exactly when moving a camp unit into the deck is.
                ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
                // Level-up needs no battle UI, no recruit layer, and a next level; rNextLv of -1
                // means the card is at its last level.
                ObjectUtil.SetActive(_btnLvUp, !Ui_Battle.Instance.gameObject.activeSelf && LayerUtil.GetUi("ui_recruit") == null && data.rNextLv > -1);
                // A card with no object config is handled as a skill card.
                if (data.rObjCfg != null)
                {
                    RenderCard(data);
                }
                else
                {
                    ShowSkillCard(data);
                }
                selectedIndex = cardList.IndexOf(data);
                return;
            }
            if (xObj != null)
            {
                ObjectUtil.SetActive(_btnRemoveCard, false);
                ObjectUtil.SetActive(_btnAddCampHero, false);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, false);
                ObjectUtil.SetActive(_btnLvUp, false);
                // Objects drawn this way are not owned cards, so every card action button stays
                // hidden.
                RefreshHeroCard(xObj);
                return;
            }
            ObjectUtil.SetActive(_maskSmall, false);
            ObjectUtil.SetActive(_btnRemoveCard, false);
            ObjectUtil.SetActive(_btnAddCampHero, false);
            ObjectUtil.SetActive(_btnAddCampUnit, false);
            ObjectUtil.SetActive(_btnDismissUnit, false);
            // With no usable argument, this falls back to the current index, or shows the same card
            // again when it is not in cardList (index -1).
            selectedCard = selectedIndex < 0 ? shownCard : cardList[selectedIndex];
            GameFlow.Session = selectedCard;
            // Unlike the Save_Card path, this check ignores the recruit layer.
            ObjectUtil.SetActive(_btnLvUp, !Ui_Battle.Instance.gameObject.activeSelf && selectedCard.rNextLv > -1);
            // The browsing path always opens the equip frame, so the backpack beside it can equip
            // the shown hero.
            ShowEquippedCard(selectedCard);
        }

        protected override void OnSetupBase()
        {
            // For example, three hero cards in the deck give a cardList of four, with the player
            // in front.
            cardList = GameState.CardCollection.FindAll(IsHeroCandidate);
            cardList.Sort(Save_Card.CompareBySort);
            cardList.Insert(0, GameState.PlayerStats);
        }


	public void ui_onBtnAddCampHero()
	{
		CardDraw.PlayVoice(this.selectedCard, ActorAnimation.enter, 1f);
		// Moves the hero from the camp into the deck; the voice is played first, while
		// selectedCard is still set.
		GameState.CardCollection.Add(this.selectedCard);
		GameState.Camp.Remove(this.selectedCard);
		// The indexer looks up a callback by name; when none is set, the panel simply closes.
		this["Ui_CardDesc.removeCard"]?.Invoke(null);

		ObjectUtil.SafeDestroy(gameObject);
	}

        public void ui_onBtnChangeIndex(int changeNum)
        {
            selectedIndex += changeNum;
            // Keeps the index in range: at 0 with changeNum -1 it stays 0, and with four cards at
            // 3 with +1 it stays 3. An index of -1 moves to 0.
            selectedIndex = UnityExtensions.Clamp(selectedIndex, 0, cardList.Count - 1);

            // With a null argument, init takes the fallback path and draws
            // cardList[selectedIndex].
            init(null);

            if (selectedCard != null)
                CardDraw.PlayVoice(selectedCard, ActorAnimation.select, 1f);

            // The backpack is refreshed because the shown card has changed.
            LayerUtil.RefreshUi("ui_backpack");
        }

        // A refresh (an item equipped from the backpack beside it) redraws the panel.
        public override void refresh() {
            // The open equip frame marks the browsing path, so a refresh keeps browsing by index
            // rather than redrawing the card alone.
            if (!_equipFrame.activeSelf) {
                init(selectedCard);
            } else {
                init(null);
            }
        }

        public void ui_onBtnEquipClose()
        {
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, false);
            ObjectUtil.SetActive(_equipFrame, false);
        }

        /// <summary>
        /// Confirm callback for dismissing a camp unit: the card leaves CampUnits and is not added
        /// to any other list.
        /// </summary>
        void RemoveCardAndClose()
        {
            GameState.CampUnits.Remove(selectedCard);
            this["Ui_CardDesc.removeCard"]?.Invoke(null);
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void ui_onBtnRemoveCampUnit()
        {
            // The confirm button runs RemoveCardAndClose; no action is passed for cancel.
            CardDraw.ShowMessageBox("解散", "确定把【" + selectedCard.rName + "】解散吗？", null, false, RemoveCardAndClose, null);
        }

        public void ui_onBtnEquip()
        {
            ObjectUtil.SetActive(_btnEquip, false);
            ObjectUtil.SetActive(_btnEquipClose, true);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        public void ui_onBtnAddCampUnit()
        {
            // Unlike dismissal, this moves the unit into the deck before the panel closes.
            GameState.CardCollection.Add(selectedCard);
            GameState.CampUnits.Remove(selectedCard);
            this["Ui_CardDesc.removeCard"]?.Invoke(null);
            ObjectUtil.SafeDestroy(gameObject);
        }

        void ShowEquippedCard(Save_Card card)
        {
            // RenderCard closes the equip frame through SetEquipLayoutSecondary, so the frame must
            // be opened after it.
            RenderCard(card);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        public void ui_onClickBlank()
        {
            // Closes the panel without touching GameState.
            ui_destroy();
        }

    // 该方法为强化升级
    public void ui_onBtnLvUp() {
        int nextLv = selectedCard.rNextLv;
        if (nextLv == -1) return;

        // A null or empty cost list levels up at once; otherwise nothing changes until the player
        // confirms the material box.
        var costList = selectedCard.rCost(nextLv);
        if (costList == null || costList.Length < 1) {
            OnCardLevelUp();
            return;
        }


        // 弹窗
        CardDraw.ShowMaterialBox(costList, 1f, () => ApplyCosts(costList));
    }

		public void ui_onBtnRemoveCard()
		{
			// Both messages lead to RemoveCardFromDeck; only the prompt differs, because non-skill
			// cards go back to a camp list while skill cards are dropped.
			Action onConfirm = RemoveCardFromDeck;
			if (!selectedCard.rIsSkillCard)
			{
				CardDraw.ShowMessageBox("移除", "【" + selectedCard.rName + "】将回到城镇待机，确定继续吗？", null, false, onConfirm, null);
			}
			else
			{
				CardDraw.ShowMessageBox("移除", "确定把【" + selectedCard.rName + "】移除吗？", null, false, onConfirm, null);
			}
		}

        private void RenderCard(Save_Card card) {

            Json_XObj cfgObj = card.rObjCfg;
            // Hero-tagged cards get the equip button and, at the end, their equipment slots; other
            // unit cards show stats only.
            bool matchHero = cfgObj.rTagMatchHero;

            if (matchHero) {

                SetEquipLayoutSecondary(true, true);
            }
            else {

                SetEquipLayoutSecondary(true, false);
            }

            var cardImg = UnityExtensions.GetTexture(card._cardImg, "tex/cards/", false);
            _cardImg.texture = cardImg;

            // A background config key with no matching sprite hides the background image.
            var bgSprKey = UnityExtensions.FindFirst<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, kv => card.rObjCfg._cardBg == kv._key);
            if (bgSprKey != null) {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgSprKey._val;
            } else {
                ObjectUtil.SetActive(_cardBg.gameObject, false);
            }

            _cardName.text = card._name;
            // The description mode is the opposite of GameFlow.IsInBattle.
            _cardDesc.text = card.rSkillDesc_allData(!GameFlow.IsInBattle);

			_trueName.text = UnityExtensions.HasText(cfgObj._trueName)
				? UnityExtensions.Localize(cfgObj._trueName)
			: "";

            if (cfgObj.rTagMatchMon) {
                // Cards tagged as monsters draw their art tinted black.
                _cardImg.color = Color.black;
            } else {
                _cardImg.color = Color.white;
            }

            _atk.text = card.rAtk().ToString();
            _parry.text = card.rDef().ToString();
            // The flag passed tells rHpDesc whether this panel has no equip button.
            _hp.text = card.rHpDesc(_btnEquip == null);
            _manaCost.text = card.rManaCost().ToString();
            if (_hpMask != null) {
                // The mask covers the missing share of health: a _hpRate of 0.25 gives a fill of
                // 0.75.
                _hpMask.fillAmount = 1.0f - card._hpRate;
            }
            if (matchHero) {
                FillEquipSlots(card);
            }
        }

        void RefreshHeroCard(Game_XObj xObj) {
            var objCfg = xObj.ObjData;
            bool isCard = objCfg.rTagMatchHero;
            string texPath, objName;
            Save_Card heroCard = null;
            if (isCard) {
                SetEquipLayoutSecondary(true, true);
                // A hero object with no Save_Card attached is treated as the player's own card.
                heroCard = xObj.obj as Save_Card ?? GameState.PlayerStats;
                texPath = heroCard._cardImg;
                objName = heroCard._name;
            }
            else {
                SetEquipLayoutSecondary(true, false);
                // Uses the card art when the config names one, and the object image otherwise.
                texPath = UnityExtensions.HasText(objCfg._cardImg) ? objCfg._cardImg : objCfg._img;
                objName = objCfg.rName;
            }
            Texture2D tex = UnityExtensions.GetTexture(texPath, "tex/cards/", false);
            if (tex == null) {
                // A path with no texture under tex/cards/ is looked up again under tex/objs/.
                tex = UnityExtensions.GetTexture(texPath, "tex/objs/", false);
            }
            _cardImg.texture = tex;
            CommonCode.KeyValSpr bgEntry = UnityExtensions.FindFirst<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, _ => _._key == objCfg._cardBg);
            if (bgEntry != null) {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgEntry._val;
            } else ObjectUtil.SetActive(_cardBg.gameObject, false);
            // The object's title, when set, is put in front of the name with no separator.
            _cardName.text = UnityExtensions.HasText(xObj.Title) ? xObj.Title + objName : objName;
            // Objects on the Team layer describe their skills with their current status table; all
            // others list their skills by cost.
            _cardDesc.text = xObj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) ?
                objCfg.GetSkDesc(xObj.Cost, xObj.GetStatusTable(), false) :
                objCfg.GetSkListDesc(xObj.Cost);
            _trueName.text = UnityExtensions.HasText(objCfg._trueName) ? UnityExtensions.Localize(objCfg._trueName) : "trials 648";
            if (xObj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_1)) {
                // Enemy objects on team_1 replace the subtitle with a rank label; "elite" is
                // checked first, so a label holding both words shows elite.
                if (xObj.Label.Contains("elite")) {
                    _trueName.text = UnityExtensions.Localize("elite");
                } else if (xObj.Label.Contains("boss")) {
                    _trueName.text = UnityExtensions.Localize("boss");
                }
            }
            if (objCfg.rTagMatchMon) {
                _cardImg.color = Color.black;
            }
            else _cardImg.color = Color.white;

            // On the team_1 layer attack is shown for QueuedSkill, and otherwise for the first
            // skill.
            _atk.text = (xObj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_1)) ? xObj.getAtkVal(xObj.QueuedSkill).ToString() : xObj.getAtkVal(xObj.FirstSkill).ToString();
            _parry.text = xObj.getParryVal().ToString();
            _hp.text = xObj.getHpVal().ToString();
            _manaCost.text = xObj.getManaCost().ToString();
            // heroCard is only set on the hero path, which is the only case that fills slots.
            if (isCard)
                FillEquipSlots(heroCard);
        }

        private void RemoveCardFromDeck()
        {
            // Non-skill cards go back to a camp list first: heroes to Camp, other units to
            // CampUnits.
            if (!this.selectedCard.rIsSkillCard)
            {
                if (this.selectedCard.rObjCfg.rTagMatchHero)
                {
                    GameState.Camp.Add(this.selectedCard);
                }
                else
                {
                    GameState.CampUnits.Add(this.selectedCard);
                }
            }

            GameState.CardCollection.Remove(this.selectedCard);
            this["Ui_CardDesc.removeCard"]?.Invoke(null);
            ObjectUtil.SafeDestroy(base.gameObject);
        }

        private void OnCardLevelUp()
        {
            // The panel is redrawn after the upgrade by the same rule as refresh, so the new
            // numbers show before the effects play.
            selectedCard.upgradeNextLv();
            if (!_equipFrame.activeSelf)
            {
                init(selectedCard);
            }
            else
            {
                init(null);
            }
            if (selectedCard.rIsSkillCard)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Four effects start at 0, 0.35, 0.7 and 1.05 seconds.
                    UnityExtensions.DelaySeconds(i * 0.35f, PlaySkillLvUpFx);
                }
            }
            else
            {
                // The helper holds the card the effect belongs to, so the voice one second later
                // plays for that card even if selectedCard changes meanwhile.
                HeroCardFx fx = new HeroCardFx();
                UnityExtensions.PlaySound("cardLvUp", -1f, 1f);
                UnityExtensions.Spawn<Game_Fx>(_fxHeroLvUp.loaded).Init(null);
                fx.heroCard = selectedCard;
                UnityExtensions.DelaySeconds(1f, fx.PlayLevelUpVoice);
            }
            LayerUtil.RefreshUi("");
        }

		void PlaySkillLvUpFx()
		{
			// A Unity object that has been destroyed compares equal to null, so delayed calls that
			// arrive after the panel closes do nothing.
			if (this == null)
			{
				return;
			}
			Game_Fx fx = UnityExtensions.Spawn<Game_Fx>(_fxSkillLvUp.loaded);
			fx.Init(null);
			fx.transform.localScale *= 3;
			// The effect is moved by the vector from RotateAroundZ scaled by 128 * 2 = 256.
			fx.transform.localPosition += UnityExtensions.RotateAroundZ(Vector3.right, UnityExtensions.ScaleVector(180f)) * 128 * 2;

			// Each burst plays one sound picked at random from the forge clips.
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._cardForge, null).rResName, -1f, 1f);
		}

		/// <summary>
		/// Every draw path calls this, so drawing a card always leaves the equip frame and its
		/// close button hidden; only ShowEquippedCard opens the frame again afterwards.
		/// </summary>
		private void SetEquipLayoutSecondary(bool showStats, bool showEquipBtn)
		{
			ObjectUtil.SetActive(_atk.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(_parry.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(_hp.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(_equipFrame, false);
			ObjectUtil.SetActive(_btnEquip, showEquipBtn);
			ObjectUtil.SetActive(_btnEquipClose, false);
		}

    private void ShowSkillCard(Save_Card card) {
        // Skill cards have no attack, parry or health rows and no equipment.
        SetEquipLayoutSecondary(false, false);
        // 贴图
        var tex = UnityExtensions.GetTexture(card._cardImg, "tex/skills/", false);
        _cardImg.texture = tex;
        // 底图
        var bg = UnityExtensions.FindFirst<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, kv => kv._key == card._cardBg);
        if (bg != null) {
            ObjectUtil.SetActive(_cardBg.gameObject, true);
            _cardBg.sprite = bg._val;
        } else {
            ObjectUtil.SetActive(_cardBg.gameObject, false);
        }



        _manaCost.text = card.rManaCost().ToString();
        _cardName.text = card.rName;
        // The values are filled in by the same formatter as the card reward screen.
        var desc = card._cardSkill.ResolveDescription(card._lv,
            new Ui_CardChoose.CardDescContext { card = card }.FormatArgs);
        if (!GameFlow.IsInBattle) {
            card.Json_Placeholder();
            // A usage count is added only when it is above zero; outside battle it is shown as
            // uses per battle, and inside battle as uses left.
            if (card.rUsageLeft > 0) {
                var count = $"\n\n每场战斗使用次数：{card.rUsageLeft}";
                desc = $"{desc}{count}";
            }
        } else if (card.rUsageLeft > 0) {
            var count = $"\n\n剩余使用次数：{card.rUsageLeft}";
            desc = $"{desc}{count}";
        }
        // The text is turned into rich text with 28 as the size argument.
        _cardDesc.text = UnityExtensions.ToRichText(desc, 28);
        // Only the first word of the tag picks the category label; an unknown or empty word falls
        // to the default label.
        var rTagStr = UnityExtensions.SubstringBefore(card.rTag, ' ');
        switch (rTagStr) {
            case "atk":
                _trueName.text = "攻击";
                break;
            case "def":
                _trueName.text = "防御";
                break;
            case "buff":
                _trueName.text = "BUFF";
                break;
            case "ast":
                _trueName.text = "辅助";
                break;
            default:
                _trueName.text = "杂项";
                break;
        }
    }

    private void FillEquipSlots(Save_Card card) {
        // A card with no equipment hides every slot.
        if (card._equips == null || card._equips.Count < 1) {
            for (int i = 0; i < _slots.Length; i++) {
                ObjectUtil.SetActive(_slots[i], false);
            }
        } else {
            var keys = new List<string>(card._equips.Values);
            // Item keys are sorted, so slot order follows item sort order and not the order they
            // were equipped in.
            keys.Sort(Cfg_Item.CompareBySortOrder);
            for (int i = 0; i < _slots.Length; i++) {
                // Slots past the last key get null: with two items and four slots, slots 2 and 3
                // are hidden.
                string key = UnityExtensions.ReadOr<string>(keys, i, null);
                GameObject go = _slots[i];
                UiComp_ItemSlot slot = go.GetComponent<UiComp_ItemSlot>();
                if (key == null) {
                    ObjectUtil.SetActive(go, false);
                    // An empty slot also loses its item data and its enchant material, so nothing
                    // is left over from an earlier card.
                    slot.ItemData = null;
                    UnityExtensions.GetRawImage(go, "icon").material = null;
                }
                else {
                    ObjectUtil.SetActive(go, true);
                    var info = CardDraw.ParseItemKey(key);
                    // Prefix and suffix mods are read at the item level in Item2 and are null when
                    // that part of the key is absent.
                    Json_XObjMod[] prefixMods = info.Item3 != null ? info.Item3.getLvModList(info.Item2, false) : null;
                    Json_XObjMod[] suffixMods = info.Item5 != null ? info.Item5.getLvModList(info.Item2, false) : null;

                    UnityExtensions.GetRawImage(go, "icon").texture = UnityExtensions.GetTexture(info.Item1._icon, "tex/items/", false);
                    UnityExtensions.GetText(go, "msg").text = info.Item1.BuildDesc(info.Item2, prefixMods, suffixMods, true, info.Item3 != null ? info.Item3.rName : "", info.Item4);
                    // Stores the owner card with the key so that the slot can refer to this exact
                    // equipped item.
                    slot.ItemData = new System.ValueTuple<Save_Card, string>(card, key);
                    // 后缀
                    if (info.Item3 != null) {
                        var enchants = Cfg_BasePfb.Inst._color._enchant;
                        // The icon's material comes from the enchant colour table, keyed by the
                        // colour of Item3; when there is no Item3, the material is cleared.
                        Material mat = UnityExtensions.FindKeyVal<Material>(enchants, info.Item3._color, null);
                        UnityExtensions.GetRawImage(go, "icon").material = mat;
                    }
                    else {
                        UnityExtensions.GetRawImage(go, "icon").material = null;
                    }
                }
            }
        }
    }

        /// <summary>The cards the detail view browses: hero cards of the deck.</summary>
        bool IsHeroCandidate(Save_Card card)
        {
            // Skill cards are left out first, so the object config is only read for unit cards.
            return !card.rIsSkillCard && card.rObjCfg.rTagMatchHero;
        }

        /// <summary>
        /// Confirm callback of the level-up material box: object materials are paid with that many
        /// non-skill cards of that id from the deck, others from the pack; then the card levels up.
        /// </summary>
        void ApplyCosts(KeyValI[] costList)
        {
            // Each entry is a key with an amount. For example, a key found in ObjectConfig with
            // amount 2 removes two matching non-skill cards from the deck, while any other key
            // takes 2 from the pack.
            foreach (var mat in costList)
            {
                if (ObjectConfig.Inst.GetObjCfg(mat._key) != null)
                {
                    for (int i = 0; i < mat._val; i++)
                    {
                        // Find returns the first match, so repeated loops remove one matching card
                        // at a time.
                        var card = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                        GameState.CardCollection.Remove(card);
                    }
                }
                else
                {
                    GameState.AddPack(mat._key, -mat._val);
                }
            }
            // The level-up runs only after every cost has been taken.
            OnCardLevelUp();
        }

        /// <summary>The hero card a level-up effect belongs to, for the voice played after it.</summary>
        class HeroCardFx
        {
            /// <summary>
            /// Set before the delayed voice call, which reads it.
            /// </summary>
            public Save_Card heroCard;

            public void PlayLevelUpVoice()
            {
                CardDraw.PlayVoice(heroCard, ActorAnimation.lvUp, 1f);
            }
        }
    }
}
