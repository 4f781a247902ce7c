/*
 * Runs a charging dash: the caster moves frame by frame along an aimed direction and sweeps its
 * collider ahead on each step. The sweep collects drops, notifies objects on the caster's own
 * layer, bounces off scene and abyss colliders, and hits or passes through everything else. coCast
 * hands off to ChargeRoutine, which reads tuning from the skill data, plays the start routine and
 * then runs a timed loop until time runs out, the caster dies or its speed stat falls to nearly
 * zero. A per-object timestamp dictionary inside the loop spaces repeated touches and hits by
 * playTime. canCast picks a target with passBlock temporarily replaced, then asks CardDraw for a
 * movement direction.
 */
namespace SoulsGame
{
    using JsonFx.Json;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public partial class Game_XSkill_Charge : Game_XSkill
    {
        /// <summary>
        /// Written into passBlock by canCast for the duration of target choice, so both the "wall"
        /// and "abyss" checks match.
        /// </summary>
        static readonly string jjjijjjiiiiijiiijiijiijjiijjiijjijjjjijiijijiji = "wall,abyss";

        public override IEnumerator coCast(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object param)
        {
            // The param argument is not passed on; only the target and the control direction shape
            // the charge.
            return ChargeRoutine(inst, autoTarget, ctrlDir);
        }

        IEnumerator ChargeRoutine(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir) {
            var data = inst.rData;
            var caster = inst.rCaster;

            // A Vector3 target is used as the direction as is; a Game_XObj target gives a unit
            // vector from caster to target; any other value leaves ctrlDir unchanged.
            if( autoTarget is Vector3 ) {
                ctrlDir = (Vector3)autoTarget;
            }else{
                var target = autoTarget as Game_XObj;
                if( target != null ) {
                    ctrlDir = target.transform.position - caster.transform.position;
                    ctrlDir.Normalize();
                }
            }
            // The camera follows the caster only when it is on the Team layer and the cast type is
            // "cast".
            if( caster.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) && inst.rCastType == "cast" ) {
                Game_CamMgr.Ins.NowLookAtObj = caster.transform;
            }

            // Defaults when the data has no value: 2 s at full speed, 3 s of slowdown, no aim
            // error and 0.5 s between hits on one object. Aim error from the data and from caster
            // stats is summed, then clamped to at least 0.
            float
                chargeTime = UnityExtensions.GetModValue<SkillParam2>(data, SkillParam2.chargeTime, 2f),
                chargeEnd  = UnityExtensions.GetModValue<SkillParam2>(data, SkillParam2.chargeEnd, 3f),
                aimErr     = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(data, SkillParam2.aimError, 0f) + CardDraw.CalcStat(caster, ModType.aimError, 0f), 0f),
                playTime   = UnityExtensions.GetModValue<SkillParam2>(data, SkillParam2.playTime, 0.5f);
            // Below 1, the first enemy hit bounces the caster like a wall; at 1 or more, enemies
            // are hit and the caster keeps going.
            int pierceCount = UnityExtensions.GetModValue<SkillParam2>(data, SkillParam2.pierce, 0) + (int)CardDraw.CalcStat(caster, ModType.pierce, 0f);
            string passBlock = UnityExtensions.GetModValue<SkillParam2>(data, SkillParam2.passBlock, "");
            // With "wall" set, scene and abyss colliders not tagged "roomBorder" are skipped
            // rather than bounced off; with "abyss" set, the abyss layer stays out of the mask.
            bool stopsAtWall = passBlock.Contains("wall");
            bool hitsAbyss = passBlock.Contains("abyss");

            System.Action<Game_XObj, Vector3, Vector3> onHit = ( hitOne, hitPos, hitDir ) => {
                // The hit count is read before RecordHit adds this hit.
                CombatUtil.hit(caster, hitOne, inst, hitPos, hitDir, inst.GetHitCount(hitOne));
                inst.RecordHit(hitOne);
                CardDraw.SpawnFx(inst.rHitFx, hitPos)?.Init(inst.rHitFx);
                camShake(inst, "castHit");
            };

            var direction = ctrlDir;
            // Above 0.01, the direction is rotated about Z by the value ScaleVector returns for
            // the aim error.
            if( aimErr > 0.01 ) {
                direction = UnityExtensions.RotateAroundZ(direction, UnityExtensions.ScaleVector(aimErr));
            }

            var castFx = CardDraw.SpawnFx(inst.rCastFx, caster.transform.position);
            if( castFx != null ) {
                castFx.Init(inst.rCastFx);
                castFx.setDir(direction);
            }
            if( inst.rCastType == "cast" ) {
                caster.cvPlay(ActorAnimation.atkL);
            }

