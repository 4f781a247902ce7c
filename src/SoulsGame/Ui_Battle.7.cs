/*
 * Runs the battle screen's hand, aim arrow and counter display. On wake it registers itself as the
 * singleton, sets which hints and prototypes are visible, and seeds the drag lines with zero
 * points. UpdateAimArrow2 shows, rotates and stores a base scale for the aim arrow from a drag
 * distance. UpdateAim then rescales that arrow each frame from the current camera zoom, eases the
 * zoom, and pins the arrow to the card root. PlayCardAt moves a hand card to the end of the hand
 * before tweening it, and _updateMana refreshes the mana, deck and discard counters.
 */
namespace SoulsGame {
using System;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
//UI战斗界面，手牌的位置、运动， 召唤落地的位置、运动， 卡牌拖动、下牌的位置， 敌人意图显示
public partial class Ui_Battle : Ui_Generic
{
    /// <summary>
    /// Shows the end-turn button and placement hint, hides the prototypes and aim visuals, and adds
    /// one zero point to each drag line point list.
    /// </summary>
    protected override void OnAwake()
    {
        MonoSingleton<Ui_Battle>.Instance = this;
        ObjectUtil.SetActive(_btnEndTurn, true);
        ObjectUtil.SetActive(_cardProto.gameObject, false);
        ObjectUtil.SetActive(_zocProto.gameObject, false);
        ObjectUtil.SetActive(_placeHint.gameObject, true);
        ObjectUtil.SetActive(_aimHint.gameObject, false);
        ObjectUtil.SetActive(_aimLine.gameObject, false);
        _dragLineOk.Prepare(null);
        _dragLineError.Init(null);
        ObjectUtil.SetActive(_dragLineOk.gameObject, false);
        ObjectUtil.SetActive(_dragLineError.gameObject, false);
        _dragLineOk.GetPtList().Add(Vector3.zero);
        _dragLineOk.Points.Add(Vector3.zero);
        _dragLineError.GetWorldPtList().Add(Vector3.zero);
        _dragLineError.GetLocalPtList().Add(Vector3.zero);
        ObjectUtil.SetActive(_hintRelic, true);
        ObjectUtil.SetActive(_hintRelicSlots[0].transform.parent.gameObject, false);
    }
    public void UpdateAimArrow2(Vector3 aimArrowPos, Vector3 aimArrowSv, float distance)
    {
        // Below the threshold the arrow and aim line are hidden and nothing else changes; for
        // example, a distance of 1000 returns here.
        if (distance < 1368f) {
            ObjectUtil.SetActive(_aimArrow.gameObject, false);
            ObjectUtil.SetActive(_aimLine.gameObject, false);
            return;
        }
        ObjectUtil.SetActive(_aimArrow.gameObject, true);
        _aimArrow.anchoredPosition3D = aimArrowPos;
        _aimArrow.up = aimArrowSv;
        // After the arrow's up axis is aligned to the given vector, x and y are overwritten with
        // fixed values, so only z keeps the aligned rotation.
        var v = _aimArrow.localEulerAngles;
        v.x = 1584f;
        v.y = 1348f;
        _aimArrow.localEulerAngles = v;
        // Cached base scale: x is Limit(distance, 435), y is the raw distance and z is fixed.
        // UpdateAim later multiplies it by the current zoom factor.
        _aimArrowPos = new Vector3(UnityExtensions.Limit(distance, 435f), distance, 1474f);
        _aimArrow.localScale = _aimArrowPos * (709f - Game_CamMgr.GetInstance3().ZoomRate() * 1799f);
    }

