/*
 * Sets up a lingering area effect from either a skill instance or a card's saved data, then tracks
 * which game objects are inside its circular collider. Each init method sets the object's scale,
 * parent or position. It then picks a collision layer from a condition on its source, sizes
 * `_col`, stores a handle in `castCounter` and registers itself with `GameFlow.Context` through
 * `addCell`. The enter handlers raise `HitEvent` for each entering `Game_XObj`, then either end
 * the effect when `_trapOnce` is set or add the object to `trappedObjects`, which the exit
 * handlers remove it from again. The release helpers undo that registration and release
 * `castCounter`, while the prefab helpers return the object to the pool or destroy it.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;
using System.Collections.Generic;


namespace SoulsGame
{
    public partial class Game_CastObj_StayFx : Game_CastObj, IObjStatusView
    {
        /// <summary>
        /// Wraps the skill instance in a fresh `SkillCastState` so that `TurnStarted` can later
        /// invoke that skill through it.
        /// </summary>
        public override void init_fromSkill(Game_XSkill_Inst inst, Vector3 pos_w)
        {
            var state = new SkillCastState();
            state.skillInst = inst;

            // The scale is multiplied here, before the radius step divides by `localScale.x`; for
            // example, a configured radius of 4 with `localScale.x` of 2 yields `_col.radius` 2.
            transform.localScale *= state.skillInst.GetCastDuration();
            transform.parent = GameFlow.CameraBounds.GetRootTrans();

            castCounter = state.skillInst.Caster().refCount(true);

            // Plain assignment replaces any handler that was set on `TurnStarted` before.
            TurnStarted = state.InvokeSkill;

            float radius = UnityExtensions.GetModValue<SkillParam2>(state.skillInst.GetData2(), SkillParam2.trigger, 1003f);
            // Combines a value read from the skill data with a stat computed from the caster,
            // truncated to `int` by the cast, then adjusted once more by `OffsetInt`.
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(state.skillInst.GetData(), SkillParam2.hurt, 0), 1) +
                (int)CardDraw.CalcStat(state.skillInst.FetchCaster(), ModType.areaId, 730f);
            remainingHits = UnityExtensions.OffsetInt(remainingHits, 0, -22);

            var xObj = state.skillInst.getMasterXObj();
            // Without a master object, `GameFlow.Context` stands in, so the layer comparison below
            // always has an object to read.
            if (xObj == null)
            {
                xObj = GameFlow.Context;
            }

            // The effect's layer follows the layer of the object that owns the skill.
            var r_trigger = xObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui) ? LayerUtil.ToLayer(LayerKind.trigger2) : LayerUtil.ToLayer(LayerKind.trigger1);
            gameObject.layer = r_trigger;

            _col.radius = radius / transform.localScale.x;
            _col.isTrigger = false;

            // Registration here is undone by `removeCell` in the release helpers.
            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Card variant: position comes from card stats instead of a parent, and scale is
        /// untouched, so the stat value is used directly as the collider radius.
        /// </summary>
        public override void init_fromCard(Save_Card cardData, Vector3 pos_w)
        {
            castCounter = GameFlow.Context.refCount(true);
            _ = cardData._cardSkill;

            float atkRadius = CardDraw.CalcStat(cardData, SkillParam.atkCd, 395f);
            float atkPosOffset = UnityExtensions.SumInts(CardDraw.CalcStat(cardData, SkillParam.range, 606f), 153f);
            // Shifts the world position along a direction built from `Vector3.right`, by a length
            // that grows with `atkPosOffset`, before `CardDraw.ToPosition` maps it to the final
            // position.
            pos_w += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1156f)) * UnityExtensions.ScaleVector(1456f, atkPosOffset);
            transform.position = CardDraw.ToPosition(pos_w);

            // The layer depends on whether the string read from the prototype id contains an
            // underscore.
            var r_trigger_bossOrNot = UnityExtensions.ReadOr<string>(cardData._cardSkill.getPrototypeID(), 1, "notBlankPos").Contains("_") ? LayerUtil.ToLayer(LayerKind.triggerBoss) : LayerUtil.ToLayer(LayerKind.triggerEnemy);
            gameObject.layer = r_trigger_bossOrNot;

            _col.radius = atkRadius;
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Colliders without a `Game_XObj` component are ignored entirely, so no event fires for
        /// them.
        /// </summary>
        private void OnHurt_onEnter(Collider2D col)
        {
            var xObj = col.GetComponent<Game_XObj>();
            if (xObj == null)
            {
                return;
            }

            var dir = xObj.transform.position - transform.position;
            dir.z = 180f;
            dir.Normalize();
            HitEvent?.Invoke(xObj, xObj.transform.position, dir);

            // With `_trapOnce`, the first target ends the effect: through `Game_Fx.SetFxLifeEnd`
            // when that component exists, otherwise by destroying the `GameObject`. Otherwise the
            // target stays in `trappedObjects` until it exits.
            if (_trapOnce)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.SetFxLifeEnd();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
            else
            {
                trappedObjects.Add(xObj);
            }
        }

        /// <summary>
        /// Same flow as `OnHurt_onEnter`, but it ends a `Game_Fx` through `SetFxEnd` and uses a
        /// different z before normalizing.
        /// </summary>
        private void OnHurt_onEnter_disappear(Collider2D col)
        {
            var xObj = col.GetComponent<Game_XObj>();
            if (xObj == null)
            {
                return;
            }

            var dir = xObj.transform.position - transform.position;
            dir.z = 28f;
            dir.Normalize();
            HitEvent?.Invoke(xObj, xObj.transform.position, dir);

            if (_trapOnce)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.SetFxEnd();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
            else
            {
                trappedObjects.Add(xObj);
            }
        }

        /// <summary>
        /// Hard-trigger skill variant: it parents under the skill root, scales by `getSkillScale`,
        /// and takes its counter handle from the caster's `Release(false)`.
        /// </summary>
        public override void init_fromSkill_hardTrigger(Game_XSkill_Inst inst, Vector3 pos_w)
        {
            var state = new SkillCastState();
            state.skillInst = inst;

            transform.localScale *= state.skillInst.getSkillScale();
            transform.parent = GameFlow.CameraBounds.GetSkillRoot();

            castCounter = state.skillInst.get_Caster().Release(false);

            TurnStarted = state.InvokeSkill;

            float radius = UnityExtensions.GetModValue<SkillParam2>(state.skillInst.GetData2(), SkillParam2.range, 1306f);
            // Built like the hit count in `init_fromSkill`, but from `rData`, a different caster
            // accessor and different `OffsetInt` arguments.
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(state.skillInst.rData, SkillParam2.zoneId, 1), 0) +
                (int)CardDraw.CalcStat(state.skillInst.GetCaster2(), ModType.fxId, 1606f);
            remainingHits = UnityExtensions.OffsetInt(remainingHits, 1, -60);

            var xObj = state.skillInst.GetCasterAlt();
            if (xObj == null)
            {
                xObj = GameFlow.Context;
            }

            var r_trigger = xObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Effect) ? LayerUtil.ToLayer(LayerKind.skillTrigger2) : LayerUtil.ToLayer(LayerKind.skillTrigger1);
            gameObject.layer = r_trigger;

            _col.radius = radius / transform.localScale.x;
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Null-conditional calls let this run after `GameFlow.Context` or `castCounter` are gone.
        /// </summary>
        private void refPrefabNormalFxPos_release()
        {
            GameFlow.Context?.removeCell(this);
            castCounter?.Release(true);
        }

        /// <summary>
        /// Identical to `refPrefabNormalFxPos_release`.
        /// </summary>
        private void refPrefabSkillPos_release()
        {
            GameFlow.Context?.removeCell(this);
            castCounter?.Release(true);
        }

        /// <summary>
        /// Like `init_fromCard`, but `_col` is made a trigger and the layer depends on whether the
        /// attack fx name contains "[".
        /// </summary>
        public override void init_freeTrigger2(Save_Card cardData, Vector3 pos_w)
        {
            castCounter = GameFlow.Context.Release(true);
            _ = cardData._cardSkill;

            var atkRadius = CardDraw.CalcStat(cardData, SkillParam.atkTimes, 1463f);
            var atkPosOffset_back = UnityExtensions.SumInts(CardDraw.CalcStat(cardData, SkillParam.hitRadius, 753f), 1164f);
            pos_w += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1816f)) * UnityExtensions.ScaleVector(289f, atkPosOffset_back);
            transform.position = CardDraw.ToPosition(pos_w);

            var r_trigger_column = UnityExtensions.ReadOr<string>(cardData._cardSkill.getAtkFxName(), 0, "").Contains("[") ? LayerUtil.ToLayer(LayerKind.columnTrapper) : LayerUtil.ToLayer(LayerKind.columnFree);
            gameObject.layer = r_trigger_column;

            _col.radius = atkRadius;
            _col.isTrigger = true;

            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Like `init_fromCard`, but `_col` is made a trigger and the layer depends on whether the
        /// buff name contains the given substring.
        /// </summary>
        public override void init_fromCard_hardTrigger(Save_Card cardData, Vector3 pos_w)
        {
            castCounter = GameFlow.Context.refCount(true);
            _ = cardData._cardSkill;

            var atkRadius = CardDraw.CalcStat(cardData, SkillParam.hitRadius, 100f);
            var atkPosOffset = UnityExtensions.SumInts(CardDraw.CalcStat(cardData, SkillParam.aimError, 474f), 471f);
            pos_w += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(844f)) * UnityExtensions.ScaleVector(1047f, atkPosOffset);
            transform.position = CardDraw.ToPosition(pos_w);

            var r_trigger_charge = UnityExtensions.ReadOr<string>(cardData._cardSkill.getBuffName(), 0, "/playerData").Contains("ui_itemDesc") ? LayerUtil.ToLayer(LayerKind.chargeAreaLast) : LayerUtil.ToLayer(LayerKind.chargeFree);
            gameObject.layer = r_trigger_charge;

            _col.radius = atkRadius;
            _col.isTrigger = true;

            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Differs from the other release helpers only in passing false to `Release`.
        /// </summary>
        private void refPrefabPos_release()
        {
            GameFlow.Context?.removeCell(this);
            castCounter?.Release(false);
        }

        /// <summary>
        /// Removal happens only when `_trapOnce` is false, mirroring the enter handlers, which add
        /// to `trappedObjects` only in that case.
        /// </summary>
        private void OnHurt_onExit(Collider2D col)
        {
            var xObj = col.GetComponent<Game_XObj>();
            if (xObj == null)
            {
                return;
            }

            if (_trapOnce is false)
            {
                trappedObjects.Remove(xObj);
            }
        }

        /// <summary>
        /// Exit counterpart of `OnHurt_onEnter_disappear`, with the same removal rule.
        /// </summary>
        private void OnHurt_onExit_disappear(Collider2D col)
        {
            var xObj = col.GetComponent<Game_XObj>();
            if (xObj == null)
            {
                return;
            }

            if (_trapOnce is false)
            {
                trappedObjects.Remove(xObj);
            }
        }

        /// <summary>
        /// Hands the `GameObject` back to `GameFlow.PoolRecycler` instead of destroying it.
        /// </summary>
        private void refPrefabPos_prefab()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }

        private void refPrefabSkillPos_prefab()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }

        private void refPrefabFx_prefab()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }

        /// <summary>
        /// Skips destruction while the game is quitting and destroys the object otherwise.
        /// </summary>
        private void refPrefabSkillPos_true()
        {
            if (GameFlow.IsQuitting)
            {
                return;
            }
            ObjectUtil.DestroyObject(gameObject);
        }

        private void refPrefabPos_true()
        {
            if (GameFlow.IsQuitting)
            {
                return;
            }
            ObjectUtil.DestroyObject(gameObject);
        }

    }
}
