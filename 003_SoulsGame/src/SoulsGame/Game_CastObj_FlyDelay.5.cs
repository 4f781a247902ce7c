using System;
using DG.Tweening;
using UnityEngine;
using static SoulsGame.Save_CardSkill;

namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
        public override void init(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            pendingRef = skillInst.rCaster.refCount(true);
            String []para = skillInst.rExData;
            if (para == null)
            {
                {
                    // Without extra settings, drop the reference taken above before acting as a
                    // plain projectile.
                    pendingRef?.refCount(false);
                    base.init(skillInst, dir);
                }
                return;
            }
            PlaySkillFlyTween(dir, para, delegate
            {
                // Damage lands only when the flight tween completes.
                calcDamage(skillInst, dir);
                return;
            });
        }
    }
}
