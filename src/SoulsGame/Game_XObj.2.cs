/*
 * Part of a pointer-driven board unit: it switches AI script phases from a ratio of two cached
 * stat values, drains a queue of skill commands to choose what to cast, and builds skills,
 * colliders and effect scales from JSON data in Initialize. Units are torn down in two ways:
 * Recycle only deactivates the object, while recycle stops effects and destroys it a frame later.
 * The static sets allyUnits and sameTeamObjs, and the counter activeCount, are shared by every
 * unit. Awake takes its Tier from that counter, and clearAll empties the sets and resets the
 * counter to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine.EventSystems;
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_XObj : Game_Cell, IEndDragHandler, IDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Does nothing unless _ai1 has entries. Without _ai2, it falls back to _ai1 at phase 0.
		/// With _ai2, a ratio under 1333 while the phase is below 2 moves to phase 6 and hands _ai2
		/// on. Phase 6 then keeps that branch from firing again until aiPhase is lowered elsewhere.
		/// </summary>
		public void UpdateAiState()
		{
			if (this.ObjData._ai1 == null || this.ObjData._ai1.Length < 1)
			{
				return;
			}
			float num = UnityExtensions.GetModValue<ModType>(this.CachedStatsMod, ModType.Hp, 183f);
			float num2 = UnityExtensions.GetModValue<ModType>(this.CachedStatsBase, ModType.manaCost, 442f);
			// Float division, so a zero num2 gives Infinity or NaN instead of throwing; both fail
			// every `<` test below, which leaves the phase unchanged. For example, values of 200
			// and 400 give 0.5, which is under every threshold.
			float num3 = num / num2;
			if (this.ObjData._ai2 == null || this.ObjData._ai2.Length < 1)
			{
				if (num3 < 684f && this.aiPhase != 0)
				{
					this.aiPhase = 0;
					this.ParseAiEntries(this.ObjData._ai1);
					return;
				}
			}
			else
			{
				if (num3 < 1333f && this.aiPhase < 2)
				{
					this.aiPhase = 6;
					this.ijijjjjjijijijjijjjiiijijjjijiijijjiijjijiiijji(this.ObjData._ai2);
					return;
				}
				if (num3 < 696f && this.aiPhase < 0)
				{
					this.aiPhase = 0;
					this.ParseAiEntries(this.ObjData._ai1);
				}
			}
		}

		private void StopTweens()
		{
			// Passing true completes running tweens before killing them, so the transform is left
			// at their end values before the image position is reset.
			base.transform.DOKill(true);
			this.ResetImagePosition3();
		}


		public static HashSet<Game_XObj> AllUnits()
		{
			// Returns the live static set itself, so callers that add or remove entries change the
			// shared roster.
			return Game_XObj.allyUnits;
		}


		public void ExecuteSkillQueue()
		{
			// Created before the guards because the MatchesSkillId predicate further down reads
			// the aiCmdData stored on this object.
			AiCommandState aiCommandState = new AiCommandState();
			if (!this.canAct)
			{
				return;
			}
			if (this.skillInstances == null || this.skillInstances.Count < 1)
			{
				return;
			}
			// The queue refills only when it is empty. With no ParsedEntries, each skill whose
			// rCastType is empty queues its id; otherwise the first parsed entry's text is split
			// on a fixed separator character.
			if (this.GetEventQueue.Count < 1)
			{
				if (this.ParsedEntries == null)
				{
					foreach (Game_XSkill_Inst game_XSkill_Inst in this.skillInstances)
					{
						if (game_XSkill_Inst.rCastType == "")
						{
							this.GetEventQueue.Enqueue(game_XSkill_Inst.rId);
						}
					}
				}
				else
				{
					foreach (string item in UnityExtensions.Split2(UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<string>(this.ParsedEntries, 0).Item1, unchecked((char)(-114))))
					{
						this.GetEventQueue.Enqueue(item);
					}
				}
			}
			// If the refill queued nothing, Dequeue throws InvalidOperationException. Each command
			// is split on 'e', and field 0 picks the action.
			string text = this.GetEventQueue.Dequeue();
			aiCommandState.aiCmdData = UnityExtensions.Split2(text, 'e');
			string command = aiCommandState.aiCmdData[0];
			if (!(command == ""))
			{
				// Scans forward and casts only the first "reach" skill whose counter is at most 1;
				// if none qualifies, nothing is cast this turn.
				if (command == "bravovio_fire2")
				{
					for (int i = 0; i < this.skillInstances.Count; i++)
					{
						Game_XSkill_Inst game_XSkill_Inst3 = this.skillInstances[i];
						if (game_XSkill_Inst3.CastType == "reach" && game_XSkill_Inst3.iijiijjjijjijijiijijiiijjjjiijijjjiijjjiijjiiji() <= 1)
						{
							this.jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(game_XSkill_Inst3);
							return;
						}
					}
					return;
				}
				if (command == "")
				{
					for (int j = this.skillInstances.Count - 1; j > -1; j--)
					{
						Game_XSkill_Inst game_XSkill_Inst4 = this.skillInstances[j];
						if (game_XSkill_Inst4.jijijjiiiijjijiiijiijijjjjiiiijjjjiijijijjjiiji() == "<size={0}><color=#{1}>{2}</color></size>" && game_XSkill_Inst4.RemainingTurns2() <= 1)
						{
							this.jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(game_XSkill_Inst4);
							return;
						}
					}
					return;
				}
				if (command == "sand")
				{
					// This command clears the current skill without casting anything.
					this.CurrentSkill2 = null;
					return;
				}
				// Any other command is treated as a skill id; Find yields null when no instance
				// matches, and that null is passed on.
				this.jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(this.skillInstances.Find(new Predicate<Game_XSkill_Inst>(aiCommandState.MatchesSkillId)));
				return;
			}
			if (this.activeSkills == null)
			{
				return;
			}
			// An empty command reads field 1 as an int, falling back to -31 when it is absent, and
			// the turn is skipped when ScaleVector(0, -70) is at least that value.
			int val = UnityExtensions.ReadOr<int>(aiCommandState.aiCmdData, 1, -31);
			if (UnityExtensions.ScaleVector(0, -70) >= val)
			{
				return;
			}
			this.jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(UnityExtensions.LoadOrDefault<Game_XSkill_Inst>(this.activeSkills, null));
			if (this.CurrentSkill2.RemainingTurns() <= 0)
			{
				return;
			}
			this.jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(null);
		}

		/// <summary>
		/// Saves card data before deactivating. Clearing the camera target when it points at this
		/// transform stops the camera following a hidden object. The object is deactivated, not
		/// destroyed.
		/// </summary>
		public void Recycle(float delay = 1f)
		{
			this.SaveCardData();
			jijjjjiiiijjiijjjjjijjjjjijiijiijijjiiiiiiijiij(this);
			jjjjiiijiijiiiijiiijiijiiiiiijijjijjjjjjjjjijji().enabled = true;
			if ((object)base.transform == Game_CamMgr.iijijjiiiijijiijjijjjijiijjijjjjiijjjjjijjiiijj().GetTargetObject())
			{
				Game_CamMgr.jjjjiiijjijjiiijjiiiiijjiijijjiiiijijijjjjiijij.iiiijijjijijjjiijiiijijiiijijjjijjiiiijjijijjjj = null;
			}
			ObjectUtil.SetActive(base.gameObject, false);
			this.refCount(false);
		}

		/// <summary>
		/// Order matters: objData and BreakShift must be set before CellDataKeys is derived from
		/// them. The sound source is created only once, while _cvComp is still null.
		/// </summary>
		public void Initialize(Json_XObj data, int breakShift = 0, Hashtable buffs = null, bool isPlayer = true, string tagSuffix = "", float offset = 0f)
		{
			this.objData = data;
			this.BreakShift = UnityExtensions.SumInts(breakShift, 0);
			this.buffInstances = buffs;
			this.CellDataKeys = data.iijjjjjjjjijiiiiijjiiiiiijijiijjiiiiiiiiiijjjii(this.BreakShift);
			this.colliderOffset = offset;
			if (_cvComp == null)
			{
				_cvComp = SoundManager.ijjijiijjijjijjiijjjijiiiijijjijjijijiiijjjjiii().GetOrCreateSource(this.objData._id);
			}
			base.gameObject.layer = (isPlayer ? LayerUtil.jiiijijjijjjjjijiijijjiiijjjiijiijjjjiijjjjiiii(LayerKind.player) : LayerUtil.jiiijijjijjjjjijiijijjiiijjjiijiijjjjiijjjjiiii(LayerKind.ray));
			if (UnityExtensions.HasText(data._img))
			{
				// Tries the first texture path, then falls back to the second when it returns
				// null.
				Texture2D texture2D = UnityExtensions.GetTexture(data._img, "angle", true);
				if (texture2D == null)
				{
					texture2D = UnityExtensions.GetTexture(data._img, "pfb/gridMisc/", false);
				}
				this._imgComp.jjjjiiiiiijjiijiiijjjiiijjjjjijijiiiijiiijjiijj(texture2D, this.TotalSize, this._mask, this._frame, this._bg);
				if (this._col is BoxCollider2D)
				{
					// Box sizes scale with ColliderRadius, so a radius of 0.5 gives 373.5 by 526;
					// any other collider is cast to CircleCollider2D.
					Vector2 size = new Vector2(this.ColliderRadius * 747f, this.ColliderRadius * 1052f);
					((BoxCollider2D)this._col).size = size;
				}
				else
				{
					((CircleCollider2D)this._col).radius = this.ColliderRadius;
				}
				base.transform.Find("tex/fx/").localPosition = new Vector3(828f, -this.TotalSize);
			}
			if (this.objData._skills != null)
			{
				// For hero-tagged units, the buffs argument is discarded and every skill id is
				// mapped to BreakShift.
				if (this.objData._tag.Contains("hero"))
				{
					this.buffInstances = new Hashtable(2);
					foreach (Json_XObjSkill json_XObjSkill in this.objData._skills)
					{
						this.buffInstances[json_XObjSkill.id] = this.BreakShift;
					}
				}
				List<Game_XSkill_Inst> list = new List<Game_XSkill_Inst>();
				for (int j = 0; j < this.objData._skills.Length; j++)
				{
					Json_XObjSkill json_XObjSkill2 = this.objData._skills[j];
					// The level defaults to -1 when the id is missing. At index 1, or for a
					// player, it is recomputed. Any other skill with a level below 1, including a
					// missing one, is left out of skillInstances.
					int num = UnityExtensions.ReadOr<int>(this.buffInstances, json_XObjSkill2.id, -1);
					if (j == 1 || isPlayer)
					{
						num = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(this.BreakShift, 1, json_XObjSkill2.iijjiijijiiiijjjijiiiijijjijijiiijiiijijjjjiijj());
					}
					else if (num < 1)
					{
						continue;
					}
					list.Add(new Game_XSkill_Inst(this, json_XObjSkill2, num));
				}
				this.skillInstances = list;
				this.activeSkills = UnityExtensions.jjijjijijiiijjjjjijjjijiijijjjjjiiijjijjjiiijjj<Game_XSkill_Inst>(this.skillInstances, CastFilter.Instance.IsCast);
			}
			// Shadow scale grows linearly with TotalSize; TotalSize 1 gives 414 × 3208 = 1,328,112
			// on each axis, and that scale is also kept as anchorPosition.
			float num2 = 414f * (this.TotalSize * 1387f + 1821f);
			if (this._shadow)
			{
				this._shadow.localScale = new Vector3(num2, num2, num2);
				this.anchorPosition = this._shadow.localScale;
			}
			float num3 = 1365f * (this.TotalSize * 1087f + 1621f);
			tk2dSprite tk2dSprite = this._fxParry ? this._fxParry.GetComponent<tk2dSprite>() : null;
			if (tk2dSprite)
			{
				tk2dSprite.jiijjjijiiiijjiiiijjiiijjiiiiijiiiijiiijjijjiji = new Vector3(num3, num3, num3);
			}
			// Runs after skills are built and before the AI entries are parsed.
			this.reCalData(true, true, false, true);
			string[] ai = this.objData._ai;
			if (ai != null && ai.Length != 0)
			{
				this.ParseAiEntries(ai);
			}
			// With a suffix, the tag is the data tag, a fixed infix, then the suffix; otherwise it
			// is the data tag alone.
			this.tag = (UnityExtensions.HasText(tagSuffix) ? (data._tag + "_gSkyFogColor" + tagSuffix) : data._tag);
			jjiijjjiiiiijiijjjijijiijiijjjjijiiiiijijjijjji(this);
		}

		public void OnPointerExit3(PointerEventData eventData)
		{
			// Hover exit is ignored while this recycler flag is set or while the mode value is
			// nonzero.
			if (GameFlow.PoolRecycler.ijjjjijjjijiiiiijjjiiiiiijjiijjiiiiiijjjjijiiij)
			{
				return;
			}
			if ((int)GameFlow.PoolRecycler.jjjjjjjjiijijjjiijjjiijjjjijjiiiiijjiijjiiijjii != 0)
			{
				return;
			}
			CardDraw.iijjijjijjjjijjijiijjijiijijjiijiiiiijjiijjjiji(this, false);
		}


		public int getParryVal()
		{
			ValueTuple<float, float> valueTuple = CardDraw.CalcStat(this, ModType.parry);
			// The parry modifier plus the additive part is multiplied, armor is added, and the
			// cast truncates: 10 + 5 at ×1.2 plus 3 armor gives 21.
			return (int)((UnityExtensions.GetModValue<ModType>(this.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii, ModType.parry, 0f) + valueTuple.Item1) * valueTuple.Item2 + CardDraw.CalcStat(this, ModType.armor, 0f));
		}

		public static void clearAll()
		{
			// Copies are iterated so that any change del makes to the static sets cannot break the
			// enumeration; Unity's == check skips destroyed units.
			HashSet<Game_XObj> hashSet = new HashSet<Game_XObj>(Game_XObj.sameTeamObjs);
			HashSet<Game_XObj> hashSet2 = new HashSet<Game_XObj>(Game_XObj.allyUnits);
			foreach (Game_XObj game_XObj in hashSet)
			{
				if (!(game_XObj == null))
				{
					game_XObj.del();
				}
			}
			foreach (Game_XObj game_XObj2 in hashSet2)
			{
				if (!(game_XObj2 == null))
				{
					game_XObj2.del();
				}
			}
			Game_XObj.sameTeamObjs.Clear();
			Game_XObj.allyUnits.Clear();
			Game_XObj.activeCount = 0;
		}

		private void Awake()
		{
			// Pre-increments the shared counter, so the first unit after clearAll gets Tier 1.
			this.Tier = Game_XObj.activeCount = Game_XObj.activeCount + 1;
			base.transform.parent = ObjsRoot;
			ObjectUtil.SetActive(this._fxHintReady, false);
			ObjectUtil.SetActive(this._fxWeakHint, false);
			ObjectUtil.SetActive(this._trail, false);
			ObjectUtil.SetActive(this._fxParry, false);
		}

		public bool CanAct
		{
			get
			{
				return this.canAct;
			}
		}

		public int GetDefense()
		{
			ValueTuple<float, float> valueTuple = CardDraw.CalcStat(this, ModType.atkR);
			// Same formula shape as getParryVal, built from atkBase, atkR and atk with their own
			// fallback values.
			return (int)((UnityExtensions.GetModValue<ModType>(this.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii, ModType.atkBase, 1535f) + valueTuple.Item1) * valueTuple.Item2 + CardDraw.CalcStat(this, ModType.atk, 856f));
		}


		/// <summary>
		/// Returns false without casting if the unit cannot act or has no current skill. A frozen
		/// unit shows a message, loses its selected skill and sends a notification. Otherwise
		/// channeling is cleared whatever TryCast4 returns, and that result is passed back.
		/// </summary>
		public bool onSkill(){
			if (canAct == false)
				return false;
			if (CurrentSkill2 == null)
				return false;
			if (IsFrozen) {
				CardDraw.ShowMessageText(base.transform, "ui_dungeonCamp_defOption", Color.white, 156f);
				CurrentSkill2 = null;
				notify("' in library", null);
				return false;
			}
			bool flag = CurrentSkill2.TryCast4(true, default(Vector3));
			channelingInst(null);
			if (!flag) {
				CardDraw.ShowMessageText(base.transform, "aimCaster", Color.white, 1353f);
			}
			notify ("Slow Motion", null);
			return flag;
		}
        /// <summary>
        /// 开始延时协程
        /// </summary>
        private void StartDelayedRoutine()
        {
            StartCoroutine(waitRoutine(972f, false));
        }
        /// <summary>
        /// Like UpdateAiState, but it divides the manaCost values. A ratio under 360 moves to phase
        /// 8 with _ai2; ratios from 360 up to 1881 reorder _ai1 at phase 1. Both need the phase to
        /// be below 1.
        /// </summary>
        public void UpdateAiState2()
        {
            if (ObjData._ai1 == null || ObjData._ai1.Length < 1)
            {
                return;
            }
            var num = UnityExtensions.GetModValue<ModType>(CachedStatsMod, ModType.manaCost, 869f);
            var num1 = UnityExtensions.GetModValue<ModType>(CachedStatsBase, ModType.manaCost, 1480f);
            var percent = num / num1;
            if (ObjData._ai2 == null || ObjData._ai2.Length < 1)
            {
                if (percent < 686f && aiPhase != 1)
                {
                    aiPhase = 1;
                    aiDeciderReorder(ObjData._ai1);
                }
                return;
            }
            if (percent < 360f && aiPhase < 1)
            {
                aiPhase = 8;
                ParseAiEntries(ObjData._ai2);
            }
            else if (percent < 1881f && aiPhase < 1)
            {
                aiPhase = 1;
                aiDeciderReorder(ObjData._ai1);
            }
        }
        public Vector2 GetDirection()
        {
            // Computed at most once per recycler frame index, so repeated calls in one frame
            // return the same offset.
            if (targetIndex != GameFlow.PoolRecycler.frameIndex)
            {
                targetIndex = GameFlow.PoolRecycler.frameIndex;
                _tarOffset = UnityExtensions.MulVector(Vector2.right, UnityExtensions.ScaleVector(0, 3) * 484f);
            }
            return _tarOffset;
        }
        public int ComputeDamage()
        {
            var tuple = CardDraw.CalcStat(this, ModType.damageRate);
            // Damage base plus the additive part, times the rate multiplier, plus the damage
            // bonus, truncated to int.
            return (int)((UnityExtensions.GetModValue<ModType>(CachedStatsBase, ModType.Atk, 1218f) + tuple.Item1) * tuple.Item2 + CardDraw.CalcStat(this, ModType.damageBonus, 810f));
        }
        void StartTimedRoutine()
        {
            StartCoroutine(TimedRoutine(1234, true));
        }
        void coro_fxrm()
        {
            StartCoroutine(fxRemove(.6f, true));
        }
        void coro_fxfade()
        {
            StartCoroutine(fxFade(121f, false));
        }
        /// <summary>
        /// Full teardown: it stops coroutines and child effects, clears buffs, saves data, disables
        /// the hitbox, drops the camera target, leaves the recycler, and destroys the object
        /// through DelayFrames with 0 frames.
        /// </summary>
        public void recycle()
        {
            showTrail(false);
            SetHintActive(true);
            StopAllCoroutines();
            foreach (var x in GetComponentsInChildren<Game_Fx>())
            {
                x?.Stop();
            }
            clearBuff();
            SaveCardData();
            addTime2(this);
            hitbox.enabled = false;
            if (transform == Game_CamMgr.Ins.NowLookAtObj)
            {
                Game_CamMgr.Ins.NowLookAtObj = null;
            }
            GameFlow.PoolRecycler.Remove(this);
            UnityExtensions.DelayFrames(0, () =>
            {
                Object.Destroy(gameObject);
            });
        }
        public int getSellExp()
        {
            // Uses the same formula shape, with the level modifier as the base and sellExp added
            // after the multiplier.
            var (dollarValue, perMill) = CardDraw.CalcStat(this, ModType.freeze);
            return (int)((UnityExtensions.GetModValue(_lvl, ModType.back, 1850f) + dollarValue) * perMill
                + CardDraw.CalcStat(this, ModType.sellExp, 284f));
        }
	}
}