            // The dash begins only after the start routine finishes.
            yield return BuildCastRoutine(inst, "start", direction);

            camShake(inst, "start");

            var casterLayer = caster.gameObject.layer;
            var layerMask = LayerUtil.ToLayerMask(LayerKind.scene);
            if( !hitsAbyss ) {
                layerMask |= LayerUtil.ToLayerMask(LayerKind.abyss);
            }
            layerMask |= LayerUtil.ToLayerMask(LayerKind.Team);
            layerMask |= LayerUtil.ToLayerMask(LayerKind.team_1);
            // Only a caster on layer 8 adds the item layer, so item colliders can appear in its
            // sweeps.
            if( casterLayer == 8 ) {
                layerMask |= LayerUtil.ToLayerMask(LayerKind.item);
            }

            var hitTimes = new Dictionary<GameObject, float>(32);
            caster.showTrail(true);
            // With defaults this is 2 + 3 = 5 s; the last chargeEnd seconds form the slowdown
            // phase.
            float remainingTime = chargeTime + chargeEnd;

            while( remainingTime > 0f ) {
                if( caster == null || !caster.IsAlive() ) { yield break; }

                // Speed is read again every frame, so stat changes apply mid-charge. The scale is
                // 1 plus the speed stat; below 0.01 the charge ends after this frame and moves at
                // 0.01 of base speed.
                float
                    move = UnityExtensions.GetModValue<SkillParam2>(data, SkillParam2.chargeSpeed, 2000f),
                    moveSpeedScale = CardDraw.CalcStat(caster, ModType.speed, 0f) + 1f;
                if( moveSpeedScale < 0.01f ) { remainingTime = 0f; }

                move *= UnityExtensions.Max(moveSpeedScale, 0.01f);

                // The slide curve is sampled at remainingTime/chargeEnd, which falls from 1 toward
                // 0. For example, with chargeEnd 3 and 1.5 s left, it is sampled at 0.5.
                if( remainingTime < chargeEnd ) {
                    var charge_curve = Cfg_BasePfb.Inst._curve._slide.Evaluate( remainingTime/chargeEnd );
                    move *= charge_curve;
                }

                // At the default 2000 with a 0.016 s frame, the step is 32 units.
                var unitDis = move * Time.smoothDeltaTime;
                var pos0 = caster.transform.position;
                var pos1 = pos0 + direction * unitDis;
                RaycastHit2D[] hits;
                // Team-layer casters sweep a circle of their collider radius; others sweep a
                // square whose side is twice that radius.
                if( caster.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) ) {
                    hits = Physics2D.CircleCastAll(pos0, caster.ColliderRadius, direction, unitDis, layerMask);
                }else{
                    var boxs = caster.ColliderRadius*2f;
                    hits = Physics2D.BoxCastAll(pos0, new Vector2(boxs,boxs), 0f, direction, unitDis, layerMask );
                }

