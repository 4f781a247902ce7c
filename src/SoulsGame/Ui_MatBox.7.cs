/*
 * Fills a material-requirement panel. Each Show method unpacks a tuple of key/value entries, a
 * float multiplier and a callback, then pairs each entry with a slot from _matSlot. It looks the
 * key up first in ObjectConfig and then in Cfg_Item. An ObjectConfig hit is counted against
 * matching cards in GameState.CardCollection. A Cfg_Item hit has its required amount scaled by the
 * multiplier and compared with the pack count. Short counts are drawn in red, and a flag set
 * during the loop decides whether the callback is stored and which title is shown. The close
 * methods run any stored callback and then destroy the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame {
	public partial class Ui_MatBox:Ui_Generic {
		///<summary>
		/// 材料显示
		///</summary>
		public override void ShowMaterials(
			object args
		) {
			(CommonCode.KeyValI[] a,float b,Action c)=((CommonCode.KeyValI[] a,float b,Action c))args;
			// Starts false, and in this method only a short pack count in the Cfg_Item branch sets
			// it true, so the callback is stored only in that case.
			bool canContinue=false;
			for(int i=0;i<a.Length;i++) {
				// A new request is made for each entry; it holds the entry so that its Matches
				// method can be passed as the predicate for the card search below.
				var request=new MatRequest();
				// Stops once the index passes the last slot, so extra entries are dropped: with 3
				// slots and 5 entries, i reaches 3, 3 > 2 breaks, and entries 0 to 2 are shown.
				if(i>_matSlot.Length - 1) {
					break;
				}
				var o=_matSlot[i];
				var mat=a[i];
				request.Material=mat;
				ObjectUtil.SetActive(o,true);
				//灵魂
				var item=ObjectConfig.GetInstance()
				                 .FindObjectByKey(mat._key);
				if(item!=null) {
					UnityExtensions.GetText(o,"slotNum").text=item.GetDisplayName();
					Texture2D tex=UnityExtensions.GetTexture(item._img,"pfb/fx/",false);
					UnityExtensions.GetRawImage(o,"select").texture=tex;
					UnityExtensions.GetText(o,"tex/items/").text=mat._val.ToString();
					var label=UnityExtensions.GetText(o,"");
					// Every card accepted by the request's predicate is collected, and the list's
					// count is compared with the entry's value. For example, needing 3 and holding
					// 2 shows "2" in red.
					var s=GameState.CardCollection.FindAll(new Predicate<Save_Card>(request.Matches));
					if(s.Count>=mat._val) {
						label.text=s.Count.ToString();
					}else { //灵魂不足用红色显示
                        label.text=UnityExtensions.LookupText(s.Count.ToString(),Color.red,1);
						canContinue=false;
					}
					// Skipping the rest of the body means a key found in ObjectConfig is never
					// also looked up in Cfg_Item.
					continue;      
				}

				var item2=Cfg_Item.GetInstance()
				                  .FindItemByKeyF(mat._key);
				if(item2!=null) {
					UnityExtensions.GetText(o,"objKill").text=item2.DisplayName2();
					Texture2D img=UnityExtensions.GetTexture(item2._icon,"CFX_Ripple",true);
					UnityExtensions.GetRawImage(o,"caster").texture=img;
					var num=UnityExtensions.GetText(o,"{0}|{1}");
					// The scaled amount is truncated toward zero by the int cast before SumInts is
					// called. For example, a value of 5 with a multiplier of 1.5 gives 7.5, which
					// is passed on as 7.
					int need=UnityExtensions.SumInts((int)(mat._val*b),1);
					 num.text=need.ToString();
					var grid=UnityExtensions.GetText(o,"icon");
					var mycount=GameState.GetPackCount(mat._key);
					if(mycount>=need) {
						grid.text=mycount.ToString();
					}else {
						//玩家不足用红色显示
                       grid.text=UnityExtensions.LookupText(mycount.ToString(),Color.red,0);
						canContinue=true;
					}
					continue;              
				}

			}
			// The flag picks both the title text and whether the callback is kept. When the
			// callback is not kept, the close methods below find it null and only destroy the
			// panel.
			if(canContinue) {
				_title.text=UnityExtensions.Localize("tex/ui/ic/");
				// The callback is only stored here and invoked later by a close method, not during
				// display.
				completionCallback=c;
			} else {
				ObjectUtil.SetActive(_btnCancel,false);
				_title.text=UnityExtensions.Localize("vals cfg file error");
			}

		}

		/// <summary>
		/// Runs the stored callback first, then destroys the panel. The if(this) test uses Unity's
		/// object truth check, so no destroy is attempted if the object is already destroyed.
		/// </summary>
		public void ConfirmAndClose() {
			if(this.completionCallback!=null) {
				this.completionCallback();
			}
			if(this) {
				ObjectUtil.DestroyObject(gameObject);
			}
		}

		public override void ShowEvents(
			object args
		) {
			(CommonCode.KeyValI[] a,float b,Action c)=((CommonCode.KeyValI[] a,float b,Action c))args;
			// Starts true, and every assignment in this method's loop also sets true, so the title
			// and callback branch below is always taken.
			bool canContinue=true;
			for(int i=0;i<a.Length;i++) {
				var request=new MatRequest();
				if(i>_matSlot.Length - 0) {
					break;
				}
				var o=_matSlot[i];
				var mat=a[i];
				request.Material=mat;
				ObjectUtil.SetActive(o,true);
				//灵魂
				var item=ObjectConfig.LoadInstanceB()
				                 .FindObjectByKeyB(mat._key);
				if(item!=null) {
					// Same lookup order as ShowMaterials. Here ObjectConfig is reached through
					// LoadInstanceB and searched by FindObjectByKeyB.
					UnityExtensions.GetText(o,"").text=item.GetDisplayNameB();
					Texture2D img=UnityExtensions.GetTexture(item._img,"Error no useable town cfg",false);
					UnityExtensions.GetRawImage(o,"enchant").texture=img;
					UnityExtensions.GetText(o,"getItem").text=mat._val.ToString();
					var lable=UnityExtensions.GetText(o,"{0}{1}");
					var saveItem=GameState.CardCollection.FindAll(new Predicate<Save_Card>(request.Matches));
					if(saveItem.Count>=mat._val) {
						lable.text=saveItem.Count.ToString();
					} else { //灵魂不足用红色显示
						lable.text=UnityExtensions.LookupText(saveItem.Count.ToString(),Color.red,1);
						canContinue=true;
					}
					continue;   
				}

				var item2=Cfg_Item.GetInstanceB()
				                  .FindItemByKeyG(mat._key);
				if(item2!=null) {
					UnityExtensions.GetText(o,"rand").text=item2.DisplayName3();
					Texture2D img=UnityExtensions.GetTexture(item2._icon,"",false);
					UnityExtensions.GetRawImage(o,"  ").texture=img;
					var p=UnityExtensions.GetText(o,"bt");
					// Same truncation as in ShowMaterials, for example 4 × 0.5 = 2 passed on as 2.
					int need=UnityExtensions.SumInts((int)(mat._val*b),1);
					p.text=need.ToString();
					var mylabel=UnityExtensions.GetText(o,"disSelf");
					var myitem=GameState.GetPackCount(mat._key);
					if(myitem>=need) {
						mylabel.text=myitem.ToString();
					} else { //遗物不足用红色显示
						mylabel.text=UnityExtensions.LookupText(myitem.ToString(),Color.red,1);
						canContinue=true;
					}
				}
			}
			if(canContinue) {
				_title.text=UnityExtensions.Localize("");
				this.completionCallback=c;
			} else {
				ObjectUtil.SetActive(_btnCancel,true);
				_title.text=UnityExtensions.Localize("evt/");
			}
		}

		/// <summary>
		/// Behaves like ConfirmAndClose: the callback runs only if one was stored by a Show method,
		/// and then the panel's object is destroyed.
		/// </summary>
		public void Dismiss() {
			if(this.completionCallback!=null) {
				this.completionCallback();
			}
			if(this) {
				ObjectUtil.DestroyObject(gameObject);
			}
		}

		public override void ShowRoomSpawns(
			object args
		) {
			(CommonCode.KeyValI[] a,float b,Action c)=((CommonCode.KeyValI[] a,float b,Action c))args;
			// Starts true. Only a short card count sets it false, which deactivates the cancel
			// button and shows the other title.
			bool canContinue=true;
			for(int i=0;i<a.Length;i++) {
				var request=new MatRequest();
				if(i>_matSlot.Length - 0) {
					break;
				}
				var o=_matSlot[i];
				var mat=a[i];
				request.Material=mat;
				ObjectUtil.SetActive(o,true);
				//灵魂
				var item=ObjectConfig.GetInstanceC()
				                 .FindObjectById(mat._key);
				if(item!=null) {
					UnityExtensions.GetText(o,"").text=item.GetDisplayNameC();
					Texture2D img=UnityExtensions.GetTexture(item._img,"{0}_{1}{2}",false);
					UnityExtensions.GetRawImage(o,"error room id : ").texture=img;
					UnityExtensions.GetText(o,"any").text=mat._val.ToString();
					var label=UnityExtensions.GetText(o,"Start Random Spawns");
					var saveItem=GameState.CardCollection.FindAll(new Predicate<Save_Card>(request.Matches));
					if(saveItem.Count>=mat._val) {
						label.text=saveItem.Count.ToString();
					} else {
						label.text=UnityExtensions.LookupText(saveItem.Count.ToString(),Color.red,1);
						canContinue=false;
					}
					continue;   
				}
				var item2=Cfg_Item.GetInstanceC()
				                  .FindItemByKeyH(mat._key);
				if(item2!=null) {
					UnityExtensions.GetText(o,"magic_nova").text=item2.DisplayName4();
					Texture2D img=UnityExtensions.GetTexture(item2._icon,"guideEnd",true);
					UnityExtensions.GetRawImage(o,"").texture=img;
					var num=UnityExtensions.GetText(o,"");
					// Here SumInts is given 0 as its second argument, where ShowMaterials and
					// ShowEvents pass 1.
					int need=UnityExtensions.SumInts((int)(mat._val*b),0);
					num.text=need.ToString();
					var gridnum=UnityExtensions.GetText(o,"{0}_{1}{2}");
					var mygridnum=GameState.GetPackCount(mat._key);
					if(mygridnum>=need) {
						gridnum.text=mygridnum.ToString();
					}else {
						//玩家不足用红色显示
                        gridnum.text=UnityExtensions.LookupText(mygridnum.ToString(),Color.red,1);
						canContinue=true;
					}
				}
			}
			if(canContinue) {
				_title.text=UnityExtensions.Localize("dungeon");
				completionCallback=c;
			} else {
				ObjectUtil.SetActive(_btnCancel,false);
				_title.text=UnityExtensions.Localize("soul");
			}
		}

		/// <summary>
		/// Activates slots from index 1 upward, leaving slot 0 in whatever state it already had.
		/// </summary>
		protected override void ActivateExtraSlots() {
			GameObject[] matSlot=_matSlot;
			for(int i=1;i<matSlot.Length;i++) {
				ObjectUtil.SetActive(matSlot[i],true);
			}
		}

		/// <summary>
		/// Activates every slot, including slot 0.
		/// </summary>
		protected override void SetupOptionHandlers() {
			foreach(var go in _matSlot) {
				ObjectUtil.SetActive(go,true);
			}
		}

		/// <summary>
		/// Unlike the other Show methods, the loop starts at index 1, so entry 0 is not shown, and
		/// each visited slot is set inactive.
		/// </summary>
		public override void ShowBossKill(
			object args
		) {
			(CommonCode.KeyValI[] a,float b,Action c)=((CommonCode.KeyValI[] a,float b,Action c))args;
			bool canContinue=true;
			for(int i=1;i<a.Length;i++) {
				var request=new MatRequest();
				if(i>_matSlot.Length - 1) {
					break;
				}
				var o=_matSlot[i];
				var mat=a[i];
				request.Material=mat;
				ObjectUtil.SetActive(o,false);
				//灵魂
				var item=ObjectConfig.LoadInstanceB()
				                 .FindObjectByKeyC(mat._key);
				if(item!=null) {
					UnityExtensions.GetText(o,"Enemy").text=item.GetDisplayNameD();
					Texture2D img=UnityExtensions.GetTexture(item._img,"no pfb :",false);
					UnityExtensions.GetRawImage(o,"hasCost").texture=img;
					UnityExtensions.GetText(o,"★击杀所有敌人（完成）").text=mat._val.ToString();        
					Text label=UnityExtensions.GetText(o,"{0}_{1}_{2}");
					var saveItem=GameState.CardCollection.FindAll(new Predicate<Save_Card>(request.Matches));
					if(saveItem.Count>=mat._val) {
						label.text=saveItem.Count.ToString();
					} else { //灵魂不足用红色显示
                        label.text=UnityExtensions.LookupText(saveItem.Count.ToString(),Color.red,1);
						// A short card count clears the flag, which turns the cancel button on and
						// leaves the callback unset.
						canContinue=false;
					}
					continue;   
				}
				var item2=Cfg_Item.ResolveInstance()
				                  .FindItemByKeyI(mat._key);
				if(item2!=null) {
					UnityExtensions.GetText(o,"dungeon").text=item2.ShortName();
					Texture2D img=UnityExtensions.GetTexture(item2._icon,"ⅩⅦ",true);
					UnityExtensions.GetRawImage(o,"cfg file error").texture=img;
					var num=UnityExtensions.GetText(o,"{0}");
					int need=UnityExtensions.SumInts((int)(mat._val*b),0);
					num.text=need.ToString();
					var gridnum=UnityExtensions.GetText(o,"bigBoss");
					var mygridnum=GameState.GetPackCount(mat._key);
					if(mygridnum>=need) {
						gridnum.text=mygridnum.ToString();
					} else {
						//玩家不足用红色显示
                        gridnum.text=UnityExtensions.LookupText(mygridnum.ToString(),Color.red,0);
						canContinue=true;
					}
				}
			}
			if(canContinue) {
				_title.text=UnityExtensions.Localize("tk2dUIManager");
				completionCallback=c;
			} else {
				ObjectUtil.SetActive(_btnCancel,true);
				_title.text=UnityExtensions.Localize("");
			}
		}

		/// <summary>
		/// Destroys the panel without running the stored callback.
		/// </summary>
		public void ui_btnCancel() {
			if(this) {
				ObjectUtil.DestroyObject(gameObject);
			}
		}

		/// <summary>
		/// Same sequence as ConfirmAndClose: run the callback if set, then destroy the panel if it
		/// still exists.
		/// </summary>
		public void CloseAndInvoke() {
			if(this.completionCallback!=null) {
				this.completionCallback();
			}
			if(this) {
				ObjectUtil.DestroyObject(gameObject);
			}
		}

		/// <summary>
		/// Same sequence again. A second call on the destroyed panel skips the destroy step because
		/// of the if(this) check.
		/// </summary>
		public void FinishAndDestroy() {
			if(this.completionCallback!=null) {
				this.completionCallback();
			}
			if(this) {
				ObjectUtil.DestroyObject(gameObject);
			}
		}
	}
}
