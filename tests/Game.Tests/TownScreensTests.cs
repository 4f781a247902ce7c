using System.Linq;
using CommonCode;
using SoulsGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The town's screens: the quest board, the deck's level-ups, the shop's
    /// relic and sword, the tavern.</summary>
    public partial class TownTests
    {
        static string Shown(Component root, string name) => root.GetComponentsInChildren<Text>().First(t => t.name == name).text;

        // A town building's screen, as its button in the town opens it (index into the town's sub-nodes).
        static void OpenBuilding(Ui_Navi navi, int index)
        {
            Press(navi.transform.Find("buildings").Find(GameState.GetWorldPos(GameState.StayWorldPos)._subNodes[index]));
            Engine.RunSeconds(1.5f);
        }

        // The deck, as the camp opens it for a hurt party that doesn't rest.
        static Ui_Deck OpenDeck(Ui_Navi navi)
        {
            Press(navi.transform.Find("buildings/camp"));
            Engine.RunFrames(2);
            Click("_btnCancel");
            Engine.RunSeconds(1.5f);
            return Object.FindObjectOfType<Ui_Deck>();
        }

        // The quest board, as the navi's quest button opens it for a party without supplies that buys none.
        static Ui_Quest OpenQuestBoard(Ui_Navi navi)
        {
            Press(navi.transform.Find("_btnQuest"));
            Engine.RunFrames(2);
            Click("_btnCancel"); // no supplies: the board opens
            Engine.RunSeconds(1.5f);
            return Object.FindObjectOfType<Ui_Quest>();
        }

        // The shop's slot showing an item of that id, bought through its buy button.
        static void Buy(string itemId)
        {
            var slot = Object.FindObjectsOfType<Ui_Trade_Slot>().First(s => ((string)s.ItemData).StartsWith(itemId));
            Press(slot.transform.Find("_btnBuy"));
        }

        [Fact]
        public void QuestBoard_SlotsShowTheirQuestsLines_AcceptingWarnsReadably()
        {
            var slots = OpenQuestBoard(ContinueIntoTown()).GetComponentsInChildren<Ui_Quest_Slot>();
            Assert.Equal(new[] { "主线·猎杀·简单", "城镇·清理·简单" }, slots.Select(s => s.DescriptionText.text));

            Press(slots[1].transform.Find("btnAccept"));
            Engine.RunFrames(2);
            Assert.Contains("<color=#ff0000ff>警告：队伍成员未完全恢复生命值</color>", ScreensAMTests.TextOf(Object.FindObjectOfType<Ui_MsgBox>(), "_msg"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The board's accept puts the navi into the map's mode (the system menu, no Cancel, board
        // or town buildings); the quest given up, the town's navi shows its system menu, no Cancel.
        [Fact]
        public void QuestAccepted_TheNaviTakesTheMapsMode_BackInTownTheTownsWithItsSystemMenu()
        {
            var navi = ContinueIntoTown();
            bool On(string child) => navi.transform.Find(child).gameObject.activeSelf;
            string shop = "buildings/" + GameState.GetWorldPos(GameState.StayWorldPos)._subNodes[0];
            Press(OpenQuestBoard(navi).GetComponentsInChildren<Ui_Quest_Slot>()[1].transform.Find("btnAccept"));
            Engine.RunFrames(2);
            Click("_btnOk");
            Engine.RunFrames(2);
            Assert.Null(Object.FindObjectOfType<Ui_Quest>());
            Assert.Equal((false, false, false, true), (On("_btnCancel"), On("_btnQuest"), On(shop), On("_btnSysMenu")));

            Object.FindObjectOfType<Ui_Dungeon>().ui_btnExit();
            Click("_btnOk"); // the quest is given up
            Engine.RunFrames(2);
            Object.FindObjectOfType<Ui_QuestFailed>().ui_btnReturn();
            Engine.RunSeconds(1.5f);
            Assert.Equal((false, true, true, true), (On("_btnCancel"), On("_btnQuest"), On(shop), On("_btnSysMenu")));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Deck_EachShownHeroStatLevelsUpForGold()
        {
            var deck = OpenDeck(ContinueIntoTown());
            var lvUps = deck.transform.Find("heroData").GetComponentsInChildren<Button>();
            Assert.Equal(2, lvUps.Length);
            foreach (var (button, stat, level) in lvUps.Zip(new[] { "leadership", "battleSkill" }, (b, s) => (b, s, ScreensAMTests.TextOf(deck, "heroData/" + s))))
            {
                button.Press();
                Assert.Equal("消耗以下材料", ScreensAMTests.TextOf(Object.FindObjectOfType<Ui_MatBox>(), "frame/_title"));
                Click("_btnOk");
                Engine.RunFrames(2);
                Assert.Equal((int.Parse(level) + 1).ToString(), ScreensAMTests.TextOf(deck, "heroData/" + stat));
            }
            Assert.Equal(10, GameState.GetPackCount("gold")); // 20 from the first quest, 5 a level
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Shop_ARelicBought_ShowsOnTheRelicScreen_AndIsMadeActive()
        {
            var navi = ContinueIntoTown();
            OpenBuilding(navi, 0);
            Buy("relic_owl");
            Assert.Equal(1, GameState.GetPackCount("relic_owl"));
            Press(navi.transform.Find("_btnCancel"));
            Engine.RunSeconds(1.5f);

            Press(OpenDeck(navi).transform.Find("_btnRelic"));
            var relic = Object.FindObjectOfType<Ui_Relic>();
            var listed = relic.transform.Find("_relicFrame/content/relic_owl");
            Press(listed);
            Assert.Equal(new[] { "relic_owl" }, GameState.RelicSlots);
            Assert.True(relic.transform.Find("_activeRelicFrame/slot0/icon").gameObject.activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Backpack_ASwordEquippedOnTheHero_ShowsItsAtk_ASwordSoldPays()
        {
            var navi = ContinueIntoTown();
            OpenBuilding(navi, 0);
            GameState.AddPack("gold", 20); // two swords at the shop's rolled price, beside the first quest's 20
            Buy("sword");
            Buy("sword");
            int gold = GameState.GetPackCount("gold");
            var pack = Object.FindObjectOfType<Ui_Backpack>();
            UiComp_ItemSlot Slot(string key) => pack.GetComponentsInChildren<UiComp_ItemSlot>().First(s => s.ItemData is System.ValueTuple<Save_Card, string> d && d.Item2 == key);
            pack.ui_onItemDropSell(new UnityEngine.EventSystems.PointerEventData(null) { pointerDrag = Slot("sword+0+++").gameObject });
            Click("_btnOk"); // the sale box: one
            Engine.RunFrames(2);
            Assert.True(GameState.GetPackCount("gold") > gold);

            Press(navi.transform.Find("buildings/hero"));
            Engine.RunSeconds(1.5f);
            var hero = Object.FindObjectOfType<Ui_CardDesc>();
            Assert.Equal("6", Shown(hero, "_atk")); // the hero's slash
            pack = Object.FindObjectOfType<Ui_Backpack>();
            pack.ui_onItemUseOrEquip(new UnityEngine.EventSystems.PointerEventData(null) { pointerDrag = Slot("sword+0+++").gameObject });
            Assert.Equal("sword+0+++", GameState.PlayerStats._equips["weapon"]);
            Assert.Equal("11", Shown(hero, "_atk")); // and the sword's Atk 5, shown at once
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Tavern_ARecruitedMilitia_ShowsItsNameAndHp()
        {
            var navi = ContinueIntoTown();
            OpenBuilding(navi, 1);
            var tavern = Object.FindObjectOfType<Ui_Recruit>();
            Press(tavern.transform.Find("slots/slot0/empty"));
            Press(tavern.transform.Find("slots/slot0/join"));
            Assert.Equal("民兵", ScreensAMTests.TextOf(tavern, "slots/slot0/name"));
            Press(tavern.transform.Find("slots/slot0/info"));
            var card = Object.FindObjectOfType<Ui_CardDesc>();
            Assert.Equal(("民兵", "20/20"), (Shown(card, "_cardName"), Shown(card, "_hp")));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    /// <summary>The music groups of Glb (the game's SoundManager) as the dungeon map, the quest
    /// clear and a boss room play them.</summary>
    public class MusicGroupTests : SceneTest
    {
        [Fact]
        public void MusicGroups_FadeOverTheFadeTime_OrSwitchAtOnce()
        {
            var sound = SoundManager.Instance;
            var bgm = sound.transform.Find("bgmSource").GetComponent<AudioSource>();
            sound.PlayBgmGroup("zaku", FadeMode.Fade); // over silence: at once
            Engine.RunFrames(2);
            Assert.Equal(("zaku", 1f), (bgm.clip.name, bgm.volume));

            sound.PlayBgmGroup("dungeon", FadeMode.Fade); // the dungeon map: fades over 1 s
            Engine.RunSeconds(0.5f);
            Assert.Equal("zaku", bgm.clip.name);
            Assert.InRange(bgm.volume, 0.3f, 0.7f);
            Engine.RunSeconds(1f);
            Assert.Equal("dungeon", bgm.clip.name);
            Assert.InRange(bgm.volume, 0.3f, 0.7f);
            Engine.RunSeconds(1f);
            Assert.Equal(1f, bgm.volume);

            sound.PlayBgmGroup("clear", FadeMode.Inst); // the quest clear: at once
            Engine.RunFrames(2);
            Assert.Equal(("clear", 1f), (bgm.clip.name, bgm.volume));
            sound.PlayBgmGroup("bigBoss", FadeMode.Fade); // a boss room with a quest tune not found
            Engine.RunSeconds(3f);
            Assert.Equal(("bigBoss", 1f, true), (bgm.clip.name, bgm.volume, bgm.isPlaying));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}
