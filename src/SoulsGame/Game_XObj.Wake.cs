/*
 * Extends the game object class with AI wake-up and alert handling, a toggle for the weak-point
 * effect, parsing of AI entry strings, life and freeze checks read from stat mods, and voice-clip
 * playback keyed by animation. Most other members are thin wrappers over fields of the partial
 * class: the base position, the image's Alpha2 value, the current skill, the linked object and the
 * tag.
 */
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
            // Waking happens only for an object that cannot act and sits on the team_1 layer; it
            // then gains the ability to act and its "zzz" child is hidden.
            if (!canAct && gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_1))
            {
                canAct = true;
                ObjectUtil.SetActive(transform.Find("zzz").gameObject, false);
                CardDraw.ShowMessageText(transform, "惊醒", Color.white, 4f);
            }
            // The alert runs whether or not the object was asleep.
            if (isAlert)
            {
                aiAlert(1920f, false);
            }
        }



        public void showWeakPoint(bool isShow)
        {
            // With no weak-point effect object, showing and hiding both do nothing.
            if (_fxWeakHint == null)
            {
                return;
            }
            ObjectUtil.SetActive(_fxWeakHint, isShow);
            if (isShow)
            {
                _fxWeakHint.transform.position = AnchorPoint;
            }
        }

        private void ParseAiEntries(string[] text)
        {
            // Each line is split on the separator character into a name and a count, and the count
            // falls back to 1 through ReadOr; for example, a line holding only a name becomes
            // (name, 1).
            ParsedEntries = new ValueTuple<string, int>[text.Length];
            var len = 0;
            for (; len < text.Length;)
            {
                string[] parts = UnityExtensions.SplitTrimmed(text[len], '\uFFF8');
                ParsedEntries[len] = new ValueTuple<string, int>(parts[0], UnityExtensions.ReadOr<int>(parts, 1, 1));
                len++;
            }
            // The queue is emptied after parsing.
            aiQueue.Clear();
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




        public bool IsAlive()
        {
            // A missing Hp mod reads as -1, so such an object counts as dead.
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
            // One path is picked at random from the list for this animation, and an empty pick
            // plays nothing.
            var _cPath = UnityExtensions.RandomElement<string>(cPath, null);
            if (UnityExtensions.IsEmpty(_cPath))
            {
                return;
            }
            clip = UnityExtensions.GetAudioClip(_cPath, "audio/cv/", false);
            if (clip == null)
            {
                // A second lookup prefixes the sound type, so type "a" and path "b" try "a_b".
                clip = UnityExtensions.GetAudioClip($"{ObjData._sndType}_{_cPath}", "audio/cv/", false);
            }
            switch (index)
            {
                default:
                    playAudio(clip, ObjData.rSndData.Item1, 1f);
                    break;
                case ActorAnimation.hit:
                case ActorAnimation.hitL:
                case ActorAnimation.die:
                    // Hit and die sounds are delayed by three frames, while every other animation
                    // plays at once.
                    UnityExtensions.DelayFrames(3, () =>
                    {
                        playAudio(clip, ObjData.rSndData.Item1, 1f);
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
                // A missing freeze mod reads as 0, which means not frozen.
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
                return _imgComp.Alpha2;
            }
            set
            {
                _imgComp.Alpha2 = value;
            }
        }


        private void SetCurrentSkill(Game_XSkill_Inst target)
        {
            currentSkill = target;
        }
    }
}
