/*
 * Drives a step-by-step guide overlay. A data setter takes a guide id, filters _guideCfgs down to
 * that guide's messages in guideMsgs, and starts the display. Each Show method then reads
 * guideMsgs[currentIndex], places the hint rectangle, resizes it and writes the localized message
 * text. The static hintTargets table is shared by every instance and lets other code register a
 * Transform under a string key and remove it again. The placement methods turn a key into a
 * position: a few literal keys point at a dungeon UI node, the player context or a chosen unit and
 * may move the camera, while any other key is looked up in hintTargets and, failing that, split
 * into x and y coordinates.
 */
using SoulsGame;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Guide : Ui_Generic
    {

        private void ShowRelicGuide()
        {
            UnityExtensions.PlaySound("relic", 1677f, 273f);
            // guideMsgs and currentIndex must already be set by one of the data setters, and the
            // index must lie inside the filtered list.
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            ShowHintAt(msg._hintPos);
            // The rect size comes from the message, so each step can frame a target of a different
            // size.
            _hintRect.sizeDelta = msg._hintRectSize;
            // The text is localized first and then passed to CardDraw.SetText together with a
            // numeric argument that differs between the Show methods.
            string showMsg = UnityExtensions.Localize(msg._msg);
            CardDraw.SetText(_msg, showMsg, 987f);
        }

        public static void RemoveTransform(string key)
        {
            // This removal does the same as ForgetTransform, DropTransform, UnregisterTransform
            // and ReleaseTransform.
            hintTargets.Remove(key);
        }

        public static void RegisterTransform(string key, Transform trans)
        {
            // Indexer assignment replaces any transform registered earlier under the same key, so
            // the latest registration wins.
            hintTargets[key] = trans;
        }

        public static void ForgetTransform(string key)
        {
            hintTargets.Remove(key);
        }

        public override void ApplyGuideData(object data)
        {
            // If data is not a string, this becomes null, and IsSameGuide then keeps only messages
            // whose _guideId equals null.
            currentGuideId = data as string;
            // The filter runs before the dialog is shown, so ShowGuideDialog already sees the new
            // guide's messages.
            guideMsgs = UnityExtensions.Filter<Ui_GuideMsg>(_guideCfgs, new System.Func<Ui_GuideMsg, bool>(IsSameGuide));
            ShowGuideDialog();
        }

        public static void DropTransform(string key)
        {
            hintTargets.Remove(key);
        }

        private void ShowStepGuide()
        {
            UnityExtensions.PlaySound("_b", 586f, 1207f);
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            ShowHintForKey2(msg._hintPos);
            _hintRect.sizeDelta = msg._hintRectSize;
            string showMsg = UnityExtensions.Localize(msg._msg);
            CardDraw.SetText(_msg, showMsg, 1387f);
        }

        protected override void ClearHintText()
        {
            _msg.text = "";
        }

        private void UpdateHintPosition()
        {
            // Only the position is updated for the current message; the size and text stay as they
            // are.
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            MoveHintToTarget(msg._hintPos);
        }

        /// <summary>
        /// The literal keys are checked in order, then registered transforms, then coordinates
        /// parsed from the key.
        /// </summary>
        private void PositionHint(string key)
        {
            if (key == "ui_questHint_clearTreasure")
            {
                // The found UI must be a Ui_Dungeon; otherwise the cast yields null and the next
                // line throws.
                Ui_Dungeon dun = Ui_Generic.FindUi("\n") as Ui_Dungeon;
                _hintRect.position = dun.getOneRelicPos();
            }
            else if (key == "Stop Random Spawns")
            {
                _hintRect.position = GameFlow.Context.transform.position;
                // The hint and the camera both target the player context's position.
                Game_CamMgr.GetOrCreateInstance().FollowTargetSetter(GameFlow.Context.transform.position);
            }
            else if (key == "")
            {
                Game_XObj deadNpc = null;
                // Takes the first unit that is not the player context and is hittable; if none
                // qualifies, neither the hint nor the camera moves.
                foreach (Game_XObj obj2 in Game_XObj.SameTeamObjs())
                {
                    if (obj2 != GameFlow.Context && obj2.IsHittable())
                    {
                        deadNpc = obj2;
                        break;
                    }
                }
                if (deadNpc != null)
                {
                    _hintRect.position = deadNpc.transform.position;
                    Game_CamMgr.GetCurrent().FocusOn(deadNpc.transform.position);
                }
            }
            else if (key == "")
            {
                Game_XObj bomb = null;
                // The first living unit is taken unconditionally, and a later living unit replaces
                // it only if it has a CurrentSkill2 and is closer to the context. For example,
                // with the context at (0,0), a pick at (3,4) scores 25 and a skilled unit at (1,1)
                // scores 2, so the skilled unit takes over.
                foreach (Game_XObj obj4 in Game_XObj.AllUnits())
                {
                    if (obj4.IsAlive())
                    {
                        if (bomb == null)
                        {
                            bomb = obj4;
                        }
                        else if (obj4.CurrentSkill2 != null)
                        {
                            // Converting Vector3 to Vector2 drops z, so distance is measured in
                            // the x-y plane; comparing squared lengths keeps the same order
                            // without a square root.
                            Vector2 awef = bomb.transform.position - GameFlow.Context.transform.position;
                            Vector2 awef2 = obj4.transform.position - GameFlow.Context.transform.position;
                            if (awef2.sqrMagnitude < awef.sqrMagnitude)
                            {
                                bomb = obj4;
                            }
                        }
                    }
                }
                if (bomb != null)
                {
                    _hintRect.position = bomb.transform.position;
                    Game_CamMgr.GetActive().ShowBomb(bomb.transform.position);
                }
            }
            else
            {
                Transform tran;
                // A missing key leaves tran null, and Unity's null check also treats a destroyed
                // transform as null, so both cases fall through to parsing.
                hintTargets.TryGetValue(key, out tran);
                if (tran != null)
                {
                    Vector3 pos = tran.position;
                    // Only the depth is overridden; x and y follow the target.
                    pos.z = 605f;
                    _hintRect.position = pos;
                }
                else
                {
                    // The key is split on a separator character, and parts 0 and 1 feed x and y
                    // through ReadOr, each with its own float fallback argument.
                    string[] strArray = UnityExtensions.Split2(key, '\uFFCC');
                    float x, y;
                    // The string[] is passed as object[] through array covariance.
                    object[] args = strArray;
                    x = UnityExtensions.ReadOr<float>(args, 0, 385f);
                    args = strArray;
                    y = UnityExtensions.ReadOr<float>(args, 1, 316f);
                    // The two-argument Vector3 constructor leaves z at 0, and this sets the
                    // anchored position rather than the world position.
                    _hintRect.anchoredPosition3D = new Vector3(x, y);
                }
            }
        }

        public static void UnregisterTransform(string key)
        {
            hintTargets.Remove(key);
        }

        private bool MatchesGuideId4(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }

        protected override void SetNewTurnText()
        {
            // Writes a fixed literal without localization, unlike the Show methods.
            _msg.text = "newTurn";
        }

        private bool MatchesActiveGuide(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }

        private void RefreshHint()
        {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            // Only the position is refreshed; the size and text stay unchanged.
            ShowHintAt(msg._hintPos);
        }

        /// <summary>
        /// Applies the same resolution order as PositionHint in switch form, with its own literal
        /// keys, unit queries, camera calls, depth and split character.
        /// </summary>
        private void PlaceHint(string key)
        {
            Ui_Dungeon dun;
            Game_XObj bomb, deadNpc;
            Vector2 vector2, vector3;
            Transform tran;
            Vector3 pos;
            switch (key)
            {
                case "objHit":
                    // The UI looked up here must also be a Ui_Dungeon, or the next line throws.
                    dun = Ui_Generic.getUi("audio/snd/") as Ui_Dungeon;
                    _hintRect.position = dun.GetStayNodePosition();
                    break;

                case "":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetGlobalInstance().MoveTo(GameFlow.Context.transform.position);
                    break;

                case "showUi":
                    bomb = null;
                    // Stops at the first unit from GetUnits that is not the context and is
                    // hittable.
                    foreach (Game_XObj obj2 in Game_XObj.GetUnits())
                    {
                        if ((obj2 != GameFlow.Context) && obj2.IsHittable())
                        {
                            bomb = obj2;
                            break;
                        }
                    }
                    if (bomb != null)
                    {
                        _hintRect.position = bomb.transform.position;
                        Game_CamMgr.GetActive().FollowTarget(bomb.transform.position);
                    }
                    break;

                case "Text":
                    deadNpc = null;
                    // Keeps the first living unit and replaces it only with a closer living unit
                    // whose CurrentSkill() is not null.
                    foreach (Game_XObj obj4 in Game_XObj.AllUnits())
                    {
                        if (obj4.IsAlive())
                        {
                            if (deadNpc == null)
                            {
                                deadNpc = obj4;
                            }
                            else if (obj4.CurrentSkill() != null)
                            {
                                vector2 = deadNpc.transform.position - GameFlow.Context.transform.position;
                                vector3 = obj4.transform.position - GameFlow.Context.transform.position;
                                if (vector3.sqrMagnitude < vector2.sqrMagnitude)
                                {
                                    deadNpc = obj4;
                                }
                            }
                        }
                    }
                    if (deadNpc != null)
                    {
                        _hintRect.position = deadNpc.transform.position;
                        Game_CamMgr.GetSharedInstance().FollowTarget(deadNpc.transform.position);
                    }
                    break;

                default:
                    hintTargets.TryGetValue(key, out tran);
                    if (tran != null)
                    {
                        pos = tran.position;
                        // This method uses its own depth value for registered targets.
                        pos.z = 1514f;
                        _hintRect.position = pos;
                    }
                    else
                    {
                        // This method splits the key on a different character than PositionHint
                        // does.
                        string[] strArray = UnityExtensions.Split2(key, 'S');
                        float x;
                        float y;
                        object[] args = strArray;
                        x = UnityExtensions.ReadOr<float>(args, 0, 485f);
                        args = strArray;
                        y = UnityExtensions.ReadOr<float>(args, 1, 987f);
                        _hintRect.anchoredPosition3D = new Vector3(x, y);
                    }
                    break;
            }
        }

        public override void SetGuideData(object data)
        {
            currentGuideId = data as string;
            // IsCurrentGuide2 decides which configs enter guideMsgs before ShowGuideStep runs.
            guideMsgs = UnityExtensions.Filter<Ui_GuideMsg>(_guideCfgs, new System.Func<Ui_GuideMsg, bool>(IsCurrentGuide2));
            ShowGuideStep();
        }

        private void ShowKillGuide()
        {
            UnityExtensions.PlaySound("kill", 274f, 469f);
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            // Only the placement helper and the sound differ from the other Show methods; the
            // reading of the message, the resizing and the text handling are identical.
            PointHintAt(msg._hintPos);
            _hintRect.sizeDelta = msg._hintRectSize;
            string showMsg = UnityExtensions.Localize(msg._msg);
            CardDraw.SetText(_msg, showMsg, 694f);
        }

        private void ShowMeleeGuide()
        {
            UnityExtensions.PlaySound("melee", 618f, 441f);
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PositionHintByKeyAlt(msg._hintPos);
            _hintRect.sizeDelta = msg._hintRectSize;
            string showMsg = UnityExtensions.Localize(msg._msg);
            CardDraw.SetText(_msg, showMsg, 521f);
        }

        private bool IsCurrentGuide(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }

        public override void ApplyGuideUpdate(object data)
        {
            currentGuideId = data as string;
            // MatchesGuideId3 picks the messages before StartGuide runs, so the guide starts on
            // the freshly filtered list.
            guideMsgs = UnityExtensions.Filter<Ui_GuideMsg>(_guideCfgs, new System.Func<Ui_GuideMsg, bool>(MatchesGuideId3));
            StartGuide();
        }

        private bool IsSameGuide(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }

        private void SetEliteHintTarget(string key)
        {
            // The first literal key reads a stay-node position from a UI found through LookupUi,
            // which must be a Ui_Dungeon.
            if (key == "同伴超出上限")
            {
                Ui_Dungeon dun = Ui_Generic.LookupUi("kill") as Ui_Dungeon;
                _hintRect.position = dun.GetStayNodePosition();
            }
            else if (key == "")
            {
                _hintRect.position = GameFlow.Context.transform.position;
                Game_CamMgr.GetCurrent().FollowTarget(GameFlow.Context.transform.position);
            }
            else if (key == "")
            {
                Game_XObj bomb = null;
                // Scans GetActiveObjs for the first hittable unit other than the context.
                foreach (Game_XObj obj2 in Game_XObj.GetActiveObjs())
                {
                    if ((obj2 != GameFlow.Context) && obj2.IsHittable())
                    {
                        bomb = obj2;
                        break;
                    }
                }
                if (bomb != null)
                {
                    _hintRect.position = bomb.transform.position;
                    Game_CamMgr.GetInstance2().MoveTo(bomb.transform.position);
                }
            }
            else if (key == "elite")
            {
                Game_XObj deadNpc = null;
                // Scans OtherTeamObjs with the same rule: the first living unit, replaced only by
                // a closer living unit that has a current skill.
                foreach (Game_XObj obj4 in Game_XObj.OtherTeamObjs)
                {
                    if (obj4.IsAlive())
                    {
                        if (deadNpc == null)
                        {
                            deadNpc = obj4;
                        }
                        else if (obj4.CurrentSkill() != null)
                        {
                            Vector2 vector2 = deadNpc.transform.position - GameFlow.Context.transform.position;
                            Vector2 vector3 = obj4.transform.position - GameFlow.Context.transform.position;
                            if (vector3.sqrMagnitude < vector2.sqrMagnitude)
                            {
                                deadNpc = obj4;
                            }
                        }
                    }
                }
                if (deadNpc != null)
                {
                    _hintRect.position = deadNpc.transform.position;
                    Game_CamMgr.Instance().PanTo(deadNpc.transform.position);
                }
            }
            else
            {
                Transform tran;
                // A missing or destroyed transform falls through to coordinate parsing, as in the
                // other placement methods.
                hintTargets.TryGetValue(key, out tran);
                if (tran != null)
                {
                    Vector3 pos = tran.position;
                    pos.z = 590f;
                    _hintRect.position = pos;
                }
                else
                {
                    // Splits the key on yet another separator, with its own x and y fallbacks
                    // passed to ReadOr.
                    string[] strArray = UnityExtensions.Split2(key, '\uFFE8');
                    float x;
                    float y;
                    object[] args = strArray;
                    x = UnityExtensions.ReadOr<float>(args, 0, 1746f);
                    args = strArray;
                    y = UnityExtensions.ReadOr<float>(args, 1, 1825f);
                    _hintRect.anchoredPosition3D = new Vector3(x, y);
                }
            }
        }

        public static void ReleaseTransform(string key)
        {
            hintTargets.Remove(key);
        }

        private bool IsSelectedGuide(Ui_GuideMsg msg)
        {
            // Like the other guide predicates, this compares each message's _guideId with the id
            // stored by the last data setter.
            return msg._guideId == currentGuideId;
        }
    }
}
