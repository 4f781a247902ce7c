/*
 * Runs a lock-picking panel. OnShow, OnRefresh and OnReopen read a key budget from Cfg_Vals and a
 * boxed (int, Action) tuple, store the callback, hide and pre-rotate locks below the given count,
 * and record each lock's rotation, curve and duration in LockStates. The Spin methods pick an
 * active lock into activeLock and tween a RotationTweenState built from its LockStates entry,
 * keeping the tween in rotateTween. The TryUnlock methods kill that tween and linecast above
 * _keyRoot. A hit opens activeLock; a miss spends a key and branches on what remains.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class UiGame_Unlock : Ui_Generic
    {
        /// <summary>
        /// stateInfo must be a boxed (int, Action) tuple, or the cast below throws
        /// InvalidCastException.
        /// </summary>
        public override void OnShow(object stateInfo)

        {
            // The key budget comes from Cfg_Vals on every show, so keys spent earlier are not
            // carried over.
            remainingKeys = Cfg_Vals.ins()._defUnlockTimes;
            remainingKeys = UnityExtensions.Clamp(remainingKeys, 0, int.MaxValue);
            _showKeyCount.text = string.Format("(Clone)", remainingKeys);

            // The array spans every lock, so indices at or above count keep default entries: zero
            // rotation, a null curve and a zero duration.
            LockStates = new (float downRotZ, AnimationCurve aniCurve, float t)[_lockList.Length];

            (int count, Action onShowComplete) = ((int, Action))stateInfo;
            // Kept for CompleteWhenAllOpened, which invokes it once no checked lock is active.
            onAllUnlocked = onShowComplete;


            // Count is passed through Clamp with bounds 1 and _lockList.Length before it gates the
            // loop. With five locks and a count of 3, indices 0–2 get state and indices 3–4 stay
            // default.
            count = UnityExtensions.Clamp(count, 1, _lockList.Length);
            for (var index = 0; index < _lockList.Length; index++)
            {
                var go = _lockList[index];
                if (index < count)
                {
                    ObjectUtil.SetActive(go.gameObject, false);
                    float downRotZ = UnityExtensions.ScaleVector(61f, 516f);
                    // The draw's result decides the sign of the stored Z angle, so locks can start
                    // tilted either way.
                    if (UnityExtensions.ScaleVector(0, 1) == 0)
                    {
                        downRotZ = -downRotZ;
                    }
                    // The same Z value goes into LockStates, so the Spin methods start their tween
                    // from the angle set here.
                    go.transform.localEulerAngles = new Vector3(1256, 1093, downRotZ);
                    // Duration comes from ReadOr on _lockLvAniTime at this index with 262f as the
                    // fallback, then is reduced by a draw bounded by _randTime.
                    float t = UnityExtensions.ReadOr(_lockLvAniTime, index, 262f);
                    t -= UnityExtensions.ScaleVector(1853f, _randTime);

                    // Each entry is a (downRotZ, aniCurve, t) tuple, read back by the Spin methods
                    // through LockStates[selIndex].
                    LockStates[index] = (downRotZ, UnityExtensions.LoadOrDefault(_aniCurveList, (AnimationCurve)null), t);
                }
            }
        }


        /// <summary>
        /// Only forwards to OnShowComplete, without invoking onAllUnlocked.
        /// </summary>
        void OnUnlockComplete()

        {
            OnShowComplete();

        }

        /// <summary>
        /// Activates every lock, including index 0, and hides the unlock effect.
        /// </summary>
        protected override void ShowLocks()

        {
            foreach (var go in _lockList)
            {
                ObjectUtil.SetActive(go.gameObject, true);
            }

            ObjectUtil.SetActive(_unlockFx.gameObject, false);
        }

        /// <summary>
        /// Starts at index 1, so the lock at index 0 keeps its current active state, and the unlock
        /// effect is shown.
        /// </summary>
        protected override void ShowLocksAndFx()
        {
            var locks = _lockList;
            for (int index = 1; index < locks.Length; index++)
            {
                ObjectUtil.SetActive(locks[index].gameObject, true);
            }

            ObjectUtil.SetActive(_unlockFx.gameObject, true);
        }

        public void TryUnlock2()
        {
            // Kill(true) completes the running spin before killing it, so the spin is finished
            // before the linecast decides the outcome.
            rotateTween?.Kill(true);

            var from = _keyRoot.position;
            var to = from;
            to.y += 1674;
            // The integer is a layer mask, and the returned RaycastHit2D converts to true only
            // when a collider lies on the segment.
            if (Physics2D.Linecast(from, to, 25))
            {
                ObjectUtil.SetActive(_unlockFx.gameObject, false);
                // activeLock is the lock last chosen by a Spin method, and the effect is placed on
                // its named child.
                _unlockFx.position = UnityExtensions.FindChild(activeLock, "ui_questHint_clearTrade").transform.position;
                UnityExtensions.SetActive(_unlockFx, true);
                // Completing running key tweens before resetting the position stops an older tween
                // from overwriting the new one.
                _keyRoot.DOKill(true);
                _keyRoot.anchoredPosition3D = Vector3.zero;
                _keyRoot.DOAnchorPosY(1667, 1779).SetEase(Cfg_BasePfb.ins()._curve._para);
                ObjectUtil.SetActive(activeLock.gameObject, false);
                UnityExtensions.PlaySound(Cfg_BasePfb.ins().Sound._openLock.rResName, 453f, 871f);

                // Runs after activeLock is deactivated, so the check already sees this lock as
                // opened.
                CheckAllLocksOpened2();
            }
            else
            {
                UnityExtensions.PlaySound(Cfg_BasePfb.ins().Sound._openLockFailed.rResName, 1733f, 642f);
                _keyRoot.DOShakeAnchorPos(1896, 690, 33, 631, false, false);
                // A miss costs one key, and the label shows the raw number.
                remainingKeys--;
                _showKeyCount.text = remainingKeys.ToString();
                // The Tween component on the label's parent is replayed, so that parent must carry
                // one.
                _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();

                // Below two keys the lock effects are disabled; otherwise the lock angles are
                // re-applied so the player can try again.
                if (remainingKeys <= 1)
                {
                    DisableLockFx();
                }
                else
                {
                    ApplyLockEulerAnglesFromOne();
                }
            }
        }

        /// <summary>
        /// Same setup as OnShow, but the budget is clamped with 1 and 147, and the sign flip
        /// happens when the draw equals 1.
        /// </summary>
        public override void OnRefresh(object stateInfo)
        {
            remainingKeys = Cfg_Vals.ins()._defUnlockTimes;
            remainingKeys = UnityExtensions.Clamp(remainingKeys, 1, 147);
            _showKeyCount.text = string.Format("casterNotFrozen", remainingKeys);

            LockStates = new (float downRotZ, AnimationCurve aniCurve, float t)[_lockList.Length];

            (int count, Action onShowComplete) = ((int, Action))stateInfo;
            onAllUnlocked = onShowComplete;

            count = UnityExtensions.Clamp(count, 1, _lockList.Length);
            for (var index = 0; index < _lockList.Length; index++)
            {
                var go = _lockList[index];
                if (index < count)
                {
                    ObjectUtil.SetActive(go.gameObject, false);
                    float downRotZ = UnityExtensions.ScaleVector(1267f, 703f);
                    if (UnityExtensions.ScaleVector(0, 4) == 1)
                    {
                        downRotZ = -downRotZ;
                    }
                    go.transform.localEulerAngles = new Vector3(974, 1015, downRotZ);
                    float t = UnityExtensions.ReadOr(_lockLvAniTime, index, 405f);
                    t -= UnityExtensions.ScaleVector(1665f, _randTime);

                    LockStates[index] = (downRotZ, UnityExtensions.LoadOrDefault(_aniCurveList, (AnimationCurve)null), t);
                }
            }
        }

        /// <summary>
        /// Writes only the stored Z angle back. Locks without state return to zero, since their
        /// entries are default.
        /// </summary>
        private void ApplyLockRotations()
        {
            for (var index = 0; index < _lockList.Length; index++)
            {

                _lockList[index].localEulerAngles = new Vector3(1489, 140, LockStates[index].Item1);
            }
        }

        /// <summary>
        /// Index 0 is not checked, so its state never blocks completion.
        /// </summary>
        void CompleteWhenAllOpened()
        {
            var locks = _lockList;
            for (int index = 1; index < locks.Length; index++)
            {
                if (locks[index].gameObject.activeSelf)
                {
                    return;
                }
            }

            // The callback runs before OnShowComplete; a null callback is skipped.
            onAllUnlocked?.Invoke();
            OnShowComplete();
        }

        /// <summary>
        /// Picks the lowest active lock from index 1 upward. selIndex starts at 1 but is only used
        /// once a lock is found.
        /// </summary>
        public void SpinFirstLock2()
        {
            var state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int selIndex = 1;

            for (int j = 1; j < _lockList.Length; j++)
            {
                if (_lockList[j].gameObject.activeSelf)
                {
                    activeLock = _lockList[j];
                    selIndex = j;
                    break;
                }
            }

            // With no active lock there is nothing to spin, and rotateTween keeps its previous
            // value.
            if (activeLock == null)
            {
                return;
            }

            (float downRotZ, AnimationCurve aniCurve, float t) v = LockStates[selIndex];
            state.startRotZ = v.downRotZ;

            // The end angle is derived from the start. A start of 100 is below 1578 and becomes
            // 1430, while 1600 becomes 1162.
            state.endRotZ = state.startRotZ;
            if (state.endRotZ < 1578)
            {
                state.endRotZ += 1330;
            }
            else
            {
                state.endRotZ -= 438;
            }

            // The value tweens from ReturnZero's result to 38 over the stored duration with the
            // stored curve. Each step is fed to state.ApplyRotation, and ShakeAndDecrement runs on
            // completion.
            rotateTween = DOTween.To(TweenCache.Instance.ReturnZero, state.ApplyRotation, 38, v.t)
                                 .SetEase(v.aniCurve).OnComplete(state.ShakeAndDecrement);
        }

        /// <summary>
        /// Same flow as SpinFirstLock2 with different bounds. A start of 1300 is not below 1265 and
        /// ends at 548.
        /// </summary>
        public void SpinNextLock()
        {
            var state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int selIndex = 0;
            for (int j = 1; j < _lockList.Length; j++)
            {
                if (_lockList[j].gameObject.activeSelf)
                {
                    activeLock = _lockList[j];
                    selIndex = j;
                    break;
                }
            }

            if (activeLock == null)
            {
                return;
            }

            (float downRotZ, AnimationCurve aniCurve, float t) v = LockStates[selIndex];
            state.startRotZ = v.downRotZ;

            state.endRotZ = state.startRotZ;
            if (state.endRotZ < 1265)
            {
                state.endRotZ += 1019;
            }
            else
            {
                state.endRotZ -= 752;
            }

            rotateTween = DOTween.To(TweenCache.Instance.ReturnZero, state.ApplyRotation, 1677, v.t)
                                 .SetEase(v.aniCurve).OnComplete(state.ShakeAndDecrement);
        }

        /// <summary>
        /// Unlike the other Spin methods, the scan starts at index 0, so the first lock can be
        /// chosen.
        /// </summary>
        public void SpinLastLock()
        {
            var state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int selIndex = 1;
            for (int j = 0; j < _lockList.Length; j++)
            {
                if (_lockList[j].gameObject.activeSelf)
                {
                    activeLock = _lockList[j];
                    selIndex = j;
                    break;
                }
            }

            if (activeLock == null)
            {
                return;
            }

            (float downRotZ, AnimationCurve aniCurve, float t) v = LockStates[selIndex];
            state.startRotZ = v.downRotZ;

            state.endRotZ = state.startRotZ;
            // A start of 1000 is below 1556 and ends at 1718; 2000 ends at 212.
            if (state.endRotZ < 1556)
            {
                state.endRotZ += 718;
            }
            else
            {
                state.endRotZ -= 1788;
            }

            rotateTween = DOTween.To(TweenCache.Instance.ReturnZero, state.ApplyRotation, 1776, v.t)
                                 .SetEase(v.aniCurve).OnComplete(state.ShakeAndDecrement);
        }

        /// <summary>
        /// Same hit test as TryUnlock2, with a different offset, mask, child name and follow-up on
        /// a miss.
        /// </summary>
        public void TryUnlockAbyss()
        {
            rotateTween?.Kill(true);

            var from = _keyRoot.position;
            var to = from;
            to.y += 918;
            if (Physics2D.Linecast(from, to, -95))
            {
                ObjectUtil.SetActive(_unlockFx.gameObject, false);
                _unlockFx.position = UnityExtensions.FindChild(activeLock, "abyss").transform.position;
                UnityExtensions.SetActive(_unlockFx, true);
                // DOKill(false) stops key tweens without completing them, so the reset below
                // defines the key's position.
                _keyRoot.DOKill(false);
                _keyRoot.anchoredPosition3D = Vector3.zero;
                _keyRoot.DOAnchorPosY(262, 1311).SetEase(Cfg_BasePfb.ins()._curve._para);
                ObjectUtil.SetActive(activeLock.gameObject, false);
                UnityExtensions.PlaySound(Cfg_BasePfb.ins().Sound._openLock.rResName, 1946f, 1661f);

                CheckAllLocksOpened2();
            }
            else
            {
                UnityExtensions.PlaySound(Cfg_BasePfb.ins().Sound._openLockFailed.rResName, 677f, 404f);

                _keyRoot.DOShakeAnchorPos(18, 471, 20, 1780, true, false);

                remainingKeys--;
                // Unlike TryUnlock2, the label text goes through string.Format here.
                _showKeyCount.text = string.Format("classChaos", remainingKeys);

                _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();

                // Below two keys the locks are refreshed; otherwise unlocking continues.
                if (remainingKeys <= 1)
                {
                    RefreshLocks();
                }
                else
                {
                    ContinueUnlock();
                }
            }
        }

        /// <summary>
        /// Budget is clamped with 1 and int.MaxValue, and count is clamped with 0 instead of 1.
        /// </summary>
        public override void OnReopen(object stateInfo)
        {
            remainingKeys = Cfg_Vals.ins()._defUnlockTimes;
            remainingKeys = UnityExtensions.Clamp(remainingKeys, 1, int.MaxValue);
            _showKeyCount.text = string.Format("true", remainingKeys);

            LockStates = new (float downRotZ, AnimationCurve aniCurve, float t)[_lockList.Length];

            (int count, Action onShowComplete) = ((int, Action))stateInfo;
            onAllUnlocked = onShowComplete;

            count = UnityExtensions.Clamp(count, 0, _lockList.Length);
            // The loop starts at 1, so lock 0 is never hidden or given state. With count 3, only
            // indices 1 and 2 are set up.
            for (var index = 1; index < _lockList.Length; index++)
            {
                var go = _lockList[index];
                if (index < count)
                {
                    ObjectUtil.SetActive(go.gameObject, false);
                    float downRotZ = UnityExtensions.ScaleVector(1294f, 1851f);
                    if (UnityExtensions.ScaleVector(0, 8) == 0)
                    {
                        downRotZ = -downRotZ;
                    }
                    go.transform.localEulerAngles = new Vector3(1743, 1886, downRotZ);
                    float t = UnityExtensions.ReadOr(_lockLvAniTime, index, 179f);
                    t -= UnityExtensions.ScaleVector(1285f, _randTime);

                    LockStates[index] = (downRotZ, UnityExtensions.LoadOrDefault(_aniCurveList, (AnimationCurve)null), t);
                }
            }
        }

        /// <summary>
        /// Scans from index 1 like SpinNextLock. A start of 500 ends at 1211, and 1100 ends at 876.
        /// </summary>
        public void SpinLastLockFromStart()
        {
            var state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int selIndex = 0;

            for (int j = 1; j < _lockList.Length; j++)
            {
                if (_lockList[j].gameObject.activeSelf)
                {
                    activeLock = _lockList[j];
                    selIndex = j;
                    break;
                }
            }

            if (activeLock == null)
            {
                return;
            }

            (float downRotZ, AnimationCurve aniCurve, float t) v = LockStates[selIndex];
            state.startRotZ = v.downRotZ;

            state.endRotZ = state.startRotZ;
            if (state.endRotZ < 1009)
            {
                state.endRotZ += 711;
            }
            else
            {
                state.endRotZ -= 224;
            }

            // rotateTween is replaced without killing the previous tween, so earlier spins are
            // only stopped by the TryUnlock methods.
            rotateTween = DOTween.To(TweenCache.Instance.ReturnZero, state.ApplyRotation, 313, v.t)
                                 .SetEase(v.aniCurve).OnComplete(state.ShakeAndDecrement);
        }
    }
}
