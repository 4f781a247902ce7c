/*
 * Resolves a key's attempt to open the active lock when the press is released. If the key swing is
 * still running, it is stopped, and a line cast upward from the key decides the result. On success
 * the lock is hidden and the open effects play. On failure a key is spent, and the screen closes
 * when none remain. CheckAllUnlocked invokes onAllUnlocked and destroys the UI once the scanned
 * locks are all inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;

namespace SoulsGame
{
	/// <summary>
	/// 进度解锁相关
	/// </summary>
	public partial class UiGame_Unlock : Ui_Generic
	{
		/// <summary>
		/// 钥匙上升尝试开锁
		/// </summary>
		public void ui_screenUp()
		{
			// A press held past the swing's end was judged there (ShakeAndDecrement): one try, one judgement.
			if (!rotateTween.IsActive()) return;
			rotateTween?.Kill();

			// Casts 1920 units straight up from the key, against layer mask 8192.
			var (sp, ep) = (_keyRoot.position, _keyRoot.position);
			ep.y += 1920;
			if (Physics2D.Linecast(sp, ep, 8192))
			{
				ObjectUtil.SetActive(_unlockFx.gameObject, true);
				_unlockFx.position = UnityExtensions.FindChild(activeLock.gameObject, "lock").transform.position;
				_unlockFx.gameObject.SetActive(false);
				_keyRoot.DOKill();
				_keyRoot.anchoredPosition3D = Vector3.zero;
				_keyRoot.DOAnchorPosY(64, 0.2f).SetEase(Cfg_BasePfb.Inst._curve._para);
				ObjectUtil.SetActive(activeLock.gameObject, false);
				UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, -1f, 1f);
				CloseWhenLocksOpen();
			}
			else
			{
				UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLockFailed.rResName, -1f, 1f);
				_keyRoot.DOShakeAnchorPos(0.382f, 16);

				remainingKeys -= 1;
				_showKeyCount.text = "x" + remainingKeys;
				_showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
				// Returning here skips resetting the lock angles for a screen that is closing.
				if (remainingKeys <= 0)
				{
					ForceCloseUnlock();
					return;
				}

				ResetLockEulerAngles();
			}
		}

		/// <summary>
		/// 所有锁都打开后回调并关闭界面
		/// </summary>
		private void CheckAllUnlocked()
		{
			// The scan starts at index 1, and any active lock from there on keeps the screen open.
			for (int i = 1; i < _lockList.Length; i++)
			{
				if (_lockList[i].gameObject.activeSelf)
				{
					return;
				}
			}

			onAllUnlocked?.Invoke();
			ui_destroy();
		}

		protected void StopRotateTween()
		{
			// Passing true completes the key's running tweens instead of leaving them mid-way.
			this._keyRoot.DOKill(true);
			rotateTween?.Kill();
		}
	}
}
