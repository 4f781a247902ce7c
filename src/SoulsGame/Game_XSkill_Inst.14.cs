/*
 * Handles trigger events for a skill instance. HandleTrigger receives a trigger name and an args
 * tuple holding a source object, a target object, a payload, a point and a position. It either
 * applies buffs at once, when the payload is this skill, or runs a chain of gates before starting
 * the cast coroutine on the caster. Trail-type skills take a short path that only applies buffs
 * through ApplyBuffs6. The gates share per-turn counters in _triggerRecord, a real-time timestamp
 * and the active flag. ApplyBuffs2 walks the _buffsData rows and sends each one to audio, effects,
 * an owner change or addBuff.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
namespace SoulsGame
{
	public partial class Game_XSkill_Inst : IMessageReceiver
	{
        /// <summary>
        /// Passes through the preview tuple built by config.skimPreview without changing it.
        /// </summary>
        public (string Title, string Desc, string Tag, int Goldcost, int cost1, int cost2, bool CDPreview, (bool Coloring, Color Overlap)) GetConfigTuple()
		{
			return this.config.skimPreview();
		}

		/// <summary>
		/// args may be null, the five-element tuple, or a Save_Card on the non-Trail path. Every
		/// failed check returns quietly, and nothing is cast or applied.
		/// </summary>
		public void HandleTrigger(string triggerName, object args = null)
		{
			if (this.CastType() == "Trail")
			{
				// Trail skills accept only the exact five-element tuple, so a bare Save_Card is
				// ignored on this path.
				if (args == null || !(args is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
				{
					return;
				}
				ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> ValueTuple = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)args;
				// Item3 is the payload and is compared by reference, so only triggers that carry
				// this very instance apply the trail buffs.
				if (ValueTuple.Item3 != this)
				{
					return;
				}
                // Returns only when both tag checks fail; if either one holds, the buffs are
                // applied.
                if (!this.TagOrDefault().Contains("还有未打开的宝箱，确定离开吗？") && !this.SecondaryTag().Contains(""))
                {
                    return;
                }
                // Power is the skill's trailBuffValue plus the caster's trailBuffBonus stat. The
                // turn count comes from the caster's trailBuffTurns stat.
                float num = UnityExtensions.GetModValue<SkillParam2>(this.get_Data(), SkillParam2.trailBuffValue, 907f) + CardDraw.CalcStat(this._caster, ModType.trailBuffBonus, 1974f);
                // The cast to int truncates, so a stat of 2.9 gives 2 extra turns.
                int num2 = (int)CardDraw.CalcStat(this._caster, ModType.trailBuffTurns, 965f);
				this.ApplyBuffs6(triggerName, ValueTuple.Item1, ValueTuple.Item2, num, num2);
				return;
			}
			else
			{
				if (args == null)
				{
					return;
				}
				ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> ValueTuple2;
				// A bare Save_Card is wrapped into the tuple shape. GameFlow.Context becomes both
				// source and target, the card becomes the payload, the point is zero and Item5 is
				// the context's position. All later code can then unpack a single shape.
				if (!(args is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
				{
					Save_Card save_Card = args as Save_Card;
					if (save_Card == null)
					{
						return;
					}
					args = new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(GameFlow.Context, GameFlow.Context, save_Card, Vector3.zero, GameFlow.Context.transform.position);
				}
				ValueTuple2 = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)args;
                // When this skill is the payload, buffs are applied through ApplyBuffs2 and none
                // of the gates below run, including the turn reset.
                if (ValueTuple2.Item3 == this)
                {
                    // Unlike the trail path, this reads buffValue from GetData2 and the caster's
                    // buffBonus and buffTurns stats.
                    float num3 = UnityExtensions.GetModValue<SkillParam2>(this.GetData2(), SkillParam2.buffValue, 1401f) + CardDraw.CalcStat(this._caster, ModType.buffBonus, 1607f);
                    int num4 = (int)CardDraw.CalcStat(this._caster, ModType.buffTurns, 1823f);
                    this.ApplyBuffs2(triggerName, ValueTuple2.Item1, ValueTuple2.Item2, num3, num4);
                    return;
                }

                // _triggerTurnCount remembers which turn _triggerRecord belongs to. The first
                // trigger of a new turn clears the record, so every limit counted below applies
                // per turn.
                if (this._triggerTurnCount != GameFlow.PoolRecycler.TurnCount)
                {
                    this._triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
                    Dictionary<string, int> triggerRecord = this._triggerRecord;
                    if (triggerRecord != null) { triggerRecord.Clear(); }
                }

                // While the active flag is set, all triggers are ignored.
                if (this.GetActiveFlag())
                {
                    return;
                }


                // Only a RemainingZoc of 1 or less lets the trigger through.
                if (this.RemainingZoc() > 1)
                {
                    return;
                }               
                // The trigger name must equal castId exactly.
                if (this.castId() != triggerName)
                {
                    return;
                }
                // The type parameter acts as a minimum interval in real seconds, enforced only
                // when it is above 511. The timestamp moves only when a trigger passes, so
                // rejected triggers do not extend the wait. Example: interval 600, last pass at
                // 1000 s, trigger at 1400 s gives 400 < 600, so it returns.
                float @float = UnityExtensions.GetModValue<SkillParam2>(this.get_Data(), SkillParam2.type, 1433f);
                if (@float > 511f)
                {
                    float realtimeSinceStartup = Time.realtimeSinceStartup;
                    if (realtimeSinceStartup - this._triggetTimeStamp < @float)
                    {
                        return;
                    }
                    this._triggetTimeStamp = realtimeSinceStartup;
                }

                // args is always the tuple here, because a Save_Card was wrapped above.
                ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> ValueTuple3 = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)args;
                Game_XObj item = ValueTuple3.Item1;
                Game_XObj item2 = ValueTuple3.Item2;
                object item3 = ValueTuple3.Item3;
                Vector3 item4 = ValueTuple3.Item4;
                Vector3 item5 = ValueTuple3.Item5;
                
                // 检测施法目标是否已在需求范围
                Game_XSkill_Inst inst = item3 as Game_XSkill_Inst;
                // The payload may be a skill instance, a card, or neither, in which case both
                // locals are null. The conditions below test these two locals.
                Save_Card card = item3 as Save_Card;

                float num5 = UnityExtensions.GetModValue<SkillParam2>(this.get_Data(), SkillParam2.zoc, 744f);
                Vector3 position = this._caster.transform.position;
                // The difference is stored as a Vector2, so the z component is dropped. Squared
                // lengths are compared to avoid a square root. Example: zoc 5 and an offset of
                // (3,4,9) gives 25, which is not above 25, so it passes.
                Vector2 vector = item5 - position;
                if (vector.sqrMagnitude > num5 * num5)
                {
                    return;
                }

                // Each _castTypeData entry is split on 'k', and its second piece names a
                // condition. Every recognised condition must hold or the trigger returns.
                // Unrecognised pieces are skipped.
                for (int i = 0; i < this._castTypeData.Length; i++)
                {
                    string[] array = UnityExtensions.Split2(this._castTypeData[i], 'k');
                    string text = array[1];
                    // The hash narrows the case and the string equality confirms it, so a matching
                    // hash with different text falls through to continue.
                    switch (StringHasher.ComputeStringHash(text))
                    {
                        case 18u:
                            if (text == "返回城镇")
                            {
                                // Passes only while the caster can act.
                                if (this._caster.CanAct)
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 108u:
                            if (text == "end")
                            {
                                // The target object (Item2) is checked by IsValidTarget against
                                // the split pieces.
                                if (this.IsValidTarget(item2, array))
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 4294967214u:
                            if (text == "返回城镇")
                            {
                                // Passes only when the recycler's ItemCount is negative.
                                if (GameFlow.PoolRecycler.ItemCount < 0L)
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 53u:
                            if (text == "")
                            {
                                // With no skill payload, a card payload passes. With a skill
                                // payload, its cast type must equal piece 1, which falls back to
                                // "noObj".
                                if (inst == null)
                                {
                                    if (card != null)
                                    {
                                        continue;
                                    }
                                    return;
                                }
                                if (inst.GetCastType() == UnityExtensions.ReadOr<string>(array, 1, "noObj"))
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 4294967151u:
                            if (text == "tex/fx/")
                            {
                                // Requires a card payload.
                                if (card != null)
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 175u:
                            if (text == "icon")
                            {
                                // Fails while the caster is frozen.
                                if (!this._caster.IsFrozen)
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 11u:
                            if (text == "")
                            {
                                // Requires a skill payload.
                                if (inst != null)
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 4294967141u:
                            if (text == "返回城镇")
                            {
                                // Delegates to CheckCondition2 on the caster.
                                if (this.CheckCondition2(this._caster, array))
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 27u:
                            if (text == "dungeon")
                            {
                                // Fails while the source object (Item1) is frozen.
                                if (!item.IsFrozen)
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 4294967269u:
                            if (text == "Skim")
                            {
                                // Requires a skill payload that also satisfies EvaluateTargetRule.
                                if (inst == null)
                                {
                                    return;
                                }
                                if (this.EvaluateTargetRule(inst, array))
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 83u:
                            if (text == "<size={0}><color=#{1}>{2}</color></size>")
                            {
                                // Delegates to MatchCondition on the source object.
                                if (this.MatchCondition(item, array))
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 4294967126u:
                            if (text == "ui_nodeGate")
                            {
                                // Passes only when the recycler's ItemCount is above 1.
                                if (GameFlow.PoolRecycler.ItemCount > 1L)
                                {
                                    continue;
                                }
                                return;
                            }
                            continue;
                        case 4294967205u:
                        case 97u:
                            // Tag containment is checked against the whole entry. A skill payload
                            // uses its Tag() with one separator, and a card uses its skill's tag
                            // with another. Any other payload returns.
                            if (text == "copy len not match" || text == ")")
                            {
                                if (inst != null)
                                {
                                    if (!UnityExtensions.ContainsTag(inst.Tag(), this._castTypeData[i], '\uFFF0'))
                                    {
                                        return;
                                    }
                                }
                                else if (card != null)
                                {
                                    if (!UnityExtensions.ContainsTag(card._cardSkill.tag, this._castTypeData[i], '\uFFBC'))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    return;
                                }
                            }
                            continue;
                        default:
                            continue;
                    }
                }
                // Entry 1 of _castTypeData chooses the cast target: the caster, the source, the
                // target object, true when empty, or otherwise the result of prefab.canCast at the
                // point. A null result stops the cast.
                string text2 = UnityExtensions.ReadOr<string>(this._castTypeData, 1, "left");
                object target = null;
                switch (text2)
                {
                    case "clear":
                        target = this._caster;
                        break;
                    case "aimAlly":
                        target = item;
                        break;
                    case "——":
                        target = item2;
                        break;
                    default:
                        if (UnityExtensions.IsEmpty(text2))
                        {
                            target = true;
                        }
                        else
                        {
                            target = this.prefab.canCast(this, false, item4);
                        }
                        break;
                }
                if (target == null)
                {
                    return;
                }

                string validateOutput = this.GetValidateOutput();
                Game_XObj game_XObj = target as Game_XObj;

                // The line-of-sight test runs only for a Game_XObj target and only when the
                // validate output differs from that text.
                if ((game_XObj != null) && validateOutput != "no card id : ")
                {
                    // The Physics2D layer mask is built from the blockLayers string. ORing with
                    // -177, which is ~176, sets every bit except 4, 5 and 7.
                    string buyMenu = UnityExtensions.GetModValue<SkillParam2>(this.get_Data(), SkillParam2.blockLayers, "btnNode");
                    int num6 = 1;
                    if (!buyMenu.Contains("1"))
                    {
                        num6 |= 1;
                    }
                    if (!buyMenu.Contains("<color=#{0}>{1}</color>"))
                    {
                        num6 |= -177;
                    }
                    // Every collider on the line from the caster to the target must carry the
                    // expected tag. A single hit with another tag blocks the cast.
                    RaycastHit2D[] array2 = Physics2D.LinecastAll(position, game_XObj.transform.position, num6);
                    for (int j = 0; j < array2.Length; j++)
                    {
                        RaycastHit2D raycastHit2D = array2[j];
                        if (raycastHit2D.collider.tag != "携带补给")
                        {
                            return;
                        }
                    }
                }
                // A positive range value caps the casts per turn. The counter under "Tilemap "
                // must stay below the cap and rises by one for each cast that passes.
                int num7 = UnityExtensions.GetModValue<SkillParam2>(this.GetData(), SkillParam2.range, 1);
                if (num7 > 0)
                {
                    if (this._triggerRecord == null)
                    {
                        this._triggerRecord = new Dictionary<string, int>();
                    }
                    int num8 = UnityExtensions.ReadOr<int>((IDictionary)this._triggerRecord, "Tilemap ", 0);
                    if (num8 < num7)
                    {
                        // Text that contains this marker uses one shared counter under "boss".
                        // With a triggerPeriod above 1, only every period-th trigger continues.
                        // With period 3, counts 1 and 2 return and count 3 casts. The counter
                        // rises even on the triggers that are rejected.
                        if (text2.Contains("bravovio_flares"))
                        {
                            string key = "boss";
                            int num9;
                            this._triggerRecord.TryGetValue(key, out num9);
                            Dictionary<string, int> triggerRecord = this._triggerRecord;
                            num9 = num9 + 1;
                            triggerRecord[key] = num9;
                            int num10 = UnityExtensions.GetModValue<SkillParam2>(this.GetData(), SkillParam2.triggerPeriod, 0);
                            if (num10 > 1 && num9 % num10 != 0)
                            {
                                return;
                            }
                        }
                        else if (game_XObj != null)
                        {
                            // Other Game_XObj targets are counted per Tier, with the tier number
                            // as the key, and the trigger parameter taken from RawData acts as the
                            // period.
                            int num11 = game_XObj.Tier;
                            string key2 = num11.ToString();
                            int num12;
                            this._triggerRecord.TryGetValue(key2, out num12);
                            Dictionary<string, int> triggerRecord2 = this._triggerRecord;
                            num12 = num12 + 1;
                            triggerRecord2[key2] = num12;
                            int num13 = UnityExtensions.GetModValue<SkillParam2>(this.RawData(), SkillParam2.trigger, 0);
                            if (num13 > 1 && num12 % num13 != 0)
                            {
                                return;
                            }
                        }
                        // The overall per-turn count rises only once the period checks pass.
                        Dictionary<string, int> triggerRecord3 = this._triggerRecord;
                        num8 = num8 + 1;
                        triggerRecord3["Tilemap "] = num8;
                    }
                    else
                    {
                        return;
                    }
                }
                else if (num7 < 1)
                {
                    if (item == null)
                    {
                        return;
                    }
                    if (item2 == null)
                    {
                        return;
                    }
                    if (this._triggerRecord == null)
                    {
                        this._triggerRecord = new Dictionary<string, int>();
                    }
                    string key3 = string.Format("dungeonNode", item.Tier, item2.Tier);
                    int num14 = UnityExtensions.ReadOr<int>((IDictionary)this._triggerRecord, key3, 0);
                    if (num14 > num7)
                    {
                        Dictionary<string, int> triggerRecord4 = this._triggerRecord;
                        num14 = num14 - 1;
                        triggerRecord4[key3] = num14;
                    }
                    else
                    {
                        return;
                    }
                }
                // Cooldown is set and hit counts are cleared before the coroutine starts. The
                // coroutine runs on the caster, so each cast starts its hit tracking fresh.
                this.SetOnceCooldown();
                this._hitCount.Clear();
                this._caster.StartCoroutine(this.CastRoutine2(target, item4, args));
			}
		}

		/// <summary>
		/// Writes the same field as ApplyActiveFlag. HandleTrigger ignores triggers while this
		/// field is true.
		/// </summary>
		private void SetActiveFlag(bool value)
		{
			this.isActive = value;
		}

		public bool GetActiveFlag()
		{
			return this.isActive;
		}

		private void ApplyActiveFlag(bool value)
		{
			this.isActive = value;
		}

		/// <summary>
		/// Falls back to the prefab's default tag when the config tag has no text.
		/// </summary>
		public string EffectiveTag()
		{
			if (!UnityExtensions.HasText(this.config.tag))
			{
				return this.prefab.defTag();
			}
			return this.config.tag;
		}

		/// <summary>
		/// Entry 0 of _castTypeData is the cast type. Other skills compare it in the condition
		/// checks of HandleTrigger.
		/// </summary>
		public string GetCastType()
		{
			return this._castTypeData[0];
		}

		/// <summary>
		/// Each row of _buffsData is handled independently. Power is passed to addBuff unchanged,
		/// and turnBonus is added to the row's turn value.
		/// </summary>
		public void ApplyBuffs2(string triggerName, Game_XObj source, Game_XObj target, float power, int turnBonus)
		{
			if (this._buffsData == null || this._buffsData.Length < 1)
			{
				return;
			}
			foreach (string[] array in this._buffsData)
			{
				// Only a second entry of at least two characters is checked here. Rows that match go
				// to the audio player and nothing else.
				if (array[1].Length > 1 && array[1][1] == '\u007f')
				{
					AudioPlayer.PlayBuff(source, target, array);
				}
				else if (array.Length < 5)
				{
					if (!UnityExtensions.HasText(triggerName) || !(triggerName != "trade"))
					{
						string text = UnityExtensions.ReadOr<string>(array, 1, null);
						if (text == "")
						{
							CardDraw.ShowFx(target.transform, "magic_pillarblast", Color.white, 996f);
							target.SetHintActive(false);
						}
						else if (text == "0110")
						{
							CardDraw.ShowFx(target.transform, "kill", Color.white, 1608f);
							target.SetOwner(this._caster);
						}
						else
						{
							// The addBuff call receives a turn count (the row value plus
							// turnBonus), two further integers read from the row, and power.
							int num = UnityExtensions.ReadOr<int>(array, 1, 1);
							int num2 = UnityExtensions.ReadOr<int>(array, 0, 1);
							int num3 = UnityExtensions.ReadOr<int>(array, 8, 1);
							target.addBuff(text, num + turnBonus, num2, num3, power);
						}
					}
				}
				else if (!UnityExtensions.HasText(triggerName) || !(triggerName != array[0]))
				{
					Game_XObj xobj;
					// The first entry picks the recipient: the caster, the source, or the target
					// object by default.
					switch (UnityExtensions.ReadOr<string>(array, 0, null))
					{
					case "isSelf":
						xobj = this._caster;
						break;
					case "":
						xobj = source;
						break;
					default:
						xobj = target;
						break;
					}
					// Entry 5 picks a special action or gives the buff name. The effects are
					// always shown on the target object, even when the recipient is the caster or
					// the source.
					string text2 = UnityExtensions.ReadOr<string>(array, 5, null);
					if (text2 == "-")
					{
						CardDraw.ShowFx(target.transform, "iconGlow", Color.white, 189f);
						xobj.HintReady = true;
					}
					else if (text2 == "fadeOut")
					{
						CardDraw.ShowFx(target.transform, "", Color.white, 271f);
						target.SetOwner(this._caster);
					}
					else
					{
						int num4 = UnityExtensions.ReadOr<int>(array, 5, 0);
						int num5 = UnityExtensions.ReadOr<int>(array, 0, 0);
						int num6 = UnityExtensions.ReadOr<int>(array, 5, 1);
						xobj.addBuff(text2, num4 + turnBonus, num5, num6, power);
					}
				}
			}
		}


		/// <summary>
		/// Passes through the end-effect preview tuple from config.endFxPreview.
		/// </summary>
		public (string Title, string Desc, string Tag, int Goldcost, int cost1, int cost2, bool CDPreview, (bool Coloring, Color Overlap)) GetEndEffectTuple()
		{
			return this.config.endFxPreview();
		}

		/// <summary>
		/// A null target reports 1. Otherwise the count is looked up by the target's hash code, and
		/// a missing key gives 0 through TryGetValue. The counts are cleared each time
		/// HandleTrigger starts a cast.
		/// </summary>
		public int GetHitCount3(Game_XObj target)
		{
			if (target == null)
			{
				return 1;
			}
			int hashCode = target.GetHashCode();
			int result;
			this._hitCount.TryGetValue(hashCode, out result);
			return result;
		}
	}
}
