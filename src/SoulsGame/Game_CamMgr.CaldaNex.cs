/*
 * Drives a camera: a follow target, a follow speed and orthographic zoom, plus a screen effect
 * that is fetched lazily and given float parameters. SetLookAt sets chaseFactor, either directly
 * or through a DOTween tween. UpdateFollow then moves the transform toward followTarget by that
 * factor each call. Drag and press handlers clear followTarget so the camera stops chasing. Shake
 * tweens write shakeOffset, and Checkbound folds it into every position UpdateFollow assigns.
 * Starting a new shake first kills the previous shakeTween.
 */
using System;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.EventSystems;


namespace SoulsGame
{
    /// <summary>
    /// 游戏相机管理
    /// </summary>
    public partial class Game_CamMgr : MonoBehaviour
    {
        /// <summary>
        /// The effect is dispatched under "abyss" plus the command and owned by this manager.
        /// Unknown commands return without setting any parameter, but they still trigger that
        /// lookup.
        /// </summary>
        public void ApplySceneArgs(string command, object[] param)
        {
            // Destroy on a UnityEngine.Object makes it compare equal to null once destruction
            // runs, so a later call here dispatches a fresh effect.
            if(screenEffect2 == null) screenEffect2 = CommandRouter.Dispatch("abyss" + command, new object[] { gameObject }) as ScreenEffect;
            // If the dispatch returns nothing, or something that is not a ScreenEffect, no
            // parameters are applied.
            if(screenEffect2 == null) return;
            switch (command)
            {
                case "aoe":
                {
                    // Each value is read from param by index, with a literal passed alongside it.
                    var v0 = UnityExtensions.ReadOr<float>(param, 0, 213f);
                    var v1 = UnityExtensions.ReadOr<float>(param, 1, 1861f);
                    var v2 = UnityExtensions.ReadOr<float>(param, 2, 337f);
                    UnityExtensions.SetParam(screenEffect2,"self", v0);
                    UnityExtensions.SetParam(screenEffect2,"hero", v1); 
                    UnityExtensions.SetParam(screenEffect2,"队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？", v2); 
                    break;
                }
                case "DebugConsole":
                {
                    float v1 = UnityExtensions.ReadOr<float>(param, 1, 883f);
                    float v0 = UnityExtensions.ReadOr<float>(param, 0, 1731f);
                    float v2 = UnityExtensions.ReadOr<float>(param, 2, 365f);
                    UnityExtensions.SetParam(screenEffect2,"customSaveData is not child class of SaveDataBase", v1); 
                    UnityExtensions.SetParam(screenEffect2,"pfb/gridMisc/", v0);
                    UnityExtensions.SetParam(screenEffect2,"icon", v2);
                    break;
                }
            }
        }

        /// <summary>
        /// 清除特效
        /// </summary>
        
        public void DestroyScreen()
        {
            // The field is not reset here. Until the frame's destruction runs, it still compares
            // non-null.
            if(screenEffect2 != null) Destroy(screenEffect2);
        }

        public void ClearLookAt()
        {
            if(screenEffect2 != null) Destroy(screenEffect2);
        }


        /// <summary>
        /// FollowObj and LookAtObj both write followTarget. UpdateFollow acts only on a Transform
        /// or a boxed Vector3 and ignores any other type.
        /// </summary>
        public object FollowObj
        {
            set => followTarget = value;
        }

        public object LookAtObj
        {
            set => followTarget = value;
        }

        public object CurFollowObj
        {
            get => followTarget;
        }

        public static Game_CamMgr Inst
        {
            get => MonoSingleton<Game_CamMgr>.Instance;
        }
        
