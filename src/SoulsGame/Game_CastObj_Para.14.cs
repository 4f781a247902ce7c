/*
 * Starts a projectile's flight for either a card cast or a skill instance. Each init method fills
 * a fresh state object with a start point, a shifted target, a hit radius, a direction and one
 * target layer bit. It then drives that state with a DOTween float tween: the setter moves the
 * object along the arc and the completion callback resolves hits. Card casts use CardCastState and
 * skill instances use FlightState. Every init method overwrites the shared cachedHandle and
 * flyTween fields, and CancelFlight2 releases whichever handle was stored last.
 */
using DG.Tweening;
using DG.Tweening.Core;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Para : Game_CastObj
    {
        /// <summary>
        /// Card-driven launch: the hit radius and sideways offset come from CardDraw.CalcStat on
        /// the card, and the target layer comes from a substring test on skill data.
        /// </summary>
        public override void LogicInit_Curve1(Save_Card card, Vector3 J_targetPos)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = J_targetPos;
            // The handle replaces any earlier one in cachedHandle, so only the latest launch's
            // handle is reachable by CancelFlight2.
            cachedHandle = GameFlow.Context.Acquire(false);
            card._cardSkill.IncRefCount(card._lv);
            // The hit radius is read from the card stats before any positions are set;
            // ResolveHitsAlt later works from this state.
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.playTime, 339f);
            float offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 609f), 1189f);
            state.startPos = this.transform.position;
            // The target is shifted along a direction built from Vector3.right, scaled by the
            // offset. This happens before diff is computed, so the flight direction points at the
            // shifted target, not at J_targetPos.
            state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1581f)) * UnityExtensions.ScaleVector(1211f, offset);
            Vector3 diff = state.targetPos - state.startPos;
            // The z component is replaced by a fixed value before normalizing, so direction
            // ignores the real depth gap. For example, if start and target share x and y, diff
            // becomes (0,0,1257) and Direction becomes (0,0,1).
            diff.z = 1257f;
            state.Direction = diff.normalized;

            // The string ReadOr yields from the skill data decides, by a fixed substring test,
            // which of two layer bits the projectile targets.
            string effectFile = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypeData2(), 1, "tex/fx/");
            state.targetLayerBit = effectFile.Contains("It is no longer necessary to hook up a camera to the tk2dUIManager. You can simply attach a tk2dUICamera script to the cameras that interact with UI.")
                ? UnityExtensions.ToLayerBit(LayerKind.State)
                : UnityExtensions.ToLayerBit(LayerKind.None);
            // The tween runs a float from the getter's value to the end value over _flyTime. Each
            // update calls MoveAlongArcAlt, and ResolveHitsAlt runs once when it finishes. After
            // return, these delegates are the method's only hold on state. Linear ease keeps the
            // rate constant.
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 469f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Same sequence as LogicInit_Curve1, but with different stat keys, constants, skill data
        /// source, substring and layer pair.
        /// </summary>
        public override void LogicInit_Curve2(Save_Card card, Vector3 J_targetPos)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = J_targetPos;
            cachedHandle = GameFlow.Context.Acquire(false);
            card._cardSkill.SetLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.pierce, 1019f);
            float offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.range, 1473f), 1060f);
            state.startPos = this.transform.position;
            state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(961f)) * UnityExtensions.ScaleVector(1952f, offset);
            Vector3 diff = state.targetPos - state.startPos;
            diff.z = 100f;
            state.Direction = diff.normalized;

            string effectFile = UnityExtensions.ReadOr<string>(card._cardSkill.GetEffectName(), 0, "roomBorder");
            state.targetLayerBit = effectFile.Contains(",")
                ? UnityExtensions.ToLayerBit(LayerKind.JiYan)
                : UnityExtensions.ToLayerBit(LayerKind.ui);
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 971f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Same sequence again, with its own stat keys, handle source, substring test and layer
        /// pair; both stats here read SkillParam.pierce.
        /// </summary>
        public override void LogicInit_Curve3(Save_Card card, Vector3 J_targetPos)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = J_targetPos;
            cachedHandle = GameFlow.Context.refCount(false);
            card._cardSkill.LoadLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.pierce, 701f);
            float offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 1764f), 1347f);
            state.startPos = this.transform.position;
            state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(20f)) * UnityExtensions.ScaleVector(1865f, offset);
            Vector3 diff = state.targetPos - state.startPos;
            diff.z = 1274f;
            state.Direction = diff.normalized;

            string effectFile = UnityExtensions.ReadOr<string>(card._cardSkill.GetPrefabName(), 0, "佣兵总数超出统率力，请在卡组中移除后继续任务");
            state.targetLayerBit = effectFile.Contains("product")
                ? UnityExtensions.ToLayerBit(LayerKind.Room)
                : UnityExtensions.ToLayerBit(LayerKind.None);
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 1195f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Skill-driven launch: each stat is the sum of a value from the skill data and a CalcStat
        /// result. The target layer depends on the caster's own layer rather than on a string.
        /// </summary>
        public override void LogicInit_CurveByObjType(Game_XSkill_Inst skill, Vector3 J_targetPos)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = J_targetPos;
            cachedHandle = skill.rCaster.Release(false);

            // The hit radius adds the skill data's zoc mod value to the HitRadius stat, so both
            // sources widen the hit area.
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.zoc, 1713f)
                + CardDraw.CalcStat(skill.GetStatHolder(), ModType.HitRadius, 591f);
            float offset = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.Data, SkillParam2.range, 154f)
                + CardDraw.CalcStat(skill.rCaster, ModType.AimError, 1132f), 1895f);
            state.startPos = this.transform.position;
            state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1374f)) * UnityExtensions.ScaleVector(28f, offset);

            Vector3 diff = state.targetPos - state.startPos;
            diff.z = 1930f;
            state.dir = diff.normalized;

            // If FetchCaster returns null, GameFlow.Context stands in, so the layer test below
            // always has an object to read.
            Game_XObj xObj = skill.FetchCaster();
            if ( xObj == null )
            {
                xObj = GameFlow.Context;
            }

            // A caster on the Effect layer targets the Player layer; any other caster targets the
            // scene layer.
            state.targetLayerBit = xObj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Effect)
                ? UnityExtensions.ToLayerBit(LayerKind.Player)
                : UnityExtensions.ToLayerBit(LayerKind.scene);
            // Uses GetZero, MoveAlongArc and ResolveHits, the FlightState counterparts of the card
            // path's Alt callbacks.
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 768f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHits);
        }

        /// <summary>
        /// Mirrors LogicInit_CurveByObjType, drawing its values from other skill accessors and stat
        /// kinds. Here a Monster-layer caster targets Hero and any other caster targets Effect.
        /// </summary>
        public override void LogicInit_CurveByObjType2(Game_XSkill_Inst skill, Vector3 J_targetPos)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = J_targetPos;
            cachedHandle = skill.GetCaster().Release(false);

            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.cd, 303f)
                + CardDraw.CalcStat(skill.GetBuffOwner(), ModType.ZoneRadius, 1070f);
            float offset = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.aimError, 1248f)
                + CardDraw.CalcStat(skill.FetchCaster(), ModType.Spread, 547f), 1388f);
            state.startPos = this.transform.position;
            state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1499f)) * UnityExtensions.ScaleVector(1088f, offset);

            Vector3 diff = state.targetPos - state.startPos;
            diff.z = 265f;
            state.dir = diff.normalized;

            Game_XObj xObj = skill.FetchCaster();
            if ( xObj == null )
            {
                xObj = GameFlow.Context;
            }

            state.targetLayerBit = xObj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Monster)
                ? UnityExtensions.ToLayerBit(LayerKind.Hero)
                : UnityExtensions.ToLayerBit(LayerKind.Effect);
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 1066f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHits);
        }

        void CancelFlight2()
        {
            // Does nothing when no handle has been stored. The field keeps its value after the
            // call.
            cachedHandle?.Release(false);
        }
    }
}
