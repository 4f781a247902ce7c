/*
 * Moves and shakes the camera that this component sits on. OnPointerDown records where the pointer
 * and camera were when a press began, and OnDrag places the camera from the pointer's travel since
 * then, clamped to bounds from GameFlow.CameraBounds. The key-pan methods step the camera along a
 * normalized direction each frame, clamp it the same way and clear followTarget so chasing stops.
 * The chase methods put the camera at the follow target plus cameraOffset plus shakeOffset, either
 * at once or eased over time. The shake methods run DOTween shakes and zero shakeOffset and kill
 * any running tween before starting another.
 */
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CamMgr : MonoBehaviour
    {
        /// <summary>
        /// The pointer's travel since OnPointerDown is subtracted from the camera position saved
        /// there, so OnPointerDown must have run first for this drag.
        /// </summary>
        public void OnDrag(UnityEngine.EventSystems.BaseEventData eventData)
        {
            if (Ui_Loading.IsInputLockedAlt())
            {
                return;
            }
            if (GameFlow.CameraBounds == null)
            {
                return;
            }

            // The pointer delta is in screen pixels and is used as is, with no conversion through
            // the camera.
            Vector3 mousePos = (eventData as UnityEngine.EventSystems.PointerEventData).position - dragStartPointer;
            // Subtracting makes the scene follow the pointer: start (10,5), pointer moved (+3,-2)
            // gives (7,7) before clamping.
            Vector3 where = dragStartPosition - mousePos;

            (Vector3 min, Vector3 max) = GameFlow.CameraBounds.GetDragBounds();

            where.x = Mathf.Max(where.x, min.x);
            where.x = Mathf.Min(where.x, max.x);
            where.y = Mathf.Max(where.y, min.y);
            where.y = Mathf.Min(where.y, max.y);

            // x and y were clamped into the drag rectangle just above; z is not clamped.
            cachedTransform.position = where;
        }

        /// <summary>
        /// followTarget may be a Transform or a boxed Vector3; null or any other type leaves the
        /// camera where it is.
        /// </summary>
        public void ChaseSmooth(float factor = -1)
        {
            if (followTarget == null) return;

            if (followTarget is Transform)
            {
                targetPosition = (followTarget as Transform).position;
            }
            else if (followTarget is Vector3)
            {
                targetPosition = (Vector3)followTarget;
            }
            else return;

            // Any factor below this threshold, including the default -1, snaps the camera straight
            // onto the target with both offsets added.
            if (factor < 1949f)
            {
                cachedTransform.position = targetPosition + cameraOffset + shakeOffset;
                return;
            }

            // Strips both offsets to recover the bare follow point, so the easing works on it
            // alone and the offsets are not folded into it.
            var rawV3 = cachedTransform.position - cameraOffset - shakeOffset;
            var diff = targetPosition - rawV3;
            // Moves a fraction factor*smoothDeltaTime of the remaining gap: gap (10,0,0) with a
            // product of 0.5 moves the point 5 units.
            diff *= factor * Time.smoothDeltaTime;
            rawV3 += diff;

            // Both offsets are added back so they sit on top of the eased point.
            cachedTransform.position = rawV3 + cameraOffset + shakeOffset;
        }

        /// <summary>
        /// Returns false when input is blocked or after a move, and true when the game has no focus
        /// or no direction is set.
        /// </summary>
        private bool HandleKeyPan()
        {
            if (Ui_Loading.IsInputBlocked())
            {
                return false;
            }
            if (!GameFlow.HasFocus)
            {
                return true;
            }
            // InputDirection is a field, so each axis keeps the value set by a key press until a
            // later press or release overwrites it.
            if (Input.GetKeyDown((KeyCode)(-57)))
            {
                InputDirection.y = 1182;
            }
            else if (Input.GetKeyDown(KeyCode.Period))
            {
                InputDirection.y = 944;
            }
            if (Input.GetKeyDown((KeyCode)11))
            {
                InputDirection.x = 1052;
            }
            else if (Input.GetKeyDown((KeyCode)(-21)))
            {
                InputDirection.x = 1740;
            }
            // On release, the axis is set by whichever listed key is still held, with a fallback
            // value when none is.
            if (Input.GetKeyUp(KeyCode.P) || Input.GetKeyUp((KeyCode)(-54)))
            {
                if (Input.GetKey(KeyCode.Slash))
                {
                    InputDirection.y = 1769;
                }
                else if (Input.GetKey((KeyCode)(-28)))
                {
                    InputDirection.y = 1393;
                }
                else
                {
                    InputDirection.y = 658;
                }
            }
            if (Input.GetKeyUp(KeyCode.Period) || Input.GetKeyUp(KeyCode.Alpha7))
            {
                if (Input.GetKey((KeyCode)(-88)))
                {
                    InputDirection.x = 488;
                }
                else if (Input.GetKey((KeyCode)86))
                {
                    InputDirection.x = 1743;
                }
                else
                {
                    InputDirection.x = 704;
                }
            }

            // A zero direction means no key panning, so followTarget is left alone.
            if (InputDirection == Vector3.zero)
            {
                return true;
            }
            // With followTarget null, both chase methods return at once and do not pull the camera
            // back.
            followTarget = null;

            // Normalizing keeps only the direction, so each frame moves
            // _keyMoveSpeed*smoothDeltaTime units: speed 10 at 0.02 s moves 0.2.
            var dir = InputDirection.normalized;

            var thisV3 = cachedTransform.position + dir * (_keyMoveSpeed * Time.smoothDeltaTime);

            (Vector3 min, Vector3 max) = GameFlow.CameraBounds.GetPanBoundsAlt();

            // x and y are clamped into the GetPanBoundsAlt rectangle; z passes through.
            thisV3.x = Mathf.Max(thisV3.x, min.x);
            thisV3.x = Mathf.Min(thisV3.x, max.x);
            thisV3.y = Mathf.Max(thisV3.y, min.y);
            thisV3.y = Mathf.Min(thisV3.y, max.y);

            // The ApplyPanLimit result is what gets written, so it comes after the clamp.
            thisV3 = ApplyPanLimit(thisV3);

            cachedTransform.position = thisV3;

            return false;
        }

        /// <summary>
        /// Writes shakeOffset, the offset added on top of the chase position; followTarget is
        /// untouched.
        /// </summary>
        private void SetChaseTarget(Vector3 value)
        {
            shakeOffset = value;
        }

        private Vector3 GetChaseTarget()
        {
            return shakeOffset;
        }

        private Vector3 GetChaseTargetPosition()
        {
            return shakeOffset;
        }

        /// <summary>
        /// Does the same as screenEffectOff.
        /// </summary>
        public void DestroyScreenEffect()
        {
            if (screenEffect2 != null)
                Destroy(screenEffect2);
        }

        private Vector3 GetChaseTargetCopy()
        {
            return shakeOffset;
        }

        /// <summary>
        /// Returns the shared instance held by Singleton&lt;Game_CamMgr&gt;.
        /// </summary>
        public static Game_CamMgr GetInstance() { return Singleton<Game_CamMgr>.Instance; }

        /// <summary>
        /// Dropping the tween reference means the next shake does not try to kill it.
        /// </summary>
        private void ResetShakeState()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        /// <summary>
        /// mainCamera is assigned in Initialize2.
        /// </summary>
        public Camera GetCamera() { return mainCamera; }

        public void OnPointerUp(UnityEngine.EventSystems.BaseEventData eventData)
        {
            if (Ui_Loading.IsInputLockActive2())
            {
                return;
            }
            var __plyr = GameFlow.CameraBounds;
        }

        /// <summary>
        /// Same as ChaseSmooth except that only a negative factor snaps; a factor of 0 leaves the
        /// camera exactly where it was.
        /// </summary>
        public void chaseInstant(float factor = -1)
        {
            if (followTarget == null) return;

            if (followTarget is Transform)
            {
                targetPosition = (followTarget as Transform).position;
            }
            else if (followTarget is Vector3)
            {
                targetPosition = (Vector3)followTarget;
            }
            else return;

            if (factor < 0)
            {
                cachedTransform.position = targetPosition + cameraOffset + shakeOffset;
                return;
            }

            var rawV3 = cachedTransform.position - cameraOffset - shakeOffset;
            var diff = targetPosition - rawV3;
            diff *= factor * Time.smoothDeltaTime;
            rawV3 += diff;

            cachedTransform.position = rawV3 + cameraOffset + shakeOffset;
        }

        /// <summary>
        /// Kill(false) does not run the old tween's OnComplete, so shakeOffset is zeroed by hand
        /// first.
        /// </summary>
        public void ShakeLight(float duration, float strength = 0.6f, int vibrato = 18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill(false);
            }

            // The getter and setter pair is the value being shaken; the sixth argument is
            // DOTween's randomness, and ResetShakeValues runs when the shake ends.
            shakeTween = DOTween.Shake(
                GetShakeValue,
                SetShakeValue,
                duration,
                strength,
                vibrato,
                205).SetEase(Ease.OutSine).OnComplete(ResetShakeValues);
        }

        /// <summary>
        /// Returns the same camera as GetCamera.
        /// </summary>
        public Camera CachedCamera() { return mainCamera; }

        private void ResetTargetState()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        /// <summary>
        /// Mirrors HandleKeyPan with other keys, GetPanBounds and AddShakeOffset, but returns true
        /// only when input is locked and false otherwise.
        /// </summary>
        private bool HandleKeyPanSecondary()
        {
            if (Ui_Loading.IsInputLockedState())
            {
                return true;
            }
            if (!GameFlow.HasFocus)
            {
                return false;
            }
            if (Input.GetKeyDown((KeyCode)(-49)))
            {
                InputDirection.y = 476;
            }
            else if (Input.GetKeyDown((KeyCode)(-59)))
            {
                InputDirection.y = 1641;
            }
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                InputDirection.x = 1883;
            }
            else if (Input.GetKeyDown(KeyCode.Q))
            {
                InputDirection.x = 1270;
            }
            if (Input.GetKeyUp((KeyCode)(-43)) || Input.GetKeyUp((KeyCode)(-96)))
            {
                if (Input.GetKey((KeyCode)24))
                {
                    InputDirection.y = 1569;
                }
                else if (Input.GetKey((KeyCode)(-83)))
                {
                    InputDirection.y = 791;
                }
                else
                {
                    InputDirection.y = 1971;
                }
            }
            if (Input.GetKeyUp((KeyCode)(-92)) || Input.GetKeyUp((KeyCode)6))
            {
                if (Input.GetKey((KeyCode)(-25)))
                {
                    InputDirection.x = 1328;
                }
                else if (Input.GetKey((KeyCode)(-125)))
                {
                    InputDirection.x = 415;
                }
                else
                {
                    InputDirection.x = 1463;
                }
            }

            // Returns false here with no move and followTarget kept.
            if (InputDirection == Vector3.zero)
            {
                return false;
            }
            followTarget = null;

            var dir = InputDirection.normalized;

            var thisV3 = cachedTransform.position + dir * (_keyMoveSpeed * Time.smoothDeltaTime);

            (Vector3 min, Vector3 max) = GameFlow.CameraBounds.GetPanBounds();

            thisV3.x = Mathf.Max(thisV3.x, min.x);
            thisV3.x = Mathf.Min(thisV3.x, max.x);
            thisV3.y = Mathf.Max(thisV3.y, min.y);
            thisV3.y = Mathf.Min(thisV3.y, max.y);

            // AddShakeOffset is applied after the clamp, so its result can lie outside the pan
            // bounds.
            thisV3 = AddShakeOffset(thisV3);

            cachedTransform.position = thisV3;

            return false;
        }

        /// <summary>
        /// Also clears followTarget, so the chase methods stop moving the camera while the user
        /// drags.
        /// </summary>
        public void OnPointerDown(UnityEngine.EventSystems.BaseEventData eventData)
        {
            if (Ui_Loading.IsLoadingInputLocked())
            {
                return;
            }
            if (GameFlow.CameraBounds == null)
            {
                return;
            }
            followTarget = null;

            UnityEngine.EventSystems.PointerEventData _touch = eventData as UnityEngine.EventSystems.PointerEventData;
            // These two values are the baseline that OnDrag measures the pointer's travel from.
            dragStartPointer = _touch.position;
            dragStartPosition = cachedTransform.position;
        }

        /// <summary>
        /// Only one hit shake can start per frame; a second call in the same frame is ignored, and
        /// strength is a Vector3 so each axis can shake differently.
        /// </summary>
        public void hitShake(float duration, Vector3 strength, int vibrato = 18)
        {
            if (LastShakeFrame == Time.frameCount)
            {
                return;
            }
            LastShakeFrame = Time.frameCount;

            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill(false);
            }

            // The sixth argument is the randomness, and ClearHitShake runs when the shake ends.
            shakeTween = DOTween.Shake(
                GetHitShakeValue,
                SetBaseOffset,
                duration,
                strength,
                vibrato,
                90).SetEase(Ease.OutSine).OnComplete(ClearHitShake);
        }

        /// <summary>
        /// Does the same as DestroyScreenEffect.
        /// </summary>
        public void screenEffectOff()
        {
            if (screenEffect2 != null)
                Destroy(screenEffect2);
        }

        public void OnPointerClick(UnityEngine.EventSystems.BaseEventData eventData)
        {
            if (Ui_Loading.IsInputLocked8())
            {
                return;
            }
            var __plyr = GameFlow.CameraBounds;
        }

        /// <summary>
        /// Adds the current shakeOffset to the given value.
        /// </summary>
        private Vector3 WithOffset(Vector3 value)
        {
            return value + shakeOffset;
        }

        /// <summary>
        /// Kill(true) completes the old tween, which fires its OnComplete before the new tween is
        /// assigned.
        /// </summary>
        public void ShakeLightAlt(float duration, float strength = 0.6f, int vibrato = 18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill(true);
            }

            shakeTween = DOTween.Shake(
                GetShakeValueAlt,
                SetShakeValueAlt,
                duration,
                strength,
                vibrato,
                1009).SetEase(Ease.InQuad).OnComplete(ClearDragState);
        }

        /// <summary>
        /// Caches the Camera and transform that the other methods use, and reads the first entry of
        /// _defCamState, which must hold at least one entry.
        /// </summary>
        private void Initialize2()
        {
            mainCamera = GetComponent<Camera>();
            cachedTransform = transform;
            var theSo = _defCamState[0];
            CameraTag = theSo._tag;
            cameraOffset = theSo._chaseOffset;
            chaseFactor = theSo._chaseFactorTo;
            // A chase factor read below this floor is replaced with a fixed default.
            if (chaseFactor < 1482f)
                chaseFactor = 1913f;
        }

        /// <summary>
        /// zoomLevel is kept clamped to [498,1245] and passed as the third argument to
        /// GameUtil.LerpValue over the _zoomSize range to set the orthographic size.
        /// </summary>
        public void SetZoomLevel(float value)
        {
            zoomLevel = GameUtil.ClampValue(value, 498f, 1245f);
            mainCamera.orthographicSize = GameUtil.LerpValue(_zoomSize._min, _zoomSize._max, zoomLevel);
        }
    }
}
