/*
 * Recomputes an object's stats from its runtime data and applied modifiers, keeping a base array
 * and a working array in step. reCalData creates three caches as deep copies of rtData and
 * snapshots the current hp, parry and random-attack values. It can then rebuild the base with a
 * '+' pass and a '%' pass, and rebuild the working values from the base. After that it restores or
 * rolls values, with rolling happening at most once per logic tick. Hp is then clamped to between
 * 1 and base hp, and once started, a change larger than half a point shows floating text.
 */
using System.Collections.Generic;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
    public partial class Game_XObj : Game_Cell, IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerEnterHandler,
        IPointerExitHandler
    {
        public void reCalData(bool reCalMainVal = false, bool _refreshBase = true, bool refreshHp = false, bool keepParry = true)
        {
            // Because of ??=, each cache is copied from rtData only on the first call; later calls
            // overwrite the existing arrays in place.
            CachedStatsBase ??= UnityExtensions.DeepCopy<object[]>(rtData);
            CachedStatsMod ??= UnityExtensions.DeepCopy<object[]>(rtData);
            SharedKeyCache ??= UnityExtensions.DeepCopy<object[]>(rtData);

            // These are read before any rebuild so they can be written back afterwards; hp falls
            // back to -1.
            var oldHp = UnityExtensions.GetModValue(CachedStatsMod, ModType.Hp, -1f);
            var oldParry = UnityExtensions.GetModValue(CachedStatsMod, ModType.parry, 0f);
            var oldRandAtk = UnityExtensions.GetModValue(CachedStatsMod, ModType.randAtk, 0f);
            var oldRandAtkM = UnityExtensions.GetModValue(CachedStatsMod, ModType.randAtkM, 0f);

            if (reCalMainVal)
            {
                UnityExtensions.CopyModValues(rtData, CachedStatsBase);
                // parryBreak starts at 1 shifted left by level, e.g. level 3 gives 8, before the
                // '+' modifiers are applied.
                UnityExtensions.SetModValue(CachedStatsBase, ModType.parryBreak, 1 << level);
                foreach (var objMods in appliedMods)
                    ModApplier.applyMods(CachedStatsBase, rtData, objMods, 0, '+');

                UnityExtensions.CopyModValues(CachedStatsBase, SharedKeyCache);
                foreach (var objMods in appliedMods)
                    ModApplier.applyMods(CachedStatsBase, SharedKeyCache, objMods, 0, '%');
            }

            if (_refreshBase)
            {
                UnityExtensions.CopyModValues(CachedStatsBase, CachedStatsMod);

                foreach (var objModifiers in appliedMods)
                {
                    ModApplier.applyMods(CachedStatsMod, CachedStatsBase, objModifiers, 1, '?');
                    // The earlier random-attack values are written back after every modifier pass,
                    // so modifiers cannot overwrite them.
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.randAtk, oldRandAtk);
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.randAtkM, oldRandAtkM);
                }
            }

            // When refreshHp is set, the rebuilt hp is replaced by the value held before the call.
            if (refreshHp) UnityExtensions.SetModValue(CachedStatsMod, ModType.Hp, oldHp);

            if (keepParry)
                UnityExtensions.SetModValue(CachedStatsMod, ModType.parry, oldParry);
            else
                UnityExtensions.SetModValue(CachedStatsMod, ModType.parry, 0f);

            // Random attack is rerolled only when the logic tick has advanced, passing 0 and range
            // + 1, e.g. range 5 passes 0 and 6.
            if (lastRollTick != GameFlow.PoolRecycler.LogicTick)
            {
                int range = UnityExtensions.GetModValue(CachedStatsBase, ModType.randAtk, 0);
                if (range > 0)
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.randAtk, UnityExtensions.ScaleVector(0, range + 1));

                range = UnityExtensions.GetModValue(CachedStatsBase, ModType.randAtkM, 0);
                if (range > 0)
                    UnityExtensions.SetModValue(CachedStatsMod, ModType.randAtkM, UnityExtensions.ScaleVector(0, range + 1));

                lastRollTick = GameFlow.PoolRecycler.LogicTick;
                foreach (var objModifiers in appliedMods)
                    ModApplier.applyMods(CachedStatsMod, CachedStatsBase, objModifiers, 10000, '?');
            }

            var num = UnityExtensions.GetModValue(CachedStatsMod, ModType.Hp, 0f);
            var maxHp = UnityExtensions.GetModValue(CachedStatsBase, ModType.Hp, 1f);
            // Example: with max 10, hp 0.4 becomes 1 and hp 12 becomes 10.
            if (num > maxHp || num < 1f) {
                num = UnityExtensions.Clamp(num, 1f, maxHp);
                UnityExtensions.SetModValue(CachedStatsMod, ModType.Hp, num);
            }
            if (!started) return;

            // Text shows -(int)num4, so a gain of 3 appears as -3 in green and a loss as a
            // positive number in white.
            var num4 = num - oldHp;
            if (num4 > 0.5f) {
                CardDraw.ShowChasingText(this.transform, -(int)num4, false, Color.green, false, 4f);
                return;
            }

            if (num4 < -0.5f) {
                CardDraw.ShowChasingText(this.transform, -(int)num4, false, Color.white, false, 4f);
            }
        }


    }
		
}
