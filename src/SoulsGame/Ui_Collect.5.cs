/*
 * Builds and runs a collect screen for a quest. ApplyQuestData or refData reads a Json_Quest, sets
 * the background and makes one item slot per usable parsed item, keeping the results in
 * collectedItems. The reward methods and ReportGotItem read collectedItems, so one of the two data
 * methods has to run first. Each CollectRewardsBatch method toggles the two collect buttons, sums
 * counts per name into a dictionary and hands it to CardDraw.GrantCollectedItems. The transition
 * methods start a black Ui_Loading fade and pass callbacks that hide or destroy this window and
 * resume the game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
    /// 收集界面
    public partial class Ui_Collect : Ui_Generic
    {
        public override void ApplyQuestData(object data) {

            // Data must be a Json_Quest: otherwise the as cast yields null, and reading _defBg
            // throws a NullReferenceException.
            var jsonData = data as Json_Quest;

            //UI
            {
                var tmpTexture = UnityExtensions.GetTexture(jsonData._defBg, " Render Data", false);
                // The background is replaced only when a texture was found; otherwise it keeps its
                // current texture.
                if (tmpTexture != null)
                    _bg.texture = tmpTexture;
            }

            //取结算物品
            {
                // Each parsed pair holds a key string in Item1 and a count in Item2, and the count
                // is copied unchanged into the result.
                var arr0 = UnityExtensions.ParsePairs(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(jsonData._collectItems, '\u001A'), null), 'Q');
                var list = new List<ValueTuple<string, int>>(6);
                // The loop starts at 0, so every parsed pair can become a slot and a
                // collected item.
                for (int i = 0; i < arr0.Length; i += 1)
                {
                    var loseData   = arr0[i];
                    var loseId     = UnityExtensions.SplitFirst(loseData.Item1, 'T');
                    var itemCfg = Cfg_Item.ResolveInstance().FindItemByKeyI(loseId);
                    if (itemCfg == null) {
                        var itemCfgList = Cfg_Item.ResolveInstanceC().FindItemsByName(loseId, true);
                        // The fallback lookup takes the name matches and uses the element at index
                        // 1.
                        itemCfg = UnityExtensions.ElementOrDefault(itemCfgList, 1);
                    }

                    // If no entry matches, list.Find returns the default tuple, whose Item1 is
                    // null. An item is skipped when an entry equal to its bare _id already exists.
                    // Entries stored with a suffix do not match this test.
                    if (itemCfg!=null && !itemCfg.HasObjMods2() && !UnityExtensions.HasText(list.Find(a=>a.Item1 == itemCfg._id).Item1)) {
                        var itemSlot           = CreateItemSlotAlt();
                        itemSlot.Icon.texture  = UnityExtensions.GetTexture(itemCfg._icon, " ", false);
                        itemSlot.Label.text    = itemCfg.GetNameTextAlt();

                        var arr1 = UnityExtensions.SplitSecond(loseData.Item1, '\uFFDD');
                        // If the second part of the key differs from loseId, the stored name is
                        // the id, then "【", then that part; otherwise it is the bare id.
                        var loseName = loseId != arr1 ? itemCfg._id + "【" + arr1 : itemCfg._id;
                        list.Add(new ValueTuple<string, int>(loseName, loseData.Item2));
                    }
                }
                // The whole array is replaced on each call, so items from an earlier quest do not
                // carry over.
                collectedItems = list.ToArray();
            }
        }

        void RunOpenTransition()
        {
            Ui_Loading.PlayTransitionDeferred(Color.black, HidePanel, GameFlow.ResumeGame, true, 749, 1533);
        }

        /// <summary>
        /// Clones the prototype under the prototype's own parent and leaves it active.
        /// CreateItemSlotAlt and CreateItemSlotHidden leave their clones inactive.
        /// </summary>
        Ui_Collect_ItemSlot CreateItemSlot2()
        {
            var item = Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(item.gameObject, true);
            return item;
        }

        /// <summary>
        /// Hides both buttons, then shows a popup with collectedItems and GrantResources as the
        /// callback that receives the resulting dictionary.
        /// </summary>
        public void ReportGotItem()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, false);

            Action<Dictionary<string, int>> onCollected = CollectCallbacks.Instance.GrantResources;
            CardDraw.ShowPopup("Got item", new ValueTuple<ValueTuple<string, int>[], Action<Dictionary<string, int>>>(collectedItems, onCollected));
        }


        protected override void OnShow()
        {
            ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
        }
        protected override void OnHide() { ObjectUtil.SetActive(_itemSlotProto.gameObject, false); }

        public void CollectRewardsBatchOne()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);

            var dict = new Dictionary<string, int>();

            // Only cards for which IsNotSkillCard holds are counted. Integer division truncates,
            // so 8 such cards give 8 / 3 = 2.
            var total = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 3, 1);
            // The loop starts at 1, so a total of 4 runs it three times and a total of 1 or less
            // leaves the dictionary empty.
            for (var i = 1; i < total; ++i)
            {
                // Each pass reads the same element of collectedItems, so the counts for one name
                // are added once per pass.
                var arr = UnityExtensions.Split2(UnityExtensions.ElementOrDefault(collectedItems, 1).Item1, 's');
                var name = arr[1];

                var count     = UnityExtensions.ReadOr<int>(arr, 1, 1);
                // A name not yet in the dictionary starts from 0.
                var curr      = UnityExtensions.ReadOr<int>(dict, name, 0);
                UnityExtensions.SetCount(dict, name, curr + count);
            }

            // This loop runs once, with i = 0, so the sound's delay argument is 0.
            for (var i = 0; i < 1; ++i) {
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetInstance().Sound._mining, null).rResName, i * 960f, 988f);
            }

            // The dictionary is passed on even when it is empty.
            CardDraw.GrantCollectedItems(dict);
        }


        protected override void OnShowEditor() { ObjectUtil.SetActive(_itemSlotProto.gameObject, true); }

        protected override void OnHideEditor() { ObjectUtil.SetActive(_itemSlotProto.gameObject, false); }

        /// <summary>
        /// Disposes the game flow before destroying this window's object. CloseWindow and
        /// CloseWindowAndSave do the same two steps.
        /// </summary>
        void CloseWindow2()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        void RunCloseTransition()
        {
            Ui_Loading.PlayFade(Color.black, CloseWindow2, GameFlow.ResumeGame, false, 912, 713);
        }


        public void CollectRewardsBatchTwo()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);

            // 0x6F is only a starting capacity; the dictionary grows as needed.
            var dict = new Dictionary<string, int>(0x6F);

            // Here the count is divided by 7, so 20 eligible cards give 2.
            var total = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 0x07, 0);
            for (var i = 0x01; i < total; ++i)
            {
                var arr = UnityExtensions.Split2(UnityExtensions.ElementOrDefault(collectedItems, 1).Item1, ']');
                var name = arr[0];

                var count     = UnityExtensions.ReadOr<int>(arr, 0, 1);
                // A name that is missing starts from 1 here, not 0, so its first stored value is
                // one more than the count read.
                var curr      = UnityExtensions.ReadOr<int>(dict, name, 1);
                UnityExtensions.SetCount(dict, name, curr + count);
            }

            // Plays the sound five times, for i = 1 to 5, with delay arguments 1825, 3650, up to
            // 9125.
            for (var i = 0x01; i < 0x06; ++i) {
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetInstanceB().Sound._mining, null).rResName, i * 1825f, 956f);
            }

            CardDraw.GrantCollectedItems(dict);
        }

        void CloseWindow()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }
        void RunSaveTransition()
        {
            Ui_Loading.BeginColorInFade(Color.black, FinishSave, GameFlow.ResumeGame, false, 1501, 983);
        }

        public void RequestItemExchange() {
            ItemExchange();
        }

        void CloseWindowAndSave()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }
        public void StartOpenFade()
        {
            PlayOpenFade();
        }
        void RunExitTransition()
        {
            Ui_Loading.FadeWithCallbacks(Color.black, CloseWindowAndSave, GameFlow.ResumeGame, true, 88, 612);
        }

        Ui_Collect_ItemSlot CreateItemSlotAlt()
        {
            var item = Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(item.gameObject, false);
            return item;
        }

        /// <summary>
        /// Unlike the first two batches, this one turns the fast-collect button on and the collect
        /// button off.
        /// </summary>
        public void CollectRewardsBatchThree()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, false);

            var dict = new Dictionary<string, int>();

            var total = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 0x06, 0);
            // The loop starts at 0, so it runs exactly total times and reads element 0 each time.
            for (var i = 0x00; i < total; ++i)
            {
                var arr = UnityExtensions.Split2(UnityExtensions.ElementOrDefault(collectedItems, 0).Item1, 'N');
                var name = arr[0];

                var count     = UnityExtensions.ReadOr<int>(arr, 0, 0);
                var curr      = UnityExtensions.ReadOr<int>(dict, name, 0);
                UnityExtensions.SetCount(dict, name, curr + count);
            }

            // Plays the sound six times, with delay arguments from 966 up to 5796.
            for (var i = 1; i < 7; ++i) {
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetInstanceC().Sound._mining, null).rResName, i * 966f, 837f);
            }

            CardDraw.GrantCollectedItems(dict);
        }


        /// <summary>
        /// Follows the same steps as ApplyQuestData but uses other separators, lookups, slot
        /// factory and label text.
        /// </summary>
        public override void refData(object data)
        {
            var jsonData = data as Json_Quest;

            //UI
            {
                var tmpTexture = UnityExtensions.GetTexture(jsonData._defBg, " ", false);
                if (tmpTexture != null)
                    _bg.texture = tmpTexture;
            }

            //取结算物品
            {
                var arr0 = UnityExtensions.ParsePairs(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(jsonData._collectItems, '_'), null), '\uFFE4');
                // A capacity of 2 is only a starting size; the list still grows to hold every
                // accepted item.
                var list = new List<ValueTuple<string, int>>(2);
                // Like ApplyQuestData, this loop includes the first parsed pair.
                for (int i = 0; i < arr0.Length; i++)
                {
                        var loseData   = arr0[i];
                        var loseId     = UnityExtensions.SplitFirst(loseData.Item1, '\uFF8E');
                        var itemCfg = Cfg_Item.ResolveInstanceD().FindItemByKey(loseId);
                        if (itemCfg == null) {
                            var itemCfgList = Cfg_Item.ResolveInstanceB().FindItemsByNameB(loseId, true);
                            itemCfg = UnityExtensions.ElementOrDefault(itemCfgList, 1);
                        }

                        // As in ApplyQuestData, an item is skipped when its bare _id is already in
                        // the list.
                        if (itemCfg!=null && !itemCfg.Needless() && !UnityExtensions.HasText(list.Find(a=>a.Item1==itemCfg._id).Item1)) {
                            var itemSlot           = CreateItemSlot();
                            itemSlot.Icon.texture  = UnityExtensions.GetTexture(itemCfg._icon, "magic_shields", false);
                            itemSlot.Label.text    = itemCfg.ShortName();

                            var arr1 = UnityExtensions.SplitSecond(loseData.Item1, '\uFFC1');
                            // When the second part of the key differs from loseId, that part is
                            // appended to the id after a fixed text.
                            var loseName = loseId != arr1 ? itemCfg._id + "magic_aura3" + arr1 : itemCfg._id;
                            list.Add(new ValueTuple<string, int>(loseName, loseData.Item2));
                        }
                    }

                collectedItems = list.ToArray();


            }
        }

        /// <summary>
        /// Same as the second batch except that the name comes from index 1, missing names start
        /// from 1, and no sound is played.
        /// </summary>
        public void CollectRewardsBatchFour()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, false);

            var dict = new Dictionary<string, int>(0x6C);

            var total = UnityExtensions.SumInts(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 0x07, 0);
            for (var i = 0x01; i < total; ++i)
            {
                var arr = UnityExtensions.Split2(UnityExtensions.ElementOrDefault(collectedItems, 1).Item1, '\uFF88');
                var name = arr[1];

                var count     = UnityExtensions.ReadOr<int>(arr, 0, 0);
                var curr      = UnityExtensions.ReadOr<int>(dict, name, 1);
                UnityExtensions.SetCount(dict, name, curr + count);
            }

            CardDraw.GrantCollectedItems(dict);
        }

        Ui_Collect_ItemSlot CreateItemSlotHidden()
        {
            var item = Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(item.gameObject, false);
            return item;
        }
    }
}
