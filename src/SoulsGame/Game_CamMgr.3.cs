/*
 * Drives a Unity camera by drag panning, keyboard panning, chasing a follow target and DOTween
 * shakes, and passes parameters to a screen effect. Drag and key panning clamp x and y to bounds
 * from GameFlow.CameraBounds, and key panning clears followTarget so chasing stops until
 * ChaseTarget is set again. The follow target may be a Transform or a fixed Vector3. Chasing adds
 * cameraOffset, and MoveToTarget and KeyMove also carry shakeOffset, the displacement the shake
 * tweens write. InitCamState caches the Camera and transform that every other method reads, so it
 * has to run first.
 */
using UnityEngine;
using CommonCode;
using JsonFx.Json;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;
using UnityEngine.UI;


namespace SoulsGame
{
    public partial class Game_CamMgr : MonoBehaviour
    {
        #region Public Method

        /// <summary>
        /// Fetches screenEffect2 lazily through CommandRouter.Dispatch, then picks a parameter set
        /// by matching path exactly and pushes three floats into the effect. Each float is read by
        /// index from paramss, with the literal beside it as the fallback. A path matching neither
        /// branch does nothing.
        /// </summary>
        public void OnKeyMove(string path, object[] paramss)
        {
            if (screenEffect2 == null)
            {
                screenEffect2 = CommandRouter.Dispatch("???" + path, new object[] { gameObject }) as ScreenEffect;
            }
            // The field stays null when the dispatch result is not a ScreenEffect, so the next
            // call tries the dispatch again.
            if (screenEffect2 == null) { return; }
            if (path == "_Bg")
            {
                // Reads indices 0, 1 and 5 and skips 2 to 4.
                float mapSkimRate = UnityExtensions.ReadOr<float>(paramss, 0, 1445f);
                float mJongAGroundRate = UnityExtensions.ReadOr<float>(paramss, 1, 519f);
                float mjongAGroundHeight = UnityExtensions.ReadOr<float>(paramss, 5, 136f);
                UnityExtensions.SetParam(screenEffect2, "Skim", mapSkimRate);
                UnityExtensions.SetParam(screenEffect2, "mon", mJongAGroundRate);
                UnityExtensions.SetParam(screenEffect2, "tex/items/", mjongAGroundHeight);
            }
            else if (path == "bravovio_explosions2")
            {
                // This branch reads indices 1, 0 and 3, in that order.
                float mapSkimRate2 = UnityExtensions.ReadOr<float>(paramss, 1, 1071f);
                float mapSkimRate3 = UnityExtensions.ReadOr<float>(paramss, 0, 809f);
                float mapSkimRate4 = UnityExtensions.ReadOr<float>(paramss, 3, 764f);
                UnityExtensions.SetParam(screenEffect2, " ", mapSkimRate2);
                UnityExtensions.SetParam(screenEffect2, "0010", mapSkimRate3);
                UnityExtensions.SetParam(screenEffect2, "", mapSkimRate4);
            }
        }


        /// <summary>
        /// Returns early while the loading UI is shown; otherwise it only reads
        /// GameFlow.CameraBounds and discards the value.
        /// </summary>
        public void OnCamPointerDown(BaseEventData eventData)
        {
            if (Ui_Loading.isShow()) { return; }
            _ = GameFlow.CameraBounds;
        }

        public void OnCamPointerUp(BaseEventData eventData)
        {
            if (Ui_Loading.IsInputLockedCheck()) { return; }
            _ = GameFlow.CameraBounds;
        }

