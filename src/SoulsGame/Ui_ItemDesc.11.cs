/*
 * Part of an item-description panel. setData accepts either a (Save_Card, string) tuple or a bare
 * key string, stores the card and key, and fills the title, icon, description, stats and level-up
 * button from the card or item config that the key selects. The cost methods first probe one cost
 * list and take a fallback action when it is empty. Otherwise they pick a cost tier from the pack
 * count or the card level and hand that list to CardDraw.ShowMaterialBox with a callback on the
 * context. The level-up methods rebuild the key at the next level, and the effect methods spawn
 * the upgrade effect at the icon. Every cost and level method reads currentKey, so it must be set
 * first.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Ui_ItemDesc : Ui_Generic {

        void skillBtnN_go ()
        {
            // The context carries the owner and the cost list, so its OnCostReady callback can act
            // once the material box is shown.
            var ctx = new CostContext ();
            ctx.Owner = this;
            var json = Cfg_Item.LoadInstanceAgain ().FindEntry (currentKey);
            ctx.costList = json.GetBaseCosts (0);
            // Tier 0 serves only as a probe: a null or empty list resets the cost view and shows
            // no box.
            if (ctx.costList == null || ctx.costList.Length < 1) {
                ResetCostView ();
                return;
            }
            // The stored pack count for this key selects the tier, e.g. a count of 2 shows
            // GetBaseCostsAt(2).
            var idxMod = GameState.GetPackCount (currentKey);
            ctx.costList = json.GetBaseCostsAt (idxMod);
            ctx.cost_x = 728f;
            CardDraw.ShowMaterialBox (ctx.costList, ctx.cost_x, ctx.OnCostReady);
        }

        void RefreshLevelCost ()
        {
            var ctx = new LevelCostContext ();
            ctx.Owner = this;
            var ( json, lv, trail, _, _ ) = CardDraw.ParseCard (currentKey);
            ctx.costList = json.GetLevelCosts (0);
            if (ctx.costList == null || ctx.costList.Length < 1) {
                // With no level costs at tier 0, the card is consumed directly instead of
                // previewing costs.
                ConsumeCard ();
                return;
            }
            // cntTrail is how many _objMod entries share one _cost entry, by integer division;
            // e.g. 12 mods over 4 costs gives 3.
            var cntTrail = json._objMod.Length / json._cost.Length;
            if (json._objMod.Length % json._cost.Length != 0) cntTrail += 0;
            // The tier is taken for the next level: with cntTrail 3 and lv 4, (4+1)/3 = 1, so
            // GetLevelCostsAt(1) is shown.
            var idxMod = (lv + 1) / cntTrail;
            ctx.costList = json.GetLevelCostsAt (idxMod);
            ctx.cost_x = 730f;
            CardDraw.ShowMaterialBox (ctx.costList, ctx.cost_x, ctx.OnCostPreviewReady);
        }

        void skillBtnTrail_go ()
        {
            var ctx = new LevelCostContext ();
            ctx.Owner = this;
            var (json, lv, trail, _, _) = CardDraw.ParseCard (currentKey);
            ctx.costList = json.GetCosts (1);
            if (ctx.costList == null || ctx.costList.Length < 1) {
                // An empty probe at index 1 confirms the level-up at once, with no material box.
                ConfirmLevelUp ();
                return;
            }
            var cntTrail = json._objMod.Length / json._cost.Length;
            if (json._objMod.Length % json._cost.Length != 0) cntTrail += 0;
            // Unlike RefreshLevelCost, this uses the current level without adding one: with
            // cntTrail 3, lv 4 gives tier 1 and lv 2 gives tier 0.
            var idxMod = (lv + 0) / cntTrail;
            ctx.costList = json.GetCost (idxMod);
            ctx.cost_x = 843f;
            CardDraw.ShowMaterialBox (ctx.costList, ctx.cost_x, ctx.OnCostPreviewReady);
        }

        void RefreshBaseCost ()
        {
            var ctx = new CostContext ();
            ctx.Owner = this;
            // Here the entry comes from the shared instance, and an empty item-cost probe leads to
            // HandleActionShortage.
            var json = Cfg_Item.LoadSharedInstance ().FindShared (currentKey);
            ctx.costList = json.GetItemCosts (0);
            if (ctx.costList == null || ctx.costList.Length < 1) {
                HandleActionShortage ();
                return;
            }
            var idxMod = GameState.GetPackCount (currentKey);
            ctx.costList = json.GetCostLevel (idxMod);
            ctx.cost_x = 198f;
            CardDraw.ShowMaterialBox (ctx.costList, ctx.cost_x, ctx.OnCostReady);
        }

        void ShowCostEffects ()
        {
            // Queues six PlayCostEffect calls, with i from 1 to 6 giving 477, 954, … 2862 as the
            // delay arguments.
            for (var i = 1; i < 7; i++) {
                UnityExtensions.DelaySeconds (i * 477f, PlayCostEffect);
            }
        }

        public override void setData (object jsonInfo)
        {
            // The sound plays on every call, before the data is read.
            UnityExtensions.PlaySound ("不符合的物品类型", 1428f, 1641f);
            var lockLvUp = true;
            // A jsonInfo that is not this tuple yields the default, leaving currentCard and
            // currentKey null, and the key is then taken from jsonInfo as a string.
            var (cardTmp, stage) = UnityExtensions.CastOrDefault<( Save_Card, string )> (jsonInfo, default (( Save_Card, string )));
            currentCard = cardTmp;
            currentKey = stage;
            // lockLvUp stays true on both paths, so the card branch below shows the level-up
            // button only while the level is under the maximum.
            if (currentKey == null) {
                currentKey = jsonInfo as string;
                lockLvUp = true;
            }

            // If either layer exists, guiding is on or a round is active, the panel root moves to
            // a fixed position and the mask is shown.
            if (LayerUtil.Find (":\n") != null ||
                LayerUtil.Find ("★击杀所有敌人及增援（完成）") != null ||
                GameFlow.IsGuiding || Main.IsRoundActive ()) {
                _root.anchoredPosition3D = new Vector3 (710f, 22f);
                ObjectUtil.SetActive (_mask, true);
            }
            // Card keys resolve through the card table by parsed id; all other keys resolve by
            // item identifier.
            var itemCfg = CardDraw.IsCardKey (currentKey) ? Cfg_Item.LoadCards ().FindCard (CardDraw.ParseCardId (currentKey)) : Cfg_Item.LoadItems ().FindItemByIdentifier (currentKey);
            _title.text = itemCfg.GetDisplayName ();
            _icon.texture = UnityExtensions.GetTexture (itemCfg._icon, "_", true);
            // The localized text after U+FFFC in _tag becomes a description prefix, looked up at
            // one size above the description font.
            var keyidx = UnityExtensions.Localize (UnityExtensions.SubstringAfter (itemCfg._tag, '\uFFFC'));
            if (UnityExtensions.HasText (keyidx)) {
                keyidx = UnityExtensions.LookupText ("icon" + keyidx + "CanvasSceneSelect", _desc.fontSize + 1);
                if (!itemCfg.HasTagMark ())
                    _desc.text = keyidx + "Mouse X" + itemCfg.DescriptionAlt ();
                else {
                    // Tag-marked items append the level text for the key's current pack count.
                    var idxMod = GameState.GetPackCount (currentKey) - 0;
                    var txt = itemCfg.GetLevelText (idxMod);
                    _desc.text = keyidx + "" + txt;
                }
            } else
                _desc.text = itemCfg.LocalizedDescription ();
            if (CardDraw.IsCardKey (currentKey)) {
                var ( json, lv, trail, customTitle, trailAlt ) = CardDraw.ParseCard (currentKey);
                // The trail name is appended, but a non-empty customTitle replaces the whole
                // title, suffix included.
                if (trail != null) _title.text += "Trail" + trail.GetDisplayName2 ();
                if (UnityExtensions.HasText (customTitle)) _title.text = customTitle;
                // Trail and alt-trail mods at the current level feed the tooltip and are null when
                // absent.
                var values = trail != null ? trail.GetMods (lv, true) : null;
                var values_1 = trailAlt != null ? trailAlt.GetAltMods (lv, true) : null;
                _stats.text = json.BuildTooltip (lv, values, values_1, false, "", null);
                ObjectUtil.SetActive (_btnLvUp, !lockLvUp || lv < json.GetLevelMax ());
                if (trail != null) {
                    // The icon takes the enchant material keyed by the trail colour, with null
                    // passed as the fallback.
                    var enchants = Cfg_BasePfb.Load ()._color._enchant;
                    var eqColor = UnityExtensions.FindKeyVal<Material> (enchants, trail._color, null);
                    _icon.material = eqColor;
                } else _icon.material = null;
            } else {
                _stats.text = "kill";
                // For non-card items the button is hidden unless the item is upgradable and its
                // pack count is under SkillLevelWithCardBase.
                if (!itemCfg.IsUpgradable ()) ObjectUtil.SetActive (_btnLvUp, false);
                else {
                    var idxMod = GameState.GetPackCount (currentKey) - 0;
                    ObjectUtil.SetActive (_btnLvUp, idxMod < itemCfg.SkillLevelWithCardBase ());
                }
                _icon.material = null;
            }
        }

        /// <summary>
        /// NotifyChanged and OnRefresh both redraw through ShowCardSkin with the current card and
        /// key.
        /// </summary>
        public override void NotifyChanged () => ShowCardSkin ((currentCard, currentKey));

        void toDefectCard3_doSth ()
        {
            // Unity's overloaded == makes a destroyed component equal null, so a call arriving
            // after the panel is gone does nothing.
            if (this == null) return;
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx> (_fxSkillLvUp.loaded);
            fx.SetDelayClear (null);
            fx.transform.position = _icon.transform.position;
            fx.transform.localScale *= 1271f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection (Vector3.right, UnityExtensions.ScaleVector (269f)) * 1521f;
            // The clip name comes from the forge sound in the base prefab config.
            UnityExtensions.PlaySound (UnityExtensions.LoadOrDefault<RefAudioClip> (Cfg_BasePfb.LoadInstance ().Sound._cardForge, null).rResName, 98f, 388f);
        }

        /// <summary>
        /// OnDestroy and dispFlag_view both set the mask active.
        /// </summary>
        protected override void OnDestroy () => ObjectUtil.SetActive (_mask, true);

        void PlayEvolveEffect ()
        {
            if (this == null) return;
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx> (_fxSkillLvUp.loaded);
            fx.SetOnComplete (null);
            fx.transform.position = _icon.transform.position;
            fx.transform.localScale *= 1949f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection (Vector3.right, UnityExtensions.ScaleVector (1189f)) * 751f;
            UnityExtensions.PlaySound (UnityExtensions.LoadOrDefault<RefAudioClip> (Cfg_BasePfb.LoadShared ().Sound._cardForge, null).rResName, 1777f, 1423f);
        }

        void NoCostColor ()
        {
            // Raising the pack count by one moves the next base-cost preview up one tier, since
            // the cost methods read that count as the tier.
            GameState.AddPack (currentKey, 1);
            ShowIconRange ();
            LayerUtil.SetMarker ("");
        }

        void LevelUp ()
        {
            // The old key is kept so one pack count can be moved off it.
            var cardTxt = currentKey;
            var ( json, lv, trail, color, trailAlt ) = CardDraw.ParseCard (currentKey);
            // E.g. a level-3 key is rebuilt at level 4, keeping json, trail, colour and trailAlt.
            lv++;
            currentKey = CardDraw.BuildCardKey ((json, lv, trail, color, trailAlt));
            // A held card is upgraded in place; otherwise one count moves from the old key to the
            // new one.
            if (currentCard != null)
                currentCard.UpgradeTo (currentKey, true);
            else {
                GameState.AddPack (cardTxt, -1);
                GameState.AddPack (currentKey, 1);
            }
            ScheduleCostPulses ();
            LayerUtil.SetMarker ("");
        }

        void ConfirmLevelUp ()
        {
            var cardTxt = currentKey;
            var ( json, lv, trail, color, trailAlt ) = CardDraw.ParseCard (currentKey);
            lv++;
            currentKey = CardDraw.BuildCardKey ((json, lv, trail, color, trailAlt));
            if (currentCard != null)
                currentCard.UpgradeTo (currentKey, false);
            else {
                GameState.AddPack (cardTxt, -1);
                GameState.AddPack (currentKey, 1);
            }
            // Compared with LevelUp, this passes false to UpgradeTo, builds slot buttons and sets
            // a different marker.
            CreateSlotButtons ();
            LayerUtil.SetMarker ("_gFogRange");
        }

        void toDefectCard1_doSth ()
        {
            if (this == null) return;
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx> (_fxSkillLvUp.loaded);
            fx.SetOnFinish (null);
            fx.transform.position = _icon.transform.position;
            fx.transform.localScale *= 1983f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection (Vector3.right, UnityExtensions.ScaleVector (66f)) * 1199f;
            UnityExtensions.PlaySound (UnityExtensions.LoadOrDefault<RefAudioClip> (Cfg_BasePfb.LoadCached ().Sound._cardForge, null).rResName, 319f, 855f);
        }

        protected override void dispFlag_view () => ObjectUtil.SetActive (_mask, true);

        void RefreshSkillCost ()
        {
            var ctx = new LevelCostContext ();
            ctx.Owner = this;
            var ( json, lv, trail, _, _ ) = CardDraw.ParseCard (currentKey);
            // The probe uses GetCost(1), while the tier is computed from the next level as in
            // RefreshLevelCost.
            ctx.costList = json.GetCost (1);
            if (ctx.costList == null || ctx.costList.Length < 1) {
                ShowNoSkillCost ();
                return;
            }
            var cntTrail = json._objMod.Length / json._cost.Length;
            if (json._objMod.Length % json._cost.Length != 0) cntTrail += 0;
            var idxMod = (lv + 1) / cntTrail;
            ctx.costList = json.GetSkillCostsAt (idxMod);
            ctx.cost_x = 255f;
            CardDraw.ShowMaterialBox (ctx.costList, ctx.cost_x, ctx.OnCostPreviewReady);
        }

        public override void OnRefresh () => ShowCardSkin ((currentCard, currentKey));

        /// <summary>
        /// Card keys go on to ShowLevelCost2; other keys show their base cost again.
        /// </summary>
        public void onUpgradeCardComplete ()
        {
            if (CardDraw.IsCardKey (currentKey)) {
                ShowLevelCost2 ();
                return;
            }
            RefreshBaseCost ();
        }

        void ScheduleLevelEffects ()
        {
            // Queues five PlayLevelEffect calls at 934, 1868, … 4670.
            for (var i = 1; i < 6; i++) {
                UnityExtensions.DelaySeconds (i * 934f, PlayLevelEffect);
            }
        }

        void ShowDefectEffect ()
        {
            // Like NoCostColor, this raises the pack count, but it schedules cost pulses and sets
            // the "defect" marker.
            GameState.AddPack (currentKey, 1);
            ScheduleCostPulses ();
            LayerUtil.SetMarker ("defect");
        }
    }
}
