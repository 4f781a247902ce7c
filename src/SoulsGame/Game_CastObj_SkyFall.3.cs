/*
 * Launches a falling cast object: each Launch method builds a per-launch state object, places this
 * object at a start point near the target, picks the collision layer the state will hit, and
 * starts a linear DOTween float tween. The tween feeds its value to the state's UpdatePosition and
 * calls its OnFlyComplete at the end. The shared fields _game and flyTween are set by every launch
 * and read by the small helpers and the cleanup methods. Each cleanup method recycles the object,
 * kills the tween, then lets a Game_Fx play an exit or destroys the object.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;


namespace SoulsGame
{
    /// <summary>
    /// 天降 类
    /// </summary>
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        /// <summary>
        /// Skill launch: the hit radius and offset height both add a skill-data modifier to a
        /// caster stat, so buffs on the caster change the fall.
        /// </summary>
        public override void LaunchFromSkill(Game_XSkill_Inst inst, Vector3 targetPos){
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = targetPos;
            // The value returned by Hold(true) on the caster is kept in _game; the helper methods
            // below act on it later.
            _game = inst.Caster().Hold(true);
            state.hitRadius = GameUtil.GetModValue<SkillStat>(inst.GetData2(), SkillStat.triggerInv, 119f) + StatCalculator.CalcStat(inst.Caster(), BuffStat.thorns, 874f);
            float flyHeight = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(inst.RawData(), SkillStat.FlyHeight, 834f) + StatCalculator.CalcStat(inst.Caster(), BuffStat.hitRadius, 742f), 673f);

            // The target is shifted along the direction from OffsetByDirection, and flyHeight
            // enters only through the scale factor. So a larger flyHeight moves the point farther
            // along that same direction.
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(916f)) * GameUtil.ScaleVector(1849f, flyHeight);

            // The transform is placed at the start point before the tween exists, so the object
            // never shows at its old position for a frame.
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;

            Game_XObj outTarget = inst.GetCaster2();
            // With no caster object, GameFlow.Context decides the side instead. Without this,
            // reading the layer below would fail on null.
            if (outTarget == null) {
                outTarget = GameFlow.Context;
            }
            // A caster on the Team layer aims at the Enemy layer, and any other layer aims at
            // Player.
            state.targetLayerBit = outTarget.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? GameUtil.ToEnumLayer(LayerKind.Enemy) : GameUtil.ToEnumLayer(LayerKind.Player);

            // The getter delegate is created once and cached in a static TweenCache field, so
            // later launches reuse it. The tween runs linearly from the getter's value to 1556
            // over _flyTime, and its handle goes into flyTween for the cleanup methods.
            flyTween = DOTween.To(TweenCache.cachedSourceGetter ?? (TweenCache.cachedSourceGetter = new DOGetter<float>(TweenCache.Instance.ReadZero)), new DOSetter<float>(state.UpdatePosition),
               1556f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.OnFlyComplete));
        }

        /// <summary>
        /// The null-conditional call does nothing until a launch has assigned _game.
        /// </summary>
        private void refCount_in_kill() {
            _game?.refCount(true);
        }
        private void RetainEffectOnLaunch()
        {
            _game?.refCount(true);
        }
        private void ReleaseEffect2()
        {
            _game?.Hold(false);
        }

        /// <summary>
        /// Card launch: stats come only from the card's skill config for level data._lv (Item1 of
        /// the returned tuple), with no caster stats added.
        /// </summary>
        public override void LaunchFromCard(Save_Card data, Vector3 targetPos){
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = targetPos;

            object[] skillData = data._cardSkill.getCardSkillConfig(data._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(skillData, SkillStats.playTime, 1784f);
            float flyHeight = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(skillData, SkillStats.flySpeed, 555f), 1976f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(59f)) * GameUtil.ScaleVector(1785f, flyHeight);

            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            // Unlike the skill launches, _game here is GameFlow.Context, and it takes a
            // refCount(true) at once.
            _game = GameFlow.Context;
            _game.refCount(true);

            // Reads entry 1 of the card's cast-type data as a string and falls back to the given
            // text if it can't.
            string type = GameUtil.ReadOr<string>(data._cardSkill.rCastTypeData, 1, "{0} {1} {2}x{3}\n");
            // The layer is Monster only when the string holds the given substring, and None
            // otherwise.
            state.targetLayerBit = type.Contains("ic/Fight_eq_icon_nb") ? GameUtil.ToEnumLayer(LayerKind.Monster) : GameUtil.ToEnumLayer(LayerKind.None);

            // This path caches and uses its own getter (cachedTargetGetter with ReadZeroAlt),
            // separate from the one the skill launches share.
            flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = new DOGetter<float>(TweenCache.Instance.ReadZeroAlt)), new DOSetter<float>(state.UpdatePosition),
               1427f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.OnFlyComplete));
        }

        public override void LaunchFromCoat(Game_XSkill_Inst inst, Vector3 targetPos){
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = targetPos;
            // The coat launch stores the result of Release(true) instead of Hold(true).
            _game = inst.get_Caster().Release(true);
            state.hitRadius = GameUtil.GetModValue<SkillStat>(inst.GetData(), SkillStat.type, 319f) + StatCalculator.CalcStat(inst.GetCaster2(), BuffStat.hitPower, 1457f);
            float flyHeight = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(inst.GetData2(), SkillStat.FallHeight, 1339f) + StatCalculator.CalcStat(inst.GetCaster2(), BuffStat.HeightBonus, 746f), 1682f);

            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1202f)) * GameUtil.ScaleVector(1197f, flyHeight);

            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            Game_XObj target = inst.GetCasterAlt();
            if (target == null) {
                target = GameFlow.Context;
            }
            // A source on the Effect layer aims at Hero, and any other layer aims at None.
            state.targetLayerBit = target.gameObject.layer == LayerUtil.GetLayer(LayerKind.Effect) ? GameUtil.ToEnumLayer(LayerKind.Hero) : GameUtil.ToEnumLayer(LayerKind.None);

            flyTween = DOTween.To(TweenCache.cachedSourceGetter ?? (TweenCache.cachedSourceGetter = new DOGetter<float>(TweenCache.Instance.ReadZero)), new DOSetter<float>(state.UpdatePosition),
               348f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.OnFlyComplete));
        }

        private void ReleaseEffect()
        {
            _game?.Release(true);
        }

        /// <summary>
        /// Kill(true) first completes the tween, so the setter receives its end value and
        /// OnComplete still runs before the kill.
        /// </summary>
        private void CleanupOnFinish()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }

            // Unity's overloaded equality makes this false once the component has been destroyed.
            // The branch below then either lets Game_Fx play its finish or destroys the object
            // outright.
            if (this != null)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.PlayFinish();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }


        private void refCount_in_finish()
        {
            _game?.refCount(true);
        }

        /// <summary>
        /// Same shape as CleanupOnFinish, except Kill(false) stops the tween where it is and skips
        /// OnComplete, and the Fx plays its reset.
        /// </summary>
        private void CleanupOnReset()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }

            if (this != null)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.PlayReset();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }

        /// <summary>
        /// Completes the tween through Kill(true) like the finish path, but the Fx plays its
        /// despawn.
        /// </summary>
        private void CleanupOnDespawn()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }

            if (this != null)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.PlayDespawn();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }


        public override void LaunchWithWater(Game_XSkill_Inst inst, Vector3 targetPos)
        {
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = targetPos;
            // The water launch stores the result of Hold(false). Its target is taken from
            // inst.GetTarget(), with GameFlow.Context used when that is null.
            _game = inst.FetchCaster().Hold(false);
            state.hitRadius = GameUtil.GetModValue<SkillStat>(inst.rData, SkillStat.cd, 600f) + StatCalculator.CalcStat(inst.GetCaster(), BuffStat.RangeBonus, 697f);
            float flyHeight = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(inst.GetData(), SkillStat.DropHeight, 587f) + StatCalculator.CalcStat(inst.rCaster, BuffStat.FallBonus, 1381f), 1864f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(285f)) * GameUtil.ScaleVector(1268f, flyHeight);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            Game_XObj target = inst.GetTarget();
            if (target == null) {
                target = GameFlow.Context;
            }
            // A target on the water layer aims at Boss, and any other layer aims at Ground.
            state.targetLayerBit = target.gameObject.layer == LayerUtil.GetLayer(LayerKind.water) ? GameUtil.ToEnumLayer(LayerKind.Boss) : GameUtil.ToEnumLayer(LayerKind.Ground);
            flyTween = DOTween.To(TweenCache.cachedSourceGetter ?? (TweenCache.cachedSourceGetter = new DOGetter<float>(TweenCache.Instance.ReadZero)), new DOSetter<float>(state.UpdatePosition),
               303f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.OnFlyComplete));
        }

        /// <summary>
        /// Completes the tween through Kill(true), then plays the Fx disable exit or destroys the
        /// object when no Game_Fx is attached.
        /// </summary>
        private void CleanupOnDisable()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }

            if (this != null)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.PlayDisable();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }
    }
}
