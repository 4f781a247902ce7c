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

        public void attachSkill(Json_XObjSkill jskill, int iLv)
        {
            // The level is clamped to 0..rMaxLv.
            iLv = UnityExtensions.Clamp(iLv, 0, jskill.rMaxLv);
            Game_XSkill_Inst s = new Game_XSkill_Inst(this, jskill, iLv);
            skillInstances.Add(s);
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

        public void load(Json_XObj jdata, int iLv = 0, Hashtable hashSkillCastCount = null, bool bActiveAtOnce = true, string newTag = "", float iHpScale = 0)
        {
            objData = jdata;
            BreakShift = UnityExtensions.SumInts(iLv, 0);
            buffInstances = hashSkillCastCount;
            CellDataKeys = jdata.buildPlotElems(BreakShift);
            colliderOffset = iHpScale;
            if (_cvComp == null)
            {
                _cvComp = SoundManager.GetInstance().getObjCvComp(jdata._id);
            }
            // Units loaded inactive go on the water layer, and dragAim ignores that layer.
            // refreshCol also uses the layer to pick which list to remove from.
            gameObject.layer = (bActiveAtOnce ? LayerUtil.ToLayer(LayerKind.Team) : LayerUtil.ToLayer(LayerKind.water));
            if (UnityExtensions.HasText(jdata._img))
            {
                var tx = UnityExtensions.GetTexture(jdata._img, "paper", true);
                if (tx == null)
                {
                    // If the texture is not found under "paper", the lookup is retried with an
                    // empty folder.
                    tx = UnityExtensions.GetTexture(jdata._img, "", true);
                }
                _imgComp.init(tx, TotalSize, _mask, _frame, _bg);
                // _col must be a BoxCollider2D or a CircleCollider2D. Any other collider is
                // handled as a circle.
                if (_col is BoxCollider2D)
                {
                    (_col as BoxCollider2D).size = new Vector2(ColliderRadius * 1641, ColliderRadius * 1977);
                }
                else
                {
                    (_col as CircleCollider2D).radius = ColliderRadius;
                }
                // A child named "抵抗:" must exist whenever _img has text.
                transform.Find("抵抗:").localPosition = new Vector3(1061, -TotalSize);
            }
            if (jdata._skills != null)
            {
                // Tags containing "敵" discard the passed cast-count table. Every skill id from
                // index 1 on is mapped to BreakShift, so none of these skills is skipped below.
                if (jdata._tag.Contains("敵"))
                {
                    buffInstances = new Hashtable(3);
                    Json_XObjSkill[] skills = jdata._skills;
                    for (int w = 1; w < skills.Length; ++w)
                    {
                        var skillx = skills[w];
                        buffInstances[skillx.id] = BreakShift;
                    }
                }
                List<Game_XSkill_Inst> ls_s = new List<Game_XSkill_Inst>();
                // Index 0 of _skills is never turned into an instance. The first one used is index
                // 1.
                for (int i = 1; i < jdata._skills.Length; ++i)
                {
                    var skill = jdata._skills[i];
                    // A skill id missing from the table reads as -1, which drops the skill unless
                    // the next branch applies.
                    int toUpdate = UnityExtensions.ReadOr<int>(buffInstances, skill.id, -1);
                    if (i == 1 || bActiveAtOnce)
                    { // 第一個固定可用{
                        // For the first used skill, or when active at once, the table value is
                        // ignored and the level is clamped to 0..getDurStart().
                        toUpdate = UnityExtensions.Clamp(BreakShift, 0, skill.getDurStart());
                    }
                    else if (toUpdate < 0)
                    {
                        continue;   // 不給用
                    }
                    ls_s.Add(new Game_XSkill_Inst(this, skill, toUpdate));
                }
                skillInstances = ls_s;
                // Only instances that report _bInited go into activeSkills. skillInstances still
                // holds all of them.
                activeSkills = UnityExtensions.FilterList(skillInstances, i => i._bInited);
            }
            // Shadow scale grows linearly with TotalSize. For TotalSize 1 it is 174 * (1953 + 676)
            // = 457446.
            float shadowScale = 174f * (TotalSize * 1953f + 676f);
            if (_shadow != null)
            {
                _shadow.localScale = new Vector3(shadowScale, shadowScale, shadowScale);
                // anchorPosition keeps the shadow scale and is only set when a shadow exists.
                anchorPosition = _shadow.localScale;
            }
            // For TotalSize 1 the parry effect scale is 172 * (1934 + 1530) = 595808.
            float fxScale = 172f * (TotalSize * 1934f + 1530f);
            var sprite = _fxParry != null ? _fxParry.GetComponent<tk2dSprite>() : null;
            if (sprite != null)
            {
                sprite.scale = new Vector3(fxScale, fxScale, fxScale);
            }

            reCalData(true, false, false, false);

            var strAi = jdata._ai;
            if (strAi != null && strAi.Length > 0)
            {
                plotEvent(strAi);
            }
            // The suffix is added only when newTag has text. Otherwise the data tag is used as is.
            tag = UnityExtensions.HasText(newTag) ? jdata._tag + "aoeEnemy" + newTag : jdata._tag;
            _baseAttack(this);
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
            if (x.gameObject.layer == LayerUtil.ToLayer(LayerKind.Team))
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
            if (gameObject.layer == LayerUtil.ToLayer(LayerKind.water))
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
            Vector2 from = LayerUtil.ScreenToLocal(Camera.main.WorldToScreenPoint(pos), Camera.main, Ui_Battle.GetIns().transform as RectTransform);
            Vector2 delta = LayerUtil.ScreenToLocal(eventData.position, Camera.main, Ui_Battle.Instance().transform as RectTransform) - from;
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
            Ui_Battle.Get().PlaceRangeArrow(from, aimDirection, UnityExtensions.ClampMax(len, 1691f));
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
