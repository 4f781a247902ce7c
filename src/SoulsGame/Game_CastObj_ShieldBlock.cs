/*
 * Shield cast object that parents itself to its caster, sizes its collider to the skill's hit
 * radius, moves out along the cast direction, and destroys itself whenever its state differs from
 * the recycler's active value.
 */
using SoulsGame;
using UnityEngine;
using DG.Tweening;

namespace SoulsGame {
    public class Game_CastObj_ShieldBlock : Game_CastObj {
        [SerializeField]
        private CircleCollider2D _col;
        private int _state;
        void Update() {
            if (_state == GameFlow.PoolRecycler.Active) {
                return;
            }
            ObjectUtil.SafeDestroy(base.gameObject);
        }
        public override void init(Game_XSkill_Inst skill, Vector3 dir) {
            float radius = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.hitRadius, 4f);
            Game_XObj xObj = skill.rCaster;
            if (xObj == null) {
                xObj = GameFlow.Context;
            }
            base.transform.parent = xObj.transform;
            base.gameObject.layer = xObj.gameObject.layer;
            // Dividing by the local x scale keeps the world radius equal to hitRadius: a radius of
            // 4 at scale 2 gives a collider radius of 2.
            _col.radius = radius / base.transform.localScale.x;
            Vector3 offset = dir * radius;
            Vector3 target = base.transform.position + offset;
            base.transform.position = CardDraw.ToPosition(target);
            _state = GameFlow.PoolRecycler.Active;
        }
        void OnDestroy() {
            // Stops any DOTween tweens still running on this transform.
            base.transform.DOKill();
        }
        void Start() {
            GameFlow.PoolRecycler.Register(base.gameObject);
        }
        public override void Init(Save_Card card, Vector3 dir) {
        }
    }
}
