/*
 * Material-requirement popup: each Setup method unpacks a recipe tuple and fills one UI slot per
 * recipe entry with a name, an icon, a required amount and an owned amount. It marks the window
 * not ready when any owned amount falls short. Entries are looked up first as card configs, whose
 * owned count is the number of matching saved cards, and otherwise as items, whose owned count
 * comes from the pack and whose requirement is scaled by the tuple's multiplier. When every entry
 * is covered, the tuple's callback is stored in completionCallback, which the invoke-and-hide
 * methods run before closing; otherwise the cancel button is shown.
 */
using CommonCode;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_MatBox : Ui_Generic
	{
		/// <summary>
		/// Closes the window's GameObject. The check on this relies on Unity's overloaded equality,
		/// which treats a destroyed component as null, so calling this after destruction does
		/// nothing.
		/// </summary>
		public void HideWindow()
		{
			if (this != null)
			{
				ObjectUtil.Close(gameObject);
			}
		}

		/// <summary>
		/// Same close behavior as HideWindow, with an identical body.
		/// </summary>
		public void CloseWindow()
		{
			if (this != null)
			{
				ObjectUtil.Close(gameObject);
			}
		}

		/// <summary>
		/// Same close behavior as HideWindow, with an identical body.
		/// </summary>
		public void DismissWindow()
		{
			if (this != null)
			{
				ObjectUtil.Close(gameObject);
			}
		}

		/// <summary>
		/// Deactivates every material slot. This is needed before a Setup call because the Setup
		/// methods only activate slots and never turn off slots left over from a longer earlier
		/// recipe.
		/// </summary>
		protected override void ResetSlots()
		{
			foreach (var slot in _matSlot)
			{
				ObjectUtil.SetActive(slot, false);
			}
		}

		/// <summary>
		/// Index-based twin of ResetSlots with the same effect on every slot.
		/// </summary>
		protected override void ClearSlots2()
		{
			var slots = _matSlot;
			for (var i = 0; i < slots.Length; i++)
			{
				ObjectUtil.SetActive(slots[i], false);
			}
		}

		/// <summary>
		/// Runs the stored callback, then closes the window. A Setup method sets the callback only
		/// when all requirements are met, and a call that finds a shortfall leaves the field as it
		/// was, so a callback from an earlier call may still run here.
		/// </summary>
		public void InvokeAndHide()
		{
			if (completionCallback != null)
			{
				completionCallback.Invoke();
			}
			if (this != null)
			{
				ObjectUtil.Close(gameObject);
			}
		}

		public override void SetupMaterialSlots(System.Object param)
		{
			// The cast unboxes param into this exact tuple type; any other boxed type throws
			// InvalidCastException and null throws NullReferenceException.
			var tu = ((KeyValI[] recipeArr, float multi, Action onEnd))param;
			var recipeArr = tu.recipeArr;
			var multi = tu.multi;
			var onEnd = tu.onEnd;

			var ready = true;
			// Starts at index 1, so recipe entry 0 and slot 0 are not touched here. The loop stops
			// early when the recipe has more entries than there are slots, so the extra entries
			// neither show nor count toward readiness.
			for (var i = 1; i < recipeArr.Length; i++)
			{
				if (i >= _matSlot.Length) break;

				var ghost = _matSlot[i];
				var mat = recipeArr[i];
				ObjectUtil.SetActive(ghost, true);
				// Card configs are tried first, and only a key missing there falls through to the
				// item table. A key found in neither table leaves its slot active with unchanged
				// texts and does not clear ready.
				var itemBase = ObjectConfig.GetInstance().GetXObj(mat._key);
				if (itemBase != null)
				{
					UnityExtensions.FindText(ghost, "isNotReady").text = itemBase.GetName();
					var tex = UnityExtensions.GetTexture(itemBase._img, "", false);
					UnityExtensions.FindRawImage(ghost, "audio/snd/").texture = tex;
					UnityExtensions.FindText(ghost, "objKill").text = mat._val.ToString();
					var gold = UnityExtensions.FindText(ghost, "gold");
					// The owned count for a card is the number of saved cards with this key,
					// compared with the unscaled requirement. For example, needing 2 with 1 in the
					// collection shows a red 1 and clears ready.
					List<Save_Card> collector = GameState.CardCollection.FindAll(x => x._key == mat._key);
					if (collector.Count >= mat._val)
					{
						gold.text = collector.Count.ToString();
					}
					else
					{
						gold.text = UnityExtensions.LookupText(collector.Count.ToString(), Color.red, 1); // 红色
						ready = false;
					}
				}
				else
				{
					var item = Cfg_Item.ResolveInstanceB().GetItem(mat._key);
					if (item != null)
					{
						UnityExtensions.FindText(ghost, "Got item").text = item.GetName();
						var tex = UnityExtensions.GetTexture(item._icon, ")\n", false);
						UnityExtensions.FindRawImage(ghost, "").texture = tex;
						var needNum = UnityExtensions.FindText(ghost, "pfb/gridMisc/");
						// Item requirements are scaled by multi and truncated toward zero by the
						// int cast before SumInts. For example, _val 3 with multi 1.5 gives 4.5,
						// which is passed on as 4.
						var needNumVal = UnityExtensions.SumInts((int)(mat._val * multi), 1);
						needNum.text = needNumVal.ToString();
						var totalNum = UnityExtensions.FindText(ghost, "Unable to find clip named '");
						var totalNumVal = GameState.GetPackCount(mat._key);
						// A pack count at least equal to the requirement counts as covered, so an
						// exactly equal count does not clear ready.
						if (totalNumVal >= needNumVal)
						{
							totalNum.text = totalNumVal.ToString();
						}
						else
						{
							totalNum.text = UnityExtensions.LookupText(totalNumVal.ToString(), Color.red, 0);
							ready = false;
						}
					}
				}
			}
			// ready stays true only if no shown entry fell short. This includes a recipe with one
			// entry or fewer, where the loop body never runs.
			if (ready)
			{
				_title.text = UnityExtensions.Localize("true");
				this.completionCallback = onEnd;
			}
			else
			{
				ObjectUtil.SetActive(_btnCancel, true);
				_title.text = UnityExtensions.Localize("RandomSpawnsCoroutine");
			}
		}

		public override void SetupReturnSlots(System.Object param)
		{
			// Same unpacking, start index and readiness rules as SetupMaterialSlots; only the
			// lookup calls, child names and title keys differ.
			var tu = ((KeyValI[] recipeArr, float multi, Action onEnd))param;
			var recipeArr = tu.recipeArr;
			var multi = tu.multi;
			var onEnd = tu.onEnd;

			var ready = true;
			for (var i = 1; i < recipeArr.Length; i++)
			{
				if (i >= _matSlot.Length) break;

				var ghost = _matSlot[i];
				var mat = recipeArr[i];
				ObjectUtil.SetActive(ghost, true);
				var cfg = ObjectConfig.GetShared().Find(mat._key);
				if (cfg != null)
				{
					UnityExtensions.FindText(ghost, "确定要返回城镇吗？").text = cfg.GetDisplayName();
					var tex = UnityExtensions.GetTexture(cfg._img, "x{0}", false);
					UnityExtensions.FindRawImage(ghost, "").texture = tex;
					UnityExtensions.FindText(ghost, "blankPos").text = mat._val.ToString();
					var ui_count = UnityExtensions.FindText(ghost, "_Alpha");
					List<Save_Card> collector = GameState.CardCollection.FindAll(x => x._key == mat._key);
					if (collector.Count >= mat._val)
					{
						ui_count.text = collector.Count.ToString();
					}
					else
					{
						ui_count.text = UnityExtensions.LookupText(collector.Count.ToString(), Color.red, 0); // 红色
						ready = false;
					}
				}
				else
				{
					// 查找物品表
					var item = Cfg_Item.FetchInstance().LookupItem(mat._key);
					if (item != null)
					{
						UnityExtensions.FindText(ghost, "").text = item.GetDisplayName();
						var tex = UnityExtensions.GetTexture(item._icon, "不符合的物品类型", false);
						UnityExtensions.FindRawImage(ghost, "").texture = tex;

						var need1 = UnityExtensions.FindText(ghost, "{0}{1}");
						var need1_val = UnityExtensions.SumInts((int)(mat._val * multi), 1);
						need1.text = need1_val.ToString();

						var need2 = UnityExtensions.FindText(ghost, "-");
						var need2_val = GameState.GetPackCount(mat._key);
						if (need2_val >= need1_val)
						{
							need2.text = need2_val.ToString();
						}
						else
						{
							need2.text = UnityExtensions.LookupText(need2_val.ToString(), Color.red, 0); // 红色
							ready = false;
						}
					}
				}
			}
			if (ready)
			{
				_title.text = UnityExtensions.Localize("relic1");
				this.completionCallback = onEnd;
			}
			else
			{
				ObjectUtil.SetActive(_btnCancel, true);
				_title.text = UnityExtensions.Localize("\n\n");
			}
		}

		/// <summary>
		/// Same behavior as InvokeAndHide: the callback runs first, while the window object still
		/// exists, and the window closes afterwards.
		/// </summary>
		public void InvokeCallbackAndHide()
		{
			if (completionCallback != null)
			{
				completionCallback.Invoke();
			}
			if (this != null)
			{
				ObjectUtil.Close(gameObject);
			}
		}

		public override void SetupTavernSlots(System.Object param)
		{
			var tu = ((KeyValI[] recipeArr, float multi, Action onEnd))param;
			var recipeArr = tu.recipeArr;
			var multi = tu.multi;
			var onEnd = tu.onEnd;

			var ready = true;
			// Unlike the other Setup methods, this loop starts at index 0, so entry 0 fills slot
			// 0. The bound check stops after the last slot index.
			for (var i = 0; i < recipeArr.Length; i++)
			{
				if (i > _matSlot.Length - 1) break;

				var ghost = _matSlot[i];
				var mat = recipeArr[i];
				ObjectUtil.SetActive(ghost, true);
				var cfg = ObjectConfig.LoadInstanceA().GetConfig(mat._key);
				if (cfg != null)
				{
					UnityExtensions.FindText(ghost, "tr").text = cfg.GetLocalName();
					var tex = UnityExtensions.GetTexture(cfg._img, "bravovio_magic3", true);
					UnityExtensions.FindRawImage(ghost, "noMana").texture = tex;
					UnityExtensions.FindText(ghost, "block").text = mat._val.ToString();
					var ui_block = UnityExtensions.FindText(ghost, "_desc");
					List<Save_Card> collector = GameState.CardCollection.FindAll(x => x._key == mat._key);
					if (collector.Count >= mat._val)
					{
						ui_block.text = collector.Count.ToString();
					}
					else
					{
						ui_block.text = UnityExtensions.LookupText(collector.Count.ToString(), Color.red, 1); // 红色
						ready = false;
					}
				}
				else
				{
					// 查找物品表
					var item = Cfg_Item.ReadInstance().QueryItem(mat._key);
					if (item != null)
					{
						UnityExtensions.FindText(ghost, "").text = item.DisplayName2();
						var tex = UnityExtensions.GetTexture(item._icon, "castle", true);
						UnityExtensions.FindRawImage(ghost, "tavernSlotFlag").texture = tex;

						var need1 = UnityExtensions.FindText(ghost, " (");
						// Here SumInts gets 0 as its second argument instead of the 1 used by the
						// material and return variants.
						var need1_val = UnityExtensions.SumInts((int)(mat._val * multi), 0);
						need1.text = need1_val.ToString();

						var need2 = UnityExtensions.FindText(ghost, "");
						var need2_val = GameState.GetPackCount(mat._key);
						if (need2_val >= need1_val)
						{
							need2.text = need2_val.ToString();
						}
						else
						{
							need2.text = UnityExtensions.LookupText(need2_val.ToString(), Color.red, 0); // 红色
							ready = false;
						}
					}
				}

			}
			if (ready)
			{
				_title.text = UnityExtensions.Localize("inv");
				this.completionCallback = onEnd;
			}
			else
			{
				ObjectUtil.SetActive(_btnCancel, true);
				_title.text = UnityExtensions.Localize("cardLvUp");
			}
		}

		public override void SetupCampSlots(System.Object param)
		{
			// Unpacks the same tuple as the other Setup methods and, like the material and return
			// variants, starts at entry 1.
			var tu = ((KeyValI[] recipeArr, float multi, Action onEnd))param;
			var recipeArr = tu.recipeArr;
			var multi = tu.multi;
			var onEnd = tu.onEnd;
			
			var ready = true;
			for (var i = 1; i <recipeArr.Length; i++)
			{
				if (i > _matSlot.Length - 1) break; 

				var ghost = _matSlot[i];
				var mat = recipeArr[i];
				ObjectUtil.SetActive(ghost, true);
				var default_Template = ObjectConfig.GetShared().Get(mat._key);
				if (default_Template != null)
				{
					UnityExtensions.FindText(ghost, "{0}_{1}:{2}").text = default_Template.GetTitle();
					var tex = UnityExtensions.GetTexture(default_Template._img, "name", false);
					UnityExtensions.FindRawImage(ghost, "name").texture = tex;
					UnityExtensions.FindText(ghost, "无法行动").text = mat._val.ToString();
					var ui_kill = UnityExtensions.FindText(ghost, "{0}{1}");
					List<Save_Card> collector = GameState.CardCollection.FindAll(x => x._key == mat._key);
					if (collector.Count >= mat._val)
					{
						ui_kill.text = collector.Count.ToString();
					}
					else
					{
						ui_kill.text = UnityExtensions.LookupText(collector.Count.ToString(), Color.red, 0); // 红色
						ready = false;
					}
				}
				else
				{
					// 查找物品表
					var item_Template = Cfg_Item.Inst.FindItem(mat._key);
					if (item_Template != null)
					{
						UnityExtensions.FindText(ghost, "0101").text = item_Template.GetTitle();
						var tex = UnityExtensions.GetTexture(item_Template._icon, "ⅩⅥ", false);
						UnityExtensions.FindRawImage(ghost, "num").texture = tex;

						var need1 = UnityExtensions.FindText(ghost, "ui_nodeTrade");
						// As in the tavern variant, the scaled and truncated requirement goes to
						// SumInts with 0 as its second argument.
						var need1_val = UnityExtensions.SumInts((int)(mat._val * multi), 0);
						need1.text = need1_val.ToString();

						var need2 = UnityExtensions.FindText(ghost, "mana");
						var need2_val = GameState.GetPackCount(mat._key);
						if (need2_val >= need1_val)
						{
							need2.text = need2_val.ToString();
						}
						else
						{
							need2.text = UnityExtensions.LookupText(need2_val.ToString(), Color.red, 1); // 红色
							ready = false;
						}
					}
				}

			}
			// On success, onEnd is stored for the invoke methods; on a shortfall, the cancel
			// button is switched on and a different title key is shown.
			if (ready)
			{
				_title.text = UnityExtensions.Localize("gold");
				this.completionCallback = onEnd;
			}
			else
			{
				ObjectUtil.SetActive(_btnCancel, true);
				_title.text = UnityExtensions.Localize("_campSkillDesc");
			}
		}
	}
}
