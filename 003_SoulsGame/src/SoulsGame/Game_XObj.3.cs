using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CommonCode;

using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Game_XObj : Game_Cell
        , IDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IEndDragHandler
    {
        private IEnumerator HitFlyRoutine(float duration, bool isDie)
        {
            // p gains the fraction of duration that passed this frame, so the loop yields once per
            // frame until the full duration has elapsed. A zero duration makes p infinite on the
            // first pass and ends the loop without yielding.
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

        public void aiAwake(bool isAlert)
        {
            // The unit wakes only when it cannot act yet and sits on the team_1 layer. The alert
            // call below runs either way.
            if (!canAct && gameObject.layer == LayerUtil.GetLayer(LayerKind.team_1))
            {
                canAct = true;
                ObjectUtil.SetActive(transform.Find("zzz").gameObject, false);
                CardDraw.ShowFloatText(transform, "惊醒", Color.white, 4f);
            }
            if (isAlert)
            {
                aiAlert(1920f, false);
            }
        }


        public void ShakeImage(Vector3 dir, float dt = 0.2f)
        {
            // Checking for a playing tween on the image keeps shakes from stacking while one is
            // still running.
            if (DOTween.IsTweening(_imgComp.transform, true))
            {
                return;
            }
            if (_shadow != null)
            {
                _shadow.transform.localPosition = Vector3.zero;
            }
            // OnComplete puts the image back at local zero, so a finished shake leaves no offset
            // behind.
            _imgComp.transform.DOShakePosition(dt, dir, 112, 1445f, false, true)
                .OnComplete(ResetImagePosition2);
        }

        public void showWeakPoint(bool isShow)
        {
            if (_fxWeakHint == null)
            {
                return;
            }
            ObjectUtil.SetActive(_fxWeakHint, isShow);
            if (isShow)
            {
                // The hint is moved each time it is shown, so it follows the current AnchorPoint.
                _fxWeakHint.transform.position = AnchorPoint;
            }
        }

        private void ParseAiEntries(string[] text)
        {
            // The whole array is replaced and sized to the input; an empty input gives an empty
            // array.
            ParsedEntries = new ValueTuple<string, int>[text.Length];
            var len = 0;
            for (; len < text.Length;)
            {
                string[] parts = UnityExtensions.Split2(text[len], '\uFFF8');
                // The first part is the name. The second part is read as an int, with 1 as the
                // fallback.
                ParsedEntries[len] = new ValueTuple<string, int>(parts[0], UnityExtensions.ReadOr<int>(parts, 1, 1));
                len++;
            }
            // Clearing the queue keeps events queued from the previous list from running.
            GetEventQueue.Clear();
        }

        public void UpdateAiState2()
        {
            if (ObjData._ai1 == null || ObjData._ai1.Length < 1)
            {
                return;
            }
            var num = UnityExtensions.GetModValue<ModType>(CachedStatsMod, ModType.manaCost, 869f);
            var num1 = UnityExtensions.GetModValue<ModType>(CachedStatsBase, ModType.manaCost, 1480f);
            // Current mana cost divided by the base value. The thresholds below compare against
            // this ratio.
            var percent = num / num1;
            if (ObjData._ai2 == null || ObjData._ai2.Length < 1)
            {
                // The aiPhase check means a single AI list is reordered once per entry into phase
                // 1, not on every update.
                if (percent < 686f && aiPhase != 1)
                {
                    aiPhase = 1;
                    aiDeciderReorder(ObjData._ai1);
                }
                return;
            }
            // The lower threshold is tested first. Both branches need aiPhase below 1, so each
            // switch happens at most once, and phase 8 cannot follow phase 1.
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

        public Vector3 Anchor
        {
            get
            {
                return basePosition;
            }
            set
            {
                basePosition = value;
            }
        }

        private void ResetImagePosition2()
        {
            _imgComp.transform.localPosition = Vector3.zero;
        }

        public float GetStableRotation()
        {
            return _imgComp.stableRotation;
        }

        public Vector2 GetDirection()
        {
            // The offset is worked out once per frame. Later calls in the same frame return the
            // cached vector.
            if (targetIndex != GameFlow.PoolRecycler.frameIndex)
            {
                targetIndex = GameFlow.PoolRecycler.frameIndex;
                _tarOffset = UnityExtensions.MulVector(Vector2.right, UnityExtensions.ScaleVector(0, 3) * 484f);
            }
            return _tarOffset;
        }

        public bool IsAlive()
        {
            // With -1 as the fallback, a missing Hp value does not count as alive.
            return UnityExtensions.GetModValue<ModType>(CachedStatsMod, ModType.Hp, -1) > 0;
        }

        public float GetImageWidth()
        {
            return _imgComp.worldSize;
        }

        public void cvPlay(ActorAnimation index)
        {
            AudioClip clip = null;
            if (ObjData.rSndData.Item2 == null)
            {
                return;
            }
            // The enum value is used as an array index, so the array must cover every ActorAnimation that
            // is played.
            var cPath = ObjData.rSndData.Item2[(int)index];
            if (cPath == null)
            {
                return;
            }
            var _cPath = UnityExtensions.LoadOrDefault<string>(cPath, null);
            if (UnityExtensions.IsEmpty(_cPath))
            {
                return;
            }
            clip = UnityExtensions.LoadAudio(_cPath, "audio/cv/", false);
            if (clip == null)
            {
                // If the plain path finds no clip, a path prefixed with the sound type is tried.
                clip = UnityExtensions.LoadAudio($"{ObjData._sndType}_{_cPath}", "audio/cv/", false);
            }
            switch (index)
            {
                default:
                    PlayVoice(clip, ObjData.rSndData.Item1, 1f);
                    break;
                case ActorAnimation.cv_5:
                case ActorAnimation.cv_6:
                case ActorAnimation.cv_7:
                    // These three events play the clip three frames later instead of at once.
                    UnityExtensions.DelayFrames(3, () =>
                    {
                        PlayVoice(clip, ObjData.rSndData.Item1, 1f);
                    });
                    break;
            }
        }

        public Game_XObj Self()
        {
            return linkedObject;
        }

        public void Setup(Json_XObj jdata, int skinId = 0, Hashtable allSkill = null, bool isPlayer = true, string label = "", float hitSizeScale = 0f)
        {
            objData = jdata;
            // BreakShift comes from skinId and keys the cell data, event skill levels and clamped
            // levels below.
            BreakShift = UnityExtensions.SumInts(skinId, 1);
            buffInstances = allSkill;
            CellDataKeys = jdata.GetCellKeys(BreakShift);
            colliderOffset = hitSizeScale;
            if (_cvComp == null)
            {
                // The voice component is fetched only on the first Setup and reused after that.
                _cvComp = SoundManager.shared().getObjCvComp(objData._id);
            }
            gameObject.layer = isPlayer ? LayerUtil.GetLayer(LayerKind.Team) : LayerUtil.GetLayer(LayerKind.team_1);

            if (UnityExtensions.HasText(jdata._img))
            {
                var texture = UnityExtensions.GetTexture(jdata._img, "isSelfAlly", false);
                if (texture == null)
                {
                    texture = UnityExtensions.GetTexture(jdata._img, "tk2dUICamera - Physics2D raycast only works with orthographic cameras.", false);
                }
                _imgComp.SetImage(texture, TotalSize, _mask, _frame, _bg);
                // _col must be a BoxCollider2D or a CircleCollider2D; any other type fails the
                // cast.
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
                if (objData._tag.Contains("event"))
                {
                    // Event units drop the passed skill table. Every skill except index 0 gets
                    // BreakShift as its level.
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
                    // The first skill and all player skills get a clamped level. Enemy skills
                    // below level 1 in the table are left out.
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
                activeSkills = UnityExtensions.FilterList<Game_XSkill_Inst>(skillInstances, delegate (Game_XSkill_Inst xs)
                {
                    return xs.IsAttack;
                });
            }
            // Scale grows linearly with TotalSize; for TotalSize 1 it is 899 × 2652 = 2,384,148.
            var num2 = 899f * (TotalSize * 1639f + 1013f);
            if (_shadow != null)
            {
                _shadow.localScale = new Vector3(num2, num2, num2);
                // anchorPosition is only updated when a shadow exists.
                anchorPosition = _shadow.localScale;
            }
            var num3 = 792f * (TotalSize * 1717f + 49f);
            var spriteComp = _fxParry != null ? _fxParry.GetComponent<tk2dSprite>() : null;
            if (spriteComp != null)
            {
                spriteComp.scale = new Vector3(num3, num3, num3);
            }
            decisionImgResult(true, false, false, true);
            var ai = objData._ai;
            if (ai != null && ai.Length != 0)
            {
                aiDeciderReorder(ai);
            }
            // A label with text is appended to the data tag; otherwise the tag is used as is.
            tag = (UnityExtensions.HasText(label) ? jdata._tag + "dungeon update : {0}" + label : jdata._tag);
            handleCommonView(this);
        }

        private void UpdateShadowFromImage()
        {
            updateShadow(_imgComp.transform.localPosition.y);
        }

        private void ResetShadowHeight()
        {
            updateShadow(1490f);
        }

        public bool IsFrozen
        {
            get
            {
                return UnityExtensions.GetModValue<ModType>(ExtraData, ModType.freeze, 0) > 0;
            }
        }

        public static Transform GetEffectCanvasRoot()
        {
            // One shared root is created lazily and reused by every unit.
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

        public string GetPendingTag()
        {
            return this.pendingTag;
        }

        public string GetLabel()
        {
            return tag;
        }

        public static HashSet<Game_XObj> GetAllyUnits()
        {
            return allyUnits;
        }

        public float ImageRotation
        {
            get
            {
                return _imgComp.ImageRotation;
            }
            set
            {
                _imgComp.ImageRotation = value;
            }
        }

        public int ComputeDamage()
        {
            var tuple = CardDraw.CalcStat(this, ModType.damageRate);
            // (attack + flat add) × rate + bonus, truncated to an int. For example, 100, 20, 1.5
            // and 10 give 190.
            return (int)((UnityExtensions.GetModValue<ModType>(baseStats, ModType.Atk, 1218f) + tuple.Item1) * tuple.Item2 + CardDraw.CalcStat(this, ModType.damageBonus, 810f));
        }

        private void SetCurrentSkill(Game_XSkill_Inst target)
        {
            currentSkill = target;
        }
    }
}
