/*
 * Sets up a stationary pulsing area either from a skill instance or from a card, then registers it
 * with the shared GameFlow.Context. The skill paths scale the object, parent it under the
 * camera-bounds root, take a cast counter, reset the instance's hits on every TurnStarted, compute
 * remainingHits, and choose an enemy or player layer from the caster's layer. The card paths move
 * the object sideways by a stat-derived range and choose the layer from the card's text. Separate
 * helpers destroy or pool the object and drop leaving colliders from trappedObjects.
 */
namespace SoulsGame {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// 技能静态脉冲区域
    /// </summary>
    public partial class Game_CastObj_StayFx : Game_CastObj, IMessageReceiver {

        public override void CastSkill(Game_XSkill_Inst skillInst, Vector3 pos) {

            var inst = new
            {
                skillInst,
            };

            // 施法器定位
            transform.localScale *= inst.skillInst.GetScale();
            transform.parent = GameFlow.CameraBounds.rRoot;
            castCounter = inst.skillInst.GetCasterAlt().Release(false);

            // The lambda captures the wrapped instance, so every later TurnStarted call clears
            // that same instance's hits.
            TurnStarted = () =>
            {
                inst.skillInst.ResetHits();
            };

            // 注册伤害值半径
            float radius = UnityExtensions.GetModValue<SkillParam2>(inst.skillInst.RawData(), SkillParam2.triggerInv, 169f);

            // The hit count adds the mod value for rData to the caster's halfATK stat, truncated
            // to int, then passes the total through AdjustValue with 0 and 121.
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.skillInst.rData, SkillParam2.rData, 1), 0)
                      + (int)CardDraw.CalcStat(inst.skillInst.GetStatOwner(), ModType.halfATK, 1856f);

            remainingHits = UnityExtensions.AdjustValue(remainingHits, 0, 121);

            // 伤害释放方
            var caster = inst.skillInst.Caster();
            // Falling back to the context object keeps caster.gameObject available for the layer
            // test below.
            if (caster == null) {
                caster = GameFlow.Context;
            }

            // 设置为同等队伍（不攻击自己）
            int layer = caster.gameObject.layer == LayerUtil.ToLayer(LayerKind.ray) ? LayerUtil.ToLayer(LayerKind.enemyArea) : LayerUtil.ToLayer(LayerKind.playerArea);

            gameObject.layer = layer;

            // Collider radius is local, so dividing by localScale.x keeps the world radius equal
            // to radius: for example, 169 at scale 2 gives a local radius of 84.5.
            _col.radius = radius / transform.localScale.x;
            _col.isTrigger = false;

            // Registration comes last, after the layer and collider are final.
            GameFlow.Context.addCell(this);
        }

        void ReleaseObject2() {
            // No destruction runs while the game is quitting.
            if (GameFlow.IsQuitting) {
                return;
            }

            ObjectUtil.DestroyGameObj(gameObject);
        }

        /// <summary>
        /// The transform is not rescaled here, so the stat value r goes onto the collider
        /// unchanged.
        /// </summary>
        public override void SetupCard(Save_Card card, Vector3 pos) {

            castCounter = GameFlow.Context.refCount(true);

            var skill_card = card._cardSkill;

            // 注册伤害值半径
            float r = CardDraw.CalcStat(card, SkillParam.pierce, 1290f);

            // 注册范围
            float range = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 1896f), 81f);

            // The position is pushed along a direction offset from Vector3.right, scaled by a
            // vector built from range.
            pos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(357f)) * UnityExtensions.ScaleVector(1193f, range);

            transform.position = CardDraw.ToPosition(pos);  // 施法器

            // 伤害释放方
            int layer = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTexts(), 0, "cast").Contains("攻击") ? LayerUtil.ToLayer(LayerKind.enemyCard) : LayerUtil.ToLayer(LayerKind.playerCard);
            gameObject.layer = layer;

            _col.radius = r;
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);

        }

        /// <summary>
        /// Follows CastSkill's order with other data fields; AdjustValue here receives 1 and 0.
        /// </summary>
        public override void InitializeSkill(Game_XSkill_Inst skillInst, Vector3 pos) {
            var inst = new
            {
                skillInst,
            };

            // 施法器定位
            transform.localScale *= inst.skillInst.ComputeCooldown2();
            transform.parent = GameFlow.CameraBounds.rRoot;
            castCounter = inst.skillInst.get_Caster().nextCount(true);

            TurnStarted = () =>
            {
                inst.skillInst.ResetHits();
            };

            // 注册伤害值半径
            float radius = UnityExtensions.GetModValue<SkillParam2>(inst.skillInst.GetData3(), SkillParam2.rangeMin, 1385f);

            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.skillInst.RawData(), SkillParam2.rCount, 1), 1) + (int)CardDraw.CalcStat(inst.skillInst.rCaster, ModType.addCount, 1310f);

            remainingHits = UnityExtensions.AdjustValue(remainingHits, 1, 0);

            // 伤害释放方
            var caster = inst.skillInst.FetchCaster();
            if (caster == null) {
                caster = GameFlow.Context;
            }

            // 设置为同等队伍（不攻击自己）
            int layer = caster.gameObject.layer == LayerUtil.ToLayer(LayerKind.None) ? LayerUtil.ToLayer(LayerKind.enemySkill) : LayerUtil.ToLayer(LayerKind.playerSkill);

            gameObject.layer = layer;

            _col.radius = radius / transform.localScale.x;
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);
        }


        private void ReleaseSkill() {
            // The object goes back to the pool instead of being destroyed.
            GameFlow.PoolRecycler.Recycle(gameObject);
        }

        public override void SetupCardOnce(Save_Card card, Vector3 pos) {

            castCounter = GameFlow.Context.nextCount(true);

            var skill_card = card._cardSkill;

            // 注册伤害值半径
            float r = CardDraw.CalcStat(card, SkillParam.atkTimes, 1225f);

            // 注册范围
            float range = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.hitRadius, 1036f), 944f);

            pos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(419f)) * UnityExtensions.ScaleVector(1756f, range);


            transform.position = CardDraw.ToPosition(pos);  // 施法器

            // 伤害释放方
            int layer = UnityExtensions.ReadOr<string>(card._cardSkill.GetCostTexts(), 1, "").Contains("开支 {0}") ? LayerUtil.ToLayer(LayerKind.enemyTrap) : LayerUtil.ToLayer(LayerKind.playerTrap);

            gameObject.layer = layer;

            _col.radius = r;
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);

        }

        /// <summary>
        /// Colliders without a Game_XObj are ignored, and while _trapOnce is set, objects stay in
        /// trappedObjects after they leave.
        /// </summary>
        void RemoveFromTrap(Collider2D other) {
            var val = other.GetComponent<Game_XObj>();
            if (val == null) {
                return;
            }

            if (_trapOnce) {
                return;
            }

            trappedObjects.Remove(val);
        }
    }
}
