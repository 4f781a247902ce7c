/*
 * Builds and runs a beam attack. Init, fed by a card, or init, fed by a skill instance, fills a
 * BeamFollowState with the beam's width, pierce count, segment count, check count and target
 * layer, then stores its CastBeam as tickAction. Each CastBeam call rebuilds the path from the
 * beam's transform, fills the _fx points and hitObjList, and when the cooldown allows it passes
 * each hit to OnCast. When the check count runs out, it clears tickAction and recycles the object.
 * Both setups hold the caster with Release(true), and OnDestroy calls Release(false).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
namespace SoulsGame {
    public partial class Game_CastObj_Beam : Game_CastObj {
        /// <summary>
        /// Card setup reads mod values from the skill's data at the card's level and adds the
        /// caster's stats. The caster is always GameFlow.Context, and skipObjSet and exData stay
        /// null, so every check hits every target found again.
        /// </summary>
        public override void Init(Save_Card card, Vector3 direction) {
            BeamFollowState context = new BeamFollowState();
            context.owner = this;
            this.transform.up = direction;
            this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
            object[] args = card._cardSkill.GetCmdAndData(card._lv).Item1;
            Game_XObj casterObj = GameFlow.Context;
            caster = casterObj;
            caster.Release(true);
            // 数据
            context.flyCol = UnityExtensions.Max(UnityExtensions.GetModValue(args, SkillParam.flyCol, 4f), 1f) + CardDraw.CalcStat(casterObj, ModType.flyCol, 0f);
            context.pierce = UnityExtensions.Max(UnityExtensions.GetModValue(args, SkillParam.pierce, 1), 1) + (int)CardDraw.CalcStat(casterObj, ModType.pierce, 0f);
            // A card's data has no reflect slot (SkillParam): only the caster's stat adds reflections.
            context.reflect = UnityExtensions.Max((int)CardDraw.CalcStat(casterObj, ModType.reflect, 0f) + 1, 1);
            UnityExtensions.Max(UnityExtensions.GetModValue(args, SkillParam.aimError, 10f) + CardDraw.CalcStat(casterObj, ModType.aimError, 0f), 0f);
            // Clamped to at least 1 here, so this path never gets the negative check count that
            // init turns into a skip set.
            context.checkTimes = UnityExtensions.Max(UnityExtensions.GetModValue(args, SkillParam.exDamage, 1), 1);
            string passBlock = UnityExtensions.GetModValue(args, SkillParam.passBlock, "");
            context.bPassWall = passBlock.Contains("wall");
            // 目标情况
            context.casterObj = casterObj;
            string castTypeData = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
            // Index 1 of the cast type data picks the mask: text containing "Enemy" targets
            // team_1, anything else targets Team.
            context.targetLayerBit = castTypeData.Contains("Enemy") ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(32);
            startTime = Time.realtimeSinceStartup;
            tickAction = context.CastBeam;
        }
        private void OnDestroy() {
            GameFlow.PoolRecycler.Recycle(this.gameObject);
            // caster is only set in Init, hence the null check.
            caster?.Release(false);
        }

		/// <summary>
		/// Skill-instance setup. Unlike Init, it reads reflect from the data, falls back to
		/// GameFlow.Context only when there is no caster, picks the target team from the caster's
		/// layer, and supports the rotBeam sweep and the caster attachment.
		/// </summary>
		public override void init(Game_XSkill_Inst xInst, Vector3 posAt)

		{

			BeamFollowState state = new BeamFollowState();

			state.owner = this;

			// caster holds whatever Release(true) returns. It is null when rCaster is null, and
			// then OnDestroy skips the release.
			caster = xInst.rCaster?.Release(true);

			base.transform.up = posAt;

			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);

			state.flyCol = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(xInst.rData, SkillParam2.flyCol, 4f), 1f) + CardDraw.CalcStat(xInst.rCaster, ModType.flyCol, 0f);

			state.pierce = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(xInst.rData, SkillParam2.pierce, 1), 1) + (int)CardDraw.CalcStat(xInst.rCaster, ModType.pierce, 0f);

			// The +1 is added before Max, so with no reflect data and a zero stat the input is
			// 1.
			state.reflect = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(xInst.rData, SkillParam2.reflect, 0) + (int)CardDraw.CalcStat(xInst.rCaster, ModType.reflect, 0f) + 1, 1);

			UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(xInst.rData, SkillParam2.aimError, 10f) + CardDraw.CalcStat(xInst.rCaster, ModType.aimError, 0f), 0f);

			// Not clamped, unlike Init. A negative value switches on the skip set below.
			state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(xInst.rData, SkillParam2.exDamage, 1);

			string aliasStrVal = UnityExtensions.GetModValue<SkillParam2>(xInst.rData, SkillParam2.passBlock, "");

			state.bPassWall = aliasStrVal.Contains("wall");

			state.casterObj = xInst.rCaster;

			if (state.casterObj == null)

			{

				state.casterObj = GameFlow.Context;

			}

			UnityExtensions.ReadOr<string>(xInst.rCastTypeData, 1, "");

			// Targets the opposite side: a caster on the Team layer hits team_1, and any other
			// caster hits Team.
			state.targetLayerBit = ((state.casterObj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team)) ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team));

			state.exData = xInst.rExData;

			// rotBeam sweep: the z angle jumps by exData[2], then tweens linearly to the original
			// z plus exData[3] over exData[4] seconds, which defaults to 1.5.
			if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 1, "") == "rotBeam")

			{

				Vector3 localEulerAngles = base.transform.localEulerAngles;

				Vector3 vector = localEulerAngles;

				float @float = UnityExtensions.ReadOr<float>(state.exData, 2, 0f);

				localEulerAngles.z += @float;

				vector.z += UnityExtensions.ReadOr<float>(state.exData, 3, 0f);

				base.transform.localEulerAngles = localEulerAngles;

				TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Quaternion, Vector3, DG.Tweening.Plugins.Options.QuaternionOptions>>(ShortcutExtensions.DOLocalRotate(base.transform, vector, UnityExtensions.ReadOr<float>(state.exData, 4, 1.5f), RotateMode.Fast), Ease.Linear);

			}

			// With a negative checkTimes, such as -1, the single check skips repeat hits on the
			// same object, for example a reflected beam crossing it twice. Then -1 becomes -2,
			// which is below 1, so the beam ends.
			state.skipObjSet = ((state.checkTimes >= 0) ? null : new HashSet<Game_XObj>());

			state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(32);

			startTime = Time.realtimeSinceStartup;

			tickAction = new Action(state.CastBeam);

			// Parenting makes the beam move with the caster.
			if (_attachCaster)

			{

				base.transform.parent = state.casterObj.transform;

			}

		}

        /// <summary>
        /// One cast's beam: each tick it lays the path out from the beam's position along its up
        /// axis, reflecting off walls and shield blocks up to reflect segments, stops at the
        /// pierce-th target, draws the path on _fx and, once per _checkCd, hits the targets on it.
        /// </summary>
        class BeamFollowState {
            public Game_CastObj_Beam owner;
            public float flyCol;
            public int pierce;
            public int reflect;
            public int checkTimes;
            public bool bPassWall;
            public Game_XObj casterObj;
            public int targetLayerBit;
            public string[] exData;
            public HashSet<Game_XObj> skipObjSet;
            public List<(Game_XObj, Vector3, Vector3)> hitObjList;

            public void CastBeam() {
                // The path is rebuilt from scratch on every call, so moving or rotating the
                // transform redirects the beam at once.
                hitObjList.Clear();
                owner._fx.Points.Clear();
                int left = pierce;
                Vector2 startPos = owner.transform.position;
                // A rotBeam starts at the caster's edge, TotalSize out along up, rather than at
                // its centre.
                if (exData != null && UnityExtensions.ReadOr<string>(exData, 1, "") == "rotBeam") {
                    startPos = owner.transform.position + owner.transform.up * casterObj.TotalSize;
                }
                var dir = (Vector2)owner.transform.up;
                owner._fx.Points.Add(startPos);
                // Each pass lays one segment, so reflect counts segments: a value of 1 draws one
                // straight segment with no bounce.
                for (int i = 0; i < reflect; i++) {
                    // 10000 units stands as the segment length when no wall is found.
                    var endPos = startPos + dir * 10000f;
                    var newDir = dir;
                    if (bPassWall == false) {
                        var hits_border = Physics2D.RaycastAll(startPos, dir, 10000f, targetLayerBit | LayerUtil.ToLayerMask(LayerKind.scene));
                        foreach (var t in hits_border) {
                            if (t.collider.tag == "roomBorder") continue;
                            if (t.collider.tag == "crushAble") continue;
                            // The first hit in the array on layer 0 or tagged shieldBlock ends the
                            // segment 0.1 units before the surface, so the next segment's cast
                            // does not start inside it, and mirrors the direction about the hit
                            // normal.
                            if (t.collider.gameObject.layer == 0 || t.collider.tag == "shieldBlock") {
                                endPos = t.point - dir * 0.1f;
                                newDir = Vector2.Reflect(newDir, t.normal);
                                break;
                            }
                        }
                    }
                    var length = (endPos - startPos).magnitude;
                    bool blocked = false;
                    // Every target along the segment within flyCol of the line is recorded. An
                    // object crossed by two segments is recorded and counted twice.
                    foreach (var t in Physics2D.CircleCastAll(startPos, flyCol, dir, length, targetLayerBit)) {
                        var obj = t.collider.GetComponent<Game_XObj>();
                        if (obj == null || obj == owner.skipObj) continue;
                        hitObjList.Add((obj, CardDraw.ToPosition((Vector3)t.point), (Vector3)dir));
                        left--;
                        // The beam stops at the target that brings left to exactly 0. With pierce
                        // 2, the second target ends the path at that hit's centroid, and later
                        // segments are skipped.
                        if (left != 0) continue;
                        endPos = t.centroid;
                        owner._fx.Points.Add(endPos);
                        blocked = true;
                        break;
                    }
                    if (blocked) break;
                    owner._fx.Points.Add(endPos);
                    startPos = endPos;
                    dir = newDir;
                }
                owner._fx.beamPos(false);

                // At zero the beam is still drawn each tick but never hits.
                if (checkTimes == 0) return;
                // A _stopCheckTime above 0.001 ends hitting that many seconds after setup, while
                // the drawing goes on.
                if (owner._stopCheckTime > 0.001f && Time.realtimeSinceStartup - owner.startTime > owner._stopCheckTime) return;
                // owner.cooldownTimer spaces the checks at least _checkCd seconds apart.
                if (Time.realtimeSinceStartup - owner.cooldownTimer < owner._checkCd) return;
                owner.cooldownTimer = Time.realtimeSinceStartup;
                foreach (var t in hitObjList) {
                    // Without a skip set, every recorded entry is passed to OnCast, duplicates
                    // included.
                    if (skipObjSet == null || !skipObjSet.Contains(t.Item1)) {
                        owner.OnCast?.Invoke(t.Item1, t.Item2, t.Item3);
                        skipObjSet?.Add(t.Item1);
                    }
                }
                // A count of 3 gives three checks, going 3 to 2, 2 to 1, and 1 to 0, and the last
                // one ends the beam.
                if (--checkTimes < 1) {
                    // The last check ends the beam: no more ticks, and the beam fades out.
                    owner.tickAction = null;
                    GameFlow.PoolRecycler.Recycle(owner.gameObject);
                    owner._fx.fadeOut();
                }
            }
        }
    }
}
