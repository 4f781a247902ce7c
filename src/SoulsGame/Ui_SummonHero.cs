/*
 * Runs a summon screen. init takes a Vector3 start position passed as an object and starts a
 * coroutine that moves and scales the gem from that point to its laid-out position, then turns on
 * its effect. Tapping the gem stops that tween, hides the gem panel, shows a click effect and
 * fades the background to black before showing _panelDiy. Cancel fades the screen to black and
 * destroys this UI once the fade is done.
 */
#pragma warning disable 0414
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
   public class Ui_SummonHero : Ui_Generic
   {
      [SerializeField] private Image _bg;
      [SerializeField] private RectTransform _gemSummon;
      [SerializeField] private GameObject _gemFx;
      [SerializeField] private GameObject _gemFxClick;
      [SerializeField] private GameObject _panelGem;
      [SerializeField] private GameObject _panelDiy;

      public void ui_btnCancel()
      {
         Ui_Loading.colorInOut(Color.black, OnCancelFaded, null, true, 0.3f, 0.9f);
      }

      private IEnumerator SummonGem(Vector3 gemStartPos)
      {
         // The gem's current placed position is read first because it becomes the end point of the
         // move.
         Vector3 targetPos = ((Transform)_gemSummon).position;
         ((Transform)_gemSummon).position = gemStartPos;
         _gemSummon.DOMove(targetPos, 1f).SetEase(Ease.OutExpo);
         ((Transform)_gemSummon).localScale = new Vector3(0.5f, 0.5f, 0.5f);
         _gemSummon.DOScale(1f, 1f).SetEase(Ease.OutExpo);
         // Waits out the one-second move and scale tweens before the effect appears.
         yield return new WaitForSeconds(1f);
         ObjectUtil.SetActive(_gemFx.gameObject, true);
      }

      protected override void OnAwakeBase2()
      {
         ObjectUtil.SetActive(_panelDiy, true);
      }

      protected override void KillTweens()
      {
         _gemSummon.DOKill(false);
         // Calls the entry stored under "onSummonEnd" with a null argument.
         this["onSummonEnd"].Invoke((object)null);
      }

      public override void init(object jijjiiijijjijiiijiiijjjijjjiijjjjijjjjjiijiiiji)
      {
         // The argument must be a boxed Vector3, because unboxing any other type throws
         // InvalidCastException.
         Vector3 jijjiiijijjijiiijiiijjjijjjiijjjjijjjjjiijiiiji2 = (Vector3)jijjiiijijjijiiijiiijjjijjjiijjjjijjjjjiijiiiji;
         StartCoroutine(SummonGem(jijjiiijijjijiiijiiijjjijjjiijjjjijjjjjiijiiiji2));
      }

      public void ui_btnGem()
      {
         // Stops the move and scale tweens if the gem is tapped before they finish.
         _gemSummon.DOKill(false);
         ObjectUtil.SetActive(_panelGem, false);
         ObjectUtil.SetActive(_gemFxClick, true);
         StartCoroutine(FadeBackground());
      }

      private void OnCancelFaded()
      {
         ui_destroy();
      }

      protected override void OnSetupBase()
      {
         ObjectUtil.SetActive(_panelDiy, false);
      }

      private IEnumerator FadeBackground()
      {
         _bg.DOColor(Color.black, 1f);
         yield return new WaitForSeconds(1f);
         ObjectUtil.SetActive(_panelDiy, true);
      }
   }
}
