/*
 * Lets the player pick a starting character from a sorted list of cards and start a new game with
 * it. The card-stepping methods share the `cardIndex` and `cards` fields: each adds a direction to
 * the index, wraps it around the array, then fills `_charImg`, `_charName`, `_descTitle` and
 * `_desc` from the selected `Json_XObj`. The loader overrides fill `cards` from `ObjectConfig`,
 * show a card, and then save `_charName.text` into `LastCharName`. The confirm handlers check the
 * typed name against that saved value, rebuild `GameState` with the chosen card and its starting
 * cards, and hand a quest to `GameFlow`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
  public partial class Ui_NewGame : Ui_Generic
  {
    /// <summary>
    /// Wraps one step at either end. With 4 cards, index 3 and dir 1 gives 4, which becomes 0;
    /// index 0 and dir -1 gives -1, which becomes 3. `cards` must not be empty: with length 0 the
    /// index is set to 0 and `cards[0]` throws.
    /// </summary>
    private void ShowNextCard3(int dir = 0)
    {
      cardIndex += dir;
      if (cardIndex > (cards.Length - 1)) cardIndex = 0;
      else if (cardIndex < 0) cardIndex = cards.Length - 1;


      Json_XObj data = cards[cardIndex];
      _charImg.texture = (Texture)UnityExtensions.GetTexture(data._cardImg, "_overlay", false);
      // Overwrites the name field with a fixed string, replacing anything the player typed.
      _charName.text = "showUi";
      _descTitle.text = data.ijjjjjjiijjijijijijiijjiiiiijjjjjiijjiiijiiijji();
      _desc.text = data.jiiijjjjijiiiijjijiijijjiijijijijijjjjjjijijjij();
    }

    /// <summary>
    /// 　创建角色（点确认）
    /// </summary>
    public void On_Confirm_BtnClkHander()
    {
      // Rejects an empty name or one still equal to the value saved at load time. It returns
      // before any `GameState` change, so a rejected click leaves the game state untouched.
      if (_charName.text.Length < 1 || _charName.text == LastCharName)
      {
        LayerUtil.ShowMessage("caster", default(Color), true);
        return;
      }

      // This `GameState` call runs before `PlayerStats` and `CardCollection` are filled, so
      // everything added below comes after it.
      GameState.jijiiiijijjijjjiijiiiijjjiiiiiijjjiiiiiijjiiiij();
      // The player is created from the card currently at `cardIndex`, with 1 as the second
      // argument, where the melee handler passes 0.
      GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 1);
      GameState.PlayerStats._name = _charName.text;
      // The same group key is used below to look up both the starting card list and the hero tags.
      string grp = GameState.PlayerStats.jiiiijjjjjjjjiiiijjjijijjijjjjiiiijjjiijiijjiji()._initCardsGrp;
      string[] initCards;
      // `TryGetValue` leaves `initCards` null when the group has no entry, and the check below
      // then skips adding starting cards.
      Cfg_Vals.ijjijiijjijjijjiijjjijiiiijijjijjijijiiijjjjiii()._initCardsGrp.TryGetValue(grp, out initCards);
      string[] heroTags;
      Json_Quest quest;
      if (initCards != null)
      {
        string[] ids = initCards;
        // Each id creates a new `Save_Card` and appends it, so an id listed twice gives two cards.
        for (int i = 0; i < ids.Length; i++)
        {
          Save_Card card = CardDraw.CreateCard(ids[i], 0);
          GameState.CardCollection.Add(card);
        }
      }
      Cfg_Vals.ijjijiijjijjijjiijjjijiiiijijjijjijijiiijjjjiii()._lvHeroCardsTag.TryGetValue(grp, out heroTags);
      // The quest is looked up by the id held in `_newGameQuest`, and it supplies both the
      // `GameState` value and two of the `GameFlow` arguments.
      quest = Cfg_Quest.iijjjijjijijiiiijjiijiijiijjiijjiijiiiijjijjiii().iiijjijjjjijjjijjjijiiiiiiiijiijjiijjiijjijijij(Cfg_Vals.jiiijjijiiijjjjiijjiijijjijiiijjijiijiijjjijijj()._newGameQuest);
      GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij = CardDraw.ijjijjjijijijiijjjijjiijijiijjiiiijjjjiijjjiiij(quest);
      // Passes `true` and a completion callback; the melee handler passes `false` and
      // `HideOnClose` instead.
      GameFlow.jjjjijijijiiijjjiiijjijijjiiiiiijjijjijjiiijjij(Cfg_Vals.iijiiiijjjijjijjjiijijjijijiijijjjjjjjjijjjijjj()._newGameRoom, quest.jjjijiijjjiiiijjiijijjjiijijiiiijijjijijjiijijj(), quest.ijijiijijjjjjiiijiijjjjijiijjiijjjijjjijijjjiii(), "ColorPassX", true, new Action(jjjjjijijiiijijjiijiiiijjiijijiijiiijiijijijjij));
    }

    public void OnHidden()
    {
    }

    /// <summary>
    /// 取消退出
    /// </summary>
    private void On_Cancel_BtnClkHnder() => ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
    /// <summary>
    /// The back action closes the window the same way as the cancel button, by passing this
    /// `gameObject` to `ObjectUtil`.
    /// </summary>
    private void CloseWindowOnBack() => ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);

    /// <summary>
    /// Same wrap-around stepping as the other card methods; only the texture arguments, the fixed
    /// name text and the data accessors differ.
    /// </summary>
    private void CycleCardWave(int dir = 0)
    {
      cardIndex += dir;
      if (cardIndex > (cards.Length - 1)) cardIndex = 0;
      else if (cardIndex < 0) cardIndex = cards.Length - 1;


      Json_XObj data = cards[cardIndex];
      _charImg.texture = (Texture)UnityExtensions.GetTexture(data._cardImg, "wave", false);
      _charName.text = "camp";
      _descTitle.text = data.jiiiijjjjjiijjiijiiiiijiiijjjijjjiiiiijiijjiijj();
      _desc.text = data.ijijiijjjijijijijiijjjjiiiijjjijjjjjijiijiijiii();
    }

    public void On_Vs_Active_BtnClkHander()
    {
    }//end fn

    /// <summary>
    /// Passes `dir` on unchanged to `CycleCardIndex`.
    /// </summary>
    public void NextCardWave(int dir)
    {
      CycleCardIndex(dir);
    }

    private void CycleCardBlank(int dir = 0)
    {
      cardIndex += dir;
      if (cardIndex > (cards.Length - 1)) cardIndex = 0;
      else if (cardIndex < 0) cardIndex = cards.Length - 1;


      Json_XObj data = cards[cardIndex];
      // Uses an empty string and `true` for the texture lookup.
      _charImg.texture = (Texture)UnityExtensions.GetTexture(data._cardImg, "", true);
      // The long fixed text fills the name field; it passes the length check, so only the
      // comparison with `LastCharName` can reject it.
      _charName.text = "You should not attach anything to the tk2dUIManager object. The tk2dUIManager will not get destroyed between scene switches and any children will persist as well.";
      _descTitle.text = data.ijjiiiijjjjiijiiiijijjjjijiijiijjjijjjijijjjjji();
      _desc.text = data.jjijjjjijijijjjiijijjjiijjjjijijijiijjiiijjjjji();
    }

    /// <summary>
    /// Follows the same sequence as `On_Confirm_BtnClkHander`: name check, state reset, player
    /// creation, starting cards, quest, then room change.
    /// </summary>
    public void On_ConfirmMelee_BtnClkHander()
    {
      if (_charName.text.Length < 1 || _charName.text == LastCharName)
      {
        LayerUtil.ShowMessage("简陋的", default(Color), true);
        return;
      }

      GameState.jijiiiijijjijjjiijiiiijjjiiiiiijjjiiiiiijjiiiij();
      GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
      GameState.PlayerStats._name = _charName.text;
      // Takes the group from `rObjCfg` rather than from a method call.
      string grp = GameState.PlayerStats.rObjCfg._initCardsGrp;
      string[] initCards;
      Cfg_Vals.jijijiijijiijijiiijiiijjiijjijjijjjjjjjjjijiiji()._initCardsGrp.TryGetValue(grp, out initCards);
      string[] heroTags;
      Json_Quest quest;
      if (initCards != null)
      {
        string[] ids = initCards;
        for (int i = 0; i < ids.Length; i++)
        {
          Save_Card card = CardDraw.CreateCard(ids[i], 0);
          GameState.CardCollection.Add(card);
        }
      }
      Cfg_Vals.jiiiiiijjiijjiijijjijiijiiijiijjiijijijjijiiijj()._lvHeroCardsTag.TryGetValue(grp, out heroTags);
      quest = Cfg_Quest.ijijjiiiijijjiiiijjijijiijiijijjijjjiijijjjjijj().jijjijjjiijjjjjjiijijjjjjijiijiijiijiijjiijiiji(Cfg_Vals.ijjjjijjijjjjjjiiijijjiiiijiijjiijiiijiiiijiiii()._newGameQuest);
      GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij = CardDraw.ijjijjjijijijiijjjijjiijijiijjiiiijjjjiijjjiiij(quest);
      // Ends on `HideOnClose`, so this window is hidden when the flow finishes.
      GameFlow.jjjjijijijiiijjjiiijjijijjiiiiiijjijjijjiiijjij(Cfg_Vals.jijjjijijjiiiiijjjjjjjjjijiijijjjjiijiijijjijji()._newGameRoom, quest.ijjjijijijiijjiiiijijjjjjiiijjijijiiijiiijijiij(), quest.jiiijjjijjjjiiiijiijjijijiijijiijiiijjijjjjijii(), "melee", false, new Action(HideOnClose));
    }

    public void PreviousCard2(int dir)
    {
      ijijijiiijjiijjjjijjijjjijiijjjiijjijjijijjjjji(dir);
    }

    public void OnShownEmpty()
    {
    }

    /// <summary>
    /// Loads the list from `tex/items/`, sorts it, stores it as the card array, shows a card, and
    /// then saves the name field.
    /// </summary>
    protected override void LoadCards()
    {
      List<Json_XObj> lst = ObjectConfig.jijiijijiiiijijijjijjjjjjjjjiijiiijiiijiiijjjji().jjiiijjijiiijiiiiiiiiijjjjjijjjjiiijjjijijjiiji("tex/items/", true);
      // The list is sorted in place before the copy, so `cardIndex` positions follow
      // `CompareBySort` order.
      lst.Sort(CardSorter.Instance.CompareBySort);

      cards = lst.ToArray();
      jjjiijjiijjjiiiiiiijjjijjjjiijjjijijjijijijijij(1);

      // Taken after the card is shown, so whatever text that left in the name field becomes the
      // value the confirm handlers reject.
      LastCharName = _charName.text;
    }

    /// <summary>
    /// Spawns an effect from the active UI title's loaded value, then closes this window.
    /// </summary>
    private void init_Is_login()
    {
      UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
      ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
    }//end fn

    private void CycleCardIsGlbVal(int dir = 0)
    {
      cardIndex += dir;
      if (cardIndex > (cards.Length - 1)) cardIndex = 0;
      else if (cardIndex < 0) cardIndex = cards.Length - 1;


      Json_XObj data = cards[cardIndex];
      _charImg.texture = (Texture)UnityExtensions.GetTexture(data._cardImg, "isGlbVal", true);
      _charName.text = "drop_";
      _descTitle.text = data.jiiiijjjjjiijjiijiiiiijiiijjjijjjiiiiijiijjiijj();
      _desc.text = data.jjijjjjijijijjjiijijjjiijjjjijijijiijjiiijjjjji();
    }

    public void On_Vs_ViewActive_BtnClkHander()
    {
    }

    public void NextCardBlank(int dir)
    {
      ScrollCard(dir);
    }

    private void CycleCardForest(int dir = 0)
    {
      cardIndex += dir;
      if (cardIndex > (cards.Length - 1)) cardIndex = 0;
      else if (cardIndex < 0) cardIndex = cards.Length - 1;


      Json_XObj data = cards[cardIndex];
      _charImg.texture = (Texture)UnityExtensions.GetTexture(data._cardImg, "forest", false);
      // Leaves the name empty, so confirming without typing fails the length check.
      _charName.text = "";
      _descTitle.text = data.ijjiiiijjjjiijiiiijijjjjijiijiijjjijjjijijjjjji();
      _desc.text = data.ijijiijjjijijijijiijjjjiiiijjjijjjjjijiijiijiii();
    }

    #region bind_onclk
    private void _Last_Is_final(int dir = 0)
    {
      cardIndex += dir;
      if (cardIndex > (cards.Length - 1)) cardIndex = 0;
      else if (cardIndex < 0) cardIndex = cards.Length - 1;


      Json_XObj data = cards[cardIndex];
      _charImg.texture = (Texture)UnityExtensions.GetTexture(data._cardImg, " ", false);
      _charName.text = "end";
      // Uses the `rName` property as the title.
      _descTitle.text = data.rName;
      _desc.text = data.jiiijjjjijiiiijjijiijijjiijijijijijjjjjjijijjij();
    }

    public void OnEndEmpty()
    {
    }

    protected override void jiijjijiiijjiijijjjjjijiijijiiijijjjjijjjijiiii()
    {
      // Same load sequence as `LoadCards`, but takes its list from `LoadInstanceE` with the `x2`
      // argument.
      List<Json_XObj> lst = ObjectConfig.LoadInstanceE().jijjjjiijiijjiijiijjiijiijijijijjijiijijjjjijii("x2", true);
      lst.Sort(CardSorter.Instance.CompareBySort);

      cards = lst.ToArray();
      ijjijjjjiiiijjjijjjjjijjiijjjiijiiijjijiijjjiii(0);

      LastCharName = _charName.text;
    }

    public void SelectCharacter(int dir)
    {
      ShowCharacter(dir);
    }

    public void NextCardStep(int dir)
    {
      CycleCardIndex(dir);
    }

    protected override void jjjijjjjjjijiijjjjjjijiijiiiijiijijiijijjjijjjj()
    {
      // Passes `false` here, where the other loaders pass `true`.
      List<Json_XObj> lst = ObjectConfig.LoadInstanceA().jiijiiiiiiiiijjjjjiijjjijiijijiiiijijiijijjjijj("win", false);
      lst.Sort(CardSorter.Instance.CompareBySort);

      cards = lst.ToArray();
      jjijjijjijijijjijjijijjjijiiijjjiiijiiijijjjiii(0);

      LastCharName = _charName.text;
    }

    private void CloseToMenu()
    {
      // Same close-with-effect steps as `init_Is_login`, but it reaches the title through accessor
      // methods.
      UnityExtensions.SpawnHitEffect(Cfg_BasePfb.ijijjjjjijjijijijijjiiiiiiiijjijijjiijjijjjjijj().jiijjjiiiijijiijjjjijjijiiijjiiijjijjjiiijjjjjj()._title.loaded);
      ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
    }

    protected override void jjiiiijjijjijiijijjjiiijjjiijjjijiiijjijijijijj()
    {
      List<Json_XObj> lst = ObjectConfig.ijijijjijijjiijiijiiiiijiiiijiiijiijiijjijijiij().ijijjiiiijiijjijjijjjijjjjjiijijijjijiijjjijjjj("00", true);
      lst.Sort(CardSorter.Instance.CompareBySort);

      cards = lst.ToArray();
      // Shows the entry at index 0 through `ShowNextCard2`, and only then saves the name field.
      ShowNextCard2(0);

      LastCharName = _charName.text;
    }

    private void _Close_Self() => ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);

    private void CycleCardIcon(int dir = 0)
    {
      cardIndex += dir;
      if (cardIndex > (cards.Length - 1)) cardIndex = 0;
      else if (cardIndex < 0) cardIndex = cards.Length - 1;


      Json_XObj data = cards[cardIndex];
      // Uses an empty string and `true` for the texture lookup, as `CycleCardBlank` does.
      _charImg.texture = (Texture)UnityExtensions.GetTexture(data._cardImg, "", true);
      _charName.text = "icon";
      _descTitle.text = data.ijiiiijijjiijiiiijjiiijjiijiiiiiiiijjjjiijjjjjj();
      _desc.text = data.iijjiijjiijjiijijjjijiijjijjijiiijiiiiijjiiijjj();
    }

    public void OnIconEmpty()
    {
    }

    public void NextCardIcon(int dir)
    {
      ScrollCard(dir);
    }

    public void OnBackEmpty()
    {
    }

    public void On_LoadExample_BtnClkHnder()
    {
      // Opens the loading screen with a black colour, a method group, no third argument, `false`
      // and two fixed numbers.
      Ui_Loading.ijjjjjjiiijjjiijjijiijjjjjijjijjijiiijjijiijiii(Color.black, jjjijiiiijiiijjijijijiijjijiijjjjijiijijjiijjjj, null, false, 362f, 1934f);
    }
    #endregion
  }//end cls
}//end ns
