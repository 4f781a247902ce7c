/*
 * BeginCharge and BeginChargeAlt both hand inst, autoTarget and ctrlDir to ChargeRoutine and drop
 * the extra argument.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_XSkill_Charge : Game_XSkill
    {
        public override IEnumerator BeginCharge(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra) {
            return ChargeRoutine(inst, autoTarget, ctrlDir);
        }

        public override IEnumerator BeginChargeAlt(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra) {
            return ChargeRoutine(inst, autoTarget, ctrlDir);
        }

    }
}
