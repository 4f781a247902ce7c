/*
 * Routes card and skill casts to base-class fly launches. Both card-cast overrides wrap this
 * object, the card and the direction in a CardFlyContext, then ask the card's skill for a string
 * array; with none they launch straight from the card, otherwise they pass the array and the
 * context's LaunchCard to a FlyDelayEndOnce variant.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
        private void PlayCardFly(Save_Card card, Vector3 dir)
        {
            base.FlyFromCard(card, dir);
        }

        private void PlayCardFlyAlt(Save_Card card, Vector3 dir)
        {
            base.CastWaveFly(card, dir);
        }

        public override void StartCardCast(Save_Card card, Vector3 dir)
        {
            CardFlyContext context = new CardFlyContext();
            context.Owner = this;
            context.card = card;
            context.Direction = dir;
            string[] ss = context.card._cardSkill.SplitSkill();
            // A null array takes the direct launch and returns, so the context is never used.
            if (ss == null)
            {
                base.LaunchFromCard2(context.card, context.Direction);
                return;
            }
            // The context's LaunchCard method is passed on, so the card and direction it holds go
            // with it.
            this.FlyDelayEndOnce(context.Direction, ss, context.LaunchCard);
        }

        public override void StartCardCastAlt(Save_Card card, Vector3 dir)
        {
            CardFlyContext context = new CardFlyContext();
            context.Owner = this;
            context.card = card;
            context.Direction = dir;
            // Reads ConfigTags rather than SplitSkill, and falls back to LaunchFromCard instead of
            // LaunchFromCard2.
            string[] ss = context.card._cardSkill.ConfigTags();
            if (ss == null)
            {
                base.LaunchFromCard(context.card, context.Direction);
                return;
            }
            this.FlyDelayEndOnceAlt(context.Direction, ss, context.LaunchCard);
        }

        private void ForwardSkillCast(Game_XSkill_Inst skill, Vector3 dir)
        {
            base.CastSkillFlyAlt(skill, dir);
        }

        private void ForwardSkillCastAlt(Game_XSkill_Inst skill, Vector3 dir)
        {
            base.ShootFromSkill(skill, dir);
        }
    }
}
