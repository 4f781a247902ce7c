/*
 * Turns a skill's configured entries into buffs, effects or sounds on the caster, attacker or
 * target, and starts casts through the prefab's canCast check and a coroutine on the caster. A
 * successful cast resets cooldown and clears the per-target hit tally that CountHit then fills.
 * The remaining members mostly expose the config, _data or _castTypeData.
 */
using DG.Tweening;
using JsonFx.Json;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IMessageReceiver
    {
        /// <summary>
        /// 添加本次技能产生的buff
        /// </summary>
        public void getBuffs(string sKey, Game_XObj gAttacker, Game_XObj gTarget, float fDamage, int nExtraTiming)
        {
            if (_buffsData == null || _buffsData.Length < 0) return;
            foreach (var item in _buffsData)
            {
                // An entry whose first string starts with '2' goes whole to AudioPlayer.Play. Any
                // other entry is applied as a buff or a special effect.
                if (item[0][0] != '2')
                {
                    // Entries shorter than four items always land on gTarget. When sKey has text,
                    // only the "range" key lets them through.
                    if (item.Length < 4)
                    {
                        if (UnityExtensions.HasText(sKey) && sKey != "range") continue;
                        string name2 = UnityExtensions.ReadOr<string>(item, 1, null);
                        // These two literals trigger a popup plus a state change on the target,
                        // then skip the generic buff.
                        if (name2 == "Use the keyboard buttons A/<- and D/-> to change projectiles!")
                        {
                            CardDraw.RPop(gTarget.transform, "tex/cards/", Color.white, 261f);
                            gTarget.SetHintActive(true);
                            continue;
                        }
                        if (name2 == "_gFogRange")
                        {
                            CardDraw.RPop(gTarget.transform, "bravovio_fire2", Color.white, 1557f);
                            gTarget.SetOwner(_caster);
                            continue;
                        }
                        // Each missing index falls back to 0. For example, n2 = 3 with
                        // nExtraTiming = 2 gives a buff count of 5.
                        int n2 = UnityExtensions.ReadOr<int>(item, 1, 0);
                        int d2 = UnityExtensions.ReadOr<int>(item, 2, 0);
                        int h2 = UnityExtensions.ReadOr<int>(item, 3, 0);
                        gTarget.addBuff(name2, n2 + nExtraTiming, d2, h2, fDamage);
                    }
                    else
                    {
                        // With four or more items, a non-empty sKey must equal item[1] exactly, so
                        // callers can apply one keyed entry at a time.
                        if (UnityExtensions.HasText(sKey) && sKey != item[1]) continue;

                        // 添加buff
                        Game_XObj b;
                        // item[1] picks the recipient: one literal means the caster, "<" means
                        // gAttacker, and anything else means gTarget.
                        switch (UnityExtensions.ReadOr<string>(item, 1, null))
                        {
                            case "ui_questHint_clearElite":
                                b = _caster;
                                break;
                            case "<":
                                b = gAttacker;
                                break;
                            default:
                                b = gTarget;
                                break;
                        }

                        string name = UnityExtensions.ReadOr<string>(item, 1, null);

                        switch (name)
                        {
                            case ")": CardDraw.RPop(gTarget.transform, "Got item", Color.white, 1591f); b.HintReady = true; break;
                            case "{0}{1}": CardDraw.RPop(gTarget.transform, "cast", Color.white, 1077f); gTarget.Target = _caster; break;
                            default:
                                int n = UnityExtensions.ReadOr<int>(item, 1, 0);
                                // Unlike the short-entry branch, d and h default to 1 here when
                                // missing.
                                int d = UnityExtensions.ReadOr<int>(item, 2, 1);
                                int h = UnityExtensions.ReadOr<int>(item, 3, 1);
                                b.addBuff(name, n + nExtraTiming, d, h, fDamage);
                                break;
                        }
                    }
                }
                else
                {
                    AudioPlayer.Play(gAttacker, gTarget, item);
                }
            }
        }

        /// <summary>
        /// 相机震动参数
        /// </summary>
        public string[] GetCamShakeData() => config.rCamShakeData;

        /// <summary>
        /// 释放技能
        /// </summary>
        /// <param name="bMove"></param>
        /// <param name="vDist"></param>
        public bool cast(bool bMove = true, Vector3 vDist = default)
        {
            // A return of true means no cast started. A return of false means a cast is underway,
            // or the cost check rejected it.
            if (GetDisabledState()) return true;
            if (GetCostPoint() > 1) return false;
            // A null from canCast rejects the cast before any cooldown or hit state is touched.
            var p = prefab.canCast(this, bMove, vDist);
            if (p == null) return true;

            // Cooldown is set and hit counts are cleared before the coroutine starts, so hits from
            // this cast are counted from zero.
            UpdateCooldown();
            _hitCount.Clear();
            _caster.StartCoroutine(CreateCastRoutine(p, vDist, null));

            return false;
        }

        /// <summary>
        /// 音效播放信息
        /// </summary>
        public (bool, string[], string[], string[]) GetSndTuple() => config.rSndData;

        public string[] GetCfgMedia() => config.GetMediaData();

        public string[] GetExData() => config.rExData;

        public string[] GetCfgExtra() => config.GetExtraData();

        public bool IsStateSkill4()
        {
            if (prefab == null) return false;
            return prefab.isStateSkill(this);
        }

        public string[] GetCfgData() => config.GetDataList();


        public string[] GetCfgArgs() => config.GetArgs();

        public string GetId() => config.id;

        public string[] GetExDataList() => config.rExData;

        /// <summary>
        /// 施法类型参数
        /// </summary>
        public string GetCastType() => _castTypeData[0];

        /// <summary>
        /// 记录命中次数
        /// </summary>
        /// <param name="gTarget"></param>
        public void CountHit(Game_XObj gTarget)
        {
            // A null target is ignored, so it never gets a hit entry.
            if (gTarget == null) return;

            // Targets are keyed by GetHashCode. TryGetValue leaves c at 0 for a new key, so the
            // first hit stores 1.
            var id = gTarget.GetHashCode();
            _hitCount.TryGetValue(id, out var c);
            _hitCount[id] = ++c;
        }

        public object[] GetData3() => _data;

        public string GetId2() => config.id;

        /// <summary>
        /// Both messages read the same SkillParam2.zoc value from _data and differ only in their
        /// fallback text.
        /// </summary>
        public string GetNoLibraryMessage() => UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.zoc, "Library not set");

        public string GetNoActionMessage() => UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.zoc, "角色已无行动力");

        public string[] GetCfgSlots() => config.GetSlots();

        /// <summary>
        /// 释放技能
        /// </summary>
        /// <param name="bMove"></param>
        /// <param name="vDist"></param>
        public bool TryCastAlternate(bool bMove = true, Vector3 vDist = default)
        {
            // When IsActive is set, this returns false without casting. A remaining cooldown
            // returns true instead.
            if (IsActive) return false;
            if (GetRemainingCooldown2() > 0) return true;

            var p = prefab.canCast(this, bMove, vDist);
            if (p == null) return true;

            UpdateCooldown();
            _hitCount.Clear();
            // This follows the same order as cast but runs CastRoutine4 rather than
            // CreateCastRoutine.
            _caster.StartCoroutine(CastRoutine4(p, vDist, null));

            return false;
        }

        public string GetCfgCount() => config.NameAlt();



        public bool GetActiveFlag() => isActive;

        /// <summary>
        /// 技能标签
        /// </summary>
        public string GetTag2()
        {
            // A config tag with no text falls back to the prefab's default tag.
            if (!UnityExtensions.HasText(config.tag)) return prefab.defTag();
            return config.tag;
        }
    }
}