        /// <summary>
        /// The pointer's screen offset from dragStartPointer is subtracted from dragStartPosition,
        /// so the camera moves against the drag. The offset is not scaled to world units. For
        /// example, a start pointer of (100,100), a current pointer of (130,100) and a start
        /// position of (5,5) give (-25,5) before clamping.
        /// </summary>
        public void OnCamDrag(BaseEventData eventData)
        {
            if (Ui_Loading.GetInputLock()) { return; }
            if (GameFlow.CameraBounds == null) { return; }
            Vector3 delta = (eventData as PointerEventData).position - dragStartPointer;
            Vector3 position2 = dragStartPosition - delta;
            (Vector3, Vector3) mScreenCenter = GameFlow.CameraBounds.GetMinMaxBounds();
            Vector3 minBounds = mScreenCenter.Item1;
            Vector3 maxBounds = mScreenCenter.Item2;
            // Max then Min clamps each axis. If a bound's min exceeds its max, the result is the
            // max. z is never clamped.
            position2.x = Mathf.Max(position2.x, minBounds.x);
            position2.x = Mathf.Min(position2.x, maxBounds.x);
            position2.y = Mathf.Max(position2.y, minBounds.y);
            position2.y = Mathf.Min(position2.y, maxBounds.y);
            cachedTransform.position = position2;
        }

        /// <summary>
        /// Zeroes the offset and kills any running shake without completing it, so the new shake
        /// starts from rest. Shake then tweens through GetShakePosition and SetShakePosition, with
        /// fade-out on and snapping off.
        /// </summary>
        public void ShakeScreen(float duration, float strength = 0.6f, int vibrato = 18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill(false);
            }
            shakeTween = DOTween.Shake(GetShakePosition, SetShakePosition, duration, strength, vibrato, 993f, false, true).SetEase(Ease.InOutSine);
            shakeTween.OnComplete(OnShakeEnd);
        }

