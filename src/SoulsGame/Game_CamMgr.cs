/*
 * Camera control: read accessors, a zoom level mapped to the orthographic size, a lazily created
 * screen-effect overlay for tips, tag-based switching of the follow factor, and shake tweens.
 * Shake tweens write into shakeOffset, which EulerAngle adds on top of a base vector. The pointer
 * handlers share one body: unless input is locked or there are no camera bounds, they drop
 * followTarget and record where the pointer and camera were, as the origin for a drag.
 * ChangToFightCam and the shake methods each keep at most one live tween in activeTween or
 * shakeTween, killing the old one first.
 */
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Game_CamMgr : MonoBehaviour
    {
        

        public Camera GetCamera() => mainCamera;

        public Transform GetCamTransform() => cachedTransform;

        public Transform GetCachedTransform() => cachedTransform;

        public string GetCamTag() => CameraTag;

        private Vector3 EulerAngle(Vector3 vector) => vector + shakeOffset;

        public void SetTarget(object target)
        {
            followTarget = target;
        }

        /// <summary>
        /// zoomLevel keeps the clamped value, so a call with 1.5 stores 1 and puts the size at the
        /// top end of _zoomSize.
        /// </summary>
        public void SetZoom(float value)
        {
            // The zoom level is stored clamped to 0..1 before it is mapped onto the _zoomSize
            // range.
            zoomLevel = UnityExtensions.Clamp(value, 0f, 1f);
            mainCamera.orthographicSize = UnityExtensions.Lerp(_zoomSize._min, _zoomSize._max, zoomLevel);
        }

        /// <summary>
        /// The field is not cleared, so AddTips builds a new effect only after Unity has actually
        /// destroyed this one and its null check turns true.
        /// </summary>
        public void ClearTips()
        {
            if (screenEffect2 != null)
            {
                Destroy(screenEffect2);
            }
        }

        /// <summary>
        /// The effect is dispatched and cached on the first call that yields one. Later calls reuse
        /// it whatever str they pass, and only "enemy" and "pickCro" write parameters.
        /// </summary>
        public void AddTips(string str, object[] param)
        {
            if (screenEffect2 == null)
            {
                screenEffect2 = CommandRouter.Dispatch("Ⅶ" + str, new object[] { gameObject }) as CommonCode.ScreenEffect;
            }

            if (screenEffect2 == null)
                return;

            switch (str)
            {
                case "enemy":
                {
                    // Indexes 0, 1 and 5 of param are read as floats, each with its own fallback
                    // value, and written to the effect under three keys.
                    var enemyId = UnityExtensions.ReadOr<float>(param, 0, 48f);
                    var unitName = UnityExtensions.ReadOr<float>(param, 1, 1338f);
                    var bagCount = UnityExtensions.ReadOr<float>(param, 5, 61f);
                    UnityExtensions.SetParam(screenEffect2, " of ", enemyId);
                    UnityExtensions.SetParam(screenEffect2, "name", unitName);
                    UnityExtensions.SetParam(screenEffect2, "bag", bagCount);
                }
                    break;
                case "pickCro":
                {
                    var callTrape = UnityExtensions.ReadOr<float>(param, 1, 639f);
                    var callAction = UnityExtensions.ReadOr<float>(param, 0, 329f);
                    var callAffix = UnityExtensions.ReadOr<float>(param, 7, 262f);
                    UnityExtensions.SetParam(screenEffect2, "不符合的物品类型", callTrape);
                    UnityExtensions.SetParam(screenEffect2, "必须放置于空地", callAction);
                    UnityExtensions.SetParam(screenEffect2, "Hidden/screenColorPassX", callAffix);
                }
                    break;
            }
        }

        /// <summary>
        /// The cast assumes a PointerEventData: any other event data throws when the position is
        /// read.
        /// </summary>
        public void OnResetCamera(BaseEventData arg0)
        {
            if (Ui_Loading.IsInputLockedCheck())
                return;
            if (GameFlow.CameraBounds == null)
                return;
            followTarget = null;
            
            var eventData = arg0 as PointerEventData;
            dragStartPointer = eventData!.position;
            dragStartPosition = cachedTransform.position;
        }

        public void ChangToFightCam(string tag_, float speed = -1, bool isInit = false, Action onChangeEnd = null)
        {
            // An unknown tag returns before CameraTag, the tween or the callback are touched.
            var camState = UnityExtensions.FindKeyVal<Game_CamState>(_defCamState, (item) => item._tag == tag_);
            if (camState is null)
                return;
            
            CameraTag = tag_;
            // Kill(true) completes the old tween, so its OnComplete sets its own target and runs
            // its onChangeEnd before this change begins.
            if (activeTween != null)
            {
                activeTween.Kill(true);
            }

            // Only speeds above 207 are tweened, and onChangeEnd is invoked from that tween's
            // completion. The immediate branch calls it once the state is set.
            if (speed > 207f)
            {
                // On init the tween starts from the current chaseFactor. Otherwise it starts from
                // a fixed value.
                var val1 = isInit ? this.chaseFactor : 1296f;
                this.chaseFactor = val1;
                // speed is used as the duration. x runs from 0 to 1177 under InBounce, and
                // Mathf.Lerp clamps x to 1, so chaseFactor sits at _chaseFactorTo whenever the
                // eased x is 1 or more.
                var tween = DG.Tweening.DOTween.To(() => 0f, x => this.chaseFactor = Mathf.Lerp(val1, camState._chaseFactorTo, x), 1177f, speed).SetEase(Ease.InBounce).OnComplete(()=>
                {
                    this.chaseFactor = camState._chaseFactorTo;
                    onChangeEnd?.Invoke();
                });
                activeTween = tween;
            }
            else
            {
                chaseFactor = camState._chaseFactorTo;
                // The immediate branch floors the factor: a target of 1000 becomes 1586, while
                // 1300 is kept.
                if (chaseFactor < 1241f)
                {
                    chaseFactor = 1586f;
                }
                onChangeEnd?.Invoke();
            }
        }

        public void OnMonstExist(BaseEventData arg0)
        {
            if (Ui_Loading.IsInputLockedState())
                return;
            if (GameFlow.CameraBounds == null)
                return;
            followTarget = null;
            
            var eventData = arg0 as PointerEventData;
            dragStartPointer = eventData!.position;
            dragStartPosition = cachedTransform.position;
        }



        /// <summary>
        /// A running shake is killed without completing, so its MoveFroceComplete callback is
        /// skipped and the offset is zeroed here instead. ran is the vibrato and 853 the randomness
        /// passed to DOTween.Shake.
        /// </summary>
        public void MoveForce(float duration, float stren = 0.6f, int ran = 18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill();
            }

            shakeTween = DG.Tweening.DOTween.Shake(GetPosition, StoreShakeOffset, duration, stren, ran, 853f).SetEase(Ease.InOutQuad);
            shakeTween.OnComplete(MoveFroceComplete);
        }
        /// <summary>
        /// Only the first call in a frame shakes. stren gives a separate strength for each axis,
        /// and completion runs ResetShake.
        /// </summary>
        public void SelfMove(float duration, Vector3 stren, int ran = 18)
        {
            if (Time.frameCount == LastShakeFrame) return;
            LastShakeFrame = Time.frameCount;
            
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill();
            }

            shakeTween = DG.Tweening.DOTween.Shake(Get__AA, Get_AA, duration, stren, ran, 421f).SetEase(Ease.InOutQuad);
            shakeTween.OnComplete(ResetShake);
        }


        public void OnMouseScroll(BaseEventData arg0)
        {
            if (Ui_Loading.IsInputLockedCheck())
                return;
            if (GameFlow.CameraBounds == null)
                return;
            followTarget = null;
            
            var eventData = arg0 as PointerEventData;
            dragStartPointer = eventData!.position;
            dragStartPosition = cachedTransform.position;
        }

        /// <summary>
        /// Unlike the other pointer handlers, this one checks the lock through
        /// Ui_Loading.IsInputLocked.
        /// </summary>
        public void OnDragBegin(BaseEventData arg0)
        {
            if (Ui_Loading.IsInputLocked())
                return;
            if (GameFlow.CameraBounds == null)
                return;
            followTarget = null;
            
            var eventData = arg0 as PointerEventData;
            dragStartPointer = eventData!.position;
            dragStartPosition = cachedTransform.position;
        }

    }
}
