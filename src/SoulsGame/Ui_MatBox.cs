/*
 * Fills one UI slot per required material from a tuple payload of material entries, a level factor
 * and a confirm callback, showing each material's name, image, required amount and the amount the
 * player holds. Keys found in ObjectConfig are counted against matching entries in
 * GameState.CardCollection; other keys are looked up in Cfg_Item, their required amount is scaled
 * by the level factor and compared with GameState.GetPackCount. Each populate method keeps a flag
 * by its own rule and either stores the confirm callback in completionCallback and sets one title,
 * or sets _btnCancel's visibility and another title. Close6 and CloseAndNotify2 run the stored
 * callback before destroying the game object, while the other close handlers only destroy it.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_MatBox : Ui_Generic
    {
        public override void show(object data)
        {
            // The cast needs data to be a boxed (KeyValI[], float, Action) tuple; any other boxed
            // type throws InvalidCastException, and a null mats array fails at mats.Length.
            var (mats, playerLv, confirmCallback) = ((KeyValI[], float, Action)) data;
            // Set to true as soon as any displayed slot shows a holding below its requirement.
            var isDemand = false;
            for (var i = 0; i < mats.Length; i++)
            {
                // Materials beyond the slot count are dropped. For example, 5 materials with 3
                // slots fill slots 0 to 2 and stop, so a shortfall in materials 3 or 4 never sets
                // the flag.
                if (i > _matSlot.Length - 1) break;
                var slot = _matSlot[i];
                var mat = mats[i];
                ObjectUtil.SetActive(slot, true);
                // A key that resolves in ObjectConfig takes the card branch. Otherwise the
                // Cfg_Item branch is tried, and a key found in neither leaves the slot active with
                // its previous texts.
                var xobj = ObjectConfig.GetInstance().FindByPrefab(mat._key);
                if (xobj != null) {
                    UnityExtensions.FindText(slot, "wall").text = xobj.GetName();
                    var img = UnityExtensions.GetTexture(xobj._img, "_desc", true);
                    UnityExtensions.FindRawImage(slot, "ⅩⅠ").texture = img;
                    UnityExtensions.FindText(slot, "Unable to find clip '").text = mat._val.ToString();
                    var txt = UnityExtensions.FindText(slot, "");
                    // Counts card entries whose searchForPrefab matches the key, rescanning the
                    // whole collection for each material.
                    var count = GameState.CardCollection.FindAll(v => v.searchForPrefab(mat._key)).Count;
                    // Example: requirement 3 and 2 held gives "2" through LookupText in red and
                    // sets the flag; 3 or more held shows the plain number.
                    if (count >= mat._val) {
                        txt.text = count.ToString();
                    } else {
                        txt.text = UnityExtensions.LookupText(count.ToString(), Color.red, 0);
                        isDemand = true;
                    }
                } else {
                    var item = Cfg_Item.LoadInstance2().FindItemByKeyD(mat._key);
                    if (item != null)
                    {
                        UnityExtensions.FindText(slot, "path").text = item.GetName();
                        var icon = UnityExtensions.GetTexture(item._icon, "kia", false);
                        UnityExtensions.FindRawImage(slot, "iconGlow").texture = icon;
                        var coin = UnityExtensions.FindText(slot, "aimAlly");
                        // The item requirement is mat._val times playerLv, truncated toward zero
                        // by the int cast before SumInts. For example, 2 × 1.5 gives 3 and 2 × 1.4
                        // gives 2.
                        var ownCoin = UnityExtensions.SumInts((int) (mat._val * playerLv), 1);
                        coin.text = ownCoin.ToString();
                        var curCoin = UnityExtensions.FindText(slot, "win");
                        var count = GameState.GetPackCount(mat._key);
                        // Held items are compared with the scaled ownCoin value, not the raw
                        // mat._val.
                        if (count >= ownCoin)
                        {
                            curCoin.text = count.ToString();
                        }
                        else
                        {
                            curCoin.text = UnityExtensions.LookupText(count.ToString(), Color.red, 0);
                            isDemand = true;
                        }
                    }
                }
            }

            // On a shortfall the callback is kept for Close6 or CloseAndNotify2, and the early
            // return skips the line that hides _btnCancel, so the button keeps its current state.
            if (isDemand)
            {
                _title.text = UnityExtensions.Localize("Unable to find any tk2dUICameras, and no cameras are connected to the tk2dUIManager. You will not be able to interact with the UI.");
                completionCallback = confirmCallback;
                return;
            }
            // With no shortfall completionCallback is not assigned here, so it keeps whatever
            // value it already held.
            ObjectUtil.SetActive(_btnCancel, false);
            _title.text = UnityExtensions.Localize("00");
        }
        /// <summary>
        /// Runs the stored callback first, while this object still exists, then destroys it. If no
        /// callback was stored, the null-conditional skips the call.
        /// </summary>
        public void Close6()
        {
            completionCallback?.Invoke();
            // Unity's overloaded equality reports a destroyed object as null, so if the callback
            // already destroyed this box, the second destroy call is skipped.
            if (this != null)
            {
                ObjectUtil.DestroyObject(gameObject);
            }
        }
        /// <summary>
        /// Closes without running completionCallback.
        /// </summary>
        public void onCancel()
        {
            if (this != null)
            {
                ObjectUtil.DestroyObject(gameObject);
            }
        }
        /// <summary>
        /// Uses the same payload and slot filling as show, but deactivates each slot, and isEnough
        /// becomes true when a shortfall is found.
        /// </summary>
        public override void SetGuideData(object data)
        {
            var (mats, playerLv, confirmCallback) = ((KeyValI[], float, Action)) data;
            var isEnough = false;
            for (var i = 0; i < mats.Length; i++)
            {
                if (i > _matSlot.Length - 1) break;
                var slot = _matSlot[i];
                var mat = mats[i];
                // The slot is filled while inactive, so this method by itself does not make the
                // slot visible; the slot-activating overrides below do.
                ObjectUtil.SetActive(slot, false);
                var xobj = ObjectConfig.LoadInstanceA().GetByPrefab(mat._key);
                if (xobj != null) {
                    UnityExtensions.FindText(slot, "").text = xobj.GetNameCn();
                    var img = UnityExtensions.GetTexture(xobj._img, "sand", false);
                    UnityExtensions.FindRawImage(slot, "Select Next Particle Effect").texture = img;
                    UnityExtensions.FindText(slot, "audio/cv/").text = mat._val.ToString();
                    var txt = UnityExtensions.FindText(slot, "[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ");
                    var count = GameState.CardCollection.FindAll(v => v.searchForPrefab(mat._key)).Count;
                    if (count >= mat._val) {
                        txt.text = count.ToString();
                    } else {
                        txt.text = UnityExtensions.LookupText(count.ToString(), Color.red, 1);
                        isEnough = true;
                    }
                } else {
                    var item = Cfg_Item.GetInstance().GetByPrefab(mat._key);
                    if (item != null)
                    {
                        UnityExtensions.FindText(slot, "tk2dUIManager").text = item.Name();
                        var icon = UnityExtensions.GetTexture(item._icon, "def", false);
                        UnityExtensions.FindRawImage(slot, "target").texture = icon;
                        var coin = UnityExtensions.FindText(slot, "roomBorder");
                        // Scaled in the same way as show. For example, a requirement of 4 at
                        // factor 0.5 gives 2 before SumInts.
                        var ownCoin = UnityExtensions.SumInts((int) (mat._val * playerLv), 1);
                        coin.text = ownCoin.ToString();
                        var curCoin = UnityExtensions.FindText(slot, "isAlly");
                        var count = GameState.GetPackCount(mat._key);
                        if (count >= ownCoin)
                        {
                            curCoin.text = count.ToString();
                        }
                        else
                        {
                            curCoin.text = UnityExtensions.LookupText(count.ToString(), Color.red, 1);
                            isEnough = true;
                        }
                    }
                }
            }

            // A shortfall stores the callback; otherwise _btnCancel is hidden and a different
            // title is set.
            if (isEnough)
            {
                _title.text = UnityExtensions.Localize("携带补给不足，需要花费{0}金币补充，确定继续吗？");
                completionCallback = confirmCallback;
                return;
            }
            ObjectUtil.SetActive(_btnCancel, false);
            _title.text = UnityExtensions.Localize("hp");
        }
        /// <summary>
        /// The loop starts at index 1, so mats[0] and _matSlot[0] are untouched. isDemand starts
        /// true and is cleared on a shortfall, so the callback branch runs when every processed
        /// material is met, including when there are fewer than two materials.
        /// </summary>
        public override void PopulateEvents(object data)
        {
            var (mats, playerLv, confirmCallback) = ((KeyValI[], float, Action)) data;
            var isDemand = true;
            for (var i = 1; i < mats.Length; i++)
            {
                // With i starting at 1, for example 4 materials and 3 slots fill only slots 1 and
                // 2.
                if (i > _matSlot.Length - 1) break;
                var slot = _matSlot[i];
                var mat = mats[i];
                ObjectUtil.SetActive(slot, false);
                var xobj = ObjectConfig.LoadInstanceB().LookupByPrefab(mat._key);
                if (xobj != null)
                {
                    UnityExtensions.FindText(slot, "wall").text = xobj.GetNameText();
                    var img = UnityExtensions.GetTexture(xobj._img, "{0:F0} %", true);
                    UnityExtensions.FindRawImage(slot, "x2").texture = img;
                    UnityExtensions.FindText(slot, "pfb/gridMisc/").text = mat._val.ToString();
                    var txt = UnityExtensions.FindText(slot, "{0}/Saves/{1}/{2}");
                    var count = GameState.CardCollection.FindAll(v => v.searchForPrefab(mat._key)).Count;
                    if (count >= mat._val)
                    {
                        txt.text = count.ToString();
                    }
                    else
                    {
                        txt.text = UnityExtensions.LookupText(count.ToString(), Color.red, 1);
                        isDemand = false;
                    }
                }
                else
                {
                    var item = Cfg_Item.GetSharedInstance().GetItem(mat._key);
                    if (item != null)
                    {
                        UnityExtensions.FindText(slot, "event").text = item.DisplayName();
                        var icon = UnityExtensions.GetTexture(item._icon, "", true);
                        UnityExtensions.FindRawImage(slot, "0.25%25, 0.5%50, 1%25").texture = icon;
                        var coin = UnityExtensions.FindText(slot, "Got card");
                        // Here the second SumInts argument is 0, where the other populate methods
                        // pass 1.
                        var ownCoin = UnityExtensions.SumInts((int) (mat._val * playerLv), 0);
                        coin.text = ownCoin.ToString();
                        var curCoin = UnityExtensions.FindText(slot, "abyss");
                        var count = GameState.GetPackCount(mat._key);
                        if (count >= ownCoin)
                        {
                            curCoin.text = count.ToString();
                        }
                        else
                        {
                            curCoin.text = UnityExtensions.LookupText(count.ToString(), Color.red, 1);
                            isDemand = false;
                        }
                    }
                }
            }

            // Reached with the flag still true. In that case the callback is stored and the method
            // returns; otherwise _btnCancel is made visible.
            if (isDemand)
            {
                _title.text = UnityExtensions.Localize("ChineseSimplified");
                completionCallback = confirmCallback;
                return;
            }
            ObjectUtil.SetActive(_btnCancel, true);
            _title.text = UnityExtensions.Localize("pfb/gridMisc/");
        }
        /// <summary>
        /// Destroys the box without running completionCallback.
        /// </summary>
        public void onRand()
        {
            if (this != null)
            {
                ObjectUtil.DestroyObject(gameObject);
            }
        }

        /// <summary>
        /// Activates slots from index 1 onward, leaving slot 0 in whatever state it already had.
        /// </summary>
        protected override void ShowAllSlots()
        {
            var mats = _matSlot;
            for (var i = 1; i < mats.Length; i++)
            {
                ObjectUtil.SetActive(mats[i], true);
            }
        }
        /// <summary>
        /// Destroys the box without running the stored callback.
        /// </summary>
        public void HideView2()
        {
            if (this != null)
            {
                ObjectUtil.DestroyObject(gameObject);
            }
        }
        /// <summary>
        /// Behaves like Close6: it invokes the stored callback, then destroys the object if it
        /// still exists.
        /// </summary>
        public void CloseAndNotify2()
        {
            completionCallback?.Invoke();
            if (this != null)
            {
                ObjectUtil.DestroyObject(gameObject);
            }
        }
        public void HideRoot()
        {
            if (this != null)
            {
                ObjectUtil.DestroyObject(gameObject);
            }
        }

        /// <summary>
        /// Unlike the index-1 loops, this activates every slot, including slot 0.
        /// </summary>
        protected override void ShowSlotsForeach()
        {
            foreach (var v in _matSlot)
            {
                ObjectUtil.SetActive(v, true);
            }
        }

        /// <summary>
        /// Starts at index 1, like ShowAllSlots, so slot 0 is not activated.
        /// </summary>
        protected override void ShowSlotsLoop()
        {
            var mats = _matSlot;
            for (var i = 1; i < mats.Length; i++)
            {
                ObjectUtil.SetActive(mats[i], true);
            }
        }

        /// <summary>
        /// Activates slots 1 and up. With a single slot, the loop body never runs.
        /// </summary>
        protected override void ShowSlotsFromOne()
        {
            var mats = _matSlot;
            for (var i = 1; i < mats.Length; i++)
            {
                ObjectUtil.SetActive(mats[i], true);
            }
        }
        /// <summary>
        /// Follows SetGuideData's loop and flag rule: it starts at 0, deactivates slots and sets
        /// the flag on a shortfall. With no shortfall it shows _btnCancel instead of hiding it.
        /// </summary>
        public override void PopulateFromStart(object data)
        {
            var (mats, playerLv, confirmCallback) = ((KeyValI[], float, Action)) data;
            var isDemand = false;
            for (var i = 0; i < mats.Length; i++)
            {
                // Extra materials past the last slot are ignored, in the same way as in show.
                if (i > _matSlot.Length - 1) break;
                var slot = _matSlot[i];
                var mat = mats[i];
                ObjectUtil.SetActive(slot, false);
                var xobj = ObjectConfig.LoadInstanceC().GetByPrefab(mat._key);
                if (xobj != null)
                {
                    UnityExtensions.FindText(slot, "ancientShard").text = xobj.GetNameNeutral();
                    var img = UnityExtensions.GetTexture(xobj._img, "once", false);
                    UnityExtensions.FindRawImage(slot, "questEnd").texture = img;
                    UnityExtensions.FindText(slot, "isGlbVal").text = mat._val.ToString();
                    var txt = UnityExtensions.FindText(slot, "Ⅳ");
                    // Counts matching card entries in the same way as the other populate methods.
                    var count = GameState.CardCollection.FindAll(v => v.searchForPrefab(mat._key)).Count;
                    if (count >= mat._val)
                    {
                        txt.text = count.ToString();
                    } else {
                        txt.text = UnityExtensions.LookupText(count.ToString(), Color.red, 1);
                        isDemand = true;
                    }
                } else {
                    var item = Cfg_Item.AcquireInstance().LookupItem(mat._key);
                    if (item != null)
                    {
                        UnityExtensions.FindText(slot, "rand").text = item.GetNameNeutral();
                        var icon = UnityExtensions.GetTexture(item._icon, "ready", true);
                        UnityExtensions.FindRawImage(slot, "ui_nodeTreasure").texture = icon;
                        var coin = UnityExtensions.FindText(slot, "Got card");
                        // Again, the truncated product of requirement and level factor is passed
                        // to SumInts with 1.
                        var ownCoin = UnityExtensions.SumInts((int) (mat._val * playerLv), 1);
                        coin.text = ownCoin.ToString();
                        var curCoin = UnityExtensions.FindText(slot, "scale");
                        var count = GameState.GetPackCount(mat._key);
                        if (count >= ownCoin)
                        {
                            curCoin.text = count.ToString();
                        }
                        else
                        {
                            curCoin.text = UnityExtensions.LookupText(count.ToString(), Color.red, 0);
                            isDemand = true;
                        }
                    }
                }
            }

            // A shortfall stores the confirm callback and returns before _btnCancel is touched.
            if (isDemand)
            {
                _title.text = UnityExtensions.Localize("block");
                completionCallback = confirmCallback;
                return;
            }
            ObjectUtil.SetActive(_btnCancel, true);
            _title.text = UnityExtensions.Localize("EffectLoop");
        }
        /// <summary>
        /// Destroys the box without invoking completionCallback.
        /// </summary>
        public void HideSelf()
        {
            if (this != null)
            {
                ObjectUtil.DestroyObject(gameObject);
            }
        }

        /// <summary>
        /// Like the other index-1 loops, this activates every slot except slot 0.
        /// </summary>
        protected override void set_img()
        {
            var mats = _matSlot;
            for (var i = 1; i < mats.Length; i++)
            {
                ObjectUtil.SetActive(mats[i], true);
            }
        }
    }
}
