/*
 * Places a pooled area effect for a card or a skill, then repeatedly hits the units around it.
 * Init (card) or init (skill) fills a state object with a target point, radius, check count and
 * target layer mask, and turns the effect toward the caster's anchor. It then stores that object's
 * check method in CheckCallback. Update waits out _checkDelay, then invokes the callback at most
 * once per _checkCd seconds of real time. Each call reports every unit in range and angle through
 * OnCast and uses up one of checkTimes.
 */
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
      // The caster is taken with Release(true) here and given back with Release(false) when the
      // effect is recycled or destroyed.
      caster = GameFlow.Context.Release(true);
      Json_CardSkill cardSkill = card._cardSkill;
      state.hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 4f);
      // Clamped at 0 so a negative stat never feeds a negative value into the target-point offset
      // below.
      float aimError = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.aimError, 10f), 0f);
      // The stat is truncated to int and raised to at least 1, so 2.7 gives 2 checks and 0 still
      // gives one.
      state.checkTimes = UnityExtensions.Max((int) CardDraw.CalcStat(card, SkillParam.exDamage, 1f), 1);
      base.transform.up = caster.Anchor;
      base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
      state.targetPos = state.targetPos + UnityExtensions.RotateAroundZ(Vector3.right, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(0f, aimError);
      // A first extra-data entry of "posSelf" puts the area on the caster and discards the offset
      // point computed above.
      if (UnityExtensions.HasItems<string>(cardSkill.rExData) && cardSkill.rExData[0] == "posSelf")
      {
        state.targetPos = caster.transform.position;
      }
      base.transform.position = CardDraw.ToPosition(state.targetPos);
      // Entry 1 of the cast-type data defaults to "", which holds no "Enemy" and so selects the
      // Team mask.
      string castTarget = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
      state.targetLayerBit = castTarget.Contains("Enemy") ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
      // Update acts only through this delegate, so no checks happen until an init has set it.
      CheckCallback = new System.Action(state.OnCardCheck);
      if (_attachCaster)
      {
        base.transform.parent = caster.transform;
      }
    }
    /// <summary>
    /// Recycles the effect into the pool and gives back the caster hold taken at init; a null
    /// caster is skipped, and ReleaseSelf does the same.
    /// </summary>
    private void DestroySelf()
    {
      GameFlow.PoolRecycler.Recycle(base.gameObject);
      caster?.Release(false);
    }
    private void ReleaseSelf()
    {
      GameFlow.PoolRecycler.Recycle(base.gameObject);
      caster?.Release(false);
    }

        [SerializeField]
        private float _checkDelay;

        [SerializeField]
        private float _checkCd;

        [SerializeField]
        private float _checkAngle;

        [SerializeField]
        private bool _attachCaster;

        private Action CheckCallback;

        private float lastCheckTime;

        void Update()
        {
            // The serialized delay is counted down in place by smoothed frame time, and checking
            // starts once it reaches zero or below.
            if( _checkDelay > 0 ) 
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            // The cooldown uses real time since startup, so the time scale does not affect it;
            // with _checkCd 0.5, a check runs at most once per half second.
            if( Time.realtimeSinceStartup - lastCheckTime < _checkCd )
                return;
            else lastCheckTime = Time.realtimeSinceStartup;
            CheckCallback?.Invoke();
        }

	public override void init ( Game_XSkill_Inst skill , Vector3 targetPoint ) {

		SkillCastContext context = new SkillCastContext () ;
		context.Owner = this ;
		context.targetPos = targetPoint ;

		caster = skill.rCaster.Release ( true ) ;

		// The radius is the skill's hitRadius mod (default 4) plus the caster's hitRadius stat
		// (default 0).
		context.hitRadius = UnityExtensions.GetModValue<SkillParam2> ( skill.rData , SkillParam2.hitRadius , 4f ) +
			CardDraw.CalcStat ( skill.rCaster , ModType.hitRadius , 0f ) ;

		float offsetScale = UnityExtensions.Max ( UnityExtensions.GetModValue<SkillParam2> ( skill.rData , SkillParam2.aimError , 10f ) +
			CardDraw.CalcStat ( skill.rCaster , ModType.aimError , 0f ) , 0f ) ;

		// At least one check, even when the exDamage mod is 0 or negative.
		context.checkTimes = UnityExtensions.Max ( UnityExtensions.GetModValue<SkillParam2> ( skill.rData , SkillParam2.exDamage , 1 ) , 1 ) ;

		transform.up = caster.Anchor ;
		transform.localEulerAngles = CardDraw.NormalizeEuler ( transform.localEulerAngles ) ;

		context.targetPos = context.targetPos + UnityExtensions.RotateAroundZ ( Vector3.right , UnityExtensions.ScaleVector ( 180f ) ) * UnityExtensions.ScaleVector ( 0f , offsetScale ) ;
		transform.localScale *= skill.rAoeFxScale ;

		// Without a caster, the layer of the context object decides which team is targeted.
		Game_XObj layerSource = skill.rCaster ;
		if ( layerSource == null ) {
			layerSource = GameFlow.Context ;
		}

		// A source on the Team layer targets team_1; any other layer targets Team.
		context.targetLayerBit = layerSource.gameObject.layer == LayerUtil.ToLayerIndex ( LayerKind.Team ) ? LayerUtil.ToLayerMask ( LayerKind.team_1 ) : LayerUtil.ToLayerMask ( LayerKind.Team ) ;
		CheckCallback = context.OnCastFinishedSkill ;

		if ( _attachCaster ) {
			transform.parent = skill.rCaster.transform ;
		}

	}

    /// <summary>
    /// A skill's area: each check hits the units within hitRadius of the effect (which follows the
    /// caster when attached) and inside the check angle around its up axis, checkTimes times.
    /// </summary>
    public partial class SkillCastContext
    {
      public Game_CastObj_InstFx Owner;
      public Vector3 targetPos;
      public float hitRadius;
      public int checkTimes;
      public int targetLayerBit;

      public void OnCastFinishedSkill()
      {
        // Once checkTimes reaches 0, further calls do nothing; with checkTimes 3, exactly three
        // calls report hits.
        if (checkTimes < 1) return;
        float halfCheckAngle = Owner._checkAngle * 0.5f;
        Vector3 upDir = Owner.transform.up;
        // The search is centred on the effect's current position, which follows the caster when
        // attached, while directions are measured from targetPos.
        foreach (var obj in CardDraw.FindTargets(Owner.transform.position, Vector3.up, 0f, hitRadius, targetLayerBit, null))
        {
          Vector3 targetDir = obj.Item1.transform.position - targetPos;
          // Z is zeroed so the angle test is made in the XY plane.
          targetDir.z = 0;
          targetDir.Normalize();
          // A _checkAngle of 0.5 or less turns off the cone test; with 90, a unit counts only
          // within 45 degrees of the effect's up axis.
          if (Owner._checkAngle > 0.5f && Vector3.Angle(upDir, targetDir) > halfCheckAngle) continue;
          Owner.OnCast?.Invoke(obj.Item1, obj.Item2, targetDir);
        }
        checkTimes--;
      }
    }

    /// <summary> A card's area: the same check around the placed target point. </summary>
    public partial class CardCastState
    {
      public Game_CastObj_InstFx Owner;
      public Vector3 targetPos;
      public float hitRadius;
      public int checkTimes;
      public int targetLayerBit;

      public void OnCardCheck()
      {
        if (checkTimes < 1) return;
        float halfCheckAngle = Owner._checkAngle * 0.5f;
        Vector3 upDir = Owner.transform.up;
        foreach (var obj in CardDraw.FindTargets(targetPos, Vector3.up, 0f, hitRadius, targetLayerBit, null))
        {
          Vector3 targetDir = obj.Item1.transform.position - targetPos;
          targetDir.z = 0;
          targetDir.Normalize();
          if (Owner._checkAngle > 0.5f && Vector3.Angle(upDir, targetDir) > halfCheckAngle) continue;
          Owner.OnCast?.Invoke(obj.Item1, obj.Item2, targetDir);
        }
        checkTimes--;
      }
    }

        /// <summary>
        /// Destroying the object also recycles it and releases the caster, as DestroySelf does.
        /// </summary>
        private void OnDestroy()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            caster?.Release(false);
        }
  }
}
