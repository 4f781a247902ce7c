/*
 * Fills a material-requirement box. Each populate method unpacks a (KeyValI[], float, Action)
 * tuple and shows one slot per material, up to the slot count. For each material it compares what
 * the player owns with what is needed. Object-config materials are counted in SaveStore.CardList
 * against the raw value. Other materials go through item config, where the need is scaled by the
 * float and passed through SumInts, then checked against SaveStore.GetPackCount. Any shortfall is
 * drawn in red, and only when nothing falls short is the Action stored in completionCallback,
 * which the closing methods invoke before destroying the box's GameObject.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_MatBox : Ui_Generic
    {
        /// <summary>
        /// Writes each visible material's name, icon, required amount and owned amount. If every
        /// requirement is met, it sets the title and arms the callback; otherwise it deactivates
        /// the cancel button.
        /// </summary>
        public override void InitSpaceTime(object data)
        {
            // Unboxing cast: data must be exactly a boxed ValueTuple<KeyValI[], float, Action>, or
            // an InvalidCastException is thrown before any slot is touched.
            var (mats, scaler, action) = ((KeyValI[], float, Action))data;
            // Set to true by any slot whose owned count is below its requirement. Nothing clears
            // it inside the loop, so a single short slot decides the outcome.
            var spaceTimeShardLess = false;
            // Runs for the smaller of the slot count and the material count. Extra materials get
            // no slot, and slots past mats.Length keep whatever active state they already had.
            for (int i = 0; (i - _matSlot.Length) < 0 && i < mats.Length; i++)
            {
                Transform trans = _matSlot[i].transform;
                var mat = mats[i];
                // The request wraps the current material so that its Matches method can serve as
                // the predicate for counting saved cards below.
                var request = new MatRequest();
                request.Material = mat;
                ObjectUtil.SetActive(_matSlot[i], true);
                // Object config is tried first; the item-config branch runs only when this lookup
                // returns null.
                Json_XObj objCfg = ObjectConfig.Instance.KeyObjCfg(mat._key);
                if (objCfg != null)
                {
                    trans.GetComponent<Text>("spaceTimeShard").text = objCfg.itemName;
                    Texture2D tex = UnityExtensions.GetTexture(objCfg._img, "", true);
                    trans.GetComponent<RawImage>("ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.").texture = tex;
                    trans.GetComponent<Text>("true").text = mat._val.ToString();
                    var curNumText = trans.GetComponent<Text>("roomBorder");
                    // FindAll builds a new list of the saved cards for which request.Matches
                    // returns true, and only the size of that list is used.
                    var curNum = SaveStore.CardList.FindAll(request.Matches).Count;
                    // Card requirements use mat._val unscaled, because the scaler only applies in
                    // the item branch. For example, a need of 3 with 2 matching cards shows 2 in
                    // red and marks the box short.
                    if (curNum >= mat._val)
                    {
                        curNumText.text = curNum.ToString();
                    }
                    else
                    {
                        // The shortfall count is shown through LookupText in red, and the flag set
                        // next later prevents the action from being stored.
                        curNumText.text = UnityExtensions.LookupText(curNum.ToString(), Color.red, 1);
                        spaceTimeShardLess = true;
                    }
                }
                else
                {
                    // If item config also has no entry, the slot was still activated above but
                    // none of its texts or images are written, and it cannot mark the box short.
                    var itemCfg = Cfg_Item.Instance.EnsureItemBufferOnce(mat._key);
                    if (itemCfg != null)
                    {
                        trans.GetComponent<Text>("once").text = itemCfg.itemName;
                        Texture2D tex = UnityExtensions.GetTexture(itemCfg._icon, "Got item", false);
                        trans.GetComponent<RawImage>("{0}|{1}").texture = tex;
                        var limitText = trans.GetComponent<Text>("开始新游戏将会清除已有进度，确定继续吗？");
                        // The need is mat._val times scaler, truncated toward zero by the int cast
                        // before SumInts is applied. For example, _val 3 with scaler 1.5 gives
                        // 4.5, which becomes 4.
                        var limit = UnityExtensions.SumInts((int)(mat._val * scaler), 1);
                        limitText.text = limit.ToString();
                        var haveText = trans.GetComponent<Text>("到达");
                        var have = SaveStore.GetPackCount(mat._key);
                        // The owned pack count is compared against the scaled limit, not against
                        // mat._val.
                        if (have >= limit)
                        {
                            haveText.text = have.ToString();
                        }
                        else
                        {
                            haveText.text = UnityExtensions.LookupText(have.ToString(), Color.red, 1);
                            spaceTimeShardLess = true;
                        }
                    }
                }
            }
            if (!spaceTimeShardLess)
            {
                _title.text = UnityExtensions.Localize("allAtk");
                // Only a fully satisfied box stores the action. On a shortfall, completionCallback
                // keeps whatever value it held before this call.
                completionCallback = action;
            }
            else
            {
                // This variant deactivates the cancel button when materials are short, whereas the
                // other populate methods activate it.
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = UnityExtensions.Localize("");
            }
        }

        /// <summary>
        /// Runs the stored callback, if any, and then destroys the box, so the callback still runs
        /// while the box exists.
        /// </summary>
        public void CloseAndNotify()
        {
            if (completionCallback != null)
            {
                completionCallback();
            }
            // Unity overloads == so that a destroyed component compares equal to null, which skips
            // Destroy when the box is already gone.
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Follows the same flow as InitSpaceTime with its own child names and title key. It
        /// differs in that a shortfall activates the cancel button, and item config is resolved
        /// through ResolveInstanceB().FindItemByKeyH.
        /// </summary>
        public override void ShowCardSkin(object data)
        {
            var (mats, scaler, action) = ((KeyValI[], float, Action))data;
            var enough = true;
            for (int i = 0; (i - _matSlot.Length) < 0 && i < mats.Length; i += 1)
            {
                Transform trans = _matSlot[i].transform;
                var mat = mats[i];
                var request = new MatRequest();
                request.Material = mat;
                ObjectUtil.SetActive(_matSlot[i], true);
                Json_XObj objCfg = ObjectConfig.Instance.KeyObjCfg(mat._key);
                if (objCfg != null)
                {
                    trans.GetComponent<Text>("SpriteCollection '").text = objCfg.itemName;
                    Texture2D tex = UnityExtensions.GetTexture(objCfg._img, "Enemy", true);
                    trans.GetComponent<RawImage>("Unable to find UI camera for ").texture = tex;
                    trans.GetComponent<Text>("{0}{1}").text = mat._val.ToString();

                    var timerLimit = trans.GetComponent<Text>("{0}{1}");
                    // Counts the saved cards matching this material and compares the result with
                    // the unscaled mat._val.
                    var lenShard = SaveStore.CardList.FindAll(request.Matches).Count;
                    if (lenShard >= mat._val)
                    {
                        timerLimit.text = lenShard.ToString();
                    }
                    else
                    {
                        timerLimit.text = UnityExtensions.LookupText(lenShard.ToString(), Color.red, 1);
                        enough = false;
                    }
                }
                else
                {
                    var itemCfg = Cfg_Item.ResolveInstanceB().FindItemByKeyH(mat._key);
                    if (itemCfg != null)
                    {
                        trans.GetComponent<Text>("magic_walls").text = itemCfg.itemName;
                        Texture2D tex = UnityExtensions.GetTexture(itemCfg._icon, "_desc", true);
                        trans.GetComponent<RawImage>("no file : ").texture = tex;
                        var limitText = trans.GetComponent<Text>("objHint");
                        var limit = UnityExtensions.SumInts((int)(mat._val * scaler), 1);
                        limitText.text = limit.ToString();
                        var haveText = trans.GetComponent<Text>("aimCaster");
                        var have = SaveStore.GetPackCount(mat._key);
                        if (have >= limit)
                        {
                            haveText.text = have.ToString();
                        }
                        else
                        {
                            haveText.text = UnityExtensions.LookupText(have.ToString(), Color.red, 0);
                            enough = false;
                        }
                    }
                }
            }
            // enough starts true and only a short slot clears it, so an empty mats array leaves it
            // true and arms the callback.
            if (enough)
            {
                _title.text = UnityExtensions.Localize("isGlbVal");
                completionCallback = action;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, true);
                _title.text = UnityExtensions.Localize("");
            }
        }

        /// <summary>
        /// Same effect as CloseAndNotify: the callback runs first, then the GameObject is
        /// destroyed.
        /// </summary>
        public void DismissWithCallback()
        {
            if (completionCallback != null)
            {
                completionCallback();
            }
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Destroys the box without invoking completionCallback.
        /// </summary>
        public void HideSelf2()
        {
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Invokes completionCallback, if set, before destroying the box.
        /// </summary>
        public void ConfirmAndHide()
        {
            if (completionCallback != null)
            {
                completionCallback();
            }
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Repeats the material check; item names come from DisplayName3 on the config returned by
        /// GetItemById instead of from itemName.
        /// </summary>
        public override void SetMagicMaterials(object data)
        {
            var (mats, scaler, action) = ((KeyValI[], float, Action))data;
            var enough = true;
            for (int i = 0; (i - _matSlot.Length) < 0 && i < mats.Length; i += 1)
            {
                Transform trans = _matSlot[i].transform;
                var mat = mats[i];
                var request = new MatRequest();
                request.Material = mat;
                ObjectUtil.SetActive(_matSlot[i], true);
                Json_XObj objCfg = ObjectConfig.Instance.KeyObjCfg(mat._key);
                if (objCfg != null)
                {
                    trans.GetComponent<Text>("magic_projectiles").text = objCfg.itemName;
                    Texture2D tex = UnityExtensions.GetTexture(objCfg._img, "", true);
                    trans.GetComponent<RawImage>("guide_1").texture = tex;
                    trans.GetComponent<Text>("magic_projectiles").text = mat._val.ToString();

                    var curNum = trans.GetComponent<Text>(" (");
                    var result = SaveStore.CardList.FindAll(request.Matches).Count;
                    if (result >= mat._val)
                    {
                        curNum.text = result.ToString();
                    }
                    else
                    {
                        curNum.text = UnityExtensions.LookupText(result.ToString(), Color.red, 1);
                        enough = false;
                    }
                }
                else
                {
                    var itemCfg = Cfg_Item.Instance.GetItemById(mat._key);
                    if (itemCfg != null)
                    {
                        trans.GetComponent<Text>("magic_walls").text = itemCfg.DisplayName3();
                        Texture2D tex = UnityExtensions.GetTexture(itemCfg._icon, "save", true);
                        trans.GetComponent<RawImage>("save").texture = tex;
                        var limitText = trans.GetComponent<Text>("Canvas");
                        // Scaled need as in the other variants: (int)(_val * scaler), then SumInts
                        // with 1. For example, _val 4 with scaler 0.5 gives 2.
                        var limit = UnityExtensions.SumInts((int)(mat._val * scaler), 1);
                        limitText.text = limit.ToString();
                        var haveText = trans.GetComponent<Text>("trade");
                        var have = SaveStore.GetPackCount(mat._key);
                        if (have >= limit)
                        {
                            haveText.text = have.ToString();
                        }
                        else
                        {
                            haveText.text = UnityExtensions.LookupText(have.ToString(), Color.red, 1);
                            enough = false;
                        }
                    }
                }
            }
            if (enough)
            {
                _title.text = UnityExtensions.Localize("0.25%25, 0.5%50, 1%25");
                completionCallback = action;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, true);
                _title.text = UnityExtensions.Localize("");
            }
        }

        /// <summary>
        /// Closes the box without running the callback.
        /// </summary>
        public void HideFromPanel()
        {
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Closes the box without running the callback.
        /// </summary>
        public void HideFromScreen()
        {
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Deactivates every slot except the first; with a single slot the loop body never runs.
        /// </summary>
        protected override void HideExtraSlots2()
        {
            for (int i = 1; i < _matSlot.Length; i++)
            {
                ObjectUtil.SetActive(_matSlot[i], false);
            }
        }

        /// <summary>
        /// Invokes completionCallback if set, so once a satisfied check has armed the box, this
        /// path also runs the action before destroying it.
        /// </summary>
        public void CancelAndHide()
        {
            if (completionCallback != null)
            {
                completionCallback();
            }
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Repeats the material check; item config comes from FromKeyGetCfg, and a shortfall
        /// activates the cancel button.
        /// </summary>
        public override void SetItemMaterials(object data)
        {
            var (mats, scaler, action) = ((KeyValI[], float, Action))data;
            var enough = true;
            for (int i = 0; (i - _matSlot.Length) < 0 && i < mats.Length; i += 1)
            {
                Transform trans = _matSlot[i].transform;
                var mat = mats[i];
                var request = new MatRequest();
                request.Material = mat;
                ObjectUtil.SetActive(_matSlot[i], true);
                Json_XObj objCfg = ObjectConfig.Instance.KeyObjCfg(mat._key);
                if (objCfg != null)
                {
                    trans.GetComponent<Text>("floatSword").text = objCfg.itemName;
                    Texture2D tex = UnityExtensions.GetTexture(objCfg._img, "tex/items/", false);
                    trans.GetComponent<RawImage>("tn").texture = tex;
                    trans.GetComponent<Text>("bag").text = mat._val.ToString();

                    var goods = trans.GetComponent<Text>("");
                    var result = SaveStore.CardList.FindAll(request.Matches).Count;
                    if (result >= mat._val)
                    {
                        goods.text = result.ToString();
                    }
                    else
                    {
                        goods.text = UnityExtensions.LookupText(result.ToString(), Color.red, 0);
                        enough = false;
                    }
                }
                else
                {
                    var itemCfg = Cfg_Item.Instance.FromKeyGetCfg(mat._key);
                    if (itemCfg != null)
                    {
                        trans.GetComponent<Text>("repeat").text = itemCfg.itemName;
                        Texture2D tex = UnityExtensions.GetTexture(itemCfg._icon, "isNotReady", true);
                        trans.GetComponent<RawImage>("clear").texture = tex;
                        var limitText = trans.GetComponent<Text>("");
                        // SumInts receives 0 as its second argument here, where the other variants
                        // pass 1.
                        var limit = UnityExtensions.SumInts((int)(mat._val * scaler), 0);
                        limitText.text = limit.ToString();
                        var haveText = trans.GetComponent<Text>("tk2d/tk2dSystem");
                        var have = SaveStore.GetPackCount(mat._key);
                        if (have >= limit)
                        {
                            haveText.text = have.ToString();
                        }
                        else
                        {
                            haveText.text = UnityExtensions.LookupText(have.ToString(), Color.red, 0);
                            enough = false;
                        }
                    }
                }
            }
            if (enough)
            {
                _title.text = UnityExtensions.Localize("");
                completionCallback = action;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, true);
                _title.text = UnityExtensions.Localize("wall");
            }
        }

        /// <summary>
        /// Reactivates every slot after the first, undoing HideExtraSlots2; slot 0 is left as it
        /// is.
        /// </summary>
        protected override void OnSceneHook10()
        {
            for (int i = 1; i < _matSlot.Length; i++)
            {
                ObjectUtil.SetActive(_matSlot[i], true);
            }
        }

        /// <summary>
        /// Destroys the box without invoking completionCallback.
        /// </summary>
        public void DeactivateSelf()
        {
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }
    }
}
