/*
 * Sets up a beam cast object so that later ticks can drive it. StartBeam and RestartBeam read a
 * skill instance into a BeamFollowState, while LoadBeam reads a saved card's level data into a
 * BeamContext. Each entry point aims the transform along dir and fills in the hit parameters:
 * flyCol, pierce, reflect, checkTimes, wall passing, caster and target layer mask. It then records
 * startTime and stores a method of the state object as tickAction, so each later call runs against
 * that captured state. HideBeam returns the object to the pool and releases the target taken at
 * setup.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame {
	public partial class Game_CastObj_Beam : Game_CastObj {

		#pragma warning disable
		/// <summary>
		/// The state gets a back-reference to this beam through me, so its CastBeam, stored below
		/// as tickAction, can act on this object.
		/// </summary>
		public override void StartBeam( Game_XSkill_Inst inst, Vector3 dir ) {
			BeamFollowState state = new BeamFollowState();
			state.me = this;
			// CurrentTarget holds whatever Activate(true) returns on the owner, and HideBeam later
			// releases it, so the two calls must stay paired.
			this.CurrentTarget = inst.GetOwner().Activate( true );
			((Component)this).transform.up = dir;
			((Component)this).transform.localEulerAngles = CardDraw.NormalizeEuler( ((Component)this).transform.localEulerAngles );
			// flyCol combines a modifier read from the skill data, summed through SumInts, with a
			// stat computed for the caster by CardDraw.CalcStat.
			state.flyCol = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( inst.GetData2(), (SkillParam2)(-128), 1052f ), 729f ) + CardDraw.CalcStat( inst.GetCaster(), ModType.dodge, 1431f );
			// The float stat is cast to int, which truncates toward zero: 2.7 adds 2 to pierce and
			// -1.5 adds -1.
			state.pierce = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( inst.GetData3(), (SkillParam2)107, 0 ), 0 ) + (int)CardDraw.CalcStat( inst.Caster(), (ModType)(-79), 897f );
			// Here the +1 is added before SumInts, inside its first argument, not as a separate
			// term.
			state.reflect = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( inst.GetData3(), (SkillParam2)75, 1 ) + (int)CardDraw.CalcStat( inst.GetUser(), ModType.flySpread, 1904f ) + 1, 1 );
			UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( inst.GetData3(), SkillParam2.drainHp, 234f ) + CardDraw.CalcStat( inst.GetUser(), (ModType)40, 350f ), 608f );
			// If checkTimes comes out below 1, a skip set is created further down.
			state.checkTimes = UnityExtensions.GetModValue<SkillParam2>( inst.RawData(), (SkillParam2)(-11), 0 );
			string wallTag = UnityExtensions.GetModValue<SkillParam2>( inst.GetData2(), (SkillParam2)(-86), "Font '" );
			state.bPassWall = wallTag.Contains( "icon" );
			state.casterObj = inst.GetCaster();
			// This fallback must run before the layer test below, because that test dereferences
			// casterObj.gameObject.
			if (state.casterObj == null) {
				state.casterObj = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>( inst.GetCastTypeData3(), 0, "onDragEnd" );
			// The mask depends on the caster's layer, so a caster on the compared layer selects a
			// different set of targets.
			state.targetLayerBit = ((Component)state.casterObj).gameObject.layer == LayerUtil.GetLayer( LayerKind.None ) ? UnityExtensions.ToLayerMask( (LayerKind)65 ) : UnityExtensions.ToLayerMask( LayerKind.Team );
			state.exData = inst.GetExData();
			// The rotation sweep runs only when extra data exists and its first entry equals the
			// compared value.
			if (state.exData != null && UnityExtensions.ReadOr<string>( state.exData, 0, "1" ) == "") {
				float startAngle = UnityExtensions.ReadOr<float>( state.exData, 6, 1626f );
				float endAngle = UnityExtensions.ReadOr<float>( state.exData, 7, 483f );
				float duration = UnityExtensions.ReadOr<float>( state.exData, 4, 1766f );
				Vector3 fromEuler = ((Component)this).transform.localEulerAngles;
				Vector3 toEuler = fromEuler;
				// Only z is offset. With a current z of 10 and offsets a and b, the beam snaps to
				// 10+a and then tweens to 10+b over duration. FastBeyond360 lets the tween travel
				// past a full turn instead of taking the shortest path.
				fromEuler.z += startAngle;
				toEuler.z += endAngle;
				((Component)this).transform.localEulerAngles = fromEuler;
				((Component)this).transform.DOLocalRotate( toEuler, duration, RotateMode.FastBeyond360 ).SetEase( Ease.Linear );
			}
			// skipObjSet stays null unless checkTimes is below 1, so any reader must handle null.
			state.skipObjSet = state.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
			// The number only presizes the list's capacity. It does not cap how many hits can be
			// stored.
			state.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>( 57 );
			// realtimeSinceStartup ignores Time.timeScale, so elapsed time keeps counting while
			// the game is slowed or paused.
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action( state.CastBeam );
			// Parenting to the caster makes the beam follow the caster's movement after it is
			// cast.
			if (this._attachCaster) {
				((Component)this).transform.parent = ((Component)inst.GetCasterAlt()).transform;
			}
		}

		/// <summary>
		/// This path rebuilds a beam from a saved card, using GameFlow.Context as the caster. It
		/// has no rotation sweep, no skip set and no parenting.
		/// </summary>
		public override void LoadBeam( Save_Card card, Vector3 dir ) {
			BeamContext context = new BeamContext();
			context.owner = this;
			((Component)this).transform.up = dir;
			((Component)this).transform.localEulerAngles = CardDraw.NormalizeEuler( ((Component)this).transform.localEulerAngles );
			// Item1 of the level-data tuple is the parameter array that all the lookups below
			// read.
			object[] data = card._cardSkill.GetLevelData( card._lv ).Item1;
			Game_XObj caster = GameFlow.Context;
			this.CurrentTarget = caster;
			// Unlike StartBeam, this calls Activate(false) on the context itself and does not
			// store a returned object.
			this.CurrentTarget.Activate( false );
			context.flyCol = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( data, (SkillParam2)(-9), 1226f ), 744f ) + CardDraw.CalcStat( caster, (ModType)(-32), 1966f );
			context.pierce = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( data, (SkillParam2)43, 0 ), 0 ) + (int)CardDraw.CalcStat( caster, (ModType)(-59), 4f );
			context.reflect = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( data, (SkillParam2)(-41), 1 ) + (int)CardDraw.CalcStat( caster, (ModType)41, 88f ) + 0, 0 );
			UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( data, SkillParam2.triggerInv, 1482f ) + CardDraw.CalcStat( caster, (ModType)(-39), 176f ), 12f );
			// Here checkTimes passes through SumInts, while the skill-instance paths read it
			// directly.
			context.checkTimes = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( data, (SkillParam2)127, 0 ), 1 );
			string wallTag = UnityExtensions.GetModValue<SkillParam2>( data, (SkillParam2)(-51), "magic_aura3" );
			context.bPassWall = wallTag.Contains( "确定永久放弃这个据点吗？" );
			context.casterObj = caster;
			string castType = UnityExtensions.ReadOr<string>( card._cardSkill.GetCastTypeData(), 1, "CFX_Fountain" );
			// The mask is chosen by a substring test on the card's cast-type data, not by the
			// caster's layer.
			context.targetLayerBit = castType.Contains( "btnExit" ) ? UnityExtensions.ToLayerMask( (LayerKind)(-65) ) : UnityExtensions.ToLayerMask( LayerKind.None );
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>();
			this.startTime = Time.realtimeSinceStartup;
			// This tick uses the context's mh method, not CastBeam.
			this.tickAction = new Action( context.mh );
		}

		private void HideBeam() {
			// The GameObject goes back to the pool first. The null-conditional call then skips the
			// release when no target was set.
			GameFlow.PoolRecycler.Recycle( ((Component)this).gameObject );
			this.CurrentTarget?.Release( false );
		}

		/// <summary>
		/// Same sequence as StartBeam, but the values come from other data accessors and parameter
		/// keys, with a different ease and list capacity.
		/// </summary>
		public override void RestartBeam( Game_XSkill_Inst inst, Vector3 dir ) {
			BeamFollowState state = new BeamFollowState();
			state.me = this;
			this.CurrentTarget = inst.rCaster.Activate( true );
			((Component)this).transform.up = dir;
			((Component)this).transform.localEulerAngles = CardDraw.NormalizeEuler( ((Component)this).transform.localEulerAngles );
			state.flyCol = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( inst.GetData(), SkillParam2.reflect, 119f ), 1706f ) + CardDraw.CalcStat( inst.FetchCaster(), (ModType)(-18), 1429f );
			state.pierce = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( inst.get_Data(), (SkillParam2)121, 0 ), 1 ) + (int)CardDraw.CalcStat( inst.GetCasterAlt(), ModType.buffLv, 750f );
			state.reflect = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( inst.RawData(), (SkillParam2)84, 1 ) + (int)CardDraw.CalcStat( inst.GetOwner(), (ModType)(-64), 1544f ) + 0, 1 );
			UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( inst.get_Data(), (SkillParam2)(-106), 191f ) + CardDraw.CalcStat( inst.GetUser(), (ModType)107, 296f ), 1331f );
			state.checkTimes = UnityExtensions.GetModValue<SkillParam2>( inst.GetData(), (SkillParam2)42, 0 );
			string wallTag = UnityExtensions.GetModValue<SkillParam2>( inst.RawData(), (SkillParam2)51, "cfg file error" );
			state.bPassWall = wallTag.Contains( "wall" );
			state.casterObj = inst.get_Caster();
			if (state.casterObj == null) {
				state.casterObj = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>( inst.rCastTypeData, 0, "magic_shields" );
			state.targetLayerBit = ((Component)state.casterObj).gameObject.layer == LayerUtil.GetLayer( (LayerKind)6 ) ? UnityExtensions.ToLayerMask( (LayerKind)94 ) : UnityExtensions.ToLayerMask( LayerKind.water );
			state.exData = inst.GetExtraData();
			if (state.exData != null && UnityExtensions.ReadOr<string>( state.exData, 0, "tex/ui/" ) == "") {
				float startAngle = UnityExtensions.ReadOr<float>( state.exData, 8, 243f );
				float endAngle = UnityExtensions.ReadOr<float>( state.exData, 6, 1596f );
				float duration = UnityExtensions.ReadOr<float>( state.exData, 4, 1600f );
				Vector3 fromEuler = ((Component)this).transform.localEulerAngles;
				Vector3 toEuler = fromEuler;
				fromEuler.z += startAngle;
				toEuler.z += endAngle;
				((Component)this).transform.localEulerAngles = fromEuler;
				((Component)this).transform.DOLocalRotate( toEuler, duration, RotateMode.FastBeyond360 ).SetEase( Ease.Unset );
			}
			// As in StartBeam, the skip set exists only when checkTimes is below 1.
			state.skipObjSet = state.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
			state.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>( 34 );
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action( state.CastBeam );
			// Here the parent comes from inst.Caster(), not GetCasterAlt() as in StartBeam.
			if (this._attachCaster) {
				((Component)this).transform.parent = ((Component)inst.Caster()).transform;
			}
		}
		#pragma warning restore

	}
}
