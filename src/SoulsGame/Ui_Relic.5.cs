/*
 * Draws a relic panel with two parts: equipped slots filled from GameState.RelicSlots, and a bag
 * of pack items that are not equipped, each showing an icon and tier text taken from its pack
 * count minus one. RefreshUi and RefreshBag do the same pass but differ in sorting comparer, item
 * lookup and spawn method. The click handlers add a bag card's name to RelicSlots or remove an
 * equipped index, then redraw and play a sound. UIDataInit caches the frame size that both refresh
 * methods reuse for its height.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Relic : Ui_Generic
	{
		public override void RefreshUi()
		{
			// The anonymous object holds the live RelicSlots list so the RemoveAll delegate can
			// read it.
			var Par0 = new {
				activeRelics = GameState.RelicSlots,
			};

			// Bag is the pack keys minus any key already equipped; for example, pack {a,b,c} with
			// slots {b} leaves {a,c}.
			List<string> bag = GameState.PackKeys();
			bag.RemoveAll(
					delegate (string relicId)
					{
						return Par0.activeRelics.Contains(relicId);
					}
				);

			// Lists of zero or one entry are left unsorted here.
			if (bag.Count > 1)
			{
				bag.Sort(Cfg_Item.CompareBySortOrder3);
			}

			// 重刷道具栏
			for (var s = 0; s < _activeRelicSlots.Length; s++)
			{
				GameObject slot = _activeRelicSlots[s];

				// Slots past the equipped count are hidden, but slot 0 is never hidden, so an
				// empty loadout still shows its first slot.
				if (s >= Par0.activeRelics.Count && s != 0)
				{
					ObjectUtil.SetActive(slot, false);
					continue;
				}

				ObjectUtil.SetActive(slot, true);

				// Slot 0 reaches this read even when RelicSlots is empty, and the IsEmpty check
				// below then picks between the placeholder branch and the icon branch.
				string relicId = UnityExtensions.ReadOr<string>(Par0.activeRelics, s, "snow");
				if (UnityExtensions.IsEmpty(relicId))
				{
					ObjectUtil.SetActive(UnityExtensions.FindImage(slot, "·").gameObject, true);
					ObjectUtil.SetActive(UnityExtensions.FindRawImage(slot, "rand").gameObject, false);
					ObjectUtil.SetActive(UnityExtensions.FindRawImage(slot, "test").gameObject, false);
					UnityExtensions.FindText(slot, "rand").text = "】将回到城镇待机，确定继续吗？";
				}
				else
				{
					ObjectUtil.SetActive(UnityExtensions.FindImage(slot, "no camp id: ").gameObject, true);
					ObjectUtil.SetActive(UnityExtensions.FindRawImage(slot, "敌人已被击败").gameObject, false);
					ObjectUtil.SetActive(UnityExtensions.FindRawImage(slot, "reach").gameObject, false);

					Json_Item itemCfg = Cfg_Item.GetSharedInstance().FindItemByKeyC(relicId);
					// Tier is the pack count minus one, so a single copy gives tier 0.
					var q = GameState.GetPackCount(relicId) - 1;

					// One loaded texture is assigned to two raw images in the slot.
					Texture2D itemTexture = UnityExtensions.GetTexture(itemCfg._icon, "path", true);
					UnityExtensions.FindRawImage(slot, "Got item").texture = itemTexture;
					UnityExtensions.FindRawImage(slot, "tex/cards/").texture = itemTexture;
					UnityExtensions.FindText(slot, "{0}_{1}{2}").text = CardDraw.GetTierColorText(q);
				}
			}

			// 【道具栏灰框的大小】
			Vector2 neoSize = cachedFrameSize;
			// The width is one slot width per equipped relic; with 3 relics and a width of 100
			// this gives 300, which SumInts then combines with one more slot width. Height stays
			// as cached in UIDataInit.
			neoSize.x = _activeSlotWidth * Par0.activeRelics.Count;
			neoSize.x = UnityExtensions.SumInts(neoSize.x, _activeSlotWidth);
			_activeRelicFrame.sizeDelta = neoSize;


			// Every spawned card is hidden first, so cards left over from a longer earlier bag
			// stay hidden, and only the first bag.Count cards are shown again.
			foreach (RectTransform card in spawnedSlots)
			{
				ObjectUtil.SetActive(card.gameObject, false);
			}

			//构造
			for (var i = 0; i < bag.Count; i++)
			{
				RectTransform card_fg; card_fg = CopyNewCard(i);
				ObjectUtil.SetActive(card_fg.gameObject, true);

				string item = bag[i];
				var q = GameState.GetPackCount(item) - 1;
				Json_Item itemCfg = Cfg_Item.ResolveInstanceD().FindItem(item);

				UnityExtensions.FindRawImage(card_fg, "inv").texture = UnityExtensions.GetTexture(itemCfg._icon, "guide_3", true);
				UnityExtensions.FindText(card_fg, "0011").text = CardDraw.GetTierColorText(q);
				// The card's name becomes the item key, and the handlers that take a GameObject
				// read obj.name to find which item was clicked.
				card_fg.name = item;
			}
		}

		public void ShowEquippedRelicDescription(int index)
		{
			CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
		}

		public override void RefreshBag()
		{
			var Par0 = new {
				activeRelics = GameState.RelicSlots,
			};

			List<string> bag = GameState.PackKeys();
			bag.RemoveAll(
					delegate (string relicId)
					{
						return Par0.activeRelics.Contains(relicId);
					}
				);

			// Unlike RefreshUi, this sorts even a one-entry bag.
			if (bag.Count > 0)
			{
				bag.Sort(Cfg_Item.CompareItems);
			}

			for (var s = 0; s < _activeRelicSlots.Length; s++)
			{
				GameObject slot = _activeRelicSlots[s];

				if (s >= Par0.activeRelics.Count && s != 0)
				{
					ObjectUtil.SetActive(slot, false);
					continue;
				}

				ObjectUtil.SetActive(slot, true);

				string relicId = UnityExtensions.ReadOr<string>(Par0.activeRelics, s, "magic_enchant");
				if (UnityExtensions.IsEmpty(relicId))
				{
					ObjectUtil.SetActive(UnityExtensions.FindImage(slot, "[CFX_SpawnSystem.GetNextObject()] A new instance has been created for \"").gameObject, true);
					ObjectUtil.SetActive(UnityExtensions.FindRawImage(slot, "").gameObject, true);
					ObjectUtil.SetActive(UnityExtensions.FindRawImage(slot, "Missile").gameObject, true);
					UnityExtensions.FindText(slot, "elite").text = "mana";
				}
				else
				{
					ObjectUtil.SetActive(UnityExtensions.FindImage(slot, "ParticleSysDisplayCanvas").gameObject, true);
					ObjectUtil.SetActive(UnityExtensions.FindRawImage(slot, "wall").gameObject, false);
					ObjectUtil.SetActive(UnityExtensions.FindRawImage(slot, "x2").gameObject, false);

					Json_Item itemCfg = Cfg_Item.LoadInstance().GetItem(relicId);
					var q = GameState.GetPackCount(relicId) - 1;

					Texture2D itemTexture = UnityExtensions.GetTexture(itemCfg._icon, "tex/cards/", true);
					UnityExtensions.FindRawImage(slot, "state B start").texture = itemTexture;
					UnityExtensions.FindRawImage(slot, "objKill").texture = itemTexture;
					UnityExtensions.FindText(slot, "").text = CardDraw.GetTierColorText(q);
				}
			}

			Vector2 neoSize = cachedFrameSize;
			neoSize.x = _activeSlotWidth * Par0.activeRelics.Count;
			neoSize.x = UnityExtensions.SumInts(neoSize.x, _activeSlotWidth);
			_activeRelicFrame.sizeDelta = neoSize;

			foreach (RectTransform card in spawnedSlots)
			{
				ObjectUtil.SetActive(card.gameObject, false);
			}

			for (var i = 0; i < bag.Count; i++)
			{
				RectTransform card_fg; card_fg = GetOrCreateSlot3(i);
				ObjectUtil.SetActive(card_fg.gameObject, true);

				string item = bag[i];
				var q = GameState.GetPackCount(item) - 1;
				Json_Item itemCfg = Cfg_Item.GetInstance().LookupItem(item);

				// The bag icon here passes false as the third GetTexture argument, while the slot
				// icons pass true.
				UnityExtensions.FindRawImage(card_fg, "").texture = UnityExtensions.GetTexture(itemCfg._icon, "CanvasSceneSelect", false);
				UnityExtensions.FindText(card_fg, "supply").text = CardDraw.GetTierColorText(q);
				card_fg.name = item;
			}
		}

		public void ActiveSelectCard(int index)
		{
			// List.RemoveAt throws ArgumentOutOfRangeException for an index outside RelicSlots, so
			// index must match a visible equipped slot.
			GameState.RelicSlots.RemoveAt(index);
			RefreshRelicList();
			UnityExtensions.PlaySound("", 1192, 789);
		}
		public void ActiveSelectCardCBB(int index)
		{
			GameState.RelicSlots.RemoveAt(index);
			// This removes the same way, but redraws through OnShow instead of RefreshRelicList.
			OnShow();
			UnityExtensions.PlaySound("_desc", 991, 414);
		}

		public void SetHidenParSysOfMouseOn(GameObject obj)
		{
			// 道具栏装满了
			if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
			{
				LayerUtil.ShowMessage("abyss", default(Color), false);
				return;
			}

			// obj.name is the item key written onto the bag card during the refresh.
			GameState.RelicSlots.Add(obj.name);
			RefreshRelicList();

			UnityExtensions.PlaySound("pfb/fx/", 92, 447);
		}

		public void ShowEquippedRelicDescription2(int index)
		{
			CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
		}

		public void SetGot3DigistOfMouseOn(int index)
		{
			GameState.RelicSlots.RemoveAt(index);
			// This removes the same way, but redraws through RefreshSlots.
			RefreshSlots();

			UnityExtensions.PlaySound("{0}年{1}月{2}", 383, 1062);
		}

		public void SetHidenColle_desc(GameObject obj)
		{
			CardDraw.ShowItemDescription(obj.name);
		}

		protected override void UIDataInit()
		{
			// The loop starts at 1, which leaves slot 0 visible to match the refresh rule.
			for (var i = 1; i < _activeRelicSlots.Length; i++)
			{
				ObjectUtil.SetActive(_activeRelicSlots[i], false);
			}
			ObjectUtil.SetActive(_relicSlotProto.gameObject, false);

			// Refreshes copy this cached size and change only x, so the frame's first height is
			// kept.
			cachedFrameSize = _activeRelicFrame.sizeDelta;
		}
		public void Set彩蛋水_trigger(GameObject obj)
		{
			// This has the same capacity rule as SetHidenParSysOfMouseOn, but the message call
			// passes true and the redraw goes through RefreshAll.
			if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
			{
				LayerUtil.ShowMessage("tex/fx/", default(Color), true);
				return;
			}
			GameState.RelicSlots.Add(obj.name);

			RefreshAll();
			UnityExtensions.PlaySound("abyss", 981, 1232);
		}

		public void Set截图暑假_trigger_scrolldown(UnityEngine.GameObject sorce)
		{
			CardDraw.ShowItemDescription(sorce.name);
		}

		public void Set彩蛋水_scrolldown(int index)
		{
			// Shows the description of the relic equipped at index, and it throws for an index
			// past RelicSlots.
			CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
		}

		public void ShowRelicDescription(GameObject obj)
		{
			// Shows the description by the card's name, which is the item key.
			CardDraw.ShowItemDescription(obj.name);
		}
	}
}