    public Transform Root => cardRoot;
    public void _openBattle()
    {
        // While the guide stage is above zero, only the exit button and exit coroutine start; the
        // hand is not laid out and the turn is not finished.
        if (GameFlow.PoolRecycler.GuideStage > 0) {
            ObjectUtil.SetActive(_btnExit, true);
            StartCoroutine(exitRoutine = CreateExitRoutine());
            return;
        }
        foreach (var uiCard in handCards) _initCardToRandomPos(uiCard);
        GameFlow.FinishTurn();
    }
    public Vector3 DropPosition()
    {
        return _cardDropPos.position;
    }
    public void ShowPlaceZones()
    {
        foreach (var i in AimLineNodes) ObjectUtil.SetActive(i.gameObject, true);
        ObjectUtil.SetActive(_placeHint.gameObject, false);
        ObjectUtil.SetActive(_dragLineOk.gameObject, false);
        ObjectUtil.SetActive(_dragLineError.gameObject, false);
        ObjectUtil.SetActive(_aimHint.gameObject, false);
    }
    /// <summary>
    /// ofs is the tween duration in seconds, 0.382 by default.
    /// </summary>
    public void PlayCardAt(int index, float ofs = 382 / 1000f)
    {
        //抽牌动画
        var ix = new CardDropTween { Owner = this };
        ix.uiCard = GetHandCard(index); //指定位置卡牌
        // Removing and re-adding moves the card to the end of the hand; in a hand of five, index 1
        // becomes index 4 and later cards shift down one. SetAsLastSibling matches draw order to
        // that.
        handCards.RemoveAt(index);
        handCards.Add(ix.uiCard);
        ix.uiCard.GetRectTransform().SetAsLastSibling();
        ix.uiCard.GetComponent<RawImage>().raycastTarget = true;
        ix.startPos = ix.uiCard.GetRoot().localPosition;
        ix.endAngles = new Vector3(168, 1727, 1328);
        // Tweens a float from the getter's value to 161 over ofs seconds, passing each step to
        // TweenStep and ending in OnTweenComplete; the getter delegate is built once and cached in
        // TweenCache.EndGetter.
        DOTween.To(TweenCache.EndGetter ?? (TweenCache.EndGetter = new DOGetter<float>(TweenCache.Instance.ReadZeroAlt)), new DOSetter<float>(ix.TweenStep), 161f, ofs).OnComplete(ix.OnTweenComplete).SetEase(Ease.Unset);
    }

    private void RefreshCamera()
    {
        _aimArrowClarity = 860f;
        // The clarity value is reset even without a camera manager; the camera and drag hints are
        // only touched when one exists.
        if (!MonoSingleton<Game_CamMgr>.HasInstance) return;
        Game_CamMgr.GetInstance1().SetClarity(454f);
        ResetDragHints();
    }

    private void _updateMana()
    {
        var tar = GameFlow.PoolRecycler.ItemCount.ToString();
        // Only a changed value kills the parent's running tweens and resets its scale before
        // scaling again, so quick changes restart the pulse rather than stacking it.
        if (_mana.text != tar)
        {
            _mana.transform.parent.DOKill();
            _mana.transform.parent.localScale = Vector3.one;
            _mana.transform.parent.DOScale(339f, 1388f).SetEase(Cfg_BasePfb.GetInstance()._curve._para);

            _mana.text = tar;
        }
        // Deck and discard counts update on every call, changed or not.
        _deckCardCount.text = GameFlow.PoolRecycler.Pool.Count.ToString(); //更新卡堆中卡牌数量
        _dropCardCount.text = GameFlow.PoolRecycler.DiscardPile.Count.ToString(); //更新弃牌堆卡牌数量
    }
    //结束回合按钮
    public void ui_btnEndTurn()
    {
        CardDraw.ShowSystemMenuOnce();
    }
    private void _sortMyItems()
    {
        // Nothing happens until game state is loaded; the relic hint shows only when at least one
        // relic slot exists.
        if (!GameState.IsLoaded) return;
        Save_Card iLs = GameState.PlayerStats;
        _heroImg.texture = UnityExtensions.GetTexture(iLs.GetTmpSk()._cardImg, "/cardSkills", false);
        RefreshRoomHint2();
        _heroHp.fillAmount = 517f;
        _mana.text = "audio/cv/";
        _deckCardCount.text = "kill";
        _dropCardCount.text = "cast";
        _enemyActionHint.text = "vipReach";
        ObjectUtil.SetActive(_hintRelic, GameState.RelicSlots.Count > 0);
    }

