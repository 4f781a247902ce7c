/*
 * Runs the town navigation's building actions: each nested context class captures the owning
 * Ui_Navi, the clicked button and any per-action data, so its instance method can be handed out as
 * a parameterless callback, as OpenQuestBoard does with Ui_Loading.colorInOut. The panel openers
 * share one sequence: close the current panel, record backpackPanel, get or create the panel
 * prefab through SharedRunner and init it, show the cancel button, set the subtitle, switch the
 * navi to building mode with a background, and move the selection hint onto the button.
 * ActionCache keeps static cached delegates plus callbacks that set the temp "bd" value and try
 * the "onEnterBd" story.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Navi : Ui_Generic
    {
        /// <summary>
        /// Mode passed to show; every panel opener in this file uses building.
        /// </summary>
        public enum NaviMode
        {
            generic,
            Town,
            building,
        }
        public static Ui_Navi Instance { get { return MonoSingleton<Ui_Navi>.Instance; } }

        /// <summary>
        /// Captures this and the button in an FxContext so the fade can call back into OpenQuest
        /// with both.
        /// </summary>
        public void OpenQuestBoard(GameObject btn) {
            FxContext context = new FxContext();
            context.Owner = this;
            context.btn = btn;
            // If SharedRunner already holds the quest panel, nothing happens, so a repeated click
            // starts no second fade.
            if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._quest.loaded) != null) {
                return;
            }

            // The EnterQuestBoard delegate is built on first use and kept in
            // ActionCache.OnEnterQuest, so later calls reuse the same delegate instead of
            // allocating a new one.
            Ui_Loading.colorInOut(Color.black, context.OpenQuest, ActionCache.OnEnterQuest ?? (ActionCache.OnEnterQuest = ActionCache.Shared.EnterQuestBoard), false, 394f, 731f);
        }

        /// <summary>
        /// Reactivates the navi's own game object.
        /// </summary>
        private void ShowSelf() {
            ObjectUtil.SetActive(gameObject, true);
        }

        private sealed class CommandContext
        {
            public int costGold;
            public int costDay;
            public Ui_Navi Owner;
            public GameObject btn;

            /// <summary>
            /// Gold is deducted by adding the negated cost: costGold 30 gives AddPack("gold", -30).
            /// The command string runs next, then costDay days pass, and the UI refresh comes last
            /// so it shows the new gold and day.
            /// </summary>
            internal void Rest()
            {
                GameState.AddPack("gold", -costGold);
                AudioPlayer.RunCmds("heal all 1.0 showUi, snd castHeal", false);
                GameFlow.PassDays(costDay);
                LayerUtil.RefreshUi("");
            }

            /// <summary>
            /// Only forwards the captured button to the owner's OpenDeckDirect.
            /// </summary>
            internal void OpenDeck()
            {
                Owner.OpenDeckDirect(btn);
            }
        }

        private sealed class DeckContext
        {
            public Ui_Navi Owner;
            public GameObject btn;

            internal void OpenDeck()
            {
                Owner.ClosePanel();
                // backpackPanel is set to the deck prefab reference before that panel is created
                // on the next line.
                Owner.backpackPanel = Cfg_BasePfb.Inst.ActiveUi._deck.loaded;
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._deck.loaded);
                ObjectUtil.SetActive(Owner._btnCancel, true);
                // The system menu mirrors the cancel button: it is shown only if cancel did not
                // end up active, and cancel was just activated.
                ObjectUtil.SetActive(Owner._btnSysMenu, !Owner._btnCancel.activeSelf);
                Owner._subTitle.text = "佣兵营地";
                Owner.show(NaviMode.building, "bg_deck");
                ObjectUtil.SetActive(Owner._selHint, true);
                // Unlike TradeContext, btn is used without a null check, so it must be set.
                Owner._selHint.transform.position = btn.transform.position;
            }
        }

        /// <summary>
        /// Shared supplies the target instance for the cached delegates; the static fields are
        /// filled by callers and hold no value until then.
        /// </summary>
        [System.Serializable]
        private sealed class ActionCache
        {
            public static readonly ActionCache Shared = new ActionCache();
            public static System.Action OnEnterDeck;
            public static System.Action OnEnterHero;
            public static System.Action OnEnterQuest;
            public static System.Predicate<Json_Quest> QuestFilter;
            public static System.Action OnEnterBuilding;
            public static System.Predicate<Save_Card> CardFilter;

            /// <summary>
            /// If the deck guide is not shown, the temp "bd" value is set to "deck" before the
            /// story is tried, so the story sees which building was entered. The skill check runs
            /// either way.
            /// </summary>
            internal void CheckDeckGuide()
            {
                if (!CardDraw.TryShowGuide("guide_deck"))
                {
                    GameState.SetData("temp", "bd", "deck");
                    CardDraw.TryShowStory("onEnterBd", null);
                }
                // The hero's battleSkill value defaults to -1, so with no stored value any skill
                // card count of 0 or more triggers the message; with 5 skill cards and a value of
                // 4, 5 > 4 shows it.
                if (CardDraw.CountSkillCards() > GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1))
                {
                    LayerUtil.ShowMessage("技能卡总数超出战技等级，将额外+1行动力消耗", default(Color), true);
                }
            }

            /// <summary>
            /// Same as CheckDeckGuide for "hero", without the skill-card check.
            /// </summary>
            internal void CheckHeroGuide()
            {
                if (!CardDraw.TryShowGuide("guide_hero"))
                {
                    GameState.SetData("temp", "bd", "hero");
                    CardDraw.TryShowStory("onEnterBd", null);
                }
            }

            /// <summary>
            /// Unlike the deck and hero versions, no guide is tried first; the story attempt always
            /// follows.
            /// </summary>
            internal void EnterQuestBoard()
            {
                GameState.SetData("temp", "bd", "quest");
                CardDraw.TryShowStory("onEnterBd", null);
            }

            internal void PickWildQuest()
            {
                List<Json_Quest> quests = Cfg_Quest.Inst.GetQuestsByTag("wild", false);
                // Drops quests whose condition commands fail and quests whose tag matches the
                // space-separated list "main wave"; the rest are candidates.
                quests.RemoveAll(val =>
                {
                    if (!AudioPlayer.CheckCmds(val._condition, true))
                    {
                        return true;
                    }
                    if (UnityExtensions.ContainsAnyToken(val._tag, "main wave", ' '))
                    {
                        return true;
                    }
                    return false;
                });
                // One quest is drawn from the remaining candidates, weighted by PickWeighted.
                Json_Quest picked = UnityExtensions.PickWeighted<Json_Quest>(quests, 1);
                quests.Remove(picked);
                Save_Quest quest = CardDraw.ToSaveQuest(picked);
                // The quest remembers the world position it was started from. It is stored as the
                // current quest before the dungeon starts; then the navi takes the map's mode.
                quest._from = GameState.StayWorldPos;
                // CurrentQuest is assigned before StartDungeon, so the dungeon start already sees
                // the new quest.
                GameState.CurrentQuest = quest;
                GameFlow.StartDungeon(quest._dungeon, quest);
                Ui_Navi.Inst.ShowStartPage();
            }

            /// <summary>
            /// True only for cards that are not skill cards and whose config tag matches the hero.
            /// </summary>
            internal bool IsHeroCard(Save_Card val)
            {
                return !val.rIsSkillCard && val.rObjCfg.rTagMatchHero;
            }
        }

        private sealed class EquipActionContext
        {
            public Ui_Navi Owner;
            public GameObject btn;

            internal void OpenEquip()
            {
                Owner.ClosePanel();
                // backpackPanel records the equipment description panel, while both the backpack
                // and that panel are created.
                Owner.backpackPanel = Cfg_BasePfb.Inst.ActiveUi._cardDescEquip.loaded;
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._cardDescEquip.loaded).GetComponent<Ui_Generic>().init(null);    // null : selData forbid rebuild
                ObjectUtil.SetActive(Owner._btnCancel, true);
                ObjectUtil.SetActive(Owner._btnSysMenu, !Owner._btnCancel.activeSelf);
                Owner._subTitle.text = "佣兵营地";
                Owner.show(NaviMode.building, "bg_deck");
                ObjectUtil.SetActive(Owner._selHint, true);
                Owner._selHint.transform.position = btn.transform.position;
            }
        }

        private sealed class HireContext
        {
            public int costGold;
            public int supplyAdd;
            public Ui_Navi Owner;
            public GameObject btn;

            /// <summary>
            /// With costGold 50 and supplyAdd 3: gold changes by -50, the command "addItem supply
            /// 3" runs, and a random coin clip plays before the UI refresh.
            /// </summary>
            internal void Buy()
            {
                GameState.AddPack("gold", -costGold);
                AudioPlayer.RunCmd($"addItem supply {supplyAdd}");
                UnityExtensions.PlaySound(UnityExtensions.RandomElement<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, -1f, 1f);
                LayerUtil.RefreshUi("");
            }

            internal void ShowQuest()
            {
                // Forwards the captured button to the owner's showQuest.
                Owner.showQuest(btn);
            }
        }

        private sealed class FxContext
        {
            public Ui_Navi Owner;
            public GameObject btn;

            internal void OpenQuest()
            {
                Owner.ClosePanel();
                Owner.backpackPanel = Cfg_BasePfb.Inst.ActiveUi._quest.loaded;
                // The quest panel is initialised with the world position the player stays at.
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._quest.loaded).GetComponent<Ui_Generic>().init(GameState.StayWorldPos);
                ObjectUtil.SetActive(Owner._btnCancel, true);
                ObjectUtil.SetActive(Owner._btnSysMenu, !Owner._btnCancel.activeSelf);
                Owner._subTitle.text = "冒险者公会";
                Owner.show(NaviMode.building, "bg_quest");
                ObjectUtil.SetActive(Owner._selHint, true);
                Owner._selHint.transform.position = btn.transform.position;
            }
        }

        private sealed class TradeContext
        {
            public Ui_Navi Owner;
            /// <summary>
            /// bdData supplies the Id given to the panel, the CfgId written as the temp "bd" value,
            /// the localized name and the background image.
            /// </summary>
            public Save_WorldPos bdData;
            public GameObject btn;

            internal void OpenTrade()
            {
                Owner.ClosePanel();
                Owner.backpackPanel = Cfg_BasePfb.Inst.ActiveUi._trade.loaded;
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded);
                // The backpack is created beside the trade panel, which is initialised with the
                // building's Id; currentId records the same Id on the owner.
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._trade.loaded).GetComponent<Ui_Generic>().init(bdData.Id);
                Owner.currentId = bdData.Id;
                ObjectUtil.SetActive(Owner._btnCancel, true);
                ObjectUtil.SetActive(Owner._btnSysMenu, !Owner._btnCancel.activeSelf);
                Owner._subTitle.text = UnityExtensions.Localize(bdData._name);
                Owner.show(NaviMode.building, bdData._img);
                ObjectUtil.SetActive(Owner._selHint, true);
                // btn may be null here; the hint is still activated but stays where it was.
                if (btn != null)
                {
                    Owner._selHint.transform.position = btn.transform.position;
                }
            }

            internal void EnterBuilding()
            {
                // If no "onEnterBd" story is shown for this building's CfgId, the cards matching
                // it are shown instead.
                GameState.SetData("temp", "bd", bdData.CfgId);
                if (!CardDraw.TryShowStory("onEnterBd", null))
                {
                    Owner.ShowMatchingCards(bdData.CfgId);
                }
            }

            internal void RefreshTrade()
            {
                // Refreshes descriptions, then re-inits the open trade panel without closing it or
                // toggling the cancel and menu buttons.
                CardDraw.RefreshDescriptions();
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._trade.loaded).GetComponent<Ui_Generic>().init(bdData.Id);
                Owner.currentId = bdData.Id;
                Owner._subTitle.text = UnityExtensions.Localize(bdData._name);
                Owner.show(NaviMode.building, bdData._img);
                ObjectUtil.SetActive(Owner._selHint, true);
                if (btn != null)
                {
                    Owner._selHint.transform.position = btn.transform.position;
                }
            }

            internal void EnterBuildingDirect()
            {
                // Same body as EnterBuilding.
                GameState.SetData("temp", "bd", bdData.CfgId);
                if (!CardDraw.TryShowStory("onEnterBd", null))
                {
                    Owner.ShowMatchingCards(bdData.CfgId);
                }
            }
        }

        /// <summary>
        /// Mirrors TradeContext for the recruit panel, but creates no backpack and needs a non-null
        /// btn.
        /// </summary>
        private sealed class RecruitContext
        {
            public Ui_Navi Owner;
            public Save_WorldPos bdData;
            public GameObject btn;

            internal void OpenRecruit()
            {
                Owner.ClosePanel();
                Owner.backpackPanel = Cfg_BasePfb.Inst.ActiveUi._recruit.loaded;
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._recruit.loaded).GetComponent<Ui_Generic>().init(bdData.Id);
                Owner.currentId = bdData.Id;
                ObjectUtil.SetActive(Owner._btnCancel, true);
                ObjectUtil.SetActive(Owner._btnSysMenu, !Owner._btnCancel.activeSelf);
                Owner._subTitle.text = UnityExtensions.Localize(bdData._name);
                Owner.show(NaviMode.building, bdData._img);
                ObjectUtil.SetActive(Owner._selHint, true);
                Owner._selHint.transform.position = btn.transform.position;
            }

            internal void EnterRecruit()
            {
                GameState.SetData("temp", "bd", bdData.CfgId);
                if (!CardDraw.TryShowStory("onEnterBd", null))
                {
                    Owner.ShowMatchingCards(bdData.CfgId);
                }
            }

            /// <summary>
            /// Re-inits the recruit panel in place, without ClosePanel or button toggles.
            /// </summary>
            internal void RefreshRecruit()
            {
                SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._recruit.loaded).GetComponent<Ui_Generic>().init(bdData.Id);
                Owner.currentId = bdData.Id;
                Owner._subTitle.text = UnityExtensions.Localize(bdData._name);
                Owner.show(NaviMode.building, bdData._img);
                ObjectUtil.SetActive(Owner._selHint, true);
                Owner._selHint.transform.position = btn.transform.position;
            }

            internal void EnterRecruitDirect()
            {
                // Same body as EnterRecruit.
                GameState.SetData("temp", "bd", bdData.CfgId);
                if (!CardDraw.TryShowStory("onEnterBd", null))
                {
                    Owner.ShowMatchingCards(bdData.CfgId);
                }
            }
        }
    }
}
