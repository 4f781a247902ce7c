namespace SoulsGame
{
  using UnityEngine;
  using System;
  public partial class Game_CastObj_InstFx : Game_CastObj
  {
    public override void Init(Save_Card card, Vector3 targetPoint)
    {
      CardCastState state = new CardCastState();
      state.Owner = this;
      state.targetPos = targetPoint;
      ownerTransformRef = GameFlow.Context.refCount(true);
      Json_CardSkill cardSkill = card._cardSkill;
      state.hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 4f);
      float aimError = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 10f), 0f);
      state.checkTimes = UnityExtensions.SumInts((int) CardDraw.CalcStat(card, SkillParam.exDamage, 1f), 1);
      base.transform.up = ownerTransformRef.Anchor;
      base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
      state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(0f, aimError);
      // A first rExData entry of "posSelf" replaces the spread target with the caster's position,
      // discarding the offset from the line above.
      if (UnityExtensions.HasText<string>(cardSkill.rExData) && cardSkill.rExData[0] == "posSelf")
      {
        state.targetPos = ownerTransformRef.transform.position;
      }
      base.transform.position = CardDraw.ToPosition(state.targetPos);
      string castTarget = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
      // A cast type containing "Enemy" targets the team_1 layer. Anything else, including a
      // missing entry, targets Team.
      state.targetLayerBit = castTarget.Contains("Enemy") ? UnityExtensions.ToLayerMask(LayerKind.team_1) : UnityExtensions.ToLayerMask(LayerKind.Team);
      CheckCallback = new System.Action(state.OnCardCheck);
      if (_attachCaster)
      {
        // Assigning parent keeps the world position, so the effect follows the caster from its
        // placed spot.
        base.transform.parent = ownerTransformRef.transform;
      }
    }
    private void DestroySelf()
    {
      GameFlow.PoolRecycler.Despawn(base.gameObject);
      // Releases the reference taken in Init.
      ownerTransformRef?.ReleaseRef(false);
    }
    private void ReleaseSelf()
    {
      GameFlow.PoolRecycler.Recycle(base.gameObject);
      ownerTransformRef?.ReleaseRef(false);
    }
  }
}
