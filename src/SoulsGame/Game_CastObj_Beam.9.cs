/*
 * Sets up a pooled beam cast object from either a card at its level or a skill instance. Each path
 * fills a new per-cast state object (travel value, pierce, reflect, hit count, wall passing,
 * target layer mask, hit list), stamps startTime and binds one of that state's methods to
 * tickAction. Both paths call Release(true) on the target they store in CurrentTarget. The two
 * teardown methods recycle the GameObject first and then release that target in different ways.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using System.Linq;
using System;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    {
        /// <summary>
        /// Sends the object back to the pool, then calls refCount(false) on CurrentTarget; the
        /// null-conditional skips this when no target was stored.
        /// </summary>
        void deactiveSelf()
        {
            GameFlow.PoolRecycler.Recycle(this.gameObject);
            CurrentTarget?.refCount(false);
        }

        /// <summary>
        /// Recycles the object the same way as deactiveSelf, but ends with Release(false), which
        /// pairs with the Release(true) made in both init methods.
        /// </summary>
        void checkTimesActiveSelfImpl()
        {
            GameFlow.PoolRecycler.Recycle(this.gameObject);
            CurrentTarget?.Release(false);
        }

        public override void Init(Save_Card card, Vector3 pos)
        {
            BeamContext beamData = new BeamContext();
            beamData.owner = this;

            // 발사체의 회전각도 조절
            transform.up = pos;
            // pos is used as a direction, not a position: setting transform.up turns the beam's
            // local up axis toward it, and the resulting Euler angles are then passed through
            // NormalizeEuler.
            transform.localEulerAngles = CombatMath.NormalizeEuler(transform.localEulerAngles);

            object[] levelArgs = card._cardSkill.GetLevelArgs(card._lv).Item1;
            Game_XObj casterObj = GameFlow.Context;
            // The caster taken from GameFlow.Context becomes CurrentTarget and is also the object
            // the stat lookups below read from.
            CurrentTarget = casterObj;
            CurrentTarget.Release(true);

            // 관통력 조절
            beamData.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.flySpeed, 1597f), 364f) + CombatMath.CalcStat(casterObj, CombatStat.speed, 1890f);
            // Each stat adds a mod value from the level args, run through SumInts, to a caster
            // stat from CalcStat; pierce and reflect cast the caster stat to int so the sum stays
            // integral.
            beamData.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.flySpread, 1), 1) + (int)CombatMath.CalcStat(casterObj, CombatStat.resistCrushM, 190f);
            beamData.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.hitPower, 1) + (int)CombatMath.CalcStat(casterObj, CombatStat.reflectAdd, 1696f) + 0, 1);
            ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.flyScale, 382f) + CombatMath.CalcStat(casterObj, CombatStat.sizeAdd, 1211f), 354f);

            // The hit count comes only from the level args, with 1 as the fallback in both calls.
            beamData.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.hitCount, 1), 1);

            string img = ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.atk, "magic_sprays");
            beamData.bPassWall = img.Contains("tex/items/");
            beamData.casterObj = casterObj;

            string castType = ArgReader.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "<name>");
            // Targets the Ally mask when the cast type string contains "isSameType", and the
            // Hostile mask otherwise.
            beamData.targetLayerBit = castType.Contains("isSameType") ? ArgReader.ToMask(HitLayer.Ally) : ArgReader.ToMask(HitLayer.Hostile);

            // hitObjList 조절
            beamData.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(42);
            // realtimeSinceStartup is not scaled by Time.timeScale.
            startTime = Time.realtimeSinceStartup;
            // The delegate keeps beamData alive after Init returns.
            tickAction = beamData.OnTick;
        }

        public override void init(Game_XSkill_Inst skill, Vector3 pos)
        {
            BeamFollowState followState = new BeamFollowState();
            followState.owner = this;
            // CurrentTarget is whatever Release(true) returns when called on the skill's caster.
            CurrentTarget = skill.get_Caster().Release(true);

            // 발사체의 회전각도 조절
            transform.up = pos;
            transform.localEulerAngles = CombatMath.NormalizeEuler(transform.localEulerAngles);

            // 관통력 조절
            followState.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skill.get_Data(), ProjectileStat.moveSpeed, 546f), 168f) + CombatMath.CalcStat(skill.GetCasterAlt(), CombatStat.flySpeed, 1731f);
            followState.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skill.GetData(), ProjectileStat.pierceCount, 0), 0) + (int)CombatMath.CalcStat(skill.GetCaster(), CombatStat.pierceAdd, 831f);
            followState.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skill.GetData3(), ProjectileStat.reflectCount, 1) + (int)CombatMath.CalcStat(skill.GetCasterAlt(), CombatStat.reflectBonus, 1616f) + 0, 1);
            ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skill.get_Data(), ProjectileStat.beamScale, 541f) + CombatMath.CalcStat(skill.GetCaster2(), CombatStat.scaleAdd, 1388f), 1364f);

            // Unlike the card path, the hit count is used as read, without SumInts.
            followState.checkTimes = ArgReader.GetModValue<ProjectileStat>(skill.GetData3(), ProjectileStat.hitTimes, 1);

            string img = ArgReader.GetModValue<ProjectileStat>(skill.rData, ProjectileStat.imgPath, "gold");
            followState.bPassWall = img.Contains("no init state : ");

            followState.casterObj = skill.FetchCaster();
            // If no caster is fetched, GameFlow.Context acts as the caster, so the layer check
            // below always has an object to read.
            if (followState.casterObj == null)
            {
                followState.casterObj = GameFlow.Context;
            }
            ArgReader.ReadOr<string>(skill.GetCastTypes2(), 1, "img");

            // A caster on the Team layer gets the Enemy mask; any other layer gets the Effect
            // mask.
            followState.targetLayerBit = followState.casterObj.gameObject.layer == LayerLookup.ToLayer(HitLayer.Team) ? ArgReader.ToMask(HitLayer.Enemy) : ArgReader.ToMask(HitLayer.Effect);

            followState.exData = skill.GetExData();
            if (followState.exData != null && ArgReader.ReadOr<string>(followState.exData, 0, "_desc") == "boss")
            {
                float a, b, c;
                Vector3 localEuler;
                Vector3 localEulerTo;

                // Index 2 offsets the start angle, index 1 the end angle, and index 4 is the tween
                // duration.
                a = ArgReader.ReadOr<float>(followState.exData, 2, 46f);
                b = ArgReader.ReadOr<float>(followState.exData, 1, 1886f);
                c = ArgReader.ReadOr<float>(followState.exData, 4, 1901f);

                localEuler = this.transform.localEulerAngles;
                localEulerTo = localEuler;
                // With the defaults and a current z of 10, the beam snaps to 56 and then turns
                // toward 1896 over c seconds.
                localEuler.z += a;
                localEulerTo.z += b;

                // localEulerTo was copied before a was added, so only b offsets the end angle.
                this.transform.localEulerAngles = localEuler;

                transform.DOLocalRotate(localEulerTo, c).SetEase(Ease.Unset);
            }

            // The skip set exists only when checkTimes is below 1, such as 0; otherwise it stays
            // null.
            followState.skipObjSet = (followState.checkTimes < 1 ? new HashSet<Game_XObj>() : null);

            // hitObjList 조절
            followState.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(42);
            startTime = Time.realtimeSinceStartup;
            tickAction = followState.CastBeam;

            if (_attachCaster)
            {
                // Assigning transform.parent keeps the world pose, so the rotation set above is
                // kept while the beam then follows the caster.
                this.transform.parent = skill.GetCaster().transform;
            }
        }
    }
}
