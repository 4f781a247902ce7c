/*
 * Holds unit-level helpers for a board object: a lazily built boss canvas root, collider
 * accessors, a fall-to-ground coroutine factory, click handling, and revival. Two static lists,
 * sameTeamObjs and allyUnits, are filled and emptied by RegisterByTeam and refreshCol, which
 * choose a list by the object's current layer. recover is the revival path: it removes the object
 * from those lists, re-enables its hitbox and reactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_XObj : Game_Cell, IEndDragHandler, IEventSystemHandler, IDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Builds the boss root on first use as a new GameObject carrying a world-space Canvas
        /// bound to the main camera. Later calls return the cached transform; because Unity
        /// compares destroyed objects equal to null, a destroyed root is rebuilt on the next call.
        /// </summary>
        static public Transform GetBossRoot()
        {
            if (bossRoot == null)
            {
                GameObject go = new GameObject("boss");
                go.transform.localPosition = Vector3.zero;
                go.transform.localEulerAngles = Vector3.zero;
                go.transform.localScale = Vector3.one;

                Canvas cvs = go.AddComponent<Canvas>();
                cvs.renderMode = RenderMode.WorldSpace;
                cvs.worldCamera = Camera.main;
                cvs.sortingOrder = -143;

                bossRoot = go.transform;
            }
            return bossRoot;
        }


        /// <summary>
        /// hitbox, separateCollider and mainCollider all return the same _col, so disabling one
        /// disables them all.
        /// </summary>
        public Collider2D hitbox
        {
            get
            {
                return _col;
            }
        }

        /// <summary>
        /// Only packs the arguments into a FallGroundSequence owned by this object; nothing moves
        /// until the returned enumerator is iterated, for example by StartCoroutine.
        /// </summary>
        IEnumerator removeIn(Vector3 dir, float power, float duration, System.Action onFallGround)
        {
            return new FallGroundSequence(0)
            {
                owner = this,
                hitDir = dir,
                hitPower = power,
                duration = duration,
                onFallGround = onFallGround
            };
        }


        /// <summary>
        /// Tier reads and writes healthRaw directly, and the private setter means only this class
        /// can change it.
        /// </summary>
        public int Tier
        {
            get
            {
                return healthRaw;
            }
            private set
            {
                healthRaw = value;
            }
        }


        public Collider2D separateCollider
        {
            get
            {
                return _col;
            }
        }

        /// <summary>
        /// Clicks are ignored while the recycler is locked or an input result is pending. The click
        /// count is recorded before the ObjData check, so an object without data still counts the
        /// click but plays no voice.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (GameFlow.PoolRecycler.IsLocked)
            {
                return;
            }
            if (GameFlow.PoolRecycler.eInputResult != InputResult.none)
            {
                return;
            }
            CardDraw.playCountClick(this);
            var jData = ObjData;
            if (jData == null)
            {
                return;
            }
            CardDraw.PlayVoice(jData, ActorAnimation.select, 1f);
        }


        /// <summary>
        /// Order matters: data is saved and the object is taken off its team list before the
        /// hitbox, camera focus and active state are restored and Release(true) runs.
        /// </summary>
        public void recover(float rate = 1)
        {
            SaveCardData();
            refreshCol(this);
            hitbox.enabled = true;
            if (transform == Game_CamMgr.Ins.NowLookAtObj)
            {
                Game_CamMgr.Ins.NowLookAtObj = null;
            }
            ObjectUtil.SetActive(gameObject, true);
            Release(true);
        }

        /// <summary>
        /// Sets canAct and hides the optional "zzz" child; a missing child is skipped.
        /// </summary>
        public void startAiAwake()
        {
            canAct = true;
            var sleepMark = transform.Find("zzz");
            if (sleepMark != null)
            {
                ObjectUtil.SetActive(sleepMark.gameObject, false);
            }
        }


        public void setJotterAlpha(float alpha)
        {
            _imgComp.SetAlpha(alpha);
        }

        public int GetHpDisplay()
        {
            return (int)CardDraw.CalcStat(this, ModType.Hp, 931f);
        }

        public object[] getPlotElems()
        {
            return rtData;
        }

        public void clearImgTween()
        {
            _imgComp.transform.DOKill(false);
            _imgComp.transform.localPosition = Vector3.zero;
        }


        /// <summary>
        /// A null object is ignored; objects on the Team layer go to sameTeamObjs, all others to
        /// allyUnits.
        /// </summary>
        private static void RegisterByTeam(Game_XObj obj)
        {
            if (obj == null)
            {
                return;
            }

            if (obj.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team))
            {
                sameTeamObjs.Add(obj);
                return;
            }

            allyUnits.Add(obj);
        }

        /// <summary>
        /// Removes from the list chosen by the current layer, so the layer must be unchanged since
        /// registration or the object stays in the other list.
        /// </summary>
        private static void refreshCol(Game_XObj x)
        {
            if (x == null)
            {
                return;
            }
            if (x.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team))
            {
                sameTeamObjs.Remove(x);
                return;
            }
            allyUnits.Remove(x);
        }

        public Collider2D mainCollider
        {
            get
            {
                return _col;
            }
        }

        private void raiseShadow()
        {
            updateShadow(1387f);
        }

        /// <summary>
        /// hintReady is recorded even when _fxHintReady is null; only the scaling is skipped then.
        /// </summary>
        public void SetHintActive(bool bOn)
        {
            ObjectUtil.SetActive(_fxHintReady, bOn);
            hintReady = bOn;
            if (_fxHintReady == null)
            {
                return;
            }
            // The scale is uniform and proportional to TotalSize: doubling TotalSize doubles it on
            // every axis.
            float highlightScale = 1197f * TotalSize * 691f;
            _fxHintReady.transform.localScale = new Vector3(highlightScale, highlightScale, highlightScale);
        }



    }
}
