/*
 * Holds one saved card: either an object card backed by an object config, or a skill card backed
 * by its own card skill data. Most getters branch on that split, reading either the config from
 * rObjCfg or _cardSkill. Skill levels persist as the string _skillLv, with a parsed Hashtable
 * cached on first use and written back on every upgrade. Equipment moves between the card's slots
 * and the pack through GameState.AddPack, and a cast runs the skill prefab's coroutine and clears
 * _runCo when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// Only public fields and fields without NonSerialized survive serialization, so the parsed
    /// skill table and the loaded config are rebuilt lazily after a load.
    /// </summary>
    [Serializable]
    public class Save_Card : IMessageReceiver, IIndexed
    {

        /// <summary>
        /// Card level, which drives skill catch-up, stat lookups and the upgrade cost.
        /// </summary>
        public int _lv;
        /// <summary>
        /// Returned by both GetIndex and GetWeight.
        /// </summary>
        public int _weight;
        //这张卡牌，对应的 objConfig 的 id
        public string _objTypeId;
        //对应的 obj 配置
        [HideInInspector]
        public Json_XObj _customObjCfg;
        /// <summary>
        /// Fraction of max HP, multiplied by the computed max in rHpDesc and updated through the
        /// "saveCardData" message.
        /// </summary>
        public float _hpRate;
        //自身技能的升级数据，用于升级自身技能
        public string _skillLv;
        //装备数据，栏位 -> 装备id
        public Dictionary<string, string> _equips;
        //卡牌专属技能
        public Json_CardSkill _cardSkill;
        //使用的时候，消耗的资源类型和数量 key val,key val
        public string[] _cost;
        /// <summary>
        /// Parsed form of the cost strings, one array per cost tier, built once by rCost and reused
        /// afterwards.
        /// </summary>
        private CommonCode.KeyValI[][] _rtCost;
        [NonSerialized]
        private bool _isTemp;
        [NonSerialized]
        private Json_XObj _objCfg;
        //剩余使用次数
        private int _usageLeft;
        //技能的升级记录
        [NonSerialized]
        private Hashtable _skillLvData;
        //执行中的协程
        private IEnumerator _runCo;
        public string _name = "";
        public string _img = "";
        public string _cardImg = "";
        public string _cardBg = "";

        /// <summary>
        /// Object cards only react to "saveCardData", whose value must be a boxed float; skill
        /// cards forward every message to their skill prefab.
        /// </summary>
        public void onMsg(string key, object val = null)
        {
            if (!rIsSkillCard)
            {
                if (key == "saveCardData")
                    _hpRate = (float)val;
                return;
            }
            _cardSkill.rSkillPfb.onMsg(this, key, val);
        }

        //下一个要升级的等级（返回-1：全满）
        public int rNextLv
        {
            // Skills from index 1 up must keep up with _lv before the card itself levels. Example:
            // with _lv 2, skill 1 at 2 and skill 2 unlearned, this returns 0; with skill 2 at 1 it
            // returns 2; with all at 2 and max above 2 it returns 3.
            get
            {
                if (!rIsSkillCard)//升级下一个技能，必须非技能卡
                {
                    var ls = rObjCfg._skills;
                    for (int i = 1; i < ls.Length; i++)
                    {
                        var lv = UnityExtensions.ReadOr<int>(rSkillLvData, ls[i].id, -1);
                        if (lv == -1) { return 0; }
                        if (lv < _lv) { return _lv; }
                    }
                }
                if (_lv >= rMaxLv) { return -1; }
                return _lv + 1;
            }
        }
        //升级一个未跟上等级的技能，没有则升级卡牌
        public void upgradeNextLv()
        {
            if (!rIsSkillCard)//升级下一个技能，必须非技能卡
            {
                // Collects every skill from index 1 up whose level is below _lv, including
                // unlearned ones read as -1, which move to level 0.
                var candidates = new List<(string, int)>(4);
                var ls = rObjCfg._skills;
                for (int i = 1; i < ls.Length; i++)
                {
                    var lv = UnityExtensions.ReadOr<int>(rSkillLvData, ls[i].id, -1);
                    if (lv < _lv) { candidates.Add((ls[i].id, lv)); }
                }
                if (candidates.Count > 0)
                {
                    // One lagging skill is picked at random and raised by one; the card level only
                    // rises when none lag.
                    var picked = UnityExtensions.RandomElement(candidates, default((string, int)));
                    _upgradeSkill(picked.Item1, picked.Item2 + 1);
                    return;
                }
            }
            _lv++;
        }
        //给此技能升级，存储到技能等级表中
        public void _upgradeSkill(string skillId, int lv)
        {
            // The string form is rewritten after each change so that the saved _skillLv always
            // matches the cached table.
            if (_skillLvData == null) { _skillLvData = _skillLv == null ? new Hashtable(4) : UnityExtensions.ParseTable(_skillLv); }
            UnityExtensions.SetEntry(_skillLvData, skillId, lv);
            _skillLv = UnityExtensions.ToTableString(_skillLvData);
        }
        //技能等级（-1：未学）
        public int getSkillLv(string skillId)
        {
            if (_skillLvData == null) { _skillLvData = _skillLv == null ? new Hashtable(4) : UnityExtensions.ParseTable(_skillLv); }
            return UnityExtensions.ReadOr<int>(_skillLvData, skillId, -1);
        }

        public bool rIsSkillCard { get => _cardSkill != null; }
        public Json_XObjSkill[] rObjSkillCfgs { get => rObjCfg._skills; }
        public bool rIsTempCard { get => _isTemp; }
        public void setTemp() { _isTemp = true; }
        //装备栏是否有此装备
        public bool rHasEquip(string type) { if (_equips == null) { return false; } return _equips.ContainsKey(type); }
        //装备到对应栏位，原装备退回背包
        public void equip(string equipId, bool noPack = false)
        {
            if (_equips == null) { _equips = new Dictionary<string, string>(4); }
            // The slot is the last space-separated word of the item's tag, so items sharing that
            // word replace each other.
            string slot = UnityExtensions.SubstringAfterLast(CardDraw.ParseItemKey(equipId).Item1._tag, ' ');
            string old;
            _equips.TryGetValue(slot, out old);
            _equips.Remove(slot);
            _equips[slot] = equipId;
            // The displaced item goes back to the pack unless noPack is set, while the newly
            // equipped item always leaves the pack.
            if (!noPack && UnityExtensions.HasText(old)) { GameState.AddPack(old, 1); }
            GameState.AddPack(equipId, -1);
        }
        //卸下装备，退回背包
        public void unequip(string equipId, bool noPack = false)
        {
            if (_equips == null) { _equips = new Dictionary<string, string>(4); }
            string slot = UnityExtensions.SubstringAfterLast(CardDraw.ParseItemKey(equipId).Item1._tag, ' ');
            // Clears whatever item sits in the slot of equipId, even if a different item is there.
            _equips.Remove(slot);
            if (!noPack) { GameState.AddPack(equipId, 1); }
        }

        //换成另一件装备（如升级后的同一装备），原装备不退回背包；addPack 时才退回
        public void SetKey(string equipId, bool addPack = false)
        {
            if (_equips == null) { _equips = new Dictionary<string, string>(4); }
            string slot = UnityExtensions.SubstringAfterLast(CardDraw.ParseItemKey(equipId).Item1._tag, ' ');
            string old;
            _equips.TryGetValue(slot, out old);
            // Unlike equip, the new item is not taken from the pack.
            _equips[slot] = equipId;
            if (addPack && UnityExtensions.HasText(old)) { GameState.AddPack(old, 1); }
        }

        public string Id
        {
            get
            {
                if (!rIsSkillCard) { return rObjCfg._id; }
                return _cardSkill.id;
            }
        }
        public string rTag
        {
            get
            {
                if (!rIsSkillCard) { return rObjCfg._tag; }
                return _cardSkill.tag;
            }
        }
        public int rMaxLv
        {
            get
            {
                if (_cardSkill == null) { return rObjCfg.rMaxLv; }
                return _cardSkill.rMaxLv;
            }
        }
        //卡牌对应的Obj配置，优先使用自定义配置
        public Json_XObj rObjCfg
        {
            // A custom config takes precedence over the shared one; the shared one is fetched once
            // by _objTypeId and cached, and an empty id yields null.
            get
            {
                if (_customObjCfg != null) { return _customObjCfg; }
                if (UnityExtensions.IsEmpty(_objTypeId)) { return null; }
                if (_objCfg == null) { _objCfg = ObjectConfig.Inst.GetObjCfg(_objTypeId); }
                return _objCfg;
            }
        }
        /// <summary>
        /// Level-specific data of the object config for the current _lv.
        /// </summary>
        public object[] rObjLvData { get => rObjCfg.GetRtData(_lv); }
        //执行中的协程
        public IEnumerator rRunCo { get => _runCo; }
        public int GetIndex() { return _weight; }
        public int GetWeight() { return _weight; }
        public int rUsageLeft { get => _usageLeft; }//剩余使用次数
        //重置剩余使用次数
        public void Json_Placeholder()
        {
            // Object cards get -10000; skill cards read the usage stat with -10000 as fallback.
            // cast only decrements positive counts, so neither value changes on casting.
            if (!rIsSkillCard)
            {
                _usageLeft = -10000;
                return;
            }
            _usageLeft = (int)CardDraw.CalcStat(this, SkillParam.usage, -10000f);
        }
        //用于升级时，界面展示用的，简易的数据格式化信息
        public string rSkillDesc_allData(bool showPre = false)
        {
            //当前信息
            return rObjCfg.GetSkDesc(_lv, rSkillLvData, showPre);
        }
        public string rName { get => UnityExtensions.Localize(_name); }

        public Hashtable rSkillLvData
        {
            get
            {
                if (_skillLvData == null)
                {
                    _skillLvData = _skillLv == null ? new Hashtable(4) : UnityExtensions.ParseTable(_skillLv);
                }
                return _skillLvData;
            }
        }
        //生命值显示：当前/最大
        public string rHpDesc(bool onlyMax = false)
        {
            // Max HP is truncated to an int before the rate is applied. Example: max 120 and
            // _hpRate 0.5 give "60/120".
            object[] args = CardDraw.GetStatArgs(this);
            int hash = GetHashCode();
            Json_XObj cfg = rObjCfg;
            int max = (int)CardDraw.CalcStat(hash, args, cfg, ModType.Hp, 0f);
            int cur = (int)(max * _hpRate);
            if (!onlyMax) { return string.Format("{0}/{1}", cur, max); }
            return max.ToString();
        }
        public int rAtk()
        {
            object[] args = CardDraw.GetStatArgs(this);
            int hash = GetHashCode();
            Json_XObj cfg = rObjCfg;
            Json_XObjSkill[] skills = rObjSkillCfgs;
            // Level data of the first skill adds flat physical and magic attack on top of the
            // config stats.
            Json_XObjSkill first = skills != null && skills.Length != 0 ? skills[0] : null;
            object[] lvData = first != null ? first.GetData(_lv) : null;
            float atk = CardDraw.CalcStat(hash, args, cfg, ModType.Atk, 0f);
            float atkM = CardDraw.CalcStat(hash, args, cfg, ModType.AtkMagic, 0f);
            if (first != null)
            {
                atk += UnityExtensions.GetModValue<SkillParam2>(lvData, SkillParam2.atk, 0);
                atkM += UnityExtensions.GetModValue<SkillParam2>(lvData, SkillParam2.atkM, 0);
            }
            // Each part is floored at 0 before the multiplier. Example: atk 12, atkM -3 and rate
            // 1.5 give (12 + 0) * 1.5 = 18.
            float sum = UnityExtensions.Max(atk, 0f) + UnityExtensions.Max(atkM, 0f);
            float rate = CardDraw.CalcStat(hash, args, cfg, ModType.AtkMax, 1f);
            return (int)(sum * rate);
        }
        public int rDef()
        {
            object[] args = CardDraw.GetStatArgs(this);
            int hash = GetHashCode();
            Json_XObj cfg = rObjCfg;
            int parry = (int)CardDraw.CalcStat(hash, args, cfg, ModType.parry, 0f);
            int armor = (int)CardDraw.CalcStat(hash, args, cfg, ModType.armor, 0f);
            return parry + armor;
        }
        public float rFatalPower()
        {
            object[] args = CardDraw.GetStatArgs(this);
            int hash = GetHashCode();
            Json_XObj cfg = rObjCfg;
            return CardDraw.CalcStat(hash, args, cfg, ModType.fatalPower, 0f);
        }
        public int rManaCost()
        {
            if (_cardSkill == null)
            {
                object[] args = CardDraw.GetStatArgs(this);
                int hash = GetHashCode();
                Json_XObj cfg = rObjCfg;
                return UnityExtensions.Max((int)CardDraw.CalcStat(hash, args, cfg, ModType.manaCost, 0f), 0);
            }
            // Skill cards use their own manaCost stat with fallback 1.
            int cost = (int)CardDraw.CalcStat(this, SkillParam.manaCost, 1f);
            // One extra point is added once the round passes the hero's battleSkill value; with
            // that value unset it reads -1, so any round from 0 up adds the point.
            if (GameFlow.PoolRecycler.Round > GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1)) { cost++; }
            return UnityExtensions.Max(cost, 0);
        }
        //升级消耗
        public int rUpgradeCost()
        {
            // Doubles with each level: level 0 costs 1 and level 3 costs 8; skill cards and
            // hero-tagged cards cost nothing.
            if (rIsSkillCard || rObjCfg.rTagMatchHero) { return 0; }
            return 1 << _lv;
        }
        public bool rNeedSelectTarget()
        {
            // Reads the word after the last space in the second cast-type entry; only the two aim
            // types require a target.
            var v = UnityExtensions.SubstringAfterLast(UnityExtensions.ReadOr<string>(_cardSkill.rCastTypeData, 1, ""), ' ');
            if (v == "aimAlly" || v == "aimEnemy") { return true; }
            return false;
        }
        public string canCast(Vector3 pos)
        {
            string castType = UnityExtensions.ReadOr<string>(_cardSkill.rCastTypeData, 1, "");
            return _cardSkill.rSkillPfb.canCast(this, castType, pos);
        }
        public void cast(Vector3 pos, Action onEnd)
        {
            // Usage counts of 0 or below are left as they are.
            if (_usageLeft > 0) { _usageLeft--; }
            // Combined delegates run in order, so the caller's onEnd runs before onCastEnd clears
            // _runCo.
            onEnd += onCastEnd;
            // _runCo holds the running coroutine until the end callback fires.
            SharedRunner.StartRoutine(_runCo = _cardSkill.rSkillPfb.coCast(this, pos, onEnd));
        }
        private void onCastEnd()
        {
            _runCo = null;
            (Game_XObj, Game_XObj, object, Vector3, Vector3) args = (GameFlow.Context, GameFlow.Context, this, GameFlow.Context.Anchor, GameFlow.Context.transform.position);
            // Broadcasts "objStop" with the flow context as both objects, this card, and the
            // context anchor and position.
            CombatUtil.BroadcastEvent("objStop", args);
        }
        //匹配资源消耗，suffix 为消耗档位
        public CommonCode.KeyValI[] rCost(int suffix = -1)
        {
            // Skill cards read their own cost strings; object cards read the config's.
            string[] ls = rIsSkillCard ? _cost : rObjCfg._cost;
            if (ls == null || ls.Length < 1) { return null; }
            if (suffix == -1) { suffix = 0; }
            if (_rtCost == null)
            {
                _rtCost = new CommonCode.KeyValI[ls.Length][];
                for (int i = 0; i < _rtCost.Length; i++)
                {
                    // Each tier is "key val,key val". Example: "gold 3,wood" parses to gold 3 and
                    // wood 1, since a missing amount defaults to 1.
                    string[] cost_j = UnityExtensions.SplitTrimmed(ls[i], ',');
                    _rtCost[i] = new CommonCode.KeyValI[cost_j.Length];
                    for (int j = 0; j < cost_j.Length; j++)
                    {
                        string[] pair = UnityExtensions.SplitTrimmed(cost_j[j], ' ');
                        CommonCode.KeyValI tmp = new CommonCode.KeyValI();
                        tmp._key = UnityExtensions.ReadOr<string>(pair, 0, "");
                        tmp._val = UnityExtensions.ReadOr<int>(pair, 1, 1);
                        _rtCost[i][j] = tmp;
                    }
                }
            }
            // Out-of-range tiers are clamped: -1 becomes tier 0, and 5 with two tiers becomes tier
            // 1.
            suffix = UnityExtensions.Clamp(suffix, 0, _rtCost.Length - 1);
            return _rtCost[suffix];
        }
        //占用的统率（非技能、非主角的卡牌各占 1）
        public int GetCardValue()
        {
            // Matches CountCards: skill cards and hero cards take no leadership.
            if (rIsSkillCard || rObjCfg.rTagMatchHero) { return 0; }
            return 1;
        }
        public static int CompareBySort(Save_Card a, Save_Card b)
        {
            // Sorts ascending by the config's _sort value.
            return a.rObjCfg._sort - b.rObjCfg._sort;
        }
    }
}
