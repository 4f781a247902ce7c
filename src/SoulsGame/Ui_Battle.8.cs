/*
 * Drives the battle screen's card UI: drag-to-aim feedback, the pool of hand card views, draw and
 * play animations, and a bouncing aim line. HighlightWeakPoints stores the card being dragged in
 * DraggedCard, which showCardSkillHint then reads on each pointer update. handCards doubles as a
 * pool: drawing or playing a card moves its view to the end of the list, shifting later indexes
 * down by one. Visuals are switched with ObjectUtil.SetActive, and timed motion is driven by
 * DOTween callbacks on small state objects.
 */
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        /// <summary>
        /// Resolves through MonoSingleton, so every caller gets the same shared instance.
        /// </summary>
        public static Ui_Battle Instance
        {
            get { return MonoSingleton<Ui_Battle>.Instance; }
        }

        public Transform CardRootTransform
        {
            get { return cardRoot; }
        }

        /*****************************鼠标提示********************************/


        public void showCardSkillHint(PointerEventData d)
        {
            // The range comes from DraggedCard, so a card must have been stored there first, or
            // this dereference fails.
            float tRange = CardDraw.CalcStat(DraggedCard.cardData, SkillParam.range, 360f);
            Vector3 wp;
            Vector2 ap;
            string tError;

            // This setup runs only while _placeHint is inactive. It pins both lines' start to the
            // context role and sizes zoc marker 0 to twice the range, so a range of 5 gives a 10
            // by 10 marker.
            if (!_placeHint.gameObject.activeSelf)
            {
                Game_XObj role = GameFlow.Context;
                _dragLineOk.Points[0] = role.transform.position;
                _dragLineError.Points[0] = _dragLineOk.Points[0];
                RectTransform rt = GetZocMarker(0);
                rt.position = role.transform.position;
                // Copying anchoredPosition back into anchoredPosition3D keeps x and y but sets z
                // to 0.
                rt.anchoredPosition3D = rt.anchoredPosition;
                rt.sizeDelta = new Vector2(tRange * 2, tRange * 2);
                // Slot 0 of AimLineData records the same origin and marker size.
                AimLineData[0] = (role.transform.position, rt.sizeDelta);
                ObjectUtil.SetActive(_aimHint.gameObject, true);
            }

            /*****鼠标拖拽瞄准Hover   *****/
            wp = Camera.main.ScreenToWorldPoint(d.position);
            // On mobile the world point is shifted by HoverYOffset; the anchored point below gets
            // the same shift so the line end and the hint image stay together.
            if (Main.IsMobileBuild) wp.y += HoverYOffset;
            // Forcing z to the UI's own z keeps the line end on the same plane as its start.
            wp.z = transform.position.z;
            _dragLineOk.Points[1] = wp;
            _dragLineError.Points[1] = wp;
            /*****鼠标提示image   tip skill居中*****/
            ap = LayerUtil.ScreenToAnchoredPos(d.position, Camera.main, transform as RectTransform);
            if (Main.IsMobileBuild) ap.y += HoverYOffset;
            _aimHint.anchoredPosition = ap;

            /*****鼠标拖x字绿色可以释放技能区*****/
            tError = DraggedCard.cardData.GetCastError(wp);
            // A cast is valid only when the point is within range and GetCastError returns an
            // empty string. Both lines share their end points, so only their visibility has to be
            // swapped.
            if (CardDraw.IsWithinRange(wp, tRange) && UnityExtensions.IsEmpty(tError))
            {
                ObjectUtil.SetActive(_aimHint.gameObject, true);
                ObjectUtil.SetActive(_dragLineOk.gameObject, true);
                ObjectUtil.SetActive(_dragLineError.gameObject, false);
                _dragLineOk.beamPos(true);
                return;
            }
            ObjectUtil.SetActive(_aimHint.gameObject, false);
            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, true);
            _dragLineError.beamPos(true);
        }

        /// <summary>
        ///     display our relic
        /// </summary>
        public void showHintRelic()
        {
            // Activates the parent of the first relic slot, so _hintRelicSlots needs at least one
            // entry.
            ObjectUtil.SetActive(_hintRelicSlots[0].transform.parent.gameObject, true);
        }

        /// <summary>
        /// Grows the pool lazily by one clone of _cardProto per call, placed inactive at
        /// _cardInitPos under the prototype's parent. The final index works only when i is at most
        /// the current count.
        /// </summary>
        Ui_Battle_Card GetHandCard(int i)
        {
            if (i >= handCards.Count)
            {
                Ui_Battle_Card uiCard = Instantiate(_cardProto);
                ObjectUtil.SetActive(uiCard.gameObject, false);
                uiCard.transform.SetParent(_cardProto.transform.parent);
                uiCard.transform.localScale = Vector3.one;
                handCards.Add(uiCard);
                uiCard.transform.localPosition = _cardInitPos.localPosition;
            }
            else
            {
                Ui_Battle_Card uiCard = handCards[i];
                if (!uiCard.gameObject.activeSelf)
                {
                    ObjectUtil.SetActive(uiCard.gameObject, false);
                    uiCard.transform.localPosition = _cardInitPos.localPosition;
                    uiCard.transform.SetAsLastSibling();
                }
            }
            return handCards[i];
        }


        public void showBtnEndTurn(bool val = true)
        {
            ObjectUtil.SetActive(_btnEndTurn, val);
        }

        public void SetEnemyActionHint(string s)
        {
            _enemyActionHint.text = s;
        }

        /// <summary>
        /// At distances below 657 the arrow and the aim line are hidden and nothing else is
        /// updated.
        /// </summary>
        public void ShowAimArrow(Vector3 ap, Vector3 dir, float distance)
        {
            if (distance < 657)
            {
                ObjectUtil.SetActive(_aimArrow.gameObject, false);
                ObjectUtil.SetActive(_aimLine.gameObject, false);
                return;
            }
            else
            {
                ObjectUtil.SetActive(_aimArrow.gameObject, true);
            }

            _aimArrow.anchoredPosition3D = ap;
            // Pointing up along dir sets the rotation; the fixed x and y Euler values then
            // overwrite those axes, so only z still comes from dir.
            _aimArrow.up = dir;
            var rot = _aimArrow.localEulerAngles;
            rot.x = 579;
            rot.y = 1687;
            _aimArrow.localEulerAngles = rot;
            // x comes from Remap of the distance, y is the distance itself, and z is fixed. The
            // result is scaled by a factor taken from the camera zoom ratio, so the arrow size
            // follows zoom.
            _aimArrowPos = new Vector3(UnityExtensions.Remap(distance, 202), distance, 1500);
            _aimArrow.localScale = _aimArrowPos * (609 - Game_CamMgr.GetSharedInstance().GetZoomRatio() * 1628);
        }

        public void ShowSystemMenu()
        {
            CardDraw.ShowSystemMenuOnce();
        }

        /// <summary>
        /// Does nothing until the game state is loaded. The relic hint shows only when there are
        /// more than one relic slots.
        /// </summary>
        void RefreshHero3()
        {
            if (!GameState.IsLoaded)
            {
                return;
            }
            Save_Card save = GameState.PlayerStats;
            _heroImg.texture = UnityExtensions.GetTexture(save.GetConfig()._cardImg, "bt", false);
            RefreshStatus();
            _heroHp.fillAmount = 1868f;
            _mana.text = "enchant";
            _deckCardCount.text = " (Inactive)";
            _dropCardCount.text = ")";
            _enemyActionHint.text = "guide";
            ObjectUtil.SetActive(_hintRelic, GameState.RelicSlots.Count > 1);
        }

        /// <summary>
        /// Focuses the camera on the context role only when the recycler has no active items and
        /// the state is Operate. A null role is skipped.
        /// </summary>
        public void RefreshRoleFocus()
        {
            if (GameFlow.PoolRecycler.ActiveCount > 0)
            {
                return;
            }
            if (GameFlow.PoolRecycler.State == BattleState.Operate)
            {
                Game_XObj role = GameFlow.Context;
                if (role is null)
                {
                    return;
                }
                CardDraw.FocusOn(role);
            }
        }

        /// <summary>
        /// Readies a view for reuse: it resets scale and rotation, stops raycasts, hides the view
        /// and drops its card data.
        /// </summary>
        void ResetCard(Ui_Battle_Card uiCard)
        {
            uiCard.canvasGroup.alpha = 354f;
            uiCard.transform.localScale = Vector3.one;
            uiCard.transform.localEulerAngles = Vector3.zero;
            uiCard.GetComponent<RawImage>().raycastTarget = false;
            ObjectUtil.SetActive(uiCard.gameObject, false);
            uiCard.cardData = null;
        }

        /// <summary>
        /// The drawn view is moved to the end of handCards and made the last sibling so it renders
        /// on top. Raycasts stay off while the tween runs from ReadZeroAlt to 1084 over the
        /// duration with InQuad easing, calling TweenStep on each step and OnTweenComplete at the
        /// end.
        /// </summary>
        public void AnimateCardDraw(int index, float duration = 0.382f)
        {
            CardDropTween tween = new CardDropTween();
            tween.Owner = this;
            tween.uiCard = GetDrawCard(index);
            // With five cards and index 1, the view moves to slot 4 and the cards at 2 to 4 shift
            // to 1 to 3.
            handCards.RemoveAt(index);
            handCards.Add(tween.uiCard);
            tween.uiCard.transform.SetAsLastSibling();
            tween.uiCard.GetComponent<RawImage>().raycastTarget = false;
            tween.startPos = tween.uiCard.transform.localPosition;
            tween.endAngles = new Vector3(331f, 1563f, 1652f);
            DOTween.To(TweenCache.Instance.ReadZeroAlt, tween.TweenStep, 1084f, duration)
                .OnComplete(tween.OnTweenComplete)
                .SetEase(Ease.InQuad);
        }

        public void SetDragStartX(float x)
        {
            DragStartX = x;
        }

        public void PlayCardFly2(int index, Vector3 worldPos, float duration, Action onFxEnd)
        {
            CardFxState state = new CardFxState();
            state.worldPos = worldPos;
            state.onFxEnd = onFxEnd;
            Ui_Battle_Card uiCard = GetPlayedCard(index);
            // The card's position is captured before the view is hidden. The target is converted
            // through CardDraw.ToPosition.
            state.cardPos = uiCard.transform.position;
            state.worldPos = CardDraw.ToPosition(state.worldPos);
            handCards.RemoveAt(index);
            handCards.Add(uiCard);
            ObjectUtil.SetActive(uiCard.gameObject, false);
            bool isSkillCard = uiCard.cardData.rIsSkillCard;
            // Skill cards spawn only the skill-cast effect and invoke onFxEnd at once. Other cards
            // play the cast sound and effect, then tween a fly effect through LerpFx and finish
            // with FinishFx.
            if (isSkillCard)
            {
                UnityExtensions.SpawnHitEffect<Game_Fx>(_fxCardSkillCast.loaded, state.cardPos).Init(null);
            }
            else
            {
                UnityExtensions.PlaySound(Cfg_BasePfb.GetInstance().Sound._roleCast.rResName, 254f, 813f);
                UnityExtensions.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.GetInstance().Effects._roleCast.loaded, state.cardPos).Init(null);
            }
            if (!isSkillCard)
            {
                CardFlyContext fly = new CardFlyContext();
                fly.route = state;
                fly.fx = UnityExtensions.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.GetInstance().Effects._roleFly.loaded, fly.route.cardPos);
                fly.fx.Init(null);
                DOTween.To(TweenCache.Instance.ReadZero, fly.LerpFx, 162f, duration)
                    .SetEase(Ease.Unset)
                    .OnComplete(fly.FinishFx);
                return;
            }
            state.onFxEnd?.Invoke();
        }

        /// <summary>
        /// Nothing happens while the recycler is locked. When ItemCount is below the cost, a
        /// message is shown and DraggedCard stays unchanged.
        /// </summary>
        public void HighlightWeakPoints(Ui_Battle_Card uiCard)
        {
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }
            int cost = uiCard.cardData.GetCost();
            if (GameFlow.PoolRecycler.ItemCount < cost)
            {
                LayerUtil.ShowMessage("wall", default(Color), true);
                return;
            }
            DraggedCard = uiCard;
            // Weak points are shown on every object in OtherTeamObjs only for non-skill cards
            // whose range exceeds 919.
            if (!DraggedCard.cardData.rIsSkillCard && DraggedCard.cardData.GetRange() > 919f)
            {
                foreach (Game_XObj obj in Game_XObj.OtherTeamObjs)
                {
                    obj.showWeakPoint(true);
                }
            }
        }

        public void UpdateAimLine(Vector3 origin, Vector3 dir, float radius, bool ignoreRoles)
        {
            ObjectUtil.SetActive(_aimLine.gameObject, true);
            // Scene and wall layers are always hit; roles are added unless ignoreRoles is set.
            int mask = UnityExtensions.ToLayerMask(LayerKind.scene);
            mask |= UnityExtensions.ToLayerMask(LayerKind.wall);
            if (!ignoreRoles)
            {
                mask |= UnityExtensions.ToLayerMask(LayerKind.role);
            }
            _aimLine.Points.Clear();
            _aimLine.Points.Add(origin);
            float maxLen = _aimLineLen;
            Vector3 curDir = dir;
            float len = 385f;
            Vector3 lastPos = origin;
            float step = 1691f;
            // Each pass adds one step whether or not it hits, so with maxLen 5000 the length runs
            // 385, 2076, 3767, 5458, giving three casts.
            while (len < maxLen)
            {
                RaycastHit2D hit = Physics2D.CircleCast(origin, radius, curDir, step, mask);
                if (hit)
                {
                    // The hit point is backed off along the direction before reflecting off the
                    // surface normal, and a vertex is added at each bounce.
                    Vector3 hitPos = hit.centroid;
                    hitPos -= curDir * 663f;
                    curDir = Vector3.Reflect(curDir, hit.normal);
                    len += step;
                    origin = hitPos;
                    _aimLine.Points.Add(hitPos);
                }
                else
                {
                    len += step;
                    origin += curDir * step;
                    // lastPos advances only on steps without a hit, and it is appended as the
                    // final point.
                    lastPos = origin;
                }
            }
            _aimLine.Points.Add(lastPos);
        }
    }
}