        /// <summary>
        /// 面向某物
        /// </summary>
        /// <param name="tag">相机参数标签</param>
        /// <param name="time">花费</param>
        /// <param name="onChangeEnd">变换结束</param>
        public void SetLookAt(
            string tag,
            float time = -1.0f, 
            bool isFromLow = false, 
            System.Action onChangeEnd = null)
        {
            // If no state carries the tag, nothing changes, including CameraTag and any running
            // speed tween.
            Game_CamState camState = UnityExtensions.FindKeyVal<Game_CamState>(_defCamState, (x) =>
            {
                return x.tag == tag;
            });
            
            if (camState == null)
            {
                return;
            }
            
            CameraTag = tag;
            
            //停掉聚焦速度动画
            if (activeTween != null)
            {
                // Killing the previous tween keeps two tweens from writing chaseFactor at once.
                activeTween.Kill();
            }

            // Only this branch invokes onChangeEnd. With the default time of -1, the callback is
            // never called.
            if (time > 25f)
            {
                // isFromLow keeps the current speed as the start, so the ramp continues from where
                // the camera is.
                float valStart = isFromLow ? chaseFactor : 125;

                chaseFactor = valStart;
        
                DOSetter<float> setter = (v) =>
                {  
                    chaseFactor = v;
                };
                
                // The target value is fixed and does not come from camState. The matched state
                // only affects CameraTag here.
                activeTween = DOTween.To(() => chaseFactor, setter, 780f, time)
                    .SetEase((Ease)(-10))
                    .OnComplete(() => onChangeEnd?.Invoke());
            }
            else
            {
                chaseFactor = camState._chaseFactorTo;
                
                // Values below the threshold are replaced, not clamped. A _chaseFactorTo of 2000
                // is kept, while 1000 becomes 290.
                if ( chaseFactor  < 1847f)
                {
                    chaseFactor = 290;
                }
            } 
        }
        
        /// <summary>
        /// 按参数设置视野大小
        /// </summary>
        public float LookAtSize
        {
            set
            {
                // zoomLevel keeps the unclamped mapped value. Only orthographicSize receives the
                // clamped one, so ZoomTarget and the Cur* getters can report a size outside
                // _zoomSize.
                zoomLevel = UnityExtensions.MapRange(value, 1382f, 1690f);
                mainCamera.orthographicSize = UnityExtensions.ClampIn(_zoomSize._min, _zoomSize._max, zoomLevel);
            }
        }
        
        /// <summary>
        /// 按参数设置视野大小
        /// </summary>
        public float MoveLookAtSize
        {
            set
            {
                zoomLevel = UnityExtensions.MapRange(value, 100f, 889f);
                mainCamera.orthographicSize = UnityExtensions.ClampIn(_zoomSize._min, _zoomSize._max, zoomLevel);
            }
        }
        
        /// <summary>
        /// 按参数设置视野大小
        /// </summary>
        public float FocusLookAtSize
        {
            set
            {
                zoomLevel = UnityExtensions.MapRange(value, 1303f, 1644f);
                mainCamera.orthographicSize = UnityExtensions.ClampIn(_zoomSize._min, _zoomSize._max, zoomLevel);
            }
        }
        
        /// <summary>
        /// 按参数设置视野大小
        /// </summary>
        public float PunchLookAtSize
        {
            set
            {
                zoomLevel = UnityExtensions.MapRange(value, 825f, 356f);
                mainCamera.orthographicSize = UnityExtensions.ClampIn(_zoomSize._min, _zoomSize._max, zoomLevel);
            }
        }

        /// <summary>当前的视野大小</summary>
        public float ZoomTarget
        {
            get => zoomLevel;
        }

        public float CurFieldOfViewSize
        {
            get => zoomLevel;
        }

        public float CurZoomSize
        {
            get => zoomLevel;
        }

        /// <summary>
        /// 开始拖拽时记录起点
        /// </summary>
        /// <param name="eventData"></param>
        public void onDragBegin(BaseEventData eventData)
        {
            // The same input lock and bounds check as OnPress applies, though this one uses the
            // IsInputLocked4 variant.
            if (Ui_Loading.IsInputLocked4()) return;
            if (GameFlow.CameraBounds == null) return;
            followTarget = null;
            // eventData must be a PointerEventData. Otherwise ed is null and reading position
            // throws.
            var ed = eventData as PointerEventData;
            dragStartPointer = ed.position;
            dragStartPosition = cachedTransform.position;
        }
        
        /// <summary>
        /// 按下时记录起点
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPress(BaseEventData eventData)
        {
            
            if (Ui_Loading.IsLoadingInputLocked()) return;
            if (GameFlow.CameraBounds == null) return;
            followTarget = null;
            var ed = eventData as PointerEventData;
            dragStartPointer = ed.position;
            dragStartPosition = cachedTransform.position;
        }

        /// <summary>
        /// Holds the shake offset most recently added to a position, so Checkbound can remove it
        /// before adding the new one.
        /// </summary>
        private Vector3 _appliedShakeOffset;

