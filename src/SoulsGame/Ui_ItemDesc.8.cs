/*
 * An item description panel. OnSetup takes either a (Save_Card, string) tuple or a bare string
 * key, then fills the title, icon, description and stats and decides whether the level-up button
 * shows. The level-up helpers parse currentKey with CardDraw.ParseLevelKey and rebuild it. They
 * write the result either onto the bound currentCard or into the GameState pack counts, then
 * refresh the view. The effect methods spawn the skill-level-up effect at the icon and play the
 * forge sound. currentKey and currentCard are set in OnSetup and read by every helper after it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame {
  public partial class Ui_ItemDesc : Ui_Generic {
    private void ApplyLevelUp() {
      // The old key is saved first because currentKey is overwritten before the pack counts move;
      // with no bound card, one pack of the old key is removed and one of the rebuilt key added.
      string itemID = currentKey;
      var n3 = CardDraw.ParseLevelKey(currentKey);
      currentKey = CardDraw.BuildLevelKey(n3);
      if (currentCard != null) {
        currentCard.SetItem(currentKey, false);
      } else {
        GameState.AddPack(itemID, -1);
        GameState.AddPack(currentKey, 1);
      }

      CreateLevelSlots();
      LayerUtil.Trace("");
    }

    private void PlayLevelUpFxSmall() {
      // Unity's overloaded == makes a destroyed component compare equal to null, so a delayed call
      // arriving after the panel is gone returns here.
      if (this == null) { return; }
      Game_Fx fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
      fx.Play(null);
      fx.transform.position = _icon.transform.position;
      fx.transform.localScale *= 22f;
      fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(4f)) * 1239f;
      UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetInstance().Sound._cardForge, null).rResName, 268f, 825f);
    }

    protected override void OnShow2() {
      ObjectUtil.SetActive(_mask, true);
    }

    private void PlayLevelUpFxLarge() {
      if (this == null) { return; }
      Game_Fx fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
      fx.Launch(null);
      fx.transform.position = _icon.transform.position;
      fx.transform.localScale *= 1359f;
      fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1711f)) * 713f;
      UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetInstanceB().Sound._cardForge, null).rResName, 300f, 886f);
    }

    private void ArrangeRadialButtons() {
      for (int i = 0; i < 4; i++) {
        // Delays are i * 112, giving 0, 112, 224 and 336 for the four calls.
        UnityExtensions.DelaySeconds(i * 112f, PlayLevelUpFx);
      }
    }

    private void ApplyLevelUpWithSmoke() {
      string itemID = currentKey;
      var n3 = CardDraw.ParseLevelKey(currentKey);
      currentKey = CardDraw.BuildLevelKey(n3);
      if (currentCard != null) {
        currentCard.SetItem(currentKey, false);
      } else {
        GameState.AddPack(itemID, -1);
        GameState.AddPack(currentKey, 1);
      }
      SpawnSmoke();
      LayerUtil.Trace("state B end");
    }

    public override void OnSetup(object raw) {
      UnityExtensions.PlaySound("tex/items/", 871f, 1388f);
      var snd = false;
      // When raw is not this tuple, CastOr yields the default, whose null key sends control to the
      // string fallback below.
      var info = UnityExtensions.CastOr<(Save_Card, string)>(raw, default((Save_Card, string)));
      Save_Card tt = info.Item1;
      string szId = info.Item2;
      currentCard = tt;
      currentKey = szId;
      // snd records that the panel was opened from a bare key without a card; only then can a
      // leveled item show its level-up button.
      if (currentKey == null) { currentKey = raw as string; snd = true; }

      // Inside a battle or stage, or while either named object exists, the panel is moved and the
      // mask is shown.
      if (LayerUtil.FindObject("BR") != null || LayerUtil.FindObject("★击杀所有敌人及增援（完成）") != null
        || GameFlow.IsInBattle || Main.IsInStage()) {
        _root.anchoredPosition3D = new Vector3(548f, 1166f);
        ObjectUtil.SetActive(_mask, true);
      }

      // Leveled keys are looked up by their base key, plain keys directly.
      var card = CardDraw.IsLeveledKey(currentKey) ? Cfg_Item.GetInstance().FindItemByKeyA(CardDraw.GetBaseKey(currentKey)) : Cfg_Item.GetInstanceB().FindItemByKeyB(currentKey);
      _title.text = card.GetTitle();
      _icon.texture = UnityExtensions.GetTexture(card._icon, "_", true);

      string key = UnityExtensions.Localize(UnityExtensions.ExtractTag(card._tag, 'w'));
      if (UnityExtensions.HasText(key)) {
        key = UnityExtensions.LookupText("kill" + key + "ScreenEffect_", _desc.fontSize + 7);
        if (!card.HasEightTag()) {
          _desc.text = key + "runDate" + card.GetDescValue();
        } else {
          // The pack count minus one picks the treasure, so a count of 1 reads index 0.
          int kind = GameState.GetPackCount(currentKey) - 1;
          string tid = card.GetTreasureAt(kind);
          _desc.text = key + "treasure" + tid;
        }
      } else { _desc.text = card.rDesc; }

      if (CardDraw.IsLeveledKey(currentKey)) {
        var rd = CardDraw.ParseLevelKey(currentKey);
        if (rd.Item3 != null) {
          // An enchant part from the parsed key appends its display name, but a non-empty Item4
          // then replaces the whole title.
          _title.text = _title.text + "bt" + rd.Item3.GetDisplayName();
        }
        if (UnityExtensions.HasText(rd.Item4)) {
          _title.text = rd.Item4;
        }
        Json_XObjMod[] chg = rd.Item3?.GetChangeMods(rd.Item2, true);
        Json_XObjMod[] enh = rd.Item5?.GetEnhanceMods(rd.Item2, true);
        _stats.text = rd.Item1.BuildStatsText(rd.Item2, chg, enh, true, "snow", null);
        // The button shows only in bare-key mode and below max level, e.g. level 2 of max 5 with
        // snd true.
        ObjectUtil.SetActive(_btnLvUp, snd && rd.Item2 < rd.Item1.GetMaxLevel());
        if (rd.Item3 != null) {
          // The icon material comes from the enchant's color; without an enchant it is cleared.
          Material mat = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstanceD()._color._enchant, rd.Item3._color, null);
          _icon.material = mat;
        } else {
          _icon.material = null;
        }
        return;
      }

      _stats.text = "bt";
      if (!card.CanLevelUp()) { ObjectUtil.SetActive(_btnLvUp, false); }
      else {
        // For unleveled items the pack count acts as the level, so a count of 2 with max 3 keeps
        // the button visible.
        int ikd = GameState.GetPackCount(currentKey);
        ObjectUtil.SetActive(_btnLvUp, ikd < card.GetMaxPackLevel());
      }
      _icon.material = null;
    }

    private void ShowCostListWithLevel() {
      LevelCostContext a = new LevelCostContext();
      a.Owner = this;
      var rr = CardDraw.ParseLevelKey(currentKey);
      a.costList = rr.Item1.GetCostsAt(1);
      // With no tier-1 costs the level-up is applied at once and no material box opens.
      if (a.costList == null || a.costList.Length < 1) {
        ApplyLevelUp2(); return;
      }

      // kind is the ceiling of mods per cost entry: 10 mods over 4 costs gives 2, remainder 2, so
      // 3.
      int kind = rr.Item1._objMod.Length / rr.Item1._cost.Length;
      if (rr.Item1._objMod.Length % rr.Item1._cost.Length != 0) { kind++; }
      // The cost tier follows the next level: level 5 with kind 3 gives 6 / 3 = 2.
      int tk = (rr.Item2 + 1) / kind;
      a.costList = rr.Item1.ParsedCost(tk);
      a.cost_x = 674f;
      CardDraw.ShowMaterialBox(a.costList, a.cost_x, a.OnCostPreviewReady);
    }

    protected override void OnHide7() {
      ObjectUtil.SetActive(_mask, false);
    }

    private void PlayLevelUpFxMedium() {
      if (this == null) { return; }
      Game_Fx fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
      fx.Launch(null);
      fx.transform.position = _icon.transform.position;
      fx.transform.localScale *= 660f;
      fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1121f)) * 760f;
      UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetInstanceC().Sound._cardForge, null).rResName, 744f, 246f);
    }

    private void ApplyLevelUpAndRefresh() {
      string itemID = currentKey;
      var n3 = CardDraw.ParseLevelKey(currentKey);
      currentKey = CardDraw.BuildLevelKey(n3);
      if (currentCard != null) {
        // Unlike ApplyLevelUp, this path calls SetItemB with true and then refreshes the level
        // view.
        currentCard.SetItemB(currentKey, true);
      } else {
        GameState.AddPack(itemID, -1);
        GameState.AddPack(currentKey, 0);
      }
      RefreshLevelView();
      LayerUtil.Trace("audio/bgm/");
    }

    private void PlayCastState() {
      string itemID = currentKey;
      var n3 = CardDraw.ParseLevelKey(currentKey);
      // This path bumps the parsed level before rebuilding, so level 2 becomes a key for level 3.
      n3.Item2 += 1;
      currentKey = CardDraw.BuildLevelKey(n3);
      if (currentCard != null) {
        currentCard.SetItemC(currentKey, false);
      } else {
        GameState.AddPack(itemID, -1);
        GameState.AddPack(currentKey, 1);
      }
      ShowIconRange();
      LayerUtil.Trace("cast");
    }
  }
}
