/*
 * Shows a material-requirement box: each Show*State method unpacks a (KeyValI[] mats, float areaV,
 * Action callBack) tuple, fills one slot per material with icon, description, required count and
 * owned count, and works out whether every shown requirement is met. Each material key is looked
 * up first as a card, where the owned count comes from GameState.CardCollection and the required
 * count is mat._val, and otherwise as an item, where the owned count comes from
 * GameState.GetPackCount and the required count is scaled by areaV. Only when all shown
 * requirements are met is the callback stored in completionCallback, which CloseAndDestroy later
 * invokes before deleting the panel. The Show methods only switch slots on, and ClearSlots is what
 * switches them all off again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using CommonCode;

namespace SoulsGame {
    /// <summary>
    /// 材料箱UI
    /// </summary>
    public class Ui_MatBox : Ui_Generic
    {
        /// <summary>
        /// 标题文本
        /// </summary>
        [SerializeField] private Text _title;  
        /// <summary>
        /// 材料槽位数组
        /// </summary>
        [SerializeField] private GameObject[] _matSlot;  
        /// <summary>
        /// 取消按钮
        /// </summary>
        [SerializeField] private GameObject _btnCancel; 
        /// <summary>
        /// 关闭界面时执行的回调
        /// </summary>
        private Action completionCallback;  

        /// <summary>
        /// 显示所需材料及拥有数量
        /// </summary>
        /// <param name="obj">包含材料数组、区域系数和回调的元组</param>
        public override void ShowBlockState(object obj)
        {
            // The cast requires obj to be a boxed tuple of exactly this shape: any other type
            // throws InvalidCastException, and a null obj throws NullReferenceException when
            // unboxed.
            var tule = ((CommonCode.KeyValI[] mats, float areaV, Action callBack))obj;

            var mats  = tule.mats;
            var areaV = tule.areaV;
            var callBack = tule.callBack;

            // Starts true and only ever turns false, so one unmet requirement among the shown
            // slots marks the whole box as unusable.
            bool isCanUse = true;
            for (int i = 0; i < mats.Length; i++)
            {
                // Only the first min(mats.Length, _matSlot.Length) materials are handled. For
                // example, 5 materials with 3 slots shows materials 0 to 2, and materials 3 and 4
                // are never checked, so they cannot clear isCanUse.
                if (i > _matSlot.Length - 1)
                {
                    break;
                }

                var matSlot = _matSlot[i];
                var mat = mats[i];

             
                // The slot is activated before the lookups, so a key that is neither a card nor an
                // item still shows its slot, with whatever content it held before, and leaves
                // isCanUse unchanged.
                ObjectUtil.SetActive(matSlot, true);

                var card = ObjectConfig.LoadInstance().FindObj(mat._key);

                if (card != null)
                {
                    //卡
                    matSlot.FindText("★到达房间出口").text = card.GetDescEx();

                    var icon = card._img.GetTexture("magic_aura2", false);

                    matSlot.FindRawImage("").texture = icon;
                    matSlot.FindText("").text = mat._val.ToString();

                    var txtHas = matSlot.FindText("再次行动");
                    // The owned count is the number of collection entries whose key matches.
                    // Duplicates count one each, so three copies of a card give 3.
                    var list = GameState.CardCollection.FindAll(c => c.key == mat._key);

                    // Card requirements compare against mat._val directly, without the areaV
                    // scaling that item requirements get.
                    if (list.Count >= mat._val)
                    {
                        txtHas.text = list.Count.ToString();
                    }
                    else
                    {
                        // A shortfall is shown by passing the count through LookupText with
                        // Color.red, and it clears isCanUse.
                        txtHas.text = list.Count.ToString().LookupText(Color.red, 0);
                        isCanUse = false;
                    }
                }
                else
                {
                    //其他
                    var item = Cfg_Item.ResolveInstanceB().FindItemByKeyC(mat._key);
                    // Reached only when no card matched, so a key that resolves as a card is never
                    // also checked as an item.
                    if (item != null)
                    {
                        //图标
                        matSlot.FindText("wall").text = item.GetItemDesc();
                        var icon = item._icon.GetTexture("evt/", false);

                        matSlot.FindRawImage("<size={0}><color=#{1}>{2}</color></size>").texture = icon;

                        //需要
                        var txtNeed = matSlot.FindText("{0}{1}");
                        // The product is cast to int, which truncates toward zero before SumInts
                        // is applied. For example, _val 3 and areaV 1.5 give 4.5, which becomes 4.
                        // The same needVal is both displayed and compared with the owned count.
                        var needVal = ((int)(mat._val * areaV)).SumInts(0);
                        txtNeed.text = needVal.ToString();

                        //拥有
                        var own = matSlot.FindText("Ui_CardDesc.removeCard");
                        // The owned count for items comes from the pack total rather than the card
                        // collection.
                        var ownVal = GameState.GetPackCount(mat._key);
                        if (ownVal >= needVal)
                        {
                            own.text = ownVal.ToString();
                        }
                        else
                        {
                            own.text = ownVal.ToString().LookupText(Color.red, 0);
                            isCanUse = false;
                        }
                    }
                }
            }

            // The callback is stored only on success. On failure completionCallback keeps whatever
            // an earlier Show call set, or stays null.
            if (isCanUse)
            {
                _title.text = "block".Localize();
                completionCallback = callBack;
            }
            else
            {
                // Here a failed check hides the cancel button, while the other three Show methods
                // set it active on failure.
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = "bt".Localize();
            }
        }

        /// <summary>
        /// 显示所需材料及拥有数量
        /// </summary>
        /// <param name="obj">包含材料数组、区域系数和回调的元组</param>
        public override void ShowObjectState(object obj)
        {
            var tule = ((CommonCode.KeyValI[] mats, float areaV, Action callBack))obj;

            var mats = tule.mats;
            var areaV = tule.areaV;
            var callBack = tule.callBack;

            bool isCanUse = true;
            // Uses the same slot cap and isCanUse accumulation as ShowBlockState. Only the lookup
            // calls, text keys, LookupText arguments and title keys differ.
            for (int i = 0; i < mats.Length; i++)
            {
                if (i > _matSlot.Length - 1)
                {
                    break;
                }

                var matSlot = _matSlot[i];
                var mat = mats[i];

                ObjectUtil.SetActive(matSlot, true);

                // Uses LoadInstanceC().FindObjB for the card lookup. A null result falls through
                // to the item lookup by FindItemByCode.
                var card = ObjectConfig.LoadInstanceC().FindObjB(mat._key);
                if (card != null)
                {
                    //卡
                    matSlot.FindText("tex/items/").text = card.GetDescText();

                    var icon = card._img.GetTexture("", false);

                    matSlot.FindRawImage("lv").texture = icon;
                    matSlot.FindText("kill").text = mat._val.ToString();

                    var txtHas = matSlot.FindText("·");
                    var list = GameState.CardCollection.FindAll(c => c.key == mat._key);

                    if (list.Count >= mat._val)
                    {
                        txtHas.text = list.Count.ToString();
                    }
                    else
                    {
                        // Unlike the item branch below, which passes 0, the card shortfall here
                        // passes 1 to LookupText.
                        txtHas.text = list.Count.ToString().LookupText(Color.red, 1);
                        isCanUse = false;
                    }
                }
                else
                {
                    //其他
                    var item = Cfg_Item.ResolveInstanceB().FindItemByCode(mat._key);
                    if (item != null)
                    {
                        //图标
                        matSlot.FindText("objCards update : {0}").text = item.NameLabel();

                        var icon = item._icon.GetTexture("", false);

                        matSlot.FindRawImage("/objs").texture = icon;

                        //需要
                        var txtNeed = matSlot.FindText(")\n");
                        // Requirement computed as in ShowBlockState: the product is truncated to
                        // int, then SumInts(0) is applied.
                        var needVal = ((int)(mat._val * areaV)).SumInts(0);
                        txtNeed.text = needVal.ToString();

                        //拥有
                        var own = matSlot.FindText("_name");
                        var ownVal = GameState.GetPackCount(mat._key);
                        if (ownVal >= needVal)
                        {
                            own.text = ownVal.ToString();
                        }
                        else
                        {
                            own.text = ownVal.ToString().LookupText(Color.red, 0);
                            isCanUse = false;
                        }
                    }
                }
            }

            // As in ShowBlockState, completionCallback is replaced only when every shown
            // requirement is met.
            if (isCanUse)
            {
                _title.text = "/grids".Localize();
                completionCallback = callBack;
            }
            else
            {
                // A failed check makes the cancel button visible.
                ObjectUtil.SetActive(_btnCancel, true);
                _title.text = "objHitEnd".Localize();
            }
        }

        /// <summary>隐藏所有材料槽位</summary>
        protected override void ClearSlots()
        {
            // Every slot is deactivated whatever its previous state, which undoes the activations
            // made by any Show method.
            foreach (var obj in _matSlot)
            {
                ObjectUtil.SetActive(obj, false);
            }
        }

        /// <summary>
        /// 执行回调并关闭界面
        /// </summary>
        public void CloseAndDestroy()
        {
            // Runs only if a successful Show call stored a callback. Otherwise the panel is simply
            // deleted.
            completionCallback?.Invoke();
            // The callback may already have destroyed this object. Unity's overloaded equality
            // makes a destroyed component compare equal to null, which skips the delete.
            if (this != null)
            {
                gameObject.Del();
            }
        }

        /// <summary>
        /// 显示所需材料及拥有数量
        /// </summary>
        /// <param name="obj">包含材料数组、区域系数和回调的元组</param>
        public override void ShowEliteState(object obj)
        {
            // Same tuple contract as the other Show methods.
            var tule = ((CommonCode.KeyValI[] mats, float areaV, Action callBack))obj;

            var mats = tule.mats;
            var areaV = tule.areaV;
            var callBack = tule.callBack;

            bool isCanUse = true;
            for (int i = 0; i < mats.Length; i++)
            {
                if (i > _matSlot.Length - 1)
                {
                    break;
                }

                var matSlot = _matSlot[i];
                var mat = mats[i];

                ObjectUtil.SetActive(matSlot, true);

                // Uses LoadInstance().FindObjC for cards and ResolveInstance().FindItemByKeyG for
                // items.
                var card = ObjectConfig.LoadInstance().FindObjC(mat._key);

                if (card != null)
                {
                    //卡
                    matSlot.FindText("").text = card.GetDescLabel();

                    var icon = card._img.GetTexture("elite", false);

                    matSlot.FindRawImage("").texture = icon;
                    matSlot.FindText("block").text = mat._val.ToString();

                    var txtHas = matSlot.FindText("ui_nodeEnd");
                    var list = GameState.CardCollection.FindAll(c => c.key == mat._key);

                    if (list.Count >= mat._val)
                    {
                        txtHas.text = list.Count.ToString();
                    }
                    else
                    {
                        txtHas.text = list.Count.ToString().LookupText(Color.red, 0);
                        isCanUse = false;
                    }
                }
                else
                {
                    //其他
                    var item = Cfg_Item.ResolveInstance().FindItemByKeyG(mat._key);
                    if (item != null)
                    {
                        //图标
                        matSlot.FindText("{0}_{1}{2}").text = item.GetItemLabel();

                        // This is the only Show method that passes true as the second argument to
                        // GetTexture.
                        var icon = item._icon.GetTexture("guard", true);

                        matSlot.FindRawImage("0.25%25, 0.5%50, 1%25").texture = icon;

                        //需要
                        var txtNeed = matSlot.FindText("");
                        // Truncated to int and passed to SumInts(0). For example, _val 2 and areaV
                        // 0.4 give 0.8, which becomes 0 before SumInts.
                        var needVal = ((int)(mat._val * areaV)).SumInts(0);
                        txtNeed.text = needVal.ToString();

                        //拥有
                        var own = matSlot.FindText("");
                        var ownVal = GameState.GetPackCount(mat._key);
                        if (ownVal >= needVal)
                        {
                            own.text = ownVal.ToString();
                        }
                        else
                        {
                            // Item shortfalls here pass 1 to LookupText, while card shortfalls in
                            // this method pass 0.
                            own.text = ownVal.ToString().LookupText(Color.red, 1);
                            isCanUse = false;
                        }
                    }
                }
            }

            if (isCanUse)
            {
                _title.text = "{0}_{1}{2}".Localize();
                completionCallback = callBack;
            }
            else
            {
                // As in the other non-block variants, the cancel button is shown when requirements
                // are not met.
                ObjectUtil.SetActive(_btnCancel, true);
                _title.text = "tn".Localize();
            }
        }

        /// <summary>
        /// 显示所需材料及拥有数量
        /// </summary>
        /// <param name="obj">包含材料数组、区域系数和回调的元组</param>
        public override void ShowWaveState(object obj)
       {
            // Same tuple contract and slot-capped loop as the other Show methods.
            var tule = ((CommonCode.KeyValI[] mats, float areaV, Action callBack))obj;

            var mats = tule.mats;
            var areaV = tule.areaV;
            var callBack = tule.callBack;

            bool isCanUse = true;
            for (int i = 0; i < mats.Length; i++)
            {
                if (i > _matSlot.Length - 1)
                {
                    break;
                }

                var matSlot = _matSlot[i];
                var mat = mats[i];

                ObjectUtil.SetActive(matSlot, true);

                // Card lookup through LoadInstanceB().FindObjD, and item lookup through
                // ResolveInstanceC().FindItemByKey.
                var card = ObjectConfig.LoadInstanceB().FindObjD(mat._key);

                if (card != null)
                {
                    //卡
                    matSlot.FindText("tex/cards/").text = card.GetDescText();

                    var icon = card._img.GetTexture("", false);

                    matSlot.FindRawImage("Missile").texture = icon;
                    matSlot.FindText("collect").text = mat._val.ToString();

                    var txtHas = matSlot.FindText("getItem");
                    var list = GameState.CardCollection.FindAll(c => c.key == mat._key);

                    if (list.Count >= mat._val)
                    {
                        txtHas.text = list.Count.ToString();
                    }
                    else
                    {
                        txtHas.text = list.Count.ToString().LookupText(Color.red, 0);
                        isCanUse = false;
                    }
                }
                else
                {
                    //其他
                    var item = Cfg_Item.ResolveInstanceC().FindItemByKey(mat._key);
                    if (item != null)
                    {
                        //图标
                        matSlot.FindText("{0}{1}").text = item.DisplayName3();

                        var icon = item._icon.GetTexture("", false);

                        matSlot.FindRawImage("wave").texture = icon;

                        //需要
                        var txtNeed = matSlot.FindText("1path");
                        // Unlike the other Show methods, which pass 0, this one passes 1 to
                        // SumInts after the int truncation.
                        var needVal = ((int)(mat._val * areaV)).SumInts(1);
                        txtNeed.text = needVal.ToString();

                        //拥有
                        var own = matSlot.FindText("{0}|{1}");
                        var ownVal = GameState.GetPackCount(mat._key);
                        if (ownVal >= needVal)
                        {
                            own.text = ownVal.ToString();
                        }
                        else
                        {
                            // Both shortfalls in this method pass 1 to LookupText, so this text
                            // gets the same treatment as the need value's SumInts variant.
                            own.text = ownVal.ToString().LookupText(Color.red, 1);
                            isCanUse = false;
                        }
                    }
                }
            }

            if (isCanUse)
            {
                _title.text = "{0:F0} FPS".Localize();
                completionCallback = callBack;
            }
            else
            {
                // On failure the cancel button is shown and completionCallback is left unchanged.
                ObjectUtil.SetActive(_btnCancel, true);
                _title.text = "true".Localize();
            }
        }

        /// <summary>
        /// 关闭界面处理
        /// </summary>
        public void DestroyPanel()
        {
            // Deletes the panel without invoking completionCallback, unlike CloseAndDestroy. The
            // null check guards against a component Unity has already destroyed.
            if (this != null)
            {
                gameObject.Del();
            }
        }
        /// <summary>
        /// 关闭界面处理
        /// </summary>
        public void DestroyWindow()
        {
            // Same behaviour as DestroyPanel: the object is deleted if it still exists, and no
            // callback runs.
            if (this != null)
            {
                gameObject.Del();
            }
        }
    }
}
