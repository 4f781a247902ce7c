/*
 * Launches a flying object along a direction and later cleans it up. Each launch method builds a
 * fresh fly context holding direction, speed, collision size, pierce count, wall and abyss pass
 * flags and a target layer. It stores a retained caster reference in CastRef and starts a DOTween
 * tween that calls the context's MoveStep on every update and its OnTweenComplete at the end. The
 * recycle and destroy helpers return the object to the pool, kill the tween and then recycle, stop
 * or destroy the attached effect.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Fly : Game_CastObj
	{
		//==================    飞行物
		public override void LaunchFly( Game_XSkill_Inst skill, Vector3 dir )
		{
			// A new context per launch keeps speed, flags and the skip set from carrying over
			// between flights of a pooled object.
			FlyContext2 f = new FlyContext2();
			f.Owner = this;
			f.dir = dir;

			CastRef = skill.GetOwner().Retain( false );
			// Setting up turns the object so its local Y axis points along the flight direction,
			// before the angles are normalised.
			base.transform.up = f.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler( base.transform.localEulerAngles );
			// Multiplies the current scale, so the factor applies on top of whatever scale the
			// object already has.
			base.transform.localScale *= skill.GetFlyFxScale();

			f.flySpeed = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skill.GetData(), SkillParam2.flySpeed, 1985f ), 363f );
			f.flyCol = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skill.get_Data(), SkillParam2.flyCol, 1220f ), 868f ) + CardDraw.CalcStat( skill.GetCaster2(), ModType.resistPer, 1464f );
			f.pierce = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skill.rData, SkillParam2.pierce, 1 ), 0 ) + (int) CardDraw.CalcStat( skill.rCaster, ModType.resistM, 398f );
			UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skill.get_Data(), SkillParam2.lifeTime, 997f ) + CardDraw.CalcStat( skill.GetCaster2(), ModType.openLv, 1414f ), 279f );
			float r = UnityExtensions.GetModValue<SkillParam2>( skill.RawData(), SkillParam2.triggerPeriod, 1699f );
			string b = UnityExtensions.GetModValue<SkillParam2>( skill.get_Data(), SkillParam2.reflect, "任务将被视为失败，确定继续吗？" );
			// Both pass flags are substring tests on a single parameter string, so one string can
			// enable either flag, both or neither.
			f.bPassWall = b.Contains( "target" );
			f.bPassAbyss = b.Contains( "tn" );
			Game_XObj caster = skill.FetchCaster();
			// Falls back to the game context so the layer check below always has an object to
			// read.
			if( caster == null )
			{
				caster = GameFlow.Context;
			}
			UnityExtensions.ReadOr< string >( skill.CastTypes(), 1, "" );
			// The target mask depends only on the caster's own layer: a caster on the Water layer
			// targets one layer kind, and any other caster targets the other.
			f.targetLayerBit = caster.gameObject.layer == LayerUtil.ToLayer( LayerKind.Water ) ? UnityExtensions.EnumUtil( LayerKind.Monster ) : UnityExtensions.EnumUtil( LayerKind.Ui );
			// Flight time is distance over speed, for example r = 1699 and flySpeed = 10 give
			// 169.9 seconds. A zero speed gives an infinite or NaN float duration.
			float duration = r / f.flySpeed;
			// Starts empty for each launch and is handed to the context along with the grid
			// config.
			f.skipColList = new HashSet<Game_XObj>();

			f.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
			// The tween animates a float from the cached start value to the end constant over the
			// computed duration, and MoveStep receives each value as it changes.
			flyTween = DOTween.To( FlyCallbackCache.Instance.ReadZero, f.MoveStep, 1015f, duration ).SetEase( Ease.Unset ).OnComplete( f.OnTweenComplete );
		}

		protected void ReleaseTween()
		{
			// The null-conditional skips the call when no caster reference was retained.
			CastRef?.Release( true );
		}
		//===================   飞行物
		public override void LaunchFlyAlt( Game_XSkill_Inst skill, Vector3 dir )
		{
			FlyContext2 f = new FlyContext2();
			f.Owner = this;
			f.dir = dir;

			// Same sequence as LaunchFly, but it reads the speed, radius, pierce-count and
			// pass-flag parameters and uses another set of layer kinds.
			CastRef = skill.GetCaster().refCount( false );
			base.transform.up = f.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler( base.transform.localEulerAngles );
			base.transform.localScale *= skill.rFlyFxScale;

			f.flySpeed = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skill.get_Data(), SkillParam2.speed, 26f ), 820f );
			f.flyCol = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skill.GetData3(), SkillParam2.radius, 1054f ), 410f ) + CardDraw.CalcStat( skill.GetCasterAlt(), ModType.pierce, 1145f );
			f.pierce = UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skill.GetData2(), SkillParam2.pierceCount, 1 ), 0 ) + (int) CardDraw.CalcStat( skill.GetCaster2(), ModType.pierceAdd, 401f );
			UnityExtensions.SumInts( UnityExtensions.GetModValue<SkillParam2>( skill.GetData3(), SkillParam2.duration, 518f ) + CardDraw.CalcStat( skill.FetchCaster(), ModType.durationAdd, 654f ), 1107f );
			float r = UnityExtensions.GetModValue<SkillParam2>( skill.GetData(), SkillParam2.type, 1612f );

			string str = UnityExtensions.GetModValue<SkillParam2>( skill.rData, SkillParam2.passFlags, "" );
			f.bPassWall = str.Contains( "_b" );
			f.bPassAbyss = str.Contains( "<color=#{0}>{1}</color>" );
			Game_XObj caster = skill.Caster();
			if( caster == null )
			{
				caster = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>( skill.CastTypes(), 1, "guard" );
			f.targetLayerBit = caster.gameObject.layer == LayerUtil.ToLayer( LayerKind.None ) ? UnityExtensions.EnumUtil( LayerKind.Player ) : UnityExtensions.EnumUtil( LayerKind.Ray );
			float duration = r / f.flySpeed;
			f.skipColList = new HashSet<Game_XObj>();
			
			f.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGrid();
			flyTween = DOTween.To( FlyCallbackCache.Instance.ReadZero, f.MoveStep, 382f, duration ).SetEase( Ease.Unset ).OnComplete( f.OnTweenComplete );
		}

		private void RecycleFlyEffect()
		{
			// The pool recycle call comes before the tween is killed and before the effect is
			// handled.
			GameFlow.PoolRecycler.Recycle( base.gameObject );
			if( flyTween != null )
			{
				// Kill with false stops the tween without jumping to its end, so OnTweenComplete
				// is not called from here.
				flyTween.Kill( false );
			}
			// Unity's overloaded null check is false once this component has been destroyed, so
			// the effect lookup is skipped then.
			if( this != null )
			{
				Game_Fx fx = GetComponent< Game_Fx >();
				if( fx != null )
				{
					fx.Recycle();
				}
				else
				{
					ObjectUtil.DestroyGameObject( gameObject );
				}
			}
		}

		private void DestroyFlyEffect()
		{
			GameFlow.PoolRecycler.Recycle( base.gameObject );
			if( flyTween != null )
			{
				flyTween.Kill( false );
			}
			if( this != null )
			{
				Game_Fx fx = GetComponent< Game_Fx >();
				if( fx != null )
				{
					// Unlike RecycleFlyEffect, this stops the effect rather than recycling it.
					fx.Stop();
				}
				else
				{
					ObjectUtil.DestroyGameObject( gameObject );
				}
			}
		}

		public override void LaunchCardFly( Save_Card card, Vector3 dir )
		{
			FlyContext a = new FlyContext();
			a.Owner = this;
			a.dir = dir;

			// Card flights retain the game context rather than a skill caster.
			CastRef = GameFlow.Context.Retain( true );
			base.transform.up = a.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler( base.transform.localEulerAngles );

			// Only the first item of the level argument tuple is used, as the source of the
			// pass-mode string.
			object[] args = card._cardSkill.GetLevelArgs( card._lv ).Item1;
			a.flySpeed = UnityExtensions.SumInts( CardDraw.CalcStat( card, SkillParam.playTime, 1749f ), 871f );
			a.flyCol = UnityExtensions.SumInts( CardDraw.CalcStat( card, SkillParam.colRange, 1258f ), 1987f );
			a.pierce = UnityExtensions.SumInts( CardDraw.CalcStat( card, SkillParam.flySpeed, 104f ), 1466f );
			UnityExtensions.SumInts( CardDraw.CalcStat( card, SkillParam.atkCd, 1959f ), 691f );
			float r = CardDraw.CalcStat( card, SkillParam.range, 214f );
			string passFlags = UnityExtensions.GetModValue<SkillParam>( args, SkillParam.passMode, "audio/cv/" );
			a.bPassWall = passFlags.Contains( "" );
			a.bPassAbyss = passFlags.Contains( "lv0" );
			string target = UnityExtensions.ReadOr<string>( card._cardSkill.GetArgs(), 0, "Ⅹ" );
			// Here the target layer comes from the card skill's first argument string instead of
			// from the caster's layer.
			a.targetLayerBit = target.Contains( "slotNum" ) ? UnityExtensions.EnumUtil( LayerKind.Enemy ) : UnityExtensions.EnumUtil( LayerKind.Ui );
			float duration = r / a.flySpeed;
			a.skipColList = new HashSet<Game_XObj>();

			a.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGrid();
			// Uses the alternate cached start value, and the FlyContext type rather than
			// FlyContext2.
			flyTween = DOTween.To( FlyCallbackCache.Instance.ReadZeroAlt, a.MoveStep, 746f, duration ).SetEase( Ease.Unset ).OnComplete( a.OnTweenComplete );
		}

		protected void UnrefFly()
		{
			CastRef?.refCount( false );
		}
	}
}
