/*
 * Launches a projectile that falls onto a target from one of several entry points. Each entry
 * point works out a hit radius and a ratio from skill or card data plus caster stats. It shifts
 * the target sideways by an amount scaled by that ratio, places the object at the shifted target
 * plus _fromPos and picks a target layer. It then starts a DOTween float tween whose setter feeds
 * a per-flight state object and whose completion calls that object's OnFlyComplete. Each call
 * builds its own state, but all calls overwrite the shared FlyRefHandle and flyTween fields.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

namespace SoulsGame
{
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        /// <summary>
        /// Entry point for a skill instance; the caster reference taken here stays in FlyRefHandle
        /// until ActBegin calls Release on it.
        /// </summary>
        public override void RunInit(Game_XSkill_Inst xskillInst, Vector3 targetFxPos)
        {
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = targetFxPos;
            this.FlyRefHandle = xskillInst.GetCasterRef().refCount(true);
            // 前方求径搜索球体范围
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xskillInst.rData, SkillParam2.rangeMin, 712f) + CardDraw.CalcStat(xskillInst.FetchCaster(), ModType.level, 665f);
            // The ratio only scales the sideways shift of the target below; it does not affect
            // hitRadius.
            float fangXianJustRatio = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xskillInst.rData, SkillParam2.rangeMax, 1356f) + CardDraw.CalcStat(xskillInst.GetCaster(), ModType.drainHp, 981f), 869f);

            // The target is shifted before startPos is derived, so the start and end points carry
            // the same offset and the path keeps the shape given by _fromPos.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(310f)) * UnityExtensions.ScaleVector(1329f, fangXianJustRatio);
            state.startPos = state.targetPos + this._fromPos;
            // Placing the transform now makes the object appear at its start before the tween's
            // first update.
            this.transform.position = state.startPos;

            Game_XObj bullet = xskillInst.Caster();
            // Without a caster, GameFlow.Context stands in, so the layer test below always has a
            // GameObject to read.
            if (bullet == null)
            {
                bullet = GameFlow.Context;
            }

            // Only a caster on the enemy layer gets the ally target layer; a caster on any other
            // layer gets the hero layer.
            state.targetLayerBit = bullet.gameObject.layer == LayerUtil.GetLayer(LayerKind.enemy) ? UnityExtensions.ToEnumLayer(LayerKind.ally) : UnityExtensions.ToEnumLayer(LayerKind.hero);

            // The tween sends its float to UpdatePosition each frame over _flyTime and calls
            // OnFlyComplete at the end; keeping it in flyTween replaces any earlier tween
            // reference.
            this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(state.UpdatePosition), 1415f, this._flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }

        void ActBegin()
        {
            // The null-conditional makes this a no-op when no handle is held, for example before
            // any launch.
            this.FlyRefHandle?.Release(true);
        }

        /// <summary>
        /// Card variant: it reads Item1 of the card skill's data at card._lv instead of a skill
        /// instance, uses CastState, and holds the enabled GameFlow.Context as its handle rather
        /// than a caster reference.
        /// </summary>
        public override void CastSkyFallFromCard(Save_Card card, Vector3 targetFxPos)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = targetFxPos;
            object[] tar = card._cardSkill.GetLevelData(card._lv).Item1;
            // 前方求径搜索球体范围
            state.hitRadius = UnityExtensions.GetModValue<SkillParam>(tar, SkillParam.flySpeed, 606f);
            // Both the radius and the ratio come from the same flySpeed key and differ only in
            // their defaults.
            float fangXianJustRatio = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam>(tar, SkillParam.flySpeed, 1925f), 1945f);

            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1568f)) * UnityExtensions.ScaleVector(1014f, fangXianJustRatio);
            state.startPos = state.targetPos + this._fromPos;
            this.transform.position = state.startPos;
            this.FlyRefHandle = GameFlow.Context;
            this.FlyRefHandle.SetEnabled(true);

            // An empty string is used when the first skill argument is absent, and that case falls
            // to the ray layer.
            string skillId = UnityExtensions.ReadOr<string>(card._cardSkill.GetSkillArgs(), 0, "");
            state.targetLayerBit = skillId.Contains("S4365") ? UnityExtensions.ToEnumLayer(LayerKind.monster) : UnityExtensions.ToEnumLayer(LayerKind.ray);
            // Unlike the skill-instance paths, this tween starts from ReadZeroAlt and uses
            // Ease.Unset.
            this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZeroAlt), new DOSetter<float>(state.UpdatePosition), 362f, this._flyTime).SetEase(Ease.Unset).OnComplete(state.OnFlyComplete);
        }

        public override void CastSkyFallArc(Game_XSkill_Inst xskillInst, Vector3 targetFxPos)
        {
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = targetFxPos;
            // The handle here comes from rCaster.Release(false) rather than a refCount call, but
            // ActBegin still releases whatever it holds.
            this.FlyRefHandle = xskillInst.rCaster.Release(false);
            // 前方求径搜索球体范围
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xskillInst.GetData(), SkillParam2.triggerPeriod, 715f) + CardDraw.CalcStat(xskillInst.GetCaster(), ModType.rangeAdd, 240f);
            float fangXianJustRatio = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xskillInst.GetData3(), SkillParam2.flyDistance, 1768f) + CardDraw.CalcStat(xskillInst.Caster(), ModType.distanceAdd, 621f), 717f);

            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(110f)) * UnityExtensions.ScaleVector(920f, fangXianJustRatio);
            state.startPos = state.targetPos + this._fromPos;
            this.transform.position = state.startPos;

            Game_XObj bullet = xskillInst.GetCaster2();
            if (bullet == null)
            {
                bullet = GameFlow.Context;
            }

            // A caster on the Team layer targets the player layer; a caster on any other layer
            // targets Team itself.
            state.targetLayerBit = bullet.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.ToEnumLayer(LayerKind.player) : UnityExtensions.ToEnumLayer(LayerKind.Team);

            this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(state.UpdatePosition), 1995f, this._flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }

        public override void CastSkyFallDrop(Game_XSkill_Inst xskillInst, Vector3 targetFxPos)
        {
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = targetFxPos;
            // Same flow as RunInit, except the radius and ratio come from different keys and
            // stats, and the handle comes from GetCasterAlt.
            this.FlyRefHandle = xskillInst.GetCasterAlt().refCount(false);
            // 前方求径搜索球体范围
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xskillInst.GetData(), SkillParam2.rangeMin, 567f) + CardDraw.CalcStat(xskillInst.rCaster, ModType.radiusAdd, 509f);
            float fangXianJustRatio = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xskillInst.get_Data(), SkillParam2.castRange, 534f) + CardDraw.CalcStat(xskillInst.FetchCaster(), ModType.speedAdd, 756f), 1026f);

            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(121f)) * UnityExtensions.ScaleVector(220f, fangXianJustRatio);
            state.startPos = state.targetPos + this._fromPos;
            this.transform.position = state.startPos;

            Game_XObj bullet = xskillInst.GetCaster();
            if (bullet == null)
            {
                bullet = GameFlow.Context;
            }

            // Team-layer casters hit the npc layer; all other casters hit the Effect layer.
            state.targetLayerBit = bullet.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.ToEnumLayer(LayerKind.npc) : UnityExtensions.ToEnumLayer(LayerKind.Effect);

            this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(state.UpdatePosition), 1781f, this._flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }

        public override void CastSkyFallRise(Game_XSkill_Inst xskillInst, Vector3 targetFxPos)
        {
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = targetFxPos;
            // The rise variant reads its radius from the cd key and its ratio from the radius key,
            // each with its own stat bonus.
            this.FlyRefHandle = xskillInst.GetCasterAlt().Release(true);
            // 前方求径搜索球体范围
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xskillInst.RawData(), SkillParam2.cd, 505f) + CardDraw.CalcStat(xskillInst.GetCaster(), ModType.cdReduce, 220f);
            float fangXianJustRatio = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xskillInst.rData, SkillParam2.radius, 495f) + CardDraw.CalcStat(xskillInst.GetCaster2(), ModType.flyTimeAdd, 893f), 1807f);

            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(385f)) * UnityExtensions.ScaleVector(671f, fangXianJustRatio);
            state.startPos = state.targetPos + this._fromPos;
            this.transform.position = state.startPos;

            Game_XObj bullet = xskillInst.GetRecentCaster();
            if (bullet == null)
            {
                bullet = GameFlow.Context;
            }

            // Here the caster's layer is compared against water, and the ground layer is chosen
            // only on a match.
            state.targetLayerBit = bullet.gameObject.layer == LayerUtil.GetLayer(LayerKind.water) ? UnityExtensions.ToEnumLayer(LayerKind.ground) : UnityExtensions.ToEnumLayer(LayerKind.Effect);

            // Like the card path, this tween uses Ease.Unset instead of Ease.Linear.
            this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(state.UpdatePosition), 1080f, this._flyTime).SetEase(Ease.Unset).OnComplete(state.OnFlyComplete);
        }
    }
}
