/*
 * Casts a leap card skill as a coroutine. The caster slides along a straight ground line from
 * where it stands to the aimed point while a curve lifts only its image, then the landing hits
 * targets around that point. Hit radius, leap duration and leap height come from CardDraw.CalcStat
 * on the card, each given a default argument. A cast effect and sound play at the start, a hit
 * effect and sound play on landing, and onEnd runs last.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

//突进
namespace SoulsGame
{

    public class Game_CardSkill_Jump : Game_CardSkill
	{
        public override IEnumerator coCast(Save_Card card, UnityEngine.Vector3 aimPos, Action onEnd)
        {
            UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
            Game_XObj caster = GameFlow.Context;

            Json_CardSkill cs = card._cardSkill;

            UnityEngine.Vector3 targetPos = CardDraw.ToPosition(aimPos);

            // The default radius is twice the caster's collider radius, so a collider radius of
            // 0.5 gives 1.
            float hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, caster.ColliderRadius * 2f);

            float jumpDuration = CardDraw.CalcStat(card, SkillParam.playTime, 0.62f);

            float jumpHeight = CardDraw.CalcStat(card, SkillParam.flySpeed, 320f);

            UnityEngine.Vector3 dir = targetPos - caster.transform.position;
            // Zeroing z keeps the direction in the XY plane. If the target is the caster's own
            // position, Normalize leaves a zero vector.
            dir.z = 0;
            dir.Normalize();

            Game_CamMgr.Ins.NowLookAtObj = targetPos;

            UnityEngine.Vector3 startPos = caster.transform.position;


            Game_Fx fx = CardDraw.SpawnFx(cs.rFxCast, startPos);
            if (fx != null)
            {
                fx.setDir(dir);
                fx.Init(cs.rFxCast);
            }


            UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(cs.rSndData.Item2, null), -1f, 1f);

            // 突进动画
            UnityEngine.Vector3 localOffset = UnityEngine.Vector3.zero;

            // The getter always returns 0, so the tweened value runs linearly from 0 to 1 over
            // jumpDuration. At 0.5 the caster is halfway along, and the image is lifted by the
            // curve's value there times jumpHeight: a curve value of 0.5 with the 320 default
            // gives 160.
            DG.Tweening.TweenSettingsExtensions.SetEase(DG.Tweening.DOTween.To(
                () => {
                    return 0f;
                },
                (float val) => {
                    UnityEngine.Vector3 pos = UnityEngine.Vector3.Lerp(startPos, targetPos, val);

                    // 跳跃略向后上方抛物线拉伸
                    float hValue = Cfg_BasePfb.Inst._curve._para.Evaluate(val);
                    // Height goes on the image's local offset, so the transform stays on the ground
                    // line and the shadow follows height.
                    localOffset.y = hValue * jumpHeight;

                    caster.transform.position = pos;
                    caster.ImageTransform.localPosition = localOffset;
                    caster.updateShadow(localOffset.y);
                },
                1f, jumpDuration),
                Ease.Linear);

            // The wait matches the tween length. The position is then set to exactly targetPos so
            // the landing does not depend on the tween's last frame.
            yield return new UnityEngine.WaitForSeconds(jumpDuration);

            caster.transform.position = targetPos;
            caster.updateShadow(0f);

            // The landing strikes the enemies within the card's hit radius.
            foreach (var hit in CardDraw.FindTargets(targetPos, dir, 0f, hitRadius, LayerUtil.ToLayerMask(LayerKind.team_1), null))
            {
                CombatUtil.hit(hit.Item1, card, hit.Item2, dir);
            }

            Game_Fx fx2 = CardDraw.SpawnFx(cs.rFxHit, targetPos);
            if (fx2 != null)
            {
                fx2.setDir(dir);
                fx2.Init(cs.rFxHit);
            }

            UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(cs.rSndData.Item3, null), -1f, 1f);

            // onEnd runs only after the hits, effect and sound, and is skipped when it is null.
            onEnd?.Invoke();
        }
    }
}
