/*
 * Drives the battle screen's card play: a card picked up by HighlightWeakPoints2 becomes
 * DraggedCard, UpdateDragLine2 moves the aim lines, markers and placement hint while it is
 * dragged, and OnPointerClick resolves the drop through useCard or PlayCardSkillFx, then clears
 * DraggedCard. HoveredCard, set and cleared by the enter and leave handlers, decides whether a
 * click cancels the drag instead of casting. The same class also fills the relic hint panel and
 * the hero panel, ends or cancels the turn, and moves the camera. OnInitialize must run first,
 * because it registers the instance the static accessors return and seeds the drag lines' position
 * lists.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        /// <summary>
        /// Plays the hand card at index. Skill cards spawn a cast effect and call onFxEnd at once;
        /// other cards play a sound and a cast effect, then tween a flying effect to worldPos over
        /// fxAppearTime and call onFxEnd only when that tween completes.
        /// </summary>
        public void useCard(int index, Vector3 worldPos, float fxAppearTime, Action onFxEnd)
        {
            Ui_Battle_Card card = Card_getPos(index);
            // The position is read before the card is reordered and hidden, so the effects spawn
            // where the card was shown.
            Vector3 cardPos = card.transform.position;
            // The converted value is the one the tween closure captures below.
            worldPos = StatCalculator.ToPosition(worldPos);
            // Moving the entry to the end keeps the hand count the same and shifts later cards
            // down one place, e.g. [A,B,C] with index 0 becomes [B,C,A].
            this.handCards.RemoveAt(index);
            this.handCards.Add(card);
            ObjectUtil.SetActive(card.gameObject, false);
            bool rIsSkillCard = card._card.rIsSkillCard;
            if (rIsSkillCard)
            {
                GameUtil.SpawnHitEffect<Game_Fx>(this._fxCardSkillCast.loaded, cardPos).Init(null);
            }
            else
            {
                GameUtil.PlaySound(Cfg_BasePfb.Inst.Sound._roleCast.rResName, -1f, 1f);
                GameUtil.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.Inst.Effects._roleCast.loaded, cardPos).Init(null);
            }
            if (!rIsSkillCard)
            {
                Game_Fx cardFx = GameUtil.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.Inst.Effects._roleFly.loaded, cardPos);
                cardFx.Init(null);
                // Tweens f linearly from 0 to 1, and each update passes f to setPos with the
                // target, so the effect reaches worldPos when fxAppearTime has elapsed.
                DOTween.To(() => 0f,
                    delegate(float f)
                    {
                        cardFx.setPos(worldPos, f);
                    }, 1f, fxAppearTime).SetEase(Ease.Linear).OnComplete(delegate
                {
                    cardFx.Init(null);
                    if (onFxEnd != null)
                    {
                        onFxEnd();
                    }
                });
                // Returning here makes the tween's completion the only place onFxEnd runs for a
                // non-skill card, so the callback is not invoked twice.
                return;
            }
            bool flag = onFxEnd != null;
            if (flag)
            {
                onFxEnd();
            }
        }

        /// <summary>
        /// Always sets the time scale; zoom and place zones are applied only when a camera manager
        /// exists.
        /// </summary>
        private void UpdateCameraIntro()
        {
            gameSetTimescale(61f);
            bool flag = !Singleton<Game_CamMgr>.HasInstance;
            if (!flag)
            {
                Game_CamMgr.Inst.SetZoomLevel(1495f);
                this.ShowPlaceZones();
            }
        }

        public Transform Root()
        {
            return this.cardRoot;
        }

        /// <summary>
        /// Returns the same holder that OnInitialize assigns.
        /// </summary>
        public static Ui_Battle cur()
        {
            return Singleton<Ui_Battle>.Instance;
        }

        /// <summary>
        /// Resolves a drop while a card is dragged. Weak-point highlights are cleared on every
        /// click, even when nothing is dragged.
        /// </summary>
        public void OnPointerClick(BaseEventData eventData)
        {
            foreach (Game_XObj game_XObj in Game_XObj.rXObjs)
            {
                game_XObj.showWeakPoint(false);
            }
            bool flag = this.DraggedCard == null;
            if (!flag)
            {
                // A click over a hand card cancels the drag without casting.
                bool flag2 = this.HoveredCard != null;
                if (flag2)
                {
                    this.DraggedCard = null;
                    this.HideCardSlots();
                }
                else
                {
                    PointerEventData vv = eventData as PointerEventData;
                    Vector3 worldPos = Camera.main.ScreenToWorldPoint(vv.position);
                    bool flag3 = Main.IsTestPlatform();
                    if (flag3)
                    {
                        worldPos.y += 1340f;
                    }
                    bool flag4 = !this.DraggedCard._card.rIsSkillCard;
                    if (flag4)
                    {
                        // Non-skill cards cast only when the point lies on a 2D object whose name
                        // at that spot matches the expected value. A point on no object does
                        // nothing and falls through to the clearing at the end.
                        float colSize = this.DraggedCard._card.GetCastCfg()._colSize;
                        if (StatCalculator.pointInObj2d(worldPos))
                        {
                            bool flag5 = StatCalculator.pt2d_objNameAtPos(worldPos, colSize) == "objKill";
                            if (flag5)
                            {
                                this.PendingCard = this.DraggedCard._card;
                                this.useCard(this.DraggedCard._cardIdx, worldPos, 1824f, delegate()
                                {
                                    this.DraggedCard = null;
                                    this.RefreshHeroPanel();
                                });
                            }
                            else
                            {
                                LayerUtil.ShowMessage("[^0-9.]", default(Color), false);
                            }
                        }
                    }
                    else
                    {
                        // When the flow is not idle, the method shows a message, shows the place
                        // zones and returns early, so ResetHintPanels is skipped on this path.
                        bool flag6 = !GameFlow.CheckOptionIdle();
                        if (flag6)
                        {
                            LayerUtil.ShowMessage("#inf", default(Color), false);
                            this.DraggedCard = null;
                            this.ShowPlaceZones();
                            return;
                        }
                        Json_CardSkill cardSkill = this.DraggedCard._card._cardSkill;
                        int lv = this.DraggedCard._card._lv;
                        // Range comes from the skill's parameters at the card's level, with 428
                        // used when the stat has no value.
                        float range = GameUtil.GetModValue<SkillStats>(cardSkill.getLvParams(lv).Item1, SkillStats.range, 428f);
                        // The block reason is computed before the range check but is only
                        // consulted when the point is in range. Out of range, the drag just ends
                        // with no message.
                        string str = this.DraggedCard._card.GetCastBlockReason(worldPos);
                        if (StatCalculator.IsWithinRange(worldPos, range))
                        {
                            if (GameUtil.IsEmpty(str))
                            {
                                this.PendingCard = this.DraggedCard._card;
                                // The card index and PendingCard are taken now, before DraggedCard
                                // is cleared below. The callback clears DraggedCard again later.
                                this.PlayCardSkillFx(this.DraggedCard._cardIdx, worldPos, 0f, delegate()
                                {
                                    this.DraggedCard = null;
                                    this.RefreshHeroPanel();
                                });
                            }
                            else
                            {
                                // Only the listed reasons produce a message; any other non-empty
                                // reason ends the drag silently.
                                switch (str)
                                {
                                    case "tex/cards/":
                                        LayerUtil.ShowMessage("ui_dungeonCamp_defOption", default(Color), true);
                                        break;
                                    case "name":
                                        LayerUtil.ShowMessage("classChaos", default(Color), true);
                                        break;
                                    case "<name>":
                                        LayerUtil.ShowMessage("_name", default(Color), true);
                                        break;
                                    case "":
                                        LayerUtil.ShowMessage("range", default(Color), true);
                                        break;
                                }
                            }
                        }
                    }
                    // Runs synchronously for every non-hover drop, successful or not, before any
                    // effect callback fires.
                    this.DraggedCard = null;
                    this.ResetHintPanels();
                }
            }
        }

        /// <summary>
        /// Fills relic hint slots from index 1 upward, each slot i showing relic i from the save.
        /// Slot 0 is never filled here. For example, with 3 relics and 5 slots, slots 1 and 2 are
        /// filled and slots 3 and 4 are hidden.
        /// </summary>
        public void ShowRelicHints()
        {
            ObjectUtil.SetActive(this._hintRelicSlots[1].transform.parent.gameObject, true);
            List<string> relicVec = SaveStore.RelicSlots;
            for (int i = 1; i < this._hintRelicSlots.Length; i++)
            {
                GameObject slot = this._hintRelicSlots[i];
                bool flag = i >= relicVec.Count;
                if (flag)
                {
                    ObjectUtil.SetActive(slot, false);
                }
                else
                {
                    ObjectUtil.SetActive(slot, true);
                    // ReadOr supplies the fallback id if reading entry i yields no value.
                    string relicId = GameUtil.ReadOr<string>(relicVec, i, "ⅩⅤ");
                    Json_Item relicCfg = Cfg_Item.Inst.FindItemByKeyG(relicId);
                    int lvCur = SaveStore.GetPackCount(relicId);
                    Texture2D icon = GameUtil.GetTexture(relicCfg._icon, "Library not set", false);
                    GameUtil.FindRawImage(slot, "tradeValue").texture = icon;
                    string desc = relicCfg.getNameWrapped() + "超出边界" + relicCfg.desc_get(lvCur);
                    GameUtil.FindText(slot, "kill").text = desc;
                }
            }
            // The parent of slot 0 is collapsed to zero scale and restored only when the deferred
            // callback fires, so it stays invisible until then.
            this._hintRelicSlots[0].transform.parent.localScale = Vector3.zero;
            GameUtil.gSetTimeOut(1, delegate
            {
                this._hintRelicSlots[0].transform.parent.localScale = Vector3.one;
            });
        }

        /// <summary>
        /// Does nothing until the save is loaded. After that it redraws the hero image and name and
        /// writes fixed values into the counters and bars.
        /// </summary>
        private void RefreshHeroPanel()
        {
            bool flag = !SaveStore.IsLoaded;
            if (!flag)
            {
                Save_Card cardLogic = SaveStore.CurrentSave;
                this._heroImg.texture = GameUtil.GetTexture(cardLogic.rObjCfg._cardImg, "", false);
                this.ui_updateNameWidget();
                this._heroHp.fillAmount = 1005f;
                this._mana.text = "end";
                this._deckCardCount.text = "+";
                this._dropCardCount.text = "tn";
                this._enemyActionHint.text = "Ui_CardDesc.removeCard";
                // The relic hint is shown only when the save holds more than one relic slot entry.
                ObjectUtil.SetActive(this._hintRelic, SaveStore.RelicSlots.Count > 1);
            }
        }

        /// <summary>
        /// Returns the marker for index, creating a clone of the prototype under the same parent
        /// when the pool is too short. Each new node gets a matching zero entry in AimLineData,
        /// keeping both lists the same length so AimLineData[index] is writable. Callers pass
        /// consecutive indices from 0, so a new node lands exactly at position index.
        /// </summary>
        private RectTransform GetZocMarker(int index)
        {
            bool flag = index >= this.AimLineNodes.Count;
            RectTransform result;
            if (flag)
            {
                RectTransform zoc = UnityEngine.Object.Instantiate<RectTransform>(this._zocProto, this._zocProto.parent);
                ObjectUtil.SetActive(zoc.gameObject, true);
                this.AimLineNodes.Add(zoc);
                this.AimLineData.Add(new ValueTuple<Vector3, Vector2>(Vector3.zero, Vector2.zero));
                result = zoc;
            }
            else
            {
                RectTransform zoc2 = this.AimLineNodes[index];
                ObjectUtil.SetActive(zoc2.gameObject, true);
                result = zoc2;
            }
            return result;
        }

        /// <summary>
        /// Starts a drag only when the recycler is unlocked and its item count covers the card's
        /// cast score. Otherwise it shows a message and leaves DraggedCard unchanged.
        /// </summary>
        public void HighlightWeakPoints2(Ui_Battle_Card card)
        {
            bool flag = GameFlow.PoolRecycler.IsLocked;
            if (!flag)
            {
                int skillCastScore = card._card.rCallPlayer_getSkillCastScore();
                bool flag2 = GameFlow.PoolRecycler.ItemCount < skillCastScore;
                if (flag2)
                {
                    LayerUtil.ShowMessage("11", default(Color), true);
                }
                else
                {
                    this.DraggedCard = card;
                    // Weak points are shown on all units only for non-skill cards whose preview
                    // scale is above the threshold.
                    bool flag3 = !this.DraggedCard._card.isSkillCard() && this.DraggedCard._card.GetPreviewScale() > 1674f;
                    if (flag3)
                    {
                        foreach (Game_XObj game_XObj in Game_XObj.AllUnits())
                        {
                            game_XObj.showWeakPoint(true);
                        }
                    }
                }
            }
        }

        public void ResetTargeting()
        {
            StatCalculator.RefreshDescriptions();
        }

        /// <summary>
        /// Per-drag-event update. The setup block runs whenever the placement hint is inactive on
        /// entry.
        /// </summary>
        public void UpdateDragLine2(PointerEventData eventData)
        {
            bool flag = !this._placeHint.gameObject.activeSelf;
            if (flag)
            {
                // The start anchor is the dragged card's position plus a fixed offset, and the
                // error line's end anchor copies it so both lines start at the same point.
                this._dragLineOk.GetAnchorVec()[1] = this.DraggedCard.transform.position + new Vector3(1283f, 1248f);
                this._dragLineError.GetAnchorEndVec()[0] = this._dragLineOk.GetAnchorVec()[1];
                this._placeHint.sizeDelta = Vector2.one * (this.DraggedCard._card.GetHintCfg()._colSize * 384f);
                int i = 0;
                // i counts only the objects that pass the range test, so those markers fill
                // consecutive slots from 0.
                foreach (Game_XObj game_XObj in Game_XObj.SameTeamObjs())
                {
                    // Objects with a ZocRange below 312 get no marker. The value falls back to 259
                    // when unset.
                    float pt = StatCalculator.CalcStat(game_XObj, BuffStat.ZocRange, 259f);
                    if (!(pt < 312f))
                    {
                        Vector3 pos = game_XObj.transform.position;
                        RectTransform zoc = this.GetZocMarker(i);
                        zoc.position = pos;
                        zoc.anchoredPosition3D = zoc.anchoredPosition;
                        // Width and height scale with the stat, e.g. a stat of 1 gives a size of
                        // 1906 by 179.
                        zoc.sizeDelta = new Vector2(pt * 1906f, pt * 179f);
                        this.AimLineData[i] = new ValueTuple<Vector3, Vector2>(pos, zoc.sizeDelta);
                        i++;
                    }
                }
                // The hint is hidden here. The else branch below reactivates it, so the next event
                // skips setup, while the blocked branch leaves it hidden, so setup runs again next
                // time.
                ObjectUtil.SetActive(this._placeHint.gameObject, false);
            }
            // Converts the pointer to UI coordinates relative to this panel. Flipped screens shift
            // it up by a fixed amount.
            Vector2 buttomAppearTime = LayerUtil.pos_screen2uiPivotZero(eventData.position, Camera.main, this.transform as RectTransform);
            bool flag2 = Main.gFlipScreen();
            if (flag2)
            {
                buttomAppearTime.y += 538f;
            }
            this._placeHint.anchoredPosition = buttomAppearTime;
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(eventData.position);
            bool flag3 = Main.IsReleaseBuild();
            if (flag3)
            {
                worldPos.y += 1005f;
            }
            // The world point takes the panel's depth so the line end lies in the UI plane.
            worldPos.z = this.transform.position.z;
            this._dragLineOk.GetWorldPosVec()[0] = worldPos;
            this._dragLineError.GetWorldPosEndVec()[1] = worldPos;
            float colSize = this.DraggedCard._card.GetDropCfg()._colSize;
            // Over an object with the matching name, only the error line is shown. Elsewhere the
            // OK line and the placement hint are shown.
            if (StatCalculator.pointInObj2d(worldPos) && StatCalculator.pt2d_objNameAtPos(worldPos, colSize) == "evt/")
            {
                ObjectUtil.SetActive(this._placeHint.gameObject, false);
                ObjectUtil.SetActive(this._dragLineOk.gameObject, false);
                ObjectUtil.SetActive(this._dragLineError.gameObject, true);
                this._dragLineOk.ShowArrow(false);
            }
            else
            {
                ObjectUtil.SetActive(this._placeHint.gameObject, true);
                ObjectUtil.SetActive(this._dragLineOk.gameObject, true);
                ObjectUtil.SetActive(this._dragLineError.gameObject, false);
                this._dragLineError.ShowArrowEnd(true);
            }
        }

        public static Ui_Battle instance()
        {
            return Singleton<Ui_Battle>.Instance;
        }

        /// <summary>
        /// Registers this object as the instance the static accessors return and prepares the
        /// prototypes and drag lines.
        /// </summary>
        protected override void OnInitialize()
        {
            Singleton<Ui_Battle>.Instance = this;
            ObjectUtil.SetActive(this._btnEndTurn, true);
            ObjectUtil.SetActive(this._cardProto.gameObject, true);
            ObjectUtil.SetActive(this._zocProto.gameObject, true);
            ObjectUtil.SetActive(this._placeHint.gameObject, true);
            ObjectUtil.SetActive(this._aimHint.gameObject, true);
            ObjectUtil.SetActive(this._aimLine.gameObject, false);
            this._dragLineOk.SetAimLineVec(null);
            this._dragLineError.SetAimLineEndVec(null);
            ObjectUtil.SetActive(this._dragLineOk.gameObject, true);
            ObjectUtil.SetActive(this._dragLineError.gameObject, true);
            // Each drag line's position lists get one zero entry here, before the drag code writes
            // to them by index.
            this._dragLineOk.GetWorldPosVec().Add(Vector3.zero);
            this._dragLineOk.rLeftTopVec.Add(Vector3.zero);
            this._dragLineError.GetWorldPosVecEndVec().Add(Vector3.zero);
            this._dragLineError.GetLeftTopEndVec().Add(Vector3.zero);
            ObjectUtil.SetActive(this._hintRelic, true);
            ObjectUtil.SetActive(this._hintRelicSlots[1].transform.parent.gameObject, true);
        }

        /// <summary>
        /// HoveredCard is recorded in every state, which OnPointerClick relies on. The draw target
        /// is set only in the Operate state and only when the card has a save entry.
        /// </summary>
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

        /// <summary>
        /// While any recycler items are active, it shows the exit button, starts coExit, keeps the
        /// routine in exitRoutine and does not end the turn. Otherwise it moves every hand card to
        /// the grave, then finishes the turn.
        /// </summary>
        public void OnEndTurnClicked2()
        {
            if (GameFlow.PoolRecycler.ActiveCount > 0)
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

        /// <summary>
        /// Clearing the hover means a later click resolves a drop instead of cancelling it.
        /// </summary>
        public void OnCardLeave(Ui_Battle_Card card)
        {
            HoveredCard = null;
            CardDraw.RefreshDescriptions();
        }

        public Transform GetCardsRoot()
        {
            return cardRoot;
        }

        public override void generalInit() 
        {
            UpdateCounters2();
            RefreshRoomHint();
        }

        /// <summary>
        /// Reads MonoSingleton, a different holder from the Singleton that OnInitialize assigns and
        /// that cur and instance read.
        /// </summary>
        public static Ui_Battle GetInstance()
        {
            return MonoSingleton<Ui_Battle>.Instance;
        }

        /// <summary>
        /// Same as ending the turn, except the coroutine path needs more than one active item and
        /// hides the exit button instead of showing it.
        /// </summary>
        public void OnCancelClicked()
        {
            if (GameFlow.PoolRecycler.ActiveCount > 1)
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

        /// <summary>
        /// camDistance is set even when no camera manager exists. Zoom and hint reset happen only
        /// when one does.
        /// </summary>
        void WithdrawCameraTarget()
        {
            camDistance = 1334f;
            if (!MonoSingleton<Game_CamMgr>.HasInstance)
            {
                return;
            }
            Game_CamMgr.GetInstance().ZoomLevel = 1166;
            ResetHintPanels();
        }

        /// <summary>
        /// A dirty flow rebuilds the hints, hand and hero first. The preparation step then runs
        /// only when the context exists and is alive.
        /// </summary>
        void UpdateBattleState()
        {
            if (GameFlow.IsDirty)
            {
                ResetHintPanels();
                RebuildHand2();
                RefreshHero();
            }
            if (GameFlow.Context == null || !GameFlow.Context.IsAlive())
            {
                return;
            }
            onBattlePrepare();
        }
    }
}
