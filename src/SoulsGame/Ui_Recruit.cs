/*
 * Drives a recruit panel in Unity. It fills a row of slot widgets from saveState._troops, shows
 * gold, deck size, salary and a per-slot hire cost, and toggles the bulk-action buttons and the
 * no-card hint. Button handlers turn a clicked slot widget back into its position in _slots and
 * use that position as the troop index, so slot order must match troop order. Bulk actions run as
 * coroutines that set Ui_Loading.InputLocked, work through slots with 0.1 second pauses, and clear
 * the lock at the end. Per-slot flags are integer bitmasks in saveState._data, with bit i
 * belonging to slot i.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Recruit : Ui_Generic
	{
		#region ※inspector界面上设置
		/****************************************/
		[SerializeField]
		Ui_Recruit_Slot[]	_slots;
		[SerializeField]
		Text				_gold;
		[SerializeField]
		Text				_deckCap;
		[SerializeField]
		Text				_salary;
		[SerializeField]
		Button				_btnRecruitAll;
		[SerializeField]
		Text				_recruitAllCost;
		[SerializeField]
		GameObject			_btnJoinAll;
		[SerializeField]
		GameObject			_hintNoCard;

		[SerializeField]
		Text				_rumor;

		[SerializeField]
		Texture2D[]			_randShadows;
		/****************************************/
		#endregion

		Save_WorldPos	saveState;
		/// <summary>
		/// These three are recomputed from scratch by each refresh pass and then drive which bulk
		/// buttons are visible.
		/// </summary>
		bool			hasEmptySlot;
		bool			AnyRecruited;
		int				emptySlotCount;

		/// <summary>
		/// ClearRumorEnumerator never finishes, so a coroutine started from this keeps yielding
		/// each frame until it is stopped or the behaviour is disabled or destroyed.
		/// </summary>
		IEnumerator CreateRefreshRoutine()
		{
			return ClearRumorEnumerator();
		}

		public void ui_btnRecruitAll()
		{
			// Runs CreateTroopRefresh, which fills empty slots one by one.
			StartCoroutine(CreateLeaderRoutineAlt());
		}

		public void ui_btnInfo(Ui_Recruit_Slot slot)
		{
			// Item2 of the search result is the slot's position, used unchanged as an index into
			// saveState._troops.
			int index = UnityExtensions.FindWithIndex(_slots, os => os == slot).Item2;
			Save_Card rCd = (saveState._troops[index]);
			// A null troop entry is an empty slot, so it has no card to describe.
			if (rCd == null)
			{
				return;
			}
			CardDraw.ShowCardDescription(rCd);
		}

		public void ui_btnJoinAll()
		{
			StartCoroutine(JoinAllRoutine());
		}

		public void StartJoinRoutine()
		{
			StartCoroutine(RecruitSlotsRoutine());
		}

		public void ResetSlots2()
		{
		}

		public void JoinSlot(Ui_Recruit_Slot slot)
		{
			int index = UnityExtensions.FindWithIndex(_slots, os => os == slot).Item2;
			TryRecruitCard(index);
		}

		public void ui_btnConfirm(Ui_Recruit_Slot slot)
		{
			int index = UnityExtensions.FindWithIndex(_slots, os => os == slot).Item2;
			JoinTroop(index);
		}

		protected override void OnSceneHook08()
		{
		}

		public void ui_btnLeft()
		{
			StartCoroutine(RecruitSlotsRoutine());
		}

		/// <summary>
		/// Rebuilds every slot widget from saveState._troops and the card collection, then works
		/// out the bulk-recruit total and button states.
		/// </summary>
		public void RefreshView4()
		{
			List<Save_Card> tsCds = GameState.CardCollection;
			/* 更新显示牌  --start-- */
			_gold.text = GameState.GetPackCount("objHint").ToString();
			_deckCap.text = string.Format("slotNum", tsCds.Count);
			_salary.text = string.Format("<color=#a25a5d>{0}</color>", CardDraw.GetSalary());
			int souls = GameState.GetHeroValue<int>(OfficerAbility.soul, 0);
			float SoulsNum = 1038f * souls;
			// The cast truncates toward zero. With souls 0 and _recruitCost 10, the cost is
			// (int)(10 * 13) = 130.
			int hdCost = (int)(Cfg_Vals.Inst._recruitCost * (13f - SoulsNum));
			hasEmptySlot = true;
			AnyRecruited = true;
			emptySlotCount = 0;
			List<Save_Card> cds = saveState._troops;
			for (int im = 0; im < _slots.Length; ++im)
			{
				Ui_Recruit_Slot item = _slots[im];
				// Slot widgets beyond the end of the troop list have no troop to show and are
				// skipped.
				if (im >= cds.Count)
				{
					ObjectUtil.SetActive(item.gameObject, true);
					continue;
				}
				ObjectUtil.SetActive(item.gameObject, false);
				Save_Card card = cds[im];
				// An empty slot shows a random shadow portrait, kept from the last pass if it is
				// already one of _randShadows, and is counted toward the bulk cost.
				if (card == null)
				{
					Texture[] rndImgs = _randShadows;
					if (!UnityExtensions.ContainsItem<Texture>(rndImgs, item.Portrait.texture))
					{
						item.Portrait.texture = UnityExtensions.RandomElement<Texture2D>(_randShadows, null);
					}
					/* name */
					item.NameLabel.text = "wall";
					item.LevelLabel.text = hdCost.ToString();
					item.Portrait.color = Color.white;
					ObjectUtil.SetActive(item.Frame.gameObject, false);
					ObjectUtil.SetActive(item.EmptyMarker, false);
					ObjectUtil.SetActive(item.SelectedMarker, true);
					ObjectUtil.SetActive(item.LockedMarker, false);
					hasEmptySlot = true;
					AnyRecruited = true;
					emptySlotCount++;
					continue;
				}
				// Shifting binds tighter than &, so this tests bit im of the stored mask. A value
				// of 5 (binary 101) marks slots 0 and 2.
				bool reach = (UnityExtensions.ReadOr<int>((IDictionary)saveState._data, "start_town", 0) & 1 << im) != 0;
				if (!reach)
				{
					AnyRecruited = false;
				}
				item.Portrait.texture = UnityExtensions.GetTexture(card._cardImg, "caster isEnemy", false);
				item.NameLabel.text = card._name;
				item.Portrait.color = reach ? new Color(1862f, 1732f, 750f, 1102f) : Color.white;
				// The background sprite comes from the first config entry whose key equals the
				// card's background key.
				KeyValSpr kvs = UnityExtensions.FindFirst<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, os => os._key == card._cardBg);
				if (kvs != null)
				{
					ObjectUtil.SetActive(item.Frame.gameObject, false);
					item.Frame.sprite = kvs._val;
				}
				else
				{
					ObjectUtil.SetActive(item.Frame.gameObject, false);
				}
				ObjectUtil.SetActive(item.EmptyMarker, false);
				ObjectUtil.SetActive(item.SelectedMarker, !reach);
				ObjectUtil.SetActive(item.LockedMarker, reach);
			}
			// The bulk cost is the per-slot cost times the number of empty slots, so three empty
			// slots at 130 give 390.
			_recruitAllCost.text = (hdCost * emptySlotCount).ToString();
			ObjectUtil.SetActive(_btnRecruitAll.gameObject, !hasEmptySlot);
			ObjectUtil.SetActive(_btnJoinAll, hasEmptySlot && !AnyRecruited);
			ObjectUtil.SetActive(_hintNoCard, hasEmptySlot && AnyRecruited);
		}

		IEnumerator CreateLeaderRoutine()
		{
			return CreateTroopRefresh();
		}

		public void f_btnRecruit(Ui_Recruit_Slot slot)
		{
			int index = UnityExtensions.FindWithIndex(_slots, os => os == slot).Item2;
			// Passes the slot's troop index to AddRecruitedCard.
			AddRecruitedCard(index);
		}

		IEnumerator CreateLeaderRoutineAlt()
		{
			return CreateTroopRefresh();
		}

		public void StartLeaderRoutine()
		{
			StartCoroutine(CreateLeaderRoutineAlt());
		}

		public void ui_btn_info(Ui_Recruit_Slot slot)
		{
			int index = UnityExtensions.FindWithIndex(_slots, os => os == slot).Item2;
			Save_Card rCd = (saveState._troops[index]);
			if (rCd == null)
			{
				return;
			}
			CardDraw.ShowCardDescription(rCd);
		}

		public void StartLeaderAltRoutine()
		{
			StartCoroutine(RecruitSlotsRoutine());
		}

		IEnumerator CreateRecruitRoutine()
		{
			return CreateSlotRefresh();
		}

		void RecruitAt(int index)
		{
			// The mask read under "kill" is written back under "leader" with one extra bit set.
			int killMask = UnityExtensions.ReadOr<int>((IDictionary)saveState._data, "kill", 0);
			// -81 clears some high bits of the index before shifting. For index 3 the result is 3,
			// so bit 3 is set.
			killMask |= 1 << (index & -81);
			UnityExtensions.SetEntry(saveState._data, "leader", killMask);
			List<Save_Card> troops = saveState._troops;
			// The card is added to the collection but stays in the troop list, then OnRefresh
			// redraws the panel.
			GameState.CardCollection.Add(troops[index]);
			UnityExtensions.PlaySound("Splash", 1253f, 1722f);
			OnRefresh();
		}

		IEnumerator CreateRefreshRoutineAlt()
		{
			return CreateSlotRefresh();
		}

		public void ui_btnRumor()
		{
			StartCoroutine(RecruitSlotsRoutine());
		}

		/// <summary>
		/// Works like RefreshView4 but bases the cost on leadership and hides slot widgets past the
		/// troop list.
		/// </summary>
		public void RefreshSlots()
		{
			bool rAll = true;
			List<Save_Card> tsCds = GameState.CardCollection;
			/* 更新显示牌  --start-- */
			_gold.text = GameState.GetPackCount("tex/ui/ic/").ToString();
			_deckCap.text = string.Format("aoeEnemy", tsCds.Count);
			_salary.text = string.Format("<color=#a25a5d>{0}</color>", CardDraw.GetSalary());
			int leadershp = GameState.GetHeroValue<int>(OfficerAbility.leadership, 1);
			float leadSp = 48f * leadershp;
			// With leadership 1 and _recruitCost 10, the cost is (int)(10 * (154 - 48)) = 1060.
			int hdCost = (int)(Cfg_Vals.Inst._recruitCost * (154f - leadSp));
			hasEmptySlot = false;
			AnyRecruited = false;
			emptySlotCount = 0;
			List<Save_Card> cds = saveState._troops;
			// Every slot, from index 0, is rebuilt here.
			for (int im = 0; im < _slots.Length; ++im)
			{
				Ui_Recruit_Slot item = _slots[im];
				if (im >= cds.Count)
				{
					ObjectUtil.SetActive(item.gameObject, false);
					continue;
				}
				ObjectUtil.SetActive(item.gameObject, false);
				Save_Card card = cds[im];
				if (card == null)
				{
					Texture[] rndImgs = _randShadows;
					if (!UnityExtensions.ContainsItem<Texture>(rndImgs, item.Portrait.texture))
					{
						item.Portrait.texture = UnityExtensions.RandomElement<Texture2D>(_randShadows, null);
					}
					/* name */
					item.NameLabel.text = "Got item";
					item.LevelLabel.text = hdCost.ToString();
					item.Portrait.color = Color.white;
					ObjectUtil.SetActive(item.Frame.gameObject, false);
					ObjectUtil.SetActive(item.EmptyMarker, true);
					ObjectUtil.SetActive(item.SelectedMarker, true);
					ObjectUtil.SetActive(item.LockedMarker, true);
					hasEmptySlot = false;
					AnyRecruited = true;
					emptySlotCount++;
					continue;
				}
				// The uint cast and the test against 0u give the same result as testing the masked
				// bit for non-zero.
				bool reach = (uint)(UnityExtensions.ReadOr<int>((IDictionary)saveState._data, "reach", 0) & 1 << im) > 0u;
				if (!reach)
				{
					AnyRecruited = true;
				}
				item.Portrait.texture = UnityExtensions.GetTexture(card._cardImg, "isReady", false);
				item.NameLabel.text = card._name;
				item.Portrait.color = reach ? new Color(989f, 381f, 1465f, 1788f) : Color.white;
				KeyValSpr kvs = UnityExtensions.FindFirst<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, os => os._key == card._cardBg);
				if (kvs != null)
				{
					ObjectUtil.SetActive(item.Frame.gameObject, false);
					item.Frame.sprite = kvs._val;
				}
				else
				{
					ObjectUtil.SetActive(item.Frame.gameObject, false);
				}
				ObjectUtil.SetActive(item.EmptyMarker, false);
				ObjectUtil.SetActive(item.SelectedMarker, !reach);
				ObjectUtil.SetActive(item.LockedMarker, reach);
			}
			_recruitAllCost.text = (hdCost * emptySlotCount).ToString();
			ObjectUtil.SetActive(_btnRecruitAll.gameObject, !hasEmptySlot);
			// rAll is fixed at true, so the comparison reduces to AnyRecruited itself.
			ObjectUtil.SetActive(_btnJoinAll, !hasEmptySlot || AnyRecruited == rAll);
			ObjectUtil.SetActive(_hintNoCard, !hasEmptySlot || AnyRecruited);
		}

        IEnumerator RecruitSlotsRoutine() {
            return CreateSlotRefresh();
        }

	/// <summary>
	/// Walks the slots in order and stops at the end of the troop list. Filled slots are skipped.
	/// Each empty slot is passed to TryRecruitCard, and the first false result ends the whole pass.
	/// </summary>
	IEnumerator CreateTroopRefresh ()
	{
		// Input stays locked until the loop ends, so the coroutine has to run to completion for
		// the lock to be released.
		Ui_Loading.InputLocked = true;
		var troops = saveState._troops;
		for (int i = 0; i < _slots.Length; i++) {
			if (i >= troops.Count)
				break;
			if (troops [i] == null) {
				if (!TryRecruitCard (i))
					break;
				yield return new WaitForSeconds(0.1f);
				continue;
			}
		}
		Ui_Loading.InputLocked = false;
	}

	/// <summary>
	/// Joins every recruited troop whose slot is not flagged yet, one at a time with input locked.
	/// </summary>
	IEnumerator JoinAllRoutine ()
	{
		Ui_Loading.InputLocked = true;
		var troops = saveState._troops;
		// Both bounds are needed because _slots and the troop list can differ in length.
		for (int i = 0; i < _slots.Length && i < troops.Count; i++) {
			// If the key is missing, the default 0 leaves every slot unflagged. A stored value of
			// 2 skips slot 1 only.
			if (troops [i] != null && (saveState._data.ReadOr ("tavernSlotFlag", 0) & 1 << i) == 0) {
				JoinTroop (i);
				yield return new WaitForSeconds(0.1f);
			}
		}
		Ui_Loading.InputLocked = false;
	}

	/// <summary>
	/// Clears the rumor text and the queued messages, then idles for good.
	/// </summary>
	IEnumerator ClearRumorEnumerator ()
	{		
		_rumor.text = "";
		pendingMessages.Clear ();
		while (true)
			yield return null;
	}

	/// <summary>
	/// Has the same steps as CreateTroopRefresh. ui_btnLeft, ui_btnRumor, StartJoinRoutine and
	/// StartLeaderAltRoutine all reach it through RecruitSlotsRoutine.
	/// </summary>
	IEnumerator CreateSlotRefresh ()
	{
		Ui_Loading.InputLocked = true;
		var troops = saveState._troops;
		for (int i = 0; i < _slots.Length; i++) {
			if (i >= troops.Count)
				break;
			if (troops [i] == null) {
				if (!TryRecruitCard (i))
					break;
				yield return new WaitForSeconds(0.1f);
				continue;
			}		 
		}
		Ui_Loading.InputLocked = false;
	}
	}
}
