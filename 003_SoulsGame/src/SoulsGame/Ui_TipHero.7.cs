using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    /// <summary> 角色TIP </summary>
    public partial class Ui_TipHero : Ui_Generic
    {
        /// <summary>
        /// Each panel registers itself in Initialize or ResetSlots, so this is null until the panel
        /// for the current context has done so.
        /// </summary>
        public static Ui_TipHero Instance => GameContext.IsInBattle ? battleInstance : idleInstance;

        void ShowNextTip3()
        {
            //有等待显示的
            if (pendingTips.Count < 1)
            {
                return;
            }
            //找到一个空闲的
            var slot = UnityExtensions.FindKeyVal(_slots, val => val.img_head.texture == null);
            if (slot == null)
            {
                return;
            }
            //开启协程
            var pair = pendingTips.First.Value;
            // Dequeued only once a slot is found, so with every slot busy the tip waits in the
            // queue until a later call.
            pendingTips.RemoveFirst();
            StartCoroutine(MakeTipRoutineC(slot, pair.Item1, pair.Item2));
        }

        void ShowNextTipAlternate()
        {
            //有等待显示的
            if (pendingTips.Count < 1)
            {
                return;
            }
            //找到一个空闲的
            var freeSlot = UnityExtensions.FindKeyVal(_slots, val => val.img_head.texture == null);
            if (freeSlot == null)
            {
                return;
            }
            //开启协程
            var next = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(CreateShowTipRoutineAlt(freeSlot, next.Item1, next.Item2));
        }

        IEnumerator CreateTipRoutine(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            //激活物体
            ObjectUtil.SetActive(slot.gameObject, true);
            //复位图像
            slot.img_head.texture = tex;
            //关闭 气泡包
            ObjectUtil.SetActive(slot.text.transform.parent.gameObject, false);
            //设置开始位置
            var startPos = slot.HiddenOffset;
            startPos += this._posStartOffset;
            slot.SlotRoot.anchoredPosition3D = startPos;
            var stayPos = slot.HiddenOffset;
            //开始位移
            DOTween.To(() => 0f, val =>
            {
                // The tween can outlive the slot; a destroyed Unity object compares equal to null,
                // so the callback stops touching it.
                if (slot == null)
                {
                    return;
                }
                // Moves from startPos (hidden offset plus _posStartOffset) to stayPos while alpha
                // follows val, e.g. offset (0,-100,0) with hidden (0,0,0) gives (0,-50,0) and
                // alpha 0.5 at val 0.5.
                var tmpPos = Vector3.Lerp(startPos, stayPos, val);
                slot.SlotRoot.anchoredPosition3D = tmpPos;
                slot.SlotGroup.alpha = val;
            }, 1, _tweenTime).SetEase(Ease.OutCirc);
            // Waits the tween's length, so the bubble opens as the slide-in ends.
            yield return new WaitForSeconds(_tweenTime);
            //复位文本
            slot.text.text = "";
            //开启 气泡包
            ObjectUtil.SetActive(slot.text.transform.parent.gameObject, true);
            //播放文本
            foreach (var str in msgList)
            {
                slot.text.SpreadTextByUnititleCount(str, 0.3f);
                yield return new WaitForSeconds(_stayTime);
            }
            //关闭 气泡包
            ObjectUtil.SetActive(slot.text.transform.parent.gameObject, false);
            //结束位移
            DOTween.To(() => 1f, val =>
            {
                if (slot == null)
                {
                    return;
                }
                // Same path run from 1 back to 0, sliding out and fading.
                var tmpPos = Vector3.Lerp(startPos, stayPos, val);
                slot.SlotRoot.anchoredPosition3D = tmpPos;
                slot.SlotGroup.alpha = val;
            }, 0, _tweenTime).SetEase(Ease.InCirc);
            //停顿
            yield return new WaitForSeconds(_tweenTime);
            //关停物体
            ObjectUtil.SetActive(slot.gameObject, false);
            //复位图像
            slot.img_head.texture = null;
        }

        protected override void Initialize()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }
            for (int i = 1; i < _slots.Length; i++)
            {
                var item = _slots[i];
                item.img_head.texture = null;
                item.HiddenOffset = item.SlotRect41().anchoredPosition3D;
                ObjectUtil.SetActive(item.gameObject, false);
            }
        }

        protected override void ResetSlots()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }
            for (int i = 1; i < _slots.Length; i++)
            {
                var item = _slots[i];
                item.img_head.texture = null;
                item.HiddenOffset = item.SlotRect49().anchoredPosition3D;
                ObjectUtil.SetActive(item.gameObject, false);
            }
        }

        public void Clear()
        {
            // Only queued tips are dropped; tips already showing play to the end.
            pendingTips.Clear();
        }
    }
}
