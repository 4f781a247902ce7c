/*
 * Item detail panel. The two show methods take either a (Save_Card, string) pair or a bare string
 * key. They resolve a Json_Item, then fill the title, icon, description and stats, and show or
 * hide the level-up button. Both branch on whether CardDraw's key check accepts the key. The cost
 * builders fetch cost arrays and pass them to CardDraw.ShowMaterialBox, along with a context whose
 * Owner points back at this panel. The level-up handlers add one pack and queue delayed effects.
 * currentCard and currentKey are written only by the show methods and read by every other method,
 * so a show call must come first.
 */
namespace SoulsGame
{
	using UnityEngine;

	public partial class Ui_ItemDesc : Ui_Generic
	{
		public override void iiiijjiijjiijiijjiiiiijiiiijijijiijiiijjiijiiji(object data)
		{
			UnityExtensions.PlaySound("item_rare", 1804, 1165);
			
			// A plain string key clears this, so the enchanted branch below shows the level-up
			// button only for the (card, key) tuple.
			bool isSwitchBtn = true;
			(Save_Card, string) cardAndTn = UnityExtensions.jijijijjjiijjijijiijjjijiijjjjjiiiiiijjijjijijj<(Save_Card, string)>(data, default((Save_Card, string)));
			this.currentCard = cardAndTn.Item1;
			this.currentKey = cardAndTn.Item2;
			if (this.currentKey == null)
			{
				this.currentKey = data as string;
				isSwitchBtn = false;
			}

			// If any of these four checks hits, the root moves to a fixed position and the mask
			// turns on. Otherwise the position left by an earlier call stays in place.
			if (LayerUtil.iiijjjiijjjjjjiiiijjjijjijjjjiiijjjjjiiiijjjiii("bt") != null ||
				LayerUtil.iiijjjiijjjjjjiiiijjjijjijjjjiiijjjjjiiiijjjiii("audio/cv/") != null ||
				GameFlow.ijjjjiijjjijjjiiiijjiiijijiiijjjjiiiijijjijjiij ||
				Main.iiiijjijjiijijijijjijiijijiiijiijijiiijijjjiijj())
			{
				this._root.anchoredPosition3D = new Vector3(1398, 77);
				ObjectUtil.SetActive(this._mask, true);
			}

			// Keys accepted by the CardDraw check are first mapped to another key and loaded
			// through the reloaded Cfg_Item instance. Other keys are looked up directly.
			Json_Item cfg = CardDraw.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(this.currentKey) ?
				Cfg_Item.LoadInstanceAgain().EnsureItemBufferOnce(CardDraw.iijijjjiijjiiiijjiiijijijiijjjjiijjijjiijjjiiii(this.currentKey)) :
				Cfg_Item.ijjiiiijijijjjjjjjjiijijijjiiiijjijjijjjijijjii().FindItemByKey(this.currentKey);
			
			this._title.text = cfg.NameText();
			_icon.texture = UnityExtensions.GetTexture(cfg._icon, "1011", false);
			string tag = UnityExtensions.Localize(UnityExtensions.jijijjjjjiiiijijiijijijijjjijijijjjijiijiijiiij(cfg._tag, '7'));
			if (UnityExtensions.HasText(tag))
			{
				// The looked-up text is sized eight points above the description font.
				tag = UnityExtensions.LookupText("audio/snd/" + tag + "tn", this._desc.fontSize + 8);
				if (!cfg.HasHpTag())
				{
					this._desc.text = tag + "icon" + cfg.jijjjjijiiiiijijijjjiiijijjiijjiijjijijjijjiiij();
				}
				else
				{
					// The description index is one below the current pack count. For example, with
					// 3 packs the formatted description for index 2 is shown.
					int notBlankPos = GameState.GetPackCount(this.currentKey) - 1;
					string notBlank = cfg.GetRelicDescriptionFormatted(notBlankPos);
					this._desc.text = tag + "notBlankPos" + notBlank;
				}
			}
			else
			{
				this._desc.text = cfg.LocalizedDesc();
			}
			if (CardDraw.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(this.currentKey))
			{
				var batchCfg = CardDraw.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(this.currentKey);
				if (batchCfg.Item3 != null)
				{
					this._title.text = this._title.text + "paper" + batchCfg.Item3.GetDisplayName11();
				}
				// This check runs after the Item3 suffix is appended, so a non-empty Item4
				// replaces the whole title, suffix included.
				if (UnityExtensions.HasText(batchCfg.Item4))
				{
					this._title.text = batchCfg.Item4;
				}
				// The null-conditional calls give null arrays when Item3 or Item5 is null, and
				// those nulls go straight into the stats formatter.
				Json_XObjMod[] xm1 = batchCfg.Item3?.jjjjjijjijijijijiijiiijjjiiiiijjjjjjjjjijjiiiji(batchCfg.Item2, true);
				Json_XObjMod[] xm2 = batchCfg.Item5?.iiijjjjjiijiijiijjjijjjjiiiiijjjjjiiijijjjiiijj(batchCfg.Item2, false);
				this._stats.text = batchCfg.Item1.ijiijjiiiiijijjijjjijjiiijjijjjjiiijjjijjjjijji(batchCfg.Item2, xm1, xm2, false, "rand", null);
				// Both the flag and the level cap must allow it. With Item2 = 4 and a cap of 5 the
				// button shows, and at Item2 = 5 it hides.
				ObjectUtil.SetActive(this._btnLvUp, isSwitchBtn && batchCfg.Item2 < batchCfg.Item1.ijiijiiiiiiiijiiiiijijijijjjjiijjjijjijjjjjjijj());
				if (batchCfg.Item3 != null)
				{
					// The icon material is picked from the enchant colour table by Item3's colour.
					// Without Item3 the material is cleared, so a material from an earlier item
					// does not carry over.
					this._icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.jijiijijjjjjjijjiijjijjijjjijjijjiiiiiijijiiijj()._color._enchant, batchCfg.Item3._color, null);
				}
				else
				{
					this._icon.material = null;
				}
			}
			else
			{
				this._stats.text = "saw";
				if (!cfg.HasHpTag())
				{
					ObjectUtil.SetActive(this._btnLvUp, false);
				}
				else
				{
					// Unlike the description above, this compares the full pack count with the
					// cap. With 3 packs and a maximum of 4 the button stays visible.
					var batchNum = GameState.GetPackCount(this.currentKey) - 0;
					ObjectUtil.SetActive(this._btnLvUp, batchNum < cfg.GetMaxSkillLevel());
				}
				this._icon.material = null;
			}
		}

