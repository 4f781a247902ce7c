/*
 * Credits a clicked item slot to the collection: spawns a hit effect at the slot, plays mining
 * sounds, adds its amount to collectedItems2 under a key taken from the object's name, hides it
 * and ends the game once no slots remain.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;
using SoulsGame;
using Random = UnityEngine.Random;
using JsonFx.Json;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    //收集
    public partial class UiGame_Collect : Ui_Generic
    {
        public void ui_itemSlot(GameObject obj)
        {
            GameObject fxObj = UnityExtensions.Spawn(_fxHit);
            var fx = fxObj.GetComponent<Game_Fx>();
            fxObj.transform.position = obj.transform.position;
            fx.Init( null);
            UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, -1f, 1f);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, -1f, 1f);

            // Stops tweens still running on the slot before it is hidden.
            DOTween.Kill(obj.transform);
            // A name such as "gem 3" gives key "gem" and amount 3, and a lone key adds 1.
            string[] aslStr = UnityExtensions.SplitTrimmed(obj.name, ' ');
            string key = aslStr[0];
            int addVal = UnityExtensions.ReadOr<int>(aslStr, 1, 1);
            int chkVal = UnityExtensions.ReadOr<int>(collectedItems2, key, 0);
            UnityExtensions.SetEntry(collectedItems2, key, chkVal + addVal);

            ObjectUtil.SetActive(obj, false);
            --remainingCount;
            _collectCountHint.text = string.Format("x{0}", remainingCount);
            // Each collection hides the count hint's parent, though its text is still updated.
            _collectCountHint.transform.parent.gameObject.SetActive(false);

            if (remainingCount <= 0)
            {
                // Stops this component's coroutines before the end hint shows.
                StopAllCoroutines();
                ShowEndHint(UnityExtensions.Localize("Game End"));
            }
        }
    }
}
