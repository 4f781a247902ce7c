/*
 * Launches a flying cast object from either a card or a skill instance. Each launch builds a fresh
 * fly context holding speed, collision width, pierce count, wall/abyss pass flags, target layer
 * mask, an empty skip set and a grid config. It then aims the transform along the direction. A
 * linear DOTween feeds the context's MoveStep every frame and calls OnTweenComplete at the end.
 * Flight time is a configured numerator divided by flySpeed. StopFlight releases the cast handle,
 * and RecycleFly pools the object, ends the tween and then fades or destroys it.
 */
using DG.Tweening.Core;
using UnityEngine;
using System;
using DG.Tweening;
using System.Collections.Generic;
using DG.Tweening.Plugins.Options;

namespace SoulsGame
{
public partial class Game_CastObj_Fly:Game_CastObj
{
/// <summary>
/// Card launch: stats come from the card's level args through CardDraw.CalcStat with a fallback
/// value. The target layer depends on the card's second name entry.
/// </summary>
public override void LaunchWithCard(Save_Card card,Vector3 direction)
{
var context=new FlyContext();
context.Owner=this;
context.dir=direction;
// The cast handle always comes from the global context here, unlike the skill launches, which
// prefer the caster.
CastRef=GameFlow.Context.Release(true);
transform.up=context.dir;
// Setting transform.up can leave non-canonical Euler angles, so they are normalized right after.
transform.localEulerAngles=CardDraw.NormalizeEuler(transform.localEulerAngles);
object[] data=card._cardSkill.GetLevelArgs(card._lv).Item1;
// Each stat is CalcStat's result, or its fallback, passed to SumInts with a second constant.
context.flySpeed=UnityExtensions.SumInts(CardDraw.CalcStat(card,SkillParam.range,1614f),1883f);
context.flyCol=UnityExtensions.SumInts(CardDraw.CalcStat(card,SkillParam.colRange,567f),510f);
context.pierce=UnityExtensions.SumInts(CardDraw.CalcStat(card,SkillParam.flySpeed,1275f),466f);
UnityExtensions.SumInts(CardDraw.CalcStat(card,SkillParam.atkCd,927f),966f);
float manaCost = CardDraw.CalcStat(card,SkillParam.manaCost,1586f);
var args=UnityExtensions.GetModValue<SkillParam>(data,SkillParam.passFlags,"ui_nodeCollect");

context.bPassWall=args.Contains("miss");
context.bPassAbyss=args.Contains("vipReach");
// ReadOr falls back to "-" when index 1 is absent, which selects the enemy layer.
string str=UnityExtensions.ReadOr<string>(card._cardSkill.GetNames(),1,"-");
context.targetLayerBit=str.Contains("tex/items/")?UnityExtensions.EnumUtil(LayerKind.itemTarget):UnityExtensions.EnumUtil(LayerKind.enemy);
// For example, a manaCost of 6 at flySpeed 3 gives a 2-second flight.
float flyTime=manaCost/context.flySpeed;
// Each launch gets a new empty set, so no skip entries carry over from an earlier flight.
context.skipColList=new HashSet<Game_XObj>();
context.defaultGridCfg=GameFlow.CameraBounds.GetCardGrid();


// The tween interpolates linearly toward 1568 over flyTime, and MoveStep receives each
// interpolated value.
flyTween=DOTween.To(FlyCallbackCache.Instance.ReadZeroAlt,context.MoveStep,1568f,flyTime).SetEase(Ease.Linear).OnComplete(context.OnTweenComplete);

}
public override void LaunchWithSkill(Game_XSkill_Inst skill,Vector3 direction)
{
var context=new FlyContext2();
context.Owner=this;
context.dir=direction;
// Falls back to the global context when the skill has no caster.
CastRef=(skill.Caster()??GameFlow.Context).Release(true);
transform.up=context.dir;
transform.localEulerAngles=CardDraw.NormalizeEuler(transform.localEulerAngles);
// Multiplies the current scale, so it stacks on whatever scale the transform already has.
transform.localScale*=skill.ComputeDelayFactor();
context.flySpeed=UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(),SkillParam2.speed,1874f),1294f);
context.flyCol=UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(),SkillParam2.width,1536f),886f)+CardDraw.CalcStat(skill.GetOwner(),ModType.colBonus,1630f);
// Pierce is the skill parameter plus the caster's bonus, truncated to an int.
context.pierce=UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData,SkillParam2.pierceCount,1),0)+(int)CardDraw.CalcStat(skill.FetchCaster(),ModType.pierceBonus,1204f);
UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(),SkillParam2.scale,344f)+CardDraw.CalcStat(skill.FetchCaster(),ModType.scaleBonus,789f),135f);
float triggerPeriod=UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(),SkillParam2.triggerPeriod,1581f);
string args=UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(),SkillParam2.passFlags,"确定把【");
context.bPassWall=args.Contains("0.25%25, 0.5%50, 1%25");
context.bPassAbyss=args.Contains("");
var toObj=skill.Caster();
if(toObj==null)
{
toObj=GameFlow.Context;
}
UnityExtensions.ReadOr<string>(skill.GetExtraArgs(),1,"");
// A caster on the scene layer targets sceneTarget; any other caster uses the ray mask.
context.targetLayerBit=toObj.gameObject.layer==LayerUtil.GetLayer(LayerKind.scene)?UnityExtensions.EnumUtil(LayerKind.sceneTarget):UnityExtensions.EnumUtil(LayerKind.ray);
float flyTime=triggerPeriod/context.flySpeed;
context.skipColList=new HashSet<Game_XObj>();
context.defaultGridCfg=GameFlow.CameraBounds.GetSkillGrid();


