/*
 * Adds an optional pre-flight stage to flying cast objects. Each entry point looks up extra data
 * from the skill or card. With none, it falls straight through to the base flight. Otherwise it
 * plays a Play*Flight animation and starts the real flight from that animation's completion
 * callback.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
        public override void FlyFromSkill(Game_XSkill_Inst skillData, Vector3 _dir)
        {
            // The caster reference is taken before the branch, and each path releases it
            // differently: at once when there is no data, or only once the delay tween has
            // finished.
            pendingRef = skillData.FetchCaster().refCount(true);

            var rexData = skillData.TagList();
            if (rexData == null)
            {
                pendingRef?.refCount(false);
                base.FlyFromSkillAlt(skillData, _dir);
                return;
            }

            // The callback captures skillData and _dir, so the deferred flight uses the same
            // arguments this call received.
            PlaySkillFlight(_dir, rexData, ()=>
            {
                pendingRef?.refCount(false);
                this.InitializeSkill(skillData, _dir);
            });
        }

        private void LaunchBase(Game_XSkill_Inst skillData, Vector3 _dir)
        {
            base.Launch(skillData, _dir);
        }

        public override void LaunchFromCard2(Save_Card card, Vector3 _dir)
        {
            var rexData = card._cardSkill.rExData;
            if (rexData == null)
            {
                base.FlyUp(card, _dir);
                return;
            }

            // Card paths take no caster reference, so nothing is held across the delay.
            PlayCardFlight(_dir, rexData, () =>
            {
                this.InitCardFlight(card, _dir);
            });
        }

        public override void BeginCardFlyTagged(Save_Card card, Vector3 _dir)
        {
            var rExData = card._cardSkill.GetTagData();
            if (rExData == null)
            {
                base.CastTaggedFly(card, _dir);
                return;
            }
            // Same pattern as LaunchFromCard2, but with the tag data and PlayTaggedFlight. All
            // card paths end in InitCardFlight.
            PlayTaggedFlight(_dir, rExData, () =>
            {
                this.InitCardFlight(card, _dir);
            });
        }

        public override void BeginCardFlyDefault(Save_Card card, Vector3 _dir)
        {
            var rExData = card._cardSkill.GetDefaultData();
            if (rExData == null)
            {
                base.CastDefFly(card, _dir);
                return;
            }
            PlayColorFlight(_dir, rExData, () =>
            {
                InitCardFlight(card, _dir);
            });
        }
        
    }
}
