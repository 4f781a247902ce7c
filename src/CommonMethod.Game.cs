/*
 * Resolves combat hits on game objects and applies their results, for an attack that comes either
 * from a caster's skill instance or from a card played by GameFlow.Context. The public hit
 * overloads reject null participants and hand off to private resolvers. Those resolvers compute
 * damage and parry loss, write Hp and parry into the target's ExtraData, pick sounds and effects,
 * and announce objAtk, objHit, objHitEnd and objKill to every listener through BroadcastEvent.
 * Melee hits reflect thorns onto the attacker, and kills go through onKill for team-loss handling
 * or rewards. Knockback passes a per-hit context object's ApplyFallDamage as a callback, so fall
 * damage can reuse the state of that hit later.
 */
using CommonCode;
using SoulsGame;
using UnityEngine;


/// <summary>
/// Static combat helpers shared by skill hits, card hits, thorn reflection, kill rewards and drop
/// handling; the only state involved lives in GameFlow, GameState and the objects themselves.
/// </summary>
public static class CombatUtil
{
    #region XObj接受消息机制
    /// <summary>
    /// 注：为避免侵入式设计，现设计为对象监听场中所有物体的方法，不建议修改
    /// </summary>
    public static void BroadcastEvent(string msgType, object dat = null)
    {
        // Listeners are reached in a fixed order: all objects, then other-team objects, then
        // collected cards, then recycled save cards. An object listed in both object collections
        // receives the message once per listing.
        foreach (Game_XObj item in Game_XObj.AllObjects)
        {
            item.notify(msgType, dat);
        }
        foreach (Game_XObj item in Game_XObj.OtherTeamObjs)
        {
            item.notify(msgType, dat);
        }
        // Cards take the message through onMsg rather than notify.
        foreach (Save_Card item in GameState.CardCollection)
        {
            item.onMsg(msgType, dat);
        }
        foreach (Save_Card item in GameFlow.PoolRecycler.SaveCards)
        {
            item.onMsg(msgType, dat);
        }
    }

    #endregion

    #region 命中规则
    /// <summary>
    /// 命中
    /// </summary>
    public static void hit(Game_XObj caster, Game_XObj target, Game_XSkill_Inst skillInst, Vector3 objPos, Vector3 hitDir, int skillCount)
    {
        //--安全判定
        if (caster == null || target == null) return;

        // The private resolver assumes both participants are non-null, which this guard ensures.
        _hit(caster, target, skillInst, objPos, hitDir, skillCount);
    }

    /// <summary>
    /// 卡牌硬核攻击
    /// </summary>
    public static void hit(Game_XObj target, Save_Card card, Vector3 objPos, Vector3 hitDir)
    {
        //--安全判定
        if (GameFlow.Context == null || target == null) return;

        // Card hits use GameFlow.Context as the attacker for events, thorn reflection and drain,
        // so it must exist as well as the target.
        _hitWithSaveCard(target, card, objPos, hitDir);
    }

    #endregion

    #region 子函数

