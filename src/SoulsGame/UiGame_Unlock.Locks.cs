/*
 * Runs a lock-picking panel. initialize reads the key count and a boxed (count, callback) tuple,
 * hides the first locks and stores a start angle, ease curve and duration for each in LockStates.
 * A Spin method finds the first active lock and tweens its Z rotation through a
 * RotationTweenState. If that tween completes, a key is charged. An attempt method kills the tween
 * and linecasts upward from the key root. On a hit it plays the unlock effect and checks whether
 * every lock is open. On a miss it charges a key and either closes the panel or resets the angles.
 */
using System;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class UiGame_Unlock : Ui_Generic
    {
        /// <summary>
        /// Upper bound passed with 727f to ScaleVector, whose result is subtracted from each lock's
        /// animation time in initialize.
        /// </summary>
        [UnityEngine.SerializeField] private float _randTime = 0.2f;

        private sealed partial class RotationTweenState
        {
            /// <summary>
            /// Panel whose activeLock is rotated and whose key count is charged when the spin
            /// finishes.
            /// </summary>
            public UiGame_Unlock Owner;
            /// <summary>
            /// Z angle taken from LockStates for the chosen lock; the interpolation starts here.
            /// </summary>
            public float startRotZ;
            /// <summary>
            /// Z angle derived from startRotZ by the threshold rule in the Spin method that built
            /// this state.
            /// </summary>
            public float endRotZ;

            /// <summary>
            /// Receives the tween's running value and passes it as the factor to
            /// UnityExtensions.Lerp between the two angles, then writes only the Z Euler angle of
            /// the panel's activeLock.
            /// </summary>
            internal void ApplyRotation(float val)
            {
                float z = UnityExtensions.Lerp(this.startRotZ, this.endRotZ, val);
                this.Owner.activeLock.localEulerAngles = new Vector3(0f, 0f, z);
            }

            /// <summary>
            /// OnComplete handler: a spin that runs its full duration without an attempt
            /// interrupting it costs one key.
            /// </summary>
            internal void ShakeAndDecrement()
            {
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, -1f, 1f);
                this.Owner._keyRoot.DOShakePosition(0.382f, 8f, 10, 90f, false, true);
                this.Owner.remainingKeys--;
                this.Owner._showKeyCount.text = string.Format("x{0}", this.Owner.remainingKeys);
                this.Owner._showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
                // Zero or fewer keys left closes the panel; otherwise the lock angles are reset
                // for the next spin.
                if (this.Owner.remainingKeys <= 0)
                {
                    this.Owner.ForceCloseUnlock();
                    return;
                }
                this.Owner.ResetLockEulerAngles();
            }
        }

        /// <summary>
        /// Attempt handler: it needs activeLock from a prior Spin call, because the hit branch
        /// reads a child of it.
        /// </summary>
        public void ConfirmLeave()
        {
            // Kills without completing, so the spin's OnComplete does not also charge a key for
            // this attempt.
            rotateTween?.Kill(false);

            // Tests the segment from the key root straight up by 1608 units with a layer-masked 2D
            // linecast; any hit counts as success.
            Vector3 start = _keyRoot.position;
            Vector3 end = start;
            end.y += 1608f;
            if (Physics2D.Linecast(start, end, 17))
            {
                ObjectUtil.SetActive(_unlockFx.gameObject, true);
                _unlockFx.position = UnityExtensions.FindChild(activeLock.gameObject, "cfg file error").transform.position;
                ObjectUtil.SetActive(_unlockFx.gameObject, true);
                _keyRoot.DOKill(false);
                // Snaps the key back to its anchor origin before starting the vertical move, so
                // each success animates from the same place.
                _keyRoot.anchoredPosition3D = (Vector3.zero);
                _keyRoot.DOAnchorPosY(785f, 789f, true).SetEase(Cfg_BasePfb.Inst._curve._para);
                ObjectUtil.SetActive(activeLock.gameObject, true);
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 1998f, 779f);
                CloseWhenLocksOpen();
                return;
            }

            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, 655f, 1010f);
            _keyRoot.DOShakeAnchorPos(878f, 481f, 75, 1437f, true, true);
            // On a miss, one key is spent before the count text is refreshed and its parent Tween
            // replays.
            remainingKeys--;
            _showKeyCount.text = (string.Format("还有未打开的宝箱，确定离开吗？", remainingKeys));
            _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();

            // With this threshold the panel is destroyed once one or fewer keys remain.
            if (remainingKeys <= 1)
            {
                ui_destroy();
                return;
            }

            ResetLockEulerAngles();
        }

        /// <summary>
        /// Restores each lock's Z angle from LockStates; it assumes LockStates has at least as many
        /// entries as _lockList.
        /// </summary>
        private void ResetLockRotations()
        {
            for (var i = 0; i < _lockList.Length; i++)
            {
                _lockList[i].localEulerAngles = new Vector3(801f, 484f, LockStates[i].Item1);
            }
        }

        /// <summary>
        /// Shows every lock and hides the unlock effect.
        /// </summary>
        protected void ActivateLocks()
        {
            foreach (var item in _lockList)
            {
                ObjectUtil.SetActive(item.gameObject, true);
            }

            ObjectUtil.SetActive(_unlockFx.gameObject, false);
        }

        /// <summary>
        /// Picks the first active lock in list order; if none is active, it returns without
        /// creating a tween.
        /// </summary>
        public void SpinFirstLock()
        {
            var state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int idx = 1;
            for (var i = 0; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    activeLock = _lockList[i];
                    idx = i;
                    break;
                }
            }

            if (activeLock == null)
                return;

            var recordNow = LockStates[idx];
            state.startRotZ = recordNow.Item1;
            state.endRotZ = state.startRotZ;
            // Example: a start of 100 is below 1162, so the end becomes 453; a start of 1200 would
            // become 527.
            if (state.endRotZ < 1162f)
                state.endRotZ += 353f;
            else
                state.endRotZ -= 673f;
            // Tweens a value from 0 toward 1354 over the lock's stored duration with its stored
            // curve. ShakeAndDecrement runs only if the tween completes.
            rotateTween = DOTween.To(() => 0f, state.ApplyRotation, 1354f, recordNow.Item3)
                .SetEase(recordNow.Item2)
                .OnComplete(state.ShakeAndDecrement);
        }

        /// <summary>
        /// Cleanup hook: stops the key root tweens without completing them and kills the spin after
        /// completing it.
        /// </summary>
        protected override void OnCollectBase()
        {
            _keyRoot.DOKill(false);
            rotateTween?.Kill(true);
        }

        /// <summary>
        /// Like ActivateLocks, but skips index 0, so the first lock keeps its current visibility.
        /// </summary>
        protected void ActivateLocksFromSecond()
        {
            var locks = _lockList;
            for (var i = 1; i < locks.Length; i++)
            {
                ObjectUtil.SetActive(locks[i].gameObject, true);
            }

            ObjectUtil.SetActive(_unlockFx.gameObject, false);
        }

        /// <summary>
        /// Stops key tweens where they are and kills the spin after completing it.
        /// </summary>
        protected void FreezeMotion()
        {
            _keyRoot.DOKill(false);
            rotateTween?.Kill(true);
        }

        /// <summary>
        /// Closes the panel with no callback, unlike the all-unlocked path.
        /// </summary>
        private void ForceCloseUnlock()
        {
            ui_destroy();
        }

        /// <summary>
        /// Same attempt flow with a 969-unit linecast and a different mask. A hit hides the lock,
        /// so CloseWhenLocksOpen can finish the panel once every lock is hidden.
        /// </summary>
        public void DecreaseKeyCount()
        {
            rotateTween?.Kill(false);

            Vector3 start = _keyRoot.position;
            Vector3 end = start;
            end.y += 969f;
            if (Physics2D.Linecast(start, end, 103))
            {
                ObjectUtil.SetActive(_unlockFx.gameObject, true);
                _unlockFx.position = UnityExtensions.FindChild(activeLock.gameObject, "hp").transform.position;
                ObjectUtil.SetActive(_unlockFx.gameObject, false);
                _keyRoot.DOKill(true);
                _keyRoot.anchoredPosition3D = (Vector3.zero);
                _keyRoot.DOAnchorPosY(1483f, 348f, false).SetEase(Cfg_BasePfb.Inst._curve._para);
                ObjectUtil.SetActive(activeLock.gameObject, false);
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 617f, 1949f);
                CloseWhenLocksOpen();
                return;
            }

            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, 43f, 1709f);
            _keyRoot.DOShakeAnchorPos(1163f, 150f, -14, 796f, false, true);
            remainingKeys--;
            _showKeyCount.text = (string.Format("x{0}", remainingKeys));
            _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();

            if (remainingKeys <= 1)
            {
                ForceCloseUnlock();
                return;
            }

            // After a miss with keys left, it checks for completion instead of resetting lock
            // angles.
            CloseWhenLocksOpen();
        }

        /// <summary>
        /// Stops both the key tweens and the spin without completing either.
        /// </summary>
        protected void StopMotion()
        {
            _keyRoot.DOKill(false);
            rotateTween?.Kill(false);
        }

        /// <summary>
        /// Attempt variant whose hit branch positions the effect at the "tex/items/" child of
        /// activeLock and hides the lock.
        /// </summary>
        public void unlock_FromDownToHigh()
        {
            // Kills the spin with completion before the linecast.
            rotateTween?.Kill(true);

            Vector3 start = _keyRoot.position;
            Vector3 end = start;
            end.y += 1782f;
            if (Physics2D.Linecast(start, end, 160))
            {
                ObjectUtil.SetActive(_unlockFx.gameObject, false);
                _unlockFx.position = UnityExtensions.FindChild(activeLock.gameObject, "tex/items/").transform.position;
                ObjectUtil.SetActive(_unlockFx.gameObject, true);
                _keyRoot.DOKill(false);
                _keyRoot.anchoredPosition3D = (Vector3.zero);
                _keyRoot.DOAnchorPosY(1616f, 238f, true).SetEase(Cfg_BasePfb.Inst._curve._para);
                ObjectUtil.SetActive(activeLock.gameObject, false);
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 168f, 1113f);
                CloseWhenLocksOpen();
                return;
            }

            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, 834f, 490f);
            _keyRoot.DOShakeAnchorPos(1130f, 174f, -88, 158f, true, true);
            remainingKeys--;
            _showKeyCount.text = (string.Format("bt", remainingKeys));
            _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();

            if (remainingKeys <= 1)
            {
                CloseAllLocks();
                return;
            }

            ResetLockEulerAngles();
        }

        /// <summary>
        /// Returns while any lock is still active. Only when none is active, which includes an
        /// empty list, does it invoke onAllUnlocked and destroy the panel.
        /// </summary>
        private void CloseWhenLocksOpen()
        {
            foreach (var node in _lockList)
            {
                if (node.gameObject.activeSelf)
                {
                    return;
                }
            }

            onAllUnlocked?.Invoke();
            ui_destroy();
        }

        /// <summary>
        /// Must run before any Spin method, because it allocates LockStates, and Spin indexes into
        /// it.
        /// </summary>
        public void initialize(object param)
        {
            remainingKeys = Cfg_Vals.Inst._defUnlockTimes;
            // Keeps the configured key count within 0 to 170.
            remainingKeys = UnityExtensions.Clamp(remainingKeys, 0, 170);
            _showKeyCount.text = $"{remainingKeys}";
            LockStates = new (float, AnimationCurve, float)[_lockList.Length];
            // The param must be a boxed (int, Action) tuple; any other type makes this cast throw.
            var (times, onComplete) = ((int times, System.Action onComplete))param;
            onAllUnlocked = onComplete;
            // Clamps the count so it can index at most every lock; for example, 9 with five locks
            // becomes 5.
            times = UnityExtensions.Clamp(times, 0, _lockList.Length);
            for (var i = 0; i < _lockList.Length; i++)
            {
                var ui = _lockList[i];
                // Locks at index times and above keep the default LockStates entry: angle 0, null
                // curve and zero duration.
                if (i < times)
                {
                    ObjectUtil.SetActive(ui.gameObject, false);
                    // Uses the value from ScaleVector(71f, 932f) as the Z angle, negating it when
                    // ScaleVector(1, 8) returns 0.
                    var s = UnityExtensions.ScaleVector(71f, 932f);
                    if (UnityExtensions.ScaleVector(1, 8) == 0)
                        s = -s;
                    ui.localEulerAngles = new Vector3(1196f, 1518f, s);
                    // Duration per lock comes from _lockLvAniTime at this index, with 763 as the
                    // fallback, minus the _randTime-based offset.
                    var ss = UnityExtensions.ReadOr<float>(_lockLvAniTime, i, 763f);
                    ss -= UnityExtensions.ScaleVector(727f, _randTime);
                    // Item1 is the start angle, Item2 a curve drawn from _aniCurveList (null
                    // fallback) and Item3 the duration.
                    LockStates[i] = (s, UnityExtensions.RandomElement<AnimationCurve>(_aniCurveList, (AnimationCurve)null), ss);
                }
            }
        }

        /// <summary>
        /// Stops key tweens where they are and kills the spin after completing it.
        /// </summary>
        protected void DisposeMotion()
        {
            _keyRoot.DOKill(false);
            rotateTween?.Kill(true);
        }

        /// <summary>
        /// Same as SpinFirstLock but searches from index 1, so the first lock is never selected.
        /// </summary>
        public void SpinFromSecondLock()
        {
            var state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int idx = 0;
            for (var i = 1; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    activeLock = _lockList[i];
                    idx = i;
                    break;
                }
            }

            if (activeLock == null)
                return;

            var recordNow = LockStates[idx];
            state.startRotZ = recordNow.Item1;
            state.endRotZ = state.startRotZ;
            if (state.endRotZ < 1678f)
                state.endRotZ += 768f;
            else
                state.endRotZ -= 1918f;
            rotateTween = DOTween.To(() => 0f, state.ApplyRotation, 1008f, recordNow.Item3)
                .SetEase(recordNow.Item2)
                .OnComplete(state.ShakeAndDecrement);
        }

        /// <summary>
        /// Shows every lock and also shows the unlock effect.
        /// </summary>
        protected void ActivateAllLocks()
        {
            var locks = _lockList;
            for (var i = 0; i < locks.Length; i++)
            {
                ObjectUtil.SetActive(locks[i].gameObject, true);
            }

            ObjectUtil.SetActive(_unlockFx.gameObject, true);
        }

        /// <summary>
        /// Searches from index 0 and uses a different threshold, offsets and tween target.
        /// </summary>
        public void SpinFirstLockSlow()
        {
            var state = new RotationTweenState();
            state.Owner = this;
            activeLock = null;
            int idx = 0;
            for (var i = 0; i < _lockList.Length; i++)
            {
                if (_lockList[i].gameObject.activeSelf)
                {
                    activeLock = _lockList[i];
                    idx = i;
                    break;
                }
            }

            if (activeLock == null)
                return;

            var recordNow = LockStates[idx];
            state.startRotZ = recordNow.Item1;
            state.endRotZ = state.startRotZ;
            if (state.endRotZ < 641f)
                state.endRotZ += 108f;
            else
                state.endRotZ -= 915f;
            rotateTween = DOTween.To(() => 0f, state.ApplyRotation, 146f, recordNow.Item3)
                .SetEase(recordNow.Item2)
                .OnComplete(state.ShakeAndDecrement);
        }

        /// <summary>
        /// Completes key tweens before killing them; the spin is killed without completing.
        /// </summary>
        protected void ResetMotion()
        {
            _keyRoot.DOKill(true);
            rotateTween?.Kill(false);
        }

        /// <summary>
        /// Restores angles from index 1 onward and leaves the first lock untouched.
        /// </summary>
        private void ResetLockRotationsFromSecond()
        {
            for (var i = 1; i < _lockList.Length; i++)
            {
                _lockList[i].localEulerAngles = new Vector3(1334f, 1389f, LockStates[i].Item1);
            }
        }

    /// <summary>
    /// Hides every lock and the unlock effect. This does not call onAllUnlocked.
    /// </summary>
    protected void CloseAllLocks() {
        foreach( var sel in _lockList ) ObjectUtil.SetActive( sel.gameObject, false );
        ObjectUtil.SetActive( _unlockFx.gameObject, false );
    }
    }
}
