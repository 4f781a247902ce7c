/*
 * Casts a card skill as one or more volleys of projectiles fired from the caster toward an aimed
 * point. Stats read from the card set the number of volleys, the projectiles per volley, the
 * spread angle, the delay between volleys and the hit radius. Each projectile that has a
 * Game_CastObj reports both hits and blocks to the local OnHit function, which applies damage and
 * spawns effects. onEnd runs after the last volley.
 */
using System;
using System.Collections;
using UnityEngine;
namespace SoulsGame
{
    public class Game_CardSkill_CastDir : Game_CardSkill
    {
        public override IEnumerator coCast(
            Save_Card card, Vector3 aimPos, Action onEnd)
        {
            // The second entry of the cast type data decides which layer an area hit searches, and
            // defaults to an empty string.
            string chooseTargetType = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
            Game_XObj caster = GameFlow.Context;
            Vector3 realDir = aimPos - caster.transform.position;
            Json_CardSkill cardSkill = card._cardSkill;
            cardSkill.GetCmdAndData(card._lv);

            // Each stat is read with a default and then floored, so a card without these entries
            // still fires at least one volley.
            float atkTimes = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.atkTimes, 1f), 1f);
            float playTime = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.playTime, 0.15f), 0.01f);
            float aimError = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.aimError, 10f), 0f);
            float hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 0f);
            
            int flyCount = (int)UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.flySpread, 1f), 1f);
            float angle = UnityExtensions.Clamp(CardDraw.CalcStat(card, SkillParam.castAngle, 0f), 0f, 360f);
            float angleRot = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.castAngleRot, 0f), 0f);
            Vector3 aimDir = realDir;
            caster.Anchor = realDir;

            // Rotations happen around Z, so the direction is flattened to the XY plane; a zero
            // vector falls back to up so that Normalize never divides by zero.
            aimDir.z = 0;
            if (aimDir.sqrMagnitude == 0)
                aimDir = Vector3.up;
            else
                aimDir.Normalize();


            yield return this.CastAnimation(card, "start", aimDir);

            void OnHit(Game_XObj hitOne, Vector3 hitPos, Vector3 hitDir)
            {
                // A radius under 1 hits only the object that was struck; a larger radius hits
                // every target found within it.
                if (hitRadius < 1)
                {
                    CombatUtil.hit(hitOne, card, hitPos, hitDir);
                    Game_Fx fx = CardDraw.SpawnFx(cardSkill.rFxHit, hitPos);
                    fx?.setDir(hitDir);
                    fx?.Init(cardSkill.rFxHit);
                }
                else
                {
                    int ch = chooseTargetType.Contains("Ally") ? UnityExtensions.ToFlag(LayerKind.Team) : UnityExtensions.ToFlag(LayerKind.team_1);
                    foreach (var item in CardDraw.FindTargets(hitPos, hitDir, 0f, hitRadius, ch, null))
                    {
                        CombatUtil.hit(item.Item1, card, item.Item2, hitDir);
                    }
                    
                    UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(cardSkill.rSndData.Item3, null), -1f, 1f);
                    Game_Fx fx = CardDraw.SpawnFx(cardSkill.rFxHit, hitPos);
                    fx?.setDir(hitDir);
                    fx?.Init(cardSkill.rFxHit);

                }

                // Both branches broadcast castHit, but a hit with no target, such as a blocked
                // shot, also spawns the end effect.
                if (hitOne != null)
                {
                    CombatUtil.BroadcastEvent("castHit", (caster, hitOne, (object)cardSkill, hitDir, hitPos));
                }
                else
                {
                    CombatUtil.BroadcastEvent("castHit", (caster, hitOne, (object)cardSkill, hitDir, hitPos));
                    var hitFx = CardDraw.SpawnFx(cardSkill.rFxEnd, hitPos);
                    if (hitFx != null)
                        hitFx.Init(cardSkill.rFxEnd);
                }
            }

            Action<Game_XObj, Vector3, Vector3> hitCb = OnHit;
            // The spread is split evenly between projectiles, for example 60 degrees over 3 gives
            // a 20 degree step.
            float angleStep = angle / flyCount;
            var fxCast = cardSkill.rFxCast;
            var fxFly = cardSkill.rFx;

            // atkTimes is a float, so a value of 2.5 runs three volleys (i = 0, 1, 2).
            for (int i = 0; i < atkTimes; i++)
            {
                // If the caster is gone between volleys, the coroutine stops here and onEnd is not
                // invoked.
                if (caster == null)
                    yield break;

                //cast dir
                Vector3 castDir = UnityExtensions.RotateAroundZ(aimDir, UnityExtensions.ScaleVector(aimError));
                // Turns castDir to the first edge of the fan so the volley is centred on the aim.
                // For 3 projectiles the offset is 20 degrees, giving 20, 0 and -20. For 4
                // projectiles at 15 degrees the offset is 30 - 7.5 = 22.5, giving 22.5, 7.5, -7.5
                // and -22.5.
                if (flyCount > 1)
                {
                    var ed = angleStep * (flyCount >> 1);
                    if ((flyCount & 1) == 0)
                    {
                        ed -= angleStep * 0.5f; 
                    }

                    castDir = UnityExtensions.RotateAroundZ(castDir, ed);
                }
                
                //fx
                Vector3 pos = caster.transform.position;
                Game_Fx p = CardDraw.SpawnFx(fxCast, pos);
                if (p != null)
                {
                    p.Init(fxCast);
                    p.setDir(aimDir);
                }
                
                yield return this.CastAnimation(card, "cast", castDir);
                
                UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(cardSkill.rSndData.Item2, null), -1f, 1f);

                for (int s = 0; s < flyCount; s++)
                {
                    Game_Fx fly = CardDraw.SpawnFx(fxFly, caster.transform.position);
                    fly?.setDir(castDir);
                    fly?.Init(fxFly);
                    Game_CastObj castObj = (fly != null) ? fly.GetComponent<Game_CastObj>() : null;
                    if (castObj != null)
                    {
                        castObj.Init(card, castDir);
                        // Blocks and hits share one callback, so a block goes through the same
                        // damage and effect path.
                        castObj.OnCast = hitCb;
                        castObj.OnBlock = hitCb;
                    }
                    if (flyCount > 1)
                    {
                        castDir = UnityExtensions.RotateAroundZ(castDir, -angleStep);
                    }
                }

                yield return new WaitForSeconds(playTime);

                // The rotation adds up on aimDir, so each following volley turns further by
                // angleRot.
                if (angleRot > 0.01f)
                {
                    aimDir = UnityExtensions.RotateAroundZ(aimDir, angleRot);
                }
            }
            
            onEnd?.Invoke();
        }
    }
}
