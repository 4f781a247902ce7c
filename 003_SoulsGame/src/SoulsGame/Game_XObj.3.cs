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

        public void aiAwake(bool isAlert)
        {
            // The unit wakes only when it cannot act yet and sits on the team_1 layer. The alert
            // call below runs either way.
            if (!canAct && gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_1))
            {
                canAct = true;
                ObjectUtil.SetActive(transform.Find("zzz").gameObject, false);
                CardDraw.ShowMessageText(transform, "惊醒", Color.white, 4f);
            }
            if (isAlert)
            {
                aiAlert(1920f, false);
            }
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
            clip = UnityExtensions.GetAudioClip(_cPath, "audio/cv/", false);
            if (clip == null)
            {
                // If the plain path finds no clip, a path prefixed with the sound type is tried.
                clip = UnityExtensions.GetAudioClip($"{ObjData._sndType}_{_cPath}", "audio/cv/", false);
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


        private void UpdateShadowFromImage()
        {
            updateShadow(_imgComp.transform.localPosition.y);
        }


        public bool IsFrozen
        {
            get
            {
                return UnityExtensions.GetModValue<ModType>(ExtraData, ModType.freeze, 0) > 0;
            }
        }



        public string GetLabel()
        {
            return tag;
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
            return (int)((UnityExtensions.GetModValue<ModType>(CachedStatsBase, ModType.Atk, 1218f) + tuple.Item1) * tuple.Item2 + CardDraw.CalcStat(this, ModType.damageBonus, 810f));
        }

        private void SetCurrentSkill(Game_XSkill_Inst target)
        {
            currentSkill = target;
        }
    }
}
