namespace SoulsGame
{
    using JsonFx.Json;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public partial class Game_XSkill_Charge : Game_XSkill
    {
        public override IEnumerator coCast(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object param)
        {
            // Nothing happens until the caller iterates this enumerator, typically via
            // StartCoroutine.
            return new ChargeRoutine(0) { owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir };
        }
    }
}
