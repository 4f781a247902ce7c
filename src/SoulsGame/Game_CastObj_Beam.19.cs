/*
 * Three entry points prepare a beam cast object for firing. Each one builds a fresh per-shot state
 * (a BeamContext for cards, a BeamFollowState for skills) and aims the transform along the given
 * direction. It then fills that state with fly-collision, pierce, reflect, check-times,
 * wall-passing and target-layer values, each taken from skill arguments and combined with caster
 * stats. Each path finishes by stamping startTime and pointing tickAction at the state's per-frame
 * method. CurrentTarget, startTime and tickAction live on this object and are overwritten by
 * whichever entry point ran last.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
    {
        /// <summary>
        /// Card-driven firing: arguments come from the card's skill at the card's level, and the
        /// caster is always GameFlow.Context.
        /// </summary>
        public override void Fire(Save_Card card, Vector3 direction)
        {
            var context = new BeamContext();
            context.owner = this;
            // Setting up turns the local Y axis onto direction; the resulting Euler angles are
            // then rewritten through CardDraw.NormalizeEuler.
            transform.up = direction;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            object[] args = card._cardSkill.GetLevelArgs(card._lv).Item1;
            Game_XObj caster = GameFlow.Context;
            // The caster becomes CurrentTarget and is passed true through refCount before any stat
            // is read from it.
            CurrentTarget = caster;
            CurrentTarget.refCount(true);
            // Each numeric stat follows one pattern: a skill-argument lookup with a fallback
            // default, passed through SumInts, then combined with a caster stat from
            // CardDraw.CalcStat.
            context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)(-108), 621f), 983f) + CardDraw.CalcStat(caster, (ModType)88, 1290f);
            context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.summon, 1), 1) + (int)CardDraw.CalcStat(caster, (ModType)78, 468f);
            context.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.drainHp, 0) + (int)CardDraw.CalcStat(caster, ModType.thornsM, 164f) + 1, 1);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)(-95), 1420f) + CardDraw.CalcStat(caster, (ModType)121, 554f), 1402f);
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)(-111), 1), 1);
            string passTag = UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)(-113), "Init material ids failed.");
            // Wall passing is a substring test on the fetched tag; when the argument is absent,
            // the default string is tested instead.
            context.bPassWall = passTag.Contains("{0}_{1}:{2}");
            context.casterObj = caster;
            string castType = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 0, "★到达房间出口");
            // The target mask depends only on the first cast-type entry, or on the fallback when
            // that entry is missing.
            context.targetLayerBit = castType.Contains("_Alpha") ? UnityExtensions.GetLayerMask((LayerKind)(-42)) : UnityExtensions.GetLayerMask(LayerKind.ui);
            // A new list per shot keeps hits from an earlier shot out of this one.
            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
            // realtimeSinceStartup is not scaled by Time.timeScale, so elapsed beam time ignores
            // slow motion or pause.
            startTime = Time.realtimeSinceStartup;
            // tickAction is assigned last, so it only ever refers to a fully populated context.
            tickAction = context.Tick;
        }

        /// <summary>
        /// Skill-driven firing: the caster comes from the skill, and per-frame work goes to
        /// BeamFollowState.CastBeam instead of a context Tick.
        /// </summary>
        public override void FireFromSkill2(Game_XSkill_Inst skill, Vector3 direction)
        {
            var state = new BeamFollowState();
            state.owner = this;
            CurrentTarget = skill.GetCaster().Release(true);
            transform.up = direction;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), (SkillParam2)(-25), 754f), 1224f) + CardDraw.CalcStat(skill.FetchCaster(), (ModType)122, 1803f);
            state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), (SkillParam2)(-111), 1), 1) + (int)CardDraw.CalcStat(skill.GetOwner(), (ModType)114, 1656f);
            state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), (SkillParam2)(-82), 1) + (int)CardDraw.CalcStat(skill.GetOwner(), (ModType)57, 1778f) + 0, 0);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), (SkillParam2)(-43), 1244f) + CardDraw.CalcStat(skill.GetCaster2(), (ModType)(-30), 642f), 837f);
            // Unlike the card paths, checkTimes here is taken raw, without SumInts.
            state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), (SkillParam2)72, 1);
            string passTag = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.triggerInv, "<name>");
            state.bPassWall = passTag.Contains("classChaos");
            state.casterObj = skill.GetCasterObj();
            // Falls back to GameFlow.Context when the skill has no caster object.
            if (state.casterObj == null)
            {
                state.casterObj = GameFlow.Context;
            }
            UnityExtensions.ReadOr<string>(skill.CastTypes(), 0, "");
            // The mask is chosen by the caster's own layer: one mask when it sits on the Effect
            // layer, the Team mask otherwise.
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Effect) ? UnityExtensions.GetLayerMask((LayerKind)7) : UnityExtensions.GetLayerMask(LayerKind.Team);
            state.exData = skill.GetExData();
            // A matching first exData entry turns the beam into a sweep from one z offset to
            // another.
            if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 0, "") == "audio/snd/")
            {
                float angle, angle2, time;
                // With every index missing, the defaults trace as follows: start at z+385, tween
                // to z+1329 over 35 seconds.
                angle = UnityExtensions.ReadOr<float>(state.exData, 6, 385f);
                angle2 = UnityExtensions.ReadOr<float>(state.exData, 4, 1329f);
                time = UnityExtensions.ReadOr<float>(state.exData, 3, 35f);
                var euler = transform.localEulerAngles;
                // Vector3 is a struct, so euler2 is an independent copy and both offsets are
                // measured from the same original angle.
                var euler2 = euler;
                euler.z += angle;
                euler2.z += angle2;
                transform.localEulerAngles = euler;
                // FastBeyond360 lets the tween run past a full turn instead of taking the shortest
                // path.
                transform.DOLocalRotate(euler2, time, RotateMode.FastBeyond360).SetEase(Ease.Unset);
            }
            // The skip set is allocated only for negative checkTimes; otherwise it stays null.
            state.skipObjSet = state.checkTimes < 0 ? new HashSet<Game_XObj>() : null;
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
            startTime = Time.realtimeSinceStartup;
            tickAction = state.CastBeam;
            if (_attachCaster)
            {
                // Parenting to the caster happens after all rotation setup, so the beam then moves
                // with the caster.
                transform.parent = skill.FetchCaster().transform;
            }
        }

        /// <summary>
        /// Same flow as Fire, except that it reads GetLevelParams, holds the caster through
        /// SetHeld, and takes the cast type from index 1.
        /// </summary>
        public override void FireDelayed(Save_Card card, Vector3 direction)
        {
            var context = new BeamContext();
            context.owner = this;
            transform.up = direction;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            object[] args = card._cardSkill.GetLevelParams(card._lv).Item1;
            Game_XObj caster = GameFlow.Context;
            CurrentTarget = caster;
            CurrentTarget.SetHeld(true);
            context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)107, 1306f), 246f) + CardDraw.CalcStat(caster, (ModType)(-51), 257f);
            context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)(-28), 1), 0) + (int)CardDraw.CalcStat(caster, (ModType)(-100), 1601f);
            context.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)(-123), 1) + (int)CardDraw.CalcStat(caster, (ModType)46, 463f) + 0, 1);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)(-87), 175f) + CardDraw.CalcStat(caster, (ModType)(-17), 1250f), 798f);
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)(-101), 0), 1);
            string passTag = UnityExtensions.GetModValue<SkillParam2>(args, (SkillParam2)105, "magic_cleave");
            context.bPassWall = passTag.Contains("0.25%25, 0.5%50, 1%25");
            context.casterObj = caster;
            string castType = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypeData(), 1, "_r");
            context.targetLayerBit = castType.Contains("无法行动") ? UnityExtensions.GetLayerMask((LayerKind)(-43)) : UnityExtensions.GetLayerMask(LayerKind.water);
            // The list starts with capacity 28, so up to 28 hits can be added without it growing.
            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(28);
            startTime = Time.realtimeSinceStartup;
            tickAction = context.Tick;
        }
    }
}
