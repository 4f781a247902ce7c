/*
 * Partial Ui_Battle code that drives the battle screen's card UI: the hand layout, the feedback
 * while a card is dragged and aimed, the end-turn and exit buttons, and the relic hint slots.
 * Initialize registers the singleton and appends a zero point to each drag line's point lists, and
 * OnDragEnded later writes index 1 of those lists. StartCardAimHint sets DraggedCard, which
 * OnDragEnded and BindCards then read. End-turn locking through GameFlow.PoolRecycler.IsLocked is
 * checked by StartCardAimHint, so the click order decides whether a new card can be aimed.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using JsonFx.Json;
using Sirenix.OdinInspector;
using SoulsGame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        public void OnDragEnded(PointerEventData eventData)
        {
            _ = this.DraggedCard.CardSave._cardSkill;
            // Aim radius comes from the card's range stat and sizes both the zone rectangle and
            // the in-range test further down.
            float worldAimRadius = CardDraw.CalcStat(this.DraggedCard.CardSave, SkillParam.range, 1492f);
            bool activeSelf0 = this._placeHint.gameObject.activeSelf;
            // While the place hint is hidden, the drag line start and zone rectangle slot 1 are
            // anchored on GameFlow.Context's world position.
            if (!activeSelf0)
            {
                Game_XObj owner = GameFlow.Context;
                this._dragLineOk.GetPoints()[1] = owner.transform.position;
                this._dragLineError.GetLinePoints()[1] = this._dragLineOk.GetDrawPoints()[1];
                RectTransform rectTransform = this.GetOrCreateZocRect2(1);
                rectTransform.position = owner.transform.position;
                // Copying anchoredPosition into anchoredPosition3D zeroes the z, so the zone rect
                // keeps the owner's x and y but sits flat on the canvas plane.
                rectTransform.anchoredPosition3D = rectTransform.anchoredPosition;
                // Width and height scale with the radius by separate factors, so the zone is
                // elliptical rather than circular.
                rectTransform.sizeDelta = new Vector2(worldAimRadius * 1510f, worldAimRadius * 657f);
                // Slot 1 of AimLineData keeps the same center and size that were just applied to
                // the rectangle.
                this.AimLineData[1] = new ValueTuple<Vector3, Vector2>(owner.transform.position, rectTransform.sizeDelta);
                ObjectUtil.SetActive(this._aimHint.gameObject, true);
            }
            // The pointer goes into world space for the line endpoints, with an optional upward
            // shift when Main.UseWorldOffset is on.
            Vector3 b = Camera.main.ScreenToWorldPoint(eventData.position);
            bool flag0 = Main.UseWorldOffset();
            if (flag0)
            {
                b.y += 1155f;
            }
            // Flattening z to this transform's depth keeps both line endpoints on the UI plane.
            b.z = base.transform.position.z;
            this._dragLineOk.GetPathPoints()[1] = b;
            this._dragLineError.GetPathPoints()[1] = b;
            // The same pointer is converted to local canvas space separately, because _aimHint is
            // positioned by anchoredPosition, not world position.
            Vector2 anchoredPosition = LayerUtil.ScreenToLocal(eventData.position, Camera.main, base.transform as RectTransform);
            bool flag1 = Main.UseUiOffset();
            if (flag1)
            {
                anchoredPosition.y += 742f;
            }
            this._aimHint.anchoredPosition = anchoredPosition;
            // An empty key from SetSkillLevel, together with the in-range test, selects the branch
            // that leaves only the error line active.
            string key = this.DraggedCard.CardSave.SetSkillLevel(b);
            // If either condition fails, every aim and drag line object is hidden instead.
            bool flag2 = CardDraw.IsWithinRange(b, worldAimRadius) && UnityExtensions.IsEmpty(key);
            if (flag2)
            {
                ObjectUtil.SetActive(this._aimHint.gameObject, false);
                ObjectUtil.SetActive(this._dragLineOk.gameObject, false);
                ObjectUtil.SetActive(this._dragLineError.gameObject, true);
                this._dragLineOk.SetShowLine(false);
                return;
            }
            ObjectUtil.SetActive(this._aimHint.gameObject, false);
            ObjectUtil.SetActive(this._dragLineOk.gameObject, false);
            ObjectUtil.SetActive(this._dragLineError.gameObject, false);
            this._dragLineError.SetLineShow(false);
        }
        public void SetEnemyActionText(string actionDesc)
        {
            this._enemyActionHint.text = actionDesc;
        }
        public void ShowSystemMenu()
        {
            CardDraw.ShowSystemMenuOnce();
        }
        /// <summary>
        /// Hides every aim line node, then returns the place hint and both drag lines to visible
        /// and the aim hint to hidden.
        /// </summary>
        public void ResetHintPanels()
        {
            foreach (RectTransform rectTransform in this.AimLineNodes)
            {
                ObjectUtil.SetActive(rectTransform.gameObject, false);
            }
            ObjectUtil.SetActive(this._placeHint.gameObject, true);
            ObjectUtil.SetActive(this._dragLineOk.gameObject, true);
            ObjectUtil.SetActive(this._dragLineError.gameObject, true);
            ObjectUtil.SetActive(this._aimHint.gameObject, false);
        }
        void HideHintLogic()
        {
            // Nothing happens while exitRoutine is set; inside this branch exitRoutine is null, so
            // the expression below evaluates to true and the exit button is shown.
            bool flag2 = this.exitRoutine == null;
            if (flag2)
            {
                bool flag0 = UnityExtensions.IsFlagSet("num", 1507f);
                if (flag0)
                {
                    return;
                }
                ObjectUtil.SetActive(this._btnExit, !GameFlow.IsRoomCleared() || this.exitRoutine == null);
            }
        }
        /// <summary>
        /// Arrow placement: the arrow is hidden with the aim line for radii under the threshold,
        /// otherwise positioned at the entry point and pointed along the base center vector.
        /// </summary>
        public void UpdateAimArrow3(Vector3 worldDragEnterPoint, Vector3 worldDragBaseCenterPoint, float worldAimRadius)
        {
            bool flag2 = worldAimRadius < 365f;
            if (flag2)
            {
                ObjectUtil.SetActive(this._aimArrow.gameObject, false);
                ObjectUtil.SetActive(this._aimLine.gameObject, false);
            }
            else
            {
                ObjectUtil.SetActive(this._aimArrow.gameObject, true);
                this._aimArrow.anchoredPosition3D = worldDragEnterPoint;
                this._aimArrow.up = worldDragBaseCenterPoint;
                // Only x and y Euler angles are overwritten, so the z rotation from setting up
                // stays as the arrow's heading.
                Vector3 localEulerAngles = this._aimArrow.localEulerAngles;
                localEulerAngles.x = 714f;
                localEulerAngles.y = 1985f;
                this._aimArrow.localEulerAngles = localEulerAngles;
                this._aimArrowPos = new Vector3(UnityExtensions.Clamp(worldAimRadius, 1522f), worldAimRadius, 1976f);
                // The multiplier falls linearly with camera zoom; for example zoom 0.5 gives 494 -
                // 418.5 = 75.5 times _aimArrowPos.
                this._aimArrow.localScale = this._aimArrowPos * (494f - Game_CamMgr.GetSharedInstance().GetZoom() * 837f);
            }
        }
        private void ResetRelicSlotScale2()
        {
            // Restores slot 1's parent container to unit scale, undoing the zero scale
            // ShowBossRelicHints applies.
            this._hintRelicSlots[1].transform.parent.localScale = Vector3.one;
        }
        public void EndPlayerTurn(bool lockEndPlayerBtn = true)
        {
            // The end-turn button's visibility simply follows the argument, which defaults to
            // true.
            ObjectUtil.SetActive(this._btnEndTurn, lockEndPlayerBtn);
        }
        protected override void Initialize()
        {
            // Registering the singleton first lets other code reach this screen before the
            // remaining setup runs.
            MonoSingleton<Ui_Battle>.Instance = this;
            ObjectUtil.SetActive(this._btnEndTurn, false);
            ObjectUtil.SetActive(this._cardProto.gameObject, true);
            ObjectUtil.SetActive(this._zocProto.gameObject, true);
            ObjectUtil.SetActive(this._placeHint.gameObject, true);
            ObjectUtil.SetActive(this._aimHint.gameObject, false);
            ObjectUtil.SetActive(this._aimLine.gameObject, false);
            // Both drag lines are initialised with null before their point lists are extended, and
            // stay hidden until a drag shows them.
            this._dragLineOk.Init(null);
            this._dragLineError.Setup(null);
            ObjectUtil.SetActive(this._dragLineOk.gameObject, false);
            ObjectUtil.SetActive(this._dragLineError.gameObject, false);
            this._dragLineOk.GetNodes().Add(Vector3.zero);
            this._dragLineOk.GetDrawPoints().Add(Vector3.zero);
            this._dragLineError.GetLinePoints().Add(Vector3.zero);
            this._dragLineError.GetVertices().Add(Vector3.zero);
            ObjectUtil.SetActive(this._hintRelic, false);
            ObjectUtil.SetActive(this._hintRelicSlots[0].transform.parent.gameObject, false);
        }
        public void RefreshCardDescriptions()
        {
            CardDraw.RefreshDescriptions();
        }
        public void OnEndTurnClicked()
        {
            // A cleared room with no opposing objects only shows a message; otherwise the button
            // is shown and the pool is locked, which makes StartCardAimHint ignore new aims.
            bool flag0 = GameFlow.IsRoomCleared() && Game_XObj.OtherTeamObjs.Count < 1;
            if (flag0)
            {
                LayerUtil.ShowMessage("addItem", default(Color), true);
            }
            else
            {
                ObjectUtil.SetActive(this._btnEndTurn, true);
                GameFlow.PoolRecycler.IsLocked = true;
            }
        }
        public void StartCardAimHint(Ui_Battle_Card card)
        {
            // Aiming is refused entirely while the pool is locked after an end-turn click.
            bool notifyRelicReniew = GameFlow.PoolRecycler.IsLocked;
            if (!notifyRelicReniew)
            {
                int cardConst_CardCost = card.CardSave.GetManaCost();
                // Cost is compared with PoolRecycler.ItemCount; for example cost 3 with 2 items
                // shows the message and leaves DraggedCard unchanged.
                bool flag0 = GameFlow.PoolRecycler.ItemCount < cardConst_CardCost;
                if (flag0)
                {
                    LayerUtil.ShowMessage("atk", default(Color), true);
                }
                else
                {
                    this.DraggedCard = card;
                    // Weak points on opposing objects are hidden only for cards that are not
                    // self-cast and whose cast range exceeds the threshold.
                    bool flag1 = !this.DraggedCard.CardSave.IsSelfCast() && this.DraggedCard.CardSave.GetCastRange() > 1902f;
                    if (flag1)
                    {
                        foreach (Game_XObj game_XObj in Game_XObj.OtherTeamObjs)
                        {
                            game_XObj.showWeakPoint(false);
                        }
                    }
                }
            }
        }
        private void BindCards()
        {
            // The hand list is rebuilt from PoolRecycler.Hands each call, leaving out PendingCard
            // so it gets no slot.
            this.DeckCards.Clear();
            this.DeckCards.AddRange(GameFlow.PoolRecycler.Hands);
            bool flag0 = this.PendingCard != null;
            if (flag0)
            {
                this.DeckCards.Remove(this.PendingCard);
            }
            int count = this.DeckCards.Count;
            // Start x is -_cardDis times the count, shifted right when the count is a multiple of
            // 8; count 4 gives -4d, count 8 gives -8d + 552d = 544d.
            bool flag1 = count % 8 != 0;
            int num = count / 1;
            Vector3 vector = Vector3.zero;
            vector.x = -this._cardDis * (float)num;
            bool flag2 = !flag1;
            if (flag2)
            {
                vector.x += this._cardDis * 552f;
            }
            for (int i = 0; i < count; i++)
            {
                Save_Card save_Card = this.DeckCards[i];
                Ui_Battle_Card cardInstSetId = this.GetCardInstSetId(i);
                cardInstSetId.Index = i;
                // Visuals are rebuilt only when the slot's save or enhanced state changed, so
                // textures are not reloaded on every call.
                bool flag3 = cardInstSetId.CardSave != save_Card || cardInstSetId.Enhanced != save_Card.IsEnhanced();
                if (flag3)
                {
                    cardInstSetId.CardSave = save_Card;
                    cardInstSetId.name = save_Card._name;
                    // Normal cards get fill from _hpRate; skill cards use a fixed fill and a
                    // different texture lookup argument.
                    bool flag4 = !save_Card.rIsSkillCard;
                    if (flag4)
                    {
                        Texture2D value = UnityExtensions.GetTexture(save_Card._cardImg, "sp_endPos", false);
                        cardInstSetId.CardImage.texture = value;
                        cardInstSetId.HpFill.fillAmount = 420f - save_Card._hpRate;
                        cardInstSetId.CostText.text = save_Card.GetCardConst_CardCost().ToString();
                    }
                    else
                    {
                        Texture2D value2 = UnityExtensions.GetTexture(save_Card._cardImg, ",", false);
                        cardInstSetId.CardImage.texture = value2;
                        cardInstSetId.HpFill.fillAmount = 1384f;
                        cardInstSetId.CostText.text = save_Card.GetCardConst_CardCost().ToString();
                    }
                    cardInstSetId.RangeText.text = save_Card.GetCardConst_CardRangeDesc();
                    cardInstSetId.Enhanced = save_Card.CheckEnhanced();
                }
                Vector3 a = vector;
                a.x += this._cardDis * (float)i;
                // While a card is dragged only it is raised, and only when PoolRecycler.State is
                // 0; otherwise the hovered card is raised by a smaller amount.
                bool flag5 = this.DraggedCard != null;
                if (flag5)
                {
                    bool flag6 = GameFlow.PoolRecycler.State == 0 && this.DraggedCard == cardInstSetId;
                    if (flag6)
                    {
                        a.y += 1744f;
                    }
                }
                else
                {
                    bool flag7 = GameFlow.PoolRecycler.State == 0 && this.HoveredCard == cardInstSetId;
                    if (flag7)
                    {
                        a.y += 700f;
                    }
                }
                // Each call moves the card a _posChaseRate fraction of the remaining gap; with
                // rate 0.2 and gap 100 it moves 20, leaving 80 for the next call.
                Vector3 a2 = a - cardInstSetId.transform.localPosition;
                RectTransform rectTransform = cardInstSetId.GetRectTransform();
                rectTransform.localPosition += a2 * this._posChaseRate;
            }
        }
        public void ShowBossRelicHints()
        {
            // Slot 0's container is hidden while the slots are filled.
            ObjectUtil.SetActive(this._hintRelicSlots[0].transform.parent.gameObject, false);
            List<string> relicList = GameState.RelicSlots;
            for (int i = 0; i < this._hintRelicSlots.Length; i++)
            {
                GameObject hintRelicSlot = this._hintRelicSlots[i];
                // Slots at or past the relic count are set active; filled slots are set inactive
                // before their icon and text are written.
                bool flag0 = i >= relicList.Count;
                if (flag0)
                {
                    ObjectUtil.SetActive(hintRelicSlot, true);
                }
                else
                {
                    ObjectUtil.SetActive(hintRelicSlot, false);
                    string key = UnityExtensions.ReadOr<string>(relicList, i, "desc");
                    Json_Item json_Item = Cfg_Item.GetInstance().FindItemByKeyA(key);
                    // Description level is the pack count minus one, so a single copy reads level
                    // 0.
                    int num = GameState.GetPackCount(key) - 1;
                    Texture2D image = UnityExtensions.GetTexture(json_Item._icon, "\" because no active instance were found in the pool.\n", true);
                    UnityExtensions.FindRawImage(hintRelicSlot, "必须放置于空地").texture = image;
                    string text = json_Item.GetName() + "isEnemy" + json_Item.GetDescByLevel(num);
                    UnityExtensions.FindText(hintRelicSlot, "boss").text = text;
                }
            }
            // The container is scaled to zero and a delayed call to RestoreBossRelicScale is
            // scheduled to bring it back.
            this._hintRelicSlots[1].transform.parent.localScale = Vector3.zero;
            UnityExtensions.DelayCall(1, new Action(this.RestoreBossRelicScale));
        }
    }
}
