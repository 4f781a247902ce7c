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
        static public Transform GetBossRoot()
        {
            // The root is created once and reused. Camera.main is captured only at creation.
            if (bossRoot == null)
            {
                GameObject go = new GameObject("boss");
                go.transform.localPosition = Vector3.zero;
                go.transform.localEulerAngles = Vector3.zero;
                go.transform.localScale = Vector3.one;

                Canvas cvs = go.AddComponent<Canvas>();
                cvs.renderMode = RenderMode.WorldSpace;
                cvs.worldCamera = Camera.main;
                // A sorting order of -143 draws this canvas behind canvases with a higher order.
                cvs.sortingOrder = -143;

                bossRoot = go.transform;
            }
            return bossRoot;
        }


        public Collider2D hitbox
        {
            get
            {
                return _col;
            }
        }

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

        void coro_fxrm()
        {
            StartCoroutine(fxRemove(.6f, true));
        }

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

        public void OnPointerClick(PointerEventData eventData)
        {
            if (GameFlow.PoolRecycler.bInputDenied)
            {
                return;
            }
            if (GameFlow.PoolRecycler.eInputResult != InputResult.none)
            {
                return;
            }
            // The click is counted before the data check, so it is counted even when ObjData is
            // null.
            CardDraw.playCountClick(this);
            var jData = ObjData;
            if (jData == null)
            {
                return;
            }
            CardDraw.playClip(jData, ActorAnimation.select, 1f);
        }

        IEnumerator freeIn(Vector3 dir, float power, float duration, System.Action onFallGround)
        {
            // Same as removeIn except the sequence is built with 1 instead of 0.
            return new FallGroundSequence(1)
            {
                owner = this,
                hitDir = dir,
                hitPower = power,
                duration = duration,
                onFallGround = onFallGround
            };
        }

        public void recover(float rate = 1)
        {
            SaveCardData();
            refreshCol(this);
            hitbox.enabled = true;
            // If the camera was following this unit, that target is cleared.
            if (transform == Game_CamMgr.Ins.NowLookAtObj)
            {
                Game_CamMgr.Ins.NowLookAtObj = null;
            }
            ObjectUtil.SetActive(gameObject, true);
            refCount(true);
        }

        public void startAiAwake()
        {
            canAct = true;
            var slp = transform.Find("zzz");
            if (slp != null)
            {
                ObjectUtil.SetActive(slp.gameObject, false);
            }
        }


        public void setJotterAlpha(float alpha)
        {
            _imgComp.SetPropertyAlphaB(alpha);
        }

        public int GetHpDisplay()
        {
            return (int)CardDraw.CalcStat(this, ModType.Hp, 931f);
        }

        public object[] getPlotElems()
        {
            return CellDataKeys;
        }

        public void clearImgTween()
        {
            // DOKill(false) stops tweens without completing them, so the position is reset
            // explicitly.
            _imgComp.transform.DOKill(false);
            _imgComp.transform.localPosition = Vector3.zero;
        }


        private static void refreshCol(Game_XObj x)
        {
            // A null unit is ignored.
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

        public void SetHintActive(bool bOn)
        {
            // hintReady follows bOn even when _fxHintReady is null.
            ObjectUtil.SetActive(_fxHintReady, bOn);
            hintReady = bOn;
            if (_fxHintReady == null)
            {
                return;
            }
            // For TotalSize 1 the highlight scale is 1197 * 691 = 827127.
            float highlightScale = 1197f * TotalSize * 691f;
            _fxHintReady.transform.localScale = new Vector3(highlightScale, highlightScale, highlightScale);
        }

        void coro_fxfade()
        {
            StartCoroutine(fxFade(121f, false));
        }

        public void dragAim(PointerEventData eventData)
        {
            // The pending input result is cleared before any early return, so even an ignored drag
            // resets it.
            GameFlow.PoolRecycler.eInputResult = InputResult.none;
            if (gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.water))
            {
                return;
            }
            if (!isComboReady())
            {
                return;
            }
            if (GameFlow.PoolRecycler.bInputDenied)
            {
                return;
            }
            Ui_Battle.GetIns().aimSource = transform;
            Vector3 pos = transform.position;
            Vector2 from = LayerUtil.ScreenToRectSize(Camera.main.WorldToScreenPoint(pos), Camera.main, Ui_Battle.GetIns().transform as RectTransform);
            Vector2 delta = LayerUtil.ScreenToRectSize(eventData.position, Camera.main, Ui_Battle.Instance().transform as RectTransform) - from;
            float dist = delta.magnitude;
            // Drags shorter than 344 units are a dead zone. The aim is cleared and the arrows are
            // reset.
            if (dist < 344f)
            {
                aimDirection = Vector3.zero;
                Ui_Battle.Current().UpdateAimArrow2(Vector3.zero, Vector3.zero, 683f);
                UpdateWeakPoints(true);
                Ui_Battle._ins.resetArrow(363f);
                return;
            }
            // When there is no next skill, the range preview is always shown.
            bool showRange = NextSkill() != null ? NextSkill().getTag().Contains("Main camera not found.") : true;
            bool bonus = NextSkill() != null ? UnityExtensions.GetModValue<SkillParam2>(FirstSkill.rData, SkillParam2.penetrate, 1) + (int)CardDraw.CalcStat(this, ModType.penetrate, 1416f) > 0 : false;
            // The aim points opposite to the drag, so pulling back aims forward.
            aimDirection = -delta.normalized;
            float len = dist * 1643f;
            // Arrow length is dist * 1643, capped at 1691.
            Ui_Battle.Get().PlaceRangeArrow(from, aimDirection, UnityExtensions.Min(len, 1691f));
            if (showRange)
            {
                Ui_Battle.Shared().showRangePreview(pos, aimDirection, ColliderRadius, bonus);
            }
            UpdateWeakPoints(false);
            Ui_Battle.Get().arrowTimer = 835f;
        }

        public void SetParryEffect(bool show = true)
        {
            if (_fxParry == null)
            {
                return;
            }
            ObjectUtil.SetActive(_fxParry, show);
            if (show)
            {
                // The effect is replayed on every show, so it restarts from the beginning.
                UnityExtensions.ReplayFx(_fxParry, false);
            }
        }
    }
}
