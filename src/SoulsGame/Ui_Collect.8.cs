/*
 * A quest-collection panel that turns a quest's collect-item string into a list of (name, count)
 * pairs and then grants those items. SetValue, ApplySkillData, ApplyReachData and SetValueItem
 * each parse cfg._collectItems into pairs and resolve each name against Cfg_Item. Each keeps only
 * items that resolve, are not yet unlocked, and are not already listed, and adds a slot per kept
 * entry. The result replaces collectedItems. RefreshPanel and ShowCollectResult read
 * collectedItems, so one of those setters must run before them; both end in
 * CardDraw.GrantCollectedItems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Collect : Ui_Generic
    {
        protected override void OnInit()
        {
            // The slot prototype is switched on here and again in OnOpen; AddSlot then hides each
            // clone it makes.
            ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
        }

        public void RefreshPanel()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, true);

            var items = new Dictionary<string, int>(40);
            // Counts cards that are not skill cards and divides by 7 with integer division, so 15
            // such cards give 2 rounds and 6 give none.
            var fragmentCount = UnityExtensions.SumInts(GameState.CardCollection.FindAll(val => !val.rIsSkillCard).Count / 7, 0);
            // Runs fragmentCount times, and not at all when fragmentCount
            // is 0.
            for(var i = 0; i < fragmentCount; i++)
            {
                // Every round reads the first entry of collectedItems, so the same name is split
                // and added fragmentCount times.
                var temp = UnityExtensions.Split2(UnityExtensions.GetElementAt(collectedItems, 0).Item1, '6');
                var key = temp[0];
                // The second split part is read as an int, falling back to 0 when there is no
                // second part.
                int val, valLast = UnityExtensions.ReadOr<int>(temp, 1, 0);
                val = UnityExtensions.ReadOr<int>(items, key, 0);
                // Adds to any count already stored under the key. For example, a first entry "x63"
                // split on '6' gives key "x" and 3, and two rounds leave items["x"] at 6.
                UnityExtensions.SetCount(items, key, val + valLast);
            }
            // Runs six times, for i = 1 to 6, so the second argument steps by 958 from 958 to 5748
            // while the third stays 743.
            for(var i = 1; i < 7; i++)
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.LoadInst().Sound._mining, null).rResName, i * 958f, 743f);

            CardDraw.GrantCollectedItems(items);
        }
        #region cfg
        public override void SetValue(object value)
        {
            // An `as` cast yields null for anything that is not a Json_Quest, and the next line
            // reads cfg._defBg without a check, so callers must pass a Json_Quest.
            var cfg = value as Json_Quest;
            var bgTxtr = UnityExtensions.GetTexture(cfg._defBg, "{0}_{1}", false);
            // When no texture is found, the background keeps whatever texture it already had.
            if (bgTxtr != null) _bg.texture = bgTxtr;

            (string name, int val)[] cetloeEffects = UnityExtensions.SplitByPair(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(cfg._collectItems, '\uFFC2'), null), '\u0005');
            var itemPairs = new List<(string name, int val)>(0);
            for(int i = 0; i < cetloeEffects.Length; i++)
            {
                var itemPair = cetloeEffects[i];
                var name = UnityExtensions.ItemName(itemPair.name, ' ');
                var cfgDiscipleItem = Cfg_Item.LoadInstance().GetItemCached(name);
                if(cfgDiscipleItem == null)
                {
                    // If the cached lookup finds nothing, the first result of a partial-name
                    // search is used, which may still be null.
                    var cfg_items = Cfg_Item.LoadInstanceAgain().GetValsByPartialName(name, false);
                    cfgDiscipleItem = UnityExtensions.GetElementAt<Json_Item>(cfg_items, 0);
                }
                // Find returns a default tuple with a null name when nothing matches, so HasText
                // is false and the item is kept. Matching uses Contains, so an id that is a
                // substring of an earlier entry's name counts as already listed.
                if(cfgDiscipleItem is not null && !cfgDiscipleItem.IsUnlocked() &&
                    !UnityExtensions.HasText(itemPairs.Find(iter => iter.name.Contains(cfgDiscipleItem._id)).name))
                {
                    var itemSlot = AddItemSlot();
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(cfgDiscipleItem._icon, "getItem", true);
                    itemSlot.Label.text = cfgDiscipleItem.GetNameTextAlt();
                    var nameActual = UnityExtensions.ItemLevel(itemPair.name, '\uFFAF');
                    // When ItemLevel gives a different string than ItemName, the stored name is
                    // the item id joined to that string by a literal; otherwise it is the bare id.
                    var itemName = name != nameActual ? cfgDiscipleItem._id + "ready" + nameActual : cfgDiscipleItem._id;
                    itemPairs.Add((itemName, itemPair.val));
                }
            }
            // Overwrites collectedItems instead of appending, so the last setter called decides
            // what RefreshPanel and ShowCollectResult use.
            this.collectedItems = itemPairs.ToArray();
        }

        public void RefreshAll2()
        {
            ShowLoadingFade();
        }
        #endregion

        #region card
        protected override void OnOpen()
        {
            ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
        }
        public void ShowCollectResult()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, true);
            // CardDraw calls this back with the final dictionary, and only then is the sound
            // played and the items granted.
            Action<Dictionary<string, int>> actionCompleted = resList =>
            {
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, -1f, 1f);
                CardDraw.GrantCollectedItems(resList);
            };
            // Hands CardDraw the current pairs together with the completion callback as a single
            // tuple.
            CardDraw.OpenPanel("", (collectedItems, actionCompleted));
        }
        #endregion

        #region disc
        /// <summary>
        /// Uses the same flow as SetValue, but looks items up through GetEquiLevelDisCaps, filters
        /// with IsSkillUnlocked and creates slots with CreateCopySlot.
        /// </summary>
        public override void ApplySkillData(object value)
        {
            var cfg = value as Json_Quest;
            var bgTxtr = UnityExtensions.GetTexture(cfg._defBg, "skill_1", false);
            if (bgTxtr != null) _bg.texture = bgTxtr;

            (string name, int val)[] cetloeEffects = UnityExtensions.SplitByPair(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(cfg._collectItems, '\uFFAC'), null), '\uFFF8');
            var itemPairs = new List<(string name, int val)>(6);
            for(var i = 0; i < cetloeEffects.Length; i++)
            {
                var itemPair = cetloeEffects[i];
                var name = UnityExtensions.ItemName(itemPair.name, '\u0015');
                var cfgDiscipleItem = Cfg_Item.GetInstance().GetEquiLevelDisCaps(name);
                if(cfgDiscipleItem == null)
                {
                    var cfg_items = Cfg_Item.FetchInstance().GetValsByPartialName(name, true);
                    cfgDiscipleItem = UnityExtensions.GetElementAt<Json_Item>(cfg_items, 0);
                }
                if(cfgDiscipleItem is not null && !cfgDiscipleItem.IsSkillUnlocked() &&
                    !UnityExtensions.HasText(itemPairs.Find(iter => iter.name.Contains(cfgDiscipleItem._id)).name))
                {
                    var itemSlot = CreateCopySlot();
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(cfgDiscipleItem._icon, "Ⅴ", true);
                    itemSlot.Label.text = cfgDiscipleItem.Name2();
                    var nameActual = UnityExtensions.ItemLevel(itemPair.name, '\uFF9E');
                    var itemName = name != nameActual ? cfgDiscipleItem._id + "objHint" + nameActual : cfgDiscipleItem._id;
                    itemPairs.Add((itemName, itemPair.val));
                }
            }
            this.collectedItems = itemPairs.ToArray();
        }

        public void RefreshReach()
        {
            PlayFadeIn3();
        }

        public void RefreshLoading()
        {
            ShowLoadingFade2();
        }
        #endregion

        #region unit
        /// <summary>
        /// Uses the same flow as SetValue, but looks items up through GetEquiBeastCaps with
        /// FindValsByName as the fallback, and filters with IsReachUnlocked.
        /// </summary>
        public override void ApplyReachData(object value)
        {
            var cfg = value as Json_Quest;
            var bgTxtr = UnityExtensions.GetTexture(cfg._defBg, "reach", true);
            if (bgTxtr != null) _bg.texture = bgTxtr;

            var cetloeEffects = UnityExtensions.SplitByPair(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(cfg._collectItems, 'k'), null), '\uFFC8');
            var itemPairs = new List<(string name, int val)>(7);
            for(var i = 0; i < cetloeEffects.Length; i++)
            {
                var itemPair = cetloeEffects[i];
                var name = UnityExtensions.ItemName(itemPair.name, '\uFFBF');
                var cfgDiscipleItem = Cfg_Item.ResolveInstance().GetEquiBeastCaps(name);
                if(cfgDiscipleItem == null)
                {
                    var cfg_items = Cfg_Item.AcquireInstance().FindValsByName(name, true);
                    cfgDiscipleItem = UnityExtensions.GetElementAt<Json_Item>(cfg_items, 0);
                }
                if(cfgDiscipleItem is not null && !cfgDiscipleItem.IsReachUnlocked() &&
                    !UnityExtensions.HasText(itemPairs.Find(iter => iter.name.Contains(cfgDiscipleItem._id)).name))
                {
                    var itemSlot = AddSlotUnit();
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(cfgDiscipleItem._icon, "Vals_Audio", false);
                    itemSlot.Label.text = cfgDiscipleItem.GetDisplayName();
                    var nameActual = UnityExtensions.ItemLevel(itemPair.name, 'V');
                    var itemName = name != nameActual ? cfgDiscipleItem._id + "audio/cv/" + nameActual : cfgDiscipleItem._id;
                    itemPairs.Add((itemName, itemPair.val));
                }
            }
            this.collectedItems = itemPairs.ToArray();
        }
        #endregion

        #region item

        public void RefreshHints()
        {
            ShowHints();
        }

        /// <summary>
        /// Uses the same flow as SetValue, but looks items up through LookupItem with
        /// SearchValsByName as the fallback, and filters with IsItemUnlocked.
        /// </summary>
        public override void SetValueItem(object value)
        {
            var cfg = value as Json_Quest;
            var bgTxtr = UnityExtensions.GetTexture(cfg._defBg, " (", false);
            if (bgTxtr != null) _bg.texture = bgTxtr;

            var cetloeEffects = UnityExtensions.SplitByPair(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(cfg._collectItems, 'd'), null), '\uFFB1');
            var itemPairs = new List<(string name, int val)>(3);
            for(var i = 0; i < cetloeEffects.Length; i++)
            {
                var itemPair = cetloeEffects[i];
                var name = UnityExtensions.ItemName(itemPair.name, '\u0004');
                var cfgDiscipleItem = Cfg_Item.ObtainInstance().LookupItem(name);
                if(cfgDiscipleItem == null)
                {
                    var cfg_items = Cfg_Item.LoadInstanceAlt().SearchValsByName(name, true);
                    cfgDiscipleItem = UnityExtensions.GetElementAt<Json_Item>(cfg_items, 0);
                }
                if(cfgDiscipleItem is not null && !cfgDiscipleItem.IsItemUnlocked() &&
                    !UnityExtensions.HasText(itemPairs.Find(iter => iter.name.Contains(cfgDiscipleItem._id)).name))
                {
                    var itemSlot = InstantiateSlotCollapsed();
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(cfgDiscipleItem._icon, "{0}\n\n剩余使用次数：{1}", false);
                    itemSlot.Label.text = cfgDiscipleItem.GetTitle();
                    var nameActual = UnityExtensions.ItemLevel(itemPair.name, '\uFF90');
                    var itemName = name != nameActual ? cfgDiscipleItem._id + "{0}_{1}_{2}" + nameActual : cfgDiscipleItem._id;
                    itemPairs.Add((itemName, itemPair.val));
                }
            }
            this.collectedItems = itemPairs.ToArray();
        }
        #endregion
        #region imp
        /// <summary>
        /// Clones the prototype under the prototype's own parent, so clones sit next to it in the
        /// layout, and returns the clone inactive.
        /// </summary>
        Ui_Collect_ItemSlot AddSlot()
        {
            var itemSlot = Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject, false);
            return itemSlot;
        }

        /// <summary>
        /// Calls GameFlow.Dispose2 before the panel's GameObject is destroyed.
        /// </summary>
        void HideSelf()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroySafe(gameObject);
        }

        /// <summary>
        /// Called from RefreshReach.
        /// </summary>
        void PlayFadeIn3()
        {
            // Fades through black and calls OnFadeInDone. GameFlow.ResumeGame is passed as
            // the second callback.
            Ui_Loading.PlayTransitionDeferred(Color.black, OnFadeInDone, GameFlow.ResumeGame, false, 242f, 902f);
        }

        /// <summary>
        /// Uses the same callback pattern as PlayFadeIn3, but through colorInOut with ShutdownView
        /// as the first callback.
        /// </summary>
        void PlayFadeOut()
        {
            Ui_Loading.colorInOut(Color.black, ShutdownView, GameFlow.ResumeGame, false, 891f, 426f);
        }
        #endregion
    }
}
