/*
 * Casts a leaping area attack. Over playTime seconds the caster moves in a straight line from its
 * position to the aimed point, while its skillHitPoint is lifted by a curve scaled by a jump
 * height and a trailing effect follows it. Input is locked and the caster's hitbox is disabled for
 * the whole leap. On landing, a circle check at the target collects item drops and hits every
 * other team_1 object found. It then shakes the camera, restores input and the hitbox, spawns the
 * impact effect and calls onEnd.
 */
namespace SoulsGame
{
    using DG.Tweening;
    using System.Collections;
    using UnityEngine;

    public class Game_CardSkill_SkyFall : Game_CardSkill
    {
        public override IEnumerator coCast(Save_Card card, Vector3 aimPos, System.Action onEnd)
        {
            UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
            Game_XObj caster = GameFlow.Context;
            Json_CardSkill skill = card._cardSkill;
            Vector3 targetPos = CardDraw.ToPosition(aimPos);
            Game_CamMgr.Ins.NowLookAtObj = targetPos;
            Ui_Loading.InputLocked = true;
            ((Behaviour)caster.hitbox).enabled = false;
            float hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 80f);
            float playTime = CardDraw.CalcStat(card, SkillParam.playTime, 1f);
            // The flySpeed parameter (default 3240) is used here as the peak height that scales
            // the curve's output.
            float jumpHeight = CardDraw.CalcStat(card, SkillParam.flySpeed, 3240f);
            Vector3 dir = targetPos - caster.transform.position;
            // Zeroing z keeps the direction in the 2D plane before normalizing, so the effects and
            // hit direction ignore depth.
            dir.z = 0f;
            dir.Normalize();
            UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(skill.rSndData.Item2, null), -1f, 1f);
            System.Action<Game_XObj, Vector3, Vector3> onHit = delegate(Game_XObj hitOne, Vector3 hitPos, Vector3 hitDir)
            {
                CombatUtil.hit(hitOne, card, hitPos, hitDir);
            };
            Vector3 startPos = caster.transform.position;
            Vector3 imgPos = caster.skillHitPoint.localPosition;
            Game_Fx chaseFx = CardDraw.SpawnFx(skill.rFx, startPos);
            chaseFx?.setDir(dir);
            chaseFx?.Init(skill.rFx);
            // val runs linearly from 0 to 1 over playTime. At val 0.5 the caster is halfway to the
            // target and its hit point sits curve(0.5) times jumpHeight above the ground line.
            DOTween.To(() => 0f, val =>
            {
                Vector3 pos = Vector3.Lerp(startPos, targetPos, val);
                imgPos.y = Cfg_BasePfb.Inst._curve._para.Evaluate(val) * jumpHeight;
                caster.skillHitPoint.localPosition = imgPos;
                caster.updateShadow(imgPos.y);
                caster.transform.position = pos;
                if (chaseFx != null)
                {
                    chaseFx.transform.position = caster.skillHitPoint.position;
                }
            }, 1f, playTime).SetEase(Ease.Linear);
            yield return new WaitForSeconds(playTime);

            // The values are snapped to their landed state so the caster ends exactly at
            // targetPos, whatever the tween's last step set.
            caster.skillHitPoint.localPosition = Vector3.zero;
            caster.updateShadow(0f);
            caster.transform.position = targetPos;
            chaseFx?.fadeOut();
            UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(skill.rSndData.Item3, null), -1f, 1f);
            // A zero cast distance turns this into an overlap test of radius hitRadius (default
            // 80) around targetPos.
            foreach (RaycastHit2D h in Physics2D.CircleCastAll(targetPos, hitRadius, dir, 0f, LayerUtil.ToLayerMask(LayerKind.team_1) | LayerUtil.ToLayerMask(LayerKind.item)))
            {
                GameObject g = h.collider.gameObject;
                // The caster itself is skipped so the landing never hits the one casting it.
                if (g == caster.gameObject)
                {
                    continue;
                }
                if (g.layer == LayerUtil.ToLayerIndex(LayerKind.item))
                {
                    CombatUtil.CollectDrop(g);
                }
                else
                {
                    onHit(g.GetComponent<Game_XObj>(), h.point, dir);
                }
            }
            Game_CamMgr.Ins.hitShake(1f, 8f, 18);
            Ui_Loading.InputLocked = false;
            ((Behaviour)caster.hitbox).enabled = true;
            Game_Fx f = CardDraw.SpawnFx(skill.rFxHit, targetPos);
            f?.setDir(dir);
            f?.Init(skill.rFxHit);
            onEnd?.Invoke();
        }
    }
}
