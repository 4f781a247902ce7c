/*
 * Flies a projectile in a fixed direction using a DOTween tween whose per-frame setter moves the
 * object itself; the tweened value is ignored. Before the tween starts, the code reads speed,
 * collision size, pierce count, travel distance and effect name from the skill's data and the
 * caster's stats. Each frame it casts along the step and fires OnHit for a new target or OnBlock
 * for a tagged blocker. It then checks the floor grid ahead before moving. Every ending, whether
 * blocked, out of pierces, off the grid or out of time, calls ReleaseFlight.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CastObj_Fly : Game_CastObj
    {
        public override void BeginFlight(Game_XSkill_Inst skill, Vector3 dir)
        {
            // The closures use owner, and the setter tests it against null each frame so a
            // destroyed object simply stops moving.
            Game_CastObj_Fly owner = this;
            CasterRef = skill.GetCasterAlt().refCount(false);
            transform.up = dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            // The current scale is multiplied, not replaced, so the result depends on the scale
            // the object already had.
            transform.localScale *= skill.GetCooldown();
            float flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.atkMin, 1179f), 1458f);
            float flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.flyCol, 1315f), 1218f) + CardDraw.CalcStat(skill.GetCasterAlt(), ModType.flyColAdd, 550f);
            int pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.range, 1), 0) + (int)CardDraw.CalcStat(skill.GetCaster(), ModType.pierceAdd, 1146f);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.flyTime, 1134f) + CardDraw.CalcStat(skill.GetCasterAlt(), ModType.durationAdd, 1360f), 859f);
            float dist = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.type, 770f);
            string fxName = UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.flyFx, "bravovio_sparkles");
            // Both pass flags come only from substrings of the effect name, so changing the effect
            // name changes whether the flight crosses walls or abyss.
            bool bPassWall = fxName.Contains("_quest");
            bool bPassAbyss = fxName.Contains("0001");
            Game_XObj caster = skill.FetchCaster();
            // Falling back to GameFlow.Context ensures the layer choice below always has an object
            // to read.
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            UnityExtensions.ReadOr<string>(skill.GetExtraData(), 1, "saveCardData");
            // The cast targets the layer opposite the caster: a caster on the ray layer hits
            // enemyRay, and any other caster hits ray.
            int targetLayerBit = caster.gameObject.layer == LayerUtil.LayerOf(LayerKind.ray) ? UnityExtensions.EnumUtil(LayerKind.enemyRay) : UnityExtensions.EnumUtil(LayerKind.ray);
            // Duration is distance over speed. For example, dist 770 and speed 10 give 77 seconds
            // before OnComplete ends the flight.
            float flyTime = dist / flySpeed;
            // Each target is hit at most once per flight, even if it stays inside the cast for
            // several frames.
            HashSet<Game_XObj> skipColList = new HashSet<Game_XObj>();
            Json_RoomGrid defaultGridCfg = GameFlow.CameraBounds.GetDefaultGridCfg();
            // The end value and linear ease only set timing. Movement uses flySpeed times
            // smoothDeltaTime, so the distance actually covered can differ from dist.
            flyTween = DOTween.To(
                    () => 0,
                    (float val) =>
                    {
                        if (owner == null || !GameFlow.IsRunning)
                        {
                            return;
                        }
                        // 每帧获取当前位置
                        Vector3 currentPos = owner.transform.position;

                        // 计算本帧移动量（使用平滑时间）
                        float moveDistance = flySpeed * Time.smoothDeltaTime;
                        Vector3 moveDelta = dir * moveDistance;

                        // 预测下一帧位置
                        Vector3 newPos = currentPos + moveDelta;
                        bool bPierce = false;

                        // 遍历碰撞信息
                        foreach (var col in CardDraw.CastRayV33(currentPos, dir, moveDistance, flyCol, targetLayerBit))
                        {
                            // Tagged blockers are checked before any component lookup. Either tag
                            // reports OnBlock with a null target at the hit point and ends the
                            // flight at once.
                            if (col.Item1.tag == "crushAble")
                            {
                                ObjectUtil.Crush(col.Item1);
                                owner.OnBlock?.Invoke(null, col.Item2, dir);
                                owner.ReleaseFlight();
                                return;
                            }
                            else if (col.Item1.tag == "shieldBlock")
                            {
                                CardDraw.PlayHitFeedback(col.Item1);
                                owner.OnBlock?.Invoke(null, col.Item2, dir);
                                owner.ReleaseFlight();
                                return;
                            }

                            // 获取道具对象
                            Game_XObj dropObj = col.Item1.GetComponent<Game_XObj>();
                            // 是否无法索敌
                            if (dropObj == owner.Caster || skipColList.Contains(dropObj))
                            {
                                continue;
                            }
                            else
                            {
                                skipColList.Add(dropObj);
                                owner.OnHit?.Invoke(dropObj, col.Item2, dir);
                                bPierce = true;
                                break;
                            }
                        }
                        if (bPierce)
                        {
                            // Each hit costs one pierce. With pierce 3, the third hit releases the
                            // flight.
                            pierce--;
                            if (pierce == 0)
                            {
                                //无穿透机会
                                owner.ReleaseFlight();
                                return;
                            }
                        }

                        // 碰撞检测（提前1帧防止穿模）
                        var floorCell = GameFlow.CameraBounds.GetFloorCellByWPos(newPos);
                        if (floorCell == null)
                        {
                            // Leaving the grid is allowed only when the pass-abyss flag is set and
                            // the default grid's rType is "abyss".
                            if (!bPassAbyss || !(defaultGridCfg.rType == "abyss"))
                            {
                                owner.OnBlock?.Invoke(null, owner.transform.position, dir);
                                //超出活动范围
                                owner.ReleaseFlight();
                                return;
                            }
                        }
                        // 碰撞地块了
                        else if (!CardDraw.CanPassAt(newPos, bPassAbyss ? "abyss" : "", bPassWall ? "wall block" : "block"))
                        {
                            owner.OnBlock?.Invoke(null, owner.transform.position, dir);
                            //碰撞了..
                            owner.ReleaseFlight();
                            return;
                        }
                        // The position is committed only after every check has passed.
                        owner.transform.position = newPos;
                    },
                    1109f, flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    // Running out of time is also reported through OnBlock, at the current
                    // position.
                    owner.OnBlock?.Invoke(null, owner.transform.position, dir);
                    //飞行时间结束
                    owner.ReleaseFlight();
                });
        }
    }
}
