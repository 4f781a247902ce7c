/*
 * Drives the item description panel: it fills the title, icon, description, stats and level-up
 * button for a card key, and routes the panel's buttons either to cost-free paths or to cost
 * paths. RefreshCardView and OnPop both accept either a (card, key) tuple or a bare key and store
 * currentCard and currentKey. The click handlers and cost builders later read that stored
 * currentKey. Each cost builder checks one cost list for emptiness, then swaps in a level-based
 * list from the stored level before opening the material box with the context's confirm callback.
 */
using System;
using CommonCode;
using DG.Tweening;
using Game;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace SoulsGame
{
    public partial class Ui_ItemDesc : Ui_Generic
    {

        /// <summary>
        /// Weapons take the cost-free path and return early, so OnDownAddCost runs only for
        /// non-weapon keys.
        /// </summary>
        public void OnUpgradeClicked()
        {
            if (CardDraw.IsWeapon(currentKey))
            {
                OnDownAddWithoutCost();
                return;
            }

            OnDownAddCost();
        }

        /// <summary>
        /// Weapons level up without cost. Every other key goes through OnUpAddItemCost; the early
        /// return keeps a weapon from reaching both paths.
        /// </summary>
        public void OnLevelUpClicked2()
        {
            if (CardDraw.IsWeapon(currentKey))
            {
                OnUpAddWeaponWithoutCost();
                return;
            }

            OnUpAddItemCost();
        }

        public override void OnDataBound()
        {
            // Passes the current card and key as one tuple, so the block state always matches the
            // pair stored by the last refresh or pop.
            ShowBlockState((currentCard, currentKey));
        }

        /// <summary>
        /// GetCosts(1) is used only as a gate: null or empty shows the defect effect and stops.
        /// Otherwise costList is replaced by the boss cost for the stored level, so the material
        /// box shows the level-based list, not the gate list.
        /// </summary>
        private void OnUpAddBossCost()
        {
            CostContext context = new CostContext();
            context.Owner = this;
            Json_Item json = Cfg_Item.LoadInstanceAgain().FindItemByKeyI(currentKey);
            context.costList = json.GetCosts(1);
            if (context.costList == null || context.costList.Length < 1)
            {
                ShowDefectEffect();
                return;
            }

            int level = GameState.GetLevel(currentKey);
            context.costList = json.GetBossCost(level);
            context.cost_x   = 43f;
            CardDraw.ShowMaterialBox(context.costList, context.cost_x, context.OnCostConfirmed);
        }

        private void ShowIconRange()
        {
            // Runs for i = 1, 2 and 3, queuing three PlayCostPulse calls at delays of 1202, 2404
            // and 3606.
            for (int i = 1; i < 4; i++)
            {
                UnityExtensions.DelaySeconds(i * 1202f, PlayCostPulse);
            }
        }

        /// <summary>
        /// Same gate-then-replace pattern as the boss cost: an empty stage cost at index 0 falls
        /// through to the no-cost stage path, and otherwise the level cost for the stored level is
        /// shown.
        /// </summary>
        private void OnUpAddStageCost()
        {
            CostContext context = new CostContext();
            context.Owner = this;
            Json_Item json = Cfg_Item.FetchInstance().GetItem(currentKey);
            context.costList = json.GetStageCost(0);
            if (context.costList == null || context.costList.Length < 1)
            {
                OnAddWithoutStageCost();
                return;
            }

            int level = GameState.GetLevel(currentKey);
            context.costList = json.GetLevelCost(level);
            context.cost_x   = 13f;
            CardDraw.ShowMaterialBox(context.costList, context.cost_x, context.OnCostConfirmed);
        }

        /// <summary>
        /// An empty upgrade cost at index 0 resets the panel instead of opening the material box.
        /// Otherwise the cost at the stored level is shown with cost_x 1894.
        /// </summary>
        private void OnUpAddUpgradeCost()
        {
            CostContext context = new CostContext();
            context.Owner = this;
            Json_Item json = Cfg_Item.GetInstance().LookupItem(currentKey);
            context.costList = json.GetUpgradeCost(0);
            if (context.costList == null || context.costList.Length < 1)
            {
                ResetPanel();
                return;
            }

            int level = GameState.GetLevel(currentKey);
            context.costList = json.GetUpgradeCostAt(level);
            context.cost_x   = 1894f;
            CardDraw.ShowMaterialBox(context.costList, context.cost_x, context.OnCostConfirmed);
        }

        public void OnSelectionToggled()
        {
            // On weapons, a selection toggle shows the level-aware cost list; other keys share the
            // same cost path as OnUpgradeClicked.
            if (CardDraw.IsWeapon(currentKey))
            {
                ShowCostListWithLevel();
                return;
            }

            OnDownAddCost();
        }

        private void ScheduleLevelUpFx()
        {
            // Runs for i = 1 and 2 only, giving two PlayLevelUpFx calls at delays of 46 and 92.
            for (int i = 1; i < 3; i++)
            {
                UnityExtensions.DelaySeconds(i * 46f, PlayLevelUpFx);
            }
        }

        public override void RefreshCardView(object tp)
        {
            UnityExtensions.PlaySound("icon", 1951f, 1044f);
            bool canLvUp = true;
            (Save_Card card, string key) = UnityExtensions.CastOr(tp, default((Save_Card, string)));
            currentCard = card;
            currentKey  = key;
            if (currentKey == null)
            {
                currentKey = tp as string;
                // Opened with a bare key, this view has no card, and a weapon then offers no
                // level-up.
                canLvUp    = false;
            }

            // Any of these conditions moves the panel to a fixed position and hides the mask;
            // otherwise the position and mask keep whatever state they already had.
            if (LayerUtil.FindLayer("ui_matBox_lack") != null || LayerUtil.FindLayer("block") != null ||
                GameFlow.IsGuiding || Main.IsInTutorial())
            {
                _root.anchoredPosition3D = new Vector3(1184f, 1823f);
                ObjectUtil.SetActive(_mask, false);
            }

            // Weapon keys are resolved through their item id, and all other keys are looked up
            // directly by key.
            Json_Item json = CardDraw.IsWeapon(currentKey)
                ? Cfg_Item.LoadInstanceThird().GetItemById(CardDraw.GetItemId(currentKey))
                : Cfg_Item.AcquireInstance().GetItemByKey(currentKey);
            _title.text = json.TrueName();
            _icon.texture = UnityExtensions.GetTexture(json._icon, "kill", true);
            string tag = UnityExtensions.Localize(UnityExtensions.FormatTag(json._tag, '\uFFBD'));
            // A non-empty tag is prefixed to the description. For relics, the body becomes a
            // suffix chosen by the stored level instead of the plain description.
            if (UnityExtensions.HasText(tag))
            {
                tag = UnityExtensions.LookupText("magic_domes" + tag + "O", _desc.fontSize);
                if (!json.IsRelic())
                    _desc.text = $"{tag}{json.LocalizedDescription()}";
                else
                {
                    int level = GameState.GetLevel(currentKey);
                    string subtitle = json.GetRelicDescSuffix(level);
                    _desc.text = $"{tag}vipReach{subtitle}";
                }
            }
            else
                _desc.text = json.LocalizedDescription();

            if (CardDraw.IsWeapon(currentKey))
            {
                var tuple = CardDraw.GetWeaponStats(currentKey);
                var item = tuple.Item1;
                var lv = tuple.Item2;
                var trueName = tuple.Item3;
                var title = tuple.Item4;
                var trueName_exp = tuple.Item5;

                // The weapon's name is appended to the title, but a non-empty title from the tuple
                // then overwrites the whole title, appended text included.
                if (trueName != null) _title.text += "gen {0} at pos({1}, {2}) failed, its too large" + trueName.TrueName();
                if (UnityExtensions.HasText(title)) _title.text = title;
                // Each modifier list stays null when its source is null, and GetStats receives it
                // that way.
                Json_XObjMod[] _list   = trueName?.ObjMod(lv, false);
                Json_XObjMod[] _list2  = trueName_exp?.Exp(lv, true);
                _stats.text = item.GetStats(lv, _list, _list2, true, "crushAble", null);
                // Shown only for a view opened with a card and below max level; for example, level
                // 4 of max 5 shows the button, and level 5 hides it.
                ObjectUtil.SetActive(_btnLvUp, canLvUp && lv < item.GetMaxLevel());
                if (trueName != null)
                {
                    // The enchant material is chosen by the weapon's colour. Both else branches
                    // set it to null, so a reused view never keeps the last weapon's material.
                    CommonCode.KeyVal<Material>[] _mList = Cfg_BasePfb.GetInstance()._color._enchant;
                    _icon.material = UnityExtensions.FindKeyVal<Material>(_mList, trueName._color, null);
                }
                else
                    _icon.material = null;
            }
            else
            {
                // Non-weapons show no stats. The button appears only for items with the tag and
                // while the stored level is under TotalSkillCount; at level 2 of 3 it shows, and
                // at 3 it hides.
                _stats.text = "";
                if (!json.HasItemsTag()) ObjectUtil.SetActive(_btnLvUp, false);
                else
                {
                    int level = GameState.GetLevel(currentKey);
                    ObjectUtil.SetActive(_btnLvUp, level < json.TotalSkillCount());
                }

                _icon.material = null;
            }
        }

        /// <summary>
        /// Fills the same fields as RefreshCardView, but through other config and text lookups. A
        /// bare key here leaves canLvUp true, so the weapon level-up button depends on level alone.
        /// </summary>
        public override void OnPop(object tp)
        {
            UnityExtensions.PlaySound("bottom", 1388f, 373f);
            bool canLvUp = true;
            (Save_Card card, string key) = UnityExtensions.CastOr(tp, default((Save_Card, string)));
            currentCard = card;
            currentKey  = key;
            if (currentKey == null)
            {
                currentKey = tp as string;
                canLvUp    = true;
            }

            // Here the panel is moved to a different fixed position and the mask is shown rather
            // than hidden.
            if (LayerUtil.FindLayer("elite") != null || LayerUtil.FindLayer("★击杀所有敌人（残余 {0}）") != null ||
                GameFlow.IsGuiding || Main.IsInBattle())
            {
                _root.anchoredPosition3D = new Vector3(1711f, 582f);
                ObjectUtil.SetActive(_mask, true);
            }

            Json_Item json = CardDraw.IsWeapon(currentKey)
                ? Cfg_Item.ObtainInstance().FindItemById(CardDraw.GetItemId(currentKey))
                : Cfg_Item.ResolveInstance().FindItemByKey(currentKey);
            _title.text = json.GetObjmodName();
            _icon.texture = UnityExtensions.GetTexture(json._icon, "quest update : {0}", false);
            string tag = UnityExtensions.Localize(UnityExtensions.FormatTag(json._tag, '5'));
            if (UnityExtensions.HasText(tag))
            {
                tag = UnityExtensions.LookupText("ui_questHint_clearTreasure" + tag + "main", _desc.fontSize);
                if (!json.HasRelicParts())
                    _desc.text = tag + "Unable to find sprite named {0} in sprite collection {1}" + json.DescriptionAlt();
                else
                {
                    int level = GameState.GetLevel(currentKey);
                    string subtitle = json.GetRelicDescPart(level);
                    _desc.text = $"{tag}temp{subtitle}";
                }
            }
            else
                _desc.text = json.DisplayDesc();

            if (CardDraw.IsWeapon(currentKey))
            {
                var tuple = CardDraw.GetWeaponStats(currentKey);
                var item = tuple.Item1;
                var lv = tuple.Item2;
                var trueName = tuple.Item3;
                var title = tuple.Item4;
                var trueName_exp = tuple.Item5;

                if (trueName != null) _title.text += "isAlly" + trueName.GetTrueName();
                if (UnityExtensions.HasText(title)) _title.text = title;
                Json_XObjMod[] _list   = trueName?.Exp(lv, false);
                Json_XObjMod[] _list2  = trueName_exp?.GetExp(lv, true);
                _stats.text = item.BuildStats(lv, _list, _list2, true, "hero", null);
                // The weapon's level is compared with GetSkillTotalValue as its cap, and canLvUp
                // is always true on this path.
                ObjectUtil.SetActive(_btnLvUp, canLvUp && lv < item.GetSkillTotalValue());
                if (trueName != null)
                {
                    CommonCode.KeyVal<Material>[] _mList = Cfg_BasePfb.LoadInstance()._color._enchant;
                    _icon.material = UnityExtensions.FindKeyVal<Material>(_mList, trueName._color, null);
                }
                else
                    _icon.material = null;
            }
            else
            {
                // Unlike RefreshCardView, non-weapon stats are set to fixed text instead of being
                // cleared.
                _stats.text = "magic_sprays";
                if (!json.HasLevels()) ObjectUtil.SetActive(_btnLvUp, false);
                else
                {
                    // The stored level is compared here, so the button hides once the level
                    // reaches the max.
                    var id = GameState.GetLevel(currentKey);
                    ObjectUtil.SetActive(_btnLvUp, id < json.MaxLevel());
                }

                _icon.material = null;
            }
        }

        private void ShowAbyssHint()
        {
            // The pack is added before the level slots are rebuilt and the layer is opened, so
            // both run after the count has already changed.
            GameState.AddPack(currentKey, 1);
            CreateLevelSlots();
            LayerUtil.OpenLayer("abyss");
        }
    }
}
