/*
 * Tests that open each screen through the same calls the game makes, drive it by pressing its
 * buttons or calling its handlers, and then check what it shows, what it changed in GameState and
 * PlayerPrefs, and whether it closed. The base SceneTest constructor runs first, which resets the
 * engine and starts collecting logged errors, and every test ends by asserting that no error or
 * exception was logged. Screens that fade (loading, town, collect, camp, guild) need the loading
 * prefab created through SharedRunner first, and time is moved forward only with Engine.RunFrames
 * or Engine.RunSeconds, so those waits decide what a test can observe.
 */
using System;
using System.Linq;
using CommonCode;
using SoulsGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Screens A..M, opened as the game opens them.</summary>
    public class ScreensAMTests : SceneTest, IDisposable
    {
        /// <summary>
        /// The base constructor runs before this body, so the process reset here happens after the
        /// engine reset and after the log hook is in place.
        /// </summary>
        public ScreensAMTests() => GameStartTests.NewProcess();

        /// <summary>
        /// The interface is implemented again here so that the runner's IDisposable call reaches
        /// this method rather than only the inherited public Dispose, which is still called below
        /// to unhook the log listener.
        /// </summary>
        void IDisposable.Dispose()
        {
            // A room left standing would leave its units in the static unit lists.
            if (GameFlow.CameraBounds != null) { GameFlow.ClearRoom(); Engine.RunFrames(1); }
            // Unhooking comes after the room is cleared, so errors logged while the room is torn
            // down are still collected, although no assertion reads them at this point.
            Dispose();
            // The process is reset again on the way out, so the next test class starts from the
            // same state even if it does not reset in its own constructor.
            GameStartTests.NewProcess();
        }

        static void Click(string button) => GameStartTests.Click(button);


        /// <summary>
        /// Converts a world point into a pointer event's screen position through Camera.main, so
        /// the scene needs a camera tagged MainCamera; the battle tests also set it to orthographic
        /// before dropping cards this way.
        /// </summary>
        static PointerEventData PointerAt(Vector3 world) =>
            new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(world) };

        /// <summary>
        /// Transform.Find returns null for a wrong path, and the call that follows then throws, so
        /// a renamed child fails the test with an exception instead of a clean assertion message.
        /// </summary>
        internal static string TextOf(Component root, string path) => root.transform.Find(path).GetComponent<Text>().text;

        [Fact]
        public void MsgBox_RegisteredByName_OkAndCancelRunTheirCallbackAndClose()
        {
            // Each callback appends to this string, so the order in which they ran can be read
            // from it: "cancel" after the first box, then "cancelok" after the second proves the
            // first box's OK never ran.
            string ran = "";
            CardDraw.ShowMessageBox("标题", "内容", null, false, () => ran += "ok", () => ran += "cancel");
            // The box is registered under its name only after a frame has run, which is why it is
            // looked up by name after this call.
            Engine.RunFrames(1);
            var box = (Ui_MsgBox)Ui_Generic.getUi("ui_msgBox");
            Assert.Equal("内容", TextOf(box, "_msg"));
            Assert.True(box.transform.Find("_btnCancel").gameObject.activeSelf);
            // Press goes through the button's listener, so this checks the wiring from the button
            // to the cancel callback, while the second box calls ui_btnOk directly.
            box.transform.Find("_btnCancel").GetComponent<Button>().Press();
            Engine.RunFrames(1);
            Assert.Equal("cancel", ran);
            // Closing the box also removes its registration, so a lookup by the same name now
            // returns null.
            Assert.Null(Ui_Generic.getUi("ui_msgBox"));

            // Passing true as the fourth argument shows the box without a cancel button, which the
            // next assertions check, and the cancel callback is null.
            CardDraw.ShowMessageBox("", "好", null, true, () => ran += "ok", null);
            Engine.RunFrames(1);
            box = Object.FindObjectOfType<Ui_MsgBox>();
            Assert.False(box.transform.Find("_btnCancel").gameObject.activeSelf);
            box.ui_btnOk();
            Engine.RunFrames(1);
            Assert.Equal("cancelok", ran);
            Assert.Null(Object.FindObjectOfType<Ui_MsgBox>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        /// <summary>
        /// Builds one material requirement: the item key and the amount needed at price factor 1.
        /// </summary>
        static KeyValI Need(string key, int n) => new KeyValI { _key = key, _val = n };

        [Fact]
        public void MatBox_ShowsOwnedAgainstNeeded_OkRunsCallbackOnlyWhenCovered()
        {
            // PlayerPrefs are wiped before ResetGame so that no earlier test's save can come back
            // into the new state.
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            GameState.AddPack("gold", 5);
            int paid = 0;
            // At factor 1 the requirement of 3 gold is shown as 3 next to the 5 owned, which
            // covers it, so OK pays and runs the callback once.
            CardDraw.ShowMaterialBox(new[] { Need("gold", 3) }, 1f, () => paid++);
            Engine.RunFrames(1);
            var box = Object.FindObjectOfType<Ui_MatBox>();
            Assert.Equal("3", TextOf(box, "frame/slot0/num"));
            Assert.Equal("5", TextOf(box, "frame/slot0/packNum"));
            // Only one requirement was passed, so the second slot stays hidden.
            Assert.False(box.transform.Find("frame/slot1").gameObject.activeSelf);
            box.transform.Find("_btnOk").GetComponent<Button>().Press();
            Engine.RunFrames(1);
            Assert.Equal(1, paid);
            Assert.Null(Object.FindObjectOfType<Ui_MatBox>());

            // Short of gold at twice the price: shown in red, cancel hidden, OK only closes.
            CardDraw.ShowMaterialBox(new[] { Need("gold", 3) }, 2f, () => paid++);
            // No frame runs between showing and finding this box, so it exists as soon as
            // ShowMaterialBox returns.
            box = Object.FindObjectOfType<Ui_MatBox>();
            // The factor scales the amount: 3 × 2 = 6 needed against 5 owned, which is why the
            // owned count is wrapped in a color tag and OK must not run the callback, leaving paid
            // at 1.
            Assert.Equal("6", TextOf(box, "frame/slot0/num"));
            Assert.Contains("5", TextOf(box, "frame/slot0/packNum"));
            Assert.Contains("color", TextOf(box, "frame/slot0/packNum"));
            Assert.False(box.transform.Find("_btnCancel").gameObject.activeSelf);
            box.ui_btnOk();
            Engine.RunFrames(1);
            Assert.Equal(1, paid);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void FloatTip_PlacedAboveThePoint_PopsInNextFrame_HiddenOnRequest()
        {
            // The fourth component of the vector raises the frame above the point: y 50 plus 20
            // gives the expected y of 70, while x stays 100 and z 0.
            CardDraw.ShowFloatTip("提示", new Vector4(100, 50, 0, 20));
            var tip = Object.FindObjectOfType<Ui_FloatTip>();
            var frame = tip.transform.Find("_frame");
            Assert.Equal(new Vector3(100, 70, 0), frame.position);
            // The frame starts at scale zero and reaches full size only after frames have run, so
            // the text is checked after the wait.
            Assert.Equal(Vector3.zero, frame.localScale);
            Engine.RunFrames(2);
            Assert.Equal(Vector3.one, frame.localScale);
            Assert.Contains(tip.GetComponentsInChildren<Text>(), t => t.text == "提示");
            // Calling with false hides the tip's whole object; the text and position passed here
            // are not read by the assertion.
            CardDraw.ShowFloatTip("", default, false);
            Assert.False(tip.gameObject.activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Loading_FadeInOut_LocksInputThenRunsBothCallbacks_ShowsProgressAndTip()
        {
            // The loading screen must exist before colorInOut is called; one frame is run so it is
            // set up.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded);
            Engine.RunFrames(1);
            string ran = "";
            // With these arguments the "in" callback has run by 0.5 seconds and the "out" callback
            // by 1.7 seconds in all, and input is locked for the fade in between.
            Ui_Loading.colorInOut(Color.black, () => ran += "in", () => ran += "out", true, 0.3f, 0.9f);
            Engine.RunFrames(2);
            Assert.True(Ui_Loading.InputLocked);
            Engine.RunSeconds(0.5f);
            Assert.Equal("in", ran);
            Engine.RunSeconds(1.2f);
            Assert.Equal("inout", ran);
            Assert.False(Ui_Loading.InputLocked);
            var loading = Object.FindObjectOfType<Ui_Loading>();
            // After the fade the color screen is fully transparent again.
            Assert.Equal(0f, loading.transform.Find("_colorScreen").GetComponent<Image>().color.a);

            // The rate is shown both as the bar's fill amount and as text with one decimal place:
            // 0.5 becomes "50.0%".
            Ui_Loading.showLoadRate(0.5f);
            Assert.Equal(0.5f, loading.transform.Find("loadBarFrame/_loadBar").GetComponent<Image>().fillAmount);
            Assert.Equal("50.0%", TextOf(loading, "loadBarFrame/_loadRate"));
            var tex = new Texture2D(2, 2);
            // The tip and its texture are searched among inactive children too, because true is
            // passed to GetComponentsInChildren.
            Ui_Loading.showTip(tex, "小心陷阱");
            Assert.Contains(loading.GetComponentsInChildren<Text>(true), t => t.text == "小心陷阱");
            Assert.Contains(loading.GetComponentsInChildren<RawImage>(true), i => i.texture == tex);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void CardChoose_OffersCardsInOneScreen_PickedCardJoinsCollectionAndIsSaved()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            // The tip screen is created here because the card choice screen's hover description
            // relies on it being present.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tip.loaded); // made by Main
            Ui_CardChoose screen = null;
            // Both calls pass true, and the second card is added to the screen the first call
            // opened, which is why exactly one Ui_CardChoose exists and it holds two filled slots.
            foreach (var id in new[] { "slash", "heavySlash" })
                screen = (Ui_CardChoose)CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._cardChoose.loaded, CardDraw.CreateCard(id, 0), true);
            var slots = screen.GetComponentsInChildren<Ui_Reward_CardSlot>().Where(s => s.Data != null).ToList();
            Assert.Equal(2, slots.Count);
            Assert.Single(Object.FindObjectsOfType<Ui_CardChoose>());

            // Entering a slot shows the description frame; the half second before the press lets
            // that hover play out before the pick.
            screen.ui_onSlotEnter(slots[1]);
            Assert.True(screen.transform.Find("_frameDesc").gameObject.activeSelf);
            Engine.RunSeconds(0.5f);
            // Picking the second slot adds heavySlash to the collection, writes it into the "save"
            // string in PlayerPrefs, and closes the screen after a frame.
            slots[1].GetComponent<Button>().Press();
            Engine.RunFrames(1);
            Assert.Contains(GameState.CardCollection, c => c.Id == "heavySlash");
            Assert.Contains("heavySlash", PlayerPrefs.GetString("save", ""));
            Assert.Null(Object.FindObjectOfType<Ui_CardChoose>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        /// <summary>
        /// A minimal saved town position whose id, name and tag are what GoHome lists; the same id
        /// is used as the key in SetWorldPos.
        /// </summary>
        static Save_WorldPos Town(string id) => new Save_WorldPos { Id = id, CfgId = "town", _tag = "town", _name = id, _img = "town" };

        [Fact]
        public void GoHome_ListsTowns_DeleteConfirmed_PickingOneEntersItAfterTheFade()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded);
            // Two towns are stored, so the list has two slots, with the first one highlighted at
            // open.
            foreach (var id in new[] { "north", "south" }) GameState.SetWorldPos(id, Town(id));
            bool entered = false;
            // The test learns that the town was entered through this event, which fires only after
            // the fade has run.
            CardDraw.RegisterEvent("onEnterTown", () => entered = true);
            var screen = (Ui_GoHome)CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._goHome.loaded, null, false);
            var slots = screen.GetComponentsInChildren<Ui_GoHome_Slot>();
            Assert.Equal(2, slots.Length);
            Assert.True(slots[0].Highlight.activeSelf);

            // Deleting asks for confirmation; the town is removed from GameState and from the list
            // only after OK on the message box.
            slots[1].transform.Find("btnDel").GetComponent<Button>().Press();
            Object.FindObjectOfType<Ui_MsgBox>().ui_btnOk();
            Assert.Single(GameState.TownPositions());
            Assert.Single(screen.GetComponentsInChildren<Ui_GoHome_Slot>());
            // After the delete the first slot's highlight is off, as the test expects of the
            // rebuilt list.
            Assert.False(slots[0].Highlight.activeSelf);

            // Pressing a town sets StayWorldPos at once, while entering it and closing GoHome wait
            // for the fade, checked after 1.5 seconds.
            slots[0].GetComponent<Button>().Press();
            Assert.Equal(slots[0].Payload, GameState.StayWorldPos);
            Engine.RunSeconds(1.5f);
            Assert.True(entered);
            Assert.Null(Object.FindObjectOfType<Ui_GoHome>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Guide_StepsFollowTheirTargets_LastClickSavesTheStep_ShownOnce()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            // Place keeps the object inactive until it is wired, so the button exists with its
            // position set before the guide looks for its target by name.
            var deckButton = Place<Ui_Guide_Trans>("_btnDeck");
            deckButton.transform.position = new Vector3(300, 40, 5);
            // TryShowGuide returns true because PlayerPrefs and the state were reset, so no step
            // of this guide is saved yet.
            Assert.True(CardDraw.TryShowGuide("guide_deck"));
            var guide = Object.FindObjectOfType<Ui_Guide>();
            var hint = (RectTransform)guide.transform.Find("_hintRect");
            Engine.RunFrames(1);
            // The hint rect moves onto its target only after a frame, and takes the button's x and
            // y while z becomes 0 (300, 40, 5 gives 300, 40, 0).
            Assert.Equal(new Vector3(300, 40, 0), hint.position);
            Assert.Equal(new Vector2(160, 80), hint.sizeDelta);

            guide.ui_clickScreen();
            Engine.RunFrames(1);
            // The second step has no on-screen target in this scene, and the test expects the
            // fixed anchored position (0, -200, 0).
            Assert.Equal(new Vector3(0, -200, 0), hint.anchoredPosition3D);
            guide.ui_clickScreen();
            Engine.RunFrames(1);
            Assert.Null(Object.FindObjectOfType<Ui_Guide>());
            // The last click closes the guide and saves step 1, and once saved TryShowGuide
            // returns false, so the guide is shown only once.
            Assert.Equal(1, GameState.GetGuideStep("guide_deck"));
            Assert.False(CardDraw.TryShowGuide("guide_deck"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Collect_ListsTheQuestsItems_FastCollectFillsThePack_CancelFadesBack()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded);
            // Eight unit cards are added because the number of collection rolls depends on how
            // many unit cards are held.
            for (int i = 0; i < 8; i++) GameState.CardCollection.Add(CardDraw.CreateCard("mon_goblin", 0));
            // The item list holds two entries separated by a comma, gold with an amount of 3 and
            // sword, and only gold gets a slot.
            var quest = new Json_Quest { _collectItems = "gold 3%1,sword%1" };
            var screen = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._collect.loaded).GetComponent<Ui_Collect>();
            screen.init(quest);
            var slots = screen.GetComponentsInChildren<Ui_Collect_ItemSlot>();
            Assert.Single(slots); // equipment is not gathered
            Assert.Equal(Cfg_Item.Inst.FindItem("gold").rName, slots[0].Label.text);

            // Fast collect adds to the pack at once and hides the normal collect button.
            screen.ui_btnFastCollect();
            Assert.Equal(6, GameState.GetPackCount("gold")); // two rolls (8 unit cards / 4) of 3
            Assert.False(screen.transform.Find("_btnCollect").gameObject.activeSelf);

            // Cancel fades back, so the screen is gone only after the fade time has run.
            screen.ui_btnCancel();
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_Collect>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Deck_ListsCardsAndGold_RaisingAHeroStatPaysItsStageCost()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            // The hero card is in the collection too, yet neither the skill count nor the unit
            // count includes it: only slash counts as a skill and only the goblin as a unit.
            GameState.CardCollection.Add(GameState.PlayerStats);
            GameState.CardCollection.Add(CardDraw.CreateCard("slash", 0));
            GameState.CardCollection.Add(CardDraw.CreateCard("mon_goblin", 0));
            GameState.AddPack("gold", 12);
            // A value of 60 puts the stat in the cost stage named beside the press below; the box
            // then asks for 10 of the 12 gold.
            OfficerAbility.leadership.SetHeroValue(60);
            var deck = (Ui_Deck)CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._deck.loaded, null, true);
            Engine.RunFrames(1);
            Assert.Equal("12", TextOf(deck, "_gold"));
            Assert.Equal("1", TextOf(deck, "_skillCount"));
            Assert.Equal("1", TextOf(deck, "_unitCount"));
            Assert.Equal("60", TextOf(deck, "heroData/leadership"));

            deck.transform.Find("heroData/leadership/btnLvUp").GetComponent<Button>().Press(); // second stage (levels 50..99): 10 gold
            var box = Object.FindObjectOfType<Ui_MatBox>();
            Assert.Equal("10", TextOf(box, "frame/slot0/num"));
            // Confirming pays and raises the stat: 60 becomes 61, the gold goes from 12 to 10
            // less, which is 2, and the deck's gold label shows the new count after a frame.
            box.ui_btnOk();
            Engine.RunFrames(1);
            Assert.Equal(61, OfficerAbility.leadership.GetHeroValue(0));
            Assert.Equal(2, GameState.GetPackCount("gold"));
            Assert.Equal("2", TextOf(deck, "_gold"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void CardDesc_FromTheDeck_BrowsesAndSendsAUnitBackToTown_DeckHearsIt()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            // The hidden battle screen is created because the card description relies on it being
            // present.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._battle.loaded); // made by Main, hidden
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            GameState.CardCollection.Add(GameState.PlayerStats);
            var goblin = CardDraw.CreateCard("mon_goblin", 0);
            GameState.CardCollection.Add(goblin);
            var deck = (Ui_Deck)CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._deck.loaded, null, true);
            // Two frames are run so the deck has filled its card list and counts before they are
            // read.
            Engine.RunFrames(2);
            Assert.Equal("1", TextOf(deck, "_unitCount"));

            // The deck's card buttons are found by the text of their "name" child; the
            // null-conditional skips buttons without one.
            var goblinCard = deck.GetComponentsInChildren<Button>().First(b => b.transform.Find("name")?.GetComponent<Text>().text == goblin.rName);
            goblinCard.Press();
            var desc = Object.FindObjectOfType<Ui_CardDesc>();
            Assert.Equal(goblin.rName, TextOf(desc, "_cardName"));
            Assert.True(desc.transform.Find("_btnRemoveCard").gameObject.activeSelf);

            // Browsing steps through the heroes only: from the unit it lands on the player's hero.
            desc.transform.Find("_btnNext").GetComponent<Button>().Press();
            Assert.Equal(GameState.PlayerStats.rName, TextOf(desc, "_cardName"));
            // Reopening the goblin from the deck puts the description back on the unit, so the
            // removal below acts on the goblin and not on the hero that browsing landed on.
            deck.ui_btnCard(goblinCard.gameObject);

            // Removal asks for confirmation, and only after OK and two frames are the card gone,
            // the description closed and the deck's unit count at 0.
            desc.ui_onBtnRemoveCard();
            Object.FindObjectOfType<Ui_MsgBox>().ui_btnOk();
            Engine.RunFrames(2);
            Assert.DoesNotContain(goblin, GameState.CardCollection);
            Assert.Null(Object.FindObjectOfType<Ui_CardDesc>());
            Assert.Equal("0", TextOf(deck, "_unitCount"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Backpack_FourItemsAPage_ThePageButtonShowsTheRest()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._battle.loaded);
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            // Five kinds of item are packed, three of each, so at four a page the first page shows
            // 4 and the second shows 1.
            foreach (var k in new[] { "gold", "soul", "soulBlue", "supply", "sword" }) GameState.AddPack(k, 3);
            // The description of a unit that equips nothing is opened next to the backpack, so the
            // items are listed without a hero to equip them.
            CardDraw.ShowCardDescription(CardDraw.CreateCard("merc_militia", 0)); // beside a unit that equips nothing
            var pack = (Ui_Backpack)CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded, null, true);
            pack.refresh();
            // Only slots holding data are counted, since a page keeps its empty slots.
            int Shown() => pack.GetComponentsInChildren<UiComp_ItemSlot>().Count(s => s.ItemData != null);
            Assert.Equal(4, Shown());
            pack.transform.Find("pages/page1").GetComponent<Button>().Press();
            Assert.Equal(1, Shown());

            // with a third page button: the last page emptied shows the page before it
            var pages = typeof(Ui_Backpack).GetField("_btnPages", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // The private page-button array is read and extended by reflection with a third
            // button, so the backpack can show a third page.
            pages.SetValue(pack, ((Image[])pages.GetValue(pack)).Append(new GameObject("page2").AddComponent<Image>()).ToArray());
            // Four more swords at levels 1 to 4 make nine packed items: pages of 4, 4 and 1, so
            // page index 2 shows one item.
            foreach (int lv in new[] { 1, 2, 3, 4 }) GameState.AddPack("sword".BuildItemKey(lv), 1);
            pack.ui_btnPage(2);
            Assert.Equal(1, Shown());
            // The single item on the last page is read from its slot's data, whose second element
            // is the item key.
            string last = pack.GetComponentsInChildren<UiComp_ItemSlot>().Select(s => s.ItemData).OfType<ValueTuple<Save_Card, string>>().Single().Item2;
            // Subtracting 3 empties that item, which leaves eight items; the last page is then
            // empty, and refreshing shows the page before it with four items.
            GameState.AddPack(last, -3);
            pack.refresh();
            Assert.Equal(4, Shown());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Backpack_ShowsOwnedItems_DropOnUseAreaEquipsTheShownHero_DropOnThePackUnequips()
        {
            MainCamera(); // the dragged item's preview follows the pointer through it
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._battle.loaded);
            var hero = GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            GameState.CardCollection.Add(hero);
            string sword = "sword".BuildItemKey();
            GameState.AddPack(sword, 1);
            GameState.AddPack("gold", 7);
            GameState.AddPack("relic_owl", 1);
            CardDraw.ShowCardDescription(hero);
            var pack = (Ui_Backpack)CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded, null, true);
            pack.refresh();
            var slots = pack.GetComponentsInChildren<UiComp_ItemSlot>();
            var shown = slots.Where(s => s.ItemData != null).ToList();
            // Gold and the sword are listed and the relic is not, so two slots hold data, and
            // gold's label shows its count of 7.
            Assert.Equal(2, shown.Count); // relics are not listed
            Assert.Contains(shown, s => s.ItemLabel.text == "7");

            var swordSlot = shown.First(s => ((ValueTuple<Save_Card, string>)s.ItemData).Item2 == sword);
            // Dropping the sword on the use area equips the shown hero: it fills the weapon slot
            // and leaves the pack.
            GameStartTests.DragOnto(swordSlot.gameObject, "_dragUseArea"); // the use area, shown as the drag begins
            Assert.Equal(sword, hero._equips["weapon"]);
            Assert.Equal(0, GameState.GetPackCount(sword));

            // The description is shown again so its equipment slots reflect the sword that is now
            // worn.
            var desc = CardDraw.ShowCardDescription(hero); // shown again: its equipment slots
            var equipSlot = desc.transform.Find("_equipFrame/slot0").GetComponent<UiComp_ItemSlot>(); // the card detail's equipment slot
            Assert.Equal((hero, sword), ((Save_Card, string))equipSlot.ItemData);
            // Dragging the equipped sword back onto the backpack's background unequips it and
            // returns it to the pack, whose count goes from 0 to 1.
            GameStartTests.DragOnto(equipSlot.gameObject, "ui_backpack(Clone)/bg");
            Assert.False(hero.rHasEquip("weapon"));
            Assert.Equal(1, GameState.GetPackCount(sword));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ItemDesc_LevelUp_ReplacesThePackedItem_OrTheOneTheHeroWears()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._battle.loaded);
            string sword = "sword".BuildItemKey();
            GameState.AddPack(sword, 1);
            // With 20 gold and a level costing 10, one level-up leaves 10.
            GameState.AddPack("gold", 20); // a level costs the sword's materials, gold 10
            // A default card with the key means a packed item that no hero wears, so the level-up
            // replaces the packed item.
            var desc = (Ui_ItemDesc)CardDraw.ShowItemDescription((default(Save_Card), sword));
            Assert.True(desc.transform.Find("_btnLvUp").gameObject.activeSelf);
            desc.ui_lvUp();
            Object.FindObjectOfType<Ui_MatBox>().ui_btnOk();
            Assert.Equal(10, GameState.GetPackCount("gold"));
            Assert.Equal(0, GameState.GetPackCount(sword));
            // The test treats the second element of the parsed key as the level: setting it to 1
            // and rebuilding gives the key of the level-1 sword.
            var parsed = CardDraw.ParseItemKey(sword);
            parsed.Item2 = 1;
            string sword1 = CardDraw.ToItemKey(parsed);
            Assert.Equal(1, GameState.GetPackCount(sword1));
            // After one level the button is hidden again, since level 1 is the sword's last level
            // here.
            Assert.False(desc.transform.Find("_btnLvUp").gameObject.activeSelf); // at its max level

            // Worn by the hero: the hero's slot takes the better item, the pack is untouched.
            var hero = CardDraw.CreateCard("hero_player_melee", 0);
            GameState.AddPack(sword, 1);
            // The sword is packed first and then equipped, so the hero wears a level-0 sword when
            // its description opens.
            hero.equip(sword);
            desc = (Ui_ItemDesc)CardDraw.ShowItemDescription((hero, sword));
            desc.ui_lvUp();
            Object.FindObjectOfType<Ui_MatBox>().ui_btnOk();
            // Leveling a worn item swaps the hero's weapon to the level-1 key, and the level-1
            // sword already in the pack stays at 1.
            Assert.Equal(sword1, hero._equips["weapon"]);
            Assert.Equal(1, GameState.GetPackCount(sword1));
            Engine.RunSeconds(1.5f); // the level-up effects
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ItemDesc_AnItemsStats_ShowItsModTypesNameFromEachPack()
        {
            GameState.ResetGame();
            foreach (var (lang, stats) in new[] { ("English", "Attack+5"), ("ChineseSimplified", "攻击+5") })
            {
                // The language is switched before each description is opened, so the stats line is
                // built from that language's pack.
                LangPack.rwLang = lang;
                var desc = (Ui_ItemDesc)CardDraw.ShowItemDescription((default(Save_Card), "sword".BuildItemKey()));
                Assert.Equal(stats, TextOf(desc, "_stats")); // the sword's Atk 5
            }
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void DungeonCamp_RestingHealsTheParty_ThenExitFadesBack()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded);
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            var goblin = CardDraw.CreateCard("mon_goblin", 0);
            // The goblin starts at half health so the rest can be measured: 0.5 rises to 0.7.
            goblin._hpRate = 0.5f;
            GameState.CardCollection.Add(goblin);
            var camp = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._dungeonCamp.loaded).GetComponent<Ui_DungeonCamp>();
            // Null is passed to init, and the first option has no bound card, which marks it as
            // the rest option.
            camp.init(null);
            var rest = camp.GetComponentsInChildren<Ui_DungeonCamp_option>()[0];
            Assert.Null(rest.BoundCard);
            var exit = camp.transform.Find("_btnExit").gameObject;
            Assert.False(exit.activeSelf);

            // Resting heals and then leaves a single option, and the exit button is shown only
            // after resting; the checks wait 1.2 seconds for this.
            rest.transform.Find("btn").GetComponent<Button>().Press();
            Engine.RunSeconds(1.2f);
            Assert.Single(camp.GetComponentsInChildren<Ui_DungeonCamp_option>());
            Assert.Equal(0.7f, goblin._hpRate, 3);
            Assert.True(exit.activeSelf);

            // Exit fades back, so the camp is gone only after the fade has run.
            camp.ui_btnExit();
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_DungeonCamp>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void GuildBuilding_ExitFadesOutAndCloses()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded);
            // A Canvas is added while the object is still inactive, so the building starts with it
            // as a scene object would.
            var guild = Place<Ui_Building_Guild>("ui_building_guild", g => g.gameObject.AddComponent<Canvas>());
            // Exit starts a fade: input is locked within two frames, the building is removed by
            // 0.5 seconds, and input is unlocked by 1.5 seconds.
            guild.ui_btnExit();
            Engine.RunFrames(2);
            Assert.True(Ui_Loading.InputLocked);
            Engine.RunSeconds(0.5f);
            Assert.Null(Object.FindObjectOfType<Ui_Building_Guild>());
            Engine.RunSeconds(1f);
            Assert.False(Ui_Loading.InputLocked);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void CardDesc_LevelUpPaysThroughTheMaterialBox_EquipFrameToggles()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._battle.loaded);
            Engine.RunFrames(1);
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            var card = CardDraw.CreateCard("heavySlash", 0);
            GameState.CardCollection.Add(card);
            // Eight gold against a level cost of 5 leaves 3 after paying.
            GameState.AddPack("gold", 8);
            var desc = (Ui_CardDesc)CardDraw.ShowCardDescription(card);
            Assert.True(desc.transform.Find("_btnLvUp").gameObject.activeSelf);

            // The level-up goes through the material box; the card changes only after OK and a
            // frame, reaching level 1, which is its last.
            desc.ui_onBtnLvUp();
            var box = Object.FindObjectOfType<Ui_MatBox>();
            Assert.Equal("5", TextOf(box, "frame/slot0/num"));
            box.ui_btnOk();
            Engine.RunFrames(1);
            Assert.Equal(1, card._lv);
            Assert.Equal(3, GameState.GetPackCount("gold"));
            Assert.False(desc.transform.Find("_btnLvUp").gameObject.activeSelf); // at its max level

            // The equip frame opens on request and closes from its own close button while the
            // description stays open.
            desc.ui_onBtnEquip();
            Assert.True(desc.transform.Find("_equipFrame").gameObject.activeSelf);
            desc.transform.Find("_btnEquipClose").GetComponent<Button>().Press(); // the shown skill card keeps its screen up
            Assert.False(desc.transform.Find("_equipFrame").gameObject.activeSelf);
            Engine.RunSeconds(1.5f); // the level-up effects
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void CardDesc_CampHeroJoinsTheDeck_CampUnitDismissed()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._battle.loaded);
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            GameState.CardCollection.Add(GameState.PlayerStats);
            // The knight goes into the camp and the militia into the camp units, so the deck
            // counts one camp hero before it joins.
            var knight = CardDraw.CreateCard("hero_knight", 0);
            var militia = CardDraw.CreateCard("merc_militia", 0);
            GameState.Camp.Add(knight);
            GameState.CampUnits.Add(militia);
            var deck = (Ui_Deck)CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._deck.loaded, null, true);
            Engine.RunFrames(2);
            Assert.Equal("1", TextOf(deck, "_campHeroCount"));
            // Cards are found by the name text on their button, as in the deck's own listing.
            GameObject CardOf(Save_Card c) => deck.GetComponentsInChildren<Button>().First(b => b.transform.Find("name")?.GetComponent<Text>().text == c.rName).gameObject;

            deck.ui_btnCard(CardOf(knight));
            var desc = Object.FindObjectOfType<Ui_CardDesc>();
            Assert.True(desc.transform.Find("_btnAddCampHero").gameObject.activeSelf);
            // Adding the camp hero moves it from the camp into the collection with no
            // confirmation, and after two frames the count drops from 1 to 0.
            desc.ui_onBtnAddCampHero();
            Engine.RunFrames(2);
            Assert.Contains(knight, GameState.CardCollection);
            Assert.Empty(GameState.Camp);
            Assert.Equal("0", TextOf(deck, "_campHeroCount"));

            deck.ui_btnCard(CardOf(militia));
            desc = Object.FindObjectOfType<Ui_CardDesc>();
            Assert.True(desc.transform.Find("_btnDismissUnit").gameObject.activeSelf);
            // Dismissing a camp unit asks for confirmation; after OK it is gone from the camp
            // units and is not in the collection either.
            desc.ui_onBtnRemoveCampUnit();
            Object.FindObjectOfType<Ui_MsgBox>().ui_btnOk();
            Engine.RunFrames(2);
            Assert.Empty(GameState.CampUnits);
            Assert.DoesNotContain(militia, GameState.CardCollection);
            Assert.Equal("0", TextOf(deck, "_campUnitCount"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void CardDesc_ACampHerosEquipFrame_RefreshKeepsThatHero()
        {
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._battle.loaded);
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            // A hero in the camp is not among the cards the description browses, so a refresh must
            // keep this hero shown.
            var knight = CardDraw.CreateCard("hero_knight", 0); // in the camp: not among the browsed cards
            GameState.Camp.Add(knight);
            var desc = CardDraw.ShowCardDescription(knight);
            desc.transform.Find("_btnEquip").GetComponent<Button>().Press();
            // An empty refresh string is passed, and the description must still show the knight
            // and keep it as the session's card.
            LayerUtil.RefreshUi(""); // as an item equipped from the backpack beside it does
            Assert.Equal(knight.rName, TextOf(desc, "_cardName"));
            Assert.Same(knight, GameFlow.Session);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Dungeon_GivingUpAMainQuestAsksFirst_ThenShowsItFailed()
        {
            PlayerPrefs.DeleteAll();
            // The game is started as the player would, and the first box is dismissed with OK
            // before the state is reset for the quest.
            GameStartTests.Start();
            Engine.RunSeconds(1.5f);
            Click("_btnOk");
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            GameState.CardCollection.Add(GameState.PlayerStats);
            var quest = CardDraw.ToSaveQuest(Cfg_Quest.Inst.GetQuestByIdAlt("newGame"));
            // Starting the dungeon builds its node map, which must not be empty, and the map
            // screen is shown after two frames.
            GameFlow.StartDungeon(quest._dungeon, quest);
            Engine.RunFrames(2);
            var map = Object.FindObjectOfType<Ui_Dungeon>();
            Assert.NotEmpty(GameState.CurrentDungeonData._nodes);

            // Leaving the map of a main quest first asks through a message box, and only OK gives
            // the quest up and shows the failed screen.
            map.ui_btnExit();
            var box = Object.FindObjectOfType<Ui_MsgBox>();
            Assert.Equal("放弃任务", TextOf(box, "titleFrame/_title"));
            box.ui_btnOk();
            Engine.RunFrames(1);
            Assert.NotNull(Object.FindObjectOfType<Ui_QuestFailed>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void BattleHud_UnitCardDroppedOnFreeGroundIsPlaced_HoverShowsItsDescription()
        {
            GameStartTests.NewGame();
            // The scene's camera is set to orthographic so that PointerAt maps the room's world
            // points onto the screen as the room is drawn.
            Camera.main.orthographic = true;
            var hud = Ui_Battle.Instance;
            var unit = CardDraw.CreateCard("merc_militia", 0);
            // A unit card is added to the hand, and one frame lets the hand show it as a battle
            // card.
            GameFlow.PoolRecycler.Hands.Add(unit);
            Engine.RunFrames(1);
            var card = hud.GetComponentsInChildren<Ui_Battle_Card>().First(c => c.saveCard == unit);
            hud.ui_onCardEnter(card);
            Assert.NotNull(Object.FindObjectOfType<Ui_CardDesc>());
            // Leaving the card hides its description after a frame.
            hud.ui_onCardExit(card);
            Engine.RunFrames(1);
            Assert.Null(Object.FindObjectOfType<Ui_CardDesc>());

            int allies = Game_XObj.AllObjects.Count;
            hud.ui_onCardDragStart(card);
            // The card is dropped 80 units to the right of the hero, and within a second one more
            // object is in the scene and the card has left the hand.
            hud.ui_onCardDragEnd(PointerAt(GameFlow.Context.transform.position + new Vector3(80, 0, 0)));
            Engine.RunSeconds(1f);
            Assert.Equal(allies + 1, Game_XObj.AllObjects.Count);
            Assert.DoesNotContain(unit, GameFlow.PoolRecycler.Hands);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void BattleHud_ShowsHandAndPiles_RefusesCardShortOfPoints_CastsDroppedSkillCard_EndsTurn()
        {
            GameStartTests.NewGame();
            Camera.main.orthographic = true; // the scene's 2D camera
            var hud = Ui_Battle.Instance;
            Assert.True(hud.gameObject.activeInHierarchy);
            var shown = hud.GetComponentsInChildren<Ui_Battle_Card>().Where(c => c.saveCard != null).ToList();
            Assert.Equal(GameFlow.PoolRecycler.Hands.Count, shown.Count);
            Assert.Equal(GameFlow.PoolRecycler.DrawPile.Count.ToString(), hud.transform.Find("_deckCardCount").GetComponent<Text>().text);
            // The room hint counts the enemies still alive: two at the start, one after the first
            // is killed.
            Assert.Equal("★击杀所有敌人（残余 2）", TextOf(hud, "roomHint/_roomHintMsg"));
            hud.ui_btnSysMenu();
            Assert.NotNull(Object.FindObjectOfType<Ui_SysMenu>());
            Object.Destroy(Object.FindObjectOfType<Ui_SysMenu>().gameObject);
            // The relic is both put in a slot and packed, so the relic button lists it in slot0
            // while slot1 stays hidden.
            GameState.RelicSlots.Add("relic_owl");
            GameState.AddPack("relic_owl", 1);
            hud.transform.Find("_btnHintRelic").GetComponent<Button>().Press();
            Assert.Equal("猫头鹰护符——精准+5", TextOf(hud, "relicSlots/slot0/desc"));
            Assert.False(hud.transform.Find("relicSlots/slot1").gameObject.activeSelf);

            // ItemCount is zeroed to test the refusal; the test uses it as the turn's points, and
            // it is put back before the card is played for real.
            var points = GameFlow.PoolRecycler.ItemCount;
            GameFlow.PoolRecycler.ItemCount = 0;
            hud.ui_onCardDragStart(shown[0]);
            Engine.RunFrames(2);
            Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "行动力不足");
            GameFlow.PoolRecycler.ItemCount = points;

            // The leftmost goblin is chosen as the target of the first shown card, which kills it
            // within 1.5 seconds.
            var goblin = Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).First();
            hud.ui_onCardDragStart(shown[0]);
            hud.ui_onCardDragEnd(PointerAt(goblin.transform.position));
            Engine.RunSeconds(1.5f);
            Assert.Single(Game_XObj.OtherTeamObjs);
            Assert.Equal("★击杀所有敌人（残余 1）", TextOf(hud, "roomHint/_roomHintMsg"));
            // The hand is then one card short of the turn's draw, since the played card left it.
            Assert.Equal(GameFlow_Battle.TurnDraw - 1, GameFlow.PoolRecycler.Hands.Count);

            // Ending the turn lets the enemies act, and after three seconds the next turn has
            // started, making the count 2.
            hud.ui_btnEndTurn();
            Engine.RunSeconds(3f);
            Assert.Equal(2, GameFlow.PoolRecycler.TurnCount);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}

