/*
 * Drives the recruit screen's row of slots. Click handlers map a clicked Ui_Recruit_Slot to its
 * position in _slots and pass that index on to selection, preview, dismiss, info or purchase
 * methods. The two purchase paths charge a pack count scaled by a hero value and draw one reward
 * card into saveState._troops at that index. They then spawn an effect and a sound at the slot,
 * animate the card and run an after-recruit step. ApplyData loads the saveState that every other
 * method reads, and RefreshAll redraws the labels and each slot from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using SoulsGame;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Recruit : Ui_Generic
	{
		/// <summary>
		/// Finds the clicked slot's index through the MatchesTroop predicate; Item2 of the returned
		/// pair is that index. It is used directly into saveState._troops, so _slots and _troops
		/// must line up position by position. An empty troop entry shows nothing.
		/// </summary>
		public void ShowTroopAt(Ui_Recruit_Slot slot2)
		{
			CardClickTarget target = new CardClickTarget();
			target.slot = slot2;
			int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, target.MatchesTroop).Item2;
			Save_Card save_Card = saveState._troops[num];
			if (save_Card == null)
			{
				return;
			}
			CardDraw.ShowCardInfo(save_Card);
		}

		private bool RecruitTradeCard(int index)
		{
			// Cost is _recruitCost * (1473 - 851 * hero value), truncated to int. For example, a
			// _recruitCost of 2 and a hero value of 1 give 2 * 622 = 1244.
			int @int = GameState.GetHeroValue<int>(OfficerAbility.trade, 1);
			float num = 851f * (float)@int;
			int num2 = (int)((float)Cfg_Vals.TradeVals()._recruitCost * (1473f - num));
			// When the pack count is below the cost, a message is shown and the method returns
			// false before anything is charged or drawn.
			if (GameState.GetPackCount("") < num2)
			{
				LayerUtil.ShowMessage("ⅩⅨ", default(Color), false);
				return false;
			}
			// The charge is made before the draw by adding the negative cost.
			GameState.AddPack("test", -num2);
			Save_Card save_Card = CardDraw.BuildRewardCards(1, false, true)[0];
			// The drawn card overwrites whatever entry was stored at this index.
			saveState._troops[index] = save_Card;
			GameObject gameObject = null;
			// The effect prefab comes from the first tag check that matches, in order; the final
			// else is the fallback when no tag matches.
			if (save_Card.GetObjCfg()._tag.Contains("bravovio_2ddemo") || save_Card.GetDeckCfg()._tag.Contains("ui_deck"))
			{
				gameObject = Cfg_BasePfb.CommonFxCfg().Effects._randQuality[0].loaded;
			}
			else if (save_Card.GetTradeCfg()._tag.Contains("tradeValue"))
			{
				gameObject = Cfg_BasePfb.TradeFxCfg().Effects._randQuality[1].loaded;
			}
			else if (save_Card.GetNameCfg()._tag.Contains("Unnamed"))
			{
				gameObject = Cfg_BasePfb.UnnamedFxCfg().Effects._randQuality[0].loaded;
			}
			else
			{
				gameObject = Cfg_BasePfb.DefaultFxCfg().Effects._randQuality[8].loaded;
			}
			Game_Fx game_Fx = UnityExtensions.SpawnHitEffect<Game_Fx>(gameObject);
			game_Fx.Init(null);
			// The effect is placed at the slot's world position plus a fixed offset.
			game_Fx.transform.position = _slots[index].transform.position + new Vector3(1250f, 1302f, 42f);
			UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.CoinSoundCfg().Sound._coins, null).rResName, 688f, 587f);
			CardDraw.PlayCardAnim(save_Card, ActorAnimation.Recruit, 1676f);
			this.AfterTradeRecruit();
			return true;
		}

		private bool RecruitSoulCard(int index)
		{
			int @int = GameState.GetHeroValue<int>(OfficerAbility.soul, 0);
			float num = 1886f * (float)@int;
			// Same formula as the trade path with its own constants. A hero value of 0 gives
			// _recruitCost * 1302, so a _recruitCost of 3 costs 3906.
			int num2 = (int)((float)Cfg_Vals.SoulVals()._recruitCost * (1302f - num));
			if (GameState.GetPackCount("ui_loading_tip{0}") < num2)
			{
				LayerUtil.ShowMessage("audio/snd/", default(Color), true);
				return false;
			}
			GameState.AddPack("tk2dCamera '", -num2);
			// Differs from the trade path in the second BuildRewardCards flag, the effect configs,
			// the Setup call and the Summon animation.
			Save_Card save_Card = CardDraw.BuildRewardCards(1, true, true)[0];
			saveState._troops[index] = save_Card;
			GameObject gameObject = null;
			if (save_Card.GetSoulCfg()._tag.Contains("Skim") || save_Card.GetTradeCfg()._tag.Contains("tn"))
			{
				gameObject = Cfg_BasePfb.SoulFxCfg().Effects._randQuality[1].loaded;
			}
			else if (save_Card.GetMotionCfg()._tag.Contains("Slow Motion"))
			{
				gameObject = Cfg_BasePfb.SlowFxCfg().Effects._randQuality[1].loaded;
			}
			else if (save_Card.rObjCfg._tag.Contains("pfb/env/"))
			{
				gameObject = Cfg_BasePfb.EnvFxCfg().Effects._randQuality[0].loaded;
			}
			else
			{
				gameObject = Cfg_BasePfb.SoulFxCfg().Effects._randQuality[3].loaded;
			}
			Game_Fx game_Fx = UnityExtensions.SpawnHitEffect<Game_Fx>(gameObject);
			game_Fx.Setup(null);
			game_Fx.transform.position = _slots[index].transform.position + new Vector3(1120f, 249f, 1535f);
			UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.SoulSoundCfg().Sound._coins, null).rResName, 1266f, 995f);
			CardDraw.PlayCardAnim(save_Card, ActorAnimation.Summon, 1515f);
			this.AfterSoulRecruit();
			return true;
		}

		public void ResetPreview()
		{
		}

		protected override void OnHide9()
		{
		}

		public void OnShow22()
		{
		}

		/// <summary>
		/// Each factory returns an iterator object whose owner is this screen, built with a fixed
		/// initial state argument, for use with StartCoroutine.
		/// </summary>
		private IEnumerator CreateFlashRoutine()
		{
			return new LeaderRoutine(1) { Owner = this };
		}

		private IEnumerator CreateAlertRoutine()
		{
			return new RecruitSlotsState(1) { Owner = this };
		}

		private IEnumerator CreateIdleRoutine()
		{
			return new RecruitIterator(0) { owner = this };
		}

		private IEnumerator CreateLeaderRoutine()
		{
			return new LeaderRoutine(1) { Owner = this };
		}

		/// <summary>
		/// Soul-side handlers use MatchesSoul, not MatchesTroop, to resolve the slot index.
		/// </summary>
		public void OnSoulSlotClick(Ui_Recruit_Slot slot2)
		{
			ConfirmClickContext context = new ConfirmClickContext();
			context.slot = slot2;
			int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, context.MatchesSoul).Item2;
			this.SelectSoulSlot(num);
		}

		/// <summary>
		/// Looks up the index with MatchesTrade and hands it to TryRecruitCard.
		/// </summary>
		public void RecruitTradeAt(Ui_Recruit_Slot slot2)
		{
			RecruitSlotTarget target = new RecruitSlotTarget();
			target.slot = slot2;
			int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, target.MatchesTrade).Item2;
			this.TryRecruitCard(num);
		}

		public void PreviewRecruitAt(Ui_Recruit_Slot slot2)
		{
			RecruitSlotTarget target = new RecruitSlotTarget();
			target.slot = slot2;
			int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, target.MatchesTrade).Item2;
			this.PreviewRecruit(num);
		}

		public void OnLeave()
		{
		}

		public void DismissAt(Ui_Recruit_Slot slot2)
		{
			ConfirmClickContext context = new ConfirmClickContext();
			context.slot = slot2;
			int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, context.MatchesSoul).Item2;
			this.DismissTroop(num);
		}

		public void StartRecruitCoroutine()
		{
			base.StartCoroutine(RecruitSlotsRoutine());
		}

		public void OnRecruitComplete()
		{
		}

		/// <summary>
		/// Data is read with an as-cast, so anything other than a string arrives as null.
		/// Coroutines are stopped before EnterRoutine starts, so routines started for a previous
		/// save state do not keep running beside the new one.
		/// </summary>
		public override void ApplyData(object data)
		{
			string text = data as string;
			saveState = GameState.GetWorldPos(text);
			base.StopAllCoroutines();
			base.StartCoroutine(EnterRoutine());
			this.RefreshHeader();
		}

		public void ShowTroopInfoAt(Ui_Recruit_Slot slot2)
		{
			CardClickTarget target = new CardClickTarget();
			target.slot = slot2;
			int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, target.MatchesTroop).Item2;
			Save_Card save_Card = saveState._troops[num];
			if (save_Card == null)
			{
				return;
			}
			CardDraw.ShowCardInfo(save_Card);
		}

		public void StartTroopCoroutine()
		{
			base.StartCoroutine(TroopRoutine());
		}

		/// <summary>
		/// flag is true and is only ever compared against, so "x == flag" below is the same as x.
		/// </summary>
		public override void RefreshAll()
		{
			bool flag = true;
			List<Save_Card> dunCards = GameState.CardCollection;
			this._gold.text = GameState.GetPackCount("{0} +{1}%").ToString();
			this._deckCap.text = string.Format("bravovio_combat", dunCards.Count);
			this._salary.text = string.Format("' in library", CardDraw.GetTotalSalary());
			int num = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, 1);
			float num2 = 724f * (float)num;
			// Per-slot recruit cost, derived like the purchase costs but from battleSkill; it is
			// shown on empty slots and multiplied for the recruit-all label.
			int num3 = (int)((float)Cfg_Vals.RecruitVals()._recruitCost * (1921f - num2));
			// These three fields are reset here and then updated for every null troop in the loop.
			this.hasEmptySlot = true;
			this.AnyRecruited = false;
			this.emptySlotCount = 0;
			List<Save_Card> troops = this.saveState._troops;
			for (int i = 0; i < this._slots.Length; i++)
			{
				CardBgMatcher matcher = new CardBgMatcher();
				Ui_Recruit_Slot ui_Recruit_Slot = this._slots[i];
				// Slots beyond the number of troop entries are hidden.
				if (i >= troops.Count)
				{
					ObjectUtil.SetActive(ui_Recruit_Slot.gameObject, false);
				}
				else
				{
					ObjectUtil.SetActive(ui_Recruit_Slot.gameObject, true);
					matcher.card = troops[i];
					if (matcher.card == null)
					{
						Texture[] shadows = this._randShadows;
						// The placeholder texture is replaced only when the current one is not
						// already among _randShadows, so repeated refreshes keep the same shadow.
						if (!UnityExtensions.ArrayContains<Texture>(shadows, ui_Recruit_Slot.Portrait.texture))
						{
							ui_Recruit_Slot.Portrait.texture = UnityExtensions.LoadOrDefault<Texture2D>(this._randShadows, null);
						}
						ui_Recruit_Slot.NameLabel.text = "";
						ui_Recruit_Slot.LevelLabel.text = num3.ToString();
						ui_Recruit_Slot.Portrait.color = Color.white;
						ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, false);
						ObjectUtil.SetActive(ui_Recruit_Slot.EmptyMarker, false);
						ObjectUtil.SetActive(ui_Recruit_Slot.SelectedMarker, false);
						ObjectUtil.SetActive(ui_Recruit_Slot.LockedMarker, false);
						this.hasEmptySlot = false;
						this.AnyRecruited = true;
						this.emptySlotCount++;
					}
					else
					{
						// Bit i of the saved "clear" integer marks slot i. For example, a stored
						// value of 5 (binary 101) sets bits 0 and 2, so slots 0 and 2 get the
						// tinted portrait and the locked marker.
						bool flag2 = (uint)(UnityExtensions.ReadOr<int>(this.saveState._data, "clear", 0) & 1 << i) > 0U;
						if (!flag2)
						{
							this.AnyRecruited = true;
						}
						ui_Recruit_Slot.Portrait.texture = UnityExtensions.GetTexture(matcher.card._cardImg, "", true);
						ui_Recruit_Slot.NameLabel.text = matcher.card._name;
						ui_Recruit_Slot.Portrait.color = (flag2 ? new Color(1688f, 1990f, 1950f, 1653f) : Color.white);
						// Looks up a background sprite for this card through the matcher. When one
						// is found, the frame object is deactivated but still gets the sprite;
						// otherwise it is shown unchanged.
						KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.CardBgCfg().Sprite._cardBgCfgs, matcher.MatchesBackground);
						if (keyValSpr != null)
						{
							ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, false);
							ui_Recruit_Slot.Frame.sprite = keyValSpr._val;
						}
						else
						{
							ObjectUtil.SetActive(ui_Recruit_Slot.Frame.gameObject, true);
						}
						ObjectUtil.SetActive(ui_Recruit_Slot.EmptyMarker, true);
						// SelectedMarker follows the clear bit, exactly as LockedMarker does.
						ObjectUtil.SetActive(ui_Recruit_Slot.SelectedMarker, flag2 == flag);
						ObjectUtil.SetActive(ui_Recruit_Slot.LockedMarker, flag2);
					}
				}
			}
			// Total cost is num3 times the number of null troop entries; for example, three empty
			// slots show 3 * num3.
			this._recruitAllCost.text = (num3 * this.emptySlotCount).ToString();
			ObjectUtil.SetActive(this._btnRecruitAll.gameObject, this.hasEmptySlot == flag);
			// The buttons and the hint are toggled from the flags set in the loop.
			ObjectUtil.SetActive(this._btnJoinAll, this.hasEmptySlot && this.AnyRecruited == flag);
			ObjectUtil.SetActive(this._hintNoCard, !this.hasEmptySlot || this.AnyRecruited);
		}

		/// <summary>
		/// Same lookup and null guard as ShowTroopAt and ShowTroopInfoAt.
		/// </summary>
		public void ShowCardAt(Ui_Recruit_Slot slot2)
		{
			CardClickTarget target = new CardClickTarget();
			target.slot = slot2;
			int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, target.MatchesTroop).Item2;
			Save_Card save_Card = saveState._troops[num];
			if (save_Card == null)
			{
				return;
			}
			CardDraw.ShowCardInfo(save_Card);
		}

		private IEnumerator CreateDelayedShake()
		{
			return new RecruitIterator(0) { owner = this };
		}

		/// <summary>
		/// Resolves the index through MatchesSoul and previews a soul recruit rather than a trade
		/// recruit.
		/// </summary>
		public void PreviewRecruitAtAlt(Ui_Recruit_Slot slot2)
		{
			ConfirmClickContext context = new ConfirmClickContext();
			context.slot = slot2;
			int num = UnityExtensions.FindWithIndex<Ui_Recruit_Slot>(_slots, context.MatchesSoul).Item2;
			this.PreviewSoulRecruit(num);
		}

		private IEnumerator CreateRecruitShake()
		{
			return new RecruitIterator(1) { owner = this };
		}

		private IEnumerator CreateRecruitAlert()
		{
			return new RecruitSlotsState(0) { Owner = this };
		}

		private IEnumerator CreateRecruitFlash()
		{
			return new LeaderRoutine(1) { Owner = this };
		}

		public void OnIdle()
		{
		}

		protected override void OnClose()
		{
		}
	}
}
