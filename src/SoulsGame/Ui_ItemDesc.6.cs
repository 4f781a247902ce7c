/*
 * Drives an item or card description panel. ApplyData accepts either a (Save_Card, string) tuple
 * or a bare string key, stores currentCard and currentKey, then fills the title, icon,
 * description, stats and level-up button. Card keys and plain item keys take separate branches via
 * CardDraw.IsCardKey. The cost-preview methods share one shape: probe a cost list, fall back to
 * another handler if it is empty, otherwise fetch the level-specific list and pass it to
 * CardDraw.ShowMaterialBox with a context callback. The pack-changing methods update GameState
 * first, then refresh or rearrange the panel and fire a LayerUtil trigger.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
	public partial class Ui_ItemDesc : Ui_Generic
	{
		private void InitializeCanvas()
		{
			// The pack change comes before RefreshView, so the redraw reflects it.
			GameState.AddPack(this.currentKey, 1);
			this.RefreshView();
			LayerUtil.Trigger("Canvas");
		}

		private void CreateSlotButtons()
		{
			// Runs for i = 1 to 6, giving six delayed calls from 1764 up to 6 × 1764 = 10584.
			for (int i = 1; i < 7; i++)
			{
				UnityExtensions.DelaySeconds((float)i * 1764f, new Action(this.OnSlotButtonTick));
			}
		}

		protected override void ShowMask()
		{
			ObjectUtil.SetActive(this._mask, true);
		}

		private void RemoveItem()
		{
			GameState.AddPack(this.currentKey, 0);
			this.ScheduleCostActions();
			LayerUtil.Trigger("del");
		}

		public void ToggleDetail()
		{
			if (CardDraw.IsCardKey(this.currentKey))
			{
				this.ShowLevelCost();
				return;
			}
			this.ShowItemCost();
		}

		private void CreateCostButtons()
		{
			// Starts at i = 0, so the first tick fires with zero delay and the sixth at 5 × 1779 =
			// 8895.
			for (int i = 0; i < 6; i++)
			{
				UnityExtensions.DelaySeconds((float)i * 1779f, new Action(this.OnCostButtonTick));
			}
		}

		private void TradeItem()
		{
			// The old key is kept because the non-card branch must take a pack entry away from it
			// after currentKey is overwritten.
			string oldKey = this.currentKey;
			ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> valueTuple = CardDraw.ParseCardKey(this.currentKey);
			// Item2 is the level part of the key, and the tuple is a local struct copy.
			// Incrementing it and rebuilding turns a level-2 key into a level-3 key.
			valueTuple.Item2++;
			this.currentKey = CardDraw.BuildCardKey(valueTuple);
			// A saved card takes the new key directly. Without one, the count moves in GameState
			// instead: −1 on the old key and +1 on the new key.
			if (this.currentCard != null)
			{
				this.currentCard.SetKey(this.currentKey, true);
			}
			else
			{
				GameState.AddPack(oldKey, -1);
				GameState.AddPack(this.currentKey, 1);
			}
			this.RegisterSlotButtons();
			LayerUtil.Trigger("trade");
		}

		private void ShowTradeCost()
		{
			Ui_ItemDesc.CostContext costContext = new Ui_ItemDesc.CostContext();
			costContext.Owner = this;
			Json_Item item = Cfg_Item.LoadSharedInstance().FindItemByKeyI(this.currentKey);
			costContext.costList = item.GetCostAt(0);
			// GetCostAt(0) only probes whether any cost exists; when it does, the list is replaced
			// with the trade cost for the current pack count.
			if (costContext.costList == null || costContext.costList.Length < 1)
			{
				this.ShowDefectEffect();
				return;
			}
			int level = GameState.GetPackCount(this.currentKey);
			costContext.costList = item.GetTradeCostAt(level);
			costContext.cost_x = 1799f;
			// The context carries Owner, so its callback can reach this panel once the material
			// box is ready.
			CardDraw.ShowMaterialBox(costContext.costList, costContext.cost_x, new Action(costContext.OnPreviewReady));
		}

		public override void ApplyData(object data)
		{
			UnityExtensions.PlaySound("icon", 1840f, 1744f);
			bool flag = true;
			// If data is not the tuple, ConvertTo yields the default, Item2 is null, and the code
			// falls back to treating data as a plain string key. flag then becomes false.
			ValueTuple<Save_Card, string> valueTuple = UnityExtensions.ConvertTo<ValueTuple<Save_Card, string>>(data, default(ValueTuple<Save_Card, string>));
			Save_Card card = valueTuple.Item1;
			string key = valueTuple.Item2;
			this.currentCard = card;
			this.currentKey = key;
			if (this.currentKey == null)
			{
				this.currentKey = (data as string);
				flag = false;
			}
			// While any of these layers, guidance or an overlay is active, the panel is moved to a
			// fixed position and masked.
			if (LayerUtil.Find("bt") != null || LayerUtil.Find("CFX_Ripple") != null || GameFlow.IsGuiding || Main.IsOverlayActive())
			{
				this._root.anchoredPosition3D = new Vector3(1533f, 541f);
				ObjectUtil.SetActive(this._mask, true);
			}
			// Card keys resolve their item through the item part of the key; plain keys are looked
			// up by id.
			Json_Item item = CardDraw.IsCardKey(this.currentKey) ? Cfg_Item.ReadInstance().FindItemByKeyI(CardDraw.GetItemKey(this.currentKey)) : Cfg_Item.GetInstance().GetItemById(this.currentKey);
			this._title.text = item.DisplayName();
			this._icon.texture = (Texture)UnityExtensions.GetTexture(item._icon, "tex/items/", false);
			// Only the first 'J'-separated segment of _tag is localized.
			string tagText = UnityExtensions.Localize(UnityExtensions.SplitFirst(item._tag, 'J'));
			if (UnityExtensions.HasText(tagText))
			{
				tagText = UnityExtensions.LookupText("<size={0}><color=#{1}>{2}</color></size>" + tagText + "clear", this._desc.fontSize + 4);
				if (!item.HasTagMark())
				{
					this._desc.text = tagText + "\n\n" + item.Description();
				}
				else
				{
					// Tag-marked items show the description for their current pack count rather
					// than the generic one.
					int level = GameState.GetPackCount(this.currentKey);
					string levelText = item.DescriptionAt(level);
					this._desc.text = tagText + "tn" + levelText;
				}
			}
			else
			{
				this._desc.text = item.DescriptionText2();
			}
			// The card branch sets stats, the button and the icon material, then returns, so the
			// code after it runs only for plain items.
			if (CardDraw.IsCardKey(this.currentKey))
			{
				ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> cardInfo = CardDraw.ParseCardKey(this.currentKey);
				if (cardInfo.Item3 != null)
				{
					// A true name is appended to the title, but a non-empty Item4 then replaces
					// the whole title, appended part included.
					this._title.text = this._title.text + "攻击" + cardInfo.Item3.DisplayName();
				}
				if (UnityExtensions.HasText(cardInfo.Item4))
				{
					this._title.text = cardInfo.Item4;
				}
				Json_XObjMod[] mods = (cardInfo.Item3 != null) ? cardInfo.Item3.GetMods(cardInfo.Item2, true) : null;
				Json_XObjMod[] extraMods = (cardInfo.Item5 != null) ? cardInfo.Item5.GetExtraMods(cardInfo.Item2, true) : null;
				this._stats.text = cardInfo.Item1.BuildStatsText(cardInfo.Item2, mods, extraMods, false, ",", null);
				// The button is hidden only when the data came from a saved card and its level has
				// reached the max skill level.
				ObjectUtil.SetActive(this._btnLvUp, !flag || cardInfo.Item2 < cardInfo.Item1.GetMaxSkillLevel());
				if (cardInfo.Item3 != null)
				{
					CommonCode.KeyVal<Material>[] enchantColors = Cfg_BasePfb.GetInstance()._color._enchant;
					Material material = UnityExtensions.FindKeyVal<Material>(enchantColors, cardInfo.Item3._color, null);
					this._icon.material = material;
					// This return keeps the material from being cleared on the next line.
					return;
				}
				this._icon.material = null;
				return;
			}
			this._stats.text = "CanvasTips";
			if (!item.CanLevelUp())
			{
				ObjectUtil.SetActive(this._btnLvUp, false);
			}
			else
			{
				// The pack count is taken as one above the level. For example, a count of 3 means
				// level 2, and the button stays visible while 2 < max level.
				int currentLevel = GameState.GetPackCount(this.currentKey) - 1;
				ObjectUtil.SetActive(this._btnLvUp, currentLevel < item.GetMaxLevel());
			}
			this._icon.material = null;
		}

		private void ShowUpgradeCost()
		{
			Ui_ItemDesc.LevelCostContext levelCostContext = new Ui_ItemDesc.LevelCostContext();
			levelCostContext.Owner = this;
			ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> cardInfo = CardDraw.ParseCardKey(this.currentKey);
			levelCostContext.costList = cardInfo.Item1.GetCostAt(0);
			if (levelCostContext.costList == null || levelCostContext.costList.Length < 1)
			{
				this.OnNoUpgradeCost();
				return;
			}
			// This is a ceiling division of mods per cost tier. With 10 mods and 4 costs, 10 / 4 =
			// 2 with remainder 2, so step becomes 3.
			int step = cardInfo.Item1._objMod.Length / cardInfo.Item1._cost.Length;
			if (cardInfo.Item1._objMod.Length % cardInfo.Item1._cost.Length != 0)
			{
				step++;
			}
			// The card level is mapped to a cost tier. With step 3, level 7 gives tier 2.
			int matLv = cardInfo.Item2 / step;
			levelCostContext.costList = cardInfo.Item1.GetUpgradeCost(matLv);
			levelCostContext.cost_x = 867f;
			CardDraw.ShowMaterialBox(levelCostContext.costList, levelCostContext.cost_x, new Action(levelCostContext.OnCostPreviewReady));
		}

		private void ShowRefineCost()
		{
			Ui_ItemDesc.CostContext costContext = new Ui_ItemDesc.CostContext();
			costContext.Owner = this;
			Json_Item item = Cfg_Item.Current().FindItem(this.currentKey);
			// Unlike the trade path, the probe here uses index 1.
			costContext.costList = item.GetRefineCost(1);
			if (costContext.costList == null || costContext.costList.Length < 1)
			{
				this.ResetAndLog();
				return;
			}
			int level = GameState.GetPackCount(this.currentKey);
			costContext.costList = item.GetRefineCost(level);
			costContext.cost_x = 479f;
			CardDraw.ShowMaterialBox(costContext.costList, costContext.cost_x, new Action(costContext.OnPreviewReady));
		}

		private void ResetItem()
		{
			GameState.AddPack(this.currentKey, 0);
			this.ArrangeRadialButtons();
			LayerUtil.Trigger("ⅩⅥ");
		}

		private void ShowLevelCost2()
		{
			Ui_ItemDesc.LevelCostContext levelCostContext = new Ui_ItemDesc.LevelCostContext();
			levelCostContext.Owner = this;
			ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> cardInfo = CardDraw.ParseCardKey(this.currentKey);
			levelCostContext.costList = cardInfo.Item1.GetCostEntries(0);
			if (levelCostContext.costList == null || levelCostContext.costList.Length < 1)
			{
				this.ConfirmLevelUp();
				return;
			}
			// This is the same tier calculation as in ShowUpgradeCost, but the cost comes from
			// GetCostLevel and an empty probe leads to ConfirmLevelUp.
			int step = cardInfo.Item1._objMod.Length / cardInfo.Item1._cost.Length;
			if (cardInfo.Item1._objMod.Length % cardInfo.Item1._cost.Length != 0)
			{
				step++;
			}
			int matLv = cardInfo.Item2 / step;
			levelCostContext.costList = cardInfo.Item1.GetCostLevel(matLv);
			levelCostContext.cost_x = 894f;
			CardDraw.ShowMaterialBox(levelCostContext.costList, levelCostContext.cost_x, new Action(levelCostContext.OnCostPreviewReady));
		}

		public void TryLevelUp()
		{
			// Card keys level up through LevelUpCard; all other keys go to RefreshBaseCost.
			if (CardDraw.IsCardKey(this.currentKey))
			{
				this.LevelUpCard();
				return;
			}
			this.RefreshBaseCost();
		}

		private void CreateLevelSlots()
		{
			for (int i = 0; i < 6; i++)
			{
				// Schedules six effect calls at delays from 0 to 5 × 1075 = 5375.
				UnityExtensions.DelaySeconds((float)i * 1075f, new Action(this.PlayLevelUpFx));
			}
		}

		protected override void ShowBackdrop()
		{
			ObjectUtil.SetActive(this._mask, true);
		}

		private void ShowEnhanceCost()
		{
			Ui_ItemDesc.CostContext costContext = new Ui_ItemDesc.CostContext();
			costContext.Owner = this;
			Json_Item item = Cfg_Item.Shared().FindItemByRef(this.currentKey);
			// The cost is probed at index 1; only a non-empty result leads on to the level-based
			// enhance cost.
			costContext.costList = item.ParsedCost(1);
			if (costContext.costList == null || costContext.costList.Length < 1)
			{
				this.OnNoEnhanceCost();
				return;
			}
			int level = GameState.GetPackCount(this.currentKey);
			costContext.costList = item.GetEnhanceCost(level);
			costContext.cost_x = 1913f;
			CardDraw.ShowMaterialBox(costContext.costList, costContext.cost_x, new Action(costContext.OnPreviewReady));
		}
	}
}