flyTween=DOTween.To(FlyCallbackCache.Instance.ReadZero,context.MoveStep,230f,flyTime).SetEase(Ease.Linear).OnComplete(context.OnTweenComplete);

}

/// <summary>
/// Same flow as the skill launch, using the alternate parameters. It takes the cast handle from
/// GetCaster2 with no null fallback, and the hero-layer check picks heroTarget.
/// </summary>
public override void LaunchWithCaster(Game_XSkill_Inst skill,Vector3 direction)
{
var context=new FlyContext2();
context.Owner=this;
context.dir=direction;
CastRef=skill.GetCaster2().Release(true);
transform.up=context.dir;
transform.localEulerAngles=CardDraw.NormalizeEuler(transform.localEulerAngles);
transform.localScale*=skill.GetScaleFactor();
context.flySpeed=UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(),SkillParam2.speedAlt,89f),246f);
context.flyCol=UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(),SkillParam2.widthAlt,778f),835f)+CardDraw.CalcStat(skill.rCaster,ModType.colBonusAlt,1941f);
context.pierce=UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(),SkillParam2.pierceAlt,0),1)+(int)CardDraw.CalcStat(skill.GetSource(),ModType.pierceBonusAlt,1389f);
UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(),SkillParam2.castAngleRot,732f)+CardDraw.CalcStat(skill.rCaster,ModType.manaCost,222f),1966f);
float triggerPeriod=UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(),SkillParam2.triggerPeriod,1111f);
string args=UnityExtensions.GetModValue<SkillParam2>(skill.RawData(),SkillParam2.widthAlt,"bravovio_explosions2");
context.bPassWall=args.Contains("\\n");
context.bPassAbyss=args.Contains("hp");
var toObj=skill.Caster();
if(toObj==null)
{
toObj=GameFlow.Context;
}
UnityExtensions.ReadOr<string>(skill.CastTypes(),0,"x2");
context.targetLayerBit=toObj.gameObject.layer==LayerUtil.GetLayer(LayerKind.hero)?UnityExtensions.EnumUtil(LayerKind.heroTarget):UnityExtensions.EnumUtil(LayerKind.ray);
float flyTime=triggerPeriod/context.flySpeed;
context.skipColList=new HashSet<Game_XObj>();
context.defaultGridCfg=GameFlow.CameraBounds.rDefaultGrid;

flyTween=DOTween.To(FlyCallbackCache.Instance.ReadZero,context.MoveStep,1468f,flyTime).SetEase(Ease.Linear).OnComplete(context.OnTweenComplete);

}
/// <summary>
/// Releases the cast handle if one was taken, leaving the tween running.
/// </summary>
protected void StopFlight()
{

CastRef?.Release(true);




}


		private void RecycleFly()
		{
			// The object goes back to the pool before its tween is ended.
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				// Kill(true) completes the tween first, so OnTweenComplete still runs.
				flyTween.Kill(true);
			}
			// Unity's overloaded equality also treats a destroyed component as null here.
			if (this != null)
			{
				Game_Fx fx = GetComponent<Game_Fx>();
				if (fx != null)
				{
					// Objects with a Game_Fx fade out instead of being destroyed immediately.
					fx.fadeOut();
					return;
				}
				ObjectUtil.SafeDestroy(base.gameObject);
			}
		}
}
}
