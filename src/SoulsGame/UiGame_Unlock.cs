/*
 * Runs a lock-picking screen. init reads the key count from config and a tuple argument giving how
 * many locks to show and a finish callback, then gives each shown lock a random start angle, ease
 * curve and spin time. ui_screenPush spins the first still-active lock using that stored state and
 * hands completion to RotationTweenState. FinishWhenAllOpen fires the callback and closes the
 * screen once no lock is active. LockStates must be filled by init before the spin or reset
 * methods run.
 */
using System;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace SoulsGame {
    public partial class UiGame_Unlock : Ui_Generic {
        [SerializeField] RectTransform _keyRoot;
        [SerializeField] Text _showKeyCount;
        [SerializeField] RectTransform[] _lockList;
        [SerializeField] AnimationCurve[] _aniCurveList;
        [SerializeField] float[] _lockLvAniTime;
        [SerializeField] Transform _unlockFx;
        (float startRotZ, AnimationCurve curve, float time)[] LockStates;
        int remainingKeys;
        Action onAllUnlocked;
        RectTransform activeLock;
        DG.Tweening.Tweener rotateTween;

        public void ui_screenPush() {
            activeLock = null;
            int targetIndex = 0;
            for (int i = 0; i < _lockList.Length; i++) {
                if (_lockList[i].gameObject.activeSelf) {
                    activeLock = _lockList[i];
                    targetIndex = i;
                    break;
                }
            }

            if (activeLock == null) {
                return;
            }

            var lockState = LockStates[targetIndex];
            float startRotZ = lockState.startRotZ;
            // The end angle is 210 degrees past the start toward the other side: a start of -100
            // ends at 110, a start of 60 ends at -150.
            float endRotZ = startRotZ;
            if (endRotZ < 0) {
                endRotZ += 210;
            }
            else {
                endRotZ -= 210;
            }

            // Tweens a progress value from 0 to 1 and lerps unclamped, so a curve that overshoots
            // 1 also overshoots the angle.
            rotateTween = DOTween.To(() => 0f, progress => {
                    activeLock.localEulerAngles = new Vector3(0, 0, Mathf.LerpUnclamped(startRotZ, endRotZ, progress));
                }, 1f, lockState.time).SetEase(lockState.curve)
                // Held to the spin's end: the key misses, as its repeats have it (a key spent).
                .OnComplete(new RotationTweenState { Owner = this }.ShakeAndDecrement);
        }

        public override void init(object args) {
            remainingKeys = Cfg_Vals.Inst._defUnlockTimes;
            // The counter label always shows at least x1.
            remainingKeys = Mathf.Clamp(remainingKeys, 1, 999);
            _showKeyCount.text = $"x{remainingKeys}";
            LockStates = new (float startRotZ, AnimationCurve curve, float time)[_lockList.Length];
            // args must be boxed as an (int, Action) tuple; any other type throws here.
            var para = ((int unlockKeyTimes, Action OnFinished))args;
            int lockCount = para.unlockKeyTimes;
            onAllUnlocked = para.OnFinished;
            // At least one lock is shown even for zero or negative input, and never more than
            // exist.
            lockCount = Mathf.Clamp(lockCount, 1, _lockList.Length);
            for (int i = 0; i < _lockList.Length; i++) {
                RectTransform lockRect = _lockList[i];
                if (i < lockCount) {
                    ObjectUtil.SetActive(lockRect.gameObject, true);
                    // Magnitude 30 to 180 degrees, negated on a coin flip, so the lock tilts
                    // either way.
                    float startRotZ = UnityEngine.Random.Range(30f, 180f);

                    if (UnityEngine.Random.Range(0, 2) == 1) {
                        startRotZ = -startRotZ;
                    }

                    lockRect.localEulerAngles = new Vector3(0, 0, startRotZ);
                    float time = _lockLvAniTime.ReadOr(i, 1);
                    // Each lock's spin is shortened by a random amount up to _randTime.
                    time -= UnityEngine.Random.Range(0, _randTime);
                    LockStates[i] = (startRotZ, _aniCurveList.RandomElement(null), time);
                }
                else {
                    ObjectUtil.SetActive(lockRect.gameObject, false);
                }
            }
        }

        /// <summary>
        /// The callback runs before ui_destroy.
        /// </summary>
        void FinishWhenAllOpen() {
            foreach (RectTransform lockRect in _lockList) {
                if (lockRect.gameObject.activeSelf) {
                    return;
                }
            }

            onAllUnlocked?.Invoke();

            ui_destroy();

            return;
        }

        protected void _ui_showFunc() {
            // Activates every lock, regardless of the count chosen in init.
            foreach (RectTransform trans in _lockList) {
                ObjectUtil.SetActive(trans.gameObject, true);
            }

            ObjectUtil.SetActive(_unlockFx.gameObject, true);
        }

        /// <summary>
        /// Hidden slots go back to 0 degrees.
        /// </summary>
        void ResetLockEulerAngles() {
            for (int i = 0; i < _lockList.Length; i++) {
                _lockList[i].localEulerAngles = new Vector3(0, 0, LockStates[i].startRotZ);
            }
        }

        protected void StopRotationTweens() {
            _keyRoot.DOKill(false);
            // Kill(true) completes the spin first, snapping the lock to its end angle; the key
            // tweens stop where they are.
            rotateTween?.Kill(true);
        }
    }
}
