/*
 * Implements a skill that fires its effect at a chosen position, repeated once per attack. canCast
 * decides whether a target must be chosen. coCast is a coroutine. It fixes a facing direction and
 * runs the "start" routine once. It then loops for the attack count: each pass picks an origin
 * point, spawns the cast effect, runs the "cast" routine, and spawns a Game_CastObj wired to two
 * hit callbacks. It waits playTime between passes.
 */
namespace SoulsGame {
    public class Game_XSkill_CastPos : Game_XSkill {
        /// <summary>
        /// Reports TagRange as this skill's default tag.
        /// </summary>
        public override string defTag() {
            return TagRange;
        }

        /// <summary>
        /// Always reports the skill as a state skill, whatever the instance.
        /// </summary>
        public override bool isStateSkill(Game_XSkill_Inst inst) {
            return true;
        }

        public override object canCast(Game_XSkill_Inst inst, bool auto, UnityEngine.Vector3 ctrlDir) {
            // Index 1 of rCastTypeData names the targeting mode. Empty or "aimDir" needs no
            // target, so casting is always allowed. Any other mode returns targetChoose's result
            // unchanged.
            string castTarget = UnityExtensions.ReadOr<string>(inst.rCastTypeData, 1, "");
            if (UnityExtensions.IsEmpty(castTarget) || castTarget == "aimDir") {
                return true;
            }
            return targetChoose(inst, ctrlDir);
        }

