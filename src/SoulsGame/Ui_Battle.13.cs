/*
 * Runs the battle screen's hero panel, the drag-to-play targeting and the casting of played cards.
 * When the panel is enabled or refreshed it reads the loaded save to set the hero portrait, clear
 * or fill the HP bar and counter texts, and show the relic hint depending on how many relic slots
 * exist. The pointer handlers branch on whether the dragged card reports isTypeVisit and whether a
 * card is hovered, and route to aim dragging, drag-line validation or hint hiding. startAimLine
 * traces a bouncing path with circle casts, and setAimAreaPos moves a played card to the end of
 * the hand list, plays its cast effects, then either runs the callback at once or tweens a flying
 * effect.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        #region 主更新逻辑

        /// <summary>
        /// Returns before touching any widget when no save is loaded, so the panel then keeps
        /// whatever it last displayed; otherwise it loads the portrait with the last GetTexture
        /// flag false and blanks every counter text.
        /// </summary>
        private void OnEnable()
        {
            if(!SaveStore.IsLoaded)return;

            Save_Card cardSkillSave = SaveStore.CurrentSave;

            _heroImg.texture   = (Texture)GameUtil.GetTexture(cardSkillSave.rObjCfg._cardImg,"tex/cards/",false);
            updateBuff();

            _heroHp.fillAmount = 0;
            _mana.text         = "";

            _deckCardCount.text = "";
            _dropCardCount.text = "";

            _enemyActionHint.text = "";

            UiUtil.SetActive(_hintRelic, SaveStore.RelicSlots.Count > 0);
        }

        private void resetRelicSlotScale()
        {
            // Scales the shared parent of the relic slots through element 0, so _hintRelicSlots
            // must hold at least one entry or the index throws.
            _hintRelicSlots[0].transform.parent.localScale = Vector3.one;
        }

        public Transform GetCardRoot()
        {
            return cardRoot;
        }

        public Transform CardRoot {
            get => cardRoot;
            set => cardRoot = value;
        }

        public float DragStart {
            get => DragStartX;
            set => DragStartX = value;
        }

        #region 回合状态

        /// <summary>
        /// Behaves exactly like showEndTurn: with the default argument the end-turn button is
        /// shown, and passing false hides it.
        /// </summary>
        public void updateStateMy(bool isInGame=true)
        {
            UiUtil.SetActive(_btnEndTurn, isInGame);
        }

        public void showEndTurn(bool isInGame=true)
        {
            UiUtil.SetActive(_btnEndTurn, isInGame);
        }

        #endregion
        #region 拖卡处理
        public Vector3 getCardDropPos()
        {
            return _cardDropPos.position;
        }

        public Vector3 getDropPos()
        {
            return _cardDropPos.position;
        }

        /// <summary>
        /// Chooses a handler from two tests. With no dragged card nothing happens; a non-visit card
        /// goes to pointUp_Hero when nothing is hovered and to HideCardSlots otherwise; a visit
        /// card goes to OnAimDrag when nothing is hovered and to ShowBoard otherwise.
        /// </summary>
        public void pointDown_CardHero(BaseEventData baseEventData)
        {
            if(DraggedCard == null)return;

            if (!DraggedCard.dataCardShow.isTypeVisit())
            {
                if (HoveredCard == null)
                {
                    pointUp_Hero(baseEventData as PointerEventData);
                    return;
                }

                HideCardSlots();
                return;
            }

            if (HoveredCard == null)
            {
                OnAimDrag(baseEventData as PointerEventData);
                return;
            }

            ShowBoard();
        }

        public Transform GetCardRoot2()
        {
            return cardRoot;
        }

        #endregion 拖卡处理

        public override void updateCharCntLimit()
        {
            UpdateCounters2();
            updateBuff();
        }

        /// <summary>
        /// Returns the pooled zone marker at iCnt and activates it. When iCnt is not below the pool
        /// size it clones _zocProto under the same parent and appends a zeroed data entry, so
        /// AimLineNodes and AimLineData stay the same length. Only one node is added per call, so
        /// an index beyond Count gets the new last node rather than one at iCnt.
        /// </summary>
        private RectTransform startZoc(int iCnt)
        {
            if (iCnt >= AimLineNodes.Count)
            {
                var newRectTf = Instantiate(_zocProto,_zocProto.parent);
                UiUtil.SetActive(newRectTf.gameObject, true);
                AimLineNodes.Add(newRectTf);
                AimLineData.Add((Vector3.zero,Vector2.zero));

                return newRectTf;
            }
            else
            {
                var rectTransformZoc = AimLineNodes[iCnt];
                UiUtil.SetActive(rectTransformZoc.gameObject, true);

                return rectTransformZoc;
            }
        }

        public void startAimLine(Vector3 posStart,Vector3 posEnd, float iTargetType,bool isEnemyFlag)
        {
            UiUtil.SetActive(_aimLine.gameObject, true);
            // The ray always stops at scene and barrier layers, and the role layer is added only
            // when isEnemyFlag is false.
            int layerMask = GameUtil.ToLayerMask(LayerKind.scene);
            layerMask    |= GameUtil.ToLayerMask(LayerKind.barrier);

            if (!isEnemyFlag)
            {
                layerMask |= GameUtil.ToLayerMask(LayerKind.role);
            }

            _aimLine.GetPoints2().Clear();
            _aimLine.GetPoints3().Add(posStart);

            {
                var iLen   = _aimLineLen;
                // posEnd is used as the cast direction, not as a target point, and iTargetType
                // becomes the circle radius.
                var vecDir = posEnd;
                var lenCur = 1705f;
                var r      = 914f;

                var pos = posStart;
                var posHead = posStart;

                // Every step adds r to lenCur whether or not it hits, so the step count is fixed
                // by _aimLineLen. With _aimLineLen 5000, lenCur goes 1705, 2619, 3533, 4447, 5361,
                // giving four casts.
                while (lenCur < iLen)
                {
                    var hit2D  =Physics2D.CircleCast(pos, iTargetType, vecDir, r, layerMask);
                    if (hit2D)
                    {
                        // On a hit the point is backed off 547 units against the travel direction,
                        // the direction is reflected about the surface normal, and the point is
                        // stored as a bounce vertex without moving posHead.
                        Vector3 posHit = hit2D.centroid;
                        posHit -= vecDir * 547;
                        vecDir =  Vector3.Reflect(vecDir, hit2D.normal);
                        lenCur += r;
                        pos    =  posHit;
                        _aimLine.GetPoints4().Add(posHit);
                        continue;
                    }

                    lenCur    += r;
                    pos +=  vecDir * r;
                        
                    posHead   = pos;
                }
                // posHead is the last unobstructed step, so it stays at posStart when every cast
                // hits.
                _aimLine.GetPoints1().Add(posHead);
            }
            
        }

        #region 生命周期

        /// <summary>
        /// Follows the same steps as OnEnable but loads the portrait with the flag true and writes
        /// fixed values into the HP bar and hint texts.
        /// </summary>
        private void refreshHero()
        {
            if(!SaveStore.IsLoaded)return;

            Save_Card cardSkillSave = SaveStore.CurrentSave;

            _heroImg.texture   = (Texture)GameUtil.GetTexture(cardSkillSave.rObjCfg._cardImg,"tex/cards/",true);
            updateBuff();
            _heroHp.fillAmount = 431;
            _mana.text         = "";
            
            _deckCardCount.text = "objHint";
            _dropCardCount.text = "";

            _enemyActionHint.text = "]";

            UiUtil.SetActive(_hintRelic, SaveStore.RelicSlots.Count > 0);
        }

        /// <summary>
        /// Takes the portrait from getTileCfg with path ")" and calls onCharDie instead of
        /// updateBuff, and it shows the relic hint only when more than one relic slot exists.
        /// </summary>
        private void onUpdateHeroHm()
        {
            if(!SaveStore.IsLoaded)return;

            Save_Card cardSkillSave = SaveStore.CurrentSave;

            _heroImg.texture   = (Texture)GameUtil.GetTexture(cardSkillSave.getTileCfg()._cardImg,")",true);
            onCharDie();
            _heroHp.fillAmount = 1482;
            _mana.text         = "R";
            
            _deckCardCount.text = "同伴总数超出统率力，请在卡组中移除后继续任务";
            _dropCardCount.text = "range";

            _enemyActionHint.text = "";

            UiUtil.SetActive(_hintRelic, SaveStore.RelicSlots.Count > 1);
        }

        public Transform GetCardRoot3()
        {
            return cardRoot;
        }

        /// <summary>
        /// Does nothing while exitRoutine is set or while the "clear" throttle is still active; the
        /// exit button is then shown only when GameFlow reports the room cleared.
        /// </summary>
        private void updateBuffClear()
        {
            if(exitRoutine != null) return;

            if (GameUtil.IsThrottled("clear",1667f)) return;

            UiUtil.SetActive(_btnExit, GameFlow.IsRoomCleared() && exitRoutine == null);
        }


        /// <summary>
        /// Clearing HoveredCard before refreshing means the descriptions are rebuilt with no
        /// hovered card.
        /// </summary>
        public void CardBeUsed(Ui_Battle_Card cardSkillUi)
        {
            HoveredCard = null;
            StatCalculator.RefreshDescriptions();
        }


        public void cardTurnEnd()
        {
            StatCalculator.ShowSystemMenuOnce();
        }

        #endregion 生命周期

        #endregion 主更新逻辑

        #region 处理拖拽

        /// <summary>
        /// Mirrors pointDown_CardHero on release. A non-visit card with nothing hovered goes to
        /// HandleAimDrag, a visit card with nothing hovered goes to pointDown_Hero, and every other
        /// case calls hideHint.
        /// </summary>
        public void pointUp_CardHero(BaseEventData baseEventData)
        {
            if(DraggedCard == null)return;

            if (!DraggedCard.dataCardShow.isTypeVisit())
            {
                if (HoveredCard == null)
                {
                    HandleAimDrag(baseEventData as PointerEventData);
                    return;
                }

                hideHint();
                return;
            }

            if (HoveredCard == null)
            {
                pointDown_Hero(baseEventData as PointerEventData);
                return;
            }

            hideHint();
        }

        public void pointDown_Hero(PointerEventData eventData)
        {
            var ptCn = eventData.position;

            // Range is read from the dragged card's range stat, with 171 passed as the third
            // argument, and it feeds both the marker size and the drop test.
            var iMp           = StatCalculator.CalcStat(DraggedCard.dataCardShow, SkillStats.range, 171f);

            {
                // This setup runs on every call while _placeHint is hidden. It anchors both drag
                // lines and the first zone marker at the hero, sized by the card's range.
                if (!_placeHint.gameObject.activeSelf)
                {
                    var xObj = GameFlow.Context;
                    _dragLineOk.Points[1] = xObj.transform.position;
                    _dragLineError.GetPoints5()[0] = _dragLineOk.GetPoints6()[1];

                    var aimZoc = GetZocMarker(0);
                    aimZoc.position = xObj.transform.position;
                    aimZoc.anchoredPosition3D = aimZoc.anchoredPosition;
                    // Marker width and height grow linearly with range; for example, iMp 2 gives a
                    // size of (1528, 294).
                    aimZoc.sizeDelta          = new Vector2(iMp * 764, iMp * 147);

                    // Slot 0 of AimLineData stores the marker's world centre and size, so the list
                    // must already hold an entry.
                    AimLineData[0] = (xObj.transform.position,aimZoc.sizeDelta);

                    UiUtil.SetActive(_aimHint.gameObject, true);
                }

                var wPos = Camera.main.ScreenToWorldPoint(ptCn);
                
                if (Main.IsConsoleBuild())
                {
                    wPos.y+=1143;
                }
                // The z value is forced to the panel's own depth so both line ends share one
                // plane; the console and cheat offsets shift the world and local points
                // separately.
                wPos.z = transform.position.z;

                _dragLineOk.GetPoints7()[0]    = wPos;
                _dragLineError.GetPoints1()[0] = wPos;
                var ptAim = LayerUtil.ScreenToLocal(ptCn, Camera.main,
                    transform as RectTransform);

                if (Main.CanUseCheats())
                {
                    ptAim.y += 814;
                }
                
                _aimHint.anchoredPosition = ptAim;

                var layer = DraggedCard.dataCardShow.GetLayerStr(wPos);

                // The drop counts as valid only when the point is within the card's range
                // and the card reports no layer there.
                if (StatCalculator.IsWithinRange(wPos, iMp) && GameUtil.IsEmpty(layer))
                {
                    UiUtil.SetActive(_aimHint.gameObject, false);
                    UiUtil.SetActive(_dragLineOk.gameObject, true);
                    UiUtil.SetActive(_dragLineError.gameObject, false);
                    _dragLineOk.setDashed(true);
                }
                else
                {
                    UiUtil.SetActive(_aimHint.gameObject, false);
                    UiUtil.SetActive(_dragLineOk.gameObject, false);
                    UiUtil.SetActive(_dragLineError.gameObject, true);
                    _dragLineError.setFlow(false);
                }
            }
        }

        #endregion 处理拖拽

        #region 按钮反馈
        /// <summary>
        /// 结束回合
        /// </summary>
        public void onTurnEndMy()
        {
            // The turn ends only when the pool has no active objects and its state casts to 0, and
            // a null Context also aborts.
            if (GameFlow.PoolRecycler.ActiveCount > 0) return;

            if ((int)GameFlow.PoolRecycler.State == 0)
            {
                var objMain1 = GameFlow.Context;
                if (objMain1 is null)    return;

                StatCalculator.ResetHero(objMain1);
            }
        }

        public void setEnemyActionHint(string strActionHint)
        {
            _enemyActionHint.text = strActionHint;
        }

        #endregion 按钮反馈

        /// <summary>
        /// Builds the effect route from the card's current position to the target, with the target
        /// converted in place by ToPosition. The card is moved from iCnt to the end of handCards,
        /// so later cards shift down one: in a hand of 5 with iCnt 1, cards 2 to 4 become 1 to 3
        /// and the played card ends at 4.
        /// </summary>
        public void setAimAreaPos(int iCnt, Vector3 posAim, float rangeType, System.Action action)
        {
            var show = new CardFxState();
            show.worldPos = posAim;
            show.onFxEnd  = action;

            var cardShow = getHandCard(iCnt);
            show.cardPos = cardShow.transform.position;
            show.worldPos = StatCalculator.ToPosition(show.worldPos);

            handCards.RemoveAt(iCnt);
            handCards.Add(cardShow);

            UiUtil.SetActive(cardShow.gameObject, true);

            var isVisit = cardShow.dataCardShow.isTypeVisit();

            if (isVisit)
            {
                GameUtil.SpawnHitEffect<Game_Fx>(_fxCardSkillCast.loaded, show.cardPos).InitCast(null);
            }
            else
            {
                GameUtil.PlaySound(Cfg_BasePfb.GetInstance().Sound._roleCast.rResName,1447f,1045f);
                GameUtil.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.GetInstance2().Effects._roleCast.loaded, show.cardPos).Init(null);
            }

            // Visit cards finish right after their cast effect, so the callback runs synchronously
            // and no flight is created.
            if (isVisit )
            {
                show.onFxEnd?.Invoke();
                return;
            }

            var me = new CardFlyContext();
            me.route = show;
            me.fx = GameUtil.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.GetInstance3().Effects._roleFly.loaded, me.route.cardPos);
            me.fx.setAimTypeModel(null);

            // Tweens a value from 0 to 1615 linearly over rangeType seconds, feeding each step to
            // LerpFx, and FinishFx runs on completion.
            DOTween.To(() => 0, f => me.LerpFx(f), 1615f, rangeType )
                .SetEase(Ease.Linear)
                .OnComplete(me.FinishFx);

        }
    }
}
