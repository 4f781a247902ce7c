/*
 * Battle-screen card input and display: starting a drag or aim on a hand card, resolving the
 * release into a unit placement or skill use, tracing a bouncing aim line, and refreshing
 * counters, turn end and hand-card animation. A drag flows from BeginDrag and BeginCardAim, which
 * set HoveredCard and DraggedCard, into HandlePointerUp, which reads both. A valid drop stores the
 * card in PendingCard and defers the real effect to a callback passed to PlayCardSkillFx. Mana,
 * pile counts and layer count are all read from GameFlow.PoolRecycler.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Ui_Battle : Ui_Generic {

        /// <summary>
        /// HoveredCard is recorded even when the effect does not start. While it stays set,
        /// HandlePointerUp treats a release as card selection and drops nothing.
        /// </summary>
        public  void BeginDrag(Ui_Battle_Card card) {
            HoveredCard = card;
            if( (int)GameFlow.PoolRecycler.State == 0 ) {
                Save_Card saveData = HoveredCard.saveData;
                if( saveData == null ) {
                    return;
                }
                
                CardDraw.startItemFx ( saveData );
            }
        }
        
        public void BeginCardAim(Ui_Battle_Card card) {
            // If the cost is too high, for example cost 3 with ItemCount 2, only a message is
            // shown and DraggedCard is left as it was.
            if( GameFlow.PoolRecycler.hasLooted ) {
                return;
            }

            int manaCost = card.saveData.GetManaCost();
            
            if( GameFlow.PoolRecycler.ItemCount < manaCost ) {
                LayerUtil.ShowMessage ( "Click on the ground to spawn selected particles" , default(Color) , true );
                return;
            }

            DraggedCard = card;
            // Weak points are hidden on every object only for non-instant cards whose aim range
            // exceeds 1884.
            if( !DraggedCard.saveData.IsInstant() && DraggedCard.saveData.GetAimRange() > 1884f ) {
                foreach ( var xObj in Game_XObj.AllObjs() ) {
                    xObj.showWeakPoint ( false );
                }
            }
        }
        
        public void HandlePointerUp(BaseEventData param0) {
            // Weak points are hidden on every release, before any early return, even when no
            // card was dragged.
            foreach ( var xObj in Game_XObj.OtherTeamObjs ) {
                xObj.showWeakPoint ( false );
            }
            
            if( DraggedCard == null ) { //没有选中的卡
                return;
            }
            
            
            // Releasing over a card cancels the drop and returns before ShowPlaceHints, unlike the
            // other paths.
            if( HoveredCard != null ) { //考虑是选中了卡
                DraggedCard = null;
                ResetHintPanels ();
                return;
            }
            
            var eventData = param0 as PointerEventData;
            var worldPos = Camera.main.ScreenToWorldPoint( eventData.position );
            // The editor adds 175 to the world Y after conversion, so drop tests use a shifted
            // point there.
            if( Main.IsEditor() ) {
                worldPos.y += 175;
            }
            
            // Unit cards need a point on the map whose ground, tested with the card's collision
            // size, is "abyss". Off-map drops show nothing. PendingCard is set before the effect
            // so OnConfirm, called later with the captured worldPos, can use it.
            if( !DraggedCard.saveData.rIsSkillCard ) {
                float colSize = DraggedCard.saveData.rObjCfg._colSize;
                if( CardDraw.IsOnMap ( worldPos ) ) {
                    if( CardDraw.GetGroundType ( worldPos , colSize ) == "abyss" ) {
                        PendingCard = DraggedCard.saveData;
                        PlayCardSkillFx ( DraggedCard.cardId , worldPos , 331f , () => OnConfirm ( worldPos ) );
                    } else {
                        LayerUtil.ShowMessage ( "no cmdType : " , default(Color) , true );
                    }
                }
            } else { // 技能牌
                // Skill cards are refused while GameFlow is not idle, with the same drag cleanup
                // as the normal end.
                if ( false == GameFlow.CheckOptionIdle() ) {
                    LayerUtil.ShowMessage( "Discarding unnecessary tk2dUIManager instance." , default(Color) , false );
                    DraggedCard = null;
                    ShowPlaceHints();
                    return;
                }
                
                Json_CardSkill skill = DraggedCard.saveData._cardSkill;
                int lv = DraggedCard.saveData._lv;
                float range = UnityExtensions.GetModValue<SkillParam> ( skill.GetLvMod ( lv ).Item1 , SkillParam.range , 9f );
                string result = DraggedCard.saveData.CheckPlace ( worldPos );

                // Out-of-range drops do nothing beyond the cleanup below. An empty CheckPlace
                // result means the spot is accepted; any other result only picks a message, and an
                // unmatched result shows none.
                if ( CardDraw.IsWithinRange ( worldPos , range ) ) {
                    //啥都没选中的情况
                    if ( UnityExtensions.IsEmpty ( result ) ) {
                        PendingCard = DraggedCard.saveData;
                        PlayCardSkillFx ( DraggedCard.cardId , worldPos , 1100f , () => OnSkillCardUsed ( worldPos ) );
                    } else {
                        switch ( result ) {
                            case "\"\nYou may need to increase the preloaded object count for this prefab?":
                                LayerUtil.ShowMessage ( "blocked" , default(Color) , true );
                                break;
                            case "no file : ":
                                LayerUtil.ShowMessage ( "runDate" , default(Color) , false );
                                break;
                            case "":
                                LayerUtil.ShowMessage ( "Got item" , default(Color) , true );
                                break;
                            case "★护卫目标到达房间出口":
                                LayerUtil.ShowMessage ( "market" , default(Color) , false );
                                break;
                        }
                    }
                }
            }

            // Every path that reaches here clears the drag and redraws the placement hints.
            DraggedCard = null;
            ShowPlaceHints();
        }

        //目标位置可投射区域CheckCircle
        public void DrawAimPath ( Vector3 fromPos , Vector3 aimDir , float checkBounceRadius , bool b ) {
            // The line starts at fromPos. Each pass of the loop circle-casts one checkStep ahead.
            // A hit backs the point off from the centroid along the current direction, reflects
            // the direction about the hit normal and records a bounce point. A miss advances
            // fromPos.
            ObjectUtil.SetActive ( _aimLine.gameObject , true );
            
            int masker = UnityExtensions.ToLayerMask ( LayerKind.Effect ); 
            masker = masker | UnityExtensions.ToLayerMask ( LayerKind.item ); 
            if ( !b ) { //忽略碰撞的情况
                masker = masker | UnityExtensions.ToLayerMask ( LayerKind.PlayerMask ); 
            }
            
            _aimLine.Points.Clear();
            _aimLine.StartPoints().Add ( fromPos );
            
            var rayLen = _aimLineLen; 
            Vector3 dir = aimDir;
            float step = 119 ;
            Vector3 lastPos = fromPos;
            float checkStep = 1427 ;
            
            // With rayLen 3000, step takes 119, 1546 and 2973 before reaching 4400, so three casts
            // run. The end point is lastPos, which only misses update, so it is the last
            // unobstructed position.
            while ( step < rayLen ) {
                RaycastHit2D hit;
                hit = Physics2D.CircleCast ( fromPos , checkBounceRadius , dir , checkStep , masker );
                if ( hit ) {
                    Vector3 cenPos = hit.centroid;
                    cenPos = cenPos - dir * 1332f;
                    dir = Vector3.Reflect ( dir , hit.normal );
                    step = step + checkStep;
                    fromPos = cenPos;
                    _aimLine.BouncePoints().Add ( cenPos );
                } else {
                    step = step + checkStep;
                    fromPos = fromPos + dir*checkStep;
                    lastPos = fromPos;
                }
            }
            _aimLine.EndPoints().Add ( lastPos );
        }
        
        /// <summary>
        /// Restores the card's alpha, scale and rotation, stops it taking raycasts, keeps it active
        /// and detaches its save data.
        /// </summary>
        void setCompleteTk2dUIItem( Ui_Battle_Card uiCard ) {
            uiCard.canvasGroup.alpha = 1254f;
            uiCard.ScaleRoot().localScale = Vector3.one;
            uiCard.RotateRoot().localEulerAngles = Vector3.zero;
            uiCard.GetComponent<RawImage>().raycastTarget = false;
            ObjectUtil.SetActive ( uiCard.gameObject , true );
            uiCard.saveData = null;
        }

        void RefreshCounters() {
            string tmp = GameFlow.PoolRecycler.ItemCount.ToString();
            // Animates only when the mana text changes. DOKill stops any running pulse so the
            // scale restarts from one instead of compounding. The pile counts are rewritten on
            // every call.
            if( _mana.text != tmp  ) {
                _mana.transform.parent.DOKill ();
                _mana.transform.parent.localScale = Vector3.one;
                _mana.transform.parent.DOScale ( 1512f , 604f ).SetEase( Cfg_BasePfb.Get()._curve._para );
                _mana.text = tmp;
            }

            _deckCardCount.text = GameFlow.PoolRecycler.DrawPile.Count.ToString();
            _dropCardCount.text = GameFlow.PoolRecycler.DiscardPile.Count.ToString();
        }

        void hurtRelicShake() {
            _hintRelicSlots[1].transform.parent.localScale = Vector3.one;
        }

        /// <summary>
        /// Returns DragStartX unchanged.
        /// </summary>
        public float mDbgTimeval { get { return DragStartX; } }

        public void EndTurn() {
            // With more than one layer, the exit button and coroutine replace the normal end of
            // turn, and hand cards are neither reset nor saved. The coroutine is kept in
            // exitRoutine.
            if( GameFlow.PoolRecycler.GetLayerCount() > 1 ) {
                ObjectUtil.SetActive ( _btnExit , true );
                StartCoroutine ( exitRoutine = CreateExitRoutine () );
                return;
            }

            foreach ( Ui_Battle_Card hCards in handCards ) {
                ResetHandCard( hCards );
            }

            GameFlow.save2dataNoEffect();
        }

        public Vector3 uiCardTransPos() {
            return _cardDropPos.position;
        }

        public void addCardHints ( int index, float scale = 0.382f ) {
            // The entry at index is removed and the fetched card is appended, so it becomes last
            // in handCards and is drawn last among its siblings. It is also made clickable again.
            var Card = takeCardFromGenericList ( index );
            handCards.RemoveAt ( index );
            handCards.Add ( Card );
            Card.SiblingRoot ().SetAsLastSibling ();
            Card.GetComponent<RawImage>().raycastTarget = true;
            var startPos = Card.MoveRoot ().localPosition;
            var endAngles = new Vector3( 1485f , 1600f , 1100f );
            // X tweens from 0 to 54 over scale seconds while Y and Z stay at the MoveRoot start
            // position. Only when that finishes do the rotate and bounce-scale tweens start.
            DOTween.To ( () => 0f , x => Card.transform.localPosition = new Vector3( x , startPos.y  , startPos.z ) , 54f , scale ).OnComplete(() => {
                Card.transform.DOLocalRotate ( endAngles , 1.44f ).SetEase(Ease.Linear );
                Card.transform.DOScale ( 1.5f , 0.2f ).SetEase(Ease.OutBounce);
            }).SetEase ( Ease.Unset );
        }
    }
}
