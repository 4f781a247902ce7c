/*
 * Drives a relic panel whose state is the shared GameState.Equipped list of relic names. Add and
 * remove handlers change that list and then call a refresh method. The two build methods redraw
 * the panel from the equipped list and the pack contents. Each build drops the pack keys the
 * filter rejects, sorts the rest, fills the fixed active slots, resizes the active frame, hides
 * every spawned pack slot and then shows one slot per remaining key. Pack slots are cloned from a
 * prototype when needed and kept in spawnedSlots for reuse, and this code only ever appends to
 * that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Ui_Relic : Ui_Generic
	{
		/// <summary>
		/// Equips by GameObject name. If the equipped count already equals or exceeds the number of
		/// active slots, it shows a message and returns without changing the list, so this path
		/// cannot add more relics than there are slots.
		/// </summary>
		public void AddRelic(GameObject relic)
		{
			if (GameState.Equipped.Count >= this._activeRelicSlots.Length)
			{
				LayerUtil.ShowMessage("boss", default(Color), true);
				return;
			}
			// The GameObject name is stored as the item key, which the build methods later use for
			// item lookup and pack counts.
			GameState.Equipped.Add(relic.name);
			this.RefreshEquipped();
			UnityExtensions.PlaySound("tn", 1436f, 1893f);
		}

		protected override void RefreshSlots()
		{
			// Starts at index 1, so slot 0 keeps whatever active state it already has.
			for (int i = 1; i < this._activeRelicSlots.Length; i++)
			{
				ObjectUtil.SetActive(this._activeRelicSlots[i], true);
			}
			ObjectUtil.SetActive(this._relicSlotProto.gameObject, false);
			// The build methods copy this cached size and replace only its x, so the height cached
			// here is the height the frame keeps.
			this.cachedFrameSize = this._activeRelicFrame.sizeDelta;
		}

		public void ShowEquippedDescription(int index)
		{
			// The index is not checked here, so an index outside the equipped list makes the List
			// indexer throw ArgumentOutOfRangeException.
			CardDraw.ShowItemDescription(GameState.Equipped[index]);
		}

		public void UnequipRelic(int index)
		{
			// RemoveAt shifts every later entry down by one, so after the refresh each remaining
			// relic shows in the slot that matches its new position.
			GameState.Equipped.RemoveAt(index);
			this.RefreshEquipped();
		}

		public override void BuildRelicView()
		{
			Ui_Relic.RelicFilter relicFilter = new Ui_Relic.RelicFilter();
			relicFilter.activeRelics = GameState.Equipped;
			List<string> list = GameState.PackKeys();
			// Removes every pack key for which ShouldHide returns true, judged against the
			// equipped list the filter holds.
			list.RemoveAll(new Predicate<string>(relicFilter.ShouldHide));
			// Sorting is skipped when only zero or one key remains.
			if (list.Count > 1)
			{
				list.Sort(new Comparison<string>(Cfg_Item.CompareBySortOrder2));
			}
			for (int i = 0; i < this._activeRelicSlots.Length; i++)
			{
				GameObject gameObject = this._activeRelicSlots[i];
				// Slot 0 is always shown, and the other slots are shown only up to the equipped
				// count. Example: with 5 slots and 2 relics equipped, slots 0 and 1 are shown and
				// slots 2 to 4 are hidden. With nothing equipped, only slot 0 is shown.
				if (i >= relicFilter.activeRelics.Count && i != 0)
				{
					ObjectUtil.SetActive(gameObject, false);
				}
				else
				{
					ObjectUtil.SetActive(gameObject, true);
					string text = UnityExtensions.ReadOr(relicFilter.activeRelics, i, "_quest");
					// An empty key gets the empty-slot look: two images hidden, one shown, and a
					// fixed label.
					if (UnityExtensions.IsEmpty(text))
					{
						ObjectUtil.SetActive(UnityExtensions.FindImage(gameObject, "RandomSpawnsCoroutine").gameObject, false);
						ObjectUtil.SetActive(UnityExtensions.FindRawImage(gameObject, "no pfb :").gameObject, false);
						ObjectUtil.SetActive(UnityExtensions.FindRawImage(gameObject, "bravovio_fire3").gameObject, true);
						UnityExtensions.FindText(gameObject, "trade").text = "isEnemy";
					}
					else
					{
						ObjectUtil.SetActive(UnityExtensions.FindImage(gameObject, "").gameObject, true);
						ObjectUtil.SetActive(UnityExtensions.FindRawImage(gameObject, "tn").gameObject, true);
						ObjectUtil.SetActive(UnityExtensions.FindRawImage(gameObject, "tk2dUICamera - Physics2D raycast only works with orthographic cameras.").gameObject, false);
						Json_Item json_Item = Cfg_Item.ResolveInstance().FindItemByKeyG(text);
						// The level shown is the pack count minus one, so a count of 3 is shown as
						// the Roman numeral for 2.
						int num = GameState.GetPackCount(text) - 1;
						// One texture is loaded and assigned to two raw images.
						Texture2D texture2D = UnityExtensions.GetTexture(json_Item._icon, "_Color", true);
						UnityExtensions.FindRawImage(gameObject, "1010").texture = texture2D;
						UnityExtensions.FindRawImage(gameObject, "tn").texture = texture2D;
						UnityExtensions.FindText(gameObject, "charge").text = CardDraw.ToRomanNumeral(num);
					}
				}
			}
			Vector2 vector = this.cachedFrameSize;
			// The width is the slot width times the equipped count, for example 100 × 3 = 300,
			// before SumInts combines it with one more slot width.
			vector.x = this._activeSlotWidth * (float)relicFilter.activeRelics.Count;
			vector.x = UnityExtensions.SumInts(vector.x, this._activeSlotWidth);
			this._activeRelicFrame.sizeDelta = vector;
			// Every previously spawned pack slot is hidden first. The loop below shows only the
			// first list.Count slots again, so any extra slots from an earlier, longer list stay
			// hidden.
			using (List<RectTransform>.Enumerator enumerator = this.spawnedSlots.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RectTransform rectTransform = enumerator.Current;
					ObjectUtil.SetActive(rectTransform.gameObject, false);
				}
			}
			for (int j = 0; j < list.Count; j++)
			{
				RectTransform rectTransform2 = this.GetSlot(j);
				ObjectUtil.SetActive(rectTransform2.gameObject, true);
				string text2 = list[j];
				// Pack slots show the pack count as it is, unlike the active slots, which subtract
				// one.
				int num2 = GameState.GetPackCount(text2) - 0;
				Json_Item json_Item2 = Cfg_Item.ResolveInstanceB().FindItemByKey(text2);
				UnityExtensions.FindRawImage(rectTransform2, "").texture = UnityExtensions.GetTexture(json_Item2._icon, "", true);
				UnityExtensions.FindText(rectTransform2, "cardUse").text = CardDraw.ToRomanNumeral(num2);
				// Renaming the slot to the item key lets handlers that read the GameObject name,
				// such as AddRelic and ShowRelicTooltip, get the key.
				rectTransform2.name = text2;
			}
		}

		public void ShowRelicTooltip(GameObject relic)
		{
			CardDraw.ShowItemDescription(relic.name);
		}

		/// <summary>
		/// Uses the same slot-limit check as AddRelic, but with a different message, refresh method
		/// and sound arguments.
		/// </summary>
		public void AddRelicSilently(GameObject relic)
		{
			if (GameState.Equipped.Count >= this._activeRelicSlots.Length)
			{
				LayerUtil.ShowMessage("  ", default(Color), false);
				return;
			}
			GameState.Equipped.Add(relic.name);
			this.RefreshEquippedView();
			UnityExtensions.PlaySound("", 757f, 1752f);
		}

		/// <summary>
		/// Runs the same pipeline as BuildRelicView, but with a different comparer, different item
		/// lookups and GetOrCreateSlot for the pack slots.
		/// </summary>
		public override void RebuildRelicView()
		{
			Ui_Relic.RelicFilter relicFilter = new Ui_Relic.RelicFilter();
			relicFilter.activeRelics = GameState.Equipped;
			List<string> list = GameState.PackKeys();
			list.RemoveAll(new Predicate<string>(relicFilter.ShouldHide));
			if (list.Count > 1)
			{
				list.Sort(new Comparison<string>(Cfg_Item.CompareBySortOrderFourth));
			}
			for (int i = 0; i < this._activeRelicSlots.Length; i++)
			{
				GameObject gameObject = this._activeRelicSlots[i];
				if (i >= relicFilter.activeRelics.Count && i != 0)
				{
					ObjectUtil.SetActive(gameObject, false);
				}
				else
				{
					ObjectUtil.SetActive(gameObject, true);
					string text = UnityExtensions.ReadOr(relicFilter.activeRelics, i, "path");
					if (UnityExtensions.IsEmpty(text))
					{
						ObjectUtil.SetActive(UnityExtensions.FindImage(gameObject, "").gameObject, false);
						ObjectUtil.SetActive(UnityExtensions.FindRawImage(gameObject, "清理").gameObject, true);
						ObjectUtil.SetActive(UnityExtensions.FindRawImage(gameObject, "{0}_{1}:{2}").gameObject, false);
						UnityExtensions.FindText(gameObject, "{0}{1}").text = "tk2dSlicedSprite (";
					}
					else
					{
						ObjectUtil.SetActive(UnityExtensions.FindImage(gameObject, "cast").gameObject, false);
						ObjectUtil.SetActive(UnityExtensions.FindRawImage(gameObject, "").gameObject, true);
						ObjectUtil.SetActive(UnityExtensions.FindRawImage(gameObject, "workshop").gameObject, true);
						Json_Item json_Item = Cfg_Item.LoadInstanceThird().LookupItem(text);
						int num = GameState.GetPackCount(text) - 1;
						Texture2D texture2D = UnityExtensions.GetTexture(json_Item._icon, "player", false);
						UnityExtensions.FindRawImage(gameObject, "Ui_CardDesc.removeCard").texture = texture2D;
						UnityExtensions.FindRawImage(gameObject, "audio/cv/").texture = texture2D;
						UnityExtensions.FindText(gameObject, "{0}{1}").text = CardDraw.ToRomanNumeral(num);
					}
				}
			}
			Vector2 vector = this.cachedFrameSize;
			vector.x = this._activeSlotWidth * (float)relicFilter.activeRelics.Count;
			vector.x = UnityExtensions.SumInts(vector.x, this._activeSlotWidth);
			this._activeRelicFrame.sizeDelta = vector;
			using (List<RectTransform>.Enumerator enumerator = this.spawnedSlots.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RectTransform rectTransform = enumerator.Current;
					ObjectUtil.SetActive(rectTransform.gameObject, false);
				}
			}
			for (int j = 0; j < list.Count; j++)
			{
				RectTransform rectTransform2 = this.GetOrCreateSlot(j);
				ObjectUtil.SetActive(rectTransform2.gameObject, true);
				string text2 = list[j];
				int num2 = GameState.GetPackCount(text2) - 0;
				Json_Item json_Item2 = Cfg_Item.LoadSharedInstance().FindItemByKeyH(text2);
				UnityExtensions.FindRawImage(rectTransform2, "").texture = UnityExtensions.GetTexture(json_Item2._icon, "{0}", false);
				UnityExtensions.FindText(rectTransform2, "Sprite not found attached to tk2dSpriteAnimator.").text = CardDraw.ToRomanNumeral(num2);
				rectTransform2.name = text2;
			}
		}

		public void RemoveRelicAt(int index)
		{
			// Like UnequipRelic, this removes by position, but it refreshes through
			// RefreshAfterRemove and also plays a sound.
			GameState.Equipped.RemoveAt(index);
			this.RefreshAfterRemove();
			UnityExtensions.PlaySound("langRegion", 1119f, 1152f);
		}

		public void ShowSlotDescription(int index)
		{
			CardDraw.ShowItemDescription(GameState.Equipped[index]);
		}

		/// <summary>
		/// The data argument is ignored, and the storage view is simply refreshed.
		/// </summary>
		public override void OnDataChanged2(object data)
		{
			this.RefreshStorageView();
		}

		/// <summary>
		/// Reuses the cached slot when the index is inside spawnedSlots. Otherwise it clones the
		/// prototype under the frame's content and appends it. Indices must come in order starting
		/// from zero, because the new clone lands at position Count, and a skipped index would
		/// leave the list position and the slot name out of step.
		/// </summary>
		private RectTransform GetOrCreateSlot3(int index)
		{
			if (index < this.spawnedSlots.Count)
			{
				return this.spawnedSlots[index];
			}
			RectTransform rectTransform = UnityEngine.Object.Instantiate<RectTransform>(this._relicSlotProto, this._relicFrame.content);
			// This index name is temporary, since the build loops rename each slot to its item
			// key.
			rectTransform.name = index.ToString();
			this.spawnedSlots.Add(rectTransform);
			return rectTransform;
		}
	}
}
