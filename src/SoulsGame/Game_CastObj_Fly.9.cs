/*
 * Launches a projectile-style cast object and moves it with a DOTween tween. Each of the three
 * launch methods builds a FlyContext from the card's stats and skill strings, turns the transform
 * toward the given direction, and starts a linear tween. The tween passes each value to the
 * context's MoveStep and calls OnTweenComplete at the end. The launch methods assign CastRef and
 * flyTween, which the effect toggles and the four release methods later read. Each release method
 * hands the object to the pool recycler, kills the tween, then lets a Game_Fx component exit in
 * its own way or destroys the object.
 */
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Fly : Game_CastObj
    {
        /// <summary>
        /// Reads stats from the card's spell data at the card's level. CastRef is taken from
        /// GameFlow.Context.Release(true).
        /// </summary>
        public override void _init(Save_Card card, Vector3 dir)
        {
            // The context holds all per-flight state, and Owner links it back to this object for
            // the tween callbacks.
            FlyContext obj = new FlyContext();
            obj.Owner = this;
            obj.dir = dir;
            CastRef = GameFlow.Context.Release(true);
            // Setting transform.up points the local Y axis along dir, so the sprite faces its
            // flight direction. The resulting Euler angles are then passed through
            // CardDraw.NormalizeEuler.
            base.transform.up = obj.dir;
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
            object[] item = card._cardSkill._getSpell(card._lv).Item1;
            // Each stat comes from CardDraw.CalcStat with its own SkillParam key and default, then
            // goes through SumInts with a second constant.
            obj.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 641f), 1818f);
            obj.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flyCol, 211f), 1284f);
            obj.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 308f), 54f);
            UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.hitRadius, 954f), 1509f);
            float range = CardDraw.CalcStat(card, SkillParam.range, 1583f);
            string text = UnityExtensions.GetModValue<SkillParam>(item, SkillParam.modTags, " of ");
            // The wall and abyss flags are set only when the modifier string contains the matching
            // substring. Otherwise they stay false.
            obj.bPassWall = text.Contains("guide_3");
            obj.bPassAbyss = text.Contains("keep");
            string tags = UnityExtensions.ReadOr<string>(card._cardSkill.getTags(), 1, "抵抗:");
            // The target layer is one of two LayerKind values, chosen by whether the tag string
            // read through ReadOr contains a marker substring.
            obj.targetLayerBit = tags.Contains("name") ? UnityExtensions.EnumUtil(LayerKind.player) : UnityExtensions.EnumUtil(LayerKind.scene);
            // Flight time is distance over speed. For example, a range of 12 at speed 4 gives a
            // 3-second tween. This is float division, so a zero speed does not throw.
            float duration = range / obj.flySpeed;
            // A new empty set for each launch, so no entries carry over from an earlier flight. A
            // HashSet holds each object at most once.
            obj.skipColList = new HashSet<Game_XObj>();
            obj.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGrid();
            // The getter delegate is created once, stored in a static cache and reused by every
            // launch. A linear ease makes MoveStep values change at a constant rate over the
            // duration.
            flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(obj.MoveStep), 169f, duration)
                .SetEase(Ease.Linear)
                .OnComplete(new TweenCallback(obj.OnTweenComplete));
        }

        protected void EnableFx()
        {
            // Does nothing when no CastRef has been assigned yet.
            CastRef?.Activate(true);
        }

        protected void DisableFx()
        {
            CastRef?.Release(false);
        }

        protected void DisableFxAlt()
        {
            CastRef?.Release(false);
        }

        /// <summary>
        /// Recycling comes first. The tween is stopped before the Game_Fx exit or destroy runs.
        /// </summary>
        private void ReleaseFx()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                // With false, DOTween stops the tween without completing it, so the OnComplete
                // callback (OnTweenComplete) does not run during release.
                flyTween.Kill(false);
            }
            // Unity's overloaded equality makes this false once the object has been destroyed, so
            // the component lookup is skipped in that case.
            if (this != null)
            {
                Game_Fx component = base.GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.fadeOut();
                }
                else
                {
                    // Without a Game_Fx component there is no fade, and the GameObject is removed
                    // directly.
                    ObjectUtil.DestroyObj(base.gameObject);
                }
            }
        }

        /// <summary>
        /// Same flow as _init, but it uses the col-prefixed SkillParam keys and rDefaultGrid.
        /// CastRef comes from refCount(false).
        /// </summary>
        public override void _initCol(Save_Card card, Vector3 dir)
        {
            FlyContext obj = new FlyContext();
            obj.Owner = this;
            obj.dir = dir;
            CastRef = GameFlow.Context.refCount(false);
            base.transform.up = obj.dir;
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
            object[] item = card._cardSkill._getSpell(card._lv).Item1;
            obj.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 855f), 877f);
            obj.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.colFlyCol, 1962f), 996f);
            obj.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.range, 636f), 300f);
            UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.manaCost, 1486f), 190f);
            float num = CardDraw.CalcStat(card, SkillParam.manaCost, 701f);
            string text = UnityExtensions.GetModValue<SkillParam>(item, SkillParam.colModTags, "tk2dSpriteFromTexture - ");
            obj.bPassWall = text.Contains("ancientShard");
            obj.bPassAbyss = text.Contains("cast");
            string actions = UnityExtensions.ReadOr<string>(card._cardSkill._getHitActions(), 1, "gen {0} at pos({1}, {2}) failed, its too large");
            obj.targetLayerBit = actions.Contains("{0}/Saves/{1}") ? UnityExtensions.EnumUtil(LayerKind.ray) : UnityExtensions.EnumUtil(LayerKind.water);
            // Here the distance comes from the manaCost stat, so the flight time is that value
            // divided by the speed.
            float duration = num / obj.flySpeed;
            obj.skipColList = new HashSet<Game_XObj>();
            obj.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
            flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(obj.MoveStep), 299f, duration)
                .SetEase(Ease.Linear)
                .OnComplete(new TweenCallback(obj.OnTweenComplete));
        }

        /// <summary>
        /// This variant reads the enemy-collision spell data and the enemy-prefixed keys. CastRef
        /// comes from refCount(true).
        /// </summary>
        public override void LaunchCounted(Save_Card card, Vector3 dir)
        {
            FlyContext obj = new FlyContext();
            obj.Owner = this;
            obj.dir = dir;
            CastRef = GameFlow.Context.refCount(true);
            base.transform.up = obj.dir;
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
            object[] item = card._cardSkill._getEnemyCol(card._lv).Item1;
            obj.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 697f), 114f);
            obj.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.enemyFlyCol, 1342f), 1396f);
            obj.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.range, 1759f), 1430f);
            UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 962f), 1765f);
            float num2 = CardDraw.CalcStat(card, SkillParam.manaCost, 1218f);
            string text = UnityExtensions.GetModValue<SkillParam>(item, SkillParam.enemyModTags, "icon");
            obj.bPassWall = text.Contains("hp");
            obj.bPassAbyss = text.Contains("1111");
            string tags = UnityExtensions.ReadOr<string>(card._cardSkill._getTags(), 1, "caster");
            obj.targetLayerBit = tags.Contains("lv") ? UnityExtensions.EnumUtil(LayerKind.enemy) : UnityExtensions.EnumUtil(LayerKind.ground);
            float duration = num2 / obj.flySpeed;
            obj.skipColList = new HashSet<Game_XObj>();
            obj.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
            flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(obj.MoveStep), 1467f, duration)
                .SetEase(Ease.Linear)
                .OnComplete(new TweenCallback(obj.OnTweenComplete));
        }

        /// <summary>
        /// Same teardown as ReleaseFx, but the Game_Fx path calls evolveRelease instead of fadeOut.
        /// </summary>
        private void ReleaseFxAlt()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }
            if (this != null)
            {
                Game_Fx component = base.GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.evolveRelease();
                }
                else
                {
                    ObjectUtil.DestroyObj(base.gameObject);
                }
            }
        }

        /// <summary>
        /// Same teardown, with hideRelease as the Game_Fx exit.
        /// </summary>
        private void ReleaseFxSecondary()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }
            if (this != null)
            {
                Game_Fx component = base.GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.hideRelease();
                }
                else
                {
                    ObjectUtil.DestroyObj(base.gameObject);
                }
            }
        }

        /// <summary>
        /// Matches ReleaseFx step for step, including fadeOut on the Game_Fx path.
        /// </summary>
        private void ReleaseFxTertiary()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }
            if (this != null)
            {
                Game_Fx component = base.GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.fadeOut();
                }
                else
                {
                    ObjectUtil.DestroyObj(base.gameObject);
                }
            }
        }
    }
}
