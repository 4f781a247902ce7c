/*
 * Places and fills a tutorial hint panel from a list of Ui_GuideMsg steps. The entry overrides
 * take a guide id as their argument, store it in currentGuideId, rebuild guideMsgs from _guideCfgs
 * with a predicate, and then show a step. The Advance and Next methods move currentIndex forward
 * and, after the last step, write a step value for that guide through SaveStore. Each step's
 * _hintPos string is used as a key: LocateHint and LocateHintAlt map fixed keys to a dungeon node,
 * the context object or a chosen Game_XObj; any other key uses a Transform registered in the
 * static hintTargets, or is parsed as coordinates. currentIndex and guideMsgs are shared by all of
 * these methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public partial class Ui_Guide : Ui_Generic
    {
        /// <summary>
        /// Writes through the indexer, so registering a second Transform under the same key
        /// replaces the first instead of adding to it. The numbered variants below store into the
        /// same hintTargets in the same way.
        /// </summary>
        public static void RegisterHintTarget(string key, Transform target)
        {
            hintTargets[key] = target;
        }
        /// <summary>
        /// Like the other step helpers, this reads guideMsgs[currentIndex] and expects currentIndex
        /// to already lie inside guideMsgs.
        /// </summary>
        void PointHintAtCurrent()
        {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PointHintAt(msg._hintPos);
        }
        public override void iiiiiijjiiijjjjjiiiijiiijjjjjjjiiijijjjjiijjjii(object arg)
        {
            // The `as` cast gives null when arg is not a string, so currentGuideId is then null,
            // and only steps whose _guideId is null can match.
            currentGuideId = arg as string;
            // currentGuideId has to be set on the line above, because the predicates in this class
            // compare each message's _guideId against it.
            guideMsgs = GameUtil.jjijjijijiiijjjjjijjjijiijijjjjjiiijjijjjiiijjj<Ui_GuideMsg>(_guideCfgs, MatchesGuideId2);
            ijijjjiijjiijjjiiiiijijijjijjjjijjijiiiijiiijii();
        }
        /// <summary>
        /// The panel is positioned before its size is set, and the localized text is written last,
        /// along with the width value 388.
        /// </summary>
        void ShowCurrentGuideSized()
        {
            GameUtil.PlaySound("notBlankPos", 1745f, 1124f);
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PositionHint(msg._hintPos);
            _hintRect.sizeDelta = msg._hintRectSize;
            StatCalculator.jjjjijijjjjiiijjjjiiijjijiijijjjjjijijjjijiiiii(_msg, GameUtil.Localize(msg._msg), 388f);
        }
        void LocateHint(string key)
        {
            // Fixed keys get special lookups here. Any other key goes to default, which checks the
            // registered targets first and then reads the key as coordinates.
            switch (key)
            {
                case "path":
                    Ui_Dungeon dungeon = Ui_Generic.ijijijiiijjijjjiijijjjijjijjijjjiijiijjiijjiiij("clear") as Ui_Dungeon;
                    _hintRect.position = dungeon.getGuideNodePos();
                    break;
                // An empty key anchors the hint on GameFlow.Context and passes that same position
                // to the Game_CamMgr instance.
                case "":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.ijjijjjiijiijjijjijjiijiijiijijjjijjjiijjjjjijj().ijjjiiiijijijjjiijijiiiiiijjjijiiijjjiiiiijjjji(GameFlow.Context.transform.position);
                    break;
                // Takes the first object in AllObjects, other than the context object, that passes
                // the check. The loop then stops, so list order decides which object is chosen.
                case "create":
                    Game_XObj target = null;
                    foreach (var obj in Game_XObj.AllObjects)
                    {
                        if (obj != GameFlow.Context && obj.iiiiijijiiiijijijiijjiijijjjijijjijiijiijijiji())
                        {
                            target = obj;
                            break;
                        }
                    }
                    // When no object qualifies, _hintRect keeps its previous position and the
                    // camera call is skipped.
                    if (target != null)
                    {
                        _hintRect.position = target.transform.position;
                        Game_CamMgr.ijijjiijjijjjjiiiijiijijjiiiijiijjiiijjiiiijiji().ijjjiiiijijijjjiijijiiiiiijjjijiiijjjiiiiijjjji(target.transform.position);
                    }
                    break;
                // Looks for the live object nearest to GameFlow.Context. The first live object
                // becomes the candidate with no further test; later ones replace it only if
                // CurrentSkill() is non-null and they are closer.
                case "gold":
                    Game_XObj closest = null;
                    foreach (var obj in Game_XObj.iijjjiiijiijijjijiijiijjiiiiiijiijijjjjiijjijjj())
                    {
                        if (obj.IsAlive())
                        {
                            if (closest == null)
                            {
                                closest = obj;
                            }
                            else if (obj.CurrentSkill() != null)
                            {
                                // Vector3 is converted implicitly to Vector2, which drops z, so
                                // distance is measured on the XY plane only.
                                Vector2 closestOffset = closest.transform.position - GameFlow.Context.transform.position;
                                Vector2 offset = obj.transform.position - GameFlow.Context.transform.position;
                                // Compares squared lengths, which avoids a square root. Example: a
                                // candidate offset of (3,4) gives 25 and a new offset of (1,2)
                                // gives 5, so the new object wins.
                                if (offset.sqrMagnitude < closestOffset.sqrMagnitude)
                                {
                                    closest = obj;
                                }
                            }
                        }
                    }
                    if (closest != null)
                    {
                        _hintRect.position = closest.transform.position;
                        Game_CamMgr.GetOrCreateInstance().iiiijijjjjiiijiijiijijjijjjiijjijijjjjijjiijiii(closest.transform.position);
                    }
                    break;
                default:
                    Transform found;
                    hintTargets.TryGetValue(key, out found);
                    // The Unity null comparison also treats a registered Transform that has since
                    // been destroyed as missing, so that key falls through to coordinate parsing.
                    if (found != null)
                    {
                        Vector3 pos = found.position;
                        // z is overwritten with a fixed depth before the world position is
                        // assigned.
                        pos.z = 209;
                        _hintRect.position = pos;
                    }
                    else
                    {
                        // Without a registered target, the key is split on a separator character,
                        // and the first two parts become x and y.
                        string[] parts = GameUtil.Split2(key, '\uFFFA');
                        // This sets anchoredPosition3D, so the values are local UI coordinates,
                        // not the world position used above. The two-argument Vector3 constructor
                        // sets z to 0, and each ReadOr call is given a float for its index.
                        _hintRect.anchoredPosition3D = new Vector3(GameUtil.ReadOr<float>(parts, 0, 1298f), GameUtil.ReadOr<float>(parts, 1, 1262f));
                    }
                    break;
            }
        }
        void ApplyCurrentHint()
        {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            ijijjiiijjjjiiijiiijjjjjijjjiijijjijjjjijjiijji(msg._hintPos);
        }
        /// <summary>
        /// These overrides replace the message text with a fixed literal and do not touch the hint
        /// panel.
        /// </summary>
        protected override void jijjjijijijjiiiiiiiiijijiijjiiijijjjjjjiiiiiiij()
        {
            _msg.text = "kill";
        }
        void LocateCurrentHintAlt()
        {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            LocateHintAlt(msg._hintPos);
        }
        public static void RegisterHintTarget2(string key, Transform target)
        {
            hintTargets[key] = target;
        }
        public static void RegisterHintTarget3(string key, Transform target)
        {
            hintTargets[key] = target;
        }
        protected override void jijijiijjjjjjjijjiijiijijiijjiiiiiiijjiijiiiiii()
        {
            _msg.text = "iconGlow";
        }
        public static void RegisterHintTarget4(string key, Transform target)
        {
            hintTargets[key] = target;
        }
        /// <summary>
        /// Both sides are strings, so == compares their contents, not their references.
        /// </summary>
        bool MatchesGuideId(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }
        public static void RegisterHintTarget5(string key, Transform target)
        {
            hintTargets[key] = target;
        }
        bool MatchesGuideId3(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }
        public static void RegisterHintTarget6(string key, Transform target)
        {
            hintTargets[key] = target;
        }
        bool MatchesGuideId4(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }
        public void AdvanceGuideAlt()
        {
            // Example: with three steps, moving from index 2 to 3 fails the check and takes the
            // finishing branch, so the index stays past the end afterwards.
            currentIndex += 1;
            if (currentIndex < guideMsgs.Count)
            {
                ijjijiijiiiiiijiijjijiijiiijijijiijjjiiijiiijij();
            }
            else
            {
                // The guide's stored step is written as 0 when its steps run out.
                SaveStore.SetGuideStep(currentGuideId, 0);
                jiijjjjijjijjjjjiiijijijjjjijiijjjjiijijjjijjij();
            }
        }
        void LocateHintAlt(string key)
        {
            // Works like LocateHint but uses a different set of fixed keys, object sources, camera
            // accessors, separator and defaults.
            switch (key)
            {
                case "taunt":
                    Ui_Dungeon dungeon = Ui_Generic.ijiijjiijjiijijjiijiijjijijijjijiiiijijijijjiji("tradeValue") as Ui_Dungeon;
                    _hintRect.position = dungeon.GetNodePosition();
                    break;
                case "_desc":
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.jjjjiiijjijjiiijjiiiiijjiijijjiiiijijijjjjiijij.jiiijjiijijiijiijjjijiiijijiiiijiijiijjjjijiiii(GameFlow.Context.transform.position);
                    break;
                case "/":
                    Game_XObj target = null;
                    // Searches OtherTeamObjs2 rather than AllObjects, and stops at the first
                    // object that is not the context and passes the check.
                    foreach (var obj in Game_XObj.OtherTeamObjs2())
                    {
                        if (obj != GameFlow.Context && obj.iijjjjjiiijijiiijijjiiijijiiijjjjijjjiiijiijiij())
                        {
                            target = obj;
                            break;
                        }
                    }
                    if (target != null)
                    {
                        _hintRect.position = target.transform.position;
                        // Here the position is assigned to a member of the camera instance instead
                        // of being passed to a method.
                        Game_CamMgr.GetInstance3().iiiijijjijijjjiijiiijijiiijijjjijjiiiijjijijjjj = target.transform.position;
                    }
                    break;
                case "magic_enchant":
                    Game_XObj closest = null;
                    foreach (var obj in Game_XObj.iijjjiiijiijijjijiijiijjiiiiiijiijijjjjiijjijjj())
                    {
                        // Only objects for which this member is true are considered. After the
                        // first one, a later object must also have a non-null CurrentSkill2 and be
                        // closer to replace it.
                        if (obj.iijijjjjiiiiijjjjjiiijijijijijjjjjiiiiijjiijjij)
                        {
                            if (closest == null)
                            {
                                closest = obj;
                            }
                            else if (obj.CurrentSkill2 != null)
                            {
                                Vector2 closestOffset = closest.transform.position - GameFlow.Context.transform.position;
                                Vector2 offset = obj.transform.position - GameFlow.Context.transform.position;
                                if (offset.sqrMagnitude < closestOffset.sqrMagnitude)
                                {
                                    closest = obj;
                                }
                            }
                        }
                    }
                    if (closest != null)
                    {
                        _hintRect.position = closest.transform.position;
                        Game_CamMgr.GetGlobalInstance().jiiijjiijijiijiijjjijiiijijiiiijiijiijjjjijiiii(closest.transform.position);
                    }
                    break;
                default:
                    Transform found;
                    hintTargets.TryGetValue(key, out found);
                    if (found != null)
                    {
                        Vector3 pos = found.position;
                        // This branch uses its own fixed z depth, which differs from the one in
                        // LocateHint.
                        pos.z = 1676;
                        _hintRect.position = pos;
                    }
                    else
                    {
                        // The separator character and the fallback values here differ from those
                        // in LocateHint, so the same key string can parse differently in the two
                        // methods.
                        string[] parts = GameUtil.Split2(key, '\uFFCA');
                        _hintRect.anchoredPosition3D = new Vector3(GameUtil.ReadOr<float>(parts, 0, 1125f), GameUtil.ReadOr<float>(parts, 1, 131f));
                    }
                    break;
            }
        }
        public override void ijiijiijjiiijiijjjijiiijiiijjiiiiiiijijiiiiiiji(object arg)
        {
            // Same sequence as the other entry overrides: the id is set first, then the list is
            // filtered, then the first step is shown.
            currentGuideId = arg as string;
            guideMsgs = GameUtil.jjijjijijiiijjjjjijjjijiijijjjjjiiijjijjjiiijjj<Ui_GuideMsg>(_guideCfgs, jjjijiiiiijiijijiiiijijjiiiijjjiijjjijjiijiijii);
            ShowCurrentGuide();
        }
        /// <summary>
        /// Each call moves forward exactly one step. Calling it again after the end pushes
        /// currentIndex further past guideMsgs.Count, and the finishing branch runs again.
        /// </summary>
        public void NextGuide()
        {
            currentIndex++;
            if (currentIndex < guideMsgs.Count)
            {
                ShowItemGuide();
            }
            else
            {
                // Writes 0 for this guide's step through SaveStore.
                SaveStore.SetGuideStep(currentGuideId, 0);
                jijjjjjiijjjijjjijjiiiijjjjjjiijijjiijjjjjijiii();
            }
        }
        void ApplyCurrentHint2()
        {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            jiiijiiiiiijjjjijjjjiijiijijiijiiijiijiiijjijii(msg._hintPos);
        }
        void ApplyCurrentHint3()
        {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            iiiijiijjiiijijijiiiiiijijjijjjjijjiijijiijiiji(msg._hintPos);
        }
        public void AdvanceGuideAlt2()
        {
            currentIndex += 1;
            if (currentIndex < guideMsgs.Count)
            {
                iiijiijjijjiijjijjijjjjijijjijjjjjjijjjiijijiii();
            }
            else
            {
                // Unlike AdvanceGuideAlt and NextGuide, this path writes 1 as the guide's step
                // when the steps run out.
                SaveStore.SetGuideStep(currentGuideId, 1);
                jjjjijjiiiijiijjijijjjjjijiiiiiiiijjiijjjijiijj();
            }
        }
        protected override void jjjijijiiiiiiijiiiijiiijijjjijjjjijjijijiijjiiii()
        {
            _msg.text = "cfg file error";
        }
        protected override void jjiiijiiiijjjjiiijijjjijiiiijjjjjijjjjjiiijjjij()
        {
            _msg.text = "技能卡总数超出战技等级，将额外+1行动力消耗";
        }
        void ShowCurrentHint()
        {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            ShowHintForKey(msg._hintPos);
        }
        void PositionCurrentHint()
        {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PositionHint(msg._hintPos);
        }
        /// <summary>
        /// Removes the key, so later lookups for it in the default branches fall through to
        /// coordinate parsing.
        /// </summary>
        public static void UnregisterHintTarget(string key)
        {
            hintTargets.Remove(key);
        }
        /// <summary>
        /// Follows the same sequence as ShowCurrentGuideSized (sound, position, size, then text)
        /// but uses PositionHintByKey and a width of 562. NextGuide calls it for every step after
        /// the first.
        /// </summary>
        void ShowItemGuide()
        {
            GameUtil.PlaySound("tex/items/", 1309f, 435f);
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PositionHintByKey(msg._hintPos);
            _hintRect.sizeDelta = msg._hintRectSize;
            StatCalculator.jjjjijijjjjiiijjjjiiijjijiijijjjjjijijjjijiiiii(_msg, GameUtil.Localize(msg._msg), 562f);
        }
        bool MatchesGuideId5(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }
        /// <summary>
        /// The third entry override. It differs from the other two only in its predicate and in
        /// calling ShowRelicGuide.
        /// </summary>
        public override void ijjjjiiiijiijijijjijjjjiijjjijiiijijiiijjjiiiii(object arg)
        {
            currentGuideId = arg as string;
            guideMsgs = GameUtil.jjijjijijiiijjjjjijjjijiijijjjjjiiijjijjjiiijjj<Ui_GuideMsg>(_guideCfgs, ijijjijiijjjjiiiijiiiijijiijiiiijjjjjjjjjjiiiji);
            ShowRelicGuide();
        }
        protected override void jjjiiijjjjjijjjiijjiiijijjjiiiijijjijjjiijijjjj()
        {
            _msg.text = "wall";
        }
        public static void RegisterHintTarget7(string key, Transform target)
        {
            hintTargets[key] = target;
        }
        public static void UnregisterHintTarget2(string key)
        {
            hintTargets.Remove(key);
        }
    }
}
