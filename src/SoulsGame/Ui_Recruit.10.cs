/*
 * Slot handlers for the recruit screen: most public slot methods turn a clicked Ui_Recruit_Slot
 * into its position in _slots and use that position as an index into saveState._troops. They then
 * show the card, recruit into that slot or pass the index on. The Start methods launch coroutines
 * on this behaviour, and CreateTroopRefreshAtOne fills empty troop entries one at a time with a
 * short pause between them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using static CommonCode;

namespace SoulsGame {
	public partial class Ui_Recruit : Ui_Generic { 

	public void ShowTroopCard (
		Ui_Recruit_Slot slot2)
	{
		// Item2 is used as the troops index, so _slots and _troops must match by position.
		int index = UnityExtensions.jijiijjjjijijiiijijjjjiiijiiiijiiiijiiijijjiiij<Ui_Recruit_Slot> (_slots, val => val == slot2).Item2;
		// The index must be below _troops.Count, or the list indexer throws.
		var card = saveState._troops [index];
		// Empty slots hold null, so clicking one shows nothing.
		if (card == null)
			return;
		CardDraw.jjiijjijijjjjijjjjiiijijjijjijiijjjijiijiijjijj (card);
	} 

	public void StartTroopRefresh ()
	{
		StartCoroutine (jijijjijjiijiijjiijiijjiijijiijiiiiijiiijijiijj ());
	}


	public void StartRumorRefresh ()
	{
		StartCoroutine (jiijjjjijjjjjjjiiijjjjjiiijjjiiijiijjiiiijjiiji ());
	}

	protected override void OnShow5 ()
	{ 
	}

	IEnumerator CreateRumorClear ()
	{
		// This method is not an iterator itself. The clearing runs on the first step of the
		// returned enumerator, not when this method is called.
		return ClearRumorEnumerator ();
	}

	public void ResetState ()
	{
	}

	public void DismissSlot (
		Ui_Recruit_Slot slot2)
	{
		int index = UnityExtensions.jijiijjjjijijiiijijjjjiiijiiiijiiiijiiijijjiiij<Ui_Recruit_Slot> (_slots, val => val == slot2).Item2;
		var card = saveState._troops [index];
		if (card == null)
			return;
		CardDraw.jjiijjijijjjjijjjjiiijijjijjijiijjjijiijiijjijj (card);
	}

	public void RemoveSlot (
		Ui_Recruit_Slot slot2)
	{
		int index = UnityExtensions.jijiijjjjijijiiijijjjjiiijiiiijiiiijiiijijjiiij<Ui_Recruit_Slot> (_slots, val => val == slot2).Item2;
		// TryRecruit shows its own message when gold is short, so its false result is not checked
		// here.
		TryRecruit (index);
	}

	public void ResetSlots ()
	{
	}


	public void StartSlotRecruit ()
	{
		StartCoroutine (jjjjjiiijjiijjjiiijjiijjjjjjjijjjjiiiijjijiijij ());
	}

	IEnumerator CreateTroopRefreshAtOne ()
	{
		var troops = saveState._troops;
		// Starts at 1, so slot 0 is never refilled here.
		for (int i = 1; i < _slots.Length; i++) {
			if (i >= troops.Count)
				break;
			if (troops [i] == null) {
				// A failed recruit ends the loop, so the later empty slots stay empty.
				if (!TryRecruitCard (i))
					break;
				// Only recruits wait 0.1 seconds, so filled slots are passed over at once.
				yield return new WaitForSeconds(0.1f);
				continue;
			}
		}
		// This runs whether the loop finishes or breaks early, so input is unlocked in both cases.
		Ui_Loading.InputLocked = false;
	}

	void RecordBossTroop (int index)
	{
		// Copies the "boss" value into "vals", using 0 when it is missing.
		int flags = UnityExtensions.ReadOr<int> (saveState._data, "boss", 0);
		UnityExtensions.SetCount (saveState._data, "vals", flags);
		List<Save_Card> troops = saveState._troops;
		GameState.CardCollection.Add (troops [index]);
		UnityExtensions.PlaySound ("repeat", 972f, 1355f);
		jjjijiiijijijiijjijiijjjjiiiiiijjijjjjijiiijiii ();
	}

	public void InspectSlot (
		Ui_Recruit_Slot slot2)
	{
		int index = UnityExtensions.jijiijjjjijijiiijijjjjiiijiiiijiiiijiiijijjiiij<Ui_Recruit_Slot> (_slots, val => val == slot2).Item2;
		var card = saveState._troops [index];
		if (card == null)
			return;
		CardDraw.jjiijjijijjjjijjjjiiijijjijjijiijjjijiijiijjijj (card);
	}

	public void ReturnSlot (
		Ui_Recruit_Slot slot2)
	{
		int index = UnityExtensions.jijiijjjjijijiiijijjjjiiijiiiijiiiijiiijijjiiij<Ui_Recruit_Slot> (_slots, val => val == slot2).Item2;
		ijijjiiiiijjjjjijijjijiiiiijijijijjiiiiiiiiijji (index);
	}
	}

}