    static void _hitWithSaveCard(Game_XObj target, Save_Card card, Vector3 objPos, Vector3 hitDir)
    {
        // The context is built before the alive check so that ApplyFallDamage can later read the
        // target, the card and the Hp fields filled in below.
        CardHitContext context = new CardHitContext
        {
            target = target,
            card = card,
        };
        // A target that is already dead only flashes and shakes: no damage, no events and no UI
        // refresh.
        if (!target.IsAlive())
        {
            target.flashColor(Color.red, 0.1f, 0.0166f);
            target.hitShake(hitDir * 16f, 0.2f);
            return;
        }
        //--命中计算
        context.targetData = target.ExtraData;
        Json_CardSkill cardSkill = card._cardSkill;

        (int, int, bool) valueTuple = _calcAtkWithSaveCard(card, target);
        // The three values come from _calcAtkWithSaveCard; Item3 is true when the card has any
        // attack stat.
        int damage = valueTuple.Item1;
        int parryDamage = valueTuple.Item2;
        bool hasAtk = valueTuple.Item3;
        // Hp is written without a lower bound, so it can go negative; for example, 10 Hp taking 12
        // damage stores -2.
        context.curHp = UnityExtensions.GetModValue(context.targetData, ModType.Hp, 0);
        context.resHp = context.curHp - damage;
        // Parry is floored at zero; for example, parry 3 with a parry loss of 4 stores 0.
        int curPb = UnityExtensions.Max(UnityExtensions.GetModValue(context.targetData, ModType.parry, 0) - parryDamage, 0);
        UnityExtensions.SetModValue(context.targetData, ModType.Hp, context.resHp);
        UnityExtensions.SetModValue(context.targetData, ModType.parry, curPb);

        // Only attacking cards choose between hit, parry and armor feedback and flash and shake
        // the target; a card with no attack stat plays its own hit sound with no flash or shake.
        if (hasAtk)
        {
            // Dealt damage plays the card's hit sound with the non-parry effect; if no damage got
            // through but parry remains or was lost, the parry sound plays; if neither, the armor
            // sound plays.
            if (damage > 0)
            {
                UnityExtensions.PlaySound(UnityExtensions.RandomElement(cardSkill.rSndData.Item3, null), -1f, 1f);
                target.showParryFx(false);
            }
            else if (curPb > 0 || parryDamage > 0)
            {
                UnityExtensions.PlaySound(UnityExtensions.RandomElement(Cfg_BasePfb.Inst.Sound._parry, (RefAudioClip)null).rResName, -1f, 1f);
                target.showParryFx(true);
            }
            else
            {
                UnityExtensions.PlaySound(UnityExtensions.RandomElement(Cfg_BasePfb.Inst.Sound._armor, (RefAudioClip)null).rResName, -1f, 1f);
                target.showParryFx(true);
            }
            target.flashColor(Color.red, 0.1f, 0.0166f);
            target.hitShake(hitDir * 16f, 0.2f);
        }
        else
        {
            UnityExtensions.PlaySound(UnityExtensions.RandomElement(cardSkill.rSndData.Item3, null), -1f, 1f);
        }

        // The parry flag passed here matches the parry-sound condition above.
        CardDraw.ShowChasingText(target.transform, damage, curPb > 0 || parryDamage > 0, Color.white, false, 4f);

        // Event payload shape: (attacker, target, source, anchor, target position); for cards the
        // source is the card and the attacker is GameFlow.Context.
        BroadcastEvent("objHit", (GameFlow.Context, target, (object)card, GameFlow.Context.Anchor, target.transform.position));

        //--近战命中触发反伤
        if (card._cardSkill.tag.Contains("melee"))
        {
            // The target's thorns hit GameFlow.Context, with the knockback direction reversed.
            _reflectThorns(target, GameFlow.Context, -hitDir);
        }

        // objHitEnd fires after thorn reflection, so listeners see the finished exchange.
        BroadcastEvent("objHitEnd", (GameFlow.Context, target, (object)card, GameFlow.Context.Anchor, target.transform.position));

        target.notify("objHint", null);

        // The alive state is read again here, after the Hp write and all the broadcasts above.
        if (target.IsAlive())
        {
            //--大受击时播放大受击
            if (damage > 8)
            {
                // Anything above 8 damage plays the heavy reaction: 9 gives hitL, 5 gives hit, and
                // 0 plays no hit animation.
                target.cvPlay(ActorAnimation.hitL);
            }
            else if (damage > 0)
            {
                target.cvPlay(ActorAnimation.hit);
            }

            target.aiAwake(true);

            // Knockback needs hitPower above 1; the direction is hitDir flattened onto the XY
            // plane and normalized.
            float forcePower = CardDraw.CalcStat(card, SkillParam.hitPower, 0f);
            if (forcePower > 1)
            {
                Vector3 dir = hitDir;
                dir.z = 0f;
                dir.Normalize();
                target.hitFly(dir, forcePower, 0.5f, context.ApplyFallDamage);
            }
        }
        else
        {
            //--击破动作音效
            target.cvPlay(ActorAnimation.die);
            //--直接死亡
            target.kill();
            // The card is passed as the message, with GameFlow.Context credited as the killer.
            onKill(GameFlow.Context, target, card);

            BroadcastEvent("objKill", (GameFlow.Context, target, (object)card, GameFlow.Context.Anchor, target.transform.position));
            target.notify("objKill", (GameFlow.Context, target, (object)card, GameFlow.Context.Anchor, target.transform.position));
        }

        //--吸血
        if (damage > 0)
        {
            // Drain applies only when damage got through, and it heals GameFlow.Context.
            int drainHp = (int)CardDraw.CalcStat(card, SkillParam.drainHp, 0f);
            if (drainHp > 0)
            {
                Game_XObj caster = GameFlow.Context;
                context.curHp = UnityExtensions.GetModValue(caster.ExtraData, ModType.Hp, 0);
                context.resHp = context.curHp + drainHp;
                // Healing is capped at max Hp (default 1 when missing): 18 Hp plus 5 drain with a
                // max of 20 stores 20.
                int maxHp = UnityExtensions.GetModValue(caster.MaxData, ModType.Hp, 1);
                context.resHp = UnityExtensions.Min(context.resHp, maxHp);
                UnityExtensions.SetModValue(caster.ExtraData, ModType.Hp, context.resHp);
                CardDraw.ShowChasingText(caster.transform, -drainHp, false, Color.green, false, 4f);

                caster.notify("objHint", null);
            }
        }

        // The battle UI is redrawn once, after every Hp and parry change for this hit, including
        // drain.
        Ui_Battle.Instance.refresh();
    }

