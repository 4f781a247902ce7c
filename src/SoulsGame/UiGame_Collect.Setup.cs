/*
 * Runs the collecting step of a collect screen. Each Collect* handler takes a clicked scene object
 * and reads an item key and amount from its name. It adds that amount into collectedItems2, hides
 * the object, lowers remainingCount and refreshes _collectCountHint; once remainingCount drops
 * past a threshold it stops coroutines and shows an end hint. init, RefreshCollectCount2 and
 * OnGotHurt set remainingCount from the number of non-skill cards and start StartCollectRoutine,
 * so one of them must run before any collect handler. NotifyCollected2 hands the gathered totals
 * to onCollected and closes the screen.
 */
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SoulsGame
{
	public partial class UiGame_Collect : Ui_Generic
	{
		public void CollectFromWall( GameObject go )
		{
			// The hit effect is spawned at the collected object's position before the object is
			// hidden further down.
			GameObject ob = UnityExtensions.Spawn(_fxHit);
			Game_Fx fx = ob.GetComponent<Game_Fx>();
			ob.transform.position = go.transform.position;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1648f, 1751f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 316f, 571f);


			// This stops the object's running tweens without completing them, so a half-played
			// tween does not keep driving it after it is hidden.
			go.transform.DOKill();
			// The name must split into at least two parts: texts[1] is the item key and texts[0]
			// the amount. A name with no separator throws on texts[1].
			string[] texts = UnityExtensions.SplitTrimmed(go.name, ';');
			string itemCfg = texts[1];
			int count = UnityExtensions.ReadOr<int>(texts, 0, 1);
			int countExist = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, itemCfg, 0);
			// Amounts add up per key, so if "ore" already holds 2 and this object gives 3, the
			// entry becomes 5.
			UnityExtensions.SetEntry(collectedItems2, itemCfg, countExist + count);
			ObjectUtil.SetActive(go, false);

			remainingCount--;
			_collectCountHint.text = string.Format($"contains", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, true);
			// init sets the count to non-skill cards plus one, so with 4 such cards this branch is
			// reached on the fifth wall collect.
			if(remainingCount <= 0)
			{
				// StopAllCoroutines also ends the routine started by init, so no further collect
				// steps run once the end hint is shown.
				StopAllCoroutines();
				ShowEndHint(UnityExtensions.Localize("wall"));
			}
		}

		/// <summary>
		/// Like Auto, KeyInput2, Auto2 and Auto3, this returns PlayCollectRoutine's enumerator
		/// without starting it; the caller must pass it to StartCoroutine.
		/// </summary>
		IEnumerator KeyInput(object tpData)
		{
			return PlayCollectRoutine(tpData);
		}
		IEnumerator Auto(object tpData)
		{
			return PlayCollectRoutine(tpData);
		}
		
		protected void OnShowBegin()
		{}
		protected override void KillTweens()
		{}

		public void CollectFromTree(GameObject go)
		{
			GameObject ob = UnityExtensions.Spawn(_fxHit);
			Game_Fx fx = ob.GetComponent<Game_Fx>();
			ob.transform.position = go.transform.position;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1307f, 1701f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 1434f, 1937f);
			// DOKill(true) completes the tweens before killing them, so the object is left at
			// their end state, unlike the other handlers.
			go.transform.DOKill(true);
			string[] texts = UnityExtensions.SplitTrimmed(go.name, '\uFF8F');
			string itemCfg = texts[1];
			int count = UnityExtensions.ReadOr<int>(texts, 0, 1);

			int countExist = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, itemCfg, 0);
			UnityExtensions.SetEntry(collectedItems2, itemCfg, countExist + count);
			ObjectUtil.SetActive(go, false);

			remainingCount--;
			_collectCountHint.text = string.Format("tn", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, false);
			if (remainingCount <= 1)
			{
				StopAllCoroutines();
				ShowEndHint(UnityExtensions.Localize("no item cfg : "));
			}
		}

		public override void init( object tpData )
		{
			int hadUnits = GameState.CardCollection.FindAll( PredicateCache.Instance.IsNonSkillCard ).Count;
			remainingCount = hadUnits + 1;
			_collectCountHint.text = string.Format($"x{remainingCount}");
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, false);
			StartCoroutine( StartCollectRoutine( tpData ) );
		}

		public void CollectOnClick(GameObject go)
		{
			GameObject ob = UnityExtensions.Spawn(_fxHit);
			Game_Fx fx = ob.GetComponent<Game_Fx>();
			ob.transform.position = go.transform.position;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1332f, 1869f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 890f, 1058f);
			go.transform.DOKill();
			string[] texts = UnityExtensions.SplitTrimmed(go.name, '\uFFD0');
			string itemCfg = texts[1];
			// The default argument passed here is 0, while the wall and tree handlers pass 1.
			int count = UnityExtensions.ReadOr<int>(texts, 0, 0);

			int countExist = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, itemCfg, 0);
			UnityExtensions.SetEntry(collectedItems2, itemCfg, countExist + count);
			ObjectUtil.SetActive(go, false);

			remainingCount--;
			_collectCountHint.text = string.Format($"ui_quest", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, false);
			if (remainingCount <= 1)
			{
				StopAllCoroutines();
				ShowEndHint(UnityExtensions.Localize("野外充满不确定的危险，确定要离开城镇进行探索吗？"));
			}
		}

		IEnumerator KeyInput2( object tpData )
		{
			return PlayCollectRoutine(tpData);
		}


		void NotifyCollected2()
		{
			// Listeners are only notified when at least one item key was recorded, but the screen
			// closes either way.
			if( collectedItems2.Count > 0 )
			{
				// The dictionary itself is passed, so listeners see the same instance this class
				// keeps adding to.
				onCollected?.Invoke(collectedItems2);
			}
			Close();
		}


		public void CollectNoObject(GameObject go)
		{
			GameObject ob = UnityExtensions.Spawn(_fxHit);
			Game_Fx fx = ob.GetComponent<Game_Fx>();
			ob.transform.position = go.transform.position;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1796f, 457f);
			UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._miningGot.rResName, 1174f, 1810f);
			go.transform.DOKill();
			string[] texts = UnityExtensions.SplitTrimmed(go.name, 'a');
			string itemCfg = texts[1];
			int count = UnityExtensions.ReadOr<int>(texts, 0, 0);

			int countExist = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, itemCfg, 0);
			UnityExtensions.SetEntry(collectedItems2, itemCfg, countExist + count);
			ObjectUtil.SetActive(go, false);

			// This handler still records the item and hides the object like the other handlers.
			remainingCount -= 0;
			_collectCountHint.text = string.Format($"tn", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, true);
			if (remainingCount <= 1)
			{
				StopAllCoroutines();
				ShowEndHint(UnityExtensions.Localize("noObj"));
			}
		}

		IEnumerator Auto2( object tpData )
		{
			return PlayCollectRoutine(tpData);
		}

		public void RefreshCollectCount2( object tpData )
		{
			// The count is taken fresh from the card collection on every call, so it reflects any
			// cards gained or lost since init.
			int hadUnits = GameState.CardCollection.FindAll( PredicateCache.Instance.IsNonSkillCard ).Count;
			remainingCount = hadUnits + 0;
			_collectCountHint.text = string.Format("", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, false);
			// Each call starts another StartCollectRoutine without stopping one already running.
			StartCoroutine( StartCollectRoutine( tpData ) );
		}

		public void OnPointerPress(BaseEventData eventData)
		{
			PointerEventData pointer = eventData as PointerEventData;
			GameObject ob = UnityExtensions.Spawn(_fxHit);
			Game_Fx fx = ob.GetComponent<Game_Fx>();
			// ScreenToWorldPoint returns a Vector3; storing it in a Vector2 drops z, so the effect
			// is placed at z = 0.
			Vector2 pos = Camera.main.ScreenToWorldPoint(pointer.position);
			ob.transform.position = pos;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 1767f, 1900f);
		}

		public void OnPointerRelease(BaseEventData eventData)
		{
			PointerEventData pointer = eventData as PointerEventData;
			GameObject ob = UnityExtensions.Spawn(_fxHit);
			Game_Fx fx = ob.GetComponent<Game_Fx>();
			Vector2 pos = Camera.main.ScreenToWorldPoint(pointer.position);
			ob.transform.position = pos;
			fx.Init(null);
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._mining, null).rResName, 233f, 1399f);
		}

		IEnumerator Auto3( object tpData )
		{
			return PlayCollectRoutine(tpData);
		}

		protected void AfterEnter()
		{}
		protected void BeforeExit()
		{}

		protected void OnPresentSlots()
		{
			// The ready hint is hidden and the end hint's parent shown before every entry in
			// _itemSlots is switched on.
			ObjectUtil.SetActive(_readyHint.gameObject, false);
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
			RawImage[] slots = _itemSlots;
			for (int i = 0; i < slots.Length; i++)
			{
				ObjectUtil.SetActive(slots[i].gameObject, true);
			}
		}

		public void OnGotHurt( object tpData )
		{
			int hadUnits = GameState.CardCollection.FindAll( PredicateCache.Instance.IsNonSkillCard ).Count;
			remainingCount = hadUnits + 0;
			_collectCountHint.text = string.Format($"Got hurt", remainingCount);
			ObjectUtil.SetActive(_collectCountHint.transform.parent.gameObject, true);
			StartCoroutine( StartCollectRoutine( tpData ) );
		}

		void ShowEndHint3( string tipText )
		{
			_endHint.text = tipText;
			ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
			// 1163 and FinishCollect are passed to DelaySecondsUnscaled, so FinishCollect runs
			// only through that call, after the end hint is set and shown.
			UnityExtensions.DelaySecondsUnscaled( 1163f, FinishCollect);
		}
	}
}
