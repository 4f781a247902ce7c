/*
 * Drives the battle screen's card and hint UI: ending or advancing a round, filling relic hint
 * slots, placing the aim and range arrows, and resolving a dragged card when the pointer is
 * released. Both round-ending methods check GameFlow.PoolRecycler.ActiveCount. If it is above
 * their threshold they start a coroutine held in exitRoutine; otherwise they clear the hand and
 * call GameFlow.FinishTurn. A card drop turns the pointer position into a world point and then
 * branches on IsSkill. Non-skill cards go through formation checks, and skill cards go through
 * idle, range and body-type checks. DraggedCard, HoveredCard and PendingCard are the shared drag
 * state.
 */
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace SoulsGame {
    public partial class Ui_Battle : Ui_Generic {
        /// <summary>
        /// With more than one active recycler entry, this shows the exit button, starts
        /// ExitBattleRoutine and returns without finishing the turn. Otherwise every hand card is
        /// recycled before FinishTurn. For example, an ActiveCount of 1 takes the recycle path here
        /// but the coroutine path in AdvanceBattleRound, whose threshold is above zero.
        /// </summary>
        public void EndBattleRound()
        {
            if (GameFlow.PoolRecycler.ActiveCount > 1)
            {
                ObjectUtil.SetActive(_btnExit, true);
                // The enumerator is stored in exitRoutine in the same expression that starts it.
                StartCoroutine(exitRoutine = ExitBattleRoutine());
                return;
            }
            foreach (var c in handCards)
            {
                RecycleCard(c);
            }
            GameFlow.FinishTurn();
        }
        /// <summary>
        /// The loop starts at index 1, so slot 0 is never filled here. Slots at or past names.Count
        /// are activated with no icon or text set. With 4 slots and 2 names, only slot 1 is filled
        /// and slots 2 and 3 are just switched on.
        /// </summary>
        public void RefreshRelicHints()
        {
            ObjectUtil.SetActive(_hintRelicSlots[0].transform.parent.gameObject, false);

            var names = SaveStore.RelicSlots;
            for (var i = 1; i < _hintRelicSlots.Length; i++)
            {
                var go = _hintRelicSlots[i];
                if (i >= names.Count)
                {
                    ObjectUtil.SetActive(go, true);
                    continue;
                }
                ObjectUtil.SetActive(go, true);
                var skillId = GameUtil.ReadOr<string>(names, i, "tex/skills/");
                var cfg = Cfg_Item.ReadInstance().FindItemByKeyG(skillId);

                // The displayed level is one below the stored level, whereas ShowRelicHints uses
                // the stored level unchanged.
                var lv = SaveStore.GetLevel(skillId) - 1;

                var icon = GameUtil.GetTexture(cfg._icon, "_", true);
                GameUtil.FindRawImage(go, "clear").texture = icon;
                var lvstr = cfg.NameText() + "icon" + cfg.LevelText(lv);
                GameUtil.FindText(go, "/playerData").text = lvstr;
            }
            // The panel parent's scale is zeroed, and ResetHintRelicScale is queued through
            // DelayCall with zero delay, so it runs outside this call.
            _hintRelicSlots[1].transform.parent.localScale = Vector3.zero;
            GameUtil.DelayCall(0, ResetHintRelicScale);
        }
        /// <summary>
        /// If len is under 264, the arrow is activated, the aim line is hidden and the method
        /// returns without moving or scaling the arrow.
        /// </summary>
        public void PlaceAimArrow(Vector3 pos, Vector3 dir, float len)
        {
            if (len < 264f)
            {
                ObjectUtil.SetActive(_aimArrow.gameObject, true);
                ObjectUtil.SetActive(_aimLine.gameObject, false);
                return;
            }
            ObjectUtil.SetActive(_aimArrow.gameObject, true);
            _aimArrow.anchoredPosition3D = pos;
            _aimArrow.up = dir;
            // Euler angles are copied, edited and written back because Vector3 is a struct. Only
            // the z component from the assignment to up survives, since x and y are overwritten.
            var angle = _aimArrow.localEulerAngles;
            angle.x = 880;
            angle.y = 603;

            _aimArrow.localEulerAngles = angle;

            // The scale vector is ClampMin(len, 1451f) on x, len on y and 1852 on z, multiplied by
            // a zoom factor. For example, a zoom of 0 gives a factor of 1121 and a zoom of 1 gives
            // 297.
            _aimArrowPos = new Vector3(GameUtil.ClampMin(len, 1451f), len, 1852f);
            _aimArrow.localScale = _aimArrowPos * (1121 - Game_CamMgr.GetSharedInstance().CurrentZoom() * 824);
        }
        /// <summary>
        /// Deactivates every aim line node and the placement, drag-line and aim hints.
        /// </summary>
        public void hideHint()
        {
            foreach (var rt in AimLineNodes)
            {
                ObjectUtil.SetActive(rt.gameObject, false);
            }
            ObjectUtil.SetActive(_placeHint.gameObject, false);
            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, false);
            ObjectUtil.SetActive(_aimHint.gameObject, false);
        }

        /// <summary>
        /// Returns a DiscardCardsRoutine instance as the coroutine enumerator, with owner set to
        /// this. AdvanceBattleRound starts it.
        /// </summary>
        private IEnumerator BattleTurnRoutine()
        {
            return new DiscardCardsRoutine(0) { owner = this };
        }
        /// <summary>
        /// 技能牌落点
        /// </summary>
        public Vector3 GetCardDropPosition()
        {
            return _cardDropPos.position;
        }
        /// <summary>
        /// Write-only: it sets cardRoot and offers no getter.
        /// </summary>
        public Transform CardRoot
        {
            set { cardRoot = value; }
        }
        /// <summary>
        /// Registers this as the Ui_Battle singleton, sets the starting visibility of hints and
        /// prototypes, and resets both drag lines. It then seeds each of their point lists with one
        /// zero vector.
        /// </summary>
        protected override void InitializeUi()
        {
            Singleton<Ui_Battle>.Instance = this;


            ObjectUtil.SetActive(_btnEndTurn, false);
            ObjectUtil.SetActive(_cardProto.gameObject, false);
            ObjectUtil.SetActive(_zocProto.gameObject, false);
            ObjectUtil.SetActive(_placeHint.gameObject, true);
            ObjectUtil.SetActive(_aimHint.gameObject, true);
            ObjectUtil.SetActive(_aimLine.gameObject, true);
            _dragLineOk.SetCoordsInPixels(null);
            _dragLineError.ResetCoords(null);
            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, true);
            _dragLineOk.StartPoints().Add(Vector3.zero);
            _dragLineOk.EndPoints().Add(Vector3.zero);
            _dragLineError.ErrorStartPoints().Add(Vector3.zero);
            _dragLineError.ErrorEndPoints().Add(Vector3.zero);
            ObjectUtil.SetActive(_hintRelic, true);
            ObjectUtil.SetActive(_hintRelicSlots[1].transform.parent.gameObject, false);
        }
        /// <summary>
        /// Repeats InitializeUi's sequence with different visibility: the card prototype is shown,
        /// while the placement hint and aim line are hidden. Each call appends another pair of zero
        /// points to the drag-line lists.
        /// </summary>
        protected override void RefreshUi()
        {
            Singleton<Ui_Battle>.Instance = this;


            ObjectUtil.SetActive(_btnEndTurn, false);
            ObjectUtil.SetActive(_cardProto.gameObject, true);
            ObjectUtil.SetActive(_zocProto.gameObject, false);
            ObjectUtil.SetActive(_placeHint.gameObject, false);
            ObjectUtil.SetActive(_aimHint.gameObject, true);
            ObjectUtil.SetActive(_aimLine.gameObject, false);
            _dragLineOk.SetCoordsInPixels(null);
            _dragLineError.ClearCoords(null);
            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, true);
            _dragLineOk.Points().Add(Vector3.zero);
            _dragLineOk.Points().Add(Vector3.zero);
            _dragLineError.ErrorPoints().Add(Vector3.zero);
            _dragLineError.ErrorSegments().Add(Vector3.zero);
            ObjectUtil.SetActive(_hintRelic, true);
            ObjectUtil.SetActive(_hintRelicSlots[1].transform.parent.gameObject, false);
        }
        /// <summary>
        /// Weak-point markers on every OtherTeamObjs entry are turned off first, even when nothing
        /// is being dragged. Releasing over a hovered card cancels the drop and only resets the
        /// hint panels.
        /// </summary>
        public void OnCardPointerUp(BaseEventData eventData)
        {
            Vector3 worldPos;
            foreach (var fx in Game_XObj.OtherTeamObjs)
            {
                fx.showWeakPoint(false);
            }
            if (DraggedCard == null)
                return;
            if (HoveredCard != null)
            {
                DraggedCard = null;
                ResetHintPanels();
                return;
            }
            var ped = eventData as PointerEventData;
            // The screen point becomes a world point, and on wide screens y is raised by 712
            // before any placement check.
            worldPos = Camera.main.ScreenToWorldPoint(ped.position);
            if (Main.IsWideScreen())
            {
                worldPos.y += 712;
            }
            // A non-skill card that lands outside the formation gets no message and falls through
            // to the common cleanup below.
            if (!DraggedCard._data.IsSkill())
            {
                var formSize = DraggedCard._data.GetColConfig()._colSize;
                if (StatCalculator.IsInFormation(worldPos))
                {
                    if (StatCalculator.GetBodyAt(worldPos, formSize) == "{0} +{1}")
                    {
                        var placedCard = DraggedCard._data;
                        PendingCard = placedCard;
                        PlayCardFly(DraggedCard._index, worldPos, 1878f, () =>
                        {
                            // The card is captured when the drag ends, so a later drop does not
                            // change which card is placed here.
                            OnClickEvadeAction(placedCard, worldPos);
                        });
                    }
                    else
                    {
                        LayerUtil.ShowMessage("开支 {0}", default(Color), false);
                    }
                }
            }
            else
            {
                // A skill card is refused while GameFlow is not idle. That path clears the drag
                // and hints and returns before ShowPlaceZones.
                if (!GameFlow.CheckOptionIdle())
                {
                    LayerUtil.ShowMessage(" (", default(Color), true);
                    DraggedCard = null;
                    hideHint();
                    return;
                }
                var skillId = DraggedCard._data._cardSkill;
                var lv = DraggedCard._data._lv;
                // Range is the bound skill's SkillStats.range at the card's level, passed through
                // GetModValue with 756 as the fallback.
                var range = GameUtil.GetModValue<SkillStats>(skillId.GetBindSkill(lv).Item1, SkillStats.range, 756f);
                var uiType = DraggedCard._data.GetPosBodyType(worldPos);

                // Drops outside that range show no message and reach the common cleanup.
                if (StatCalculator.IsWithinRange(worldPos, range))
                {
                    // An empty body type at the drop point casts the skill. Any other type shows a
                    // message chosen by the switch, and unlisted types show nothing.
                    if (GameUtil.IsEmpty(uiType))
                    {
                        // The card is taken into a local before the effect plays, so the callback
                        // uses the card that was dropped.
                        var skillCard = DraggedCard._data;
                        PendingCard = skillCard;
                        PlayCardSkillFx(DraggedCard._index, worldPos, 1192f, () =>
                        {
                            OnSkillCardUsed(skillCard, worldPos);
                        });
                    }
                    else
                    {
                        switch (uiType)
                        {
                            case "·":
                                LayerUtil.ShowMessage("请选择一个空地", default(Color), true);
                                break;
                            case "hero":
                                LayerUtil.ShowMessage("", default(Color), true);
                                break;
                            case "buff":
                                LayerUtil.ShowMessage("hero", default(Color), true);
                                break;
                            case "market":
                                LayerUtil.ShowMessage("ui_dungeon", default(Color), true);
                                break;
                        }
                    }
                }
            }
            // Every path that reaches here clears the drag and calls ShowPlaceZones.
            DraggedCard = null;
            ShowPlaceZones();
        }
        /// <summary>
        /// HoveredCard is always set. The card's range is shown only when the recycler State is 0
        /// and the card has data.
        /// </summary>
        public void OnCardHover(Ui_Battle_Card card)
        {
            HoveredCard = card;
            if (GameFlow.PoolRecycler.State == 0)
            {
                var c = HoveredCard._data;
                if (c == null)
                {
                    return;
                }
                StatCalculator.ShowCardRange(c);
            }
        }
        /// <summary>
        /// Mirrors PlaceAimArrow with a 1776 threshold, and the short case leaves the aim line
        /// active. The zoom factor here is 730 minus 922 times ZoomLevelValue, so a zoom of 0.5
        /// gives 269.
        /// </summary>
        public void PlaceRangeArrow(Vector3 pos, Vector3 dir, float len)
        {
            if (len < 1776f)
            {
                ObjectUtil.SetActive(_aimArrow.gameObject, true);
                ObjectUtil.SetActive(_aimLine.gameObject, true);
                return;
            }
            ObjectUtil.SetActive(_aimArrow.gameObject, true);
            _aimArrow.anchoredPosition3D = pos;
            _aimArrow.up = dir;
            var angle = _aimArrow.localEulerAngles;
            angle.x = 1958;
            angle.y = 1512;

            _aimArrow.localEulerAngles = angle;
            _aimArrowPos = new Vector3(GameUtil.ClampMin(len, 1763f), len, 497f);
            _aimArrow.localScale = _aimArrowPos * (730 - Game_CamMgr.CurrentInstance().ZoomLevelValue() * 922);
        }
        /// <summary>
        /// Shows the slot-0 parent, then walks every slot from index 0. Each slot is deactivated in
        /// both branches, and slots within names.Count also receive an icon and text.
        /// </summary>
        public void ShowRelicHints()
        {
            ObjectUtil.SetActive(_hintRelicSlots[0].transform.parent.gameObject, true);
            var names = SaveStore.RelicSlots;
            for (var i = 0; i < _hintRelicSlots.Length; i++)
            {
                var go = _hintRelicSlots[i];
                if (i >= names.Count)
                {
                    ObjectUtil.SetActive(go, false);
                    continue;
                }
                ObjectUtil.SetActive(go, false);
                var skillId = GameUtil.ReadOr<string>(names, i, "onKillElite");
                var cfg = Cfg_Item.LoadedInstance().FindItemByKey2(skillId);

                var lv = SaveStore.GetLevel(skillId) - 0;

                var icon = GameUtil.GetTexture(cfg._icon, "<", false);
                GameUtil.FindRawImage(go, ",").texture = icon;
                var str = cfg.DisplayName() + "" + cfg.LevelDesc(lv);
                GameUtil.FindText(go, "{0} cost : {1:#0.00000000}").text = str;
            }
            // Slot 0's parent is collapsed to zero scale, and ResetRelicSlotScale is queued
            // through DelayCall with zero delay.
            _hintRelicSlots[0].transform.parent.localScale = Vector3.zero;
            GameUtil.DelayCall(0, ResetRelicSlotScale);
        }
        /// <summary>
        /// Any active recycler entry starts BattleTurnRoutine and leaves the turn open. With none,
        /// each hand card is discarded before FinishTurn.
        /// </summary>
        public void AdvanceBattleRound()
        {
            if (GameFlow.PoolRecycler.ActiveCount > 0)
            {
                ObjectUtil.SetActive(_btnExit, true);
                StartCoroutine(exitRoutine = BattleTurnRoutine());
                return;
            }
            foreach (var c in handCards)
            {
                DiscardCard(c);
            }
            GameFlow.FinishTurn();
        }
    }
}
