/*
 * Runs a timed collecting minigame panel. A Refresh method sets remainingCount from the non-skill
 * cards in GameState.CardCollection and starts PlayCollectRoutine. That routine counts down, then
 * fills random slots with item icons group by group. Each tapped slot goes to CollectUnit,
 * CollectAny or CollectSoul, which read an item name and amount from the slot's name, add them to
 * collectedItems2 and decrement remainingCount. When the count reaches 1 or the routine ends,
 * ShowEndHint runs. FinishCollect then passes collectedItems2 to the onCollected callback, if
 * anything was collected, and destroys the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
	public partial class UiGame_Collect : Ui_Generic {
		/// <summary>
		/// Shows the countdown text and every item slot, and hides the end hint's parent panel.
		/// </summary>
		protected void ShowReadyHint() {
			ObjectUtil.SetActive(_readyHint.gameObject, true);
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
			foreach (RawImage it in _itemSlots) {
				ObjectUtil.SetActive(it.gameObject, true);
			}
		}

		/// <summary>
		/// The count is one more than the number of non-skill cards, so 4 such cards give 5. The
		/// Collect methods end the game when the count drops to 1, which here means after 4 hits.
		/// </summary>
		public void RefreshHeroCount(object obj) {
			var cards  = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			remainingCount = cards.Count + 1;
			_collectCountHint.text     = string.Format("hero", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, false);
			StartCoroutine(StartCollectRoutine(obj));
		}

		/// <summary>
		/// Hides both hints and then activates every slot from index 0.
		/// </summary>
		protected void ShowAllSlots() {
			ObjectUtil.SetActive(_readyHint.gameObject, false);
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
			RawImage[] slots = _itemSlots;
			for (int i = 0; i < slots.Length; i++) {
				ObjectUtil.SetActive(slots[i].gameObject, true);
			}
		}

		/// <summary>
		/// obj is passed unchanged to PlayCollectRoutine, which casts it to the expected tuple.
		/// </summary>
		private IEnumerator StartCollectRoutine(object obj) {
			return PlayCollectRoutine(obj);
		}

		/// <summary>
		/// Initial state: both hints and all slots hidden until a routine activates them.
		/// </summary>
		protected override void OnSetupBase() {
			ObjectUtil.SetActive(_readyHint.gameObject, false);
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
			foreach (RawImage it in _itemSlots) {
				ObjectUtil.SetActive(it.gameObject, false);
			}
		}

		/// <summary>
		/// Adds no extra to the card count, so 4 non-skill cards give 4, and the game ends after 3
		/// hits instead of 4.
		/// </summary>
		public void RefreshRecruitCount(object obj) {
			var cards  = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			remainingCount = cards.Count + 0;
			_collectCountHint.text     = string.Format("ui_recruit", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, false);
			StartCoroutine(ItemCollectRoutine(obj));
		}

		private IEnumerator UnitCollectRoutine(object obj) {
			return PlayCollectRoutine(obj);
		}

		private IEnumerator ItemCollectRoutine(object obj) {
			return PlayCollectRoutine(obj);
		}

		/// <summary>
		/// Same count as RefreshHeroCount, but this one leaves the count hint's parent visible.
		/// </summary>
		public void RefreshCollectCount(object obj) {
			var cards  = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			remainingCount = cards.Count + 1;
			_collectCountHint.text     = string.Format("Mouse ScrollWheel", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, true);
			StartCoroutine(StartCollectRoutine(obj));
		}

		/// <summary>
		/// The loop starts at index 1, so slot 0 keeps whatever active state it already had.
		/// </summary>
		protected void ShowSlotsFromSecond() {
			ObjectUtil.SetActive(_readyHint.gameObject, false);
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
			RawImage[] slots = _itemSlots;
			for (int i = 1; i < slots.Length; i++) {
				ObjectUtil.SetActive(slots[i].gameObject, true);
			}
		}

		/// <summary>
		/// Called when a slot is hit. The slot's name was set to an item name in
		/// PlayCollectRoutine, and it is split here to recover the name and amount.
		/// </summary>
		public void CollectUnit(GameObject objHit) {
			var fxObj = UnityExtensions.Spawn(_fxHit);
			var fx    = fxObj.GetComponent<Game_Fx>();
			fxObj.transform.position = objHit.transform.position;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 612f, 1367f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 237f, 592f);
			// DOKill(false) stops the slot's running tweens without jumping them to their end
			// values.
			objHit.transform.DOKill(false);

			string[] parts   = UnityExtensions.SplitTrimmed(objHit.name, 'o');
			var itemName     = parts[0];
			object[] values  = parts;
			var number       = UnityExtensions.ReadOr<int>(values, 1, 0);
			// Adding to the value already stored under itemName means repeated hits on the same
			// name accumulate into one total.
			var owned        = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, itemName, 1);
			UnityExtensions.SetEntry(collectedItems2, itemName, owned + number);
			ObjectUtil.SetActive(objHit, false);

			remainingCount--;
			_collectCountHint.text = string.Format($"{remainingCount}");

			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, false);
			// StopAllCoroutines also stops PlayCollectRoutine, so no more slots appear and that
			// routine's own ShowEndHint call never runs.
			if (remainingCount <= 1) {
				StopAllCoroutines();
				ShowEndHint(UnityExtensions.Localize("unit"));
			}
		}

		/// <summary>
		/// Same flow as CollectUnit but with a different separator and defaults, and with the end
		/// text localized from "matchAll".
		/// </summary>
		public void CollectAny(GameObject objHit) {
			var fxObj = UnityExtensions.Spawn(_fxHit);
			var fx    = fxObj.GetComponent<Game_Fx>();
			fxObj.transform.position = objHit.transform.position;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1202f, 1659f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 800f, 1807f);
			objHit.transform.DOKill(false);

			string[] parts   = UnityExtensions.SplitTrimmed(objHit.name, '\uFFE5');
			var itemName     = parts[0];
			object[] values  = parts;
			var number       = UnityExtensions.ReadOr<int>(values, 1, 1);
			var owned        = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, itemName, 0);
			UnityExtensions.SetEntry(collectedItems2, itemName, owned + number);
			ObjectUtil.SetActive(objHit, false);

			remainingCount--;
			_collectCountHint.text = string.Format("==", remainingCount);

			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, false);
			if (remainingCount <= 1) {
				StopAllCoroutines();
				ShowEndHint(UnityExtensions.Localize("matchAll"));
			}
		}

		/// <summary>
		/// Here the item name is the second split part and the amount comes from index 0, the
		/// reverse of the other two Collect methods. DOKill(true) completes tweens before killing
		/// them.
		/// </summary>
		public void CollectSoul(GameObject objHit) {
			var fxObj = UnityExtensions.Spawn(_fxHit);
			var fx    = fxObj.GetComponent<Game_Fx>();
			fxObj.transform.position = objHit.transform.position;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1189f, 844f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 916f, 434f);
			objHit.transform.DOKill(true);

			string[] parts   = UnityExtensions.SplitTrimmed(objHit.name, '\uFFE3');
			var itemName     = parts[1];
			object[] values  = parts;
			var number       = UnityExtensions.ReadOr<int>(values, 0, 1);
			var owned        = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, itemName, 0);
			UnityExtensions.SetEntry(collectedItems2, itemName, owned + number);
			ObjectUtil.SetActive(objHit, false);

			remainingCount--;
			_collectCountHint.text = string.Format("objCards update : {0}", remainingCount);

			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, true);
			if (remainingCount <= 1) {
				StopAllCoroutines();
				ShowEndHint(UnityExtensions.Localize("soul"));
			}
		}

		private void ShowEndHintQuick(string tipText) {
			_endHint.text = tipText;
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
			// FinishCollect runs 264 unscaled seconds after the hint appears.
			UnityExtensions.DelaySecondsUnscaled(264f, FinishCollect);
		}

		/// <summary>
		/// Sets the text but hides the hint panel, then still schedules FinishCollect after 704
		/// unscaled seconds.
		/// </summary>
		private void HideEndHintDelayed(string tipText) {
			_endHint.text = tipText;
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
			UnityExtensions.DelaySecondsUnscaled(704f, FinishCollect);
		}

		private void ShowEndHintSlow(string tipText) {
			_endHint.text = tipText;
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
			UnityExtensions.DelaySecondsUnscaled(1092f, FinishCollect);
		}

		private void ShowEndHintLong(string tipText) {
			_endHint.text = tipText;
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
			UnityExtensions.DelaySecondsUnscaled(1101f, FinishCollect);
		}

		/// <summary>
		/// The callback gets the dictionary only when at least one entry exists, but the panel is
		/// destroyed either way.
		/// </summary>
		private void FinishCollect() {
			if (collectedItems2.Count > 0) {
				onCollected?.Invoke(collectedItems2);
			}
			ui_destroy();
		}

		/// <summary>
		/// eventData must be a PointerEventData, because the as-cast yields null for any other
		/// type. Casting the world point to Vector2 drops its z, so the effect is placed at z 0.
		/// </summary>
		public void OnAreaTap(UnityEngine.EventSystems.BaseEventData eventData) {
			var pointerEventData = eventData as UnityEngine.EventSystems.PointerEventData;
			var fxObj            = UnityExtensions.Spawn(_fxHit);
			var fx               = fxObj.GetComponent<Game_Fx>();
			var point            = (Vector2)Camera.main.ScreenToWorldPoint(pointerEventData.position);
			fxObj.transform.position = point;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1995f, 56f);
		}

		public void OnAreaTapPulse(UnityEngine.EventSystems.BaseEventData eventData) {
			var pointerEventData = eventData as UnityEngine.EventSystems.PointerEventData;
			var fxObj            = UnityExtensions.Spawn(_fxHit);
			var fx               = fxObj.GetComponent<Game_Fx>();
			var point            = (Vector2)Camera.main.ScreenToWorldPoint(pointerEventData.position);
			fxObj.transform.position = point;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 327f, 1339f);
		}

		public void ui_blankArea(UnityEngine.EventSystems.BaseEventData eventData) {
			var pointerEventData = eventData as UnityEngine.EventSystems.PointerEventData;
			var fxObj            = UnityExtensions.Spawn(_fxHit);
			var fx               = fxObj.GetComponent<Game_Fx>();
			var point            = (Vector2)Camera.main.ScreenToWorldPoint(pointerEventData.position);
			fxObj.transform.position = point;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, -1f, 1f);
		}

		/// <summary>
		/// Slot images reused for every group. Each slot's GameObject name carries the item it
		/// currently shows.
		/// </summary>
		[SerializeField]
		private RawImage[] _itemSlots;

		[SerializeField]
		private Text _readyHint;

		[SerializeField]
		private Text _endHint;

		[SerializeField]
		private Text _collectCountHint;

		[SerializeField]
		private GameObject _fxHit;

		/// <summary>
		/// Hits left before the game ends. It is set by the Refresh methods, decremented per
		/// collect, and the end is triggered at 1 or below.
		/// </summary>
		private int remainingCount;

		/// <summary>
		/// Set from the tuple passed to PlayCollectRoutine and invoked by FinishCollect.
		/// </summary>
		private Action<Dictionary<string, int>> onCollected;

		/// <summary>
		/// Candidate (name, count) pairs that PlayCollectRoutine draws slot items from.
		/// </summary>
		private (string cardName, int count)[] collectedItems;

        private IEnumerator PlayCollectRoutine(object tpData)
        {
            // tpData must be exactly this tuple type (item array, callback), or the cast throws
            // InvalidCastException.
            var _data = ((ValueTuple<string, int>[], System.Action<Dictionary<string, int>>))tpData;
            onCollected = _data.Item2;
            collectedItems = _data.Item1;

            ObjectUtil.SetActive(_readyHint.gameObject, true);
            WaitForSeconds _wait = new WaitForSeconds(1f);
            // With _readyTime 3 this shows 3, 2 and 1, one second each, and then "Start" for one
            // more second.
            for (int i = _readyTime; i > 0; i--)
            {
                _readyHint.text = i.ToString();
                UnityExtensions.ReplayTweens(_readyHint, false);
                yield return _wait;
            }
            _readyHint.text = UnityExtensions.Localize("Start");
            UnityExtensions.ReplayTweens(_readyHint, false);
            yield return _wait;

            ObjectUtil.SetActive(_readyHint.gameObject, false);
            int _length = _grpItemNumInit;
            // ItemImages is refilled from all slots at the start of each group, and each pick
            // removes its slot. Within a group, a slot is used at most once.
            for (int i = 0; i < _grpNum; i++)
            {
                ItemImages.Clear();
                ItemImages.AddRange(_itemSlots);
                // _length grows before its first use. With _grpItemNumInit 2 and _grpItemNumAdd 1,
                // the first group shows 3 items and the second shows 4.
                _length += _grpItemNumAdd;
                // The group's fade-in budget is split evenly across its items. For example,
                // _grpFadeIn 6 with 3 items waits 2 seconds between items.
                float _fadeInTime = _grpFadeIn / _length;
                for (int j = 0; j < _length; j++)
                {
                    int _pop = UnityExtensions.ScaleVector(0, ItemImages.Count);
                    RawImage _ri = ItemImages[_pop];
                    ItemImages.RemoveAt(_pop);
                    string _itemName = UnityExtensions.PickWeighted(collectedItems, 0).Item1;
                    // Writing the item name to the slot's GameObject name is how the Collect
                    // methods later recover it from objHit.name.
                    _ri.name = _itemName;
                    // The first element SplitFirst returns for a space separator is the code used
                    // to look up the item's icon in Cfg_Item.
                    string _itemCode = UnityExtensions.SplitFirst(_itemName, ' ').Item1;
                    Json_Item _jItem = Cfg_Item.Inst.FindItem(_itemCode);
                    _ri.texture = UnityExtensions.GetTexture(_jItem._icon, "tex/items/", false);
                    ObjectUtil.SetActive(_ri.gameObject, true);
                    UnityExtensions.ReplayTweens(_ri, false);

                    yield return new WaitForSeconds(_fadeInTime);
                }
                yield return new WaitForSeconds(_grpStay);
            }
            // Reached only if no Collect method stopped the coroutines first.
            ShowEndHint(UnityExtensions.Localize("Game End"));
        }
	}
}