    /// <summary>
    /// 命中
    /// </summary>
    static void _hit(Game_XObj caster, Game_XObj target, Game_XSkill_Inst skillInst, Vector3 objPos, Vector3 hitDir, int skillCount)
    {
        // The context carries this hit's state into ApplyFallDamage if the target is knocked back.
        SkillHitContext casterData = new SkillHitContext
        {
            caster = caster,
            target = target,
            skillInst = skillInst,
        };
        // A dead target only gets flash and shake; no dodge roll, events or damage.
        if (!target.IsAlive())
        {
            target.flashColor(Color.red, 0.1f, 0.0166f);
            target.hitShake(hitDir * 16f, 0.2f);
            return;
        }

        //--命中计算
        casterData.targetData = target.ExtraData;
        // Skill data supplies the per-skill attack, decay, knockback, drain and fall-damage values
        // read below.
        casterData.skillData = skillInst.rData;

        //闪避
        float dodgeRate = CardDraw.CalcStat(target, ModType.dodge, 0f);
        //命中率
        float prec = CardDraw.CalcStat(caster, ModType.prec, 0f);

        // objAtk is broadcast before the dodge test, so listeners see every attack on a living
        // target, including ones that miss.
        BroadcastEvent("objAtk", (caster, target, (object)skillInst, caster.Anchor, target.transform.position));

        // The dodge test runs only when the target has dodge or the caster has negative precision.
        // It passes when the value from ScaleVector(0, 1) is below dodgeRate minus prec; for
        // example, dodge 0.3 and prec 0.1 give a threshold of 0.2.
        if (dodgeRate > 0 || prec < 0)
        {
            if (UnityExtensions.ScaleVector(0f, 1f) < dodgeRate - prec)
            {
                //--出现Miss
                UnityExtensions.PlaySound(UnityExtensions.RandomElement(skillInst.rSndData.Item4, null), -1f, 1f);
                // On a miss, the skill's fourth sound entry plays and a dodge message shows
                // instead of damage.
                CardDraw.ShowMessageText(target.transform, "闪避", Color.white, 4f);

                //--近战命中触发反伤
                if (skillInst.rTag.Contains("melee"))
                {
                    // Melee attacks trigger thorns even when dodged. The return then skips damage,
                    // objHit, objHitEnd and the UI refresh.
                    _reflectThorns(target, caster, -hitDir);
                }
                return;
            }
        }

        //--致命一击
        casterData.fatal_x = 1f;
        // The critical multiplier starts at 1 and increases only if the caster has fatalPower.
        float fatalPower = CardDraw.CalcStat(caster, ModType.fatalPower, 0f);
        if (fatalPower > 0)
        {
            // The bonus applies when the direction from the target to objPos is within 45 degrees
            // of the target's facing. For example, fatalPower 0.5 makes fatal_x 1.5.
            if (Vector2.Angle(((Vector2)(objPos - target.transform.position)).normalized, target.FacingVector) < 45f)
            {
                casterData.fatal_x += fatalPower;
            }
        }

        // The fixedSkillData tag makes _calcAtk ignore the caster's stats and use only the skill
        // data.
        bool isFixedSkillData = skillInst.rTag.Contains("fixedSkillData");
        (int, int) valueTuple = _calcAtk(caster, target, casterData.skillData, skillCount, casterData.fatal_x, isFixedSkillData);

        int damage = valueTuple.Item1, parryDamage = valueTuple.Item2;

        // As in the card path, Hp is written unclamped and parry is floored at zero.
        casterData.curHp = UnityExtensions.GetModValue(casterData.targetData, ModType.Hp, 0);
        casterData.resHp = casterData.curHp - damage;
        int curPb = UnityExtensions.Max(UnityExtensions.GetModValue(casterData.targetData, ModType.parry, 0) - parryDamage, 0);
        UnityExtensions.SetModValue(casterData.targetData, ModType.Hp, casterData.resHp);
        UnityExtensions.SetModValue(casterData.targetData, ModType.parry, curPb);

        // rHasAtk selects hit, parry or armor feedback by the same rules as the card path; skills
        // without it play their hit sound only.
        if (skillInst.rHasAtk)
        {
            if (damage > 0)
            {
                UnityExtensions.PlaySound(UnityExtensions.RandomElement(skillInst.rSndData.Item3, null), -1f, 1f);
                target.showParryFx(false);
            }
            else if (curPb > 0 || parryDamage > 0)
            {
                UnityExtensions.PlaySound(UnityExtensions.RandomElement(Cfg_BasePfb.Inst.Sound._parry, (RefAudioClip)null).rResName, -1f, 1f);
                target.showParryFx(true);
            }
            else
            {
                UnityExtensions.PlaySound(UnityExtensions.RandomElement(Cfg_BasePfb.Inst.Sound._armor, (RefAudioClip)null).rResName, -1f, 1f);
                target.showParryFx(true);
            }
        }
        else
        {
            UnityExtensions.PlaySound(UnityExtensions.RandomElement(skillInst.rSndData.Item3, null), -1f, 1f);
        }

        // The AI wakes before the events fire, and only if the target still lives.
        if (target.IsAlive()) target.aiAwake(true);
        // The critical flag on the damage text is set whenever the facing bonus raised fatal_x
        // above 1.
        CardDraw.ShowChasingText(target.transform, damage, curPb > 0 || parryDamage > 0, Color.white, casterData.fatal_x > 1f, 4f);

        BroadcastEvent("objHit", (caster, target, (object)skillInst, caster.Anchor, target.transform.position));
        //--近战命中触发反伤
        if (skillInst.rTag.Contains("melee"))
        {
            _reflectThorns(target, caster, -hitDir);
        }
        BroadcastEvent("objHitEnd", (caster, target, (object)skillInst, caster.Anchor, target.transform.position));

        target.notify("objHint", null);
        // Unlike the card path, skill hits always flash and shake a target that was alive when
        // hit.
        target.flashColor(Color.red, 0.1f, 0.0166f);
        target.hitShake(hitDir * 16f, 0.2f);

        if (target.IsAlive())
        {
            //--大受击时播放大受击
            if (damage > 8)
            {
                target.cvPlay(ActorAnimation.hitL);
            }
            else if (damage > 0)
            {
                target.cvPlay(ActorAnimation.hit);
            }

            // Knockback power is the caster's hitPower stat plus the skill data's hitPower, and it
            // must exceed 1.
            float forcePower = CardDraw.CalcStat(caster, ModType.hitPower, 0f) + UnityExtensions.GetModValue(casterData.skillData, SkillParam2.hitPower, 0f);
            if (forcePower > 1)
            {
                // Skill knockback points from the caster toward objPos, flattened onto the XY
                // plane, rather than along hitDir.
                Vector3 dir = objPos - caster.transform.position;
                dir.z = 0f;
                dir.Normalize();
                target.hitFly(dir, forcePower, 0.5f, casterData.ApplyFallDamage);
            }
        }
        else
        {
            //--击破动作音效
            target.cvPlay(ActorAnimation.die);
            //--直接死亡
            target.kill();

            //--击破奖励
            onKill(caster, target, skillInst);

            BroadcastEvent("objKill", (caster, target, (object)skillInst, caster.Anchor, target.transform.position));

            target.notify("objKill", (caster, target, (object)skillInst, caster.Anchor, target.transform.position));
        }

        //--吸血
        if (damage > 0)
        {
            // Drain is the skill data's drainHp plus the caster's drainHp stat, and it heals the
            // caster up to max Hp.
            int drainHp = UnityExtensions.GetModValue(casterData.skillData, SkillParam2.drainHp, 0) + (int)CardDraw.CalcStat(caster, ModType.drainHp, 0f);
            if (drainHp > 0)
            {
                casterData.curHp = UnityExtensions.GetModValue(caster.ExtraData, ModType.Hp, 0);
                casterData.resHp = casterData.curHp + drainHp;
                int maxHp = UnityExtensions.GetModValue(caster.MaxData, ModType.Hp, 1);
                casterData.resHp = UnityExtensions.Min(casterData.resHp, maxHp);
                UnityExtensions.SetModValue(caster.ExtraData, ModType.Hp, casterData.resHp);

                CardDraw.ShowChasingText(caster.transform, -drainHp, false, Color.green, false, 4f);

                caster.notify("objHint", null);
            }
        }

        // The battle UI refreshes once after every change this hit made.
        Ui_Battle.Instance.refresh();
    }

