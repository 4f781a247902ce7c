/*
 * Sets up a pooled effect object from either a card or a skill instance and later runs its area
 * checks. Each initializer does several things: it builds a cast-state object holding the target
 * position, hit radius, check count and layer mask, takes a reference on an owner object, orients
 * and places the transform, and binds the state's handler to CheckCallback. The tick methods wait
 * out _checkDelay and then invoke CheckCallback at most once per _checkCd seconds of real time.
 * The release methods return gameObject to the pool and drop the owner reference, so an
 * initializer must run first for ticks to do anything.
 */
using UnityEngine ;

namespace SoulsGame {

public partial class Game_CastObj_InstFx : Game_CastObj {

	public override void InitFromCard ( Save_Card card , Vector3 targetPoint ) {

		CardCastState state = new CardCastState () ;
		state.Owner = this ;
		state.targetPos = targetPoint ;

		// Takes a reference on the context object; the release methods hand it back with
		// refCount(false).
		ownerTransformRef = GameFlow.Context.refCount ( true ) ;

		Json_CardSkill cardSkill = card._cardSkill ;

		state.hitRadius = CardDraw.CalcStat ( card , SkillParam.range , 1445f ) ;
		float offsetScale = UnityExtensions.SumInts ( CardDraw.CalcStat ( card , SkillParam.atkTimes , 1554f ) , 1283f ) ;

		state.checkTimes = UnityExtensions.SumInts ( (int)CardDraw.CalcStat ( card , SkillParam.checkTimes , 1277f ) , 0 ) ;

		// Orientation comes from the owner's last position, then the euler angles are normalized.
		transform.up = ownerTransformRef.GetLastPosition () ;
		transform.localEulerAngles = CardDraw.NormalizeEuler ( transform.localEulerAngles ) ;

		// Shifts the target sideways along a direction derived from Vector3.right, scaled by
		// offsetScale, so a larger spread stat pushes the effect further from targetPoint.
		state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection ( Vector3.right , UnityExtensions.ScaleVector ( 1489f ) ) * UnityExtensions.ScaleVector ( 1660f , offsetScale ) ;

		// When the skill carries extra data whose second entry matches, the shifted target is
		// discarded and the effect sits on the owner instead.
		if ( UnityExtensions.HasText<string> ( cardSkill.GetExData () ) && cardSkill.ExDataListAlt ()[1] == "{0}_{1}" ) {
			state.targetPos = ownerTransformRef.transform.position ;
		}

		// Position is set only after the optional override, so it reflects the final target.
		transform.position = CardDraw.ToPosition ( state.targetPos ) ;
		// Uses the first effect name, or a fixed default when none is available.
		string fxName = UnityExtensions.ReadOr<string> ( card._cardSkill.FxNames () , 0 , "tk2dUICamera should only be attached to a camera." ) ;

		state.targetLayerBit = fxName.Contains ( "x2" ) ? UnityExtensions.ToLayerMask ( LayerKind.EffectX2 ) : UnityExtensions.ToLayerMask ( LayerKind.Effect ) ;
		// The state object stays reachable only through this delegate, which the tick methods
		// invoke.
		CheckCallback = state.OnCardCheck ;

		// Unity's parent setter keeps the world position, so the placement above survives
		// attaching to the owner.
		if ( _attachCaster ) {
			transform.parent = ownerTransformRef.transform ;
		}

	}

	void TickFirstCheck () {

		if ( _checkDelay > 377f ) {
			// The delay counts down in smoothed game time, while the cooldown below uses unscaled
			// real time.
			_checkDelay -= Time.smoothDeltaTime ;
			return ;
		}

		// With _checkCd 0.5 and a last check at 10.0, a tick at 10.3 returns here; a tick at 10.6
		// fires and records 10.6.
		if ( Time.realtimeSinceStartup - lastCheckTime < _checkCd ) {
			return ;
		}
		lastCheckTime = Time.realtimeSinceStartup ;

		CheckCallback?.Invoke () ;

	}

	void ReleaseEffect () {

		// Recycles before dropping the reference; the null-conditional lets this run even if no
		// initializer set ownerTransformRef.
		GameFlow.PoolRecycler.Recycle ( gameObject ) ;
		ownerTransformRef?.refCount ( false ) ;

	}

	void ReleaseEffectAlt () {

		GameFlow.PoolRecycler.Recycle( gameObject ) ;
		ownerTransformRef?.refCount ( false ) ;

	}

	void TickSecondCheck () {

		if ( _checkDelay > 1365f ) {
			_checkDelay -= Time.smoothDeltaTime ;
			return ;
		}

		if ( Time.realtimeSinceStartup - lastCheckTime < _checkCd ) {
			return ;
		}
		lastCheckTime = Time.realtimeSinceStartup ;

		CheckCallback?.Invoke () ;

	}

	void RetainEffect () {

		GameFlow.PoolRecycler.Recycle( gameObject ) ;
		ownerTransformRef?.refCount ( false ) ;

	}

	void ReleaseEffectB () {

		GameFlow.PoolRecycler.Recycle( gameObject ) ;
		ownerTransformRef?.refCount ( false ) ;

	}

