/*
 * A detail panel for one item or hero card, kept in the shared fields currentCard and currentKey.
 * onMsg and ShowTownItem take either a (Save_Card, string) tuple or a bare key string, store it,
 * and fill the title, icon, description, stats and level-up button from item config. Hero keys get
 * level info and an enchant material. The cost methods open a material box whose confirm callback
 * pays each material, then either refreshes the view or levels up. ApplyLevelUp2 rewrites
 * currentKey to the next level, so every later call reads the new key.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_ItemDesc : Ui_Generic
	{
		public override void onMsg(object param)
		{
			UnityExtensions.PlaySound("node", 790f, 1156f);
			bool hasUiLvUp = true;
			// If the tuple cast gives no key, the param is read again as a plain string key. A
			// param that is neither form leaves currentKey null.
			var ps = UnityExtensions.ParamAs<ValueTuple<Save_Card, string>>(param, default(ValueTuple<Save_Card, string>));
			currentCard = ps.Item1;
			currentKey = ps.Item2;
			if(currentKey == null)
			{
				currentKey = param as string;
				hasUiLvUp = true;
			}
			// While any of these layers is open, a guide is running, or the build is a console
			// build, the panel moves to a fixed spot and its mask is hidden.
			if(LayerUtil.Find("onDragStart") != null || LayerUtil.Find("guide_1") != null || GameFlow.IsGuiding || Main.IsConsoleBuild())
			{
				_root.anchoredPosition3D = new Vector3(393f,1833f);
				ObjectUtil.SetActive(_mask,false);
			}
			// Hero keys are resolved through the guid taken out of the key. Any other key is
			// looked up directly.
			var itemBase = CardDraw.IsHeroItem(currentKey) ? Cfg_Item.Inst.LookupItem(CardDraw.GetItemGuid(currentKey)) : Cfg_Item.Inst.GetItem(currentKey);
			_title.text = itemBase.Title();
			_icon.texture = (Texture)UnityExtensions.GetTexture(itemBase._icon,"caster",true);
			string tag = UnityExtensions.Localize(UnityExtensions.TagText(itemBase._tag,(char)0xFFEE));
			// A non-empty tag puts the looked-up tag text before the description. Items with an
			// items tag show goal text built from the current pack count instead of the full
			// description.
			if(UnityExtensions.HasText(tag))
			{
				tag = UnityExtensions.LookupText("lang/"+tag+"guide",_desc.fontSize+5);
				if(!itemBase.HasItemsTag())
				{
					_desc.text = tag+"objKill"+itemBase.FullDescription();
				}
				else
				{
					var old = GameState.GetPackCount(currentKey);
					var goal = itemBase.GoalText(old);
					_desc.text = tag+"落"+goal;
				}
			}
			else
			{
				_desc.text = itemBase.Description();
			}
			if(CardDraw.IsHeroItem(currentKey))
			{
				// Item1 formats the stats and gives the level cap, and Item2 is the level. Item3
				// is optional and adds a name, mods and an enchant color, Item4 is an optional
				// title override, and Item5 is an optional second mod source.
				var ret = CardDraw.GetLevelInfo(currentKey);
				if(ret.Item3 != null)
				{
					_title.text = _title.text+"isReady"+ret.Item3.GetName();
				}
				if(UnityExtensions.HasText(ret.Item4))
				{
					// This replaces the whole title, including any Item3 name added just before.
					_title.text = ret.Item4;
				}
				var modsT = ret.Item3 == null ? null : ret.Item3.GetMods(ret.Item2,false);
				var modsTex2 = ret.Item5 == null ? null : ret.Item5.GetModsAt(ret.Item2,true);
				_stats.text = (ret.Item1).FormatStats(ret.Item2,modsT,modsTex2,false,
				               "audio/snd/",null);
				// With a level of 2 and a GetSkillTotalB cap of 5, the button shows. It hides once
				// the level reaches the cap.
				ObjectUtil.SetActive(_btnLvUp,!hasUiLvUp || ret.Item2 < ret.Item1.GetSkillTotalB());
				if(ret.Item3 != null)
				{
					// The material is looked up by Item3's color in the enchant table, with null
					// as the fallback.
					var enchant = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Inst._color._enchant,ret.Item3._color,null);
					_icon.material = enchant;
				}
				else
				{
					_icon.material = null;
				}
				// Both branches above have already set the icon material, so the shared reset at
				// the end is skipped.
				return;
			}
			else
			{
				_stats.text = "普通的";
				// Non-guide items always show the button. Guide items show it only while their
				// pack count is below TotalSkillCount.
				if(!itemBase.IsGuideItem())
				{
					ObjectUtil.SetActive(_btnLvUp,true);
				}
				else
				{
					var old = GameState.GetPackCount(currentKey);
					ObjectUtil.SetActive(_btnLvUp,old < itemBase.TotalSkillCount());
				}
			}
			_icon.material = null;
		}

		private void PlaySkillLevelUpFx()
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null. This
			// stops the effect when the panel is gone before a delayed call runs.
			if(this == null) return;
			// The effect spawns from the loaded prefab at the icon's world position, is scaled and
			// shifted right, and then the forge sound plays.
			var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
			fx.Init(null);
			fx.transform.position = _icon.transform.position;
			fx.transform.localScale *= 1373f;
			fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right,UnityExtensions.ScaleVector(1613f))*(1956f);
			UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._cardForge,null).rResName,1458f,539f);
		}

		public void Confirm()
		{
			// Hero items go to the skill cost path. Everything else goes to the alternate cost
			// list.
			if(CardDraw.IsHeroItem(currentKey))
			{
				RefreshSkillCost();
			}
			else
			{
				BuildCostListAlt();
			}
		}

		private void PlayForgeFx()
		{
			if(this == null) return;
			var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
			// Same steps as the level-up effect, but the effect is replayed rather than
			// initialised, and it uses its own scale, offset and sound values.
			fx.Replay(null);
			fx.transform.position = _icon.transform.position;
			fx.transform.localScale *= 587f;
			fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right,UnityExtensions.ScaleVector(838f))*(501f);
			UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._cardForge,null).rResName,1922f,1393f);
		}

		private void ResetPanel()
		{
			GameState.AddPack(currentKey,0);
			RefreshView();
			LayerUtil.Tip("lang/sb/sb");
		}

		protected override void ActivateMask()
		{
			ObjectUtil.SetActive(_mask,true);
		}

		public override void Reload()
		{
			// The stored card and key are resent in the tuple form that onMsg and ShowTownItem
			// unpack, so the panel rebuilds from its current state.
			sendMsgF(new ValueTuple<Save_Card,string>(currentCard,currentKey));
		}

		public override void ShowTownItem(object param)
		{
			// Same flow as onMsg, but with different config lookups, texts and button rules.
			UnityExtensions.PlaySound("", 1338f, 1644f);
			bool hasUiLv = true;
			var ps = UnityExtensions.ParamAs<ValueTuple<Save_Card, string>>(param, default(ValueTuple<Save_Card, string>));
			currentCard = ps.Item1;
			currentKey = ps.Item2;
			if(currentKey == null)
			{
				currentKey = param as string;
				hasUiLv = true;
			}
			if(LayerUtil.Find("town") != null || LayerUtil.Find("_gFogRange") != null || GameFlow.IsGuiding || Main.IsReleaseBuild())
			{
				_root.anchoredPosition3D = new Vector3(1802f,1629f);
				ObjectUtil.SetActive(_mask,false);
			}
			var itemBase = CardDraw.IsHeroItem(currentKey) ? Cfg_Item.Inst.GetItemById2(CardDraw.GetItemGuid(currentKey)) : Cfg_Item.Inst.GetItemByKey(currentKey);
			_title.text = itemBase.ShortName();
			_icon.texture = (Texture)UnityExtensions.GetTexture(itemBase._icon,"{0:+0%;-0%}",false);
			string tag = UnityExtensions.Localize(UnityExtensions.TagText(itemBase._tag,'\u001B'));
			if(UnityExtensions.HasText(tag))
			{
				tag = UnityExtensions.LookupText("tex/cards/"+tag+"",_desc.fontSize+0);
				if(!itemBase.HasHpTag())
				{
					_desc.text = tag+")"+itemBase.LongDescription();
				}
				else
				{
					var old = GameState.GetPackCount(currentKey);
					var goal = itemBase.GoalAt(old);
					_desc.text = tag+"=="+goal;
				}
			}
			else
			{
				_desc.text = itemBase.rDesc;
			}
			if(CardDraw.IsHeroItem(currentKey))
			{
				var ret = CardDraw.GetLevelInfo(currentKey);
				if(ret.Item3 != null)
				{
					_title.text = _title.text+"sand"+ret.Item3.GetDisplayName8();
				}
				if(UnityExtensions.HasText(ret.Item4))
				{
					_title.text = ret.Item4;
				}
				var modsT = ret.Item3 == null ? null : ret.Item3.GetNextMods(ret.Item2,false);
				var modsTex = ret.Item5 == null ? null : ret.Item5.GetNextModsAt(ret.Item2,false);
				_stats.text = (ret.Item1).FormatStatsPreview(ret.Item2,modsT,modsTex,true,
				               "gold",null);
				// For hero items the button also needs hasUiLv, and the level must be below
				// GetMaxRelicLevel.
				ObjectUtil.SetActive(_btnLvUp,hasUiLv && ret.Item2 < ret.Item1.GetMaxRelicLevel());
				if(ret.Item3 != null)
				{
					var enchant = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Inst._color._enchant,ret.Item3._color,null);
					_icon.material = enchant;
				}
				else
				{
					_icon.material = null;
				}
				return;
			}
			else
			{
				_stats.text = "";
				if(!itemBase.IsGuideItem())
				{
					// In this view, non-guide items always hide the level-up button.
					ObjectUtil.SetActive(_btnLvUp,false);
				}
				else
				{
					var old = GameState.GetPackCount(currentKey);
					ObjectUtil.SetActive(_btnLvUp,old < itemBase.GetSkillTotalValue());
				}
			}
			_icon.material = null;
		}

        void ResetEliteState()
        {
            GameState.AddPack(currentKey, 0);
            ScheduleDelayedActions();

            LayerUtil.Dispatch("elite");
        }

        public void RefreshDisplay()
        {
            // Card sids open the card upgrade view. Any other key opens the item upgrade view.
            if (CardDraw.IsCardSid(currentKey))
            {
                ShowCardUpgrade();
            }
            else
            {
                ShowItemUpgrade();
            }
        }

        void ShowRelicCost()
        {
            // If the level-1 cost list is missing or empty, an empty info view is shown and
            // nothing is charged.
            Json_Item costListSource = Cfg_Item.ResolveInstance().GetItemById2(currentKey);
            var costList = costListSource.GetRelicCost(1);
            if (costList == null || costList.Length < 1)
            {
                ShowEmptyInfo();
                return;
            }
            int level_sub = GameState.GetPackCount(currentKey);
            // The real cost comes from the tier at the current pack count. The closure below
            // captures this reassigned list, not the level-1 list.
            costList = costListSource.GetRelicCostAt(level_sub);
            float cost_x = 715f;

            CardDraw.ShowMaterialBox(costList, cost_x, delegate ()
            {
                foreach (var mat in costList)
                {
                    // Materials known to ObjectConfig are paid in cards: one non-skill card with a
                    // matching config id is removed per unit. Other materials are taken from pack
                    // counts, using an amount that SumInts builds from _val scaled by cost_x.
                    if (ObjectConfig.Inst.FindObj(mat._key) != null)
                    {
                        for (int i = 0; i < mat._val; i++)
                        {
                            // The search runs again on each pass, so a _val of 3 removes three
                            // separate matching cards.
                            var rm = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                            GameState.CardCollection.Remove(rm);
                        }
                    }
                    else
                    {
                        var costx = UnityExtensions.SumInts((int)(mat._val * cost_x), 1);
                        GameState.AddPack(mat._key, -costx);
                    }
                }
                ResetCostView();
            });
        }

        void ApplyLevelUp2()
        {
            string oldSid = currentKey;

            // The sid is parsed, its level field is raised by one, and it is rebuilt. For example,
            // a level-2 key becomes the matching level-3 key.
            var _sd = CardDraw.ParseCard(currentKey);
            _sd.Item2++;
            currentKey = CardDraw.BuildSid(_sd);

            // A held card instance just takes the new key. A pack entry instead loses one count
            // under the old sid, and the new sid is registered in the pack.
            if (currentCard != null)
            {
                currentCard.SetKey(currentKey, true);
            }
            else
            {
                GameState.AddPack(oldSid, -1);
                GameState.AddPack(currentKey, 0);
            }
            CreateCostButtons();
            LayerUtil.Dispatch("objStop");
        }

        void ScheduleDelayedActions()
        {
            for (float j = 1f; j < 0; j += 0)
            {
                UnityExtensions.DelaySeconds(j * 418f, OnDelayedTick);
            }
        }

        void ShowLevelCost()
        {
            var _val = CardDraw.ParseCard(currentKey);
            // When there is no base cost list, the level-up is free.
            var costList = _val.Item1.GetCostList(0);
            if (costList == null || costList.Length < 1)
            {
                LevelUp();
                return;
            }
            // perCost is the ceiling of the mod count over the cost-tier count. With 7 mods and 3
            // tiers, 7/3 is 2, the remainder of 1 raises it to 3, and the next level 5 picks tier
            // 5/3 = 1.
            int perCost = _val.Item1._objMod.Length / _val.Item1._cost.Length;
            if (_val.Item1._objMod.Length % _val.Item1._cost.Length != 0)
            {
                perCost += 1;
            }
            int level_sub = (_val.Item2 + 1) / perCost;
            costList = _val.Item1.GetCostListAt(level_sub);
            float cost_x = 931f;

            CardDraw.ShowMaterialBox(costList, cost_x, delegate ()
            {
                foreach (var mat in costList)
                {
                    if (ObjectConfig.Inst.FindObj(mat._key) != null)
                    {
                        for (int i = 0; i < mat._val; i++)
                        {
                            var rm = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                            GameState.CardCollection.Remove(rm);
                        }
                    }
                    else
                    {
                        var costx = UnityExtensions.SumInts((int)(mat._val * cost_x), 1);
                        GameState.AddPack(mat._key, -costx);
                    }
                }
                // The level-up runs only after the materials have been paid inside the confirm
                // callback.
                LevelUp();
            });
        }

        void ShowRelicUpgradeCost()
        {
            // Same pattern as ShowRelicCost, with a different lookup. An empty first-level cost
            // shows a confirm prompt instead.
            Json_Item costListSource = Cfg_Item.GetInstance().FindItemByKeyD(currentKey);
            var costList = costListSource.ParsedCost(1);
            if (costList == null || costList.Length < 1)
            {
                ShowConfirmPrompt();
                return;
            }
            int level_sub = GameState.GetPackCount(currentKey);
            costList = costListSource.GetCostList(level_sub);
            float cost_x = 1764f;

            CardDraw.ShowMaterialBox(costList, cost_x, delegate ()
            {
                foreach (var mat in costList)
                {
                    if (ObjectConfig.Inst.FindObj(mat._key) != null)
                    {
                        for (int i = 0; i < mat._val; i++)
                        {
                            var rm = GameState.CardCollection.Find(val => !val.rIsSkillCard && val.rObjCfg._id == mat._key);
                            GameState.CardCollection.Remove(rm);
                        }
                    }
                    else
                    {
                        var costx = UnityExtensions.SumInts((int)(mat._val * cost_x), 1);
                        GameState.AddPack(mat._key, -costx);
                    }
                }
                ResetCostView();
            });
        }

        void ScheduleFollowUp()
        {
            // j starts at 0 and the loop stops at 1, so OnFollowUpTick is scheduled once with a
            // delay of 0 × 348 = 0 seconds.
            for (float j = 0f; j < 1; j += 1)
            {
                UnityExtensions.DelaySeconds(j * 348f, OnFollowUpTick);
            }
        }
	}
}
