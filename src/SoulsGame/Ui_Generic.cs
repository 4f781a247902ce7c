/*
 * A Unity base panel that, on creation, attaches its canvas to the main camera, runs a setup hook
 * and registers itself under a name key in a static registry shared by all panels. Showing the
 * panel calls OnShow, and destroying it removes its key from the registry. getUi and GetUiByKey
 * look panels up by that key. Close and Hide run their hooks and then destroy the object. Most
 * other virtual methods are empty and are overridden per screen.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public class Ui_Generic : Game_Cell
	{
		/// <summary>
		/// One registry for every panel type; 16 is only the starting capacity, so it grows as more
		/// panels register.
		/// </summary>
		public static Dictionary<string, Ui_Generic> UiByName = new Dictionary<string, Ui_Generic>(16);

		protected void Awake()
		{
			// The object must carry a Canvas; if it does not, GetComponent gives null and the next
			// line throws.
			Canvas canvas = base.GetComponent<Canvas>();
			canvas.worldCamera = Camera.main;
			// In screen-space-camera mode this puts the canvas one unit in front of the camera.
			canvas.planeDistance = 1f;
			// Setup runs before registration, so getUi cannot find this panel from inside
			// OnSetupBase.
			OnSetupBase();
			// Awake and OnDestroy must build the key the same way or the entry is never removed.
			// The mobile suffix "_m" is removed: "Bag_m(Clone)" becomes "Bag", "ui_msgBox" stays.
			// A later panel with the same key replaces the earlier entry.
			UiByName[UiKey(base.name)] = this;
		}

		static string UiKey(string name)
		{
			string text = name.Replace("(Clone)", "");
			// Only one trailing "_m" is stripped: "Bag_m_m" becomes "Bag_m".
			return text.EndsWith("_m") ? text.Substring(0, text.Length - 2) : text;
		}

		protected void OnEnable()
		{
			// Each time the panel shows (created active or activated again), its screen updates
			// what it shows.
			OnShow();
		}

		protected void OnDestroy()
		{
			// This removes whatever panel holds the key, even one that replaced this panel in
			// Awake.
			UiByName.Remove(UiKey(base.name));
		}

		public virtual void init(object data)
		{
		}

		public virtual void refresh()
		{
		}

		public virtual void ui_destroy()
		{
			// Tweens are stopped before the object goes; Close and Hide skip this.
			KillTweens();
			ObjectUtil.SafeDestroy(base.gameObject);
		}

		public virtual void Close()
		{
			// The closing hook runs while the object still exists.
			OnClosing();
			ObjectUtil.SafeDestroy(base.gameObject);
		}

		public virtual void Hide()
		{
			OnHiding();
			ObjectUtil.SafeDestroy(base.gameObject);
		}

		public void PlayUiSound(AudioClip clip)
		{
			UnityExtensions.PlaySound(clip, -1f, 1f);
		}

		public void ui_showTip(Ex_DataComp data)
		{
			string msg = UnityExtensions.Localize(data.getData(0, "ui_hintClick"));
			Vector4 position = data.transform.position;
			// Converting to Vector4 gives w = 0, which is then replaced by the component's second
			// value, so one argument carries both position and that number.
			position.w = data.getData(1, 4f);
			CardDraw.ShowFloatTip(msg, position, true);
		}

		public void ui_hideTip()
		{
			// Empty text, zero position and false turn the shared float tip off.
			CardDraw.ShowFloatTip("", Vector3.zero, false);
		}

		protected virtual void OnSetupBase()
		{
		}

		protected virtual void OnCollectBase()
		{
		}

		protected virtual void OnAwakeBase2()
		{
		}

		public virtual void OnShow()
		{
		}

		protected virtual void OnHide3()
		{
		}

		protected virtual void SetupOptionHandlers()
		{
		}

		protected virtual void OnShow2()
		{
		}

		protected virtual void LoadFormattedCards()
		{
		}

		protected virtual void ShowSelfMessage()
		{
		}

		protected virtual void PlayEnterAnimation()
		{
		}

		protected virtual void OnClose2()
		{
		}

		public virtual void ShowBlockState(object data)
		{
		}

		public virtual void SetGuideData(object data)
		{
		}

		protected virtual void ShowSlots2()
		{
		}

		public virtual void ShowCardSkin(object data)
		{
		}

		protected virtual void OnPrepare()
		{
		}

		protected virtual void OnSceneHook08()
		{
		}

		protected virtual void OnExitPanel()
		{
		}

		protected virtual void InitializeSlots()
		{
		}

		public virtual void PrayStateUpdate22(object data)
		{
		}

		protected virtual void KillTweens()
		{
		}

		public virtual void Refresh3()
		{
		}

		public virtual void RefreshOneKeyCards(object data)
		{
		}

		public virtual void ApplyChestData(object data)
		{
		}

		public virtual void RefreshAll()
		{
		}

		protected virtual void SetupEnemyHandlers()
		{
		}

		public virtual void RefreshCollectProgress(object data)
		{
		}

		protected virtual void OnResumeCamp()
		{
		}

		protected virtual void OnSceneHook10()
		{
		}

		public virtual void RefreshItemSlots()
		{
		}

		public virtual void RefreshStorageView()
		{
		}

		public virtual void OnRefresh()
		{
		}

		public virtual void ApplyViewData04(object data)
		{
		}

		protected virtual void KillTweensAndSnap()
		{
		}

		protected virtual void OnHide()
		{
		}

		protected virtual void RegisterHandlers2()
		{
		}

		protected virtual void OnClosing()
		{
		}

		protected virtual void OnHiding()
		{
		}

		public Ui_Generic()
		{
		}

		/// <summary>
		/// Keys are the stripped form from UiKey; a missing key returns null because TryGetValue
		/// leaves the out value at default.
		/// </summary>
		public static Ui_Generic getUi(string elementName)
		{
			Ui_Generic value;
			UiByName.TryGetValue(elementName, out value);
			return value;
		}

		/// <summary>
		/// Does the same lookup as getUi.
		/// </summary>
		public static Ui_Generic GetUiByKey(string elementName)
		{
			Ui_Generic value;
			UiByName.TryGetValue(elementName, out value);
			return value;
		}
	}
}
