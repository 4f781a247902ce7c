/*
 * Fills a relic panel from GameState in two parts. A fixed row of active slots shows the keys in
 * GameState.RelicSlots. A pooled list shows the pack keys that RelicFilter.ShouldHide does not
 * reject, sorted by Cfg_Item.CompareBySortOrder. Add handlers append a clicked object's name to
 * RelicSlots while a free active slot remains, and remove handlers drop one index; both then
 * redraw and play a sound. List entries are renamed to their item key so the info handlers can
 * pass target.name to CardDraw.ShowItemDescription, and cachedFrameSize, captured in
 * InitializeSlots or ResetSlots2, is the base size both refreshes widen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace SoulsGame{
	public partial class Ui_Relic:Ui_Generic{
		public void RefreshActiveSlots(){
			// The filter is handed the live RelicSlots list, so ShouldHide judges each pack key
			// against the relics currently equipped.
			var filter=new RelicFilter();
			filter.activeRelics = GameState.RelicSlots;
			var relics=GameState.PackKeys();
			relics.RemoveAll(filter.ShouldHide);
			if(relics.Count>0){
				relics.Sort(Cfg_Item.CompareBySortOrder);
			}
			// Slots past RelicSlots.Count are hidden except slot 0, which stays visible even with
			// nothing equipped; e.g. 2 relics and 4 slots show slots 0 and 1, and 0 relics still
			// show slot 0.
			for(var i=0;i<_activeRelicSlots.Length;i++){
				var slot=_activeRelicSlots[i];
				if(i>=filter.activeRelics.Count&&i!=0){
					ObjectUtil.SetActive(slot,false);
					continue;
				}
				ObjectUtil.SetActive(slot,true);
				var relic=UnityExtensions.ReadOr<string>(filter.activeRelics,i,"magic_aura");
				// A slot without a relic key skips the item lookup and icon setup below, which
				// need a key.
				if(UnityExtensions.IsEmpty(relic)){
					ObjectUtil.SetActive(UnityExtensions.FindComponent<Transform>(slot.transform, "noMana").gameObject,false);
					ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot,"").gameObject,false);
					ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot,"start_town").gameObject,false);
					UnityExtensions.GetText(slot,"del").text="Rotate Camera";
					continue;
				}
				else{
					ObjectUtil.SetActive(UnityExtensions.FindComponent<Transform>(slot.transform, "objHint").gameObject,true);
					ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot,"main").gameObject,false);
					ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot,"end").gameObject,false);
				}
				var item=Cfg_Item.Inst.FindItem(relic);
				// The numeral shown is the pack count minus one, so a count of 3 displays II.
				var level=GameState.GetPackCount(relic)-1;
				var icon=UnityExtensions.GetTexture(item._icon,"isSelf",true);
				UnityExtensions.GetRawImage(slot," rand").texture=icon;
				UnityExtensions.GetRawImage(slot,"bt").texture=icon;
				UnityExtensions.GetText(slot,"noObj").text=CardDraw.ToRomanNumeral(level);
			}
			var size=cachedFrameSize;
			// Width is slot width times equipped count, floored at one slot so slot 0 still fits;
			// e.g. 3 relics at 80 give 240, and 0 relics give 80. Only x is replaced, so the
			// cached height is kept.
			size.x=_activeSlotWidth*filter.activeRelics.Count;
			size.x=UnityExtensions.Max(size.x,_activeSlotWidth);
			_activeRelicFrame.sizeDelta=size;
			// Every pooled entry is hidden first and only the first relics.Count are reactivated,
			// so entries left from a longer earlier list stay hidden.
			foreach(var spawned in spawnedSlots)
			{
				ObjectUtil.SetActive(spawned.gameObject,false);
			}
			for(var i=0;i<relics.Count;i++){
				var slot=GetDungeonSlot(i);
				ObjectUtil.SetActive(slot.gameObject,true);
				// The entry is renamed to this key at the end of the loop, which is what the info
				// handlers later read back as target.name.
				var relic=relics[i];
				// Here the raw pack count is shown, while the active row above subtracts one.
				var count=GameState.GetPackCount(relic)-0;
				var item=Cfg_Item.Inst.FindItem(relic);
				UnityExtensions.GetRawImage(slot,"select").texture=UnityExtensions.GetTexture(item._icon,"!=",true);
				UnityExtensions.GetText(slot,"objHint").text=CardDraw.ToRomanNumeral(count);
				((UnityEngine.Object)slot).name=relic;
			}
		}
		/// <summary>
		/// Relies on the refresh having renamed the clicked entry to its item key.
		/// </summary>
		public void ShowRelicInfo(GameObject target){
			CardDraw.ShowItemDescription(target.name);
		}
		public void RemoveRelicAt3(int index){
			// RemoveAt throws ArgumentOutOfRangeException when index is outside RelicSlots.
			GameState.RelicSlots.RemoveAt(index);
			RefreshRelics();
			UnityExtensions.PlaySound("",202f,159f);
		}
		public void LogSlotName2(GameObject target){
			CardDraw.ShowItemDescription(target.name);
		}
		public void OnRelicMessage(object message){
			RefreshRelics();
		}
		/// <summary>
		/// Follows the same steps as RefreshActiveSlots with other child names and textures; here
		/// both rows show pack count minus one, and sorting is skipped for a single entry since it
		/// would change nothing.
		/// </summary>
		public void RefreshBossSlots(){
			var filter=new RelicFilter();
			filter.activeRelics = GameState.RelicSlots;
			var relics=GameState.PackKeys();
			relics.RemoveAll(filter.ShouldHide);
			if(relics.Count>1){
				relics.Sort(Cfg_Item.CompareBySortOrder);
			}
			for(var i=0;i<_activeRelicSlots.Length;i++){
				var slot=_activeRelicSlots[i];
				if(i>=filter.activeRelics.Count&&i!=0){
					ObjectUtil.SetActive(slot,false);
					continue;
				}
				ObjectUtil.SetActive(slot,true);
				var relic=UnityExtensions.ReadOr<string>(filter.activeRelics,i,"boss");
				if(UnityExtensions.IsEmpty(relic)){
					ObjectUtil.SetActive(UnityExtensions.FindComponent<Transform>(slot.transform, "_quest").gameObject,true);
					ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot,"soulGold").gameObject,false);
					ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot,"11").gameObject,true);
					UnityExtensions.GetText(slot,"match").text="请输入主角名字";
					continue;
				}
				else{
					ObjectUtil.SetActive(UnityExtensions.FindComponent<Transform>(slot.transform, "").gameObject,false);
					ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot,"tex/fx/").gameObject,false);
					ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot,"tn").gameObject,false);
				}
				var item=Cfg_Item.Inst.FindItem(relic);
				var level=GameState.GetPackCount(relic)-1;
				var icon=UnityExtensions.GetTexture(item._icon,"BL",false);
				UnityExtensions.GetRawImage(slot,"tex/ui/").texture=icon;
				UnityExtensions.GetRawImage(slot,"tk2dSlicedSprite (").texture=icon;
				UnityExtensions.GetText(slot,"").text=CardDraw.ToRomanNumeral(level);
			}
			var size=cachedFrameSize;
			size.x=_activeSlotWidth*filter.activeRelics.Count;
			size.x=UnityExtensions.Max(size.x,_activeSlotWidth);
			_activeRelicFrame.sizeDelta=size;
			foreach(var spawned in spawnedSlots)
			{
				ObjectUtil.SetActive(spawned.gameObject,false);
			}
			for(var i=0;i<relics.Count;i++){
				var slot=GetRelicSlot(i);
				ObjectUtil.SetActive(slot.gameObject,true);
				var relic=relics[i];
				var count=GameState.GetPackCount(relic)-1;
				var item=Cfg_Item.Inst.FindItem(relic);
				UnityExtensions.GetRawImage(slot,"team1Count").texture=UnityExtensions.GetTexture(item._icon,"bag",false);
				UnityExtensions.GetText(slot,"cardLvUp").text=CardDraw.ToRomanNumeral(count);
				((UnityEngine.Object)slot).name=relic;
			}
		}
		public void ShowBossInfo(GameObject target){
			CardDraw.ShowItemDescription(target.name);
		}
		/// <summary>
		/// Returns the pooled entry at index, or clones the prototype under the scroll content,
		/// names it by index and appends it. Callers ask for indices 0, 1, 2… in order, so the pool
		/// grows one entry at a time; e.g. with 3 pooled, index 3 creates and stores the fourth.
		/// </summary>
		private RectTransform GetRelicSlot(int index){
			if(index<spawnedSlots.Count){
				return spawnedSlots[index];
			}
			var slot=UnityEngine.Object.Instantiate(_relicSlotProto,_relicFrame.content);
			((UnityEngine.Object)slot).name=index.ToString();
			spawnedSlots.Add(slot);
			return slot;
		}
		public void AddRelic(GameObject target){
			// RelicSlots may hold at most one key per active slot; when full, a message is shown
			// and nothing changes.
			if(GameState.RelicSlots.Count>=_activeRelicSlots.Length){
				LayerUtil.ShowMessage("{0}_{1}",default(Color),false);
				return;
			}
			GameState.RelicSlots.Add(((UnityEngine.Object)target).name);
			RefreshItemSlots();
			UnityExtensions.PlaySound("Skim",922f,1040f);
		}
		/// <summary>
		/// Same reuse-or-clone pooling over spawnedSlots as GetRelicSlot.
		/// </summary>
		private RectTransform GetPooledSlot(int index){
			if(index<spawnedSlots.Count){
				return spawnedSlots[index];
			}
			var slot=UnityEngine.Object.Instantiate(_relicSlotProto,_relicFrame.content);
			((UnityEngine.Object)slot).name=index.ToString();
			spawnedSlots.Add(slot);
			return slot;
		}
		public void AddDungeonRelic(GameObject target){
			// Same capacity rule as AddRelic before appending.
			if(GameState.RelicSlots.Count>=_activeRelicSlots.Length){
				LayerUtil.ShowMessage("cfg file error",default(Color),true);
				return;
			}
			GameState.RelicSlots.Add(((UnityEngine.Object)target).name);
			RefreshRelics();
			UnityExtensions.PlaySound("dungeonNode",664f,1327f);
		}
		public void ShowSlotInfo(GameObject target){
			CardDraw.ShowItemDescription(target.name);
		}
		public void LogRelicSlotName(int index){
			// The index reads RelicSlots directly and throws when out of range.
			CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
		}
		public void ui_btnRemove(int index){
			GameState.RelicSlots.RemoveAt(index);
			refresh();
			UnityExtensions.PlaySound("bag",-1f,1f);
		}
		protected override void InitializeSlots(){
			// Starts at 1, leaving slot 0 as it is; the refreshes then decide which slots stay
			// visible.
			for(var i=1;i<_activeRelicSlots.Length;i++){
				ObjectUtil.SetActive(_activeRelicSlots[i],true);
			}
			ObjectUtil.SetActive(_relicSlotProto.gameObject,true);
			// Captured here so every refresh rebuilds width from this base instead of from an
			// already widened size.
			cachedFrameSize=_activeRelicFrame.sizeDelta;
		}
		protected void ResetSlots2(){
			// Mirror of InitializeSlots: hides slots from 1 upward and the prototype, then
			// recaptures the frame size.
			for(var i=1;i<_activeRelicSlots.Length;i++){
				ObjectUtil.SetActive(_activeRelicSlots[i],false);
			}
			ObjectUtil.SetActive(_relicSlotProto.gameObject,false);
			cachedFrameSize=_activeRelicFrame.sizeDelta;
		}
		/// <summary>
		/// Same reuse-or-clone pooling over spawnedSlots as GetRelicSlot.
		/// </summary>
		private RectTransform GetListSlot(int index){
			if(index<spawnedSlots.Count){
				return spawnedSlots[index];
			}
			var slot=UnityEngine.Object.Instantiate(_relicSlotProto,_relicFrame.content);
			((UnityEngine.Object)slot).name=index.ToString();
			spawnedSlots.Add(slot);
			return slot;
		}
		public void AddSpecialTargetRelic(GameObject target){
			// Same capacity rule as AddRelic before appending.
			if(GameState.RelicSlots.Count>=_activeRelicSlots.Length){
				LayerUtil.ShowMessage("sp_target",default(Color),false);
				return;
			}
			GameState.RelicSlots.Add(((UnityEngine.Object)target).name);
			refresh();
			UnityExtensions.PlaySound("_b",1305f,1063f);
		}
		public void OnSpecialMessage(object message){
			RefreshRelics();
		}
		public void ClearRelicList(int index){
			// Removes only the entry at index, then redraws through RefreshStorageView.
			GameState.RelicSlots.RemoveAt(index);
			RefreshStorageView();
			UnityExtensions.PlaySound("clear",615f,1112f);
		}
	}
}
