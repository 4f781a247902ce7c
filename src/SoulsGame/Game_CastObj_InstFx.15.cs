/*
 * Sets up a pooled effect object for a card or skill cast and then drives its periodic hit checks.
 * Each Setup method builds a fresh CardCastState or SkillCastContext and takes a reference to the
 * owner into ownerTransformRef. It derives hit radius, spread and check count, then orients and
 * places the transform and picks the target layer bit. It ends by assigning the state's handler to
 * CheckCallback. CheckTick must run after a setup, since before that CheckCallback is null and the
 * tick does nothing. The small helpers register or recycle the object with GameFlow.PoolRecycler
 * and then show, hide or release ownerTransformRef.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SoulsGame {
    public partial class Game_CastObj_InstFx : Game_CastObj {
        /// <summary>
        /// The state object is reachable only through the CheckCallback delegate assigned at the
        /// end, so it stays alive as long as that delegate does.
        /// </summary>
        public override void SetupCardFx(Save_Card card, Vector3 targetPoint) {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            // Overwrites the shared reference that the pool helpers below later release or hide.
            ownerTransformRef = GameFlow.Context.refCount(true);
            Json_CardSkill cardSkill = card._cardSkill;
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.manaCost, 1161f);
            // Spread is used only to scale the sideways offset of the target point.
            float spread = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.flySpeed, 1263f), 491f);
            state.checkTimes = GameUtil.SumInts((int)StatCalculator.CalcStat(card, SkillStats.CheckCount, 1715f), 0);
            transform.up = ownerTransformRef.Anchor;
            // Orientation is fixed from the owner's anchor first, then normalized, before any
            // position is set.
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(713f)) * GameUtil.ScaleVector(911f, spread);
            // When the locale key has text and the first locale is "ChineseSimplified", the offset
            // target is discarded and the effect snaps to the owner. GetLocales must then hold at
            // least one entry or the index throws.
            if (GameUtil.HasText<string>(cardSkill.GetLocaleKey()) && cardSkill.GetLocales()[0] == "ChineseSimplified") {
                state.targetPos = ownerTransformRef.transform.position;
            }

            // Set only after the optional snap, so the transform gets the final target.
            transform.position = StatCalculator.ToPosition(state.targetPos);
            string fxPath = GameUtil.ReadOr<string>(card._cardSkill.GetFxPaths(), 1, "tex/fx/");
            // The path read here only selects the layer: a "_name" substring targets the Boss bit,
            // and anything else targets Enemy.
            state.targetLayerBit = fxPath.Contains("_name") ? GameUtil.GetLayerBit(LayerKind.Boss) : GameUtil.GetLayerBit(LayerKind.Enemy);
            // Assignment replaces any earlier handler, so only the most recent setup's state is
            // checked.
            CheckCallback = state.OnCardCheck;
            // Parenting comes last; Unity keeps the world position when the parent changes, so the
            // placement above survives.
            if (_attachCaster) {
                transform.parent = ownerTransformRef.transform;
            }
        }

        public override void SetupSkillFx(Game_XSkill_Inst skill, Vector3 targetPoint) {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = skill.rCaster.Release(true);
            // Radius adds the skill's own modifier to the caster's radius buff.
            context.hitRadius = GameUtil.GetModValue<SkillStat>(skill.RawData(), SkillStat.hitRadius, 814f) + StatCalculator.CalcStat(skill.get_Caster(), BuffStat.RadiusBonus, 297f);
            float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.GetData3(), SkillStat.Speed, 1774f) + StatCalculator.CalcStat(skill.GetCaster3(), BuffStat.armorPierce, 898f), 1989f);
            context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.GetData2(), SkillStat.Count, 1), 1);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos = context.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1907f)) * GameUtil.ScaleVector(1367f, spread);
            // Multiplies the current scale, so any scale the object already carried is compounded.
            transform.localScale *= skill.GetScale();
            Game_XObj caster = skill.FetchCaster();
            // Falls back to the game context so the layer comparison below always has an object.
            if (caster == null) {
                caster = GameFlow.Context;
            }

            // A caster on the Team layer targets the Player bit; any other caster targets the ui
            // bit.
            context.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? GameUtil.GetLayerBit(LayerKind.Player) : GameUtil.GetLayerBit(LayerKind.ui);
            CheckCallback = context.OnCastFinishedSkill;
            if (_attachCaster) {
                // Parents to the skill's caster rather than to the referenced owner transform.
                transform.parent = skill.Caster().transform;
            }
        }

        /// <summary>
        /// Recycles the object first, then drops the owner reference with Release(false).
        /// </summary>
        void DeactivateFx() {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (ownerTransformRef != null) {
                ownerTransformRef.Release(false);
            }
        }

        void ActivateFx() {
            GameFlow.PoolRecycler.Register(base.gameObject);
            if (ownerTransformRef != null) {
                ownerTransformRef.SetVisible(true);
            }
        }

        void DeactivateFxSecondary() {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (ownerTransformRef != null) {
                ownerTransformRef.SetVisible(false);
            }
        }

        void DeactivateFxTertiary() {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (ownerTransformRef != null) {
                ownerTransformRef.SetVisible(false);
            }
        }

        /// <summary>
        /// While _checkDelay is above its threshold, it counts down by scaled smoothDeltaTime.
        /// After that, calls are throttled by unscaled real time. For example, with _checkCd 0.5
        /// and the last check at 10.0, a call at 10.3 returns, and a call at 10.6 fires and stores
        /// 10.6. Time scale therefore affects the delay but not the cooldown.
        /// </summary>
        void CheckTick() {
            if (_checkDelay > 1234f) {
                _checkDelay -= Time.smoothDeltaTime;
            } else {
                if (Time.realtimeSinceStartup - lastCheckTime < _checkCd) {
                    return;
                }

                lastCheckTime = Time.realtimeSinceStartup;
                CheckCallback?.Invoke();
            }
        }

        /// <summary>
        /// This variant differs from SetupCardFx: it takes up from GetLastPosition, uses
        /// RepeatCount for checks, and picks layers from fx tags.
        /// </summary>
        public override void SetupCardFxUnpooled(Save_Card card, Vector3 targetPoint) {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.refCount(true);
            Json_CardSkill cardSkill = card._cardSkill;
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.manaCost, 709f);
            float spread = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.flySpeed, 1758f), 130f);
            state.checkTimes = GameUtil.SumInts((int)StatCalculator.CalcStat(card, SkillStats.RepeatCount, 509f), 1);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1547f)) * GameUtil.ScaleVector(420f, spread);
            // Snaps to the owner when the prefab key has text and the second prefab path equals
            // "pfb/fx/". The list then needs two entries.
            if (GameUtil.HasText<string>(cardSkill.GetPrefabKey()) && cardSkill.GetPrefabPaths()[1] == "pfb/fx/") {
                state.targetPos = ownerTransformRef.transform.position;
            }

            transform.position = StatCalculator.ToPosition(state.targetPos);
            string fxTag = GameUtil.ReadOr<string>(card._cardSkill.GetFxTags(), 0, "bt");
            // A "tn" tag targets the Neutral bit; otherwise the target is Enemy.
            state.targetLayerBit = fxTag.Contains("tn") ? GameUtil.GetLayerBit(LayerKind.Neutral) : GameUtil.GetLayerBit(LayerKind.Enemy);
            CheckCallback = state.OnCardCheck;
            if (_attachCaster) {
                transform.parent = ownerTransformRef.transform;
            }
        }

        /// <summary>
        /// Registers with the pool but hides the owner, unlike ShowFx which shows it.
        /// </summary>
        void HideFx() {
            GameFlow.PoolRecycler.Register(base.gameObject);
            if (ownerTransformRef != null) {
                ownerTransformRef.SetVisible(false);
            }
        }

        /// <summary>
        /// The pooled skill variant uses the cd modifier and area bonus for radius, and priority
        /// for scale.
        /// </summary>
        public override void SetupSkillFxPooled(Game_XSkill_Inst skill, Vector3 targetPoint) {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = skill.GetCasterAlt().refCount(true);
            context.hitRadius = GameUtil.GetModValue<SkillStat>(skill.rData, SkillStat.cd, 970f) + StatCalculator.CalcStat(skill.GetCaster2(), BuffStat.AreaBonus, 1962f);
            float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.get_Data(), SkillStat.Velocity, 1526f) + StatCalculator.CalcStat(skill.Caster(), BuffStat.SpeedBonus, 220f), 507f);
            context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.RawData(), SkillStat.Times, 1), 0);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos = context.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1169f)) * GameUtil.ScaleVector(1035f, spread);
            transform.localScale *= skill.CalculatePriority();
            Game_XObj caster = skill.rCaster;
            if (caster == null) {
                caster = GameFlow.Context;
            }

            // An Enemy-layer caster targets the None bit; any other caster targets Ally.
            context.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Enemy) ? GameUtil.GetLayerBit(LayerKind.None) : GameUtil.GetLayerBit(LayerKind.Ally);
            CheckCallback = context.OnCastFinishedSkill;
            if (_attachCaster) {
                transform.parent = skill.GetCaster2().transform;
            }
        }

        void RecycleFx() {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (ownerTransformRef != null) {
                ownerTransformRef.Release(false);
            }
        }

        /// <summary>
        /// The reverse of RecycleFx: it registers the object and re-acquires the owner with
        /// Release(true).
        /// </summary>
        void RestoreFx() {
            GameFlow.PoolRecycler.Register(base.gameObject);
            if (ownerTransformRef != null) {
                ownerTransformRef.Release(true);
            }
        }

        void ShowFx() {
            GameFlow.PoolRecycler.Register(base.gameObject);
            if (ownerTransformRef != null) {
                ownerTransformRef.SetVisible(true);
            }
        }
    }
}
