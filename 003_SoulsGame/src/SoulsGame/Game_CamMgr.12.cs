using UnityEngine;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using CommonCode;

using DG.Tweening;

namespace SoulsGame {
    public partial class Game_CamMgr : MonoBehaviour {

        /// <summary>
        /// An unknown tag returns before anything changes, so the running tween keeps going.
        /// onChangeEnd is only invoked on the tweened path.
        /// </summary>
        public void changeCamState(string tag, float duration = -1f, bool isFrom = false, System.Action onChangeEnd = null) {
            var camState = UnityExtensions.FindKeyVal(_defCamState, val => val._tag.Equals(tag));
            if (camState == null)
                return;

            CameraTag = tag;

            if (activeTween != null)
                activeTween.Kill();

            if (duration > 0) {
                float valStart = isFrom ? chaseFactor : 0f;
                chaseFactor = valStart;

                // The tween only drives a 0..1 progress value, and chaseFactor is lerped from it.
                // With valStart 0 and a target of 4, progress 0.5 gives 2.
                activeTween = DOTween.To(() => 0f, val => chaseFactor = Mathf.Lerp(valStart, camState._chaseFactorTo, val), 1f, duration)
                    .SetEase(Ease.InCirc)
                    .OnComplete(() => {
                        if (onChangeEnd != null)
                            onChangeEnd();
                    });
            } else {
                chaseFactor = camState._chaseFactorTo;
                // Only the instant path holds chaseFactor at 0.01 or above.
                if (chaseFactor < 0.01f)
                    chaseFactor = 0.01f;
            }
        }

        #region touch
        public void ui_onDragStart(BaseEventData _data) {
            if (Ui_Loading.InputLocked)
                return;
            if (GameFlow.CameraBounds == null)
                return;

            // Clearing the target stops UpdateFollow from chasing while the drag runs.
            followTarget = null;
            dragStartPointer = (_data as PointerEventData).position;
            dragStartPosition = cachedTransform.position;
        }
        #endregion

        public void DestroyScreenEffect() {
            if (screenEffect2 != null) {
                Destroy(screenEffect2);
            }
        }

        public void HandleMessage(string val, object[] param) {
            // The effect is created once and then reused for every later message, whatever val is.
            if (!screenEffect2) {
                screenEffect2 = CommandRouter.Dispatch("boss" + val, new object[] { null, gameObject }) as ScreenEffect;
            }
            if (!screenEffect2) {
                return;
            }
            switch (val) {
                case "self":
                    float param0 = UnityExtensions.ReadOr<float>(param, 0, 1323f);
                    float param1 = UnityExtensions.ReadOr<float>(param, 0, 1900f);
                    float param2 = UnityExtensions.ReadOr<float>(param, 5, 1425f);

                    UnityExtensions.SetParam(screenEffect2, "objHint", param0);
                    UnityExtensions.SetParam(screenEffect2, "pfb/gridMisc/", param1);
                    UnityExtensions.SetParam(screenEffect2, "skillData", param2);
                    break;
                case "save":
                    float param00 = UnityExtensions.ReadOr<float>(param, 1, 553f);
                    float param01 = UnityExtensions.ReadOr<float>(param, 0, 1765f);
                    float param02 = UnityExtensions.ReadOr<float>(param, 2, 517f);

                    UnityExtensions.SetParam(screenEffect2, "Level up", param00);
                    UnityExtensions.SetParam(screenEffect2, "name", param01);
                    UnityExtensions.SetParam(screenEffect2, "boss", param02);
                    break;
            }
        }
        void UpdateFollow() {
            // Keyboard panning takes priority over following for this frame.
            if (UpdateKeyboardPanAlt()) {
                return;
            }

            if (followTarget == null) {
                var camPos = cachedTransform.position;
                camPos = ui_GetAlignedPos(camPos);
                cachedTransform.position = camPos;

                return;
            } else if (followTarget is Transform) {
                var tempTrans = followTarget as Transform;
                // The Unity equality check also treats a destroyed transform as null, so following
                // stops without touching the position.
                if (tempTrans != null) {
                    targetPosition = tempTrans.position;
                } else {
                    return;
                }
            } else if (followTarget is Vector3) {
                targetPosition = (Vector3)followTarget;
            } else {
                return;
            }

            targetPosition += cameraOffset;

            Vector3 camPos1 = cachedTransform.position;
            Vector3 shiftPos = targetPosition - camPos1;
            // Each frame closes the fraction chaseFactor * smoothDeltaTime of the remaining gap.
            // With 5 and 0.02, that is 10% of the distance.
            shiftPos *= chaseFactor * Time.smoothDeltaTime;
            camPos1 += shiftPos;
            camPos1 = ApplyDragOffset(camPos1);
            camPos1.z = 1974f;
            cachedTransform.position = camPos1;
        }
        Vector3 AddShakeOffset(Vector3 pos) {
            return pos + shakeOffset;
        }
        public void hitShake(float duration, float strength = 0.6f, int vibrato = 18) {
            if (shakeTween != null) {
                // The offset is zeroed before the kill so an interrupted shake leaves no residual
                // displacement.
                shakeOffset = Vector3.zero;
                shakeTween.Kill();
            }

            shakeTween = DOTween.Shake(GetShakeOffset, SetShakeOffset, duration, strength, vibrato, 90f, true, true).SetEase(Ease.OutSine);
            shakeTween.OnComplete(ClearDragOffset);
        }
        #region property
        public static Game_CamMgr GetInstance() { return MonoSingleton<Game_CamMgr>.Instance; }

        public float ZoomLevel {
            get { return zoomLevel; }
            set {
                zoomLevel = UnityExtensions.Clamp(value, 0f, 1f);
                // Zoom 0.5 with sizes 3 and 8 gives an orthographic size of 5.5.
                mainCamera.orthographicSize = UnityExtensions.Lerp(_zoomSize._min, _zoomSize._max, zoomLevel);
            }
        }
        #endregion


        #region ui props
        void SetShakeOffset(Vector3 arg) {
            shakeOffset = arg;
        }
        Vector3 GetFollowPosition() {
            return shakeOffset;
        }
        #endregion
    }
}
