/*
 * Runs the reward window's animations and clones its slot prototypes under the frame. Opening
 * snaps the frame to a fixed scale, tweens it back to its stored scale, then bounces the title's
 * parent. The hide and show overrides return early while the frame is tweening, stop the title
 * parent's tweens and then call the base fade.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace SoulsGame
{
    public partial class Ui_Reward : Ui_Generic
    {
        public override void PlayHideTween()
        {
            // Any tween on the frame, even a paused one, blocks the hide; the title tweens are
            // killed without jumping to their end.
            if (DOTween.IsTweening(_frame)) return;

            _title.transform.parent.DOKill();
            base.Co_FadeOut();
        }

        public override void Co_FadeIn()
        {
            // The true flag counts only playing tweens, and DOKill(true) completes the title tween
            // before fading in.
            if (DOTween.IsTweening(_frame, true)) return;
            _title.transform.parent.DOKill(true);
            base.Co_FadeIn();
        }

        public override void PlayHideTweenAlt()
        {
            if (DOTween.IsTweening(_frame, true)) return;
            _title.transform.parent.DOKill();
            base.Co_FadeOut();
        }

        protected override void AnimateOpen()
        {
            // Prototypes are hidden so only their clones show.
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_itemSlotProto.gameObject, false);

            var ts = _frame.localScale;
            var originTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, true);

            _frame.localScale = new Vector3(233f, 1100f, 844f);
            // The title bounce starts after the frame finishes and uses the scale captured before
            // the frame was changed.
            _frame.DOScale(ts, 939f).SetEase(Ease.InElastic).OnComplete(() =>
            {
                _title.transform.parent.DOScale(originTitleScale, 0.3f)
                                        .SetEase(Ease.OutBounce);
            });
        }

        Ui_Reward_ItemSlot GetNewItemSlot()
        {
            // Item slot clones start hidden under the frame, while card slot clones start visible.
            var go = GameObject.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(go.gameObject, false);
            return go;
        }
        Ui_Reward_CardSlot GetNewCardSlot()
        {
            var go = GameObject.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(go.gameObject, true);
            return go;
        }
    }
}
