using System.Collections.Generic;
using UnityEngine;
namespace SoulsGame {
    public partial class Game_CastObj_Beam : Game_CastObj {
        public override void Init(Save_Card card, Vector3 direction) {
            BeamContext context = new BeamContext();
            context.owner = this;
            // Points the beam's local up axis along the given direction.
            this.transform.up = direction;
            this.transform.localEulerAngles = CombatMath.NormalizeEuler(this.transform.localEulerAngles);
            object[] args = card._cardSkill.GetLevelArgs(card._lv).Item1;
            Game_XObj casterObj = GameContext.Context;
            CurrentTarget = casterObj;
            // Holds a reference on the caster for the beam's lifetime; the release in OnDestroy
            // must stay paired with this call.
            CurrentTarget.refCount(true);
            // 数据
            context.flyCol = ArgReader.SumInts(ArgReader.GetModValue(args, ProjectileStat.flyCol, 4f), 1f) + CombatMath.CalcStat(casterObj, CombatStat.flyCol, 0f);
            context.pierce = ArgReader.SumInts(ArgReader.GetModValue(args, ProjectileStat.pierce, 1), 1) + (int)CombatMath.CalcStat(casterObj, CombatStat.pierce, 0f);
            context.reflect = ArgReader.SumInts(ArgReader.GetModValue(args, ProjectileStat.reflect, 0) + (int)CombatMath.CalcStat(casterObj, CombatStat.reflect, 0f) + 1, 1);
            ArgReader.SumInts(ArgReader.GetModValue(args, ProjectileStat.aimError, 10f) + CombatMath.CalcStat(casterObj, CombatStat.aimError, 0f), 0f);
            context.checkTimes = ArgReader.SumInts(ArgReader.GetModValue(args, ProjectileStat.exDamage, 1), 1);
            string passBlock = ArgReader.GetModValue(args, ProjectileStat.passBlock, "");
            context.bPassWall = passBlock.Contains("wall");
            // 目标情况
            context.casterObj = casterObj;
            string castTypeData = ArgReader.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
            // Cast data containing "Enemy" targets the team_1 layer; any other value, including a
            // missing entry, targets Team.
            context.targetLayerBit = castTypeData.Contains("Enemy") ? ArgReader.GetLayerBit(HitLayer.team_1) : ArgReader.GetLayerBit(HitLayer.Team);
            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(32);
            // Real time keeps counting regardless of Time.timeScale.
            startTime = Time.realtimeSinceStartup;
            tickAction = context.Tick;
        }
        private void OnDestroy() {
            GameContext.ObjectPools.Recycle(this.gameObject);
            // CurrentTarget is only set in Init, hence the null check.
            CurrentTarget?.refCount(false);
        }
    }
}
