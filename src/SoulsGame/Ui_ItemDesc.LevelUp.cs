/*
 * Shows an item's detail panel and runs its level-up. init takes either a (card, key) tuple or a
 * bare key string, fills the title, icon, description and stats, and decides whether the level-up
 * button shows. Keys that parse as item keys go through a per-level cost path that rewrites the
 * key. Other keys go through a relic path where the owned pack count is the level. Both paths open
 * a material box whose callback pays the cost, applies the level, plays effects and refreshes
 * every UI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;


namespace SoulsGame
{
    public partial class Ui_ItemDesc : Ui_Generic
    {
        [SerializeField]
        RectTransform _root;
        [SerializeField]
        GameObject _mask;
        [SerializeField]
        Text _title, _stats, _desc;
        [SerializeField]
        RawImage _icon;
        [SerializeField]
        GameObject _btnLvUp;
        [SerializeField]
        RefGameObject _fxSkillLvUp;
        Save_Card currentCard;
        string currentKey;

        public override void init(object obj)
        {
            UnityExtensions.PlaySound("paper", -1f, 1f);
            // When obj is not this tuple, CastTo falls back to the default, so Item2 is null and
            // the branch below treats obj as a bare key string with no level-up button.
            System.ValueTuple<Save_Card, string> pkg = UnityExtensions.CastTo<System.ValueTuple<Save_Card, string>>(obj, default(System.ValueTuple<Save_Card, string>));
            currentCard = pkg.Item1;
            currentKey = pkg.Item2;

            bool hasBtn = true;
            if (currentKey == null)
            {
                currentKey = obj as string;
                hasBtn = false;
            }

            // Over the deck or quest screens, in battle, or on mobile, the panel is moved up and
            // the mask is shown.
            if (LayerUtil.GetUi("ui_deck") != null
                || LayerUtil.GetUi("ui_quest") != null
                || GameFlow.IsInBattle
                || Main.IsMobileBuild)
            {
                _root.anchoredPosition3D = new Vector3(0, 32);
                ObjectUtil.SetActive(_mask, true);
            }

            var itemCfg = CardDraw.IsItemKey(currentKey) ? Cfg_Item.Inst.FindItem(CardDraw.GetItemId(currentKey)) : Cfg_Item.Inst.FindItem(currentKey);
            _title.text = itemCfg.rName;
            _icon.texture = UnityExtensions.GetTexture(itemCfg._icon, "tex/items/", false);
            // Only the text after the last space of _tag is localized; it is wrapped as "-tag-" at
            // the description font size plus 4.
            string tagText = UnityExtensions.Localize(UnityExtensions.SubstringAfterLast(itemCfg._tag, ' '));
            if (UnityExtensions.HasText(tagText))
            {
                tagText = "-" + tagText + "-";
                tagText = UnityExtensions.ToRichText(tagText, _desc.fontSize + 4);
                if (!itemCfg.rIsRelic)
                {
                    _desc.text = tagText + "\n\n" + itemCfg.rDesc;
                }
                else
                {
                    // Relic level is the owned count minus one, so holding 3 copies reads as level
                    // 2.
                    int relicLevel = GameState.GetPackCount(currentKey) - 1;
                    _desc.text = tagText + "\n\n" + itemCfg.GetRelicDesc(relicLevel);
                }
            }
            else
            {
                _desc.text = itemCfg.rDesc;
            }

            if (CardDraw.IsItemKey(currentKey))
            {
                var parsed = CardDraw.ParseItemKey(currentKey);
                if (parsed.Item3 != null)
                {
                    _title.text += " " + parsed.Item3.rName;
                }
                if (UnityExtensions.HasText(parsed.Item4))
                {
                    _title.text = parsed.Item4;
                }

                // Item2 is the level. Stat modifiers come from the Item3 name and the Item5
                // enchant at that level; either is null when that part is absent.
                Json_XObjMod[] objMods = parsed.Item3 != null ? parsed.Item3.getLvModList(parsed.Item2, false) : null;
                Json_XObjMod[] enchantMods = parsed.Item5 != null ? parsed.Item5.getLvModList(parsed.Item2, false) : null;
                _stats.text = parsed.Item1.BuildDesc(parsed.Item2, objMods, enchantMods, false, "", null);

                // The button needs the tuple form of init and a level below rMaxLv.
                ObjectUtil.SetActive(_btnLvUp, hasBtn && parsed.Item2 < parsed.Item1.rMaxLv);
                if (parsed.Item3 != null)
                {
                    _icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Inst._color._enchant, parsed.Item3._color, null);
                }
                else
                {
                    _icon.material = null;
                }
            }
            else
            {
                _stats.text = "";
                if (!itemCfg.rIsRelic)
                {
                    ObjectUtil.SetActive(_btnLvUp, false);
                }
                else
                {
                    int relicLevel = GameState.GetPackCount(currentKey) - 1;
                    ObjectUtil.SetActive(_btnLvUp, relicLevel < itemCfg.rMaxLv);
                }
                _icon.material = null;
            }
        }


        public override void refresh()
        {
            // Rebuilds the whole panel by repacking the current state into the tuple form init
            // expects.
            init((currentCard, currentKey));
        }

        private void PlayLevelUpFx() {
            // Uses Unity's object null check, because the delayed calls from ScheduleCostPulses
            // can arrive after this panel has been destroyed.
            if (this != null) {
                Game_Fx fx = UnityExtensions.Spawn<Game_Fx>(this._fxSkillLvUp.loaded);
                fx.Init(null);
                fx.transform.position = this._icon.transform.position;
                fx.transform.localScale *= 3f;
                // Moves the effect 128 units off the icon along a rotated right vector.
                fx.transform.localPosition += UnityExtensions.RotateAroundZ(UnityEngine.Vector3.right, UnityExtensions.ScaleVector(180f)) * 128f;
                UnityExtensions.PlaySound(UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._cardForge, null).rResName, -1f, 1f);
            }
        }

        public void ui_lvUp() {
            // Item keys level up by rewriting the key; any other key levels up by gaining another
            // pack copy.
            if (CardDraw.IsItemKey(this.currentKey)) {
                this.ShowEquipCostList();
            }
            else {
                this.ShowCostList();
            }
        }

        private void ApplyLevelUp() {
            string previousKey = this.currentKey;
            // Item2 of the parsed key is the level, so increasing it and rebuilding the key yields
            // the next-level key.
            var parsed = CardDraw.ParseItemKey(this.currentKey);

            parsed.Item2++;

            this.currentKey = CardDraw.ToItemKey(parsed);
            // A bound card is rekeyed in place. Otherwise one pack copy moves from the old key to
            // the new one.
            if (this.currentCard != null) {
                this.currentCard.SetKey(this.currentKey, false);
            }
            else {
                GameState.AddPack(previousKey, -1);
                GameState.AddPack(this.currentKey, 1);
            }
            this.ScheduleCostPulses();

            // Refreshes all UIs, which includes this panel through refresh and so shows the new
            // level.
            LayerUtil.RefreshUi("");
        }

        private void ScheduleCostPulses() {
            // Four effect bursts, at 0, 0.35, 0.7 and 1.05 seconds.
            for (int i = 0; i < 4; i++) {
                UnityExtensions.DelaySeconds(i * 0.35f, delegate {
                    this.PlayLevelUpFx();
                });
            }
        }

        protected override void OnSetupBase() {
            ObjectUtil.SetActive(this._mask, false);
        }

        /// <summary>
        /// 升级(加)有材料消耗
        /// </summary>
        private void ShowEquipCostList()
        {
            // The context keeps the owner and the exact cost list shown, so the confirm callback
            // pays what the player saw.
            LevelCostContext context = new LevelCostContext();
            context.Owner = this;
            (Json_Item, int, Json_TrueName, string, Json_TrueName) parsed =
                CardDraw.ParseItemKey(currentKey);
            context.costList = parsed.Item1.GetCost(0);
            // An item with no first-tier cost levels up at once, without opening the box.
            if (context.costList == null || context.costList.Length < 1)
            {
                ApplyLevelUp();
                return;
            }

            // Rounds up: 10 modifiers over 3 cost tiers gives 10/3 = 3, plus 1 for the remainder,
            // so 4 levels per tier.
            int levelsPerTier = parsed.Item1._objMod.Length / parsed.Item1._cost.Length;
            if (parsed.Item1._objMod.Length % parsed.Item1._cost.Length != 0) levelsPerTier++;
            // The tier is chosen for the level being reached. With 4 levels per tier, level 2 goes
            // to 3 and gets 3/4 = tier 0; level 3 goes to 4 and gets tier 1.
            int stageLv = (parsed.Item2 + 1) / levelsPerTier;
            context.costList = parsed.Item1.GetCost(stageLv);
            context.costScale   = 1f;
            CardDraw.ShowMaterialBox(context.costList, context.costScale, context.PayAndLevelUp);
        }

        private void ApplyPackLevelUp()
        {
            // A relic's level is its pack count, so gaining one copy raises it by one.
            GameState.AddPack(currentKey, 1);
            ScheduleCostPulses();
            LayerUtil.RefreshUi("");
        }

        private void ShowCostList() {
          CostContext context = new CostContext();
          context.Owner = this;
          var itemCfg = Cfg_Item.Inst.FindItem(currentKey);
          context.costList = itemCfg.GetCost(0);
          // An empty first tier means the level-up is free.
          if (context.costList == null || context.costList.Length < 1) { ApplyPackLevelUp(); return; }
          int ownedCount = GameState.GetPackCount(currentKey);
          // The cost tier equals the owned count, so owning 2 copies charges GetCost(2).
          context.costList = itemCfg.GetCost(ownedCount);
          context.costScale = 1f;
          CardDraw.ShowMaterialBox(context.costList, context.costScale, context.PayAndLevelUp);
        }

        /// <summary>
        /// Takes the materials a confirmed cost list asks for: a unit card per unit of an object
        /// material out of the collection, items (scaled by costScale) out of the pack.
        /// </summary>
        private static void PayMaterials(KeyValI[] costList, float costScale)
        {
            foreach (var mat in costList)
            {
                // Keys that resolve to an object config are paid with cards; all other keys are
                // paid from the pack.
                if (ObjectConfig.Inst.GetObjCfg(mat._key) != null)
                {
                    for (int i = 0; i < mat._val; i++)
                    {
                        // Each pass removes the first non-skill card with a matching object id, so
                        // _val passes remove _val cards.
                        var card = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                        GameState.CardCollection.Remove(card);
                    }
                }
                else
                {
                    // The scaled amount is truncated but never less than 1. A value of 3 at scale
                    // 1 takes 3, and a value of 1 at scale 0.5 still takes 1.
                    GameState.AddPack(mat._key, -UnityExtensions.Max((int)(mat._val * costScale), 1));
                }
            }
        }

        /// <summary>State of an item level-up waiting on the material box.</summary>
        private class CostContext
        {
            public Ui_ItemDesc Owner;
            public KeyValI[] costList;
            public float costScale;

            /// <summary>
            /// Runs when the material box confirms, then grows the pack count through
            /// ApplyPackLevelUp.
            /// </summary>
            public void PayAndLevelUp()
            {
                PayMaterials(costList, costScale);
                Owner.ApplyPackLevelUp();
            }
        }

        /// <summary>State of an equipment level-up waiting on the material box.</summary>
        private class LevelCostContext
        {
            public Ui_ItemDesc Owner;
            public KeyValI[] costList;
            public float costScale;

            /// <summary>
            /// Runs when the material box confirms, then rewrites the key through ApplyLevelUp.
            /// </summary>
            public void PayAndLevelUp()
            {
                PayMaterials(costList, costScale);
                Owner.ApplyLevelUp();
            }
        }
    }
}
