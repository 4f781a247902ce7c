/*
 * Moves a guide's hint rectangle onto whatever the current guide step names, and supplies the step
 * list it reads from. OpenGuide and RefreshGuide filter the configured messages by guide id into
 * guideMsgs. The per-step helpers then read guideMsgs[currentIndex] and pass its hint key to a
 * resolver. PointHintAt and MoveHintToTarget resolve a key in the same order: a few special keys
 * aim at a dungeon node, the context object, an ally or the nearest enemy; then a Transform from
 * the static hintTargets registry; and last a position parsed from the key text. That registry is
 * shared across instances through the static register and unregister methods.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;
using Sirenix.OdinInspector;

using SoulsGame;


namespace SoulsGame {
    public partial class Ui_Guide : Ui_Generic{

        /// <summary>
        /// Checks run top to bottom and each matching branch returns, so a special key never
        /// reaches the registry lookup or the parsed fallback.
        /// </summary>
        void PointHintAt(string hintKey) {
            if(hintKey == "objKill"){
                Ui_Dungeon dungeon = Ui_Generic.FindUi("runDate") as Ui_Dungeon;
                _hintRect.position = dungeon.GetNextNodePosition();
                return;
            }
            if(hintKey == ""){
                _hintRect.position = GameFlow.Context.transform.position;
                Game_CamMgr.Instance().LookAt(GameFlow.Context.transform.position);
                return;
            }
            if(hintKey == ""){
                Game_XObj ally = null;
                // Takes the first hintable same-team object other than the context in enumeration
                // order, not the closest; if none qualifies, neither the hint nor the camera
                // moves.
                foreach (Game_XObj obj in Game_XObj.SameTeamObjs()){
                    if((obj != GameFlow.Context) && obj.IsHintable()){
                        ally = obj;
                        break;
                    }
                }
                if(ally != null){
                    _hintRect.position = ally.transform.position;
                    Game_CamMgr.Main.FocusOn(ally.transform.position);
                }
                return;
            }
            if(hintKey == "."){
                Game_XObj nearest = null;
                // The first active target is taken unconditionally, and later targets replace it
                // only if they have a current skill and are closer. With the context at (0,0) and
                // a first target at (3,4) (squared distance 25), a later target at (1,1) with a
                // skill (squared distance 2) wins.
                foreach (Game_XObj obj in Game_XObj.OtherTeamObjs){
                    if(obj.IsActiveTarget){
                        if(nearest == null){
                            nearest = obj;
                        }else if(obj.CurrentSkill() != null){
                            // Converting to Vector2 drops z, so distance is measured in the x/y
                            // plane only, and squared lengths avoid a square root without changing
                            // the ordering.
                            Vector2 nearestOffset = nearest.transform.position - GameFlow.Context.transform.position;
                            Vector2 offset = obj.transform.position - GameFlow.Context.transform.position;
                            if(offset.sqrMagnitude < nearestOffset.sqrMagnitude){
                                nearest = obj;
                            }
                        }
                    }
                }
                if(nearest != null){
                    _hintRect.position = nearest.transform.position;
                    Game_CamMgr.GetInstance().MoveTo(nearest.transform.position);
                }
                return;
            }
            // TryGetValue leaves registered null on a miss, and a destroyed Transform also
            // compares equal to null under Unity's overloaded equality, so both cases fall through
            // to parsing.
            UnityEngine.Transform registered;
            hintTargets.TryGetValue(hintKey, out registered);
            if(registered != null){
                UnityEngine.Vector3 registeredPos = registered.position;
                // Only z is overwritten; x and y follow the registered Transform.
                registeredPos.z = 838;
                _hintRect.position = registeredPos;
                return;
            }
            // The key is split on a separator character, and its first two parts feed x and y of
            // the anchored position, each with a fallback number passed to the helper.
            string[] parts = UnityExtensions.Split2(hintKey, '\u001C');
            _hintRect.anchoredPosition3D = new Vector3(UnityExtensions.ReadOr<float>(parts, 0, 1464f), UnityExtensions.ReadOr<float>(parts, 1, 920f));
            return;
        }
        public override void OpenGuide(object param){
            // The id must be stored before filtering because the lambda reads the field. A param
            // that is not a string yields null and keeps only configs whose id is null.
            currentGuideId = param as string;
            guideMsgs = _guideCfgs.Where(v=>v._guideId == currentGuideId).ToList();
            BeginGuide();
        }
        void SetHintFromCurrent() {
            // Indexing assumes currentIndex is within guideMsgs; an empty filtered list throws
            // here, as it does in the other per-step helpers.
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PositionHintByKeyAlt(msg._hintPos);
        }
        void ShowCurrentMessage() {
            // Positions and sizes the hint before typing the localized text into _msg, so the
            // rectangle is in place when the text starts.
            UnityExtensions.PlaySound("clear", 185f, 1055f);
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PositionHintByKey(msg._hintPos);
            _hintRect.sizeDelta = msg._hintRectSize;
            CardDraw.TypeText(_msg, UnityExtensions.Localize(msg._msg), 1710f);
        }


        public static void RegisterTarget2(string key, Transform target) {
            // The indexer overwrites any Transform already stored under the same key.
            hintTargets[key] = target;
        }


        bool MatchesGuideId5(Ui_GuideMsg msg) {
            return msg._guideId == currentGuideId;
        }


        public static void UnregisterTarget3(string key) {
            // Removing a key that was never registered does nothing.
            hintTargets.Remove(key);
        }


        void SnapHintToCurrent() {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PointHintAt(msg._hintPos);
        }
        protected override void ApplyMessageTemplate() {
            _msg.text = "{0}_{1}";
        }


        void PlaceHintAtCurrent() {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            ShowHintForKey(msg._hintPos);
        }
        void MoveHintToTarget(string hintKey) {
            switch(hintKey) {
                case "fixedSkillData":
                        Ui_Dungeon dungeon = Ui_Generic.GetUi("guide_1") as Ui_Dungeon;
                        _hintRect.position = dungeon.GetNextNodePosition();
                        break;
                case "test":
                        _hintRect.position = GameFlow.Context.transform.position;
                        Game_CamMgr.Main.FollowTargetSetter(GameFlow.Context.transform.position);
                        break;
                case "audio/snd/":
                        Game_XObj readyObj = null;
                        // As in PointHintAt, the first ready object other than the context is
                        // chosen, not the nearest one.
                        foreach (Game_XObj obj in Game_XObj.AllObjs()){
                            if(obj != GameFlow.Context && obj.HintReady){
                                readyObj = obj;
                                break;
                            }
                        }
                        if(readyObj != null){
                            _hintRect.position = readyObj.transform.position;
                            Game_CamMgr.GetSharedInstance().PanTo(readyObj.transform.position);
                        }
                        break;
                case "":
                        Game_XObj nearest = null;
                        // Same nearest-target rule as PointHintAt, but filtered by IsAlive and
                        // compared only when CurrentSkill2 is set.
                        foreach (Game_XObj obj in Game_XObj.EnemyObjs()){
                            if(obj.IsAlive()){
                                if(nearest == null){
                                    nearest = obj;
                                }else if(obj.CurrentSkill2 != null){
                                    Vector2 nearestOffset = nearest.transform.position - GameFlow.Context.transform.position;
                                    Vector2 offset = obj.transform.position - GameFlow.Context.transform.position;
                                    if(offset.sqrMagnitude < nearestOffset.sqrMagnitude){
                                        nearest = obj;
                                    }
                                }
                            }
                        }
                        if(nearest != null){
                            _hintRect.position = nearest.transform.position;
                            Game_CamMgr.Main.LookAt(nearest.transform.position);
                        }
                        break;
                default:
                        UnityEngine.Transform registered;
                        hintTargets.TryGetValue(hintKey, out registered);
                        if(registered != null){
                            UnityEngine.Vector3 registeredPos = registered.position;
                            // The registry path here forces a different z than PointHintAt does,
                            // so the two resolvers place registered targets at different depths.
                            registeredPos.z = 1794;
                            _hintRect.position = registeredPos;
                        }else{
                            string[] parts = UnityExtensions.Split2(hintKey, '\uFF94');
                            _hintRect.anchoredPosition3D = new Vector3(UnityExtensions.ReadOr<float>(parts, 0, 1123f), UnityExtensions.ReadOr<float>(parts, 1, 723f));
                        }
                        break;
            }
        }
        void ApplyCurrentHint() {
            Ui_GuideMsg msg = guideMsgs[currentIndex];
            PositionHintByKeyAlt(msg._hintPos);
        }
        public override void RefreshGuide(object param){
            currentGuideId = param as string;
            // Identical filtering to OpenGuide; the only difference is that it hands off to
            // ResumeGuide instead of BeginGuide.
            guideMsgs = _guideCfgs.Where(v=>v._guideId == currentGuideId).ToList();
            ResumeGuide();
        }
    };
};
