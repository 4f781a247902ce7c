/*
 * Casts a card skill toward a found target, or toward the aimed point when none is found, after
 * turning the caster to face it. A start animation plays once, then a cycle repeats atkTimes
 * times: cast effect, cast animation, sound, and a projectile effect whose Game_CastObj reports
 * back through the local OnHit and OnHitEnd. onEnd runs after the last cycle, but not when the
 * caster is gone mid-loop.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SoulsGame {

public class Game_CardSkill_CastPos : Game_CardSkill{
    public override IEnumerator coCast(Save_Card card, Vector3 aimPos, Action onEnd){
        string mirrorEnemy = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
        Game_XObj target = FindTarget(mirrorEnemy, aimPos);
        // The static is set even when no target was found, so it can hold null.
        Game_CardSkill.FallbackTarget = target;

        Game_XObj caster = GameFlow.Context;

        Vector3 targetPos = (target != null) ? target.transform.position : aimPos;
        var cardSkill = card._cardSkill;
        cardSkill.GetCmdAndData(card._lv);

        // The loop runs while i is below this float, so a value of 2.5 gives three casts (i = 0,
        // 1, 2).
        float atkTimes = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.atkTimes, 1f), 1f);
        float hitInterval = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.playTime, 0.15f), 0.01f);

        Vector3 dir = targetPos - caster.transform.position;
        // Flattening z keeps the facing in the XY plane; a target at the caster's position yields
        // a zero vector, which falls back to up.
        dir.z = 0;
        dir.Normalize();

        if (dir.sqrMagnitude == 0f) dir = Vector3.up;
        else dir.Normalize();

        caster.Anchor = dir;


        yield return CastAnimation(card, "start", dir);

        void OnHit(Game_XObj hitOne, Vector3 hitPos, Vector3 hitDir) {
            CombatUtil.hit(hitOne, card, hitPos, hitDir);

            var hitFx = CardDraw.SpawnFx(cardSkill.rFxHit, hitPos);
            if (hitFx != null) {
                hitFx.Init(cardSkill.rFxHit);
            }
            CombatUtil.BroadcastEvent("castHit", (caster, hitOne, (object)cardSkill, hitDir, hitPos));
        }
        // Wired to OnBlock: it broadcasts the same event as a hit but deals no damage, and it
        // plays the end sound and effect instead.
        void OnHitEnd(Game_XObj hitOne, Vector3 hitPos, Vector3 hitDir) {   //结束
            CombatUtil.BroadcastEvent("castHit", (caster, hitOne, (object)cardSkill, hitDir, hitPos));

            UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(cardSkill.rSndData.Item3, null), -1f, 1f);
            var fx = CardDraw.SpawnFx(cardSkill.rFxEnd, CardDraw.ToPosition(hitPos));
    
            if (fx != null) {
                fx.Init(cardSkill.rFxEnd);
            }
        }
        

        var rFxCast = cardSkill.rFxCast;
        var rFx = cardSkill.rFx;

        for(var i = 0; i < atkTimes; i ++){
            //攻击特效
            if (caster == null) yield break;

            Vector3 casterPos = caster.transform.position;
            Game_Fx castFx = CardDraw.SpawnFx(rFxCast, casterPos);
            if (castFx != null) {
                castFx.Init(rFxCast);
                castFx.setDir(dir);
            }

            yield return CastAnimation(card, "cast", dir);


            UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(cardSkill.rSndData.Item2, null), -1f, 1f);
            var fxObj = CardDraw.SpawnFx(rFx, CardDraw.ToPosition(caster.transform.position));

            if (fxObj != null){
                fxObj.setDir(dir);
                fxObj.Init(rFx);

                var castObj = fxObj.GetComponent<Game_CastObj>();
                if (castObj != null) {
                    // targetPos is fixed before the loop, so every projectile aims at the same
                    // point even if the target moves.
                    castObj.Init(card, targetPos);

                    castObj.OnCast = OnHit;
                    castObj.OnBlock = OnHitEnd;
                }
            }
            

            // This wait also follows the final cast, so onEnd fires one interval after it.
            yield return new WaitForSeconds(hitInterval);
        }

        onEnd?.Invoke();
    }

}

}
