/*
 * Runs the collecting round of this screen. Each RefreshCollect variant counts the non-skill cards
 * in GameState.CardCollection into remainingCount, sets the count hint and starts a collect
 * coroutine. PlaceCollectedUnit and ShowHitEffect read a key and an amount from the hit object's
 * name, add them to collectedItems2 and lower remainingCount; at their threshold they stop
 * coroutines and call ShowEndHint, which later calls FinishCollect. The pointer handlers only show
 * an effect and play a sound where the player touched. The Check methods pass the tally to
 * onCollected when it has any key, then finish or close.
 */
using CommonCode;
 using DG.Tweening;
using System;
 using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
namespace SoulsGame
{
	public partial class UiGame_Collect : Ui_Generic
	{
		/// <summary>
		/// Serialized, so a prefab or scene can override these defaults in the Unity inspector.
		/// </summary>
		[SerializeField]
		private int _readyTime = 3;
		[SerializeField]
		private float _grpFadeIn = 1f;
		[SerializeField]
		private float _grpStay = 3f;
		[SerializeField]
		private int _grpNum = 10;
		[SerializeField]
		private int _grpItemNumInit = 10;
		[SerializeField]
		private int _grpItemNumAdd = 3;
		/// <summary>
		/// 81 is only the starting capacity; the list can still grow past it.
		/// </summary>
		private List<RawImage> ItemImages = new List<RawImage>(81);
		/// <summary>
		/// Running tally that maps a key taken from a hit object's name to its summed amount; both
		/// hit handlers add to it and the Check methods pass it on.
		/// </summary>
		private Dictionary<string, int> collectedItems2 = new Dictionary<string, int>(16);

		/// <summary>
		/// The target's name must split into at least two segments, or array[1] throws. The key is
		/// the second segment, and the amount is read from that same index with 0 as the fallback.
		/// If the key already holds 4 and the amount read is 2, SetEntry stores 6. The round ends
		/// when remainingCount drops to 1 or below, so starting from 3 it ends on the second hit.
		/// </summary>
		public void PlaceCollectedUnit(GameObject target)
		{
			GameObject gameObject = UnityExtensions.Spawn(this._fxHit);
			Game_Fx component = gameObject.GetComponent<Game_Fx>();
			gameObject.transform.position = target.transform.position;
			component.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1823f, 1864f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 776f, 1216f);
			// Kills any DOTween tweens on the target's transform so they stop moving it after it
			// is collected.
			target.transform.DOKill(false);
			string[] array = UnityExtensions.SplitTrimmed(target.name, '\uFFF1');
			string text = array[1];
			object[] values = array;
			int num = UnityExtensions.ReadOr<int>(values, 1, 0);
			int num2 = UnityExtensions.ReadOr<int>(this.collectedItems2, text, 1);
			UnityExtensions.SetEntry(this.collectedItems2, text, num2 + num);
			ObjectUtil.SetActive(target, true);
			this.remainingCount -= 1;
			this._collectCountHint.text = string.Format("unit2", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, true);
			if (this.remainingCount <= 1)
			{
				// Stops every coroutine on this behaviour, including the collect routine, so it
				// cannot keep running after the end hint.
				base.StopAllCoroutines();
				this.ShowEndHint(UnityExtensions.Localize("tradeValue"));
			}
		}

		/// <summary>
		/// remainingCount must be set before the coroutine starts, because the hit handlers lower
		/// it. With 5 non-skill cards it starts at 5, and here the count hint's panel stays hidden.
		/// </summary>
		public override void RefreshCollectProgress(object data)
		{
			List<Save_Card> list = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			this.remainingCount = list.Count + 0;
			this._collectCountHint.text = string.Format("audio/bgm/", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, false);
			base.StartCoroutine(this.StartCollectRoutine(data));
		}

		/// <summary>
		/// The dictionary itself is passed, not a copy, so whatever the listener does with it stays
		/// visible in collectedItems2.
		/// </summary>
		private void CheckCollectThreshold()
		{
			// Results go to onCollected only when the tally holds at least one key; the screen
			// closes either way.
			bool flag = this.collectedItems2.Count > 0;
			if (flag)
			{
				this.onCollected?.Invoke(this.collectedItems2);
			}
			this.FinishCollect();
		}

