/*
 * Shows one card's details in a description panel: name, description, stats, mana cost, rarity
 * background, portrait and the items equipped on it. RefreshView checks whether the equipment
 * frame is active to decide between redrawing the selected card and resetting the view.
 * StepSelection moves selectedIndex through cardList and triggers a redraw. The equip-slot fillers
 * sort the card's equipped items and lay them into the fixed _slots array. ConfirmSupply and
 * RemoveFromCamp move the selected card between game-state collections, invoke a named handler and
 * then destroy the panel's GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using CommonCode;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;

namespace SoulsGame {
    public partial class Ui_CardDesc : Ui_Generic {
        [SerializeField] private Image _cardBg;
        [SerializeField] private RawImage _cardImg;
        [SerializeField] private Text _cardName;
        [SerializeField] private Text _cardDesc;
        [SerializeField] private Text _trueName;
        [SerializeField] private Text AtkText;
        [SerializeField] private Text _parry;
        [SerializeField] private Text HpText;
        [SerializeField] private Image _hpMask;
        [SerializeField] private Text _manaCost;
        [SerializeField] private GameObject _equipFrame;
        
        /// <summary>
        /// Fixed set of slot objects. Items past its length are not shown, and slots past the item
        /// count are hidden.
        /// </summary>
        [SerializeField] private GameObject[] _slots;

        [SerializeField] private GameObject _btnEquip;
        [SerializeField] private GameObject _btnEquipClose;
        /// <summary>
        /// Index into cardList; StepSelection clamps it to 0..Count-1.
        /// </summary>
        private int  selectedIndex;

        private Save_Card selectedCard;

        private List<Save_Card> cardList;
        /// <summary>
        /// Activating _equipFrame after drawing the card also switches RefreshView to its
        /// ResetViewData branch.
        /// </summary>
        private void ShowEquipped(Save_Card card)
        {
            ShowCardInfo(card);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        protected override void SetDefaultTitle() {
            LayerUtil.SetTitle("{0}_{1}");
            GameFlow.Session = null;
        }
        protected override void SetWarningTitle() {
            LayerUtil.SetTitle("警告");
            GameFlow.Session = null;
        }

        public void Close() {
            HideAfterTween2();
        }

        public override void RefreshView() {
            // When the equipment frame is hidden, the selected card is redrawn; when it is shown,
            // the view is reset with null instead.
            if (!_equipFrame.activeSelf) {
                ApplyViewData04(selectedCard);
            } else {
                ResetViewData(null);
            }
        }
        private void PopulateEquipSlots(Save_Card card)
        {
            List<string> listSort;
            // A null or empty equipment dictionary hides every slot and returns before any sorting
            // or config lookup.
            if (card._equips == null || card._equips.Count < 1)
            {
                foreach (var slot in _slots)
                {
                    ObjectUtil.SetActive(slot, false);
                }
                return;
            }
            // The values are copied into a new list, so sorting with Cfg_Item.CompareEquips leaves
            // the card's dictionary untouched. For example, with 2 items and 4 slots, slots 0 and
            // 1 are filled and slots 2 and 3 are hidden.
            listSort = new List<string>(card._equips.Values);
            listSort.Sort(Cfg_Item.CompareEquips);

            for (int i = 0; i < _slots.Length; i++)
            {
                // null, the fallback passed here, marks slot indices that have no item in the
                // sorted list.
                var cItem = UnityExtensions.ReadOr<string>(listSort, i, null);
                var slotGo = _slots[i];
                var comSlot = slotGo.GetComponent<UiComp_ItemSlot>();
                if (cItem == null)
                {
                    ObjectUtil.SetActive(slotGo, false);
                    // Clearing ItemData stops the hidden slot's component from still holding a
                    // pair from an earlier render.
                    comSlot.ItemData = null;
                    UnityExtensions.FindRawImage(slotGo, "<color=#{0}>{1}{2}</color>").material = null;
                }
                else
                {
                    ObjectUtil.SetActive(slotGo, true);
                    // Item1 supplies the icon and GetDesc, Item3 is an optional enchant with a
                    // name and colour, and Item5 is optional native mods; Item2 and Item4 are only
                    // passed through.
                    var cfg = CardDraw.GetItemInfo(cItem);
                    // When Item3 or Item5 is null, the matching mod array stays null and is passed
                    // to GetDesc as null.
                    var descArr = cfg.Item3?.GetMods(cfg.Item2, false);
                    var descNativeArr = cfg.Item5?.GetNativeMods(cfg.Item2, false);
                    UnityExtensions.FindRawImage(slotGo, "").texture = UnityExtensions.GetTexture(
                        cfg.Item1._icon, "forest", false);
                    UnityExtensions.FindText(slotGo, "Splash").text = cfg.Item1.GetDesc(cfg.Item2, descArr,descNativeArr, 
                    true, cfg.Item3 != null ? cfg.Item3.GetName() : "", cfg.Item4);
                    // The slot component keeps the owning card together with the item key.
                    comSlot.ItemData = (card, cItem);
                    if (cfg.Item3 != null)
                    {
                        // The enchant material is looked up by the enchant's colour in the base
                        // prefab config, with null as the fallback when no key matches.
                        var material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetCfg()._color._enchant, cfg.Item3._color, null);
                        UnityExtensions.FindRawImage(slotGo, "").material = material;
                    }
                    else
                    {
                        UnityExtensions.FindRawImage(slotGo, "Ⅸ").material = null;
                    }
                }

            }
        }

        /// <summary>
        /// Follows the same flow as PopulateEquipSlots, but uses CompareEquipKeys, GetModsAt,
        /// GetNativeModsAt, BuildDesc, GetTitle and GetCfgAlt.
        /// </summary>
        private void FillEquipSlots(Save_Card card)
        {
            List<string> listSort;
            if (card._equips == null || card._equips.Count < 0)
            {
                foreach (var slot in _slots)
                {
                    ObjectUtil.SetActive(slot, false);
                }
                return;
            }
            listSort = new List<string>(card._equips.Values);
            listSort.Sort(Cfg_Item.CompareEquipKeys);

            for (int i = 0; i < _slots.Length; i++)
            {
                var cItem = UnityExtensions.ReadOr<string>(listSort, i, null);
                var slotGo = _slots[i];
                var comSlot = slotGo.GetComponent<UiComp_ItemSlot>();
                if (cItem == null)
                {
                    ObjectUtil.SetActive(slotGo, false);
                    comSlot.ItemData = null;
                    UnityExtensions.FindRawImage(slotGo, "Slow Motion").material = null;
                }
                else
                {
                    ObjectUtil.SetActive(slotGo, true);
                    var cfg = CardDraw.GetItemInfo(cItem);
                    var descArr = cfg.Item3?.GetModsAt(cfg.Item2, false);
                    var descNativeArr = cfg.Item5?.GetNativeModsAt(cfg.Item2, true);
                    UnityExtensions.FindRawImage(slotGo, "none").texture = UnityExtensions.GetTexture(
                        cfg.Item1._icon, "tex/items/", false);
                    UnityExtensions.FindText(slotGo, "game saved").text = cfg.Item1.BuildDesc(cfg.Item2, descArr, descNativeArr,
                    false, cfg.Item3 != null ? cfg.Item3.GetTitle() : "lv", cfg.Item4);
                    comSlot.ItemData = (card, cItem);
                    if (cfg.Item3 != null)
                    {
                        var material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetCfgAlt()._color._enchant, cfg.Item3._color, null);
                        UnityExtensions.FindRawImage(slotGo, "audio/cv/").material = material;
                    }
                    else
                    {
                        UnityExtensions.FindRawImage(slotGo, "elite").material = null;
                    }
                }
            }
        }

        /// <summary>
        /// The index is clamped after adding delta. For example, with 3 cards, index 2 and delta
        /// +1, the sum is 3 and it is clamped back to 2. The view is then reapplied, a switch voice
        /// plays if a card is selected, and the layer is refreshed.
        /// </summary>
        public void StepSelection(int delta) {
            selectedIndex += delta;
            selectedIndex = UnityExtensions.Clamp(selectedIndex, 0, cardList.Count - 1);
            ApplyViewData04(null);

            var card = selectedCard;
            if (card != null) {
                CardDraw.PlayVoice(card, CvEvent.switchCard, 1164f);
            }
            LayerUtil.Refresh("tex/ui/");
        }

        private void RenderExitCard(Save_Card card)
        {
            // matchHero is read once here and used twice: to choose the panel layout now and to
            // decide on the equipment refresh at the end.
            Json_XObj cfgObj = card.GetObjCfg();
            bool matchHero = cfgObj.IsMatchHero();
            if (matchHero) {
                SetEquipPanelState(false, true);
            } else {
                SetEquipLayoutTertiary(false, false);
            }

            var cardImg = UnityExtensions.GetTexture(card._cardImg, "", true);
            _cardImg.texture = cardImg;

            // The background sprite is chosen by matching the card's rarity against each entry's
            // key.
            var bgSprKey = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetBase().Sprite._cardBgCfgs, kv => card.rObjCfg._rare == kv._key);
            if (bgSprKey != null) {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgSprKey._val;
            } else {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
            }

            _cardName.text = card._name;
            _cardDesc.text = card.GetDescText(!GameFlow.IsInBattle);
            _trueName.text = UnityExtensions.HasText(cfgObj._trueName)
                ? UnityExtensions.Localize(cfgObj._trueName)
                : "还有未打开的宝箱，确定离开吗？";

            if (cfgObj.IsMatchMon()) {
                // Cards that match a monster show their portrait tinted black; all others are
                // shown untinted in white.
                _cardImg.color = Color.black;
            } else {
                _cardImg.color = Color.white;
            }

            AtkText.text = card.GetAtk().ToString();
            _parry.text = card.GetParryValue().ToString();
            // GetHpLabel is told whether the equip button is unassigned.
            HpText.text = card.GetHpLabel(_btnEquip == null);
            _manaCost.text = card.GetManaValue().ToString();
            // _hpMask is optional. Its fill is the missing fraction of HP, so an _hpRate of 0.25
            // gives a fill of 0.75.
            if (_hpMask != null) {
                _hpMask.fillAmount = 1.0f - card._hpRate;
            }
            if (matchHero) {
                RefreshEquips(card);
            }
        }

        public void ConfirmRelease() {
            Action onConfirm = ReleaseCard;
            // ReleaseCard runs only if the message box is confirmed; the prompt includes the
            // selected card's name.
            CardDraw.ShowMessageBox("onDragStart", "showTip" + selectedCard.GetName() + "{0:F0} %", null, false, onConfirm, null);
        }

        public void ConfirmSupply() {
            // Steps run in order: play voice, add the card to CardList, remove it from Camp, run
            // the "supply" handler if one is registered, then destroy the panel.
            CardDraw.PlayVoice(selectedCard, CvEvent.enterBad, 1242f);
            GameState.CardList.Add(selectedCard);
            GameState.Camp.Remove(selectedCard);
            this["supply"]?.Invoke(null);
            ObjectUtil.DestroyObject(base.gameObject);
        }
        protected override void KillTweensAndSnap() {
            LayerUtil.SetTitle("");
            GameFlow.Session = null;
        }
        
        private void RemoveFromCamp()
        {
            // The "Prefabs" handler runs before the panel is destroyed, so it still executes while
            // this object exists.
            GameState.CampUnits.Remove(selectedCard);
            this["Prefabs"]?.Invoke(null);
            ObjectUtil.DestroyObject(base.gameObject);
        }


        private void SetEquipLayout(bool _bStatSetting, bool _bEquipSetting)
        {
            // The parent of each stat text is toggled, so the whole stat row is hidden, not just
            // its text. The equip frame is always turned on here and the close button always off;
            // only the stat rows and the equip button follow the arguments.
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, _bStatSetting);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, _bStatSetting);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, _bStatSetting);
            ObjectUtil.SetActive(_equipFrame, true);
            ObjectUtil.SetActive(_btnEquip, _bEquipSetting);
            ObjectUtil.SetActive(_btnEquipClose, false);
        }
    }
}
