/*
 * Places a lingering trap from a card along a jittered direction, picks its collision layer from
 * the skill's cast type data, sizes a trigger collider, then registers the trap with the game
 * context.
 */
using UnityEngine;
using System;
using System.Linq;
using Sirenix.OdinInspector;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CastObj_StayFx : Game_CastObj, IMessageReceiver
    {
        /// <summary>
        /// 创建后 开启陷阱
        /// </summary>
        /// <param name="card">卡牌实例</param>
        /// <param name="forward">方向</param>
        public override void Init(Save_Card card, Vector3 forward)
        {
            caster = GameFlow.Context.Release(true);
            var skill = card._cardSkill;
            var radius = CardDraw.CalcStat(card, SkillParam.hitRadius, 4f);
            // Aim error is clamped so it is never negative.
            var aimError = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.aimError, 10f), 0f);
            forward += UnityExtensions.RotateAroundZ(Vector3.right, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(0f, aimError);
            transform.position = CardDraw.ToPosition(forward);
            // Cast type text containing "Enemy" selects check_0; any other text selects check_1.
            gameObject.layer = UnityExtensions.ReadOr<string>(skill.rCastTypeData, 1, "").Contains("Enemy") ? LayerUtil.ToLayerIndex(LayerKind.check_0) : LayerUtil.ToLayerIndex(LayerKind.check_1);

            _col.radius = radius;
            _col.isTrigger = true;

            // Registration comes last, after the trigger is fully sized.
            GameFlow.Context.addCell(this);
        }
    }
}
