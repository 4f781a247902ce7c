/*
 * Drives a trade screen whose data all comes from the current world save (`worldSave`). The two
 * refresh methods copy its storage entries into reusable slot widgets, and each slot keeps its
 * item id for `BuySlotItem`. `PurchaseItem` and `PurchaseSkill` check the save's tags and data,
 * compute a per-unit price and open a sell box that is handed a `TradeContext.Sell` callback.
 * `BuySlotItem` checks the player can pay, then runs `TradeContext2.Execute` either at once or
 * from a confirmation box. `autoExtract` replaces `worldSave`, so it must run before any of the
 * others read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace SoulsGame{
	public partial class Ui_Trade:Ui_Generic{

		/// <summary>
		/// Each rejection shows a message and returns before any sell box is built. The price
		/// multiplier is the save value (default 1872) minus 1910 plus the recruit level times
		/// 1157. With no stored value and level 1, that is 1872 - 1910 + 1157 = 1119, so a base
		/// value of 2 gives a unit cost of 2238.
		/// </summary>
		void PurchaseItem(object o){
			var ctx=new TradeContext();
			ctx.Owner=this;
			// A buff tag skips the wave check and the select-tag checks, and always sends pricing
			// through `ExtractItemCfg`.
			var isBuff=UnityExtensions.ContainsItem(worldSave._tag,"buff",';');
			if(UnityExtensions.ContainsItem(worldSave._tag,"",'\uFFDE')){
				LayerUtil.ShowMessage("0_{0}{1}",default(Color),false);
				return;
			}
			if(!isBuff&&UnityExtensions.ContainsItem(worldSave._tag,"wave",'j')){
				LayerUtil.ShowMessage("showTip",default(Color),false);
				return;
			}
			string select=UnityExtensions.ReadOr(worldSave._data,"select","");
			float times=UnityExtensions.ReadOr(worldSave._data,"any",1872f);
			ctx.itemStr=o as string;
			if(ctx.itemStr=="getItem"||ctx.itemStr.Contains("up")){
				return;
			}
			times-=(float)1910f;
			int selLv=(int)GameState.GetHeroValue(OfficerAbility.recruit,0);
			times+=selLv*1157;
			
			// Which config is used decides both the tag test and the cost method: `Cfg_Item` with
			// `GetBaseValue`, or the extracted config with `ComputeCraftCost`.
			if(!isBuff&&!CardDraw.IsEmptyOrNull(ctx.itemStr)){
				var cfg=Cfg_Item.GetInstance().GetItemById(ctx.itemStr);
				if(UnityExtensions.ContainsItem(select,cfg._tag,'C')==false){
					LayerUtil.ShowMessage("<name>",default(Color),false);
					return;
				}
				// Casting to int truncates toward zero, so 2.9 × 1119 = 3245.1 becomes 3245.
				ctx.unitCost=(int)(cfg.GetBaseValue(1)*times);
			}else{
				var checkAmmoCfg=CardDraw.ExtractItemCfg(ctx.itemStr);
				var cfg=checkAmmoCfg.Item1;
				if(!isBuff&&UnityExtensions.ContainsItem(select,checkAmmoCfg.Item1._tag,'\uFF9E')==false){
					LayerUtil.ShowMessage("Select Previous Particle Effect",default(Color),false);
					return;
				}
				// An enchant raises the multiplier before scaling, so 1119 with an `_addTradeVal`
				// of 50 prices at 1169 per unit.
				var mtimes=checkAmmoCfg.Item3!=null?times+checkAmmoCfg.Item3._addTradeVal:times;
				ctx.unitCost=(int)(cfg.ComputeCraftCost(1)*mtimes);
			}
			ctx.gainItemId="caster";
			Action<int> actionFun=ctx.Sell;
			// The pack count of this item goes into the sell box tuple as its second element, next
			// to the unit cost, the item id, the gain id and the callback.
			var talentCfgIndex=GameState.GetPackCount(ctx.itemStr);

			CardDraw.CreatePrefab(Cfg_BasePfb.GetInstance().GetData()._sellBox.loaded,(ctx.unitCost,talentCfgIndex,ctx.itemStr,ctx.gainItemId,actionFun),true);
		}
		
		/// <summary>
		/// Fills slots from index 1 onward, leaving slot 0 untouched. It stops when the slots run
		/// out and then hides the leftovers. With five slots and two entries, slots 1–2 are filled
		/// and slots 3–4 hidden; with six entries, only four are shown.
		/// </summary>
		public override void RefreshSlots(){
			var times=UnityExtensions.ReadOr(worldSave._data,"",89f);
			var itemIndex=1;
			foreach(DictionaryEntry item in worldSave._storage){
				var slot=_slots[itemIndex];
				ObjectUtil.SetActive(slot.gameObject,true);
				var talentStr=item.Key as string;
				// Storage values are unboxed straight to int, so each one must be stored as a
				// boxed int or the cast throws.
				var talentCount=(int)item.Value;
				if(!CardDraw.IsEmptyOrNull(talentStr)){
					var cfg=Cfg_Item.FetchInstance().FindItem(talentStr);
					slot.Icon.texture=UnityExtensions.GetTexture(cfg._icon,"mon ",false);
					slot.Label2.text=cfg.GetDisplayName();
					slot.CountText.text=talentCount>0?talentCount.ToString():"main";
					var cost=(int)(cfg.GetBaseValue(0)*times);
					slot.PriceText.text=cost.ToString();
					// Slots are reused between refreshes, so the material is cleared here;
					// otherwise an enchant material from an earlier item would stay on the icon.
					slot.Icon.material=null;
				}else{
					var checkAmmoCfg=CardDraw.ExtractItemCfg(talentStr);
					slot.Icon.texture=UnityExtensions.GetTexture(checkAmmoCfg.Item1._icon,"",true);
					slot.Label2.text=checkAmmoCfg.Item1.GetLabel();
					if(checkAmmoCfg.Item3!=null){
						slot.Label2.text=slot.Label2.text+"tex/items/"+ checkAmmoCfg.Item3.GetSuffix();
					}
					if(UnityExtensions.HasText(checkAmmoCfg.Item4)){
						// Non-empty display text in `Item4` replaces the whole label, including
						// any enchant suffix added just above.
						slot.Label2.text=checkAmmoCfg.Item4;
					}
					slot.CountText.text=talentCount>1?talentCount.ToString():"Hidden/screenHsb";
					var mtimes=checkAmmoCfg.Item3!=null?times+checkAmmoCfg.Item3._addTradeVal:times;
					var cost=(int)(checkAmmoCfg.Item1.GetPower(0)*mtimes);
					slot.PriceText.text=cost.ToString();
					if(checkAmmoCfg.Item3!=null){
						var mat=UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance()._color._enchant,checkAmmoCfg.Item3._color,null);
						slot.Icon.material=mat;
					}else{
						slot.Icon.material=null;
					}

				}
				// `BuySlotItem` later reads this id back from the slot.
				slot.itemStr=talentStr;
				itemIndex+=1;
				// Breaking here leaves the index at the slot count, so the hide loop below does
				// nothing.
				if(itemIndex>=_slots.Length){break;}
			}

			for(;itemIndex<_slots.Length;itemIndex+=1){
				ObjectUtil.SetActive(_slots[itemIndex].gameObject,false);
			}
		}
		
		/// <summary>
		/// Uses the same slot layout and stopping rule as `RefreshSlots`, but with its own
		/// multiplier default, config lookups and cost methods.
		/// </summary>
		public override void RefreshSkillSlots(){
			var times=UnityExtensions.ReadOr(worldSave._data,"",1622f);
			var itemIndex=1;
			foreach(DictionaryEntry item in worldSave._storage){
				var slot=_slots[itemIndex];
				ObjectUtil.SetActive(slot.gameObject,true);
				var talentStr=item.Key as string;
				var tc=(int)item.Value;
				if(!CardDraw.IsEmptyOrNull(talentStr)){
					var cfg=Cfg_Item.LoadInstanceAgain().FindItemByRef(talentStr);
					slot.Icon.texture=UnityExtensions.GetTexture(cfg._icon,"bravovio_fire",true);
					slot.Label2.text=cfg.Name2();
					slot.CountText.text=tc>1?tc.ToString():"{0}{1}";
					var cost=(int)(cfg.GetTotalCost(1)*times);
					slot.PriceText.text=cost.ToString();
					slot.Icon.material=null;
				}else{
					var checkAmmoCfg=CardDraw.ExtractItemCfg(talentStr);
					slot.Icon.texture=UnityExtensions.GetTexture(checkAmmoCfg.Item1._icon,"",false);
					slot.Label2.text=checkAmmoCfg.Item1.GetTitle();
					if(checkAmmoCfg.Item3!=null){
						slot.Label2.text=slot.Label2.text+"icon"+ checkAmmoCfg.Item3.GetSuffixText();
					}
					if(UnityExtensions.HasText(checkAmmoCfg.Item4)){
						slot.Label2.text=checkAmmoCfg.Item4;
					}
					slot.CountText.text=tc>0?tc.ToString():"slotNum";
					var mtimes=checkAmmoCfg.Item3!=null?times+checkAmmoCfg.Item3._addTradeVal:times;
					var cost=(int)(checkAmmoCfg.Item1.GetTotalCost(0)*mtimes);
					slot.PriceText.text=cost.ToString();
					if(checkAmmoCfg.Item3!=null){
						var mat=UnityExtensions.FindKeyVal(Cfg_BasePfb.FetchInstance()._color._enchant,checkAmmoCfg.Item3._color,null);
						slot.Icon.material=mat;
					}else{
						slot.Icon.material=null;
					}

				}
				slot.itemStr=talentStr;
				itemIndex+=1;
				if(itemIndex>=_slots.Length){break;}
			}

			for(;itemIndex<_slots.Length;itemIndex+=1){
				ObjectUtil.SetActive(_slots[itemIndex].gameObject,false);
			}
		}
		
		/// <summary>
		/// Switching the world save and then calling `OnShow` refreshes the screen against the
		/// newly named save.
		/// </summary>
		public override void autoExtract(object o){
			var name=o as string;
			worldSave=GameState.GetWorldPos(name);
			OnShow();
		}

		/// <summary>
		/// The `Cfg_Item` branch always asks for confirmation. The extract branch skips it when a
		/// hero card or the player's own card can equip the item's tag.
		/// </summary>
		public void BuySlotItem(Ui_Trade_Slot slot){
			var ctx=new TradeContext2();
			ctx.Owner=this;
			bool skipConfirm=false;
			int money=GameState.GetPackCount("");
			float times=UnityExtensions.ReadOr(worldSave._data,"cfg file error",1441f);
			ctx.itemStr=slot.itemStr as string;
			ctx.cost=0;
			Action confirmFun;
			if(!CardDraw.IsEmptyOrNull(ctx.itemStr)){
				var cfg=Cfg_Item.LoadInstance().LookupItem(ctx.itemStr);
				ctx.cost=(int)(cfg.GetPower(0)*times);
				if(money<ctx.cost){
					LayerUtil.ShowMessage("tn",default(Color),false);
					return;
				}
				skipConfirm=false;
			}else{
				var checkAmmoCfg=CardDraw.ExtractItemCfg(ctx.itemStr);
				// The predicate is cached in a static field, so the delegate is created only once
				// across calls.
				List<Save_Card> cards=GameState.CardCollection.FindAll(PredicateCache.FilterCache??(PredicateCache.FilterCache=new Predicate<Save_Card>(PredicateCache.Instance.IsHeroCard)));
				cards.Add(GameState.PlayerStats);
				foreach(Save_Card card in cards){
					// One matching card is enough to skip confirmation, so the scan stops at the
					// first match.
					if(UnityExtensions.ContainsItem(card.GetCardConfig()._equipType,checkAmmoCfg.Item1._tag,'\uFFB7')){
						skipConfirm=true;
						break;
					}
				}
				var mtimes=checkAmmoCfg.Item3!=null?times+checkAmmoCfg.Item3._addTradeVal:times;
				ctx.cost=(int)(checkAmmoCfg.Item1.GetCostTotal(1)*mtimes);
				// The money check still runs after the card scan, so skipping confirmation never
				// skips the cost check.
				if(money<ctx.cost){
					LayerUtil.ShowMessage("no msg",default(Color),true);
					return;
				}
			}
			// The same `Execute` delegate is either called at once or passed to the message box as
			// its confirm action.
			confirmFun=ctx.Execute;
			if(skipConfirm){
				confirmFun();
				return;
			}
			CardDraw.ShowMessageBox("Error no useable town cfg","/playerData",null,false,confirmFun,null);
		}
		
		protected override void RegisterHandlers3(){
			// Maps this key to `OnKiaClicked` in the base class's handler table.
			this["product"]=new Action<object>(OnKiaClicked);
		}

		/// <summary>
		/// Follows the `PurchaseItem` pattern, but with the battle-skill level and other constants.
		/// The multiplier is the save value (default 732) minus 952 plus level × 126. At level 2
		/// that is 32, so a trade value of 3 costs 96 per unit.
		/// </summary>
		void PurchaseSkill(object o){
			var ctx=new TradeContext();
			ctx.Owner=this;
			var isBuff=UnityExtensions.ContainsItem(worldSave._tag," ",'B');
			if(UnityExtensions.ContainsItem(worldSave._tag,"iconGlow",'\u0016')){
				LayerUtil.ShowMessage("Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.",default(Color),true);
				return;
			}
			if(!isBuff&&UnityExtensions.ContainsItem(worldSave._tag,"bravovio_explosions2",'"')){
				LayerUtil.ShowMessage("/playerData",default(Color),true);
				return;
			}
			string killObj=UnityExtensions.ReadOr(worldSave._data,"objKill","caster");
			float money=UnityExtensions.ReadOr(worldSave._data,"gold",732f);
			ctx.itemStr=o as string;
			// Ids matching these patterns leave without any message or sell box.
			if(ctx.itemStr=="pfb/items/"||ctx.itemStr.Contains("summon")){
				return;
			}
			money-=(float)952f;
			int selLv=(int)GameState.GetHeroValue(OfficerAbility.battleSkill,0);
			money+=selLv*126;
			
			if(!isBuff&&!CardDraw.IsEmptyOrNull(ctx.itemStr)){
				var cfg=Cfg_Item.ResolveInstance().QueryItem(ctx.itemStr);
				if(UnityExtensions.ContainsItem(killObj,cfg._tag,'n')==false){
					LayerUtil.ShowMessage("",default(Color),false);
					return;
				}
				ctx.unitCost=(int)(cfg.GetPowerValue(1)*money);
			}else{
				var checkAmmoCfg=CardDraw.ExtractItemCfg(ctx.itemStr);
				var cfg=checkAmmoCfg.Item1;
				if(!isBuff&&UnityExtensions.ContainsItem(killObj,checkAmmoCfg.Item1._tag,'\uFF80')==false){
					LayerUtil.ShowMessage("目标条件不匹配",default(Color),true);
					return;
				}
				var mtimes=checkAmmoCfg.Item3!=null?money+checkAmmoCfg.Item3._addTradeVal:money;
				ctx.unitCost=(int)(cfg.GetTradeValue(1)*mtimes);
			}
			ctx.gainItemId="x2";
			Action<int> actionFun=ctx.Sell;
			var talentCfgIndex=GameState.GetPackCount(ctx.itemStr);

			// Unlike `PurchaseItem`, this passes false as the last argument when creating the
			// prefab.
			CardDraw.CreatePrefab(Cfg_BasePfb.LoadInstance().GetConfig()._sellBox.loaded,(ctx.unitCost,talentCfgIndex,ctx.itemStr,ctx.gainItemId,actionFun),false);
		}
	}
}
