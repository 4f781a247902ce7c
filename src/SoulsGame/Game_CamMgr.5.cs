/*
 * Manages the camera rig: it pans the rig by pointer drag inside a bounds rectangle, zooms by
 * turning a clamped level into an orthographic size, shakes through a DOTween tween that writes
 * shakeOffset, and feeds named float parameters into a screen effect. The three effect methods
 * share screenEffect2, which is fetched once through CommandRouter.Dispatch and then reused. The
 * drag handlers share dragStartPointer and dragStartPosition, so a drag-begin handler has to run
 * before OnDragClamp. The shake and drag helpers share shakeOffset and shakeTween.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Game_CamMgr : MonoBehaviour
    {
        /// <summary>
        /// Holds the level after clamping; SetZoomLevel writes it, and both GetZoom and
        /// GetZoomLevel return it.
        /// </summary>
        private float zoomLevel;

        /// <summary>
        /// Dispatches only while screenEffect2 is null, so once any of the three effect methods has
        /// set it, later calls reuse that effect whatever prefix they would have used. A mode that
        /// matches no case gets the effect but sets no parameters.
        /// </summary>
        public void SetHitEndParams(string RunPending, object[] objs)
        {
            if (screenEffect2 == null)
            {
                screenEffect2 = CommandRouter.Dispatch("objHitEnd" + RunPending, new object[] { gameObject }) as CommonCode.ScreenEffect;
            }
            if (screenEffect2 == null)
            {
                return;
            }
            switch (RunPending)
            {
                case "melee":
                    {
                        // Each value is read from the given index of objs, with the literal passed
                        // as the alternative; the three reads feed the three SetParam calls below
                        // in order.
                        var minute = UnityExtensions.ReadOr<float>(objs, 1, 1412f);
                        var hground = UnityExtensions.ReadOr<float>(objs, 1, 886f);
                        var threeh = UnityExtensions.ReadOr<float>(objs, 1, 403f);
                        UnityExtensions.SetParam(screenEffect2, "{0}_{1}_{2}", minute);
                        UnityExtensions.SetParam(screenEffect2, "Hide Ground", hground);
                        UnityExtensions.SetParam(screenEffect2, "再次行动", threeh);
                    }
                    break;
                case "wall":
                    {
                        var wallsprite = UnityExtensions.ReadOr<float>(objs, 1, 1116f);
                        var uiinicatpath = UnityExtensions.ReadOr<float>(objs, 0, 1776f);
                        var chargesprite = UnityExtensions.ReadOr<float>(objs, 2, 880f);
                        UnityExtensions.SetParam(screenEffect2, "wall", wallsprite);
                        UnityExtensions.SetParam(screenEffect2, "tex/ui/", uiinicatpath);
                        UnityExtensions.SetParam(screenEffect2, "charge", chargesprite);
                    }
                    break;
            }
        }

        /// <summary>
        /// Kills any running shake and zeroes its offset first, so shakes replace each other
        /// instead of adding up.
        /// </summary>
        public void ShakeCamera(float duration, float strength = 0.6f, int vibrato = 18)
        {
            if (shakeTween != null)
            {
                shakeOffset = Vector3.zero;
                shakeTween.Kill();
            }
            // In DOTween's Shake the getter and setter animate a Vector3 value. The trailing true
            // keeps the Z axis still and false turns off fade-out, and the linear ease keeps the
            // motion even across the duration.
            shakeTween = DOTween.Shake(GetShakePosition, SetShakePosition, duration, strength, vibrato, 1826f, true, false).SetEase(Ease.Linear);
            shakeTween.OnComplete(OnShakeComplete);
        }
        /// <summary>
        /// Both accessors return the same MonoSingleton instance.
        /// </summary>
        public static Game_CamMgr GetInstance3()
        {
            return MonoSingleton<Game_CamMgr>.Instance;
        }

        public static Game_CamMgr GetSharedInstance()
        {
            return MonoSingleton<Game_CamMgr>.Instance;
        }

        /// <summary>
        /// Works like SetHitEndParams, with its own dispatch prefix and modes; it also reuses an
        /// existing screenEffect2.
        /// </summary>
        public void Func_EffectOff(string RunPending, object[] objs)
        {
            if (screenEffect2 == null)
            {
                screenEffect2 = CommandRouter.Dispatch("★" + RunPending, new object[] { gameObject }) as CommonCode.ScreenEffect;
            }
            if (screenEffect2 == null)
            {
                return;
            }
            switch (RunPending)
            {
                case "target":
                    {
                        var trgger = UnityExtensions.ReadOr<float>(objs, 1, 538f);
                        var t = UnityExtensions.ReadOr<float>(objs, 1, 654f);
                        var tt = UnityExtensions.ReadOr<float>(objs, 3, 527f);
                        UnityExtensions.SetParam(screenEffect2, "", trgger);
                        UnityExtensions.SetParam(screenEffect2, "bt", t);
                        UnityExtensions.SetParam(screenEffect2, "L", tt);
                    }
                    break;
                case "guide_deck":
                    {
                        var Glb = UnityExtensions.ReadOr<float>(objs, 0, 308f);
                        var forest = UnityExtensions.ReadOr<float>(objs, 0, 1312f);
                        var camapsi = UnityExtensions.ReadOr<float>(objs, 1, 1367f);
                        UnityExtensions.SetParam(screenEffect2, "Glb", Glb);
                        UnityExtensions.SetParam(screenEffect2, "forest", forest);
                        UnityExtensions.SetParam(screenEffect2, "CanvasSceneSelect", camapsi);
                    }
                    break;
            }
        }

        /// <summary>
        /// The clamped level is the factor passed to Lerp between _zoomSize._min and
        /// _zoomSize._max, so the camera size follows the stored level directly.
        /// </summary>
        public void SetZoomLevel(float SetLayoutItemValue)
        {
            zoomLevel = UnityExtensions.Clamp(SetLayoutItemValue, 1964f, 1021f);
            mainCamera.orthographicSize = UnityExtensions.Lerp(_zoomSize._min, _zoomSize._max, zoomLevel);
        }

        public float GetZoom()
        {
            return zoomLevel;
        }

        public float GetZoomLevel()
        {
            return zoomLevel;
        }

        /// <summary>
        /// Returns followTarget, the same value as GetFollowTarget; a drag start sets it to null.
        /// </summary>
        public object GetPressedTarget()
        {
            return followTarget;
        }

        public object GetFollowTarget()
        {
            return followTarget;
        }

        /// <summary>
        /// Writes the same offset the shake tween uses, and ApplyDragOffset adds it to a position.
        /// </summary>
        private void SetDragOffset(Vector3 data)
        {
            shakeOffset = data;
        }

        /// <summary>
        /// Destroys the effect component but leaves the field holding it.
        /// </summary>
        public void DestroyScreenEffect2()
        {
            if (screenEffect2 != null)
            {
                Destroy(screenEffect2);
            }
        }

        /// <summary>
        /// Returns early while input is blocked or no camera bounds exist. Clearing followTarget
        /// stops following for the whole drag. The pointer's screen position and the rig's world
        /// position are saved as the base that OnDragClamp measures from.
        /// </summary>
        public void OnDragBegin(BaseEventData data)
        {
            if (Ui_Loading.IsInputBlocked())
            {
                return;
            }
            if (GameFlow.CameraBounds == null)
            {
                return;
            }
            followTarget = null;
            var pointGet = data as PointerEventData;
            dragStartPointer = pointGet.position;
            dragStartPosition = cachedTransform.position;
        }

        /// <summary>
        /// Same as OnDragBegin, but gated by IsInputLockEngaged instead of IsInputBlocked.
        /// </summary>
        public void OnDragBeginAlt(BaseEventData data)
        {
            if (Ui_Loading.IsInputLockEngaged())
            {
                return;
            }
            if (GameFlow.CameraBounds == null)
            {
                return;
            }
            followTarget = null;
            var pointGet = data as PointerEventData;
            dragStartPointer = pointGet.position;
            dragStartPosition = cachedTransform.position;
        }

        /// <summary>
        /// Like ClearDragState, ClearDragTarget and ResetShakeState, this zeroes the offset and
        /// drops the tween reference; the tween object itself is not touched here.
        /// </summary>
        private void ResetDragState()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        /// <summary>
        /// The empty-string case matches only an empty mode.
        /// </summary>
        public void Func_EffectEndAll(string RunPending, object[] objs)
        {
            if (screenEffect2 == null)
            {
                screenEffect2 = CommandRouter.Dispatch("kill" + RunPending, new object[] { gameObject }) as CommonCode.ScreenEffect;
            }
            if (screenEffect2 == null)
            {
                return;
            }
            switch (RunPending)
            {
                case "angle":
                    {
                        var Levelup = UnityExtensions.ReadOr<float>(objs, 1, 1890f);
                        var hero_player_melee = UnityExtensions.ReadOr<float>(objs, 0, 837f);
                        var texValue = UnityExtensions.ReadOr<float>(objs, 8, 1249f);
                        UnityExtensions.SetParam(screenEffect2, "Level up", Levelup);
                        UnityExtensions.SetParam(screenEffect2, "hero_player_melee", hero_player_melee);
                        UnityExtensions.SetParam(screenEffect2, "tex/ui/", texValue);
                    }
                    break;
                case "":
                    {
                        var rand = UnityExtensions.ReadOr<float>(objs, 0, 885f);
                        var m = UnityExtensions.ReadOr<float>(objs, 0, 689f);
                        var keep = UnityExtensions.ReadOr<float>(objs, 3, 1152f);
                        UnityExtensions.SetParam(screenEffect2, "rand", rand);
                        UnityExtensions.SetParam(screenEffect2, "_Mask", m);
                        UnityExtensions.SetParam(screenEffect2, "keep", keep);
                    }
                    break;
            }
        }

        /// <summary>
        /// Shifts a position by the current shake offset.
        /// </summary>
        private Vector3 ApplyDragOffset(Vector3 src)
        {
            Vector3 point = src + shakeOffset;
            return point;
        }

        private Vector3 ApplyDragOffsetAgain(Vector3 src)
        {
            Vector3 point = src + shakeOffset;
            return point;
        }

        private void ClearDragState()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        private void ClearDragTarget()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }

        private void ResetShakeState()
        {
            shakeOffset = Vector3.zero;
            shakeTween = null;
        }


        /// <summary>
        /// Uses a different lock check from the drag-begin handlers, but needs their saved start
        /// values.
        /// </summary>
        public void OnDragClamp(BaseEventData data)
        {
            if (Ui_Loading.IsInputLockActive())
            {
                return;
            }
            if (GameFlow.CameraBounds == null)
            {
                return;
            }
            var pointGet = data as PointerEventData;
            // The pointer delta is in screen units and is applied to the world position without
            // scaling. Its z is 0 because it comes from a Vector2, so the rig's depth never
            // changes.
            Vector3 posVec = pointGet.position - dragStartPointer;
            // Subtracting the delta moves the rig against the pointer. For example, a start of
            // (10, 5) with a pointer moved by (2, -3) gives (8, 8).
            var saveVec = dragStartPosition - posVec;
            // Item1 is used as the lower corner and Item2 as the upper corner of the allowed area.
            var mRectInfo = GameFlow.CameraBounds.GetRectSize();
            var rangeMin = mRectInfo.Item1;
            var rangeMax = mRectInfo.Item2;
            // X and Y are each pushed up to the minimum and then down to the maximum, so a point
            // outside the area lands on its nearest edge.
            saveVec.x = Mathf.Max(saveVec.x, rangeMin.x);
            saveVec.x = Mathf.Min(saveVec.x, rangeMax.x);
            saveVec.y = Mathf.Max(saveVec.y, rangeMin.y);
            saveVec.y = Mathf.Min(saveVec.y, rangeMax.y);
            cachedTransform.position = saveVec;
        }

        private void SetDragOffsetCopy(Vector3 data)
        {
            shakeOffset = data;
        }

        /// <summary>
        /// Returns the transform that drag panning moves.
        /// </summary>
        public Transform GetCameraRig()
        {
            return cachedTransform;
        }
    }
}