    /// <summary>
    /// 反伤
    /// </summary>
    /// <param name="owner">持有反伤属性的对象</param>
    /// <param name="attacker">受到反伤的对象</param>
    static void _reflectThorns(Game_XObj owner, Game_XObj attacker, Vector3 hitDir)
    {
        // Physical and magic thorns both come from the owner; if both are below 1, nothing is
        // reflected.
        float thorns = CardDraw.CalcStat(owner, ModType.thorns, 0f);
        float thornsM = CardDraw.CalcStat(owner, ModType.thornsM, 0f);
        if (thorns < 1f && thornsM < 1f) return;

        float armorPierce = CardDraw.CalcStat(owner, ModType.armorPierce, 0f);
        float resistCrush = CardDraw.CalcStat(owner, ModType.resistCrush, 0f);
        float resistCrushM = CardDraw.CalcStat(owner, ModType.resistCrushM, 0f);
        // Parry break defaults to 1 when the owner lacks the stat.
        int parryBreak = (int)CardDraw.CalcStat(owner, ModType.parryBreak, 1f);

        // Defense values are read from the attacker, who now acts as the target of the reflection.
        int parry = UnityExtensions.GetModValue(attacker.ExtraData, ModType.parry, 0);
        float armor = CardDraw.CalcStat(attacker, ModType.armor, 0f);
        float resist = CardDraw.CalcStat(attacker, ModType.resist, 0f);
        float resistM = CardDraw.CalcStat(attacker, ModType.resistM, 0f);

        // Each part is scaled by 1 minus the attacker's resistance after the owner's crush,
        // floored at 0: thorns 10, resist 0.3 and crush 0.1 give 8.
        float dmgY = thorns * UnityExtensions.Max(1f - (resist - resistCrush), 0f);
        float dmgN = thornsM * UnityExtensions.Max(1f - (resistM - resistCrushM), 0f);
        int dmgYN = (int)(dmgY + dmgN);
        dmgYN = UnityExtensions.Max(dmgYN, 0);
        // Armor is reduced by armorPierce clamped to [0,1]: armor 5 with pierce 0.4 blocks 3.
        int block = (int)(armor * UnityExtensions.Clamp(1f - armorPierce, 0f, 1f));
        block = UnityExtensions.Min(block, (int)armor);

        float damage = 0f;
        float parryDamage = 0f;
        // If reflected damage exceeds parry, both parry and block are subtracted; for example,
        // damage 8, parry 2 and block 3 leave 3 Hp damage. Parry loss is then at most twice
        // parryBreak. Otherwise no Hp is lost, and parry loses up to parryBreak only when
        // reflected damage is at least 1.
        if (parry < dmgYN)
        {
            damage = UnityExtensions.Max(dmgYN - parry - block, 0);
            parryDamage = UnityExtensions.Min(parryBreak << 1, parry);
        }
        else if (dmgYN < 1)
        {
            parryDamage = 0f;
        }
        else
        {
            parryDamage = UnityExtensions.Min(parryBreak, parry);
        }

        // Because parryDamage never exceeds parry, the parry written back never goes below zero.
        object[] attackerData = attacker.ExtraData;
        float resHp = UnityExtensions.GetModValue(attackerData, ModType.Hp, 0) - damage;
        float curPb = UnityExtensions.GetModValue(attackerData, ModType.parry, 0) - parryDamage;
        UnityExtensions.SetModValue(attackerData, ModType.Hp, resHp);
        UnityExtensions.SetModValue(attackerData, ModType.parry, curPb);

        CardDraw.ShowChasingText(attacker.transform, (int)damage, curPb > 0f || parryDamage > 0f, Color.white, false, 4f);
        attacker.notify("objHint", null);
        attacker.flashColor(Color.red, 0.1f, 0.0166f);

        // A surviving attacker plays a reaction by the same 8-damage threshold, but its AI is not
        // woken.
        if (attacker.IsAlive())
        {
            if (damage > 8f)
            {
                attacker.cvPlay(ActorAnimation.hitL);
                return;
            }
            if (damage > 0f)
            {
                attacker.cvPlay(ActorAnimation.hit);
                return;
            }
        }
        else
        {
            attacker.cvPlay(ActorAnimation.die);
            attacker.kill();
            // The thorn owner gets kill credit, with no source object.
            onKill(owner, attacker, null);
            // In this payload the fourth element is hitDir, where hit events carry the attacker's
            // anchor.
            BroadcastEvent("objKill", (owner, attacker, (object)null, hitDir, attacker.transform.position));
            attacker.notify("objKill", (owner, attacker, (object)null, hitDir, attacker.transform.position));
        }
    }