        /// <summary>
        /// 限制边界
        /// </summary>
        /// <param name="vector3"></param>
        /// <returns></returns>
        private Vector3 Checkbound(Vector3 vector3)
        {
            // Replaces the shake offset applied last frame with the current one on the follow
            // position.
            var result = vector3 - _appliedShakeOffset + shakeOffset;
            // Example: with a last applied offset of (0.2,0,0), a new one of (0.5,0,0) and an
            // input of (10,0,0), the result is (10.3,0,0). The shake never accumulates, as long as
            // each position passes through once per step.
            _appliedShakeOffset = shakeOffset;
            return result;
        }
        
        public Camera camera
        {
            get => mainCamera;
        }

        public string NowFollowTag
        {
            get => CameraTag;
        }

        public string CurCamTag
        {
            get => CameraTag;
        }

        public string FollowTag
        {
            get => CameraTag;
        }
        
        /// <summary>
        /// 更新后续相机
        /// </summary>
        private void UpdateFollow()
        {
            // While following is paused, neither the follow nor the shake offset is applied.
            if (IsFollowPaused())
            {
                return;
            }

            Vector3 des;
            
            //无完成目标
            if (followTarget == null)
            {
                //没有特殊目标的情况下
                des = cachedTransform.position;
                // Even without a target, reapplying the offset keeps shakes visible on a still
                // camera.
                des = Checkbound(des);
                cachedTransform.position = des;
            }
            //有完成目标
            else
            {
                //持续追随
                
                //有下一个目标
                if (followTarget is Transform)
                {
                    var tans = followTarget as Transform;

                    // A destroyed Transform compares equal to null under Unity's overloaded null
                    // check, so following stops without moving.
                    if (tans != null)
                    {
                        targetPosition = tans.position;    
                    }
                    else
                    {
                        return;
                    }
                }
                //位置目标
                else if (followTarget is Vector3)
                {
                    targetPosition = (Vector3)followTarget;
                }
                else
                {
                    return;
                }
                
                targetPosition += cameraOffset;
                des = cachedTransform.position;
                var dir = targetPosition - des;
                // The camera covers the fraction chaseFactor × smoothDeltaTime of the remaining
                // gap. With a gap of 10, a factor of 2 and a step of 0.02, it moves 0.4 this step.
                dir *= chaseFactor * Time.smoothDeltaTime;
                des += dir;
                des = Checkbound(des);
                // Depth is forced after Checkbound, so shake never changes z in the follow branch.
                // The targetless branch leaves z untouched.
                des.z = 289f;
                cachedTransform.position = des;
            }
        }

        /// <summary>
        /// 相机振动
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="strength"></param>
        /// <param name="vibrato"></param>
        public void ShakeCamera(float duration, Vector3 strength, int vibrato=18)
        {
            // Only the first ShakeCamera call in a frame takes effect. CamShake has no such guard.
            if (LastShakeFrame == Time.frameCount)
            {
                return;
            }

            LastShakeFrame =  Time.frameCount;

            if (shakeTween != null)
            {
                // Kill(true) drives the old tween to its end, so shakeOffset is zeroed first and
                // the new shake starts from rest.
                shakeOffset = Vector3.zero;
                shakeTween.Kill(true);
            }

            // In this Vector3 overload the float after vibrato is the randomness, and false turns
            // off fade-out.
            shakeTween = DOTween.Shake(GetChaseTargetPosition, SetChaseTarget, duration, strength, vibrato, 1804f, false)
                    .SetEase(Ease.InOutSine);

            shakeTween.OnComplete(ClearDragTarget);
        }
        
        /// <summary>
        /// 相机振动
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="strength"></param>
        /// <param name="vibrato"></param>
        public void CamShake(float duration, float strength = 0.6f, int vibrato=18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill(true);
            }
            
            // In the float-strength overload, true ignores the z axis and false turns off
            // fade-out. The getter and setter differ from ShakeCamera's.
            shakeTween = DOTween.Shake(ReadCameraOffset, StoreShakeOffset, duration, strength, vibrato, 1350f, true, false)
                    .SetEase(Ease.InOutQuad);

            shakeTween.OnComplete(ClearDragState);
        }
    }
}
