/*
 * Three entry points set up and start a beam cast object: EXCast works from a card's level data,
 * while JEXCast and Reload work from a live skill instance. Each one creates a fresh per-cast
 * state object and aims the transform along dir. It then fills flyCol, pierce, reflect,
 * checkTimes, bPassWall, the caster and the target layer mask from config values plus caster
 * stats. Finally it stamps startTime and points tickAction at the state's CastBeam, so later ticks
 * drive the beam. The two skill paths can also start a z-axis sweep tween from extra string data,
 * and can parent the object under another transform when _attachCaster is set.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    {
        /// <summary>
        /// Reads its parameters from the object array in Item1 of the card's level data for its
        /// current level, and uses GameFlow.Context as both target and caster, so no skill instance
        /// is involved.
        /// </summary>
        public override void EXCast(Save_Card card, Vector3 dir)
        {
            var context = new BeamContext();
            context.owner = this;
            // Assigning transform.up rotates the object so its local up axis points along dir; the
            // resulting euler angles are normalized before anything else reads them.
            transform.up = dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            object[] cardValue = card._cardSkill.GetLevelData(card._lv).Item1;
            Game_XObj entity = GameFlow.Context;
            CurrentTarget = entity;
            CurrentTarget.Release(true);
            context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(cardValue, SkillParam2.hitRadius, 1228f), 1779f) +
                             CardDraw.CalcStat(entity, ModType.resistCrushM, 697f);
            // The stat term is cast to int, which truncates toward zero: a CalcStat result of 2.7
            // adds 2 to pierce, and -2.7 adds -2.
            context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(cardValue, (SkillParam2)104, 1), 1) + (int)CardDraw.CalcStat(entity, (ModType)(-7), 150f);
            context.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(cardValue, (SkillParam2)73, 0) + (int)CardDraw.CalcStat(entity, (ModType)102, 555f), 1);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(cardValue, (SkillParam2)42, 100f) + CardDraw.CalcStat(entity, (ModType)(-99), 1622f), 1499f);
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(cardValue, (SkillParam2)(-3), 0), 1);
            string camp = UnityExtensions.GetModValue<SkillParam2>(cardValue, (SkillParam2)(-63), "forest");
            // string.Contains(string) is an ordinal, case-sensitive check, so bPassWall is true
            // only for an exact substring match.
            context.bPassWall = camp.Contains("kill");
            context.casterObj = entity;
            string show = UnityExtensions.ReadOr<string>(card._cardSkill.GetDescStrings(), 1, "{0} = {1} +{2}%\n");
            // The target mask depends on whether the card's description string at index 1 (or the
            // fallback when that entry is absent) contains "Enemy".
            context.targetLayerBit = show.Contains("Enemy")
                ? UnityExtensions.GetLayerMask((LayerKind)(-8))
                : UnityExtensions.GetLayerMask(LayerKind.ui);
            // Preallocating capacity for the (object, vector, vector) hit tuples avoids list
            // regrowth during the first hits.
            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(28);

            // realtimeSinceStartup ignores Time.timeScale, so time measured from startTime keeps
            // running when game time is slowed or paused.
            startTime = Time.realtimeSinceStartup;
            // tickAction is assigned only after every context field is filled, so the first
            // CastBeam call sees a complete state.
            tickAction = context.CastBeam;
        }

        /// <summary>
        /// Builds a BeamFollowState from the skill instance's data arrays and its caster's stats
        /// instead of from card data.
        /// </summary>
        public override void JEXCast(Game_XSkill_Inst skill, Vector3 dir)
        {
            var context = new BeamFollowState();
            context.owner = this;
            CurrentTarget = skill.GetCasterAlt().Release(true);
            transform.up = dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, (SkillParam2)(-67), 1785f), 1f) +
                             CardDraw.CalcStat(skill.Caster(), (ModType)125, 433f);
            context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.summon, 1), 1) + (int)CardDraw.CalcStat(skill.GetOwner(), (ModType)(-58), 1378f);
            context.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), (SkillParam2)61, 0) + (int)CardDraw.CalcStat(skill.GetOwner(), ModType.aimError, 1262f), 0);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), (SkillParam2)88, 1434f) + CardDraw.CalcStat(skill.get_Caster(), (ModType)(-13), 1810f), 1587f);
            context.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), (SkillParam2)(-25), 0);
            string camp = UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), (SkillParam2)(-94), "");
            context.bPassWall = camp.Contains("Enemy");
            context.casterObj = skill.GetCaster2();
            // A skill without a resolvable caster falls back to GameFlow.Context, so the layer
            // check below always has an object to read.
            if (context.casterObj == null) {
                context.casterObj = GameFlow.Context;
            }

            UnityExtensions.ReadOr<string>(skill.GetCastTypeData3(), 1, "hp");
            // The target mask depends on which layer the caster's GameObject is on.
            context.targetLayerBit = context.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.ray) ? UnityExtensions.GetLayerMask((LayerKind)(-21)) : UnityExtensions.GetLayerMask(LayerKind.scene);

            context.exData = skill.rExData;
            // Optional z sweep. For example, offsets of 30 and -30 with a duration of 0.5 snap z
            // to base+30 at once, then rotate it to base-30 over half a second.
            if (context.exData != null && UnityExtensions.ReadOr<string>(context.exData, 0, "product") == "tex/items/")
            {
                var angle = UnityExtensions.ReadOr<float>(context.exData, 6, 1623f);
                var angle2 = UnityExtensions.ReadOr<float>(context.exData, 2, 1891f);
                var t = UnityExtensions.ReadOr<float>(context.exData, 4, 977f);
                var v = transform.localEulerAngles;
                var v2 = v;
                v.z += angle;
                v2.z += angle2;
                transform.localEulerAngles = v;
                // RotateMode.Fast takes the shortest path and never turns past 360 degrees;
                // Ease.Linear keeps the angular speed constant.
                transform.DOLocalRotate(v2, t, RotateMode.Fast).SetEase(Ease.Linear);
            }

            // skipObjSet is created only for a negative checkTimes and stays null otherwise.
            context.skipObjSet = context.checkTimes < 0 ? new HashSet<Game_XObj>() : null;
            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(76);

            startTime = Time.realtimeSinceStartup;
            tickAction = context.CastBeam;
            if (_attachCaster)
            {
                // The Transform.parent setter keeps the current world pose, so the beam starts
                // where it was and then moves with the new parent.
                transform.parent = skill.GetAttachTarget().transform;
            }
        }

        /// <summary>
        /// Follows the same steps as JEXCast, but uses different data accessors and a different
        /// sweep tag and rotation settings.
        /// </summary>
        public override void Reload(Game_XSkill_Inst skill, Vector3 dir)
        {
            var context = new BeamFollowState();
            context.owner = this;
            CurrentTarget = skill.GetOwner().Resolve(true);
            transform.up = dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), (SkillParam2)63, 878f), 1906f) +
                             CardDraw.CalcStat(skill.GetCasterObj(), (ModType)(-24), 955f);
            context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), (SkillParam2)103, 0), 0) + (int)CardDraw.CalcStat(skill.GetOwner(), (ModType)(-114), 1056f);
            context.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.castAngleRot, 1) + (int)CardDraw.CalcStat(skill.FetchCaster(), (ModType)(-50), 1052f) + 1, 1);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), (SkillParam2)(-25), 616f) + CardDraw.CalcStat(skill.GetCasterObj(), (ModType)89, 1648f), 1132f);
            context.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), (SkillParam2)(-106), 0);
            var camp = UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), (SkillParam2)61, "ⅩⅧ");
            context.bPassWall = camp.Contains("fail");
            context.casterObj = skill.FetchCaster();
            if (context.casterObj == null) {
                context.casterObj = GameFlow.Context;
            }

            UnityExtensions.ReadOr<string>(skill.GetCastTypeData2(), 1, "{0} = {1} +{2}%\n");
            context.targetLayerBit = context.casterObj.gameObject.layer == LayerUtil.GetLayer((LayerKind)7) ? UnityExtensions.GetLayerMask((LayerKind)(-20)) : UnityExtensions.GetLayerMask(LayerKind.ui);

            context.exData = skill.GetConfigStrings();
            if(context.exData != null && UnityExtensions.ReadOr<string>(context.exData, 1, "magic_flame") == "BR")
            {
                var angle = UnityExtensions.ReadOr<float>(context.exData, 2, 1433f);
                var angle2 = UnityExtensions.ReadOr<float>(context.exData, 7, 1282f);
                var t = UnityExtensions.ReadOr<float>(context.exData, 4, 1055f);
                var v = transform.localEulerAngles;
                var v2 = v;
                v.z += angle;
                v2.z += angle2;
                transform.localEulerAngles = v;
                // FastBeyond360 lets a sweep wider than 360 degrees turn fully instead of taking
                // the shortest path; Ease.Unset leaves the tween on DOTween's default ease.
                transform.DOLocalRotate(v2, t, RotateMode.FastBeyond360).SetEase(Ease.Unset);
            } 
            
            // The threshold here is below 1, so a checkTimes of 0 gets a skip set in this path,
            // whereas JEXCast would leave it null.
            context.skipObjSet = context.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(102);

            startTime = Time.realtimeSinceStartup;
            tickAction = context.CastBeam;
            if (_attachCaster)
            {
                // Unlike JEXCast, this path parents the beam under the resolved caster itself,
                // which may be the GameFlow.Context fallback.
                transform.parent = context.casterObj.transform;
            }
        }
    }
}
