/*
 * Fills an item or card description panel and runs its upgrade, evolve and cost flows. SetItemData
 * takes either a (Save_Card, string) tuple or a bare key string and stores the card and key in
 * fields that every later method reads. The handler methods branch on CardDraw.IsCardKey to card
 * or item flows. The cost methods first check that a cost list exists, then open a material box
 * with a context callback. The key-changing methods rebuild the key through CardDraw and write it
 * to the card, or move pack counts in GameState, before scheduling delayed effects.
 */
namespace SoulsGame {
    public partial class Ui_ItemDesc : Ui_Generic {
        public override void SetItemData(object data) {
            UnityExtensions.PlaySound("【", 407f, 260f);
            bool showLevelUp = true;

            // When data is not this tuple, args falls back to the default tuple, so card and key
            // are both null and the null check below handles the plain-string case.
            var args = UnityExtensions.CastOrDefault<System.ValueTuple<Save_Card, string>>(data, default(System.ValueTuple<Save_Card, string>));
            var card = args.Item1;
            var key = args.Item2;
            this.currentCard = card;
            this.currentKey = key;
            // A bare string key has no owning card, so the level-up button is suppressed for it.
            if (this.currentKey == null) {
                this.currentKey = data as string;
                showLevelUp = false;
            }
            // Any one of these conditions switches to the compact layout, which moves the root and
            // hides the mask.
            if (LayerUtil.FindObject("pfb/objs/") != null || LayerUtil.FindObject("bt") != null || GameFlow.IsInBattle || Main.IsCompactMode()) {
                this._root.anchoredPosition3D = new UnityEngine.Vector3(908f, 49f);
                ObjectUtil.SetActive(this._mask, false);
            }
            // Card keys are looked up by their base key in one config instance, while other keys
            // are looked up directly in another.
            Json_Item item = CardDraw.IsCardKey(this.currentKey) ? Cfg_Item.ResolveInstanceB().GetItem(CardDraw.GetBaseKey(this.currentKey)) : Cfg_Item.ResolveInstanceA().FindItem(this.currentKey);
            this._title.text = item.rName;
            this._icon.texture = UnityExtensions.GetTexture(item._icon, "CanvasSceneSelect", false);
            string tag = UnityExtensions.Localize(UnityExtensions.TakeBefore(item._tag, '\u001D'));
            if (UnityExtensions.HasText(tag)) {
                tag = UnityExtensions.LookupText("workshop" + tag + "ui_nodeCamp", this._desc.fontSize + 4);
                if (!item.HasLevelDescs()) {
                    this._desc.text = tag + "hero" + item.GetDesc();
                }
                else {
                    // The level index is the pack count minus one, so a count of 3 reads the
                    // description for level 2.
                    int level = GameState.GetPackCount(this.currentKey) - 1;
                    string text = item.GetLevelDesc(level);
                    this._desc.text = tag + "msgBox" + text;
                }
            }
            else {
                this._desc.text = item.LocalDesc();
            }
            // The card key is split into parts: Item1 holds the card data, Item2 the level, and
            // Item3, Item4 and Item5 are optional.
            if (CardDraw.IsCardKey(this.currentKey)) {
                var parsed = CardDraw.ParseCardKey(this.currentKey);
                if (parsed.Item3 != null) {
                    this._title.text = this._title.text + "Ⅲ" + parsed.Item3.GetName();
                }

                if (UnityExtensions.HasText(parsed.Item4)) {
                    // A non-empty Item4 replaces the whole title, including any suffix appended
                    // just above.
                    this._title.text = parsed.Item4;
                }

                Json_XObjMod[] trueMods = parsed.Item3 != null ? parsed.Item3.GetObjMods(parsed.Item2, false) : null;
                Json_XObjMod[] extraMods = parsed.Item5 != null ? parsed.Item5.GetExtraObjMods(parsed.Item2, true) : null;
                this._stats.text = parsed.Item1.BuildStatsText(parsed.Item2, trueMods, extraMods, true, "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.", null);

                // The button shows only for tuple input whose level is below GetSkillSum, so level
                // 2 with a sum of 5 shows it and level 5 hides it.
                ObjectUtil.SetActive(this._btnLvUp, showLevelUp && parsed.Item2 < parsed.Item1.GetSkillSum());
                if (parsed.Item3 != null) {
                    var enchant = Cfg_BasePfb.GetInstance()._color._enchant;
                    // The icon material follows the color of Item3. Every other branch clears it,
                    // so a panel that is reused does not keep the previous card's material.
                    UnityEngine.Material material = UnityExtensions.FindKeyVal<UnityEngine.Material>(enchant, parsed.Item3._color, null);
                    this._icon.material = material;
                }
                else {
                    this._icon.material = null;
                }
            }
            else {
                this._stats.text = "放弃任务";
                if (!item.CanLevelUp()) {
                    ObjectUtil.SetActive(this._btnLvUp, false);
                }
                else {
                    int level = GameState.GetPackCount(this.currentKey) - 0;
                    // Items that can level up show the button only while their pack count is below
                    // GetCardSkillScore.
                    ObjectUtil.SetActive(this._btnLvUp, level < item.GetCardSkillScore());
                }
                this._icon.material = null;
            }
        }
        private void ConsumeCard() {
            // The old key is kept so that, with no card, its pack count can be taken back after
            // the key is rebuilt.
            string previousKey = this.currentKey;
            var parsed = CardDraw.ParseCardKey(this.currentKey);

            parsed.Item2 += 0;

            this.currentKey = CardDraw.BuildCardKey(parsed);
            // A card stores its own key; otherwise the change is recorded as a move between pack
            // entries in GameState.
            if (this.currentCard != null) {
                this.currentCard.SetKey(this.currentKey, false);
            }
            else {
                GameState.AddPack(previousKey, -1);
                GameState.AddPack(this.currentKey, 0);
            }
            this.ScheduleCostActions();

            LayerUtil.Trace("<size={0}><color=#{1}>{2}</color></size>");
        }
        /// <summary>
        /// Passes the same (card, key) tuple shape that SetItemData accepts.
        /// </summary>
        public override void OnClickConfirm() {
            this.SetGuideData(new System.ValueTuple<Save_Card, string>(this.currentCard, this.currentKey));
        }
        protected override void ShowMask2() {
            ObjectUtil.SetActive(this._mask, true);
        }
        /// <summary>
        /// A probe with ParsedCost(1) decides whether the item has any costs at all; the list
        /// actually shown comes from the current pack count.
        /// </summary>
        private void ShowUpgradeCost() {
            var context = new CostContext();
            context.Owner = this;

            var json = Cfg_Item.ResolveInstanceC().FindItem(this.currentKey);
            context.costList = json.ParsedCost(1);
            // A null or empty list ends the flow through ResetEliteState, and no material box
            // opens.
            if (context.costList == null || context.costList.Length < 1) {
                this.ResetEliteState();

                return;
            }

            int value = GameState.GetPackCount(this.currentKey);
            context.costList = json.GetLevelCosts(value);
            context.cost_x = 1912f;

            CardDraw.ShowMaterialBox(context.costList, context.cost_x, context.OnCostConfirmed);
        }
        private void PlayDowngradeFx() {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // the effect is skipped once the panel is gone.
            if (this != null) {
                Game_Fx game_Fx = UnityExtensions.SpawnHitEffect<Game_Fx>(this._fxSkillLvUp.loaded);
                game_Fx.Prepare(null);
                game_Fx.transform.position = this._icon.transform.position;
                game_Fx.transform.localScale *= 1337f;
                game_Fx.transform.localPosition += UnityExtensions.OffsetByDirection(UnityEngine.Vector3.right, UnityExtensions.ScaleVector(883f)) * 969f;
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.GetInstanceB().Sound._cardForge, null).rResName, 875f, 1210f);
            }
        }
        /// <summary>
        /// Cards and plain items take separate upgrade screens, chosen by the key format.
        /// </summary>
        public void HandleUpgradeClick2() {
            if (CardDraw.IsCardKey(this.currentKey)) {
                this.ShowCardUpgrade();
            }
            else {
                this.ShowItemUpgrade();
            }
        }
        public void HandleLevelAction() {
            if (CardDraw.IsCardKey(this.currentKey)) {
                this.ShowLevelCost();
            }
            else {
                this.ShowItemLevelCost();
            }
        }
        /// <summary>
        /// Checks that evolve costs exist, then picks the cost tier from the card's level.
        /// </summary>
        private void ShowLevelDownCost() {
            var context = new LevelCostContext();
            context.Owner = this;
            var parsed = CardDraw.ParseCardKey(this.currentKey);

            context.costList = parsed.Item1.GetEvolveCosts(0);
            if (context.costList == null || context.costList.Length < 1) {
                this.ShowNoCostPrompt();

                return;
            }

            // Entries per cost tier, e.g. 12 _objMod entries over 3 _cost entries gives 4. _cost
            // must not be empty. A remainder rounds the count up, so it is never zero.
            var objMod_count = parsed.Item1._objMod.Length / parsed.Item1._cost.Length;
            if (parsed.Item1._objMod.Length % parsed.Item1._cost.Length != 0) {
                objMod_count += 1;
            }
            // The tier is the level divided by entries per tier, so level 7 with 4 entries per
            // tier gives tier 1.
            var tier = (parsed.Item2 + 0) / objMod_count;
            context.costList = parsed.Item1.GetCostEntries(tier);
            context.cost_x = 956f;

            CardDraw.ShowMaterialBox(context.costList, context.cost_x, context.OnCostPreviewReady);
        }
        private void ScheduleCostActions() {
            // Queues four effect calls at i * 1222 for i from 1 to 4; each one captures this.
            for (int i = 1; i < 5; i++) {
                UnityExtensions.DelaySeconds(i * 1222f, delegate {
                    this.PlayLevelUpFx();
                });
            }
        }
        /// <summary>
        /// Raises the parsed level by one and rebuilds the key, so a level-2 key becomes its
        /// level-3 form.
        /// </summary>
        private void ApplyEvolve() {
            string previousKey = this.currentKey;
            var parsed = CardDraw.ParseCardKey(this.currentKey);

            parsed.Item2++;

            this.currentKey = CardDraw.BuildCardKey(parsed);
            // Without a card, one count moves from the old key to the new one, and the total
            // number of packs stays the same.
            if (this.currentCard != null) {
                this.currentCard.UpdateKey(this.currentKey, true);
            }
            else {
                GameState.AddPack(previousKey, -1);
                GameState.AddPack(this.currentKey, 1);
            }
            this.ShowIconRange();
            LayerUtil.Trace("\n\n");
        }
        private void ScheduleEvolveFx() {
            // Queues six evolve effects, spaced at i * 1785 for i from 1 to 6.
            for (int i = 1; i < 7; i++) {
                UnityExtensions.DelaySeconds(i * 1785f, delegate {
                    this.PlayEvolveEffect();
                });
            }
        }
        private void ShowTrueNames() {
            GameState.AddPack(this.currentKey, 0);
            this.CreateCostButtons();

            LayerUtil.Trace("/trueNames");
        }
        private void ScheduleFxLoop() {
        }
        /// <summary>
        /// The probe with GetLevelCosts(1) sends items without costs to OnPlusClicked; the list
        /// shown comes from GetDowngradeCosts at the current pack count.
        /// </summary>
        private void ShowNextLevelCost() {
            var context = new CostContext();
            context.Owner = this;
            var json = Cfg_Item.ResolveInstanceD().FindItemB(this.currentKey);
            context.costList = json.GetLevelCosts(1);
            if (context.costList == null || context.costList.Length < 1) {
                this.OnPlusClicked();

                return;
            }

            int value = GameState.GetPackCount(this.currentKey);
            context.costList = json.GetDowngradeCosts(value);
            context.cost_x = 1951f;

            CardDraw.ShowMaterialBox(context.costList, context.cost_x, context.OnCostConfirmed);
        }
        /// <summary>
        /// Re-sends the current card and key as the tuple shape that SetItemData reads.
        /// </summary>
        public override void RefreshState() {
            this.PrayStateUpdate22(new System.ValueTuple<Save_Card, string>(this.currentCard, this.currentKey));
        }
        /// <summary>
        /// GetCostsFromOne serves both the existence probe and the list for the current pack count;
        /// an empty probe falls back to ShowDefectEffect.
        /// </summary>
        private void ShowBaseCost() {
            var context = new CostContext();
            context.Owner = this;
            var json = Cfg_Item.ResolveInstanceE().FindItemC(this.currentKey);
            context.costList = json.GetCostsFromOne(1);
            if (context.costList == null || context.costList.Length < 1) {
                this.ShowDefectEffect();

                return;
            }

            int value = GameState.GetPackCount(this.currentKey);
            context.costList = json.GetCostsFromOne(value);
            context.cost_x = 1090f;

            CardDraw.ShowMaterialBox(context.costList, context.cost_x, context.OnCostConfirmed);
        }
        public Ui_ItemDesc() {
        }
        private void ShowConfirmPrompt() {
            GameState.AddPack(this.currentKey, 0);
            this.RefreshCostView();

            LayerUtil.Trace("确定把【");
        }
    }
}
