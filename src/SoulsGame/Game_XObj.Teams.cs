/*
 * Team bookkeeping, AI skill choice, visual feedback and teardown for a game unit, as one part of
 * the partial Game_XObj class. Two static sets hold the units of each side, and getTargetTeam
 * picks between them by the caller's layer. ai pulls one command per call from aiQueue and sets
 * QueuedSkill, refilling the queue from the "cast" skills or from ParsedEntries when it runs dry.
 * kill and Release both clear the camera target, save card data and destroy the object, but only
 * kill clears buffs, removes the unit from the recycler pool and defers destruction.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using DG.Tweening.Core;
using System.Runtime.CompilerServices;
using JsonFx.Json;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using DG.Tweening;
using CommonCode;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Game_XObj : Game_Cell, IPointerClickHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// 全体敌人
        /// </summary>
        static HashSet<Game_XObj> sameTeamObjs = new HashSet<Game_XObj>();
        /// <summary>
        /// 全体友军
        /// </summary>
        static HashSet<Game_XObj> allyUnits = new HashSet<Game_XObj>();
        static int activeCount = 0;
        public static HashSet<Game_XObj> OtherTeamObjs
        {
            get { return allyUnits; }
        }
        /// <summary>
        /// Shared scratch list of buff names for clearBuff; since it is static, every instance uses
        /// the same list, and clearBuff empties it after each use.
        /// </summary>
        static LinkedList<string> expiredBuffNames = new LinkedList<string>();
        public Transform getTrans()
        {
            return this.transform;
        }
        /// <summary>
        /// 魔法消耗
        /// </summary>
        public int getManaCost()
        {
            return (int)CardDraw.CalcStat(this, ModType.manaCost, 0);
        }
        /// <summary>
        /// 获取所有敌人或者全体友军
        /// </summary>
        public static HashSet<Game_XObj> getTargetTeam(Game_XObj obj, bool enemies = true)
        {
            if (enemies)
            {
                // A unit on the Team layer gets sameTeamObjs as its enemies and allyUnits as its
                // friends; any other layer gets the two sets swapped.
                if (obj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team))
                {
                    return sameTeamObjs;
                }
                else
                {
                    return allyUnits;
                }
            }
            else
            {
                if (obj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team))
                {
                    return allyUnits;
                }
                else
                {
                    return sameTeamObjs;
                }
            }
        }
        /// <summary>
        /// ai
        /// </summary>
        public void ai()
        {
            // Picks QueuedSkill from one queued command per call; nothing changes while the unit
            // cannot act or has no skill instances.
            if (!canAct)
            {
                return;
            }
            if (skillInstances == null || skillInstances.Count < 1)
            {
                return;
            }

            // With an empty queue and no ParsedEntries, the queue is refilled with the rId of each
            // "cast" skill in list order; otherwise the first entry's Item1 is split on commas, so
            // "atk, rand 30" queues two commands.
            if (aiQueue.Count < 1)
            {
                if (ParsedEntries == null)
                {
                    foreach (Game_XSkill_Inst iteminsts in skillInstances)
                    {
                        if (iteminsts.rCastType != "cast")
                        {
                            continue;
                        }
                        aiQueue.Enqueue(iteminsts.rId);
                    }
                }
                else
                {
                    foreach (string item in UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr(ParsedEntries, 0).Item1, ','))
                    {
                        aiQueue.Enqueue(item);
                    }
                }
            }
            string aiStr = aiQueue.Dequeue();
            // Arguments are space-separated: "rand 30" gives the command "rand" with 30 in
            // aiArgs[1].
            string[] aiArgs = UnityExtensions.SplitTrimmed(aiStr, ' ');
            string aiCmd = aiArgs[0];
            switch (aiCmd)
            {
                case "rand":
                    {
                        if (activeSkills == null)
                        {
                            break;
                        }
                        // With no second argument the chance is 50, so a plain "rand" queues a
                        // random skill when the roll is under 50, and drops it again if that skill
                        // is still cooling down.
                        int chance = UnityExtensions.ReadOr<int>(aiArgs, 1, 50);
                        int rand = UnityExtensions.ScaleVector(0, 100);
                        if (rand < chance)
                        {
                            QueuedSkill = UnityExtensions.RandomElement<Game_XSkill_Inst>(activeSkills, null);
                            if (QueuedSkill.Cooldown > 0)
                            {
                                QueuedSkill = null;
                            }
                        }
                        break;
                    }
                case "atk":
                    // atk takes the first ready "cast" skill scanning forward and cast scans
                    // backward, so they differ only when several are ready; if none is ready,
                    // QueuedSkill keeps its previous value.
                    for (int i = 0; i < skillInstances.Count; i++)
                    {
                        Game_XSkill_Inst cc = skillInstances[i];
                        if (cc.rCastType == "cast" && cc.Cooldown <= 0)
                        {
                            QueuedSkill = cc;
                            break;
                        }
                    }
                    break;
                case "cast":
                    for (int i = skillInstances.Count - 1; i > -1; i--)
                    {
                        Game_XSkill_Inst cc = skillInstances[i];
                        if (cc.rCastType == "cast" && cc.Cooldown <= 0)
                        {
                            QueuedSkill = cc;
                            break;
                        }
                    }
                    break;
                case "parry":
                    {
                        QueuedSkill = null;
                        break;
                    }
                default:
                    // Any other first token is read as a skill rId; Find yields null when no skill
                    // has that id, and cooldown is not checked here.
                    QueuedSkill = skillInstances.Find((Game_XSkill_Inst item) =>
                    {
                        return item.rId == aiArgs[0];
                    });
                    break;
            }
        }

        public Game_XObj Target
        {
            get { return linkedObject; }
            set
            {
                this.linkedObject = value;
                // Setting a target, even the same one again, wakes the AI.
                aiAwake(true);
            }
        }
        /// <summary>
        /// The Unity null check makes this false for a destroyed object as well as a dead one.
        /// </summary>
        public bool isTargetAimAble => this != null && IsAlive();

        public bool HintReady
        {
            get { return hintReady; }
            set { SetHintActive(value); }
        }

        public Json_XObj ObjData
        {
            get { return objData; }
        }

        public void removeObjMod(Json_XObjMod[] mods)
        {
            appliedMods.Remove(mods);
        }
        /// <summary>
        /// 挂技能完成＆死完了
        /// </summary>
        public bool IsTurnReady()
        {
            if (!this.IsAlive())
            {
                return false;
            }
            if (skillInstances == null || skillInstances.Count < 0)
            {
                return true;
            }
            foreach (Game_XSkill_Inst item in skillInstances)
            {
                if (item.rIsStateSkill && item.rIsActive)
                {
                    return false;
                }
            }
            // A live unit with no running state skill is still not ready while fallRoutine is set.
            return fallRoutine == null;
        }
        public Game_XSkill_Inst CurrentSkill()
        {
            return currentSkill;
        }
        public void hitShake(Vector3 strength, float duration = 0.2f)
        {
            // A hit while the image is already tweening is ignored, so shakes do not stack.
            if (DG.Tweening.DOTween.IsTweening(_imgComp.transform))
            {
                return;// hit moving now
            }
            //ugui play some anim , shake maybe
            if (_shadow != null)
            {
                _shadow.transform.localPosition = Vector3.zero;
            }
            // Shakes with vibrato 30 and randomness 90, then ResetImagePosition runs when the
            // shake finishes.
            _imgComp.transform.DOShakePosition(duration, strength, 30, 90).OnComplete(ResetImagePosition);
        }
        public static HashSet<Game_XObj> SameTeamObjs()
        {
            return sameTeamObjs;
        }
        public Transform ImageTransform
        {
            get { return _imgComp.transform; }
        }
        public Vector3 AnchorPoint
        {
            get
            {
                // A point on the collider edge in the facing direction: with FacingVector (1,0,0)
                // and ColliderRadius 0.5 it is the position plus (0.5,0,0).
                Vector3 offset = FacingVector * ColliderRadius;
                return transform.position + offset;
            }
        }
        void ResetShadow()
        {
            _imgComp.transform.localPosition = Vector3.zero;
        }
        public void kill()
        {
            showTrail(false);
            HintReady = false;
            StopAllCoroutines();
            foreach (Game_Fx fx in GetComponentsInChildren<Game_Fx>())
            {
                if (fx != null)
                {
                    fx.fadeOut();
                }
            }
            clearBuff();
            SaveCardData();
            refreshCol(this);
            hitbox.enabled = false;
            // The camera's look target is cleared so it does not keep following this unit.
            if (transform == Game_CamMgr.Ins.NowLookAtObj)
            {
                Game_CamMgr.Ins.NowLookAtObj = null;
            }
            GameFlow.PoolRecycler.Remove(this);
            // Destruction goes through DelayFrames rather than happening inline; the buff, pool
            // and camera cleanup above has already run by then.
            UnityExtensions.DelayFrames(0, AfterKill);
        }
        void AfterKill()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
        public void Release()
        {
            StopAllCoroutines();
            // DOKill(true) completes running transform tweens before killing them; unlike kill,
            // Release destroys immediately and neither clears buffs nor touches the recycler pool.
            transform.DOKill(true);
            StopAndResetImage();
            SaveCardData();
            refreshCol(this);
            hitbox.enabled = false;
            if ((object)transform == Game_CamMgr.Ins.NowLookAtObj)
            {
                Game_CamMgr.Ins.NowLookAtObj = null;
            }
            ObjectUtil.SafeDestroy(gameObject);
        }
        public static HashSet<Game_XObj> OtherTeamObjs2()
        {
            return sameTeamObjs;
        }
        public bool HasHpMod
        {
            // The lookup defaults to -1, so a unit with no Hp entry reports false.
            get { return UnityExtensions.GetModValue<ModType>(CachedStatsMod, ModType.Hp, -1) > 0; }
        }

		public void flashColor(Color c, float time = 0.1f, float inv = 0.0166f)
		{
			FlashState flashState = new FlashState();
			flashState.Owner = this;
			flashState.color = c;
			flashState.interval = inv;
			// hintTween is shared with the hint effect, so starting a flash ends any tween already
			// stored there.
			if (this.hintTween != null)
			{
				this.hintTween.Kill(false);
			}
			flashState.timeCount = 0f;
			flashState.isFlash = true;
			// Tweens a float up to 1 over time seconds; FlashState.OnTick receives each value and
			// OnFinish runs at the end.
			this.hintTween = DOTween.To(new DOGetter<float>(CastFilter.Instance.ZeroValue), new DOSetter<float>(flashState.OnTick), 1f, time).OnComplete(new TweenCallback(flashState.OnFinish));
		}

		private void UpdateWeakPoints(bool show)
		{
			// Weak points are toggled only when this unit's fatalPower stat is above zero, and
			// then on every unit in OtherTeamObjs.
			if (CardDraw.CalcStat(this, ModType.fatalPower, 0f) > 0f)
			{
				foreach (Game_XObj game_XObj in OtherTeamObjs)
				{
					game_XObj.showWeakPoint(show);
				}
			}
		}

		public int Team()
		{
			// Returns the level field as the team value.
			return this.level;
		}

		public void updateShadow(float height)
		{
			if (this._shadow)
			{
				Vector3 a = this.anchorPosition;
				// Shadow scale shrinks with height and bottoms out at 0.2 of anchorPosition: if
				// epsilon were 0.05, height 10 gives 0.5 and height 20 gives 0.2.
				Vector3 b = a * UnityExtensions.Max(1f - height * epsilon, 0.2f);
				this._shadow.transform.localScale = b;
				// In the air the shadow sits at its parent's origin; on the ground it follows the
				// image's local offset.
				if (height > 0f)
				{
					this._shadow.transform.localPosition = Vector3.zero;
					return;
				}
				this._shadow.transform.localPosition = this._imgComp.transform.localPosition;
			}
		}

        public bool iijijjjjiiiiijjjjjiiijijijijijjjjjiiiiijjiijjij = true;

        public void clearBuff()
        {
            // Names are collected first and buffs are removed only after this enumeration of
            // BuffTable has finished; buffs with _onMsgData also have their cell removed here.
            foreach(DictionaryEntry item in BuffTable)
            {
                var buff = item.Value as Game_XObj_Buff;
                expiredBuffNames.AddLast(item.Key as string);
                if (buff._onMsgData != null)
                {
                    removeCell(buff);
                }
            }
            if(expiredBuffNames.Count > 0)
            {
                foreach (var item in expiredBuffNames)
                {
                    removeBuff(item, false);
                }

                expiredBuffNames.Clear();
                // Stats are recalculated only while the long boolean flag is true, which is its
                // default; the hint notice goes out whenever any buff was removed.
                if (iijijjjjiiiiijjjjjiiijijijijijjjjjiiiiijjiijjij)
                {
                    reCalData(false, true, true, true);
                }
                notify("objHint", null);
            }
        }

        public void RemoveObjMods(Json_XObjMod[] mods)
        {
            appliedMods.Remove(mods);
        }

        private void RefreshShadow()
        {
            updateShadow(0f);
        }

        public void setExMod(
            string id
            ,Json_XObjMod[] jd
            )
        {
            // A null or empty mod array changes nothing, not even Title.
            if (jd == null || jd.Length < 1) return;
            Title = id;
            addObjMod(jd);
            // Title is set to id before the mods are added, and stats are recalculated right
            // after.
            reCalData(true, true, false, true);
        }
    }
}