    /// <summary>
    /// 计算卡牌攻击结果
    /// </summary>
    static (int damage, int parryDamage, bool hasAtk) _calcAtkWithSaveCard(Save_Card card,
        Game_XObj target)
    {
        // Only the target's live parry is read from ExtraData; its other defensive values come
        // through CalcStat.
        object[] targetData = target.ExtraData;

        //攻击力
        float atk = CardDraw.CalcStat(card, SkillParam.atk, 0f);
        float atkM = CardDraw.CalcStat(card, SkillParam.atkM, 0f);
        int minPb = (int)CardDraw.CalcStat(card, SkillParam.atkMin, 0f);
        //攻击强化力
        float atkX = CardDraw.CalcStat(card, SkillParam.atkX, 1f);
        float armorPierce = CardDraw.CalcStat(card, SkillParam.armorPierce, 0f);
        float resistCrush = CardDraw.CalcStat(card, SkillParam.resistCrush, 0f);
        float resistCrushM = CardDraw.CalcStat(card, SkillParam.resistCrushM, 0f);
        int parryBreak = (int)CardDraw.CalcStat(card, SkillParam.parryBreak, 1f);

        int parry = UnityExtensions.GetModValue(targetData, ModType.parry, 0);
        float resist = CardDraw.CalcStat(target, ModType.resist, 0f);
        float resistM = CardDraw.CalcStat(target, ModType.resistM, 0f);
        float armor = CardDraw.CalcStat(target, ModType.armor, 0f);

        // Each damage part is reduced by the target's resistance minus the card's crush, with the
        // factor floored at 0.
        float dmgY = atk * UnityExtensions.Max(1f - (resist - resistCrush), 0f);
        float dmgN = atkM * UnityExtensions.Max(1f - (resistM - resistCrushM), 0f);

        // The sum is scaled by atkX, truncated, and raised to at least atkMin: atk 10, resistances
        // 0 and atkX 1 give 10.
        int dmgYN = (int)((dmgY + dmgN) * atkX);
        dmgYN = UnityExtensions.Max(dmgYN, minPb);

        // Unlike thorns, both parry and armor are pooled into defense before pierce: parry 2 plus
        // armor 3 with pierce 0.4 blocks 3.
        int defense = (int)(parry + armor);
        int block = (int)(defense * UnityExtensions.Clamp(1f - armorPierce, 0f, 1f));
        block = UnityExtensions.Min(block, defense);

        //--意味着攻击标记
        bool litHp = atk > 0 || atkM > 0 || minPb > 0;

        // If damage beats the block, the rest is dealt (at least atkMin) and parry drops by up to
        // twice parryBreak: 10 against block 3 deals 7 and takes min(2, 2) parry.
        if (block < dmgYN)
        {
            return (UnityExtensions.Max(dmgYN - block, minPb), UnityExtensions.Min(parryBreak << 1, parry), litHp);
        }
        // Zero damage, meaning nothing reached 1 after scaling and atkMin is below 1, costs
        // nothing.
        if (dmgYN < 1)
        {
            return (0, 0, litHp);
        }
        // A fully blocked hit still deals atkMin and removes up to parryBreak parry.
        return (minPb, UnityExtensions.Min(parryBreak, parry), litHp);
    }