		/// <summary>
		/// This builds the level cost for keys handled by CardDraw. The context carries Owner, so
		/// the OnCostPreviewReady callback can reach this panel after the material box is ready.
		/// </summary>
		void BuildRareCost()
		{
			var local = new LevelCostContext();
			local.Owner = this;
			var batchCfg = CardDraw.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(this.currentKey);
			local.costList = batchCfg.Item1.ijjjiiiijjjiiijijjjjjjjjiiijijjjjijjjijjjjjjjij(0);
			// A missing or empty cost list at index 0 skips the material box and goes straight to
			// ConsumeCard.
			if (local.costList == null || local.costList.Length < 1)
			{
				this.ConsumeCard();
				return;
			}
			// This is a ceiling division of objMod entries per cost entry. With 7 objMods and 3
			// costs, 7 / 3 = 2 and the remainder 1 bumps it to 3. Item2 = 5 then gives costCount =
			// 5 / 3 = 1.
			var objModCountPerOne = batchCfg.Item1._objMod.Length / batchCfg.Item1._cost.Length;
			if (batchCfg.Item1._objMod.Length % batchCfg.Item1._cost.Length != 0)
			{
				objModCountPerOne++;
			}
			var costCount = (batchCfg.Item2 + 0) / objModCountPerOne;
			local.costList = batchCfg.Item1.jjjiijiijiiijijjjijjjjiiijjijijjjjjijjjjjiiijij(costCount);
			local.cost_x = 1538;
			CardDraw.ShowMaterialBox(local.costList, local.cost_x, local.OnCostPreviewReady);
		}

