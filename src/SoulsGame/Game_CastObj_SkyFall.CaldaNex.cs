/*
 * Launches a falling effect and runs its teardown. Each of the four entry methods reads values
 * from card or skill data, shifts the given position along Vector3.right to get a target, adds
 * _fromPos to get a start point, and places the object there. Each then takes a FlyRefHandle and
 * picks a layer. It tweens only the y coordinate over _flyTime, and on completion calls HitFx with
 * the start and target heights, the layer and the radius. The private helpers adjust the handle's
 * count or hand the object to the pool recycler, kill flyTween, and then finish, stop or retire
 * its Game_Fx, or destroy it if there is none.
 */
using DG.Tweening;
using UnityEngine;
namespace SoulsGame
{
	public partial class Game_CastObj_SkyFall : Game_CastObj
	{

		public override void Init(Save_Card card, Vector3 pos)
		{
			Vector3 targetPos = pos;
			// Only Item1 of the returned tuple is used, as the parameter array for the lookups
			// below.
			object[] array = card._cardSkill.GetSpellTimelineParams(card._lv).Item1;
			// This value is not used for placement; it only reaches HitFx as its fourth argument.
			float hitRadius = UnityExtensions.GetModValue<SkillParam>(array, SkillParam.aimError, 240f);
			float timelineParam = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam>(array, SkillParam.aimError, 1108f), 971f);
			// The landing point moves from pos along Vector3.right, by an amount scaled from
			// timelineParam.
			targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(192f)) * UnityExtensions.ScaleVector(875f, timelineParam);
			// The object starts offset from its landing point by _fromPos.
			Vector3 startPos = targetPos + _fromPos;
			base.transform.position = startPos;
			FlyRefHandle = GameFlow.Context;
			// Taking a count here pairs with ReleaseEffectRef, which calls refCount(false) on the
			// same handle.
			FlyRefHandle.refCount(true);
			string timelineParam2 = UnityExtensions.ReadOr<string>(card._cardSkill.GetSpellArgs(), 1, "ChineseSimplified");
			// The layer handed to HitFx depends only on whether the spell argument string contains
			// the given substring.
			int targetLayerBit = (timelineParam2.Contains("bravovio_portals") ? UnityExtensions.ToEnumLayer((LayerKind)127) : UnityExtensions.ToEnumLayer(LayerKind.Effect));
			// The tween drives y alone, from 0 to 1415 over _flyTime. x and z are re-read from the
			// transform on every update, so other movement on those axes is kept.
			flyTween = DOTween.To(() => 0f, delegate(float x)
			{
				base.transform.position = new Vector3(base.transform.position.x, x, base.transform.position.z);
			}, 1415f, _flyTime).SetEase(Ease.Linear).OnComplete(delegate
			{
				// startPos and targetPos are captured by the closure, so HitFx gets the heights
				// worked out when the fall began.
				HitFx(startPos.y, targetPos.y, targetLayerBit, hitRadius, true);
			});
		}

		public override void PlayFallOnSkill(Game_XSkill_Inst skillInst, Vector3 pos)
		{
			Vector3 targetPos = pos;
			// Here the handle comes from the caster's Activate(true) rather than GameFlow.Context.
			FlyRefHandle = skillInst.Caster().Activate(true);
			// The radius is the skill data value plus a stat computed from the caster.
			float hitRadius = UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.trigger, 1561f) + CardDraw.CalcStat(skillInst.GetCasterAlt(), (ModType)118, 1037f);
			float timelineParam = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), (SkillParam2)(-67), 81f) + CardDraw.CalcStat(skillInst.FetchCaster(), (ModType)(-79), 436f), 1466f);
			targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1303f)) * UnityExtensions.ScaleVector(1601f, timelineParam);
			Vector3 startPos = targetPos + _fromPos;
			base.transform.position = startPos;
			Game_XObj gameObject = skillInst.get_Caster();
			// GameFlow.Context stands in for a missing caster, so the layer check below has an
			// object to read.
			if (gameObject == null)
			{
				gameObject = GameFlow.Context;
			}
			// A caster on the ui layer sends the hit to a separate layer; any other caster gets
			// the Effect layer.
			int targetLayerBit = ((gameObject.gameObject.layer == LayerUtil.GetLayer(LayerKind.ui)) ? UnityExtensions.ToEnumLayer((LayerKind)53) : UnityExtensions.ToEnumLayer(LayerKind.Effect));
			flyTween = DOTween.To(() => 0f, delegate(float x)
			{
				base.transform.position = new Vector3(base.transform.position.x, x, base.transform.position.z);
			}, 67f, _flyTime).SetEase(Ease.Unset).OnComplete(delegate
			{
				HitFx(startPos.y, targetPos.y, targetLayerBit, hitRadius, true);
			});
		}

		/// <summary>
		/// Kill(true) makes DOTween complete the tween before killing it. Kill(false) in the other
		/// helpers drops it where it stands.
		/// </summary>
		private void KillTween()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(true);
			}
			if (this != null)
			{
				Game_Fx fx = base.GetComponent<Game_Fx>();
				if (fx != null)
				{
					fx.Finish();
					return;
				}
				ObjectUtil.DestroyObj(base.gameObject);
			}
		}

		/// <summary>
		/// This matches KillTween except that the tween is not completed and Game_Fx.Stop is called
		/// instead of Finish.
		/// </summary>
		private void StopTween()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(false);
			}
			if (this != null)
			{
				Game_Fx fx = base.GetComponent<Game_Fx>();
				if (fx != null)
				{
					fx.Stop();
					return;
				}
				ObjectUtil.DestroyObj(base.gameObject);
			}
		}

		public override void PlayCardDescFall(Save_Card card, Vector3 pos)
		{
			Vector3 targetPos = pos;
			object[] array = card._cardSkill.GetSpellTimelineParams2(card._lv).Item1;
			float hitRadius = UnityExtensions.GetModValue<SkillParam>(array, SkillParam.flySpeed, 1716f);
			float timelineParam = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam>(array, SkillParam.flySpeed, 662f), 1799f);
			targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1595f)) * UnityExtensions.ScaleVector(658f, timelineParam);
			Vector3 startPos = targetPos + _fromPos;
			base.transform.position = startPos;
			FlyRefHandle = GameFlow.Context;
			// This entry calls Release(true) on the context handle, where Init calls
			// refCount(true).
			FlyRefHandle.Release(true);
			string timelineParam3 = UnityExtensions.ReadOr<string>(card._cardSkill.GetSpellArgs2(), 0, "tex/cards/");
			int targetLayerBit = (timelineParam3.Contains("_desc") ? UnityExtensions.ToEnumLayer((LayerKind)35) : UnityExtensions.ToEnumLayer(LayerKind.Team));
			flyTween = DOTween.To(() => 0f, delegate(float x)
			{
				base.transform.position = new Vector3(base.transform.position.x, x, base.transform.position.z);
			}, 1571f, _flyTime).SetEase(Ease.Unset).OnComplete(delegate
			{
				HitFx(startPos.y, targetPos.y, targetLayerBit, hitRadius, true);
			});
		}

		private void ReleaseEffectRef()
		{
			FlyRefHandle?.refCount(false);
		}

		private void ReleaseEffectRefLate()
		{
			FlyRefHandle?.Activate(false);
		}

		/// <summary>
		/// The effect is retired rather than finished or stopped; the tween is completed before it
		/// is killed.
		/// </summary>
		private void RetireTween()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(true);
			}
			if (this != null)
			{
				Game_Fx fx = base.GetComponent<Game_Fx>();
				if (fx != null)
				{
					fx.Retire();
					return;
				}
				ObjectUtil.DestroyObj(base.gameObject);
			}
		}

		/// <summary>
		/// This differs from RetireTween only in killing the tween without completing it.
		/// </summary>
		private void RetireTweenQuiet()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(false);
			}
			if (this != null)
			{
				Game_Fx fx = base.GetComponent<Game_Fx>();
				if (fx != null)
				{
					fx.Retire();
					return;
				}
				ObjectUtil.DestroyObj(base.gameObject);
			}
		}

		public override void Spell_3(Save_Card card, Vector3 pos)
		{
			Vector3 targetPos = pos;
			object[] array = card._cardSkill.GetSpellTimelineParams3(card._lv).Item1;
			float hitRadius = UnityExtensions.GetModValue<SkillParam>(array, SkillParam.flySpeed, 989f);
			// The radius is read from flySpeed while the offset comes from manaCost, unlike
			// PlayCardDescFall, which uses flySpeed for both.
			float timelineParam = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam>(array, SkillParam.manaCost, 618f), 949f);
			targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(73f)) * UnityExtensions.ScaleVector(1175f, timelineParam);
			Vector3 startPos = targetPos + _fromPos;
			base.transform.position = startPos;
			FlyRefHandle = GameFlow.Context;
			FlyRefHandle.Release(true);
			string timelineParam3 = UnityExtensions.ReadOr<string>(card._cardSkill.GetSpellArgs3(), 1, "_");
			int targetLayerBit = (timelineParam3.Contains("objCards update : {0}") ? UnityExtensions.ToEnumLayer((LayerKind)(-79)) : UnityExtensions.ToEnumLayer(LayerKind.Effect));
			flyTween = DOTween.To(() => 0f, delegate(float x)
			{
				base.transform.position = new Vector3(base.transform.position.x, x, base.transform.position.z);
			}, 796f, _flyTime).SetEase(Ease.Linear).OnComplete(delegate
			{
				HitFx(startPos.y, targetPos.y, targetLayerBit, hitRadius, true);
			});
		}

		private void RetainEffectRef()
		{
			FlyRefHandle?.refCount(true);
		}

		/// <summary>
		/// This completes the tween like KillTween but stops the effect like StopTween.
		/// </summary>
		private void KillTweenAndStop()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(true);
			}
			if (this != null)
			{
				Game_Fx fx = base.GetComponent<Game_Fx>();
				if (fx != null)
				{
					fx.Stop();
					return;
				}
				ObjectUtil.DestroyObj(base.gameObject);
			}
		}

		/// <summary>
		/// The body matches RetainEffectRef, adding one more count to the same handle.
		/// </summary>
		private void RetainEffectLate()
		{
			FlyRefHandle?.refCount(true);
		}
	}
}
