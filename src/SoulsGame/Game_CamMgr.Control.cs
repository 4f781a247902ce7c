/*
 * Moves the camera once per frame in LateUpdate in one of three modes: WASD keys, pointer drag, or
 * easing toward a follow target that is a Transform or a Vector3. Key and drag movement are
 * clamped to room bounds from GameFlow.CameraBounds. A DOTween shake offset is layered on top of
 * whichever mode runs. Starting a drag or pressing a key clears followTarget, so the camera stays
 * where the user left it. ui_onDragStart must run before ui_onDrag because it records the anchors
 * that ui_onDrag measures from.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using CommonCode;

using DG.Tweening;

namespace SoulsGame {
    public partial class Game_CamMgr : MonoBehaviour {
        /// <summary>
        /// Entry 0 supplies the startup tag, offset and chase factor in Awake, so the array must
        /// not be empty; changeCamState looks entries up by tag.
        /// </summary>
        [SerializeField] private Game_CamState[] _defCamState;

        private Vector3 shakeOffset;
        private Camera mainCamera;
        private Transform cachedTransform;
        private object followTarget;
        private Vector3 cameraOffset;
        private Vector3 targetPosition;
        private string CameraTag;
        /// <summary>
        /// Fraction of the remaining gap to the target closed per second in LateUpdate, scaled by
        /// frame time.
        /// </summary>
        private float chaseFactor = 0.05f;
        private float zoomLevel;
        private Vector3 InputDirection;
        private CommonCode.ScreenEffect screenEffect;

        [Range(0f, 10000f)]
        [SerializeField]
        private float _keyMoveSpeed = 100;
        [SerializeField]
        private CommonCode.ValMinMax _zoomSize = new CommonCode.ValMinMax(540, 810);

        public Camera Camera => mainCamera;

        public static Game_CamMgr Ins => MonoSingleton<Game_CamMgr>.Instance;

        public void ui_onDrag(BaseEventData arg0)
        {
            if (Ui_Loading.InputLocked)
                return;
            if (GameFlow.CameraBounds == null)
                return;
            
            var eventData = arg0 as PointerEventData;
            // The camera moves opposite to the pointer, with screen pixels used directly as world
            // units. For example, a start pointer of (100,100), a current pointer of (130,100) and
            // a start position of (0,0) give a target of (-30,0) before clamping. The Vector2
            // delta has z 0, so z stays at the start value.
            Vector3 offset = eventData!.position - dragStartPointer;
            var target = dragStartPosition - offset;

            var range = GameFlow.CameraBounds.GetRoomBounds();
            var minVector = range.Item1;
            var maxVector = range.Item2;

            target.x = Math.Max(target.x, minVector.x);
            target.x = Math.Min(target.x, maxVector.x);

            target.y = Math.Max(target.y, minVector.y);
            target.y = Math.Min(target.y, maxVector.y);

            cachedTransform.position = target;
        }

        private Vector2 dragStartPointer;
        private Vector3 dragStartPosition;

        void Awake()
        {
            mainCamera = GetComponent<Camera>();
            cachedTransform = transform;
            var camState = _defCamState[0];
            CameraTag = camState._tag;
            cameraOffset = camState._chaseOffset;
            chaseFactor = camState._chaseFactorTo;
            // Floor of 0.01 keeps a zero or negative configured factor from freezing the follow.
            if (chaseFactor < 0.01f)
            {
                chaseFactor = 0.01f;
            }
        }

        private int LastShakeFrame;
        private Tweener activeTween;
        private Tweener shakeTween;


        public void changeCamState(string tag, float duration = -1f, bool isFrom = false, System.Action onChangeEnd = null) {
            // An unknown tag returns with no state changed and no callback.
            var camState = UnityExtensions.FindFirst(_defCamState, val => val._tag.Equals(tag));
            if (camState == null)
                return;

            CameraTag = tag;

            // Killing the running tween stops an older transition from overwriting chaseFactor
            // alongside the new one.
            if (activeTween != null)
                activeTween.Kill();

            if (duration > 0) {
                float valStart = isFrom ? chaseFactor : 0f;
                chaseFactor = valStart;

                // The tween drives a 0 to 1 value through InCirc and maps it with Lerp onto the
                // new factor. With a start of 0 and a target of 2, halfway gives 1 - sqrt(0.75),
                // about 0.134, so the factor is about 0.27. Only this path calls onChangeEnd, and
                // it skips the 0.01 floor.
                activeTween = DOTween.To(() => 0f, val => chaseFactor = Mathf.Lerp(valStart, camState._chaseFactorTo, val), 1f, duration)
                    .SetEase(Ease.InCirc)
                    .OnComplete(() => {
                        if (onChangeEnd != null)
                            onChangeEnd();
                    });
            } else {
                chaseFactor = camState._chaseFactorTo;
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

            // Dropping the follow target keeps LateUpdate from pulling the camera back while it is
            // dragged.
            followTarget = null;
            dragStartPointer = (_data as PointerEventData).position;
            dragStartPosition = cachedTransform.position;
        }
        #endregion

        public void DestroyScreenEffect() {
            if (screenEffect != null) {
                // Destroy is deferred to the end of the frame. Afterwards the Unity bool check in
                // HandleMessage treats the field as missing and dispatches a new effect.
                Destroy(screenEffect);
            }
        }

        public void HandleMessage(string val, object[] param) {
            if (!screenEffect) {
                // The effect is created only when none exists, so later messages with a different
                // val reuse the first one.
                screenEffect = CommandRouter.Dispatch("boss" + val, new object[] { null, gameObject }) as ScreenEffect;
            }
            if (!screenEffect) {
                return;
            }
            switch (val) {
                case "self":
                    // Each case writes three named fields on the effect, taking values from param
                    // by index or falling back to the listed defaults. The "save" case reads index
                    // 1 for its first field and index 0 for its second.
                    float param0 = UnityExtensions.ReadOr<float>(param, 0, 1323f);
                    float param1 = UnityExtensions.ReadOr<float>(param, 1, 1900f);
                    float param2 = UnityExtensions.ReadOr<float>(param, 2, 1425f);

                    UnityExtensions.SetFieldValue(screenEffect, "objHint", param0);
                    UnityExtensions.SetFieldValue(screenEffect, "pfb/gridMisc/", param1);
                    UnityExtensions.SetFieldValue(screenEffect, "skillData", param2);
                    break;
                case "save":
                    float param00 = UnityExtensions.ReadOr<float>(param, 1, 553f);
                    float param01 = UnityExtensions.ReadOr<float>(param, 0, 1765f);
                    float param02 = UnityExtensions.ReadOr<float>(param, 2, 517f);

                    UnityExtensions.SetFieldValue(screenEffect, "Level up", param00);
                    UnityExtensions.SetFieldValue(screenEffect, "name", param01);
                    UnityExtensions.SetFieldValue(screenEffect, "boss", param02);
                    break;
            }
        }
        private Vector3 appliedShakeOffset;
        // The offset applied last frame is taken off before this frame's is added, so a shake
        // oscillates around the position instead of drifting.
        Vector3 AddShakeOffset(Vector3 pos) {
            pos += shakeOffset - appliedShakeOffset;
            appliedShakeOffset = shakeOffset;
            return pos;
        }
        public void hitShake(float duration, float strength = 0.6f, int vibrato = 18) {
            // Zeroing before the kill means the next AddShakeOffset removes the old shake from the
            // position.
            if (shakeTween != null) {
                shakeOffset = Vector3.zero;
                shakeTween.Kill();
            }

            shakeTween = DOTween.Shake(GetShakeOffset, SetShakeOffset, duration, strength, vibrato, 90f, true, true).SetEase(Ease.OutSine);
            // The completion callback zeroes the offset and drops the tween reference, so the
            // following frame subtracts the last applied shake.
            shakeTween.OnComplete(ClearDragOffset);
        }
        #region property

        public float ZoomLevel {
            get { return zoomLevel; }
            set {
                // The value is clamped to 0 to 1 and mapped onto the orthographic size. With the
                // default range, 0.5 gives 540 + 0.5 * 270 = 675.
                zoomLevel = UnityExtensions.Clamp(value, 0f, 1f);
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

        /// <summary>
        /// LateUpdate runs after every Update, so the target's position is final for this frame. A
        /// true result from MoveByWasd leaves the camera untouched.
        /// </summary>
        private void LateUpdate() {
            if (MoveByWasd()) {
                return;
            }
            Vector3 targetPos;
            // With no target, only the change in shake offset is applied, which leaves drag
            // positions intact.
            if (null == followTarget) {
                var playerPos = cachedTransform.position;
                playerPos = AddShakeOffset(playerPos);
                cachedTransform.position = playerPos;
                return;
            } else if (followTarget is Transform) {
                var trans = (Transform)followTarget ;
                // Unity's overloaded null check also catches a destroyed Transform. In that case
                // the frame is skipped, shake included.
                if (trans != null) {
                    targetPosition = trans.position; 
                } else {
                    return;
                }
            } else if (followTarget is Vector3) {
                targetPosition = (Vector3)followTarget ;
            } else {
                return;
            }

            targetPosition += cameraOffset;
            targetPos =  cachedTransform.position;
            var distance = targetPosition - targetPos;
            // With chaseFactor 5 and a frame time of 0.02, the camera covers 10% of the gap this
            // frame, giving exponential easing rather than a fixed speed.
            distance *= chaseFactor * Time.smoothDeltaTime;
            targetPos += distance;
            
            targetPos = AddShakeOffset(targetPos);
            
            // z is pinned to -100 so the followed offset cannot move the camera off its depth.
            targetPos.z = -100;
            cachedTransform.position = targetPos;
        }

        private Vector3 GetShakeOffset() {
            return shakeOffset;
        }

        private void ClearDragOffset()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        bool MoveByWasd()
        {
            if (Ui_Loading.InputLocked) return false;
            // When this GameFlow flag is false, keys are ignored and the other modes run.
            if (!GameFlow.ijjjjiijjjijjjiiiijjiiijijiiijjjjiiiijijjijjiij) return false;
            if (Input.GetKeyDown(KeyCode.W))
            {
                InputDirection.y = 1;
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                InputDirection.y = -1;
            }
            if (Input.GetKeyDown(KeyCode.A))
            {
                InputDirection.x = -1;
            }
            else if (Input.GetKeyDown(KeyCode.D))
            {
                InputDirection.x = 1;
            }
            // On release the axis falls back to the opposite key if that key is still held, so
            // releasing W while S is down yields -1 rather than 0.
            if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.S))
            {
                if (Input.GetKey(KeyCode.W))
                {
                    InputDirection.y = 1;
                }
                else if (Input.GetKey(KeyCode.S))
                {
                    InputDirection.y = -1;
                }
                else
                {
                    InputDirection.y = 0;
                }
            }
            if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.D))
            {
                if (Input.GetKey(KeyCode.A))
                {
                    InputDirection.x = -1;
                }
                else if (Input.GetKey(KeyCode.D))
                {
                    InputDirection.x = 1;
                }
                else
                {
                    InputDirection.x = 0;
                }
            }
            // InputDirection persists between frames, so movement continues while keys are held
            // even without new key-down events.
            if (InputDirection == Vector3.zero) return false;
            followTarget = null;
            var move = InputDirection;
            // Normalising keeps diagonal speed equal to _keyMoveSpeed instead of about 1.41 times
            // it.
            move = move.normalized;
            move *= _keyMoveSpeed * Time.smoothDeltaTime;
            var newPos = cachedTransform.position + move;
            Vector3 c, g;
            (c, g) = GameFlow.CameraBounds.ijijjiijjijjjjjjiiiijijjijjijjjjjjiijijjiiijjji();
            // The pair returned by CameraBounds serves as lower (c) and upper (g) limits per axis.
            newPos.x = Mathf.Max(newPos.x, c.x);
            newPos.x = Mathf.Min(newPos.x, g.x);
            newPos.y = Mathf.Max(newPos.y, c.y);
            newPos.y = Mathf.Min(newPos.y, g.y);
            newPos = AddShakeOffset(newPos);
            cachedTransform.position = newPos;
            return true;
        }


        /// <summary>
        /// Setting a Transform or Vector3 starts the follow, and null leaves the camera free.
        /// </summary>
        public object NowLookAtObj
        {
            get => followTarget;
            set => followTarget = value;
        }
    }
}
