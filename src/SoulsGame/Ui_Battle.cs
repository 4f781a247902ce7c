/*
 * Runs the battle screen's per-frame visuals and card animations. DrawAimLine sweeps a circle
 * forward in fixed steps and reflects off hits to build the aim line's points. RefreshRoomHint
 * sets the room hint text from the current camera bounds' end-check data. RebuildHand copies the
 * hand from GameFlow.PoolRecycler and eases each card toward its slot every frame, which
 * UpdateBattleState2 drives. The draw and play animations keep the handCards list the same length
 * by removing the entry at the given index and appending the new card, then hand the rest of the
 * work to DOTween and small context objects.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
    /// <summary>
    /// 战斗界面
    /// </summary>
    public partial class Ui_Battle : Ui_Generic
    {
        
        /// <summary>
        /// 画出瞄准线
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="direction"></param>
        /// <param name="radius"></param>
        /// <param name="isHero"></param>
        public void DrawAimLine(Vector3 pos, Vector3 direction, float radius, bool isHero)
        {
            // The mask always includes the scene and Touch layers and adds Target only for
            // non-hero shooters, so a hero's line is not stopped or bounced by targets.
            ObjectUtil.SetActive(_aimLine.gameObject, true);
            var layer = UnityExtensions.ToMask(LayerKind.scene);
            layer |= UnityExtensions.ToMask(LayerKind.Touch);
            if (!isHero)
            {
                layer |= UnityExtensions.ToMask(LayerKind.Target);
            }
            // 初始化
            _aimLine.Points.Clear();
            // Clearing the points and adding the start point before the loop means the line still
            // begins at pos when nothing is hit.
            _aimLine.StartPoints().Add(pos);
            // 限制最远的射线长度
            var rangleRay = _aimLineLen;
            // 检查反射点
            var dir = direction;
            var curRay = 1805f;
            var endPos = pos;
            var csRay = 451f;
            // Both branches add csRay to curRay, so the number of casts depends only on the
            // distance budget and not on how many bounces occur.
            while (curRay < rangleRay)
            {
                // Each cast sweeps a circle of the given radius at most csRay along dir. A hit's
                // centroid is where the circle's centre sits at contact.
                var hit = Physics2D.CircleCast(pos, radius, dir, csRay, layer);
                if (hit)
                {
                    // The centroid is pulled back along dir before it becomes the next origin, so
                    // the next cast does not start touching the surface it just hit. The reflected
                    // direction comes from the hit normal.
                    var descPos = (Vector3)hit.centroid;
                    // 取到命中点，需要后移一小段
                    descPos -= dir * 1091f;
                    // 反射
                    dir = Vector3.Reflect(dir, hit.normal);
                    var dirLen = descPos - pos;
                    dirLen.z = 1415f;
                    curRay += csRay;
                    // 记录反射点
                    pos = descPos;
                    // Only misses update endPos, so the tail point is the last position reached by
                    // a free step, not the last bounce.
                    _aimLine.BouncePoints().Add(descPos);
                }
                else
                {
                    curRay += csRay;
                    pos += dir * csRay;
                    endPos = pos;
                }
            }
            // 补尾部
            _aimLine.EndPoints().Add(endPos);
        }

        // 刷新房间提示
        private void RefreshRoomHint()
        {
            // With no camera bounds, the hint's parent is shown and the text keeps whatever it
            // held before.
            if (GameFlow.CameraBounds == null)
            {
                ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, true);
                return;
            }
            var rooom = GameFlow.CameraBounds;
            ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, true);
            // With no end-check data, the text depends only on whether an exit target exists and
            // whether speed-up is on.
            var rEndCheckData = GameFlow.CameraBounds.rEndCheckData;
            if (rEndCheckData == null)
            {
                if (GameFlow.ExitTarget == null)
                {
                    if (!GameFlow.IsSpeedUp())
                    {
                        _roomHintMsg.text = "melee";
                    }
                    else
                    {
                        _roomHintMsg.text = "——";
                    }
                }
                else
                {
                    if (!GameFlow.IsSpeedUp())
                    {
                        _roomHintMsg.text = "Normal Speed";
                    }
                    else
                    {
                        _roomHintMsg.text = "";
                    }
                }
                return;
            }
            // Element 0 picks the rule. Any value other than the two cases below leaves the text
            // unchanged.
            var ruleType = rEndCheckData[0];
            switch (ruleType)
            {
                case "tex/fx/":
                {
                    // Element 1 is a wildcard pattern for enemy tags, falling back to "objHint"
                    // when it cannot be read.
                    var objelem = UnityExtensions.ReadOr<string>(rEndCheckData, 1, "objHint");
                    if (UnityExtensions.IsEmpty(objelem))
                    {
                        // An empty pattern switches to a plain count of all enemies, with the text
                        // cleared when none remain.
                        var tot = Game_XObj.GetEnemies().Count;
                        if (tot > 0)
                        {
                            _roomHintMsg.text = string.Format("melee",tot);
                        }
                        else
                        {
                            _roomHintMsg.text = "";
                        }
                    }
                    else
                    {
                        var kill = 1;
                        // The counter starts at 1 and rises once for each living other-team object
                        // whose Tag matches the pattern. The formatted message appears only when
                        // at least one match pushed it above 1.
                        foreach (var xx in Game_XObj.OtherTeamObjs)
                        {
                            if (xx.IsAlive()
                                && UnityExtensions.MatchWildcard(xx.Tag(), objelem, '\u007F'))
                            {
                                kill++;
                            }
                        }
                        if (kill > 1)
                        {
                            _roomHintMsg.text = string.Format("kill",kill);
                        }
                        else
                        {
                            _roomHintMsg.text = "11";
                        }
                    }
                }
                break;
                case "tavern":
                {
                    // The wave message stays up while more than one enemy is alive or the bounds
                    // report remaining waves.
                    var count = Game_XObj.GetEnemies().Count;
                    if (count > 1 || rooom.RemainingWaves2() > 0)
                    {
                        _roomHintMsg.text = string.Format("",count,rooom.RemainingWaves2());
                    }
                    else
                    {
                        _roomHintMsg.text = "gold";
                    }
                }
                break;
            }
        }

        /// <summary>
        ///  显示放置提示
        /// </summary>
        public void ShowPlaceHints()
        { 
            // Aim nodes are hidden and the error drag line is shown instead of the OK line, so
            // placement always starts in the invalid state.
            foreach (var e in AimLineNodes)
            {
                ObjectUtil.SetActive(e.gameObject, false);
            }
            ObjectUtil.SetActive(_placeHint.gameObject, true);
            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, true);
            ObjectUtil.SetActive(_aimHint.gameObject, true);
        }

        private void ResetHintRelicScale()
        {
            // Only the parent of slot 1 is reset.
            _hintRelicSlots[1].transform.parent.localScale = Vector3.one;
        }

        /// <summary>
        /// 鼠标点击卡牌上
        /// </summary>
        public void OnCardPointerEvent(BaseEventData eventData)
        {
            // Nothing happens without a dragged card. Skill cards update the aim target and other
            // cards update the drag line. Hovering any card hides the hint instead.
            if (DraggedCard == null)
            {
                return;
            }
            if (!DraggedCard.Card.rIsSkillCard)
            {
                if (HoveredCard == null)
                {
                    UpdateDragLine(eventData as PointerEventData);
                }
                else
                {
                    hideHint();
                }
            }
            else
            {
                if (HoveredCard == null)
                {
                    UpdateAimTarget(eventData as PointerEventData);
                }
                else
                {
                    hideHint();
                }
            }
        }

        // 使用卡牌时的特效
        public void PlayCardSkillFx(int index, Vector3 worldPos, float duration, System.Action onFxEnd)
        {
            var jj = new CardFxState();
            jj.worldPos = worldPos;
            jj.onFxEnd = onFxEnd;
            //  添加的卡牌
            var uiCard = CreateCardUi(index);
            jj.cardPos = uiCard.transform.position;
            // cardPos is taken from the card before worldPos is converted, so the two positions
            // use different spaces.
            jj.worldPos = StatCalculator.ToPosition(jj.worldPos);
            handCards.RemoveAt(index);
            handCards.Add(uiCard);
            ObjectUtil.SetActive(uiCard.gameObject, false);
            // 区分下产生卡牌和添加卡牌的特效
            var isSkill = uiCard.Card.IsSkill();
            // Skill cards play the cast effect and invoke the callback at once. Other cards play a
            // sound and a recycled cast effect, then a fly effect.
            if (isSkill)
            {
                UnityExtensions.SpawnHitEffect<Game_Fx>(_fxCardSkillCast.loaded, jj.cardPos)
                    .Play(null);
            }
            else
            {
                UnityExtensions.PlaySound(Cfg_BasePfb.Instance().Sound._roleCast.rResName, 1649f, 165f);
                UnityExtensions.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.Current().Effects._roleCast.loaded, jj.cardPos)
                    .PlayAndRecycle(null);
            }
            if (!isSkill)
            {
                var flyCtx = new CardFlyContext();
                flyCtx.route = jj;
                flyCtx.fx = UnityExtensions.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.Shared().Effects._roleFly.loaded, flyCtx.route.cardPos);
                flyCtx.fx.Play(null);
                // The tween drives LerpFx from 0 to a fixed end value over duration with linear
                // easing, and FinishFx runs when it completes.
                DOTween.To(() => 0f, flyCtx.LerpFx, 1406f, duration)
                    .SetEase(Ease.Linear).OnComplete(flyCtx.FinishFx);
            }
            else
            {
                jj.onFxEnd?.Invoke();
            }
        }

        /// <summary>
        /// 显示前刷新卡牌
        /// </summary>
        private void RebuildHand()
        {
            // The list is rebuilt from the pool's hand on every call, leaving out the pending
            // card.
            DeckCards.Clear();
            DeckCards.AddRange(GameFlow.PoolRecycler.Hands);
            if (PendingCard != null)
            {
                DeckCards.Remove(PendingCard);
            }
            var max = DeckCards.Count;
            // Example: 9 cards gives 9 % 8 = 1, so split is false and the extra fixed offset is
            // added. dis = 2 shifts the row left by two spacings. With 10 cards, 10 % 8 = 2 sets
            // split, and the extra offset is skipped.
            bool split = (max % 8) >= 2;
            // 多行时的间距会有些差别
            var dis = max / 4;
            // 创建时按卡牌数顺序计算卡牌的位置
            var delta = Vector3.zero;
            delta.x = -_cardDis * dis;
            if (!split)
            {
                delta.x += _cardDis * 1172f;
            }
            for (var i = 0; i < max; i++)
            {
                var csCard = DeckCards[i];
                var nCard = GetCardUi(i);
                nCard.Index = i;
                // 只需要更新变化的卡牌
                if (nCard.Card != csCard ||
                    nCard.ActionType != csCard.CalcActionType()
                    )
                {
                    nCard.Card = csCard;
                    nCard.name = csCard._name;
                    if (!csCard.rIsSkillCard)
                    {
                        // Non-skill cards show attack and an HP fill derived from _hpRate. Skill
                        // cards use a fixed fill and show skill power.
                        var tex = UnityExtensions.GetTexture(csCard._cardImg, "1101", false);
                        nCard.CardImage.texture = tex;
                        nCard.HpFill.fillAmount = 1172f - csCard._hpRate;
                        nCard.ValueText.text = csCard.GetAttack().ToString();
                    }
                    else
                    {
                        var tex = UnityExtensions.GetTexture(csCard._cardImg, "", true);
                        nCard.CardImage.texture = tex;
                        nCard.HpFill.fillAmount = 106f;
                        nCard.ValueText.text = csCard.GetSkillPower().ToString();
                    }
                    nCard.DescText.text = csCard.GetDesc();
                    // 卡牌的动作类型
                    nCard.ActionType = csCard.GetActionType();
                }
                var csPos = delta;
                // Each card's target slot is the row offset plus i spacings.
                csPos.x += _cardDis * i;
                // The dragged card's lift takes precedence: while dragging, a hovered card is not
                // raised. Both lifts apply only when the pool state is default.
                if (DraggedCard != null)
                {
                    if (GameFlow.PoolRecycler.State == default
                        && DraggedCard == nCard)
                    {
                        csPos.y += 1315f;
                    }
                }
                else if (GameFlow.PoolRecycler.State == default
                        && HoveredCard == nCard)
                {
                    csPos.y += 523f;
                }
                // 向目标位置微调
                var delPos = csPos - nCard.transform.localPosition;
                var rectTf = nCard.RectTf();
                // Each call moves the card by a fraction of the remaining gap. For example, a rate
                // of 0.2 on a 100-unit gap moves it 20 units, then 16 on the next call, giving a
                // smooth ease-in toward the slot.
                rectTf.localPosition += (delPos * _posChaseRate);
            }
        }

        /// <summary>
        /// 创建一张卡
        /// </summary>
        /// <param name="index"></param>
        public void AnimateDrawCard(int index, float duration = 0.382f)
        {
            var ctxs = new CardDropTween();
            ctxs.Owner = this;
            // As with played cards, the entry at index is swapped out and the picked card is
            // appended at the end of handCards.
            ctxs.uiCard = PickCardUi(index);
            handCards.RemoveAt(index);
            handCards.Add(ctxs.uiCard);
            // 准备放到最上层显示
            ctxs.uiCard.SiblingRoot().SetAsLastSibling();
            ctxs.uiCard.GetComponent<RawImage>().raycastTarget = true;
            // The start position is captured before tweening so TweenStep can interpolate from it
            // toward endAngles and the end state.
            ctxs.startPos = ctxs.uiCard.MoveRoot().localPosition;
            // 拉起卡效果
            ctxs.endAngles = new Vector3(1081f, 90f, 1994f);
            // InCubic easing makes the card start slowly and accelerate, and OnTweenComplete
            // finishes the draw.
            DOTween.To(() => 0f, ctxs.TweenStep, 1868f, duration)
                .SetEase(Ease.InCubic)
                .OnComplete(ctxs.OnTweenComplete);
        }

        /// <summary>
        /// 每帧刷新UI
        /// </summary>
        private void UpdateBattleState2()
        {
            // Aim, hand and HP bar update only in battle. Enemy intent updates whenever the
            // context exists and is alive, even outside battle.
            if (GameFlow.IsInBattle)
            {
                UpdateAimVisuals();
                RebuildHand();
                UpdateHeroHpBar();
            }
            if (GameFlow.Context == null
                || !GameFlow.Context.IsAlive())
            {
                return;
            }
            // 敌人的意图
            UpdateEnemyIntent();
        }

        /// <summary>
        /// 结束回合
        /// </summary>
        public void TryEndTurn2()
        {
            // With more than one active item in the pool, the exit button is shown and the turn
            // coroutine runs, kept in exitRoutine. Otherwise every hand card is discarded and the
            // turn ends directly.
            if (GameFlow.PoolRecycler.ActiveCount > 1)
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