                if( hits.Length > 0 ) {
                    // The first pass only touches and does no damage. Layer 13 objects are
                    // collected, and same-layer Game_XObj objects get an "objTouch" event,
                    // throttled through hitTimes.
                    foreach( var hitOne in hits ) {
                        var guest = hitOne.collider.gameObject;
                        if( guest == caster.gameObject ) { continue; }

                        var gl = guest.layer;
                        if( gl == 13 ) {
                            CombatUtil.CollectDrop( guest );
                        }else if( casterLayer == gl ) {
                            var go = guest.GetComponent<Game_XObj>();
                            if( go != null ) {
                                hitTimes.TryGetValue( guest, out var lastAttackTime );
                                var now = Time.realtimeSinceStartup;
                                if( (now - lastAttackTime) < playTime ) { continue; } //个体没有cd时才能攻击
                                hitTimes[guest] = now;

                                CombatUtil.BroadcastEvent( "objTouch", (caster, go, (object)inst, caster.Anchor, go.transform.position) );
                            }
                        }
                    }

                    /////////对墙体无cd，可能一直被墙回弹
                    foreach( var hitOne in hits ) {
                        var guest = hitOne.collider.gameObject;
                        // The second pass handles bouncing and damage and skips the caster and
                        // item-layer colliders.
                        if( guest == caster.gameObject || guest.layer == LayerUtil.ToLayerIndex(LayerKind.item) ) { continue; }

                        var gl = guest.layer;
                        // crushAble objects are retagged and destroyed and still bounce the
                        // caster. A bounce puts the caster half a unit back from the hit centroid,
                        // reflects the direction off the normal and ends this pass.
                        if( gl == LayerUtil.ToLayerIndex(LayerKind.scene) || gl == LayerUtil.ToLayerIndex(LayerKind.abyss) ) {
                            if( guest.tag == "crushAble" ) {
                                guest.tag = "del";
                                ObjectUtil.SafeDestroy( guest );
                            }else if( stopsAtWall && guest.tag != "roomBorder" ) {
                                continue;
                            }
                            pos1 = hitOne.centroid;
                            pos1 -= direction * 0.5f;
                            direction = Vector3.Reflect( direction, hitOne.normal );
                            break;
                        }

                        // Objects on another layer that are not tagged "shieldBlock" take hits,
                        // spaced by playTime.
                        if( casterLayer != gl && guest.tag != "shieldBlock" ) {
                            hitTimes.TryGetValue( guest, out var lastAttackTime );
                            var now = Time.realtimeSinceStartup;
                            if( (now - lastAttackTime) < playTime ) { continue; } //个体没有cd时才能攻击
                            if( pierceCount < 1 ) {
                                onHit( guest.GetComponent<Game_XObj>(), hitOne.point, direction );
                                pos1 = hitOne.centroid;
                                pos1 -= direction * 0.5f;
                                direction = Vector3.Reflect( direction, hitOne.normal );

                                // A zero-length sweep from the frame start along the reflected
                                // direction; the target's timestamp is set only if it still
                                // overlaps the caster.
                                RaycastHit2D[] repeatCheck;
                                if( caster.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) ) {                //重复检测，避免跳到第二层了也没有判定
                                    repeatCheck = Physics2D.CircleCastAll(pos0, caster.ColliderRadius, direction, 0f, layerMask);
                                }else{
                                    var boxs = caster.ColliderRadius*2f;
                                    repeatCheck = Physics2D.BoxCastAll(pos0, new Vector2(boxs,boxs), 0f, direction, 0f, layerMask );
                                }

                                foreach( var again in repeatCheck ) {
                                    if( again.collider.gameObject == guest ) {
                                        hitTimes[guest] = now;
                                        break;
                                    }
                                }
                                break;
                            }
                            // When piercing, the timestamp is set before the hit, and the loop
                            // moves on to the next collider.
                            hitTimes[guest] = now;
                            onHit( guest.GetComponent<Game_XObj>(), hitOne.point, direction );
                        }
                    }
                }

                // Anchor follows the current direction, so facing tracks bounces; the position
                // passes through CardDraw.ToPosition before it is applied.
                caster.Anchor = direction;
                pos1 = CardDraw.ToPosition(pos1);
                caster.transform.position = pos1;
                // The timer uses smoothDeltaTime, the same value as the step length, so distance
                // and duration stay in step.
                remainingTime -= Time.smoothDeltaTime;

                CombatUtil.BroadcastEvent( "objMove", (caster, caster, (object)inst, caster.Anchor, pos1) );

                yield return null;
            }
            // The trail is hidden here only after the timed loop runs out.
            caster.showTrail(false);
        }

		public override string defTag () {
			return TagMelee;
		}

		public override bool isStateSkill(Game_XSkill_Inst inst)
		{
			return true;
		}

		public override object canCast(Game_XSkill_Inst inst, bool checkTarget, Vector3 ctrlDir)
		{
			// Without a target check the skill can always be cast.
			if (!checkTarget)
			{
				return true;
			}
			string p = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.passBlock, "");
			// The original passBlock is restored right after targetChoose, so the charge itself
			// still uses the data's own value.
			UnityExtensions.SetModValue<SkillParam2>(inst.rData, SkillParam2.passBlock, jjjijjjiiiiijiiijiijiijjiijjiijjijjjjijiijijiji);
			Game_XObj b = targetChoose(inst, ctrlDir) as Game_XObj;
			UnityExtensions.SetModValue<SkillParam2>(inst.rData, SkillParam2.passBlock, p);
			// The cast to UnityEngine.Object makes the comparison use Unity's null check, which
			// also treats destroyed objects as null.
			if ((Object)b == (Object)null)
			{
				return null;
			}
			float s = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.chargeSpeed, 2000f);
			float c = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.chargeTime, 2f);
			// Reach is speed times charge time, capped at 4000; the defaults give 2000 × 2 = 4000.
			float g = s * c;
			string o = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.passBlock, "");
			bool l = o.Contains("wall");
			bool r = o.Contains("abyss");
			return CardDraw.FindMoveDirection(inst.rCaster, b, UnityExtensions.Min(g, 4000f), inst.rCaster.ColliderRadius, l, r, 120);
		}
    }
}
