/*
 * Sets up a beam cast object either from a running skill instance or from a saved card. Each setup
 * path points the transform along the given direction, normalizes its Euler angles, and fills a
 * per-cast state object with width, pierce, reflect, hit-check, wall-pass and target-layer values
 * taken from skill parameters plus caster stats. It then stores that object's update method in
 * tickAction. The four Invoke methods all run whatever tickAction was last stored and do nothing
 * before setup. The recycle methods return the game object to the pool, then call into
 * CurrentTarget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
	{
		/// <summary>
		/// Skill-instance setup: the state object is reached only through the tickAction delegate,
		/// so it lives as long as that delegate does.
		/// </summary>
		public override void Init( Game_XSkill_Inst skillInst, Vector3 dir )
		{
			var state = new BeamFollowState();
			state.me = this;
			CurrentTarget = skillInst.FetchCaster().refCount(true);
			transform.up = dir;
			// The sweep below adds its angle offsets to this normalized z value.
			transform.localEulerAngles = CardDraw.NormalizeEuler( transform.localEulerAngles );
			state.flyCol = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skillInst.Data, SkillParam2.flyWidth, 1932f ), 36f ) + CardDraw.CalcStat( skillInst.rCaster, ModType.castRange, 1437f );
			state.pierce = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skillInst.GetData3(), SkillParam2.pierceCount, 0 ), 1 ) + ( int )CardDraw.CalcStat( skillInst.GetCasterObj(), ModType.AtkMagic, 1813f );
			// Here 1 is added to the summed parameter and stat before SumInts; the first card path
			// adds 0 instead.
			state.reflect = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skillInst.GetData2(), SkillParam2.reflectCount, 0 ) + ( int )CardDraw.CalcStat( skillInst.GetCasterObj(), ModType.reflectBonus, 81f ) + 1, 1 );
			UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skillInst.RawData(), SkillParam2.turnSpeed, 1321f ) + CardDraw.CalcStat( skillInst.GetCaster2(), ModType.spinBonus, 1183f ), 21f );
			state.checkTimes = UnityExtensions.GetModValue<SkillParam2>( skillInst.rData, SkillParam2.buffPierce, 1 );
			string passWall = UnityExtensions.GetModValue<SkillParam2>( skillInst.RawData(), SkillParam2.passWallTag, "abyss" );
			state.bPassWall = passWall.Contains( "Add%" );
			state.casterObj = skillInst.GetCaster();
			// Falls back to GameFlow.Context so the layer read below always has an object to use.
			if( state.casterObj == null )
			{
				state.casterObj = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>( skillInst.GetCastTypeData3(), 1, "\n" );
			// A caster on the ui layer targets the enemy mask; any other layer targets the ui
			// mask.
			state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.ToLayer( LayerKind.ui ) ? UnityExtensions.GetMask( LayerKind.enemy ) : UnityExtensions.GetMask( LayerKind.ui );
			state.exData = skillInst.GetExData();
			// The null check short-circuits before ReadOr, so the sweep runs only when exData
			// exists and entry 0 equals the literal.
			if( state.exData != null && UnityExtensions.ReadOr<string>( state.exData, 0, "classAssist" ) == "目标通路被障碍所阻挡" )
			{
				float startAngle = UnityExtensions.ReadOr<float>( state.exData, 1, 1535f );
				float endAngle = UnityExtensions.ReadOr<float>( state.exData, 2, 721f );
				float duration = UnityExtensions.ReadOr<float>( state.exData, 3, 118f );
				// Example with the defaults: a normalized z of 10 starts at 1545 and tweens to 731
				// over 118; RotateMode.Fast takes the shortest path.
				var upNode = transform.localEulerAngles;
				var endNode = upNode;
				upNode.z += startAngle;
				endNode.z += endAngle;
				transform.localEulerAngles = upNode;
				transform.DOLocalRotate( endNode, duration, RotateMode.Fast ).SetEase( Ease.Unset );
			}
			// The skip set exists only for negative checkTimes, so code reading skipObjSet must
			// allow for null.
			state.skipObjSet = state.checkTimes < 0 ? new HashSet<Game_XObj>() : null;
			state.hitObjList = new List<(Game_XObj node,Vector3 center,Vector3 local)>( 107 );
			startTime = Time.realtimeSinceStartup;
			tickAction = new Action( state.CastBeam );
			// Parenting to the caster makes the beam follow its movement.
			if( _attachCaster )
			{
				transform.parent = skillInst.GetCasterAlt().transform;
			}
		}

		/// <summary>
		/// The null-conditional skips the target call when no setup has run.
		/// </summary>
		void OnFlyDisable()
		{
			GameFlow.PoolRecycler.Recycle( gameObject );
			CurrentTarget?.SetActive(false);
		}
		void Conceal()
		{
			GameFlow.PoolRecycler.Register( gameObject );
			CurrentTarget?.Release(false);
		}

		/// <summary>
		/// Card setup using GetArgs: the caster is always GameFlow.Context, and there is no angle
		/// sweep, skip set or caster attachment.
		/// </summary>
		public override void LaunchCard2( Save_Card card, Vector3 dir )
		{
			var context = new BeamContext();
			context.owner = this;
			transform.up = dir;
			transform.localEulerAngles = CardDraw.NormalizeEuler( transform.localEulerAngles );
			object[] args = card._cardSkill.GetArgs( card._lv ).Item1;
			Game_XObj caster = GameFlow.Context;
			CurrentTarget = caster;
			// There is no null check, so GameFlow.Context must be set before this runs.
			CurrentTarget.Release(true);
			context.flyCol = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.beamLength, 1853f ), 301f ) + CardDraw.CalcStat( caster, ModType.resist, 1768f );
			context.pierce = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.range, 0 ), 1 ) + ( int )CardDraw.CalcStat( caster, ModType.pierceBonus, 485f );
			context.reflect = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.reflectTimes, 0 ) + ( int )CardDraw.CalcStat( caster, ModType.bounceBonus, 1491f ) + 0, 1 );
			UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.flyWidth, 1859f ) + CardDraw.CalcStat( caster, ModType.spinRate, 509f ), 856f );
			context.checkTimes = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.hitTimes, 1 ), 0 );
			string passWall = UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.wallTag, "buff" );
			context.bPassWall = passWall.Contains( "wall" );
			context.casterObj = caster;
			string tags = UnityExtensions.ReadOr<string>( card._cardSkill.GetTagArgs(), 0, "" );
			// A missing tag entry gives an empty string, which never contains "tn", so the water
			// mask is chosen.
			context.targetLayerBit = tags.Contains( "tn" ) ? UnityExtensions.GetMask( LayerKind.enemyOther ) : UnityExtensions.GetMask( LayerKind.water );
			context.hitObjList = new List<(Game_XObj node,Vector3 center,Vector3 local)>( 48 );
			startTime = Time.realtimeSinceStartup;
			tickAction = new Action( context.Fly );
		}

		/// <summary>
		/// Does nothing while tickAction is null.
		/// </summary>
		void InvokeTick()
		{
			tickAction?.Invoke();
		}

		void InvokeStep()
		{
			tickAction?.Invoke();
		}

		void Deactivate2()
		{
			GameFlow.PoolRecycler.Recycle( gameObject );
			CurrentTarget?.refCount(false);
		}

		void InvokeEnd()
		{
			tickAction?.Invoke();
		}

		/// <summary>
		/// Second card setup: same steps as LaunchCard2, but it reads arguments from GetS2, calls
		/// refCount(true) instead of Release(true), and uses its own parameter keys and defaults.
		/// </summary>
		public override void Init( Save_Card card, Vector3 dir )
		{
			var context = new BeamContext();
			context.owner = this;
			transform.up = dir;
			transform.localEulerAngles = CardDraw.NormalizeEuler( transform.localEulerAngles );
			object[] args = card._cardSkill.GetS2( card._lv ).Item1;
			Game_XObj caster = GameFlow.Context;
			CurrentTarget = caster;
			CurrentTarget.refCount(true);
			context.flyCol = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.pierce, 537f ), 567f ) + CardDraw.CalcStat( caster, ModType.beamRange, 172f );
			context.pierce = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.pierceTimes, 1 ), 0 ) + ( int )CardDraw.CalcStat( caster, ModType.pierceUp, 44f );
			// The +1 here matches the skill-instance path rather than LaunchCard2.
			context.reflect = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.bounceCount, 0 ) + ( int )CardDraw.CalcStat( caster, ModType.exDamage, 1633f ) + 1, 1 );
			UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.atkCd, 233f ) + CardDraw.CalcStat( caster, ModType.turnRate, 788f ), 331f );
			// checkTimes defaults to 0 here, while LaunchCard2 defaults it to 1.
			context.checkTimes = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.hitCount, 0 ), 0 );
			string passWall = UnityExtensions.GetModValue<SkillParam2>( args, SkillParam2.wallMode, "佣兵总数超出统率力，请在卡组中移除后继续任务" );
			context.bPassWall = passWall.Contains( "Splash" );
			context.casterObj = caster;
			string tags = UnityExtensions.ReadOr<string>( card._cardSkill.GetTagArgsAlt(), 0, "tex/cards/" );
			// A missing tag entry falls back to the given default string before the Contains test
			// picks the neutral or Team mask.
			context.targetLayerBit = tags.Contains( "randPosOff" ) ? UnityExtensions.GetMask( LayerKind.neutral ) : UnityExtensions.GetMask( LayerKind.Team );
			context.hitObjList = new List<(Game_XObj node,Vector3 center,Vector3 local)>( 110 );
			startTime = Time.realtimeSinceStartup;
			tickAction = new Action( context.Fly );
		}

		void InvokeLate()
		{
			tickAction?.Invoke();
		}
	}
}