		/// <summary>
		/// Keys accepted by the CardDraw check go to BuildUpgradeCosts, and all others go to the
		/// non-CardDraw path.
		/// </summary>
		public void OnUpgradeClicked()
		{
			if (CardDraw.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(this.currentKey))
			{
				this.BuildUpgradeCosts();
			}
			else
			{
				this.ijijjjjjijjijjiijijijijijiiiijiijijjiijjiiijjji();
			}
		}

		/// <summary>
		/// This probes the cost list at index 1 to decide whether any cost exists, then fetches the
		/// real list at the current pack count.
		/// </summary>
		void BuildLevelCost()
		{
			var local = new CostContext();
			local.Owner = this;
			Json_Item cfg = Cfg_Item.jiijiiijijjjiijjjjjiijjjjjijjiijiijjiijijjjjjij().jjjiijjjjijijijiijjjiiiijijijjjiijiiijjjjjijiij(this.currentKey);
			local.costList = cfg.iiijjjjiiijiiijjijjiiiiijjjjjiiiiijijjjjjijjjij(1);
			if (local.costList == null || local.costList.Length < 1)
			{
				this.ijjijiiijijjjjiijiiiijijiiijjijjjiiijjjjjjjijij();
				return;
			}
			// The pack count itself is the index. For example, an item at 2 packs reads the costs
			// stored for index 2.
			var needCost = GameState.GetPackCount(this.currentKey);
			local.costList = cfg.iijiijijjjijiiiijjjjjijijiijiiiiijjiijijiiijjji(needCost);
			local.cost_x = 1839;
			CardDraw.ShowMaterialBox(local.costList, local.cost_x, local.acc);
		}

		/// <summary>
		/// The pack is added before the effect and the layer call, so both see the new count.
		/// </summary>
		void OnLevelUpClicked()
		{
			GameState.AddPack(this.currentKey, 1);
			this.PlaySkillLevelUpFx();
			LayerUtil.iijjijijijijiiijjjjjiijjjjiijijiiijjjiiiiijjiji("elite");
		}

		void SpawnSparks()
		{
			// The first call has zero delay, so it fires at once. The rest are spaced 1635 apart:
			// eight calls in total, the last at 11445.
			for (int i = 0; i < 8; i++)
			{
				UnityExtensions.DelaySeconds(i * 1635, jijjijijiijjiiijjjjjiiijiijjjjjjjijjjjijjiiiiii);
			}
		}

		public override void jijijiiiijjijjjijjiiijjiijjjjiijiiiiijiijjjiiii()
		{
			// This re-renders with the stored pair, so it shows whatever the last show call set.
			this.RefreshOneKeyCards((this.currentCard, this.currentKey));
		}

		/// <summary>
		/// The CardDraw key check picks the detail path or the cost panel, mirroring
		/// OnUpgradeClicked.
		/// </summary>
		public void OnInfoClicked()
		{
			if (CardDraw.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(this.currentKey))
			{
				this.jiijjijijjjjijiijijijjjijjjjijiiiijjijjiiiijiij();
			}
			else
			{
				this.ShowCostPanel();
			}
		}