        public override System.Collections.IEnumerator coCast(
            Game_XSkill_Inst inst,
            object autoTarget,
            UnityEngine.Vector3 ctrlDir,
            object evtData)
        {
            Game_XObj caster = inst.rCaster;
            UnityEngine.Vector3 posCaster = caster.transform.position;
            UnityEngine.Vector3 pos = posCaster;
            // With a Game_XObj target, pos moves to the target and the control direction is
            // replaced by the caster-to-target vector. Without one, pos stays at the caster and
            // ctrlDir is kept.
            if (autoTarget is Game_XObj) {
                var x = autoTarget as Game_XObj;
                pos = x.transform.position;
                UnityEngine.Vector3 dir = x.transform.position - caster.transform.position;
                ctrlDir = dir;
            }
            // Adds the skill's atkTimes value (default 1) to the caster's atkTimes stat, truncated
            // to int, with a floor of 1. For example, 2 plus a stat of -3.6 gives 2 + (-3) = -1,
            // which is raised to 1.
            int times = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.atkTimes, 1) + (int)CardDraw.CalcStat(caster, ModType.atkTimes, 0f), 1);
            // The default is 0.15 seconds, and the value never goes below 0.01.
            float playTime = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.playTime, 0.15f), 0.01f);

            UnityEngine.Vector3 orintDir = ctrlDir;
            // A zero vector cannot be normalized to a usable facing, so it falls back to up.
            if (orintDir.sqrMagnitude == 0) {
                orintDir = UnityEngine.Vector3.up;
            } else {
                orintDir.Normalize();
            }
            caster.Anchor = orintDir;

            int layer = caster.gameObject.layer;
            int cam = LayerUtil.ToLayerIndex(LayerKind.Team);
            // The camera is retargeted only for a caster on the Team layer using the "cast" type,
            // to a point 540 units ahead along the facing.
            if (layer == cam && inst.rCastType == "cast") {
                Game_CamMgr.Ins.NowLookAtObj = caster.transform.position + orintDir * 540f;
            }

            // Callback for a struck object. The hit count is read before RecordHit logs this hit.
            // It then spawns the hit effect scaled by rAoeFxScale, broadcasts "castHit" and shakes
            // the camera.
            var fnHit = new System.Action<Game_XObj, UnityEngine.Vector3, UnityEngine.Vector3>((hitOne, hitPos, hitDir) => {
                CombatUtil.hit(caster, hitOne, inst, hitPos, hitDir,
                    inst.GetHitCount(hitOne));
                inst.RecordHit(hitOne);
                Game_Fx hitFx = CardDraw.SpawnFx(inst.rHitFx, hitPos);
                if (hitFx != null) {
                    hitFx.Init(inst.rHitFx);
                    hitFx.transform.localScale *= inst.rAoeFxScale;
                }
                CombatUtil.BroadcastEvent(
                    "castHit",
                    (caster, hitOne, (object)inst, hitDir, hitPos));
                camShake(inst, "castHit");
            });

            // Callback for a block. It deals no hit but still broadcasts "castHit", plays a random
            // sound from rSndData.Item3, and spawns the end effect at the block point.
            var fnEnd = new System.Action<Game_XObj, UnityEngine.Vector3, UnityEngine.Vector3>((hitOne, hitPos, hitDir) => {
                CombatUtil.BroadcastEvent(
                    "castHit",
                    (caster, hitOne, (object)inst, hitDir, hitPos));
                UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(inst.rSndData.Item3, null), -1f, 1f);

                Game_Fx endFx = CardDraw.SpawnFx(inst.rEndFx, hitPos);
                if (endFx != null) {
                    endFx.Init(inst.rEndFx);
                    endFx.transform.localScale *= inst.rAoeFxScale;
                }
                camShake(inst, "castHit");
            });

            if (inst.rCastType == "cast") {
                caster.cvPlay(ActorAnimation.atkL);
            }
            // The start routine runs once, before any attack pass.
            yield return BuildCastRoutine(
                inst,
                "start",
                orintDir);

            camShake(inst, "start");

            var castFx = inst.rCastFx;
            var fx = inst.ConfigFx;
            _ = inst.rHitFx;

            for (int i = 0; i < times; i++) {
                // The caster can be destroyed while the coroutine waits, so each pass checks it
                // first.
                if (caster == null) {
                    yield break;
                }

                UnityEngine.Vector3 posObj = caster.transform.position;
                Game_XObj fxObj = null;
                // rExData[0] chooses the origin. "posTarget" uses the target's position when
                // present. "posEvt" requires evtData to be the five-item tuple and takes the
                // position from Item5. In both cases the chosen object is later skipped by the
                // cast object.
                if (UnityExtensions.HasItems<string>(inst.rExData)) {
                    string method = inst.rExData[0];
                    switch (method) {
                        case "posTarget":
                            var one = autoTarget as Game_XObj;
                            if (one != null) {
                                posObj = one.transform.position;
                            }
                            fxObj = one;
                            break;
                        case "posEvt":
                            var resValue = (System.ValueTuple<
                                    Game_XObj,
                                    Game_XObj,
                                    object,
                                    UnityEngine.Vector3,
                                    UnityEngine.Vector3>)
                                evtData;
                            var one2 = resValue.Item2;
                            posObj = resValue.Item5;
                            fxObj = one2;
                            break;
                    }
                    // Index 1 "rand" offsets the origin by a distance read from indices 2 and 3.
                    // Index 4 "checkBlock" routes the offset point through CircleCastHitPoint with
                    // 8f instead of using it directly.
                    if (UnityExtensions.ReadOr<string>(inst.rExData, 1, null) == "rand") {
                        var data = inst.rExData;
                        float minDist = UnityExtensions.ReadOr<float>(data, 2, 0f);
                        data = inst.rExData;
                        float maxDist = UnityExtensions.ReadOr<float>(data, 3, 80f);
                        bool checkBlock = UnityExtensions.ReadOr<string>(inst.rExData, 4, "") == "checkBlock";
                        // With no entries after "rand", minDist is 0 and maxDist is 80.
                        UnityEngine.Vector3 newOri = posObj + UnityExtensions.RotateAroundZ(UnityEngine.Vector3.up, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(minDist, maxDist);
                        if (checkBlock) {
                            posObj = CardDraw.CircleCastHitPoint(posObj, newOri, 8f);
                        } else {
                            posObj = newOri;
                        }
                    }
                }
                // The cast effect appears at the origin and is turned to the facing.
                var obj = CardDraw.SpawnFx(castFx, posObj);
                if (obj != null) {
                    obj.Init(castFx);
                    obj.setDir(orintDir);
                }

                yield return BuildCastRoutine(
                    inst,
                    "cast",
                    orintDir);

                camShake(inst, "cast");
                // Plays a random sound from rSndData.Item2 on every pass.
                UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(inst.rSndData.Item2, null), -1f, 1f);

                // ConfigFx must carry a Game_CastObj. It is initialised with pos, the target or
                // caster position taken before the loop, not the per-pass origin.
                var fx2 = CardDraw.SpawnFx(fx, posObj);
                if (fx2 != null) {
                    fx2.Init(fx);
                    Game_CastObj cast2 = fx2.GetComponent<Game_CastObj>();
                    cast2.init(inst, pos);
                    cast2.addSkipObj(fxObj);
                    cast2.OnCast = fnHit;
                    cast2.OnBlock = fnEnd;
                }
                // playTime is already at least 0.01, so exactly 0.01 waits one frame instead of a
                // timed delay.
                if (playTime > 0.01f) {
                    yield return new UnityEngine.WaitForSeconds(playTime);
                } else {
                    yield return null;
                }
            }
        }
    }
}
