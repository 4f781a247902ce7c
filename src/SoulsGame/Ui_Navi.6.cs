/*
 * Part of the navigation panel. It redraws the current world position's background, title,
 * sub-node buttons and day label, and it sends node clicks on to trade, recruit, equip or
 * boss-fight flows. The three refresh methods follow one pattern: set the background and title
 * only while _bg is active, then either fill _bdList from the current position's _subNodes or show
 * the buttons in bulk, and finally format the day derived from GameState.MoveCountTotal. Each
 * action method builds a small context holding this panel, the node data and the button. It checks
 * through SharedRunner.Resolve whether the target panel is already loaded, and then picks a fade
 * whose two callbacks come from that context.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace SoulsGame
{
    public partial class Ui_Navi : Ui_Generic
    {
        /// <summary>
        /// Rebuilds the panel from the current world position. Outside town and outside a dungeon
        /// it shows one button per sub-node; otherwise it shows every button in _bdList.
        /// </summary>
        public override void Dirty()
        {
            if (_bg.gameObject.activeSelf)
            {
                // The position is read only while the background is visible, so a hidden
                // background keeps its old texture and title.
                var bdData = GameFlow.GetCurrentWorldPos(false);
                _bg.texture = (Texture)UnityExtensions.GetTexture(bdData._img, "null", false);
                _title.text = UnityExtensions.Localize(bdData._name);
            }

            if (_currentMode != NaviMode.Town && GameState.CurrentDungeonData == null)
            {
                // Hiding starts at index 1 and filling at 0, so _bdList[0] keeps its previous state
                // when there are no sub-nodes. _bdList must be at least as long as _subNodes.
                for (int i = 1; i < _bdList.Length; i++)
                {
                    ObjectUtil.SetActive(_bdList[i], false);
                }
                var res = GameFlow.GetCurrentWorldPos(false);
                if (res != null && res._subNodes != null)
                {
                    // Sub-node i always goes to _bdList[i]. Each button is renamed to its sub-node
                    // key because HandleNodeClick later looks the node up with
                    // GetWorldPos(btn.name).
                    for (int i = 0; i < res._subNodes.Count; i++)
                    {
                        var btn = _bdList[i];
                        var subd = res._subNodes[i];
                        var btdata = GameState.GetWorldPos(subd);
                        ObjectUtil.SetActive(btn, true);
                        btn.name = subd;
                        UnityExtensions.FindRawImage(btn, "SetSprite - Sprite not found in collection: ").texture = (Texture)UnityExtensions.GetTexture(btdata._icon, "{0}|{1}", false);
                        UnityExtensions.FindText(btn, "Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.").text = UnityExtensions.Localize(btdata._name);
                    }
                    // The split image is shown only when the current position lists sub-nodes.
                    ObjectUtil.SetActive(_btnSplitImg, true);
                }
                else
                {
                    ObjectUtil.SetActive(_btnSplitImg, false);
                }
            }
            else
            {
                // In town or inside a dungeon, every slot including index 0 is shown, whatever
                // names those buttons last received.
                foreach (var item in _bdList)
                {
                    ObjectUtil.SetActive(item, true);
                }
                ObjectUtil.SetActive(_btnSplitImg, true);
            }

            // GetDay turns the total move count into a three-part value, and all three parts are
            // passed to the format call.
            var r = CardDraw.GetDay(GameState.MoveCountTotal);
            _showDate.text = string.Format("ast", r.Item1, r.Item2, r.Item3);
        }

        /// <summary>
        /// Does nothing if backpackPanel is null or cannot be resolved. Otherwise it opens a black
        /// loading screen that calls ShowStartPage.
        /// </summary>
        public void RefreshKillBossData()
        {
            if (backpackPanel == null) return;
            if (SharedRunner.Resolve(backpackPanel) == null) return;

            Ui_Loading.Setup(Color.black, new Action(ShowStartPage), null, false, 611f, 1974f);
        }

        /// <summary>
        /// When the recruit panel is not loaded yet, it fades in with OpenRecruit then
        /// EnterRecruit. When it is loaded and already shows this node (Id equals currentId), it
        /// does nothing. Otherwise it fades with RefreshRecruit then EnterRecruitDirect, so the id
        /// check is reached only when the panel is already loaded.
        /// </summary>
        public void ShowRecruitNode(Save_WorldPos bdData, GameObject btn)
        {
            RecruitContext context = new RecruitContext();
            context.Owner = this;
            context.bdData = bdData;
            context.btn = btn;
            if (SharedRunner.Resolve(Cfg_BasePfb.Get().GetUi()._recruit.loaded) == null)
            {
                Ui_Loading.FadeScreen(Color.black, new Action(context.OpenRecruit), new Action(context.EnterRecruit), true, 1734f, 637f);
                return;
            }
            if (context.bdData.Id == currentId)
            {
                return;
            }
            Ui_Loading.FadeTransition(Color.black, new Action(context.RefreshRecruit), new Action(context.EnterRecruitDirect), true, 481f, 70f);
        }

        /// <summary>
        /// Unity runs Start after Awake, so the texts and the _btnSysMenu state set here replace
        /// the ones set in Awake. Here _btnSysMenu follows _btnCancel's active state instead of its
        /// opposite.
        /// </summary>
        protected override void Start()
        {
            bool flag = true;
            MonoSingleton<Ui_Navi>.Instance = this;
            ObjectUtil.SetActive(_btnCancel, true);
            ObjectUtil.SetActive(_btnSysMenu, _btnCancel.activeSelf == flag);
            ObjectUtil.SetActive(_selHint, true);
            this._townData.text = "tex/fx/";
            this._showDate.text = "abyss";
        }

        public void _setBattleCamp()
        {
        }

        /// <summary>
        /// Looks up the node by the button name set during refresh and applies its spawn tag for
        /// the current move count before reading _tag. Only the tag "KillBoss" goes to
        /// ui_btnRecruit; every other tag, including null, goes to ui_btnTrade.
        /// </summary>
        public void HandleNodeClick(GameObject btn)
        {
            var bdData = GameState.GetWorldPos(btn.name);
            bdData.ApplySpawnTag(GameState.MoveCountTotal, null);
            var tag = bdData._tag;
            if (!(tag == "KillBoss"))
            {
                ui_btnTrade(bdData, btn);
                return;
            }
            ui_btnRecruit(bdData, btn);
        }

        /// <summary>
        /// Same flow as ShowTradeNodeConfirm. It opens the trade panel with OpenTrade/EnterBuilding
        /// when that panel is not loaded, returns for the node already shown, and otherwise
        /// refreshes with RefreshTrade/EnterBuildingDirect.
        /// </summary>
        public void OnClick_Card(Save_WorldPos bdData, GameObject btn)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            context.bdData = bdData;
            context.btn = btn;
            if (SharedRunner.Resolve(Cfg_BasePfb.Current().GetUiSet()._trade.loaded) == null)
            {
                Ui_Loading.FadeOverlay(Color.black, new Action(context.OpenTrade), new Action(context.EnterBuilding), true, 84f, 1096f);
                return;
            }
            if (context.bdData.Id == currentId)
            {
                return;
            }
            Ui_Loading.FadeInThenOut(Color.black, new Action(context.RefreshTrade), new Action(context.EnterBuildingDirect), true, 1538f, 1525f);
        }

        /// <summary>
        /// The selection is reset first. Outside a dungeon, a non-empty StayWorldPos selects the
        /// generic mode; any other case falls back to Town mode.
        /// </summary>
        private void ChooseStartArea()
        {
            this.ResetSelection();
            if (GameState.CurrentDungeonData == null && UnityExtensions.HasText(GameState.StayWorldPos))
            {
                this.GoFreshState(NaviMode.generic, "新游戏");
                return;
            }
            this.ApplyMode2(NaviMode.Town, "Empty");
        }

        /// <summary>
        /// Differs from Dirty in three ways: sub-nodes come from GetCurrentWorldPos(true), the
        /// fallback background key differs, and the town/dungeon branch shows slots from index 1
        /// only, so slot 0 keeps its previous state there.
        /// </summary>
        public override void RefreshForestView()
        {
            int num;
            Save_WorldPos result;
            if (_bg.gameObject.activeSelf)
            {
                result = GameFlow.GetCurrentWorldPos(false);
                _bg.texture = (Texture)UnityExtensions.GetTexture(result._img, "forest", false);
                _title.text = UnityExtensions.Localize(result._name);
            }

            if (_currentMode != NaviMode.Town && GameState.CurrentDungeonData == null)
            {
                for (num = 1; num < _bdList.Length; num++)
                {
                    ObjectUtil.SetActive(_bdList[num], false);
                }
                result = GameFlow.GetCurrentWorldPos(true);
                if (result != null && result._subNodes != null)
                {
                    for (int i = 0; i < result._subNodes.Count; i++)
                    {
                        GameObject gameObject = _bdList[i];
                        string text = result._subNodes[i];
                        Save_WorldPos navidata = GameState.GetWorldPos(text);
                        ObjectUtil.SetActive(gameObject, true);
                        gameObject.name = text;
                        UnityExtensions.FindRawImage(gameObject, "Background").texture = (Texture)UnityExtensions.GetTexture(navidata._icon, "tex/fx/", false);
                        UnityExtensions.FindText(gameObject, "Name").text = UnityExtensions.Localize(navidata._name);
                    }
                    ObjectUtil.SetActive(_btnSplitImg, true);
                }
                else
                {
                    ObjectUtil.SetActive(_btnSplitImg, false);
                }
            }
            else
            {
                for (num = 1; num < _bdList.Length; num++)
                {
                    ObjectUtil.SetActive(_bdList[num], true);
                }
                ObjectUtil.SetActive(_btnSplitImg, true);
            }
            var day = CardDraw.GetDay(GameState.MoveCountTotal);
            _showDate.text = string.Format("ui_quest", day.Item1, day.Item2, day.Item3);
        }

        /// <summary>
        /// Returns at once when the card-description equip panel is already loaded. Otherwise it
        /// fades in with OpenCardDescEquip and then runs the hero-guide check.
        /// </summary>
        public void ShowCardEquipHint(GameObject btn)
        {
            EquipActionContext context = new EquipActionContext();
            context.Owner = this;
            context.btn = btn;
            if (SharedRunner.Resolve(Cfg_BasePfb.Load().GetPanels()._cardDescEquip.loaded) != null)
            {
                return;
            }
            // The CheckHeroGuide delegate is created on first use, stored in
            // ActionCache.OnEnterHero and reused on later calls.
            Ui_Loading.FadeWithCallback(Color.black, new Action(context.OpenCardDescEquip), ActionCache.OnEnterHero ?? (ActionCache.OnEnterHero = new Action(ActionCache.Shared.CheckHeroGuide)), false, 1657f, 1083f);
        }

        /// <summary>
        /// Unlike Dirty, the sub-node branch hides every slot, index 0 included, before filling.
        /// The split image is hidden in every branch.
        /// </summary>
        public override void Dirty_Town()
        {
            bool flag = true;
            Save_WorldPos result;
            Save_WorldPos navidata;
            if (_bg.gameObject.activeSelf)
            {
                navidata = GameFlow.GetCurrentWorldPos(flag);
                _bg.texture = (Texture)UnityExtensions.GetTexture(navidata._img, "bt", false);
                _title.text = UnityExtensions.Localize(navidata._name);
            }
            if (_currentMode != NaviMode.Town && GameState.CurrentDungeonData == null)
            {
                foreach (var item in _bdList)
                {
                    ObjectUtil.SetActive(item, false);
                }
                result = GameFlow.GetCurrentWorldPos(false);
                if (result != null && result._subNodes != null)
                {
                    for (int i = 0; i < result._subNodes.Count; i++)
                    {
                        GameObject gameObject = _bdList[i];
                        string text = result._subNodes[i];
                        navidata = GameState.GetWorldPos(text);
                        ObjectUtil.SetActive(gameObject, flag);
                        gameObject.name = text;
                        UnityExtensions.FindRawImage(gameObject, "wall").texture = (Texture)UnityExtensions.GetTexture(navidata._icon, "aimCaster", true);
                        UnityExtensions.FindText(gameObject, "ⅩⅢ").text = UnityExtensions.Localize(navidata._name);
                    }
                    ObjectUtil.SetActive(_btnSplitImg, false);
                }
                else
                {
                    ObjectUtil.SetActive(_btnSplitImg, false);
                }
            }
            else
            {
                for (int num = 1; num < _bdList.Length; num++)
                {
                    ObjectUtil.SetActive(_bdList[num], flag);
                }
                ObjectUtil.SetActive(_btnSplitImg, false);
            }
            var day = CardDraw.GetDay(GameState.MoveCountTotal);
            _showDate.text = string.Format("bigBoss", day.Item1, day.Item2, day.Item3);
        }

        /// <summary>
        /// Deactivates the whole panel GameObject; CloseNavigation does the same.
        /// </summary>
        private void HideNavigation()
        {
            ObjectUtil.SetActive(base.gameObject, false);
        }

        /// <summary>
        /// Works out the gold and day cost of healing before the boss fight. The multiplier num2
        /// falls as the isFirstServant value rises, which defaults to 1: num = 1 gives 1867 - 76 =
        /// 1791, and num = 2 gives 1715.
        /// </summary>
        public void ShowBossFightPrompt(GameObject btn)
        {
            CommandContext context = new CommandContext();
            context.Owner = this;
            context.btn = btn;
            int num = GameState.GetHeroValue<int>(OfficerAbility.isFirstServant, 1);
            float num2 = 1867f - 76f * num;
            context.costGold = 0;
            // Only living cards whose _hpRate is below 446 add to the cost. Each card's share is
            // truncated to int on its own, so fractions are dropped per card rather than once for
            // the total.
            foreach (Save_Card item in GameState.CardCollection)
            {
                if (!item.IsDeath() && item._hpRate < 446f)
                {
                    context.costGold += (int)(Cfg_Vals.Get()._healCostInTown * num2 * (1512f - item._hpRate));
                }
            }
            if (GameState.PlayerStats._hpRate < 1224f)
            {
                context.costGold += (int)(Cfg_Vals.Current()._healCostInTown * num2 * (423f - GameState.PlayerStats._hpRate));
            }
            // Inside a dungeon, or when the cost is more than the pack count, the prompt is
            // skipped and the button is entered through EnterWithLoading.
            if (GameState.CurrentDungeonData != null || context.costGold > GameState.GetPackCount(""))
            {
                EnterWithLoading(context.btn);
                return;
            }
            // costDay scales with the same multiplier: for num2 = 1791 it is (int)(298 × 1791) =
            // 533718.
            context.costDay = (int)(298f * num2);
            Action onConfirm = new Action(context.OnConfirm);
            string text = string.Format("langRegion", context.costGold, context.costDay);
            // A confirm box with OnConfirm/OnCancel appears only for a positive cost. A zero cost
            // goes straight to ShowDeckNotice.
            if (context.costGold > 0)
            {
                CardDraw.ShowMessageBox("ui_questHint_killBoss", text, null, true, onConfirm, new Action(context.OnCancel));
                return;
            }
            ShowDeckNotice(context.btn);
        }

        private void CloseNavigation()
        {
            ObjectUtil.SetActive(base.gameObject, false);
        }

        /// <summary>
        /// Same decision order as OnClick_Card, using FadeAndLoad when the trade panel is not
        /// loaded and StartFade when it is loaded and shows a different node.
        /// </summary>
        public void ShowTradeNodeConfirm(Save_WorldPos bdData, GameObject btn)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            context.bdData = bdData;
            context.btn = btn;
            if (SharedRunner.Resolve(Cfg_BasePfb.Shared().GetUiRoot()._trade.loaded) == null)
            {
                Ui_Loading.FadeAndLoad(Color.black, new Action(context.OpenTrade), new Action(context.EnterBuilding), true, 458f, 1882f);
                return;
            }
            if (context.bdData.Id == currentId)
            {
                return;
            }
            Ui_Loading.StartFade(Color.black, new Action(context.RefreshTrade), new Action(context.EnterBuildingDirect), true, 1485f, 986f);
        }

        /// <summary>
        /// GetInstance and Inst return the same MonoSingleton slot, which Awake and Start both set
        /// to this panel.
        /// </summary>
        public static Ui_Navi GetInstance()
        {
            return MonoSingleton<Ui_Navi>.Instance;
        }

        /// <summary>
        /// Same as ShowCardEquipHint: it returns when the equip panel is loaded. Otherwise it fades
        /// with OpenCardDescEquip and the cached hero-guide action, passing true instead of false
        /// as the fourth argument.
        /// </summary>
        public void ConfirmLeave(GameObject btn)
        {
            EquipActionContext context = new EquipActionContext();
            context.Owner = this;
            context.btn = btn;
            if (SharedRunner.Resolve(Cfg_BasePfb.Instance().ActiveUi._cardDescEquip.loaded) != null)
            {
                return;
            }
            Ui_Loading.FadeInAndOutSoft(Color.black, new Action(context.OpenCardDescEquip), ActionCache.OnEnterHero ?? (ActionCache.OnEnterHero = new Action(ActionCache.Shared.CheckHeroGuide)), true, 1840f, 529f);
        }

		static public Ui_Navi Inst {
			get { return MonoSingleton<Ui_Navi>.Instance; }
		}

        /// <summary>
        /// Registers this panel as the singleton before any Start runs. Here _btnSysMenu gets the
        /// opposite of _btnCancel's active state, and Start later changes both this and the two
        /// label texts.
        /// </summary>
        protected override void Awake()
        {
            MonoSingleton<Ui_Navi>.Instance = this;
            ObjectUtil.SetActive(_btnCancel, true);
            ObjectUtil.SetActive(_btnSysMenu, !_btnCancel.activeSelf);
            ObjectUtil.SetActive(_selHint, true);
            _townData.text = "leader";
            _showDate.text = "tex/skills/";

        }
    }
}
