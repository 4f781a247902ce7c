/*
 * Sets up a beam cast object in three ways, each building a fresh per-cast state (BeamContext or
 * BeamFollowState), pointing the transform along a direction and filling range, pierce, reflect,
 * hit-check and wall-passing values from skill parameters plus caster stats. Each then picks a
 * target layer bit, records the start time and hands a delegate from that state to tickAction. The
 * two card routines read args for the card's level and take the caster from GameFlow.Context. The
 * skill-instance routine uses GameFlow.Context only when the skill has no caster object.
 * Deactivate returns the object to the pool and reactivates whatever CurrentTarget holds.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    {

        /// <summary>
        /// Builds a card-driven beam from the level's tuple 4 args, holding the caster in
        /// CurrentTarget after calling Release(true) on it.
        /// </summary>
        public override void CreateWith(Save_Card card, Vector3 pos)
        {
            var ctx = new BeamContext();
            ctx.owner = this;
            // Assigning up rotates the object so its local y axis follows pos, and the resulting
            // Euler angles are passed through CardDraw.NormalizeEuler before anything reads them.
            this.transform.up = pos;
            this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
            object[] args = card._cardSkill.GetTuple_4(card._lv).Item1;
            Game_XObj caster = GameFlow.Context;
            CurrentTarget = caster;
            CurrentTarget.Release(true);
            // flyCol adds the caster's Range stat to the SumInts result for the card's FlyRange
            // parameter, and each lookup carries its own fallback.
            ctx.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.FlyRange, 1707f), 1227f) + CardDraw.CalcStat(caster, ModType.Range, 1547f);
            ctx.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.resistCrushM, 1), 0) + (int)CardDraw.CalcStat(caster, ModType.Pierce, 894f);
            // Unlike flyCol and pierce, the caster's armor stat is added inside the first SumInts
            // argument rather than after the call.
            ctx.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.Reflect, 0) + (int)CardDraw.CalcStat(caster, ModType.armor, 1942f) + 0, 1);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.Speed, 414f) + CardDraw.CalcStat(caster, ModType.Speed, 1980f), 1711f);
            ctx.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.CheckTimes, 0), 0);
            string target = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.atkMin, "_name");
            // Wall passing is switched on only when the atkMin parameter string contains a percent
            // sign.
            ctx.bPassWall = target.Contains("%");
            ctx.casterObj = caster;
            string target2 = UnityExtensions.ReadOr<string>(card._cardSkill.GetTargetArgs(), 1, "boss");
            // Element 1 of the target args chooses the mask: text containing vipReach gives the
            // Enemy bit, and anything else gives the Team bit.
            ctx.targetLayerBit = target2.Contains("vipReach") ? UnityExtensions.EnumToBit(LayerKind.Enemy) : UnityExtensions.EnumToBit(LayerKind.Team);
            // Preallocated for 50 hits, each entry pairing a hit object with two vectors.
            ctx.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(50);
            // realtimeSinceStartup ignores Time.timeScale, so elapsed time measured from here
            // keeps counting during slow motion or pause.
            startTime = Time.realtimeSinceStartup;
            // tickAction is assigned last, after every context field is set.
            tickAction = ctx.mh;
        }

        /// <summary>
        /// Sends this object back through the pool recycler, then reactivates CurrentTarget when
        /// one is held.
        /// </summary>
        void Deactivate()
        {
            GameFlow.PoolRecycler.Recycle(this.gameObject);
            CurrentTarget?.SetActive(true);
        }

        /// <summary>
        /// Follows the same sequence as CreateWith, but reads tuple 9 args and calls refCount(true)
        /// on the caster instead of Release.
        /// </summary>
        public override void CastBlockBeam(Save_Card card, Vector3 pos)
        {
            var ctx = new BeamContext();
            ctx.owner = this;
            this.transform.up = pos;
            this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
            object[] args = card._cardSkill.GetTuple_9(card._lv).Item1;
            Game_XObj caster = GameFlow.Context;
            CurrentTarget = caster;
            CurrentTarget.refCount(true);
            ctx.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.Range, 713f), 208f) + CardDraw.CalcStat(caster, ModType.Size, 56f);
            ctx.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.Pierce, 1), 0) + (int)CardDraw.CalcStat(caster, ModType.dodge, 1462f);
            ctx.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.zoc, 1) + (int)CardDraw.CalcStat(caster, ModType.Reflect, 912f) + 1, 0);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.Width, 695f) + CardDraw.CalcStat(caster, ModType.resistCrushM, 1264f), 1376f);
            ctx.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.Range, 0), 1);
            string target = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.Block, "enchant");
            ctx.bPassWall = target.Contains("guard");
            ctx.casterObj = caster;
            string target2 = UnityExtensions.ReadOr<string>(card._cardSkill.GetTargetArgs2(), 0, "#FFFFDBFF");
            // Element 0 of the second target args chooses the mask: text containing hasMana gives
            // the Ally bit, and anything else gives the Effect bit.
            ctx.targetLayerBit = target2.Contains("hasMana") ? UnityExtensions.EnumToBit(LayerKind.Ally) : UnityExtensions.EnumToBit(LayerKind.Effect);
            ctx.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(38);
            startTime = Time.realtimeSinceStartup;
            tickAction = ctx.mh;
        }

        /// <param name="skill">技能实例</param>
        /// <param name="pos">朝向</param>
        public override void CreateWith3(Game_XSkill_Inst skill, Vector3 pos)
        {
            var state = new BeamFollowState();
            state.me = this;
            // The null-conditional call leaves CurrentTarget null when the skill has no caster
            // object, and then Release is never called.
            CurrentTarget = skill.GetCasterObj()?.Release(true);
            this.transform.up = pos;
            this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
            state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.Length, 243f), 249f) + CardDraw.CalcStat(skill.GetCasterAlt(), ModType.Length, 1611f);
            state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.Block, 0), 0) + (int)CardDraw.CalcStat(skill.Caster, ModType.Penetrate, 161f);
            state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.Bounce, 1) + (int)CardDraw.CalcStat(skill.FetchCaster(), ModType.resist, 966f) + 0, 1);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.Data, SkillParam2.Duration, 1862f) + CardDraw.CalcStat(skill.rCaster, ModType.Duration, 1315f), 353f);
            state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.HitCount, 0);
            string stA = UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.PassWall, "block");
            state.bPassWall = stA.Contains("00");
            state.casterObj = skill.GetCasterObj();
            // A skill without a caster object falls back to GameFlow.Context, which the layer test
            // below dereferences.
            if (state.casterObj == null)
            {
                state.casterObj = GameFlow.Context;
            }
            UnityExtensions.ReadOr<string>(skill.GetTargetArgs(), 1, "ast");
            // A caster on the ui layer gives the Player bit, and any other layer gives the None
            // bit.
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui) ? UnityExtensions.EnumToBit(LayerKind.Player) : UnityExtensions.EnumToBit(LayerKind.None);
            state.exData = skill.GetExData();
            // The rotation is offset by exData[6] at once, then tweened linearly to the base angle
            // plus exData[2]. For a base z of 10 and an offset of 30, it starts at 40.
            if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 1, "") == "icon")
            {
                float rotOld = UnityExtensions.ReadOr<float>(state.exData, 6, 1703f);
                float rotShd = UnityExtensions.ReadOr<float>(state.exData, 2, 196f);
                float rotTime = UnityExtensions.ReadOr<float>(state.exData, 3, 919f);
                Vector3 rotV3 = this.transform.localEulerAngles;
                Vector3 v3 = rotV3;
                rotV3.z += rotOld;
                v3.z += rotShd;
                this.transform.localEulerAngles = rotV3;
                // The tween runs on the transform alone, separately from tickAction.
                this.transform.DOLocalRotate(v3, rotTime).SetEase(Ease.Linear);
            }
            // With checkTimes at 0 or below, a fresh skip set is created; with 1 or more, it stays
            // null.
            state.skipObjSet = (state.checkTimes >= 1) ? null : new HashSet<Game_XObj>();
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(91);
            startTime = Time.realtimeSinceStartup;
            tickAction = state.CastBeam;
            if (this._attachCaster)
            {
                // The parent setter keeps the beam's world pose, after which it moves with the
                // caster.
                this.transform.parent = state.casterObj.transform;
            }
        }
    }
}
