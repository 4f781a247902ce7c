/*
 * Runs the battle screen's hand of cards, its card drag and aim displays, and its status readouts.
 * While GameFlow.IsInBattle, Update eases the camera zoom, lays out the hand views from the pool's
 * hand data, and refreshes the mana and pile counters, the room objective text and the hero health
 * bar. Card input comes through the ui_ handlers: drag start checks the lock and mana, drag moves
 * go to UpdateDragLine for unit cards or OnAimDrag for skill cards, and drag end checks the drop,
 * sets PendingCard and calls PlayCardFly, whose callback places the unit or casts the skill.
 * DraggedCard, HoveredCard and PendingCard are shared by these handlers and the per-frame layout,
 * and hand views and zone markers are pooled in lists and reused by index. OnSetupBase must run
 * first: it registers the singleton and gives each drag beam the two points that the drag code
 * writes to.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = System.Action;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
		/// <summary>
		/// Aim arrow scale before the zoom factor. showAimArrow sets it, and UpdateAimVisuals
		/// multiplies it by the zoom factor again every frame, so the arrow keeps its size relation
		/// as the camera zooms.
		/// </summary>
		Vector3 _aimArrowScale = new Vector3(1, 1, 1);
        /// <summary>
        /// Reads the instance that OnSetupBase stores in MonoSingleton.
        /// </summary>
        public static Ui_Battle Instance
        {
            get
            {
                return MonoSingleton<Ui_Battle>.Instance;
            }
        }
        /// <summary>
        /// 英雄头像
        /// </summary>
        [SerializeField]
        private RawImage _heroImg;
        /// <summary>
        /// 英雄血量
        /// </summary>
        [SerializeField]
        private Image _heroHp;
        /// <summary>
        /// 魔法
        /// </summary>
        [SerializeField]
        private Text _mana;
        /// <summary>
        /// 结束回合按钮
        /// </summary>
        [SerializeField]
        private GameObject _btnEndTurn;
        /// <summary>
        /// 卡牌原型
        /// </summary>
        [SerializeField] 
        private Ui_Battle_Card _cardProto;
        /// <summary>
        /// 卡牌初始化数据
        /// </summary>
        [SerializeField]
        private Transform _cardInitPos;
        /// <summary>
        /// 卡片直接删除位置数据
        /// </summary>
        [SerializeField]
        private Transform _cardDropPos;
        /// <summary>
        /// 卡片之间的间距
        /// </summary>
        [SerializeField]
        private float _cardDis;
        private float DragStartX;
        private Transform cardRoot;
        /// <summary>
        /// 顺序调整卡片布局的速度
        /// </summary>
        [SerializeField]
        private float _posChaseRate;
        /// <summary>
        /// 剩余卡牌个数
        /// </summary>
        [SerializeField]
        private Text _deckCardCount;
        /// <summary>
        /// 弃牌堆的卡牌个数
        /// </summary>
        [SerializeField]
        private Text _dropCardCount;
        /// <summary>
        /// 施加卡牌特效
        /// </summary>
        [Header("----------")]
        [SerializeField]
        private CommonCode.RefGameObject _fxCardSkillCast;
        [SerializeField]
        private CommonCode.RefGameObject _fxCardSkillFly;
        /// <summary>
        /// 掉落物的指示信息
        /// </summary>
        [SerializeField]
        private RectTransform _zocProto;
        /// <summary>
        ///  拖拽时的放点
        /// </summary>
        [SerializeField]
        private RectTransform _placeHint;
        /// <summary>
        /// 瞄准时的目标点
        /// </summary>
        [SerializeField]
        private RectTransform _aimHint;
        /// <summary>
        /// 拖拽时的现实特效(符合条件)
        /// </summary>
        [SerializeField]
        private Game_Fx_Beam _dragLineOk;
        /// <summary>
        /// 拖拽时显示的预览特效（不符合条件)
        /// </summary>
        [SerializeField]
        private Game_Fx_Beam _dragLineError;
        /// <summary>
        /// 瞄准时的光标
        /// </summary>
        [SerializeField]
        private RectTransform _aimArrow;
        /// <summary>
        /// 瞄准时的作用范围
        /// </summary>
        [SerializeField]
        private Game_Fx_Beam _aimLine;
        /// <summary>
        /// Total distance that showAimLine walks along the aim path, counting 80-unit steps,
        /// bounces included.
        /// </summary>
        [SerializeField, Range(100, 2000)]
        private float _aimLineLen;
        /// <summary>
        /// 房间类型提示文本
        /// </summary>
        [SerializeField]
        private Text _roomHintMsg;
        /// <summary>
        /// 敌方行动的提示文本
        /// </summary>
        [SerializeField]
        private Text _enemyActionHint;
        /// <summary>
        /// 退出按钮
        /// </summary>
        [SerializeField]
        private GameObject _btnExit;
        /// <summary>
        /// 魔法卡背包提示（显示）
        /// </summary>
        [SerializeField]
        private GameObject _hintRelic;
        /// <summary>
        /// 魔法卡背包提示（格子）
        /// </summary>
        [SerializeField]
        private GameObject[] _hintRelicSlots;
        /// <summary>
        /// Holds the running _closingScene coroutine. While it is non-null, _checkBackBtn leaves
        /// the exit button alone. The coroutine sets it back to null just before it finishes the
        /// turn.
        /// </summary>
        private IEnumerator exitRoutine;
        /// <summary>
        /// 悬停的卡牌UI
        /// </summary>
        private Ui_Battle_Card HoveredCard;
        /// <summary>
        /// 当前拖拽的卡牌UI
        /// </summary>
        private Ui_Battle_Card DraggedCard;
        /// <summary>
        /// Card that has been dropped validly but whose fly effect has not ended. SyncCardViews
        /// leaves it out of the layout, so it does not snap back into the hand while it is still in
        /// the pool's Hands list.
        /// </summary>
        private Save_Card PendingCard;
        /// <summary>
        /// AimLineNodes and AimLineData are parallel lists kept the same length by
        /// GetOrCreateZocRect.
        /// </summary>
        private List<Ui_Battle_Card> handCards = new List<Ui_Battle_Card>();
        /// <summary>
        /// Scratch list that SyncCardViews rebuilds from GameFlow.PoolRecycler.Hands every frame.
        /// Index i here pairs with hand view i.
        /// </summary>
        private List<Save_Card> DeckCards = new List<Save_Card>();
        /// <summary>
        /// Zone and range marker views reused by slot index. They are created only by
        /// GetOrCreateZocRect.
        /// </summary>
        private List<RectTransform> AimLineNodes = new List<RectTransform>();
        /// <summary>
        /// World position and unscaled size for each marker, stored so UpdateAimVisuals can reapply
        /// them with the current zoom factor every frame.
        /// </summary>
        private List<(Vector3 pos, Vector2 size)> AimLineData = new List<(Vector3 pos, Vector2 size)>();
        /// <summary>
        /// Lifts the drop point above the finger on mobile builds when a card is released.
        /// </summary>
        private const float HoverYOffset = 152f;

        /// <summary>
        /// HoveredCard is recorded in every state, because SyncCardViews and the drag handlers read
        /// it. The description is shown only during the Operate state. A pooled view cleared by
        /// ResetHandCard has no saveCard, so no description is shown for it.
        /// </summary>
        public void ui_onCardEnter(Ui_Battle_Card card)
        {
            HoveredCard = card;
            if (GameFlow.PoolRecycler.State == BattleState.Operate)
            {
                var saveCard = HoveredCard.saveCard;
                if (saveCard == null)
                {
                    return;
                }
                CardDraw.ShowCardDescription(saveCard);
            }
        }

        /// <summary>
        /// Runs every frame. Each hand entry is paired with the view of the same index, and
        /// GetHandCard creates or reactivates that view as needed. Art, frame and text are
        /// rewritten only when the view holds a different card or a different mana cost, since
        /// slotIndex caches the last cost shown. Position is not set directly: each frame the card
        /// moves a fraction _posChaseRate of the way to its slot.
        /// </summary>
        void SyncCardViews()
        {
            DeckCards.Clear();
            DeckCards.AddRange(GameFlow.PoolRecycler.Hands);
            if (PendingCard != null)
            {
                DeckCards.Remove(PendingCard);
            }
            var count = DeckCards.Count;
            // Cards are centred on zero, _cardDis apart. With 4 cards halfCount is 2 and the start is
            // -1.5 × _cardDis, giving -1.5, -0.5, 0.5, 1.5; with 3 the start is -1 × _cardDis,
            // giving -1, 0, 1. An empty hand lays out nothing.
            var isOdd = (count % 2 != 0);
            var halfCount = count / 2;
            var startPos = Vector3.zero;
            startPos.x = -_cardDis * halfCount;
            if (!isOdd)
            {
                startPos.x += _cardDis * 0.5f;
            }
            for (var i = 0; i < count; i++)
            {
                var dataCard = DeckCards[i];
                var uiCard = GetHandCard(i);
                // cardId records the view's index in this frame's layout. ui_onCardDragEnd passes
                // it to PlayCardFly, which finds the view by that index.
                uiCard.cardId = i;
                if (uiCard.saveCard != dataCard || uiCard.slotIndex != dataCard.rManaCost())
                {
                    uiCard.saveCard = dataCard;
                    uiCard.name = dataCard._name;
                    if (!dataCard.rIsSkillCard)
                    {
                        var tex = UnityExtensions.GetTexture(dataCard._cardImg, "tex/cards/", false);
                        uiCard.artImage.texture = tex;
                        // For unit cards the frame fill is the missing part of the card's health
                        // rate. A _hpRate of 0.25 gives 0.75, and full health gives 0. Skill cards
                        // always get 0.
                        uiCard.frameImage.fillAmount = 1 - dataCard._hpRate;
                        uiCard.infoText.text = dataCard.rManaCost().ToString();
                    }
                    else
                    {
                        var tex = UnityExtensions.GetTexture(dataCard._cardImg, "tex/skills/", false);
                        uiCard.artImage.texture = tex;
                        uiCard.frameImage.fillAmount = 0;
                        uiCard.infoText.text = dataCard.rManaCost().ToString();
                    }
                    uiCard.titleText.text = dataCard.rName;
                    uiCard.slotIndex = dataCard.rManaCost();
                }
                Vector3 targetPos = startPos;
                targetPos.x += _cardDis * i;
                // The dragged card is raised 40 units if there is one. Otherwise the hovered card
                // is raised. Either lift applies only in the Operate state, so at most one card is
                // raised.
                if (DraggedCard != null)
                {
                    if (GameFlow.PoolRecycler.State == BattleState.Operate && DraggedCard == uiCard)
                    {
                        targetPos.y += 40;
                    }
                }
                else
                {
                    if (GameFlow.PoolRecycler.State == BattleState.Operate && HoveredCard == uiCard)
                    {
                        targetPos.y += 40;
                    }
                }
                // This is an exponential chase. With _posChaseRate 0.2 and a card 100 units from
                // its slot, it moves 20 this frame and 16 the next, and it never overshoots while
                // the rate stays between 0 and 1.
                var offset = targetPos - uiCard.transform.localPosition;
                uiCard.Rect.localPosition += offset * _posChaseRate;
            }
        }

        /// <summary>
        /// Clears the hover whichever card is left, so leaving one card always ends hover.
        /// </summary>
        public void ui_onCardExit(Ui_Battle_Card card)
        {
            HoveredCard = null;
            CardDraw.RefreshDescriptions();
        }

        /// <summary>
        /// The bar fills with damage taken. Hp 30 of max 100 gives a rate of 0.3 and a target fill
        /// of 0.7. A max of 0 gives a target of 1. With no hero context the target is 0. Each frame
        /// the fill moves 10% of the way to the target.
        /// </summary>
        void UpdateHeroHpBar()
        {
            var rHpRate = 0f;
            if (GameFlow.Context != null)
            {
                var rHp = UnityExtensions.GetModValue(GameFlow.Context.ExtraData, ModType.Hp, 0f);
                var rHpMax = UnityExtensions.GetModValue(GameFlow.Context.MaxData, ModType.Hp, 1f);
                rHpRate = rHpMax == 0 ? 0 : rHp / rHpMax;
                rHpRate = 1 - rHpRate;
            }
            _heroHp.fillAmount = UnityExtensions.Lerp(_heroHp.fillAmount, rHpRate, 0.1f);
        }

        /// <summary>
        /// Builds the objective line from the room's end-check data. With no data the goal is
        /// reaching the exit, or escorting a target there when GameFlow.ExitTarget is set. "kill"
        /// counts all enemies or only the named ones. "wave" also counts pending reinforcements.
        /// Other kinds leave the text unchanged. With no room bounds the whole hint panel is
        /// hidden.
        /// </summary>
        void updateRoomHintMsg()
        {
            if (GameFlow.CameraBounds == null)
            {
                ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, false);
                return;
            }
            var roomField = GameFlow.CameraBounds;
            ObjectUtil.SetActive(_roomHintMsg.transform.parent.gameObject, true);
            var endCheck = GameFlow.CameraBounds.get_EndCheckData();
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
            var checkKind = endCheck[0];
            if (checkKind == "kill")
            {
                // A missing second entry reads as empty, so a bare "kill" check means every enemy.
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
                    var targetCount = 0;
                    foreach (var item in Game_XObj.OtherTeamObjs)
                    {
                        // Counts only enemies whose data has rTagMatchMon and whose Label is
                        // tested against tarName, with a space as the token separator.
                        if (item.ObjData.rTagMatchMon && UnityExtensions.ContainsAnyToken(item.Label, tarName, ' '))
                        {
                            targetCount++;
                        }
                    }
                    if (targetCount > 0)
                    {
                        _roomHintMsg.text = $"★击杀目标敌人（残余 {targetCount}）";
                    }
                    else
                    {
                        _roomHintMsg.text = $"★击杀目标敌人（完成）";
                    }
                }
                return;
            }
            if (checkKind == "wave") 
            {
                var enemyCount = Game_XObj.OtherTeamObjs.Count;
                // The objective is done only when no enemy is left and no wave remains. For
                // example, 0 enemies with 2 waves still shows "残余 0 增援 2".
                if (enemyCount > 0 || roomField.RemainingWaveCount() > 0)
                {
                    _roomHintMsg.text = $"★击杀所有敌人及增援（残余 {enemyCount} 增援 {roomField.RemainingWaveCount()}）";
                }
                else
                {
                    _roomHintMsg.text = $"★击杀所有敌人及增援（完成）";
                }
            }
        }

        /// <summary>
        /// Moves the view to the end of handCards and to the top of the drawing order. The hand
        /// index of every later card drops by one, which lets _closingScene drop index 0
        /// repeatedly. The tween drives t from 0 to 1 with an InQuad ease, and CardDropTween moves
        /// and spins the card from there. Raycasts stay off until ResetHandCard turns them back on,
        /// so a falling card cannot be hovered or dragged.
        /// </summary>
        public void dropCard(int handIndex, float time = 0.382f)
        {
            var drop = new CardDropTween();
            drop.Owner = this;
            drop.uiCard = GetHandCard(handIndex);
            handCards.RemoveAt(handIndex);
            handCards.Add(drop.uiCard);
            drop.uiCard.Rect.SetAsLastSibling();
            drop.uiCard.GetComponent<RawImage>().raycastTarget = false;
            drop.startPos = drop.uiCard.Rect.localPosition;
            drop.endAngles = new Vector3(0, 0, -360);
            DOTween.To(
                   () => 0f,
                   drop.TweenStep,
                   1f,
                   time
               ).SetEase(Ease.InQuad).OnComplete(drop.OnTweenComplete);
        }

        /// <summary>
        /// Handles each drag move of a unit card. When the place hint is hidden (at the start, or
        /// after ResetDragHints), it sets the beam endpoints and lays out a zone marker for each
        /// qualifying object. Each call then moves the place hint to the pointer, turns the pointer
        /// into a world drop point, and shows the OK beam or the error beam, depending on whether
        /// the point is inside the zone of control and passes CheckPlacement for the card's
        /// collision size.
        /// </summary>
        public void UpdateDragLine(PointerEventData eventData)
        {
            // The hint is hidden while the pointer is over a cell where the card can be placed, so
            // this setup runs again on the first call after the pointer leaves such a cell.
            if (!_placeHint.gameObject.activeSelf)
            {
                _dragLineOk.Points[1] = DraggedCard.transform.position + new Vector3(853, 899);
                _dragLineError.Points[1] = _dragLineOk.Points[1];
                _placeHint.sizeDelta = Vector2.one * (DraggedCard.saveCard.rObjCfg._colSize * 993);
                // Zone slots start at 0. Only objects whose place range passes the check get a
                // slot, so slot numbers do not follow AllObjects order.
                var i = 0;
                foreach (var item in Game_XObj.AllObjects)
                {
                    var zocSize = CardDraw.CalcStat(item, ModType.zoc, 81);
                    if (!(zocSize < 766))
                    {
                        var wPos = item.transform.position;
                        var rectTrans = GetOrCreateZocRect(i);
                        // The world position is set first. Then the anchored position is rewritten
                        // from its 2D part, which sets its z to 0 and keeps the marker flat on the
                        // canvas.
                        rectTrans.position = wPos;
                        rectTrans.anchoredPosition3D = rectTrans.anchoredPosition;
                        rectTrans.sizeDelta = new Vector2(zocSize * 1864, zocSize * 598);
                        // The unscaled size is stored so that UpdateAimVisuals can apply the zoom
                        // factor to it every frame.
                        AimLineData[i] = (wPos, rectTrans.sizeDelta);
                        i++;
                    }
                }
                ObjectUtil.SetActive(_placeHint.gameObject, true);
            }
            var cardPos = LayerUtil.ScreenToRectSize(eventData.position, Camera.main, transform as RectTransform);
            if (Main.IsMobileBuild)
            {
                cardPos.y += 370;
            }
            _placeHint.anchoredPosition = cardPos;
            var dropPoint = Camera.main.ScreenToWorldPoint(eventData.position);
            if (Main.IsMobileBuild)
            {
                dropPoint.y += 537;
            }
            dropPoint.z = transform.position.z;
            _dragLineOk.Points[0] = dropPoint;
            _dragLineError.Points[1] = dropPoint;
            var gridSize = DraggedCard.saveCard.rObjCfg._colSize;
            // CheckPlacement reports success as the string "true". Any other string counts as a
            // failed placement.
            if (CardDraw.IsInZoneOfControl(dropPoint) && CardDraw.CheckPlacement(dropPoint, gridSize) == "true")
            {
                ObjectUtil.SetActive(_placeHint.gameObject, false);
                ObjectUtil.SetActive(_dragLineOk.gameObject, true);
                ObjectUtil.SetActive(_dragLineError.gameObject, false);
                _dragLineOk.beamPos(true);
            }
            else
            {
                ObjectUtil.SetActive(_placeHint.gameObject, true);
                ObjectUtil.SetActive(_dragLineOk.gameObject, false);
                ObjectUtil.SetActive(_dragLineError.gameObject, true);
                _dragLineError.beamPos(false);
            }
        }


        //----------------------
        /// <summary>
        /// 系统菜单
        /// </summary>
        public void ui_btnSysMenu()
        {
            // Opens the system menu through CardDraw.
            CardDraw.ShowSystemMenuOnce();
        }

        /// <summary>
        /// Fills the relic panel slot by slot. Slot i shows relic i from GameState.RelicSlots.
        /// Slots past the end of that list are hidden, and relics past the last slot are not shown.
        /// The level passed to the description is the pack count minus one, so a single copy is
        /// level 0. The panel is scaled to zero and restored one frame later by
        /// ResetRelicSlotScale.
        /// </summary>
        public void ui_btnHintRelic()
        {
            ObjectUtil.SetActive(this._hintRelicSlots[0].transform.parent.gameObject, true);
            List<string> relicList = GameState.RelicSlots;
            for (int i = 0; i < this._hintRelicSlots.Length; i++)
            {
                GameObject hintRelicSlot = this._hintRelicSlots[i];
                if (i >= relicList.Count)
                {
                    ObjectUtil.SetActive(hintRelicSlot, false);
                }
                else
                {
                    ObjectUtil.SetActive(hintRelicSlot, true);
                    string key = UnityExtensions.ReadOr<string>(relicList, i, "");
                    Json_Item json_Item = Cfg_Item.Inst.FindItem(key);
                    int relicLevel = GameState.GetPackCount(key) - 1;
                    Texture2D image = UnityExtensions.GetTexture(json_Item._icon, "tex/items/", false);
                    UnityExtensions.GetRawImage(hintRelicSlot, "icon").texture = image;
                    string text = json_Item.rName + "——" + json_Item.GetRelicDesc(relicLevel);
                    UnityExtensions.GetText(hintRelicSlot, "desc").text = text;
                }
            }
            this._hintRelicSlots[0].transform.parent.localScale = Vector3.zero;
            UnityExtensions.DelayFrames(1, this.ResetRelicSlotScale);
        }

        public void ui_hintRelicExit()
        {
            // Hides the panel that holds the relic slots.
            ObjectUtil.SetActive(_hintRelicSlots[0].transform.parent.gameObject, false);
        }

        /// <summary>
        /// Refuses the drag when the pool is locked or the pool's ItemCount (shown as mana by
        /// UpdateCounters) is below the card's cost. A cost of 3 with 2 available shows a message
        /// and leaves DraggedCard unset. For unit cards with fatal power above zero, enemy weak
        /// points are shown until ui_onCardDragEnd hides them.
        /// </summary>
        public void ui_onCardDragStart(Ui_Battle_Card _card)
        {
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }

            int cardCost = _card.saveCard.rManaCost();
            if (GameFlow.PoolRecycler.ItemCount < cardCost)
            {
                LayerUtil.ShowMessage("行动力不足", default(Color), true);
                return;
            }

            DraggedCard = _card;

            if (!DraggedCard.saveCard.rIsSkillCard && DraggedCard.saveCard.rFatalPower() > 0f)
            {
                foreach (Game_XObj xObj in Game_XObj.OtherTeamObjs)
                {
                    xObj.showWeakPoint(true);
                }
            }
        }

        public void ui_onPlayerExit()
        {
            // Refreshes the card descriptions when the pointer leaves the player.
            CardDraw.RefreshDescriptions();
        }

		/// <summary>
		/// Routes each drag move by card type. While the pointer is over a hand card, the hints are
		/// reset instead, which shows the card will go back to the hand.
		/// </summary>
		public void ui_onCardDrag(BaseEventData data)
		{
			if(DraggedCard == null)
			{
				return;
			}

			if (!DraggedCard.saveCard.rIsSkillCard)
			{
				if (HoveredCard == null)
				{
					UpdateDragLine(data as PointerEventData);
				}
				else
				{
					ResetDragHints();
				}
				return;
			}

			if (HoveredCard == null)
			{
				OnAimDrag(data as PointerEventData);
			}
			else
			{
				ResetDragHints();
			}
		}

        /// <summary>
        /// 松开拖拽中的卡牌
        /// </summary>
        /// <param name="data"></param>
        public void ui_onCardDragEnd(BaseEventData data)
        {
            // Weak points are hidden on every release, including releases after a refused drag
            // start.
            foreach (Game_XObj xObj in Game_XObj.OtherTeamObjs)
                xObj.showWeakPoint(false);

            //用户没有选择卡牌
            if (DraggedCard == null)
                return;

            //释放到卡牌区了
            if (HoveredCard != null)
            {
                DraggedCard = null;
                ResetDragHints();
                return;
            }

            Vector3 worldPos = Camera.main.ScreenToWorldPoint((data as PointerEventData).position);
            if (Main.IsMobileBuild) //手机时，让光标超过手指，这样才能看得到
                worldPos.y += HoverYOffset;

            if (!DraggedCard.saveCard.rIsSkillCard) //怪物卡->放置目标位置
            {
                float bodySize = DraggedCard.saveCard.rObjCfg._colSize;
                // A drop outside the zone of control does nothing and shows no message. The card
                // simply returns to the hand.
                if (CardDraw.IsInZoneOfControl(worldPos))
                {
                    if (CardDraw.CheckPlacement(worldPos, bodySize) == "true") // 是否可用
                    {
                        var placedCard = PendingCard = DraggedCard.saveCard;
                        PlayCardFly(DraggedCard.cardId, worldPos, 0.382f, () =>
                        {
                            // The card is captured at the drop, so a card dropped while this one
                            // flies does not change which card is placed here.
                            GameFlow.PlaceObjCard(placedCard, worldPos);
                            PendingCard = null;
                        });
                    }
                    else
                        LayerUtil.ShowMessage("必须放置于空地", default(Color), true);
                }
            }
            else //技能卡->选择技能目标
            {
                // Only one skill card may be resolving at a time. A drop while another is still
                // busy is refused before range and target checks.
                if (!GameFlow.CheckOptionIdle())
                {
                    LayerUtil.ShowMessage("你需要等待某些技能卡结束", default(Color), true);
                    DraggedCard = null;
                    ResetDragHints();
                    return;
                }

                Json_CardSkill skillCfg = DraggedCard.saveCard._cardSkill;
                int lv = DraggedCard.saveCard._lv;

                // The cast range comes from the skill's parameters at the card's level, with 360
                // used when no range is set.
                float range = UnityExtensions.GetModValue<SkillParam>(skillCfg.GetCmdAndData(lv).Item1, SkillParam.range, 360f);
                // canCast returns an empty string when the cast is allowed, or a reason code
                // otherwise. The switch shows a message for the four known codes, and any other
                // code fails silently.
                string castFailure = DraggedCard.saveCard.canCast(worldPos);
                // 范围检查
                if (CardDraw.IsWithinRange(worldPos, range))
                {
                    if (UnityExtensions.IsEmpty(castFailure)) // 是否可用
                    {
                        PendingCard = DraggedCard.saveCard;
                        // For skill cards, PlayCardFly runs the callback before it returns, so the
                        // skill is cast and PendingCard is cleared within this call.
                        PlayCardFly(DraggedCard.cardId, worldPos, 0.382f, () =>
                        {
                            GameFlow.CastSkillCard(PendingCard, worldPos);
                            PendingCard = null;
                        });
                    }
                    else
                    {
                        switch (castFailure)
                        {
                            case "noObj":
                                LayerUtil.ShowMessage("请选择合适的目标", default(Color), true);
                                break;
                            case "notBlankPos":
                                LayerUtil.ShowMessage("请选择一个空地", default(Color), true);
                                break;
                            case "blocked":
                                LayerUtil.ShowMessage("目标通路被障碍所阻挡", default(Color), true);
                                break;
                            case "cmdFalse":
                                LayerUtil.ShowMessage("目标条件不匹配", default(Color), true);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // Every path that reaches here ends the drag, whether or not a card was played.
            DraggedCard = null;
            ResetDragHints();
        }

        public void ui_btnEndTurn()
         {
            // The turn cannot end while heroes are present and no enemy remains.
            if (GameFlow.HasHeroes() && Game_XObj.OtherTeamObjs.Count < 1)
             {
                LayerUtil.ShowMessage("已经没有敌人了", default(Color), true);
                return;
             }

            ObjectUtil.SetActive(_btnEndTurn, false);
            // Update keeps the end-turn button hidden while IsPlayerEnd is set.
            GameFlow.PoolRecycler.IsPlayerEnd = true;
         }

    public void ui_btnExit()
    {
        // With GuideStage above 0, the hand is animated away by _closingScene before the turn
        // finishes. Otherwise every pooled view is reset and hidden, and the turn finishes at
        // once.
        if (GameFlow.PoolRecycler.GuideStage > 0)
        {
            ObjectUtil.SetActive(_btnExit, false);
            StartCoroutine(exitRoutine = _closingScene());
        }
        else
        {
            foreach (var uiCard in handCards) ResetHandCard(uiCard);
            GameFlow.FinishTurn();
        }
    }

  /// <summary>
  /// Registers this object as the singleton and hides the prototypes and hint views. Each drag beam
  /// gets exactly two points, because the drag code writes Points[0] and Points[1] and the lists
  /// are not resized anywhere else.
  /// </summary>
  protected override void OnSetupBase() {
   MonoSingleton<Ui_Battle>.Instance = this;
   ObjectUtil.SetActive(_btnEndTurn, false);
   ObjectUtil.SetActive(_cardProto.gameObject, false);
   ObjectUtil.SetActive(_zocProto.gameObject, false);
   ObjectUtil.SetActive(_placeHint.gameObject, false);
   ObjectUtil.SetActive(_aimHint.gameObject, false);
   ObjectUtil.SetActive(_aimLine.gameObject, false);
   _dragLineOk.Init(null);
   _dragLineError.Init(null);
   ObjectUtil.SetActive(_dragLineOk.gameObject, false);
   ObjectUtil.SetActive(_dragLineError.gameObject, false);
   _dragLineOk.Points.Add(Vector3.zero);
   _dragLineOk.Points.Add(Vector3.zero);
   _dragLineError.Points.Add(Vector3.zero);
   _dragLineError.Points.Add(Vector3.zero);
   ObjectUtil.SetActive(_hintRelic, false);
   ObjectUtil.SetActive(_hintRelicSlots[0].transform.parent.gameObject, false);
  }

        private void Start()
        {
            // The battle UI starts hidden along with its aim arrow. Other code must activate it.
            ObjectUtil.SetActive(base.gameObject, false);
            ObjectUtil.SetActive(_aimArrow.gameObject, false);
        }

        /// <summary>
        /// The order matters within a frame. UpdateAimVisuals reapplies the zoom first, and
        /// SyncCardViews then lays out the hand with the same frame's state.
        /// </summary>
        private void Update()
        {
            if (GameFlow.IsInBattle)
            {
                UpdateAimVisuals();
                SyncCardViews();
                UpdateCounters();
                updateRoomHintMsg();
                UpdateHeroHpBar();
                // The end-turn button shows through the player's turn until it is pressed.
                ObjectUtil.SetActive(_btnEndTurn, GameFlow.PoolRecycler.State == BattleState.Operate && !GameFlow.PoolRecycler.IsPlayerEnd);
            }

            // The exit button is refreshed only while the player unit is alive.
            if(GameFlow.Context == null ||
               !GameFlow.Context.IsAlive()) return;
            
            // Refreshes the exit button each frame while the hero context is alive.
            _checkBackBtn();
        }

        public void ui_onPlayerEnter() {
            // EnterCount of 0 means this is the first entry. After that, entries are ignored.
            if( GameFlow.PoolRecycler.EnterCount > 0 ) { //只在第一次进门时 有效
                return;
            }
            
            // Assets are preloaded only before the battle has started, that is, in state none, and
            // only when a hero context exists.
            if( GameFlow.PoolRecycler.State == BattleState.none ) { //Skill PreLoad
                Game_XObj obj = GameFlow.Context;
                if( null == obj ) {
                    return;
                }
                
                CardDraw.PreloadAssets ( obj.ObjData );
            }
        }

        /// <summary>
        /// Shows every zone marker and the OK beam, and hides the place hint, the error beam and
        /// the aim hint. Hiding the place hint makes the next UpdateDragLine or OnAimDrag call run
        /// its setup block again.
        /// </summary>
        public void ResetDragHints()
        {
            foreach (var placeHolder in AimLineNodes)
            {
                ObjectUtil.SetActive(placeHolder.gameObject, true);
            }

            ObjectUtil.SetActive(_placeHint.gameObject, false);
            ObjectUtil.SetActive(_dragLineOk.gameObject, true);
            ObjectUtil.SetActive(_dragLineError.gameObject, false);
            ObjectUtil.SetActive(_aimHint.gameObject, false);
        }

        /// <summary>
        /// Takes cardIndex from the view's cardId, captures the view's screen position for the
        /// effects, moves the view to the end of handCards and hides it. Skill cards spawn the cast
        /// effect and run onFxEnd immediately. Unit cards play the cast sound and effect, then run
        /// onFxEnd when the fly tween finishes.
        /// </summary>
        public void PlayCardFly(int cardIndex, Vector3 vecWorld, float flyTime, Action onFxEnd)
         {
            Vector3 worldPos = vecWorld;
            
            Ui_Battle_Card card = GetHandCard(cardIndex);
            Vector3 cardPos = card.transform.position;

            worldPos = CardDraw.ToPosition(worldPos);

            // The played card moves to the end of the hand list hidden, so cards after cardIndex
            // shift down one. RemoveAt throws if cardIndex is out of range.
            handCards.RemoveAt(cardIndex);
            handCards.Add(card);

            ObjectUtil.SetActive(card.gameObject, false);

            bool isSkillCard = card.saveCard.rIsSkillCard;
            if (isSkillCard)
             {
                UnityExtensions.Spawn<Game_Fx>(_fxCardSkillCast.loaded, cardPos).Init(null);
             }
            else
             {
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._roleCast.rResName, 1465f, 660f);
                UnityExtensions.Spawn<Game_Fx>(Cfg_BasePfb.Inst.Effects._roleCast.loaded, cardPos).Init(null);
             }

            if (isSkillCard)
             {
                onFxEnd?.Invoke();
                return;
             }

            Game_Fx fxFly = UnityExtensions.Spawn<Game_Fx>(Cfg_BasePfb.Inst.Effects._roleFly.loaded, cardPos);
            fxFly.Init(null);
            // Only z is tweened, from 0 to 30 over flyTime seconds, while x and y are reread each
            // frame so the effect keeps its spot. For unit cards, onFxEnd therefore fires flyTime
            // seconds after the cast.
            Tween tweener = DOTween.To(() => 0f
                , value => fxFly.transform.position = new Vector3(fxFly.transform.position.x, fxFly.transform.position.y, value)
                , 30f, flyTime).SetEase(Ease.Unset);
            tweener.OnComplete(() => onFxEnd?.Invoke());
         }

        /// <summary>Aim state of the unit the player drags (Game_XObj.OnDrag/OnEndDrag).</summary>
        public Transform objAimCaster;
        public float lastAimArrowDis;
        public float aimTime;
        public Game_XObj aimTarget;

		/// <summary>
		/// A negative relVelo hides both the arrow and the aim line. Otherwise the arrow is placed
		/// at screenPos and its up axis is turned along throwDir, with x and y rotation cleared so
		/// it only spins in the screen plane. Width is at least 1 and length follows relVelo: 0.5
		/// gives (1, 0.5, 1) and 2 gives (2, 2, 1). At ZoomLevel 1 this is then multiplied by about
		/// 0.667.
		/// </summary>
		public void showAimArrow(Vector3 screenPos, Vector3 throwDir, float relVelo)
		{
			if (relVelo < 0)
			{
				ObjectUtil.SetActive(_aimArrow.gameObject, false);
				ObjectUtil.SetActive(_aimLine.gameObject, false);
			}
			else
			{
				ObjectUtil.SetActive(_aimArrow.gameObject, true);
				_aimArrow.anchoredPosition3D = screenPos;
				_aimArrow.up = throwDir;
				var angles = _aimArrow.localEulerAngles;
				angles.x = angles.y = 0;
				_aimArrow.localEulerAngles = angles;
				_aimArrowScale = new Vector3(UnityExtensions.Max(relVelo, 1), relVelo, 1);
				_aimArrow.localScale = _aimArrowScale * (1 - Game_CamMgr.Ins.ZoomLevel * 0.3333f);
			}
		}

        /// <summary>
        /// Traces a bouncing path with a circle cast of the given radius against scene and abyss
        /// layers, and against team_1 units too unless ignoreUnits is set. Each step advances 80
        /// units or stops at a hit. A hit adds a point pulled back 0.1 along the direction and
        /// reflects the direction off the surface. Every step counts a full 80 toward _aimLineLen,
        /// hit or not, so a length of 400 always gives exactly 5 casts.
        /// </summary>
        public void showAimLine(Vector3 start, Vector3 direction, float radius, bool ignoreUnits)
        {
            ObjectUtil.SetActive(_aimLine.gameObject, true);
            int mask = LayerUtil.ToLayerMask(LayerKind.scene)
                      | LayerUtil.ToLayerMask(LayerKind.abyss);
            if (!ignoreUnits)
            {
                mask |= LayerUtil.ToLayerMask(LayerKind.team_1);
            }
            _aimLine.Points.Clear();
            _aimLine.Points.Add(start);
            float maxLength = _aimLineLen;
            Vector3 dir = direction;
            float travelled = 0f;
            Vector3 lastPoint = start;
            float step = 80f;
            while (travelled < maxLength)
            {
                RaycastHit2D hit = Physics2D.CircleCast(start, radius, dir, step, mask);
                if (hit)
                {
                    Vector3 hitPoint = hit.centroid;
                    hitPoint -= dir * 0.1f;
                    dir = Vector3.Reflect(dir, hit.normal);
                    travelled += step;
                    start = hitPoint;
                    _aimLine.Points.Add(hitPoint);
                }
                else
                {
                    travelled += step;
                    start += dir * step;
                    // lastPoint moves only on steps that hit nothing, so the closing point is
                    // where the last clear step ended, or the start if every step hit.
                    lastPoint = start;
                }
            }
            _aimLine.Points.Add(lastPoint);
        }

        /// <summary>
        /// Handles each drag move of a skill card. The range comes from CardDraw.CalcStat with a
        /// default of 814. This method never shows _placeHint, so while a skill card is aimed, the
        /// setup block that places range marker 0 at the hero runs on every call. The aim is valid
        /// when the point is within range and canCast returns empty. A valid aim shows the OK beam.
        /// Otherwise the aim hint is shown and both beams are hidden.
        /// </summary>
        public void OnAimDrag(PointerEventData eventData)
         {
            float cardRange = CardDraw.CalcStat(DraggedCard.saveCard, SkillParam.range, 814f);

            if (!_placeHint.gameObject.activeSelf)
             {
                Game_XObj hero = GameFlow.Context;
                _dragLineOk.Points[1] = hero.transform.position;
                _dragLineError.Points[1] = _dragLineOk.Points[0];

                RectTransform rangeMarker = GetOrCreateZocRect(0);
                rangeMarker.position = hero.transform.position;
                rangeMarker.anchoredPosition3D = rangeMarker.anchoredPosition;
                rangeMarker.sizeDelta = new Vector2(cardRange * 1366f, cardRange * 646f);

                // Slot 0 keeps the hero's position and the unscaled marker size, so
                // UpdateAimVisuals can rescale the marker with zoom.
                AimLineData[0] = (hero.transform.position, rangeMarker.sizeDelta);

                ObjectUtil.SetActive(_aimHint.gameObject, false);
             }


            Vector3 aimPoint = Camera.main.ScreenToWorldPoint(eventData.position);
            if (Main.IsMobileBuild)
             {
                aimPoint.y += 644f;
             }
            aimPoint.z = transform.position.z;
            _dragLineOk.Points[1] = aimPoint;
            _dragLineError.Points[0] = aimPoint;
            Vector2 hintPos = LayerUtil.ScreenToRectSize(eventData.position, Camera.main, transform as RectTransform);
            if (Main.IsMobileBuild)
             {
                hintPos.y += 637f;
             }

            _aimHint.anchoredPosition = hintPos;
            
            string castFailure = DraggedCard.saveCard.canCast(aimPoint);
            if (CardDraw.IsWithinRange(aimPoint, cardRange)
                && UnityExtensions.IsEmpty(castFailure))
             {
                ObjectUtil.SetActive(_aimHint.gameObject, false);

                ObjectUtil.SetActive(_dragLineOk.gameObject, true);
                ObjectUtil.SetActive(_dragLineError.gameObject, false);

                _dragLineOk.beamPos(false);
                return;
             }

            ObjectUtil.SetActive(_aimHint.gameObject, true);

            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, false);
            _dragLineError.beamPos(false);
         }

        /// <summary>
        /// Runs every frame. The mana pulse restarts only when the displayed number changes:
        /// running tweens are killed, the scale is reset to 1, and the scale is tweened toward 2
        /// over 0.2 s along a configured curve. The pile counts are rewritten every frame.
        /// </summary>
        private void UpdateCounters()
         {
            string manaText = GameFlow.PoolRecycler.ItemCount.ToString();
            if (_mana.text != manaText)
             {
                // 抖动, 当数值正在变动的时候, 让mana球抖动一下;
                _mana.transform.parent.DOKill(false);
                _mana.transform.parent.localScale = Vector3.one;
                _mana.transform.parent.DOScale(2, 0.2f).SetEase(Cfg_BasePfb.Inst._curve._para);
                _mana.text = manaText;
             }

            _deckCardCount.text = GameFlow.PoolRecycler.DrawPile.Count.ToString();
            _dropCardCount.text = GameFlow.PoolRecycler.DiscardPile.Count.ToString();

         }

    /// <summary>
    /// Puts a pooled view back to full alpha, unit scale, no rotation and hit-testable, then hides
    /// it. Clearing saveCard makes SyncCardViews rewrite its visuals the next time the view is
    /// used.
    /// </summary>
    private void ResetHandCard(Ui_Battle_Card uiCard)
    {
        uiCard.canvasGroup.alpha = 1f;
        uiCard.Rect.localScale = Vector3.one;
        uiCard.Rect.localEulerAngles = Vector3.zero;
        uiCard.GetComponent<RawImage>().raycastTarget = true;
        ObjectUtil.SetActive(uiCard.gameObject, false);
        uiCard.saveCard = null;
    }

    /// <summary>
    /// Creates a view when index is at or past the pool size, adding one per call. SyncCardViews
    /// asks for indices in rising order, so one new view per call is enough there. A reused view
    /// that was hidden reappears at _cardInitPos on top of the drawing order and slides to its slot
    /// from there.
    /// </summary>
    private Ui_Battle_Card GetHandCard(int index)
    {
        if (index >= handCards.Count)
        {
            var card = GameObject.Instantiate(_cardProto);
            ObjectUtil.SetActive(card.gameObject, true);
            card.transform.SetParent(_cardProto.transform.parent);
            card.transform.localScale = Vector3.one;
            handCards.Add(card);
            card.transform.localPosition = _cardInitPos.localPosition;
        }
        else
        {
            var card = handCards[index];
            if (!card.gameObject.activeSelf)
            {
                ObjectUtil.SetActive(card.gameObject, true);
                card.transform.localPosition = _cardInitPos.localPosition;
                card.transform.SetAsLastSibling();
            }
        }
        return handCards[index];
    }

    private IEnumerator _closingScene()
    {
        // The hand cards fall to the drop pile one after another before the room is left.
        int activeCount = handCards.FindAll(c => c.gameObject.activeSelf).Count;
        for (int i = 0; i < activeCount; i++)
        {
            dropCard(0);
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.382f);
        exitRoutine = null;
        GameFlow.FinishTurn();
    }

  private void _checkBackBtn() {
   // Nothing is changed while the closing coroutine runs, or while the throttle keyed "skipOnce"
   // holds.
   if (exitRoutine != null) return;
   if (UnityExtensions.IsThrottled("skipOnce", 1496f)) return;
   ObjectUtil.SetActive(_btnExit, !GameFlow.IsRoomCleared() || exitRoutine == null);
  }

  private void ResetRelicSlotScale() {
   // Restores the relic panel one frame after ui_btnHintRelic scaled it to zero.
   _hintRelicSlots[0].transform.parent.localScale = Vector3.one;
  }

        /// <summary>
        /// 获取或创建指示元素
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private RectTransform GetOrCreateZocRect(int index)
        {
            // Grows the pool by one marker when index reaches its size, and adds a zeroed data
            // entry alongside it so both lists keep the same length. New and reused markers are
            // both returned hidden, and ResetDragHints shows them again.
            if (index >= AimLineNodes.Count)
            {
                var result = Object.Instantiate(_zocProto, _zocProto.parent);
                ObjectUtil.SetActive(result.gameObject, false);
                AimLineNodes.Add(result);
                AimLineData.Add((Vector3.zero, Vector2.zero));
                return result;
            }
            else
            {
                var result = AimLineNodes[index];
                ObjectUtil.SetActive(result.gameObject, false);
                return result;
            }
        }

        /// <summary>
        /// The zoom moves toward TargetZoom at 0.5 per second when rising and 1 per second when
        /// falling. The UI scale factor is 1 minus a third of the zoom: 1 at zoom 0, about 0.667 at
        /// zoom 1. The aim line beam, the arrow scale and every zone marker are reapplied with this
        /// factor, and the arrow follows AimTarget's screen position when AimTarget is set.
        /// </summary>
        void UpdateAimVisuals() {
            if( TargetZoom > Game_CamMgr.Ins.ZoomLevel ) {
                Game_CamMgr.Ins.ZoomLevel = Mathf.MoveTowards ( Game_CamMgr.Ins.ZoomLevel , TargetZoom , 0.5f * Time.smoothDeltaTime );
            } else {
                Game_CamMgr.Ins.ZoomLevel = Mathf.MoveTowards ( Game_CamMgr.Ins.ZoomLevel , TargetZoom ,      Time.smoothDeltaTime );
            }
            float scale = 1 - Game_CamMgr.Ins.ZoomLevel * 0.3333f;
            if( _aimLine.Points.Count > 0 ) {
                _aimLine.beamPos ( true );
            }
            _aimArrow.localScale = _aimArrowScale * scale;
            if( AimTarget != null ) {
                Vector3 pos = AimTarget.position;
                Vector2 arrowPos = LayerUtil.ScreenToRectSize( Camera.main.WorldToScreenPoint ( pos ) , Camera.main , transform as RectTransform );
                _aimArrow.anchoredPosition3D = arrowPos;
            } 

            for ( var i = 0; i < AimLineNodes.Count; i++ ) {
                var rt = AimLineNodes[i];
                var fromPos = AimLineData[i];
                var size = AimLineData[i].Item2 * scale;
                rt.position = fromPos.Item1;
                rt.anchoredPosition3D = rt.anchoredPosition;
                rt.sizeDelta = size;
            }
        }

        /// <summary>Where the aim arrow points while a skill card is aimed (null: no target).</summary>
        private Transform AimTarget;
        /// <summary>The camera zoom the aim view eases toward.</summary>
        private float TargetZoom = 1f;

        /// <summary>A hand card falling from its slot to the drop pile.</summary>
        class CardDropTween
        {
            public Ui_Battle Owner;
            public Ui_Battle_Card uiCard;
            public Vector3 startPos;
            public Vector3 endAngles;

            /// <summary>
            /// t runs from 0 to 1. The drop position is read from the owner at every step, so the
            /// card follows the drop point even if it moves. With endAngles of -360 the card makes
            /// one full turn, reaching -180 at t = 0.5.
            /// </summary>
            public void TweenStep(float t)
            {
                uiCard.Rect.localPosition = Vector3.Lerp(startPos, Owner._cardDropPos.localPosition, t);
                uiCard.Rect.localEulerAngles = Vector3.Lerp(Vector3.zero, endAngles, t);
            }

            /// <summary>
            /// Rotation is reset so the view is upright when GetHandCard shows it again. Raycasts
            /// stay off until ResetHandCard turns them back on.
            /// </summary>
            public void OnTweenComplete()
            {
                ObjectUtil.SetActive(uiCard.gameObject, false);
                uiCard.Rect.localEulerAngles = Vector3.zero;
            }
        }
    }
}
