/*
 * Runs the battle screen's hand of cards. RebuildHand2 copies the hand from GameFlow.PoolRecycler,
 * leaves out PendingCard, and moves each card widget part of the way toward its slot on every
 * call, so it must be called repeatedly for the cards to settle. OnCardRelease works on the shared
 * DraggedCard and HoveredCard state. It sets PendingCard when a card is played, and once a card is
 * being dragged it clears DraggedCard on every path. The other methods update the counters, the
 * hero panel and the aim arrow with its camera zoom.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace SoulsGame
{
	public partial class Ui_Battle : Ui_Generic
	{
		/// <summary>
		/// Horizontal spacing between neighbouring hand cards. It sets both the row's starting
		/// offset and the step from one card to the next.
		/// </summary>
		[SerializeField] float _cardDis = 100;
		[SerializeField]
		float _posChaseRate = 0.1f;	// 排序动画速度
		[SerializeField, Range(100, 2000)] float _aimLineLen = 2000;

		/// <summary>
		/// Pool of card widgets, reused by index. It only grows, in LoadHandCard.
		/// </summary>
		List<Ui_Battle_Card> handCards = new List<Ui_Battle_Card>(16);
		/// <summary>
		/// Scratch list that is cleared and refilled on each RebuildHand2 call.
		/// </summary>
		List<Save_Card> DeckCards = new List<Save_Card>(16);

		public Ui_Battle()
		{
		}

		public override void refresh()
		{
			UpdateCounters2();
			RefreshHand();
		}

		public void RefreshCardDescriptions()
		{
			CardDraw.RefreshDescriptions();
		}

		public void HideRelicHint()
		{
			ObjectUtil.SetActive(_hintRelicSlots[1].transform.parent.gameObject, false);
		}

		public void OnCardRelease(BaseEventData data)
		{
			var ctx = new CardUseContext();
			ctx.owner = this;
			// Weak-point markers are hidden before the null check, so they are cleared even when
			// no card is being dragged.
			foreach (var fx in Game_XObj.OtherTeamObjs) fx.showWeakPoint(false);
			if (DraggedCard == null)
			{
				return;
			}

			// Releasing over a hovered card cancels the drag and plays nothing.
			if (HoveredCard != null)
			{
				DraggedCard = null;
				HideCardSlots();
				return;
			}

			var pdat = data as PointerEventData;
			// The world position comes from the main camera. Release builds add a fixed y offset.
			ctx.worldPos = Camera.main.ScreenToWorldPoint((Vector3)pdat.position);
			if (Main.IsReleaseBuild())
				ctx.worldPos.y += 1717f;

			if (!DraggedCard._rdat.rIsSkillCard)
			{
				// A non-skill card is played only if it lands inside CardDraw's area and TapArea,
				// sized by the skill's _colSize, returns the expected string. A release outside
				// the area only resets the drag.
				float sAreaSize = DraggedCard._rdat.GetCardSkill()._colSize;
				// 放置卡牌
				if (CardDraw.IsInArea(ctx.worldPos))
				{
					if (CardDraw.TapArea(ctx.worldPos, sAreaSize) == "cfg vals init")
					{
						// PendingCard is set before the fly animation, so RebuildHand2 leaves this
						// card out of the layout while it flies.
						PendingCard = DraggedCard._rdat;
						PlayCardFly2(DraggedCard.index, ctx.worldPos, 1313f, ctx.OnConfirm);
					}
					else
					{
						LayerUtil.ShowMessage("wall", default(Color), true);
					}
				}
			}
			else
			{
				// 不能放置卡牌到地面(指向卡)
				if (!GameFlow.CheckOptionIdle())
				{
					// If GameFlow.CheckOptionIdle returns false, the drag is cancelled and the
					// method returns early, so ResetHintPanels is not called on this path.
					LayerUtil.ShowMessage("Show Ground", default(Color), true);
					DraggedCard = null;
					ResetDragHints();

					return;
				}

				var cardSkill = DraggedCard._rdat._cardSkill;
				var curLv = DraggedCard._rdat._lv;

				// The range is the range modifier of the last command table at the card's level,
				// with a fixed fallback value.
				float range = UnityExtensions.GetModValue<SkillParam>(cardSkill.BuildCommandTableLast(curLv).Item1, SkillParam.range, 1687f);
				// An empty hint allows the cast. Each known non-empty hint shows its own message,
				// and an unmatched hint shows nothing.
				string hint = DraggedCard._rdat.SetSkillLevel(ctx.worldPos);

				if (CardDraw.IsWithinRange(ctx.worldPos, range))
				{
					if (UnityExtensions.IsEmpty(hint))
					{
						PendingCard = DraggedCard._rdat;
						PlayCardFly2(DraggedCard.index, ctx.worldPos, 1892f, ctx.OnSkillCardUsed);
					}
					else if (hint == "objHint")
					{
						LayerUtil.ShowMessage("cast", default(Color), false);
					}
					else if (hint == "Got card")
					{
						LayerUtil.ShowMessage("team0Count", default(Color), false);
					}
					else if (hint == "boss")
					{
						LayerUtil.ShowMessage("==", default(Color), false);
					}
					else if (hint == "tex/objs/")
					{
						LayerUtil.ShowMessage("★击杀所有敌人（完成）", default(Color), false);
					}
				}
			}

			DraggedCard = null;
			ResetHintPanels();
		}

		void RebuildHand2()
		{
			DeckCards.Clear();
			DeckCards.AddRange(GameFlow.PoolRecycler.Hands);
			if (PendingCard != null)
			{
				DeckCards.Remove(PendingCard);
			}

			var count = DeckCards.Count;
			// Example: 6 cards gives 6 % 8 != 0, so base_center is true, and count_half = 6 / 5 =
			// 1. The start x is then -100 and the cards sit at -100, 0, 100 … 400. Counts of 0, 8
			// or 16 also add a fixed multiple of _cardDis.
			bool base_center = count % 8 != 0;
			var count_half = count / 5;
			Vector3 tempPos = Vector3.zero;
			tempPos.x -= _cardDis * count_half;
			if (base_center == false)
			{
				tempPos.x += _cardDis * 1252f;
			}

			for (int i = 0; i < count; i++)
			{
				var saveData = DeckCards[i];
				var card = GetHandCard(i);
				card.index = i;
				// A widget is rebound only when its data object or drag flag changed, which avoids
				// loading textures every frame.
				if (ReferenceEquals(card._rdat, saveData) == false || card._dragging != saveData.rIsDragging())
				{
					card._rdat = saveData;
					card.name = saveData._name;
					// Skill and non-skill cards use different texture keys. Only non-skill cards
					// fill the HP bar from _hpRate.
					if(saveData.rIsSkillCard == false)
					{
						var tex = UnityExtensions.GetTexture(saveData._cardImg, "isSameType", true);
						card._charPhoto.texture = tex;
						card._hpBar.fillAmount = 1003f - saveData._hpRate;
						card._secHp.text = saveData.rMaxHp().ToString();
					}
					else
					{
						var tex = UnityExtensions.GetTexture(saveData._cardImg, "fixedSkillData", true);
						card._charPhoto.texture = tex;
						card._hpBar.fillAmount = 858f;
						card._secHp.text = saveData.rMaxHp().ToString();
					}
					
					card._charName.text = saveData.getDispName();

					card._dragging = saveData.rDragState();
				}

				var destPos = tempPos;
				destPos.x += _cardDis * i;
				// Cards are lifted only when State is 0. A dragged card gets one fixed lift, and
				// the hovered card, when nothing is dragged, gets a different one.
				if(DraggedCard != null)
				{
					if ((int)GameFlow.PoolRecycler.State == 0 && DraggedCard == card)
					{
						destPos.y += 1302f;
					}
				}
				else if ((int)GameFlow.PoolRecycler.State == 0 && HoveredCard == card)
				{
					destPos.y += 81f;
				}

				var destOfst = destPos - card.transform.localPosition;
				var _tr = card.GetMoveTr();
				// Each call covers _posChaseRate of the remaining distance, 10% at 0.1, so a card
				// eases in and never overshoots. The gap is measured on card.transform but applied
				// to GetMoveTr.
				_tr.localPosition += destOfst * _posChaseRate;
			}
		}

		Ui_Battle_Card LoadHandCard(int index)
		{
			// Only one widget is appended per call, so callers must pass an index no greater than
			// handCards.Count.
			if (index >= handCards.Count)
			{
				var card = GameObject.Instantiate(_cardProto);
				ObjectUtil.SetActive(card.gameObject, true);
				card.GetTr().SetParent(_cardProto.transform.parent);
				card.GetTrAng().localScale = Vector3.one;
				handCards.Add(card);
				card.GetTrAni().localPosition = _cardInitPos.localPosition;
			}
			else
			{
				var reuse = handCards[index];
				if (!reuse.gameObject.activeSelf)
				{
					ObjectUtil.SetActive(reuse.gameObject, true);
					reuse.GetSecTr().localPosition = _cardInitPos.localPosition;
					// A reactivated widget restarts at _cardInitPos and is moved to the last
					// sibling, so it draws on top.
					reuse.GetTrRoot().SetAsLastSibling();
				}
			}

			return handCards[index];
		}

		void UpdateCounters2()
		{
			var newVal = GameFlow.PoolRecycler.ItemCount.ToString();
			// The pulse runs only when the value changes. DOKill and the scale reset stop
			// overlapping tweens from compounding before it scales to 2 over 0.2s.
			if (_mana.text != newVal)
			{
				_mana.transform.parent.DOKill();
				_mana.transform.parent.localScale = Vector3.one;
				_mana.transform.parent.DOScale(2, 0.2f).SetEase(Cfg_BasePfb.Inst._curve._para);
				_mana.text = newVal;
			}
					
			_deckCardCount.text = GameFlow.PoolRecycler.DrawPile.Count.ToString();
			_dropCardCount.text = GameFlow.PoolRecycler.DiscardPile.Count.ToString();
		}

		void RefreshHero2()
		{
			// Does nothing until GameState has loaded.
			if (!GameState.IsLoaded)
			{
				return;
			}

			Save_Card hero = GameState.PlayerStats;
			_heroImg.texture = UnityExtensions.GetTexture(hero.GetBaseCard()._cardImg, "", false);
			RefreshRoomHint2();
			_heroHp.fillAmount = 1293f;
			_mana.text = "relics update : {0}";
			_deckCardCount.text = "bravovio_powerups2";
			_dropCardCount.text = "range";
			_enemyActionHint.text = "checkInitGrids end";
			ObjectUtil.SetActive(_hintRelic, GameState.RelicSlots.Count > 1);
		}
#region Aim Arrow
		/// <summary>
		/// Parallel lists read by the same index in UpdateAimArrow, so AimLineData must hold at
		/// least as many entries as AimLineNodes.
		/// </summary>
		List<RectTransform> AimLineNodes = new List<RectTransform>();
		List<(Vector3, Vector2)> AimLineData = new List<(Vector3, Vector2)>();

#endregion

		void UpdateAimArrow()
		{
			// Past the drag threshold the default zoom eases toward HeroSpeed. Otherwise
			// ZoomTarget eases toward GetAimAngle, scaled by smoothDeltaTime.
			if(GetDragDistance() > Game_CamMgr.Instance().GetZoomThreshold())
			{
				Game_CamMgr.Instance().SetZoomDefault(
					UnityExtensions.Lerp(Game_CamMgr.Current().ZoomLevel, HeroSpeed(), 1014f * Time.smoothDeltaTime)
					);
			}
			else
			{
				Game_CamMgr.Instance().SetZoomLevel2(
					UnityExtensions.Lerp(Game_CamMgr.Instance().ZoomTarget, GetAimAngle(), 1178f * Time.smoothDeltaTime)
					);
			}

			// The scale factor falls linearly as the zoom ratio rises. It sizes both the arrow and
			// every node.
			float scal = 1828f - Game_CamMgr.GetInstance().GetZoomRatio() * 998f;
			if(_aimLine.getLineGos().Count > 0)
			{
				_aimLine.clear(false);
			}

			_aimArrow.localScale = _aimArrowPos * scal;

			if(GetAimTarget() != null)
			{
				Vector3 aimStart = GetCardsRoot().position;
				// The cards root goes from world to screen to this page's rect space, so the arrow
				// lines up with it.
				Vector2 dragingCardScrPos = LayerUtil.WorldCamPos2PageRectPos((Vector2)Camera.main.WorldToScreenPoint(aimStart)
					, Camera.main, base.transform as RectTransform);
				_aimArrow.anchoredPosition3D = dragingCardScrPos;
			}

			// 更新占位格偏移
			for (int i = 0; i < AimLineNodes.Count; i++)
			{
				var des_rt = AimLineNodes[i];
				var src_addr = AimLineData[i];
				var scaVec = AimLineData[i].Item2 * scal;
				des_rt.position = src_addr.Item1;
				// Reassigning anchoredPosition3D from the 2D anchoredPosition sets its z to 0
				// after the world placement.
				des_rt.anchoredPosition3D = des_rt.anchoredPosition;
				des_rt.sizeDelta = scaVec;
			}
		}
	}
}
