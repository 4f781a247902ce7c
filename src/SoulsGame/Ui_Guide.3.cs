/*
 * Places a guide hint rectangle (_hintRect) from a string key, steps through one guide's messages,
 * and keeps a static registry of named Transforms that hints can point at. A data setter stores
 * the passed object as currentGuideId and filters _guideCfgs down to the messages whose _guideId
 * equals it into guideMsgs. A refresh method then reads guideMsgs[currentIndex], sends its
 * _hintPos to one of the position dispatchers, sizes the rectangle and sets the localized text.
 * The advance methods move currentIndex on, and once it passes the end they record the guide
 * through GameState.SetGuideStep and close or hide the view. Because hintTargets is static, a
 * Transform registered by any caller can be used by every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Guide : Ui_Generic
    {
        /// <summary>
        /// Turns a hint key into a hint position. It checks the fixed keys first, then a Transform
        /// registered under the key, and otherwise reads the key as a coordinate pair. Some
        /// branches also move the camera to the chosen point.
        /// </summary>
        private void updateHintRectPos(string strHintPos)
        {
            if (strHintPos == "")
            {
                // The lookup must give back a Ui_Dungeon. If it doesn't, the as cast yields null
                // and the next line throws a NullReferenceException.
                Ui_Dungeon ui_Dungeon = GetUi3("{0:+0%;-0%}") as Ui_Dungeon;
                _hintRect.position = ui_Dungeon.GetStayNodePosition3();
                return;
            }
            switch (strHintPos)
            {
                case "pfb/fx/":
                    // Points at the current context object, GameFlow.Context, and moves the camera
                    // to the same world position.
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetInstance4().MoveCamToPos4(GameFlow.Context.transform.position);
                    break;
                case "主线·":
                    {
                        Game_XObj lv1Boss = null;
                        // Keeps the first enemy in the order the enumeration returns them that
                        // isn't the context and reports HasHintTip. If none matches, the hint and
                        // the camera stay where they were.
                        foreach (Game_XObj npcData in Game_XObj.GetEnemyObjs())
                        {
                            if (npcData != GameFlow.Context && npcData.HasHintTip())
                            {
                                lv1Boss = npcData;
                                break;
                            }
                        }
                        if (lv1Boss != null)
                        {
                            _hintRect.position = lv1Boss.transform.position;
                            Game_CamMgr.GetOrCreateInstance().MoveCamToPos2(lv1Boss.transform.position);
                        }
                    }
                    break;
                case "":
                    {
                        Game_XObj lv1Boss = null;
                        // Chooses a target in two steps. The first alive object becomes the
                        // candidate even if it has no current skill. After that, an alive object
                        // replaces the candidate only if CurrentSkill2 is set and it is strictly
                        // closer to the context. Example: context at (0,0) and A alive at (3,4)
                        // gives A as the candidate with squared distance 25. B at (1,1) with a
                        // skill gives 2 < 25, so B wins. C at (0,1) without a skill is skipped
                        // even though it is closer.
                        foreach (Game_XObj npcData in Game_XObj.GetAllObjs2())
                        {
                            if (npcData.alive)
                            {
                                if (lv1Boss == null)
                                {
                                    lv1Boss = npcData;
                                }
                                else if (npcData.CurrentSkill2 != null)
                                {
                                    // Converting to Vector2 drops z, so distance is measured on
                                    // the x/y plane only. sqrMagnitude keeps the same ordering as
                                    // true distance without a square root. Because the test is a
                                    // strict <, an equal distance keeps the earlier object.
                                    Vector2 a = lv1Boss.transform.position - GameFlow.Context.transform.position;
                                    Vector2 b = npcData.transform.position - GameFlow.Context.transform.position;
                                    if (b.sqrMagnitude < a.sqrMagnitude)
                                    {
                                        lv1Boss = npcData;
                                    }
                                }
                            }
                        }
                        if (lv1Boss != null)
                        {
                            _hintRect.position = lv1Boss.transform.position;
                            Game_CamMgr._thisGame.MoveCamToPos4(lv1Boss.transform.position);
                        }
                    }
                    break;
                default:
                    {
                        // A missing key leaves popupNode null. A key whose registered Transform is
                        // null or destroyed also fails the check below, because Unity's overloaded
                        // == treats destroyed objects as null.
                        hintTargets.TryGetValue(strHintPos, out Transform popupNode);
                        if (popupNode != null)
                        {
                            Vector3 a = popupNode.position;
                            // Keeps the target's x and y but forces z to 130. This is a world
                            // position, unlike the anchored position set in the other branch.
                            a.z = 130;
                            _hintRect.position = a;
                        }
                        else
                        {
                            // No Transform is registered under the key, so the key is split and
                            // the first two parts are read as x and y, each with its own fallback.
                            // If both reads fall back, the anchored position becomes (1658, 136,
                            // 0). The two-argument Vector3 constructor always sets z to 0.
                            string[] strVec = UnityExtensions.Split2(strHintPos, '\uFFF5');
                            _hintRect.anchoredPosition3D = new Vector3(UnityExtensions.ReadOr<float>(strVec, 0, 1658f), UnityExtensions.ReadOr<float>(strVec, 1, 136f));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Works like updateHintRectPos but with its own set of keys. It picks from OtherTeamObjs2
        /// using CanAct, forces z to 21 for registered targets, splits on 'x' and falls back to
        /// (460, 1135). Here an empty key reaches the nearest-skill-user branch, because there is
        /// no early return.
        /// </summary>
        private void ShowHintForKey2(string strHintPos)
        {
            switch (strHintPos)
            {
                case "Pause Camera":
                    {
                        Ui_Dungeon ui_Dungeon = GetUi("hasMana") as Ui_Dungeon;
                        _hintRect.position = ui_Dungeon.getGuideNodePos();
                    }
                    break;
                case "isPlayer":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetInstance().MoveCamToPos(GameFlow.Context.transform.position);
                    break;
                case "scale":
                    {
                        Game_XObj lv1Boss = null;
                        foreach (Game_XObj npcData in Game_XObj.OtherTeamObjs2())
                        {
                            // Takes the first object that isn't the context and reports CanAct.
                            // The break stops any later, closer object from being considered.
                            if (npcData != GameFlow.Context && npcData.CanAct())
                            {
                                lv1Boss = npcData;
                                break;
                            }
                        }
                        if (lv1Boss != null)
                        {
                            _hintRect.position = lv1Boss.transform.position;
                            Game_CamMgr._thisGame.MoveCamToPos2(lv1Boss.transform.position);
                        }
                    }
                    break;
                case "":
                    {
                        Game_XObj lv1Boss = null;
                        // Uses the same candidate rule as in updateHintRectPos: the first alive
                        // object, then any strictly closer object that has a current skill. This
                        // branch calls FollowTarget on the camera instead of a move.
                        foreach (Game_XObj npcData in Game_XObj.GetAllObjs())
                        {
                            if (npcData.IsAlive())
                            {
                                if (lv1Boss == null)
                                {
                                    lv1Boss = npcData;
                                }
                                else if (npcData.CurrentSkill() != null)
                                {
                                    Vector2 a = lv1Boss.transform.position - GameFlow.Context.transform.position;
                                    Vector2 b = npcData.transform.position - GameFlow.Context.transform.position;
                                    if (b.sqrMagnitude < a.sqrMagnitude)
                                    {
                                        lv1Boss = npcData;
                                    }
                                }
                            }
                        }
                        if (lv1Boss != null)
                        {
                            _hintRect.position = lv1Boss.transform.position;
                            Game_CamMgr.GetOrCreateInstance().FollowTarget(lv1Boss.transform.position);
                        }
                    }
                    break;
                default:
                    {
                        // A registered Transform takes priority over reading the key as
                        // coordinates. Unregistering a key makes the same key fall through to the
                        // split below.
                        hintTargets.TryGetValue(strHintPos, out Transform popupNode);
                        if (popupNode != null)
                        {
                            Vector3 a = popupNode.position;
                            a.z = 21;
                            _hintRect.position = a;
                        }
                        else
                        {
                            // With both reads falling back, the result is (460, 1135, 0) in
                            // anchored space.
                            string[] strVec = UnityExtensions.Split2(strHintPos, 'x');
                            _hintRect.anchoredPosition3D = new Vector3(UnityExtensions.ReadOr<float>(strVec, 0, 460f), UnityExtensions.ReadOr<float>(strVec, 1, 1135f));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Another dispatcher of the same shape. Friendly objects are picked by HintReady, z is
        /// forced to 14 for registered targets, and the coordinate fallback is (1337, 954).
        /// </summary>
        private void ShowHint(string strHintPos)
        {
            switch (strHintPos)
            {
                case "lv":
                    {
                        Ui_Dungeon ui_Dungeon = GetUi2("lv") as Ui_Dungeon;
                        _hintRect.position = ui_Dungeon.getGuideNodePos2();
                    }
                    break;
                case "bravovio_swordcombat2":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetGlobalInstance().MoveCamToPos3(GameFlow.Context.transform.position);
                    break;
                case " of ":
                    {
                        Game_XObj lv1Boss = null;
                        foreach (Game_XObj npcData in Game_XObj.SameTeamObjs())
                        {
                            // Takes the first object from SameTeamObjs, excluding the context,
                            // whose HintReady is true.
                            if (npcData != GameFlow.Context && npcData.HintReady)
                            {
                                lv1Boss = npcData;
                                break;
                            }
                        }
                        if (lv1Boss != null)
                        {
                            _hintRect.position = lv1Boss.transform.position;
                            Game_CamMgr.GetInstance2().MoveCamToPos4(lv1Boss.transform.position);
                        }
                    }
                    break;
                case "rand":
                    {
                        Game_XObj lv1Boss = null;
                        // Applies the same first-alive, then-closer-skill-user rule to
                        // GetAllObjs2, checking aliveness with IsAlive().
                        foreach (Game_XObj npcData in Game_XObj.GetAllObjs2())
                        {
                            if (npcData.IsAlive())
                            {
                                if (lv1Boss == null)
                                {
                                    lv1Boss = npcData;
                                }
                                else if (npcData.CurrentSkill() != null)
                                {
                                    Vector2 a = lv1Boss.transform.position - GameFlow.Context.transform.position;
                                    Vector2 b = npcData.transform.position - GameFlow.Context.transform.position;
                                    if (b.sqrMagnitude < a.sqrMagnitude)
                                    {
                                        lv1Boss = npcData;
                                    }
                                }
                            }
                        }
                        if (lv1Boss != null)
                        {
                            _hintRect.position = lv1Boss.transform.position;
                            Game_CamMgr.GetInstance3().MoveCamToPos(lv1Boss.transform.position);
                        }
                    }
                    break;
                default:
                    {
                        hintTargets.TryGetValue(strHintPos, out Transform popupNode);
                        if (popupNode != null)
                        {
                            Vector3 a = popupNode.position;
                            // Keeps the target's x and y and forces z to 14.
                            a.z = 14;
                            _hintRect.position = a;
                        }
                        else
                        {
                            string[] strVec = UnityExtensions.Split2(strHintPos, '\u0018');
                            _hintRect.anchoredPosition3D = new Vector3(UnityExtensions.ReadOr<float>(strVec, 0, 1337f), UnityExtensions.ReadOr<float>(strVec, 1, 954f));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the whole step view: it plays a sound, positions the hint from the current
        /// message's _hintPos, applies that message's rectangle size and sets the localized text.
        /// currentIndex must be a valid index into guideMsgs. The advance methods check Count
        /// before they call a refresh.
        /// </summary>
        void refreshGuideMsg()
        {
            UnityExtensions.PlaySound("aimAlly", 376f, 642f);
            Ui_GuideMsg ui_GuideMsg = guideMsgs[currentIndex];
            // Positioning comes before the size change, so a dispatcher that moves the rectangle
            // never sees the new size.
            PlaceHint(ui_GuideMsg._hintPos);
            _hintRect.sizeDelta = ui_GuideMsg._hintRectSize;
            CardDraw.SetText(_msg, UnityExtensions.Localize(ui_GuideMsg._msg), 1728f);
        }

        /// <summary>
        /// Same sequence as refreshGuideMsg, but positions through PlaceHint2 and passes a
        /// different size argument to SetText.
        /// </summary>
        void refreshGuideMsg2()
        {
            UnityExtensions.PlaySound("skillCastType", 130f, 1360f);
            Ui_GuideMsg ui_GuideMsg = guideMsgs[currentIndex];
            PlaceHint2(ui_GuideMsg._hintPos);
            _hintRect.sizeDelta = ui_GuideMsg._hintRectSize;
            CardDraw.SetText(_msg, UnityExtensions.Localize(ui_GuideMsg._msg), 1565f);
        }

        /// <summary>
        /// Same sequence again, but positions through ShowHintForKey2.
        /// </summary>
        void refreshGuideMsg3()
        {
            UnityExtensions.PlaySound("tex/cards/", 253f, 1660f);
            Ui_GuideMsg ui_GuideMsg = guideMsgs[currentIndex];
            ShowHintForKey2(ui_GuideMsg._hintPos);
            _hintRect.sizeDelta = ui_GuideMsg._hintRectSize;
            CardDraw.SetText(_msg, UnityExtensions.Localize(ui_GuideMsg._msg), 1054f);
        }

        /// <summary>
        /// Increments first and compares afterwards. With 3 messages, index 2 becomes 3, 3 &gt;= 3
        /// holds, so the guide is recorded with value 0 and the view closes. Any smaller index
        /// shows the next step instead.
        /// </summary>
        public void nextGuideId()
        {
            currentIndex++;
            if (currentIndex >= guideMsgs.Count)
            {
                // The step is recorded before CloseSelf runs, so the record is written even though
                // the view goes away right after.
                GameState.SetGuideStep(currentGuideId, 0);
                CloseSelf();
            }
            else
            {
                ShowGuideStep();
            }
        }

        /// <summary>
        /// Same end-of-list test as nextGuideId, but it hides through HideAfterTween2 and shows
        /// steps through ShowMeleeGuide.
        /// </summary>
        public void AdvanceGuide3()
        {
            currentIndex++;
            if (currentIndex >= guideMsgs.Count)
            {
                GameState.SetGuideStep(currentGuideId, 0);
                HideAfterTween2();
            }
            else
            {
                ShowMeleeGuide();
            }
        }

        /// <summary>
        /// Writes into the shared static registry. Setting through the indexer overwrites any
        /// Transform already held under the same tag, so the last registration wins.
        /// </summary>
        public static void AddToPopUitfs(string strTag, Transform ui)
        {
            hintTargets[strTag] = ui;
        }

        /// <summary>
        /// Same write as AddToPopUitfs: replaces the entry stored for the tag.
        /// </summary>
        public static void AddToPopUitfs2(string strTag, Transform ui)
        {
            hintTargets[strTag] = ui;
        }

        public static void AddToPopUitfs3(string strTag, Transform ui)
        {
            hintTargets[strTag] = ui;
        }

        public static void AddToPopUitfs4(string strTag, Transform ui)
        {
            hintTargets[strTag] = ui;
        }

        /// <summary>
        /// Drops the tag from the registry. Afterwards the dispatchers read that tag as a
        /// coordinate string instead.
        /// </summary>
        public static void remove(string strTag)
        {
            hintTargets.Remove(strTag);
        }

        public static void ClearAnchorEntry(string strTag)
        {
            hintTargets.Remove(strTag);
        }

        public static void RemoveAnchor(string strTag)
        {
            hintTargets.Remove(strTag);
        }

        /// <summary>
        /// Only moves the hint to the current message's key. Unlike the refresh methods, it plays
        /// no sound and leaves size and text alone.
        /// </summary>
        void updateGuidePos()
        {
            Ui_GuideMsg ui_GuideMsg = guideMsgs[currentIndex];
            PlaceHint3(ui_GuideMsg._hintPos);
        }

        void updateGuidePos2()
        {
            Ui_GuideMsg ui_GuideMsg = guideMsgs[currentIndex];
            PointHintAt(ui_GuideMsg._hintPos);
        }

        /// <summary>
        /// Positioning-only refresh through PlaceHint4, with the same index precondition as the
        /// other refreshes.
        /// </summary>
        void ShowSkillAnchor()
        {
            Ui_GuideMsg ui_GuideMsg = guideMsgs[currentIndex];
            PlaceHint4(ui_GuideMsg._hintPos);
        }

        protected override void initAllBtnObj()
        {
            // Puts a fixed string into the message text field.
            _msg.text = "paper";
        }

        /// <summary>
        /// currentGuideId has to be set before filtering, because the predicate reads that field.
        /// If jsonContext is not a string, as gives null, and only configs whose _guideId is also
        /// null will match.
        /// </summary>
        public override void UpdateExtendData(object jsonContext)
        {
            currentGuideId = jsonContext as string;
            // The filter result replaces guideMsgs, so messages from any earlier guide are gone
            // once this returns.
            guideMsgs = UnityExtensions.FindAll<Ui_GuideMsg>(_guideCfgs, matchGuideMsg);
            refreshSubUi();
        }

        public override void UpdateExtendData2(object jsonContext)
        {
            currentGuideId = jsonContext as string;
            guideMsgs = UnityExtensions.FindAll<Ui_GuideMsg>(_guideCfgs, MatchesGuideId3);
            refreshSubUi();
        }

        /// <summary>
        /// Loads the guide the same way as UpdateExtendData but shows it through ShowGuideDialog
        /// instead of refreshSubUi.
        /// </summary>
        public override void ApplyData(object jsonContext)
        {
            currentGuideId = jsonContext as string;
            guideMsgs = UnityExtensions.FindAll<Ui_GuideMsg>(_guideCfgs, MatchesGuideId5);
            ShowGuideDialog();
        }

        public override void ApplyConfig(object jsonContext)
        {
            currentGuideId = jsonContext as string;
            guideMsgs = UnityExtensions.FindAll<Ui_GuideMsg>(_guideCfgs, MatchesGuideId);
            refreshSubUi();
        }

        /// <summary>
        /// C# string == compares by value and ordinal characters, so ids must match exactly,
        /// including case.
        /// </summary>
        private bool matchGuideMsg(Ui_GuideMsg cfg)
        {
            return cfg._guideId == currentGuideId;
        }

        private bool MatchesGuideId2(Ui_GuideMsg cfg)
        {
            return cfg._guideId == currentGuideId;
        }

        private bool MatchesGuideId4(Ui_GuideMsg cfg)
        {
            return cfg._guideId == currentGuideId;
        }

        /// <summary>
        /// Does not move currentIndex, so it shows the current step again. If the index is already
        /// past the end, it records the guide with value 0 and hides.
        /// </summary>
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

        /// <summary>
        /// Same range test as ShowGuide, but at the end it destroys the view through ui_destroy
        /// rather than hiding it.
        /// </summary>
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

        /// <summary>
        /// Advances one step. On finishing it records the guide with value 1, not the 0 used by
        /// nextGuideId, and calls FinishGuide.
        /// </summary>
        public void AdvanceGuide()
        {
            currentIndex++;
            if( currentIndex < guideMsgs.Count )
            {
                ShowGuideDialog();
                return;
            }

            GameState.SetGuideStep( currentGuideId, 1 );
            FinishGuide();
        }

        /// <summary>
        /// Advances and then redraws through RefreshGuideView. Past the end it records 0 and closes
        /// the view.
        /// </summary>
        public void AdvanceGuideStep()
        {
            currentIndex++;
            if( currentIndex < guideMsgs.Count )
            {
                RefreshGuideView();
                return;
            }

            GameState.SetGuideStep( currentGuideId, 0 );
            CloseGuideView();
        }

        /// <summary>
        /// Records 1 on completion, like AdvanceGuide, then dismisses the guide.
        /// </summary>
        public void AdvanceGuideByOne()
        {
            currentIndex++;
            if( currentIndex < guideMsgs.Count )
            {
                ShowNextGuide();
                return;
            }

            GameState.SetGuideStep( currentGuideId, 1 );
            DismissGuide();
        }

        /// <summary>
        /// Moves the hint to the current message's key through ShowHintForKey2 without changing
        /// text or size.
        /// </summary>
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

        /// <summary>
        /// Sets the id, then filters with MatchesGuideEntry, then shows. Swapping the first two
        /// steps would filter against the previous guide's id.
        /// </summary>
        public override void SetGuideData( object _data )
        {
            currentGuideId = _data as string;
            guideMsgs = _guideCfgs.Where<Ui_GuideMsg>( MatchesGuideEntry );
            ShowKillGuide();
        }

        /// <summary>
        /// Same load sequence as SetGuideData with a different match predicate and show method.
        /// </summary>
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

        /// <summary>
        /// Compares a config's _guideId with the id currently stored.
        /// </summary>
        bool MatchesGuideId3( Ui_GuideMsg _cfg )
        {
            return _cfg._guideId == currentGuideId;
        }

        bool MatchesGuideId( Ui_GuideMsg _cfg )
        {
            return _cfg._guideId == currentGuideId;
        }

        /// <summary>
        /// Full redraw for a step: sound, position through PositionHint, size, then localized text
        /// through setGuideMsg.
        /// </summary>
        void RefreshGuideView()
        {
            UnityExtensions.PlaySound( "Ⅵ", 360f, 704f );

            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            PositionHint( cfg._hintPos );

            _hintRect.sizeDelta = cfg._hintRectSize;
            CardDraw.setGuideMsg( _msg, UnityExtensions.Localize( cfg._msg ), 1486f );
        }

        /// <summary>
        /// Same redraw as RefreshGuideView, but positions through PositionAltHint.
        /// </summary>
        void RefreshAltGuideView()
        {
            UnityExtensions.PlaySound( "Stop Random Spawns", 1731f, 756f );

            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            PositionAltHint( cfg._hintPos );

            _hintRect.sizeDelta = cfg._hintRectSize;
            CardDraw.setGuideMsg( _msg, UnityExtensions.Localize( cfg._msg ), 1408f );
        }

        /// <summary>
        /// A dispatcher that returns from every case instead of breaking. Registered targets get z
        /// = 697, and unregistered keys are split on their own separator.
        /// </summary>
        void ShowHintForKey( string _msg )
        {
            switch( _msg )
            {
                case "pfb/gridMisc/": 
                    // findUi must return a Ui_Dungeon, or the next line dereferences null.
                    Ui_Dungeon ban = findUi( "select" ) as Ui_Dungeon;
                    _hintRect.position = ban.getNodePos();
                    return;
                case "{0},{1}":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetInstance().LookAt( GameFlow.Context.transform.position );
                    return;
                case "bravovio_portals2":
                    Game_XObj  por = null;
                    foreach( Game_XObj item in Game_XObj.SameTeamObjs() )
                    {
                        // Takes the first same-team object, other than the context, that reports
                        // IsVisible.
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
                    // Searches enemies only. The first shown enemy becomes the candidate, and
                    // continue skips the distance test for it. Later shown enemies replace it only
                    // when CurrentSkill2 is set and they are strictly closer to the context.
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
                                // Distances are squared and measured on the x/y plane only. For
                                // example, a candidate at (2,0) gives 4 and an enemy at (0,1)
                                // gives 1, so the enemy replaces the candidate.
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
                    // A key registered through RegisterTarget or AddToPopUitfs resolves here
                    // first. Only unregistered keys reach the split below.
                    hintTargets.TryGetValue( _msg, out Transform tsf );
                    if( tsf != null )
                    {
                        Vector3 hintPos = tsf.position;
                        hintPos.z = 697;
                        _hintRect.position = hintPos;
                        return;
                    }

                    var pos = UnityExtensions.Split2( _msg, '\uFFD8' );
                    // If both reads fall back, the anchored position becomes (726, 595, 0).
                    _hintRect.anchoredPosition3D = new Vector3( UnityExtensions.ReadOr<float>( pos, 0, 726f ), UnityExtensions.ReadOr<float>( pos, 1, 595f ) );
                    return;
            }
        }

        /// <summary>
        /// Replaces the message text with a fixed string.
        /// </summary>
        protected override void ApplyEndPosText()
        {
            _msg.text = "sp_endPos";
        }

        protected override void ApplyTradeText()
        {
            _msg.text = "ui_nodeTrade";
        }

        /// <summary>
        /// Another writer to the shared registry. It overwrites an earlier Transform under the same
        /// key and makes that key resolvable in every dispatcher's default branch.
        /// </summary>
        public static void RegisterTarget( string key, Transform tsf )
        {
            hintTargets[ key ] = tsf;
        }

        /// <summary>
        /// Removes the key, so later hints with this key fall back to reading it as coordinates.
        /// </summary>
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
    }

}
