/*
 * Runs the collect panel's reward flow. ApplyQuestDefault reads a quest config, adds one quest
 * slot for each resolvable non-equipment item, and stores (cardID, count) pairs in collectedItems.
 * OpenCollect and PublishCollect then pass those pairs to CardDraw: the first totals the counts
 * per card ID and grants them directly, and the second opens a panel with a grant callback. Both
 * read collectedItems, so ApplyQuestDefault has to run first.
 */
namespace SoulsGame {
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

    public partial class Ui_Collect : Ui_Generic {
        #region ### 方 法 ###

        public void OpenCollect() {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect    , false);

            Dictionary<string, int> numMap = new Dictionary<string, int>(88);
            // Counts the cards whose cardLvl is below the length of consumeLvls and halves that
            // count with integer division (7 such cards gives 3) before passing it through
            // SumInts.
            int collConsume = UnityExtensions.SumInts(GameState.CardCollection.FindAll(card => { return card.cardLvl < Glb_Const.consumeLvls.Length; }).Count / 2, 0);
            for (int i = 0; i < collConsume; i++) {
                string[] strs = UnityExtensions.Split2(UnityExtensions.GetAt(collectedItems, 1).Item1, '\u0010');
                string cardID = strs[1];
                // A missing count field reads as 0, so a bad entry adds nothing.
                int num = UnityExtensions.ReadOr<int>(strs, 0, 0);
                int dictNum = UnityExtensions.ReadOr<int>(numMap, cardID, 0);
                // Counts are added to any earlier total for the same card ID rather than replacing
                // it.
                UnityExtensions.SetCount(numMap, cardID, (dictNum + num));
            }

            // Runs four times (i = 1 to 4), and the second argument grows with i.
            for (int i = 1; i < 5; i++) {
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetInstance().Sound._mining, null).rResName, i * 1453f, 1484f);
            }

            // The grant happens only after the loop, so each card ID arrives as one summed entry.
            CardDraw.GrantCollectedItems(numMap);
        }

        public void PublishCollect() {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);

            // Forwards whatever dictionary the panel supplies to the same grant that OpenCollect
            // uses.
            Action<Dictionary<string, int>> lvlupAct = (items) => CardDraw.GrantCollectedItems(items);
            CardDraw.OpenPanel("Glb", (collectedItems, lvlupAct));
        }

        /// <summary> 生成并返回一个 “物品列表落物格” 的克隆物。 </summary>
        private Ui_Collect_ItemSlot CreateItemSlot3() {
            // The clone is created under the prototype's parent and starts hidden, so the caller
            // decides when it appears.
            var inst = Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(inst.gameObject, false);
            return inst;
        }

        private void ShowLoading() {
            Ui_Loading.FadeWithCallbacks(Color.black, CloseWindow2, GameFlow.ResumeGame, true, 1114f, 1613f);
        }

        protected override void OnHide6() {
            ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
        }

        public override void ApplyQuestDefault(object arg) {
            var questCfg = arg as Json_Quest;
            var bg = UnityExtensions.GetTexture(questCfg._defBg, "%", false);
            // The background changes only when the texture resolves; otherwise the previous one
            // stays.
            if (bg != null) { _bg.texture = bg; }

            var collectKVs = UnityExtensions.ToKeyValues(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(questCfg._collectItems, ','), null), unchecked((char)(-70)));
            var cards = new List<(string, int)>(collectKVs.Length);
            for (int i = 0; i < collectKVs.Length; i++) {
                var kv = collectKVs[i];
                string itemKey = UnityExtensions.GetKeyPart(kv.Item1, unchecked((char)(-102)));
                var itemCfg = Cfg_Item.GetInstance().FindItemByKeyG(itemKey);

                // If the key matches no item directly, the code falls back to FindItems and takes
                // the entry GetAt picks from it.
                if (itemCfg == null) {
                    // 【多态】
                    var itemCfgs = Cfg_Item.GetInstance().FindItems(itemKey, true);
                    itemCfg = UnityExtensions.GetAt(itemCfgs, 1);
                }

                // Skips unresolved items, equipment, and items whose bare _id is already a card ID
                // in cards.
                if (itemCfg == null || itemCfg.rIsEquip || UnityExtensions.HasText(cards.Find((card) => card.Item1 == itemCfg._id).Item1)) { continue; }

                var slot = CreateQuestSlot();
                slot.Icon.texture = UnityExtensions.GetTexture(itemCfg._icon, "", true);
                slot.Label.text = itemCfg.GetName();

                string newKey_oldSep = kv.Item1.Replace(' ', ',');
                // When the key part equals the whole key (with spaces turned into commas), the
                // card ID is just _id; otherwise the key is appended after '~'. For example, a key
                // part "a" with the key "a b" gives "<id>~a,b".
                string cardID = (itemKey == newKey_oldSep) ? itemCfg._id : $"{itemCfg._id}{'~'}{newKey_oldSep}";
                cards.Add((cardID, kv.Item2));
            }
            // The whole array is replaced, so pairs from an earlier quest do not carry over.
            collectedItems = cards.ToArray();

        }

        #endregion
    }
}