    /// <summary>
    /// 计算攻击结果
    /// </summary>
    /// <param name="skillCount">技能所造成效果次数，用于衰减计算</param>
    static (int damage, int parryDamage) _calcAtk(Game_XObj caster, Game_XObj target,
        object[] skillData, int skillCount, float fatalRate, bool isFixedSkillData)
    {
        //攻击力
        float atk = isFixedSkillData ? 0f : CardDraw.CalcStat(caster, ModType.Atk, 0f);
        // With fixedSkillData, the caster's stats collapse to neutral values: zeros for attack,
        // pierce, crush and decay, and 1 for atkX and parryBreak.
        float atkM = isFixedSkillData ? 0f : CardDraw.CalcStat(caster, ModType.AtkMagic, 0f);
        float randAtk = isFixedSkillData ? 0f : CardDraw.CalcStat(caster, ModType.randAtk, 0f);
        float randAtkM = isFixedSkillData ? 0f : CardDraw.CalcStat(caster, ModType.randAtkM, 0f);
        int atkRangeMin = isFixedSkillData ? 0 : (int)CardDraw.CalcStat(caster, ModType.atkMin, 0f);
        //攻击强化力
        float atkX = isFixedSkillData ? 1f : CardDraw.CalcStat(caster, ModType.AtkMax, 1f);
        float armorPierce = isFixedSkillData ? 0f : CardDraw.CalcStat(caster, ModType.armorPierce, 0f);
        float resistCrush = isFixedSkillData ? 0f : CardDraw.CalcStat(caster, ModType.resistCrush, 0f);
        float resistCrushM = isFixedSkillData ? 0f : CardDraw.CalcStat(caster, ModType.resistCrushM, 0f);
        float atkDecay = isFixedSkillData ? 0f : CardDraw.CalcStat(caster, ModType.atkDecay, 0f);
        int parryBreak = isFixedSkillData ? 1 : (int)CardDraw.CalcStat(caster, ModType.parryBreak, 1f);

        int parry = UnityExtensions.GetModValue(target.ExtraData, ModType.parry, 0);
        float armor = CardDraw.CalcStat(target, ModType.armor, 0f);
        float resist = CardDraw.CalcStat(target, ModType.resist, 0f);
        float resistM = CardDraw.CalcStat(target, ModType.resistM, 0f);

        // The skill's atkX defaults to 0 because it is added to the caster's atkX, while its decay
        // base defaults to 0.5.
        float skillAtk = UnityExtensions.GetModValue(skillData, SkillParam2.atk, 0f);
        float skillAtkM = UnityExtensions.GetModValue(skillData, SkillParam2.atkM, 0f);
        int skillAtkMin = UnityExtensions.GetModValue(skillData, SkillParam2.atkMin, 0);
        float skillAtkX = UnityExtensions.GetModValue(skillData, SkillParam2.atkX, 0f);
        float skillAtkDecay = UnityExtensions.GetModValue(skillData, SkillParam2.atkDecay, 0.5f);

