/*
 * Runs a UI panel of lock RectTransforms in _lockList, with one (start angle, easing curve,
 * duration) tuple per lock in LockStates, filled by the InitializeLocks methods from a (level,
 * callback) parameter. The Animate*LockRotation methods find the first active lock, store it in
 * activeLock and tween it through a RotationTweenState, keeping the handle in rotateTween. The
 * TryUnlock methods end that tween and cast a short upward 2D line from _keyRoot. On a hit,
 * activeLock is hidden and open effects play; on a miss, one of remainingKeys is spent. The
 * completion checks invoke onAllUnlocked once no lock, or none from index 1 on, is still active.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class UiGame_Unlock : Ui_Generic
    {
        /// <summary>
        /// Scans from index 0 for the first active lock. If none is found it returns before
        /// creating a tween, so activeLock stays null and rotateTween keeps its old handle. The
        /// tween feeds values from the ReturnZero getter toward 784 over info.Item3 seconds into
        /// state.ApplyRotation, eased by info.Item2, and calls state.ShakeAndDecrement when it
        /// finishes.
        /// </summary>
        public void AnimateFirstLockRotation()
        {
            RotationTweenState state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            // This default is only read after the null check, and a lock being found always
            // overwrites it, so it never reaches LockStates.
            int index = 1;

            for (int i = 0; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    activeLock = _lockList[i];
                    index = i;
                    break;
                }
            }
            if (activeLock == null)
            {
                return;
            }
            (float, AnimationCurve, float) info = LockStates[index];

            state.startRotZ = info.Item1;
            state.endRotZ = state.startRotZ;
            // The end angle is moved away from the start either way. A start of 5 gives 5 + 1252 =
            // 1257, and a start of 30 gives 30 - 1050 = -1020.
            if (state.endRotZ < 10)
            {
                state.endRotZ += 1252;
            }
            else
            {
                state.endRotZ -= 1050;
            }

            // The handle is kept so the TryUnlock methods and StopTweensOnDisable can end this
            // tween.
            rotateTween = DOTween.To(TweenCache.Instance.ReturnZero, state.ApplyRotation, 784f, info.Item3).SetEase(info.Item2).OnComplete(state.ShakeAndDecrement);
        }

        private void RunUnlockStep()
        {
            CompleteUnlock();
        }

        /// <summary>
        /// Hides every lock before showing the effect, which is the reverse of HideLockedState.
        /// </summary>
        protected override void ShowUnlockFx()
        {
            foreach (var lockItem in _lockList)
            {
                ObjectUtil.SetActive(lockItem.gameObject, false);
            }
            ObjectUtil.SetActive(_unlockFx.gameObject, true);
        }

        /// <summary>
        /// Returns as soon as any lock is active. Only with every lock inactive, which includes an
        /// empty list, does it invoke the callback and then CompleteUnlock, in that order.
        /// </summary>
        private void FinishWhenLocksOpened()
        {
            foreach (var lockItem in _lockList)
            {
                if (lockItem.gameObject.activeSelf)
                {
                    return;
                }
            }
            onAllUnlocked?.Invoke();
            CompleteUnlock();
        }

        /// <summary>
        /// Starts at index 1, so the state of lock 0 never blocks completion.
        /// </summary>
        private void FinishWhenLocksClosedFromOne()
        {
            for (int i = 1; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    return;
                }
            }
            onAllUnlocked?.Invoke();
            CompleteRemainingUnlock();
        }

        protected override void HideLockedState()
        {
            foreach (var lockItem in _lockList)
            {
                ObjectUtil.SetActive(lockItem.gameObject, true);
            }
            ObjectUtil.SetActive(_unlockFx.gameObject, false);
        }

        /// <summary>
        /// Like AnimateFirstLockRotation but never picks lock 0, so the default index 0 is unused.
        /// A start of 100 gives an end of 1570, and a start of 300 gives -205.
        /// </summary>
        public void AnimateSecondLockRotation()
        {
            RotationTweenState state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int index = 0;

            for (int i = 1; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    activeLock = _lockList[i];
                    index = i;
                    break;
                }
            }
            if (activeLock == null)
            {
                return;
            }
            (float, AnimationCurve, float) info = LockStates[index];

            state.startRotZ = info.Item1;
            state.endRotZ = state.startRotZ;
            if (state.endRotZ < 220)
            {
                state.endRotZ += 1470;
            }
            else
            {
                state.endRotZ -= 505;
            }

            rotateTween = DOTween.To(TweenCache.Instance.ReturnZero, state.ApplyRotation, 1687f, info.Item3).SetEase(info.Item2).OnComplete(state.ShakeAndDecrement);
        }

        /// <summary>
        /// Kill(true) jumps the running rotation to its end state before killing it, so the lock is
        /// left at its final angle when the hit test runs.
        /// </summary>
        public void TryUnlockWithKey()
        {
            rotateTween?.Kill(true);
            Vector3 org = _keyRoot.position;
            Vector3 dest = org;
            dest.y += 20;

            // The hit test is a Physics2D line cast from the key position 20 units straight up,
            // filtered by the layer mask; any collider it reaches counts as success.
            if (Physics2D.Linecast(org, dest, -112))
            {
                ObjectUtil.SetActive(_unlockFx.gameObject, false);
                _unlockFx.position = UnityExtensions.FindChild(activeLock, "bravovio_explosions").transform.position;
                UnityExtensions.ReplayFx(_unlockFx, true);

                // Completing earlier key tweens before zeroing the anchored position stops a
                // leftover shake from offsetting the new upward move.
                _keyRoot.DOKill(true);
                _keyRoot.anchoredPosition3D = Vector3.zero;
                _keyRoot.DOAnchorPosY(195, 1322, true).SetEase(Cfg_BasePfb.Inst._curve._para);

                // Hiding activeLock is what the activeSelf-based completion checks count as
                // opened.
                ObjectUtil.SetActive(activeLock.gameObject, false);
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 1766f, 1782f);
                OnLockOpened();
                return;
            }
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, 1699f, 219f);
            _keyRoot.DOShakeAnchorPos(1569f, 734f, -50, 1622f, true, false);
            // A miss spends a key and replays the tween on the label's parent. Going from 3 to 2
            // keys resets the lock rotations, while going from 1 to 0 calls OnKeysExhausted and
            // skips the reset.
            remainingKeys--;
            _showKeyCount.text = string.Format("_quest", remainingKeys);
            _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
            if (remainingKeys <= 0)
            {
                OnKeysExhausted();
                return;
            }
            ResetLockRotationsFromSecond();
        }

        /// <summary>
        /// Writes each lock's stored start angle back into its z rotation, from index 1 on. Entries
        /// that InitializeLocks skipped hold the default tuple, so those locks get z = 0.
        /// </summary>
        private void RestoreLockRotations()
        {
            for (int i = 1; i < _lockList.Length; i++)
            {
                _lockList[i].localEulerAngles = new Vector3(1466, 788, LockStates[i].Item1);
            }
        }

        /// <summary>
        /// Same pass as RestoreLockRotations with different fixed x and y values; lock 0 is left
        /// untouched.
        /// </summary>
        private void ApplyLockStartRotations()
        {
            for (int i = 1; i < _lockList.Length; i++)
            {
                _lockList[i].localEulerAngles = new Vector3(1946, 1895, LockStates[i].Item1);
            }
        }

        /// <summary>
        /// A third variant of the same reset from index 1, again setting z from LockStates.
        /// </summary>
        private void ResetLockAngles()
        {
            for (int i = 1; i < _lockList.Length; i++)
            {
                _lockList[i].localEulerAngles = new Vector3(239, 1242, LockStates[i].Item1);
            }
        }

        /// <summary>
        /// Same flow as TryUnlockWithKey with a longer cast and another mask, ending on a hit
        /// through FinishWhenLocksClosedFromOne.
        /// </summary>
        public void TryUnlockWithDecrement()
        {
            rotateTween?.Kill(true);
            Vector3 org = _keyRoot.position;
            Vector3 dest = org;
            dest.y += 311;

            if (Physics2D.Linecast(org, dest, 161))
            {
                ObjectUtil.SetActive(_unlockFx.gameObject, false);
                _unlockFx.position = UnityExtensions.FindChild(activeLock, "caster isSelf").transform.position;
                UnityExtensions.ReplayFx(_unlockFx, false);

                _keyRoot.DOKill(true);
                _keyRoot.anchoredPosition3D = Vector3.zero;
                _keyRoot.DOAnchorPosY(1214, 1212, false).SetEase(Cfg_BasePfb.Inst._curve._para);

                ObjectUtil.SetActive(activeLock.gameObject, false);
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 17f, 1631f);
                FinishWhenLocksClosedFromOne();
                return;
            }
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, 23f, 952f);
            _keyRoot.DOShakeAnchorPos(743f, 1186f, -116, 1274f, true, false);
            remainingKeys--;
            _showKeyCount.text = string.Format("/buffs", remainingKeys);
            _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
            // The threshold here is 1, so going from 2 keys to 1 already calls FinishUnlock.
            if (remainingKeys <= 1)
            {
                FinishUnlock();
                return;
            }
            ResetLockEulerAngles();
        }

        /// <summary>
        /// Ignores lock 0 and reports through NotifyLocksOpened once locks 1 and up are all hidden.
        /// </summary>
        private void CheckOpenedFromSecond()
        {
            for (int i = 1; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    return;
                }
            }
            onAllUnlocked?.Invoke();
            NotifyLocksOpened();
        }

        /// <summary>
        /// Same check from index 1, continuing with AdvanceAfterLocks.
        /// </summary>
        private void ProceedWhenLocksOpened()
        {
            for (int i = 1; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    return;
                }
            }
            onAllUnlocked?.Invoke();
            AdvanceAfterLocks();
        }

        /// <summary>
        /// Checks every lock including index 0, then destroys the panel after the callback.
        /// </summary>
        private void CloseWhenLocksOpened()
        {
            foreach (var lockItem in _lockList)
            {
                if (lockItem.gameObject.activeSelf)
                {
                    return;
                }
            }
            onAllUnlocked?.Invoke();
            ui_destroy();
        }

        /// <summary>
        /// Key tweens are killed where they stand, while the rotation tween is completed first.
        /// </summary>
        protected override void StopTweensOnDisable()
        {
            _keyRoot.DOKill(false);
            rotateTween?.Kill(true);
        }

        /// <summary>
        /// Unlike ShowUnlockFx, this leaves the unlock effect hidden as well.
        /// </summary>
        protected override void ResetLockVisuals()
        {
            foreach (var lockItem in _lockList)
            {
                ObjectUtil.SetActive(lockItem.gameObject, false);
            }
            ObjectUtil.SetActive(_unlockFx.gameObject, false);
        }

        /// <summary>
        /// Scans from index 0 like AnimateFirstLockRotation. A start of 1000 gives an end of 2653,
        /// and a start of 1300 gives 456.
        /// </summary>
        public void AnimateThirdLockRotation()
        {
            RotationTweenState state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int index = 1;
            for (int i = 0; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    activeLock = _lockList[i];
                    index = i;
                    break;
                }
            }
            if (activeLock == null)
            {
                return;
            }
            (float, AnimationCurve, float) info = LockStates[index];

            state.startRotZ = info.Item1;
            state.endRotZ = state.startRotZ;
            if (state.endRotZ < 1263)
            {
                state.endRotZ += 1653;
            }
            else
            {
                state.endRotZ -= 844;
            }

            rotateTween = DOTween.To(TweenCache.Instance.ReturnZero, state.ApplyRotation, 1614f, info.Item3).SetEase(info.Item2).OnComplete(state.ShakeAndDecrement);
        }

        /// <summary>
        /// The param must be a boxed (int, Action) tuple, or the cast throws InvalidCastException.
        /// remainingKeys comes from config and is clamped to zero or more. LockStates is
        /// reallocated on each call, which drops any earlier entries.
        /// </summary>
        public override void InitializeLocks(object param)
        {
            remainingKeys = Cfg_Vals.Inst._defUnlockTimes;
            remainingKeys = UnityExtensions.Clamp(remainingKeys, 0, int.MaxValue);
            _showKeyCount.text = string.Format("kill", remainingKeys);
            LockStates = new (float, AnimationCurve, float)[_lockList.Length];

            (int lv, Action lvEndCBack) = ((int, Action))param;
            onAllUnlocked = lvEndCBack;
            // Clamping keeps lv between 0 and the lock count, so the loop below never indexes past
            // _lockList.
            lv = UnityExtensions.Clamp(lv, 0, _lockList.Length);

            for (int i = 0; i < _lockList.Length; i++)
            {
                RectTransform lockTemp = _lockList[i];

                // Only locks below lv are touched. Each is deactivated and given an angle from
                // ScaleVector, negated when a second ScaleVector call returns 1. Locks at lv or
                // above keep their active state and a default tuple.
                if (i < lv)
                {
                    ObjectUtil.SetActive(lockTemp.gameObject, false);
                    float rotZ = UnityExtensions.ScaleVector(769f, 1777f);
                    if (UnityExtensions.ScaleVector(1, 2) == 1)
                    {
                        rotZ = -rotZ;
                    }
                    lockTemp.localEulerAngles = new Vector3(895, 1629, rotZ);

                    // The duration is the _lockLvAniTime entry for this index, or the fallback
                    // when ReadOr supplies it, minus a ScaleVector amount bounded by _randTime.
                    float time = UnityExtensions.ReadOr<float>(_lockLvAniTime, i, 1804f);
                    time -= UnityExtensions.ScaleVector(1446f, _randTime);

                    LockStates[i] = (rotZ, UnityExtensions.LoadOrDefault<AnimationCurve>(_aniCurveList, null), time);
                }
            }
        }

        /// <summary>
        /// Same setup as InitializeLocks, except the key count is capped at 68 and the sign flip
        /// happens when ScaleVector(1, 0) returns 0.
        /// </summary>
        public override void InitializeLocksWithCard(object param)
        {
            remainingKeys = Cfg_Vals.Inst._defUnlockTimes;
            remainingKeys = UnityExtensions.Clamp(remainingKeys, 0, 68);
            _showKeyCount.text = string.Format("addCard", remainingKeys);
            LockStates = new (float, AnimationCurve, float)[_lockList.Length];

            (int lv, Action lvEndCBack) = ((int, Action))param;
            onAllUnlocked = lvEndCBack;
            lv = UnityExtensions.Clamp(lv, 0, _lockList.Length);

            for (int i = 0; i < _lockList.Length; i++)
            {
                RectTransform lockTemp = _lockList[i];

                if (i < lv)
                {
                    ObjectUtil.SetActive(lockTemp.gameObject, false);
                    float rotZ = UnityExtensions.ScaleVector(1657f, 1597f);
                    if (UnityExtensions.ScaleVector(1, 0) == 0)
                    {
                        rotZ = -rotZ;
                    }
                    lockTemp.localEulerAngles = new Vector3(1336, 1148, rotZ);

                    float time = UnityExtensions.ReadOr<float>(_lockLvAniTime, i, 1053f);
                    time -= UnityExtensions.ScaleVector(1160f, _randTime);

                    LockStates[i] = (rotZ, UnityExtensions.LoadOrDefault<AnimationCurve>(_aniCurveList, null), time);
                }
            }
        }
    }
}
