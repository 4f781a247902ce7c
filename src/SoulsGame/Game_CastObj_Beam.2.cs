/*
 * Sets up a beam cast object for three launch sources: a skill instance (Launch, LaunchRay) or a
 * saved card (LaunchCard). Each launch creates a fresh state object, aims the transform along the
 * given direction and fills that state with fly, pierce, reflect and check counts. These counts
 * combine skill or card data with buff stats read from a caster. Each launch also picks a target
 * layer mask and records a start time. It then stores the state's per-tick method in tickAction,
 * so that delegate is the only link between the beam and its state. The skill launches can also
 * start a DOTween rotation sweep and parent the beam under the caster.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    {
        public override void Launch(Game_XSkill_Inst skill, Vector3 dir)
        {
            // A new state object per launch keeps repeated launches of this beam from sharing
            // counters or hit lists.
            var data = new BeamFollowState();
            data.me = this;
            CurrentTarget = skill.GetOwner().refCount(true);
            // Setting up points the local y-axis along dir; the resulting Euler angles then go
            // through CardDraw.NormalizeEuler, so the z offsets added later start from those
            // values.
            base.transform.up = dir;
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);

            // flyCol adds the skill-side count, passed through SumInts with its second argument,
            // to the caster's flyCount buff stat.
            data.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(skill.rData, SkillStat.flyCount, 417f), 1722f) + CardDraw.CalcStat(skill.FetchCaster(), BuffStat.flyCount, 1361f);
            data.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(skill.GetData2(), SkillStat.pierceCount, 0), 0) + (int)CardDraw.CalcStat(skill.GetOwner(), BuffStat.pierceCount, 892f);
            // Here the skill stat, the reflectCount buff and a constant 1 are added before
            // SumInts, unlike pierce, where the buff is added after.
            data.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(skill.RawData(), SkillStat.reflectCount, 1) + (int)CardDraw.CalcStat(skill.GetCaster(), BuffStat.reflectCount, 1730f) + 1, 1);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(skill.GetData3(), SkillStat.speed, 84f) + CardDraw.CalcStat(skill.GetCaster(), BuffStat.speed, 1818f), 634f);
            data.checkTimes = UnityExtensions.GetModValue<SkillStat>(skill.RawData(), SkillStat.checkTimes, 1);
            string statusRatioData = UnityExtensions.GetModValue<SkillStat>(skill.GetData3(), SkillStat.passWall, "0.4%25, 0.5%60, 0.6%15");
            // bPassWall is true only when the passWall string contains the given substring; any
            // other value, including the default, leaves it false.
            data.bPassWall = statusRatioData.Contains(" of ");
            data.casterObj = skill.GetCaster2();
            // When there is no caster, GameFlow.Context stands in, so the layer test below has an
            // object to read.
            if (data.casterObj == null)
            {
                data.casterObj = GameFlow.Context;
            }
            UnityExtensions.ReadOr<string>(skill.CastTypeData(), 0, "1");
            // If the caster sits on the ui layer, the Enemy mask is used; any other layer gives
            // the Team mask.
            data.targetLayerBit = data.casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui) ? UnityExtensions.ToLayerMask(LayerKind.Enemy) : UnityExtensions.ToLayerMask(LayerKind.Team);
            data.exData = skill.GetExData();
            if (data.exData != null)
            {
                var exType = UnityExtensions.ReadOr<string>(data.exData, 0, "ui_backpack");
                // For the "tn" tag, the beam jumps to base+incAngle and then tweens linearly to
                // base+incTimes over incDelay seconds. For example, base z 90, incAngle 10 and
                // incTimes 30 give a start of 100 and an end of 120. endAngles is copied before
                // angles is changed, so both offsets use the same base.
                if (exType == "tn")
                {
                    var incAngle = UnityExtensions.ReadOr<float>(data.exData, 1, 1812f);
                    var incTimes = UnityExtensions.ReadOr<float>(data.exData, 8, 914f);
                    var incDelay = UnityExtensions.ReadOr<float>(data.exData, 7, 1609f);
                    var angles = base.transform.localEulerAngles;
                    var endAngles = angles;
                    angles.z += incAngle;
                    endAngles.z += incTimes;
                    base.transform.localEulerAngles = angles;
                    // FastBeyond360 lets the sweep pass a full turn instead of taking the shortest
                    // path.
                    base.transform.DOLocalRotate(endAngles, incDelay, RotateMode.FastBeyond360).SetEase(Ease.Linear);
                }
            }
            // A skip set is created only when checkTimes is below 1; for example, 0 gives an empty
            // set and 1 gives null.
            data.skipObjSet = data.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
            // The hit list is preallocated with capacity 79; it grows if more entries are added.
            data.hitObjList = new List<(Game_XObj hitObj, Vector3 normalPos, Vector3 hitPos)>(79);

            // realtimeSinceStartup is unaffected by Time.timeScale, so elapsed time measured from
            // startTime ignores pauses and slow motion.
            startTime = Time.realtimeSinceStartup;
            // tickAction is assigned only after every field of the state is filled.
            tickAction = data.CastBeam;
            if (_attachCaster)
            {
                // Assigning transform.parent keeps the beam's world pose, so it follows the attach
                // target from its current position.
                var caster = skill.GetAttachTarget();
                base.transform.parent = caster.transform;
            }
        }

        /// <summary>
        /// Follows the same steps as Launch, but reads from other skill accessors. It sweeps with
        /// RotateMode.Fast and Ease.Unset, and it parents the beam under GetCaster.
        /// </summary>
        public override void LaunchRay(Game_XSkill_Inst skill, Vector3 dir)
        {
            var data = new BeamFollowState();
            data.me = this;
            CurrentTarget = skill.GetCaster().refCount(true);
            base.transform.up = dir;
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);

            data.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(skill.rData, SkillStat.flyCount, 1559f), 278f) + CardDraw.CalcStat(skill.GetCaster2(), BuffStat.flyCount, 189f);
            data.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(skill.rData, SkillStat.pierceCount, 0), 0) + (int)CardDraw.CalcStat(skill.GetOwner(), BuffStat.pierceCount, 1741f);
            data.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(skill.get_Data(), SkillStat.reflectCount, 1) + (int)CardDraw.CalcStat(skill.GetSource(), BuffStat.reflectCount, 1195f) + 0, 0);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(skill.GetData3(), SkillStat.speed, 1279f) + CardDraw.CalcStat(skill.GetSource(), BuffStat.speed, 49f), 569f);
            data.checkTimes = UnityExtensions.GetModValue<SkillStat>(skill.GetData3(), SkillStat.checkTimes, 1);
            string statusRatioData = UnityExtensions.GetModValue<SkillStat>(skill.GetData(), SkillStat.passWall, "/");
            data.bPassWall = statusRatioData.Contains("target");
            data.casterObj = skill.FetchCaster();
            if (data.casterObj == null)
            {
                data.casterObj = GameFlow.Context;
            }
            UnityExtensions.ReadOr<string>(skill.GetCastTypes3(), 1, "Use the keyboard buttons A/<- and D/-> to change projectiles!");
            // A caster on the Effect layer targets the Monster mask; any other layer gives the ray
            // mask.
            data.targetLayerBit = data.casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Effect) ? UnityExtensions.ToLayerMask(LayerKind.Monster) : UnityExtensions.ToLayerMask(LayerKind.ray);
            data.exData = skill.TagList();
            if (data.exData != null)
            {
                var exType = UnityExtensions.ReadOr<string>(data.exData, 1, "tradeValue");
                // The "ally" tag reads incAngle, incTimes and incDelay from indices 0, 6 and 2,
                // and applies them as in Launch.
                if (exType == "ally")
                {
                    var incAngle = UnityExtensions.ReadOr<float>(data.exData, 0, 878f);
                    var incTimes = UnityExtensions.ReadOr<float>(data.exData, 6, 819f);
                    var incDelay = UnityExtensions.ReadOr<float>(data.exData, 2, 1877f);
                    var angles = base.transform.localEulerAngles;
                    var endAngles = angles;
                    angles.z += incAngle;
                    endAngles.z += incTimes;
                    base.transform.localEulerAngles = angles;
                    base.transform.DOLocalRotate(endAngles, incDelay, RotateMode.Fast).SetEase(Ease.Unset);
                }
            }
            data.skipObjSet = data.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
            // This hit list starts with the default capacity.
            data.hitObjList = new List<(Game_XObj hitObj, Vector3 normalPos, Vector3 hitPos)>();

            startTime = Time.realtimeSinceStartup;
            tickAction = data.CastBeam;
            if (_attachCaster)
            {
                var caster = skill.GetCaster();
                base.transform.parent = caster.transform;
            }
        }

        /// <summary>
        /// Stats come from the card skill's level data for card._lv, using Item1 of the returned
        /// tuple. This launch has no rotation sweep, no skip set and no reparenting.
        /// </summary>
        public override void LaunchCard(Save_Card card, Vector3 dir)
        {
            var data = new BeamContext();
            data.owner = this;
            base.transform.up = dir;
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
            var lv = card._cardSkill.GetLevelData(card._lv).Item1;
            // GameFlow.Context serves as both CurrentTarget and the caster whose buff stats are
            // added; Release(true) is called on it before the stats are read.
            var vehicle = GameFlow.Context;
            CurrentTarget = vehicle;
            CurrentTarget.Release(true);

            data.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(lv, SkillStat.flyCount, 399f), 829f) + CardDraw.CalcStat(vehicle, BuffStat.flyCount, 1123f);
            data.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(lv, SkillStat.pierceCount, 0), 0) + (int)CardDraw.CalcStat(vehicle, BuffStat.pierceCount, 1202f);
            data.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(lv, SkillStat.reflectCount, 1) + (int)CardDraw.CalcStat(vehicle, BuffStat.reflectCount, 178f) + 1, 0);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(lv, SkillStat.hitRadius, 1761f) + CardDraw.CalcStat(vehicle, BuffStat.speed, 878f), 160f);
            // Unlike the skill launches, checkTimes is passed through SumInts, and the raw stat
            // defaults to 0.
            data.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(lv, SkillStat.checkTimes, 0), 0);
            string statusRatioData = UnityExtensions.GetModValue<SkillStat>(lv, SkillStat.passWall, "无法行动");
            data.bPassWall = statusRatioData.Contains("Unable to find UI camera for ");
            data.casterObj = vehicle;
            string targetType = UnityExtensions.ReadOr<string>(card._cardSkill.GetExtraData(), 1, "dungeon");
            // The mask comes from the card's extra data at index 1: the Player mask when it
            // contains the substring, otherwise the None mask.
            data.targetLayerBit = targetType.Contains("no file : ") ? UnityExtensions.ToLayerMask(LayerKind.Player) : UnityExtensions.ToLayerMask(LayerKind.None);
            data.hitObjList = new List<(Game_XObj hitObj, Vector3 normalPos, Vector3 hitPos)>(124);

            startTime = Time.realtimeSinceStartup;
            // Card beams tick through CastCardBeam on the BeamContext.
            tickAction = data.CastCardBeam;
        }
    }
}
