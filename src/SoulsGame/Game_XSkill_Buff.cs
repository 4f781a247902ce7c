/*
 * Runs a buff skill: canCast picks a target through targetChoose, and coCast plays the cast and
 * applies buffs either to that one target or to everything found within a radius. coCast plays the
 * attack animation only for "cast" instances, waits for the "start" cast routine, shakes the
 * camera and plays a random sound, then branches on the hit radius. Buff strength adds the skill's
 * buffPierce to the caster's buffPierce stat, and the level is the caster's buffLv stat. Each
 * buffed target gets a hit effect, plus a red flash and shake when its layer differs from the
 * caster's.
 */
namespace SoulsGame
{
    using System.Collections;
    using UnityEngine;

    public class Game_XSkill_Buff : Game_XSkill
    {
        public override string defTag()
        {
            return typeBuff;
        }

        /// <summary>
        /// Only instances whose cast type is "cast" count as state skills; the same test gates the
        /// attack animation in coCast.
        /// </summary>
        public override bool isStateSkill(Game_XSkill_Inst inst)
        {
            return inst.rCastType == "cast";
        }

        public override object canCast(Game_XSkill_Inst inst, bool isAuto, Vector3 atuoPos)
        {
            return targetChoose(inst, atuoPos);
        }

        public override IEnumerator coCast(Game_XSkill_Inst inst, object autoTarget, Vector3 atuoPos, object evtData)
        {
            Game_XObj ta = inst.rCaster;

            if (inst.rCastType == "cast")
            {
                ta.cvPlay(ActorAnimation.atk);
            }

            // Yielding the nested routine holds the rest of coCast until the start phase has
            // finished.
            yield return BuildCastRoutine(inst, "start", Vector3.zero);

            camShake(inst, "start");

            //声音
            UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(inst.rSndData.Item2, null), -1f, 1f);

            // The radius is the skill's hitRadius plus the caster's hitRadius stat; for example 0
            // + 0.5 = 0.5 is below 1 and takes the single-target branch, while any sum of 1 or
            // more searches an area.
            var dis = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.hitRadius, 0f) + CardDraw.CalcStat(ta, ModType.hitRadius, 0f);

            if (dis < 1)
            {
                var fx1 = CardDraw.SpawnFx(inst.rCastFx, ta.transform.position);
                if (fx1 != null)
                {
                    fx1.Init(inst.rCastFx);
                }

                var target = autoTarget as Game_XObj;
                // The cast effect has already spawned at the caster, so a missing or dead target
                // ends the routine with visuals only.
                if (target == null || !target.IsAlive())
                {
                    yield break;
                }

                // A skill without buffPierce counts as 1, so with a caster stat of 0.5 the buffs
                // are applied with 1.5.
                float attack = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.buffPierce, 1f) + CardDraw.CalcStat(ta, ModType.buffPierce, 0f);
                int level = (int)CardDraw.CalcStat(ta, ModType.buffLv, 0f);
                inst.ApplyBuffs(null, ta, target, attack, level);

                var fx = CardDraw.SpawnFx(inst.rHitFx, target.transform.position);
                if (fx != null)
                {
                    fx.Init(inst.rHitFx);
                }

                // Targets on the caster's own layer are buffed without the red flash and shake.
                if (target.gameObject.layer != ta.gameObject.layer)
                {
                    target.flashColor(Color.red, 0.1f, 0.0166f);
                    target.hitShake(Vector2.one * 16f, 0.2f);
                }
            }
            else
            {
                var isCiclePos = false;
                var layerMask = 0;
                var pos = ta.transform.position;

                // The first entry picks the search centre: "posTarget" uses the target if there is
                // one, "posEvt" uses the fifth value of evtData, and any other value keeps the
                // caster's position; a non-empty second entry turns on circle mode.
                if (UnityExtensions.HasItems<string>(inst.rExData))
                {
                    var inst1 = inst.rExData[0];

                    switch (inst1)
                    {
                        case "posTarget":
                            var target = autoTarget as Game_XObj;
                            if (target != null)
                            {
                                pos = target.transform.position;
                            }
                            break;
                        case "posEvt":
                            object[] args = new object[5];
                            // The unboxing cast throws unless evtData holds exactly this
                            // five-value tuple.
                            var atrTuple = ((Game_XObj, Game_XObj, object, Vector3, Vector3))evtData;
                            args[0] = atrTuple.Item1;
                            args[1] = atrTuple.Item2;
                            args[2] = atrTuple.Item3;
                            args[3] = atrTuple.Item4;
                            args[4] = atrTuple.Item5;
                            pos = (Vector3)args[4];
                            break;
                    }

                    isCiclePos = UnityExtensions.HasText(UnityExtensions.ReadOr<string>(inst.rExData, 1, ""));
                }

                var fx1 = CardDraw.SpawnFx(inst.rCastFx, pos);
                if (fx1 != null)
                {
                    fx1.Init(inst.rCastFx);
                }

                //目标的层
                var target1 = autoTarget as Game_XObj;
                if (target1 != null)
                {
                    // With a target, only that target's layer is searched.
                    layerMask = 1 << target1.gameObject.layer;
                }
                else
                {
                    //多目标的默认与施法者阵营不一样
                    layerMask = ta.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) ?
                        LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
                }

                var attack = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.buffPierce, 1f) + CardDraw.CalcStat(ta, ModType.buffPierce, 0f);
                var level = (int)CardDraw.CalcStat(ta, ModType.buffLv, 0f);
                // Every object found within dis of pos is buffed, except the caster in circle
                // mode.
                var targets = CardDraw.FindTargets(pos, Vector3.up, 0, dis, layerMask, null);
                foreach (var item in targets)
                {
                    if (isCiclePos && item.Item1 == ta)//圆形的排除自己
                        continue;

                    inst.ApplyBuffs(null, ta, item.Item1, attack, level);
                    var fx = CardDraw.SpawnFx(inst.rHitFx, item.Item1.transform.position);
                    if (fx != null)
                    {
                        fx.Init(inst.rHitFx);
                    }

                    if (item.Item1.gameObject.layer != ta.gameObject.layer)
                    {
                        item.Item1.flashColor(Color.red, 0.1f, 0.0166f);
                        item.Item1.hitShake(Vector2.one * 16f, 0.2f);
                    }
                }
            }
        }
    }
}
