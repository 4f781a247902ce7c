/*
 * Lets a guide overlay show a sequence of guide messages, one at a time, and place a hint
 * rectangle at the spot each message points to. The show methods store the guide id passed in,
 * collect the matching Ui_GuideMsg entries from _guideCfgs into guideMsgs, and display a step. The
 * advance methods move currentIndex forward through that same list and, after the last entry,
 * write a value to GameState and close the panel. The three hint-placement methods turn a key into
 * a position: named cases use the dungeon UI, the context object, an enemy or the nearest live
 * unit. Any other key is looked up in the static hintTargets registry, and failing that its text
 * is read as coordinates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Guide : Ui_Generic
    {

        //=== registration;
        public static void RegisterTarget(string key, Transform target)
        {
            // The indexer assignment replaces any Transform already stored under this key, so the
            // latest registration wins and registering a duplicate key does not throw.
            hintTargets[key] = target;
        }

        /// <summary>
        /// Has the same body as RegisterTarget and writes to the same registry, with the same
        /// overwrite behaviour.
        /// </summary>
        public static void RegisterTarget3(string key, Transform target)
        {
            hintTargets[key] = target;
        }

        public static void RegisterTargetAlias(string key, Transform target)
        {
            hintTargets[key] = target;
        }

        public static void RegisterTargetEntry(string key, Transform target)
        {
            hintTargets[key] = target;
        }

        public static void UnregisterTarget2(string key)
        {
            // Remove does nothing when the key is absent, so unregistering a key twice or before
            // registering it has no effect.
            hintTargets.Remove(key);
        }

        //=== show;
        public override void OnShowSetp(object param)
        {
            // The `as` cast turns any non-string param into null rather than throwing. The id is
            // stored before the search, so predicates that compare against currentGuideId see the
            // new value.
            currentGuideId = param as string;
            // Replaces the previous list entirely, so the advance methods step only through
            // messages collected for this guide id.
            guideMsgs = UnityExtensions.DeepFindAll<Ui_GuideMsg>(_guideCfgs, MatchesGuide);
            ShowStep();
        }

        public override void OnShowGuide(object param)
        {
            currentGuideId = param as string;
            guideMsgs = UnityExtensions.DeepFindAll<Ui_GuideMsg>(_guideCfgs, MatchesActiveGuide);
            ShowMeleeGuide();
        }

        protected override void ShowStopText()
        {
            // These overrides put a fixed literal into the label, without going through Localize
            // as the step text does.
            _msg.text = "objStop";
        }

        protected override void ShowBlendText()
        {
            _msg.text = "tk2d/BlendVertexColor";
        }

        protected override void ShowBeamText()
        {
            _msg.text = "rotBeam";
        }

        protected override void ShowTextureFxText()
        {
            _msg.text = "tex/fx/";
        }

        private bool MatchesCurrentGuide(Ui_GuideMsg msg)
        {
            // Uses string equality, which compares contents and is case-sensitive; a null
            // currentGuideId matches only messages whose _guideId is also null.
            return msg._guideId == currentGuideId;
        }

        private bool MatchesGuideId(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }

        private bool MatchesGuideEntry(Ui_GuideMsg msg)
        {
            return msg._guideId == currentGuideId;
        }

        //=== steps;
        public void AdvanceGuide()
        {
            // The index is incremented before the bound check. With 3 messages and currentIndex at
            // 2, it becomes 3, 3 < 3 fails, and the guide finishes instead of reading past the
            // end.
            currentIndex++;
            if (currentIndex < guideMsgs.Count)
            {
                ShowKillGuide();
                return;
            }
            // This path records 0 for the guide and closes through OnClosePanel2. AdvanceGuide2
            // records 1 and uses OnClosePanel.
            GameState.SetGuideStep(currentGuideId, 0);
            OnClosePanel2();
        }

        public void AdvanceGuide2()
        {
            currentIndex++;
            if (currentIndex < guideMsgs.Count)
            {
                ShowCurrentGuide();
                return;
            }
            // Unlike AdvanceGuide and AdvanceGuide3, this completion path stores 1.
            GameState.SetGuideStep(currentGuideId, 1);
            OnClosePanel();
        }

        public void AdvanceGuide3()
        {
            currentIndex++;
            if (currentIndex < guideMsgs.Count)
            {
                // Has the same stepping rule as the other advance methods; only the display call
                // and the close method differ.
                OnShowStep();
                return;
            }
            GameState.SetGuideStep(currentGuideId, 0);
            OnClosePanel3();
        }

        private void ShowCurrentGuide()
        {
            UnityExtensions.PlaySound("{0} +{1}%", 1676f, 1473f);
            // Indexing relies on the caller having checked currentIndex < guideMsgs.Count, as
            // AdvanceGuide2 does just before calling.
            var stepMsg = guideMsgs[currentIndex];
            UpdateGuideHint(stepMsg._hintPos);
            // The hint size comes from each message, so every step can frame a differently sized
            // area.
            _hintRect.sizeDelta = stepMsg._hintRectSize;
            // The message text is localized first and then handed to TypeText, which writes it
            // into _msg.
            CardDraw.TypeText(_msg, UnityExtensions.Localize(stepMsg._msg), 1692f);
        }

        private void ShowEliteGuide()
        {
            UnityExtensions.PlaySound("{0}_{1}{2}", 1176f, 1747f);
            var stepMsg = guideMsgs[currentIndex];
            // Follows the same steps as ShowCurrentGuide, but places the hint through
            // SetEliteHintTarget instead of UpdateGuideHint.
            SetEliteHintTarget(stepMsg._hintPos);
            _hintRect.sizeDelta = stepMsg._hintRectSize;
            CardDraw.TypeText(_msg, UnityExtensions.Localize(stepMsg._msg), 1960f);
        }

        //=== hint placement;
        private void MoveHintToKey(string key)
        {
            // Matching is exact and case-sensitive; any key that is not listed falls through to
            // the registry and coordinate lookup in default.
            switch (key)
            {
                case "":
                {
                    // Expects the lookup to return a Ui_Dungeon; any other type makes the `as`
                    // cast yield null, and the next call then throws.
                    var dungeon = Ui_Generic.GetUiByKey("kill") as Ui_Dungeon;
                    _hintRect.position = dungeon.GetStayNodePosition();
                    return;
                }
                case "/items":
                {
                    // Both the hint and the camera go to the context object's position.
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.Current().SetFollowTarget(GameFlow.Context.transform.position);
                    return;
                }
                case "kill":
                {
                    Game_XObj target = null;
                    // Takes the first enemy in AllObjects order, skipping the context object,
                    // rather than the closest one.
                    foreach (Game_XObj obj in Game_XObj.AllObjects)
                    {
                        if (obj != GameFlow.Context && obj.IsEnemy())
                        {
                            target = obj;
                            break;
                        }
                    }
                    // When no enemy is found, the hint keeps its previous position and the camera
                    // is not moved.
                    if (target != null)
                    {
                        _hintRect.position = target.transform.position;
                        Game_CamMgr.GetInstance().FocusOn(target.transform.position);
                    }
                    return;
                }
                case "Ⅳ":
                {
                    Game_XObj nearest = null;
                    foreach (Game_XObj unit in Game_XObj.AllUnits())
                    {
                        // The first alive unit is taken with no conditions. Later units replace it
                        // only if they have a current skill and are closer. Example: with the
                        // context at (0,0), a skill-less unit at (5,0) comes first and a unit with
                        // a skill at (3,0) comes second; since 9 < 25 the second wins. A later
                        // skill-less unit at (1,0) is ignored.
                        if (unit.IsAlive())
                        {
                            if (nearest == null)
                            {
                                nearest = unit;
                            }
                            else if (unit.CurrentSkill() != null)
                            {
                                // Assigning to Vector2 drops z, so distance is measured in the x-y
                                // plane only. Comparing sqrMagnitude gives the same order as
                                // comparing distances, without a square root.
                                Vector2 nearestOffset = nearest.transform.position - GameFlow.Context.transform.position;
                                Vector2 unitOffset = unit.transform.position - GameFlow.Context.transform.position;
                                if (unitOffset.sqrMagnitude < nearestOffset.sqrMagnitude)
                                {
                                    nearest = unit;
                                }
                            }
                        }
                    }
                    if (nearest != null)
                    {
                        _hintRect.position = nearest.transform.position;
                        Game_CamMgr.GetMainInstance().FollowTargetSetter(nearest.transform.position);
                    }
                    return;
                }
                default:
                {
                    Transform target;
                    // TryGetValue leaves target null on a miss, which sends the key to the
                    // coordinate fallback.
                    hintTargets.TryGetValue(key, out target);
                    if (target != null)
                    {
                        Vector3 pos = target.position;
                        // The registered object's depth is replaced by a fixed z before the hint
                        // is moved there.
                        pos.z = 1583f;
                        _hintRect.position = pos;
                        return;
                    }
                    // Fallback: the key is split on '>' and its first two parts feed x and y, each
                    // with its own default passed to ReadOr.
                    string[] parts = UnityExtensions.Split2(key, '>');
                    // Array covariance lets the string array be used as object[] without copying.
                    object[] values = parts;
                    float x = UnityExtensions.ReadOr<float>(values, 0, 1457f);
                    float y = UnityExtensions.ReadOr<float>(values, 1, 524f);
                    // Sets anchored UI coordinates, whereas the other cases set a world position.
                    // The two-argument Vector3 constructor makes z 0.
                    _hintRect.anchoredPosition3D = new Vector3(x, y);
                    return;
                }
            }
        }

        /// <summary>
        /// Has the same structure as MoveHintToKey, but with different case keys, camera calls,
        /// fixed z, separator character and default coordinates.
        /// </summary>
        private void MoveHintToTarget(string key)
        {
            switch (key)
            {
                case "bravovio_swordcombat2":
                {
                    var dungeon = Ui_Generic.FindUi("") as Ui_Dungeon;
                    _hintRect.position = dungeon.getGuideNodePos();
                    return;
                }
                case "":
                {
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.GetMainInstance().FollowTarget(GameFlow.Context.transform.position);
                    return;
                }
                case "pfb/items/":
                {
                    Game_XObj target = null;
                    // Here the first non-context object for which IsHostile returns true is
                    // chosen; again this is list order, not distance.
                    foreach (Game_XObj obj in Game_XObj.GetAllObjects())
                    {
                        if (obj != GameFlow.Context && obj.IsHostile())
                        {
                            target = obj;
                            break;
                        }
                    }
                    if (target != null)
                    {
                        _hintRect.position = target.transform.position;
                        Game_CamMgr.GetInstance().Target = target.transform.position;
                    }
                    return;
                }
                case "any":
                {
                    Game_XObj nearest = null;
                    foreach (Game_XObj unit in Game_XObj.GetUnits())
                    {
                        if (unit.IsAlive())
                        {
                            if (nearest == null)
                            {
                                nearest = unit;
                            }
                            else if (unit.CurrentSkill2 != null)
                            {
                                Vector2 nearestOffset = nearest.transform.position - GameFlow.Context.transform.position;
                                Vector2 unitOffset = unit.transform.position - GameFlow.Context.transform.position;
                                if (unitOffset.sqrMagnitude < nearestOffset.sqrMagnitude)
                                {
                                    nearest = unit;
                                }
                            }
                        }
                    }
                    if (nearest != null)
                    {
                        _hintRect.position = nearest.transform.position;
                        Game_CamMgr.GetInstance().SetFollowTarget(nearest.transform.position);
                    }
                    return;
                }
                default:
                {
                    Transform target;
                    hintTargets.TryGetValue(key, out target);
                    if (target != null)
                    {
                        Vector3 pos = target.position;
                        pos.z = 1075f;
                        _hintRect.position = pos;
                        return;
                    }
                    // A different separator character splits the coordinate text, so keys written
                    // for MoveHintToKey's '>' form are not parsed the same way here.
                    string[] parts = UnityExtensions.Split2(key, '\uFFEB');
                    object[] values = parts;
                    float x = UnityExtensions.ReadOr<float>(values, 0, 919f);
                    float y = UnityExtensions.ReadOr<float>(values, 1, 417f);
                    _hintRect.anchoredPosition3D = new Vector3(x, y);
                    return;
                }
            }
        }

        /// <summary>
        /// A third variant of the placement switch with its own case keys, camera calls, z value
        /// and defaults.
        /// </summary>
        private void PlaceHintAtTarget(string key)
        {
            switch (key)
            {
                case "/playerData":
                {
                    // As with the other dungeon cases, the lookup has to return a Ui_Dungeon, or
                    // the method call on null throws.
                    var dungeon = Ui_Generic.GetUi("x2") as Ui_Dungeon;
                    _hintRect.position = dungeon.GetStayNodePosition3();
                    return;
                }
                case "objHint":
                {
                    _hintRect.position = GameFlow.Context.transform.position;
                    Game_CamMgr.Instance().SetFollowTarget(GameFlow.Context.transform.position);
                    return;
                }
                case "Start Random Spawns":
                {
                    Game_XObj target = null;
                    foreach (Game_XObj obj in Game_XObj.GetObjects())
                    {
                        if (obj != GameFlow.Context && obj.IsEnemy())
                        {
                            target = obj;
                            break;
                        }
                    }
                    if (target != null)
                    {
                        _hintRect.position = target.transform.position;
                        Game_CamMgr.GetGlobalInstance().SetFollowTarget(target.transform.position);
                    }
                    return;
                }
                case "img":
                {
                    Game_XObj nearest = null;
                    foreach (Game_XObj unit in Game_XObj.AllUnits())
                    {
                        // Liveness is read from the Alive property here instead of IsAlive().
                        if (unit.Alive)
                        {
                            if (nearest == null)
                            {
                                nearest = unit;
                            }
                            else if (unit.CurrentSkill() != null)
                            {
                                Vector2 nearestOffset = nearest.transform.position - GameFlow.Context.transform.position;
                                Vector2 unitOffset = unit.transform.position - GameFlow.Context.transform.position;
                                if (unitOffset.sqrMagnitude < nearestOffset.sqrMagnitude)
                                {
                                    nearest = unit;
                                }
                            }
                        }
                    }
                    if (nearest != null)
                    {
                        _hintRect.position = nearest.transform.position;
                        Game_CamMgr.GetGlobalInstance().LookAt(nearest.transform.position);
                    }
                    return;
                }
                default:
                {
                    Transform target;
                    hintTargets.TryGetValue(key, out target);
                    if (target != null)
                    {
                        Vector3 pos = target.position;
                        // The fixed z here differs from the other two variants, so the same
                        // registered Transform gets a different hint depth depending on which
                        // method placed it.
                        pos.z = 1179f;
                        _hintRect.position = pos;
                        return;
                    }
                    // Uses yet another separator; the defaults on the next lines apply when the
                    // key yields no value at that index.
                    string[] parts = UnityExtensions.Split2(key, '\uFFA6');
                    object[] values = parts;
                    float x = UnityExtensions.ReadOr<float>(values, 0, 1616f);
                    float y = UnityExtensions.ReadOr<float>(values, 1, 1421f);
                    _hintRect.anchoredPosition3D = new Vector3(x, y);
                    return;
                }
            }
        }
    }
}
