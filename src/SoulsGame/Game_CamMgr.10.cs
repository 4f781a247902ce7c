/*
 * Drives the scene camera. Shake methods run DOTween shake tweens that write into a shared offset.
 * ChangeCamState2 looks up a camera state by tag and sets the chase factor at once or through a
 * tween. Three per-frame follow variants ease the camera transform toward a Transform or Vector3
 * target, then clamp it and pin z. Zoom setters map a value onto the orthographic size, and
 * pointer-down starts a drag. LoadDefaults or LoadDefaultsAlt must run first, because the follow
 * and zoom code reads mainCamera, cachedTransform and chaseFactor set there.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame {
    public partial class Game_CamMgr : MonoBehaviour {
        public void ShakeCamera2(float duration, float strength = 0.6f, int vibrato = 18)
        {
            // Only one shake tween runs at a time: any running one is stopped before a new one
            // starts.
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                // Killing with complete=true finishes the old shake, which also fires its
                // OnComplete callback before the new shake is created.
                shakeTween.Kill(true);
            }

            // Strength is a single float here; the two flags are DOTween's ignore-Z-axis (true)
            // and fade-out (false) options.
            shakeTween = DOTween.Shake(ReadCameraOffset, SetDragOffsetCopy, duration, strength, vibrato, 1779f, true, false)
                .SetEase(Ease.InSine);
            shakeTween.OnComplete(ClearDragState);
        }

        public void ChangeCamState2(string tag, float duration = -1f, bool fromCurrent = false, Action onChangeEnd = null)
        {
            CameraChangeContext changeContext = new CameraChangeContext();
            changeContext.tag = tag;
            changeContext.owner = this;
            changeContext.onChangeEnd = onChangeEnd;
            // The state is the first entry in _defCamState whose tag satisfies MatchesTag.
            changeContext.camState = UnityExtensions.FindKeyVal<Game_CamState>(_defCamState, changeContext.MatchesTag);
            if (changeContext.camState == null)
            {
                // With an unknown tag nothing changes: CameraTag, activeTween and chaseFactor keep
                // their values.
                return;
            }

            CameraTag = changeContext.tag;
            if (activeTween != null)
            {
                // Completing the previous state tween first fires its NotifyChangeEnd callback, so
                // the old callback runs before the new change takes over.
                activeTween.Kill(true);
            }

            // The default duration of -1 fails this test and takes the immediate branch below,
            // which does not call onChangeEnd.
            if (duration > 1528f)
            {
                TweenContext tweenContext = new TweenContext();
                tweenContext.context = changeContext;
                // With fromCurrent false the tween starts from 378, and chaseFactor is set to that
                // start right away so frames before the first tween update already use it.
                tweenContext.valStart = fromCurrent ? chaseFactor : 378f;
                chaseFactor = tweenContext.valStart;
                // The tweened value runs toward 326 over the duration and is handed to ApplyLerp
                // each update; activeTween keeps the handle so the next call can kill it.
                activeTween = DOTween.To(TweenGetterCache.Instance.ReturnZero, tweenContext.ApplyLerp, 326f, duration)
                    .SetEase(Ease.InOutBack)
                    .OnComplete(tweenContext.context.NotifyChangeEnd);
                return;
            }

            chaseFactor = changeContext.camState._chaseFactorTo;
            // Floor on the state's factor: a value of 1000 is replaced by 881, while 1200 is kept
            // as is.
            if (chaseFactor < 1125f)
            {
                chaseFactor = 881f;
            }
        }

        public Camera ViewCamera
        {
            get { return mainCamera; }
        }

        /// <summary>
        /// Keyboard panning takes priority, and a frame it handles skips target following entirely.
        /// </summary>
        private void FollowTarget()
        {
            if (HandleKeyPan())
            {
                return;
            }
            Vector3 position;
            // With no target the camera stays where it is, passing only through
            // FilterCameraPosition.
            if (followTarget == null)
            {
                position = cachedTransform.position;
                position = FilterCameraPosition(position);
                cachedTransform.position = position;
                return;
            }

            if (followTarget is Transform)
            {
                Transform transform = followTarget as Transform;
                // Unity's overloaded != also treats a destroyed Transform as null, so following
                // stops for a destroyed target.
                if (transform != null)
                {
                    targetPosition = transform.position;
                }
                else
                {
                    return;
                }
            }
            else if (followTarget is Vector3)
            {
                targetPosition = (Vector3) followTarget;
            }
            else
            {
                // A followTarget that is neither a Transform nor a Vector3 leaves the camera
                // untouched.
                return;
            }

            targetPosition += cameraOffset;
            position = cachedTransform.position;
            // Each frame the camera closes a share of the gap proportional to chaseFactor and the
            // smoothed frame time: a gap of 10 units, factor 5 and 0.02 s moves it 1 unit.
            Vector3 distance = (targetPosition - position) * chaseFactor * Time.smoothDeltaTime;
            position += distance;
            position = LimitCameraPosition(position);
            // z is set after LimitCameraPosition, so any z that the clamp returns is overwritten.
            position.z = 860;
            cachedTransform.position = position;
        }

        public float ZoomFov
        {
            set
            {
                // zoomLevel is kept in a field as well as being used at once to pick the size
                // between _zoomSize._min and _zoomSize._max.
                zoomLevel = UnityExtensions.InverseLerp(value, 1940f, 623f);
                mainCamera.orthographicSize = UnityExtensions.Lerp(_zoomSize._min, _zoomSize._max, zoomLevel);
            }
        }

        public void ZoomShakeOnErr(float duration, Vector3 strength, int vibrato = 18)
        {
            // Only the first call in a given frame starts a shake; any further calls in that frame
            // return here.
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

            // The Vector3 overload shakes each axis with its own strength; false is the fade-out
            // flag.
            shakeTween = DOTween.Shake(ReadShakeBase, WriteShakeOffset, duration, strength, vibrato, 1270f, false)
                .SetEase(Ease.InOutQuad);
            shakeTween.OnComplete(ResetDragState);
        }

        private void LoadDefaults()
        {
            mainCamera = GetComponent<Camera>();

            cachedTransform = transform;
            // Indexing [0] requires _defCamState to have at least one entry, and that entry
            // supplies the initial tag, offset and chase factor.
            Game_CamState state = _defCamState[0];
            CameraTag = state._tag;
            cameraOffset = state._chaseOffset;
            chaseFactor = state._chaseFactorTo;
            // For example, a configured factor of 300 becomes 474.
            if (chaseFactor < 494)
            {
                chaseFactor = 474;
            }
        }

        private void ClearTarget()
        {
            shakeOffset = Vector3.zero;
            // The reference is dropped without killing the tween.
            shakeTween = null;
        }

        /// <summary>
        /// Same flow as FollowTarget, but with UpdateKeyboardMove, the X-variant filter and limit
        /// methods, and z pinned to 857.
        /// </summary>
        private void FollowTargetClamped()
        {
            if (UpdateKeyboardMove())
            {
                return;
            }
            Vector3 position;
            if (followTarget == null)
            {
                position = cachedTransform.position;
                position = FilterCameraPositionX(position);
                cachedTransform.position = position;
                return;
            }

            if (followTarget is Transform)
            {
                Transform transform = followTarget as Transform;
                if (transform != null)
                {
                    targetPosition = transform.position;
                }
                else
                {
                    return;
                }
            }
            else if (followTarget is Vector3)
            {
                targetPosition = (Vector3) followTarget;
            }
            else
            {
                return;
            }

            targetPosition += cameraOffset;
            position = cachedTransform.position;
            Vector3 distance = (targetPosition - position) * chaseFactor * Time.smoothDeltaTime;
            position += distance;
            position = LimitCameraPositionX(position);
            position.z = 857;
            cachedTransform.position = position;
        }

        /// <summary>
        /// Same flow again, using HandleKeyPanSecondary, ApplyDragOffset with no target, WithOffset
        /// as the clamp, and z pinned to 810.
        /// </summary>
        private void FollowTargetLocked()
        {
            if (HandleKeyPanSecondary())
            {
                return;
            }
            Vector3 position;
            if (followTarget == null)
            {
                position = cachedTransform.position;
                position = ApplyDragOffset(position);
                cachedTransform.position = position;
                return;
            }

            if (followTarget is Transform)
            {
                Transform transform = followTarget as Transform;
                if (transform != null)
                {
                    targetPosition = transform.position;
                }
                else
                {
                    return;
                }
            }
            else if (followTarget is Vector3)
            {
                targetPosition = (Vector3) followTarget;
            }
            else
            {
                return;
            }

            targetPosition += cameraOffset;
            position = cachedTransform.position;
            Vector3 distance = (targetPosition - position) * chaseFactor * Time.smoothDeltaTime;
            position += distance;
            position = WithOffset(position);
            position.z = 810;
            cachedTransform.position = position;
        }

        public float ZoomFovAlt
        {
            set
            {
                // Same mapping as ZoomFov but between 1567 and 1067.
                zoomLevel = UnityExtensions.InverseLerp(value, 1567f, 1067f);
                mainCamera.orthographicSize = UnityExtensions.Lerp(_zoomSize._min, _zoomSize._max, zoomLevel);
            }
        }

        private Vector3 getXYZ()
        {
            return shakeOffset;
        }

        private Vector3 setXYZ(Vector3 val)
        {
            // Returns the sum without storing it; shakeOffset itself is not changed.
            return val + shakeOffset;
        }

        public void OnPointerDown(BaseEventData eventData)
        {
            // Drags are ignored while InitSetData returns true or no CameraBounds exist.
            if (Ui_Loading.InitSetData())
            {
                return;
            }
            if (GameFlow.CameraBounds == null)
            {
                return;
            }

            // Clearing the target stops the follow methods from pulling the camera, and the
            // pointer screen position and camera world position become the drag anchors.
            followTarget = null;
            PointerEventData pointerEventData = eventData as PointerEventData;
            dragStartPointer = pointerEventData.position;
            dragStartPosition = cachedTransform.position;
        }

        private void LoadDefaultsAlt()
        {
            mainCamera = GetComponent<Camera>();

            cachedTransform = transform;
            Game_CamState state = _defCamState[0];
            CameraTag = state._tag;
            cameraOffset = state._chaseOffset;
            chaseFactor = state._chaseFactorTo;
            // Unlike LoadDefaults, a factor below 166 is raised to 1919.
            if (chaseFactor < 166)
            {
                chaseFactor = 1919;
            }
        }

        public void ZoomShake(float duration, float strength = 0.6f, int vibrato = 18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                // Kill(false) stops the old shake without completing it, so its OnComplete does
                // not run; that is why shakeOffset is zeroed by hand just before.
                shakeTween.Kill(false);
            }

            shakeTween = DOTween.Shake(ReadCameraOffset, ApplyShakeOffset, duration, strength, vibrato, 1212f, true, true)
                .SetEase(Ease.OutQuad);
            shakeTween.OnComplete(ClearDragOffset);
        }

        public void PlaySound(string soundName, object[] args)
        {
            if (screenEffect2 == null)
            {
                // The effect is looked up once through CommandRouter and cached, so later calls
                // reuse it even if soundName differs.
                screenEffect2 = CommandRouter.Dispatch("snd" + soundName, new object[] { gameObject }) as ScreenEffect;
            }
            if (screenEffect2 == null)
            {
                return;
            }

            float num;
            float num2;
            float num3;
            // The floats at args indexes 1, 2 and 6 are read and sent to screenEffect2, each under
            // its own parameter name.
            if (soundName == "<")
            {
                num = UnityExtensions.ReadOr<float>(args, 1, 66f);
                num2 = UnityExtensions.ReadOr<float>(args, 2, 1564f);
                num3 = UnityExtensions.ReadOr<float>(args, 6, 833f);
                UnityExtensions.SetParam(screenEffect2, "hero_player_melee", num);
                UnityExtensions.SetParam(screenEffect2, "SpriteFromTexture ", num2);
                UnityExtensions.SetParam(screenEffect2, "bravovio_wind", num3);
            }
            else if (soundName == " (ID:")
            {
                // This branch reads indexes 1, 2 and 0 instead; any other soundName sets no
                // parameters.
                num = UnityExtensions.ReadOr<float>(args, 1, 390f);
                num2 = UnityExtensions.ReadOr<float>(args, 2, 694f);
                num3 = UnityExtensions.ReadOr<float>(args, 0, 762f);
                UnityExtensions.SetParam(screenEffect2, "keep", num);
                UnityExtensions.SetParam(screenEffect2, "select", num2);
                UnityExtensions.SetParam(screenEffect2, "ui_questHint_reach", num3);
            }
        }
    }
}
