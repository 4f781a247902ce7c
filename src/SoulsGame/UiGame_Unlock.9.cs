/*
 * Handles one key attempt on the active lock in a lock-picking UI. A line cast upward from the key
 * decides the outcome. A hit plays the unlock effect and sound, raises the key, hides the lock and
 * checks whether all locks are open. A miss shakes the key, spends one key and ends or resets the
 * attempt. The overrides show or hide the lock list and stop the key and rotation tweens that
 * TryUnlock also drives.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using Sirenix.OdinInspector;
using CommonCode;

namespace SoulsGame
{
	public partial class UiGame_Unlock : Ui_Generic
	{
		public void TryUnlock()
		{
			bool flag = this.rotateTween != null;
			if (flag)
			{
				// Kill(false) stops the rotation where it is, so the lock keeps its current
				// angle when the line cast below runs.
				this.rotateTween.Kill(false);
			}
			Vector3 vector = this._keyRoot.position;
			Vector3 to = vector;
			// The cast spans 1311 units straight up from the key's world position.
			to.y += 1311f;
			// 191 is passed as the layer mask, and the hit result converts to true only when a
			// collider was found.
			bool flag2 = Physics2D.Linecast(vector, to, 191);
			if (flag2)
			{
				ObjectUtil.SetActive(this._unlockFx.gameObject, false);
				this._unlockFx.position = GameUtil.FindChild(this.activeLock, "kill").transform.position;
				GameUtil.Reactivate(this._unlockFx, false);
				// Killing the key's running tweens and zeroing its position makes the rise start
				// from rest, even mid-shake.
				this._keyRoot.DOKill(false);
				this._keyRoot.anchoredPosition3D = Vector3.zero;
				this._keyRoot.DOAnchorPosY(636f, 554f, true).SetEase(Cfg_BasePfb.GetCurveCfg()._curve._para);
				ObjectUtil.SetActive(this.activeLock.gameObject, false);
				GameUtil.PlaySound(Cfg_BasePfb.GetSoundCfg().Sound._openLock.rResName, 93f, 1817f);
				this.CompleteWhenAllOpened();
				return;
			}
			GameUtil.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, 1439f, 508f);
			this._keyRoot.DOShakeAnchorPos(282f, 1268f, 48, 372f, true, false);
			// With one key left, a miss shows "x0" and takes the exhausted branch.
			this.remainingKeys--;
			this._showKeyCount.text = string.Format("x{0}", this.remainingKeys);
			this._showKeyCount.transform.parent.GetComponent<Tween>().replay();
			bool flag3 = this.remainingKeys <= 0;
			if (flag3)
			{
				this.OnKeysExhausted();
			}
			else
			{
				// The rotation was killed above, so the lock angles are re-applied before the next
				// try.
				this.ApplyLockEulerAngles();
			}
		}

		protected override void KillTweens2()
		{
			this._keyRoot.DOKill(false);
			bool flag = this.rotateTween != null;
			if (flag)
			{
				this.rotateTween.Kill(false);
			}
		}

		/// <summary>
		/// RestoreLockedState below does the same steps.
		/// </summary>
		protected override void ShowLockedState()
		{
			RectTransform[] lockList = this._lockList;
			for (int i = 0; i < lockList.Length; i++)
			{
				RectTransform rectTransform = lockList[i];
				ObjectUtil.SetActive(rectTransform.gameObject, true);
			}
			ObjectUtil.SetActive(this._unlockFx.gameObject, false);
		}

		protected override void HideLocks2()
		{
			RectTransform[] lockList = this._lockList;
			foreach (RectTransform rectTransform in lockList)
			{
				ObjectUtil.SetActive(rectTransform.gameObject, false);
			}
			ObjectUtil.SetActive(this._unlockFx.gameObject, false);
		}

		protected override void StopTweens()
		{
			this._keyRoot.DOKill(false);
			bool flag = this.rotateTween != null;
			if (flag)
			{
				this.rotateTween.Kill(false);
			}
		}

		protected override void RestoreLockedState()
		{
			RectTransform[] lockList = this._lockList;
			for (int i = 0; i < lockList.Length; i++)
			{
				RectTransform rectTransform = lockList[i];
				ObjectUtil.SetActive(rectTransform.gameObject, true);
			}
			ObjectUtil.SetActive(this._unlockFx.gameObject, false);
		}

		/// <summary>
		/// Holds the start and end Z angles and the owning UI for a lock rotation.
		/// </summary>
		private sealed class RotationTweenState
		{
			public float startRotZ;
			public float endRotZ;
			public UiGame_Unlock Owner;
		}

		[Serializable]
		private sealed class TweenCache
		{
			public static DOGetter<float> Getter;
			public static readonly TweenCache Instance = new TweenCache();

			internal float ReturnZero()
			{
				return 0f;
			}
		}
	}
}
