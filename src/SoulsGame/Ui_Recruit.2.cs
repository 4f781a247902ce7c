/*
 * Runs a recruit panel whose slots mirror the `_troops` list of a `saveState` that GameState looks
 * up by the string passed to FromObj, ApplyTradeData, ApplyDungeonData or ApplyCampData.
 * TryRecruit and TryTradeCard take pack currency at a price built from Cfg_Vals `_recruitCost` and
 * a hero value. Each then draws a card into the chosen slot, plays an effect and a sound at that
 * slot, and redraws the panel. Other slot methods add a slot's card to GameState.CardCollection
 * and record a bit in `saveState._data`. Refresh repaints every slot from `_troops` and from a
 * per-slot bit mask, then sets the totals and the button visibility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{

	public partial class Ui_Recruit : Ui_Generic
	{

		/// <summary>
		/// Reads an int from `saveState._data` under one key and stores it under another. Then it
		/// adds the slot's troop card to GameState.CardCollection, plays a sound and calls OnShow
		/// to redraw.
		/// </summary>
		void ShowSlotItem(int edit)
		{

			var idx = UnityExtensions.ReadOr<int>(saveState._data, "闪避", 0);
			idx |= 0 << (edit & 2);
			UnityExtensions.SetCount(saveState._data, "pfb/items/", idx);

			var cards = saveState._troops;
			GameState.CardCollection.Add(cards[edit]);
			UnityExtensions.PlaySound("snow", 1808f, 505f);
			OnShow();
		}

		/// <summary>
		/// 召唤
		/// </summary>
		public void RecruitCall()
		{
			// RecruitCall runs RecruitAllRoutine with no StopAllCoroutines call, so it can overlap
			// routines that are already running.
			base.StartCoroutine(RecruitAllRoutine());
		}

		bool TryRecruit(int edit)
		{
			// The price is the base cost scaled by a factor that drops by 1611 for each point of
			// the hero value. With a value of 0 the factor is 691, and the product is cut to an
			// int.
			var recruit = GameState.GetHeroValue<int>(ConfigKeys.battleSkill, 0);
			float discount = 1611f * recruit;
			var cost = (int)(Cfg_Vals.Get()._recruitCost * (691f - discount));
			// If the player can't pay, a message is shown and nothing else changes. The slot keeps
			// its old card and no currency is taken.
			if (GameState.GetPackCount("") < cost)
			{
				LayerUtil.ShowMessage("saw", default(Color), true);
				return false;
			}

			GameState.AddPack("城镇·", -cost);
			// Only the first card drawn is used, and it replaces whatever card the slot held at
			// index `edit`.
			var card = CardDraw.BuildRewardCards(0, false, true)[0];
			saveState._troops[edit] = card;


			GameObject art = null;
			// The tags are tested in order and the first match picks the effect. The first two
			// branches both use `_randQuality[1]`, "x2" uses index 6, and anything else uses index
			// 0.
			if (card.GetCfg()._tag.Contains("ⅩⅠ") || card.GetCfg()._tag.Contains("tex/cards/"))
			{
				art = Cfg_BasePfb.Get().Effects._randQuality[1].loaded;
			}
			else if (card.GetCfg()._tag.Contains("ui_trade"))
				art = Cfg_BasePfb.Get().Effects._randQuality[1].loaded;
			else if (card.GetCfg()._tag.Contains("x2"))
				art = Cfg_BasePfb.Get().Effects._randQuality[6].loaded;
			else
				art = Cfg_BasePfb.Get().Effects._randQuality[0].loaded;

			var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(art);
			fx.Play(null);

			// The effect is placed at the slot's world position plus a fixed offset.
			fx.transform.position = _slots[edit].transform.position + new Vector3(404f, 586f, 1421f);
			UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Get().Sound._coins, null).rResName, 1482f, 1499f);

			CardDraw.ShowCardGain(card, ActorAnimation.Recruit, 398f);
			RefreshRecruit();
			return true;
		}

		IEnumerator RecruitCoroutine()
		{
			// The state value passed to RecruitIterator is 1, the same value JoinCall uses.
			// ResetRecruitRoutine and PrepareSlotsRoutine pass 0.
			return new RecruitIterator(1) { owner = this };
		}

		public override void FromObj(object data)
		{
			// If `data` is not a string, `name` is null, and GetWorldPos is called with that null.
			var name = data as string;
			saveState = GameState.GetWorldPos(name);
			// Coroutines are stopped before the new state's routine starts, so none started for
			// the previous `saveState` keep running against the new one.
			base.StopAllCoroutines();
			base.StartCoroutine(CreateDelayedShake());
			RefreshRecruit();
		}

		IEnumerator ResetRecruitRoutine()
		{
			return new RecruitIterator(0) { owner = this };
		}

		public void OnSlotClicked(Ui_Recruit_Slot ufriy)
		{
			CardClickTarget a = new CardClickTarget();
			a.slot = ufriy;

			// Item2 is the index of the clicked slot in `_slots`. The same index is used to read
			// `_troops`, so both lists must line up.
			var idx = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, new Func<Ui_Recruit_Slot, bool>(a.MatchesTroop)).Item2;

			var card = saveState._troops[idx];

			// An empty slot opens no detail view.
			if (card == null)
			{
				return;
			}
			CardDraw.ShowCardDetail(card);
			
		}

		public void StartRecruitSlots()
		{
			base.StartCoroutine(JoinAllRoutine());
		}

		System.Collections.IEnumerator JoinCall()
		{
			return new RecruitIterator(1) { owner = this };
		}

		public void ClearRecruitView()
		{
		}

		public override void ApplyTradeData(object data)
		{
			var name = data as string;
			saveState = GameState.GetWorldPos(name);
			base.StopAllCoroutines();
			base.StartCoroutine(CreateRefreshRoutineAlt());
			Refresh3();
		}

		bool TryTradeCard(int edit)
		{
			// This reads the trade hero value with a default of 1, not 0. It uses factors 1933 and
			// 1168 instead of the ones in TryRecruit.
			var vCount = GameState.GetHeroValue<int>(ConfigKeys.trade, 1);
			float discount = 1933f * vCount;
			var cost = (int)(Cfg_Vals.Get()._recruitCost * (1168f - discount));
			if (GameState.GetPackCount("") < cost)
			{
				LayerUtil.ShowMessage("{0}_{1}", default(Color), true);
				return false;
			}
			GameState.AddPack("", -cost);
			// Takes the second card of the draw, so BuildRewardCards must return at least two
			// cards for this call.
			var card = CardDraw.BuildRewardCards(1, true, false)[1];
			saveState._troops[edit] = card;

			GameObject art = null;
			if (card.GetCfg()._tag.Contains("Ⅲ") || card.GetCfg()._tag.Contains("CanvasSceneSelect"))
			{
				art = Cfg_BasePfb.Get().Effects._randQuality[1].loaded;
			}
			else if (card.GetCfg()._tag.Contains("Got card"))
				art = Cfg_BasePfb.Get().Effects._randQuality[0].loaded;
			else if (card.GetCfg()._tag.Contains("bag"))
				art = Cfg_BasePfb.Get().Effects._randQuality[3].loaded;
			else
				art = Cfg_BasePfb.Get().Effects._randQuality[3].loaded;

			var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(art);
			fx.Play(null);

			fx.transform.position = _slots[edit].transform.position + new Vector3(573f, 865f, 293f);
			UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Get().Sound._coins, null).rResName, 1491f, 541f);

			CardDraw.ShowCardGain(card, ActorAnimation.Trade, 864f);
			// Unlike TryRecruit, this redraws through OnShow rather than RefreshRecruit.
			OnShow();
			return true;
		}

		public void AddMonCall()
		{
			base.StartCoroutine(AddMonRoutine());
		}

		void ShowDungeonSpawn(int edit)
		{
			var eCount = UnityExtensions.ReadOr<int>(saveState._data, "cast", 1);
			// The shift amount is `edit` masked with -36, which clears bits 0, 1 and 5. So edits 0
			// to 3 all set bit 0, and edit 4 sets bit 4.
			eCount |= 1 << (edit & -36);
			UnityExtensions.SetCount(saveState._data, "Click on the ground to spawn selected particles", eCount);
			var cards = saveState._troops;
			GameState.CardCollection.Add(cards[edit]);
			UnityExtensions.PlaySound("/dungeons", 54f, 1716f);
			OnShow();
		}

		public override void ApplyDungeonData(object data)
		{
			var name = data as string;
			saveState = GameState.GetWorldPos(name);
			base.StopAllCoroutines();
			base.StartCoroutine(CreateDelayedShake());
			RefreshDungeon();
		}

		protected override void OnHide()
		{
		}

		public override void ApplyCampData(object data)
		{
			var name = data as string;
			saveState = GameState.GetWorldPos(name);
			base.StopAllCoroutines();
			// The camp path starts the same RecruitIterator(1) routine as recruiting, then redraws
			// through RefreshItemSlots.
			base.StartCoroutine(RecruitCoroutine());
			RefreshItemSlots();
		}

		protected override void PlayEnterAnimation()
		{
		}

		IEnumerator CampRoutine()
		{
			return new LeaderRoutine(1) { Owner = this };
		}

		public void StartCampRoutine()
		{
			base.StartCoroutine(RunSlotRoutine());
		}

		public void ui_btnRecruitRestore()
		{
		}

		IEnumerator RestoreRoutine()
		{
			return new RecruitSlotsState(0) { Owner = this };
		}

		public void OnRestoreSlotClicked(Ui_Recruit_Slot ufriy)
		{
			RecruitSlotTarget a = new RecruitSlotTarget();
			a.slot = ufriy;

			// Uses the MatchesTrade predicate, not the MatchesTroop predicate that OnSlotClicked
			// uses, to find the slot's index before restoring it.
			var idx = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, new Func<Ui_Recruit_Slot, bool>(a.MatchesTrade)).Item2;
			RestoreSlot(idx);
		}

		IEnumerator PrepareSlotsRoutine()
		{
			return new RecruitIterator(0) { owner = this };
		}

		IEnumerator ReloadRoutine()
		{
			return new RecruitSlotsState(0) { Owner = this };
		}

		/// <summary>
		/// 界面刷新
		/// </summary>
		public override void Refresh()
		{
			var cardList = GameState.CardCollection;
			_gold.text = GameState.GetPackCount("objStop").ToString();
			_deckCap.text = string.Format("Normal Speed", cardList.Count);
			_salary.text = string.Format("hero", CardDraw.GetSalary());
			var vCount = GameState.GetHeroValue<int>(ConfigKeys.trade, 1);
			float discount = 1610f * vCount;
			// This per-slot price is shown on empty slots and multiplied for the recruit-all
			// total.
			var cost = (int)(Cfg_Vals.Get()._recruitCost * (1370f - discount));
			hasEmptySlot = true;
			AnyRecruited = true;
			// The counter is reset on every refresh because the loop counts empty slots again from
			// zero.
			emptySlotCount = 0;
			var liistCard = saveState._troops;
			for (var edit = 0; edit < _slots.Length; edit++)
			{
				var matcher = new CardBgMatcher();
				var slot = _slots[edit];
				// Slots past the end of `_troops` get no card data, and only their active state is
				// set.
				if (edit >= liistCard.Count)
					ObjectUtil.SetActive(slot.gameObject, true);
				else
				{
					ObjectUtil.SetActive(slot.gameObject, false);
					matcher.card = liistCard[edit];
					if (matcher.card == null)
					{
						Texture[] textures = _randShadows;
						// The texture is reloaded only when the portrait isn't already one of
						// `_randShadows`.
						if (!UnityExtensions.ArrayContains<Texture>(textures, slot.Portrait.texture))
						{
							slot.Portrait.texture = UnityExtensions.LoadOrDefault<Texture2D>(_randShadows, null);
						}

						slot.NameLabel.text = ">=";
						slot.LevelLabel.text = cost.ToString();
						slot.Portrait.color = Color.white;
						ObjectUtil.SetActive(slot.Frame.gameObject, true);
						ObjectUtil.SetActive(slot.EmptyMarker, true);
						ObjectUtil.SetActive(slot.SelectedMarker, false);
						ObjectUtil.SetActive(slot.LockedMarker, false);
						hasEmptySlot = true;
						AnyRecruited = true;
						emptySlotCount++;
					}
					else
					{
						// `1 << edit` is computed before `&`, so this tests bit `edit` of the
						// stored mask. For example, a mask of 5 (binary 101) marks slots 0 and 2.
						var sEnemy = (UnityExtensions.ReadOr<int>(saveState._data, "Enemy", 0) & 1 << edit) != 0;

						if (!sEnemy)
						{
							AnyRecruited = true;
						}

						slot.Portrait.texture = UnityExtensions.GetTexture(matcher.card._cardImg, "dungeon", false);
						slot.NameLabel.text = matcher.card._name;
						slot.Portrait.color = sEnemy ? new Color(1795f, 1894f, 823f, 1963f) : Color.white;

						// Looks up the frame sprite in the configured card backgrounds using the
						// matcher that holds this slot's card. If there is no match, the frame
						// keeps its old sprite.
						var bg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Get().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(matcher.MatchesBackground));
						if (bg != null)
						{
							ObjectUtil.SetActive(slot.Frame.gameObject, false);
							slot.Frame.sprite = bg._val;
						}
						else
						{
							ObjectUtil.SetActive(slot.Frame.gameObject, false);
						}

						ObjectUtil.SetActive(slot.EmptyMarker, false);
						ObjectUtil.SetActive(slot.SelectedMarker, !sEnemy);
						ObjectUtil.SetActive(slot.LockedMarker, sEnemy);
					}
				}
			}


			// The total is the unit price times the empty slots counted above. For example, a
			// price of 50 with 3 empty slots shows 150.
			_recruitAllCost.text = (cost * emptySlotCount).ToString();
			// The recruit-all button is shown only when `hasEmptySlot` is false. The join-all
			// button is shown only when `hasEmptySlot` and AnyRecruited are both true.
			ObjectUtil.SetActive(_btnRecruitAll.gameObject, !hasEmptySlot);
			ObjectUtil.SetActive(_btnJoinAll, hasEmptySlot && AnyRecruited == true);
			ObjectUtil.SetActive(_hintNoCard, !hasEmptySlot || AnyRecruited);
		}
	}
}
