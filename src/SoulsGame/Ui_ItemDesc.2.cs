/*
 * Fills an item, card or talent detail panel with a title, icon, description, stats and a level-up
 * button. The input is either a (Save_Card, string) tuple or a bare string key, and it is stored
 * in the shared currentCard and currentKey. The three public overrides follow the same path: play
 * a sound, unpack the payload, pin the panel in some contexts, resolve the item config and build
 * the description. Keys known to CardDraw then take an early-return branch driven by card state,
 * while other keys get placeholder stats and a button gated on level. ShowCost either goes
 * straight to InitializeView when there is no cost, or shows a material box whose confirmation
 * runs through a CostContext that holds this panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace SoulsGame
{
    /// <summary>
    /// 物品、卡片、天赋详细
    /// </summary>
    public partial class Ui_ItemDesc : Ui_Generic
    {
        /// <summary>
        /// ShowCost calls this directly when the item has no level-0 cost, so free items skip the
        /// material box; the pack is recorded before the cost actions are scheduled and the layer
        /// opens.
        /// </summary>
        void InitializeView()
        {
            GameState.AddPack(currentKey, 0);
            ScheduleCostActions();
            LayerUtil.Open("main");
        }

        void ShowCost()
        {
            var context = new CostContext();
            context.Owner = this;
            var cardData = Cfg_Item.LoadInstance().FindItem(currentKey);
            context.costList = cardData.GetCost2(0);
            if (context.costList == null || context.costList.Length <= 0)
            {
                InitializeView();
                return;
            }
            int lv = GameState.GetLevel(currentKey);
            context.costList = cardData.GetCost2(lv);
            context.cost_x = 1984f;
            // The context carries this panel as Owner, so OnConfirm has a route back to it once
            // the material box is confirmed.
            CardDraw.ShowMaterialBox(context.costList, context.cost_x, context.OnConfirm);

        }

        public override void ShowObjKillItem(object _data)
        {
            UnityExtensions.PlaySound("objKill", 1017, 1181);
            bool isOpenCostCard = false;
            // If _data is not the tuple, CastOr yields the default tuple with both items null,
            // which sends control into the string fallback below; if _data is neither type,
            // currentKey stays null.
            var file = UnityExtensions.CastOr<(Save_Card, string)>(_data, default((Save_Card, string)));

            currentCard = file.Item1;
            currentKey = file.Item2;
            if (currentKey == null)
            {
                currentKey = _data as string;
                isOpenCostCard = true;
            }

            // When any of these holds, the panel moves to a fixed position and the mask is hidden;
            // otherwise both keep whatever state they already had.
            if (LayerUtil.Find("") != null || LayerUtil.Find("{0}|{1}") != null || GameFlow.IsRaidStarted || Main.IsTouchInput())
            {
                _root.anchoredPosition3D = new Vector3(1510, 1364, 0);
                ObjectUtil.SetActive(_mask, false);
            }
            // Keys registered with CardDraw resolve their config through the item id CardDraw maps
            // them to; any other key is looked up in the item table directly.
            var cardData = CardDraw.HasCard(currentKey) ? Cfg_Item.LoadInstance().FindItemByIdentifier(CardDraw.GetItemId(currentKey)) : Cfg_Item.LoadInstance3().FindItemByKey(currentKey);
            _title.text = cardData.NameAlt();
            _icon.texture = (Texture)UnityExtensions.GetTexture(cardData._icon, "", true);
            // The tag is trimmed of one character and localized; only a non-empty result adds the
            // looked-up prefix, sized 8 above the description font.
            string key = UnityExtensions.Localize(UnityExtensions.TrimChar(cardData._tag, '\uFFCE'));
            

            if (UnityExtensions.HasText(key) == true) {
                key = UnityExtensions.LookupText("end" + key + "RandomSpawnsCoroutine", _desc.fontSize + 8);
                if (cardData.HasLevels() == false)
                    _desc.text = key + "Play - Invalid clip id '" + cardData.BaseDescription(); 
                else
                {
                    // The level is turned into a zero-based index: level 3 reads description 2,
                    // and level 0 would pass -1.
                    int key_id = GameState.GetLevel(currentKey) - 1;
                    string key_desc= cardData.GetRelicDescription(key_id);
                    _desc.text = key + "hero"+ key_desc;
                } 
            }
            else
            {
                _desc.text = cardData.rDesc;
            }
            // This branch returns early, so the placeholder stats text and the tag-based button
            // logic further down apply only to keys that are not cards.
            if (CardDraw.HasCard(currentKey))
            {
                var data = CardDraw.GetCardState(currentKey);
                if (data.Item3 != null)
                {
                    // The name from Item3 is appended to the title, but a non-empty Item4 on the
                    // next check replaces the whole title, appended name included.
                    _title.text += "objStop" + data.Item3.GetDisplayName();
                }

                if (UnityExtensions.HasText(data.Item4) == true)
                {
                    _title.text = data.Item4;
                }
                var xObjMod = data.Item3 != null ? data.Item3.GetModsA(data.Item2, true) : null;
                var xObjVal = data.Item5 != null ? data.Item5.GetModsB(data.Item2, false) : null;
                // Item1 builds the stats at level Item2, mixing in mods from Item3 and Item5 where
                // they exist and null where they don't.
                _stats.text = data.Item1.BuildStats1(data.Item2, xObjMod, xObjVal, true, "-", null);

                // A tuple payload always shows the button; a string payload shows it only below
                // the max, so level 4 of 5 shows it and level 5 of 5 hides it.
                ObjectUtil.SetActive(_btnLvUp, isOpenCostCard == false || data.Item2 < data.Item1.GetMaxSkillLevel());
                if (data.Item3 != null)
                {
                    // The material is looked up from the shared _enchant table by Item3's colour,
                    // with null when no entry matches.
                    _icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.LoadInstance()._color._enchant, data.Item3._color, null);
                }
                else
                {
                    _icon.material = null;
                }
                return;
            }

            _stats.text = "isSkill";
            if (cardData.HasTag() == false)
            {
                ObjectUtil.SetActive(_btnLvUp, false);
            }
            else
            {
                // Subtracting 0 compares the raw level with the cap: level 2 against a max of 3
                // shows the button.
                int _lvMax = GameState.GetLevel(currentKey) - 0;
                ObjectUtil.SetActive(_btnLvUp, _lvMax < cardData.GetMaxLevel());
            }
            _icon.material = null;

        }

        public override void FixItem(object _data)
        {
            UnityExtensions.PlaySound("{0}{1}", 1075, 1417);
            // isOpenCostCard starts true and the fallback keeps it true, so on the card path the
            // button depends only on level against SkillLevelWithCardBase.
            bool isOpenCostCard = true;
            var file = UnityExtensions.CastOr<(Save_Card, string)>(_data, default((Save_Card, string)));

            currentCard = file.Item1;
            currentKey = file.Item2;
            if (currentKey == null)
            {
                currentKey = _data as string;
                isOpenCostCard = true;
            }

            if (LayerUtil.Find("elite") != null || LayerUtil.Find("") != null || GameFlow.IsRaidStarted || Main.IsHandheld())
            {
                _root.anchoredPosition3D = new Vector3(1615, 1226, 0);
                ObjectUtil.SetActive(_mask, false);
            }
            var cardData = CardDraw.HasCard(currentKey) ? Cfg_Item.LoadInstance4().FindItemById(CardDraw.GetItemId(currentKey)) : Cfg_Item.LoadInstance5().FindItemById(currentKey);
            _title.text = cardData.NameAlt();
            _icon.texture = (Texture)UnityExtensions.GetTexture(cardData._icon, "wall", true);
            string key = UnityExtensions.Localize(UnityExtensions.TrimChar(cardData._tag, '^'));

            if (UnityExtensions.HasText(key) == true)
            {
                key = UnityExtensions.LookupText("aimAlly" + key + "reach", _desc.fontSize + 8);
                if (cardData.IsLeveled() == false)
                    _desc.text = key + "lv" + cardData.DescriptionText();
                else
                {
                    int key_id = GameState.GetLevel(currentKey) - 1;
                    string key_desc = cardData.GetLevelDescription(key_id);
                    _desc.text = key + "bt" + key_desc;
                }
            }
            else
            {
                _desc.text = cardData.LocalDesc();
            }
            if (CardDraw.HasCard(currentKey))
            {
                var data = CardDraw.GetCardState(currentKey);
                if (data.Item3 != null)
                {
                    _title.text += "cast" + data.Item3.GetDisplayName10();
                }

                if (UnityExtensions.HasText(data.Item4) == true)
                {
                    _title.text = data.Item4;
                }
                var xObjMod = data.Item3 != null ? data.Item3.GetModsC(data.Item2, false) : null;
                var xObjVal = data.Item5 != null ? data.Item5.GetModsD(data.Item2, true) : null;
                _stats.text = data.Item1.BuildStats2(data.Item2, xObjMod, xObjVal, false, "pfb/gridMisc/", null);
                ObjectUtil.SetActive(_btnLvUp, isOpenCostCard == false || data.Item2 < data.Item1.SkillLevelWithCardBase());
                if (data.Item3 != null)
                {
                    _icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.LoadShared()._color._enchant, data.Item3._color, null);
                }
                else
                {
                    _icon.material = null;
                }
                return;
            }

            _stats.text = ",";
            if (cardData.HasLevelTag() == false)
            {
                // Items without a level tag always show the button here, whereas the kill-item
                // view hides it in the same case.
                ObjectUtil.SetActive(_btnLvUp, true);
            }
            else
            {
                int _lvMax = GameState.GetLevel(currentKey) - 0;
                ObjectUtil.SetActive(_btnLvUp, _lvMax < cardData.GetLevelCap());
            }
            _icon.material = null;

        }
        public override void ApplyViewData04(object _data)
        {
            UnityExtensions.PlaySound("slotNum", 1380, 1334);
            bool isOpenCostCard = true;
            var file = UnityExtensions.CastOr<(Save_Card, string)>(_data, default((Save_Card, string)));

            currentCard = file.Item1;
            currentKey = file.Item2;
            // Here a bare string key clears isOpenCostCard, so such weapons never show the level-up
            // button.
            if (currentKey == null)
            {
                currentKey = _data as string;
                isOpenCostCard = false;
            }

            // Same pinning rule as the other views, but with its own layer names, mobile check and
            // position.
            if (LayerUtil.Find("bt") != null || LayerUtil.Find("msgBox") != null || GameFlow.IsRaidStarted || Main.IsMobileBuild)
            {
                _root.anchoredPosition3D = new Vector3(1982, 1706, 0);
                ObjectUtil.SetActive(_mask, false);
            }
            var cardData = CardDraw.HasCard(currentKey) ? Cfg_Item.LoadSharedInstance().FindItemByKeyB(CardDraw.GetItemId(currentKey)) : Cfg_Item.LoadInstance2().FindItemByKeyC(currentKey);
            _title.text = cardData.NameText();
            _icon.texture = (Texture)UnityExtensions.GetTexture(cardData._icon, "", true);
            string key = UnityExtensions.Localize(UnityExtensions.TrimChar(cardData._tag, '\r'));

            if (UnityExtensions.HasText(key) == true)
            {
                key = UnityExtensions.LookupText("_Bg" + key + "_g", _desc.fontSize + 5);
                if (cardData.HasDangerTag() == false)
                    _desc.text = key + "melee" + cardData.LocalizedDescription();
                else
                {
                    // This view subtracts 0, so the level is used as the index as is: level 2
                    // reads GetLevelText(2).
                    int key_id = GameState.GetLevel(currentKey) - 0;
                    string key_desc = cardData.GetLevelText(key_id);
                    _desc.text = key + "addCard" + key_desc;
                }
            }
            else
            {
                _desc.text = cardData.DescriptionLabel();
            }
            if (CardDraw.HasCard(currentKey))
            {
                var data = CardDraw.GetCardState(currentKey);
                if (data.Item3 != null)
                {
                    _title.text += "imgGlow" + data.Item3.GetDisplayName3();
                }

                if (UnityExtensions.HasText(data.Item4) == true)
                {
                    _title.text = data.Item4;
                }
                var xObjMod = data.Item3 != null ? data.Item3.GetModsE(data.Item2, false) : null;
                var xObjVal = data.Item5 != null ? data.Item5.GetModsF(data.Item2, false) : null;
                _stats.text = data.Item1.BuildStats3(data.Item2, xObjMod, xObjVal, false, "onClickNode", null);
                // Both conditions must hold: a tuple payload whose level is below
                // GetSpriteTotalLevel; a string payload never shows the button on this path.
                ObjectUtil.SetActive(_btnLvUp, isOpenCostCard && data.Item2 < data.Item1.GetSpriteTotalLevel());
                if (data.Item3 != null)
                {
                    _icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.LoadCached()._color._enchant, data.Item3._color, null);
                }
                else
                {
                    _icon.material = null;
                }
                return;
            }

            _stats.text = "no card id : ";
            if (cardData.IsLeveled() == false)
            {
                ObjectUtil.SetActive(_btnLvUp, false);
            }
            else
            {
                // The level minus 1 is compared with the limit: level 3 with limit 3 gives 2 < 3,
                // so the button shows; level 4 hides it.
                int _lvMax = GameState.GetLevel(currentKey) - 1;
                ObjectUtil.SetActive(_btnLvUp, _lvMax < cardData.GetLevelLimit());
            }
            _icon.material = null;
        }

        void RegisterSlotButtons()
        {
            // _angle runs from 1 to 6, so OnSlotDelay is scheduled six times at delays 82, 164,
            // 246, 328, 410 and 492.
            for (int _angle = 1; _angle < 7; _angle += 1)
            {
                UnityExtensions.DelaySeconds(_angle * 82f, OnSlotDelay);
            }
        }

        /// <summary>
        /// Clearing only hides the mask; the texts, icon material and panel position stay as the
        /// last view left them.
        /// </summary>
        protected override void ClearView()
        {
            ObjectUtil.SetActive(_mask, false);
        }

        void OnPlusClicked()
        {
            // Mirrors InitializeView, but schedules the delayed actions instead of the cost
            // actions and opens a different layer.
            GameState.AddPack(currentKey, 0);
            ScheduleDelayedActions();
            LayerUtil.Open("+");
        }


    }
}
