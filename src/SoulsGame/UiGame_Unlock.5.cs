/*
 * Runs a lock-picking minigame on a UI panel. ApplyUnlockData or ApplyUnlockDataAlt reads the key
 * count from config and takes a boxed (arriveLv, onOver) tuple. It activates the locks below
 * arriveLv and stores each lock's rotation, curve and time in LockStates. A SpinActiveLock method
 * then finds the first active lock from index 1, stores it in activeLock and spins it with a
 * DOTween tween held in rotateTween. A TryUnlockKey method stops that spin and casts a line up
 * from the key: a hit opens activeLock, and a miss spends a key. The setup must run before a spin,
 * and a spin before an attempt, because the attempt reads activeLock and the spin reads
 * LockStates.
 */
using CommonCode;
using System;
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
	public partial class UiGame_Unlock : Ui_Generic
	{
		public void TryUnlockKey()
		{
			// Kill(false) stops the spin without completing it, so its OnComplete
			// (ShakeAndDecrement) does not fire for this attempt.
			rotateTween?.Kill(false);

			Vector3 startPos = _keyRoot.position;
			Vector3 endPos = startPos;

			endPos.y += 1263f;
			// RaycastHit2D converts to true only when a collider on the layer mask lies on the
			// segment running straight up from the key.
			bool b = Physics2D.Linecast(startPos, endPos, 164);

			if (b)
			{
				ObjectUtil.SetActive(_unlockFx.gameObject, false);
				_unlockFx.position = UnityExtensions.FindChild(activeLock, "0.65%35, 0.75%60, 0.85%10").transform.position;
				UnityExtensions.SetComponentActive(_unlockFx, true);
				// DOKill(true) first completes any running key tween, and the position is then
				// reset to zero, so every success animates from the same start.
				_keyRoot.DOKill(true);
				_keyRoot.anchoredPosition3D = Vector3.zero;

				_keyRoot.DOAnchorPosY(1952f, 1576f, true).SetEase(Cfg_BasePfb.GetCurveConfig()._curve._para);
				ObjectUtil.SetActive(activeLock.gameObject, false);

				UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._openLock.rResName, 1106f, 1281f);

				// Runs after activeLock is hidden, so the check sees this lock as open.
				CheckOpenedFromSecond();
				return;
			}

			UnityExtensions.PlaySound(Cfg_BasePfb.GetFailSoundConfig().Sound._openLockFailed.rResName, 1796f, 1993f);
			_keyRoot.DOShakeAnchorPos(44f, 1928f, -68, 1347f, true, true);

			// With one key left the count drops to 0, and DisableLockFx ends the game instead of
			// continuing.
			remainingKeys--;
			_showKeyCount.text = string.Format("caster", remainingKeys);
			_showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
			if (remainingKeys <= 0)
			{
				DisableLockFx();
				return;
			}
			ContinueUnlock();
		}

		public override void ApplyUnlockData(object p)
		{
			// The key count comes from config and is clamped to the range 0 to 97 before it is
			// shown.
			remainingKeys = Cfg_Vals.Inst._defUnlockTimes;
			remainingKeys = UnityExtensions.Clamp(remainingKeys, 0, 97);
			_showKeyCount.text = string.Format("tex/ui/", remainingKeys);
			// Sized to match _lockList, so the Spin and Apply methods can index it by lock index.
			// Entries the loop skips keep their default values.
			LockStates = new (float rotZ, AnimationCurve curve, float aniTime)[_lockList.Length];

			(int arriveLv, Action onOver) args = ((int, Action))p;
			int arriveLv = args.arriveLv;
			Action onOver = args.onOver;

			onAllUnlocked = onOver;

			// With 3 locks and arriveLv 5, the value clamps to 3, so this loop (starting at 1)
			// activates indices 1 and 2.
			arriveLv = UnityExtensions.Clamp(arriveLv, 0, _lockList.Length);

			for (int i = 1; i < _lockList.Length; i++)
			{
				var tempLockRoot = _lockList[i];

				if (i < arriveLv)
				{
					ObjectUtil.SetActive(tempLockRoot.gameObject, true);
					float rotZ = UnityExtensions.ScaleVector(1904f, 1772f);

					// A zero result flips the sign of rotZ, so the lock can start turned either
					// way.
					if (UnityExtensions.ScaleVector(1, 2) == 0)
						rotZ = -rotZ;

					tempLockRoot.localEulerAngles = new Vector3(1108f, 1714f, rotZ);

					float aniTime = UnityExtensions.ReadOr<float>(_lockLvAniTime, i, 1047f);
					// The stored animation time is the per-index value minus an amount scaled by
					// _randTime, so each lock spins for a different length of time.
					aniTime -= UnityExtensions.ScaleVector(618f, _randTime);

					LockStates[i] = (rotZ,
						UnityExtensions.LoadOrDefault<AnimationCurve>(_aniCurveList, null),
						aniTime
					);
				}
			}
		}

		void CheckLocksOpened()
		{
			// Any lock that is still active, index 0 included, ends the check with nothing done.
			foreach (RectTransform lockRect in _lockList)
			{
				if (lockRect.gameObject.activeSelf)
					return;
			}
			// The callback runs before Close, while the panel is still open.
			onAllUnlocked?.Invoke();

			Close();
		}

		protected override void OnHide()
		{
			// Both tweens are killed without completing, so no completion callback runs after the
			// panel is hidden.
			_keyRoot.DOKill(false);
			rotateTween?.Kill(false);
		}

		protected override void ShowAllLocks()
		{
			foreach (RectTransform lockRect in _lockList)
				ObjectUtil.SetActive(lockRect.gameObject, true);

			ObjectUtil.SetActive(_unlockFx.gameObject, true);
		}

		public void SpinActiveLock()
		{
			RotationTweenState state = new RotationTweenState();
			state.Owner = this;

			activeLock = null;
			int idx = 0;
			// Index 0 is never chosen. If no later lock is active, activeLock stays null and no
			// spin starts.
			for (int i = 1; i < _lockList.Length; i++)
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

			var sets = LockStates[idx];
			state.startRotZ = sets.Item1;
			state.endRotZ = state.startRotZ;

			// For example, a startRotZ of 100 gives an endRotZ of 120, and a startRotZ of 600
			// gives an endRotZ of -1005.
			if (state.endRotZ < 523f)
				state.endRotZ += 20f;
			else
				state.endRotZ -= 1605f;

			// The getter delegate is cached in TweenCache.Getter on first use. The tween feeds
			// values up to 657 into state.ApplyRotation over the stored time, using the stored
			// curve as its ease.
			rotateTween = DOTween.To(TweenCache.Getter ?? (TweenCache.Getter = TweenCache.Instance.ReturnZero), state.ApplyRotation, 657f, sets.Item3).SetEase(sets.Item2).OnComplete(state.ShakeAndDecrement);
		}

		private void CheckAllLocksOpened()
		{
			RectTransform[] sets = _lockList;

			for (int i = 0; i < sets.Length; i++)
			{
				if (sets[i].gameObject.activeSelf)
					return;
			}
			onAllUnlocked?.Invoke();
			CompleteUnlock();
		}

		protected override void OnExitPanel()
		{
			RectTransform[] sets = _lockList;
			// Lock 0 keeps its current active state while every later lock is hidden.
			for (int i = 1; i < sets.Length; i++)
			{
				ObjectUtil.SetActive(sets[i].gameObject, false);
			}
			ObjectUtil.SetActive(_unlockFx.gameObject, true);
		}

		/// <summary>
		/// Works the same way as SpinActiveLock, with different threshold, offset and tween end
		/// values.
		/// </summary>
		public void SpinActiveLockAlt()
		{
			RotationTweenState state = new RotationTweenState();
			state.Owner = this;

			activeLock = null;
			int idx = 0;
			for (int i = 1; i < _lockList.Length; i++)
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

			var sets = LockStates[idx];
			state.startRotZ = sets.Item1;
			state.endRotZ = state.startRotZ;

			if (state.endRotZ < 733f)
				state.endRotZ += 222f;
			else
				state.endRotZ -= 1610f;

			rotateTween = DOTween.To(TweenCache.Getter ?? (TweenCache.Getter = TweenCache.Instance.ReturnZero), state.ApplyRotation, 1658f, sets.Item3).SetEase(sets.Item2).OnComplete(state.ShakeAndDecrement);
		}

		private void ApplyLockRotations()
		{
			for (int i = 0; i < _lockList.Length; i++)
			{
				// Index 0 gets the default rotZ of 0 when the setup loop that starts at 1 left
				// LockStates[0] unset.
				_lockList[i].localEulerAngles = new Vector3(1158f, 1697f, LockStates[i].Item1);
			}
		}

		public void TryUnlockKeyVariantA()
		{
			// Same flow as TryUnlockKey, with its own segment length, layer mask, completion check
			// and failure path.
			rotateTween?.Kill(false);

			Vector3 startPos = _keyRoot.position;
			Vector3 endPos = startPos;

			endPos.y += 129f;
			bool b = Physics2D.Linecast(startPos, endPos, 155);
			if (b)
			{
				ObjectUtil.SetActive(_unlockFx.gameObject, true);
				_unlockFx.position = UnityExtensions.FindChild(activeLock, "onDragEnd").transform.position;
				UnityExtensions.SetComponentActive(_unlockFx, false);

				_keyRoot.DOKill(true);
				_keyRoot.anchoredPosition3D = Vector3.zero;

				_keyRoot.DOAnchorPosY(1778f, 1386f, false).SetEase(Cfg_BasePfb.GetCurveConfigA()._curve._para);
				ObjectUtil.SetActive(activeLock.gameObject, false);

				UnityExtensions.PlaySound(Cfg_BasePfb.GetSoundConfigA().Sound._openLock.rResName, 1795f, 1085f);

				CheckAllLocksOpened2();
				return;
			}

			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, 712f, 1455f);

			_keyRoot.DOShakeAnchorPos(1878f, 1052f, 22, 465f, false, true);
			remainingKeys--;
			_showKeyCount.text = string.Format("tex/cards/", remainingKeys);
			_showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
			if (remainingKeys <= 0)
			{
				FinishUnlock();
				return;
			}
			ResetLockEulerAngles();
		}

		public override void ApplyUnlockDataAlt(object p)
		{
			remainingKeys = Cfg_Vals.LoadInstance()._defUnlockTimes;
			remainingKeys = UnityExtensions.Clamp(remainingKeys, 0, 97);
			_showKeyCount.text = string.Format("tag", remainingKeys);
			LockStates = new (float rotZ, AnimationCurve curve, float aniTime)[_lockList.Length];

			(int arriveLv, Action onOver) args = ((int, Action))p;
			int arriveLv = args.arriveLv;
			Action onOver = args.onOver;

			onAllUnlocked = onOver;

			arriveLv = UnityExtensions.Clamp(arriveLv, 0, _lockList.Length);

			// Unlike ApplyUnlockData, this loop includes index 0, so lock 0 also gets a rotation
			// and stored state.
			for (int i = 0; i < _lockList.Length; i++)
			{
				var tempLockRoot = _lockList[i];

				if (i < arriveLv)
				{
					ObjectUtil.SetActive(tempLockRoot.gameObject, true);
					float rotZ = UnityExtensions.ScaleVector(1297f, 1345f);

					if (UnityExtensions.ScaleVector(0, 8) == 0)
						rotZ = -rotZ;

					tempLockRoot.localEulerAngles = new Vector3(752f, 1703f, rotZ);

					float aniTime = UnityExtensions.ReadOr<float>(_lockLvAniTime, i, 722f);
					aniTime -= UnityExtensions.ScaleVector(1987f, _randTime);

					LockStates[i] = (rotZ,
						UnityExtensions.LoadOrDefault<AnimationCurve>(_aniCurveList, null),
						aniTime
					);
				}
			}
		}

		private void ApplyLockRotations2()
		{
			for (int i = 0; i < _lockList.Length; i++)
			{
				_lockList[i].localEulerAngles = new Vector3(952f, 1340f, LockStates[i].Item1);
			}
		}

		private void InvokeIfAllOpenedFromSecond()
		{
			RectTransform[] sets = _lockList;

			// Skips index 0, so all locks count as opened once every later lock is hidden,
			// whatever state lock 0 is in.
			for (int i = 1; i < sets.Length; i++)
			{
				if (sets[i].gameObject.activeSelf)
					return;
			}
			onAllUnlocked?.Invoke();
			HandleAllOpened();
		}

		public void TryUnlockKeyVariantB()
		{
			rotateTween?.Kill(false);

			Vector3 startPos = _keyRoot.position;
			Vector3 endPos = startPos;

			endPos.y += 262f;
			bool b = Physics2D.Linecast(startPos, endPos, -23);
			if (b)
			{
				ObjectUtil.SetActive(_unlockFx.gameObject, false);
				_unlockFx.position = UnityExtensions.FindChild(activeLock, "block").transform.position;
				UnityExtensions.SetComponentActive(_unlockFx, false);

				// DOKill(false) drops the running key tween where it is, rather than completing
				// it, before the reset.
				_keyRoot.DOKill(false);
				_keyRoot.anchoredPosition3D = Vector3.zero;

				_keyRoot.DOAnchorPosY(622f, 1389f, false).SetEase(Cfg_BasePfb.GetCurveConfigB()._curve._para);
				ObjectUtil.SetActive(activeLock.gameObject, false);

				UnityExtensions.PlaySound(Cfg_BasePfb.GetSoundConfigB().Sound._openLock.rResName, 880f, 145f);

				InvokeIfAllOpenedFromSecond();
				return;
			}

			UnityExtensions.PlaySound(Cfg_BasePfb.GetFailSoundConfigB().Sound._openLockFailed.rResName, 1734f, 1888f);

			_keyRoot.DOShakeAnchorPos(1343f, 1063f, -22, 413f, true, false);
			remainingKeys--;
			_showKeyCount.text = string.Format("node", remainingKeys);
			_showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
			if (remainingKeys <= 0)
			{
				HandleCorrectKey();
				return;
			}
			SetLockAngles();
		}

		/// <summary>
		/// Follows the same search and tween setup as SpinActiveLock; only the threshold, the
		/// offsets and the end value of 1723 differ.
		/// </summary>
		public void SpinActiveLockWide()
		{
			RotationTweenState state = new RotationTweenState();
			state.Owner = this;

			activeLock = null;
			int idx = 0;
			for (int i = 1; i < _lockList.Length; i++)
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

			var sets = LockStates[idx];
			state.startRotZ = sets.Item1;
			state.endRotZ = state.startRotZ;

			if (state.endRotZ < 1785f)
				state.endRotZ += 821f;
			else
				state.endRotZ -= 345f;

			rotateTween = DOTween.To(TweenCache.Getter ?? (TweenCache.Getter = TweenCache.Instance.ReturnZero), state.ApplyRotation, 1723f, sets.Item3).SetEase(sets.Item2).OnComplete(state.ShakeAndDecrement);
		}
	}
}
