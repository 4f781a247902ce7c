/*
 * Runs a charge skill as a coroutine that moves the caster in a straight line for up to three
 * seconds, one step per frame. Each frame a circle cast along the step first collects items and
 * reports same-layer touches, then resolves walls and enemies in hit order. Walls and abyss bounce
 * the caster back or reflect its path, and enemies take damage once each until the pierce count
 * runs out. Either event cuts the remaining time to a one-second slowdown that follows a curve,
 * after which the trail is hidden and onEnd fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
    /// <summary>
    /// 特技卡技能：冲锋。
    /// 释放者朝瞄准方向冲刺，沿途击中敌方并消耗穿透次数；
    /// 撞到场景或深渊层时反弹或反向，可破坏物会被撞碎；
    /// 最后一段时间按曲线减速直至停止。
    /// </summary>
    public class Game_CardSkill_Charge : Game_CardSkill
    {
        [SerializeField]
        private RefAudioClip _hitWallSnd;

        public override IEnumerator coCast(Save_Card card, Vector3 aimPos, Action onEnd)
        {
            UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
            Game_XObj owner = GameFlow.Context;
            Vector3 toAim = aimPos - owner.transform.position;
            Game_CamMgr.Ins.NowLookAtObj = owner.transform;
            Json_CardSkill cardSkill = card._cardSkill;
            // Pierce is how many distinct enemies the charge damages before it stops; with 1, the
            // first enemy hit ends full-speed movement.
            int pierce = (int)CardDraw.CalcStat(card, SkillParam.pierce, 0f);
            // The passBlock thresholds differ: above 1 the caster moves on through breakable walls
            // and reflects off others, below 2 it reverses off walls, and below 1 it also reverses
            // off the last pierced enemy.
            int passBlock = (int)CardDraw.CalcStat(card, SkillParam.passBlock, 0f);
            float speed = CardDraw.CalcStat(card, SkillParam.flySpeed, 4000f);
            Vector3 dir = toAim;
            owner.Anchor = toAim;
            dir.z = 0f;
            // A zero aim offset has no direction to normalize, so the charge falls back to
            // straight up.
            if (dir.sqrMagnitude == 0f)
            {
                dir = Vector3.up;
            }
            else
            {
                dir.Normalize();
            }

            // Shared by every enemy hit; the hit effect is only set up when spawning returns one.
            Action<Game_XObj, Vector3, Vector3> onHit = (hitOne, hitPos, hitDir) =>
            {
                CombatUtil.hit(hitOne, card, hitPos, hitDir);
                Game_Fx hitFx = CardDraw.SpawnFx(cardSkill.rFxHit, hitPos);
                hitFx?.setDir(hitDir);
                if (ReferenceEquals(hitFx, null))
                {
                    return;
                }
                hitFx.Init(cardSkill.rFxHit);
            };

            Game_Fx castFx = CardDraw.SpawnFx(cardSkill.rFxCast, owner.transform.position);
            if (castFx != null)
            {
                castFx.Init(cardSkill.rFxCast);
                castFx.setDir(dir);
            }

            int ownLayer = owner.gameObject.layer;
            int mask = LayerUtil.ToLayerMask(LayerKind.scene);
            mask |= LayerUtil.ToLayerMask(LayerKind.abyss);
            mask |= LayerUtil.ToLayerMask(LayerKind.Team);
            mask |= LayerUtil.ToLayerMask(LayerKind.team_1);
            if (ownLayer == 8)
            {
                mask |= LayerUtil.ToLayerMask(LayerKind.item);
            }

            // Keeps each object from being damaged twice in one cast and stops touch events for
            // objects already hit.
            HashSet<GameObject> hitSet = new HashSet<GameObject>();
            owner.showTrail(true);
            float timeLeft = 3f;
            float slowTime = 1f;

            while (timeLeft > 0f)
            {
                // During the final second the configured speed is replaced by 800 scaled by the
                // slide curve, sampled from 1 down to 0 as timeLeft runs out.
                if (timeLeft < slowTime)
                {
                    speed = 800f;
                    float factor = Cfg_BasePfb.Inst._curve._slide.Evaluate(timeLeft / slowTime);
                    speed *= factor;
                }

                // Step length grows with speed, so at the default 4000 with a frame delta of 0.016
                // the cast covers 64 units.
                float step = speed * Time.smoothDeltaTime;
                Vector3 from = owner.transform.position;
                Vector3 next = from + dir * step;
                RaycastHit2D[] hits = Physics2D.CircleCastAll(from, owner.ColliderRadius, dir, step, mask);
                if (hits.Length != 0)
                {
                    // This pass runs over every hit before the next pass can stop early, so items
                    // and touches anywhere along the step are handled even when a wall blocks the
                    // move.
                    foreach (RaycastHit2D hit in hits)
                    {
                        GameObject go = hit.collider.gameObject;
                        if (go == owner.gameObject)
                        {
                            continue;
                        }
                        int layer = go.layer;
                        if (layer == LayerUtil.ToLayerIndex(LayerKind.item))
                        {
                            CombatUtil.CollectDrop(go);
                        }
                        else if (ownLayer == layer)
                        {
                            Game_XObj other = go.GetComponent<Game_XObj>();
                            if (other != null && !hitSet.Contains(go))
                            {
                                CombatUtil.BroadcastEvent("objTouch", (owner, other, (object)cardSkill, owner.Anchor, other.transform.position));
                            }
                        }
                    }

                    foreach (RaycastHit2D hit in hits)
                    {
                        GameObject go = hit.collider.gameObject;
                        if (go == owner.gameObject || go.layer == LayerUtil.ToLayerIndex(LayerKind.item))
                        {
                            continue;
                        }
                        int layer = go.layer;
                        if (layer == LayerUtil.ToLayerIndex(LayerKind.scene) || layer == LayerUtil.ToLayerIndex(LayerKind.abyss))
                        {
                            // A breakable wall is destroyed on contact; only with passBlock above
                            // 1 does the charge carry on through it, otherwise it still bounces.
                            if (go.tag == "crushAble")
                            {
                                go.tag = "del";
                                ObjectUtil.SafeDestroy(go);
                                if (passBlock > 1)
                                {
                                    continue;
                                }
                            }
                            // Only the first collision during full speed shakes the camera and
                            // plays the wall sound, since timeLeft is already capped afterwards.
                            if (timeLeft > slowTime)
                            {
                                timeLeft = slowTime;
                                Game_CamMgr.Ins.hitShake(0.382f, 8f, 18);
                                UnityExtensions.PlaySound(_hitWallSnd.rResName, -1f, 1f);
                            }
                            // The caster is placed half a unit back from the cast centroid so it
                            // does not end inside the wall.
                            next = hit.centroid;
                            next -= dir * 0.5f;
                            if (passBlock < 2)
                            {
                                dir = -dir;
                                break;
                            }
                            dir = Vector3.Reflect(dir, hit.normal);
                            break;
                        }

                        // No enemy is damaged once the slowdown has begun, because slowTime is one
                        // second.
                        if (ownLayer != layer && go.tag != "shieldBlock" && !hitSet.Contains(go) && !(timeLeft < 1f))
                        {
                            onHit(go.GetComponent<Game_XObj>(), hit.point, dir);
                            hitSet.Add(go);
                            pierce--;
                            if (pierce < 1)
                            {
                                if (timeLeft > slowTime)
                                {
                                    timeLeft = slowTime;
                                    if (passBlock < 1)
                                    {
                                        Game_CamMgr.Ins.hitShake(0.382f, 8f, 18);
                                    }
                                }
                                // With passBlock of 0 the caster stops at the last pierced enemy
                                // and turns back; otherwise it keeps going through.
                                if (passBlock < 1)
                                {
                                    next = hit.centroid;
                                    next -= dir * 0.5f;
                                    dir = -dir;
                                    break;
                                }
                            }
                        }
                    }
                }

                owner.Anchor = dir;
                next = CardDraw.ToPosition(next);
                owner.transform.position = next;
                // Time is reduced after moving, so a collision that sets timeLeft to one second
                // still loses this frame's delta.
                timeLeft -= Time.smoothDeltaTime;
                // A move event is sent every frame with the new position, including frames with no
                // hits.
                CombatUtil.BroadcastEvent("objMove", (owner, owner, (object)cardSkill, owner.Anchor, next));
                yield return null;
            }

            owner.showTrail(false);
            onEnd?.Invoke();
        }
    }

}
