/*
 * Fills a material-requirement panel: each show/bind method unpacks a tuple of key/value
 * requirements, a scale ratio and a callback, then writes a name, icon, needed count and owned
 * count into the matching GameObject in _matSlot. Each key is first looked up as an object. If
 * found, its need is compared with how many saved cards the request's Matches predicate accepts.
 * Otherwise the key is looked up as an item, and its need, scaled by the ratio, is compared with
 * the pack count. Only when nothing falls short is the callback stored for the button handlers,
 * which run it and then remove the panel; the remaining methods switch slot visibility.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode;

namespace SoulsGame
{
    public partial class Ui_MatBox : Ui_Generic
    {
        /// <summary>
        /// Shows requirements from entry 1 onward; entry i is written into slot i, so entry 0 and
        /// slot 0 are not touched by this loop.
        /// </summary>
        public override void ShowMatList(object args)
        {
            // The unboxing cast needs args to be exactly a boxed (KeyValI[], float, Action) tuple;
            // any other type throws InvalidCastException.
            var (array, ratio, action) = ((KeyValI[], float, Action))args;
            // Stays true only while every requirement shown so far is met; a single shortfall
            // clears it for the rest of the call.
            bool flag = true;
            for (int i = 1; i < array.Length; i++)
            {
                // A fresh request per entry, so the Matches predicate used below reads this
                // entry's Material and not a previous one.
                MatRequest request = new MatRequest();
                // Extra entries beyond the slot count are ignored, e.g. 5 entries and 3 slots stop
                // at i = 3.
                if (i > this._matSlot.Length - 1)
                {
                    break;
                }
                GameObject gameObject = this._matSlot[i];
                request.Material = array[i];
                ObjectUtil.SetActive(gameObject, true);
                // The object config is tried first; a hit means the requirement is counted against
                // saved cards instead of the pack.
                Json_XObj xobj = ObjectConfig.LoadInstance().GetObjectById(request.Material._key);
                if (xobj != null)
                {
                    UnityExtensions.GetChildText(gameObject, "wall").text = xobj.rName;
                    Texture2D texture = UnityExtensions.GetTexture(xobj._img, "", true);
                    UnityExtensions.GetChildRawImage(gameObject, "").texture = texture;
                    UnityExtensions.GetChildText(gameObject, "magic_flame").text = request.Material._val.ToString();
                    Text countText = UnityExtensions.GetChildText(gameObject, "惊醒");
                    // Unlike the item path, the card need is _val as given and is not multiplied
                    // by the ratio.
                    List<Save_Card> cards = SaveStore.CardList.FindAll(request.Matches);
                    // Equality counts as met: needing 2 and holding 2 shows a plain count.
                    if (cards.Count >= request.Material._val)
                    {
                        countText.text = cards.Count.ToString();
                    }
                    else
                    {
                        countText.text = UnityExtensions.LookupText(cards.Count.ToString(), Color.red, 1);
                        flag = false;
                    }
                    // Skips the item lookup so one key is never shown twice in the same slot.
                    continue;
                }
                Json_Item item = Cfg_Item.LoadInstance().FindItemByRef(request.Material._key);
                if (item == null)
                {
                    // A key that is neither an object nor an item leaves the slot active with
                    // whatever texts it already had and does not affect the flag.
                    continue;
                }
                UnityExtensions.GetChildText(gameObject, "移除据点").text = item.NameText2();
                Texture2D icon = UnityExtensions.GetTexture(item._icon, "tex/fx/", true);
                UnityExtensions.GetChildRawImage(gameObject, "已经没有敌人了").texture = icon;
                Text needText = UnityExtensions.GetChildText(gameObject, "leader");
                // The scaled need is truncated before SumInts: _val 3 with ratio 1.5 gives 4.5,
                // cast to 4, then passed with 1.
                int iiiiiiiiji = UnityExtensions.SumInts((int)(request.Material._val * ratio), 1);
                needText.text = iiiiiiiiji.ToString();
                Text haveText = UnityExtensions.GetChildText(gameObject, "tk2dUIAudioManager");
                // Owned amount of the item in the pack, compared against the scaled need computed
                // above.
                int iijijijiii = SaveStore.GetPackCount(request.Material._key);
                if (iijijijiii >= iiiiiiiiji)
                {
                    haveText.text = iijijijiii.ToString();
                    continue;
                }
                haveText.text = UnityExtensions.LookupText(iijijijiii.ToString(), Color.red, 0);
                flag = false;
            }
            // All met: the callback is stored so the OK or remove button can run it.
            if (flag)
            {
                this._title.text = UnityExtensions.Localize("");
                this.completionCallback = action;
                return;
            }
            // On a shortfall this call stores nothing, so a later button press runs only a
            // callback kept from an earlier call, if any.
            ObjectUtil.SetActive(this._btnCancel, true);
            this._title.text = UnityExtensions.Localize("Stop Random Spawns");
        }

        /// <summary>
        /// Same flow as ShowMatList but starting at entry 0, so the first requirement fills slot 0;
        /// other lookups and child names differ.
        /// </summary>
        public override void ShowKeyList(object args)
        {
            var (array, ratio, action) = ((KeyValI[], float, Action))args;
            bool flag = true;
            for (int i = 0; i < array.Length; i++)
            {
                MatRequest request = new MatRequest();
                if (i > this._matSlot.Length - 1)
                {
                    break;
                }
                GameObject gameObject = this._matSlot[i];
                request.Material = array[i];
                ObjectUtil.SetActive(gameObject, true);
                Json_XObj xobj = ObjectConfig.LoadInstanceE().FindObjectByKey(request.Material._key);
                if (xobj != null)
                {
                    UnityExtensions.GetChildText(gameObject, "town").text = xobj.NameText2();
                    Texture2D texture = UnityExtensions.GetTexture(xobj._img, "_Frame", false);
                    UnityExtensions.GetChildRawImage(gameObject, "").texture = texture;
                    UnityExtensions.GetChildText(gameObject, "{0} {1} {2}").text = request.Material._val.ToString();
                    Text countText = UnityExtensions.GetChildText(gameObject, "You should not attach anything to the tk2dUIManager object. The tk2dUIManager will not get destroyed between scene switches and any children will persist as well.");
                    List<Save_Card> cards = SaveStore.CardList.FindAll(request.Matches);
                    if (cards.Count >= request.Material._val)
                    {
                        countText.text = cards.Count.ToString();
                    }
                    else
                    {
                        countText.text = UnityExtensions.LookupText(cards.Count.ToString(), Color.red, 0);
                        flag = false;
                    }
                    continue;
                }
                Json_Item item = Cfg_Item.GetInstance().FindItemByKeyC(request.Material._key);
                // When neither lookup finds the key, the loop simply moves on with the flag
                // unchanged.
                if (item != null)
                {
                    UnityExtensions.GetChildText(gameObject, "dungeon").text = item.GetNameTextB();
                    Texture2D icon = UnityExtensions.GetTexture(item._icon, "kill", false);
                    UnityExtensions.GetChildRawImage(gameObject, "").texture = icon;
                    Text needText = UnityExtensions.GetChildText(gameObject, "_b");
                    // Same truncation as ShowMatList: _val 5 with ratio 0.5 gives 2.5, cast to 2,
                    // then combined with 1.
                    int iiiiiiiiji = UnityExtensions.SumInts((int)(request.Material._val * ratio), 1);
                    needText.text = iiiiiiiiji.ToString();
                    Text haveText = UnityExtensions.GetChildText(gameObject, "\n\n");
                    int iijijijiii = SaveStore.GetPackCount(request.Material._key);
                    if (iijijijiii >= iiiiiiiiji)
                    {
                        haveText.text = iijijijiii.ToString();
                        continue;
                    }
                    haveText.text = UnityExtensions.LookupText(iijijijiii.ToString(), Color.red, 1);
                    flag = false;
                }
            }
            // The title text and the cancel button's state below differ from ShowMatList, so each
            // panel variant must keep its own pair.
            if (flag)
            {
                this._title.text = UnityExtensions.Localize("Canvas");
                this.completionCallback = action;
                return;
            }
            // On a shortfall this variant sets the cancel button inactive rather than active.
            ObjectUtil.SetActive(this._btnCancel, false);
            this._title.text = UnityExtensions.Localize("lv");
        }

        /// <summary>
        /// Runs the stored callback, if any, before destroying the panel, so the callback still
        /// sees this panel alive.
        /// </summary>
        public void ui_btnOk()
        {
            if (this.completionCallback != null)
            {
                this.completionCallback();
            }
            // The check relies on Unity's overloaded equality, which treats a destroyed component
            // as null, so a panel already torn down inside the callback is not removed twice.
            if (this != null)
            {
                ObjectUtil.Remove(base.gameObject);
            }
        }

        /// <summary>
        /// Behaves exactly like ui_btnOk: the callback runs first, then the panel is removed.
        /// </summary>
        public void ui_btnRmv()
        {
            if (this.completionCallback != null)
            {
                this.completionCallback();
            }
            if (this != null)
            {
                ObjectUtil.Remove(base.gameObject);
            }
        }

        /// <summary>
        /// Closes the panel without running the callback.
        /// </summary>
        public void DismissPanel()
        {
            if (this != null)
            {
                ObjectUtil.Remove(base.gameObject);
            }
        }

        /// <summary>
        /// Identical to DismissPanel; it removes the panel and never invokes the callback.
        /// </summary>
        public void HideSelf3()
        {
            if (this != null)
            {
                ObjectUtil.Remove(base.gameObject);
            }
        }

        /// <summary>
        /// Hides every slot except slot 0, matching the methods whose loops start at index 1.
        /// </summary>
        protected override void HideExtraSlots()
        {
            GameObject[] slots = this._matSlot;
            for (int i = 1; i < slots.Length; i++)
            {
                ObjectUtil.SetActive(slots[i], false);
            }
        }

        /// <summary>
        /// Hides all slots including slot 0; an empty array does nothing.
        /// </summary>
        protected override void DisableAllSlots()
        {
            GameObject[] slots = this._matSlot;
            for (int i = 0; i < slots.Length; i++)
            {
                ObjectUtil.SetActive(slots[i], false);
            }
        }

        /// <summary>
        /// Re-shows slots 1 and up while leaving slot 0 in its current state.
        /// </summary>
        protected override void OnSceneHook08()
        {
            GameObject[] slots = this._matSlot;
            for (int i = 1; i < slots.Length; i++)
            {
                ObjectUtil.SetActive(slots[i], true);
            }
        }

        /// <summary>
        /// Same effect as DisableAllSlots, written with foreach.
        /// </summary>
        protected override void ClearSlots()
        {
            foreach (GameObject slot in this._matSlot)
            {
                ObjectUtil.SetActive(slot, false);
            }
        }

        /// <summary>
        /// Same effect as OnSceneHook08: shows every slot after the first.
        /// </summary>
        protected override void ShowSlots()
        {
            GameObject[] slots = this._matSlot;
            for (int i = 1; i < slots.Length; i++)
            {
                ObjectUtil.SetActive(slots[i], true);
            }
        }

        /// <summary>
        /// Removes the panel without the callback, guarded the same way as the button handlers.
        /// </summary>
        public void CloseSelf()
        {
            if (this != null)
            {
                ObjectUtil.Remove(base.gameObject);
            }
        }

        /// <summary>
        /// Another index-1 variant; unlike ShowMatList it sets each slot inactive before writing
        /// its texts, so filling a slot does not make it visible.
        /// </summary>
        public override void BindTradeSlots(object args)
        {
            var (array, ratio, action) = ((KeyValI[], float, Action))args;
            bool flag = true;
            // Entry 0 is skipped here as well; the slot bound check below works the same way.
            for (int i = 1; i < array.Length; i++)
            {
                MatRequest request = new MatRequest();
                if (i > this._matSlot.Length - 1)
                {
                    break;
                }
                GameObject gameObject = this._matSlot[i];
                request.Material = array[i];
                ObjectUtil.SetActive(gameObject, false);
                // Uses the object config's ref-based lookup; a hit again means card counting with
                // an unscaled need.
                Json_XObj xobj = ObjectConfig.LoadInstanceB().FindObjectByRef(request.Material._key);
                if (xobj != null)
                {
                    UnityExtensions.GetChildText(gameObject, "ui_nodeTrade").text = xobj.GetNameText();
                    Texture2D texture = UnityExtensions.GetTexture(xobj._img, "{0}", false);
                    UnityExtensions.GetChildRawImage(gameObject, "charge").texture = texture;
                    UnityExtensions.GetChildText(gameObject, "CanvasSceneSelect").text = request.Material._val.ToString();
                    Text countText = UnityExtensions.GetChildText(gameObject, "pfb/items/");
                    List<Save_Card> cards = SaveStore.CardList.FindAll(request.Matches);
                    if (cards.Count >= request.Material._val)
                    {
                        countText.text = cards.Count.ToString();
                    }
                    else
                    {
                        countText.text = UnityExtensions.LookupText(cards.Count.ToString(), Color.red, 1);
                        flag = false;
                    }
                    continue;
                }
                Json_Item item = Cfg_Item.LoadInstanceA().FindItemByKey(request.Material._key);
                if (item != null)
                {
                    UnityExtensions.GetChildText(gameObject, "treasure").text = item.GetNameTextAlt();
                    Texture2D icon = UnityExtensions.GetTexture(item._icon, "_s", true);
                    UnityExtensions.GetChildRawImage(gameObject, "").texture = icon;
                    Text needText = UnityExtensions.GetChildText(gameObject, "onSellItem");
                    // Here SumInts receives 0 instead of 1: _val 4 with ratio 1.25 gives 5.0, cast
                    // to 5, then combined with 0.
                    int iiiiiiiiji = UnityExtensions.SumInts((int)(request.Material._val * ratio), 0);
                    needText.text = iiiiiiiiji.ToString();
                    Text haveText = UnityExtensions.GetChildText(gameObject, "clear");
                    int iijijijiii = SaveStore.GetPackCount(request.Material._key);
                    // Meeting the need exactly counts as enough, as in the other variants.
                    if (iijijijiii >= iiiiiiiiji)
                    {
                        haveText.text = iijijijiii.ToString();
                        continue;
                    }
                    haveText.text = UnityExtensions.LookupText(iijijijiii.ToString(), Color.red, 0);
                    flag = false;
                }
            }
            // Only a fully met list stores the callback for the buttons.
            if (flag)
            {
                this._title.text = UnityExtensions.Localize("x{0}");
                this.completionCallback = action;
                return;
            }
            // On a shortfall this variant sets the cancel button active.
            ObjectUtil.SetActive(this._btnCancel, true);
            this._title.text = UnityExtensions.Localize("aoeEnemy");
        }

        /// <summary>
        /// Index-0 variant that also sets each slot inactive while filling it, combining the start
        /// of ShowKeyList with the hiding of BindTradeSlots.
        /// </summary>
        public override void BindCastSlots(object args)
        {
            var (array, ratio, action) = ((KeyValI[], float, Action))args;
            bool flag = true;
            for (int i = 0; i < array.Length; i++)
            {
                MatRequest request = new MatRequest();
                if (i > this._matSlot.Length - 1)
                {
                    break;
                }
                GameObject gameObject = this._matSlot[i];
                request.Material = array[i];
                ObjectUtil.SetActive(gameObject, false);
                // Object lookup by key first; a hit means the requirement is compared against
                // matching saved cards.
                Json_XObj xobj = ObjectConfig.LoadInstanceB().FindObjectByKeyAlt(request.Material._key);
                if (xobj != null)
                {
                    UnityExtensions.GetChildText(gameObject, "").text = xobj.GetDisplayName();
                    Texture2D texture = UnityExtensions.GetTexture(xobj._img, "bt", false);
                    UnityExtensions.GetChildRawImage(gameObject, "").texture = texture;
                    UnityExtensions.GetChildText(gameObject, "tex/items/").text = request.Material._val.ToString();
                    Text countText = UnityExtensions.GetChildText(gameObject, "pfb/gridMisc/");
                    // The predicate comes from the request built for this entry, so each slot
                    // counts only the cards matching its own key.
                    List<Save_Card> cards = SaveStore.CardList.FindAll(request.Matches);
                    if (cards.Count >= request.Material._val)
                    {
                        countText.text = cards.Count.ToString();
                    }
                    else
                    {
                        countText.text = UnityExtensions.LookupText(cards.Count.ToString(), Color.red, 0);
                        flag = false;
                    }
                    continue;
                }
                Json_Item item = Cfg_Item.LoadInstance2().GetItemById(request.Material._key);
                if (item != null)
                {
                    UnityExtensions.GetChildText(gameObject, "cast").text = item.Name();
                    Texture2D icon = UnityExtensions.GetTexture(item._icon, "cardBg", true);
                    UnityExtensions.GetChildRawImage(gameObject, "sp_endPos").texture = icon;
                    Text needText = UnityExtensions.GetChildText(gameObject, "rand");
                    // Scaled item need: _val 2 with ratio 0.75 gives 1.5, cast to 1, then passed
                    // with 1.
                    int iiiiiiiiji = UnityExtensions.SumInts((int)(request.Material._val * ratio), 1);
                    needText.text = iiiiiiiiji.ToString();
                    Text haveText = UnityExtensions.GetChildText(gameObject, "tex/ui/");
                    int iijijijiii = SaveStore.GetPackCount(request.Material._key);
                    if (iijijijiii >= iiiiiiiiji)
                    {
                        haveText.text = iijijijiii.ToString();
                        continue;
                    }
                    haveText.text = UnityExtensions.LookupText(iijijijiii.ToString(), Color.red, 0);
                    flag = false;
                }
            }
            // All met: the callback is stored and the success title shown.
            if (flag)
            {
                this._title.text = UnityExtensions.Localize("melee");
                this.completionCallback = action;
                return;
            }
            // On a shortfall the cancel button is set inactive and the callback stays unstored.
            ObjectUtil.SetActive(this._btnCancel, false);
            this._title.text = UnityExtensions.Localize("/buffs");
        }

        /// <summary>
        /// Another close handler that removes the panel without the callback.
        /// </summary>
        public void HideSelfPanel()
        {
            if (this != null)
            {
                ObjectUtil.Remove(base.gameObject);
            }
        }

        /// <summary>
        /// Same as HideExtraSlots: slot 0 keeps its state.
        /// </summary>
        protected override void DisableSlotsAfterFirst()
        {
            GameObject[] slots = this._matSlot;
            for (int i = 1; i < slots.Length; i++)
            {
                ObjectUtil.SetActive(slots[i], false);
            }
        }

        /// <summary>
        /// Same as ShowSlots: shows every slot after the first.
        /// </summary>
        protected override void EnableSlotsAfterFirst()
        {
            GameObject[] slots = this._matSlot;
            for (int i = 1; i < slots.Length; i++)
            {
                ObjectUtil.SetActive(slots[i], true);
            }
        }

        /// <summary>
        /// Close-button handler; removes the panel without running the callback.
        /// </summary>
        public void OnCloseButtonClicked()
        {
            if (this != null)
            {
                ObjectUtil.Remove(base.gameObject);
            }
        }
    }
}
