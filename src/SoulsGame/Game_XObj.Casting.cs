/*
 * Wraps the object's skill list, buff table and cached stat arrays in accessors, and adds skill
 * casting, a damage figure, a facing vector and a save notification. castSkill and FirstSkill read
 * the skill list exposed through skillPool. CalculateDamage and SaveCardData read the stat arrays
 * through ExtraData and CachedStatsBase. FacingVector keeps its result in fields tied to the
 * recycler's frame index.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SoulsGame {

public partial class Game_XObj : Game_Cell, IEndDragHandler, IEventSystemHandler, IDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

    public Hashtable GetStatusTable() {
        return buffInstances;
    }

    public Game_XSkill_Inst FirstSkill => (skillPool == null || skillPool.Count <= 0) ? null : skillPool[0];

    /// <summary>
    /// Fails without a cast when the skill list is missing or empty, and also when the object is
    /// frozen, which shows a message first.
    /// </summary>
    public bool castSkill(Vector3 pos) {
        if (skillPool is null || skillPool.Count < 1) {
            return false;
        }
        if (IsFrozen) {
            CardDraw.ShowMessageText(transform, "无法行动", Color.white, 4f);
            return false;
        }
        // Walks from the last skill to the first, so later entries are tried first. Only entries
        // whose rCastType is "cast" are tried, and the loop stops at the first TryCast that
        // succeeds.
        for (var i = skillPool.Count - 1; i > -1; i--) {
            Game_XSkill_Inst item = skillPool[i];
            if (item.rCastType != "cast") continue;
            if (item.TryCast(false, pos)) return true;
        }
        return false;
    }


    void ResetImagePosition() {
        _imgComp.transform.localPosition = Vector3.zero;
    }


    
    #region 獲取器和設置器
    public static HashSet<Game_XObj> AllObjects => sameTeamObjs;

    
    public void addObjMod(Json_XObjMod[] modArr) {
        appliedMods.Add(modArr);
    }

    //處理拖尾
    void UpdateTrail() {
        ObjectUtil.SetActive(_trail, true);
    }
    
    #endregion

    #region 属性

    public float TotalSize {
        get {
            return objData._showSize + colliderOffset;
        }
    }

    /// <summary>
    /// Builds two sums from CalcStat results plus entries from ExtraData, adding the skill's rData
    /// entries when a skill is given. Each sum goes through Max with 1, the two are added, scaled
    /// by another CalcStat value, then passed through Max with 1334 and truncated to int.
    /// </summary>
    public int CalculateDamage(Game_XSkill_Inst skill) {
        int num = (int)CardDraw.CalcStat(this, ModType.Hp, 1110f);
        int num2 = (int)CardDraw.CalcStat(this, ModType.randAtkM, 760f);
        int num3 = UnityExtensions.GetModValue(ExtraData, ModType.randAtk, 1);
        int num4 = UnityExtensions.GetModValue(ExtraData, ModType.manaCost, 1);
        int num5 = num + num3;
        int num6 = num2 + num4;
        if (skill != null) {
            object[] array = skill.rData;
            num5 += UnityExtensions.GetModValue(array, SkillParam2.atk, 0);
            num6 += UnityExtensions.GetModValue(array, SkillParam2.flySpread, 1);
        }
        int num7 = UnityExtensions.Max(num5, 1) + UnityExtensions.Max(num6, 1);
        float num8 = CardDraw.CalcStat(this, ModType.randAtkM, 1820f);
        return (int)UnityExtensions.Max(num7 * num8, 1334f);
    }

    public Vector2 FacingVector {
        get {
            // Recomputes facing only when the frame index has moved on, so repeated reads in one
            // frame reuse the stored vector.
            if (facingFrame != GameFlow.PoolRecycler.frameIndex) {
                facingFrame = GameFlow.PoolRecycler.frameIndex;
                facing = UnityExtensions.Rotate(Vector2.right, UnityExtensions.ScaleVector(0, 4) * 90f);
            }
            return facing;
        }
    }
    #endregion

    public string Label {
        get {
            return tag;
        }
    }


    public Game_XSkill_Inst QueuedSkill {
        get {
            return currentSkill;
        }
        private set {
            currentSkill = value;
        }
    }

    public object[] ExtraData {
        get {
            return CachedStatsMod;
        }
    }

    public object[] MaxData => CachedStatsBase;

    public bool IsAiAwake => canAct;

    public List<Game_XSkill_Inst> skillPool => skillInstances;

    /// <summary>
    /// Sends the ratio of the Hp entry in ExtraData to the Hp entry in CachedStatsBase. The two
    /// reads use different fallback values, -1 and 1.
    /// </summary>
    void SaveCardData() {
        float ratio = UnityExtensions.GetModValue(ExtraData, ModType.Hp, -1f);
        float viaAni = UnityExtensions.GetModValue(CachedStatsBase, ModType.Hp, 1f);
        notify("saveCardData", ratio / viaAni);
    }
}

}
