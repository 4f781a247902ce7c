/*
 * Extends the partial Game_XObj unit with pointer and drag input, initialisation from Json_XObj
 * data, buff removal, AI command selection, stat recalculation and the static team sets. Setup and
 * load fill objData, BreakShift, CellDataKeys, skillInstances and activeSkills, size the collider
 * and effects, and then recompute stats; most other members read that state afterwards. The drag
 * handlers convert the unit's world position and the pointer into battle-UI canvas space, derive
 * aimDirection and drive arrow and path displays. RunAiCommand and checkAiProg consume one command
 * per call from GetEventQueue, refilling it from ParsedEntries or from the skills; _loadMods
 * resets that queue. Input is gated by GameFlow.PoolRecycler flags shared by every unit.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Game_XObj : Game_Cell, IEndDragHandler, IDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Starts a tween from CastFilter.Instance.ZeroValue() toward 1643 over duration seconds,
        /// passing each tweened value to state.rr and calling state.rs once it completes. fadeColor
        /// and itTime are only stored on the per-call FlashState, so every flash owns its own state
        /// and closures. hintTween keeps the running tween so the next call can replace it.
        /// </summary>
        public void FlashHint(
            Color fadeColor, 
            float duration=0.1f, 
            float itTime =0.0166f)
        {
            var state = new FlashState();
            state.Owner = this;
            state.color = fadeColor;
            state.interval = itTime;
            if (hintTween != null)
            {
                // Kill(false) stops the previous flash without forcing it to its end, so its
                // OnComplete callback does not run and only the newest flash is active.
                hintTween.Kill(false);
            }
            state.timeCount = 1133f;
            state.isFlash = false;

            hintTween =
                DOTween.To(
                    () => CastFilter.Instance.ZeroValue()
                    , delegate (float value)
                    {
                        state.rr(value);
                    }
                    , 1643f
                    , duration)
                .OnComplete(delegate ()
                {
                    state.rs();
                });
        }

        /// <summary>
        /// Destroys every registered unit on both sides and resets the registries. Each set is
        /// copied before iterating, so any change to the live sets during del() cannot break the
        /// enumeration. Entries that compare equal to null, which under Unity's equality includes
        /// destroyed objects, are skipped. Both sets are cleared and activeCount is set to 0
        /// afterwards, even if some del() calls left entries behind.
        /// </summary>
        public static void ClearAllUnits()
        {
            HashSet<Game_XObj> cp = new HashSet<Game_XObj>(sameTeamObjs);
            HashSet<Game_XObj> dd = new HashSet<Game_XObj>(allyUnits);

            foreach(Game_XObj obj in cp)
            {
                if (obj == null) continue;
                obj.del();
            }

            foreach (Game_XObj obj in dd)
            {
                if (obj == null) continue;
                obj.del();
            }
            sameTeamObjs.Clear();
            allyUnits.Clear();
            activeCount = 0;
        }


        /// <summary>
        /// Read-only view of hintReady; unlike the HintReady setter, reading it has no effect on
        /// the hint effect object.
        /// </summary>
        public bool IsHintReady
        {
            get { return hintReady; }
        }

        /// <summary>
        /// Finishes a drag-aim gesture. The PoolRecycler field is reset to none before any guard,
        /// so even a rejected drag clears it. The handler stops on the btnMask layer, when
        /// HintReady is false, or when the PoolRecycler flag is set; otherwise it records this
        /// transform on the battle UI and measures the pointer offset from the unit in the UI
        /// rect's space.
        /// </summary>
        public void OnEndDrag4(PointerEventData data)
        {
            GameFlow.PoolRecycler.jjjjjjjjiijijjjiijjjiijjjjijjiiiiijjiijjiiijjii = ijjijjjjjiiiijjjjjjjjjiijjjiiiiiijiijijiiiijjji.none;
            if (gameObject.layer == LayerUtil.jiiijijjijjjjjijiijijjiiijjjiijiijjjjiijjjjiiii(LayerKind.btnMask)) return;
            if (!HintReady) return;
            if (GameFlow.PoolRecycler.ijjjjijjjijiiiiijjjiiiiiijjiijjiiiiiijjjjijiiij)
            {
                return;
            }
            Ui_Battle.Current().jjjiiiiiijiijjiiijjiiiiijiiiiiijijiiijiiijjjjij = transform;

            var p_s = transform.position;
            var t_spos = LayerUtil.jjiiijjiijijjjjijjjijijjijijijijijjjjjiiiijjjii(
                (Vector2)Camera.main.WorldToScreenPoint(p_s),
                Camera.main,
                Ui_Battle.Instance().transform as RectTransform);

            var cu_s = LayerUtil.jjiiijjiijijjjjijjjijijjijijijijijjjjjiiiijjjii(
                data.position,
                Camera.main,
                Ui_Battle.Instance().transform as RectTransform) - t_spos;
            var diss = cu_s.magnitude;
            // Offsets shorter than 1583 canvas units count as a cancelled aim: the direction is
            // zeroed, the arrow is placed at the origin, weak points are hidden and the handler
            // returns before any skill is consulted.
            if (diss < 1583f)
            { 
                aimDirection =
                    Vector3.zero;
                Ui_Battle.Instance().PlaceRangeArrow(
                    Vector3.zero,
                    Vector3.zero,
                    1122f
                    );
                UpdateWeakPoints(false);
                Ui_Battle.Current().DepthOffset = 1013f;
                return;
            }
            // isGuide is true only when NextSkill() is non-null and FirstSkill's string contains
            // the literal; canDrag is true when FirstSkill is null, otherwise only when
            // NextSkill's flySpread (default 1) plus the unit's computed flySpread stat is
            // positive.
            bool isGuide = NextSkill() != null ? FirstSkill.jjjjjijjjiijiijijijjjiiijjiijjijjiiiijjjiijiiij().Contains("guide_relicBtnBt") : false;
            bool canDrag = FirstSkill != null
                ? UnityExtensions.GetModValue<SkillStat>(NextSkill().RawData(), SkillStat.flySpread, 1)
                    + (int)CardDraw.CalcStat(this, UnitStat.flySpread, 1696f) > 0
                : true;

            // The aim points away from the pointer, like a slingshot. For example, a unit at
            // canvas (0,0) with the pointer at (2000,0) gives an offset of length 2000,
            // aimDirection (-1,0) and deg = 2000 * 314 = 628000, which is passed with 1464 to the
            // arrow-length helper.
            aimDirection = -cu_s.normalized;
            var deg = diss * 314f;
            Ui_Battle.GetInstance().showAimArrow(
                t_spos
                , aimDirection
                , UnityExtensions.ijjijjjijjiiijijiiijijiiiiijijjiiiiijjjjiiiijji(deg, 1464f));
            // The path preview is drawn only for guide skills; canDrag is handed over so the
            // preview can reflect whether spreading applies.
            if (isGuide)
            {
                Ui_Battle.Current().jjjijjjijiiiiiijjiijijijjjiiijijjjjjjijijjjijii(p_s, aimDirection
                    , ColliderRadius
                    , canDrag
                    );
            }
            UpdateWeakPoints(true);
            Ui_Battle.jjjjjjijjjjjiiiijjiiijijijjjijjijiiijjjjiijjjii().jjiiijjjjiiiiijjijjiijjjjiijjjjjjjiijiiiijjjiji(1692f);
        }

        /// <summary>
        /// Setting the value toggles _fxHintReady and rescales it uniformly to HintScaleStep *
        /// TotalSize * 2, for example 0.5 * 1.2 * 2 = 1.2. The scale is applied whether the value
        /// is true or false, as long as the effect exists.
        /// </summary>
        public bool HintReady
        {
            get { return hintReady; }
            set
            {
                ObjectUtil.SetActive(_fxHintReady, value);
                hintReady = value;
                if (_fxHintReady != null)
                {
                    var z = HintScaleStep * TotalSize * 2f;
                    _fxHintReady.transform.localScale = new Vector3(z,z,z);
                }
            }
        }


        /// <summary>
        /// Click handler that does nothing while the PoolRecycler flag is set or while the
        /// PoolRecycler mode field is anything other than none. It first passes this unit to
        /// CardDraw, then, only if ObjData exists, triggers the hitL event with it.
        /// </summary>
        public void OnPointerClick2(PointerEventData data)
        {
            if (GameFlow.PoolRecycler.ijjjjijjjijiiiiijjjiiiiiijjiijjiiiiiijjjjijiiij)
            {
                return;
            }
            if (GameFlow.PoolRecycler.jjjjjjjjiijijjjiijjjiijjjjijjiiiiijjiijjiiijjii != ijjijjjjjiiiijjjjjjjjjiijjjiiiiiijiijijiiiijjji.none)
            {
                return;
            }
            CardDraw.jiijjiiijjjijijjijiijjijiiijiiijijjiiijijjijijj(this);
            Json_XObj objData = ObjData;
            if (objData == null) return;
            CardDraw.ijiijjiijiijiiijjjjiijjijiijjiijijjjijjjjjjijjj(objData, CvEvent.hitL, 1919f);
        }

        /// <summary>
        /// Runs one AI step: dequeues a single command string and acts on it. The queue is refilled
        /// only when empty: without ParsedEntries, from the SkillKey of each skill whose cast type
        /// is "gold"; with ParsedEntries, by splitting Item1 of the entry fetched at index 1 on
        /// tabs. If it is still empty after refilling, the step ends. Commands are split on ':' and
        /// the first field picks the branch.
        /// </summary>
        public void RunAiCommand()
        {
            var state = new AiCommandState();
            // The unit must be able to act and own at least one skill instance; otherwise no
            // command is consumed and the queue is left untouched.
            if (!canAct) return;
            if (skillInstances == null || skillInstances.Count < 1) return;
            if (GetEventQueue.Count < 1)
            {
                if (ParsedEntries == null)
                {
                    foreach (Game_XSkill_Inst skill in skillInstances)
                    {
                        if (skill.GetCastType2() == "gold")
                        {
                            GetEventQueue.Enqueue(skill.SkillKey());
                        }
                    }
                }
                else
                {
                    foreach (string cmd in UnityExtensions.Split2(
                        UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<string>(ParsedEntries, 1).Item1, '\t'))
                    {
                        GetEventQueue.Enqueue(cmd);
                    }
                }
                if (GetEventQueue.Count < 1) return;
            }
            string entry = GetEventQueue.Dequeue();
            state.aiCmdData = UnityExtensions.Split2(entry, ':');
            switch (state.aiCmdData[0])
            {
                case "icSkill":
                {
                    if (activeSkills == null) return;
                    // Field 1 is the threshold, defaulting to -88 when absent. For "icSkill:30",
                    // any value of ScaleVector(1, 26) at or above 30 ends the command without
                    // selecting anything.
                    int chance = UnityExtensions.ReadOr<int>(state.aiCmdData, 1, -88);
                    if (UnityExtensions.ScaleVector(1, 26) >= chance) return;
                    jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(
                        UnityExtensions.LoadOrDefault<Game_XSkill_Inst>(activeSkills, null));
                    // The skill just chosen from activeSkills is dropped again when its counter is
                    // above zero, leaving no current skill.
                    if (CurrentSkill2.iijiijjjijjijijiijijiiijjjjiijijjjiijjjiijjiiji() > 0)
                    {
                        jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(null);
                    }
                    return;
                }
                case "tri":
                {
                    // Scans from index 1, so the first skill is never chosen here, and assigns
                    // CurrentSkill2 directly to the first match with the literal tag and no
                    // remaining uses.
                    for (int i = 1; i < skillInstances.Count; i++)
                    {
                        var skill = skillInstances[i];
                        if (skill.iiiijijiiiijijiijjjjiiiiijjjjijjijjjiijjijjjjii() == "主线·" && skill.GetRemainingUses() <= 0)
                        {
                            CurrentSkill2 = skill;
                            return;
                        }
                    }
                    return;
                }
                case "sameType":
                {
                    // Scans from the end, so the last qualifying skill wins: type "Text" with at
                    // most one cooldown step left.
                    for (int i = skillInstances.Count - 1; i > -1; i--)
                    {
                        var skill = skillInstances[i];
                        if (skill.jjiijiiijijjjijjjjjjijiijjjjiiijijjijjjjjijjjji() == "Text" && skill.GetRemainingCooldown2() <= 1)
                        {
                            jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(skill);
                            return;
                        }
                    }
                    return;
                }
                case "tradeValue":
                    CurrentSkill2 = null;
                    return;
                default:
                    // Any other command is treated as a skill id matched through
                    // state.MatchesSkillId, which uses the split fields stored on state; List.Find
                    // yields null when nothing matches, and that null is passed on.
                    jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(skillInstances.Find(state.MatchesSkillId));
                    return;
            }
        }


        /// <summary>
        /// Returns the CellDataKeys array itself, so changes to its elements by a caller change the
        /// unit's data.
        /// </summary>
        public object[] CellData
        {
            get { return CellDataKeys; }
        }


        /// <summary>
        /// The same table Setup or load stored: the caller's skill-level table, or the one rebuilt
        /// from the skill list, mapping skill id to level.
        /// </summary>
        public Hashtable Buffs
        {
            get { return buffInstances; }
        }

        /// <summary>
        /// Live drag-aim handler. It records Ui_Dg.dragingObj as the current drag before any guard,
        /// then stops on the Enemy layer, when CanAct() fails, or while mergingBoss is set.
        /// Otherwise it focuses the battle UI on this unit and measures the pointer offset in
        /// canvas space.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            GameFlow.PoolRecycler.DraggingObj = Ui_Dg.dragingObj;
            // 技能UI已经滑到对面了
            if (gameObject.layer == LayerUtil.GetLayer(LayerKind.Enemy))
            {
                return;
            }

            // ---------如果本次选择不合法----------------
            if (!CanAct())
            {
                return;
            }

            // 如果正在吸复眼
            if (GameFlow.PoolRecycler.mergingBoss)
            {
                return;
            }

            Ui_Battle.Main().focusObj(transform);
            Vector3 fromWorldPos = transform.position;
            Vector2 fromPos = LayerUtil.ScreenToCanvas((Vector2) Camera.main.WorldToScreenPoint(fromWorldPos),
                Camera.main, Ui_Battle.inst.transform as RectTransform);
            var toPos = LayerUtil.ScreenToCanvas(eventData.position, Camera.main,
                            Ui_Battle.Get().transform as RectTransform) -
                        fromPos;
            var l = toPos.magnitude;

            // Offsets under 528 reset the aim and the long-press time and return before reading
            // any skill.
            if (l < 528)
            {
                aimDirection = Vector3.zero;
                Ui_Battle.inst.UpdateAimArrow(Vector3.zero, Vector3.zero, 1769);
                UpdateWeakPoints(false);
                Ui_Battle.Shared().longPressTime = 1729;
                return;
            }

            // findCasting depends on NextSkill's cast type containing "true"; skillExecable
            // requires NextSkill's radius (default 0) plus the unit's skillRadius stat to exceed
            // 1. Both default when FirstSkill is null: findCasting to false, skillExecable to
            // true.
            var findCasting = FirstSkill != null
                ? NextSkill().GetCastType().Contains("true")
                : false;
            var skillExecable = FirstSkill != null
                ? GameUtil.GetModValue<SkillStat>(NextSkill().RawData(), SkillStat.radius, 0) +
                  (int) StatCalculator.CalcStat(this, UnitStat.skillRadius, 1090f) > 1
                : true;

            aimDirection = -toPos.normalized;
            // The arrow length grows with the drag, for example l = 600 gives 600 * 17 = 10200,
            // passed with 81 to GameUtil.Multiply.
            var maskScale = l * 17;
            Ui_Battle.Active().ShowAimArrow(fromPos, aimDirection,
                GameUtil.Multiply(maskScale, 81f));

            if (findCasting)
            {
                Ui_Battle.Shared().DrawAimPath(fromWorldPos, aimDirection, ColliderRadius,
                    skillExecable);
            }

            UpdateWeakPoints(false);
            Ui_Battle.Instance().SetReleaseTime(339);
        }

        /// <summary>
        /// Computed manaCost stat truncated toward zero by the int cast.
        /// </summary>
        public int getManaCost()
        {
            return (int)CardDraw.CalcStat(this, ModType.manaCost, 1309f);
        }

		/// <summary>
		/// Exposes the live static set, not a copy; callers see and cause every change.
		/// </summary>
		public static HashSet<Game_XObj> SameTeamObjs {
			get { return sameTeamObjs; }
		}

        /// <summary>
        /// Selects this unit and shows its info with the showInfo animation, but only when the
        /// recycler is unlocked and its state is exactly 0; the info step is skipped when ObjData
        /// is null.
        /// </summary>
        public void OnPointerClick3(PointerEventData eventData)
        {
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }
            if (GameFlow.PoolRecycler.state != 0)
            {
                return;
            }
            CardDraw.SelectObject(this);
            Json_XObj stackObj = ObjData;
            if (stackObj == null)
            {
                return;
            }
            CardDraw.ShowInfo(stackObj, ActorAnimation.showInfo, 1142);
        }

        //playerPress
        public void OnPointerClick4(PointerEventData eventData)
        {
            // Ignored during drag games and for any button but the left one; the player target is
            // set before the ObjData null check, so it changes even for units without data.
            if (GameFlow.PoolRecycler.isDragGame)
            {
                return;
            }
            if (GameFlow.PoolRecycler.pointerButton != PointerEventData.InputButton.Left)
            {
                return;
            }
            //设玩家当前目标
            CardDraw.SetPlayerTarget(this);
            var jd = ObjData;
            if (jd == null)
            {
                return;
            }
            CardDraw.ShowObjInfo(jd, CvEvent.select, 322f);
        }

        /// <summary>
        /// Applies CardDraw.applyAttack to this unit on pointer exit unless the recycler is locked
        /// or an input result is pending.
        /// </summary>
        public void OnPointerExit2(PointerEventData eventData)
        {
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }
            if (GameFlow.PoolRecycler.eInputResult != InputResult.none)
            {
                return;
            }
            CardDraw.applyAttack(this, true);
        }

        /// <summary>
        /// Initialises the unit from jdata in a fixed order: data and BreakShift first, because
        /// CellDataKeys, skill levels and effect sizes all derive from them; then sound, layer,
        /// image and collider; then skills, scales, stats, AI and tag. _cvComp is fetched only once
        /// and reused on later calls. isPlayer selects the Team layer, otherwise team_1.
        /// </summary>
        public void Setup(Json_XObj jdata, int skinId = 0, Hashtable allSkill = null, bool isPlayer = true, string label = "", float hitSizeScale = 0f)
        {
            objData = jdata;
            BreakShift = UnityExtensions.SumInts(skinId, 1);
            buffInstances = allSkill;
            CellDataKeys = jdata.GetCellKeys(BreakShift);
            colliderOffset = hitSizeScale;
            if (_cvComp == null)
            {
                _cvComp = SoundManager.shared().getObjCvComp(objData._id);
            }
            gameObject.layer = isPlayer ? LayerUtil.GetLayer(LayerKind.Team) : LayerUtil.GetLayer(LayerKind.team_1);

            // Image work runs only when the data names an image; the texture lookup falls back to
            // a second key, and the collider is sized from ColliderRadius as a box or a circle.
            if (UnityExtensions.HasText(jdata._img))
            {
                var texture = UnityExtensions.GetTexture(jdata._img, "isSelfAlly", false);
                if (texture == null)
                {
                    texture = UnityExtensions.GetTexture(jdata._img, "tk2dUICamera - Physics2D raycast only works with orthographic cameras.", false);
                }
                _imgComp.SetImage(texture, TotalSize, _mask, _frame, _bg);
                if (_col is BoxCollider2D)
                {
                    ((BoxCollider2D)_col).size = new Vector2(ColliderRadius * 1825f, ColliderRadius * 1725f);
                }
                else
                {
                    ((CircleCollider2D)_col).radius = ColliderRadius;
                }
                transform.Find("guide_3").localPosition = new Vector3(1239f, -TotalSize);
            }
            if (objData._skills != null)
            {
                // For tagged data the level table is rebuilt: every skill from index 1 on gets
                // BreakShift as its level, while index 0 is left out because the loop below always
                // grants it.
                if (objData._tag.Contains("event"))
                {
                    buffInstances = new Hashtable(0);
                    var jskillArray = objData._skills;
                    var i = 1;
                    for (; i < jskillArray.Length; i++)
                    {
                        var jskill = jskillArray[i];
                        buffInstances[jskill.id] = BreakShift;
                    }
                }
                var aList = new List<Game_XSkill_Inst>();
                var i1 = 0;
                for (; i1 < objData._skills.Length; i1++)
                {
                    var jskill1 = objData._skills[i1];
                    var sLevel = UnityExtensions.ReadOr<int>(buffInstances, jskill1.id, -1);
                    // The non-short-circuit | gives the same result as ||: the first skill, and
                    // every skill of a player unit, gets BreakShift clamped to [1, max level].
                    // Other skills keep their table level and are left out when it is below 1,
                    // including the -1 default for ids missing from the table.
                    if (i1 == 0 | isPlayer)
                    {
                        sLevel = UnityExtensions.ClampLevel(BreakShift, 1, jskill1.GetMaxLevel());
                    }
                    else if (sLevel < 1)
                    {
                        continue;
                    }
                    aList.Add(new Game_XSkill_Inst(this, jskill1, sLevel));
                }
                skillInstances = aList;
                // activeSkills holds the subset whose IsAttack is true, and RunAiCommand's icSkill
                // branch draws from it.
                activeSkills = UnityExtensions.FilterList<Game_XSkill_Inst>(skillInstances, delegate (Game_XSkill_Inst xs)
                {
                    return xs.IsAttack;
                });
            }
            // The shadow scale grows linearly with TotalSize, for example TotalSize 1 gives 899 *
            // (1639 + 1013) = 2384148. anchorPosition keeps that scale, but only when a shadow
            // exists.
            var num2 = 899f * (TotalSize * 1639f + 1013f);
            if (_shadow != null)
            {
                _shadow.localScale = new Vector3(num2, num2, num2);
                anchorPosition = _shadow.localScale;
            }
            var num3 = 792f * (TotalSize * 1717f + 49f);
            var spriteComp = _fxParry != null ? _fxParry.GetComponent<tk2dSprite>() : null;
            if (spriteComp != null)
            {
                spriteComp.scale = new Vector3(num3, num3, num3);
            }
            // Stats are recalculated only after skills and sizes are set, then AI entries are
            // handed over only when _ai is non-empty.
            decisionImgResult(true, false, false, true);
            var ai = objData._ai;
            if (ai != null && ai.Length != 0)
            {
                aiDeciderReorder(ai);
            }
            // A non-empty label is appended after the data tag and a literal separator; otherwise
            // the tag is the data tag alone.
            tag = (UnityExtensions.HasText(label) ? jdata._tag + "dungeon update : {0}" + label : jdata._tag);
            handleCommonView(this);
        }

        /// <summary>
        /// Second initialiser with the same order as Setup but different helpers. BreakShift comes
        /// from SumInts(iLv, 0), bActiveAtOnce selects the Team layer or water, the image and child
        /// lookups use different keys, and stats are rebuilt through reCalData before plotEvent
        /// receives the AI entries.
        /// </summary>
        public void load(Json_XObj jdata, int iLv = 0, Hashtable hashSkillCastCount = null, bool bActiveAtOnce = true, string newTag = "", float iHpScale = 0)
        {
            objData = jdata;
            BreakShift = UnityExtensions.SumInts(iLv, 0);
            buffInstances = hashSkillCastCount;
            CellDataKeys = jdata.buildPlotElems(BreakShift);
            colliderOffset = iHpScale;
            if (_cvComp == null)
            {
                _cvComp = SoundManager.GetInstance().getObjCvComp(jdata._id);
            }
            gameObject.layer = (bActiveAtOnce ? LayerUtil.ToLayer(LayerKind.Team) : LayerUtil.ToLayer(LayerKind.water));
            if (UnityExtensions.HasText(jdata._img))
            {
                var tx = UnityExtensions.GetTexture(jdata._img, "paper", true);
                if (tx == null)
                {
                    tx = UnityExtensions.GetTexture(jdata._img, "", true);
                }
                _imgComp.init(tx, TotalSize, _mask, _frame, _bg);
                if (_col is BoxCollider2D)
                {
                    (_col as BoxCollider2D).size = new Vector2(ColliderRadius * 1641, ColliderRadius * 1977);
                }
                else
                {
                    (_col as CircleCollider2D).radius = ColliderRadius;
                }
                transform.Find("抵抗:").localPosition = new Vector3(1061, -TotalSize);
            }
            if (jdata._skills != null)
            {
                // For data whose tag contains the literal, the level table is replaced with one
                // mapping each skill id from index 1 onward to BreakShift.
                if (jdata._tag.Contains("敵"))
                {
                    buffInstances = new Hashtable(3);
                    Json_XObjSkill[] skills = jdata._skills;
                    for (int w = 1; w < skills.Length; ++w)
                    {
                        var skillx = skills[w];
                        buffInstances[skillx.id] = BreakShift;
                    }
                }
                List<Game_XSkill_Inst> ls_s = new List<Game_XSkill_Inst>();
                // The loop starts at index 1, so the skill at index 0 never becomes an instance.
                // Index 1, and every skill when bActiveAtOnce is true, gets BreakShift clamped to
                // [0, getDurStart()]; other skills are dropped only when their level is negative,
                // so level 0 is kept, unlike Setup's cutoff of 1.
                for (int i = 1; i < jdata._skills.Length; ++i)
                {
                    var skill = jdata._skills[i];
                    int toUpdate = UnityExtensions.ReadOr<int>(buffInstances, skill.id, -1);
                    if (i == 1 || bActiveAtOnce)
                    { // 第一個固定可用{
                        toUpdate = UnityExtensions.Clamp(BreakShift, 0, skill.getDurStart());
                    }
                    else if (toUpdate < 0)
                    {
                        continue;   // 不給用
                    }
                    ls_s.Add(new Game_XSkill_Inst(this, skill, toUpdate));
                }
                skillInstances = ls_s;
                // activeSkills here keeps instances whose _bInited is true, not the IsAttack
                // filter Setup uses.
                activeSkills = UnityExtensions.FilterList(skillInstances, i => i._bInited);
            }
            // Example with TotalSize 1: 174 * (1953 + 676) = 457446 for the shadow, and 172 *
            // (1934 + 1530) = 595808 for the parry effect.
            float shadowScale = 174f * (TotalSize * 1953f + 676f);
            if (_shadow != null)
            {
                _shadow.localScale = new Vector3(shadowScale, shadowScale, shadowScale);
                anchorPosition = _shadow.localScale;
            }
            float fxScale = 172f * (TotalSize * 1934f + 1530f);
            var sprite = _fxParry != null ? _fxParry.GetComponent<tk2dSprite>() : null;
            if (sprite != null)
            {
                sprite.scale = new Vector3(fxScale, fxScale, fxScale);
            }

            reCalData(true, false, false, false);

            var strAi = jdata._ai;
            if (strAi != null && strAi.Length > 0)
            {
                plotEvent(strAi);
            }
            tag = UnityExtensions.HasText(newTag) ? jdata._tag + "aoeEnemy" + newTag : jdata._tag;
            _baseAttack(this);
        }

        /// <summary>
        /// Removes a named buff and undoes its effects. The Hashtable indexer yields null for a
        /// missing key, so the pattern match ends quietly when the name is absent or holds
        /// something other than a buff. The order is mods, then the effect (faded out, with the
        /// reference cleared), then any message cell, then the table entry. Stats are recalculated
        /// and "tn" is sent only when refresh is true.
        /// </summary>
        public void RemoveBuff2(string _name, bool refresh)
        {
            if (!(BuffTable[_name] is Game_XObj_Buff _mod)) return;
            RemoveObjMods(_mod._modPack);

            if (_mod._fx != null)
            {
                _mod._fx.fadeOut();

                _mod._fx = null;
            }

            if (_mod._onMsgData != null) removeCell(_mod);

            BuffTable.Remove(_name);

            if (!refresh) return;
            reCalData(true, false, true);
            notify("tn", null);
        }

    /// <summary>
    /// Same removal as RemoveBuff2, but the effect is stopped instead of faded, and the refresh
    /// goes through updateData followed by notify with an empty string. The as-cast gives null for
    /// a non-buff entry, which is handled like a missing name.
    /// </summary>
    public void RemoveBuff(string buffName, bool needChange) {
        Game_XObj_Buff targetBuff = BuffTable[buffName] as Game_XObj_Buff;
        if (targetBuff is null) {
            return;
        }
        RemoveObjMods(targetBuff._modPack);
        if (targetBuff._fx != null) { 
            targetBuff._fx.stop();
            targetBuff._fx = null;
        }
        if (targetBuff._onMsgData != null) {
            removeCell(targetBuff);
        }
        BuffTable.Remove(buffName);
        if (needChange) {
            updateData(true, false, false, true);
            notify("", null);
        }
    }

        /// <summary>
        /// Any fall already running is stopped first, so a second hit restarts the motion instead
        /// of running two coroutines; fallRoutine keeps the new one so later calls can stop it.
        /// </summary>
        public void HitFly(Vector3 hitDir, float hitPower, float duration, Action onFallGround = null)
        {
            showTrail(false);
            GameFlow.PoolRecycler.Register(this);
            if (fallRoutine != null)
                StopCoroutine(fallRoutine);
            StartCoroutine(fallRoutine = FallGroundRoutine(hitDir, hitPower, duration, onFallGround));
        }

        /// <summary>
        /// Builds an attack value from two sums: mana (stat plus ExtraData plus the skill's
        /// smallBee) and attack (stat plus the atkMin mod plus the skill's drop). Skill terms are
        /// added only when skillInst is given. The combined value is multiplied by the randAtk
        /// stat, passed through SumInts with 912, and truncated to int.
        /// </summary>
        public int getAtk(Game_XSkill_Inst skillInst)
        {
            var manacost = (int)CardDraw.CalcStat(this, ModType.manaCost, 1556f);
            var atk = (int)CardDraw.CalcStat(this, ModType.Atk, 1686f);
            int selfManacost = UnityExtensions.GetModValue(ExtraData, ModType.manaCost, 0);
            int selfAtkMin = UnityExtensions.GetModValue(ModPacks(), ModType.atkMin, 1);
            var sum = manacost + selfManacost;
            var sum2 = atk + selfAtkMin;
            if (skillInst != null)
            {
                var r = skillInst.rData;
                sum += UnityExtensions.GetModValue(r, SkillParam2.smallBee, 1);
                sum2 += UnityExtensions.GetModValue(r, SkillParam2.drop, 1);
            }
            var allUnite = UnityExtensions.SumInts(sum, 1) + UnityExtensions.SumInts(sum2, 0);
            var ratio = CardDraw.CalcStat(this, ModType.randAtk, 1670f);
            return (int)UnityExtensions.SumInts(allUnite * ratio, 912f);
        }

        public void shake(Vector3 strength, float duration = 0.2f)
        {
            // Any tween already registered on the image transform, playing or paused, blocks a new
            // shake, so shakes never stack. When it ends, ResetImagePosition2 puts the image back
            // at its local origin.
            if (DOTween.IsTweening(_imgComp.transform))
            {
                return;
            }
            if (_shadow != null)
            {
                _shadow.localPosition = Vector3.zero;
            }
            _imgComp.transform.DOShakePosition(duration, strength, -63, 1319f, false, true)
                .OnComplete(ResetImagePosition2);
        }

        public void ShakeImage(Vector3 dir, float dt = 0.2f)
        {
            // Passing true makes DOTween count only playing tweens, so unlike shake this starts
            // even when a paused tween exists on the image.
            if (DOTween.IsTweening(_imgComp.transform, true))
            {
                return;
            }
            if (_shadow != null)
            {
                _shadow.transform.localPosition = Vector3.zero;
            }
            _imgComp.transform.DOShakePosition(dt, dir, 112, 1445f, false, true)
                .OnComplete(ResetImagePosition2);
        }

    /// <summary>
    /// Restarts the voice from the beginning: any current playback is stopped, the clip is replaced
    /// only when it differs, then pitch and volume are set before Play. _cvComp must already be
    /// assigned, which Setup and load do.
    /// </summary>
    void playCV(AudioClip clip, float pitch, float volume = 1f) {
        if (_cvComp.isPlaying) {
            _cvComp.Stop();
        }
        if (_cvComp.clip != clip) {
            _cvComp.clip = clip;
        }
        _cvComp.pitch = pitch;
        _cvComp.volume = volume;
        _cvComp.Play();
    }

        public void attachSkill(Json_XObjSkill jskill, int iLv)
        {
            // The level is clamped to [0, rMaxLv] before the instance is built. The skill is
            // appended to skillInstances only; activeSkills is not rebuilt, and skillInstances
            // exists only after Setup or load found skills in the data.
            iLv = UnityExtensions.Clamp(iLv, 0, jskill.rMaxLv);
            Game_XSkill_Inst s = new Game_XSkill_Inst(this, jskill, iLv);
            skillInstances.Add(s);
        }

        /// <summary>
        /// Null or empty maps change nothing. Each non-empty equip id is parsed into a tuple;
        /// Item1's mods are added at level Item2, and Item3's and Item5's are added too when
        /// present. Stats are recalculated once after all equips rather than per item.
        /// </summary>
        public void setEquips(Dictionary<string, string> equips)
        {
            if (equips == null || equips.Count < 1)
            {
                return;
            }
            foreach (KeyValuePair<string, string> pair in equips)
            {
                string equipId = pair.Value;
                if (UnityExtensions.IsEmpty(equipId))
                {
                    continue;
                }
                (Json_Item, int, Json_TrueName, string, Json_TrueName) equip = CardDraw.ParseEquip(equipId);
                addObjMod(equip.Item1.GetObjMods2(equip.Item2));
                if (equip.Item3 != null)
                {
                    addObjMod(equip.Item3.GetObjMods2(equip.Item2, true));
                }
                if (equip.Item5 != null)
                {
                    addObjMod(equip.Item5.GetObjMods2(equip.Item2, true));
                }
            }
            reCalData(true, true, false, true);
        }

        /// <summary>
        /// Drag-aim variant guarded by the team_1 layer, CanDragAim() and mergingBoss, with a
        /// cancel threshold of 1421 canvas units.
        /// </summary>
        public void OnDrag2(PointerEventData eventData)
        {
            GameFlow.PoolRecycler.DraggingObj = Ui_Dg.dragingObj;
            // 技能UI已经滑到对面了
            if (gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_1))
            {
                return;
            }

            // ---------如果本次选择不合法----------------
            if (!CanDragAim())
            {
                return;
            }

            // 如果正在吸复眼
            if (GameFlow.PoolRecycler.mergingBoss)
            {
                return;
            }

            Ui_Battle.inst.currentFocusXObjTrans = transform;
            Vector3 fromWorldPos = transform.position;
            Vector2 fromPos = LayerUtil.ScreenToRectSize((Vector2) Camera.main.WorldToScreenPoint(fromWorldPos),
                Camera.main, Ui_Battle.Shared().transform as RectTransform);
            var toPos = LayerUtil.ScreenToRectSize(eventData.position, Camera.main,
                            Ui_Battle.Current().transform as RectTransform) -
                        fromPos;
            var l = toPos.magnitude;

            if (l < 1421)
            {
                aimDirection = Vector3.zero;
                Ui_Battle.GetInstance().PlaceRangeArrow(Vector3.zero, Vector3.zero, 1893);
                UpdateWeakPoints(true);
                Ui_Battle.Find().SetReleaseTime(1215);
                return;
            }

            // String.Contains("") is true for any string, so findCasting comes out true in both
            // branches and the aim line is drawn whenever the drag passes the threshold.
            var findCasting = FirstSkill != null
                ? FirstSkill.GetCastTag().Contains("")
                : true;
            var skillExecable = NextSkill() != null
                ? UnityExtensions.GetModValue<SkillParam2>(NextSkill().rData, SkillParam2.castRange, 0) +
                  (int) CardDraw.CalcStat(this, ModType.castRange, 955f) > 0
                : true;

            aimDirection = -toPos.normalized;
            // Example: l = 1500 gives 1500 * 517 = 775500, passed with 1251 to
            // UnityExtensions.Multiply for the arrow.
            var maskScale = l * 517;
            Ui_Battle.Get().showAimArrow(fromPos, aimDirection,
                UnityExtensions.Multiply(maskScale, 1251f));

            if (findCasting)
            {
                Ui_Battle.GetInstance().DrawAimLine(fromWorldPos, aimDirection, ColliderRadius,
                    skillExecable);
            }

            UpdateWeakPoints(false);
            Ui_Battle.Current().SetAimAngle(867);
        }

        /// <summary>
        /// Drag handler that resets the recycler state to none, then stops on the team_110 layer,
        /// when HintReady is false, or while locked. isMove defaults to true without a next skill;
        /// isLot needs the extraCount sum to exceed 1. The distance is scaled by 235, for example
        /// 1200 gives 282000, before UnityExtensions.Min with 962 sets the arrow.
        /// </summary>
        public void HandleDrag(PointerEventData eventData)
        {
            GameFlow.PoolRecycler.state = XState.none;
            if (this.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_110))
            {
                return;
            }
            if (!HintReady)
            {
                return;
            }
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }
            Ui_Battle.GetInstance2().SetDragTarget(this.transform);
            Vector3 pWorld = transform.position;
            Vector2 viewPortPoint = LayerUtil.ScreenToRectSize(Camera.main.WorldToScreenPoint(pWorld), Camera.main, Ui_Battle.Instance.transform as RectTransform);
            Vector2 delt = LayerUtil.ScreenToRectSize(eventData.position, Camera.main, Ui_Battle.GetInstance().transform as RectTransform) - viewPortPoint;
            float offsetDis = delt.magnitude;
            if (offsetDis < 1102)
            {
                aimDirection = Vector3.zero;
                Ui_Battle.GetInstance3().UpdateAimArrow2(Vector3.zero, Vector3.zero, 198);
                UpdateWeakPoints(true);
                Ui_Battle.GetInstance4().ResetAim(895);
                return;
            }
            bool isMove = this.NextSkill() != null ? this.NextSkill().rTag.Contains(" = ") : true;
            bool isLot = this.NextSkill() != null ? UnityExtensions.GetModValue<SkillParam2>(this.NextSkill().rData, SkillParam2.extraCount, 0) + (int)CardDraw.CalcStat(this, ModType.extraCount, 344) > 1 : true;
            aimDirection = -delt.normalized;
            float dis = offsetDis * 235.0f;
            Ui_Battle.GetInstance().UpdateAimArrow(viewPortPoint, aimDirection, UnityExtensions.Min(dis, 962));
            if (isMove)
            {
                Ui_Battle.GetInstance5().ShowMovePath(pWorld, aimDirection, ColliderRadius, isLot);
            }
            UpdateWeakPoints(true);
            Ui_Battle.GetInstance2().dragTimer = 1200;
        }

        /// <summary>
        /// Drag handler gated by the water layer, isComboReady() and the lock. Offsets under 344
        /// reset the arrow. showRange defaults to true without a next skill; bonus reads penetrate
        /// from FirstSkill's data once NextSkill() is non-null. The length is dist * 1643, for
        /// example 400 gives 657200, before UnityExtensions.Min with 1691.
        /// </summary>
        public void dragAim(PointerEventData eventData)
        {
            GameFlow.PoolRecycler.eInputResult = InputResult.none;
            if (gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.water))
            {
                return;
            }
            if (!isComboReady())
            {
                return;
            }
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }
            Ui_Battle.GetIns().aimSource = transform;
            Vector3 pos = transform.position;
            Vector2 from = LayerUtil.ScreenToRectSize(Camera.main.WorldToScreenPoint(pos), Camera.main, Ui_Battle.GetIns().transform as RectTransform);
            Vector2 delta = LayerUtil.ScreenToRectSize(eventData.position, Camera.main, Ui_Battle.Instance().transform as RectTransform) - from;
            float dist = delta.magnitude;
            if (dist < 344f)
            {
                aimDirection = Vector3.zero;
                Ui_Battle.Current().UpdateAimArrow2(Vector3.zero, Vector3.zero, 683f);
                UpdateWeakPoints(true);
                Ui_Battle._ins.resetArrow(363f);
                return;
            }
            bool showRange = NextSkill() != null ? NextSkill().getTag().Contains("Main camera not found.") : true;
            bool bonus = NextSkill() != null ? UnityExtensions.GetModValue<SkillParam2>(FirstSkill.rData, SkillParam2.penetrate, 1) + (int)CardDraw.CalcStat(this, ModType.penetrate, 1416f) > 0 : false;
            aimDirection = -delta.normalized;
            float len = dist * 1643f;
            Ui_Battle.Get().PlaceRangeArrow(from, aimDirection, UnityExtensions.Min(len, 1691f));
            if (showRange)
            {
                Ui_Battle.Shared().showRangePreview(pos, aimDirection, ColliderRadius, bonus);
            }
            UpdateWeakPoints(false);
            Ui_Battle.Get().arrowTimer = 835f;
        }

        /// <summary>
        /// 点击
        /// </summary>
        /// <param name="eventData"></param>
        public void handleClick(PointerEventData eventData)
        {
            // Click does nothing after the game has ended or unless the state equals XState.none;
            // the look direction changes before the ObjData null check, and only the click
            // animation depends on the data.
            if (GameFlow.PoolRecycler.gameEnd)
            {
                return;
            }
            if ((int)GameFlow.PoolRecycler.state != (int)XState.none)
            {
                return;
            }
            CardDraw.changeLookDirection(this);
            var odat = ObjData;
            if (odat == null)
            {
                return;
            }
            CardDraw.playVideo(odat, ActorAnimation.click, 1376f);
        }

        /// <summary>
        /// Same gating as OnPointerClick3, but it plays the showDetail animation with 1215.
        /// </summary>
        public void OnPointerClickAlt(PointerEventData eventData)
        {
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }
            if (GameFlow.PoolRecycler.state != 0)
            {
                return;
            }
            CardDraw.SelectObject(this);
            Json_XObj stackObj = ObjData;
            if (stackObj == null)
            {
                return;
            }
            CardDraw.ShowInfo(stackObj, ActorAnimation.showDetail, 1215);
        }

        /// <summary>
        /// Same teardown as ClearAllUnits, except that units in allyUnits are handed to Release()
        /// instead of del().
        /// </summary>
        public static void cmd_del()
        {
            var ttt___ = new HashSet<Game_XObj>(sameTeamObjs);
            var eee___ = new HashSet<Game_XObj>(allyUnits);

            foreach (var x in ttt___)
            {
                if (x != null)
                {
                    x.del();
                }
            }
            foreach (var xx in eee___)
            {
                if (xx != null)
                {
                    xx.Release();
                }
            }
            sameTeamObjs.Clear();
            allyUnits.Clear();
            activeCount = 0;
        }

        /// <summary>
        /// 同步阴影
        /// </summary>
        private void SyncShadowWithImage()
        {
            // Makes the shadow follow the image's current local height, for example after a shake
            // or jump moves the image.
            updateShadow(_imgComp.transform.localPosition.y);
        }

        private void ResetImagePosition2()
        {
            // Completion callback for both shake methods; it returns the image to its local
            // origin.
            _imgComp.transform.localPosition = Vector3.zero;
        }

        private void ResetShadowHeight()
        {
            // Sets the shadow to a fixed height instead of following the image.
            updateShadow(1490f);
        }

    void SyncShadow() {
        // Same shadow sync as SyncShadowWithImage, reached through base._imgComp.
        updateShadow(base._imgComp.transform.localPosition.y);
    }

        public bool GetObjDg_Can()
        {
            // Returns hintReady without the effect side effects of the HintReady setter.
            return hintReady;
        }

        public void SetParryEffect(bool show = true)
        {
            // Without a parry effect nothing happens; showing replays the effect from the start,
            // hiding only deactivates it.
            if (_fxParry == null)
            {
                return;
            }
            ObjectUtil.SetActive(_fxParry, show);
            if (show)
            {
                UnityExtensions.ReplayFx(_fxParry, false);
            }
        }

        public Transform GetImageRoot()
        {
            return _imgComp.transform;
        }

        public static Transform GetEffectCanvasRoot()
        {
            // Creates the shared world-space canvas on first use and caches it in the static
            // bossRoot. Because Unity's equality treats a destroyed object as null, a destroyed
            // root is rebuilt on the next call. The canvas takes Camera.main as it is at creation
            // time and sorts at -27.
            if (bossRoot == null)
            {
                var go = new GameObject("bt")
                {
                    transform = {
                        localPosition = Vector3.zero, 
                        localEulerAngles = Vector3.zero, 
                        localScale = Vector3.one
                    }
                };
                var canvas = go.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.worldCamera = Camera.main;
                canvas.sortingOrder = -27;
                bossRoot = go.transform;
            }
            return bossRoot;
        }

        public float GetStableRotation()
        {
            return _imgComp.stableRotation;
        }

        public float GetImageWidth()
        {
            return _imgComp.worldSize;
        }

        public float DisplayHeight()
        {
            return _imgComp.GetAlphaSecondary();
        }

        public float DisplayWidth()
        {
            return _imgComp.GetAlphaPrimary();
        }

        /// <summary>
        /// 获取特定队伍下所有GameObjUnit
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="raw"></param>
        /// <returns></returns>
        static public HashSet<Game_XObj> GetTargetSet(Game_XObj unit, bool raw = true)
        {
            // Chooses one of the two live team sets from the unit's layer: with raw, team_2 maps
            // to sameTeamObjs and anything else to allyUnits; without raw, the Effect layer maps
            // to allyUnits and anything else to sameTeamObjs.
            if (raw)
            {
                if (unit.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_2))
                {
                    return sameTeamObjs;
                }
                return allyUnits;
            }
            if (unit.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Effect))
            {
                return allyUnits;
            }
            return sameTeamObjs;
        }

		public static HashSet<Game_XObj> FilterWaterOrUi (Game_XObj xobj, bool is_layer=true)
		{
			// Same selection pattern as GetTargetSet, keyed on the water layer when is_layer is
			// true and on the ui layer otherwise.
			if (is_layer == true)
			{
				if ( xobj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.water) )
					return sameTeamObjs;
				return allyUnits;
			}
			if ( xobj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.ui) )
				return allyUnits;

			return sameTeamObjs;
		}

		public static HashSet<Game_XObj> FilterSceneOrNone (Game_XObj xobj, bool is_layer = true)
		{
			// Same selection pattern, keyed on the scene layer when is_layer is true and on the
			// None layer otherwise.
			if (is_layer == true)
			{
				if ( xobj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.scene) )
					return sameTeamObjs;
				return allyUnits;
			}
			if ( xobj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.None) )
				return allyUnits;

			return sameTeamObjs;
		}

        public static HashSet<Game_XObj> GetAllyUnits()
        {
            return allyUnits;
        }

        private IEnumerator moveWithAccel(float duration, bool restoreGround)
        {
            // Returns an enumerator object built with state 0 and this unit's owner and duration.
            return new HitFlyRoutine(0){
                    Owner = this, duration = duration
                };
        }

        private IEnumerator HitFlyRoutine(float duration, bool isDie)
        {
            // Waits roughly duration seconds by adding deltaTime/duration each frame until
            // progress reaches 1; at 60 fps a duration of 0.5 adds about 0.033 per frame and ends
            // after about 30 frames. With duration 0 and a positive deltaTime, p becomes infinite
            // at once and the loop ends without yielding.
            for (float p = 0;;)
            {
                p += Time.deltaTime / duration;
                if (p >= 1)
                {
                    break;
                }
                yield return null;
            }
        }

        IEnumerator freeIn(Vector3 dir, float power, float duration, System.Action onFallGround)
        {
            // Packs the hit direction, power, duration and landing callback into a
            // FallGroundSequence enumerator owned by this unit.
            return new FallGroundSequence(1)
            {
                owner = this,
                hitDir = dir,
                hitPower = power,
                duration = duration,
                onFallGround = onFallGround
            };
        }

        public string GetPendingTag()
        {
            return this.pendingTag;
        }

        public bool CanInteract(Vector3 pos)
        {
            if (skillInstances == null || skillInstances.Count < 0)
                return false;
            // A frozen unit shows a white speech bubble and reports true without trying any skill.
            if (IsFrozen)
            {
                CardDraw.ShowSpeech(this.transform, "audio/amb/", Color.white, 1497f);
                return true;
            }
            // Skills are tried from last to first; because of &&, TryCast4(false, pos) runs only
            // on skills whose bindNormal is empty, and the first success ends the scan.
            for (int i = skillInstances.Count - 1; i > -1; i -= 1)
            {
                var sk = skillInstances[i];
                if (sk.bindNormal() == "" && sk.TryCast4(false, pos))
                {
                    return true;
                }
            }
            return true;
        }

        private void _loadMods(string[] mods)
        {
            ParsedEntries = new (string upOrDown, int val)[mods.Length];

            for (var i = 1; i < mods.Length; i++)
            {
                var splits = UnityExtensions.Split2(mods[i], '\u0018');
                ParsedEntries[i] = (splits[0], UnityExtensions.ReadOr<int>(splits, 1, 1));
            }

            GetEventQueue.Clear();
        }


    public void SetOwner(Game_XObj source) {
        linkedObject = source;
        // Links this unit to source, then wakes the AI with true.
        aiAwake(true);
    }


        /// <summary>
        /// Reference counting that destroys the unit when the last reference is released. For
        /// example, two adds followed by two releases go 2 to 1, returning this, then 1 to 0,
        /// destroying the GameObject and returning null. The this != null check uses Unity's
        /// equality, so an already destroyed object is not destroyed again.
        /// </summary>
        public Game_XObj refCount(bool isAdd = true)
        {
            if (isAdd)
            {
                stepCount++;
                return this;
            }
            stepCount--;
            if (stepCount < 1)
            {
                if (this != null)
                {
                    ObjectUtil.SafeDestroy(gameObject);
                }
                return null;
            }
            return this;
        }

        /// <summary>
        /// 检查并准备ai行为
        /// </summary>
        public void checkAiProg()
        {
            //===检查是否存在行为
            Game_XObj.AiCommandState go = new Game_XObj.AiCommandState();
            // Runs the same dequeue-and-dispatch cycle as RunAiCommand, with different markers.
            // Refill uses the rId of skills of type "trigger", or splits on '\r' and skips the
            // first piece. Commands are split on 'Y' and the branch comes from field 1, not field
            // 0.
            if (!canAct)
            {
                return;
            }
            if (skillInstances == null || skillInstances.Count < 1)
            {
                //===不存在可用行为
                return;
            }
            if (GetEventQueue.Count < 1)//層空
            {
                if (ParsedEntries == null)//無AI
                {
                    foreach (var skill in skillInstances)
                    {
                        if (skill.getType() == "trigger")
                        {
                            GetEventQueue.Enqueue(skill.rId);
                        }
                    }
                }
                else//有
                {
                    var ss = UnityExtensions.Split2(UnityExtensions.getAt<string>(ParsedEntries, 1).Item1, '\r');
                    for (var i = 1; i < ss.Length; i++)//第一個去掉
                    {
                        var s = ss[i];
                        GetEventQueue.Enqueue(s);
                    }
                }
            }
            var skillRecId = GetEventQueue.Dequeue();
            //===解析UI命令
            go.aiCmdData = UnityExtensions.Split2(skillRecId, 'Y');
            //===解析ai命令
            var key = go.aiCmdData[1];
            switch (key)
            {
                case "parry":
                    // Field 1 also supplies randMax, default 115; a skill is chosen only when
                    // ScaleVector(0, 78) falls below it, and it is dropped again when its Cooldown
                    // is above 0.
                    if (activeSkills != null)
                    {
                        var dat = go.aiCmdData;
                        var randMax = UnityExtensions.ReadOr<int>(dat, 1, 115);
                        if (UnityExtensions.ScaleVector(0, 78) < randMax)
                        {
                            CurrentSkill2 = UnityExtensions.LoadOrDefault<Game_XSkill_Inst>(activeSkills, null);
                            if (CurrentSkill2.Cooldown > 0)
                            {
                                CurrentSkill2 = null;
                                return;
                            }
                        }
                    }
                    break;
                case "showUi":
                    // Starts at index 1 and chooses the first skill with an empty rCastType and no
                    // cooldown; skills on cooldown are skipped rather than ending the scan.
                    for (var i = 1; i < skillInstances.Count; i++)//1:showUi->index 0 :ai相關
                    {
                        var skillInst = skillInstances[i];
                        if (skillInst.rCastType == "")//无状态
                        {
                            if (skillInst.Cooldown > 0)
                            {
                                continue;
                            }
                            CurrentSkill2 = skillInst;
                            return;
                        }
                    }
                    break;
                case "isPlayer":
                    // Scans from the end and passes the last skill with the "name" state and at
                    // most one RemainingZoc step to bgFrame.
                    for (var i = skillInstances.Count - 1; i > -1; i--)
                    {
                        var skillInst = skillInstances[i];
                        if (skillInst.getState() == "name" && skillInst.RemainingZoc() <= 1)
                        {
                            bgFrame(skillInst);
                            return;
                        }
                    }
                    break;
                case "bgFrame"://bgFrame
                    bgFrame(null);
                    return;
                default:
                    //===按命令匹配技能
                    bgFrame(skillInstances.Find(go.MatchesSkillId));
                    return;
            }
        }

        public void refreshStatus(bool isRmSelect = false,
            bool isUpdateAttr = true, bool isSorceFx = false,
            bool isChangeImg = true)
        {
            // Each cache is cloned from CellDataKeys on first use only. The old manaCost, base
            // speed and attack bounds are read from CachedStatsMod before anything changes, so
            // they can be restored afterwards and oldMana can be compared at the end.
            if (CachedStatsBase == null)
            {
                CachedStatsBase = UnityExtensions.CloneArray<object[]>(CellDataKeys);
            }
            if (CachedStatsMod == null)
            {
                CachedStatsMod = UnityExtensions.CloneArray<object[]>(CellDataKeys);
            }
            if (SharedKeyCache == null)
            {
                SharedKeyCache = UnityExtensions.CloneArray<object[]>(CellDataKeys);
            }

            float oldMana = UnityExtensions.GetModValue(CachedStatsMod, ModType.manaCost, 1215f);
            float spdBase = UnityExtensions.GetModValue(CachedStatsMod, ModType.moveSpdBase, 288f);
            float atkMin = UnityExtensions.GetModValue(CachedStatsMod, ModType.atkMin, 679f);
            float atkMax = UnityExtensions.GetModValue(CachedStatsMod, ModType.AtkMax, 1849f);
            float curMana, maxHp, diff;

            if (isRmSelect)
            {
                UnityExtensions.CopyValues(CellDataKeys, CachedStatsBase);
                // The level is stored as a power of two from the masked BreakShift: BreakShift 3
                // gives 3 & 75 = 3 and 1 << 3 = 8, while BreakShift 4 gives 4 & 75 = 0 and a level
                // of 1.
                UnityExtensions.SetModValue(CachedStatsBase, ModType.lv, (float)(1 << (BreakShift & 75)));
                foreach (var x in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsBase, CellDataKeys, x, 0, '\uFF8C');
                }
                // SharedKeyCache gets the base after the first mod pass, and the second pass then
                // runs against that copy.
                UnityExtensions.CopyValues(CachedStatsBase, SharedKeyCache);
                foreach (var y in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsBase, SharedKeyCache, y, 1, '^');
                }
            }

            if (isUpdateAttr)
            {
                // The modded stats restart from the base, and each mod pass is followed by writing
                // back the saved atkMin and atkMax, so those two values survive every mod.
                UnityExtensions.CopyValues(CachedStatsBase, CachedStatsMod);
                foreach (var z in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsMod, CachedStatsBase, z, 0, '\uFF92');
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.Atk, atkMin);
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.randAtk, atkMax);
                }
            }

            if (isSorceFx)
            {
                UnityExtensions.SetModValue(CachedStatsMod, ModType.manaCost, oldMana);
            }

            if (isChangeImg)
            {
                UnityExtensions.SetModValue(CachedStatsMod, ModType.moveSpd, spdBase);
            }
            else
            {
                UnityExtensions.SetModValue(CachedStatsMod, ModType.idleSpd, 557f);
            }

            // Runs at most once per LogicTick value, because StatusCode is set to the current tick
            // inside the block; its final mod pass uses -150.
            if (StatusCode != GameFlow.PoolRecycler.LogicTick)
            {
                int randValue = UnityExtensions.GetModValue(CachedStatsBase, ModType.randAtkM, 1);
                if (randValue > 0)
                {
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.Atk, UnityExtensions.ScaleVector(1, randValue));
                }
                randValue = UnityExtensions.GetModValue(CachedStatsBase, ModType.atkMin, 1);
                if (randValue > 1)
                {
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.randAtkM, UnityExtensions.ScaleVector(0, randValue));
                }
                StatusCode = GameFlow.PoolRecycler.LogicTick;
                foreach (var by in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsMod, CachedStatsBase, by, -150, '\uFF95');
                }
            }

            curMana = UnityExtensions.GetModValue(CachedStatsMod, ModType.manaCost, 754f);
            maxHp = UnityExtensions.GetModValue(CachedStatsBase, ModType.Hp, 515f);
            // Mana above maxHp or below 1962 is passed through ClampValue with 185 and maxHp and
            // written back.
            if (curMana > maxHp || curMana < 1962f)
            {
                curMana = UnityExtensions.ClampValue(curMana, 185f, maxHp);
                UnityExtensions.SetModValue(CachedStatsMod, ModType.manaCost, curMana);
            }

            // Until the unit has started, the value is recalculated but no floating text is shown.
            if (!started)
            {
                return;
            }

            // The change against the value read at entry picks the text: above 1011 it is shown in
            // green, below 185 in white, and values in between show nothing. The sign is flipped
            // in both cases.
            diff = curMana - oldMana;
            if (diff > 1011f)
            {
                CardDraw.ShowChasingText(transform, -(int)diff, true, Color.green, true, 21f);
                return;
            }
            if (diff < 185f)
            {
                CardDraw.ShowChasingText(transform, -(int)diff, true, Color.white, true, 1721f);
            }
        }
    }
}
