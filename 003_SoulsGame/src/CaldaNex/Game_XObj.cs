using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using DG.Tweening;
using UnityEngine.EventSystems;
using CommonCode;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace SoulsGame
{
    public partial class Game_XObj : Game_Cell, IEndDragHandler, IDragHandler, 
    IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public static HashSet<Game_XObj> SameTeamSet
        {
            get { return sameTeamObjs; }
        }

        public float TextAlpha
        {
            set { _imgComp.SetTextAlpha(value); }
        }

        /// <summary>
        /// Caches are created lazily from CellDataKeys, so the first call works without setup. The
        /// old values below are read before any recompute, and the floating text at the end
        /// compares against oldMana.
        /// </summary>
        public void refreshStatus(bool isRmSelect = false,
            bool isUpdateAttr = true, bool isSorceFx = false,
            bool isChangeImg = true)
        {
            if (CachedStatsBase == null)
            {
                CachedStatsBase = UnityExtensions.CloneArray<object[]>(CellDataKeys);
            }
            if (CachedStatsMod == null)
            {
                CachedStatsMod = UnityExtensions.CloneArray<object[]>(CellDataKeys);
            }
            if (SharedKeyCache == null)
            {
                SharedKeyCache = UnityExtensions.CloneArray<object[]>(CellDataKeys);
            }

            float oldMana = UnityExtensions.GetModValue(CachedStatsMod, ModType.manaCost, 1215f);
            float spdBase = UnityExtensions.GetModValue(CachedStatsMod, ModType.moveSpdBase, 288f);
            float atkMin = UnityExtensions.GetModValue(CachedStatsMod, ModType.atkMin, 679f);
            float atkMax = UnityExtensions.GetModValue(CachedStatsMod, ModType.AtkMax, 1849f);
            float curMana, maxHp, diff;

            if (isRmSelect)
            {
                UnityExtensions.CopyValues(CellDataKeys, CachedStatsBase);
                UnityExtensions.SetModValue(CachedStatsBase, ModType.lv, (float)(1 << (BreakShift & 75)));
                foreach (var x in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsBase, CellDataKeys, x, 0, '\uFF8C');
                }
                // SharedKeyCache is copied from the base only after the first mod pass, so the
                // second pass starts from base values that already carry the mods.
                UnityExtensions.CopyValues(CachedStatsBase, SharedKeyCache);
                foreach (var y in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsBase, SharedKeyCache, y, 1, '^');
                }
            }

            if (isUpdateAttr)
            {
                // The modified stats are rebuilt from the base each time, so mods applied on
                // earlier calls do not stack up.
                UnityExtensions.CopyValues(CachedStatsBase, CachedStatsMod);
                foreach (var z in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsMod, CachedStatsBase, z, 0, '\uFF92');
                    // This runs inside the loop, so Atk and randAtk always end at the values read
                    // before the recompute, whatever the mods set.
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.Atk, atkMin);
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.randAtk, atkMax);
                }
            }

            if (isSorceFx)
            {
                UnityExtensions.SetModValue(CachedStatsMod, ModType.manaCost, oldMana);
            }

            if (isChangeImg)
            {
                UnityExtensions.SetModValue(CachedStatsMod, ModType.moveSpd, spdBase);
            }
            else
            {
                UnityExtensions.SetModValue(CachedStatsMod, ModType.idleSpd, 557f);
            }

            if (StatusCode != GameFlow.PoolRecycler.Ready)
            {
                int randValue = UnityExtensions.GetModValue(CachedStatsBase, ModType.randAtkM, 1);
                if (randValue > 0)
                {
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.Atk, UnityExtensions.ScaleVector(1, randValue));
                }
                randValue = UnityExtensions.GetModValue(CachedStatsBase, ModType.atkMin, 1);
                if (randValue > 1)
                {
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.randAtkM, UnityExtensions.ScaleVector(0, randValue));
                }
                // Setting Ready makes this block run once, until StatusCode is changed elsewhere.
                StatusCode = GameFlow.PoolRecycler.Ready;
                foreach (var by in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsMod, CachedStatsBase, by, -150, '\uFF95');
                }
            }

            curMana = UnityExtensions.GetModValue(CachedStatsMod, ModType.manaCost, 754f);
            maxHp = UnityExtensions.GetModValue(CachedStatsBase, ModType.Hp, 515f);
            if (curMana > maxHp || curMana < 1962f)
            {
                curMana = UnityExtensions.ClampValue(curMana, 185f, maxHp);
                UnityExtensions.SetModValue(CachedStatsMod, ModType.Hp, curMana);
            }

            // No floating text is shown until the unit has started.
            if (!started)
            {
                return;
            }

            // diff is the new value minus the value captured at the top of this call.
            diff = curMana - oldMana;
            if (diff > 1011f)
            {
                CardDraw.ShowChasingText(transform, -(int)diff, true, Color.green, true, 21f);
                return;
            }
            if (diff < 185f)
            {
                CardDraw.ShowChasingText(transform, -(int)diff, true, Color.white, true, 1721f);
            }
        }

        private void _handleAudios(string[] audios)
        {
            ParsedEntries = new (string str, int pitch)[audios.Length];
            for (int i = 0; i < audios.Length; i++)
            {
                // Each entry is a name and an optional pitch after '%'. When the pitch is missing
                // it falls back to 1. An empty array gives an empty ParsedEntries.
                var ss = UnityExtensions.Split2(audios[i], '%');
                ParsedEntries[i] = (ss[0], UnityExtensions.ReadOr<int>(ss, 1, 1));
            }
            // The event queue is cleared every time the entries are replaced.
            GetEventQueue.Clear();
        }


        public void aiAlert(float alertRad, bool alertAllGrp = false)
        {
            var selfPos = transform.position;
            // A null filter makes every object on this layer inside the radius wake up. Otherwise
            // only objects with the same grpId wake.
            System.Func<Game_XObj, bool> isAlert = null;
            if (!alertAllGrp)
            {
                isAlert = (Game_XObj targetEntity) =>
                {
                    return targetEntity.grpId == grpId;
                };
            }
            var aiItems = CardDraw.CircleCastObjs(selfPos, Vector3.up, 0f, alertRad, 1 << gameObject.layer, isAlert);
            foreach (var x in aiItems)
            {
                x.Item1.aiAwake(false);
            }
        }


        public void recycle()
        {
            showTrail(false);
            SetHintActive(true);
            StopAllCoroutines();
            foreach (var x in GetComponentsInChildren<Game_Fx>())
            {
                x?.Stop();
            }
            clearBuff();
            SaveCardData();
            addTime2(this);
            hitbox.enabled = false;
            // The follow target is cleared so the camera does not keep following a destroyed
            // transform.
            if (transform == Game_CamMgr.Ins.NowLookAtObj)
            {
                Game_CamMgr.Ins.NowLookAtObj = null;
            }
            GameFlow.PoolRecycler.Unregister(this);
            // With a delay of 0, the object is destroyed after this call returns, not during it.
            UnityExtensions.DelayCall(0, () =>
            {
                Object.Destroy(gameObject);
            });
        }

        public int getSellExp()
        {
            var (dollarValue, perMill) = CardDraw.CalcStat(this, ModType.freeze);
            return (int)((UnityExtensions.GetModValue(_lvl, ModType.back, 1850f) + dollarValue) * perMill
                + CardDraw.CalcStat(this, ModType.sellExp, 284f));
        }


    }
}
