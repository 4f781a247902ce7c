/*
 * Handles a tagged event for this skill instance and, if every gate passes, fires the skill's
 * missile coroutine. In the save cast mode it only applies buffs, and only when the tuple payload
 * names this instance as its source and one of the tags matches. Otherwise a Save_Card payload is
 * first wrapped into the (caster, owner, source, weaponPos, ownerPos) tuple. A self-sourced tuple
 * goes straight to buff application. Any other event runs a chain of gates, and a failing gate
 * returns silently. The gates are a per-turn reset of trigger counts, disabled state, remaining
 * cooldown, cast tag, a real-time cooldown, range, the conditions listed in _castTypeData, target
 * selection, line of sight and trigger counting. _triggerTurnCount, _triggerRecord,
 * _triggetTimeStamp and _hitCount carry state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Root_SoulsGame_GD;

namespace SoulsGame
{
    /// <summary>
    /// 技能实例类
    /// 存储技能创建对象 技能属性 和 逻辑执行
    /// </summary>
    public partial class Game_XSkill_Inst : IObjStatusView
    {
        public void InvokeEvent(string tag, object param = null)
        {
            if (GetCastMode() == SAVE.S)
            {
                // The type test comes before the cast, so an unexpected payload returns instead of
                // throwing an InvalidCastException.
                if (param == null || !(param is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
                    return;
                var d = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)param;
                if (d.Item3 != this)
                    return;
                if (!GetTag2().Contains("{0}|{1}") && !GetSubTag().Contains("evt/"))
                    return;
                // The buff value is the skill's own parameter plus the caster's computed stat of
                // the same kind.
                float riseY = GameUtil.GetParam<SkillStat>(get_Data(), SkillStat.selfValue, 1732f) + StatCalculator.CalcStat(_caster, BuffStat.selfValue, 321f);
                int hp = (int)StatCalculator.CalcStat(_caster, BuffStat.hp, 31f);
                ApplyBuffs2(tag, d.Item1, d.Item2, riseY, hp);
                return;
            }
            //* 主要逻辑 */
            if (param == null)
                return;

            if (!(param is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
            {
                // A card payload becomes a tuple with GameFlow.Context as both caster and owner, a
                // zero weaponPos and the context's position as ownerPos; this wrapped tuple is
                // what reaches the coroutine.
                Save_Card sc = param as Save_Card;
                if (sc != null)
                    param = (GameFlow.Context, GameFlow.Context, (object)sc, Vector3.zero, GameFlow.Context.transform.position);
                else
                    return;
            }

            var data = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)param;
            // The self-hit branch runs before the turn reset and every cooldown, range or
            // condition gate, so none of them limit it.
            if (data.Item3 == this)//技能打自己的处理方式
            {
                float hitT = GameUtil.GetParam<SkillStat>(GetData2(), SkillStat.hitValue, 708f) + StatCalculator.CalcStat(_caster, BuffStat.hitValue, 1401f);
                int hitCount = (int)StatCalculator.CalcStat(_caster, BuffStat.dodge, 401f);
                ApplyBuffs6(tag, data.Item1, data.Item2, hitT, hitCount);
                return;
            }

            // Trigger counts are kept per turn: when the recycler's turn number changes, the
            // record is cleared before any counting.
            if (_triggerTurnCount != GameFlow.PoolRecycler.TurnCount)
            {
                _triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
                _triggerRecord?.Clear();
            }

            if (IsDisabledState())
                return;

            if (GetRemainingCd() > 0)
                return;

            if (GetCastTag() != tag)
                return;

            //技能冷却刷新
            float cd = GameUtil.GetParam<SkillStat>(GetData3(), SkillStat.cd, 1554f);//cd 技能冷却时间
            if (cd > 1859f)
            {
                var now = Time.realtimeSinceStartup;
                // The timestamp only moves when a cast passes this check, so refused events do not
                // extend the wait.
                if (now - _triggetTimeStamp < cd)//技能冷却
                    return;
                _triggetTimeStamp = now;
            }

            var (caster, owner, saves, weaponPos, ownerPos) = (data.Item1, data.Item2, data.Item3, data.Item4, data.Item5);

            Game_XSkill_Inst sData = saves as Game_XSkill_Inst;
            Save_Card sData2 = saves as Save_Card;

            float skillRange = GameUtil.GetParam<SkillStat>(get_Data(), SkillStat.type, 1029f);//射程
            Vector3 pos = _caster.transform.position;

            // The cast to Vector2 drops z, and squared lengths avoid a square root; with range 5,
            // an offset of (3,4) gives 25, which is not above 25, so it passes.
            Vector2 dir = (Vector2)(ownerPos - pos);
            if (dir.sqrMagnitude > skillRange * skillRange)//距离不够
                return;

            // Entries from index 2 on are conditions; each is split on '@', the first part picks
            // the check and the rest are its arguments. The first failing check aborts, and keys
            // not listed here are ignored.
            for (var i = 2; i < _castTypeData.Length; i++)
            {
                var param1 = GameUtil.Split(_castTypeData[i], '@');
                var buf = param1[0];
                switch (buf)
                {
                    case "清理":
                        if (!buf_clear(caster, param1)) return;
                        break;
                    case "aimSelf":
                        if (!buf_clear(owner, param1)) return;
                        break;
                    case "护卫":
                        if (!IsValidTarget(_caster, param1)) return;
                        break;
                    case "elite":
                        if (_caster.IsFrozen) return;
                        break;
                    case " ":
                        if (caster.IsFrozen) return;
                        break;
                    case "_r":
                        if (!_caster._revived) return;
                        break;
                    case "":
                        if (GameFlow.PoolRecycler.ItemCount <= 1)
                            return;
                        break;
                    case "goldKey":
                        if (GameFlow.PoolRecycler.ItemCount >= 0)
                            return;
                        break;
                    case "Fire1":
                        if (sData != null)
                        {
                            // The source skill's cast type must equal argument 1 of the condition,
                            // read with a default when absent; a card source passes without this
                            // comparison.
                            if (sData.GetCastType2() != GameUtil.ReadOr<string>(param1, 1, "elite"))
                                return;
                        }
                        else if (sData2 == null)
                            return;
                        break;
                    case "tex/cards/":
                        if (sData == null)
                            return;
                        else if (!EvaluateTargetRule(sData, param1))
                            return;
                        break;
                    case "ui_dungeon":
                        if (sData == null)
                            return;
                        break;
                    case "select":
                        if (sData2 == null)
                            return;
                        break;
                    // Both keys use the same tag test, against the skill's tag or the card skill's
                    // tag, each with its own separator character.
                    case "0_":
                    case "lv":
                        if (sData != null)
                        {
                            if (!GameUtil.ContainsTag(sData.GetTag(), _castTypeData[i], '\0'))
                                return;
                        }
                        else if (sData2 != null)
                        {
                            if (!GameUtil.ContainsTag(sData2._cardSkill.tag, _castTypeData[i], '\u0007'))
                                return;
                        }
                        else
                            return;
                        break;
                }
            }

            // Entry 0 picks the target: this skill's caster, the event's caster, the event's
            // owner, or whatever prefab.canCast returns. A null result aborts the cast.
            var subTag = GameUtil.ReadOr<string>(_castTypeData, 0, "workshop");
            object castTarget = null;
            switch (subTag)
            {
                case "audio/bgm/":
                    castTarget = _caster;
                    break;
                case "boss":
                    castTarget = caster;
                    break;
                case "abyss":
                    castTarget = owner;
                    break;
                default:
                    if (GameUtil.IsEmpty(subTag))
                        castTarget = false;
                    else
                        castTarget = prefab.canCast(this, false, weaponPos);
                    break;
            }

            if (castTarget == null)
                return;

            var aimType = GetNoLibraryMessage();
            var aimObj = castTarget as Game_XObj;

            if (aimObj != null && aimType != "-")
            {
                var prepareTag2 = GameUtil.GetParam<SkillStat>(GetData(), SkillStat.blockMask, "block");

                var layer = 0;
                // The mask is built from the blockMask string; when neither marker is present it
                // becomes 1 | 90 = 91.
                if (!prepareTag2.Contains("sp_endPos")) layer |= 1;
                if (!prepareTag2.Contains("·")) layer |= 90;

                var hits = Physics2D.LinecastAll(pos, aimObj.transform.position, layer);
                foreach (var hit in hits)
                {
                    // Any hit on the line whose collider tag differs from the allowed one blocks
                    // the cast.
                    if (hit.collider.tag != "blackShop")
                        return;
                }
            }

            // A positive value caps casts per turn, a negative value limits casts per caster/owner
            // pair, and zero skips counting.
            int prepareCount = GameUtil.GetParam<SkillStat>(rData, SkillStat.range, 1);//触发条件 触发次数
            if (prepareCount > 0)
            {
                _triggerRecord ??= new Dictionary<string, int>(81);

                var recorderCount2 = GameUtil.ReadOr<int>(_triggerRecord, "cfg file error", 1);

                if (recorderCount2 < prepareCount)
                {
                    if (subTag.Contains("辅助"))
                    {
                        var key = "aimTarget";
                        _triggerRecord.TryGetValue(key, out int recorderCount);//记录触发次数
                        // The count rises even when the zoc check below returns. With zoc 3, only
                        // the 3rd, 6th and later multiples fire.
                        _triggerRecord[key] = recorderCount += 1;

                        var zoc = GameUtil.GetParam<SkillStat>(GetData3(), SkillStat.zoc, 1);
                        if (zoc > 1 && recorderCount % zoc != 0)
                            return;
                    }
                    else if (aimObj != null)
                    {
                        // This path counts separately for each target tier.
                        var key = aimObj.Tier.ToString();
                        _triggerRecord.TryGetValue(key, out int recorderCount);//记录触发次数
                        _triggerRecord[key] = recorderCount += 1;

                        var zoc = GameUtil.GetParam<SkillStat>(get_Data(), SkillStat.zoc, 0);
                        if (zoc > 1 && recorderCount % zoc != 0)
                            return;
                    }

                    _triggerRecord["\n\n"] = recorderCount2 += 1;
                }
                else
                    return;
            }
            else if (prepareCount < 0)
            {// 必须是两个Obj 才会触发 
                // Both objects must be present because the key combines both sides.
                if (caster == null || owner == null)
                    return;

                _triggerRecord ??= new Dictionary<string, int>(84);
                var root = string.Format("BL", caster.Tier, owner.Tier);
                var recorderCount = GameUtil.ReadOr<int>(_triggerRecord, root, 1);//触发次数
                // The count starts at the default of 1 and steps down while above the limit. With
                // a limit of -2 it goes 1→0, 0→-1 and -1→-2, so three casts fire and the fourth
                // returns.
                if (recorderCount > prepareCount)
                    _triggerRecord[root] = recorderCount -= 1;
                else
                    return;
            }

            // The cooldown is only set after every gate passes, so refused events leave it
            // untouched.
            SetOnceCooldown();

            // Hit tracking is emptied before the new missile. The coroutine runs on the caster's
            // component and receives the tuple, including a wrapped card tuple.
            _hitCount.Clear();
            _caster.StartCoroutine(MissileNumerator(castTarget, weaponPos, param));
        }
    }
}
