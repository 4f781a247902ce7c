/*
 * Shows hero tips, each a texture plus a '|'-separated message, in a fixed set of slots, and
 * queues tips in pendingTips when none can be shown yet. A slot counts as busy while its image
 * texture is non-null: the show routine sets the texture when it starts and clears it when it
 * ends, and both showTip and Update look for a slot with a null texture. Update starts queued tips
 * as slots free up. RegisterInstance, RegisterSelf and OnHide3 store this object as the battle or
 * idle instance and reset every slot, and ActiveInstance returns one of those two instances based
 * on GameFlow.IsInBattle.
 */
namespace SoulsGame
{
  using System.Collections;
  using UnityEngine;
  using DG.Tweening;

  public partial class Ui_TipHero : Ui_Generic
  {
    /// <summary>
    /// HiddenOffset is read from each slot's current anchored position, so a call made while a slot
    /// is shifted by a tween would store that shifted position as its resting point.
    /// </summary>
    protected void RegisterInstance()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }

            foreach (var slot in _slots)
            {
                slot.SlotImage.texture = null;
                slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, false);
            }
        }

    /// <summary>
    /// Passing true completes running tweens, so slots jump to their tween end values instead of
    /// stopping midway.
    /// </summary>
    protected void KillAllSlotTweens()
        {
            foreach (var slot in _slots)
            {
                DOTween.Kill(slot.SlotRoot, true);
            }
        }

    protected void RegisterSelf()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }

            foreach (var slot in _slots)
            {
                slot.SlotImage.texture = null;
                slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, false);
            }
        }

    /// <summary>
    /// Uses the battle instance while GameFlow.IsInBattle is true and the idle instance otherwise.
    /// </summary>
    public static Ui_TipHero ActiveInstance()
        {
            if (!GameFlow.IsInBattle)
            {
                return idleInstance;
            }

            return battleInstance;
        }

    /// <summary>
    /// Starts at most one queued tip per frame, oldest first, and only when a slot's texture is
    /// null; otherwise the tip stays queued for a later frame.
    /// </summary>
    private void Update()
    {
        if (pendingTips.Count < 1)
        {
            return;
        }

        var slot = UnityExtensions.FindFirst(_slots, x => x.SlotImage.texture == null);
        if (slot == null)
        {
            return;
        }

        var value = pendingTips.First.Value;
        pendingTips.RemoveFirst();

        StartCoroutine(ShowTipRoutine(slot, value.Item1, value.Item2));
    }

    /// <summary>
    /// Drops only the queued tips; tips already playing run to the end.
    /// </summary>
    public void clear()
    {
        pendingTips.Clear();
    }

    private IEnumerator ShowTipRoutine(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            return CreateTipRoutine(slot, tex, msgList);
        }

    /// <summary>
    /// Passing false stops the tweens where they are, leaving position and alpha at their current
    /// values.
    /// </summary>
    protected override void KillTweens()
        {
            foreach (var slot in _slots)
            {
                DOTween.Kill(slot.SlotRoot, false);
            }
        }

    /// <summary>
    /// The loop starts at index 1, so the first slot's tweens keep running.
    /// </summary>
    protected void StopOtherSlotTweens()
        {
            for (int i = 1; i < _slots.Length; i++)
            {
                DOTween.Kill(_slots[i].SlotRoot, complete: false);
            }
        }

    protected override void OnHide3()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }

            foreach (var slot in _slots)
            {
                slot.SlotImage.texture = null;
                slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, false);
            }
        }

    protected void StopSlotTweensLate()
        {
            foreach (var slot in _slots)
            {
                DOTween.Kill(slot.SlotRoot, false);
            }
        }

    protected void StopNonFirstTweens()
        {
            for (int i = 1; i < _slots.Length; i++)
            {
                DOTween.Kill(_slots[i].SlotRoot, complete: false);
            }
        }

    /// <summary>
    /// When IsThrottled reports true for "pushTip" or no slot is free, the tip is queued for
    /// Update. A message such as "a|b" becomes two lines that are typed one after the other.
    /// </summary>
    public void showTip(Texture2D tex, string msg)
        {
            if (UnityExtensions.IsThrottled("pushTip", 1f))
            {
                pendingTips.AddLast((tex, UnityExtensions.SplitTrimmed(msg, '|')));
                return;
            }
            else
            {
                var slot = UnityExtensions.FindFirst(_slots, x => x.SlotImage.texture == null);
                if (slot == null)
                {
                    pendingTips.AddLast((tex, UnityExtensions.SplitTrimmed(msg, '|')));
                    return;
                }

                StartCoroutine(ShowTipRoutine(slot, tex, UnityExtensions.SplitTrimmed(msg, '|')));
            }
        }

        /// <summary>
        /// Moves the slot from HiddenOffset plus _posStartOffset to HiddenOffset while fading in,
        /// types each line, then reverses. It lasts about 2*_tweenTime plus _stayTime per line, so
        /// 0.5, 2 and three lines give 7 seconds. Clearing the texture at the end frees the slot.
        /// </summary>
        IEnumerator CreateTipRoutine(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            //激活物体
            ObjectUtil.SetActive(slot.gameObject, true);
            //复位图像
            slot.SlotImage.texture = tex;
            //关闭 气泡包
            ObjectUtil.SetActive(slot.SlotText.transform.parent.gameObject, false);
            //设置开始位置
            var startPos = slot.HiddenOffset;
            startPos += this._posStartOffset;
            slot.SlotRoot.anchoredPosition3D = startPos;
            var stayPos = slot.HiddenOffset;
            //开始位移
            DOTween.To(() => 0f, val =>
            {
                if (slot == null)
                {
                    return;
                }
                // val runs from 0 to 1, so position and alpha change together; at val 0.5 the slot
                // is halfway and half transparent.
                var tmpPos = Vector3.Lerp(startPos, stayPos, val);
                slot.SlotRoot.anchoredPosition3D = tmpPos;
                slot.SlotGroup.alpha = val;
            }, 1, _tweenTime).SetEase(Ease.OutCirc);
            yield return new WaitForSeconds(_tweenTime);
            //复位文本
            slot.SlotText.text = "";
            //开启 气泡包
            ObjectUtil.SetActive(slot.SlotText.transform.parent.gameObject, true);
            //播放文本
            foreach (var str in msgList)
            {
                slot.SlotText.TypeText(str, 0.3f);
                yield return new WaitForSeconds(_stayTime);
            }
            //关闭 气泡包
            ObjectUtil.SetActive(slot.SlotText.transform.parent.gameObject, false);
            //结束位移
            DOTween.To(() => 1f, val =>
            {
                if (slot == null)
                {
                    return;
                }
                // The same lerp runs from 1 back to 0, moving the slot toward its start position
                // while fading it out.
                var tmpPos = Vector3.Lerp(startPos, stayPos, val);
                slot.SlotRoot.anchoredPosition3D = tmpPos;
                slot.SlotGroup.alpha = val;
            }, 0, _tweenTime).SetEase(Ease.InCirc);
            //停顿
            yield return new WaitForSeconds(_tweenTime);
            //关停物体
            ObjectUtil.SetActive(slot.gameObject, false);
            //复位图像
            slot.SlotImage.texture = null;
        }
  }
}
