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
        public void FlashHint(
            Color fadeColor, 
            float duration=0.1f, 
            float itTime =0.0166f)
        {
            // Each flash gets its own state, captured by the tween callbacks, so a killed tween
            // cannot touch a newer flash.
            var state = new FlashState();
            state.Owner = this;
            state.color = fadeColor;
            state.interval = itTime;
            if (hintTween != null)
            {
                // Kill(false) stops the old tween without completing it, so its OnComplete and
                // rs() never run.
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

        public static void ClearAllUnits()
        {
            // Both sets are copied first so that del() can change the live sets without breaking
            // the enumeration.
            HashSet<Game_XObj> cp = new HashSet<Game_XObj>(sameTeamObjs);
            HashSet<Game_XObj> dd = new HashSet<Game_XObj>(allyUnits);

            foreach(Game_XObj obj in cp)
            {
                // Destroyed Unity objects compare equal to null, so they are skipped rather than
                // deleted twice.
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


        public bool IsHintReady
        {
            get { return hintReady; }
        }

        public void OnEndDrag4(PointerEventData data)
        {
            // The mode is reset to none before any early return, so a click that follows a drag is
            // not blocked by a stale mode.
            GameContext.ObjectPools.jjjjjjjjiijijjjiijjjiijjjjijjiiiiijjiijjiiijjii = ijjijjjjjiiiijjjjjjjjjiijjjiiiiiijiijijiiiijjji.none;
            if (gameObject.layer == LayerUtil.jiiijijjijjjjjijiijijjiiijjjiijiijjjjiijjjjiiii(LayerKind.btnMask)) return;
            if (!HintReady) return;
            if (GameContext.ObjectPools.ijjjjijjjijiiiiijjjiiiiiijjiijjiiiiiijjjjijiiij)
            {
                return;
            }
            Ui_Battle.Current().jjjiiiiiijiijjiiijjiiiiijiiiiiijijiiijiiijjjjij = transform;

            var p_s = transform.position;
            // The unit and the pointer are both mapped into the battle UI's rect space, so their
            // difference is measured in one space.
            var t_spos = LayerUtil.jjiiijjiijijjjjijjjijijjijijijijijjjjjiiiijjjii(
                (Vector2)Camera.main.WorldToScreenPoint(p_s),
                Camera.main,
                Ui_Battle.Instance().transform as RectTransform);

            var cu_s = LayerUtil.jjiiijjiijijjjjijjjijijjijijijijijjjjjiiiijjjii(
                data.position,
                Camera.main,
                Ui_Battle.Instance().transform as RectTransform) - t_spos;
            var diss = cu_s.magnitude;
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
            bool isGuide = NextSkill() != null ? FirstSkill.jjjjjijjjiijiijijijjjiiijjiijjijjiiiijjjiijiiij().Contains("guide_relicBtnBt") : false;
            // Dragging is allowed when there is no first skill. Otherwise the skill's flySpread
            // mod plus the unit's flySpread stat must be above zero.
            bool canDrag = FirstSkill != null
                ? UnityExtensions.GetModValue<SkillStat>(NextSkill().RawData(), SkillStat.flySpread, 1)
                    + (int)CardDraw.CalcStat(this, UnitStat.flySpread, 1696f) > 0
                : true;

            // The aim points away from the pointer, opposite to the drag.
            aimDirection = -cu_s.normalized;
            var deg = diss * 314f;
            Ui_Battle.GetInstance().showAimArrow(
                t_spos
                , aimDirection
                , UnityExtensions.ijjijjjijjiiijijiiijijiiiiijijjiiiiijjjjiiiijji(deg, 1464f));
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

        public bool HintReady
        {
            get { return hintReady; }
            set
            {
                ObjectUtil.SetActive(_fxHintReady, value);
                hintReady = value;
                if (_fxHintReady != null)
                {
                    // The scale is uniform. For example, a step of 0.5 and a TotalSize of 3 give a
                    // scale of 3.
                    var z = HintScaleStep * TotalSize * 2f;
                    _fxHintReady.transform.localScale = new Vector3(z,z,z);
                }
            }
        }


        public void OnPointerClick2(PointerEventData data)
        {
            if (GameContext.ObjectPools.ijjjjijjjijiiiiijjjiiiiiijjiijjiiiiiijjjjijiiij)
            {
                return;
            }
            // Taps are ignored while any mode other than none is active.
            if (GameContext.ObjectPools.jjjjjjjjiijijjjiijjjiijjjjijjiiiiijjiijjiiijjii != ijjijjjjjiiiijjjjjjjjjiijjjiiiiiijiijijiiiijjji.none)
            {
                return;
            }
            CardDraw.jiijjiiijjjijijjijiijjijiiijiiijijjiiijijjijijj(this);
            Json_XObj objData = ObjData;
            if (objData == null) return;
            CardDraw.ijiijjiijiijiiijjjjiijjijiijjiijijjjijjjjjjijjj(objData, CvEvent.hitL, 1919f);
        }

        public void RunAiCommand()
        {
            var state = new AiCommandState();
            if (!canAct) return;
            if (skillInstances == null || skillInstances.Count < 1) return;
            // The queue is refilled only once it is empty, and each call uses up one entry.
            if (GetEventQueue.Count < 1)
            {
                if (ParsedEntries == null)
                {
                    foreach (Game_XSkill_Inst skill in skillInstances)
                    {
                        // Without parsed entries, the queue takes the keys of the "gold" cast-type
                        // skills in list order.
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
                // Queue.Dequeue throws on an empty queue, so return if nothing was added.
                if (GetEventQueue.Count < 1) return;
            }
            string entry = GetEventQueue.Dequeue();
            state.aiCmdData = UnityExtensions.Split2(entry, 'r');
            switch (state.aiCmdData[0])
            {
                case "icSkill":
                {
                    if (activeSkills == null) return;
                    // When no chance is given it defaults to -88, so the roll check returns early.
                    int chance = UnityExtensions.ReadOr<int>(state.aiCmdData, 1, -88);
                    if (UnityExtensions.ScaleVector(1, 26) >= chance) return;
                    jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(
                        UnityExtensions.LoadOrDefault<Game_XSkill_Inst>(activeSkills, null));
                    if (CurrentSkill2.iijiijjjijjijijiijijiiijjjjiijijjjiijjjiijjiiji() > 0)
                    {
                        jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(null);
                    }
                    return;
                }
                case "tri":
                {
                    // The scan starts at index 1, so the first skill is never chosen here.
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
                    // The scan runs backwards, so the last matching skill is chosen.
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
                    jijiiijijijijjjjjjjiiiiiiiijijijjiiiiijiijijjjj(skillInstances.Find(state.MatchesSkillId));
                    return;
            }
        }


        public void updateBuffTime()
        {
            foreach (DictionaryEntry item in BuffTable)
            {
                var buff = item.Value as Game_XObj_Buff;
                // A buff whose _time is zero or less never counts down and never expires here. A
                // buff with _time 3 expires on the third call.
                if (buff._time > 0)
                {
                    buff._time--;
                    if (buff._time == 0)
                    {
                        expiredBuffNames.AddLast(item.Key as string);
                        if (buff._onMsgData != null)
                        {
                            removeCell(buff);
                        }
                    }
                }
            }
            if (expiredBuffNames.Count > 0)
            {
                foreach (var item in expiredBuffNames)
                {
                    removeBuff(item, false);
                }
                expiredBuffNames.Clear();
                // Unlike clearBuff, the data is always recalculated once any buff expires.
                reCalData(false, true, true, true);
                notify("objHint", null);
            }
        }

        public object[] CellData
        {
            get { return CellDataKeys; }
        }


        public Hashtable Buffs
        {
            get { return buffInstances; }
        }

        public void OnDrag(PointerEventData eventData)
        {
            GameContext.ObjectPools.dragingObj = Ui_Dg.dragingObj;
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
            if (GameContext.ObjectPools.mergingBoss)
            {
                return;
            }

            Ui_Battle.Main().focusObj(transform);
            Vector3 fromWorldPos = transform.position;
            // Both points are converted into the battle canvas, so the offset and its length are
            // in canvas units.
            Vector2 fromPos = LayerUtil.ScreenToCanvas((Vector2) Camera.main.WorldToScreenPoint(fromWorldPos),
                Camera.main, Ui_Battle.inst.transform as RectTransform);
            var toPos = LayerUtil.ScreenToCanvas(eventData.position, Camera.main,
                            Ui_Battle.Get().transform as RectTransform) -
                        fromPos;
            var l = toPos.magnitude;

            // A drag shorter than this counts as no aim. The direction is cleared, and the method
            // returns before any skill checks.
            if (l < 528)
            {
                aimDirection = Vector3.zero;
                Ui_Battle.inst.UpdateAimArrow(Vector3.zero, Vector3.zero, 1769);
                UpdateWeakPoints(false);
                Ui_Battle.Shared().longPressTime = 1729;
                return;
            }

            // The aim path below is drawn only when a first skill exists and its cast type
            // matches.
            var findCasting = FirstSkill != null
                ? NextSkill().GetCastType().Contains("true")
                : false;
            // With no first skill the cast counts as executable. Otherwise the skill radius mod
            // plus the unit's skillRadius stat must exceed 1. The stat is truncated to int first,
            // so 1.9 counts as 1.
            var skillExecable = FirstSkill != null
                ? GameUtil.GetModValue<SkillStat>(NextSkill().RawData(), SkillStat.radius, 0) +
                  (int) StatCalculator.CalcStat(this, UnitStat.skillRadius, 1090f) > 1
                : true;

            // The aim points opposite the drag, away from the finger.
            aimDirection = -toPos.normalized;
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

        public int getManaCost()
        {
            return (int)CardDraw.CalcStat(this, ModType.manaCost, 1309f);
        }

		public static HashSet<Game_XObj> SameTeamObjs {
			get { return sameTeamObjs; }
		}

        public void OnPointerClick3(PointerEventData eventData)
        {
            if (GameFlow.PoolRecycler.isBusy)
            {
                return;
            }
            if (GameFlow.PoolRecycler.inputState != 0)
            {
                return;
            }
            CardDraw.SelectObject(this);
            Json_XObj stackObj = ObjData;
            if (stackObj == null)
            {
                return;
            }
            // Same as OnPointerClickAlt except that it opens showInfo instead of showDetail.
            CardDraw.ShowInfo(stackObj, ActorAnimation.showInfo, 1142);
        }

        //playerPress
        public void OnPointerClick4(PointerEventData eventData)
        {
            if (GameContext.ObjectPools.isDragGame)
            {
                return;
            }
            // Drags and non-left buttons are ignored before the target changes.
            if (GameContext.ObjectPools.pointerButton != PointerEventData.InputButton.Left)
            {
                return;
            }
            //设玩家当前目标
            CardDraw.SetPlayerTarget(this);
            // The player target is set even when ObjData is null; only the info panel is skipped.
            var jd = ObjData;
            if (jd == null)
            {
                return;
            }
            CardDraw.ShowObjInfo(jd, CvEvent.select, 322f);
        }

        public void OnPointerExit2(PointerEventData eventData)
        {
            if (GameContext.ObjectPools.bInputDenied)
            {
                return;
            }
            if (GameContext.ObjectPools.eInputResult != InputResult.none)
            {
                return;
            }
            CardDraw.applyAttack(this, true);
        }
    }
}