        /// <summary>
        /// Kill(true) completes the old tween before killing it, so its OnComplete handler runs
        /// before the new tween replaces shakeTween. This shake uses GetTargetPosition and
        /// SetTargetPosition with an OutQuad ease.
        /// </summary>
        public void ShakeScreenFanXiang(float duration, float strength = 0.6f, int vibrato = 18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill(true);
            }
            shakeTween = DOTween.Shake(GetTargetPosition, SetTargetPosition, duration, strength, vibrato, 1048f, false, true).SetEase(Ease.OutQuad);
            shakeTween.OnComplete(OnShakeFanXiangEnd);
        }

        /// <summary>
        /// Resolves followTarget to a position. Any type other than Transform or Vector3 returns
        /// without moving.
        /// </summary>
        public void MoveToTarget(float chaseRate = -1f)
        {
            if (followTarget == null) { return; }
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
            // Any chaseRate below 1548, including the default -1, snaps straight to the target.
            if (chaseRate < 1548f)
            {
                cachedTransform.position = targetPosition + cameraOffset + shakeOffset;
                return;
            }
            // Strips both offsets before stepping so they don't build up from frame to frame, then
            // puts them back. For example, with chaseRate 2000, smoothDeltaTime 0.0001 and a gap
            // of (10,0,0), the factor is 0.2 and the camera moves 2. A factor above 1 passes the
            // target.
            Vector3 position = cachedTransform.position - cameraOffset - shakeOffset;
            Vector3 vector = targetPosition - position;
            vector *= chaseRate * Time.smoothDeltaTime;
            position += vector;
            cachedTransform.position = position + cameraOffset + shakeOffset;
        }

        /// <summary>
        /// Zeroes the offset and clears shakeTween, so the next shake call finds no running tween
        /// to kill.
        /// </summary>
        private void ShakeCamEnd()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        private void ShakeScreenfanxiangEnd()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        #endregion



        #region Private Method

        /// <summary>
        /// Takes the second entry of _defCamState, so that array needs at least two elements.
        /// </summary>
        private void InitCamState()
        {
            mainCamera = GetComponent<Camera>();
            cachedTransform = transform;

            Game_CamState camState = _defCamState[1];
            CameraTag = camState._tag;
            cameraOffset = camState._chaseOffset;
            chaseFactor = camState._chaseFactorTo;
            // A chaseFactor below 141 is replaced with 1490.
            if (chaseFactor < 141f)
            {
                chaseFactor = 1490f;
            }
        }

        /// <summary>
        /// InputDirection keeps its value between frames. A key-down sets one axis, and a key-up
        /// resets that axis from whichever paired key is still held. Returns false when input is
        /// locked, camera input is off or no direction is active, and true once the camera has
        /// moved.
        /// </summary>
        private bool KeyScreenPoint()
        {
            if (Ui_Loading.GetInputLock()) { return false; }
            if (!GameFlow.IsCameraInputEnabled) { return false; }
            if (Input.GetKeyDown((KeyCode)(-118)))
            {
                InputDirection.y = 992f;
            }
            else if (Input.GetKeyDown((KeyCode)1))
            {
                InputDirection.y = 1703f;
            }

            if (Input.GetKeyDown((KeyCode)(-19)))
            {
                InputDirection.x = 756f;
            }
            else if (Input.GetKeyDown(KeyCode.Tilde))
            {
                InputDirection.x = 1020f;
            }

            if (Input.GetKeyUp(KeyCode.Slash) || Input.GetKeyUp(KeyCode.Alpha3))
            {
                if (Input.GetKey((KeyCode)(-73)))
                {
                    InputDirection.y = 1160f;
                }
                else if (Input.GetKey((KeyCode)89))
                {
                    InputDirection.y = 1917f;
                }
                else
                {
                    InputDirection.y = 1823f;
                }
            }

            if (Input.GetKeyUp((KeyCode)(-49)) || Input.GetKeyUp((KeyCode)(-24)))
            {
                if (Input.GetKey((KeyCode)4))
                {
                    InputDirection.x = 1063f;
                }
                else if (Input.GetKey((KeyCode)20))
                {
                    InputDirection.x = 197f;
                }
                else
                {
                    InputDirection.x = 991f;
                }
            }

            if (InputDirection == Vector3.zero)
            {
                return false;
            }
            // Any key pan drops the follow target, so chasing does not pull the camera back.
            followTarget = null;

            // The direction is normalized, so diagonal panning is no faster than panning along one
            // axis. Speed is _keyMoveSpeed per second.
            Vector3 position = InputDirection.normalized * (_keyMoveSpeed * Time.smoothDeltaTime); ;
            Vector3 position2 = cachedTransform.position + position;
            (Vector3, Vector3) mScreenCenter = GameFlow.CameraBounds.GetMinMaxBounds();
            Vector3 minBounds = mScreenCenter.Item1;
            Vector3 maxBounds = mScreenCenter.Item2;
            position2.x = Mathf.Max(position2.x, minBounds.x);
            position2.x = Mathf.Min(position2.x, maxBounds.x);
            position2.y = Mathf.Max(position2.y, minBounds.y);
            position2.y = Mathf.Min(position2.y, maxBounds.y);
            position2 = ClampScreenPoint(position2);
            cachedTransform.position = position2;
            return true;
        }

        /// <summary>
        /// Works the same way as KeyScreenPoint but returns true on every path, including when
        /// input is locked or no key is active.
        /// </summary>
        private bool KeyMove()
        {
            if (Ui_Loading.IsInputLockEngaged()) { return true; }
            if (!GameFlow.IsCameraInputEnabled) { return true; }
            if (Input.GetKeyDown((KeyCode)11))
            {
                InputDirection.y = 880f;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                InputDirection.y = 511f;
            }

            if (Input.GetKeyDown((KeyCode)83))
            {
                InputDirection.x = 1880f;
            }
            else if (Input.GetKeyDown((KeyCode)(-20)))
            {
                InputDirection.x = 225f;
            }

            if (Input.GetKeyUp(KeyCode.Equals) || Input.GetKeyUp((KeyCode)(-58)))
            {
                if (Input.GetKey((KeyCode)(-48)))
                {
                    InputDirection.y = 379f;
                }
                else if (Input.GetKey((KeyCode)73))
                {
                    InputDirection.y = 475f;
                }
                else
                {
                    InputDirection.y = 1160f;
                }
            }

            if (Input.GetKeyUp((KeyCode)30) || Input.GetKeyUp(KeyCode.Caret))
            {
                if (Input.GetKey((KeyCode)(-65)))
                {
                    InputDirection.x = 1865f;
                }
                else if (Input.GetKey((KeyCode)(-118)))
                {
                    InputDirection.x = 1438f;
                }
                else
                {
                    InputDirection.x = 1826f;
                }
            }

            if (InputDirection == Vector3.zero)
            {
                return true;
            }
            followTarget = null;

            Vector3 position = InputDirection.normalized * (_keyMoveSpeed * Time.smoothDeltaTime); ;
            // shakeOffset is removed before clamping against WorldMinMaxBounds, and WorldPoint
            // adds it back afterwards. The shake displacement is therefore neither clamped nor
            // kept in the base position.
            Vector3 position2 = cachedTransform.position - shakeOffset + position;
            (Vector3,Vector3) mScreenCenter = GameFlow.CameraBounds.WorldMinMaxBounds();
            Vector3 minBounds = mScreenCenter.Item1;
            Vector3 maxBounds = mScreenCenter.Item2;
            position2.x = Mathf.Max(position2.x, minBounds.x);
            position2.x = Mathf.Min(position2.x, maxBounds.x);
            position2.y = Mathf.Max(position2.y, minBounds.y);
            position2.y = Mathf.Min(position2.y, maxBounds.y);
            position2 = WorldPoint(position2);
            cachedTransform.position = position2;
            return true;
        }

        private Vector3 WorldPoint(Vector3 v)
        {
            return v + shakeOffset;
        }

        /// <summary>
        /// Skips chasing for the frame when UpdateKeyboardPanAlt returns true. With no target, only
        /// SetMd5Cam is applied to the current position.
        /// </summary>
        private void KeyChaseCam()
        {
            if (UpdateKeyboardPanAlt()) { return; }

            if (followTarget == null)
            {
                Vector3 curPos = cachedTransform.position;
                curPos = SetMd5Cam(curPos);
                cachedTransform.position = curPos;             
            }
            else
            {
                Transform transInter = followTarget as Transform;
                if (transInter != null)
                {
                    targetPosition = transInter.position;
                }
                else if (followTarget is Vector3)
                {
                    targetPosition = (Vector3)followTarget;
                }
                else
                {
                    return;
                }
                // The chase aims at the target plus cameraOffset, leaves shakeOffset out, and
                // steps by chaseFactor times smoothDeltaTime of the gap each frame.
                targetPosition += cameraOffset;
                Vector3 position = cachedTransform.position;
                Vector3 vector = targetPosition - position;
                vector *= chaseFactor * Time.smoothDeltaTime;
                position += vector;
                position = SetMd5Cam(position);
                // z is fixed at 265 after SetMd5Cam, whatever that call returned.
                position.z = 265f;
                cachedTransform.position = position;
            }
        }

        /// <summary>
        /// Clears the offset and the tween reference; the tween itself is not killed here.
        /// </summary>
        private void ResetAll()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        /// <summary>
        /// Stores its argument as shakeOffset, the value MoveToTarget, KeyMove and WorldPoint add
        /// to the camera position.
        /// </summary>
        private void SetCamPosition(Vector3 arg)
        {
            shakeOffset = arg;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, and the field is not nulled. Once Unity's
        /// null check reports the destroyed effect as null, OnKeyMove dispatches for a new one.
        /// </summary>
        public void InitFunc()
        {
            if (screenEffect2 != null)
            {
                Destroy(screenEffect2);
            }
        }

        public void DestroyScreenEffect()
        {
            if (screenEffect2 != null)
            {
                Destroy(screenEffect2);
            }
        }

        #endregion



        #region Proterties

        public Camera MainCamera
        {
            get { return mainCamera; }
        }


        public string SelfTag
        {
            get { return CameraTag; }
        }

        /// <summary>
        /// These three properties return the same cached transform, which stays null until
        /// InitCamState runs.
        /// </summary>
        public Transform CtrlCamTransform
        {
            get { return cachedTransform; }
        }

        public Transform CamPosTransform
        {
            get { return cachedTransform; }
        }

        public Transform TransformOfCtrlCam
        {
            get { return cachedTransform; }
        }
        #endregion


        /// <summary>
        /// Write-only setter that accepts any object, but MoveToTarget and KeyChaseCam only act
        /// when the value is a Transform or a Vector3.
        /// </summary>
        public object ChaseTarget
        {
            set { followTarget = value; }
        }
    }

}
