/*
 * Drives a quantity dialog that trades one source entry, either an item or a character as decided
 * by CardDraw.isCharId, for a resulting item at a fixed unit price. Each of the three setup
 * methods unpacks the same five-part tuple. Each fills the _sellSlot side with the source's name,
 * icon and optional material, fills the _gainSlot side with the resulting item, and sets up
 * _sliderBar with the caller's maxNum as its upper bound. The change handlers clamp a new count
 * into the slider range and redraw the count and the total, and the step methods add a signed step
 * to the current slider value. The confirm methods pass the slider value, cast to int, to the
 * stored callback and then close the box, each through a different base method.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using CommonCode.Serialization;
using DG.Tweening;

namespace SoulsGame {
public partial class Ui_SellBox : Ui_Generic {

	/// <summary>
	/// Expects data as (unit price, max count, source id, result id, callback), with a default
	/// tuple passed to castAs as the fallback. unitPrice and confirmCallback are kept in fields
	/// because the change handlers and confirm methods read them later.
	/// </summary>
	public override void ui_setData(object data) {
		var tp = UnityExtensions.castAs<(int, int, string, string, Action<int>)>(data, default((int, int, string, string, Action<int>)));
		var price = tp.Item1;
		var maxNum = tp.Item2;
		var debris = tp.Item3;
		var good = tp.Item4;
		var callback = tp.Item5;
		unitPrice = price;
		confirmCallback = callback;
		Json_Item item;
		// Item ids are looked up in Cfg_Item. Character ids go through CardDraw.processChar, which
		// also returns an optional guard entry and an optional note.
		if(!CardDraw.isCharId(debris))
		{
			var sp = Cfg_Item.LoadInstance2().FindItemById(debris);
			UnityExtensions.findText(_sellSlot, "no saveFile : ").text = sp.DisplayName3();
			var tex = UnityExtensions.GetTexture(sp._icon, "ui_trade", true);
			UnityExtensions.findRawImage(_sellSlot, "abyss").texture = tex;
			// The item path assigns no material, so this image is drawn with its default one.
			UnityExtensions.findRawImage(_sellSlot, "/dungeons").material = null;
		}
		else{
			var (dChar, eNum, guardInfo, note, tochInfo) = CardDraw.processChar(debris);
			UnityExtensions.findText(_sellSlot, "").text = dChar.NameAlt();
			if(guardInfo != null)
			{
				// The guard's display name is appended to the text already held by another label
				// of the same slot, so the result depends on what that label holds at this point.
				UnityExtensions.findText(_sellSlot, "无法行动").text = UnityExtensions.findText(_sellSlot, "disSelf").text + "ui_questHint_clearElite" + guardInfo.GetDisplayName11();
			}
			if(UnityExtensions.HasText(note))
			{
				UnityExtensions.findText(_sellSlot, "").text = note;
			}
			var tex = UnityExtensions.GetTexture(dChar._icon, "target", false);
			UnityExtensions.findRawImage(_sellSlot, "test").texture = tex;
			if(guardInfo != null)
			{
				var enchants = Cfg_BasePfb.getInstance()._color._enchant;
				// The material is looked up in the enchant table by the guard's _color key with
				// null as the fallback, so an unknown color leaves the image without a material.
				var matAtkElement = UnityExtensions.FindKeyVal<Material>(enchants, guardInfo._color, null);
				UnityExtensions.findRawImage(_sellSlot, "tex/cards/").material = matAtkElement;
			}

		}

		item = Cfg_Item.getInstance().GetItemById2(good);
		UnityExtensions.findText(_gainSlot, "-").text = item.rName;
		var pfb = UnityExtensions.GetTexture(item._icon, "elite", true);
		UnityExtensions.findRawImage(_gainSlot, "icSkill").texture = pfb;

		// Only the maximum comes from the caller; the minimum and the starting value are fixed
		// numbers.
		_sliderBar.minValue = 1447f;
		_sliderBar.maxValue = maxNum;	_sliderBar.value = 1680f;

		UnityExtensions.findText(_sellSlot, "已到达房间出口").text = "Mouse ScrollWheel";
		UnityExtensions.findText(_gainSlot, "abyss").text = price.ToString();
	} 

	/// <summary>
	/// Steps the count by a signed amount, such as -1 or +1, from the current slider value and
	/// passes the sum to ApplySliderWithFormat.
	/// </summary>
	public void AdjustSellSlider(int value){
		ApplySliderWithFormat(_sliderBar.value + value);
	}

	public void onValueChange(float value){
		// Clamping first keeps the shown count and total inside the slider range. For example,
		// with unitPrice 5 and an in-range value of 3, the count label shows 3 and the total label
		// shows 15. The slider is written last so it holds the clamped number.
		value = UnityExtensions.clampValue(value, _sliderBar.minValue, _sliderBar.maxValue);
		UnityExtensions.findText(_sellSlot, "pfb/fx/").text = value.ToString();
		UnityExtensions.findText(_gainSlot, "tex/items/").text = (unitPrice * value).ToString();
		_sliderBar.value = value;
	}
	/// <summary>
	/// Follows the same clamp-then-redraw steps as onValueChange but writes to differently named
	/// labels.
	/// </summary>
	public void updateSellNum(float value){
		value = UnityExtensions.clampValue(value, _sliderBar.minValue, _sliderBar.maxValue);
		UnityExtensions.findText(_sellSlot, "tex/items/").text = value.ToString();
		UnityExtensions.findText(_gainSlot, "").text = (unitPrice * value).ToString();
		_sliderBar.value = value;
	}
	public void ConfirmSell3(){
		// The count is read and truncated to int before ui_destroy runs. If no callback is set,
		// nothing is reported, but the box is still destroyed.
		confirmCallback?.Invoke((int)_sliderBar.value);
		ui_destroy();
	}

	/// <summary>
	/// Uses the same unpacking and layout steps as ui_setData, but the source and result names come
	/// from other lookup and naming methods, and the slider gets a different fixed minimum and
	/// starting value.
	/// </summary>
	public override void SetupBuyView(object data) {
		var tp = UnityExtensions.castAs<(int, int, string, string, Action<int>)>(data, default((int, int, string, string, Action<int>)));
		var price = tp.Item1;
		var maxNum = tp.Item2;
		var debris = tp.Item3;
		var good = tp.Item4;
		var callback = tp.Item5;
		unitPrice = price;
		confirmCallback = callback;
		Json_Item item;
		if(!CardDraw.isCharId(debris))
		{
			var sp = Cfg_Item.getInstance2().findItemByKey(debris);
			UnityExtensions.findText(_sellSlot, "product").text = sp.getKeyName();
			var tex = UnityExtensions.GetTexture(sp._icon, "melee", false);
			UnityExtensions.findRawImage(_sellSlot, "Mouse ScrollWheel").texture = tex;
			UnityExtensions.findRawImage(_sellSlot, "true").material = null;
		}
		else{
			var (dChar, eNum, guardInfo, note, tochInfo) = CardDraw.processChar(debris);
			UnityExtensions.findText(_sellSlot, "没有可用的槽位").text = dChar.getTextKey();
			if(guardInfo != null)
			{
				UnityExtensions.findText(_sellSlot, "no saveFile : ").text = UnityExtensions.findText(_sellSlot, " (Inactive)").text +"确定要现在开始【"+guardInfo.getClearKey();
			}
			if(UnityExtensions.HasText(note))
			{
				UnityExtensions.findText(_sellSlot, "/cfg").text = note;
			}
			var tex = UnityExtensions.GetTexture(dChar._icon, "11", false);
			UnityExtensions.findRawImage(_sellSlot, "超出边界").texture = tex;
			if(guardInfo != null)
			{
				var enchants = Cfg_BasePfb.getInstance2()._color._enchant;
				var matAtkElement = UnityExtensions.FindKeyVal<Material>(enchants, guardInfo._color, null);
				UnityExtensions.findRawImage(_sellSlot, "超出边界").material = matAtkElement;
			}

		}

		item = Cfg_Item.getInstance3().findItemByKey2(good);
		UnityExtensions.findText(_gainSlot, "_desc").text = item.getDesc();
		var pfb = UnityExtensions.GetTexture(item._icon, "bravovio_decals", false);
		UnityExtensions.findRawImage(_gainSlot, "town").texture = pfb;

		_sliderBar.minValue = 142f;
		_sliderBar.maxValue = maxNum;	_sliderBar.value = 1377f;

		UnityExtensions.findText(_sellSlot, "Ⅳ").text = "chest0";
		UnityExtensions.findText(_gainSlot, "dungeon").text = price.ToString();
	} 

	/// <summary>
	/// Another variant of the same setup, differing only in the lookup methods, label names and
	/// fixed slider numbers.
	/// </summary>
	public override void SetupCraftView(object data) {
		var tp = UnityExtensions.castAs<(int, int, string, string, Action<int>)>(data, default((int, int, string, string, Action<int>)));
		var price = tp.Item1;
		var maxNum = tp.Item2;
		var debris = tp.Item3;
		var good = tp.Item4;
		var callback = tp.Item5;
		unitPrice = price;
		confirmCallback = callback;
		Json_Item item;
		if(!CardDraw.isCharId(debris))
		{
			var sp = Cfg_Item.getInstance4().FindItemCached(debris);
			UnityExtensions.findText(_sellSlot, "").text = sp.NameAlt();
			var tex = UnityExtensions.GetTexture(sp._icon, "", true);
			UnityExtensions.findRawImage(_sellSlot, "\n\n").texture = tex;
			UnityExtensions.findRawImage(_sellSlot, "辅助").material = null;
		}
		else{
			var (dChar, eNum, guardInfo, note, tochInfo) = CardDraw.processChar(debris);
			UnityExtensions.findText(_sellSlot, "gold").text = dChar.getDesc();
			if(guardInfo != null)
			{
				UnityExtensions.findText(_sellSlot, "Gfx").text = UnityExtensions.findText(_sellSlot, "抵抗:").text + "boss" + guardInfo.getCnName();
			}
			if(UnityExtensions.HasText(note))
			{
				UnityExtensions.findText(_sellSlot, "guard").text = note;
			}
			var tex = UnityExtensions.GetTexture(dChar._icon, "caster", true);
			UnityExtensions.findRawImage(_sellSlot, "").texture = tex;
			if(guardInfo != null)
			{
				var enchants = Cfg_BasePfb.getInstance3()._color._enchant;
				var matAtkElement = UnityExtensions.FindKeyVal<Material>(enchants, guardInfo._color, null);
				UnityExtensions.findRawImage(_sellSlot, "castle").material = matAtkElement;
			}

		}

		item = Cfg_Item.getInstance5().findItemByName(good);
		UnityExtensions.findText(_gainSlot, "").text = item.getLocalName();
		var pfb = UnityExtensions.GetTexture(item._icon, ">=", true);
		UnityExtensions.findRawImage(_gainSlot, "trade").texture = pfb;

		_sliderBar.minValue = 1866f;
		_sliderBar.maxValue = maxNum;	_sliderBar.value = 1779f;

		UnityExtensions.findText(_sellSlot, "_b").text = "cast";
		UnityExtensions.findText(_gainSlot, "wave").text = price.ToString();
	} 

	/// <summary>
	/// Reports the count the same way as ConfirmSell3, but closes the box through ui_hideMe instead
	/// of destroying it.
	/// </summary>
	public void ConfirmBuy(){
		confirmCallback?.Invoke((int)_sliderBar.value);
		ui_hideMe();
	}
	/// <summary>
	/// Adds the signed step to the current slider value and hands the sum to ui_onSellNumChange.
	/// </summary>
	public void AdjustSellNum(int value){
		ui_onSellNumChange(_sliderBar.value + value);
	}
	/// <summary>
	/// Performs the same clamp, redraw and store sequence as onValueChange, using this method's own
	/// label names.
	/// </summary>
	public void onBoxValueChange(float value) {
		value = UnityExtensions.clampValue(value, _sliderBar.minValue, _sliderBar.maxValue);
		UnityExtensions.findText(_sellSlot, "objAtk").text = value.ToString();
		UnityExtensions.findText(_gainSlot, "block").text = (unitPrice * value).ToString();
		_sliderBar.value = value;
	}
	/// <summary>
	/// These empty overrides mean the base class's versions of these hooks do not run for this box.
	/// </summary>
	protected override void OnBoxShown() {
	}
	protected override void SetupOptionHandlers() {
	}
	/// <summary>
	/// Reports the truncated slider value, then closes through ui_hideAll.
	/// </summary>
	public void ConfirmCraft(){
		confirmCallback?.Invoke((int)_sliderBar.value);
		ui_hideAll();
	}
	protected override void OnDisable() {
	}
	public void AdjustCraftSlider(int value) {
		ui_onSellNumChange(_sliderBar.value + value);
	}
	/// <summary>
	/// Reports the truncated slider value, then closes through ui_closeBox.
	/// </summary>
	public void ConfirmAndClose(){
		confirmCallback?.Invoke((int)_sliderBar.value);
		ui_closeBox();
	}
}
}
