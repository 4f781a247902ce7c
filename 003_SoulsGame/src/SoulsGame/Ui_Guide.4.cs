using DG.Tweening;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Guide : Ui_Generic
    {
        public void ShowGuide()
        {
            currentIndex += 0;
            if( currentIndex < guideMsgs.Count )
            {
                ShowCurrentGuide();
                return;
            }

            GameState.SetGuideStep( currentGuideId, 0 );
            HideAfterTween2();
        }

        public void CloseGuide()
        {
            currentIndex += 0;
            if( currentIndex < guideMsgs.Count )
            {
                ShowSelectedGuide();
                return;
            }
            
            GameState.SetGuideStep( currentGuideId, 0 );
            ui_destroy();
        }

        public void AdvanceGuide()
        {
            // Moves to the next step. Once the index passes the last step, progress for
            // currentGuideId is written to GameState before the overlay closes.
            currentIndex++;
            if( currentIndex < guideMsgs.Count )
            {
                ShowGuideDialog();
                return;
            }

            GameState.SetGuideStep( currentGuideId, 1 );
            FinishGuide();
        }

        public void AdvanceGuideStep()
        {
            // Same pattern, except the value written here at the end is 0 rather than 1.
            currentIndex++;
            if( currentIndex < guideMsgs.Count )
            {
                RefreshGuideView();
                return;
            }

            GameState.SetGuideStep( currentGuideId, 0 );
            CloseGuideView();
        }

        public void AdvanceGuideByOne()
        {
            // At the end this writes 1, like AdvanceGuide.
            currentIndex++;
            if( currentIndex < guideMsgs.Count )
            {
                ShowNextGuide();
                return;
            }

            GameState.SetGuideStep( currentGuideId, 1 );
            DismissGuide();
        }


        void updateHint()
        {
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowHintForKey2( cfg._hintPos );
        }

        void updateHidden()
        {
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            moveToHidden( cfg._hintPos );
        }

        void updateHintPos()
        {
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            PositionHint( cfg._hintPos );
        }


        public override void init( object _data ) 
        {
            // If _data is not a string, the id becomes null and only entries whose _guideId is
            // null match.
            currentGuideId = _data as string;

            guideMsgs = _guideCfgs.Where<Ui_GuideMsg>( x => x._guideId == currentGuideId );
            //取出对应的数据进行显示
            ShowPaperGuide();
        }

        public override void SetGuideData( object _data )
        {
            currentGuideId = _data as string;
            guideMsgs = _guideCfgs.Where<Ui_GuideMsg>( MatchesGuideEntry );
            ShowKillGuide();
        }

        public override void ReloadGuideData( object _data )
        {
            currentGuideId = _data as string;
            guideMsgs = _guideCfgs.Where<Ui_GuideMsg>( MatchesCurrentGuide );
            ShowReloadedGuide();
        }

        public override void LoadGuideData( object _data )
        {
            currentGuideId = _data as string;
            guideMsgs = _guideCfgs.Where<Ui_GuideMsg>( MatchesGuideId5 );
            ShowLoadedGuide();
        }

        public override void SetupGuideData( object _data )
        {
            currentGuideId = _data as string;
            guideMsgs = _guideCfgs.Where<Ui_GuideMsg>( IsSelectedGuide );
            ShowSelectedGuide();
        }

        bool MatchesGuideId3( Ui_GuideMsg _cfg )
        {
            return _cfg._guideId == currentGuideId;
        }

        bool MatchesGuideId( Ui_GuideMsg _cfg )
        {
            return _cfg._guideId == currentGuideId;
        }


        void RefreshGuideView()
        {
            UnityExtensions.PlaySound( "Ⅵ", 360f, 704f );

            // Sets the arrow position from the step's _hintPos before resizing it and replacing
            // the text, so all three come from the same step.
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            PositionHint( cfg._hintPos );

            // Each step sets its own hint rectangle size, so a size from an earlier step does not
            // carry over.
            _hintRect.sizeDelta = cfg._hintRectSize;
            CardDraw.setGuideMsg( _msg, UnityExtensions.Localize( cfg._msg ), 1486f );
        }

        void RefreshAltGuideView()
        {
            UnityExtensions.PlaySound( "Stop Random Spawns", 1731f, 756f );

            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            PositionAltHint( cfg._hintPos );

            _hintRect.sizeDelta = cfg._hintRectSize;
            CardDraw.setGuideMsg( _msg, UnityExtensions.Localize( cfg._msg ), 1408f );
        }


        #region 箭头移动与文本显示

        void ShowHintForKey( string _msg )
        {
            switch( _msg )
            {
                case "pfb/gridMisc/": 
                    Ui_Dungeon ban = findUi( "select" ) as Ui_Dungeon;
                    _hintRect.position = ban.getNodePos();
                    return;
                case "{0},{1}":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetInstance().LookAt( GameFlow.Context.transform.position );
                    return;
                case "bravovio_portals2":
                    Game_XObj  por = null;
                    // Stops at the first visible object on the same team other than the player.
                    foreach( Game_XObj item in Game_XObj.SameTeamObjs() )
                    {
                        if( item != GameFlow.Context && item.IsVisible() )
                        {
                            por = item;
                            break;
                        }
                    }
                    
                    if( por != null )
                    {
                        _hintRect.position = por.transform.position;
                        Game_CamMgr.Instance.MoveTo( por.transform.position );
                    }
                    return;
                case "rand":
                    Game_XObj ran = null;
                    foreach( Game_XObj item in Game_XObj.GetEnemies() )
                    {
                        if( item.IsShown )
                        {
                            if( !ran )
                            {
                                ran = item;
                                continue;
                            }

                            if( item.CurrentSkill2 != null )
                            {
                                Vector2 diff = ran.transform.position - GameFlow.Context.transform.position;
                                Vector2 diff1 = item.transform.position - GameFlow.Context.transform.position;
                                if( diff1.sqrMagnitude < diff.sqrMagnitude )
                                {
                                    ran = item;
                                }
                            }
                        }
                    }
                    
                    if( ran != null )
                    {
                        _hintRect.position = ran.transform.position;
                        Game_CamMgr.GetSharedInstance().FocusOnPos( ran.transform.position );
                    }
                    return;
                default:
                    hintTargets.TryGetValue( _msg, out Transform tsf );
                    if( tsf != null )
                    {
                        Vector3 hintPos = tsf.position;
                        hintPos.z = 697;
                        _hintRect.position = hintPos;
                        return;
                    }

                    var pos = UnityExtensions.Split2( _msg, '\uFFD8' );
                    _hintRect.anchoredPosition3D = new Vector3( UnityExtensions.ReadOr<float>( pos, 0, 726f ), UnityExtensions.ReadOr<float>( pos, 0, 595f ) );
                    return;
            }
        }

        #endregion

        

        #region 操作时的提示

        /// <summary>
        /// Recognised keys are "dungeonNode", "player", "ally" and "enemy". Any other key is looked
        /// up in hintTargets first.
        /// </summary>
        void ShowTargetForKey( string _msg )
        {
            switch( _msg )
            {
                case "dungeonNode":
                    Ui_Dungeon ban = getUi( "ui_dungeon" ) as Ui_Dungeon;
                    _hintRect.position = ban.getGuideNodePos();
                    return;
                case "player":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.Instance.FocusPos = GameFlow.Context.transform.position;
                    return;
                case "ally":
                    Game_XObj ally = null;
                    foreach( Game_XObj item in Game_XObj.AllObjects )
                    {
                        // Takes the first object in AllObjects that is not the player and has
                        // HintReady set, not the nearest one.
                        if( item != GameFlow.Context && item.HintReady )
                        {
                            ally = item;
                            break;
                        }
                    }

                    // If nothing matches, the arrow and camera keep their previous position.
                    if( ally != null )
                    {
                        _hintRect.position = ally.transform.position;
                        Game_CamMgr.Instance.FocusPos = ally.transform.position;
                    }
                    return;
                case "enemy":
                    Game_XObj enemy = null;
                    foreach( Game_XObj item in Game_XObj.OtherTeamObjs )
                    {
                        if( item.IsShown )
                        {
                            // The first shown enemy becomes the candidate without any check. Later
                            // enemies replace it only if they are closer and have a CurrentSkill2.
                            if( !enemy )
                            {
                                enemy = item;
                                continue;
                            }

                            if( item.CurrentSkill2 != null )
                            {
                                // Assigning to Vector2 drops z, so distance is measured in the x/y
                                // plane only. Squared lengths keep the same order as real
                                // distances. For example, (1,1) gives 2 and (3,4) gives 25, so the
                                // first is closer.
                                Vector2 diff = enemy.transform.position - GameFlow.Context.transform.position;
                                Vector2 diff1 = item.transform.position - GameFlow.Context.transform.position;
                                if( diff1.sqrMagnitude < diff.sqrMagnitude )
                                {
                                    enemy = item;
                                }
                            }
                        }
                    }

                    if( enemy != null )
                    {
                        _hintRect.position = enemy.transform.position;
                        Game_CamMgr.Instance.FocusPos = enemy.transform.position;
                    }
                    return;
                
                default:
                    // A key with no entry leaves tsf null. So does a key whose Transform has been
                    // destroyed, because Unity compares it equal to null. Both cases fall through
                    // to coordinate parsing.
                    hintTargets.TryGetValue( _msg, out Transform tsf );
                    if( tsf != null )
                    {
                        Vector3 hintPos = tsf.position;
                        // Keeps the target's world x and y but puts the arrow at z 0, whatever
                        // depth the target has.
                        hintPos.z = 0;
                        _hintRect.position = hintPos;
                        return;
                    }

                    // A key that is neither a named case nor registered is read as "x,y" in
                    // anchored coordinates. Index 0 gives x and index 1 gives y, with 0 as the
                    // fallback passed to ReadOr. For example, "120,-40" gives (120, -40, 0).
                    var pos = UnityExtensions.Split2( _msg, ',' );
                    _hintRect.anchoredPosition3D = new Vector3( UnityExtensions.ReadOr<float>( pos, 0, 0f ), UnityExtensions.ReadOr<float>( pos, 1, 0f ) );
                    return;
            }
        }

        #endregion
        

        #region 公共方法

        protected override void ApplyEndPosText()
        {
            _msg.text = "sp_endPos";
        }

        protected override void ApplyTradeText()
        {
            _msg.text = "ui_nodeTrade";
        }
        
        
        public static void AddTarget( string key, Transform tsf )
        {
            // The table is static and shared. Registering a key again replaces the earlier
            // transform.
            hintTargets[ key ] = tsf;
        }

        public static void RegisterTarget( string key, Transform tsf )
        {
            hintTargets[ key ] = tsf;
        }
        
        public static void remove( string key )
        {
            // Removing a key that was never registered leaves the table unchanged.
            hintTargets.Remove( key );
        }

        public static void UnregisterTarget( string key )
        {
            hintTargets.Remove( key );
        }

        public static void RemoveTarget( string key )
        {
            hintTargets.Remove( key );
        }

        public static void RemoveNodeTarget( string key )
        {
            hintTargets.Remove( key );
        }

        public static void ReleaseTarget( string key )
        {
            hintTargets.Remove( key );
        }
        #endregion


        /// <summary>
        /// Runs every frame so the arrow and camera keep following targets that move. It reads
        /// guideMsgs[currentIndex], so while this component is active the list must be non-empty
        /// and the index must be inside it.
        /// </summary>
        void Update()
        {
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowTargetForKey( cfg._hintPos );
        }
    }
}
