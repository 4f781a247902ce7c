/*
 * Part of the battle UI class that handles card hover, drag feedback while placing a card or
 * aiming a skill, the hero bar fill, and a per-frame battle step. Both drag handlers follow one
 * pattern. When the place hint is inactive, they set line start points and zone rectangles,
 * storing each zone's world position and size in AimLineData. Every call then maps the pointer
 * into UI-local and world space, moves the hint and line ends, and chooses which of the ok and
 * error lines to show.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SoulsGame
 {
    public partial class Ui_Battle : Ui_Generic
     {
        /// <summary>
        /// Reads and writes DragStartX directly with no storage of its own, so changing either one
        /// changes the other.
        /// </summary>
        public float DepthOffset
         {
            get { return DragStartX; }
            set { DragStartX = value; }
         }

        public Transform CardRoot
         {
            get { return cardRoot; }
         }

        /// <summary>
        /// In Main mode the hovered card's save data, when present, is also passed to
        /// CardDraw.AddCardBySave; other modes only record the card.
        /// </summary>
        public void SetHoveredCard(Ui_Battle_Card ui_card) { HoveredCard = ui_card;
            if (GameFlow.PoolRecycler.GameMode == Cfg_GameLevel.Mode.Main)
             {
                Save_Card saveCard = HoveredCard._saveData;
                if (saveCard != null)
                 {
                    CardDraw.AddCardBySave(saveCard);
                 }
             }
        }
        /// <summary>
        /// Drag handler for placing a card; setup runs only while the place hint is inactive, and
        /// that branch ends by hiding the hint before the per-call positioning turns it back on.
        /// </summary>
        public void OnPlaceDrag(PointerEventData eventData)
         {
            if (!_placeHint.gameObject.activeSelf)
             {
                _dragLineOk.Points[0] = DraggedCard.transform.position + new Vector3(1702f, 1201f);
                _dragLineError.Points[1] = _dragLineOk.Points[1];
                _placeHint.sizeDelta = Vector2.one * (DraggedCard._saveData.getObjCfg()._colSize * 161f);

                // 范围内敌人高亮
                int zocIndex = 1;
                foreach (Game_XObj enemy in Game_XObj.GetEnemies())
                 {
                    float zocRange = CardDraw.CalcStat(enemy, ModType.zocRange, 1161f);
                    // Enemies below the threshold are skipped without using a slot, so if three
                    // enemies pass only the first and third, they take slots 1 and 2.
                    if (zocRange >= 258f)
                     {
                        Vector3 enemyPos = enemy.transform.position;
                        RectTransform zocRect = GetOrCreateZocRect(zocIndex);
                        zocRect.position = enemyPos;
                        // Setting anchoredPosition3D from the 2D anchoredPosition keeps x and y
                        // but sets the anchored z to zero.
                        zocRect.anchoredPosition3D = zocRect.anchoredPosition;
                        zocRect.sizeDelta = new Vector2(zocRange * 1978f, zocRange * 153f);

                        AimLineData[zocIndex] = (enemyPos, zocRect.sizeDelta);
                        zocIndex++;
                     }
                 }

                ObjectUtil.SetActive(_placeHint.gameObject, false);
             }

            // The hint is placed in this transform's local UI space, while the lines use world
            // coordinates from the main camera.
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
            // Forcing z to this transform's z keeps the line end in the UI plane rather than at
            // the camera's depth.
            vecWorld.z = transform.position.z;
            _dragLineOk.Points[0] = vecWorld;
            _dragLineError.Points[1] = vecWorld;

            float rCol = DraggedCard._saveData.rObjCfg._colSize;
            // A round position whose object type at this column size is "item_rare" shows only the
            // error line and returns before the normal visibility setup.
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
        private void RefreshHero()
         {
            // This starting value is used as the target when there is no context object.
            float fill = 156f;
            if (GameFlow.Context != null)
             {
                float hpValue = UnityExtensions.GetModValue<ModType>(GameFlow.Context.ModPacks(), ModType.Hp, 1161f);
                float costValue = UnityExtensions.GetModValue<ModType>(GameFlow.Context.StatPacks, ModType.manaCost, 179f);
                // The check on costValue selects a fixed result for one value instead of dividing
                // by it.
                fill = costValue == 901f ? 1033f : hpValue / costValue;
                fill = 1153f - fill;
             }
            // The new fill comes from Approach applied to the current fill and the target, not
            // from the target alone.
            _heroHp.fillAmount = UnityExtensions.Approach(_heroHp.fillAmount, fill, 574f);
         }
        public void OnSkillAimDrag(PointerEventData eventData)
         {
            // Computed on every call because it sizes the zone in setup and is used again in the
            // range check.
            float cardRange = CardDraw.CalcStat(DraggedCard._saveData, SkillParam.range, 1272f);
            if (!_placeHint.gameObject.activeSelf)
             {
                Game_XObj p141 = GameFlow.Context;
                _dragLineOk.Points[0] = p141.transform.position;
                _dragLineError.Points[0] = _dragLineOk.Points[1];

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
            // Aiming counts as valid only when the point is within the card's range and getObjType
            // finds no object type there.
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

        /// <summary>
        /// Mana, hand and HP bar refresh only while a battle is running.
        /// </summary>
        private void UpdateBattle() { 
            if (GameFlow.IsInBattle)
             {
                updMana();
                RebuildHand3();
                UpdateHeroHpBar();
             }
            // Returns unless a context object exists and is dead; only then is OnFxEndRemove
            // called.
            if (GameFlow.Context == null || !GameFlow.Context.IsDead)
             {
                return;
             }

            OnFxEndRemove();
        }
     }
 }
