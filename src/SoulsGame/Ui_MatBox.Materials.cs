/*
 * Shows a box listing the materials needed for an unlock. init unpacks a tuple of requirements, a
 * multiplier and an unlock action, and fills one slot per material with its name, icon, required
 * count and owned count. Shortfalls are tinted red and clear a shared flag. Only if nothing falls
 * short is the unlock action kept for ui_btnOk to run before the box closes.
 */
using System;
using JsonFx.Json;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = System.Object;

namespace SoulsGame
{
    public partial class Ui_MatBox : Ui_Generic
    {
        [SerializeField] private Text _title;
        [SerializeField] private GameObject[] _matSlot;
        [SerializeField] private GameObject _btnCancel;
        private Action completionCallback;
        public override void init(Object arg)
        {
            // arg must be a boxed tuple of exactly this element-type list, or the cast throws.
            var (mats, howMuch, unlock) = ((KeyValI[] mats, float howMuch, Action unlock))arg;
            var canAchieve = true;
            for (var i = 0; i < mats.Length; i++)
            {
                // Materials beyond the slot count are neither shown nor checked, so they never
                // affect canAchieve.
                if(i > _matSlot.Length - 1) break;
                
                var matObj = _matSlot[i];
                var mat     = mats[i];
                
                ObjectUtil.SetActive(matObj, true);

                // Card configs are tried first; the continue at the end of this branch skips the
                // item lookup.
                var xObj = ObjectConfig.Inst.GetObjCfg(mat._key);
                if (xObj != null)
                {
                    UnityExtensions.GetText(matObj, "name").text = xObj.rName;
                    var tex        = UnityExtensions.GetTexture(xObj._img, "tex/cards/", false);
                    var img        = UnityExtensions.GetRawImage(matObj, "icon");
                    img.texture = tex;
                    var label = UnityExtensions.GetText(matObj, "num");
                    // Card requirements are shown as given, without the howMuch multiplier.
                    label.text = mat._val.ToString();
                    
                    var ownedText    = UnityExtensions.GetText(matObj, "packNum");
                    // Ownership counts the collection entries whose Id matches, one per card
                    // instance.
                    var ownedCards =  GameState.CardCollection.FindAll(c => c.Id == mat._key);
                    if (ownedCards.Count >= mat._val)
                        ownedText.text = ownedCards.Count.ToString();
                    else 
                    {
                        ownedText.text = UnityExtensions.ToRichText(ownedCards.Count.ToString(), Color.red, 0);
                        canAchieve  = false;
                    }
                        
                    continue;
                }
                    
                var item = Cfg_Item.Inst.FindItem(mat._key);
                if (item != null)
                {
                    UnityExtensions.GetText(matObj, "name").text = item.rName;
                    var tex        = UnityExtensions.GetTexture(item._icon, "tex/items/", false);
                    var img        = UnityExtensions.GetRawImage(matObj, "icon");
                    img.texture = tex;
                    var label = UnityExtensions.GetText(matObj, "num");
                    // The cast truncates toward zero, so a requirement of 3 with howMuch 1.5 gives
                    // 4 before Max.
                    var need  = UnityExtensions.Max((int)(mat._val * howMuch), 1);
                    label.text = need.ToString();
                    
                    var ownedText = UnityExtensions.GetText(matObj, "packNum");
                    var ownedCount = GameState.GetPackCount(mat._key);
                    if (ownedCount >= need)
                        ownedText.text = ownedCount.ToString();
                    else 
                    {
                        ownedText.text = UnityExtensions.ToRichText(ownedCount.ToString(), Color.red, 0);
                        canAchieve  = false;
                    }
                }
                
            }

            if (canAchieve)
            {
                _title.text     = UnityExtensions.Localize("ui_matBox_ok");
                // Left null when anything is lacking, so ui_btnOk then only closes the box.
                completionCallback   = unlock;
            }
            else
            {
                ObjectUtil.SetActive(_btnCancel, false);
                _title.text = UnityExtensions.Localize("ui_matBox_lack");
            }
        }

        public void ui_btnCancel()
        {
            // Unity's overloaded equality makes this false once the object is destroyed, so a
            // second click does nothing.
            if (this != null) ObjectUtil.SafeDestroy(gameObject);
        }

        public void ui_btnOk()
        {
            // The unlock runs before the box is destroyed.
            completionCallback?.Invoke();
            if (this != null) ObjectUtil.SafeDestroy(gameObject);
        }
    }
}
