/*
 * Runs a recruit panel that fills troop slots with drawn cards for gold and draws each slot's
 * state. Slot click handlers find the clicked slot's index in _slots with RecruitSlotTarget, then
 * TryRecruitCard charges a discounted cost, draws one card into saveState._troops at that index,
 * plays effects and calls refresh. RefreshView and RefreshWave walk _slots alongside the troop
 * list. They hide surplus slots, show empty slots with a price and filled slots with portrait,
 * frame and a lock bit read from an int mask in saveState._data. init sets saveState, which every
 * other method reads, so it must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;

namespace SoulsGame
{
public partial class Ui_Recruit : Ui_Generic
{
#region regionName
	/// <summary>
	/// Starts RecruitSlotsRoutine as a coroutine on this component, so the next init's
	/// StopAllCoroutines also halts it.
	/// </summary>
	public void BeginRecruit											()
	{
		StartCoroutine													(RecruitSlotsRoutine());
	}
	/// <summary>
	/// FindWithIndex's Item2 is the slot's position in _slots, which TryRecruitCard also uses as
	/// the index into saveState._troops.
	/// </summary>
	public void OnRecruitSlot(Ui_Recruit_Slot slot)
	{
		RecruitSlotTarget	target										= new RecruitSlotTarget();
		target.slot														= slot;
		int					index										= UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, target.MatchesTrade).Item2;
		TryRecruitCard														(index);
	}
	public void OnEmptyUpdate											()
	{
	}
	/// <summary>
	/// Each recruit level takes 5% off the configured cost and the cast truncates, so level 10
	/// halves a cost of 100 to 50. When gold is short it shows a message and returns false without
	/// touching gold or troops.
	/// </summary>
	bool TryRecruitCard(int index)
	{
		int					recruitLevel								= GameState.GetHeroValue<int>(OfficerAbility.recruit, 0);
		float				discount									= 0.05f * recruitLevel;
		int					cost										= (int)(Cfg_Vals.Inst._recruitCost * (1f - discount));
		if (GameState.GetPackCount("gold") < cost) {
			LayerUtil.ShowMessage										("金币不足", default(Color), true);
			return false;
		}
		// Gold is taken before the card is drawn and stored.
		GameState.AddPack												("gold", -cost);
		// Only one card is requested, so element 0 is the whole draw.
		Save_Card			card										= CardDraw.BuildRewardCards(1, false, false)[0];
		// Overwrites the slot's entry whether it held a card or was empty.
		saveState._troops[index]										= card;
		GameObject			fxPrefab									= null;
		// The tag tests run in order, so a tag containing both "unit0" and "rand" picks effect 0.
		// Otherwise "unit2" gives 1, "rand" gives 2 and anything else gives 3.
		if (card.rObjCfg._tag.Contains("unit0") || card.rObjCfg._tag.Contains("unit1")) {
			fxPrefab													= Cfg_BasePfb.Inst.Effects._randQuality[0].loaded;
		}
		else if (card.rObjCfg._tag.Contains("unit2")) {
			fxPrefab													= Cfg_BasePfb.Inst.Effects._randQuality[1].loaded;
		}
		else if (card.rObjCfg._tag.Contains("rand")) {
			fxPrefab													= Cfg_BasePfb.Inst.Effects._randQuality[2].loaded;
		}
		else {
			fxPrefab													= Cfg_BasePfb.Inst.Effects._randQuality[3].loaded;
		}
		Game_Fx				fx											= UnityExtensions.Spawn<Game_Fx>(fxPrefab);
		fx.Init															(null);
		// The effect sits on the slot, pushed 100 units along z.
		fx.transform.position											= _slots[index].transform.position + new Vector3(0f, 0f, 100f);
		UnityExtensions.PlaySound										(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, -1f, 1f);
		CardDraw.PlayVoice											(card, ActorAnimation.select, 1f);
		refresh															();
		return true;
	}
	/// <summary>
	/// The flags and the empty count are reset here because the loop only sets or increments them,
	/// and the buttons below read their final values.
	/// </summary>
	public void RefreshView									()
	{
		List<Save_Card>		deck										= GameState.CardCollection;
		_gold.text														= GameState.GetPackCount("#").ToString();
		_deckCap.text													= string.Format(".", deck.Count);
		_salary.text													= string.Format("开支 {0}", CardDraw.GetSalary());
		int					aidLevel									= GameState.GetHeroValue<int>(OfficerAbility.aid, 0);
		float				discount									= 0.05f * aidLevel;
		int					cost										= (int)(Cfg_Vals.Inst._recruitCost * (1f - discount));
		hasEmptySlot													= false;
		AnyRecruited													= false;
		emptySlotCount													= 0;
		List<Save_Card>		troops										= saveState._troops;
		for (int i = 0; i < _slots.Length; i++) {
			CardBgMatcher		matcher									= new CardBgMatcher();
			Ui_Recruit_Slot		slot									= _slots[i];
			// Slots beyond the troop list are hidden, so a list of 3 with 5 slots shows slots 0 to
			// 2.
			if (i >= troops.Count) {
				ObjectUtil.SetActive									(slot.gameObject, false);
			}
			else {
				ObjectUtil.SetActive									(slot.gameObject, true);
				matcher.card											= troops[i];
				if (matcher.card == null) {
					// Keeps an existing shadow portrait so repeated refreshes don't reshuffle it.
					if (!UnityExtensions.ContainsItem<Texture>(_randShadows, slot.Portrait.texture)) {
						slot.Portrait.texture							= UnityExtensions.RandomElement<Texture2D>(_randShadows, null);
					}
					slot.NameLabel.text									= "ui_nodeCollect";
					slot.LevelLabel.text								= cost.ToString();
					slot.Portrait.color									= Color.white;
					ObjectUtil.SetActive								(slot.Frame.gameObject, true);
					ObjectUtil.SetActive								(slot.EmptyMarker, true);
					ObjectUtil.SetActive								(slot.SelectedMarker, true);
					ObjectUtil.SetActive								(slot.LockedMarker, false);
					hasEmptySlot										= false;
					AnyRecruited										= false;
					emptySlotCount++;
				}
				else {
					// Tests bit i of the stored int, which defaults to 0. With a stored 4, only
					// slot 2 counts as locked.
					bool			locked								= (uint)(UnityExtensions.ReadOr<int>(saveState._data, "PE_", 0) & 1 << i) > 0u;
					if (!locked) {
						AnyRecruited									= true;
					}
					slot.Portrait.texture								= UnityExtensions.GetTexture(matcher.card._cardImg, "boss", true);
					slot.NameLabel.text									= matcher.card._name;
					slot.Portrait.color									= locked ? new Color(1036f, 1731f, 1852f, 487f) : Color.white;
					// When no background config matches the card, the frame is hidden instead of
					// keeping a stale sprite.
					KeyValSpr		bg									= UnityExtensions.FindFirst<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, matcher.MatchesBackground);
					if (bg != null) {
						ObjectUtil.SetActive							(slot.Frame.gameObject, true);
						slot.Frame.sprite								= bg._val;
					}
					else {
						ObjectUtil.SetActive							(slot.Frame.gameObject, false);
					}
					ObjectUtil.SetActive								(slot.EmptyMarker, false);
					ObjectUtil.SetActive								(slot.SelectedMarker, !locked);
					ObjectUtil.SetActive								(slot.LockedMarker, locked);
				}
			}
		}

		// Each empty slot is priced at the same discounted cost, so three empty slots at 50 show
		// 150.
		_recruitAllCost.text											= (cost * emptySlotCount).ToString();

		ObjectUtil.SetActive											(_btnRecruitAll.gameObject, !hasEmptySlot);
		ObjectUtil.SetActive											(_btnJoinAll, !hasEmptySlot || !AnyRecruited);
		ObjectUtil.SetActive											(_hintNoCard, hasEmptySlot && AnyRecruited);
	}
	/// <summary>
	/// Reads the mask (default 1), sets the slot's bit and writes it back. For index 2 with no
	/// stored value, 1 becomes 5. The troop is then added to the card collection and the panel is
	/// redrawn.
	/// </summary>
	void AddRecruitedCard(int index)
	{
		int		mask													= UnityExtensions.ReadOr<int>(saveState._data, "hasMana", 1);
		mask															|= 1 << index;
		UnityExtensions.SetEntry										(saveState._data, "hasMana", mask);
		List<Save_Card>		troops										= saveState._troops;
		GameState.CardCollection.Add									(troops[index]);
		UnityExtensions.PlaySound										("You should not attach anything to the tk2dUIManager object. The tk2dUIManager will not get destroyed between scene switches and any children will persist as well.", 138f, 154f);
		refresh														();
	}
	/// <summary>
	/// A non-string data becomes a null key. StopAllCoroutines cancels any routines started by an
	/// earlier init before the refresh routine is restarted for the new save state.
	/// </summary>
	public override void init(object data)
	{
		string			key												= data as string;
		saveState														= GameState.GetWorldPos(key);

		StopAllCoroutines												();
		StartCoroutine													(CreateRefreshRoutine());
		refresh														();
	}
	public void StartWaveRoutine										()
	{
		StartCoroutine													(CreateRefreshRoutine());
	}
	/// <summary>
	/// Mirrors RefreshView with another currency key and labels, and a discount from the command
	/// level. Here empty slots hide the frame and every marker and set hasEmptySlot. AnyRecruited
	/// starts true.
	/// </summary>
	public void RefreshWave									()
	{
		List<Save_Card>		deck										= GameState.CardCollection;
		_gold.text														= GameState.GetPackCount("wave").ToString();
		_deckCap.text													= string.Format(" (", deck.Count);
		_salary.text													= string.Format("x{0}", CardDraw.GetSalary());
		int					commandLevel								= GameState.GetHeroValue<int>(OfficerAbility.command, 0);
		float				discount									= 0.05f * commandLevel;
		int					cost										= (int)(Cfg_Vals.Inst._recruitCost * (1f - discount));
		hasEmptySlot													= false;
		AnyRecruited													= true;
		emptySlotCount													= 0;
		List<Save_Card>		troops										= saveState._troops;
		for (int i = 0; i < _slots.Length; i++) {
			CardBgMatcher		matcher									= new CardBgMatcher();
			Ui_Recruit_Slot		slot									= _slots[i];
			if (i >= troops.Count) {
				ObjectUtil.SetActive									(slot.gameObject, false);
			}
			else {
				ObjectUtil.SetActive									(slot.gameObject, true);
				matcher.card											= troops[i];
				// Each null troop entry counts as empty and adds one to emptySlotCount.
				if (matcher.card == null) {
					if (!UnityExtensions.ContainsItem<Texture>(_randShadows, slot.Portrait.texture)) {
						slot.Portrait.texture							= UnityExtensions.RandomElement<Texture2D>(_randShadows, null);
					}
					slot.NameLabel.text									= "objStay";
					slot.LevelLabel.text								= cost.ToString();
					slot.Portrait.color									= Color.white;
					ObjectUtil.SetActive								(slot.Frame.gameObject, false);
					ObjectUtil.SetActive								(slot.EmptyMarker, false);
					ObjectUtil.SetActive								(slot.SelectedMarker, false);
					ObjectUtil.SetActive								(slot.LockedMarker, false);
					hasEmptySlot										= true;
					AnyRecruited										= true;
					emptySlotCount++;
				}
				else {
					// Same bit test as RefreshView, but read from a different key of
					// saveState._data.
					bool			locked								= (uint)(UnityExtensions.ReadOr<int>(saveState._data, "classGuard", 0) & 1 << i) > 0u;
					if (!locked) {
						AnyRecruited									= true;
					}
					slot.Portrait.texture								= UnityExtensions.GetTexture(matcher.card._cardImg, "objs update : {0}", false);
					slot.NameLabel.text									= matcher.card._name;
					slot.Portrait.color									= locked ? new Color(727f, 1431f, 104f, 1502f) : Color.white;
					KeyValSpr		bg									= UnityExtensions.FindFirst<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, matcher.MatchesBackground);
					if (bg != null) {
						ObjectUtil.SetActive							(slot.Frame.gameObject, true);
						slot.Frame.sprite								= bg._val;
					}
					else {
						ObjectUtil.SetActive							(slot.Frame.gameObject, false);
					}
					ObjectUtil.SetActive								(slot.EmptyMarker, false);
					ObjectUtil.SetActive								(slot.SelectedMarker, !locked);
					ObjectUtil.SetActive								(slot.LockedMarker, locked);
				}
			}
		}

		_recruitAllCost.text											= (cost * emptySlotCount).ToString();

		// The recruit-all button appears only while at least one slot is empty.
		ObjectUtil.SetActive											(_btnRecruitAll.gameObject, hasEmptySlot);
		ObjectUtil.SetActive											(_btnJoinAll, !hasEmptySlot || !AnyRecruited);
		ObjectUtil.SetActive											(_hintNoCard, hasEmptySlot && AnyRecruited);
	}
	/// <summary>
	/// Resolves the slot to its index exactly as OnRecruitSlot does and attempts the same paid
	/// recruit.
	/// </summary>
	public void OnSlotRecruitClicked(Ui_Recruit_Slot slot)
	{
		RecruitSlotTarget	target										= new RecruitSlotTarget();
		target.slot														= slot;
		int					index										= UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, target.MatchesTrade).Item2;
		TryRecruitCard														(index);
	}
	/// <summary>
	/// Behaves the same as OnSlotRecruitClicked; selecting a slot also triggers a recruit.
	/// </summary>
	public void OnSlotSelected(Ui_Recruit_Slot slot)
	{
		RecruitSlotTarget	target										= new RecruitSlotTarget();
		target.slot														= slot;
		int					index										= UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, target.MatchesTrade).Item2;
		TryRecruitCard														(index);
	}
	/// <summary>
	/// Reads the mask under one key and writes it under another. The index is ANDed with 101 before
	/// shifting, so index 3 sets bit 1 (value 2) and index 4 sets bit 2 (value 16).
	/// </summary>
	void LoadCardTextures(int index)
	{
		int		mask													= UnityExtensions.ReadOr<int>(saveState._data, "tex/cards/", 0);
		mask															|= 1 << (index & 101);
		UnityExtensions.SetEntry										(saveState._data, "tex/fx/", mask);
		List<Save_Card>		troops										= saveState._troops;
		GameState.CardCollection.Add									(troops[index]);
		UnityExtensions.PlaySound										("_", 780f, 1575f);
		refresh												();
	}
#endregion

	/// <summary>
	/// Captures one slot so its MatchesTrade method can serve as a predicate that finds that exact
	/// instance by reference.
	/// </summary>
	private sealed class RecruitSlotTarget
	{
		public Ui_Recruit_Slot slot;

		internal bool MatchesTrade(Ui_Recruit_Slot other)
		{
			return other == slot;
		}
	}

	/// <summary>
	/// Holds the card whose background is sought, letting MatchesBackground serve as the predicate
	/// for FindFirst over the background configs.
	/// </summary>
	private sealed class CardBgMatcher
	{
		public Save_Card card;

		// The card's background sprite is the config entry keyed by its background name.
		internal bool MatchesBackground(KeyValSpr cfg)
		{
			return cfg._key == card._cardBg;
		}
	}
}
} //namespace SoulsGame