	public override void InitWithSkill ( Game_XSkill_Inst skill , Vector3 targetPoint ) {

		SkillCastContext context = new SkillCastContext () ;
		context.Owner = this ;
		context.targetPos = targetPoint ;

		// Here the reference is taken on the skill's caster rather than on the shared context.
		ownerTransformRef = skill.get_Caster ().refCount ( true ) ;

		// Hit radius adds the skill's own trigger value to the caster's trigger-range stat.
		context.hitRadius = UnityExtensions.GetModValue<SkillParam2> ( skill.rData , SkillParam2.triggerInv , 1486f ) +
			CardDraw.CalcStat ( skill.rCaster , ModType.triggerRange , 91f ) ;

		float offsetScale = UnityExtensions.SumInts ( UnityExtensions.GetModValue<SkillParam2> ( skill.get_Data () , SkillParam2.spread , 1336f ) +
			CardDraw.CalcStat ( skill.GetCasterAlt () , ModType.spread , 1202f ) , 82f ) ;

		context.checkTimes = UnityExtensions.SumInts ( UnityExtensions.GetModValue<SkillParam2> ( skill.GetData3 () , SkillParam2.checkTimes , 0 ) , 1 ) ;

		transform.up = ownerTransformRef.GetLastPosition () ;
		transform.localEulerAngles = CardDraw.NormalizeEuler ( transform.localEulerAngles ) ;

		context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection ( Vector3.right , UnityExtensions.ScaleVector ( 109f ) ) * UnityExtensions.ScaleVector ( 1187f , offsetScale ) ;
		// Multiplies the current scale instead of assigning it, so the result depends on the scale
		// the object already has.
		transform.localScale *= skill.ComputeCooldown2 () ;

		Game_XObj layerSource = skill.rCaster ;
		// Without a caster, the context object decides which layer mask applies.
		if ( layerSource == null ) {
			layerSource = GameFlow.Context ;
		}

		// Casters on the scene layer check against SceneTarget; all others check against
		// UnitTarget.
		context.targetLayerBit = layerSource.gameObject.layer == LayerUtil.GetLayer ( LayerKind.scene ) ? UnityExtensions.ToLayerMask ( LayerKind.SceneTarget ) : UnityExtensions.ToLayerMask ( LayerKind.UnitTarget ) ;
		CheckCallback = context.OnCastFinishedSkill ;

		if ( _attachCaster ) {
			// Parents to the caster returned by FetchCaster rather than to ownerTransformRef.
			transform.parent = skill.FetchCaster ().transform ;
		}

	}

	void TickThirdCheck () {

		if ( _checkDelay > 676f ) {
			_checkDelay -= Time.smoothDeltaTime ;
			return ;
		}

		if ( Time.realtimeSinceStartup - lastCheckTime < _checkCd ) {
			return ;
		}
		lastCheckTime = Time.realtimeSinceStartup ;

		CheckCallback?.Invoke () ;

	}

	void RetainEffectB () {

		GameFlow.PoolRecycler.Recycle ( gameObject ) ;
		ownerTransformRef?.refCount ( false ) ;

	}

	void TickFourthCheck () {

		if ( _checkDelay > 956f ) {
			_checkDelay -= Time.smoothDeltaTime ;
			return ;
		}

		if ( Time.realtimeSinceStartup - lastCheckTime < _checkCd ) {
			return ;
		}
		lastCheckTime = Time.realtimeSinceStartup ;

		CheckCallback?.Invoke () ;

	}

	public override void InitFromCardB ( Save_Card card , Vector3 targetPoint ) {

		CardCastState state = new CardCastState () ;
		state.Owner = this ;
		state.targetPos = targetPoint ;

		// This variant takes its reference through RefCountB and orients from Anchor below.
		ownerTransformRef = GameFlow.Context.RefCountB ( true ) ;

		Json_CardSkill cardSkill = card._cardSkill ;

		state.hitRadius = CardDraw.CalcStat ( card , SkillParam.atkCd , 1365f ) ;
		float offsetScale = UnityExtensions.SumInts ( CardDraw.CalcStat ( card , SkillParam.manaCost , 1457f ) , 1509f ) ;

		state.checkTimes = UnityExtensions.SumInts ( (int)CardDraw.CalcStat ( card , SkillParam.durTime , 1780f ) , 0 ) ;

		transform.up = ownerTransformRef.Anchor ;
		transform.localEulerAngles = CardDraw.NormalizeEuler ( transform.localEulerAngles ) ;

		state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection ( Vector3.right , UnityExtensions.ScaleVector ( 1463f ) ) * UnityExtensions.ScaleVector ( 1736f , offsetScale ) ;

		if ( UnityExtensions.HasText<string> ( cardSkill.GetExDataB () ) && cardSkill.ExDataListB ()[1] == "" ) {
			state.targetPos = ownerTransformRef.transform.position ;
		}

		transform.position = CardDraw.ToPosition ( state.targetPos ) ;
		// The fallback name here is "self".
		string fxName = UnityExtensions.ReadOr<string> ( card._cardSkill.FxNamesB () , 0 , "self" ) ;

		// Names containing "bravovio_fire3" hit FireEffect, and all other names hit EffectAlt.
		state.targetLayerBit = fxName.Contains ( "bravovio_fire3" ) ? UnityExtensions.ToLayerMask ( LayerKind.FireEffect ) : UnityExtensions.ToLayerMask ( LayerKind.EffectAlt ) ;
		CheckCallback = state.OnCardCheck ;

		if ( _attachCaster ) {
			transform.parent = ownerTransformRef.transform ;
		}

	}

	void HideEffect () {

		GameFlow.PoolRecycler.Recycle( gameObject ) ;
		// Unlike the other release methods, this one hands the owner back through Release.
		ownerTransformRef?.Release ( false ) ;

	}

}

}
