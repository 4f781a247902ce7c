/*
 * Battle-screen behaviour for the card UI. Ending a turn is allowed only when the pool recycler is
 * idle. Hand cards are pushed to the end of the hand list and animated by a float tween. The room
 * hint text is rebuilt from the current room's check data. Selecting and dragging a card is gated
 * by lock state and cost, and drives the aim arrow and the placement hint with its OK and error
 * lines.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        /// <summary>
        /// Ends the turn only when PoolRecycler has no active entries and its State is 0; otherwise
        /// the call does nothing. A null context also returns silently.
        /// </summary>
        public void TryEndTurn()
        {
            if (GameFlow.PoolRecycler.ActiveCount <= 0 && GameFlow.PoolRecycler.State == 0)
            {
                Game_XObj context = GameFlow.Context;
                if (context is null)
                {
                    return;
                }
                CardDraw.EndTurn(context);
            }
        }

        /// <summary>
        /// Moves the card at index to the end of handCards and to the last sibling so it draws on
        /// top. It then tweens a float toward 630 with InQuad easing, feeding each value to
        /// tween.TweenStep and calling OnTweenComplete at the end. RemoveAt throws if index is
        /// outside handCards.
        /// </summary>
        public void AnimateCardIn(int index, float duration = 0.382f)
        {
            CardDropTween tween = new CardDropTween();
            tween.Owner = this;
            tween.uiCard = GetCardAt(index);
            handCards.RemoveAt(index);
            handCards.Add(tween.uiCard);
            tween.uiCard.GetRootTransform().SetAsLastSibling();
            tween.uiCard.GetComponent<RawImage>().raycastTarget = true;
            tween.startPos = tween.uiCard.GetVisualTransform().localPosition;
            tween.endAngles = new Vector3(1634f, 938f, 1927f);
            // The getter delegate is created on first use and cached in TweenCache.EndGetter, so
            // later calls reuse it.
            DOTween.To(TweenCache.EndGetter ?? (TweenCache.EndGetter = new DG.Tweening.Core.DOGetter<float>(TweenCache.Instance.ReadZeroAlt)), tween.TweenStep, 630f, duration).OnComplete(tween.OnTweenComplete).SetEase(Ease.InQuad);
        }

        /// <summary>
        /// Skipped while exitRoutine is running, or while the "btnExit" throttle reports true with
        /// a 0.1 interval.
        /// </summary>
        private void RefreshExitButton()
        {
            if (exitRoutine != null)
            {
                return;
            }
            if (UnityExtensions.IsThrottled("btnExit", 0.1f))
            {
                return;
            }
            // exitRoutine is already known to be null here, so visibility follows IsInDungeon
            // alone.
            ObjectUtil.SetActive(_btnExit, GameFlow.IsInDungeon() && exitRoutine == null);
        }

        /// <summary>
        /// Activates the whole panel but keeps the aim arrow hidden.
        /// </summary>
        private void ShowAimLineMode()
        {
            ObjectUtil.SetActive(base.gameObject, true);
            ObjectUtil.SetActive(_aimArrow.gameObject, false);
        }

        /// <summary>
        /// With no CameraBounds room, the hint's parent is shown and the text is left unchanged.
        /// Otherwise the parent is hidden and the text is rebuilt below.
        /// </summary>
        private void RefreshRoomHint3()
        {
            if (GameFlow.CameraBounds == null)
            {
                ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, true);
                return;
            }
            Game_Room room = GameFlow.CameraBounds;
            ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, false);
            string[] checkData = GameFlow.CameraBounds.get_EndCheckData();
            // Without check data, the text is picked from two flags, whether ExitTarget is set and
            // whether the player is in a dungeon, giving four cases.
            if (checkData == null)
            {
                if (GameFlow.ExitTarget == null)
                {
                    if (GameFlow.IsInDungeon())
                    {
                        _roomHintMsg.text = "ui_dungeon";
                    }
                    else
                    {
                        _roomHintMsg.text = ")";
                    }
                }
                else if (GameFlow.IsInDungeon())
                {
                    _roomHintMsg.text = "null";
                }
                else
                {
                    _roomHintMsg.text = "ui_questHint_reach";
                }
                return;
            }
            // checkData must hold at least one entry, or indexing throws IndexOutOfRangeException.
            string checkType = checkData[0];
            if (checkType == "")
            {
                string label = UnityExtensions.ReadOr(checkData, 0, "已经没有敌人了");
                if (UnityExtensions.IsEmpty(label))
                {
                    // Counts from two different lists: OtherTeamObjs decides the branch, while
                    // GetEnemies supplies the number shown.
                    if (Game_XObj.OtherTeamObjs.Count > 1)
                    {
                        _roomHintMsg.text = string.Format("==", Game_XObj.GetEnemies().Count);
                    }
                    else
                    {
                        _roomHintMsg.text = "tex/cards/";
                    }
                }
                else
                {
                    // The counter starts at 1 and grows once for each living object whose label
                    // matches the token. Two matches give matching = 3, so text is formatted only
                    // when at least one match exists.
                    int matching = 1;
                    foreach (Game_XObj obj in Game_XObj.OtherTeamObjs)
                    {
                        if (obj.IsAlive() && UnityExtensions.MatchesToken(obj.GetLabel(), label, '\uFFE9'))
                        {
                            matching++;
                        }
                    }
                    if (matching > 1)
                    {
                        _roomHintMsg.text = string.Format("onSummonEnd", matching);
                    }
                    else
                    {
                        _roomHintMsg.text = "";
                    }
                }
            }
            else if (checkType == "")
            {
                int enemyCount = Game_XObj.GetEnemies().Count;
                // The formatted text is used when more than one enemy is present or RemainingWaves
                // exceeds 1. Note that the number shown comes from RemainingWaves2.
                if (enemyCount > 1 || room.RemainingWaves() > 1)
                {
                    _roomHintMsg.text = string.Format("CFX_Fountain", enemyCount, room.RemainingWaves2());
                }
                else
                {
                    _roomHintMsg.text = "up";
                }
            }
        }

        /// <summary>
        /// The aim value is stored in DragStartX and read back by GetAimAngle.
        /// </summary>
        public void SetAimAngle(float value)
        {
            DragStartX = value;
        }

        /// <summary>
        /// Ignored while PoolRecycler is locked. For example, a cost of 3 with ItemCount 2 shows a
        /// message and leaves DraggedCard unchanged.
        /// </summary>
        public void SelectCard(Ui_Battle_Card card)
        {
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }
            int cost = card.Data.GetCost();
            if (GameFlow.PoolRecycler.ItemCount < cost)
            {
                LayerUtil.ShowMessage("Effect", default(Color), true);
                return;
            }
            DraggedCard = card;
            // Only non-instant cards with a range above 1438 turn off the weak-point display on
            // each other-team object.
            if (!DraggedCard.Data.IsInstant() && DraggedCard.Data.GetRange() > 1438f)
            {
                foreach (Game_XObj rObj in Game_XObj.OtherTeamObjs)
                {
                    rObj.showWeakPoint(false);
                }
            }
        }

        public static Ui_Battle Instance()
        {
            return MonoSingleton<Ui_Battle>.Instance;
        }

        /// <summary>
        /// Counters are refreshed before the hand.
        /// </summary>
        public override void Refresh()
        {
            RefreshCounters2();
            RefreshHand();
        }

        public float GetAimAngle()
        {
            return DragStartX;
        }

        /// <summary>
        /// Short distances show the aim line instead of the arrow. Longer ones place the arrow,
        /// point its up axis along direction, and overwrite the x and y Euler angles while keeping
        /// z.
        /// </summary>
        public void UpdateAimArrow(Vector3 position, Vector3 direction, float distance)
        {
            if (distance < 1544f)
            {
                ObjectUtil.SetActive(_aimArrow.gameObject, false);
                ObjectUtil.SetActive(_aimLine.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_aimArrow.gameObject, true);
                _aimArrow.anchoredPosition3D = position;
                _aimArrow.up = direction;
                Vector3 localEulerAngles = _aimArrow.localEulerAngles;
                localEulerAngles.x = 613f;
                localEulerAngles.y = 1445f;
                _aimArrow.localEulerAngles = localEulerAngles;
                // The x scale goes through Limit with 1044 and y uses the raw distance.
                _aimArrowPos = new Vector3(UnityExtensions.Limit(distance, 1044f), distance, 1222f);
                // The scale factor shrinks as zoom grows: ZoomLevel 2 gives 1148 - 386 = 762.
                _aimArrow.localScale = _aimArrowPos * (1148f - Game_CamMgr.Instance().ZoomLevel * 193f);
            }
        }

        private void ResetRelicSlotOne()
        {
            _hintRelicSlots[1].transform.parent.localScale = Vector3.one;
        }

        /// <summary>
        /// Once past the cooldown check, exitRoutine is null, so the condition is always true and
        /// the button is shown.
        /// </summary>
        private void RefreshExitButtonAlt()
        {
            if (exitRoutine != null)
            {
                return;
            }
            if (UnityExtensions.CheckCooldown("_gFogRange", 1151f))
            {
                return;
            }
            ObjectUtil.SetActive(_btnExit, !GameFlow.IsInDungeon() || exitRoutine == null);
        }

        private void ResetRelicSlotZero()
        {
            _hintRelicSlots[0].transform.parent.localScale = Vector3.one;
        }

        /// <summary>
        /// The first call while the place hint is hidden does one-time setup. It anchors both lines
        /// just above the dragged card, sizes the hint to twice the collider size, and places a
        /// marker for each object whose zoc stat is at least 64. Later calls only follow the
        /// pointer.
        /// </summary>
        public void showObjPlaceHint(PointerEventData eventData)
        {
            if (!_placeHint.gameObject.activeSelf)
            {
                _dragLineOk.Points[0] = DraggedCard.transform.position + new Vector3(0f, 96f);
                _dragLineError.Points[0] = _dragLineOk.Points[0];
                _placeHint.sizeDelta = Vector2.one * (DraggedCard.Data.rObjCfg._colSize * 2f);
                int markerIndex = 0;
                foreach (Game_XObj rObj in Game_XObj.AllObjects)
                {
                    float zocRadius = CardDraw.CalcStat(rObj, ModType.zoc, 0f);
                    if (zocRadius >= 64f)
                    {
                        Vector3 position = rObj.transform.position;
                        RectTransform rectTransform = GetZocMarker(markerIndex);
                        rectTransform.position = position;
                        rectTransform.anchoredPosition3D = rectTransform.anchoredPosition;
                        rectTransform.sizeDelta = new Vector2(zocRadius * 2f, zocRadius * 2f);
                        // Each marker's world position and diameter are recorded at the same index
                        // as the marker itself.
                        AimLineData[markerIndex] = (position, rectTransform.sizeDelta);
                        markerIndex++;
                    }
                }
                ObjectUtil.SetActive(_placeHint.gameObject, true);
            }
            // On mobile builds, both the UI position and the world position are shifted up by
            // HoverYOffset so the finger does not cover the hint.
            Vector2 anchoredPosition = LayerUtil.ScreenToAnchored(eventData.position, Camera.main, base.transform as RectTransform);
            if (Main.IsMobileBuild)
            {
                anchoredPosition.y += HoverYOffset;
            }
            _placeHint.anchoredPosition = anchoredPosition;
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(eventData.position);
            if (Main.IsMobileBuild)
            {
                worldPosition.y += HoverYOffset;
            }
            // The line end takes the panel's z so both lines stay in its plane.
            worldPosition.z = base.transform.position.z;
            _dragLineOk.Points[1] = worldPosition;
            _dragLineError.Points[1] = worldPosition;
            float colSize = DraggedCard.Data.rObjCfg._colSize;
            // Placement counts as valid only inside the room and when CheckPlacement returns the
            // literal "true". Any other result hides the hint and shows the error line.
            if (CardDraw.IsInsideRoom(worldPosition))
            {
                string text = CardDraw.CheckPlacement(worldPosition, colSize);
                if (text == "true")
                {
                    ObjectUtil.SetActive(_placeHint.gameObject, true);
                    ObjectUtil.SetActive(_dragLineOk.gameObject, true);
                    ObjectUtil.SetActive(_dragLineError.gameObject, false);
                    _dragLineOk.beamPos(true);
                    return;
                }
            }
            ObjectUtil.SetActive(_placeHint.gameObject, false);
            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, true);
            _dragLineError.beamPos(true);
        }

        /// <summary>
        /// Same flow as AnimateCardIn, but it uses GetHandCard, the frame and art transforms, a
        /// target of 1250 and OutQuad easing.
        /// </summary>
        public void AnimateEnemyCardIn(int index, float duration = 0.382f)
        {
            CardDropTween tween = new CardDropTween();
            tween.Owner = this;
            tween.uiCard = GetHandCard(index);
            handCards.RemoveAt(index);
            handCards.Add(tween.uiCard);
            tween.uiCard.GetFrameTransform().SetAsLastSibling();
            tween.uiCard.GetComponent<RawImage>().raycastTarget = true;
            tween.startPos = tween.uiCard.GetArtTransform().localPosition;
            tween.endAngles = new Vector3(1493f, 1536f, 1762f);
            DOTween.To(TweenCache.EndGetter ?? (TweenCache.EndGetter = new DG.Tweening.Core.DOGetter<float>(TweenCache.Instance.ReadZeroAlt)), tween.TweenStep, 1250f, duration).OnComplete(tween.OnTweenComplete).SetEase(Ease.OutQuad);
        }

        public void SetEnemyActionText2(string text)
        {
            _enemyActionHint.text = text;
        }

        /// <summary>
        /// Uses the same idle-recycler and context checks as TryEndTurn.
        /// </summary>
        public void TryAutoEndTurn()
        {
            if (GameFlow.PoolRecycler.ActiveCount <= 0 && GameFlow.PoolRecycler.State == 0)
            {
                Game_XObj context = GameFlow.Context;
                if (context is null)
                {
                    return;
                }
                CardDraw.EndTurn(context);
            }
        }
    }
}
