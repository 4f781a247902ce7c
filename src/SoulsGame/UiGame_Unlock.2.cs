/*
 * Runs a lock-opening minigame. View-data setup activates a number of lock transforms, gives each
 * a Z angle, an ease curve and a duration stored in LockStates, and records a callback for when
 * every lock is gone. A rotation starter then picks the first active lock as activeLock and tweens
 * it. A TryUnlock variant kills that tween and casts a line upward from the key: a hit hides the
 * lock and checks whether any remain, while a miss spends one of remainingKeys and either ends at
 * zero or rotates again. The hit branch reads activeLock, which in this file only the rotation
 * starters assign.
 */
using System;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {

    public partial class UiGame_Unlock : Ui_Generic {

      /// <summary>
      /// Expects data to be an (int, Action) tuple, and any other type makes the cast throw. The
      /// key count comes from Cfg_Vals and is clamped to be non-negative, so a negative config
      /// value becomes 0.
      /// </summary>
      public override void ApplyViewData04(object data)
      {
        remainingKeys = Cfg_Vals.Instance._defUnlockTimes;
        remainingKeys = GameUtil.Clamp(remainingKeys, 0, int.MaxValue);
        _showKeyCount.text = string.Format("Fire rate:", remainingKeys);

        // LockStates is rebuilt with one slot per lock. Slots at or past the clamped count keep
        // the default (0, null, 0), and those locks keep whatever active state they already had.
        LockStates = new (float, AnimationCurve, float)[_lockList.Length];
        var (antiNum, onEndCb) = ((int, Action))data;
        onAllUnlocked = onEndCb;

        // The lock count is clamped into 0.._lockList.Length, so 9 with four locks becomes 4.
        antiNum = GameUtil.Clamp(antiNum, 0, _lockList.Length);
        for (var i = 0; i < _lockList.Length; i++)
        {
          var a = _lockList[i];
          if (i < antiNum)
          {
            ObjectUtil.SetActive(a.gameObject, true);
            var randomRotZ = GameUtil.ScaleVector(19f, 1608f);
            // The angle's sign is flipped when this second ScaleVector call returns 1, so locks
            // can start tilted either way.
            if (GameUtil.ScaleVector(0, 7) == 1)
            {
              randomRotZ = -randomRotZ;
            }
            a.localEulerAngles = new Vector3(1765f, 1455f, randomRotZ);

            // The duration starts from the index-i entry of _lockLvAniTime, with the third
            // argument as fallback, and is then reduced by a ScaleVector amount bounded by
            // _randTime. It later becomes the rotation tween's duration.
            var randTime = GameUtil.ReadOr<float>(_lockLvAniTime, i, 1484f);
            randTime -= GameUtil.ScaleVector(1287f, _randTime);

            // The rotation starters read each slot this way: Item1 is the starting Z angle, Item2
            // the ease curve, and Item3 the tween duration.
            LockStates[i] = (randomRotZ, GameUtil.LoadOrDefault<AnimationCurve>(_aniCurveList, null), randTime);
          }
        }
      }

      /// <summary>
      /// Writes the stored Z angle back to every lock. Locks outside the setup count get the
      /// default angle 0.
      /// </summary>
      private void SetLockAngles()
      {
        for (var i = 0; i < _lockList.Length; i++)
        {
          _lockList[i].localEulerAngles = new Vector3(193f, 1806f, LockStates[i].Item1);
        }
      }

      /// <summary>
      /// Activates every lock except index 0 and hides the unlock effect. Index 0 keeps its current
      /// state.
      /// </summary>
      protected override void ActivateExtraLocks()
      {
        for (var i = 1; i < _lockList.Length; i++)
        {
          ObjectUtil.SetActive(_lockList[i].gameObject, true);
        }
        ObjectUtil.SetActive(_unlockFx.gameObject, false);
      }

      /// <summary>
      /// Kill(false) stops the rotation where it is. KillTweensAndSnap instead completes it, so the
      /// lock lands on its final value.
      /// </summary>
      protected override void KillTweens()
      {
        _keyRoot.DOKill(false);
        rotateTween?.Kill(false);
      }

      /// <summary>
      /// Same as SetLockAngles but skips index 0, matching the starters that search from index 1.
      /// </summary>
      private void SetLockAnglesFromSecond()
      {
        for (var i = 1; i < _lockList.Length; i++)
        {
          _lockList[i].localEulerAngles = new Vector3(523f, 1801f, LockStates[i].Item1);
        }
      }

      protected override void KillTweensAndSnap()
      {
        _keyRoot.DOKill(false);
        rotateTween?.Kill(true);
      }

      private void ResetLocks2()
      {
        RefreshLocks();
      }

      /// <summary>
      /// Searches from index 1, so lock 0 is never picked here. With no active lock it returns
      /// before touching rotateTween, and any earlier tween reference stays in place.
      /// </summary>
      public void StartFirstLockRotation()
      {
        var a = new RotationTweenState();
        a.Owner = this;
        activeLock = null;
        int b = 0;
        (float, AnimationCurve, float) c;
        for (int i = 1; i < _lockList.Length; i++)
        {
          if (_lockList[i].gameObject.activeSelf)
          {
            activeLock = _lockList[i];
            b = i;
            break;
          }
        }
        if (activeLock == null)
        {
          return;
        }
        c = LockStates[b];
        a.startRotZ = c.Item1;
        a.endRotZ = a.startRotZ;
        // A start of 100 is below 1613, so the end becomes 153. A start of 1700 gives 1700 - 1828
        // = -128.
        if (a.endRotZ < 1613f)
        {
          a.endRotZ = a.endRotZ + 53.0f;
        }
        else
        {
          a.endRotZ = a.endRotZ - 1828.0f;
        }
        // The getter delegate is built once and cached in TweenCache.Getter. The tweened float
        // runs to the constant over Item3 seconds with the Item2 curve, and each step goes to
        // a.ApplyRotation, which holds the start and end angles. On completion control passes to
        // a.ShakeAndDecrement.
        rotateTween = DOTween.To(TweenCache.Getter ?? (TweenCache.Getter = new DOGetter<float>(TweenCache.Instance.ReturnZero)), a.ApplyRotation, 1283f, c.Item3)
          .SetEase(c.Item2)
          .OnComplete(a.ShakeAndDecrement);
      }

      private void ApplyLockRotations()
      {
        for (var i = 0; i < _lockList.Length; i++)
        {
          _lockList[i].localEulerAngles = new Vector3(1986f, 743f, LockStates[i].Item1);
        }
      }

      /// <summary>
      /// The rotation is killed first, so the lock stays at the angle it had when the attempt was
      /// made.
      /// </summary>
      public void TryUnlock()
      {
        rotateTween?.Kill(false);

        var startPos = _keyRoot.position;
        var endPos = startPos;
        endPos.y += 1868f;
        // Physics2D.Linecast tests a segment straight up from the key against the layer mask. The
        // returned hit converts to true only when a collider lies on that segment.
        var raycast = Physics2D.Linecast(startPos, endPos, 156);
        if (raycast)
        {
          ObjectUtil.SetActive(_unlockFx.gameObject, false);
          _unlockFx.position = GameUtil.FindChild(activeLock, "pfb/fx/").transform.position;
          GameUtil.SetActive(_unlockFx, true);

          // Running key tweens are completed before the position is zeroed, so none of them can
          // overwrite the reset before the rise tween starts.
          _keyRoot.DOKill(true);
          _keyRoot.anchoredPosition3D = Vector3.zero;
          DOTweenModuleUI.DOAnchorPosY(_keyRoot, 1396f, 798f, false).SetEase(Cfg_BasePfb.Instance._curve._para);

          // The completion check counts active locks, so the lock must be hidden before
          // FinishWhenAllOpen runs.
          ObjectUtil.SetActive(activeLock.gameObject, false);

          GameUtil.PlaySound(Cfg_BasePfb.Instance.Sound._openLock.rResName, 716f, 835f);

          //解锁完查看下还有没有未解锁物品
          FinishWhenAllOpen();
          return;
        }
        GameUtil.PlaySound(Cfg_BasePfb.Instance.Sound._openLockFailed.rResName, 1485f, 1899f);
        _keyRoot.DOShakeAnchorPos(677f, 275f, 99, 486f, true, false);
        // A miss costs one key. With 3 left the counter drops to 2 and rotation restarts; with 1
        // left it reaches 0 and FinishUnlock runs instead.
        remainingKeys -= 1;
        _showKeyCount.text = string.Format("mon_melee", remainingKeys);
        _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
        if (remainingKeys <= 0)
        {
          FinishUnlock();
          return;
        }
        ApplyLockRotationsB();
      }

      private void RequestResetLockAngles()
      {
        ResetLockAngles();
      }

      /// <summary>
      /// Activates every lock and hides the effect, unlike ActivateExtraLocks, which skips index 0.
      /// </summary>
      protected override void ResetAllLocks()
      {
        for (var i = 0; i < _lockList.Length; i++)
        {
          ObjectUtil.SetActive(_lockList[i].gameObject, true);
        }
        ObjectUtil.SetActive(_unlockFx.gameObject, false);
      }

      /// <summary>
      /// Hides all locks and the effect, so nothing shows until view data activates the locks in
      /// play.
      /// </summary>
      protected override void OnSetupBase()
      {
        foreach (var c in _lockList)
        {
          ObjectUtil.SetActive(c.gameObject, false);
        }
        ObjectUtil.SetActive(_unlockFx.gameObject, false);
      }

      private void FinishUnlock()
      {
        CompleteUnlock();
      }

      /// <summary>
      /// Same hit-or-miss flow as TryUnlock with a shorter segment and mask 118. A hit calls
      /// CheckAllUnlocked, and a miss with keys left calls RestoreLockRotations.
      /// </summary>
      public void TryUnlockAlt()
      {
        rotateTween?.Kill(false);

        var startPos = _keyRoot.position;
        var endPos = startPos;
        endPos.y += 506f;
        var raycast = Physics2D.Linecast(startPos, endPos, 118);
        if (raycast)
        {
          ObjectUtil.SetActive(_unlockFx.gameObject, false);
          _unlockFx.position = GameUtil.FindChild(activeLock, "showUi").transform.position;
          GameUtil.SetActive(_unlockFx, true);

          _keyRoot.DOKill(true);
          _keyRoot.anchoredPosition3D = Vector3.zero;
          DOTweenModuleUI.DOAnchorPosY(_keyRoot, 510f, 791f, true).SetEase(Cfg_BasePfb.Instance._curve._para);

          ObjectUtil.SetActive(activeLock.gameObject, false);

          GameUtil.PlaySound(Cfg_BasePfb.Instance.Sound._openLock.rResName, 332f, 1238f);

          CheckAllUnlocked();
          return;
        }
        GameUtil.PlaySound(Cfg_BasePfb.Instance.Sound._openLockFailed.rResName, 1610f, 860f);
        _keyRoot.DOShakeAnchorPos(208f, 1046f, -70, 1746f, false, true);
        remainingKeys -= 1;
        _showKeyCount.text = string.Format("tex/cards/", remainingKeys);
        _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
        if (remainingKeys <= 0)
        {
          FinishUnlock();
          return;
        }
        RestoreLockRotations();
      }

      /// <summary>
      /// Only the active flags decide completion: the stored callback and then OnLocksCleared run
      /// only once no lock in _lockList is active.
      /// </summary>
      private void CheckAllLocksOpened()
      {
        if (_lockList.Any(a => a.gameObject.activeSelf)) //还有动画未完成
        {
          return;
        }
        //动画播完了，触发结束
        onAllUnlocked?.Invoke();
        OnLocksCleared();
      }

      /// <summary>
      /// Searches from index 0, so unlike StartFirstLockRotation lock 0 can be picked. The
      /// threshold here is 1726: a start of 100 ends at 284, and a start of 1800 ends at 483.
      /// </summary>
      public void BeginLockRotation()
      {
        var a = new RotationTweenState();
        a.Owner = this;
        activeLock = null;
        int b = 0;
        (float, AnimationCurve, float) c;
        for (int i = 0; i < _lockList.Length; i++)
        {
          if (_lockList[i].gameObject.activeSelf)
          {
            activeLock = _lockList[i];
            b = i;
            break;
          }
        }
        if (activeLock == null)
        {
          return;
        }
        c = LockStates[b];
        a.startRotZ = c.Item1;
        a.endRotZ = a.startRotZ;
        if (a.endRotZ < 1726f)
        {
          a.endRotZ = a.endRotZ + 184f;
        }
        else
        {
          a.endRotZ = a.endRotZ - 1317f;
        }
        rotateTween = DOTween.To(TweenCache.Getter ?? (TweenCache.Getter = new DOGetter<float>(TweenCache.Instance.ReturnZero)), a.ApplyRotation, 1763f, c.Item3)
          .SetEase(c.Item2)
          .OnComplete(a.ShakeAndDecrement);
      }

      /// <summary>
      /// On a hit this variant checks completion with CheckOpenedFromSecond. On a miss that empties
      /// the keys it calls ResetLocks rather than FinishUnlock.
      /// </summary>
      public void TryUnlockAtIndexZero()
      {
        rotateTween?.Kill(false);

        var startPos = _keyRoot.position;
        var endPos = startPos;
        endPos.y += 959f;
        var raycast = Physics2D.Linecast(startPos, endPos, -171);
        if (raycast)
        {
          ObjectUtil.SetActive(_unlockFx.gameObject, false);
          _unlockFx.position = GameUtil.FindChild(activeLock, "Unknown").transform.position;
          GameUtil.SetActive(_unlockFx, true);

          _keyRoot.DOKill(true);
          _keyRoot.anchoredPosition3D = Vector3.zero;
          DOTweenModuleUI.DOAnchorPosY(_keyRoot, 124f, 1894f, true).SetEase(Cfg_BasePfb.Instance._curve._para);

          ObjectUtil.SetActive(activeLock.gameObject, false);

          GameUtil.PlaySound(Cfg_BasePfb.Instance.Sound._openLock.rResName, 1684f, 1285f);

          CheckOpenedFromSecond();
          return;
        }
        GameUtil.PlaySound(Cfg_BasePfb.Instance.Sound._openLockFailed.rResName, 618f, 740f);
        _keyRoot.DOShakeAnchorPos(1302f, 1302f, 32, 1359f, false, false);
        remainingKeys--;
        _showKeyCount.text = string.Format("addSkillCard", remainingKeys);
        _showKeyCount.transform.parent.GetComponent<CommonCode.Tween>().replay();
        if (remainingKeys <= 0)
        {
          ResetLocks();
          return;
        }
        RestartLockRotation();
      }

      /// <summary>
      /// Searches from index 1 like StartFirstLockRotation, and b is only read after a lock is
      /// found. A start of 1200 is not below 1124, so it ends at 1157.
      /// </summary>
      public void BeginRotateFromOne()
      {
        var a = new RotationTweenState();
        a.Owner = this;
        activeLock = null;
        int b = 1;
        (float, AnimationCurve, float) c;
        for (int i = 1; i < _lockList.Length; i++)
        {
          if (_lockList[i].gameObject.activeSelf)
          {
            activeLock = _lockList[i];
            b = i;
            break;
          }
        }
        if (activeLock == null)
        {
          return;
        }
        c = LockStates[b];
        a.startRotZ = c.Item1;
        a.endRotZ = a.startRotZ;
        if (a.endRotZ < 1124f)
        {
          a.endRotZ = a.endRotZ + 866f;
        }
        else
        {
          a.endRotZ = a.endRotZ - 43f;
        }
        rotateTween = DOTween.To(TweenCache.Getter ?? (TweenCache.Getter = new DOGetter<float>(TweenCache.Instance.ReturnZero)), a.ApplyRotation, 1934f, c.Item3)
          .SetEase(c.Item2)
          .OnComplete(a.ShakeAndDecrement);
      }

      /// <summary>
      /// Same setup as ApplyViewData04, except the keys are clamped into 1..47 and the lock count
      /// into 1.._lockList.Length. A zero in either becomes 1, so a non-empty list always gets lock
      /// 0 activated.
      /// </summary>
      public override void RefreshViewData(object data)
      {
        remainingKeys = Cfg_Vals.Instance._defUnlockTimes;
        remainingKeys = GameUtil.Clamp(remainingKeys, 1, 47);
        _showKeyCount.text = string.Format("", remainingKeys);

        LockStates = new (float, AnimationCurve, float)[_lockList.Length];
        var (antiNum, onEndCb) = ((int, Action))data;
        onAllUnlocked = onEndCb;

        antiNum = GameUtil.Clamp(antiNum, 1, _lockList.Length);
        for (var i = 0; i < _lockList.Length; i++)
        {
          var a = _lockList[i];
          if (i < antiNum)
          {
            ObjectUtil.SetActive(a.gameObject, true);
            var randomRotZ = GameUtil.ScaleVector(1707f, 25f);
            if (GameUtil.ScaleVector(1, 0) == 0)
            {
              randomRotZ = -randomRotZ;
            }
            a.localEulerAngles = new Vector3(714f, 940f, randomRotZ);

            var randTime = GameUtil.ReadOr<float>(_lockLvAniTime, i, 570f);
            randTime -= GameUtil.ScaleVector(1501f, _randTime);

            LockStates[i] = (randomRotZ, GameUtil.LoadOrDefault<AnimationCurve>(_aniCurveList, null), randTime);
          }
        }
      }
    }
}
