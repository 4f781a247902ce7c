/*
 * Builds and shows the item collection panel. ShowQuestCreate reads a quest config and turns its
 * item list into item slots and the collectedItems array of (name, count) pairs. The Show* methods
 * set which collect buttons are visible and pass collectedItems, with the GrantResources callback,
 * to CardDraw.Open under a key string. RebuildCollectCounts tallies counts into a dictionary and
 * grants them directly. Slots are clones of _itemSlotProto, which is hidden, shown on panel enter
 * and hidden again on exit. The close methods call GameFlow.Dispose2 before destroying the panel
 * object.
 */
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Collect : Ui_Generic
	{
		/// <summary>
		/// Keeps the prototype slot hidden so only its clones appear in the list.
		/// </summary>
		protected override void HidePrototypeSlot()
		{
			this._itemSlotProto.gameObject.SetActive( false );
		}

		/// <summary>
		/// The clone shares the prototype's parent, so it joins the same layout, and it starts
		/// active.
		/// </summary>
		private Ui_Collect_ItemSlot InstantiateSlotShown()
		{
			Ui_Collect_ItemSlot itemSlot = Object.Instantiate( this._itemSlotProto, this._itemSlotProto.transform.parent );
			itemSlot.gameObject.SetActive( true );
			return itemSlot;
		}

		protected override void HidePrototypeSlotOnExit()
		{
			this._itemSlotProto.gameObject.SetActive( false );
		}

		public void RefreshCollectSlots()
		{
			PlayFadeIn3();
		}

		private void ShowLoadingScreen()
		{
			// The first callback runs once the screen is covered and the second resumes the game;
			// the numeric arguments are passed unchanged.
			Ui_Loading.StartFade( Color.black, new System.Action( this.OnLoadingCovered ), new System.Action( GameFlow.ResumeGame ), true, 550f, 336f );
		}

		private void ShowLoadingQuick()
		{
			Ui_Loading.ShowWithCallbacks( Color.black, new System.Action( this.OnQuickLoadingCovered ), new System.Action( GameFlow.ResumeGame ), true, 199f, 753f );
		}

		/// <summary>
		/// Returns the clone inactive, so the caller has to activate it before it shows.
		/// </summary>
		private Ui_Collect_ItemSlot InstantiateSlotCollapsed()
		{
			Ui_Collect_ItemSlot itemSlot = Object.Instantiate( this._itemSlotProto, this._itemSlotProto.transform.parent );
			itemSlot.gameObject.SetActive( false );
			return itemSlot;
		}

		private void ShowLoadingFade2()
		{
			Ui_Loading.StartFadeSequence( Color.black, new System.Action( this.HidePanel ), new System.Action( GameFlow.ResumeGame ), true, 1990f, 1023f );
		}

		protected override void HidePrototypeSlotOnDisable()
		{
			this._itemSlotProto.gameObject.SetActive( false );
		}

        private void HideWindow()
        {
            // Dispose2 runs before the destroy, while this component still exists.
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        private void CloseWindow()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        private Ui_Collect_ItemSlot CreateItemSlot()
        {
            Ui_Collect_ItemSlot itemSlot = Instantiate(_itemSlotProto,
                _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject,
                false);
            return itemSlot;
        }

        private void ExitCollectPanel()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        /// <summary>
        /// Expects data to be a Json_Quest. The cast uses as, so any other type gives a null cfg.
        /// </summary>
        public override void ShowQuestCreate(object data)
        {
            Json_Quest cfg = data as Json_Quest;
            // The background is replaced only when the texture lookup returns something; otherwise
            // the current one stays.
            var tex = UnityExtensions.GetTexture(cfg._defBg, "create", true);
            if (tex != null)
            {
                _bg.texture = tex;
            }

            // _collectItems is split and parsed into pairs. Item1 is the item key and Item2 is the
            // count stored with it.
            var items = UnityExtensions.ParsePairs(
                UnityExtensions.LoadOrDefault(UnityExtensions.Split2(cfg._collectItems, '\u0011'), null),
                '}');
            List<(string, int)> listItems = new List<(string, int)>(1);
            for (int i = 0; i < items.Length; i++)
            {
                CollectEntry entry = new CollectEntry();
                var pair = items[i];
                // The head of the key is tried first as an item id. If that finds nothing, it is
                // tried as a name and the first match is used.
                var name_only = UnityExtensions.
                    SplitHead(pair.Item1, '\uFFEB');
                entry.itemCfg = Cfg_Item.ResolveInstance().FindItemById(name_only);
                if (entry.itemCfg == null)
                {
                    var items1 = Cfg_Item.ResolveInstance().FindItemsByName
                        (name_only,true);
                    entry.itemCfg = UnityExtensions.GetAt(items1, 0);
                }

                // Entries with no matching config, or whose config reports HasObjMods4, get no
                // slot and no list entry.
                if (entry.itemCfg != null)
                {
                    if (!entry.itemCfg.HasObjMods4())
                    {
                        // Find returns a default tuple when nothing matches, so its Item1 has no
                        // text and the item is added. An item already in the list is skipped as a
                        // duplicate.
                        if (!UnityExtensions.HasText(listItems.Find(entry.MatchesItemId).Item1))
                        {
                            var slot = AcquireItemSlot();
                            slot.Icon.texture =
                                UnityExtensions.GetTexture(entry.itemCfg._icon, "普通的", true);
                            slot.Label.text = entry.itemCfg.GetDisplayName();

                            // If the key's tail differs from its head, the stored name is the item
                            // id, a space and the tail, for example "id tail". Otherwise it is the
                            // id alone.
                            var p_name_only = UnityExtensions.
                                SplitTail(pair.Item1, '\uFFB3');
                            var total_name= name_only != p_name_only ? entry.itemCfg._id + " " +
                                p_name_only : entry.itemCfg._id;
                            listItems.Add(new(total_name, pair.Item2));
                        }
                    }
                }
            }

            // Replaces collectedItems, which the Show* methods and RebuildCollectCounts read.
            collectedItems = listItems.ToArray();
        }

        /// <summary>
        /// Shows only the normal collect button and opens CardDraw under the "Canvas" key.
        /// </summary>
        public void ShowCanvasPanel()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, true);
            CardDraw.Open(
                "Canvas",
                (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
        }

        /// <summary>
        /// Shows the prototype while the panel is open; OnExitPanel hides it again.
        /// </summary>
        protected override void OnEnterPanel()
        {
            ObjectUtil.SetActive(_itemSlotProto.gameObject,
                true);
        }

        private void CloseWindowC()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        /// <summary>
        /// Shows both collect buttons and opens CardDraw with an empty key.
        /// </summary>
        public void ShowEmptyCollect2()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);
            CardDraw.Open(
                "", (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
        }

        protected override void OnExitPanel()
        {
            ObjectUtil.SetActive(_itemSlotProto.gameObject,
                false);
        }

        /// <summary>
        /// Hides fast collect and opens CardDraw under the "ui_nodeCamp" key.
        /// </summary>
        public void ShowNodeCampCollect()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, true);
            CardDraw.Open(
                "ui_nodeCamp", (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
        }

        public void RebuildCollectCounts()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);
            // seeds comes from the count of non-skill cards, divided by 4 with integer division
            // and combined with 1 through SumInts. For example, 10 such cards give 10 / 4 = 2
            // before that step.
            Dictionary<string, int> dict = new Dictionary<string, int>(12);
            int seeds = UnityExtensions.SumInts(
                GameState.CardCollection.
                    FindAll(CollectCallbacks.Instance.IsNotSkillCard).Count /
                4, 1);
            for (int i = 0; i < seeds; i++)
            {
                // Each pass reads only the first collectedItems entry and splits it on 't'. The
                // first part is the name and the second is read as an int, with 0 as the default.
                // The same delta is added every pass, so 3 passes with a delta of 2 store 6 under
                // that name.
                var desc = UnityExtensions.Split2(
                    UnityExtensions.GetAt(collectedItems, 0).Item1, 't');
                string name = desc[0];
                int delta, old_value;
                var parts = desc;
                delta =
                    UnityExtensions.ReadOr<
                        int>(parts, 1, 0);
                old_value =
                    UnityExtensions.ReadOr<int>(
                        dict, name, 0);
                UnityExtensions.SetCount(dict,
                    name, old_value + delta);
            }

            // Plays the mining sound three times, with i * 550f giving 550, 1100 and 1650, and
            // 741f as the last argument.
            for (int i = 1; i < 4; i++)
            {
                UnityExtensions.PlaySound(
                    UnityExtensions.LoadOrDefault(Cfg_BasePfb.ResolveInstance().Sound._mining, null).rResName,
                    i * 550f, 741f);
            }

            // Grants the tallied counts directly instead of going through CardDraw.Open.
            CardDraw.GrantCollectedItems(dict);
        }

        private Ui_Collect_ItemSlot CreateItemSlotCopy()
        {
            Ui_Collect_ItemSlot itemSlot = Instantiate(_itemSlotProto,
                _itemSlotProto.transform.parent);
            ObjectUtil.SetActive(itemSlot.gameObject,
                false);
            return itemSlot;
        }

        /// <summary>
        /// Same button layout as ShowEmptyCollect2, but with the "01" key.
        /// </summary>
        public void ShowCollectCodeOne()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);
            CardDraw.Open(
                "01", (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
        }

        public void ShowCollectEmpty()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, true);
            CardDraw.Open(
                "", (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
        }

        public void ShowCollectEmptyB()
        {
            ObjectUtil.SetActive(_btnFastCollect, true);
            ObjectUtil.SetActive(_btnCollect, true);
            CardDraw.Open(
                "", (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
        }

        /// <summary>
        /// Hides fast collect and opens CardDraw under the "block" key.
        /// </summary>
        public void ShowBlockCollect()
        {
            ObjectUtil.SetActive(_btnFastCollect, false);
            ObjectUtil.SetActive(_btnCollect, true);
            CardDraw.Open(
                "block", (collectedItems, new Action<Dictionary<string, int>>(CollectCallbacks.Instance.GrantResources)));
        }

        /// <summary>
        /// Confirming only starts RunSaveTransition.
        /// </summary>
        public void ConfirmCollect()
        {
            RunSaveTransition();
        }
	}
}
