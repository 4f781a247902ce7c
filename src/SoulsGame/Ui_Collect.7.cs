/*
 * Fills a collect panel from a quest and hands the chosen rewards on. Each Load*Collection method
 * sets the background, parses the quest's _collectItems into (key, count) pairs, and resolves each
 * key to an item config. It skips unresolved or filtered items, adds one visible slot per kept
 * item, and stores the (reward id, count) pairs in the shared collectedItems array.
 * BindCollectButtons and BindFlareButtons then raise a CardDraw event with that array and the
 * GrantResources callback, so a Load method must run first. The remaining methods toggle the slot
 * prototype, start fades, or dispose the flow and recycle the panel object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Collect:Ui_Generic
	{
		/// <summary>
		/// args must be a Json_Quest; any other object makes data null, and the next line then
		/// throws a NullReferenceException.
		/// </summary>
		public override  void LoadPathCollection(object args)
		{
			var data = args as Json_Quest;
			var bg = UnityExtensions.GetTexture(data._defBg, "path", false);
			// The current background is replaced only when a texture was found; otherwise the
			// panel keeps its existing one.
			if (bg != null)
			{
				_bg.texture = bg;
			}
			// The split text passes through LoadOrDefault with a null fallback before
			// ParseCountPairs turns it into (key, count) tuples; Item2 is the count carried into
			// the result.
			var items = UnityExtensions.ParseCountPairs(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(data._collectItems, '\uFFB5'), null), '\uFF84');

		       // 4 is only the initial capacity; the list grows past it when there are more items.
		       var results = new List<(string, int)>(4);
		       for (int i = 0; i < items.Length; i++)
		       {
			       var entry = new CollectEntry();
			       var item = items[i];
			       var id = UnityExtensions.FirstPart(item.Item1, '\uFFFF');
			       entry.itemCfg = Cfg_Item.GetInstance().FindItemByKey(id);
			       // When no item matches the key directly, the element at index 1 of the tag
			       // lookup result is used instead.
			       if (entry.itemCfg == null)
			       {
				       var tryRets = Cfg_Item.LoadSharedInstance().GetItemsByTag(id, true);
				       entry.itemCfg = UnityExtensions.GetAt<Json_Item>(tryRets, 1);
			       }
			       // Entries with no config, or rejected by IsLocked, get no slot and no reward
			       // pair.
			       if (entry.itemCfg == null || entry.itemCfg.IsLocked())
			       {
				       continue;
			       }

			       // List.Find returns the default tuple (null, 0) when no earlier result
			       // satisfies entry.MatchesItemId. The entry is added only when the found tuple's
			       // first element has no text, so only the first entry for a matching item is
			       // kept.
			       bool addFlag = !UnityExtensions.HasText(results.Find(entry.MatchesItemId).Item1);

			       if (addFlag)
			       {
				       var itemSlot = CreateVisibleSlot2();
				       itemSlot.Icon.texture = UnityExtensions.GetTexture(entry.itemCfg._icon, "", true);
				       itemSlot.Label.text = entry.itemCfg.TitleText();

				       var finalStr = UnityExtensions.LastPart(item.Item1, '\uFF82');
				       // The suffix is appended only when the last part of the raw key differs
				       // from its first part. For example, first part "a" and last part "b" give
				       // itemCfg._id + "" + "b"; when both are "a", the id alone is stored.
				       var resStr = id != finalStr ? entry.itemCfg._id + "" + finalStr : entry.itemCfg._id;
				       results.Add((resStr, item.Item2));
			       }
		       }

		       // Overwrites any array stored by an earlier Load call; the Bind methods send
		       // whatever is here.
		       collectedItems = results.ToArray();
		}

		private Ui_Collect_ItemSlot CreateHiddenSlot()
		{
			// The clone is parented beside the prototype, so it joins the same layout.
			var slot = GameObject.Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
			ObjectUtil.SetActive(slot.gameObject, false);
			return slot;
		}

		public void BindCollectButtons()
		{
			ObjectUtil.SetActive(_btnFastCollect, true);
			ObjectUtil.SetActive(_btnCollect, false);
			// The event payload is a tuple of the reward array and a delegate to GrantResources,
			// which takes a dictionary of ids to counts.
			CardDraw.Raise("kill", (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
		}

		protected override void OnOpen()
		{
			ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
		}

		private void ReleaseView()
		{
			// The game flow is disposed before the panel object goes back to the pool.
			GameFlow.Dispose2();
			ObjectUtil.Recycle(gameObject);
		}

		public void HideView()
		{
			ClosePanel();
		}

		protected override void OnShow3()
		{
			ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
		}

		public override  void LoadFireCollection(object args)
		{
			var data = args as Json_Quest;
			// Same pipeline as LoadPathCollection, with a different fallback background, different
			// separators, and IsBound as the filter.
			var bg = UnityExtensions.GetTexture(data._defBg, "Fire1", false);
			if (bg != null)
			{
				_bg.texture = bg;
			}
			var items = UnityExtensions.ParseCountPairs(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(data._collectItems, 's'), null), '\uFF84');

		       var results = new List<(string,int)>(5);
		       for (int i = 0; i < items.Length; i++)
		       {
			       var entry = new CollectEntry();
			       var item = items[i];
			       var id = UnityExtensions.FirstPart(item.Item1, 'Z');
			       entry.itemCfg = Cfg_Item.GetShared().FindItemByKeyD(id);
			       if (entry.itemCfg == null)
			       {
				       var tryRets = Cfg_Item.GetCached().ListItemsByTagControl(id, false);
				       // As in the other loaders, the fallback takes index 1 of the tag lookup
				       // result.
				       entry.itemCfg = UnityExtensions.GetAt<Json_Item>(tryRets, 1);
			       }
			       if (entry.itemCfg == null || entry.itemCfg.IsBound())
			       {
				       continue;
			       }

			       bool addFlag = !UnityExtensions.HasText(results.Find(entry.MatchesItemId).Item1);

			       if (addFlag)
			       {
				       var itemSlot = CreateFireSlot();
				       itemSlot.Icon.texture = UnityExtensions.GetTexture(entry.itemCfg._icon, "ic/Effect_eq_icon_nb", false);
				       itemSlot.Label.text = entry.itemCfg.ShortName();

				       var finalStr = UnityExtensions.LastPart(item.Item1, 'h');
				       // The literal "enchant" sits between the config id and the differing
				       // suffix.
				       var resStr = id != finalStr ? entry.itemCfg._id + "enchant" + finalStr : entry.itemCfg._id;
					results.Add((resStr, item.Item2));
		        }
	        }

	        collectedItems = results.ToArray();
		}

		protected override void OnClose()
		{
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
		}


		private void ClearView()
		{
			GameFlow.Dispose2();
			ObjectUtil.Recycle(gameObject);
		}

		private void DisposeView()
		{
			GameFlow.Dispose2();
			ObjectUtil.Recycle(gameObject);
		}

        public void BindFlareButtons()
        {
	        ObjectUtil.SetActive(_btnFastCollect, true);
	        // Unlike BindCollectButtons, both buttons stay visible here.
	        ObjectUtil.SetActive(_btnCollect, true);
	        CardDraw.Raise("bravovio_flares", (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
        }

        private Ui_Collect_ItemSlot CreateItemSlot()
        {
	        var slot = GameObject.Instantiate(_itemSlotProto, _itemSlotProto.transform.parent);
	        // The clone is activated at once, unlike CreateHiddenSlot.
	        ObjectUtil.SetActive(slot.gameObject, true);
	        return slot;
        }

		public override  void LoadGoldCollection(object args)
		{
			var data = args as Json_Quest;
			var bg = UnityExtensions.GetTexture(data._defBg, "gold", true);
			if (bg != null)
			{
				_bg.texture = bg;
			}
			// The separators here are digit characters, so a key or count containing those digits
			// is split at them too.
			var items = UnityExtensions.ParseCountPairs(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(data._collectItems, '6'), null), '2');
		       var results = new List<(string, int)>(7);
		       for (int i = 0; i < items.Length; i++)
		       {
			       var entry = new CollectEntry();
			       var item = items[i];
			       var id = UnityExtensions.FirstPart(item.Item1, '\uFFFB');
			       entry.itemCfg = Cfg_Item.LoadInstanceAlt().FindItemByRef(id);
			       if (entry.itemCfg == null)
			       {
				       var tryRets = Cfg_Item.GetDefault().GetItemsByTagG(id, false);
				       entry.itemCfg = UnityExtensions.GetAt<Json_Item>(tryRets, 1);
			       }
			       // Items for which HasMultipleObjMods is true are left out.
			       if (entry.itemCfg == null || entry.itemCfg.HasMultipleObjMods())
			       {
				       continue;
			       }

			       bool addFlag = !UnityExtensions.HasText(results.Find(entry.MatchesItemId).Item1);

			       if (addFlag)
			       {
				       var itemSlot = CreateItemSlot3();
				       itemSlot.Icon.texture = UnityExtensions.GetTexture(entry.itemCfg._icon, "taunt", true);
				       itemSlot.Label.text = entry.itemCfg.DisplayName();

				       var finalStr = UnityExtensions.LastPart(item.Item1, '*');
				       var resStr = id != finalStr ? entry.itemCfg._id + "tk2d/tk2dSystem" + finalStr : entry.itemCfg._id;
				       results.Add((resStr, item.Item2));
			       }
	        }

	        collectedItems = results.ToArray();
		}

		private void PlayFadeIn()
		{
			// Black transition: HidePanel and GameFlow.ResumeGame are passed as callbacks, along
			// with a flag and two timing values.
			Ui_Loading.PlayTransitionCustom(Color.black, HidePanel, GameFlow.ResumeGame, false, 279f, 753f);
		}

		private void ResetView()
		{
			GameFlow.Dispose2();
			ObjectUtil.Recycle(gameObject);
		}

		public void ShowFadeIn()
		{
			PlayFadeIn3();
		}

		public void StartClose()
		{
			PlayCloseFade();
		}

		private void DestroyView()
		{
			GameFlow.Dispose2();
			ObjectUtil.Recycle(gameObject);
		}

		/// <summary>
		/// Hiding deactivates the slot prototype, mirroring OnShow3 and OnOpen, which activate it.
		/// </summary>
		protected override void OnHide()
		{
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
		}

		public override  void LoadSupplyCollection(object args)
		{
			var data = args as Json_Quest;
			var bg = UnityExtensions.GetTexture(data._defBg, "supply", true);
			if (bg != null)
			{
				_bg.texture = bg;
			}
			// Same pipeline again; supply entries are rejected when HasMultipleOrNoObjMods is
			// true.
			var items = UnityExtensions.ParseCountPairs(UnityExtensions.LoadOrDefault<string>(UnityExtensions.Split2(data._collectItems, '\uFFAF'), null), '\uFFF4');
		       var results = new List<(string, int)>(7);
		       for (int i = 0; i < items.Length; i++)
		       {
			       var entry = new CollectEntry();
			       var item = items[i];
			       // The digit '4' splits off the lookup key, so any '4' inside the key ends it.
			       var id = UnityExtensions.FirstPart(item.Item1, '4');
			       entry.itemCfg = Cfg_Item.LoadInstance().FindItemByKeyG(id);
			       if (entry.itemCfg == null)
			       {
				       var tryRets = Cfg_Item.GetDefault().GetItemsByTagS(id, false);
				       entry.itemCfg = UnityExtensions.GetAt<Json_Item>(tryRets, 1);
			       }
			       if (entry.itemCfg == null || entry.itemCfg.HasMultipleOrNoObjMods())
			       {
				       continue;
			       }

			       bool addFlag = !UnityExtensions.HasText(results.Find(entry.MatchesItemId).Item1);

			       if (addFlag)
			       {
				       var itemSlot = CreateSupplySlot();
				       itemSlot.Icon.texture = UnityExtensions.GetTexture(entry.itemCfg._icon, "vipReach", true);
				       itemSlot.Label.text = entry.itemCfg.NameText();

				       var finalStr = UnityExtensions.LastPart(item.Item1, '2');
				       // The joining literal here is "buff".
				       var resStr = id != finalStr ? entry.itemCfg._id + "buff" + finalStr : entry.itemCfg._id;
				       results.Add((resStr, item.Item2));
			       }
	        }

	        collectedItems = results.ToArray();
		}

		private void PlayOpenFade()
		{
			// Fades in from black, passing ReleaseAndHideView and GameFlow.ResumeGame as the
			// callbacks.
			Ui_Loading.FadeInWithCallbacks(Color.black, ReleaseAndHideView, GameFlow.ResumeGame, true, 1618f, 1948f);
		}

		private void PlayCloseFade()
		{
			// Close fade: the CloseWindowC callback, then GameFlow.ResumeGame.
			Ui_Loading.PlayTransition(Color.black, CloseWindowC, GameFlow.ResumeGame, false, 1984f, 148f);
		}


		/// <summary>
		/// Refresh rebuilds nothing itself; the work is delegated to RefreshSlots.
		/// </summary>
		public void Refresh()
		{
			RefreshSlots();
		}
    }
}
