/*
 * Launches a card or skill projectile that falls from above onto a target point, then tweens it
 * there and hands off to a per-shot state object. Each Cast method follows the same order: it
 * builds a state object, reads a hit radius and an offset from level data, shifts the target
 * sideways, places the object at target plus _fromPos, picks a target layer and starts a DOTween
 * on flyTween. The flyTween and _powerProxySystem fields are shared with the recycle and toggle
 * helpers, which expect a Cast method to have set them first.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using SoulsGame;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// 卡组技能攻击物品 - 天降
    /// </summary>
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        /// <inheritdoc />
        public override void CastSkyShot(Save_Card card, Vector3 pos)
        {
            // A fresh state per call keeps this shot's positions and radius apart from any earlier
            // shot; owner lets its callbacks reach back to this object.
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = pos;
            // Item1 of the level-indexed tuple is the modifier array that both the hit radius and
            // the sideways offset are read from.
            object[] tuple = card._cardSkill.GetExtraTup4(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(tuple, SkillStats.atkTimes, 1106f);
            float directionValue = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(tuple, SkillStats.manaCost, 1588f), 502f);
            // The target is shifted along Vector3.right by an amount scaled with directionValue.
            // This must run before startPos is set, because the start point is derived from the
            // shifted target.
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1208f)) * GameUtil.ScaleVector(339f, directionValue);
            // The start point is the target plus _fromPos. For example, a target of (10,0,5) with
            // _fromPos of (0,20,0) gives a start of (10,20,5).
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            // The proxy is kept in a field so that EnableFxHandle and DisableFxHandle can switch
            // it later; here it is turned off for the flight.
            _powerProxySystem = GameFlow.Context;
            _powerProxySystem.SetActive(false);
            // Reads shot argument 0 and falls back to a fixed string when it is absent, so the
            // Contains check below never runs on null.
            string textValue = GameUtil.ReadOr<string>(card._cardSkill.GetShotArgs(), 0, "Calling clip.Play() with a null clip");
            state.targetLayerBit = textValue.Contains("/") ? GameUtil.ToEnumLayer(LayerKind.GameFriendSoul) : GameUtil.ToEnumLayer(LayerKind.ui);
            // The tween drives a float from the cached getter to the end value over _flyTime and
            // feeds each step to state.UpdatePosition. OnFlyComplete runs when it ends, and
            // keeping it in flyTween lets the recycle helpers stop it early.
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, state.UpdatePosition, 32f, _flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }

        /// <inheritdoc />
        public override void CastPierceShot(Save_Card card, Vector3 pos)
        {
            // This follows the sky-shot pattern, but it reads the fifth extra tuple and the pierce
            // stat, and it calls refCount instead of SetActive.
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = pos;
            object[] tuple = card._cardSkill.GetExtraTup5(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(tuple, SkillStats.pierce, 1380f);
            float directionValue = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(tuple, SkillStats.flySpeed, 1237f), 278f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1030f)) * GameUtil.ScaleVector(1886f, directionValue);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            _powerProxySystem = GameFlow.Context;
            _powerProxySystem.refCount(false);
            string textValue = GameUtil.ReadOr<string>(card._cardSkill.GetPierceArgs(), 1, "product");
            state.targetLayerBit = textValue.Contains("") ? GameUtil.ToEnumLayer(LayerKind.GameFriendBullet) : GameUtil.ToEnumLayer(LayerKind.ui);
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, state.UpdatePosition, 1454f, _flyTime).SetEase(Ease.Unset).OnComplete(state.OnFlyComplete);
        }

        /// <summary>
        /// Sends the object back to the pool and stops its flight, then lets a Game_Fx component
        /// recycle itself or destroys the object outright.
        /// </summary>
        private void ReturnToPool()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            // flyTween is only set once a Cast method has run, so the check covers objects
            // recycled before any cast.
            if (flyTween != null)
                flyTween.Kill();
            // Unity's overloaded equality makes this false once the object is destroyed, which
            // avoids calling GetComponent on a dead object.
            if (this != null)
            {
                Game_Fx game_Fx = GetComponent<Game_Fx>();
                if (game_Fx != null)
                {
                    game_Fx.Recycle();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }
        /// <summary>
        /// The null-conditional turns this into a no-op until a Cast method has assigned the proxy.
        /// </summary>
        private void EnableFxHandle()
        {
            _powerProxySystem?.Release(true);
        }
        private void DisableFxHandle()
        {
            _powerProxySystem?.SetActive(true);
        }
        /// <summary>
        /// This differs from ReturnToPool in two ways: Kill(true) completes the tween first, so
        /// OnFlyComplete still fires, and the effect is recycled through RecycleInstances.
        /// </summary>
        private void RefreshForms()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
                flyTween.Kill(true);
            if (this != null)
            {
                Game_Fx game_Fx = GetComponent<Game_Fx>();
                if (game_Fx != null)
                {
                    game_Fx.RecycleInstances();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }

        /// <inheritdoc />
        public override void CastTimedBurst(Save_Card card, Vector3 pos)
        {
            // The timed-burst variant reads the second extra tuple and derives the offset from the
            // playTime stat.
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = pos;
            object[] tuple = card._cardSkill.GetExtraTup2(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(tuple, SkillStats.atkTimes, 258f);
            float directionValue = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(tuple, SkillStats.playTime, 99f), 1802f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(844f)) * GameUtil.ScaleVector(1689f, directionValue);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            _powerProxySystem = GameFlow.Context;
            _powerProxySystem.refCount(true);
            string textValue = GameUtil.ReadOr<string>(card._cardSkill.GetBurstArgs(), 1, "RandomSpawnsCoroutine");
            state.targetLayerBit = textValue.Contains("*") ? GameUtil.ToEnumLayer(LayerKind.GameCamp) : GameUtil.ToEnumLayer(LayerKind.GameTeamSoul);
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, state.UpdatePosition, 1231f, _flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }

        /// <inheritdoc />
        public override void CastRangedVolley(Save_Card card, Vector3 pos)
        {
            // Both the hit radius and the offset are read from the same range stat, each with its
            // own accompanying value.
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = pos;
            object[] tuple = card._cardSkill.GetExtraTup2(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(tuple, SkillStats.range, 1675f);
            float directionValue = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(tuple, SkillStats.range, 566f), 1004f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1387f)) * GameUtil.ScaleVector(29f, directionValue);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            _powerProxySystem = GameFlow.Context;
            _powerProxySystem.refCount(true);
            string textValue = GameUtil.ReadOr<string>(card._cardSkill.GetVolleyArgs(), 1, "tn");
            state.targetLayerBit = textValue.Contains("_quest") ? GameUtil.ToEnumLayer(LayerKind.GameFriendCast) : GameUtil.ToEnumLayer(LayerKind.team_0);
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, state.UpdatePosition, 379f, _flyTime).SetEase(Ease.Unset).OnComplete(state.OnFlyComplete);
        }

        /// <inheritdoc />
        public override void CastFromSkillInst(Game_XSkill_Inst instance, Vector3 pos)
        {
            // The proxy here comes from the skill's caster rather than from GameFlow.Context.
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = pos;
            _powerProxySystem = instance.GetCaster().Release(false);
            // The hit radius is the skill's own stat plus the DamageRange total from the
            // instance's buffs.
            state.hitRadius = GameUtil.GetModValue<SkillStat>(instance.rData, SkillStat.type, 1549f) + StatCalculator.CalcStat(instance.GetBuffs(), BuffStat.DamageRange, 294f);
            // The speed stat and the FlySpeed buff total are added together before SumInts
            // combines them.
            float directionValue = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(instance.rData, SkillStat.speed, 415f) + StatCalculator.CalcStat(instance.GetBuffs(), BuffStat.FlySpeed, 508f), 1513f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1106f)) * GameUtil.ScaleVector(43f, directionValue);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            Game_XObj playerSoul = instance.GetCasterAlt();
            // When the instance has no caster, GameFlow.Context stands in for it.
            if (playerSoul == null)
            {
                playerSoul = GameFlow.Context;
            }
            // A caster on the GameTeamSoul layer aims at the GameFriendSkill layer, and any other
            // caster aims at team_0.
            state.targetLayerBit = playerSoul.gameObject.layer == LayerUtil.ToLayer(LayerKind.GameTeamSoul) ? GameUtil.ToEnumLayer(LayerKind.GameFriendSkill) : GameUtil.ToEnumLayer(LayerKind.team_0);
            // Unlike the card variants, this one starts from ReadZero instead of ReadZeroAlt.
            flyTween = DOTween.To(TweenCache.Instance.ReadZero, state.UpdatePosition, 510f, _flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }

    }
}
