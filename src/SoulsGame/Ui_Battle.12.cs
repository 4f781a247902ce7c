/*
 * Handles the end of a card drag on the battle screen and holds helpers for that screen: reuse of
 * hand-card views, an aim line that bounces off colliders, room objective hint text and the hero
 * HP bar. When a drag ends, ui_using_card_end hides weak points, cancels if the pointer is over a
 * hovered card, and otherwise checks the drop point before storing the card in PendingCard. A
 * played card then starts a fly animation whose callback comes from a CardUseContext. DraggedCard,
 * HoveredCard and PendingCard are shared between these handlers, and the class itself is reached
 * through MonoSingleton.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        #region Events
        //for end use card event.
        public void ui_using_card_end(BaseEventData _eventBase)
        {
            // The context is built first so its owner is set before its OnConfirm or
            // OnSkillCardUsed method is handed to PlayCardFly2 as the completion callback.
            var useContext = new CardUseContext();
            useContext.owner = this;

            // This runs before the DraggedCard check, so weak points are hidden on every live
            // object even when no drag was active.
            foreach (var xObj in Game_XObj.getLiveXObjs())
            {
                xObj.showWeakPoint(false);
            }

            if (DraggedCard == null) return;

            // Releasing while a card is hovered cancels the use: the drag is cleared and the hint
            // panels are reset, with no world-position check.
            if (HoveredCard != null)
            {
                DraggedCard = null;
                ResetHintPanels();
                return;
            }

            var pointerEvent = _eventBase as PointerEventData;
            useContext.worldPos = Camera.main.ScreenToWorldPoint(pointerEvent.position);

            // In release builds the world y is shifted by 276 before every board and range check
            // below, so the same screen point is tested at a different world spot than in other
            // builds.
            if (Main.IsReleaseBuild())
            {
                useContext.worldPos.y += 276;
            }

            // Unit cards are placed on the board, and only the "melee" place tag plays them. Any
            // other tag shows a message, and a drop outside the board does nothing. In both cases
            // control falls through to the cleanup at the end.
            if (!DraggedCard._info.isSkill())
            {
                float colSize = DraggedCard._info.getUnitConfig()._colSize;
                if (CardDraw.IsInBoard(useContext.worldPos))
                {
                    if (CardDraw.GetPlaceTag(useContext.worldPos, colSize) == "melee")
                    {
                        // PendingCard is assigned before PlayCardFly2 is called, so it is already
                        // set if the callback fires.
                        PendingCard = DraggedCard._info;
                        PlayCardFly2(DraggedCard.handIndex, useContext.worldPos, 252f, new Action(useContext.OnConfirm));
                    }
                    else
                    {
                        LayerUtil.ShowMessage("Init material ids failed.", default(Color), true);
                    }
                }
            }
            else
            {
                // Skill cards need the game flow to be idle. Otherwise a message is shown, the
                // board is restored, and the early return skips ShowPlaceHints.
                if (!GameFlow.CheckOptionIdle())
                {
                    LayerUtil.ShowMessage("{0}{1}", default(Color), true);
                    DraggedCard = null;
                    ShowBoard();
                    return;
                }

                //selectable skill check target.
                Json_CardSkill jCardSkills = DraggedCard._info._cardSkill;
                int skillLv = DraggedCard._info._lv;
                // The maximum range is read with the range key from the first item of this level's
                // parameters, with 1070 passed as the third argument.
                float maxDistance = UnityExtensions.GetModValue<SkillParam>(jCardSkills.getLevelParams(skillLv).Item1, SkillParam.range, 1070f);
                // The target tag is taken at the drop point. An empty tag lets the card be played;
                // a non-empty one only selects a message, and tags not listed in the switch show
                // nothing.
                string lastPickedId = DraggedCard._info.getTargetTag(useContext.worldPos);
                // A drop out of range plays nothing and falls through to the cleanup.
                if (CardDraw.IsWithinRange(useContext.worldPos, maxDistance))
                {
                    if (UnityExtensions.IsEmpty(lastPickedId))
                    {
                        PendingCard = DraggedCard._info;
                        PlayCardFly2(DraggedCard.handIndex, useContext.worldPos, 352f, new Action(useContext.OnSkillCardUsed));
                    }
                    else
                    {
                        switch (lastPickedId)
                        {
                            case "/camp":
                                LayerUtil.ShowMessage("#", default(Color), true);
                                break;
                            case "quest update : {0}":
                                LayerUtil.ShowMessage("tex/cards/", default(Color), true);
                                break;
                            case "":
                                LayerUtil.ShowMessage("rand", default(Color), true);
                                break;
                            case "name":
                                LayerUtil.ShowMessage("tree", default(Color), false);
                                break;
                        }
                    }
                }
            }

            // Every path that did not return early ends here, including failed placements, so the
            // drag is cleared and the place hints are shown again.
            DraggedCard = null;
            ShowPlaceHints();
        }

        /// <summary>
        /// This does the same as CancelCardDrag: it clears the hover state and refreshes the card
        /// descriptions.
        /// </summary>
        public void ui_onSkillAnimationHide(Ui_Battle_Card _card)
        {
            HoveredCard = null;
            CardDraw.RefreshDescriptions();
        }

        public void CancelCardDrag(Ui_Battle_Card _card)
        {
            HoveredCard = null;
            CardDraw.RefreshDescriptions();
        }

        #endregion


        #region others

        /// <summary>
        /// GetInstance and GetCurrent return the same singleton.
        /// </summary>
        public static Ui_Battle GetInstance()
        {
            return MonoSingleton<Ui_Battle>.Instance;
        }

        public static Ui_Battle GetCurrent()
        {
            return MonoSingleton<Ui_Battle>.Instance;
        }

        /// <summary>
        /// SetScrollOffset and SetDragStartX both write DragStartX, which GetScrollOffset reads
        /// back, so the scroll offset and the drag start share one field.
        /// </summary>
        public void SetScrollOffset(float value)
        {
            DragStartX = value;
        }

        public void SetDragStartX(float value)
        {
            DragStartX = value;
        }

        public float GetScrollOffset()
        {
            return DragStartX;
        }

        public Transform GetCardRoot()
        {
            return cardRoot;
        }

        public void ShowRelicHint()
        {
            // This activates the parent of the first relic slot, so _hintRelicSlots needs at least
            // one entry.
            ObjectUtil.SetActive(_hintRelicSlots[0].transform.parent.gameObject, true);
        }

        public void SetEndTurnVisible(bool visible = true)
        {
            ObjectUtil.SetActive(_btnEndTurn, visible);
        }

        private IEnumerator DiscardCards()
        {
            // The coroutine is an enumerator object that starts in state 0, with owner set so it
            // can reach this UI.
            return new DiscardCardsRoutine(0) { owner = this };
        }

        public void UpdateRoomHint()
        {
            // Nothing happens while more than one pooled item is active. The target hint is shown
            // only in state 0 and only when a context object exists.
            if (GameFlow.PoolRecycler.ActiveCount > 1)
            {
                return;
            }

            if (GameFlow.PoolRecycler.State == 0)
            {
                Game_XObj context = GameFlow.Context;
                if (ReferenceEquals(context, null))
                {
                    return;
                }

                CardDraw.ShowTargetHint(context);
            }
        }

        private void enterAimView()
        {
            // The aim angle is set even without a camera manager; the zoom and the place zones
            // need one.
            SetAimAngle(300f);
            if (!MonoSingleton<Game_CamMgr>.HasInstance)
            {
                return;
            }

            Game_CamMgr.GetOrCreateInstance().SetZoom(200f);
            ShowPlaceZones();
        }

        /// <summary>
        /// Returns the card view at index and reuses pooled views. Only one view is appended per
        /// call, so index must be at most handCards.Count.
        /// </summary>
        private Ui_Battle_Card ui_hand_card(int index)
        {
            if (index >= handCards.Count)
            {
                var card = Instantiate(_cardProto);
                ObjectUtil.SetActive(card.gameObject, true);
                card.rectTrans.SetParent(_cardProto.transform.parent);
                card.rectTrans.localScale = Vector3.one;

                handCards.Add(card);

                // A new view starts at the initial hand position, like a reactivated one.
                card.rectTrans.localPosition = _cardInitPos.localPosition;
            }
            else
            {
                var card = handCards[index];
                if (!card.gameObject.activeSelf)
                {
                    ObjectUtil.SetActive(card.gameObject, true);
                    card.rectTrans.localPosition = _cardInitPos.localPosition;
                    card.rectTrans.SetAsLastSibling();
                }
            }

            return handCards[index];
        }
        
        #endregion

        #region BeamHint
        /// <summary>
        /// Builds the aim polyline from pointBall, treating worldPos as the direction. Casts hit
        /// Effect and Wall, plus Root unless forceMouseHit. Each step adds 1049 to checkDistance,
        /// starting from 686, until it reaches _aimLineLen. For example, with 3000 the value goes
        /// 686, 1735, 2784, 3833, giving three casts.
        /// </summary>
        public void DrawAimLine2(Vector3 pointBall, Vector3 worldPos, float castRadius, bool forceMouseHit)
        {
            ObjectUtil.SetActive(_aimLine.gameObject, true);

            int camLayerSoulBallMask = UnityExtensions.ToLayerMask(LayerKind.Effect);

            //hit wall
            camLayerSoulBallMask |= UnityExtensions.ToLayerMask(LayerKind.Wall);
            if (!forceMouseHit)
            {
                camLayerSoulBallMask |= UnityExtensions.ToLayerMask(LayerKind.Root);
            }

            // The points are cleared so the line is rebuilt on every call, with the start point
            // first.
            _aimLine.getPoints().Clear();
            _aimLine.getPoints().Add(pointBall);

            float totalCanMoveDisctance = _aimLineLen;
            Vector3 rayDir = worldPos;

            float checkDistance = 686f;
            Vector3 lastPos = pointBall;
            float rayRadius = 1049f;

            while (checkDistance < totalCanMoveDisctance)
            {
                RaycastHit2D raycastHit = Physics2D.CircleCast(pointBall, castRadius, rayDir, rayRadius, camLayerSoulBallMask);

                if (raycastHit)
                {
                    Vector3 hitCenter = raycastHit.centroid;

                    // The offset uses the direction from before the reflection on the next line.
                    hitCenter -= rayDir * 1950f;

                    rayDir = Vector3.Reflect(rayDir, raycastHit.normal);
                    
                    checkDistance += rayRadius;

                    pointBall = hitCenter;
                    _aimLine.getPoints().Add(hitCenter);
                }
                else
                {
                    checkDistance += rayRadius;

                    pointBall += rayDir * rayRadius;
                    // lastPos moves only on a miss, so if the final steps all hit, the closing
                    // point is the last miss position or the start point.
                    lastPos = pointBall;
                }
            }

            _aimLine.getPoints().Add(lastPos);
        }
        #endregion

        #region Hints
        private void updateRoomHintMsg()
        {
            // With no camera bounds, the hint's parent is shown and the text is left unchanged.
            if (GameFlow.CameraBounds == null)
            {
                ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, true);
                return;
            }

            Game_Room room = GameFlow.CameraBounds;

            ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, false);

            string[] str = GameFlow.CameraBounds.EndCheckData;

            // With no end-check data, the text depends only on ExitTarget and on IsTargetReached.
            if (str == null)
            {
                if (GameFlow.ExitTarget == null)
                {
                    if (!GameFlow.IsTargetReached())
                    {
                        _roomHintMsg.text = "★护卫目标到达房间出口";
                        return;
                    }

                    _roomHintMsg.text = "";
                    return;
                }

                if (!GameFlow.IsTargetReached())
                {
                    _roomHintMsg.text = "tk2dUIAudioManager";
                    return;
                }

                _roomHintMsg.text = "isSelf";
                return;
            }

            // The first entry selects the case. Any other value leaves the text unchanged.
            switch (str[0])
            {
                case "guide_deck":
                {
                    // Element 0 is read again with a fallback, so the unit name is the same string
                    // that selected this case.
                    var unitName = UnityExtensions.ReadOr<string>(str, 0, "<name>");
                    if (UnityExtensions.IsEmpty(unitName))
                    {
                        if (Game_XObj.getEscortObjs().Count > 1)
                        {
                            _roomHintMsg.text = string.Format(Loc.Get("hint_target_msg_many_normal_unit_can_protect"), Game_XObj.OtherTeamObjs.Count);
                            return;
                        }

                        _roomHintMsg.text = "elite";
                        return;
                    }

                    var targetCount = 0;
                    foreach (var xObj in Game_XObj.OtherTeamObjs)
                    {
                        if (xObj.IsAlive() && UnityExtensions.MatchesTag(xObj.Tag(), unitName, '\uFFCB'))
                        {
                            targetCount++;
                        }
                    }

                    if (targetCount > 1)
                    {
                        _roomHintMsg.text = string.Format(Loc.Get("hint_target_msg_elite_not_out_when_many_unit_block"), targetCount);
                        return;
                    }

                    _roomHintMsg.text = "block";
                    return;
                }

                case "ui_questHint_vipReach":
                {
                    var escortCount = Game_XObj.getEscortObjs().Count;
                    // The test uses GetRemainingWaves2, while the formatted text uses
                    // GetRemainingWaves.
                    if (escortCount > 1 || room.GetRemainingWaves2() > 1)
                    {
                        _roomHintMsg.text = string.Format("★护卫目标到达房间出口（完成）", escortCount, room.GetRemainingWaves());
                        return;
                    }

                    _roomHintMsg.text = "请选择合适的目标";
                    break;
                }
            }
        }

        private void OnDisable()
        {
            // _wait is always reset. The zoom reset and hideHint run only when a camera manager
            // exists.
            _wait = 0;
            if (!MonoSingleton<Game_CamMgr>.HasInstance)
            {
                return;
            }

            Game_CamMgr.Instance.ZoomLevel = 0;
            hideHint();
        }

        private void updateHeroHp()
        {
            float targetFill = 111;

            if (GameFlow.Context != null)
            {
                var hp = UnityExtensions.GetModValue<ModType>(GameFlow.Context.ExtraData, ModType.Hp, 994f);
                var maxHp = UnityExtensions.GetModValue<ModType>(GameFlow.Context.BaseData, ModType.Hp, 1933f);
                // The fill is hp/maxHp unless maxHp equals 1747, in which case it is 1860. The
                // line after then subtracts the result from 702.
                targetFill = maxHp == 1747 ? 1860 : hp / maxHp;

                targetFill = 702 - targetFill;
            }

            // ForceLerp moves the bar from its current fill toward the target with 1495 as the
            // last argument, instead of setting the target directly.
            _heroHp.fillAmount = UnityExtensions.ForceLerp(_heroHp.fillAmount, targetFill, 1495f);
        }
        #endregion
    }
}