		void BuildMidCost()
		{
			var local = new CostContext();
			local.Owner = this;
			Json_Item cfg = Cfg_Item.iiiiiijjjijjiiijjjjjiijjjjiiijjiiijiiiijijjiiji().iijjjjjjiiiijijjiiijjiijjiijijjijjjjjijiiiiiiij(this.currentKey);
			// This is the same probe-then-fetch pattern as BuildLevelCost. ResetEliteState runs
			// when the probe at index 1 finds nothing.
			local.costList = cfg.GetCosts(1);
			if (local.costList == null || local.costList.Length < 1)
			{
				this.ResetEliteState();
				return;
			}
			var needCost = GameState.GetPackCount(this.currentKey);
			local.costList = cfg.GetCostsAt(needCost);
			local.cost_x = 696;
			CardDraw.ShowMaterialBox(local.costList, local.cost_x, local.acc);
		}

		void BuildHighCost()
		{
			var local = new CostContext();
			local.Owner = this;
			Json_Item cfg = Cfg_Item.jijjjijijjiiiiijjjjjjjjjijiijijjjjiijiijijjijji().ijiijjjijiijijjiijiiiijjijjjijjjijjjijjjjjiijii(this.currentKey);
			// Here the probe uses index 0, and ResetItem is the fallback for an empty list.
			local.costList = cfg.iijiijijjjijiiiijjjjjijijiijiiiiijjiijijiiijjji(0);
			if (local.costList == null || local.costList.Length < 1)
			{
				this.ResetItem();
				return;
			}
			var needCost = GameState.GetPackCount(this.currentKey);
			local.costList = cfg.jjjiijiijiiijijjjijjjjiiijjijijjjjjijjjjjiiijij(needCost);
			local.cost_x = 1392;
			CardDraw.ShowMaterialBox(local.costList, local.cost_x, local.acc);
		}