        // Repeated effects shrink geometrically. With a base of 0.5, skillCount 0 gives 1 and
        // skillCount 2 gives 0.25; the base is clamped to [0,1].
        float decay = Mathf.Pow(UnityExtensions.Clamp(atkDecay + skillAtkDecay, 0f, 1f), skillCount);
        // Flat attack from the caster, the skill and the random stat is summed and floored at 0
        // before resistance applies.
        float dmgY = UnityExtensions.Max(atk + skillAtk + randAtk, 0f) * UnityExtensions.Max(1f - (resist - resistCrush), 0f);
        float dmgN = UnityExtensions.Max(atkM + skillAtkM + randAtkM, 0f) * UnityExtensions.Max(1f - (resistM - resistCrushM), 0f);

        // For example, a base of 10 with atkX 1, skill atkX 0.5, decay 1 and fatal 1.5 truncates
        // to 22.
        int dmgYN = (int)((dmgY + dmgN) * (atkX + skillAtkX) * decay * fatalRate);
        // Both minimum-damage sources add together and act as a floor even after blocking.
        int minDamage = atkRangeMin + skillAtkMin;
        dmgYN = UnityExtensions.Max(dmgYN, minDamage);

        // Blocking follows the same pooled parry-plus-armor rule as the card calculation.
        int defense = (int)(parry + armor);
        int block = (int)(defense * UnityExtensions.Clamp(1f - armorPierce, 0f, 1f));
        block = UnityExtensions.Min(block, defense);

        // The result branches match _calcAtkWithSaveCard, with minDamage in the place of the
        // card's atkMin.
        if (block < dmgYN)
        {
            return (UnityExtensions.Max(dmgYN - block, minDamage), UnityExtensions.Min(parryBreak << 1, parry));
        }
        if (dmgYN < 1)
        {
            return (0, 0);
        }
        return (minDamage, UnityExtensions.Min(parryBreak, parry));
    }


    #region 怪物击破掉水晶与灵魂经验
    static void onKill(Game_XObj caster, Game_XObj target, object msg = null)
    {
        // Kills on the team layer never give rewards. They end the run only when the victim is
        // GameFlow.Context or GameFlow.ExitTarget; other team deaths do nothing here.
        if (target.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team))
        {
            if (target == GameFlow.Context)
            {
                // A cached quest-failed UI means the failure is already under way, so a second
                // death schedules nothing.
                if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._questFailed.loaded) != null) return;

