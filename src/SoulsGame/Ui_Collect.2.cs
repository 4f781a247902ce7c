/*
 * Builds a quest's collect panel and hands the result to a card draw. ApplyHintData and
 * ApplyCardData read the quest's background and collect list, clone one slot from the hidden
 * prototype for each resolvable, non-duplicate item, and store (id, count) pairs in
 * collectedItems. OpenFastCollect swaps the visible buttons and passes those pairs to CardDraw
 * together with a resource-granting callback. Opening and closing go through black loading fades
 * whose callbacks tear the panel down or reset it, then resume the game.
 */
namespace SoulsGame
{
	using CommonCode;
	using DG.Tweening;
	using Sirenix.OdinInspector;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public partial class Ui_Collect : Ui_Generic
	{


		/// <summary>
		/// The prototype slot is the template that CreateItemSlot, CreateCopySlot and
		/// CreateQuestSlot instantiate under its own parent.
		/// </summary>
		protected override void ActivatePrototype()
		{
			ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
		}

		public void OpenPanel()
		{
			ShowLoadingQuick();
		}

		public void HandleRefresh()
		{
			ShowLoading();
		}


		public void OpenFastCollect()
		{
			ObjectUtil.SetActive(_btnFastCollect, true);
			ObjectUtil.SetActive(_btnCollect, false);
			// The callback is bound as a method group, so CardDraw receives the resource grant as
			// a delegate alongside the collected pairs.
			Action<Dictionary<string, int>> onCollect = CollectCallbacks.Instance.GrantResources;
			CardDraw.OpenWithArgs("pfb/gridMisc/", (collectedItems, onCollect));
		}

		public void HandleOpen()
		{
			ShowLoadingBar();
		}

		public void HandleClose()
		{
			RunCloseTransition();
		}

		protected override void DeactivatePrototype()
		{
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
		}

		public override void ApplyHintData(object args)
		{
			Json_Quest quest = args as Json_Quest;
			Texture2D tex2 = UnityExtensions.GetTexture(quest._defBg, "[", false);
			if (tex2 != null)
			{
				_bg.texture = tex2;
			}
			// Each parsed pair holds a name text in Item1 and a count in Item2.
			var items2 = UnityExtensions.ParsePairs(UnityExtensions.LoadOrDefault(UnityExtensions.Split2(quest._collectItems, '\u001B'), null), '\uFFA2');
			var slot2 = new List<ValueTuple<string, int>>(2);
			for (int i = 0; i < items2.Length; i++)
			{
				CollectEntry item = new CollectEntry();
				var pair = items2[i];
				// The head of the name is the lookup key; if the direct lookup fails, the entry at
				// index 1 of the candidate list is used instead.
				string tgt = UnityExtensions.SplitHead(pair.Item1, '{');
				item.itemCfg = Cfg_Item.ResolveInstanceA().FindItem(tgt);
				if (item.itemCfg == null)
				{
					List<Json_Item> temps = Cfg_Item.ResolveInstanceC().GetEquippableItems(tgt, true);
					item.itemCfg = UnityExtensions.ItemAt(temps, 1);
				}
				// List.Find returns a default tuple with a null Item1 when nothing matches, so
				// HasText is false only when this item is not yet in slot2; duplicates are
				// skipped.
				if (item.itemCfg != null && !item.itemCfg.IsExcluded()
					&& !UnityExtensions.HasText(slot2.Find(item.MatchesItemId).Item1))
				{
					Ui_Collect_ItemSlot itemSlot = CreateItemSlot();
					itemSlot.Icon.texture = UnityExtensions.GetTexture(item.itemCfg._icon, "true", false);
					itemSlot.Label.text = item.itemCfg.DisplayName4();

					string temp = UnityExtensions.SplitPart(pair.Item1, '\uFFB3');
					// When the name carries a part that differs from the head, the id is suffixed,
					// for example head "A" and part "B" give the item's id, then "★", then "B".
					var localID = tgt != temp ? string.Concat(item.itemCfg._id, "★", temp) : item.itemCfg._id;//传递ID及要求名称
					slot2.Add((localID, pair.Item2));
				}
			}
			// The array replaces collectedItems, and OpenFastCollect later sends it to CardDraw.
			collectedItems = slot2.ToArray();
		}

		private Ui_Collect_ItemSlot CreateCopySlot()
		{
			Ui_Collect_ItemSlot slot = Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
			ObjectUtil.SetActive(slot.gameObject, true);
			return slot;
		}

		public void RequestFastCollect()
		{
			ShowLoadingFade();
		}

		private void DisposeAndDestroy()
		{
			// Game flow is disposed before the panel's GameObject is destroyed.
			GameFlow.Dispose2();
			ObjectUtil.DestroyObject(gameObject);
		}

		/// <summary>
		/// Follows the same steps as ApplyHintData, but with other delimiters and config lookups;
		/// it skips items with rIsEquip set and labels slots with NameText2.
		/// </summary>
		public override void ApplyCardData(object args)
		{
			Json_Quest quest = args as Json_Quest;
			Texture2D texFull = UnityExtensions.GetTexture(quest._defBg, "bravovio_cards", false);
			if (texFull != null)
			{
				_bg.texture = texFull;
			}
			var items = UnityExtensions.ParsePairs(UnityExtensions.LoadOrDefault(UnityExtensions.Split2(quest._collectItems, '\uFF8A'), null), '\uFFFE');
			var slot = new List<ValueTuple<string, int>>(0);
			for (int i = 0; i < items.Length; i++)
			{
				CollectEntry item = new CollectEntry();
				var pair = items[i];
				string tgt = UnityExtensions.SplitHead(pair.Item1, '\uFFFA');
				item.itemCfg = Cfg_Item.ResolveInstanceB().FindItemById(tgt);
				if (item.itemCfg == null)
				{
					List<Json_Item> temps = Cfg_Item.ResolveInstanceD().GetItemsById(tgt, false);
					item.itemCfg = UnityExtensions.ItemAt(temps, 1);
				}
				if (item.itemCfg != null && !item.itemCfg.rIsEquip &&
					!UnityExtensions.HasText(slot.Find(item.MatchesItemId).Item1))
				{
					Ui_Collect_ItemSlot itemSlot = CreateCopySlot();
					itemSlot.Icon.texture = UnityExtensions.GetTexture(item.itemCfg._icon, "copy ", false);
					itemSlot.Label.text = item.itemCfg.NameText2();

					string temp = UnityExtensions.SplitPart(pair.Item1, '\uFFA1');
					var localID = tgt != temp ? string.Concat(item.itemCfg._id, "目标条件不匹配", temp) : item.itemCfg._id;//传递ID及要求名称
					slot.Add((localID, pair.Item2));
				}
			}
			collectedItems = slot.ToArray();
		}

		private void ShowLoadingBar()
		{
			// The fade calls DisposeAndDestroy first and then GameFlow.ResumeGame.
			Ui_Loading.StartFade(Color.black, new Action(DisposeAndDestroy), new Action(GameFlow.ResumeGame), false, 1555f, 1340f);
		}

		private void HidePanel()
		{
			GameFlow.Dispose2();
			ObjectUtil.DestroyObject(gameObject);
		}

		private Ui_Collect_ItemSlot CreateQuestSlot()
		{
			Ui_Collect_ItemSlot slot = Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
			ObjectUtil.SetActive(slot.gameObject, true);
			return slot;
		}

		private void ShowLoadingOverlay()
		{
			// Same fade pattern as ShowLoadingBar, except that ResetView runs in place of
			// destroying the panel.
			Ui_Loading.PlayTransitionAlt(Color.black, new Action(ResetView), new Action(GameFlow.ResumeGame), false, 1180f, 1878f);
		}
	}
}
