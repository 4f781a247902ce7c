/*
 * Shows the items a quest lets the player collect, then grants them. init picks one random '|'
 * group from the quest's item text and resolves each entry to an item config. It skips equipment
 * and repeats, adds a visible slot per item, and stores id/weight pairs in collectedItems. Both
 * collect buttons hide themselves and read those pairs, so init must run first. Cancel fades to
 * black, then clears the room and destroys the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Collect : Ui_Generic
    {
        [SerializeField]
        private Ui_Collect_ItemSlot _itemSlotProto;
        [SerializeField]
        private RawImage _bg;
        [SerializeField]
        private GameObject _btnFastCollect;
        [SerializeField]
        private GameObject _btnCollect;

        /// <summary>
        /// Stored id text (item id plus optional suffix) paired with the entry's parsed number;
        /// written only by init.
        /// </summary>
        private (string, int)[] collectedItems;

        public void ui_btnCancel()
        {
            FadeOutAndClose();
        }

		public override  void init(object args)
        {
	        var data = args as Json_Quest;
	        var bg = UnityExtensions.GetTexture(data._defBg, "tex/ui/", false);
	        if (bg != null)
	        {
		        _bg.texture = bg;
	        }
	        
	        var items = UnityExtensions.ParseWeighted(UnityExtensions.RandomElement<string>(UnityExtensions.SplitTrimmed(data._collectItems, '|'), null), ',');
	        
	        var results = new List<(string, int)>(8);
	        for (int i = 0; i < items.Length; i++)
	        {
		        var entry = new CollectEntry();
		        var item = items[i];
		        // The text before the first space is the lookup id; when no item has that exact
		        // id, a weighted pick among its stackable items is used.
		        var id = UnityExtensions.SubstringBefore(item.Item1, ' ');
		        entry.itemCfg = Cfg_Item.Inst.FindItem(id);
		        if (entry.itemCfg == null)
		        {
			        var stackable = Cfg_Item.Inst.GetStackableItems(id, false);
			        entry.itemCfg = UnityExtensions.PickWeighted<Json_Item>(stackable, 1);
		        }
		        // Unresolved or equipment entries get neither a slot nor a result.
		        if (entry.itemCfg == null || entry.itemCfg.rIsEquip)
		        {
			        continue;
		        }

		        // Find yields a default tuple when no stored entry matches, so a missing Item1
		        // marks the item as new; repeats get no second slot.
		        bool isNew = !UnityExtensions.HasText(results.Find(entry.MatchesItemId).Item1);

		        if (isNew)
		        {
			        var itemSlot = CreateVisibleSlot();
			        itemSlot.Icon.texture = UnityExtensions.GetTexture(entry.itemCfg._icon, "tex/items/", false);
			        itemSlot.Label.text = entry.itemCfg.rName;

			        var finalStr = UnityExtensions.SubstringAfterLast(item.Item1, ' ');
			        // A trailing part that differs from the id is kept as a suffix, e.g. "ore 3"
			        // is stored as the resolved id plus " 3".
			        var resStr = id != finalStr ? entry.itemCfg._id + " " + finalStr : entry.itemCfg._id;
					results.Add((resStr, item.Item2));
		        }
	        }

	        collectedItems = results.ToArray();
        }

		protected override void OnSetupBase()
		{
			// The prototype stays hidden; CreateVisibleSlot clones it under the same parent.
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
		}

		private void FadeOutAndClose()
		{
			Ui_Loading.colorInOut(Color.black, DestroySelf, 
				GameFlow.ResumeGame, true, 0.3f, 0.9f);
		}

		private Ui_Collect_ItemSlot CreateVisibleSlot()
		{
			Ui_Collect_ItemSlot slot = Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
			ObjectUtil.SetActive(slot.gameObject, true);
			return slot;
		}

		public void ui_btnFastCollect()
		{
			ObjectUtil.SetActive(_btnFastCollect, false);
			ObjectUtil.SetActive(_btnCollect, false);
			var totals = new Dictionary<string, int>(16);
			// Integer division with a floor of one: 9 non-skill cards give 2 rounds, 3 give 1.
			var rounds = UnityExtensions.Max(GameState.CardCollection.FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count / 4, 1);
			// Every round reads entry 0 of collectedItems and adds its amount to that id's running
			// total.
			for (int j = 0; j < rounds; ++j)
			{
				string[] parts = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr(collectedItems, 0).Item1, ' ');
				string itemId = parts[0];
				// The amount is the second space-separated part, 1 when absent.
				int amount = UnityExtensions.ReadOr<int>(parts, 1, 1);
				int total = UnityExtensions.ReadOr<int>(totals, itemId, 0);
				UnityExtensions.SetEntry(totals, itemId, total + amount);
			}
			for (int i = 0; i < 3; i++)
			{
				UnityExtensions.PlaySound(UnityExtensions.RandomElement(Cfg_BasePfb.Inst.Sound._mining, null).rResName, i * 0.5f, 1f);
			}
			CardDraw.GrantCollectedItems(totals);
		}

        public void ui_btnCollect()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, false);

            Action<Dictionary<string, int>> onCollected = CollectCallbacks.Instance.GrantResources;
            // The full collectedItems array and GrantResources go to the "collect" game UI instead
            // of granting here.
            CardDraw.ShowGameUi("collect", new ValueTuple<ValueTuple<string, int>[], Action<Dictionary<string, int>>>(collectedItems, onCollected));
        }

        private void DestroySelf()
        {
            // Runs as the fade callback, clearing the room before the panel is destroyed.
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(gameObject);
        }
    }

}
