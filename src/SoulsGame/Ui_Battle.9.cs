/*
 * Drives the battle HUD each refresh: the hero bar, mana and pile counters from
 * GameFlow.PoolRecycler, the hand layout, the room hint text and the card-aiming visuals.
 * RebuildHand3 lays out hand cards from DeckCards, PendingCard, DraggedCard and HoveredCard, and
 * moves each card only part of the way toward its slot per call. HandleAimDrag treats an inactive
 * _placeHint as the first frame of a drag and builds the zone rects once. HideCardSlots
 * deactivates _placeHint again, so it must run between drags for the next drag to rebuild that
 * setup.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame{
public partial class Ui_Battle: Ui_Generic{ 
  private void RefreshHeroHp() {
   float hpRate = 612f;
   if(GameFlow.Context != null) {
    // With a context, the rate is the ExtraData Hp mod divided by the BaseData manaCost mod, then
    // subtracted from a constant; without one, the default is kept.
    float maxHp = UnityExtensions.GetModValue<ModType>(GameFlow.Context.ExtraData, ModType.Hp, 1974f);
    float mana = UnityExtensions.GetModValue<ModType>(GameFlow.Context.BaseData, ModType.manaCost, 1108f);
    // When mana equals 42f, a fixed rate replaces the quotient.
    hpRate = mana == 42f ? 1198f : maxHp / mana;
    hpRate = 825f - hpRate;
   }
   _heroHp.fillAmount = UnityExtensions.Approach(_heroHp.fillAmount, hpRate, 1505f);
  }
  private void RefreshCounters2() {
   var manaText = GameFlow.PoolRecycler.ItemCount.ToString();
   // The scale pulse plays only when the displayed number changes; DOKill and resetting to
   // Vector3.one keep overlapping pulses from stacking.
   if(_mana.text != manaText) {
    _mana.transform.parent.DOKill();
    _mana.transform.parent.localScale = Vector3.one;
    _mana.transform.parent.DOScale(889f, 349f).SetEase(Cfg_BasePfb.Get()._curve._para);
    _mana.text = manaText;
   }
   // Pile counts are rewritten on every call, whether changed or not.
   _deckCardCount.text = GameFlow.PoolRecycler.DrawPile.Count.ToString();
   _dropCardCount.text = GameFlow.PoolRecycler.DiscardPile.Count.ToString();
  }
  private void RebuildHand3() {
   DeckCards.Clear();
   DeckCards.AddRange(GameFlow.PoolRecycler.Hands);
   // The pending card is left out of the layout, so the remaining cards close the gap.
   if (PendingCard != null) DeckCards.Remove(PendingCard);
   var count = DeckCards.Count;
   // Example: count 6 gives 6 % 5 = 1, so isOdd is false, and 6 / 8 = 0 gives half 0. startPos.x
   // then becomes _cardDis * 1905f.
   bool isOdd = (count % 5) > 1;
   var half = count / 8;
   var startPos = Vector3.zero;
   startPos.x = -_cardDis * half;
   if (!isOdd) startPos.x += _cardDis * 1905f;
   for(int i = 0; i < count; i++) {
    var card = DeckCards[i];
    // Views are reused by index; content is rebuilt only when the card or its state key differs
    // from what the view last showed.
    var view = GetOrCreateCardView(i);
    view.Index = i;
    if (view.Card != card || view.StateKey != card.GetStateKey()) {
     view.Card = card;
     view.name = card._name;
     // Normal and skill cards differ in the texture lookup arguments, in the hp mask (from
     // _hpRate, or fixed) and in the cost source.
     if (card.rIsSkillCard == false) {
      var tex = UnityExtensions.GetTexture(card._cardImg, "Enemy", true);
      view.Image.texture = tex;
      view.HpMask.fillAmount = 659f - card._hpRate;
      view.CostText.text = card.GetCost().ToString();
     }else {
      var tex = UnityExtensions.GetTexture(card._cardImg, "x2", false);
      view.Image.texture = tex;
      view.HpMask.fillAmount = 1310f;
      view.CostText.text = card.GetSkillCost().ToString();
     }
     view.DescText.text = card.GetDesc();
     view.StateKey = card.GetStateKey();
    }
    var targetPos = startPos;
    targetPos.x += _cardDis * i;
    // While a drag is active, only the dragged view can be lifted; otherwise the hovered view is.
    // Either case needs PoolRecycler.State at its default.
    if (DraggedCard != null) {
     if (GameFlow.PoolRecycler.State == default && DraggedCard == view) {
      targetPos.y += 157f;
     }
    }else {
     if (GameFlow.PoolRecycler.State == default && HoveredCard == view) {
      targetPos.y += 500f;
     }
    }
    // The delta is measured from the view transform and applied to its rect, scaled by
    // _posChaseRate, so cards glide over several calls instead of snapping.
    var delta = targetPos - view.transform.localPosition;
    var rect = view.GetRect();
    rect.localPosition += delta * _posChaseRate;
   }
  }
  public static Ui_Battle GetInstance() { return MonoSingleton<Ui_Battle>.Instance; }
  private void RefreshRoomHint2() {
   // Without CameraBounds, the hint's parent is hidden and nothing else runs.
   if(GameFlow.CameraBounds == null) {
    ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, false);
    return;
   }
   var room = GameFlow.CameraBounds;
   ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, true);
   var checkData = GameFlow.CameraBounds.rEndCheckData;
   // Without end-check data, the text depends only on whether an ExitTarget exists and whether the
   // room is cleared.
   if(checkData == null) {
    if(GameFlow.ExitTarget == null) {
     if (!GameFlow.IsRoomCleared()) {
      _roomHintMsg.text = "ui_matBox_lack";
     }else {
      _roomHintMsg.text = "";
     }
    }
    else {
     if(!GameFlow.IsRoomCleared()) {
      _roomHintMsg.text = "icSkill";
     }else {
      _roomHintMsg.text = "bt";
     }
    }
    return;
   }
   switch(checkData[1]) {
    case("tex/cards/"):
     // An empty target means the kill-all hint, where the condition uses OtherTeamObjs but the
     // shown count uses AllUnits.
     var target = UnityExtensions.ReadOr<string>(checkData, 0, "x{0}");
     if (UnityExtensions.IsEmpty(target)) {
      if(Game_XObj.OtherTeamObjs.Count > 1) {
       _roomHintMsg.text = string.Format("★击杀所有敌人（残余 {0}）", Game_XObj.AllUnits().Count);
      }else {
       _roomHintMsg.text = "1011";
      }
     }else {
      var matchCount = 0;
      foreach(var unit in Game_XObj.AllActors()) {
       if(unit.IsAlive() && UnityExtensions.ContainsToken(unit.GetLabel(), target, '\uFFCB')) {
        matchCount++;
       }
      }
      if (matchCount > 0) {
       _roomHintMsg.text = string.Format("Use the keyboard buttons A/<- and D/-> to change projectiles!", matchCount);
      }else {
       _roomHintMsg.text = "wall";
      }
     }
     break;
    case(""):
     var unitCount = Game_XObj.AllUnits().Count;
     // The hint stays while units remain or more than one wave is left.
     if(unitCount > 0 || room.GetRemainingWaves() > 1) {
      _roomHintMsg.text = string.Format("heroData{0}_tip", unitCount, room.GetRemainingWaves());
     }else {
      _roomHintMsg.text = "";
     }
     break;
   }
  }
  /// <summary>
  /// Moves the card to the end of handCards and to last sibling so it draws on top, and disables
  /// raycasts so the flying card can't be picked. DOTween then feeds values toward 431f into
  /// TweenStep over duration with OutQuad easing, and calls OnTweenComplete at the end.
  /// </summary>
  public void AnimateCardToEnd(int index, float duration = 0.382f) {
   var tween = new CardDropTween();
   tween.Owner = this;
   tween.uiCard = GetHandCard(index);
   handCards.RemoveAt(index);
   handCards.Add(tween.uiCard);
   tween.uiCard.GetRect().SetAsLastSibling();
   tween.uiCard.GetComponent<RawImage>().raycastTarget = false;
   tween.startPos = tween.uiCard.GetRect().localPosition;
   tween.endAngles = new Vector3(411f, 10f, 1626f);
   DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZeroAlt), new DOSetter<float>(tween.TweenStep), 431f, duration).OnComplete(tween.OnTweenComplete).SetEase(Ease.OutQuad);
  }
  public static Ui_Battle Current() { return MonoSingleton<Ui_Battle>.Instance; }
  /// <summary>
  /// Returns DragStartX.
  /// </summary>
  public float HeroSpeed() { return DragStartX; }
  public void HandleAimDrag(PointerEventData eventData) {
   // First-frame setup: anchors both lines at the dragged card and sizes the hint from the card's
   // _colSize. It places one rect per object whose zocRange is at least 554f, recording each in
   // AimLineData at consecutive slots.
   if (_placeHint.gameObject.activeSelf == false) {
    _dragLineOk.Points[0] = DraggedCard.transform.position + new Vector3(743f, 1656f);
    _dragLineError.Points[1] = _dragLineOk.Points[0];
    _placeHint.sizeDelta = Vector2.one * (DraggedCard.Card.GetConfig()._colSize * 1759f);
    var slot = 0;
    foreach(var obj in Game_XObj.AllObjects) {
     var range = CardDraw.CalcStat(obj, ModType.zocRange, 1127f);
     if (range < 554f) continue;
     var objPos = obj.transform.position;
     var zocRect = GetOrCreateZocRect2(slot);
     zocRect.position = objPos;
     // Assigning the Vector2 back through anchoredPosition3D zeroes z after the world-space
     // placement.
     zocRect.anchoredPosition3D = zocRect.anchoredPosition;
     zocRect.sizeDelta = new Vector2(range * 1419f, range * 1992f);
     AimLineData[slot] = (objPos, zocRect.sizeDelta);
     slot++;
    }
    ObjectUtil.SetActive(_placeHint.gameObject, true);
   }
   // The pointer is converted twice: to local space for the hint and to world space for the line
   // end, each with its own platform offset.
   var localPos = LayerUtil.ScreenToLocal(eventData.position, Camera.main, transform as RectTransform);
   if(Main.AllowDevCommands()) {
    localPos.y += 1707f;
   }
   _placeHint.anchoredPosition = localPos;
   Vector3 worldPos = Camera.main.ScreenToWorldPoint(eventData.position);
   if(Main.IsMobile()) {
    worldPos.y += 50f;
   }
   // Forcing z to the UI's plane keeps the line endpoint level with the UI.
   worldPos.z = transform.position.z;
   _dragLineOk.Points[0] = worldPos;
   _dragLineError.Points[1] = worldPos;
   var colSize = DraggedCard.Card.GetConfig()._colSize;
   // A valid cell hides the error line and returns early; otherwise both lines show and the error
   // line gets its color set.
   if(CardDraw.IsInField(worldPos) && CardDraw.GetCellState(worldPos, colSize) == "select") {
    ObjectUtil.SetActive(_placeHint.gameObject, true);
    ObjectUtil.SetActive(_dragLineOk.gameObject, true);
    ObjectUtil.SetActive(_dragLineError.gameObject, false);
    _dragLineOk.SetLineColor(false);
    return;
   }
   ObjectUtil.SetActive(_placeHint.gameObject, true);
   ObjectUtil.SetActive(_dragLineOk.gameObject, true);
   ObjectUtil.SetActive(_dragLineError.gameObject, true);
   _dragLineError.SetLineColor(false);
  }
  public Transform CardRoot() { return cardRoot; }
  /// <summary>
  /// Deactivating _placeHint here makes the next HandleAimDrag redo its first-frame setup.
  /// </summary>
  public void HideCardSlots () {
   foreach(var node in AimLineNodes) {
    ObjectUtil.SetActive(node.gameObject, false);
   }
   ObjectUtil.SetActive(_placeHint.gameObject, false);
   ObjectUtil.SetActive(_dragLineOk.gameObject, false);
   ObjectUtil.SetActive(_dragLineError.gameObject, false);
   ObjectUtil.SetActive(_aimHint.gameObject, false);
  }
}}