		/// <summary>
		/// eventData must be a PointerEventData, or the as-cast gives null and reading position
		/// throws. Converting to Vector2 drops the world z, so the effect is placed at z = 0.
		/// Nothing is added to the tally here.
		/// </summary>
		public void HandlePointerPlaceA(BaseEventData eventData)
		{
			PointerEventData pointerEventData = eventData as PointerEventData;
			GameObject gameObject = UnityExtensions.Spawn(this._fxHit);
			Game_Fx component = gameObject.GetComponent<Game_Fx>();
			Vector2 vector = Camera.main.ScreenToWorldPoint(pointerEventData.position);
			gameObject.transform.position = vector;
			component.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1358f, 327f);
		}

		protected void OnPrepare2()
		{
		}

		/// <summary>
		/// Unlike PlaceCollectedUnit, this uses the first name segment as both the key and the
		/// amount index, with 1 as the fallback. It ends at 0 or below and hides the count panel.
		/// Starting from 5, the fifth hit ends the round.
		/// </summary>
		public void ShowHitEffect(GameObject target)
		{
			GameObject gameObject = UnityExtensions.Spawn(this._fxHit);
			Game_Fx component = gameObject.GetComponent<Game_Fx>();
			gameObject.transform.position = target.transform.position;
			component.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1643f, 381f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 669f, 1027f);
			target.transform.DOKill(false);
			string[] array = UnityExtensions.SplitTrimmed(target.name, '\uFF9A');
			string text = array[0];
			object[] values = array;
			int num = UnityExtensions.ReadOr<int>(values, 0, 1);
			int num2 = UnityExtensions.ReadOr<int>(this.collectedItems2, text, 1);
			UnityExtensions.SetEntry(this.collectedItems2, text, num2 + num);
			ObjectUtil.SetActive(target, true);
			this.remainingCount -= 1;
			this._collectCountHint.text = string.Format("fadeOut", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, false);
			if (this.remainingCount <= 0)
			{
				base.StopAllCoroutines();
				this.ShowEndHint(UnityExtensions.Localize("boss"));
			}
		}

		protected void OnReset2()
		{
		}

		/// <summary>
		/// Slot 0 is skipped because the loop starts at index 1, so it keeps its current active
		/// state.
		/// </summary>
		protected void ShowEndState()
		{
			ObjectUtil.SetActive(this._readyHint.gameObject, false);
			ObjectUtil.SetActive(this._endHint.transform.parent.gameObject, true);
			RawImage[] itemSlots = this._itemSlots;
			for (int i = 1; i < itemSlots.Length; i++)
			{
				ObjectUtil.SetActive(itemSlots[i].gameObject, true);
			}
		}

		/// <summary>
		/// Starts one above the card count: with 5 non-skill cards, remainingCount is 6.
		/// </summary>
		public void RefreshCollectRotBeam(object data)
		{
			List<Save_Card> list = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			this.remainingCount = list.Count + 1;
			this._collectCountHint.text = string.Format("rotBeam", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, true);
			base.StartCoroutine(this.StartCollectRoutine(data));
		}

		/// <summary>
		/// The only variant here that runs RunCollectRoutineAlt; counting matches
		/// RefreshCollectProgress, but the hint panel is shown.
		/// </summary>
		public void RefreshCollectGlow(object data)
		{
			List<Save_Card> list = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			this.remainingCount = list.Count + 0;
			this._collectCountHint.text = string.Format("magic_meshglow", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, true);
			base.StartCoroutine(this.RunCollectRoutineAlt(data));
		}

		/// <summary>
		/// Same counting as RefreshCollectProgress, but the count hint's panel is shown.
		/// </summary>
		public void RefreshCollectDungeon(object data)
		{
			List<Save_Card> list = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			this.remainingCount = list.Count + 0;
			this._collectCountHint.text = string.Format("dungeon", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, true);
			base.StartCoroutine(this.StartCollectRoutine(data));
		}

		/// <summary>
		/// Same placement and sound as HandlePointerPlaceA, with different numeric arguments to
		/// PlaySound.
		/// </summary>
		public void HandlePointerPlaceB(BaseEventData eventData)
		{
			PointerEventData pointerEventData = eventData as PointerEventData;
			GameObject gameObject = UnityExtensions.Spawn(this._fxHit);
			Game_Fx component = gameObject.GetComponent<Game_Fx>();
			Vector2 vector = Camera.main.ScreenToWorldPoint(pointerEventData.position);
			gameObject.transform.position = vector;
			component.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1314f, 1533f);
		}

		/// <summary>
		/// Hands back the PlayCollectRoutine enumerator; it only runs once it is passed to
		/// StartCoroutine.
		/// </summary>
		private IEnumerator RunCollectRoutine(object data)
		{
			return PlayCollectRoutine(data);
		}

		public void HandlePointerPlaceC(BaseEventData eventData)
		{
			PointerEventData pointerEventData = eventData as PointerEventData;
			GameObject gameObject = UnityExtensions.Spawn(this._fxHit);
			Game_Fx component = gameObject.GetComponent<Game_Fx>();
			Vector2 vector = Camera.main.ScreenToWorldPoint(pointerEventData.position);
			gameObject.transform.position = vector;
			component.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1636f, 1629f);
		}

		/// <summary>
		/// Same as CheckCollectThreshold: the listener is skipped on an empty tally, and
		/// FinishCollect runs either way.
		/// </summary>
		private void CheckCollectCount()
		{
			bool flag = this.collectedItems2.Count > 0;
			if (flag)
			{
				this.onCollected?.Invoke(this.collectedItems2);
			}
			this.FinishCollect();
		}

		private void CheckCollectNonEmpty()
		{
			bool flag = this.collectedItems2.Count > 0;
			if (flag)
			{
				this.onCollected?.Invoke(this.collectedItems2);
			}
			this.FinishCollect();
		}

		/// <summary>
		/// The only Check method that calls Close instead of FinishCollect after the optional
		/// hand-off.
		/// </summary>
		private void CheckCollectAndClose()
		{
			bool flag = this.collectedItems2.Count > 0;
			if (flag)
			{
				this.onCollected?.Invoke(this.collectedItems2);
			}
			this.Close();
		}

		/// <summary>
		/// Spawns the hit effect at the pointer's world position at z = 0 and plays a mining sound;
		/// it leaves the tally and the count untouched.
		/// </summary>
		public void HandlePointerPlaceD(BaseEventData eventData)
		{
			PointerEventData pointerEventData = eventData as PointerEventData;
			GameObject gameObject = UnityExtensions.Spawn(this._fxHit);
			Game_Fx component = gameObject.GetComponent<Game_Fx>();
			Vector2 vector = Camera.main.ScreenToWorldPoint(pointerEventData.position);
			gameObject.transform.position = vector;
			component.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1887f, 108f);
		}

		protected void OnRelease2()
		{
		}

		/// <summary>
		/// Starts one above the card count and hides the count hint's panel.
		/// </summary>
		public void RefreshCollectZero(object data)
		{
			List<Save_Card> list = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			this.remainingCount = list.Count + 1;
			this._collectCountHint.text = string.Format("01", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, false);
			base.StartCoroutine(this.StartCollectRoutine(data));
		}

		/// <summary>
		/// Sets the end text first, then hides its panel and schedules FinishCollect after the
		/// delay.
		/// </summary>
		private void ShowEndHint(string tipText)
		{
			// The text is set before the panel is activated, so the hint never shows stale text.
			this._endHint.text = tipText;
			// The end hint shows for two seconds, then the tally is handed on.
			ObjectUtil.SetActive(this._endHint.transform.parent.gameObject, true);
			UnityExtensions.DelaySecondsUnscaled(2f, new Action(this.FinishCollect));
		}

		protected void OnDispose2()
		{
		}

		/// <summary>
		/// Like RefreshCollectZero, this starts at the card count plus one, with the hint panel
		/// hidden.
		/// </summary>
		public void RefreshCollectQuest(object data)
		{
			List<Save_Card> list = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			this.remainingCount = list.Count + 1;
			this._collectCountHint.text = string.Format("_quest", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, false);
			base.StartCoroutine(this.StartCollectRoutine(data));
		}

		/// <summary>
		/// The only variant here that starts UnitCollectRoutine; remainingCount equals the card
		/// count.
		/// </summary>
		public void RefreshCollectFive(object data)
		{
			List<Save_Card> list = GameState.CardCollection.FindAll(PredicateCache.Instance.IsNonSkillCard);
			this.remainingCount = list.Count + 0;
			this._collectCountHint.text = string.Format("Ⅴ", this.remainingCount);
			ObjectUtil.SetActive(this._collectCountHint.transform.parent.gameObject, false);
			base.StartCoroutine(this.UnitCollectRoutine(data));
		}

		protected void OnSkipFrame()
		{
		}

		/// <summary>
		/// Shows the ready hint and the end hint's panel, and activates every item slot except
		/// index 0.
		/// </summary>
		protected override void RegisterHandlers2()
		{
			ObjectUtil.SetActive(this._readyHint.gameObject, true);
			ObjectUtil.SetActive(this._endHint.transform.parent.gameObject, true);
			RawImage[] itemSlots = this._itemSlots;
			for (int i = 1; i < itemSlots.Length; i++)
			{
				ObjectUtil.SetActive(itemSlots[i].gameObject, true);
			}
		}

		/// <summary>
		/// Calls the same PlayCollectRoutine as RunCollectRoutine, so RefreshCollectGlow runs the
		/// same sequence as that path.
		/// </summary>
		private IEnumerator RunCollectRoutineAlt(object data)
		{
			return PlayCollectRoutine(data);
		}
	}
}
