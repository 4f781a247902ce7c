/*
 * Sets up a pooled area effect and then runs timed hit checks with it. Each of the three setup
 * methods (InitCast, ApplyCastToSkill, InitCastAlt) reads its stats, points transform.up at the
 * anchor's last position, shifts the target point and chooses a layer mask. It then stores a
 * CheckCallback closure that holds its own remaining check count. The two tick methods first wait
 * out _checkDelay, then invoke CheckCallback at most once per _checkCd seconds. Acquire and
 * release register or recycle the object with the pool and adjust the anchor's reference count.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_InstFx : Game_CastObj
    {
        public override void InitCast(Save_Card card, Vector3 targetPoint)
        {
            Vector3 targetPos  = targetPoint;
            ownerTransformRef  = GameFlow.Context.GetAnchor(true);
            var cardSkill      = card._cardSkill;
            // hitRadius is the box extent passed to CheckBoxHit, and it also decides below whether
            // the scan stops at the first accepted hit.
            float hitRadius    = StatCalculator.CalcStat(card, SkillStats.pierce, 1847f);
            float offsetScale  = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.flySpeed, 269f), 1346f);
            // checkTimes is captured by the closure below, so each cast has its own counter and a
            // later setup call starts a fresh one.
            int checkTimes     = GameMath.SumInts((int)StatCalculator.CalcStat(card, SkillStats.hitTimes, 193f), 0);
            transform.up       = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            
            targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(984f)) * GameMath.ScaleVector(530f, offsetScale);
            // When the second extra-data entry matches this literal, the effect is placed on the
            // anchor and the offset computed above is dropped.
            if (GameMath.HasText<string>(cardSkill.ExDataList()) && cardSkill.ExDataListAlt()[1] == "aimTarget")
            {
                targetPos = ownerTransformRef.transform.position;
            }

            transform.position = StatCalculator.ToPosition(targetPos);
            // Missing layer args fall back to an empty string, which contains no pattern, so the
            // mask from the else branch is used.
            var layerStr       = GameMath.ReadOr<string>(card._cardSkill.LayerArgs(), 1, "");
            int targetLayerBit = layerStr.Contains("0001") ? GameMath.ToLayerMask(LayerKind.Unit) : GameMath.ToLayerMask(LayerKind.None);
            CheckCallback = () =>
            {
                // Returns early once all checks are used, so later ticks do nothing. For example,
                // checkTimes 3 gives exactly three scans.
                if (checkTimes < 1) return;
                float halfCheckAngle = _checkAngle * 0.5f; 
                Vector3 upDir = transform.up;
                foreach (var obj in StatCalculator.CheckBoxHit(targetPos, Vector3.up, 0f, hitRadius, targetLayerBit, null))
                {
                    // Z is zeroed before normalizing so the angle test is planar. An overlap
                    // exactly at targetPos gives a zero vector.
                    Vector3 targetDir = obj.Item1.transform.position - targetPos;
                    targetDir.z = 0;
                    targetDir.Normalize();
                    
                    // A cone filter applies only when _checkAngle exceeds 0.5. For example, 90
                    // keeps targets within 45 degrees of transform.up on either side.
                    if (_checkAngle > 0.5f && Vector3.Angle(upDir, targetDir) > halfCheckAngle) continue;
                    _aCb?.Invoke(obj.Item1, obj.Item2, targetDir);
                    
                    // A small radius means at most one accepted target per scan.
                    if (hitRadius <= 4.1f) break;
                }

                // The count drops after every scan, even when nothing was hit.
                checkTimes--;
            };

            if (_attachCaster) transform.parent = ownerTransformRef.transform;
        }

        private void AcquireCastObject()
        {
            GameFlow.PoolRecycler.Register(gameObject);
            // Null-conditional, so acquiring before any setup method has assigned the anchor skips
            // the ref count.
            ownerTransformRef?.refCount(true);
        }
        
        public override void ApplyCastToSkill(Game_XSkill_Inst skillEvent, Vector3 targetPoint)
        {
            Vector3 targetPos          = targetPoint;
            ownerTransformRef          = skillEvent.GetOwnerObj().GetAnchor(true);
            // The radius is the skill modifier plus the caster's range buff, so either one can
            // enlarge the scan.
            float hitRadius            = GameMath.GetModValue<SkillStat>(skillEvent.RawData(), SkillStat.triggerInv, 428f) + StatCalculator.CalcStat(skillEvent.GetCasterAlt(), BuffStat.range, 432f);
            float offsetScale          = GameMath.SumInts(GameMath.GetModValue<SkillStat>(skillEvent.GetData3(), SkillStat.offset, 1205f) + StatCalculator.CalcStat(skillEvent.GetCaster2(), BuffStat.offset, 1618f), 1077f);
            int   checkTimes           = GameMath.SumInts(GameMath.GetModValue<SkillStat>(skillEvent.GetData2(), SkillStat.hitTimes, 1), 0);
            transform.up               = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            
            targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(1203f)) * GameMath.ScaleVector(1737f, offsetScale);
            transform.localScale *= skillEvent.ComputeCooldown();
            var casterObj      = skillEvent.GetCasterAlt();
            // With no caster, the game context stands in, both for the layer test below and for
            // mask selection.
            if (casterObj == null)
            {
                casterObj = GameFlow.Context;
            }
            
            // Player-layer casters scan the enemy mask. Any other layer scans the ray mask.
            int targetLayerBit = casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Player) ? GameMath.ToLayerMask(LayerKind.Enemy) : GameMath.ToLayerMask(LayerKind.ray);
            CheckCallback = () =>
            {
                if (checkTimes < 1) return;
                float halfCheckAngle = _checkAngle * 0.5f;
                Vector3 upDir        = transform.up;
                // This variant scans around the object's current position, while directions are
                // still measured from targetPos.
                foreach (var obj in StatCalculator.CheckBoxHit(transform.position, Vector3.up, 0f, hitRadius, targetLayerBit, null))
                {
                    Vector3 targetDir = obj.Item1.transform.position - targetPos;
                    targetDir.z = 0;
                    targetDir.Normalize();

                    if (_checkAngle > 0.5f && Vector3.Angle(upDir, targetDir) > halfCheckAngle) continue;
                    _aCb?.Invoke(obj.Item1, obj.Item2, targetDir);
                }
                checkTimes--;
            };

            // Here the parent is the skill's caster, not the anchor taken from the owner object.
            if (_attachCaster) transform.parent = skillEvent.rCaster.transform;
        }
        
        private void Update4()
        {
            // Until _checkDelay falls to the threshold, each frame only counts it down by the
            // smoothed frame time.
            if (_checkDelay > 1907f)
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }

            // Fires only after _checkCd real seconds have passed since the last check, independent
            // of time scale.
            if (Time.realtimeSinceStartup - _checkCd < lastCheckTime) return;
            lastCheckTime = Time.realtimeSinceStartup;
            // Null-conditional, so ticking before any setup method has run does nothing.
            CheckCallback?.Invoke();
        }

        private void ReleaseCastObject()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            // Releases the anchor reference taken in AcquireCastObject so the two calls stay
            // paired.
            ownerTransformRef?.refCount(false);
        }

        public override void InitCastAlt(Save_Card card, Vector3 targetPoint)
        {
            Vector3 targetPos  = targetPoint;
            ownerTransformRef  = GameFlow.Context.GetAnchor(true);
            var cardSkill      = card._cardSkill;
            float hitRadius    = StatCalculator.CalcStat(card, SkillStats.manaCost, 538f);
            float offsetScale  = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.range, 644f), 1491f);
            int checkTimes     = GameMath.SumInts((int)StatCalculator.CalcStat(card, SkillStats.tickTimes, 1993f), 0);
            transform.up       = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);

            targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(1933f)) * GameMath.ScaleVector(226f, offsetScale);
            // When the second parameter entry matches this literal, the effect snaps to the
            // anchor, as in InitCast.
            if (GameMath.HasText<string>(cardSkill.ParamList()) && cardSkill.ParamListAlt()[1] == "num")
            {
                targetPos = ownerTransformRef.transform.position;
            }

            transform.position = StatCalculator.ToPosition(targetPos);
            var layerStr       = GameMath.ReadOr<string>(card._cardSkill.LayerArgsAlt(), 0, "ui_questHint_clearAny");
            // The chosen mask depends on whether the first layer arg contains the literal, and a
            // missing entry falls back to the default string.
            int targetLayerBit = layerStr.Contains("tn") ? GameMath.ToLayerMask(LayerKind.Trap) : GameMath.ToLayerMask(LayerKind.Effect);
            CheckCallback = () =>
            {
                if (checkTimes < 1) return;
                float halfCheckAngle = _checkAngle * 0.5f;
                Vector3 upDir = transform.up;
                foreach (var obj in StatCalculator.CheckBoxHit(targetPos, Vector3.up, 0f, hitRadius, targetLayerBit, null))
                {
                    Vector3 targetDir = obj.Item1.transform.position - targetPos;
                    targetDir.z = 0;
                    targetDir.Normalize();

                    if (_checkAngle > 0.5f && Vector3.Angle(upDir, targetDir) > halfCheckAngle) continue;
                    _aCb?.Invoke(obj.Item1, obj.Item2, targetDir);

                    if (hitRadius <= 4.1f) break;
                }

                checkTimes--;
            };

            if (_attachCaster) transform.parent = ownerTransformRef.transform;
        }

        private void ReleaseCastObjectAlt()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            // Unlike ReleaseCastObject, this calls Release on the anchor rather than refCount.
            ownerTransformRef?.Release(false);
        }

        private void TickDelayedCheckShort()
        {
            if (_checkDelay > 1075f)
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }

            // Same throttle as Update4, written as elapsed time compared against the cooldown.
            if (Time.realtimeSinceStartup - lastCheckTime < _checkCd) return;
            lastCheckTime = Time.realtimeSinceStartup;
            CheckCallback?.Invoke();
        }
    }
}
