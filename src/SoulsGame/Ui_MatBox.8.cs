/*
 * Fills a grid of material slots with what a request needs and what the player holds, and keeps a
 * completion callback only when every shown requirement is met. Four overrides take the same boxed
 * tuple of material entries, a ratio and a callback. Each walks the entries into _matSlot in order
 * and looks every entry up first as a card object, then as an item, writing its name, icon,
 * required count and held count. A shortfall passes the held count through LookupText with
 * Color.red, leaves the callback unstored, and changes the title and the cancel button. The click
 * handlers run the stored completionCallback, if any, and hide the panel, while the slot methods
 * turn _matSlot entries on or off; the fill methods only turn slots on, so a reset is what clears
 * slots left over from an earlier, longer list.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_MatBox : Ui_Generic
    {
        #region----- Methods Here

        /// <summary>
        /// Expects data to be a boxed (KeyValI[], float, Action) tuple; any other shape makes the
        /// cast throw InvalidCastException, and a null array throws at matsArr.Length. The float
        /// scales only item requirements, never card requirements.
        /// </summary>
        public override void shouAll_RunProcess(object data)
        {
            (KeyValI[] matsArr, float ratio, Action callback) = ((KeyValI[], float, Action))data;
            // Whatever this flag holds after the loop picks the title and decides whether the
            // callback is stored. Any short entry clears it.
            Boolean fullfiled = true;
            for (Int32 i=0;i< matsArr.Length;i++)
            {
                // A fresh request per entry, so the req.Matches method group handed to FindAll
                // below is bound to this entry's request, whose Material is assigned just after
                // the bounds check.
                MatRequest req = new MatRequest();
                // Same as i >= _matSlot.Length: entries past the last slot end the loop and are
                // neither shown nor checked. With 5 entries and 3 slots, entries 3 and 4 never
                // touch fullfiled, so the title can show success without them.
                if (i > _matSlot.Length - 1)
                {
                    break;
                }
                GameObject obj = _matSlot[i];
                req.Material = matsArr[i];
                ObjectUtil.SetActive(obj, true);
                // Card objects are tried first, and the item table is consulted only when this
                // lookup returns null. If neither lookup finds the key, the slot stays active with
                // whatever labels it already had and the flag is untouched.
                Json_XObj jo = ObjectConfig.LoadInstanceB().GetObject(req.Material._key);
                if (jo != null)
                {
                    UnityExtensions.GetText(obj, "").text = jo.GetName();
                    Texture2D icon = UnityExtensions.GetTexture(jo._img, "", false);
                    UnityExtensions.GetRawImage(obj, "01").texture = icon;
                    UnityExtensions.GetText(obj, "").text = req.Material._val.ToString();
                    Text c = UnityExtensions.GetText(obj, "ui_questHint_clearAny");
                    // For cards the held count is the number of collection entries the request
                    // matches, and the requirement is _val itself with no ratio: 3 matching cards
                    // meet a _val of 3, while 2 do not.
                    List<Save_Card> cards = GameState.CardCollection.FindAll(req.Matches);
                    if (cards.Count >= req.Material._val)
                    {
                        c.text = cards.Count.ToString();
                    }
                    else
                    {
                        // Shortfall: the held number goes through LookupText with Color.red
                        // instead of being written plain.
                        c.text = UnityExtensions.LookupText(cards.Count.ToString(), Color.red, 1);
                        fullfiled = false;
                    }
                }
                else
                {
                    Json_Item jj = Cfg_Item.GetInstance().GetItem(req.Material._key);
                    if (jj != null)
                    {
                        UnityExtensions.GetText(obj, "").text = jj.GetName();
                        Texture2D icon = UnityExtensions.GetTexture(jj._icon, "UpdateGeometry", false);
                        UnityExtensions.GetRawImage(obj, "Unable to find clip named '").texture = icon;
                        Text c = UnityExtensions.GetText(obj, "tk2d/tk2dSystem");
                        // Item requirement: _val times ratio, truncated toward zero by the Int32
                        // cast, then passed to SumInts. For _val 3 and ratio 1.5 the product 4.5
                        // becomes 4 before that call.
                        Int32 left = UnityExtensions.SumInts((Int32)(req.Material._val * ratio), 1);
                        c.text = left.ToString();
                        Text c2 = UnityExtensions.GetText(obj, "block");
                        // Held items come from the pack count for the same key and are compared
                        // with the computed requirement, not with _val.
                        Int32 right = GameState.GetPackCount(req.Material._key);
                        if (right >= left)
                        {
                            c2.text = right.ToString();
                        }
                        else
                        {
                            c2.text = UnityExtensions.LookupText(right.ToString(), Color.red, 1);
                            fullfiled = false;
                        }
                    }
                }
            }
            // On success the callback is stored for the click handlers. On failure
            // completionCallback is not cleared, so a callback stored by an earlier successful
            // fill stays in place.
            if (fullfiled)
            {
                _title.text = UnityExtensions.Localize("x{0}");
                completionCallback = callback;
            }
            else
            {
                // A shortfall hides the cancel button here, as in ApplyTavernSlots and
                // IntoGameOver; ShowUIStart shows it instead.
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = UnityExtensions.Localize("isPlayer");
            }
        }
        /// <summary>
        /// Hides the panel without running completionCallback.
        /// </summary>
        public void shouXCancel()
        {
            if (this != null)
            {
                ObjectUtil.Hide(gameObject);
            }
        }
        /// <summary>
        /// The callback runs first and the panel is hidden only after it returns, so if the
        /// callback throws, Hide is never reached. The field is not reset, so a second call runs
        /// the same callback again.
        /// </summary>
        public void CloseMatPanel()
        {
            if (completionCallback != null)
            {
                completionCallback();
            }
            if (this != null)
            {
                ObjectUtil.Hide(gameObject);
            }
        }

        /// <summary>
        /// Starts with every slot inactive, so only slots that a later fill reaches become visible.
        /// </summary>
        protected override void OnSetupBase()
        {
            foreach (GameObject go in _matSlot)
            {
                ObjectUtil.SetActive(go, false);
            }
        }

        /// <summary>
        /// Same sequence as CloseMatPanel and OnClickGo: invoke the stored callback if one is set,
        /// then hide.
        /// </summary>
        public void OnClickFeedBack()
        {
            if (completionCallback != null)
            {
                completionCallback();
            }
            if (this != null)
            {
                ObjectUtil.Hide(gameObject);
            }
        }

        /// <summary>
        /// Hides without invoking the callback, like HideOnClose, HideOnSelect, HideOnCancel and
        /// shouXCancel.
        /// </summary>
        public void HideOnBack()
        {
            if (this != null)
            {
                ObjectUtil.Hide(gameObject);
            }
        }
        public void HideOnClose()
        {
            if (this != null)
            {
                ObjectUtil.Hide(gameObject);
            }
        }

        /// <summary>
        /// Deactivates every slot; running this before a fill clears slots left active by an
        /// earlier, longer material list.
        /// </summary>
        protected override void ResetAllSlots()
        {
            foreach (GameObject go in _matSlot)
            {
                ObjectUtil.SetActive(go, false);
            }
        }

        /// <summary>
        /// As in shouAll_RunProcess, the flag starts true here. It turns false when any
        /// entry is short.
        /// </summary>
        public override void ShowUIStart(object data)
        {
            (KeyValI[] matsArr, float ratio, Action callback) = ((KeyValI[], float, Action))data;
            Boolean fullfiled = true;
            for (Int32 i = 0; i < matsArr.Length; i++)
            {
                MatRequest req = new MatRequest();
                if (i > _matSlot.Length - 1)
                {
                    break;
                }
                GameObject obj = _matSlot[i];
                req.Material = matsArr[i];
                // Each slot this loop reaches is set active while its labels are filled.
                ObjectUtil.SetActive(obj, true);
                // Card lookup here goes through ObjectConfig.GetInstance().FindObject, and the
                // item fallback goes through Cfg_Item.LoadInstanceAgain().FindItem; the comparison
                // logic matches shouAll_RunProcess.
                Json_XObj jo = ObjectConfig.GetInstance().FindObject(req.Material._key);
                if (jo != null)
                {
                    UnityExtensions.GetText(obj, "bt").text = jo.GetDisplayName();
                    Texture2D icon = UnityExtensions.GetTexture(jo._img, "★击杀所有敌人及增援（完成）", false);
                    UnityExtensions.GetRawImage(obj, "true").texture = icon;
                    UnityExtensions.GetText(obj, "cfg file error").text = req.Material._val.ToString();
                    Text c = UnityExtensions.GetText(obj, "01");
                    // The card requirement again ignores ratio and compares the match count
                    // directly with _val.
                    List<Save_Card> cards = GameState.CardCollection.FindAll(req.Matches);
                    if (cards.Count >= req.Material._val)
                    {
                        c.text = cards.Count.ToString();
                    }
                    else
                    {
                        c.text = UnityExtensions.LookupText(cards.Count.ToString(), Color.red, 1);
                        fullfiled = false;
                    }
                }
                else
                {
                    Json_Item jj = Cfg_Item.LoadInstanceAgain().FindItem(req.Material._key);
                    if (jj != null)
                    {
                        UnityExtensions.GetText(obj, "警告：主线任务将无法中途放弃").text = jj.ShortName();
                        Texture2D icon = UnityExtensions.GetTexture(jj._icon, "isEnemy", true);
                        UnityExtensions.GetRawImage(obj, "/items").texture = icon;
                        Text c = UnityExtensions.GetText(obj, "");
                        // Same requirement formula as the other fills, but with 0 as the second
                        // SumInts argument where shouAll_RunProcess and IntoGameOver pass 1.
                        Int32 left = UnityExtensions.SumInts((Int32)(req.Material._val * ratio), 0);
                        c.text = left.ToString();
                        Text c2 = UnityExtensions.GetText(obj, "==");
                        Int32 right = GameState.GetPackCount(req.Material._key);
                        if (right >= left)
                        {
                            c2.text = right.ToString();
                        }
                        else
                        {
                            // Passes 0 as the third LookupText argument on an item shortfall,
                            // where the card shortfall above passes 1.
                            c2.text = UnityExtensions.LookupText(right.ToString(), Color.red, 0);
                            fullfiled = false;
                        }
                    }
                }
            }
            // An empty matsArr skips the loop, so the flag stays true and the callback is stored
            // with no requirement checked.
            if (fullfiled)
            {
                _title.text = UnityExtensions.Localize("boss");
                completionCallback = callback;
            }
            else
            {
                // Only this fill makes the cancel button visible on a shortfall; the other three
                // hide it.
                ObjectUtil.SetActive(_btnCancel, true);
                _title.text = UnityExtensions.Localize("fail");
            }
        }

        /// <summary>
        /// Deactivates every slot except index 0, so the first slot keeps whatever state and labels
        /// it had; a one-slot array is left unchanged.
        /// </summary>
        protected override void ResetSlotsFromSecond()
        {
            GameObject[] arr = _matSlot;
            for (Int32 i=1; i<arr.Length; i++)
            {
                ObjectUtil.SetActive(arr[i], false);
            }
        }

        /// <summary>
        /// Activates every slot, including ones no fill has written labels to, which then show
        /// whatever text they last held.
        /// </summary>
        protected override void ShowAllSlots5()
        {
            foreach (GameObject go in _matSlot)
            {
                ObjectUtil.SetActive(go, true);
            }
        }

        /// <summary>
        /// The loop starts at 0, so each material up to the slot count is shown in its slot. An
        /// empty array changes no slot but still sets the title.
        /// </summary>
        public override void ApplyTavernSlots(object data)
        {
            (KeyValI[] matsArr, float ratio, Action callback) = ((KeyValI[], float, Action))data;
            Boolean fullfiled = true;
            for (Int32 i=0;i< matsArr.Length;i++)
            {
                MatRequest req = new MatRequest();
                if (i > _matSlot.Length - 1)
                {
                    break;
                }
                GameObject obj = _matSlot[i];
                req.Material = matsArr[i];
                ObjectUtil.SetActive(obj, true);
                // Card lookup uses ObjectConfig.LoadInstance().LookupObject, and the item fallback
                // uses Cfg_Item.LoadInstance().LookupItem.
                Json_XObj jo = ObjectConfig.LoadInstance().LookupObject(req.Material._key);
                if (jo != null)
                {
                    UnityExtensions.GetText(obj, "runDate").text = jo.GetTitle();
                    Texture2D icon = UnityExtensions.GetTexture(jo._img, "_desc", true);
                    UnityExtensions.GetRawImage(obj, "getItem").texture = icon;
                    UnityExtensions.GetText(obj, "到达").text = req.Material._val.ToString();
                    Text c = UnityExtensions.GetText(obj, "");
                    List<Save_Card> cards = GameState.CardCollection.FindAll(req.Matches);
                    if (cards.Count >= req.Material._val)
                    {
                        c.text = cards.Count.ToString();
                    }
                    else
                    {
                        // A card shortfall passes 0 as the third LookupText argument here, while
                        // the item shortfall below passes 1.
                        c.text = UnityExtensions.LookupText(cards.Count.ToString(), Color.red, 0);
                        fullfiled = false;
                    }
                }
                else
                {
                    Json_Item jj = Cfg_Item.LoadInstance().LookupItem(req.Material._key);
                    if (jj != null)
                    {
                        UnityExtensions.GetText(obj, "wind fog").text = jj.DisplayName2();
                        Texture2D icon = UnityExtensions.GetTexture(jj._icon, "kill", false);
                        UnityExtensions.GetRawImage(obj, "handCardsCount").texture = icon;
                        Text c = UnityExtensions.GetText(obj, "");
                        // The item requirement is scaled by ratio and then passed to SumInts with
                        // 0, as in ShowUIStart; a ratio of 0 makes the product 0 for every _val.
                        Int32 left = UnityExtensions.SumInts((Int32)(req.Material._val * ratio), 0);
                        c.text = left.ToString();
                        Text c2 = UnityExtensions.GetText(obj, "cfg file error");
                        Int32 right = GameState.GetPackCount(req.Material._key);
                        if (right >= left)
                        {
                            c2.text = right.ToString();
                        }
                        else
                        {
                            c2.text = UnityExtensions.LookupText(right.ToString(), Color.red, 1);
                            fullfiled = false;
                        }
                    }
                }
            }
            // The success title is set and the callback is kept for OnClickGo, CloseMatPanel or
            // OnClickFeedBack to fire.
            if (fullfiled)
            {
                _title.text = UnityExtensions.Localize("tavernSlotFlag");
                completionCallback = callback;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = UnityExtensions.Localize(" of ");
            }
        }

        /// <summary>
        /// Runs completionCallback, if set, and then hides; when the last fill failed, this runs
        /// whatever callback an earlier successful fill stored, or nothing.
        /// </summary>
        public void OnClickGo()
        {
            if (completionCallback != null)
            {
                completionCallback();
            }
            if (this != null)
            {
                ObjectUtil.Hide(gameObject);
            }
        }
        public void HideOnSelect()
        {
            if (this != null)
            {
                ObjectUtil.Hide(gameObject);
            }
        }
        public void HideOnCancel()
        {
            if (this != null)
            {
                ObjectUtil.Hide(gameObject);
            }
        }

        /// <summary>
        /// Same effect as ResetAllSlots and OnSetupBase: every slot inactive.
        /// </summary>
        protected override void ClearAllSlots()
        {
            foreach (GameObject go in _matSlot)
            {
                ObjectUtil.SetActive(go, false);
            }
        }

        /// <summary>
        /// As in ApplyTavernSlots, the loop starts at 0, and each reached slot is activated before
        /// its labels are filled.
        /// </summary>
        public override void IntoGameOver(object data)
        {
            (KeyValI[] matsArr, float ratio, Action callback) = ((KeyValI[], float, Action))data;
            Boolean fullfiled = true;
            for (Int32 i = 0; i < matsArr.Length; i++)
            {
                MatRequest req = new MatRequest();
                if (i > _matSlot.Length - 1)
                {
                    break;
                }
                GameObject obj = _matSlot[i];
                req.Material = matsArr[i];
                ObjectUtil.SetActive(obj, true);
                // Card lookup uses ObjectConfig.ResolveInstance().GetObjectByKey, and the item
                // fallback uses Cfg_Item.ResolveInstanceB().GetItemByKey.
                Json_XObj jo = ObjectConfig.ResolveInstance().GetObjectByKey(req.Material._key);
                if (jo != null)
                {
                    UnityExtensions.GetText(obj, "wall").text = jo.NameText2();
                    Texture2D icon = UnityExtensions.GetTexture(jo._img, "tk2dUIAudioManager", true);
                    UnityExtensions.GetRawImage(obj, "").texture = icon;
                    UnityExtensions.GetText(obj, "saveCardData").text = req.Material._val.ToString();
                    Text c = UnityExtensions.GetText(obj, "bt");
                    // Each card check counts matches across the whole collection, so two entries
                    // that match the same cards can both pass using the same cards.
                    List<Save_Card> cards = GameState.CardCollection.FindAll(req.Matches);
                    if (cards.Count >= req.Material._val)
                    {
                        c.text = cards.Count.ToString();
                    }
                    else
                    {
                        c.text = UnityExtensions.LookupText(cards.Count.ToString(), Color.red, 0);
                        fullfiled = false;
                    }
                }
                else
                {
                    Json_Item jj = Cfg_Item.ResolveInstanceB().GetItemByKey(req.Material._key);
                    if (jj != null)
                    {
                        UnityExtensions.GetText(obj, "ui_loading_tip{0}").text = jj.GetName();
                        Texture2D icon = UnityExtensions.GetTexture(jj._icon, "pfb/gridMisc/", false);
                        UnityExtensions.GetRawImage(obj, "_desc").texture = icon;
                        Text c = UnityExtensions.GetText(obj, "lv");
                        // Passes 1 to SumInts, like shouAll_RunProcess; ShowUIStart and
                        // ApplyTavernSlots pass 0.
                        Int32 left = UnityExtensions.SumInts((Int32)(req.Material._val * ratio), 1);
                        c.text = left.ToString();
                        Text c2 = UnityExtensions.GetText(obj, "handCardsCount");
                        // The pack count is read separately for each entry, so two entries with
                        // the same key are each compared with the full held amount.
                        Int32 right = GameState.GetPackCount(req.Material._key);
                        if (right >= left)
                        {
                            c2.text = right.ToString();
                        }
                        else
                        {
                            c2.text = UnityExtensions.LookupText(right.ToString(), Color.red, 1);
                            fullfiled = false;
                        }
                    }
                }
            }
            // Success stores the callback and sets the success title; a shortfall hides the cancel
            // button, as in shouAll_RunProcess.
            if (fullfiled)
            {
                _title.text = UnityExtensions.Localize("getItem");
                completionCallback = callback;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = UnityExtensions.Localize("tex/items/");
            }
        }
        #endregion----- Methods Here
    }
}
