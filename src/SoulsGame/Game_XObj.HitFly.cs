/*
 * Coroutine that raises the object's image 80 units along a curve, tilts it about Z once the rise
 * ends, then after five seconds hides the object and releases it.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    //scene game object 元件
    public partial class Game_XObj : Game_Cell, IEndDragHandler, IDragHandler,
        IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private IEnumerator hitFly(float duration)
        {
            // SyncShadow runs on every tween update so the shadow follows the sprite while it
            // rises.
            _imgComp.transform.DOLocalMoveY(80f, duration).SetEase(Cfg_BasePfb.Inst._curve._hitFly).OnUpdate(SyncShadow).OnComplete(() =>
      {
          var degrees = UnityExtensions.ScaleVector(45f, 135f);
          // Only a ScaleVector(0, 2) result of 1 flips the tilt, so 90 becomes -90.
          if (UnityExtensions.ScaleVector(0, 2) == 1)
          {
              degrees = -degrees;
          }
          _imgComp.transform.DOLocalRotate(new Vector3(0, 0, degrees), duration);
      });


            // The wait starts when the rise tween starts, so it includes the rise and tilt time.
            yield return new WaitForSeconds(5f);
            ObjectUtil.SetActive(gameObject, false);
            Release(false);
        }
    }
}