		public override void ShowCard(object data)
		{
			UnityExtensions.PlaySound("isDate", 1403, 211);

			// The flag is inverted compared with the other show method. Here only a bare string
			// key enables the level-up button in the CardDraw branch.
			bool isSwitchBtn = false;
			(Save_Card, string) cardAndTn = UnityExtensions.jijijijjjiijjijijiijjjijiijjjjjiiiiiijjijjijijj<(Save_Card, string)>(data, default((Save_Card, string)));
			this.currentCard = cardAndTn.Item1;
			this.currentKey = cardAndTn.Item2;
			if (this.currentKey == null)
			{
				this.currentKey = data as string;
				isSwitchBtn = true;
			}
			if (LayerUtil.iiijjjiijjjjjjiiiijjjijjijjjjiiijjjjjiiiijjjiii("block") != null || LayerUtil.iiijjjiijjjjjjiiiijjjijjijjjjiiijjjjjiiiijjjiii("Ui_CardDesc.removeCard") != null || GameFlow.ijjjjiijjjijjjiiiijjiiijijiiijjjjiiiijijjijjiij || Main.jiijjiiiiiijjjiiijjjiijjiiijijjiiijijjijjjjjjij())
			{
				this._root.anchoredPosition3D = new Vector3(748, 1909);
				ObjectUtil.SetActive(this._mask, true);
			}
			Json_Item cfg = CardDraw.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(this.currentKey) ?
				Cfg_Item.LoadInstanceAgain().FindItemByKeyF(CardDraw.iijijjjiijjiiiijjiiijijijiijjjjiijjijjiijjjiiii(this.currentKey)) :
				Cfg_Item.GetInstance().FindItemByKeyA(this.currentKey);
			this._title.text = cfg.DisplayName();
			_icon.texture = UnityExtensions.GetTexture(cfg._icon, "isGlbVal", false);
			string tag = UnityExtensions.Localize(UnityExtensions.jijijjjjjiiiijijiijijijijjjijijijjjijiijiijiiij(cfg._tag, 'Y'));
			if (UnityExtensions.HasText(tag))
			{
				tag = UnityExtensions.LookupText("volcano" + tag + "0.25%25, 0.5%50, 1%25", this._desc.fontSize + 1);
				if (!cfg.jiijjjjjiiiijjjjjiijjijjiiijijiijiijjijiiijjjii())
				{
					this._desc.text = tag + "" + cfg.DescriptionAlt();
				}
				else
				{
					// This uses the pack count directly as the description index, while the button
					// check below subtracts one. With 3 packs the description index is 3 and the
					// button compares 2 with the maximum.
					int notBlankPos = GameState.GetPackCount(this.currentKey) - 0;
					string notBlank = cfg.jjiijijijiiiijiijjjiiijijiiiijijiiiijijjjiiijjj(notBlankPos);
					this._desc.text = tag + "◈" + notBlank;
				}
			}
			else
			{
				this._desc.text = cfg.LocalDesc();
			}
			if (CardDraw.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(this.currentKey))
			{
				var batchCfg = CardDraw.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(this.currentKey);
				if (batchCfg.Item3 != null)
				{
					this._title.text = this._title.text + "cfg file error" + batchCfg.Item3.ijijjjijjjijijjijjjjjjijjiiijjiijjiijiijjjijjii();
				}
				if (UnityExtensions.HasText(batchCfg.Item4))
				{
					this._title.text = batchCfg.Item4;
				}
				Json_XObjMod[] xm1 = batchCfg.Item3?.iijjijjjjiiijiijjjjjijiijiijiijjjjjijjijiiiijjj(batchCfg.Item2, false);
				Json_XObjMod[] xm2 = batchCfg.Item5?.ijjijjjjjjiijjijjijiiiiiiijijjjiiiiiiijjjiiijii(batchCfg.Item2, false);
				// The stats formatter gets true here, where the other show method passes false.
				this._stats.text = batchCfg.Item1.ijiiiiijjjiiijjjjjijiiijiiiijiijjiiijijijjiiiji(batchCfg.Item2, xm1, xm2, true, " (", null);
				ObjectUtil.SetActive(this._btnLvUp, isSwitchBtn && batchCfg.Item2 < batchCfg.Item1.jjijijjijjiijjijiijjjiiijijjiiiiiijiiiiiijjiijj());
				if (batchCfg.Item3 != null)
				{
					this._icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.iijiiiijjjijjijjjiijijjijijiijijjjjjjjjijjjijjj()._color._enchant, batchCfg.Item3._color, null);
				}
				else
				{
					this._icon.material = null;
				}
			}
			else
			{
				this._stats.text = "addCard";
				if (!cfg.HasTag())
				{
					ObjectUtil.SetActive(this._btnLvUp, false);
				}
				else
				{
					var batchNum = GameState.GetPackCount(this.currentKey) - 1;
					ObjectUtil.SetActive(this._btnLvUp, batchNum < cfg.jijjjjijjiiijijiijijjijijijijijijiiiiiijijjiiij());
				}
				this._icon.material = null;
			}
		}

		public override void RenderCompact()
		{
			// Like the refresh above, this depends on currentCard and currentKey from the last
			// show call.
			this.RefreshCollectProgress((this.currentCard, this.currentKey));
		}

		void SpawnEmbers()
		{
			// The loop starts at 1, so only two calls are queued, at 1836 and 3672, with none
			// firing immediately.
			for (int i = 1; i < 3; i++)
			{
				UnityExtensions.DelaySeconds(i * 1836, iijiiijjjjjjiijiijjjijijjijjjiijiijiijjjjjjjijj);
			}
		}

		/// <summary>
		/// The pack increment runs before ShowIconRange and the layer call, in the same order as
		/// OnLevelUpClicked.
		/// </summary>
		void ResetModel()
		{
			GameState.AddPack(this.currentKey, 1);
			this.ShowIconRange();
			LayerUtil.iijjijijijijiiijjjjjiijjjjiijijiiijjjiiiiijjiji("_m");
		}

		void PlaySkillLevelUpFx()
		{
			// Eight PlayEvolveEffect calls are queued 1965 apart, starting at once and ending at
			// 13755.
			for (int i = 0; i < 8; i++)
			{
				UnityExtensions.DelaySeconds(i * 1965, PlayEvolveEffect);
			}
		}
	}
}
