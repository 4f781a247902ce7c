using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        void UpdateBattleState()
        {
            // The hand and hero are rebuilt before the alive check, so they still refresh when the
            // context is missing or dead.
            if (GameFlow.IsDirty)
            {
                ResetHintPanels();
                RebuildHand2();
                RefreshHero();
            }
            // Battle preparation runs only while the context is alive.
            if (GameFlow.Context == null || !GameFlow.Context.IsAlive())
            {
                return;
            }
            onBattlePrepare();
        }

        public void ui_onCardEnter(Ui_Battle_Card card)
        {
            // The hovered card is recorded in every state, but the target is set only in Operate
            // and only for a card with data.
            HoveredCard = card;
            if (GameFlow.PoolRecycler.State == BattleState.Operate)
            {
                var saveCard = HoveredCard.saveCard;
                if (saveCard == null)
                {
                    return;
                }
                CardDraw.SetTarget(saveCard);
            }
        }

        public void HandleCardEnter(Ui_Battle_Card card)
        {
            HoveredCard = card;
            if (GameFlow.PoolRecycler.State == BattleState.Operate)
            {
                var saveCard = HoveredCard.saveCard;
                if (saveCard == null)
                {
                    return;
                }
                CardDraw.SetTarget(saveCard);
            }
        }

        void SyncCardViews()
        {
            DeckCards.Clear();
            DeckCards.AddRange(GameFlow.PoolRecycler.cardHand);
            // The pending card is left out, so it gets no slot and the remaining cards close the
            // gap.
            if (PendingCard != null)
            {
                DeckCards.Remove(PendingCard);
            }
            var count = DeckCards.Count;
            // Cards are centred on zero, _cardDis apart. With 4 cards xNum is 2 and the start is
            // -1.5 × _cardDis, giving -1.5, -0.5, 0.5, 1.5; with 3 the start is -1 × _cardDis,
            // giving -1, 0, 1. An empty hand lays out nothing.
            var half = (count % 2 != 0);
            var xNum = count / 2;
            var startPos = Vector3.zero;
            startPos.x = -_cardDis * xNum;
            if (!half)
            {
                startPos.x += _cardDis * 0.5f;
            }
            for (var i = 0; i < count; i++)
            {
                var dataCard = DeckCards[i];
                var uiCard = ui_getCardByIndex(i);
                uiCard.handIndex = i;
                // Texture and text are rebuilt only when the slot's card or its shown number
                // changes, not on every call.
                if (uiCard.saveCard != dataCard || uiCard.shownNum != dataCard.GetNum())
                {
                    uiCard.saveCard = dataCard;
                    uiCard.name = dataCard._name;
                    if (!dataCard.rIsSkillCard)
                    {
                        var _img = UnityExtensions.GetTexture(dataCard._cardImg, "tex/cards/", false);
                        uiCard.rawImg.texture = _img;
                        // The overlay fills the lost share, so a card at full hp shows an empty
                        // overlay.
                        uiCard.cardHpRateImage.fillAmount = 1 - dataCard._hpRate;
                        uiCard.numText.text = dataCard.GetNum().ToString();
                    }
                    else
                    {
                        var _img = UnityExtensions.GetTexture(dataCard._cardImg, "tex/skills/", false);
                        uiCard.rawImg.texture = _img;
                        uiCard.cardHpRateImage.fillAmount = 0;
                        uiCard.numText.text = dataCard.GetNum().ToString();
                    }
                    uiCard.cardText.text = dataCard.rName;
                    uiCard.shownNum = dataCard.GetNum();
                }
                Vector3 nxtPos = startPos;
                nxtPos.x += _cardDis * i;
                // While a card is dragged, only that card is lifted and hover is ignored. Both
                // lifts apply only in Operate.
                if (DraggedCard != null)
                {
                    if (GameFlow.PoolRecycler.State == BattleState.Operate && DraggedCard == uiCard)
                    {
                        nxtPos.y += 40;
                    }
                }
                else
                {
                    if (GameFlow.PoolRecycler.State == BattleState.Operate && HoveredCard == uiCard)
                    {
                        nxtPos.y += 40;
                    }
                }
                // Each call moves the card by a fraction _posChaseRate of the remaining distance,
                // so it eases toward its slot over several frames.
                var dis = nxtPos - uiCard.transform.localPosition;
                uiCard.rectTrans.localPosition += dis * _posChaseRate;
            }
        }

        public void ui_onCardExit(Ui_Battle_Card card)
        {
            HoveredCard = null;
            CardDraw.RefreshDescriptions();
        }

        void UpdateHeroHpBar()
        {
            var rHpRate = 0f;
            if (GameFlow.Context != null)
            {
                var rHp = UnityExtensions.GetModValue(GameFlow.Context.ExtraData, ModType.Hp, 0f);
                var rHpMax = UnityExtensions.GetModValue(GameFlow.Context.MaxData, ModType.Hp, 1f);
                // The max defaults to 1, and a max of 0 gives a rate of 0 instead of a division by
                // zero. Like the card overlay, the bar fills the lost share.
                rHpRate = rHpMax == 0 ? 0 : rHp / rHpMax;
                rHpRate = 1 - rHpRate;
            }
            // Moves 10% of the way toward the target on each call, which smooths changes over
            // frames.
            _heroHp.fillAmount = UnityExtensions.Lerp(_heroHp.fillAmount, rHpRate, 0.1f);
        }

        public void OnEndTurnClicked2()
        {
            // When cards are still pending, the turn is not finished. The exit routine runs
            // instead, and the hand is left alone.
            if (GameFlow.PoolRecycler.GetPendingCount() > 0)
            {
                ObjectUtil.SetActive(_btnExit, true);
                StartCoroutine(exitRoutine = coExit());
                return;
            }
            foreach (var card in handCards)
            {
                ui_moveCardToGrave(card);
            }
            GameFlow.FinishTurn();
        }

        public void OnCardLeave(Ui_Battle_Card card)
        {
            HoveredCard = null;
            CardDraw.RefreshDescriptions();
        }

        public Transform GetCardsRoot()
        {
            return cardRoot;
        }

        void updateRoomHintMsg()
        {
            if (GameFlow.CameraBounds == null)
            {
                ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, false);
                return;
            }
            var roomField = GameFlow.CameraBounds;
            ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, true);
            var endCheck = GameFlow.CameraBounds.rEndCheckData;
            // With no end check the goal is the exit. A set ExitTarget turns it into an escort
            // goal.
            if (endCheck == null)
            {
                if (GameFlow.ExitTarget == null)
                {
                    if (!GameFlow.tryEnterEnd())
                    {
                        _roomHintMsg.text = "★到达房间出口";
                    }
                    else
                    {
                        _roomHintMsg.text = "★到达房间出口（完成）";
                    }
                }
                else
                {
                    if (!GameFlow.tryEnterEnd())
                    {
                        _roomHintMsg.text = "★护卫目标到达房间出口";
                    }
                    else
                    {
                        _roomHintMsg.text = "★护卫目标到达房间出口（完成）";
                    }
                }
                return;
            }
            var typ = endCheck[0];
            if (typ == "kill")
            {
                // An empty target name means every enemy counts. Otherwise only enemy units whose
                // label holds the name as a space-separated token are counted.
                var tarName = UnityExtensions.ReadOr<string>(endCheck, 1, "");
                if (UnityExtensions.IsEmpty(tarName))
                {
                    if (Game_XObj.OtherTeamObjs.Count > 0)
                    {
                        _roomHintMsg.text = $"★击杀所有敌人（残余 {Game_XObj.OtherTeamObjs.Count}）";
                    }
                    else
                    {
                        _roomHintMsg.text = $"★击杀所有敌人（完成）";
                    }
                }
                else
                {
                    var cnt = 0;
                    foreach (var item in Game_XObj.OtherTeamObjs)
                    {
                        if (item.rIsEnemyUnit && UnityExtensions.ContainsToken(item.Label, tarName, ' '))
                        {
                            cnt++;
                        }
                    }
                    if (cnt > 0)
                    {
                        _roomHintMsg.text = $"★击杀目标敌人（残余 {cnt}）";
                    }
                    else
                    {
                        _roomHintMsg.text = $"★击杀目标敌人（完成）";
                    }
                }
                return;
            }
            // An end check type other than "kill" or "wave" leaves the previous text unchanged.
            if (typ == "wave") 
            {
                var gCount = Game_XObj.OtherTeamObjs.Count;
                if (gCount > 0 || roomField.RemainingWaveCount() > 0)
                {
                    _roomHintMsg.text = $"★击杀所有敌人及增援（残余 {gCount} 增援 {roomField.RemainingWaveCount()}）";
                }
                else
                {
                    _roomHintMsg.text = $"★击杀所有敌人及增援（完成）";
                }
            }
        }

        public override void generalInit() 
        {
            UpdateCounters2();
            RefreshRoomHint();
        }

        public void dropCard(int handIndex, float time = 0.382f)
        {
            var st = new CardDropTween();
            st.Owner = this;
            st.uiCard = ui_getCardByIndex(handIndex);
            // The card is moved to the end of handCards, so every card after handIndex shifts down
            // by one.
            handCards.RemoveAt(handIndex);
            handCards.Add(st.uiCard);
            // Drawn above the other cards, and no longer hit by raycasts, so it takes no hover or
            // clicks while it falls.
            st.uiCard.rectTrans.SetAsLastSibling();
            st.uiCard.GetComponent<RawImage>().raycastTarget = false;
            st.startPos = st.uiCard.rectTrans.localPosition;
            st.endAngles = new Vector3(0, 0, -360);
            DOTween.To(
                   TweenCache.Instance.ReadZeroAlt,
                   st.TweenStep,
                   1f,
                   time
               ).SetEase(Ease.InQuad).OnComplete(st.OnTweenComplete);
        }

        public void UpdateDragLine(PointerEventData eventData)
        {
            // The hint is hidden while the pointer is over a "product" cell, so this setup runs
            // again on the first call after the pointer leaves such a cell.
            if (!_placeHint.gameObject.activeSelf)
            {
                _dragLineOk.GetHeadPoints()[1] = DraggedCard.transform.position + new Vector3(853, 899);
                _dragLineError.GetErrorHeadPoints()[1] = _dragLineOk.GetCurPoints()[1];
                _placeHint.sizeDelta = Vector2.one * (DraggedCard.saveCard.GetConfig()._colSize * 993);
                // Zone slots start at 1. Only objects whose place range passes the check get a
                // slot, so slot numbers do not follow AllObjects order.
                var i = 1;
                foreach (var item in Game_XObj.AllObjects)
                {
                    var rSize = CardDraw.CalcStat(item, ModType.PlaceRange, 81);
                    if (!(rSize < 766))
                    {
                        var wPos = item.transform.position;
                        var rectTrans = GetOrCreateZocRect2(i);
                        rectTrans.position = wPos;
                        rectTrans.anchoredPosition3D = rectTrans.anchoredPosition;
                        rectTrans.sizeDelta = new Vector2(rSize * 1864, rSize * 598);
                        AimLineData[i] = (wPos, rectTrans.sizeDelta);
                        i++;
                    }
                }
                ObjectUtil.SetActive(_placeHint.gameObject, true);
            }
            var cardPos = LayerUtil.Screen2RectPoint(eventData.position, Camera.main, transform as RectTransform);
            if (Main.CanUseCheats())
            {
                cardPos.y += 370;
            }
            _placeHint.anchoredPosition = cardPos;
            var dropPoint = Camera.main.ScreenToWorldPoint(eventData.position);
            if (Main.isMobile())
            {
                dropPoint.y += 537;
            }
            // The drop point takes the UI's depth so the line ends stay in one plane.
            dropPoint.z = transform.position.z;
            _dragLineOk.GetTailPoints()[0] = dropPoint;
            _dragLineError.GetErrorTailPoints()[1] = dropPoint;
            var gridSize = DraggedCard.saveCard.GetGridConfig()._colSize;
            if (CardDraw.IsOnGrid(dropPoint) && CardDraw.GetCellTag(dropPoint, gridSize) == "product")
            {
                ObjectUtil.SetActive(_placeHint.gameObject, false);
                ObjectUtil.SetActive(_dragLineOk.gameObject, true);
                ObjectUtil.SetActive(_dragLineError.gameObject, true);
                _dragLineOk.beamPos(true);
            }
            else
            {
                ObjectUtil.SetActive(_placeHint.gameObject, true);
                ObjectUtil.SetActive(_dragLineOk.gameObject, false);
                ObjectUtil.SetActive(_dragLineError.gameObject, true);
                _dragLineError.beamShow(false);
            }
        }

        public static Ui_Battle GetInstance()
        {
            return MonoSingleton<Ui_Battle>.Instance;
        }

        public void OnCancelClicked()
        {
            // With more than one step taken, the cancel routine runs and the turn is not finished.
            if (GameFlow.PoolRecycler.GetStepCount() > 1)
            {
                ObjectUtil.SetActive(_btnExit, false);
                StartCoroutine(exitRoutine = coCancel());
                return;
            }
            foreach (var card in handCards)
            {
                ui_moveCardToGrave(card);
            }
            GameFlow.FinishTurn();
        }

        public void OnCardRemoved(Ui_Battle_Card card)
        {
            HoveredCard = null;
            CardDraw.RefreshDescriptions();
        }

        void WithdrawCameraTarget()
        {
            // The distance is set even when no camera manager exists.
            camDistance = 1334f;
            if (!MonoSingleton<Game_CamMgr>.HasInstance)
            {
                return;
            }
            Game_CamMgr.GetInstance().ZoomLevel = 1166;
            ResetHintPanels();
        }
    }
}
