/*
 * Represents a battle unit as a scene cell that reacts to pointer hover, holds its stat arrays and
 * skill instances, and applies buffs and item modifiers to its stats. Item maps and buffs both
 * feed modifier packs through addObjMod or removeObjMod, then call reCalData to rebuild derived
 * values. Buffs also push an immediate health change through onDamBuff. calParry raises the stored
 * parry value in ExtraData on each call, with one rule for team_1 units and another for everyone
 * else. ClearAll tears down both static unit sets at once.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Game_XObj : CommonCode.Game_Cell
        , IEndDragHandler
        , IDragHandler
        , IPointerClickHandler
        , IPointerEnterHandler
        , IPointerExitHandler
    {
        static Transform bossRoot;

        [SerializeField] Ex_CustomImg _imgComp;
        [SerializeField] AudioSource _cvComp;
        [SerializeField] Texture2D _bg, _mask, _frame;
        [SerializeField] Collider2D _col;
        [SerializeField] GameObject _fxHintReady, _fxWeakHint, _trail;
        [SerializeField] Transform _shadow;
        [SerializeField] GameObject _fxParry;
        // Shadow and parry-effect sizes relative to the unit size (see init).
        [SerializeField] float subscale = 1f, parryScale = 1f;

        /// <summary>
        /// Odin's ShowInInspector displays these two members in the inspector even though they are
        /// not serialized.
        /// </summary>
        [ShowInInspector] Json_XObj objData;
        [ShowInInspector] int level;
        Hashtable buffInstances;
        object[] rtData;
        /// <summary>
        /// Holds the unmodified stat values; onDamBuff treats its Hp entry as the ceiling for
        /// current health.
        /// </summary>
        object[] CachedStatsBase;
        /// <summary>
        /// Holds the current modified stats, including current Hp, and is exposed as-is through
        /// ModPacks.
        /// </summary>
        object[] CachedStatsMod;
        /// <summary>
        /// AddSkill appends here, and NextSkill reads the second entry.
        /// </summary>
        List<Game_XSkill_Inst> skillInstances;
        List<Game_XSkill_Inst> activeSkills;
        string tag;
        (string name, int wish)[] ParsedEntries;
        int healthRaw;
        float colliderOffset;
        Vector3 anchorPosition;
        bool started;
        string pendingTag;

        static object[] SharedKeyCache;
        Tweener hintTween;
        const float epsilon = .002f;
        IEnumerator fallRoutine;
        bool canAct;
        int aiPhase;

        Game_XSkill_Inst currentSkill;
        Game_XObj linkedObject;
        const float HintScaleStep = 1 / 128f;
        const float ALPHA_OFFSET = 1 / 256f;
        bool hintReady;
        Vector3 basePosition;
        Vector2 dragOffset;
        Vector3 aimDirection;
        Vector2 facing;
        // Units with the same group id wake together (aiAlert).
        public int grpId;

        /// <summary>
        /// Kills every DOTween tween that targets this transform so none keeps animating an object
        /// that is being destroyed.
        /// </summary>
        void OnDestroy()
        {
            base.transform.DOKill();
            clearImgTween();
        }
        /// <summary>
        /// A null map returns at once, and empty values are skipped. Each parsed key gives a source
        /// (Item1) and a level (Item2), and Item3 and Item5 can each add a level-scaled list.
        /// reCalData runs once, after every entry is applied.
        /// </summary>
        public void ApplyItemMap(Dictionary<string, string> _d)
        {
            if (_d == null || _d.Count < 0)
                return;
            foreach (var kv in _d)
            {
                var val = kv.Value;
                if (UnityExtensions.IsEmpty(val))
                    continue;
                var modDefine = CardDraw.ParseItemKey(val);
                addObjMod(modDefine.Item1.GetObjMod(modDefine.Item2));
                if (modDefine.Item3 != null)
                {
                    addObjMod(modDefine.Item3.getLvModList(modDefine.Item2, true));
                }
                if (modDefine.Item5 != null)
                {
                    addObjMod(modDefine.Item5.getLvModList(modDefine.Item2, true));
                }
            }
            reCalData(false, false, true, true);
        }
        public string Tag { get { return tag; } }

        /// <summary>
        /// A dead unit reports false, and a unit with no skills reports true. Otherwise the result
        /// is true only when no state skill is active and no fall routine is running.
        /// </summary>
        public bool isAllStateSkillsEnd()
        {
            if (!IsAlive())
                return false;
            if (skillInstances == null || skillInstances.Count < 1)
                return true;
            foreach (var sk in skillInstances)
            {
                if (sk.rIsStateSkill && sk.rIsActive)
                    return false;
            }
            return fallRoutine == null;
        }
        /// <summary>
        /// Snaps the spawn position through CardDraw.ToPosition before the first frame.
        /// </summary>
        void Start()
        {
            started = true;
            this.transform.position = CardDraw.ToPosition(this.transform.position);
        }
        /// <summary>
        /// Hides the info panel on every exit, while OnPointerEnter shows it only in select
        /// planning.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            CardDraw.ShowObjInfo(this, false);
        }
        void shadowPlay()
        {
            updateShadow(0f);
        }
        /// <summary>
        /// A team_1 unit that cannot act returns before notify, so no hint update is sent for it.
        /// Frozen units skip the parry gain but still notify.
        /// </summary>
        public void calParry()
        {
            if (this.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_1))
            {
                if (!canAct)
                    return;
                if (!IsFrozen)
                {
                    var baseParry = UnityExtensions.GetModValue<ModType>(CachedStatsBase, ModType.parry, 0);
                    var curParry = UnityExtensions.GetModValue<ModType>(ExtraData, ModType.parry, 0);
                    var (parryAdd, parryMult) = CardDraw.CalcStat(this, ModType.parry);
                    if (QueuedSkill == null)
                    {
                        // The int cast drops any fractional part of the bonus before it joins the
                        // base.
                        baseParry += (int)(baseParry * UnityExtensions.ScaleVector(0.5f));
                        // With curParry = 10, scaled base 20, parryAdd = 5 and parryMult = 2, the stored parry is
                        // 10 + 25 * 2 = 60, truncated to int.
                        var newParry = curParry + (baseParry + parryAdd) * parryMult;
                        UnityExtensions.SetModValue<ModType>(ExtraData, ModType.parry, (int)newParry);
                    }
                    else
                    {
                        baseParry += (int)(baseParry * UnityExtensions.ScaleVector(0.5f));
                        // The hold ratio is clamped to 0..1, so while a skill runs the parry gain
                        // can only shrink. A ratio of 0.5 halves the (baseParry + parryAdd) * parryMult term.
                        var holdRatio = UnityExtensions.Clamp(CardDraw.CalcStat(this, ModType.parryHold, 0f), 0f, 1f);
                        var newParry = curParry + (baseParry + parryAdd) * holdRatio * parryMult;
                        UnityExtensions.SetModValue<ModType>(ExtraData, ModType.parry, (int)newParry);
                    }
                }
            }
            else if (!IsFrozen)
            {
                // Units outside team_1 read these values as floats and skip the base bonus.
                // HintReady decides between full gain and gain scaled by parryHold.
                var baseParry = UnityExtensions.GetModValue<ModType>(CachedStatsBase, ModType.parry, 0f);
                var curParry = UnityExtensions.GetModValue<ModType>(ExtraData, ModType.parry, 0f);
                var (parryAdd, parryMult) = CardDraw.CalcStat(this, ModType.parry);
                if (HintReady)
                {
                    var newParry = curParry + (baseParry + parryAdd) * parryMult;
                    UnityExtensions.SetModValue<ModType>(ExtraData, ModType.parry, (int)newParry);
                }
                else
                {
                    var holdRatio = UnityExtensions.Clamp(CardDraw.CalcStat(this, ModType.parryHold, 0f), 0f, 1f);
                    var newParry = curParry + (baseParry + parryAdd) * holdRatio * parryMult;
                    UnityExtensions.SetModValue<ModType>(ExtraData, ModType.parry, (int)newParry);
                }
            }
            notify("objHint");
        }
        public Game_XSkill_Inst NextSkill
        {
            get
            {
                // Returns null when there are fewer than two skills.
                if (skillInstances == null || skillInstances.Count < 2)
                    return null;
                return skillInstances[1];
            }
        }
        public static void ClearAll()
        {
            // Iterating copies keeps both loops valid even if del or Release changes the live
            // sets. The live sets are then cleared and activeCount is reset to zero.
            var sameTeam = new HashSet<Game_XObj>(sameTeamObjs);
            var allies = new HashSet<Game_XObj>(allyUnits);
            foreach (var obj in sameTeam)
            {
                if (obj != null)
                    obj.del();
            }
            foreach (var obj in allies)
            {
                if (obj != null)
                    obj.Release();
            }
            sameTeamObjs.Clear();
            allyUnits.Clear();
            activeCount = 0;
        }

        public void addBuff(string name, int lv, int overlap, int time, float resistDice)
        {

            // An unknown name is logged in red, and the method returns with nothing applied.
            var code = Cfg_Buff.Inst.GetBuffAfterMisc(name);
            if (code == null)
            {
                UnityExtensions.Log(name, Color.red, "no buff id: ");
                return;
            }
            if (code._tag.Contains("debuff"))
            {
                var _debuff01 = UnityExtensions.ScaleVector(0f, 1f);
                var _debuff01_user = CardDraw.CalcStat(this, ModType.buffResist, 0f);
                // A debuff is resisted when the roll is at or below buffResist plus (1 −
                // resistDice). With buffResist 0.2 and resistDice 0.7 the threshold is 0.5, so a
                // roll of 0.4 is resisted and a roll of 0.6 goes through.
                if (_debuff01 <= _debuff01_user + (1 - resistDice))
                {
                    CardDraw.ShowFloatingMessage(this.transform.position, "抵抗:" + code._name, Color.white, 4f, GetInstanceID());
                    return;
                }
            }
            if (UnityExtensions.HasText(code._name))
            {
                CardDraw.ShowFloatingMessage(this.transform.position, code._name, Color.yellow, 4f, GetInstanceID());
            }
            var buff = BuffTable[name] as Game_XObj_Buff;
            if (buff == null)
            {
                // A first application builds the buff and adds its pack. When the config has an
                // _onMsg list, the buff is registered as a cell, and it is stored in BuffTable
                // before its effect is spawned.
                buff = new Game_XObj_Buff(this, name);
                buff._tag = code._tag;
                buff._modPack = code.GetCachedModifiers(lv);
                addObjMod(buff._modPack);
                buff._lv = lv;
                buff._time = time;
                if (UnityExtensions.HasText(code._onMsg))
                {
                    buff._onMsgData = UnityExtensions.SplitTrimmed(code._onMsg, ',');
                    addCell(buff);
                }
                BuffTable[name] = buff;
                var fxDefine = CardDraw.ParseFxConfig(code.Effect);
                buff._fx = CardDraw.SpawnFx(fxDefine, this.transform);
                if (buff._fx != null)
                {
                    var anchor = fxDefine.Item3;
                    buff._fx.Init(fxDefine);
                    var fxPos = Vector3.zero;
                    switch (anchor)
                    {
                        case "up":
                            fxPos.y += TotalSize;
                            break;
                        case "down":
                            fxPos.y -= TotalSize;
                            break;
                    }
                    buff._fx.transform.localPosition = fxPos;
                    // Effect scale follows unit size; with TotalSize 80, the prefab scale doubles.
                    buff._fx.transform.localScale *= TotalSize / 40f;
                }
            }
            else
            {
                // Without level stacking, only a higher level replaces the pack, and an equal or
                // lower level keeps the current one.
                if (!code._lvOverlap)
                {
                    if (lv > buff._lv)
                    {
                        removeObjMod(buff._modPack);
                        buff._modPack = code.GetCachedModifiers(lv);
                        buff._lv = lv;
                        addObjMod(buff._modPack);
                    }
                }
                else
                {
                    // With level stacking, the level grows by overlap, and the pack is swapped
                    // only when the lookup returns a different array.
                    buff._lv += overlap;
                    var res = code.GetCachedModifiers(buff._lv);
                    if (buff._modPack != res)
                    {
                        removeObjMod(buff._modPack);
                        buff._modPack = res;
                        addObjMod(buff._modPack);
                    }
                }
                if (code._timeOverlap)
                {
                    buff._time += time;
                }
                else
                {
                    buff._time = time;
                }
            }
            // The immediate health effect uses the pack for the incoming lv, not the stacked buff
            // level, and buffs tagged skipOnce skip it.
            var comModpack = code.GetCachedModifiers(lv);
            if (!buff._tag.Contains("skipOnce"))
                onDamBuff(comModpack);
            reCalData(false, true, true, true);
            notify("objHint");
        }
		/// <summary>
		/// Applies a buff pack straight to the current stats, then clamps Hp to the base Hp. The
		/// sign of the shown value is flipped, and the text is green for a gain and white for a
		/// loss. For example, Hp going from 50 to 42 gives a delta of −8, which appears as 8 in
		/// white. Changes of half a point or less show nothing.
		/// </summary>
		void onDamBuff(Json_XObjMod[] buffValue){
			float oldhp = UnityExtensions.GetModValue<ModType>(CachedStatsMod, ModType.Hp, -1f);
			ModApplier.applyMods(CachedStatsMod, CachedStatsBase, buffValue, 10000, '?');
			float newBuffValue = UnityExtensions.GetModValue<ModType>(CachedStatsMod, ModType.Hp, 0f);
			float tar_hp = UnityExtensions.GetModValue<ModType>(CachedStatsBase, ModType.Hp, 1f);
			if (newBuffValue > tar_hp)
			{
				newBuffValue = UnityExtensions.Min(newBuffValue, tar_hp);
				UnityExtensions.SetModValue<ModType>(CachedStatsMod, ModType.Hp, newBuffValue);
			}
			float hpdelta = newBuffValue - oldhp;
			if (hpdelta > 0.5f)
				CardDraw.ShowChasingText(base.transform, -(int)hpdelta, false, Color.green, false, 4f);
			else if(hpdelta < -0.5f)
				CardDraw.ShowChasingText(base.transform, -(int)hpdelta, false, Color.white, false, 4f);
		}
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Shows the info panel only while the game is running and the plan action is select.
            if (!GameFlow.PoolRecycler.gameEnd)
            {
                if (GameFlow.PoolRecycler.planAction == GameFlow.Enum_PlanAction.select)
                {
                    CardDraw.ShowObjInfo(this, true);
                }
            }
        }
        public void showParryFx(bool show = true)
        {
            // Does nothing when the unit has no parry effect; showing it also replays its tweens
            // from the start.
            if (_fxParry == null)
                return;
            ObjectUtil.SetActive(_fxParry, show);
            if (show)
            {
                UnityExtensions.ReplayTweens(_fxParry, true);
            }
        }
        public void AddSkill(Json_XObjSkill skCode, int lv)
        {
            // The level is clamped to 1..rMaxLv, so lv 0 becomes 1 and lv 7 with a max of 5
            // becomes 5. The skill list must already exist, or Add throws.
            lv = UnityExtensions.Clamp(lv, 1, skCode.rMaxLv);
            var mySkill = new Game_XSkill_Inst(this, skCode, lv);
            skillInstances.Add(mySkill);
        }
        /// <summary>
        /// Returns the array reference itself, so callers read, and can change, the live modified
        /// stats.
        /// </summary>
        public object[] ModPacks { get { return CachedStatsMod; } }
        public float ImageAlpha
        {
            get { return _imgComp.GetAlphaValue(); }
        }
    }
}
