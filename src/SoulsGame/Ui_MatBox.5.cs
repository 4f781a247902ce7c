/*
 * Fills a material-requirement popup and closes it. Each Apply method unpacks a tuple of
 * requirement entries, a multiplier and a completion action. It writes each entry into a matching
 * slot of _matSlot, comparing the required amount with what the player holds as cards in
 * GameState.CardCollection or as items in the pack. When nothing is short, the method stores the
 * action in completionCallback, and the close methods (Close2, Dismiss, Hide, Exit) invoke it
 * before destroying the popup. The Show/Hide/Reset slot overrides only toggle slot visibility.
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
        /// Entries are matched to slots by index. Each key is tried first as an ObjectConfig entry
        /// counted as cards, then as a Cfg_Item entry counted in the pack. A shortfall in any slot
        /// clears hasAll.
        /// </summary>
        public override void ApplyMaterials(object args)
        {
            // The cast throws InvalidCastException unless args is exactly a (KeyValI[], float,
            // Action) tuple, so callers must pack these three values in this order.
            var (items, rate, onDone) = ((KeyValI[], float, Action))args;

            // hasAll stays true if no slot is found short, including when no key matches either
            // config.
            bool hasAll = true;
            for (int i = 0; i < items.Length; i++)
            {
                // Entries beyond the slot count are ignored. With 5 entries and 4 slots, the fifth
                // is skipped. With no slots, Length - 1 is -1 and the loop breaks at once.
                if (i > _matSlot.Length - 1)
                    break;
                var slot = _matSlot[i];
                var mat = items[i];
                // Each filled slot is set inactive here. Nothing later in this method reactivates
                // it.
                ObjectUtil.SetActive(slot, false);
                // An ObjectConfig match takes priority, and the continue at the end of this branch
                // stops the Cfg_Item lookup for the same key.
                var obj = ObjectConfig.LoadInstanceB().FindB(mat._key);
                if (obj != null)
                {
                    UnityExtensions.FindText(slot, "stop").text = obj.NameText();
                    var tex = UnityExtensions.GetTexture(obj._img, "sand", true);
                    UnityExtensions.FindRawImage(slot, "showUi").texture = tex;
                    UnityExtensions.FindText(slot, "taunt").text = mat._val + "";
                    var txt = UnityExtensions.FindText(slot, "onClickNode");
                    // Owned cards are counted by template: every CardCollection entry whose tpl
                    // equals the key counts once.
                    var cards = GameState.CardCollection.FindAll(cc => cc.tpl == mat._key);
                    // Card requirements use mat._val directly and ignore rate. Needing 3 while
                    // owning 2 shows "2" in red and clears hasAll.
                    if (cards.Count >= mat._val)
                        txt.text = cards.Count + "";
                    else
                    {
                        txt.text = UnityExtensions.LookupText(cards.Count + "", Color.red, 0);
                        hasAll = false;
                    }
                    // Skips the item lookup below, since this key was already handled as a card.
                    continue;
                }
                //物品数量是否足够
                var item = Cfg_Item.Inst.FindItemByIdentifier(mat._key);
                // When neither config knows the key, the slot gets no text or texture, and hasAll
                // is not affected.
                if (item != null)
                {
                    UnityExtensions.FindText(slot, "{0:F0} %").text = item.NameText();
                    var tex = UnityExtensions.GetTexture(item._icon, "lv", true);
                    UnityExtensions.FindRawImage(slot, "Add").texture = tex;
                    var text = UnityExtensions.FindText(slot, "!=");
                    // The item requirement is scaled by rate and truncated by the int cast before
                    // SumInts. For example, _val 3 at rate 1.5 gives 4.5, which becomes 4.
                    var need = UnityExtensions.SumInts((int)(mat._val * rate), 0);
                    text.text = need + "";
                    var text2 = UnityExtensions.FindText(slot, "ic/Fight_eq_icon_nb");
                    // Held amount comes from the pack by the same key. The owned figure turns red
                    // only when it is below the scaled need.
                    var hasItem = GameState.GetPackCount(mat._key);
                    if (hasItem >= need)
                        text2.text = hasItem + "";
                    else
                    {
                        text2.text = UnityExtensions.LookupText(hasItem + "", Color.red, 0);
                        hasAll = false;
                    }
                    continue;
                }
            }
            // Only a fully satisfied list stores onDone. Otherwise onDone is dropped, and the
            // cancel button is hidden.
            if (hasAll)
            {
                _title.text = UnityExtensions.Localize("soulBlue");
                // Stored so that a later Close2, Dismiss, Hide or Exit call runs the caller's
                // action before the popup is destroyed.
                completionCallback = onDone;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = UnityExtensions.Localize("_gFogRange");
            }
        }

        /// <summary>
        /// Runs the stored callback first, so it fires even though the object is destroyed right
        /// after. When no callback was stored, the null-conditional call does nothing.
        /// </summary>
        public void Close2()
        {
            completionCallback?.Invoke();
            // Unity overloads the null comparison for destroyed objects, so this skips destroying
            // a popup that is already gone.
            if (this != null)
                ObjectUtil.DestroyGameObject(gameObject);
        }

        /// <summary>
        /// Turns every slot back on by index, covering slots that an Apply call deactivated.
        /// </summary>
        protected override void ShowAllSlots2()
        {
            var slots = _matSlot;
            for (int i = 0; i < slots.Length; i++)
                ObjectUtil.SetActive(slots[i], true);
        }

        /// <summary>
        /// Behaves exactly like Close2: it invokes the callback, then destroys the popup.
        /// </summary>
        public void Dismiss()
        {
            completionCallback?.Invoke();
            if (this != null)
                ObjectUtil.DestroyGameObject(gameObject);
        }

        /// <summary>
        /// Same sequence as Close2, under another name.
        /// </summary>
        public void Hide()
        {
            completionCallback?.Invoke();
            if (this != null)
                ObjectUtil.DestroyGameObject(gameObject);
        }

        /// <summary>
        /// Same sequence as Close2, under another name.
        /// </summary>
        public void Exit()
        {
            completionCallback?.Invoke();
            if (this != null)
                ObjectUtil.DestroyGameObject(gameObject);
        }

        /// <summary>
        /// Starts at index 1, so the first slot keeps its current state and all later slots are
        /// turned off.
        /// </summary>
        protected override void HideExtraSlots()
        {
            var slots = _matSlot;
            for (int i = 1; i < slots.Length; i++)
                ObjectUtil.SetActive(slots[i], false);
        }

        /// <summary>
        /// Reactivates every slot by index, the same loop as ShowAllSlots2.
        /// </summary>
        protected override void ResetSlots2()
        {
            var slots = _matSlot;
            for (int i = 0; i < slots.Length; i++)
                ObjectUtil.SetActive(slots[i], true);
        }

        /// <summary>
        /// Same effect as ShowAllSlots2, using foreach instead of an index.
        /// </summary>
        protected override void ShowSlotsForeach2()
        {
            foreach (var slot in _matSlot)
                ObjectUtil.SetActive(slot, true);
        }

        /// <summary>
        /// Indexed loop that turns every slot on.
        /// </summary>
        protected override void ShowSlotsIndexed()
        {
            var slots = _matSlot;
            for (int i = 0; i < slots.Length; i++)
                ObjectUtil.SetActive(slots[i], true);
        }

        /// <summary>
        /// foreach loop that turns every slot on.
        /// </summary>
        protected override void ShowSlotsEach()
        {
            foreach (var slot in _matSlot)
                ObjectUtil.SetActive(slot, true);
        }

        /// <summary>
        /// Destroys the popup without invoking completionCallback, so a stored action is not run on
        /// this path.
        /// </summary>
        public void Collapse()
        {
            if (this != null)
                ObjectUtil.DestroyGameObject(gameObject);
        }
        
        /// <summary>
        /// Same flow as ApplyMaterials, but it uses a different ObjectConfig/Cfg_Item instance and
        /// finder pair and other text lookups. It also passes 1 instead of 0 as the last argument
        /// of the item SumInts and the red LookupText.
        /// </summary>
        public override void ApplySpaceTimeShards(object args)
        {
            var (items, rate, onDone) = ((KeyValI[], float, Action))args;

            bool hasAll = true;
            for (int i = 0; i < items.Length; i++)
            {
                if (i > _matSlot.Length - 1)
                    break;
                var slot = _matSlot[i];
                var mat = items[i];
                ObjectUtil.SetActive(slot, false);
                // The lookup order is still card config first, then item config, so a key present
                // in both is shown as a card.
                var obj = ObjectConfig.LoadInstanceC().FindC(mat._key);
                if (obj != null)
                {
                    UnityExtensions.FindText(slot, "spaceTimeShard").text = obj.NameAlt();
                    var tex = UnityExtensions.GetTexture(obj._img, "tex/skills/", true);
                    UnityExtensions.FindRawImage(slot, "Library not set").texture = tex;
                    UnityExtensions.FindText(slot, "tri").text = mat._val + "";
                    var txt = UnityExtensions.FindText(slot, "Rotate Camera");
                    var cards = GameState.CardCollection.FindAll(cc => cc.tpl == mat._key);
                    if (cards.Count >= mat._val)
                        txt.text = cards.Count + "";
                    else
                    {
                        txt.text = UnityExtensions.LookupText(cards.Count + "", Color.red, 0);
                        hasAll = false;
                    }
                    continue;
                }
                var item = Cfg_Item.LoadInstance3().FindItemA(mat._key);
                if (item != null)
                {
                    UnityExtensions.FindText(slot, "block").text = item.NameAlt();
                    var tex = UnityExtensions.GetTexture(item._icon, "Empty", false);
                    UnityExtensions.FindRawImage(slot, "elite").texture = tex;
                    var text = UnityExtensions.FindText(slot, "error room id : ");
                    // Same truncating scale as in ApplyMaterials. With _val 5 at rate 0.5, the
                    // product 2.5 becomes 2 before SumInts receives it with 1 as its second
                    // argument.
                    var need = UnityExtensions.SumInts((int)(mat._val * rate), 1);
                    text.text = need + "";
                    var text2 = UnityExtensions.FindText(slot, "]");
                    var hasItem = GameState.GetPackCount(mat._key);
                    if (hasItem >= need)
                        text2.text = hasItem + "";
                    else
                    {
                        text2.text = UnityExtensions.LookupText(hasItem + "", Color.red, 1);
                        hasAll = false;
                    }
                    continue;
                }
            }
            if (hasAll)
            {
                _title.text = UnityExtensions.Localize("cardFire");
                // As in ApplyMaterials, only a complete list makes the close methods run onDone.
                completionCallback = onDone;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = UnityExtensions.Localize("★");
            }
        }
        
        /// <summary>
        /// Same flow as ApplyMaterials, except that slots are set active instead of inactive,
        /// descriptions fill the name fields, and both title keys are empty strings.
        /// </summary>
        public override void ApplyAimCards(object args)
        {
            var (items, rate, onDone) = ((KeyValI[], float, Action))args;

            bool hasAll = true;
            for (int i = 0; i < items.Length; i++)
            {
                if (i > _matSlot.Length - 1)
                    break;
                var slot = _matSlot[i];
                var mat = items[i];
                // Unlike ApplyMaterials and ApplySpaceTimeShards, each filled slot is shown here.
                ObjectUtil.SetActive(slot, true);
                var obj = ObjectConfig.LoadInstanceD().FindD(mat._key);
                if (obj != null)
                {
                    UnityExtensions.FindText(slot, "★护卫目标到达房间出口").text = obj.DescText();
                    var tex = UnityExtensions.GetTexture(obj._img, "kill", false);
                    UnityExtensions.FindRawImage(slot, "Splash").texture = tex;
                    UnityExtensions.FindText(slot, "aimEnemy").text = mat._val + "";
                    var txt = UnityExtensions.FindText(slot, "showUi");
                    var cards = GameState.CardCollection.FindAll(cc => cc.tpl == mat._key);
                    if (cards.Count >= mat._val)
                        txt.text = cards.Count + "";
                    else
                    {
                        txt.text = UnityExtensions.LookupText(cards.Count + "", Color.red, 1);
                        hasAll = false;
                    }
                    continue;
                }
                var item = Cfg_Item.get_Instance().FindItemB(mat._key);
                if (item != null)
                {
                    UnityExtensions.FindText(slot, "atk").text = item.DescText();
                    var tex = UnityExtensions.GetTexture(item._icon, "/cfg", false);
                    UnityExtensions.FindRawImage(slot, "hp").texture = tex;
                    var text = UnityExtensions.FindText(slot, "cfg file error");
                    // The item need again ignores the fractional part of _val × rate, for example
                    // 2 × 1.25 = 2.5, which becomes 2.
                    var need = UnityExtensions.SumInts((int)(mat._val * rate), 0);
                    text.text = need + "";
                    var text2 = UnityExtensions.FindText(slot, "rand");
                    var hasItem = GameState.GetPackCount(mat._key);
                    if (hasItem >= need)
                        text2.text = hasItem + "";
                    else
                    {
                        text2.text = UnityExtensions.LookupText(hasItem + "", Color.red, 1);
                        hasAll = false;
                    }
                    continue;
                }
            }
            // The title key is the same empty string in both branches. Only the callback storage
            // and the cancel button differ.
            if (hasAll)
            {
                _title.text = UnityExtensions.Localize("");
                completionCallback = onDone;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = UnityExtensions.Localize("");
            }
        }

        protected override void ShowSlotsLast()
        {
            foreach (var slot in _matSlot)
                ObjectUtil.SetActive(slot, true);
        }
        
        /// <summary>
        /// Same flow as ApplyAimCards with yet another config lookup pair. The difference is that
        /// an incomplete list activates the cancel button instead of hiding it.
        /// </summary>
        public override void ApplyGuides(object args)
        {
            var (items, rate, onDone) = ((KeyValI[], float, Action))args;

            bool hasAll = true;
            for (int i = 0; i < items.Length; i++)
            {
                if (i > _matSlot.Length - 1)
                    break;
                var slot = _matSlot[i];
                var mat = items[i];
                // Slots are shown here as in ApplyAimCards, and entries past the last slot are
                // still skipped.
                ObjectUtil.SetActive(slot, true);
                var obj = ObjectConfig.LoadInstanceA().FindA(mat._key);
                if (obj != null)
                {
                    UnityExtensions.FindText(slot, "guide_objCtrl").text = obj.DescAlt();
                    var tex = UnityExtensions.GetTexture(obj._img, "magic_pillarblast", false);
                    UnityExtensions.FindRawImage(slot, "isSelf").texture = tex;
                    UnityExtensions.FindText(slot, "_b").text = mat._val + "";
                    var txt = UnityExtensions.FindText(slot, "left");
                    var cards = GameState.CardCollection.FindAll(cc => cc.tpl == mat._key);
                    if (cards.Count >= mat._val)
                        txt.text = cards.Count + "";
                    else
                    {
                        txt.text = UnityExtensions.LookupText(cards.Count + "", Color.red, 0);
                        hasAll = false;
                    }
                    continue;
                }
                //物品数量是否足够
                var item = Cfg_Item.LoadInstance2().FindItemC(mat._key);
                if (item != null)
                {
                    UnityExtensions.FindText(slot, "hit").text = item.DescAlt();
                    var tex = UnityExtensions.GetTexture(item._icon, "error json:\n", false);
                    UnityExtensions.FindRawImage(slot, "\n").texture = tex;
                    var text = UnityExtensions.FindText(slot, "");
                    var need = UnityExtensions.SumInts((int)(mat._val * rate), 0);
                    text.text = need + "";
                    var text2 = UnityExtensions.FindText(slot, "slotNum");
                    var hasItem = GameState.GetPackCount(mat._key);
                    if (hasItem >= need)
                        text2.text = hasItem + "";
                    else
                    {
                        text2.text = UnityExtensions.LookupText(hasItem + "", Color.red, 1);
                        hasAll = false;
                    }
                    continue;
                }
            }
            // Stores onDone only when every matched entry is satisfied.
            if (hasAll)
            {
                _title.text = UnityExtensions.Localize("icon");
                completionCallback = onDone;
            }
            else
            {
                // In this variant the cancel button is turned on when something is missing.
                ObjectUtil.SetActive(_btnCancel, true);
                _title.text = UnityExtensions.Localize("tex/fx/");
            }
        }
    }
}
