/*
 * Manages a game object's timed buffs and the knock-back "fall" animation, plus a few accessors
 * and shared world-space canvas roots. Buffs live in BuffTable keyed by name. updateBuffTime
 * counts them down and routes expiries through removeBuff, which strips each buff's modifiers,
 * effect and cell. Stats are then recalculated and an "objHint" notification is sent once per
 * batch. FallGroundSequence is a hand-written coroutine that launches the image, slides the object
 * along the hit direction until blocked, then restores it. While it runs, canbeHitted reports
 * false through fallRoutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using DG.Tweening;
using DG.Tweening.Core;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using CommonCode;
using UnityEngine.SceneManagement;

namespace SoulsGame
{
    public partial class Game_XObj : Game_Cell, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IEndDragHandler
    {

        public Transform skillHitPoint => _imgComp.transform;
        public List<Game_XSkill_Inst> skillList => skillInstances;


        // buff
        private HashSet<Json_XObjMod[]> appliedMods = new HashSet<Json_XObjMod[]>();

        private int lastRollTick = -1;
        /// <summary>
        /// Maps buff name strings to Game_XObj_Buff entries; initial capacity is 8.
        /// </summary>
        private Hashtable BuffTable = new Hashtable(8);

        private int refCount = 1;
        private Queue<string> aiQueue = new Queue<string>();
        private int facingFrame = -1;
        public Game_XObj()
        {
        }

        public Vector3 GetLastPosition()
        {
            return basePosition;
        }

        /// <summary>
        /// With refresh false the caller must recalculate data and notify itself, which lets
        /// updateBuffTime batch several removals into one recalculation. Unknown keys return
        /// without doing anything.
        /// </summary>
        public void removeBuff(string key, bool refresh)
        {
            var data = BuffTable[key] as Game_XObj_Buff;
            if (data == null)
            {
                return;
            }

            removeObjMod(data._modPack);
            // The effect fades out and the reference is dropped, so a later removal of the same
            // buff cannot fade it twice.
            if (data._fx != null)
            {
                data._fx.fadeOut();
                data._fx = null;
            }

            if (data._onMsgData != null)
            {
                removeCell(data);
            }

            BuffTable.Remove(key);
            if (refresh)
            {
                reCalData(false, true, true, true);
                notify("objHint", null);
            }
        }

        /// <summary>
        /// Called once per tick. Each buff with a positive _time loses one; _time of zero or less
        /// is never decremented and never expires here. For example, _time 1 becomes 0 on this call
        /// and the buff is removed in the same call.
        /// </summary>
        public void updateBuffTime()
        {
            foreach (DictionaryEntry item in BuffTable)
            {
                var buff = item.Value as Game_XObj_Buff;
                if (buff._time > 0)
                {
                    buff._time--;
                    if (buff._time == 0)
                    {
                        // Names are collected instead of removed at once, because removing from a
                        // Hashtable while enumerating it throws InvalidOperationException.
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
                    // Passing false skips the per-buff recalculation; it runs once below for the
                    // whole batch.
                    removeBuff(item, false);
                }
                expiredBuffNames.Clear();
                reCalData(false, true, true, true);
                notify("objHint", null);
            }
        }

        private void SyncShadow()
        {
            updateShadow(_imgComp.transform.localPosition.y);
        }

        public object[] _modCtrl => CachedStatsBase;

        /// <summary>
        /// Returns false when dead, while any skill that is both a state skill and active is
        /// running, or while a fall sequence is in progress.
        /// </summary>
        public bool canbeHitted()
        {
            if (!IsAlive())
            {
                return false;
            }

            if (skillInstances == null || skillInstances.Count < 0)
            {
                return false;
            }

            foreach (var s in skillInstances)
            {
                if (s.rIsStateSkill && s.rIsActive)
                {
                    return false;
                }
            }

            // fallRoutine is set back to null only in the last state of FallGroundSequence, so
            // hits resume after the get-up rotation finishes.
            return fallRoutine == null;
        }


        /// <summary>
        /// Example: _colSize 0.5 with colliderOffset 0.1 gives 0.6. The same radius sizes the
        /// knock-back casts below.
        /// </summary>
        public float ColliderRadius => objData._colSize + colliderOffset;

        /// <summary>
        /// Shares bossRoot with ObjsRoot, so whichever runs first creates the canvas and fixes its
        /// sorting order; the other returns that same transform.
        /// </summary>
        public static Transform CreateRootCanvas()
        {
            if (bossRoot == null)
            {
                GameObject obj = new GameObject("customSaveData is not child class of SaveDataBase")
                {
                    transform =
                    {
                        localPosition = Vector3.zero,
                        localEulerAngles = Vector3.zero,
                        localScale = Vector3.one
                    }
                };
                Canvas c = obj.AddComponent<Canvas>();
                c.renderMode = RenderMode.WorldSpace;
                c.worldCamera = Camera.main;
                // Under the world-space canvas created by ObjsRoot, which uses sorting order 310.
                c.sortingOrder = -44;
                bossRoot = obj.transform;
            }

            return bossRoot;
        }


        private void SetHitState(int value)
        {
            // Writes healthRaw directly, with no clamping or notification.
            healthRaw = value;
        }


        public bool CanAct()
        {
            return hintReady;
        }

        public int GetManaCostTotal()
        {
            // Reads the manaCost modifier from ModPacks, passing 0 as the last argument.
            return UnityExtensions.GetModValue<ModType>(ModPacks, ModType.manaCost, 0);
        }

        public static Transform ObjsRoot
        {
            get
            {
                if (bossRoot == null)
                {
                    GameObject obj = new GameObject("Objs")
                    {
                        transform =
                        {
                            localPosition = Vector3.zero,
                            localEulerAngles = Vector3.zero,
                            localScale = Vector3.one
                        }
                    };
                    Canvas c = obj.AddComponent<Canvas>();
                    c.renderMode = RenderMode.WorldSpace;
                    c.worldCamera = Camera.main;
                    c.sortingOrder = 310;
                    bossRoot = obj.transform;
                }

                return bossRoot;
            }
        }


        [Serializable]
        private sealed class CastFilter
        {
            public static readonly CastFilter Instance = new CastFilter();

            /// <summary>
            /// Delegate fields typed to match IsCast and ZeroValue, shared by every user of the
            /// single Instance.
            /// </summary>
            public static Func<Game_XSkill_Inst, bool> CastPredicate;

            public static DOGetter<float> ZeroGetter;

            /// <summary>
            /// Exact, case-sensitive match against "cast".
            /// </summary>
            internal bool IsCast(Game_XSkill_Inst val)
            {
                return val.rCastType == "cast";
            }

            internal float ZeroValue()
            {
                return 0;
            }
        }

        private sealed class FlashState
        {
            public Game_XObj Owner;

            public float timeCount;

            public bool isFlash;

            public Color color;

            public float interval;

            /// <summary>
            /// The tween's value argument is ignored; timing comes from Time.smoothDeltaTime. When
            /// the countdown drops below zero, the tint toggles between color and clear and the
            /// countdown restarts at interval. With interval 0.1 the image blinks roughly every
            /// tenth of a second.
            /// </summary>
            internal void OnTick(float val)
            {
                if (Owner == null)
                {
                    Owner.hintTween.Kill(false);
                    return;
                }

                timeCount -= Time.smoothDeltaTime;
                if (timeCount < 0)
                {
                    if (isFlash)
                    {
                        Owner._imgComp.SetTintColor(color);
                    }
                    else
                    {
                        Owner._imgComp.SetTintColor(Color.clear);
                    }

                    isFlash = !isFlash;
                    timeCount = interval;
                }
            }

            /// <summary>
            /// Clears the tint so the image does not stay colored if the tween ends mid-flash.
            /// </summary>
            internal void OnFinish()
            {
                if (Owner == null)
                {
                    return;
                }

                Owner._imgComp.SetTintColor(Color.clear);
            }
        }

        private sealed class SoundPlayer
        {
            public Game_XObj owner;

            public AudioClip clip;

            internal void Play()
            {
                // Uses the first item of the object's rSndData as the second argument and 1 as the
                // third.
                owner.playAudio(clip, owner.ObjData.rSndData.Item1, 1);
            }
        }

        private sealed partial class FallGroundSequence : IEnumerator<object>, IEnumerator, IDisposable
        {
            /// <summary>
            /// Step to run on the next MoveNext: 0 launch, 1 landing, 2 get-up, 3 finish. It is set
            /// to -1 while a step runs, and any other value ends the sequence.
            /// </summary>
            private int state;

            private object current;

            public Game_XObj owner;

            public float duration;

            public Vector3 hitDir;

            public float hitPower;

            public Action onFallGround;

            [DebuggerHidden]
            public FallGroundSequence(int i)
            {
                state = i;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
            }

            object IEnumerator<object>.Current => current;

            object IEnumerator.Current => current;

            void IEnumerator.Reset()
            {
                // Restarting is not supported; a new instance is needed for each fall.
                throw new NotSupportedException();
            }

            bool IEnumerator.MoveNext()
            {
                int num = state;
                var self = owner;
                switch (num)
                {
                    default:
                        return false;
                    case 0:
                        state = -1;
                        // The hitbox is off for the whole flight and is re-enabled on landing in
                        // step 1.
                        self.hitbox.enabled = false;
                        self._imgComp.transform.DOKill(false);
                        self._imgComp.transform.DOLocalMoveY(240f, duration, false).SetEase(Cfg_BasePfb.Inst._curve
                            ._hitFly);
                        // A tilt is drawn from ScaleVector(45f, 135f). When ScaleVector(0, 2)
                        // returns 1, the sign flips so the image leans the other way.
                        var zAngle = UnityExtensions.ScaleVector(45f, 135f);

                        if (UnityExtensions.ScaleVector(0, 2) == 1)
                        {
                            zAngle = -zAngle;
                        }

                        self._imgComp.transform.DOLocalRotate(new Vector3(0, 0, zAngle), duration, RotateMode.Fast);
                        var pos = self.transform.position;
                        var targetPos = pos + hitDir * hitPower;
                        // Scene and abyss colliders are the only layers that stop the slide.
                        var layerMask = LayerUtil.ToLayerMask(LayerKind.scene) |
                                        LayerUtil.ToLayerMask(LayerKind.abyss);

                        // Objects on the Team layer sweep a circle of ColliderRadius; all others
                        // sweep a square whose side is twice that radius.
                        if (self.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team))
                        {
                            var rayHit = Physics2D.CircleCast(pos, self.ColliderRadius, hitDir, hitPower, layerMask);

                            if (rayHit)
                            {
                                targetPos = rayHit.centroid;
                                // Backs off half a unit so the object stops short of the obstacle.
                                // Example: pos (0,0), hitDir (1,0), hitPower 5 aims at (5,0), but
                                // a hit centered at (3,0) gives (2.5,0).
                                targetPos -= hitDir * 0.5f;
                            }
                        }
                        else
                        {
                            float width = self.ColliderRadius * 2;
                            var rayHit = Physics2D.BoxCast(pos, new Vector2(width, width), 0, hitDir, hitPower, layerMask);

                            if (rayHit)
                            {
                                targetPos = rayHit.centroid;
                                targetPos -= hitDir * 0.5f;
                            }
                        }
                        targetPos = CardDraw.ToPosition(targetPos);
                        // The move runs linearly for the same duration as the image tween,
                        // updating the shadow every frame and once more on completion.
                        self.transform.DOMove(targetPos, duration, false).SetEase(Ease.Linear)
                            .OnUpdate(self.UpdateShadowFromImage).OnComplete(self.RefreshShadow);

                        // Yields so the coroutine runner resumes at step 1 after the flight time.
                        current = new WaitForSeconds(duration);
                        state = 1;
                        return true;
                    case 1:
                        state = -1;
                        self.hitbox.enabled = true;
                        onFallGround?.Invoke();

                        // The object stays on the ground for one second before getting up.
                        current = new WaitForSeconds(1);
                        state = 2;
                        return true;
                    case 2:
                        state = -1;
                        // The image rotates back upright over 0.5 s. The next step waits for this
                        // rotation before clearing fallRoutine.
                        self._imgComp.transform.DOLocalRotate(Vector3.zero, 0.5f, RotateMode.Fast).SetEase(Ease.InOutBack);
                        current = new WaitForSeconds(0.5f);
                        state = 3;
                        return true;
                    case 3:
                        state = -1;
                        self.fallRoutine = null;
                        return false;
                }
            }
        }
    }
}
