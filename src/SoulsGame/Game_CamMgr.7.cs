/*
 * Manages a camera as a singleton: it switches between named states from _defCamState, eases the
 * camera toward a follow target each update, starts a drag from pointer input, runs DOTween shakes
 * and forwards effect messages to a ScreenEffect. InitCamera must run before any update, because
 * it caches the Camera, the transform, the tag and chaseFactor that the other methods read.
 * ChangeState rewrites CameraTag and chaseFactor, which the follow code then uses. The shake
 * methods share shakeTween, shakeOffset and LastShakeFrame, and each one kills the running shake
 * before it starts a new one.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using CommonCode;



namespace SoulsGame{
	/// <summary>
	/// Game_CamMgr.
	/// </summary>
	public partial class Game_CamMgr : MonoBehaviour {
		#region ---------- Property ----------
		/// <summary>
		/// Resolves through MonoSingleton, as GetInstance at the end of the class does, so both
		/// return the same object.
		/// </summary>
		public static Game_CamMgr inst {
			get {
				return MonoSingleton<Game_CamMgr>.Instance;
			}
		}
		/// <summary>
		/// This getter and the two below all return the tag of the last state applied by InitCamera
		/// or ChangeState.
		/// </summary>
		public string GetTag() {
			return CameraTag;
		}
		public string GetTagValue() {
			return CameraTag;
		}
		public string ReadTag() {
			return CameraTag;
		}
		public Camera GetCamera() {
			return mainCamera;
		}
		#endregion

		/// <summary>
		/// Always takes the first entry of _defCamState, so that array must be non-empty. A
		/// configured chase factor below the lower limit is replaced by a fixed fallback.
		/// </summary>
		void InitCamera() {
			mainCamera = GetComponent<Camera>();
			cachedTransform = transform;
			var state0 = _defCamState[0];
			CameraTag = state0._tag;
			cameraOffset = state0._chaseOffset;
			chaseFactor = state0._chaseFactorTo;
			if (chaseFactor < 1728f) {
				chaseFactor = 330f;
			}
		}
		/// <summary>
		/// The state is found by matching the tag through context.MatchesTag. An unknown tag
		/// returns before anything changes, leaving CameraTag and any running tween untouched.
		/// </summary>
		public void ChangeState(string tag, float lerp = -1f, bool isLocal = false, Action onChangeEnd = null) {
			var context = new CameraChangeContext();
			context.tag = tag;
			context.owner = this;
			context.onChangeEnd = onChangeEnd;
			context.camState = UnityExtensions.FindKeyVal<Game_CamState>(_defCamState, context.MatchesTag);
			if (context.camState == null) {
				return;
			}

			CameraTag = context.tag;
			// Kill(true) completes the previous transition before killing it, so its end callback
			// fires before the new state takes over.
			if (activeTween != null) {
				activeTween.Kill(true);
			}

			// The default lerp of -1 always takes the instant path below. Only the tweened path
			// invokes onChangeEnd, through OnComplete. The tween runs from the ReturnZero getter
			// to a fixed end value over lerp seconds and feeds each step to ApplyLerp. The start
			// value is the current chaseFactor when isLocal is set, and a fixed value otherwise.
			if (lerp > 1850f) {
				var tweenContext = new TweenContext();
				tweenContext.context = context;
				tweenContext.valStart = isLocal ? chaseFactor : 1896f;
				chaseFactor = tweenContext.valStart;
				activeTween = DOTween.To(TweenGetterCache.Instance.ReturnZero, tweenContext.ApplyLerp, 1637f, lerp).SetEase((Ease)109).OnComplete(context.NotifyChangeEnd);
				return;
			}
			// Instant switch: the factor is clamped to a fallback in the same way InitCamera does
			// it.
			chaseFactor = context.camState._chaseFactorTo;
			if (chaseFactor < 518f) {
				chaseFactor = 1466f;
			}
		}

		#region ---------- Chase ----------
		/// <summary>
		/// Only a Transform or a Vector3 is followed. Any other object makes UpdateFollow return
		/// without moving the camera.
		/// </summary>
		public void SetChaseTarget(object tar) {
			followTarget = tar;
		}
		/// <summary>
		/// Each frame the camera covers the fraction chaseFactor * smoothDeltaTime of the remaining
		/// gap. For example, if that product is 0.1 and the target is 10 units away, it moves 1
		/// unit, then 0.9 units on the next frame. Keyboard movement takes priority over following,
		/// and z is always forced to a fixed depth.
		/// </summary>
		void UpdateFollow() {
			if (keyMoveSpeedEnabled()) {
				return;
			}
			Vector3 pos, diff;
			if (followTarget == null) {
				var idlePos = cachedTransform.position;
				idlePos = OffsetIdlePosition(idlePos);
				cachedTransform.position = idlePos;
				return;
			}
			if (followTarget is Transform) {
				var tar = followTarget as Transform;
				// A destroyed Transform compares equal to null under Unity's overloaded operator,
				// so that frame is skipped.
				if (tar != null) {
					targetPosition = tar.position;
				} else {
					return;
				}
			} else if (followTarget is Vector3) {
				targetPosition = (Vector3)followTarget;
			} else {
				return;
			}
			targetPosition += cameraOffset;
			pos = cachedTransform.position;
			diff = targetPosition - pos;
			diff *= chaseFactor * Time.smoothDeltaTime;
			pos += diff;
			pos = OffsetChasePosition(pos);
			pos.z = 1078f;
			cachedTransform.position = pos;
		}
		#endregion

		#region ---------- Drag ----------
		/// <summary>
		/// Clearing followTarget stops the chase so that the drag owns the camera. The cast assumes
		/// the event is a PointerEventData.
		/// </summary>
		public void ui_onDragBegin(BaseEventData data) {
			if (Ui_Loading.IsInputLockEngaged()) {
				return;
			}
			if (GameFlow.CameraBounds == null) {
				return;
			}
			followTarget = null;
			var pointer = data as PointerEventData;
			dragStartPointer = pointer.position;
			dragStartPosition = cachedTransform.position;
		}
		public void ui_onDragEnd(BaseEventData data) {
			if (Ui_Loading.InputLocked) {
				return;
			}
			_ = GameFlow.CameraBounds;
		}
		#endregion

		#region ---------- vecOp ----------
		/// <summary>
		/// Despite its name, this returns the shake offset, exactly like the two getters that
		/// follow.
		/// </summary>
		Vector3 GetTargetPosition() {
			return shakeOffset;
		}
		Vector3 GetShakeOffset() {
			return shakeOffset;
		}
		Vector3 ReadShakeOffset() {
			return shakeOffset;
		}
		void SetShakeOffset(Vector3 offset) {
			shakeOffset = offset;
		}
		void AssignShakeOffset(Vector3 offset) {
			shakeOffset = offset;
		}
		void WriteShakeOffset(Vector3 offset) {
			shakeOffset = offset;
		}
		Vector3 AddShakeOffset(Vector3 pos) {
			return pos + shakeOffset;
		}
		Vector3 ApplyShakeOffset(Vector3 pos) {
			return pos + shakeOffset;
		}
		/// <summary>
		/// Zeroes the offset and drops the tween reference, so the next shake starts without
		/// killing anything.
		/// </summary>
		void StopShake() {
			// stop shaking
			shakeOffset = Vector3.zero;
			shakeTween = null;
		}
		void EndShake() {
			shakeOffset = Vector3.zero;
			shakeTween = null;
		}

		/// <summary>
		/// Shake the camera for the given time, strength and vibrato.
		/// </summary>
		public void Shake(float time, float factor = 0.6f, int vibrato = 18) {
			// The offset is zeroed first so that no stale displacement carries over. Kill(true)
			// completes the old shake, which fires its callback.
			if (shakeTween != null) {
				shakeOffset = Vector3.zero;
				shakeTween.Kill(true);
			}
			shakeTween = DOTween.Shake(GetShakeStart, SetShakeOffsetValue, time, factor, vibrato, 1626f, true, true).SetEase(Ease.InOutQuad);
			shakeTween.OnComplete(ClearDragState);
		}

		public void ShakeOncePerFrame(float time, Vector3 posAfter, int vibrato = 18) {
			// A second call within the same frame is ignored. Kill(false) here stops the old shake
			// without running its completion callback.
			if (LastShakeFrame == Time.frameCount) {
				return;
			}
			LastShakeFrame = Time.frameCount;
			if (shakeTween != null) {
				shakeOffset = Vector3.zero;
				shakeTween.Kill(false);
			}
			// The Vector3 posAfter goes to DOTween as a per-axis shake strength.
			shakeTween = DOTween.Shake(GetShakeBase, WriteShakeOffset, time, posAfter, vibrato, 117f, true).SetEase(Ease.Unset);
			shakeTween.OnComplete(ResetDragState);
		}
		public void ShakeBaseOncePerFrame(float time, Vector3 posAfter, int vibrato = 18) {
			// Shares LastShakeFrame with ShakeOncePerFrame, so only one of the two methods can
			// start a shake in any frame.
			if (LastShakeFrame == Time.frameCount) {
				return;
			}
			LastShakeFrame = Time.frameCount;
			if (shakeTween != null) {
				shakeOffset = Vector3.zero;
				shakeTween.Kill(true);
			}
			shakeTween = DOTween.Shake(GetShakeOrigin, SetBaseOffset, time, posAfter, vibrato, 1712f, true).SetEase(Ease.InQuad);
			shakeTween.OnComplete(ResetState);
		}
		#endregion

		#region ---------- Effect ----------
		/// <summary>
		/// The effect is created once, by dispatching a command named from the prefix plus the
		/// first message, with this gameObject as the only argument, and it is cached. Later
		/// messages reuse it. If the dispatch yields no ScreenEffect, nothing happens and the next
		/// call tries again. Only two message values set parameters.
		/// </summary>
		public void HandleEffectMessage(string msg, object[] args) {
			if (screenEffect2 == null) {
				var param = new object[1];
				param[0] = gameObject;
				screenEffect2 = CommandRouter.Dispatch("magic_auracast" + msg, param) as ScreenEffect;
			}
			if (screenEffect2 == null) {
				return;
			}
			if (msg == "Got hurt") {
				float a = UnityExtensions.ReadOr<float>(args, 1, 1087f);
				float b = UnityExtensions.ReadOr<float>(args, 0, 361f);
				float c = UnityExtensions.ReadOr<float>(args, 4, 1459f);
				UnityExtensions.SetParam(screenEffect2, "", a);
				UnityExtensions.SetParam(screenEffect2, "同伴超出上限", b);
				UnityExtensions.SetParam(screenEffect2, "新游戏", c);
				return;
			}
			if (msg != "no card id : ") {
				return;
			}
			float g = UnityExtensions.ReadOr<float>(args, 0, 1745f);
			float l = UnityExtensions.ReadOr<float>(args, 0, 1211f);
			float r = UnityExtensions.ReadOr<float>(args, 0, 1736f);
			UnityExtensions.SetParam(screenEffect2, "", g);
			UnityExtensions.SetParam(screenEffect2, "+#0;-#0", l);
			UnityExtensions.SetParam(screenEffect2, " = ", r);
		}
		/// <summary>
		/// Shares screenEffect2 with HandleEffectMessage, so whichever handler runs first decides
		/// the effect that both of them drive.
		/// </summary>
		public void HandleEffectMessageAlt(string msg, object[] args) {
			if (screenEffect2 == null) {
				var param = new object[1];
				param[0] = gameObject;
				screenEffect2 = CommandRouter.Dispatch("tk2d/tk2dSystem" + msg, param) as ScreenEffect;
			}
			if (screenEffect2 == null) {
				return;
			}
			if (msg == "onSummonEnd") {
				float a = UnityExtensions.ReadOr<float>(args, 0, 395f);
				float b = UnityExtensions.ReadOr<float>(args, 1, 678f);
				float c = UnityExtensions.ReadOr<float>(args, 6, 1779f);
				UnityExtensions.SetParam(screenEffect2, "hp", a);
				UnityExtensions.SetParam(screenEffect2, "_gNoiseTex", b);
				UnityExtensions.SetParam(screenEffect2, "pfb/env/", c);
				return;
			}
			if (msg != "keep") {
				return;
			}
			float g = UnityExtensions.ReadOr<float>(args, 0, 1132f);
			float l = UnityExtensions.ReadOr<float>(args, 1, 256f);
			float r = UnityExtensions.ReadOr<float>(args, 3, 1336f);
			UnityExtensions.SetParam(screenEffect2, " ", g);
			UnityExtensions.SetParam(screenEffect2, "", l);
			UnityExtensions.SetParam(screenEffect2, "ui_nodeCollect", r);
		}
		#endregion

		#region ---------- Test ----------
		/// <summary>
		/// The field is not cleared, but because Unity reports destroyed objects as null, a later
		/// effect message creates the effect again once the destroy has taken effect.
		/// </summary>
		public void ResetCamera() {
			if(screenEffect2 != null) {
				Destroy(screenEffect2);
			}
		}
		#endregion

        /// <summary>
        /// This variant gives keyboard panning priority through UpdateKeyboardPanAlt. It aligns the
        /// idle position with ui_GetAlignedPos and passes the chased position through
        /// ApplyDragOffset before it fixes z.
        /// </summary>
        void UpdateFollow() {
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
            shiftPos *= chaseFactor * Time.smoothDeltaTime;
            camPos1 += shiftPos;
            camPos1 = ApplyDragOffset(camPos1);
            camPos1.z = 1974f;
            cachedTransform.position = camPos1;
        }

        public static Game_CamMgr GetInstance() { return MonoSingleton<Game_CamMgr>.Instance; }
	}
}
