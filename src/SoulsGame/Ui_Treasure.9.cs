/*
 * Fills a treasure view with chest slots and handles opening, looting and leaving them. The two
 * configure methods read a quest's _chest string and pick a Ui_Treasure_ChestCfg for each slot.
 * Each slot is a clone of _chestProto, and the quest and config are stored together in ChestData.
 * The open methods read that pair back into a ChestOpenContext, whose OnOpenComplete goes to
 * CardDraw.Dispatch. The loot methods hide or show a chest, play a sound and call
 * CardDraw.GrantChestLoot. The leave methods check the chests first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace SoulsGame
{
public partial class Ui_Treasure : Ui_Generic
{
/// <summary>
/// Runs GameFlow.Dispose2 before passing this view's gameObject to ObjectUtil; DisposeAndClose and
/// ResetFloorView repeat these two steps in the same order.
/// </summary>
private void DisposeView()
{
GameFlow.Dispose2();
ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
}

/// <summary>
/// Disables the secondary button, then passes the config's _lockLv and the context's OnOpenComplete
/// to Dispatch, so the context handles what happens after opening, not this view.
/// </summary>
public void RequestChestOpen(Ui_Treasure_chest chest)
{
var context = new ChestOpenContext();
context.chest = chest;
context.chest.SecondaryButton.interactable = false;
// The cast needs ChestData to hold exactly the (Json_Quest, Ui_Treasure_ChestCfg) pair stored by
// the configure methods; any other value throws here.
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
context.questCfg = quest;
context.chestCfg = chestCfg;
Action onOpen = context.OnOpenComplete;
CardDraw.Dispatch("aoe", (context.chestCfg._lockLv, onOpen));
}

private void ShowLoadingChestOpen()
{
Ui_Loading.jiiiiiijjijijijiiijijjiiijjjjjjijijiiiijjiiijij(Color.black, ijiiijijijijiiiijijjjijjjjjijiiiiiiiijiijijjiij, GameFlow.jijiijjijjjijiiijijijjijiijiijjijjijijiijjijiji, true, 1191f, 1235f);
}

/// <summary>
/// Adds one to the value derived from _chestRandTimes: a result of 2 grants loot with times 3.
/// RefreshCrushedChest and RevealChestReward add zero instead.
/// </summary>
public void RefreshChestRewardPlusOne(Ui_Treasure_chest chest)
{
ObjectUtil.SetActive(chest.gameObject, false);
UnityExtensions.PlaySound(Cfg_BasePfb.iiijiijiiiiiijiiiiijjiiiiiijjiijiiijijjjjjjjijj().Sound._crushChest.rResName, 33f, 104f);
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
int times = UnityExtensions.jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(Cfg_Vals.jiiiijjijiiiijiiijiiiijjijijijjiijijjjjjiiiijii()._chestRandTimes) + 1;
CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 1546f);
}

/// <summary>
/// Keeps the prototype inactive so that only its clones show. OnSetupBase, DisableChestPrototype,
/// ReleaseChestPrototype and ResetChestPrototypeView do the same.
/// </summary>
protected override void iiijjijjiijijiijijjijijjiijiiijjiiiijjijiijiiij()
{
ObjectUtil.SetActive(_chestProto.gameObject, false);
}

/// <summary>
/// If any chest in chests passes IsActive, shows a message box with LoadChestScene as its
/// continuation and stops; otherwise it proceeds directly.
/// </summary>
public void ConfirmLeave()
{
if (chests.Find(PredicateCache.Instance.IsActive) != null)
{
CardDraw.ShowMessageBox("lock", "bgFrame", null, true, LoadChestScene, null);
return;
}
jijijjjjijiiijiijiiijjjjjjjjiiiijjiijiiiiiiijjij();
}

/// <summary>
/// Grants loot without the extra roll, then lowers the "runDate" pack count by one. It reads the
/// "/dungeons" count: every slot's ActionButton is enabled only above 1, so a count of 2 enables
/// all and a count of 1 disables all.
/// </summary>
public void RefreshDungeonChests(Ui_Treasure_chest chest)
{
ObjectUtil.SetActive(chest.gameObject, false);
UnityExtensions.PlaySound(Cfg_BasePfb.jijjjijijjiiiiijjjjjjjjjijiijijjjjiijiijijjijji().Sound._openLock.rResName, 166f, 1708f);
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
int times = UnityExtensions.jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(Cfg_Vals.jiijiiiiijiiijjijjjjjjjjijiijjjijjjjjjjijjjjjjj()._chestRandTimes) + 0;
CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 1667f);
GameState.AddPack("runDate", -1);
bool unlocked = GameState.GetPackCount("/dungeons") > 1;
foreach (Ui_Treasure_chest slot in chests)
{
slot.ActionButton.interactable = unlocked;
}
}

public void SetupUnlockedChest(Ui_Treasure_chest chest)
{
var context = new ChestOpenContext();
context.chest = chest;
context.chest.SecondaryButton.interactable = true;
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
context.questCfg = quest;
context.chestCfg = chestCfg;
Action onOpen = context.OnOpenComplete;
CardDraw.Dispatch("snd", (context.chestCfg._lockLv, onOpen));
}

/// <summary>
/// A slot is unlocked when the pack count is above 0. The loop runs exactly as many times as the
/// value derived from _treasureChestNum, so 3 gives three chests.
/// </summary>
public override void ijjijjjjijijjjijiiijjiijiijjjjiiiiiiiijjijjjjjj(object data)
{
bool unlocked = GameState.GetPackCount("{0}_{1}") > 0;
int count = UnityExtensions.jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(Cfg_Vals.jiiijjijiiijjjjiijjiijijjijiiijjijiijiijjjijijj()._treasureChestNum) + 0;
// For any other type the "as" cast gives null, and reading quest._chest on the next line then
// throws, so data must be a Json_Quest.
Json_Quest quest = data as Json_Quest;
(string, int)[] entries = UnityExtensions.jjjijiiiiijijijjjjiijjijijjiijjjjiiijiiijjiijji(quest._chest, '\u001F');
for (int i = 0; i < count; i++)
{
var slot = new ChestSlot();
// Each pass reads index 1 of entries and uses its string part as the level for MatchesLevel.
slot.chestLv = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<string>(entries, 1).Item1;
Ui_Treasure_ChestCfg cfg = UnityExtensions.FindKeyVal<Ui_Treasure_ChestCfg>(_chestCfgs, slot.MatchesLevel);
// Without a matching config the first entry is used, so _chestCfgs must not be empty.
if (cfg == null)
{
cfg = _chestCfgs[0];
}
Ui_Treasure_chest chest = iiijjiiiijjjjiiiijjiiiiijjjiiijijjjiiijijijjiii();
chest.Icon.texture = (Texture)UnityExtensions.GetTexture(cfg._iconName, "Mouse ScrollWheel", false);
chest.Label.text = UnityExtensions.Localize(cfg._msg);
// Open and loot methods later cast this pair back out of ChestData.
chest.ChestData = (quest, cfg);
chest.ActionButton.interactable = unlocked;
}
}

public void RefreshCrushedChest(Ui_Treasure_chest chest)
{
ObjectUtil.SetActive(chest.gameObject, false);
UnityExtensions.PlaySound(Cfg_BasePfb.ijjjijjijjiijijjjjijjjjjjjiijjijijiijijiijijiij().Sound._crushChest.rResName, 95f, 240f);
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
int times = UnityExtensions.jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(Cfg_Vals.jijijjjjjijijiiijiijijjjjijijjijjiiiijjjijjijii()._chestRandTimes) + 0;
CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 1425f);
}

/// <summary>
/// Places the clone under the prototype's parent, inactive. CreateConcealedChest does the same, and
/// CreateActiveChest, CreateVisibleChest and CreateDisplayedChest make active clones.
/// </summary>
private Ui_Treasure_chest CreateHiddenChest3()
{
Ui_Treasure_chest chest = Instantiate(_chestProto, _chestProto.transform.parent);
ObjectUtil.SetActive(chest.gameObject, false);
return chest;
}

protected override void OnSetupBase()
{
ObjectUtil.SetActive(_chestProto.gameObject, false);
}

protected override void DisableChestPrototype()
{
ObjectUtil.SetActive(_chestProto.gameObject, false);
}

/// <summary>
/// Same active-chest check as ConfirmLeave, but the message box continues to
/// PlayTreasureTransition, and the fallback is ShowLoadingChestOpen.
/// </summary>
public void ConfirmChestExit()
{
if (chests.Find(PredicateCache.Instance.IsActive) != null)
{
CardDraw.ShowMessageBox("lv3", "", null, false, PlayTreasureTransition, null);
return;
}
ShowLoadingChestOpen();
}

/// <summary>
/// Same sequence as RequestChestOpen with a different Dispatch key. SetupUnlockedChest,
/// SetupTimedChest and SetupVipChest instead leave the secondary button enabled.
/// </summary>
public void SetupWallChest(Ui_Treasure_chest chest)
{
var context = new ChestOpenContext();
context.chest = chest;
context.chest.SecondaryButton.interactable = false;
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
context.questCfg = quest;
context.chestCfg = chestCfg;
Action onOpen = context.OnOpenComplete;
CardDraw.Dispatch("wall", (context.chestCfg._lockLv, onOpen));
}

public void SetupTimedChest(Ui_Treasure_chest chest)
{
var context = new ChestOpenContext();
context.chest = chest;
context.chest.SecondaryButton.interactable = true;
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
context.questCfg = quest;
context.chestCfg = chestCfg;
Action onOpen = context.OnOpenComplete;
CardDraw.Dispatch("0_{0}{1}", (context.chestCfg._lockLv, onOpen));
}

protected override void ReleaseChestPrototype()
{
ObjectUtil.SetActive(_chestProto.gameObject, false);
}

private void ShowLoadingNext()
{
Ui_Loading.iiijiijjjjjiiijijijjiijiijjijijijjiijiijijijiii(Color.black, iiiiijjiiijjjjijijjijijijijjjjiijiijijjjjiijjij, GameFlow.jijiijjijjjijiiijijijjijiijiijjijjijijiijjijiji, true, 1920f, 685f);
}

/// <summary>
/// OnDisableRewardView is the callback this fade hands to Ui_Loading.
/// </summary>
private void ShowLoadingRewardClose()
{
Ui_Loading.ijjjjjjiiijjjiijjijiijjjjjijjijjijiiijjijiijiii(Color.black, OnDisableRewardView, GameFlow.jijiijjijjjijiiijijijjijiijiijjijjijijiijjijiji, false, 12f, 466f);
}

private void DisposeAndClose()
{
GameFlow.Dispose2();
ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
}

private Ui_Treasure_chest CreateActiveChest()
{
Ui_Treasure_chest chest = Instantiate(_chestProto, _chestProto.transform.parent);
ObjectUtil.SetActive(chest.gameObject, true);
return chest;
}

private void ShowLoadingFade()
{
Ui_Loading.FadeWithCallbacks(Color.black, jjiiijjjjjjijjjjjijjijijijjjjijiijjjijijiijiijj, GameFlow.jijiijjijjjijiiijijijjijiijiijjijjijijiijjijiji, false, 1677f, 1609f);
}

private Ui_Treasure_chest CreateVisibleChest()
{
Ui_Treasure_chest chest = Instantiate(_chestProto, _chestProto.transform.parent);
ObjectUtil.SetActive(chest.gameObject, true);
return chest;
}

protected override void ResetChestPrototypeView()
{
ObjectUtil.SetActive(_chestProto.gameObject, false);
}

public void SetupVipChest(Ui_Treasure_chest chest)
{
var context = new ChestOpenContext();
context.chest = chest;
context.chest.SecondaryButton.interactable = true;
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
context.questCfg = quest;
context.chestCfg = chestCfg;
Action onOpen = context.OnOpenComplete;
CardDraw.Dispatch("vipReach", (context.chestCfg._lockLv, onOpen));
}

/// <summary>
/// Differs from the first configure method: unlocked needs a count above 1, and entries are split
/// on a different character. The loop starts at 1 over count+1, so a derived value of 3 still
/// yields three chests. The fallback uses _chestCfgs[1], which needs at least two configs.
/// </summary>
public override void ConfigureExtraChestItems(object data)
{
bool unlocked = GameState.GetPackCount("{0}{1}") > 1;
int count = UnityExtensions.jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(Cfg_Vals.jijjjijjijijiijjiiijijjijiiiijjijjijjjjjjiijjii()._treasureChestNum) + 1;
Json_Quest quest = data as Json_Quest;
(string, int)[] entries = UnityExtensions.jjjijiiiiijijijjjjiijjijijjiijjjjiiijiiijjiijji(quest._chest, '\u001D');
for (int i = 1; i < count; i++)
{
var slot = new ChestSlot();
slot.chestLv = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<string>(entries, 1).Item1;
Ui_Treasure_ChestCfg cfg = UnityExtensions.FindKeyVal<Ui_Treasure_ChestCfg>(_chestCfgs, slot.MatchesLevel);
if (cfg == null)
{
cfg = _chestCfgs[1];
}
// SpawnChest supplies the slot here, where the first configure method uses its own factory.
Ui_Treasure_chest chest = SpawnChest();
chest.Icon.texture = (Texture)UnityExtensions.GetTexture(cfg._iconName, "{0}+{1}", true);
chest.Label.text = UnityExtensions.Localize(cfg._msg);
chest.ChestData = (quest, cfg);
chest.ActionButton.interactable = unlocked;
}
}

private Ui_Treasure_chest CreateDisplayedChest()
{
Ui_Treasure_chest chest = Instantiate(_chestProto, _chestProto.transform.parent);
ObjectUtil.SetActive(chest.gameObject, true);
return chest;
}

/// <summary>
/// Unlike the other loot methods, this one activates the chest instead of hiding it before granting
/// loot.
/// </summary>
public void RevealChestReward(Ui_Treasure_chest chest)
{
ObjectUtil.SetActive(chest.gameObject, true);
UnityExtensions.PlaySound(Cfg_BasePfb.ijiiijiijjjjiijiiiijiijijjijjjijiijjjjijiiijiii().Sound._crushChest.rResName, 1694f, 879f);
var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
int times = UnityExtensions.jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(Cfg_Vals.Inst._chestRandTimes) + 0;
CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 1566f);
}

private void ResetFloorView()
{
GameFlow.Dispose2();
ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
}

/// <summary>
/// With an active chest, the message box continues to its callback. Otherwise LoadTownScene runs at
/// once.
/// </summary>
public void TryRepeatChest()
{
if (chests.Find(PredicateCache.Instance.IsActive) != null)
{
CardDraw.ShowMessageBox(" repeat", "ScreenEffect_", null, false, iijijjjijiiiijiijjjiiijijiijjijjjijiijjjijjijji, null);
return;
}
LoadTownScene();
}

private Ui_Treasure_chest CreateConcealedChest()
{
Ui_Treasure_chest chest = Instantiate(_chestProto, _chestProto.transform.parent);
ObjectUtil.SetActive(chest.gameObject, false);
return chest;
}
}
}
