/*
 * Fills an item description panel from either a (Save_Card, string) pair or a bare key string, and
 * handles level-up, chest and cost actions for that item. refreshWithData stores the pair in
 * currentCard and currentKey, then builds the title, icon, description, stats and level-up button
 * from item config. The action methods read currentKey, move pack counts in GameState and
 * broadcast a layer message, so refreshWithData has to run first. The PlayLevelUpFx variants spawn
 * the level-up effect on the icon and play the forge sound, some of them on a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame {
    public partial class Ui_ItemDesc : Ui_Generic {
        /// <summary>
        /// Places the level-up effect on the icon, then scales and shifts it and plays the forge
        /// sound; the other PlayLevelUpFx variants differ only in the setup call and the constants.
        /// </summary>
        void PlayLevelUpFxA() {
            // Unity's overloaded null check is true once this component is destroyed, which stops
            // a delayed call from running after the panel is gone.
            if (this == null) return;
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Init(null);
            fx.transform.position = _icon.transform.position;
            fx.transform.localScale *= 1092f;
            // The offset is added after the position is copied from the icon, so it shifts the
            // effect relative to the icon; swapping the two lines would lose the offset.
            fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(196f)) * 1777f;
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.inst.Sound._cardForge, null).rResName, 547f, 1991f);
        }
        protected override void onInited() {
            // The mask starts hidden on init and on show, and _onPreKill turns it back on before
            // teardown.
            ObjectUtil.SetActive(_mask, false);
        }
        protected override void OnShow4() {
            ObjectUtil.SetActive(_mask, false);
        }
        /// <summary>
        /// Hands the current card and key to ApplyChestData as one tuple.
        /// </summary>
        public override void SaveCardState() => ApplyChestData((currentCard, currentKey));

        void PlayLevelUpFxB() {
            if (this == null) return;
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Setup(null);
            fx.transform.position = _icon.transform.position;
            fx.transform.localScale *= 894f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1572f)) * 854f;
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.inst.Sound._cardForge, null).rResName, 969f, 1542f);
        }

        void PlayLevelUpFxC() {
            if (this == null) return;
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Init(null);
            fx.transform.position = _icon.transform.position;
            fx.transform.localScale *= 491f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(944f)) * 1360f;
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.inst.Sound._cardForge, null).rResName, 988f, 916f);
        }
        protected override void _onPreKill() {
            ObjectUtil.SetActive(_mask, true);
        }
        void RefreshItemData() {
            // The old key is kept so its pack count can be moved to the rebuilt key below.
            var tj = currentKey;
            var parsed = CardDraw.ParseItemKey(currentKey);
            // Parsing and rebuilding replaces currentKey with the rebuilt form.
            currentKey = CardDraw.BuildItemKey(parsed);
            // With a card, the card is told about the new key; without one, one pack moves from
            // the old key to the new key (old count 2 → 1, new count 0 → 1).
            if (currentCard != null) currentCard.onTjChanged(currentKey, false);
            else {
                GameState.AddPack(tj, -1);
                GameState.AddPack(currentKey, 1);
            }
            SpawnSparks();
            LayerUtil.Broadcast("noObj");
        }
        void StartDelayedActions() {
            // Queues six calls of PlayLevelUpFxC with delays 0, 76, 152, 228, 304 and 380, so the
            // effect repeats.
            for (var i = 0; i < 6; i++) {
                UnityExtensions.DelaySeconds(i * 76f, PlayLevelUpFxC);
            }
        }
        /// <summary>
        /// Rebuilds the key like RefreshItemData, but calls onTjReplaced with true and then builds
        /// the third cost list.
        /// </summary>
        void RefreshDestructibleItem() {
            var tj = currentKey;
            var parsed = CardDraw.ParseItemKey(currentKey);
            currentKey = CardDraw.BuildItemKey(parsed);
            if (currentCard != null) currentCard.onTjReplaced(currentKey, true);
            else {
                GameState.AddPack(tj, -1);
                GameState.AddPack(currentKey, 1);
            }
            BuildThirdCosts();
            LayerUtil.Broadcast("Destructible");
        }

        public void UpdateChoice() {
            // Item keys go to the levelled cost list; any other key goes to ApplyChoice.
            if (CardDraw.IsItemKey(currentKey)) {
                ShowCostListWithLevel();
                return;
            }
            ApplyChoice();
        }

        void OpenChest() {
            // Adds one pack for the current key before starting the staggered effects.
            GameState.AddPack(currentKey, 1);
            StartDelayedActions();
            LayerUtil.Broadcast("chest1");
        }

        void PlayLevelUpFxD() {
            if (this == null) return;
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Restart(null);
            fx.transform.position = _icon.transform.position;
            fx.transform.localScale *= 196f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(367f)) * 1943f;
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.inst.Sound._cardForge, null).rResName, 1079f, 349f);
        }
        public override void refreshWithData(object user_data) {
            UnityExtensions.PlaySound("gold", 1849f, 1507f);
            bool hasNum = true;
            (currentCard, currentKey) = UnityExtensions.ConvertOrDefault<(Save_Card, string)>(user_data, default((Save_Card, string)));
            if (currentKey == null) {
                // A bare string becomes the key and hasNum is set false, which later hides the
                // level-up button for item keys.
                currentKey = user_data as string;
                hasNum = false;
            }
            // If either object exists or a debug flag is set, the panel is moved to a fixed
            // position and the mask is hidden.
            if (null != LayerUtil.FindObject("pfb/objs/") || null != LayerUtil.FindObject("pfb/fx/")
                || GameFlow.DebugLayout
                || Main.IsDebugBuild()) {
                _root.anchoredPosition3D = new Vector3(1726f, 313f);
                ObjectUtil.SetActive(_mask, false);
            }
            // Item keys are looked up by their base id, and other keys by the full key.
            var json = CardDraw.IsItemKey(currentKey) ? Cfg_Item.ResolveInstance().FindItem(CardDraw.GetItemBaseId(currentKey)) : Cfg_Item.GetInstance().FindByKey(currentKey);
            _title.text = json.GetDisplayName();
            _icon.texture = (Texture)UnityExtensions.GetTexture(json._icon, "", true);
            // Only the first segment of the tag, before the separator, is localized.
            var itemTag = UnityExtensions.Localize(UnityExtensions.SplitFirst(json._tag, '\uFFA4'));
            if (UnityExtensions.HasText(itemTag)) {
                itemTag = UnityExtensions.LookupText(">" + itemTag + " of ", _desc.fontSize + 2);
                if (!json.HasDangerTag()) _desc.text = itemTag + "num" + json.LocalDesc();
                else {
                    // The level index is the pack count minus one, so a count of 1 gives level 0.
                    var tjLv = GameState.GetPackCount(currentKey) - 1;
                    var nameOfTj = json.GetLevelName(tjLv);
                    _desc.text = itemTag + "ui_nodeCollect" + nameOfTj;
                }
            } else _desc.text = json.GetDesc();
            if (CardDraw.IsItemKey(currentKey)) {
                // j is the base entry, c is the level, and the two attachments feed the modifier
                // text.
                var (j, c, jsonAttach, _3, jsonAttachStay) = CardDraw.ParseItemKey(currentKey);
                if (jsonAttach != null) _title.text += "#" + jsonAttach.GetName();
                // A non-empty _3 replaces the whole title and drops the attachment suffix added
                // above.
                if (UnityExtensions.HasText(_3)) _title.text = _3;
                var strAttach = jsonAttach?.GetModifiers(c, true);
                var strAttachStay = jsonAttachStay?.GetStayModifiers(c, true);
                _stats.text = j.GetModifierText(c, strAttach, strAttachStay, false, "roomBorder", null);
                // The button is shown only for card-backed data below the upgrade cap; with c = 2
                // and a cap of 3 it is shown.
                ObjectUtil.SetActive(_btnLvUp, hasNum && c < j.GetUpgradeCount());
                if (jsonAttach != null) {
                    // The enchant material is chosen by the attachment's color; otherwise the
                    // material is cleared, so the previous item's material is not kept.
                    var json2 = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.inst._color._enchant, jsonAttach._color, null);
                    _icon.material = json2;
                } else
                    _icon.material = null;
            } else {
                _stats.text = "collect";
                // Items without levels always show the button.
                if (!json.HasLevels()) ObjectUtil.SetActive(_btnLvUp, true);
                else {
                    var modLv = GameState.GetPackCount(currentKey) - 1;
                    // With a pack count of 3, modLv is 2, and the button stays visible while that
                    // is below the total level.
                    ObjectUtil.SetActive(_btnLvUp, modLv < json.GetSpriteTotalLevel());
                }
                _icon.material = null;
            }
        }

        void ResetAndLog() {
            GameState.AddPack(currentKey, 0);
            RefreshLoopState();
            LayerUtil.Broadcast("loop Loop");
        }

        public void ToggleState() {
            // Item keys open the level cost and other keys open the plain cost.
            if (CardDraw.IsItemKey(currentKey)) {
                ShowLevelCost();
                return;
            }
            ShowCost();
        }

        void ApplyAgainAction() {
            GameState.AddPack(currentKey, 1);
            SpawnSmoke();
            LayerUtil.Broadcast("再次行动");
        }

        void BuildCostList() {
            // The level-0 cost list works as a probe: when it is empty, the item has no upgrades
            // and the max-level view is shown.
            var para = new CostContext();
            para.Owner = this;
            var json = Cfg_Item.Inst.FindItemById(currentKey);
            para.costList = json.GetCostsFromOne(0);
            if (para.costList == null || para.costList.Length < 1) {
                ShowMaxLevel();
                return;
            }
            // Costs are then taken for the current pack count and shown at the fixed x offset.
            var modLv = GameState.GetPackCount(currentKey);
            para.costList = json.GetCosts(modLv);
            para.cost_x = 309f;
            CardDraw.ShowMaterialBox(para.costList, para.cost_x, para.acc);
        }
        void BuildCostListAlt() {
            // Same flow as BuildCostList, but with a different config lookup and upgrade-cost
            // call, and ResetPanel when there are no level-0 costs.
            var para = new CostContext();
            para.Owner = this;
            var json = Cfg_Item.ReadInstance().FindItemByKeyG(currentKey);
            para.costList = json.GetCosts(0);
            if (para.costList == null || para.costList.Length < 1) {
                ResetPanel();
                return;
            }
            var modLv = GameState.GetPackCount(currentKey);
            para.costList = json.GetUpgradeCosts(modLv);
            para.cost_x = 1078f;
            CardDraw.ShowMaterialBox(para.costList, para.cost_x, para.acc);
        }

        void PlayLevelUpFxE() {
            if (this == null) return;
            // Same as the other PlayLevelUpFx variants, but it restarts the effect and uses its
            // own scale, offset and sound values.
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Restart(null);
            fx.transform.position = _icon.transform.position;
            fx.transform.localScale *= 1331f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(661f)) * 1460f;
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.inst.Sound._cardForge, null).rResName, 363f, 836f);
        }
    }
}
