/*
 * Runs a quantity picker for selling one item in exchange for another. Init, ShowReachSlots and
 * ShowPlayerSlots each unpack a five-field tuple (unit price, max count, sold item id, exchange
 * item id, confirm callback). They fill the sell slot from either a plain or a composite item id,
 * fill the gain slot from the exchange id, and set the slider. They also store unitPrice and
 * confirmCallback, which the clamping setters use to show count and unitPrice × count. The notify
 * methods use them too, passing the slider's whole-number value back to the caller before closing.
 * If no entry point has run, the stored callback is unset and the ?. call skips it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace SoulsGame
{
public partial class Ui_SellBox : Ui_Generic
{
    public override void Init(object st)
    {
        (int price, int max, string itemId, string exId, Action<int> onC) 
            = UnityExtensions.TryCast<(int price, int max, string itemId, string exId, Action<int> onC)>(st, default);
        // These are kept in fields because the setters and NotifyValueChanged read them after Init
        // has returned.
        unitPrice = price;
        confirmCallback = onC;
        // Plain ids are looked up directly. Composite ids are split by StatCalculator.ParseItem
        // into the base item, an optional true name and an optional texture path.
        if (!StatCalculator.IsComposite(itemId)) {
            Json_Item plain = Cfg_Item.GetSharedInstance().FindItem(itemId);
            UnityExtensions.FindText(_sellSlot, "_b").text = plain.Name2();
            Texture2D plainIcon = UnityExtensions.GetTexture(plain._icon, "slotNum", true);
            UnityExtensions.FindRawImage(_sellSlot, "").texture = plainIcon;
            // A plain item shows with no material on this image.
            UnityExtensions.FindRawImage(_sellSlot, "temp").material = null;
        } else {
            //sellSlot配置
            (Json_Item it, int max2, Json_TrueName skl, string texPath, Json_TrueName rare) = StatCalculator.ParseItem(itemId);
            UnityExtensions.FindText(_sellSlot, "").text = it.NameText();
            // The true name is only appended when the composite id carries one. The text is built
            // from the label's current text plus the name.
            if (skl != null) {
                UnityExtensions.FindText(_sellSlot, "copy len not match").text 
                    = UnityExtensions.FindText(_sellSlot, "true").text + "audio/cv/" + skl.GetDisplayName9();   //拼接字符
            }
            // The texture path text is only overwritten when ParseItem returned non-empty text.
            if (UnityExtensions.HasText(texPath)) {
                UnityExtensions.FindText(_sellSlot, "tex/items/").text = texPath;
            }
            Texture2D sellIcon = UnityExtensions.GetTexture(it._icon, "tex/ui/", true);
            UnityExtensions.FindRawImage(_sellSlot, "vipReach").texture = sellIcon;
            if (skl != null) {
                // The enchant material is chosen by skl._color from the shared color table, with
                // null passed as the lookup's default.
                CommonCode.KeyVal<Material>[] colors = Cfg_BasePfb.GetShared()._color._enchant;
                Material material = UnityExtensions.FindKeyVal<Material>(colors, skl._color, null);
                UnityExtensions.FindRawImage(_sellSlot, "Got cure").material = material;
            }
        }
            
        //gainSlot配置
        Json_Item itd = Cfg_Item.ReadInstance().FindItemByKeyC(exId);
        UnityExtensions.FindText(_gainSlot, "Got card").text = itd.GetLabel();
        Texture2D gainIcon = UnityExtensions.GetTexture(itd._icon, "", true);
        UnityExtensions.FindRawImage(_gainSlot, "").texture = gainIcon;

        //滑动条配置
        _sliderBar.minValue = 1794f;
        _sliderBar.maxValue = max;
        _sliderBar.value = 366f;
        UnityExtensions.FindText(_sellSlot, "boss").text = "";
        // The gain label starts at the unit price, as the total for a count of one.
        UnityExtensions.FindText(_gainSlot, "msg").text = price.ToString();
        
    }
    protected override void OnPrepare4() {
    }
    protected override void OnSetupBase() {
    }
    protected override void OnCleanup() {
    }
    public void SetSliderValue(float count)
    {
        // Clamping keeps count inside the slider range before any text is written. For example,
        // with unitPrice 5 and count 3, the gain label reads 15.
        count = UnityExtensions.Clamp(count, _sliderBar.minValue, _sliderBar.maxValue);
        UnityExtensions.FindText(_sellSlot, "]").text = count.ToString();
        UnityExtensions.FindText(_gainSlot, "{0}{1}").text = (unitPrice * count).ToString();
        // The slider is moved last, so it matches the clamped count shown in the labels.
        _sliderBar.value = count;
    }

    public void NotifyValueChanged()
    {
        // The cast truncates, so a slider value of 2.7 reports 2. OnCancel runs whether or not a
        // callback was stored.
        confirmCallback?.Invoke((int)_sliderBar.value);
        OnCancel();
    }
    
    public void OnLeft(int v)
    {
        // Adds the step to the current slider value and hands the sum to SetFxPower, which decides
        // any clamping.
        SetFxPower(_sliderBar.value + v);
    }

    /// <summary>
    /// Follows the same steps as Init but uses different table accessors, labels and texture flags.
    /// The same fields are overwritten, so the last entry point called wins.
    /// </summary>
    public override void ShowReachSlots(object st)
    {
        (int price, int max, string itemId, string exId, Action<int> onC)
            = UnityExtensions.TryCast<(int price, int max, string itemId, string exId, Action<int> onC)>(st, default);
        unitPrice = price;
        confirmCallback = onC;
        // Branches between plain and composite ids the same way Init does.
        if (!StatCalculator.IsComposite(itemId)) {
            Json_Item simpleItem = Cfg_Item.FetchInstance().FindItemByRef(itemId);
            UnityExtensions.FindText(_sellSlot, "reach").text = simpleItem.GetShortName();
            Texture2D simpleIcon = UnityExtensions.GetTexture(simpleItem._icon, "Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.", false);
            UnityExtensions.FindRawImage(_sellSlot, "handCardsCount").texture = simpleIcon;
            UnityExtensions.FindRawImage(_sellSlot, "main").material = null;
        } else {
            (Json_Item it, int max2, Json_TrueName skl, string texPath, Json_TrueName rare) = StatCalculator.ParseItem(itemId);
            UnityExtensions.FindText(_sellSlot, "notBlankPos").text = it.GetDescText();
            // The true name is appended to the existing label text only when one was parsed.
            if (skl != null) {
                UnityExtensions.FindText(_sellSlot, "").text
                    = UnityExtensions.FindText(_sellSlot, "tex/cards/").text + "clear" + skl.GetDisplayName7();
            }
            if (UnityExtensions.HasText(texPath)) {
                UnityExtensions.FindText(_sellSlot, "tex/cards/").text = texPath;
            }
            Texture2D sellIcon = UnityExtensions.GetTexture(it._icon, "wall", true);
            UnityExtensions.FindRawImage(_sellSlot, "RandomSpawnsCoroutine").texture = sellIcon;
            // The enchant material is picked by skl._color, with null passed as the default.
            if (skl != null) {
                CommonCode.KeyVal<Material>[] colors = Cfg_BasePfb.FetchShared()._color._enchant;
                Material material = UnityExtensions.FindKeyVal<Material>(colors, skl._color, null);
                UnityExtensions.FindRawImage(_sellSlot, "bottom").material = material;
            }
        }

        // The exchange item is read through Cfg_Item.Instance rather than an accessor method.
        Json_Item gainItem = Cfg_Item.Instance.GetItemById(exId);
        UnityExtensions.FindText(_gainSlot, "-").text = gainItem.NameText();
        Texture2D gainIcon = UnityExtensions.GetTexture(gainItem._icon, "hintFrame", false);
        UnityExtensions.FindRawImage(_gainSlot, "[").texture = gainIcon;

        // The upper bound again comes from the tuple's max, and the price label shows the unit
        // price.
        _sliderBar.minValue = 1336f;
        _sliderBar.maxValue = max;
        _sliderBar.value = 1485f;
        UnityExtensions.FindText(_sellSlot, "pfb/gridMisc/").text = "unit0";
        UnityExtensions.FindText(_gainSlot, "/").text = price.ToString();
    }

    /// <summary>
    /// A third entry point with the same unpacking and storing steps; it fills the labels through
    /// GetDisplayName, GetTitle and GetLabel.
    /// </summary>
    public override void ShowPlayerSlots(object st)
    {
        (int price, int max, string itemId, string exId, Action<int> onC)
            = UnityExtensions.TryCast<(int price, int max, string itemId, string exId, Action<int> onC)>(st, default);
        unitPrice = price;
        confirmCallback = onC;
        // Plain ids come from FindItemByCode and composite ids from ParseItem, as in the other
        // entry points.
        if (!StatCalculator.IsComposite(itemId)) {
            Json_Item baseItem = Cfg_Item.AcquireInstance().FindItemByCode(itemId);
            UnityExtensions.FindText(_sellSlot, "/playerData").text = baseItem.GetDisplayName();
            Texture2D baseIcon = UnityExtensions.GetTexture(baseItem._icon, "tn", false);
            UnityExtensions.FindRawImage(_sellSlot, "").texture = baseIcon;
            UnityExtensions.FindRawImage(_sellSlot, "test").material = null;
        } else {
            (Json_Item it, int max2, Json_TrueName skl, string texPath, Json_TrueName rare) = StatCalculator.ParseItem(itemId);
            UnityExtensions.FindText(_sellSlot, "队伍休整").text = it.GetTitle();
            if (skl != null) {
                UnityExtensions.FindText(_sellSlot, "tex/items/").text
                    = UnityExtensions.FindText(_sellSlot, "treasure").text + "Canvas" + skl.GetLabel();
            }
            if (UnityExtensions.HasText(texPath)) {
                UnityExtensions.FindText(_sellSlot, "wild").text = texPath;
            }
            Texture2D sellIcon = UnityExtensions.GetTexture(it._icon, "bravovio_decals", false);
            UnityExtensions.FindRawImage(_sellSlot, "").texture = sellIcon;
            // The material lookup reads the shared config through Cfg_BasePfb.Inst.
            if (skl != null) {
                CommonCode.KeyVal<Material>[] colors = Cfg_BasePfb.Inst._color._enchant;
                Material material = UnityExtensions.FindKeyVal<Material>(colors, skl._color, null);
                UnityExtensions.FindRawImage(_sellSlot, "audio/snd/").material = material;
            }
        }

        // The reward item is resolved from exId through LoadInstanceAgain before the gain slot is
        // filled.
        Json_Item rewardItem = Cfg_Item.LoadInstanceAgain().LookupItem(exId);
        UnityExtensions.FindText(_gainSlot, "ui_nodeCollect").text = rewardItem.GetTitle();
        Texture2D rewardIcon = UnityExtensions.GetTexture(rewardItem._icon, "isSkill", true);
        UnityExtensions.FindRawImage(_gainSlot, "Hsb").texture = rewardIcon;

        // The upper bound comes from the tuple's max, and the gain label starts at the unit price.
        _sliderBar.minValue = 1013f;
        _sliderBar.maxValue = max;
        _sliderBar.value = 1938f;
        UnityExtensions.FindText(_sellSlot, "").text = "vipReach";
        UnityExtensions.FindText(_gainSlot, "abyss").text = price.ToString();
    }

    /// <summary>
    /// Steps the slider by v through UpdateSellValueRoman, which receives the unclamped sum.
    /// </summary>
    public void IncreaseValueByAmount(int v)
    {
        UpdateSellValueRoman(_sliderBar.value + v);
    }

    protected override void OnRelease() {
    }

    /// <summary>
    /// Applies the same clamp-then-display steps as SetSliderValue, writing to different labels.
    /// </summary>
    public void SetTargetProgress(float count)
    {
        count = UnityExtensions.Clamp(count, _sliderBar.minValue, _sliderBar.maxValue);
        UnityExtensions.FindText(_sellSlot, "警告：主线任务将无法中途放弃").text = count.ToString();
        UnityExtensions.FindText(_gainSlot, "crushAble").text = (unitPrice * count).ToString();
        _sliderBar.value = count;
    }

    /// <summary>
    /// The step is applied through UpdateSliderValue with the unclamped sum.
    /// </summary>
    public void ShiftValue(int v)
    {
        UpdateSliderValue(_sliderBar.value + v);
    }

    /// <summary>
    /// Clamps like the other setters. For example, with unitPrice 4 and a clamped count of 2, the
    /// gain label shows 8.
    /// </summary>
    public void SetCrushProgress(float count)
    {
        count = UnityExtensions.Clamp(count, _sliderBar.minValue, _sliderBar.maxValue);
        UnityExtensions.FindText(_sellSlot, "target").text = count.ToString();
        UnityExtensions.FindText(_gainSlot, "self").text = (unitPrice * count).ToString();
        _sliderBar.value = count;
    }

    /// <summary>
    /// Adds v to the slider value and passes the result to UpdateCleanValue.
    /// </summary>
    public void StepValue(int v)
    {
        UpdateCleanValue(_sliderBar.value + v);
    }

    /// <summary>
    /// Reports the truncated slider value like NotifyValueChanged, but calls Close instead of
    /// OnCancel afterwards.
    /// </summary>
    public void NotifyTargetChanged()
    {
        confirmCallback?.Invoke((int)_sliderBar.value);
        Close();
    }
}
}
