/*
 * Sets up a pooled effect object from either a card or a skill instance, keeping the shared
 * ownerTransformRef field for later release. Each Place method builds a new state or context
 * object. It fills that object's targetPos, hitRadius, checkTimes and targetLayerBit, orients the
 * transform, and installs one of the object's methods as CheckCallback. ReleaseEffect2 undoes a
 * placement by recycling the object and releasing ownerTransformRef.
 */
using System;
using UnityEngine;
namespace SoulsGame;

public partial class Game_CastObj_InstFx : Game_CastObj
{
	/// <summary>
	/// Places the effect for a card. The transform ends at the offset target, or at the reference's
	/// position when the skill's extra data marks it. If _attachCaster is set, the effect is then
	/// parented under ownerTransformRef.
	/// </summary>
	public override void PlaceCardFx(Save_Card card, Vector3 targetPoint)
	{
		CardCastState state = new CardCastState();
		state.Owner = this;
		state.targetPos = targetPoint;
		// Stored in the field rather than a local so ReleaseEffect2 can later release this same
		// reference.
		ownerTransformRef = GameFlow.Context.GetEffect(true);
		Json_CardSkill cardSkill = card._cardSkill;
		state.hitRadius = CardDraw.CalcStat(card, SkillParam.pierce, 683f);
		float num = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 1878f), 788f);
		state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, (SkillParam)(-43), 1312f), 0);
		// The up vector is assigned first and the Euler angles normalized afterward, so the
		// normalization acts on the rotation this assignment produced.
		base.transform.up = ownerTransformRef.GetLastPosition();
		base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
		// The offset is added to targetPos before the override check below, so a matching marker
		// discards it entirely.
		state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(363f)) * UnityExtensions.ScaleVector(941f, num);
		if (UnityExtensions.HasText<string>(cardSkill.ExtraData()) && cardSkill.ExtraDataParts()[1] == "#")
		{
			state.targetPos = ((Component)ownerTransformRef).transform.position;
		}
		// Only the card variants move the transform to targetPos; the skill variants store
		// targetPos in the context without repositioning.
		base.transform.position = CardDraw.ToPosition(state.targetPos);
		string text = UnityExtensions.ReadOr<string>(card._cardSkill.ResPaths(), 1, "tex/cards/");
		state.targetLayerBit = (text.Contains("node") ? UnityExtensions.LayerBit((Enum)(LayerKind)(-24)) : UnityExtensions.LayerBit((Enum)LayerKind.water));
		// The delegate holds the new state object, so each call replaces the previous callback and
		// the state it referenced.
		CheckCallback = state.OnCardCheck;
		// Parenting runs last, after position and rotation are set; Unity's parent setter keeps
		// the world position already assigned.
		if (_attachCaster)
		{
			base.transform.parent = ((Component)ownerTransformRef).transform;
		}
	}

	/// <summary>
	/// Skill counterpart of PlaceCardFx. Unlike the card path, it scales localScale, picks the
	/// target layer from the caster's layer, and parents to the caster object rather than to
	/// ownerTransformRef.
	/// </summary>
	public override void PlaceInstanceFx(Game_XSkill_Inst skill, Vector3 targetPoint)
	{
		SkillCastContext context = new SkillCastContext();
		context.Owner = this;
		context.targetPos = targetPoint;
		ownerTransformRef = skill.GetSource().Release(true);
		context.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.trigger, 1954f) + CardDraw.CalcStat(skill.Caster(), (ModType)69, 1069f);
		float num = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), (SkillParam2)(-113), 1580f) + CardDraw.CalcStat(skill.GetOwnerStats(), (ModType)(-32), 127f), 1130f);
		context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.flySpeed, 0), 1);
		base.transform.up = ownerTransformRef.Anchor;
		base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
		context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(3f)) * UnityExtensions.ScaleVector(9f, num);
		// The multiplication applies to whatever localScale the object already has, so the result
		// depends on the scale it held before this call.
		base.transform.localScale *= skill.GetFxScale();
		// Falls back to GameFlow.Context when the skill has no caster, so the layer test below
		// always has an object to read.
		Game_XObj game_XObj = skill.Caster();
		if (game_XObj == null)
		{
			game_XObj = GameFlow.Context;
		}
		// If the caster sits on the Team layer, the other layer bit is chosen; every other caster
		// layer yields the Team bit.
		context.targetLayerBit = (((Component)game_XObj).gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.LayerBit((Enum)(LayerKind)36) : UnityExtensions.LayerBit((Enum)LayerKind.Team));
		CheckCallback = context.OnCastFinishedSkill;
		if (_attachCaster)
		{
			base.transform.parent = ((Component)skill.GetCasterObject()).transform;
		}
	}

	public override void PlaceInstanceHintFx(Game_XSkill_Inst skill, Vector3 targetPoint)
	{
		SkillCastContext context = new SkillCastContext();
		context.Owner = this;
		context.targetPos = targetPoint;
		ownerTransformRef = skill.GetCaster2().Release(true);
		context.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.cd, 787f) + CardDraw.CalcStat(skill.GetCaster2(), (ModType)(-37), 340f);
		float num = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), (SkillParam2)(-87), 579f) + CardDraw.CalcStat(skill.FetchCaster(), ModType.drainHp, 39f), 789f);
		context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), (SkillParam2)(-29), 0), 1);
		base.transform.up = ownerTransformRef.GetLastPosition();
		base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
		context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1708f)) * UnityExtensions.ScaleVector(1542f, num);
		base.transform.localScale *= skill.GetCastRange();
		Game_XObj game_XObj = skill.GetCasterAlt();
		if (game_XObj == null)
		{
			game_XObj = GameFlow.Context;
		}
		context.targetLayerBit = (((Component)game_XObj).gameObject.layer == LayerUtil.GetLayer(LayerKind.ui) ? UnityExtensions.LayerBit((Enum)(LayerKind)(-38)) : UnityExtensions.LayerBit((Enum)LayerKind.Effect));
		CheckCallback = context.OnCastFinishedSkill;
		if (_attachCaster)
		{
			base.transform.parent = ((Component)skill.FetchCaster()).transform;
		}
	}

	/// <summary>
	/// Recycles the GameObject first and then releases the reference. The null-conditional skips
	/// the release when no Place method has assigned ownerTransformRef.
	/// </summary>
	private void ReleaseEffect2()
	{
		GameFlow.PoolRecycler.Recycle(base.gameObject);
		ownerTransformRef?.Release(false);
	}

	/// <summary>
	/// Same flow as PlaceCardFx. It reads HintData instead of ExtraData and tests for "objHint" to
	/// snap to the reference's position. The layer choice comes from the first parsed cast type.
	/// </summary>
	public override void PlaceCardHintFx(Save_Card card, Vector3 targetPoint)
	{
		CardCastState state = new CardCastState();
		state.Owner = this;
		state.targetPos = targetPoint;
		ownerTransformRef = GameFlow.Context.GetEffect(true);
		Json_CardSkill cardSkill = card._cardSkill;
		state.hitRadius = CardDraw.CalcStat(card, SkillParam.flySpeed, 1734f);
		float num = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 362f), 1680f);
		state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, (SkillParam)(-44), 838f), 1);
		base.transform.up = ownerTransformRef.Anchor;
		base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
		state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(258f)) * UnityExtensions.ScaleVector(180f, num);
		if (UnityExtensions.HasText<string>(cardSkill.HintData()) && cardSkill.HintDataParts()[1] == "objHint")
		{
			state.targetPos = ((Component)ownerTransformRef).transform.position;
		}
		base.transform.position = CardDraw.ToPosition(state.targetPos);
		string text = UnityExtensions.ReadOr<string>(card._cardSkill.ParseCastTypes(), 0, "sin");
		// A cast type containing "(Clone)" selects the cast layer bit; any other string, including
		// the "sin" default, selects the ui bit.
		state.targetLayerBit = (text.Contains("(Clone)") ? UnityExtensions.LayerBit((Enum)(LayerKind)72) : UnityExtensions.LayerBit((Enum)LayerKind.ui));
		CheckCallback = state.OnCardCheck;
		if (_attachCaster)
		{
			base.transform.parent = ((Component)ownerTransformRef).transform;
		}
	}
}
