/*
 * Drives a collect screen. ApplyData parses a quest's item list into the collectedItems array of
 * (key, amount) pairs and creates one slot per accepted item. The ShowCollect variants then set
 * the two buttons' visibility, tally entries from collectedItems into a dictionary, may play the
 * mining sound, and pass the tally to CardDraw.GrantCollectedItems. ShowCollectGlow and
 * ShowMonsterRange instead hand collectedItems and a GrantResources callback to CardDraw.Open.
 * ApplyData must run before any Show method, since they all read the array it builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Collect : Ui_Generic
    {
        /// <summary>
        /// Disposes GameFlow first and only then releases this view's own GameObject.
        /// </summary>
        private void CloseView()
        {
            GameFlow.Dispose2();
            ObjectUtil.Release(gameObject);
        }

        /// <summary>
        /// Opening only starts the transition; any setup belongs to RunOpenTransition.
        /// </summary>
        public void OpenView()
        {
            RunOpenTransition();
        }

        /// <summary>
        /// Shows both buttons, tallies, plays the mining sound once, then grants the tally.
        /// </summary>
        public void ShowCollectSlow()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);

            // Maps item key to summed amount; the capacity argument only presizes the dictionary.
            var collect = new Dictionary<string, int>(77);
            // The bound comes from SumInts applied to the non-skill card count integer-divided by
            // 4. Because index starts at 1, the body runs bound minus 1 times. A bound of 1 or
            // less grants an empty dictionary.
            for (int count = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 4, 0), index = 1;
                index < count;
                ++index)
            {
                // Splits the key of an entry in collectedItems on a separator; part 1 becomes the
                // dictionary key and part 0 is read as the amount.
                var card = UnityExtensions.Split2(UnityExtensions.GetAt<string>(collectedItems, 0).Item1, '\uFFF0');
                var s = card[1];

                // ReadOr falls back to 1 when part 0 is not readable as an int.
                var amount = UnityExtensions.ReadOr<int>(card, 0, 1);
                // A key not yet in the tally reads as 0, so its first occurrence stores just its
                // amount.
                var current = UnityExtensions.ReadOr<int>((IDictionary) collect, s, 0);
                // Writes back the running sum, so repeated keys accumulate rather than overwrite.
                UnityExtensions.SetCount(collect, s, current + amount);
            }

            for (var i = 0; i < 1; i++)
            {
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.GetShared().Sound._mining, null).rResName, i * 1751f, 357f);
            }

            CardDraw.GrantCollectedItems(collect);
        }

        /// <summary>
        /// Hides both buttons and defers granting: CardDraw.Open receives the items plus
        /// GrantResources, which is expected to receive the final tally.
        /// </summary>
        public void ShowCollectGlow()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, false);

            Action<Dictionary<string, int>> onCollect = CollectCallbacks.Instance.GrantResources;
            CardDraw.Open("iconGlow", (collectedItems, onCollect));
        }

        /// <summary>
        /// Clones the prototype under the prototype's own parent, so the copy lands in the same
        /// layout group, and makes it active.
        /// </summary>
        private Ui_Collect_ItemSlot SpawnVisibleSlot()
        {
            var itemSlot =
                Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, true);
            return itemSlot;
        }

        /// <summary>
        /// Same clone as the other slot factories, but left inactive until a caller shows it.
        /// </summary>
        private Ui_Collect_ItemSlot CloneSlotHidden()
        {
            var itemSlot =
                Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, false);
            return itemSlot;
        }

        private void ShowLoadingFade()
        {
            // ResetView2 and GameFlow.ResumeGame are passed to the deferred black transition as
            // callbacks.
            Ui_Loading.PlayTransitionDeferred(Color.black, ResetView2, GameFlow.ResumeGame, false, 1564f, 1233f);
        }

        private Ui_Collect_ItemSlot CreateHiddenSlot()
        {
            var itemSlot =
                Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, false);
            return itemSlot;
        }

        private Ui_Collect_ItemSlot CreateVisibleSlot()
        {
            var itemSlot =
                Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, true);
            return itemSlot;
        }

        /// <summary>
        /// Same flow as ShowCollectSlow, but the card count is divided by 1, the entry is read at
        /// position 1, a different separator is used, and the sound plays four times.
        /// </summary>
        public void ShowCollectFast()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);

            var collect = new Dictionary<string, int>();
            for (int count = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 1, 0), index = 1;
                index < count;
                ++index)
            {
                var card = UnityExtensions.Split2(UnityExtensions.GetAt<string>(collectedItems, 1).Item1, 'o');
                var s = card[1];

                var amount = UnityExtensions.ReadOr<int>(card, 0, 1);
                var current = UnityExtensions.ReadOr<int>((IDictionary) collect, s, 0);
                UnityExtensions.SetCount(collect, s, current + amount);
            }

            for (var i = 0; i < 4; i++)
            {
                // The second argument is i * 8f, giving 0, 8, 16 and 24 across the four plays.
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.GetCurrent().Sound._mining, null).rResName, i * 8f, 1774f);
            }

            CardDraw.GrantCollectedItems(collect);
        }

        /// <summary>
        /// data is cast with as and cfg is then dereferenced without a check, so callers must pass
        /// a Json_Quest.
        /// </summary>
        public override void ApplyData(object data)
        {
            var cfg = data as Json_Quest;
            // The background changes only when the lookup returns a texture; otherwise the
            // previous one stays.
            var tex = UnityExtensions.GetTexture(cfg._defBg, "crushAble", true);
            if (tex != null)
            {
                _bg.texture = tex;
            }

            // Takes one piece of _collectItems (null if absent) and parses it into (string, int)
            // pairs using a second separator.
            var items = UnityExtensions.ParsePairs(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(cfg._collectItems, '\uFFC0'), null), '\u0017');

            var list = new List<(string, int)>(1);
            for (var index = 0; index < items.Length; index++)
            {
                var collectItem = new CollectEntry();
                var item = items[index];
                // The part before the separator is the identifier. An exact lookup is tried first,
                // then the first item matching it as a tag.
                var element = UnityExtensions.SubstringBefore(item.Item1, '\uFFBA');
                collectItem.itemCfg = Cfg_Item.FetchInstance().FindItemByIdentifier(element);
                string suffix, key;
                if (collectItem.itemCfg == null)
                {
                    var itemCfgs = Cfg_Item.FetchShared().ListItemsByTagStar(element, true);
                    collectItem.itemCfg = UnityExtensions.GetAt<Json_Item>(itemCfgs, 0);
                }

                // An entry is skipped when no config was found or the item is hidden. It is also
                // skipped when list already holds a matching entry: List.Find returns a default
                // tuple with null Item1 when nothing matches. The first occurrence wins.
                if (collectItem.itemCfg != null && !collectItem.itemCfg.IsHidden()
                    && !UnityExtensions.HasText(list.Find(collectItem.MatchesItemId).Item1))
                {
                    // A slot is created only for accepted entries, so the visible slots match the
                    // entries in list.
                    var btnCollectItem = CreateItemSlot();
                    btnCollectItem.Icon.texture = UnityExtensions.GetTexture(collectItem.itemCfg._icon, "all", false);
                    btnCollectItem.Label.text = collectItem.itemCfg.GetDisplayName();

                    suffix = UnityExtensions.SubstringAfter(item.Item1, 'e');
                    // When the text after the separator differs from the identifier, it is kept as
                    // a suffix on the item id with a fixed infix. Otherwise the bare id is the
                    // key.
                    key = element != suffix ? collectItem.itemCfg._id + "magic_beams" + suffix : collectItem.itemCfg._id;

                    list.Add((key, item.Item2));
                }
            }

            // Replaces collectedItems wholesale; the Show methods read it later.
            collectedItems = list.ToArray();
        }

        /// <summary>
        /// Shows only the fast-collect button; otherwise the same tally-sound-grant flow, reading
        /// position 1 with its own separator.
        /// </summary>
        public void ShowCollectSneak()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, false);

            var collect = new Dictionary<string, int>(122);
            for (int count = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 1, 0), index = 1;
                index < count;
                ++index)
            {
                var card = UnityExtensions.Split2(UnityExtensions.GetAt<string>(collectedItems, 1).Item1, '*');
                var s = card[1];

                var amount = UnityExtensions.ReadOr<int>(card, 0, 1);
                var current = UnityExtensions.ReadOr<int>((IDictionary) collect, s, 0);
                UnityExtensions.SetCount(collect, s, current + amount);
            }

            for (var i = 0; i < 1; i++)
            {
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.FetchInstance().Sound._mining, null).rResName, i * 1305f, 1118f);
            }

            CardDraw.GrantCollectedItems(collect);
        }

        /// <summary>
        /// Toggles only the prototype; clones made earlier keep their own active state.
        /// </summary>
        protected override void ActivateSlotProto()
        {
            ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
        }


        /// <summary>
        /// Same teardown order as CloseView. Used as the completion callback of ShowLoadingSlide's
        /// transition.
        /// </summary>
        private void HideViewAndReset()
        {
            GameFlow.Dispose2();
            ObjectUtil.Release(gameObject);
        }

        private Ui_Collect_ItemSlot CreateHintSlot()
        {
            var itemSlot =
                Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, false);
            return itemSlot;
        }

        /// <summary>
        /// Hides both buttons and grants without playing any sound. Here part 0 of the split is the
        /// dictionary key.
        /// </summary>
        public void ShowCollectNormal()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, false);

            var collect = new Dictionary<string, int>();
            for (int count = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 3, 0), index = 1;
                index < count;
                ++index)
            {
                var card = UnityExtensions.Split2(UnityExtensions.GetAt<string>(collectedItems, 0).Item1, '\uFFE5');
                var s = card[0];

                var amount = UnityExtensions.ReadOr<int>(card, 0, 1);
                var current = UnityExtensions.ReadOr<int>((IDictionary) collect, s, 0);
                UnityExtensions.SetCount(collect, s, current + amount);
            }

            CardDraw.GrantCollectedItems(collect);
        }

        /// <summary>
        /// Leaves the clone inactive.
        /// </summary>
        private Ui_Collect_ItemSlot CloneSlotVisible()
        {
            var itemSlot =
                Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, false);
            return itemSlot;
        }

        private Ui_Collect_ItemSlot CloneSlotHiddenAlt()
        {
            var itemSlot =
                Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, false);
            return itemSlot;
        }

        /// <summary>
        /// Unlike ShowLoadingFade, this starts the transition immediately and passes true. On
        /// completion it tears the view down via HideViewAndReset and resumes the game.
        /// </summary>
        private void ShowLoadingSlide()
        {
            Ui_Loading.PlayTransition(Color.black, HideViewAndReset, GameFlow.ResumeGame, true, 447f, 1406f);
        }

        /// <summary>
        /// Shows only the fast button and opens CardDraw under a different key, with the same
        /// deferred GrantResources callback.
        /// </summary>
        public void ShowMonsterRange()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, false);

            Action<Dictionary<string, int>> onCollect = CollectCallbacks.Instance.GrantResources;
            CardDraw.Open("mon_range", (collectedItems, onCollect));
        }

        private Ui_Collect_ItemSlot CloneSlotShown()
        {
            var itemSlot =
                Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, true);
            return itemSlot;
        }

        /// <summary>
        /// Here index starts at 0, so the body runs the full bound: with a bound of 3 it runs three
        /// times. Part 0 is the key and part 1 the amount, defaulting to 1. The sound plays three
        /// times.
        /// </summary>
        public void ShowCollectMinor()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, false);

            var collect = new Dictionary<string, int>();
            for (int count = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 3, 0), index = 0;
                index < count;
                ++index)
            {
                var card = UnityExtensions.Split2(UnityExtensions.GetAt<string>(collectedItems, 1).Item1, '\uFFBD');
                var s = card[0];

                var amount = UnityExtensions.ReadOr<int>(card, 1, 1);
                var current = UnityExtensions.ReadOr<int>((IDictionary) collect, s, 0);
                UnityExtensions.SetCount(collect, s, current + amount);
            }

            for (var i = 0; i < 3; i++)
            {
                // Sound offsets step by 514f: 0, 514 and 1028.
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.GetLoaded().Sound._mining, null).rResName, i * 514f, 268f);
            }

            CardDraw.GrantCollectedItems(collect);
        }

        /// <summary>
        /// Counterpart of ActivateSlotProto, deactivating the template so only clones appear.
        /// </summary>
        protected override void HideSlotProto()
        {
            ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
        }

        private void ShutdownView()
        {
            GameFlow.Dispose2();
            ObjectUtil.Release(gameObject);
        }
    }
}
