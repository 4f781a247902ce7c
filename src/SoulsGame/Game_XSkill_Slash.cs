/*
 * Performs a melee attack of one or more slashes toward an automatically chosen target. Each slash
 * spawns an effect that sweeps across the slash direction over the play time. Halfway through the
 * sweep, it hits every opposing object in the range band that lies within half the sweep width. It
 * then waits out the remaining half before the next slash. Stats come from the skill data, with
 * the caster's modifiers added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


namespace SoulsGame
{
    public class Game_XSkill_Slash : Game_XSkill
    {
        /// <summary>
        /// When true, every slash sweeps in the same randomly chosen rotation; otherwise the
        /// rotation flips after each slash.
        /// </summary>
        [SerializeField] bool _keepStartDir = false;

        public override string defTag() { return TagMelee; }
        public override object canCast(Game_XSkill_Inst inst, bool isDown, Vector3 targetPos) { return targetChoose(inst, targetPos); }
        public override bool isStateSkill(Game_XSkill_Inst inst) { return true; }
        public override IEnumerator coCast(Game_XSkill_Inst inst, object autoTarget, Vector3 targetPos, object data) {
            var skillArea = inst.rCaster;
            var tar = autoTarget as Game_XObj;
            // Adds the caster's atkTimes modifier to the skill value and floors the result at 1,
            // so a data value of 2 with a modifier of -3 gives max(-1, 1) = 1 slash.
            var atkTimes = UnityExtensions.Max(UnityExtensions.GetModValue(inst.rData, SkillParam2.atkTimes, 1) + (int)CardDraw.CalcStat(skillArea, ModType.atkTimes, 0f), 1);
            var timestep = UnityExtensions.Max(UnityExtensions.GetModValue(inst.rData, SkillParam2.playTime, .15f), .01f);
            var arc = UnityExtensions.Max(UnityExtensions.GetModValue(inst.rData, SkillParam2.aimError, 20f) + CardDraw.CalcStat(skillArea, ModType.aimError, 0f), 0f);
            var range = UnityExtensions.GetModValue(inst.rData, SkillParam2.range, 48f);
            var rangeMin = UnityExtensions.GetModValue(inst.rData, SkillParam2.rangeMin, 0f);
            // The floor of 1 applies before the caster modifier is added, so a negative modifier
            // can still bring the result below 1.
            var hitRadius = UnityExtensions.Max(UnityExtensions.GetModValue(inst.rData, SkillParam2.hitRadius, 8f), 1f) + CardDraw.CalcStat(skillArea, ModType.hitRadius, 0f);
            var hitRadiusHalf = hitRadius * .5f;
            var atkTarget = skillArea != null ? skillArea : GameFlow.Context;
            var π0 = tar.transform.position;
            var atkDir = π0 - atkTarget.transform.position;
            // If the target stands exactly on the attacker, the zero vector cannot be normalized,
            // so Vector3.up is used instead.
            if (atkDir.sqrMagnitude == 0) { atkDir = Vector3.up; }
            else { atkDir.Normalize(); }
            var startClockwise = Random.Range(0, 2) == 1;
            var fxConfig = inst.ConfigFx;
            for (var step = 0; step < atkTimes; ++step) {
                var slashDir = UnityExtensions.RotateAroundZ(atkDir, UnityExtensions.ScaleVector(arc));
                var fx = CardDraw.SpawnFx(fxConfig, atkTarget.transform);
                fx.Init(fxConfig);
                // The effect starts hitRadiusHalf to one side and then rotates by the full
                // hitRadius the other way, which centres the sweep on slashDir. For example, 8
                // sweeps from +4 to -4.
                fx.setDir(UnityExtensions.RotateAroundZ(slashDir, startClockwise ? hitRadiusHalf : -hitRadiusHalf));
                fx.transform.localPosition = Vector3.zero;
                fx.transform.DOLocalRotate(new Vector3(0f, 0f, startClockwise ? -hitRadius : hitRadius), timestep, RotateMode.LocalAxisAdd)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        if (fx != null) { ObjectUtil.SafeDestroy(fx.gameObject); }
                    });
                // Damage lands at the sweep's midpoint.
                yield return new WaitForSeconds(timestep * .5f);

                // The attacker can be destroyed during the wait, so any remaining slashes are
                // abandoned.
                if (atkTarget == null) { yield break; }
                var selfPos = atkTarget.transform.position;
                // Hits the opposite team: an attacker on the Team layer targets team_1, and any
                // other attacker targets Team.
                var selfTeam = atkTarget.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
                foreach (var (hitOne, dir) in CardDraw.FindTargets(selfPos, (rangeMin, range), selfTeam, HitChecker)) {
                    CombatUtil.hit(skillArea, hitOne, inst, dir, slashDir, inst.GetHitCount(hitOne));
                    inst.RecordHit(hitOne);
                    CardDraw.SpawnFx(inst.rHitFx, hitOne.transform.position)?.Init(inst.rHitFx);
                }
                yield return new WaitForSeconds(timestep * .5f);

                if (!_keepStartDir) { startClockwise = !startClockwise; }

                // This local function captures the current slash's selfPos and slashDir.
                bool HitChecker(Game_XObj target) {
                    Vector3 toTarget = target.transform.position - selfPos;
                    // Flattening z compares directions in the XY plane, the plane the slashes
                    // rotate in.
                    toTarget.z = 0;
                    if (Vector3.Angle(toTarget, slashDir) > hitRadiusHalf) { return false; }
                    return true;
                }
            }
        }
    }
}
