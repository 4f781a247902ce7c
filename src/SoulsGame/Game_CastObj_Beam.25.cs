/*
 * Sets up a beam skill object and installs a per-tick closure that re-traces the beam and applies
 * hits. Cast reads the beam's stats from the skill instance and orients the transform. It can also
 * start a linear rotation tween, then stores tickAction. Each time tickAction runs, it rebuilds a
 * bouncing path into _fx._endPosList and gathers circle-cast hits along it. It then invokes OnHit,
 * gated by startTime, cooldownTimer, _checkCd and _stopCheckTime, and recycles the object once
 * checkTimes runs out. Release recycles the object and releases CurrentTarget.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    {
        public override void Cast(Game_XSkill_Inst inst, Vector3 rotDir)
        {
            // The reference taken here is released with Release(false) in Release.
            CurrentTarget = inst.Caster().refCount(true);

            transform.up = rotDir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            // flyCol becomes the radius of the circle cast that finds targets along each segment.
            var flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(inst.GetData3(), SkillStat.chargeTime, 143f), 802f) + CardDraw.CalcStat(inst.GetSource(), (ModType)48, 59f);

            //pierce--num
            var pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(inst.RawData(), SkillStat.atkTimes, 0), 1) + (int)CardDraw.CalcStat(inst.FetchCaster(), (ModType)(-82), 1269f);
            // reflect is how many segments the tick traces; each segment after the first starts
            // where the previous one bounced.
            var reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)103, 0) + (int)CardDraw.CalcStat(inst.GetCaster2(), (ModType)(-115), 270f), 1);

            // The result of this sum is discarded.
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(inst.rData, (SkillStat)(-40), 1415f) + CardDraw.CalcStat(inst.GetSource2(), (ModType)47, 1689f), 755f);

            // 0 disables hits entirely. Any other value is decremented after each hit pass, and
            // the object is recycled once it drops below 1. A negative value therefore allows one
            // pass, deduplicated through skipObjSet.
            var checkTimes = UnityExtensions.GetModValue<SkillStat>(inst.Data, (SkillStat)(-21), 0);

            var tag = UnityExtensions.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-27), "collect");
            // With PASSWALL the wall raycast is skipped, so every segment runs the full 10000
            // units.
            var bPassWall = tag.Contains("PASSWALL");
            //caster

            var casterObj = inst.GetCasterObj();
            if (casterObj == null)
            {
                // The caster object's layer and TotalSize are read later, so a fallback object is
                // needed.
                casterObj = GameFlow.Context;
            }

            UnityExtensions.ReadOr<string>(inst.ReadCastTypes(), 1, "any");

            //mask
            var targetLayerBit = casterObj.gameObject.layer == LayerUtil.LayerIndex(LayerKind.scene) ? UnityExtensions.ToLayerMask((LayerKind)126) : UnityExtensions.ToLayerMask(LayerKind.scene);

            var exData = inst.ExData();

            //check-type--rotBeam
            if (exData != null && UnityExtensions.ReadOr<string>(exData, 1, "self") == "rotBeam")
            {
                // rotBeam starts at the current z plus originA and tweens linearly to z plus
                // originB over originC.
                var originA = UnityExtensions.ReadOr<float>(exData, 8, 1972f);
                var originB = UnityExtensions.ReadOr<float>(exData, 7, 803f);
                var originC = UnityExtensions.ReadOr<float>(exData, 3, 874f);
                var r = transform.localEulerAngles;
                var r2 = r;
                r.z += originA;
                r2.z += originB;
                transform.localEulerAngles = r;
                transform.DOLocalRotate(r2, originC).SetEase(Ease.Linear);
            }

            var skipObjSet = checkTimes < 0 ? new HashSet<Game_XObj>() : null;
            var hitObjList = new List<(Game_XObj, Vector3, Vector3)>(121);
            startTime = UnityEngine.Time.realtimeSinceStartup;
            tickAction = () =>
            {
                // Both lists are rebuilt every tick, so they only describe the beam's current
                // path.
                hitObjList.Clear();
                _fx._endPosList.Clear();
                // The beam stops at the hit where left reaches exactly 0. With pierce at 0 or
                // below, left never equals 0 and the beam never stops on a target.
                int left = pierce;
                Vector2 startPos = transform.position;
                //check-type--rotBeam
                if (exData != null && UnityExtensions.ReadOr<string>(exData, 1, "") == "rotBeam")
                {
                    // rotBeam segments start TotalSize units out along up instead of at the pivot.
                    startPos = transform.position + transform.up * casterObj.TotalSize;
                }

                var dir = (Vector2)transform.up;

                _fx._endPosList.Add(startPos);
                for (int i = 0; i < reflect; i++)
                {
                    var endPos = startPos + dir * 10000f;
                    var newDir = dir;
                    if (bPassWall == false)
                    {
                        // Physics2D.RaycastAll returns hits sorted by distance, so the loop below
                        // stops at the nearest qualifying wall.
                        var hits_border = Physics2D.RaycastAll(startPos, dir, 10000, targetLayerBit | UnityExtensions.ToLayerMask(LayerKind.scene));
                        if (hits_border.Length > 0)
                        {
                            foreach (var t in hits_border)
                            {
                                if (t.collider.tag == "roomBorder") continue;
                                if (t.collider.tag == "crushAble") continue;
                                // Colliders on layer 0 or tagged shieldBlock end the segment;
                                // roomBorder and crushAble colliders are passed through.
                                if (t.collider.gameObject.layer == 0 || t.collider.tag == "shieldBlock")
                                {
                                    endPos = t.point;
                                    // Backing off 0.1 keeps the next segment's start outside the
                                    // wall collider.
                                    endPos -= dir * 0.1f;
                                    newDir = Vector2.Reflect(newDir, t.normal);
                                    break;
                                }
                            }
                        }
                    }

                    var offset = endPos - startPos;
                    var length = offset.magnitude;

                    bool blocked = false;
                    var hits_enemy = Physics2D.CircleCastAll(startPos, flyCol, dir, length, targetLayerBit);
                    foreach (var t in hits_enemy)
                    {
                        var obj = t.collider.GetComponent<Game_XObj>();
                        if (obj == OwnerObj) continue;
                        var pos = (Vector3)t.point;
                        // Hits are only recorded here; damage is applied after the gating checks
                        // below.
                        hitObjList.Add((obj, CardDraw.ToPosition(pos), (Vector3)dir));
                        left--;
                        if (left != 0) continue;
                        endPos = t.centroid;
                        _fx._endPosList.Add(endPos);
                        blocked = true;
                        break;
                    }
                    // A pierce-exhausted beam also skips all remaining bounce segments.
                    if (blocked) break;

                    _fx._endPosList.Add(endPos);
                    startPos = endPos;
                    dir = newDir;
                }

                _fx.beamPos(false);

                if (checkTimes == 0) return;
                // A positive _stopCheckTime limits how long after Cast hits may still apply, while
                // the beam itself keeps being drawn.
                if (_stopCheckTime > 0.001f && Time.realtimeSinceStartup - startTime > _stopCheckTime) return;
                if (Time.realtimeSinceStartup - cooldownTimer < _checkCd) return;
                cooldownTimer = Time.realtimeSinceStartup;
                foreach (var t in hitObjList)
                {
                    // Without skipObjSet, an object crossed by two segments is hit twice in the
                    // same pass.
                    if (skipObjSet == null || !skipObjSet.Contains(t.Item1))
                    {
                        OnHit?.Invoke(t.Item1, CardDraw.ToPosition(t.Item2), t.Item3);
                        skipObjSet?.Add(t.Item1);
                    }
                }
                if (--checkTimes < 1) GameFlow.PoolRecycler.Recycle(gameObject);
            };
            // Parenting makes the beam follow the caster.
            if (_attachCaster) transform.parent = inst.GetCaster().transform;
        }

        void Release()
        {
            // Recycling happens before the target reference is released.
            GameFlow.PoolRecycler.Recycle(gameObject);
            CurrentTarget?.Release(false);
        }
    }
}
