/*
 * Base for skill behaviours: subclasses supply the tag, state check, cast check and cast
 * coroutine, and this class adds shared helpers that pick a target, shake the camera and animate
 * the caster's body. targetChoose reads range, blocking and cast-type settings from the skill
 * instance, builds a line-of-sight filter and an optional sort, and passes them to
 * CardDraw.FindTarget. camShake and BuildCastRoutine act only when the timePt passed in equals
 * entry 0 of their string array, so a subclass can call both at several time points and only the
 * matching ones fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using SoulsGame;

namespace SoulsGame
{
    public abstract class Game_XSkill : MonoBehaviour
    {
        /// <summary>
        /// String tags shared by skills; casterState and TagCastSkill hold the same value "cast".
        /// </summary>
        public const string casterState = "cast";
        public const string TagObjEnter = "objEnter";
        public const string objAction = "objAction";
        public const string objStop = "objStop";
        public const string TagObjMove = "objMove";
        public const string TagObjHit = "objHit";
        public const string TagObjKill = "objKill";
        public const string posSelf = "posSelf";
        public const string posTarget = "posTarget";
        public const string TagPosEvt = "posEvt";
        public const string posRand = "posRand";
        public const string TagMelee = "melee";
        public const string TagRange = "range";
        public const string typeBuff = "buff";
        public const string typeSummon = "summon";
        public const string timePtStart = "start";
        public const string TagCastSkill = "cast";
        public const string TagCastHit = "castHit";

        public abstract string defTag();
        public abstract bool isStateSkill(Game_XSkill_Inst skillInst);

        /// <summary>
        /// Returns object, as targetChoose does, so a result can be a Game_XObj or null.
        /// </summary>
        public abstract object canCast(Game_XSkill_Inst skillInst, bool useHp, Vector3 ctrlDir);

        /// <summary>
        /// Returns IEnumerator like BuildCastRoutine, so an implementation can yield waits during
        /// the cast.
        /// </summary>
        public abstract IEnumerator coCast(Game_XSkill_Inst skillInst, 
                                           object skillTarget, Vector3 ctrlDir, object evt);

        /// <summary>
        /// Picks one target for the skill, or returns null when the search finds nothing.
        /// </summary>
        public object targetChoose( Game_XSkill_Inst skillInst, Vector3 ctrlDir)
        {
            Game_XObj checkCaster = skillInst.rCaster;
            // A current aim-able target wins before any setting is read, so even an "aimSelf" cast
            // returns it rather than the caster.
            if (checkCaster.Target != null && checkCaster.Target.isTargetAimAble)
            {
                return checkCaster.Target;
            }

            Vector3 selfPos = checkCaster.getTrans().position;
            float rangeMin = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.rangeMin, -1f);
            float range = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.range, 1600f);

            // Charge skills search four times as far, so the default 1600 becomes 6400.
            if (skillInst.rSkillType.Contains("charge"))
            {
                range *= 4;
            }

            string passBlock = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.passBlock, "");
            // Layer bits that block sight: bit 0 unless passBlock contains "wall", bit 30 unless
            // it contains "abyss"; it is 0 only when both are named.
            int blockBit = 0; 
            if (!passBlock.Contains("wall"))
            { 
                blockBit |= 1;
            }
            if (!passBlock.Contains("abyss"))
            { 
                blockBit |= 1 << 30;
            }

            LayerKind team_0 = (LayerKind)checkCaster.getTrans().gameObject.layer;

            // Entry 1 of rCastTypeData picks the team, or the caster itself, and can carry a sort
            // type.
            string castTypeData = UnityExtensions.ReadOr<string>(skillInst.rCastTypeData, 1, "");
            int checkBit = 0;
		    if (castTypeData == "aimSelf")
		    {
                return checkCaster;
		    }
		    else if (castTypeData.Contains("Ally"))
            {
                // Ally casts search the caster's own side and other casts the opposite side,
                // whichever of Team or team_1 the caster's layer is.
                checkBit |= (team_0 == LayerKind.Team) ? 
                        LayerUtil.ToLayerMask(LayerKind.Team) : LayerUtil.ToLayerMask(LayerKind.team_1);
            }
		    else
		    {
                checkBit |= (team_0 == LayerKind.Team) ? 
                        LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
            }

            Func<Game_XObj, bool> checkRule = null;
            if (blockBit != 0)
            {
                // Rejects the caster, and any candidate where a linecast from the caster hits a
                // blocking collider not tagged "crushAble"; crushAble hits do not block.
                checkRule = (checkOne) => {
                    if (checkOne == checkCaster)
                    { 
                        return false;
                    }

                    RaycastHit2D[] checkList = Physics2D.LinecastAll(selfPos, checkOne.transform.position, blockBit);
                    foreach (RaycastHit2D checkHit in checkList)
                    {
                        if (checkHit.collider.tag != "crushAble")
                        {
                            return false;
                        }
                    }
                    return true;
                };
            }
            else
            {
                // With nothing blocking, only the caster is excluded.
                checkRule = (checkOne) => {
                    return checkOne != checkCaster;
                };
            }

            string sortType = UnityExtensions.SubstringAfter(castTypeData, ':');
            // An empty sort type becomes "rand", which matches no case below and leaves sortRule
            // null.
            if (UnityExtensions.IsEmpty(sortType))
            {
                sortType = "rand";
            }
            // A leading '!' reverses the order: "!pos" sorts farthest first, "pos" nearest first.
            bool isMaxSort = sortType[0] == '!';
            if (isMaxSort)
            {
                sortType = sortType.Substring(1);
            }
            Func<Game_XObj, Game_XObj, int> sortRule = null;
            switch(sortType)
            { 
            case "pos":
            {
                sortRule = (l, r) => {
                    // Compares squared 2D distances from the caster, ignoring z.
                    float dirLen_L = ((Vector2)(l.transform.position - selfPos)).sqrMagnitude;
                    float dirLen_R = ((Vector2)(r.transform.position - selfPos)).sqrMagnitude;

                    if (isMaxSort)
                    { 
                        return (dirLen_L <= dirLen_R) ? 1 : -1;
                    }
                    else
                    { 
                        return (dirLen_L >= dirLen_R) ? 1 : -1;
                    }
                };
                break;
            }
            case "angle":
            {
                sortRule = (l, r) => {
                    // Compares each candidate's angle from ctrlDir, so with no '!' the one closest
                    // to the control direction comes first.
                    float eulAngle_L = Vector2.Angle(l.transform.position - selfPos, ctrlDir);
                    float eulAngle_R = Vector2.Angle(r.transform.position - selfPos, ctrlDir);

                    if (isMaxSort)
                    { 
                        return (eulAngle_L <= eulAngle_R) ? 1 : -1;
                    }
                    else
                    { 
                        return (eulAngle_L >= eulAngle_R) ? 1 : -1;
                    }
                };
                break;
            }
            }

            (Game_XObj, Vector3) chooseOnePoint = CardDraw.FindTarget(selfPos, (rangeMin, range), checkBit, checkRule, sortRule);

            if (chooseOnePoint.Item1 == null)
            {
                return null;
            }

            return chooseOnePoint.Item1;
        }

        /// <summary>
        /// Shakes the camera when timePt matches entry 0 of rCamShakeData; a null array skips it.
        /// </summary>
        protected void camShake(Game_XSkill_Inst skillInst, string timePt)
        {
            string[] camShakeData = skillInst.rCamShakeData;
            if (camShakeData == null)
            {
                return;
            }

            if (timePt != camShakeData[0])
            {
                return;
            }

            // Entries 1 to 3 give horizontal force, vertical force and frame count, defaulting to
            // 8, 1 and 18; hitShake takes the vertical force first.
            float horiForce = UnityExtensions.ReadOr<float>(camShakeData, 1, 8f);
            float vertForce = UnityExtensions.ReadOr<float>(camShakeData, 2, 1f);
            int frame = UnityExtensions.ReadOr<int>(camShakeData, 3, 18);

            Game_CamMgr.Ins.hitShake(vertForce, horiForce, frame);
        }

        /// <summary>
        /// Plays a tween on the caster's skillHitPoint when timePt matches entry 0 of rAniData, and
        /// can make the caster non-collidable while it runs.
        /// </summary>
        protected IEnumerator BuildCastRoutine(Game_XSkill_Inst skillInst, 
                                        string timePt, Vector3 ctrlDir)
        {
            string[] imgData = skillInst.rAniData;
            // At least four entries are needed: time point, "async" flag, "col" flag and animation
            // type; time (entry 4) and the type's parameter (entry 5) are optional.
            if (imgData == null || imgData.Length < 4)
            {
                yield break;
            }

            if (timePt != imgData[0])
            {
                yield break;
            }

            Game_XObj checkCaster = skillInst.rCaster;
            // A frozen caster gets no animation and its hitbox is left as it is.
            if (checkCaster.IsFrozen)
            {
                yield break;
            }
            Transform imgTrans = checkCaster.skillHitPoint;

		    bool isAsync = UnityExtensions.ReadOr<string>(imgData, 1, "async") == "async";
		    bool colAble = UnityExtensions.ReadOr<string>(imgData, 2, "col") == "col";

            string aniType = UnityExtensions.ReadOr<string>(imgData, 3, "");
		    float time = UnityExtensions.ReadOr<float>(imgData, 4, 0.1f);

            switch(aniType)
            {
            case "jump":
            // Unknown types fall through to the jump animation.
            default:
	        {
                Vector3 casterPos = checkCaster.transform.position;
                // Spawns the fall effect at the caster's feet when the jump starts.
                UnityExtensions.Spawn<Game_Fx>(Cfg_BasePfb.Inst.Effects._roleFallGround.loaded, casterPos).Init(null);
                float height = UnityExtensions.ReadOr<float>(imgData, 5, 160f);

                // Raises the body to height (default 160) and passes its local y to updateShadow
                // each frame, resetting it to 0 at the end.
                imgTrans.DOLocalMoveY(height, time).
                    SetEase(Cfg_BasePfb.Inst._curve._para).
                    OnUpdate(()=> {
	                    checkCaster.updateShadow(imgTrans.localPosition.y);
	                }).
	                OnComplete(() => {
	                    checkCaster.updateShadow(0);
	                });
                break;
            }
            case "punch":
            {
                float distance = UnityExtensions.ReadOr<float>(imgData, 5, 20f);

                // Moves the body ctrlDir times distance (default 20) in local space; the tween
                // does not bring it back.
                imgTrans.DOLocalMove(ctrlDir * distance, time).
                    SetEase(Cfg_BasePfb.Inst._curve._para).
                    OnUpdate(()=> {
                        checkCaster.updateShadow(0);
	                }).
	                OnComplete(() => {
                        checkCaster.updateShadow(0);
	                });
		        break;
            }
	        case "shake":
	        { 
                float strength = UnityExtensions.ReadOr<float>(imgData, 5, 8f);
		        imgTrans.DOShakePosition(time, strength, 30, 90, false, true).
                    OnUpdate(()=> {
                        checkCaster.updateShadow(0);
	                }).
	                OnComplete(() => {
                        checkCaster.updateShadow(0);
	                });

		        break;
            }
            }

            // Without "col" the hitbox is switched off for the animation.
            if (!colAble)
            { 
                checkCaster.hitbox.enabled = false;
            }

            // Only a synchronous cast with positive time waits here; otherwise the hitbox is
            // switched back on in the same frame.
            if (!isAsync && time > 0)
            {
                yield return new WaitForSeconds(time);
            }

            if (!colAble)
            { 
                checkCaster.hitbox.enabled = true;
            }
        }
    }
}
