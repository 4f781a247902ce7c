/*
 * Positions the guide's hint rectangle over whatever the current guide step points at, and moves
 * the guide through its list of messages. Three key-dispatching methods map special keys to a
 * dungeon UI node, the player context object, or a game object picked by a scan, and most of those
 * branches also steer the camera. Any other key is looked up in the static hintTargets registry,
 * which the Register/Remove/Clear methods maintain, or else is parsed as coordinates. The
 * SetGuide* overrides fill currentGuideId and guideMsgs before any Show* method indexes
 * guideMsgs[currentIndex], and NextStep advances that index until the list runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{

    public partial class Ui_Guide : Ui_Generic
    {
        private void PositionHintByKey(string key)
        {
            // Each named case sets _hintRect.position directly; only the default case can fall
            // back to anchoredPosition3D, so keys that match no case and no registered target are
            // treated as coordinates.
            switch (key)
            {
                // =======自定义的名字======== //        
                case "showUi":
                {
                    Ui_Dungeon ui = Ui_Generic.GetUiByName("' - Upgraded from version ") as Ui_Dungeon;
                    // The cast uses `as`, so if the UI found is missing or is not a Ui_Dungeon, ui
                    // is null and this call throws.
                    _hintRect.position = ui.getGuideNodePos();
                }
                    break;
                case "0_":
                {
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetInstance().FocusTarget = GameFlow.Context.transform.position;
                }
                    break;
                    
                case "common":
                {
                    Game_XObj obj = null;
                    // Takes the first active object in enumeration order that is not the player
                    // context and reports HintReady; if none qualifies, neither the hint nor the
                    // camera moves.
                    foreach (var temp in Game_XObj.ActiveObjects())
                    {
                        if(temp==GameFlow.Context) continue;
                        if(!temp.HintReady) continue;
                        obj = temp;
                        break;
                    }

                    if (obj != null)
                    {
                        _hintRect.position = obj.transform.position;
                        Game_CamMgr.GetInstance3().MoveTo(obj.transform.position);
                    }
                    break;
                }
                case "all":
                {
                    Game_XObj obj = null;
                    // The first living object is always taken as the starting candidate, even if
                    // it has no CurrentSkill2; a later living object replaces it only if it has a
                    // CurrentSkill2 and is nearer the player context.
                    foreach (var temp in Game_XObj.VisibleObjects())
                    {
                        if(temp.IsAlive())
                        {
                            if (obj == null)
                            {
                                obj = temp;
                            }
                            else
                            {
                                if(temp.CurrentSkill2!=null)
                                {
                                    // Converting to Vector2 drops z, so distance is measured in
                                    // the x/y plane only; for example, offsets (3,4) and (1,1)
                                    // give squared lengths 25 and 2, so the second object wins.
                                    Vector2 old = obj.transform.position - GameFlow.Context.transform.position;
                                    Vector2 cur = temp.transform.position - GameFlow.Context.transform.position;
                                    if (cur.sqrMagnitude<old.sqrMagnitude)
                                    {
                                        obj = temp;
                                    }
                                }
                            }
                        }
                    }

                    if (obj != null)
                    {
                        _hintRect.position = obj.transform.position;
                        Game_CamMgr.GetInstance().FollowTarget(obj.transform.position);
                    }
                    break;
                }
                // =======自定义的名字======== //
                default:
                {
                    // TryGetValue leaves trans null when the key is absent, and Unity's overloaded
                    // null check also treats a destroyed registered Transform as null, so both
                    // cases fall through to parsing.
                    hintTargets.TryGetValue(key,out Transform trans);
                    if (trans != null)
                    {
                        var pos = trans.position;
                        // The target's x and y are kept but z is forced to a fixed depth, so the
                        // hint is drawn at that depth whatever the target's own z is.
                        pos.z = 1275f;
                        _hintRect.position = pos;
                    }
                    else
                    {
                        // The key is split on newlines; the first two pieces supply x and y
                        // through ReadOr, each with its own default, and the two-argument Vector3
                        // constructor leaves z at zero.
                        var ss = UnityExtensions.Split2(key, '\n');
                        _hintRect.anchoredPosition3D = new Vector3(UnityExtensions.ReadOr<float>(ss,0,1208f),UnityExtensions.ReadOr<float>(ss,1,315f));
                    }
                }
                    break;
            }
        }
        private void ShowGuideTarget()
        {
            // Reads the step at currentIndex, so guideMsgs must already be filled by one of the
            // SetGuide* methods and the index must be inside its range.
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowHintForKey(cfg._hintPos);
        }

        protected override void ShowSelfMessage()
        {
            _msg.text = "self";
        }

        protected override void ShowDropRareMessage()
        {
            _msg.text = "drop_rare";
        }

        public override void SetGuideData2(object value)
        {
            // A value that is not a string becomes null through `as`, and the predicate then
            // compares each config's _guideId against null.
            currentGuideId = value as string;
            // Filters _guideCfgs down to the steps selected by the predicate; the resulting list
            // is what every Show* method and NextStep index into.
            guideMsgs = UnityExtensions.getCfgs<Ui_GuideMsg>(_guideCfgs,IsGuideMatch);
            ShowGuideStart();
        }

        public static void ClearHintTarget(string key)
        {
            hintTargets.Remove(key);
        }

        public override void SetGuideData(object value)
        {
            currentGuideId = value as string;
            guideMsgs = UnityExtensions.getCfgs<Ui_GuideMsg>(_guideCfgs,IsSelectedGuide);
            ShowMeleeGuide();
        }

        public static void RemoveHintTarget(string key)
        {
            hintTargets.Remove(key);
        }

        public override void SetGuideHint(object value)
        {
            currentGuideId = value as string;
            guideMsgs = UnityExtensions.getCfgs<Ui_GuideMsg>(_guideCfgs,IsGuideOf);
            ShowMeleeGuide();
        }

        public static void RegisterHintTarget(string key,Transform trans)
        {
            // Writing through the indexer replaces any Transform already registered under the same
            // key instead of failing on a duplicate.
            hintTargets[key] = trans;
        }

        bool MatchesGuideId(Ui_GuideMsg msg)
        {
            // Plain string equality, so ids must match exactly, including case.
            return msg._guideId == currentGuideId;
        }

        bool IsCurrentGuide2(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }
        
        /// <summary>
        /// Plays the sound, positions the hint through PlaceHintByKey, then resizes it and sets the
        /// localized text, all taken from the step at currentIndex.
        /// </summary>
        void ShowGuideBubble()
        {
            UnityExtensions.PlaySound("", 1175f,50f);
            
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            PlaceHintByKey(cfg._hintPos);
            _hintRect.sizeDelta = cfg._hintRectSize;
            CardDraw.SetText(_msg,UnityExtensions.Localize(cfg._msg),39f);
        } 
        
        void ShowGuideFocus()
        {
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowHint(cfg._hintPos);
        }

        public override void SetGuideState(object value)
        {
            currentGuideId = value as string;
            guideMsgs = UnityExtensions.getCfgs<Ui_GuideMsg>(_guideCfgs,MatchesActiveGuide);
            ShowMeleeGuide();
        }

        public override void SetGuideView(object value)
        {
            currentGuideId = value as string;
            guideMsgs = UnityExtensions.getCfgs<Ui_GuideMsg>(_guideCfgs,IsCurrentGuide2);
            ShowKillGuide();
        }

        public void NextStep()
        {
            // The index is advanced before the bounds check, so the step just finished is never
            // shown again.
            currentIndex++;
            if (currentIndex < guideMsgs.Count)
            {
                ShowGuideDialog();
                return;
            }
            // Past the last step, the guide id is recorded with step value 1 before the guide is
            // hidden.
            GameState.SetGuideStep(currentGuideId, 1);
            HideGuide();
        }

        public void ResetGuide()
        {
            // Adding zero leaves the index where it is, so the current step is checked again and
            // shown rather than advanced.
            currentIndex += 0;
            if (currentIndex < guideMsgs.Count)
            {
                ShowGuideStep();
                return;
            }
            // Unlike NextStep, the end of the list records step value 0 and calls FinishGuide
            // instead of HideGuide.
            GameState.SetGuideStep(currentGuideId, 0);
            FinishGuide();
        }

        protected override void ShowIconMessage()
        {
            _msg.text = "icon";
        }

        void ShowGuideMark()
        {
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowHintAt(cfg._hintPos);
        }
        void ShowGuideDialog()
        {
            // Each dialog variant plays its own sound and passes its own number to
            // CardDraw.SetText, but it reads the same step fields as the others.
            UnityExtensions.PlaySound("真的不再玩玩了吗？", 603f,642f);
            
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowHintOver(cfg._hintPos);
            _hintRect.sizeDelta = cfg._hintRectSize;
            CardDraw.SetText(_msg,UnityExtensions.Localize(cfg._msg),1722f);
        }

        void PositionHintByKeyAlt(string key)
        {
            // Uses the same layout as PositionHintByKey, but with other case keys, object scans,
            // camera calls, z depth and parsing separator.
            switch (key)
            {
                // =======自定义的名字======== //  
                case "tn":
                {
                    Ui_Dungeon ui = Ui_Generic.getUi("Font '") as Ui_Dungeon;
                    _hintRect.position = ui.GetStayNodePosition();
                }
                    break; 
                case "objHint":
                {
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.Instance.LookAt(GameFlow.Context.transform.position);
                }
                    break; 
                case "event":
                {
                    Game_XObj obj = null;
                    // Scans AllObjects for the first non-player object whose IsEventReady is true;
                    // if there is none, neither the hint nor the camera moves.
                    foreach (var temp in Game_XObj.AllObjects)
                    {
                        if(temp==GameFlow.Context) continue;
                        if(!temp.IsEventReady()) continue;
                        obj = temp;
                        break;
                    }

                    if (obj != null)
                    {
                        _hintRect.position = obj.transform.position;
                        Game_CamMgr.GetInstance2().FollowTargetSetter(obj.transform.position);
                    }
                    break; 
                }
                case "":
                {
                    Game_XObj obj = null;
                    // Applies the same nearest-with-CurrentSkill2 rule as the other scans, here
                    // over AllUnits; the first living unit stays chosen unless a nearer one with a
                    // skill follows.
                    foreach (var temp in Game_XObj.AllUnits())
                    {
                        if(temp.IsAlive())
                        {
                            if (obj == null)
                            {
                                obj = temp;
                            }
                            else
                            {
                                if(temp.CurrentSkill2!=null)
                                {
                                    Vector2 old = obj.transform.position - GameFlow.Context.transform.position;
                                    Vector2 cur = temp.transform.position - GameFlow.Context.transform.position;
                                    if (cur.sqrMagnitude<old.sqrMagnitude)
                                    {
                                        obj = temp;
                                    }
                                }
                            }
                        }
                    }

                    if (obj != null)
                    {
                        _hintRect.position = obj.transform.position;
                        Game_CamMgr.GetInstance4().FocusOn(obj.transform.position);
                    }
                    break;
                }
                // =======自定义的名字======== //
                default:
                {
                    hintTargets.TryGetValue(key,out Transform trans);
                    if (trans != null)
                    {
                        var pos = trans.position;
                        pos.z = 459f;
                        _hintRect.position = pos;
                    }
                    else
                    {
                        // Here the key is split on the character '1', so a coordinate key cannot
                        // use that digit inside its numbers without being cut apart.
                        var ss = UnityExtensions.Split2(key, '1');
                        _hintRect.anchoredPosition3D = new Vector3(UnityExtensions.ReadOr<float>(ss,0,137f),UnityExtensions.ReadOr<float>(ss,1,1743f));
                    }
                }
                    break;
            }
        }

        void ShowGuidePopup()
        {
            UnityExtensions.PlaySound("1111", 1781f,1785f);
            
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowHintAt(cfg._hintPos);
            _hintRect.sizeDelta = cfg._hintRectSize;
            CardDraw.SetText(_msg,UnityExtensions.Localize(cfg._msg),179f);
        }

        bool IsGuideEntry(Ui_GuideMsg msg)
        {
            // Same exact-match test as MatchesGuideId; which guide setter uses it is decided
            // elsewhere.
            return msg._guideId == currentGuideId;
        }

        void ShowGuideNote()
        {
            UnityExtensions.PlaySound("", 828f,1881f);
            
            Ui_GuideMsg cfg = guideMsgs[currentIndex];
            ShowHintNear(cfg._hintPos);
            _hintRect.sizeDelta = cfg._hintRectSize;
            CardDraw.SetText(_msg,UnityExtensions.Localize(cfg._msg),1496f);
        } 
        
        void PlaceHintByKey(string key)
        {
            // Called by ShowGuideBubble; it follows the same dispatch pattern as the two methods
            // above, with its own keys and defaults.
            switch (key)
            {
                // =======自定义的名字======== //  
                case "0100":
                {
                    Ui_Dungeon ui = Ui_Generic.FindUi("确定永久放弃这个据点吗？") as Ui_Dungeon;
                    _hintRect.position = ui.GetStayNodePosition2();
                }
                    break; 
                case "DropDownItem":
                {
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetInstance3().FocusOn(GameFlow.Context.transform.position);
                }
                    break; 
                case "all":
                {
                    Game_XObj obj = null;
                    // Takes the first same-team object, other than the player context, that CanAct
                    // reports ready; the camera pans only when one is found.
                    foreach (var temp in Game_XObj.SameTeamObjs())
                    {
                        if(temp==GameFlow.Context) continue;
                        if(!temp.CanAct()) continue;
                        obj = temp;
                        break;
                    }

                    if (obj != null)
                    {
                        _hintRect.position = obj.transform.position;
                        Game_CamMgr.Instance.PanTo(obj.transform.position);
                    }
                    break; 
                }
                case "】将回到城镇待机，确定继续吗？":
                {
                    Game_XObj obj = null;
                    foreach (var temp in Game_XObj.VisibleObjects())
                    {
                        // This case picks among living visible objects, like the other selections.
                        if(temp.IsAlive())
                        {
                            if (obj == null)
                            {
                                obj = temp;
                            }
                            else
                            {
                                // As in the other scans, the distance comparison is skipped for
                                // candidates without CurrentSkill2, so those objects can never
                                // replace the current pick.
                                if(temp.CurrentSkill2!=null)
                                {
                                    Vector2 old = obj.transform.position - GameFlow.Context.transform.position;
                                    Vector2 cur = temp.transform.position - GameFlow.Context.transform.position;
                                    if (cur.sqrMagnitude<old.sqrMagnitude)
                                    {
                                        obj = temp;
                                    }
                                }
                            }
                        }
                    }

                    if (obj != null)
                    {
                        _hintRect.position = obj.transform.position;
                        // This branch only assigns FocusTarget on the camera manager; the hint
                        // itself is moved on the line above.
                        Game_CamMgr.GetInstance4().FocusTarget = obj.transform.position;
                    }
                    break;
                }
                // =======自定义的名字======== //
                default:
                {
                    hintTargets.TryGetValue(key,out Transform trans);
                    if (trans != null)
                    {
                        var pos = trans.position;
                        pos.z = 734f;
                        _hintRect.position = pos;
                    }
                    else
                    {
                        // Uses the DEL control character as the separator, so a key meant as
                        // coordinates must contain that character between x and y, or only x is
                        // parsed.
                        var ss = UnityExtensions.Split2(key, '\u007F');
                        _hintRect.anchoredPosition3D = new Vector3(UnityExtensions.ReadOr<float>(ss,0,1352f),UnityExtensions.ReadOr<float>(ss,1,576f));
                    }
                }
                    break;
            }
        }
    }

}