                // Every card's running coroutine is stopped before the delayed failure screen.
                foreach (Save_Card item in GameState.CardCollection)
                {
                    if (item.rRunCo != null) SharedRunner.StopRoutine(item.rRunCo);
                }
                // After one second, the failure UI opens and the pool recycler is marked as game
                // over.
                UnityExtensions.DelaySeconds(1f, () =>
                {
                    CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._questFailed.loaded, null, true);
                    GameFlow.PoolRecycler.gameEnd = true;
                });
                return;
            }
            if (target == GameFlow.ExitTarget)
            {
                if (SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._questFailed.loaded) != null) return;

                UnityExtensions.DelaySeconds(1f, () =>
                {
                    CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._questFailed.loaded, null, true);
                    GameFlow.PoolRecycler.gameEnd = true;
                });
                return;
            }
        }
        else
        {
            // Kills are counted per object id, and again under boss or elite for those labels.
            GameState.AddCounter("kill", target.ObjData._id, 1, true);

            // Labels are split on spaces, so boss must be a whole token. Bosses give 30 skill exp,
            // 8 to 24 souls and a drop count from ScaleVector(3, 7).
            if (UnityExtensions.ContainsAnyToken(target.Label, "boss", ' '))
            {
                GameState.SkillExp += 30;
                GameState.AddCounter("kill", "boss", 1, true);
                CardDraw.DropSouls(target, 8, 24);
                if (GameFlow.CameraBounds.rBossDrop != null)
                {
                    int dropCount = UnityExtensions.ScaleVector(3, 7);
                    for (int i = 0; i < dropCount; i++)
                    {
                        string key = UnityExtensions.PickWeighted<string>(GameFlow.CameraBounds.rBossDrop, 0).Item1;
                        dropReward(target, key, true);
                    }
                }
            }
            else if (UnityExtensions.ContainsAnyToken(target.Label, "elite", ' '))
            {
                // Elites give 3 exp and 2 to 6 souls, make the killer speak its onKillElite line,
                // and drop a count from ScaleVector(1, 4) picks.
                GameState.SkillExp += 3;
                GameState.AddCounter("kill", "elite", 1, true);
                CardDraw.Speak(caster, "onKillElite");
                CardDraw.DropSouls(target, 2, 6);
                if (GameFlow.CameraBounds.rEliteDrop != null)
                {
                    int dropCount = UnityExtensions.ScaleVector(1, 4);
                    for (int i = 0; i < dropCount; i++)
                    {
                        string key = UnityExtensions.PickWeighted<string>(GameFlow.CameraBounds.rEliteDrop, 0).Item1;
                        dropReward(target, key, false);
                    }
                }
            }
            else
            {
                // Ordinary enemies give 1 exp, 1 to 2 souls and at most one weighted drop pick.
                GameState.SkillExp++;
                CardDraw.DropSouls(target, 1, 2);
                if (GameFlow.CameraBounds.rMonDrop != null)
                {
                    string key = UnityExtensions.PickWeighted<string>(GameFlow.CameraBounds.rMonDrop, 0).Item1;
                    dropReward(target, key, false);
                }
            }

            // Victory music starts once no other-team objects remain, no waves remain and the
            // dungeon BGM group is not the one playing.
            if (Game_XObj.OtherTeamObjs.Count < 1
                && GameFlow.CameraBounds.RemainingWaveCount() < 1
                && SoundManager.Instance.CurBgmGrpKey != "dungeon")
            {
                SoundManager.Instance.PlayBgmGroup("win", FadeMode.Inst);
            }
        }
    }
    #endregion
    #endregion

    #region 对象掉落

    /// <summary>
    /// Extension helper turning one weighted drop key into a gold drop or an item drop at the
    /// target's position.
    /// </summary>
    static void dropReward(this Game_XObj target, string key, bool isRare)
    {
        // Soul keys are skipped because souls come from DropSouls in onKill.
        if (key.Contains("soul")) return;

        if (key.Contains("gold"))
        {
            // Gold keys carry an optional range: "gold 5 20" drops (5, 20), and a missing bound
            // reads as 1.
            string[] parts = UnityExtensions.SplitTrimmed(key, ' ');
            int min = UnityExtensions.ReadOr<int>(parts, 1, 1);
            int max = UnityExtensions.ReadOr<int>(parts, 2, 1);
            CardDraw.DropGold(target.transform.position, (min, max), 400f);
            return;
        }

        // A key that is not an item id is treated as a category: a weighted pick among its
        // stackable items is made, and equipment or an empty pick drops nothing.
        Json_Item config = Cfg_Item.Inst.FindItem(key);
        if (config == null)
        {
            config = UnityExtensions.PickWeighted<Json_Item>(Cfg_Item.Inst.GetStackableItems(key, false), 0);
            if (config == null || config.rIsEquip) return;
        }
        CardDraw.DropItem(target.transform.position, config._id, isRare, 400f);
    }

    public static void CollectDrop(GameObject drop)
    {
        // The object must carry a Game_Drop component.
        drop.GetComponent<Game_Drop>().collect(false);
    }

    #endregion

    /// <summary>
    /// Per-hit state for a skill hit, kept so the knockback callback can apply fall damage with
    /// that hit's caster, skill data and target data.
    /// </summary>
    private sealed class SkillHitContext
    {
        public Game_XObj caster;
        public Game_XObj target;
        public Game_XSkill_Inst skillInst;
        public object[] skillData;
        public int curHp;
        public object[] targetData;
        public int resHp;
        public float fatal_x;

        /// <summary>
        /// Fall damage sums the caster's exDamage stat and the skill's exDamage. Hp is floored at
        /// 1, so a fall never kills: 5 Hp taking 9 leaves 1.
        /// </summary>
        internal void ApplyFallDamage()
        {
            BroadcastEvent("objFall", (caster, target, (object)skillInst, caster.Anchor, target.transform.position));
            int exDamage = (int)CardDraw.CalcStat(caster, ModType.exDamage, 0f) + UnityExtensions.GetModValue(skillData, SkillParam2.exDamage, 0);
            curHp = UnityExtensions.GetModValue(targetData, ModType.Hp, 0);
            resHp = UnityExtensions.Max(curHp - exDamage, 1);
            UnityExtensions.SetModValue(targetData, ModType.Hp, resHp);
            CardDraw.ShowChasingText(target.transform, exDamage, false, Color.white, fatal_x > 1f, 4f);
            target.notify("objHint", null);
            target.flashColor(Color.red, 0.1f, 0.0166f);
        }
    }

    /// <summary>
    /// Per-hit state for a card hit; ApplyFallDamage reads GameFlow.Context at the moment the fall
    /// happens.
    /// </summary>
    private sealed class CardHitContext
    {
        public Game_XObj target;
        public Save_Card card;
        public int curHp;
        public object[] targetData;
        public int resHp;

        internal void ApplyFallDamage()
        {
            BroadcastEvent("objFall", (GameFlow.Context, target, (object)card, GameFlow.Context.Anchor, target.transform.position));
            // Card fall damage comes only from the card's exDamage, with the same floor of 1 Hp
            // and no critical flag.
            int exDamage = (int)CardDraw.CalcStat(card, SkillParam.exDamage, 0f);
            curHp = UnityExtensions.GetModValue(targetData, ModType.Hp, 0);
            resHp = UnityExtensions.Max(curHp - exDamage, 1);
            UnityExtensions.SetModValue(targetData, ModType.Hp, resHp);
            CardDraw.ShowChasingText(target.transform, exDamage, false, Color.white, false, 4f);
            target.notify("objHint", null);
            target.flashColor(Color.red, 0.1f, 0.0166f);
        }
    }
}
