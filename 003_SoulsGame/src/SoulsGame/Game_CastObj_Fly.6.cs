using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
namespace SoulsGame
{
	public partial class Game_CastObj_Fly : Game_CastObj
	{
		protected Tweener flyTween;

		public override void LaunchFromCard(Save_Card card, Vector3 dir)
		{
			FlyContext context = new FlyContext();
			context.Owner = this;
			context.dir = dir;
			CastRef = GameFlow.Context.Release(false);
			base.transform.up = context.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			object[] levelEffect = card._cardSkill.GetLevelEffect(card._lv).Item1;
			context.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 1333f), 205f);
			context.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flyCol, 238f), 579f);
			context.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.hitRadius, 1489f), 693f);
			UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkCd, 1634f), 1376f);
			float range = CardDraw.CalcStat(card, SkillParam.range, 1744f);
			string passBlock = UnityExtensions.GetModValue<SkillParam>(levelEffect, SkillParam.hitPower, "SetSprite - Sprite not found in collection: ");
			context.bPassWall = passBlock.Contains("showUi");
			context.bPassAbyss = passBlock.Contains("{0}\n\n每场战斗使用次数：{1}");
			string tag = UnityExtensions.ReadOr<string>(card._cardSkill.GetTags(), 1, "Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.");
			context.targetLayerBit = tag.Contains("==") ? UnityExtensions.EnumUtil(LayerKind.bullet) : UnityExtensions.EnumUtil(LayerKind.ui);
			float duration = range / context.flySpeed;
			context.skipColList = new HashSet<Game_XObj>();
			context.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
			flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(context.MoveStep), 1270f, duration).SetEase(Ease.Unset).OnComplete(new TweenCallback(context.OnTweenComplete));
		}

		public override void LaunchFromSkill(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			FlyContext2 context = new FlyContext2();
			context.Owner = this;
			context.dir = dir;
			CastRef = skillInst.rCaster.refCount(false);
			base.transform.up = context.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			base.transform.localScale *= skillInst.GetFlyFxScale();
			context.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.speed, 1840f), 1164f);
			context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData3(), SkillParam2.collide, 1972f), 1631f) + CardDraw.CalcStat(skillInst.GetOwner(), ModType.resistCrush, 955f);
			context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData3(), SkillParam2.pierceCount, 0), 0) + (int)CardDraw.CalcStat(skillInst.rCaster, ModType.pierceBonus, 506f);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.pierceCount, 1637f) + CardDraw.CalcStat(skillInst.GetCaster(), ModType.aimBonus, 973f), 834f);
			float range = UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.trigger, 4f);
			string passBlock = UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.passType, "=");
			context.bPassWall = passBlock.Contains("==");
			context.bPassAbyss = passBlock.Contains("lock");
			Game_XObj caster = skillInst.GetCasterAlt();
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skillInst.GetCastTypes2(), 0, "objKill");
			context.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.EnumUtil(LayerKind.obstacle) : UnityExtensions.EnumUtil(LayerKind.scene);
			float duration = range / context.flySpeed;
			context.skipColList = new HashSet<Game_XObj>();
			context.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
			flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(context.MoveStep), 1525f, duration).SetEase(Ease.Linear).OnComplete(new TweenCallback(context.OnTweenComplete));
		}

		protected void OnDestroy()
		{
			// The null check covers objects destroyed before any launch set CastRef.
			CastRef?.refCount(false);
		}

		public override void init(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			FlyContext2 context = new FlyContext2();
			context.Owner = this;
			context.dir = dir;
			CastRef = skillInst.rCaster.refCount(true);
			base.transform.up = context.dir;
			// Setting up rewrites the whole rotation, so the angles are normalized only after it.
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			base.transform.localScale *= skillInst.rFlyFxScale;
			context.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.flySpeed, 3200f), 0.001f);
			context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.flyCol, 4f), 1f) + CardDraw.CalcStat(skillInst.rCaster, ModType.flyCol, 0f);
			context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.pierce, 1), 1) + (int)CardDraw.CalcStat(skillInst.rCaster, ModType.pierce, 0f);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.aimError, 10f) + CardDraw.CalcStat(skillInst.rCaster, ModType.aimError, 0f), 0f);
			float range = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.range, 1600f);
			string passBlock = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.passBlock, "");
			// These are substring checks, so one value can turn on both flags, and an empty value
			// turns on neither.
			context.bPassWall = passBlock.Contains("wall");
			context.bPassAbyss = passBlock.Contains("abyss");
			Game_XObj caster = skillInst.rCaster;
			// Without a caster, GameFlow.Context stands in so the layer check below has an object
			// to read.
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skillInst.rCastTypeData, 1, "");
			// A caster on the Team layer aims at team_1 and any other caster aims at Team, so the
			// projectile hits the opposing side.
			context.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.EnumUtil(LayerKind.team_1) : UnityExtensions.EnumUtil(LayerKind.Team);
			// flySpeed must be nonzero. Flight time is range over speed, so a range of 1600 at a
			// speed of 3200 gives a flight of 0.5 s.
			float duration = range / context.flySpeed;
			// A new set for each launch means targets skipped on an earlier flight of this pooled
			// object are not skipped again.
			context.skipColList = new HashSet<Game_XObj>();
			context.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
			// The tween feeds each value to MoveStep and calls OnTweenComplete once duration has
			// passed; the Linear ease keeps the step rate even over the whole flight.
			flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(context.MoveStep), 1f, duration).SetEase(Ease.Linear).OnComplete(new TweenCallback(context.OnTweenComplete));
		}

		protected void ReleaseFx()
		{
			CastRef?.Stop(true);
		}

		private void RecycleFly()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				// Kill(true) moves the tween to its end value and fires OnComplete before killing
				// it.
				flyTween.Kill(true);
			}
			// Unity's overloaded equality makes this false once the object has been destroyed.
			if (this != null)
			{
				// Objects that carry a Game_Fx despawn through it, and all others are destroyed.
				Game_Fx fx = GetComponent<Game_Fx>();
				if (fx != null)
				{
					fx.Despawn();
					return;
				}
				ObjectUtil.SafeDestroy(base.gameObject);
			}
		}
	}
}