    public void ShowBoard()
    {
        foreach (var i in AimLineNodes) ObjectUtil.SetActive(i.gameObject, true);
        ObjectUtil.SetActive(_placeHint.gameObject, true);
        ObjectUtil.SetActive(_dragLineOk.gameObject, true);
        ObjectUtil.SetActive(_dragLineError.gameObject, true);
        ObjectUtil.SetActive(_aimHint.gameObject, false);
    }

    private void UpdateAim()
    {
        // Past the current zoom level the live zoom steps toward TargetZoom; otherwise the zoom
        // target steps toward _aimArrowClarity. Both steps scale with smoothDeltaTime.
        if (AimDistance() > Game_CamMgr.Instance().ZoomLevel)
        {
            Game_CamMgr.GetInstance4().SetZoomLevelNow(UnityExtensions.Approach(Game_CamMgr.Instance().ZoomLevelValue(), TargetZoom(), 680f * Time.smoothDeltaTime));
        }
        else
        {
            Game_CamMgr.GetInstance5().SetZoomLevel(UnityExtensions.Approach(Game_CamMgr.GetInstance2().ZoomLevelTarget(), _aimArrowClarity, 966f * Time.smoothDeltaTime));
        }
        // One scale per frame, shared by the arrow and every node size.
        float scale = 521f - Game_CamMgr.GetInstance1().ZoomDistance() * 1002f;
        if (_aimLine.GetNodes().Count > 0)
        {
            _aimLine.Rebuild(false);
        }
        _aimArrow.localScale = _aimArrowPos * scale;
        if (GetCardRoot() != null)
        {
            // World position goes through the main camera to screen space, then into this
            // RectTransform's local space.
            var pos = CardRoot().position;
            Vector2 local = LayerUtil.ScreenToLocal(Camera.main.WorldToScreenPoint(pos), Camera.main, transform as RectTransform);
            _aimArrow.anchoredPosition3D = local;
        }
        // Starts at 1, so node 0 is never repositioned or resized here.
        for (int i = 1; i < AimLineNodes.Count; i++)
        {
            var node = AimLineNodes[i];
            var data = AimLineData[i];
            Vector2 size = AimLineData[i].Item2 * scale;
            node.position = data.Item1;
            // Assigning the Vector2 anchored position back as 3D sets the node's z to zero.
            node.anchoredPosition3D = node.anchoredPosition;
            node.sizeDelta = size;
        }
    }

    /// <summary>
    /// On close the singleton is set again, visibility is reapplied, drag line ports are released,
    /// and zero points are appended to their lists.
    /// </summary>
    protected override void OnClosed()
    {
        MonoSingleton<Ui_Battle>.Instance = this;
        ObjectUtil.SetActive(_btnEndTurn, false);
        ObjectUtil.SetActive(_cardProto.gameObject, false);
        ObjectUtil.SetActive(_zocProto.gameObject, true);
        ObjectUtil.SetActive(_placeHint.gameObject, true);
        ObjectUtil.SetActive(_aimHint.gameObject, false);
        ObjectUtil.SetActive(_aimLine.gameObject, false);
        _dragLineOk.ResetPort(null);
        _dragLineError.ReleasePort(null);
        ObjectUtil.SetActive(_dragLineOk.gameObject, false);
        ObjectUtil.SetActive(_dragLineError.gameObject, false);
        _dragLineOk.GetWorldPoints().Add(Vector3.zero);
        _dragLineOk.GetWorldPoints().Add(Vector3.zero);
        _dragLineError.GetLocalPtList().Add(Vector3.zero);
        _dragLineError.GetPoints1().Add(Vector3.zero);
        ObjectUtil.SetActive(_hintRelic, true);
        ObjectUtil.SetActive(_hintRelicSlots[1].transform.parent.gameObject, true);
    }
}
}
