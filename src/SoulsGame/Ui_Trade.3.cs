/*
 * Sells pack items for gold at the current world location. Opening with a location string stores
 * that location's world save, and the "boss" scene hook is routed to a trade handler. A sell
 * request turns down dungeon-tagged places and workshop places that are not also markets, and
 * ignores gold and soul items. It then works out a per-unit gold price from the location's trade
 * value and the hero's trade level. Finally it opens the sell box with a TradeContext whose Sell
 * method is the callback.
 */
using System;

namespace SoulsGame {
   public partial class Ui_Trade:Ui_Generic {
      public override void ijijijijjjiijjiiijijjiijijijijiijijjijjiiijijjj(object param) {
         var b = param as string;
         worldSave = GameState.GetWorldPos(b);
         ijijjiiiijjijijjjiiijjjijjjijiijjjjijjiiiiiiijj();
      }
      protected override void OnSceneHook10() {
         this["boss"] = HandleSceneSelectTrade;
      }
      void HandleSellRequest(object param) {
         var  context = new TradeContext();context.Owner = this;
         var isMarket = UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(worldSave._tag,"market",' ');
         if(UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(worldSave._tag,"dungeon",' ')) {
            LayerUtil.ShowMessage("黑市不收购物品",default(UnityEngine.Color),true);
            return;
         }
         if(!isMarket&&UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(worldSave._tag,"workshop",' ')) {
            LayerUtil.ShowMessage("工坊不收购物品",default(UnityEngine.Color),true);
            return;
         }
         string productTags = UnityExtensions.ReadOr<string>(worldSave._data,"product","");
         float tradeValue = UnityExtensions.ReadOr<float>(worldSave._data,"tradeValue",1f);
         context.itemStr = param as string;
         if(context.itemStr=="gold"|| context.itemStr.Contains("soul")) {
            return;
         }
         // Example: the default trade value 1 drops to 0.5, and trade level 4 adds 0.2, giving
         // 0.7.
         tradeValue-=0.5f;
         var tradeLevel = GameState.GetHeroValue<int>(OfficerAbility.trade,0);
         tradeValue+=0.05f*tradeLevel;
         Action<int> onSell;
         int count;
         // Markets skip every product-tag check. Other places accept only items whose tag appears
         // in the location's "product" tags.
         if(!isMarket&&!CardDraw.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(context.itemStr)) {
            Json_Item item = Cfg_Item.Inst.FindItemByKeyC(context.itemStr);
            if(!UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(productTags,item._tag,' ')) {
               LayerUtil.ShowMessage("不符合的物品类型",default(UnityEngine.Color),true);
               return;
            }
            // The int cast truncates, so a base value of 15 at 0.7 gives 10, not 10.5.
            context.unitCost=(int)(item.ijjiiiijjjijiijiijjiiiiijiiiijjjjijjjijiiijiiji(0)*tradeValue);
         }else {
            var parsed = CardDraw.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(context.itemStr);
            if(!isMarket&&!UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(productTags,parsed.Item1._tag,' ')) {
               LayerUtil.ShowMessage("不符合的物品类型",default(UnityEngine.Color),true);
               return;
            }
            // A present third part raises the multiplier, so 0.7 plus 0.1 on base value 100 gives
            // 80.
            float value=parsed.Item3!=null?tradeValue+parsed.Item3._addTradeVal: tradeValue;
            context.unitCost=(int)(parsed.Item1.ijjiiiijjjijiijiijjiiiiijiiiijjjjijjjijiiijiiji(0)*value);
         }
         context.gainItemId="gold";
         onSell = new Action<int>(context.Sell);
         // The full pack quantity is passed, so the sell box can offer up to that many.
         count=GameState.GetPackCount(context.itemStr);
         CardDraw.ijijijjiijjjjjjijijiijjijijiiijiijiijiijjijjijj(Cfg_BasePfb.Inst.ActiveUi._sellBox.loaded,(context.unitCost,count,context.itemStr,context.gainItemId,onSell),true);
      }
}
}
