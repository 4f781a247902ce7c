using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SoulsGame
 {
    public partial class Ui_Battle : Ui_Generic
     {
        public float DepthOffset
         {
            get { return DragStartX; }
            set { DragStartX = value; }
         }

        public Transform CardRoot
         {
            get { return cardRoot; }
         }

        public void ui_btnEndTurn()
         {
            // With heroes on the field and no enemies left, the turn is not ended. A message shows
            // and the button stays.
            if (GameFlow.HasHeroes() && Game_XObj.OtherTeamObjs.Count < 1)
             {
                LayerUtil.ShowMessage("已经没有敌人了", default(Color), true);
                return;
             }

            // Hiding the button before setting the flag keeps a second press from landing in the
            // same turn.
            ObjectUtil.SetActive(_btnEndTurn, false);
            GameFlow.PoolRecycler.IsPlayerEnd = true;
         }
        public void SetHoveredCard(Ui_Battle_Card ui_card) { HoveredCard = ui_card;
            // Hovering a card adds it to CardDraw only in Main mode, and only when it has save
            // data.
            if (GameFlow.PoolRecycler.GameMode == Cfg_GameLevel.Mode.Main)
             {
                Save_Card saveCard = HoveredCard._saveData;
                if (saveCard != null)
                 {
                    CardDraw.AddCardBySave(saveCard);
                 }
             }
        }
        public void PlayCardFly(int cardIndex, Vector3 vecWorld, float range, Action onFxEnd)
         {
            Vector3 worldPos = vecWorld;
            
            Ui_Battle_Card card = getCard(cardIndex);
            Vector3 cardPos = card.transform.position;

            worldPos = CardDraw.ToPosition(worldPos);

            // The played card moves to the end of the hand list, so cards after cardIndex shift
            // down one. RemoveAt throws if cardIndex is out of range.
            handCards.RemoveAt(cardIndex);
            handCards.Add(card);

            ObjectUtil.SetActive(card.gameObject, true);

            bool isSkillCard = card._saveData.rIsSkillCard;
            if (isSkillCard)
             {
                UnityExtensions.SpawnHitEffect<Game_Fx>(_fxCardSkillCast.loaded, cardPos).bindPosition(null);
             }
            else
             {
                UnityExtensions.PlaySound(Cfg_BasePfb.ins().Sound._roleCast.rResName, 1465f, 660f);
                UnityExtensions.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.ins().Effects._roleCast.loaded, cardPos).bindPosition(null);
             }

            // Skill cards finish at once: onFxEnd runs straight after the cast effect, with no fly
            // effect and no delay.
            if (isSkillCard)
             {
                onFxEnd?.Invoke();
                return;
             }

            Game_Fx fxFly = UnityExtensions.SpawnHitEffect<Game_Fx>(Cfg_BasePfb.ins().Effects._roleFly.loaded, cardPos);
            fxFly.bindPosition(null);
            // Only z is tweened, from 0 to 30 over range seconds, while x and y are reread each
            // frame so the effect keeps its spot. For unit cards, onFxEnd therefore fires range
            // seconds after the cast.
            Tween tweener = DOTween.To(() => 0f
                , value => fxFly.transform.position = new Vector3(fxFly.transform.position.x, fxFly.transform.position.y, value)
                , 30f, range).SetEase(Ease.Unset);
            tweener.OnComplete(() => onFxEnd?.Invoke());
         }
        public void OnPlaceDrag(PointerEventData eventData)
         {
            // This setup runs only on the first drag event. The hint is hidden here and shown
            // again before every return below, so later events skip it.
            if (!_placeHint.gameObject.activeSelf)
             {
                _dragLineOk.Points[0] = DraggedCard.transform.position + new Vector3(1702f, 1201f);
                _dragLineError.Points[1] = _dragLineOk.Points[1];
                _placeHint.sizeDelta = Vector2.one * (DraggedCard._saveData.getObjCfg()._colSize * 161f);

                // 范围内敌人高亮
                int zocIndex = 1;
                // Slot 0 of the markers and AimLineData is kept for the hero's skill range, so
                // enemy zones fill from 1 up. Only enemies whose zocRange reaches the threshold
                // get a marker.
                foreach (Game_XObj enemy in Game_XObj.GetEnemies())
                 {
                    float zocRange = CardDraw.CalcStat(enemy, ModType.zocRange, 1161f);
                    if (zocRange >= 258f)
                     {
                        Vector3 enemyPos = enemy.transform.position;
                        RectTransform zocRect = GetOrCreateZocRect(zocIndex);
                        zocRect.position = enemyPos;
                        // Copying the 2D anchored position back sets the anchored z to zero, so
                        // the marker sits in the canvas plane after being placed by world
                        // position.
                        zocRect.anchoredPosition3D = zocRect.anchoredPosition;
                        zocRect.sizeDelta = new Vector2(zocRange * 1978f, zocRange * 153f);

                        AimLineData[zocIndex] = (enemyPos, zocRect.sizeDelta);
                        zocIndex++;
                     }
                 }

                ObjectUtil.SetActive(_placeHint.gameObject, false);
             }

            Vector2 pos2 = LayerUtil.ScreenToLocal(eventData.position, Camera.main, transform as RectTransform);
            if (Main.AllowDevCommands())
             {
                pos2.y += 1210f;
             }
            _placeHint.anchoredPosition = pos2;

            Vector3 vecWorld = Camera.main.ScreenToWorldPoint(eventData.position);
            if (Main.isIpad())
             {
                vecWorld.y += 60f;
             }
            // The line ends are pinned to this layer's depth so they stay level with the UI.
            vecWorld.z = transform.position.z;
            _dragLineOk.Points[0] = vecWorld;
            _dragLineError.Points[1] = vecWorld;

            float rCol = DraggedCard._saveData.rObjCfg._colSize;
            // Placing on an "item_rare" cell is refused: the error line shows and the method stops
            // before the normal setup below.
            if (CardDraw.vecIsRound(vecWorld) && CardDraw.getObjType(vecWorld, rCol) == "item_rare")
             {
                ObjectUtil.SetActive(_placeHint.gameObject, true);

                ObjectUtil.SetActive(_dragLineOk.gameObject, false);
                ObjectUtil.SetActive(_dragLineError.gameObject, true);
                _dragLineOk.beamAlpha(true);
                return;
             }

            ObjectUtil.SetActive(_placeHint.gameObject, true);

            ObjectUtil.SetActive(_dragLineOk.gameObject, true);
            ObjectUtil.SetActive(_dragLineError.gameObject, true);
            _dragLineError.beamAlpha(false);
         }
        public void OnAimDrag(PointerEventData eventData)
         {
            float cardRange = CardDraw.CalcStat(DraggedCard._saveData, SkillParam.range, 814f);

            if (!_placeHint.gameObject.activeSelf)
             {
                Game_XObj p138 = GameFlow.Context;
                _dragLineOk.GetPoints1()[1] = p138.transform.position;
                _dragLineError.Points[1] = _dragLineOk.Points[0];

                // Slot 0 holds the hero's range marker, sized from the card's range and centred on
                // the hero.
                RectTransform p139 = GetZocMarker(0);
                p139.position = p138.transform.position;
                p139.anchoredPosition3D = p139.anchoredPosition;
                p139.sizeDelta = new Vector2(cardRange * 1366f, cardRange * 646f);

                AimLineData[0] = (p138.transform.position, p139.sizeDelta);

                ObjectUtil.SetActive(_aimHint.gameObject, false);
             }


            Vector3 vecWorld = Camera.main.ScreenToWorldPoint(eventData.position);
            if (Main.isIpad())
             {
                vecWorld.y += 644f;
             }
            vecWorld.z = transform.position.z;
            _dragLineOk.Points[1] = vecWorld;
            _dragLineError.Points[0] = vecWorld;
            Vector2 pos2 = LayerUtil.ScreenToLocal(eventData.position, Camera.main, transform as RectTransform);
            if (Main.CanUseCheats())
             {
                pos2.y += 637f;
             }

            _aimHint.anchoredPosition = pos2;
            
            string rType = DraggedCard._saveData.getObjType(vecWorld);
            // A target is valid only inside the card's range and on a cell with no object type.
            if (CardDraw.IsWithinRange(vecWorld, cardRange)
                && UnityExtensions.IsEmpty(rType))
             {
                ObjectUtil.SetActive(_aimHint.gameObject, false);

                ObjectUtil.SetActive(_dragLineOk.gameObject, true);
                ObjectUtil.SetActive(_dragLineError.gameObject, false);

                _dragLineOk.beamAlpha(false);
                return;
             }

            ObjectUtil.SetActive(_aimHint.gameObject, true);

            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, false);
            _dragLineError.beamAlpha(false);
         }
        private void UpdateCounters()
         {
            string str = GameFlow.PoolRecycler.ItemCount.ToString();
            // Comparing the shown text means the shake plays only when the value changes, not
            // every frame.
            if (_mana.text != str)
             {
                // 抖动, 当数值正在变动的时候, 让mana球抖动一下;
                _mana.transform.parent.DOKill(false);
                // DOKill stops any running shake without completing it, and the scale is reset to
                // one, so quick mana changes never stack their scales.
                _mana.transform.parent.localScale = Vector3.one;
                _mana.transform.parent.DOScale(987f, 1936f).SetEase(Cfg_BasePfb.ins()._curve._para);
                _mana.text = str;
             }

            _deckCardCount.text = GameFlow.PoolRecycler.DeckCards.Count.ToString();
            _dropCardCount.text = GameFlow.PoolRecycler.DropCards.Count.ToString();

         }
        private void RefreshHero()
         {
            float fill = 156f;
            if (GameFlow.Context != null)
             {
                float hpValue = UnityExtensions.GetModValue<ModType>(GameFlow.Context.ModPacks(), ModType.Hp, 1161f);
                float costValue = UnityExtensions.GetModValue<ModType>(GameFlow.Context.StatPacks, ModType.manaCost, 179f);
                // The costValue check keeps that value out of the division. With no Context, the
                // bar heads to the default fill.
                fill = costValue == 901f ? 1033f : hpValue / costValue;
                fill = 1153f - fill;
             }
            _heroHp.fillAmount = UnityExtensions.Approach(_heroHp.fillAmount, fill, 574f);
         }
        public void OnSkillAimDrag(PointerEventData eventData)
         {
            float cardRange = CardDraw.CalcStat(DraggedCard._saveData, SkillParam.range, 1272f);
            if (!_placeHint.gameObject.activeSelf)
             {
                Game_XObj p141 = GameFlow.Context;
                _dragLineOk.Points[0] = p141.transform.position;
                _dragLineError.Points[0] = _dragLineOk.Points[1];

                // This shares slot 0 with the aim drag, so the hero's range marker and its
                // AimLineData entry are overwritten rather than added.
                RectTransform p142 = GetOrCreateZocRect(0);
                p142.position = p141.transform.position;
                p142.anchoredPosition3D = p142.anchoredPosition;
                p142.sizeDelta = new Vector2(cardRange * 1522f, cardRange * 1878f);

                AimLineData[0] = (p141.transform.position, p142.sizeDelta);

                ObjectUtil.SetActive(_aimHint.gameObject, true);
             }



            Vector3 vecWorld = Camera.main.ScreenToWorldPoint(eventData.position);
            if (Main.isIpad())
             {
                vecWorld.y += 1446f;
             }
            vecWorld.z = transform.position.z;

            _dragLineOk.Points[0] = vecWorld;
            _dragLineError.Points[1] = vecWorld;
            Vector2 pos2 = LayerUtil.ScreenToLocal(eventData.position, Camera.main, transform as RectTransform);
            if (Main.AllowDevCommands())
             {
                pos2.y += 107f;
             }
            _aimHint.anchoredPosition = pos2;

            string rType = DraggedCard._saveData.getObjType(vecWorld);
            if (CardDraw.IsWithinRange(vecWorld, cardRange)
                && UnityExtensions.IsEmpty(rType))
             {
                ObjectUtil.SetActive(_aimHint.gameObject, true);
                ObjectUtil.SetActive(_dragLineOk.gameObject, true);
                ObjectUtil.SetActive(_dragLineError.gameObject, true);
                _dragLineOk.beamPos(true);
                return;
             }

            ObjectUtil.SetActive(_aimHint.gameObject, true);

            ObjectUtil.SetActive(_dragLineOk.gameObject, false);
            ObjectUtil.SetActive(_dragLineError.gameObject, true);
            _dragLineError.beamAlpha(false);
         }

        private void UpdateBattle() { 
            if (GameFlow.IsBattleActive)
             {
                updMana();
                RebuildHand3();
                UpdateHeroHpBar();
             }
            // Effect cleanup runs only once the Context exists and is dead. While it lives, or
            // when there is none, the method stops here.
            if (GameFlow.Context == null || !GameFlow.Context.IsDead)
             {
                return;
             }

            OnFxEndRemove();
        }
     }
 }
