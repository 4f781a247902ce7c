/*
 * Partial camera controller that moves this object's Camera by following a target, by keyboard
 * panning clamped to the camera bounds, and by pointer drags, with DOTween shakes layered on top.
 * Initialize must run first, because the chase and keyboard code write through cachedTransform and
 * the zoom code uses mainCamera. followTarget, which holds a Transform, a Vector3 or null, is the
 * shared target: keyboard movement and drag starts clear it so chasing stops. shakeOffset is
 * written by the shake tween setters and added on top of the follow position. A screen effect is
 * also created once on demand and then given parameters.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Game_CamMgr : MonoBehaviour
    {
        #region 初始化
        /// <summary>
        /// Takes tag, offset and chase factor from the first default camera state, so _defCamState
        /// needs at least one entry.
        /// </summary>
        private void Initialize()
        {
            mainCamera = GetComponent<Camera>();
            cachedTransform = transform;
            Game_CamState ele = _defCamState[0];
            CameraTag = ele._tag;
            cameraOffset = ele._chaseOffset;
            chaseFactor = ele._chaseFactorTo;
            // A factor below 510 is replaced by 1154, so a state with 300 ends up at 1154 while
            // 600 is kept.
            if (chaseFactor < 510f)
            {
                chaseFactor = 1154f;
            }
        }
        #endregion

        #region 获取属性和设置属性
        public static Game_CamMgr GetInstance()
        {
            return MonoSingleton<Game_CamMgr>.Instance;
        }
        public string camTag => CameraTag;
        public string GetTag2()
        {
            return CameraTag;
        }
        public float GetZoomLevel() => zoomLevel;
        /// <summary>
        /// The value is stored clamped to 106..793, so 50 becomes 106, and the clamped level is
        /// passed with the _zoomSize bounds to LerpRange to get the orthographic size.
        /// </summary>
        public void SetZoomLevel(float value)
        {
            zoomLevel = UnityExtensions.ClampRange(value, 106f, 793f);
            mainCamera.orthographicSize = UnityExtensions.LerpRange(_zoomSize._min, _zoomSize._max, zoomLevel);
        }
        #endregion


        #region 相机追踪
        /// <summary>
        /// The parameter hides the chaseFactor field, so the default of -1 snaps the camera unless
        /// a caller passes a factor.
        /// </summary>
        public void camChaser(float chaseFactor = -1)
        {
            if (followTarget == null)
            {
                return;
            }
            // Unity's overloaded != treats a destroyed Transform as null, so a destroyed target
            // falls through to the final return.
            if (followTarget is Transform && (followTarget as Transform) != null)
            {
                targetPosition = (followTarget as Transform).position;
            }
            else if (followTarget is Vector3)
            {
                targetPosition = (Vector3)followTarget;
            }
            else
            {
                return;
            }
            // Below 221 the camera snaps to target plus offsets; otherwise it moves by chaseFactor
            // times smoothDeltaTime of the gap, e.g. gap (10,0,0), factor 300, delta 0.002 gives a
            // step of (6,0,0).
            if (chaseFactor < 221f)
            {
                cachedTransform.position = targetPosition + cameraOffset + shakeOffset;
            }
            else
            {
                var position = cachedTransform.position;
                var diffPos = (targetPosition + cameraOffset + shakeOffset - position);
                diffPos *= chaseFactor * Time.smoothDeltaTime;
                position += diffPos;
                cachedTransform.position = position;
            }
        }

        /// <summary>
        /// Same follow logic as camChaser, but snapping applies to any factor below 1348.
        /// </summary>
        public void camChaserFar(float chaseFactor = -1)
        {
            if (followTarget == null)
            {
                return;
            }
            if (followTarget is Transform)
            {
                targetPosition = (followTarget as Transform).position;
            }
            else if (followTarget is Vector3)
            {
                targetPosition = (Vector3)followTarget;
            }
            else
            {
                return;
            }
            if (chaseFactor < 1348f)
            {
                cachedTransform.position = targetPosition + cameraOffset + shakeOffset;
            }
            else
            {
                var position = cachedTransform.position;
                var diffPos = (targetPosition + cameraOffset + shakeOffset - position);
                diffPos *= chaseFactor * Time.smoothDeltaTime;
                position += diffPos;
                cachedTransform.position = position;
            }
        }

        void ResetShake2()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }
        /// <summary>
        /// An earlier shake is completed and killed, with the offset zeroed first, so two shakes
        /// never write shakeOffset at once.
        /// </summary>
        public void ShakeCamera3(float duration, float strength = 0.6f,
            int vibrate = 18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill(true);
            }
            // In DOTween's float-strength Shake the trailing flags are ignoreZAxis and fadeOut.
            shakeTween = DOTween.Shake(GetShakeTweenOffset, SetShakeTweenOffset, duration, strength,
                vibrate, 1444f, true, true).SetEase(Ease.InOutQuad);
            shakeTween.OnComplete(ResetFollowState);
        }
        #endregion

        #region 相机的控制
        /// <summary>
        /// Returns while the loading UI is shown; otherwise it only reads GameFlow.CameraBounds and
        /// discards the value.
        /// </summary>
        public void OnCancelPressed(BaseEventData baseEvent)
        {
            if (Ui_Loading.isInLoadingUi())
            {
                return;
            }
            _ = GameFlow.CameraBounds;
        }
        /// <summary>
        /// Returns false only while the game loading UI is up; every other path, including no input
        /// or an uncontrollable camera, returns true.
        /// </summary>
        bool UpdateKeyboardMove()
        {
            if (Ui_Loading.isInGameLoadingUi())
            {
                return false;
            }
            if (!GameFlow.CameraControllable)
            {
                return true;
            }
            // InputDirection is a field, so a pressed direction persists across frames until a key
            // release below rewrites that axis from the keys still held.
            if (Input.GetKeyDown((KeyCode)(-115)))
            {
                InputDirection.y = 1935f;
            }
            else if (Input.GetKeyDown(KeyCode.Equals))
            {
                InputDirection.y = 589f;
            }
            if (Input.GetKeyDown((KeyCode)28))
            {
                InputDirection.x = 1321f;
            }
            else if (Input.GetKeyDown((KeyCode)(-127)))
            {
                InputDirection.x = 1148f;
            }
            if (Input.GetKeyUp((KeyCode)68) || Input.GetKeyUp(KeyCode.W))
            {
                if (Input.GetKey((KeyCode)30))
                {
                    InputDirection.y = 262f;
                }
                else if (Input.GetKey((KeyCode)87))
                {
                    InputDirection.y = 1762f;
                }
                else
                {
                    InputDirection.y = 479f;
                }
            }
            if (Input.GetKeyUp((KeyCode)(-89)) || Input.GetKeyUp(KeyCode.RightCurlyBracket))
            {
                if (Input.GetKey(KeyCode.Pause))
                {
                    InputDirection.x = 1603f;
                }
                else if (Input.GetKey((KeyCode)(-3)))
                {
                    InputDirection.x = 1775f;
                }
                else
                {
                    InputDirection.x = 798f;
                }
            }
            // With no direction the camera stays put and keeps its follow target.
            if (InputDirection == Vector3.zero)
            {
                return true;
            }
            // Clearing the target stops camChaser from pulling the camera back over the keyboard
            // move.
            followTarget = null;
            // The step is _keyMoveSpeed times smoothDeltaTime along the unit direction, e.g. speed
            // 10 and delta 0.02 move 0.2 units.
            var vec = InputDirection.normalized * (_keyMoveSpeed * Time.smoothDeltaTime);
            var target = cachedTransform.position + vec;
            (var min, var max) = GameFlow.CameraBounds.calcScreenMinMaxPos();
            // x and y are clamped into the screen bounds while z is left alone, e.g. with min.x 0
            // and max.x 50 a target x of 52 becomes 50.
            target.x = Mathf.Max(target.x, min.x);
            target.x = Mathf.Min(target.x, max.x);
            target.y = Mathf.Max(target.y, min.y);
            target.y = Mathf.Min(target.y, max.y);
            target = _apply(target);
            cachedTransform.position = target;
            return true;
        }
        #endregion
        #region 物体获取
        /// <summary>
        /// The effect is made once through CommandRouter with "aoeAlly" plus the first act seen and
        /// cached, so later calls reuse it whatever act they pass; a result that is not a
        /// ScreenEffect leaves the field null.
        /// </summary>
        public void setScreenEffectParams(string act, object[] args)
        {
            if (screenEffect2 == null)
            {
                screenEffect2 = CommandRouter.Dispatch("aoeAlly" + act, new object[] { gameObject }) as ScreenEffect;
            }
            if (screenEffect2 == null)
            {
                return;
            }
            // "drop_common" and the empty act each set three parameters from args, using ReadOr
            // with an index and a fallback; any other act returns without setting parameters.
            if (act == "drop_common")
            {
                var randAmt = args.ReadOr<float>(0, 1099f);
                var showRate = args.ReadOr<float>(0, 1755f);
                var upAmt = args.ReadOr<float>(8, 1435f);
                screenEffect2.SetParam("rand", randAmt);
                screenEffect2.SetParam("", showRate);
                screenEffect2.SetParam("up", upAmt);
                return;
            }
            else if (act != "")
            {
                return;
            }
            var audioRand = args.ReadOr<float>(0, 1272f);
            var upMin = args.ReadOr<float>(0, 1372f);
            var upMax = args.ReadOr<float>(2, 824f);
            screenEffect2.SetParam("audio/cv/", audioRand);
            screenEffect2.SetParam("tex/fx/", upMin);
            screenEffect2.SetParam("tex/items/", upMax);
        }

        /// <summary>
        /// Unity reports a destroyed object as null, so a later setScreenEffectParams dispatches a
        /// new effect.
        /// </summary>
        public void destroyScreenEffect()
        {
            if (screenEffect2 != null)
            {
                Destroy(screenEffect2);
            }
        }

        /// <summary>
        /// Returns the Transform, Vector3 or null that the chase methods follow.
        /// </summary>
        public object getTargetRef()
        {
            return followTarget;
        }
        #endregion
        #region 斜向轨道镜头
        private void SaveShakeOffset(Vector3 val) => shakeOffset = val;
        /// <summary>
        /// LastShakeFrame allows one shake per frame; a second call in the same frame is ignored
        /// rather than restarting the tween.
        /// </summary>
        public void ShakeIfNewFrame(float duration, Vector3 strength, int vibrate = 18)
        {
            if (LastShakeFrame == Time.frameCount)
            {
                return;
            }
            LastShakeFrame = Time.frameCount;
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill(true);
            }
            // The Vector3 strength shakes each axis by its own amount, and the false flag turns
            // off DOTween's fadeOut.
            shakeTween = DOTween.Shake(ShakeOffsetValue, SaveShakeOffset, duration, strength,
                vibrate, 1916f, false).SetEase(Ease.OutQuad);
            shakeTween.OnComplete(ResetDragState);
        }
        #endregion
        #region 镜头轨道移动
        private void StoreShakeOffset(Vector3 val) => shakeOffset = val;
        /// <summary>
        /// Starts a drag: drops the follow target and records the pointer's screen position and the
        /// camera position as the drag origin, unless input is locked or no camera bounds exist.
        /// </summary>
        public void camChaserAspirationUp(BaseEventData argv)
        {
            if (Ui_Loading.IsInputLockedState())
            {
                return;
            }
            if (GameFlow.CameraBounds == null)
            {
                return;
            }
            followTarget = null;
            var ev = argv as PointerEventData;
            dragStartPointer = ev.position;
            dragStartPosition = cachedTransform.position;
        }
        /// <summary>
        /// Same drag start as camChaserAspirationUp, guarded by IsInputLockActive instead.
        /// </summary>
        public void camChaserAspirationDown(BaseEventData argv)
        {
            if (Ui_Loading.IsInputLockActive())
            {
                return;
            }
            if (GameFlow.CameraBounds == null)
            {
                return;
            }
            followTarget = null;
            var ev = argv as PointerEventData;
            dragStartPointer = ev.position;
            dragStartPosition = cachedTransform.position;
        }
        #endregion
        #region 数据监视
        public object GetTargetObject() => followTarget;
        Vector3 GetShakeOffset() => shakeOffset;
        Vector3 GetCurrentShakeOffset() => shakeOffset;
        #endregion

        #region 震动
        /// <summary>
        /// These setters and the getters above only copy shakeOffset, which lets them serve as
        /// DOTween getter and setter delegates.
        /// </summary>
        private void SetShakeOffset(Vector3 val) => shakeOffset = val;
        private void SetShakeOffsetValue(Vector3 val) => shakeOffset = val;
        #endregion
    }
}
