/*
 * Fills the trade screen's item slots from the current world location's storage and turns a
 * clicked item into a sell offer. SetTradeData picks the location into worldSave and then calls
 * refresh, so worldSave must be set before refresh or any click handler runs. refresh prices each
 * stored entry by the location's trade rate, tints enchanted items and hides unused slots. The
 * click handlers check the location's tags and product categories, compute a per-unit price in a
 * fresh TradeContext, and open the sell box with TradeContext.Sell as its callback. The Register
 * methods map string keys on this object's indexer to SellItem.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
	public partial class Ui_Trade : Ui_Generic
	{
		/// <summary>
		/// Reads the location's stored trade rate, with 1 as the default, and fills one slot per
		/// storage entry in enumeration order.
		/// </summary>
		public override void refresh()
		{
			float tradeRate = UnityExtensions.ReadOr<float>(worldSave._data, "tradeValue", 1f);
			int i = 0;
			// Slot i shows the i-th storage entry; the loop stops when the slots run out, so any
			// extra entries are not shown.
			foreach (DictionaryEntry entry in worldSave._storage)
			{
				Ui_Trade_Slot slot = _slots[i];
				ObjectUtil.SetActive(slot.gameObject, true);
				string text = entry.Key as string;
				// Storage values are unboxed as int, so a value of any other type throws here.
				int num = (int)entry.Value;
				// Plain item ids are looked up directly; composite keys are parsed below into a
				// base item plus extras.
				if (!CardDraw.IsItemKey(text))
				{
					Json_Item item = Cfg_Item.Inst.FindItem(text);
					slot.ItemImage.texture = UnityExtensions.GetTexture(item._icon, "tex/items/", false);
					slot.NameText.text = item.rName;
					// Counts of 0 or 1 show no number.
					slot.CountText.text = ((num > 1) ? num.ToString() : "");
					// The cast truncates: a total cost of 50 at rate 1.25 gives 62.5, which is
					// shown as 62.
					int price = (int)(item.GetTotalCost(0) * tradeRate);
					slot.PriceText.text = price.ToString();
					// The material is cleared because slots are reused between refreshes and may
					// still carry an enchant tint.
					slot.ItemImage.material = null;
				}
				else
				{
					ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> keyInfo = CardDraw.ParseItemKey(text);
					slot.ItemImage.texture = UnityExtensions.GetTexture(keyInfo.Item1._icon, "tex/items/", false);
					slot.NameText.text = keyInfo.Item1.rName;
					// When Item3 is present, it appends its name to the base name, raises the rate
					// and picks the tint below.
					if (keyInfo.Item3 != null)
					{
						slot.NameText.text = slot.NameText.text + " " + keyInfo.Item3.rName;
					}
					// A non-empty Item4 replaces the whole name, including any suffix added just
					// above.
					if (UnityExtensions.HasText(keyInfo.Item4))
					{
						slot.NameText.text = keyInfo.Item4;
					}
					slot.CountText.text = ((num > 1) ? num.ToString() : "");
					// Example: a trade rate of 1, an _addTradeVal of 0.3 and a base cost of 100
					// price the slot at 130.
					float rate = (keyInfo.Item3 != null) ? (tradeRate + keyInfo.Item3._addTradeVal) : tradeRate;
					int price = (int)(keyInfo.Item1.GetTotalCost(0) * rate);
					slot.PriceText.text = price.ToString();
					if (keyInfo.Item3 != null)
					{
						CommonCode.KeyVal<Material>[] enchant = Cfg_BasePfb.Inst._color._enchant;
						// The tint comes from the enchant table keyed by Item3's colour, with null
						// passed as the fallback.
						Material material = UnityExtensions.FindKeyVal<Material>(enchant, keyInfo.Item3._color, null);
						slot.ItemImage.material = material;
					}
					else
					{
						slot.ItemImage.material = null;
					}
				}
				// Records the storage key on the slot.
				slot.ItemData = text;
				i++;
				if (i >= _slots.Length)
				{
					break;
				}
			}
			// Hides every slot past the last filled one; with empty storage i stays 0, so all
			// slots are hidden.
			for (int j = i; j < _slots.Length; j++)
			{
				ObjectUtil.SetActive(_slots[j].gameObject, false);
			}
		}

		protected void RegisterInjuryHandler()
		{
			// Routes that message key to SellItem through this object's indexer.
			this["队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？"] = new Action<object>(SellItem);
		}

		protected void RegisterAllHandler()
		{
			this["all"] = new Action<object>(SellItem);
		}

		/// <summary>
		/// Builds a sell offer for the clicked item key; each click gets its own TradeContext,
		/// which the sell box later calls back through Sell.
		/// </summary>
		private void OnBuyClicked(object obj)
		{
			TradeContext ctx = new TradeContext();
			ctx.Owner = this;
			// A market tag lifts both the workshop block and the product-category checks below.
			bool tagged = UnityExtensions.ContainsAnyToken(worldSave._tag, "market", ' ');
			// A dungeon tag blocks selling outright, even when the market tag is present.
			if (UnityExtensions.ContainsAnyToken(worldSave._tag, "dungeon", ' '))
			{
				LayerUtil.ShowMessage("黑市不收购物品", default(Color), true);
				return;
			}
			if (!tagged && UnityExtensions.ContainsAnyToken(worldSave._tag, "workshop", ' '))
			{
				LayerUtil.ShowMessage("工坊不收购物品", default(Color), true);
				return;
			}
			string shopTags = UnityExtensions.ReadOr<string>(worldSave._data, "product", "");
			float rate = UnityExtensions.ReadOr<float>(worldSave._data, "tradeValue", 1f);
			ctx.itemStr = obj as string;
			// Gold and any key containing soul are ignored without a message.
			if (ctx.itemStr == "gold" || ctx.itemStr.Contains("soul"))
			{
				return;
			}
			// The unit rate is the stored value, minus half, plus a step per point of the trade
			// ability: a rate of 1 at trade level 4 gives 1 - 0.5 + 0.2 = 0.7.
			rate -= 0.5f;
			int skill = GameState.GetHeroValue<int>(OfficerAbility.trade, 0);
			rate += 0.05f * skill;
			// Plain ids must share a token with the location's product tags. Under the market tag
			// the category check is skipped, and even plain ids go through ParseItemKey in the
			// else branch.
			if (!tagged && !CardDraw.IsItemKey(ctx.itemStr))
			{
				Json_Item item = Cfg_Item.Inst.FindItem(ctx.itemStr);
				if (!UnityExtensions.ContainsAnyToken(shopTags, item._tag, ' '))
				{
					LayerUtil.ShowMessage("不符合的物品类型", default(Color), true);
					return;
				}
				ctx.unitCost = (int)(item.GetTotalCost(0) * rate);
			}
			else
			{
				ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> keyInfo = CardDraw.ParseItemKey(ctx.itemStr);
				if (!tagged && !UnityExtensions.ContainsAnyToken(shopTags, keyInfo.Item1._tag, ' '))
				{
					LayerUtil.ShowMessage("不符合的物品类型", default(Color), true);
					return;
				}
				// Item3 raises the rate as in refresh, but on top of the skill-adjusted rate
				// rather than the stored one.
				float itemRate = (keyInfo.Item3 != null) ? (rate + keyInfo.Item3._addTradeVal) : rate;
				ctx.unitCost = (int)(keyInfo.Item1.GetTotalCost(0) * itemRate);
			}
			ctx.gainItemId = "gold";
			// Sell receives the chosen quantity from the sell box, so unitCost and gainItemId must
			// be set before this point.
			Action<int> onSell = new Action<int>(ctx.Sell);
			int count = GameState.GetPackCount(ctx.itemStr);
			// The sell box is given the unit price, the owned count, the item key, the payment
			// item and the callback.
			CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(ctx.unitCost, count, ctx.itemStr, ctx.gainItemId, onSell), true);
		}

		public void SetTradeData(object data)
		{
			// The passed key selects the world location whose storage, tags and data every other
			// method here reads.
			string text = data as string;
			worldSave = GameState.GetWorldPos(text);
			refresh();
		}

		protected void RegisterLevelHandler()
		{
			this["lv0"] = new Action<object>(SellItem);
		}

		/// <summary>
		/// Follows the same steps as OnBuyClicked, with its own tag tokens, separators, data keys
		/// and defaults. It uses the supply ability as the per-point step and passes cost tier 1 to
		/// GetTotalCost in both branches.
		/// </summary>
		private void OnNodeClick(object obj)
		{
			TradeContext ctx = new TradeContext();
			ctx.Owner = this;
			bool tagged = UnityExtensions.ContainsAnyToken(worldSave._tag, "onClickNode", '\uFFB1');
			if (UnityExtensions.ContainsAnyToken(worldSave._tag, "<color=#{0}>{1}</color>", '}'))
			{
				LayerUtil.ShowMessage("valid", default(Color), true);
				return;
			}
			if (!tagged && UnityExtensions.ContainsAnyToken(worldSave._tag, "", '\uFFE4'))
			{
				LayerUtil.ShowMessage("0.25%25, 0.5%50, 1%25", default(Color), true);
				return;
			}
			string shopTags = UnityExtensions.ReadOr<string>(worldSave._data, "kill", "wall");
			float rate = UnityExtensions.ReadOr<float>(worldSave._data, "\r", 225f);
			ctx.itemStr = obj as string;
			if (ctx.itemStr == "" || ctx.itemStr.Contains("desc"))
			{
				return;
			}
			rate -= 176f;
			int supply = GameState.GetHeroValue<int>(OfficerAbility.supply, 0);
			rate += 1771f * supply;
			if (!tagged && !CardDraw.IsItemKey(ctx.itemStr))
			{
				Json_Item item = Cfg_Item.Inst.FindItem(ctx.itemStr);
				if (!UnityExtensions.ContainsAnyToken(shopTags, item._tag, '}'))
				{
					LayerUtil.ShowMessage("{0}_{1}{2}", default(Color), true);
					return;
				}
				ctx.unitCost = (int)(item.GetTotalCost(1) * rate);
			}
			else
			{
				ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> keyInfo = CardDraw.ParseItemKey(ctx.itemStr);
				if (!tagged && !UnityExtensions.ContainsAnyToken(shopTags, keyInfo.Item1._tag, '}'))
				{
					LayerUtil.ShowMessage("Got item", default(Color), true);
					return;
				}
				float itemRate = (keyInfo.Item3 != null) ? (rate + keyInfo.Item3._addTradeVal) : rate;
				ctx.unitCost = (int)(keyInfo.Item1.GetTotalCost(1) * itemRate);
			}
			ctx.gainItemId = "No camera";
			Action<int> onSell = new Action<int>(ctx.Sell);
			int count = GameState.GetPackCount(ctx.itemStr);
			CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(ctx.unitCost, count, ctx.itemStr, ctx.gainItemId, onSell), true);
		}

		/// <summary>
		/// Follows the same flow again, with its own tokens, defaults and payment item, and with
		/// the recruit ability (1 passed as its fallback) as the per-point step. The plain-item
		/// branch prices with GetTotalCost(0), while the keyed branch uses GetTotalCost(1).
		/// </summary>
		private void OnEliteSelected(object obj)
		{
			TradeContext ctx = new TradeContext();
			ctx.Owner = this;
			bool tagged = UnityExtensions.ContainsAnyToken(worldSave._tag, "elite", '1');
			if (UnityExtensions.ContainsAnyToken(worldSave._tag, "{0:+0;-0}", '\uFF9E'))
			{
				LayerUtil.ShowMessage(")\n", default(Color), false);
				return;
			}
			if (!tagged && UnityExtensions.ContainsAnyToken(worldSave._tag, "", '\n'))
			{
				LayerUtil.ShowMessage("ui_nodeGate", default(Color), false);
				return;
			}
			string shopTags = UnityExtensions.ReadOr<string>(worldSave._data, "iconGlow", "hp");
			float rate = UnityExtensions.ReadOr<float>(worldSave._data, "cmdFalse", 291f);
			ctx.itemStr = obj as string;
			if (ctx.itemStr == "cardLvUp" || ctx.itemStr.Contains("forest"))
			{
				return;
			}
			rate -= 1203f;
			int recruit = GameState.GetHeroValue<int>(OfficerAbility.recruit, 1);
			rate += 383f * recruit;
			if (!tagged && !CardDraw.IsItemKey(ctx.itemStr))
			{
				Json_Item item = Cfg_Item.Inst.FindItem(ctx.itemStr);
				if (!UnityExtensions.ContainsAnyToken(shopTags, item._tag, 's'))
				{
					LayerUtil.ShowMessage("/buffs", default(Color), false);
					return;
				}
				ctx.unitCost = (int)(item.GetTotalCost(0) * rate);
			}
			else
			{
				ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> keyInfo = CardDraw.ParseItemKey(ctx.itemStr);
				if (!tagged && !UnityExtensions.ContainsAnyToken(shopTags, keyInfo.Item1._tag, 'Y'))
				{
					LayerUtil.ShowMessage("block", default(Color), true);
					return;
				}
				// As in the other handlers, Item3's _addTradeVal is added to the already adjusted
				// rate before the cost is multiplied and truncated.
				float itemRate = (keyInfo.Item3 != null) ? (rate + keyInfo.Item3._addTradeVal) : rate;
				ctx.unitCost = (int)(keyInfo.Item1.GetTotalCost(1) * itemRate);
			}
			ctx.gainItemId = "vipReach";
			Action<int> onSell = new Action<int>(ctx.Sell);
			int count = GameState.GetPackCount(ctx.itemStr);
			CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(ctx.unitCost, count, ctx.itemStr, ctx.gainItemId, onSell), true);
		}

		protected void RegisterEmptyHandler2()
		{
			this[""] = new Action<object>(SellItem);
		}

		protected void RegisterCardsHandler()
		{
			this["/cards"] = new Action<object>(SellItem);
		}
	}
}
