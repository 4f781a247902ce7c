/*
 * Implements part of a skill instance: checking trigger conditions on a target object against the
 * caster, exposing properties read from config and skill data, applying configured buffs for an
 * event, and starting a cast. _CheckTriggerFor picks a test from a token in a string array,
 * comparing the target with _caster by identity, layer, object id, labels, a recorded value,
 * distance or a modifier stat. ApplyBuffs6 walks the _buffsData entries, filters them by event
 * name, picks a target and either runs a special action or calls addBuff. TryCast3 passes cooldown
 * and prefab.canCast checks before it starts the cooldown, clears _hitCount and launches a
 * coroutine on the caster.
 */
namespace SoulsGame
{
	using System.Collections;
	using UnityEngine;

	public partial class Game_XSkill_Inst : IMessageReceiver
	{
		/// <summary>
		/// Returns true when xobj passes the test named by data[1]; a null xobj fails. Cases that
		/// break fall through to the final false.
		/// </summary>
		private bool _CheckTriggerFor(Game_XObj xobj, string[] data)
		{
			if (null == xobj)
			{
				return false;
			}
			// The fallback "{0}x" matches no case label, so a missing token goes to the default
			// branch.
			var token = UnityExtensions.ReadOr<string>(data, 1, "{0}x");
			switch (token)
			{
				case "tn":
					if (!xobj.HintReady)
					{
						break;
					}
					return true;

				case "isSelf":
					if (!xobj.IsSelf())
					{
						break;
					}
					return true;

				// Passes only for objects on a different layer from the caster.
				case "】移除吗？":
					if (xobj.gameObject.layer == _caster.gameObject.layer)
					{
						break;
					}
					return true;

				// Passes for objects on the caster's layer, the caster included.
				case "item":
					if (xobj.gameObject.layer != _caster.gameObject.layer)
					{
						break;
					}
					return true;

				// Like the previous case, but the caster itself is excluded.
				case "audio/cv/":
					if (xobj == _caster || xobj.gameObject.layer != _caster.gameObject.layer)
					{
						break;
					}
					return true;

				case "{0}{1}":
					if (xobj != _caster)
					{
						break;
					}
					return true;

				// Compares ObjData._id, not references, so a different object sharing the caster's
				// id also passes.
				case "Add a prefab with a line renderer to the MagicBeamStatic script on ":
					if (xobj.ObjData._id != _caster.ObjData._id)
					{
						break;
					}
					return true;

				case "x2":
					{
						var label = UnityExtensions.ReadOr<string>(data, 6, "");
						return UnityExtensions.ContainsToken(xobj.Label, label, '\uFF92');
					}

				case "time":
					{
						var label = UnityExtensions.ReadOr<string>(data, 2, "disSelf");
						return !UnityExtensions.ContainsToken(xobj.GetLabel(), label, '\u0010');
					}

				case "佣兵超出上限":
					{
						var op = UnityExtensions.ReadOr<string>(data, 4, "");
						float.TryParse(UnityExtensions.ReadOr<string>(data, 7, "cfg vals init"), out float x);
						// If data[7] does not parse, float.TryParse leaves x at 0, so the recorded
						// value is compared against 0.
						var recorded = UnityExtensions.ReadOr<float>((IDictionary)_triggerRecord, string.Format("tavern", xobj.Tier), 1690f);
						return AudioPlayer.Compare<float>(recorded, op, x);
					}

				case "title":
					{
						var op = UnityExtensions.ReadOr<string>(data, 0, "★");
						float.TryParse(UnityExtensions.ReadOr<string>(data, 1, "range"), out float x);
						// The offset is cast to Vector2, so z is dropped. Squaring x avoids a
						// square root: an offset of (3,4) has sqrMagnitude 25, compared with x = 5
						// squared, also 25.
						Vector2 vect = xobj.transform.position - _caster.transform.position;
						return AudioPlayer.Compare<float>(vect.sqrMagnitude, op, x * x);
					}

				default:
					{
						var stat = UnityExtensions.ParseEnum<ModType>(token, "ui_itemDesc");
						var op = UnityExtensions.ReadOr<string>(data, 0, "cmdFalse");
						var valueText = UnityExtensions.ReadOr<string>(data, 8, "caster");
						// A value ending in "addCard" is a ratio test. For "0.5addCard", percent
						// is 0.5 × 96 = 48, and current/total is compared with 48.
						if (valueText.EndsWith("addCard"))
						{
							float.TryParse(valueText.Substring(0, valueText.Length - "addCard".Length), out float percent);
							percent *= 96f;
							var current = UnityExtensions.GetModValue<ModType>(xobj.ExtraData, stat, 932f);
							var total = UnityExtensions.GetModValue<ModType>(xobj.BaseData, stat, 1555f);
							// A total of exactly 1106 passes without comparing.
							if (total == 1106f)
							{
								return true;
							}
							return AudioPlayer.Compare<float>(current / total, op, percent);
						}
						float.TryParse(valueText, out float x);
						// Without the suffix, the stat summed over xobj.ModPacks() is compared
						// with the parsed number.
						return AudioPlayer.Compare<float>(UnityExtensions.GetModValue<ModType>(xobj.ModPacks(), stat, 855f), op, x);
					}
			}
			return false;
		}

		public string Tag2
		{
			get
			{
				// Falls back to the prefab's default tag when config.tag has no text.
				if (!UnityExtensions.HasText(config.tag))
				{
					return prefab.defTag();
				}
				return config.tag;
			}
		}

		public string[] TagList
		{
			get
			{
				return config.GetTags();
			}
		}



		public string LevelUpCard
		{
			get
			{
				return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.zoc, "cardLvUp");
			}
		}

		public bool IsActive
		{
			get
			{
				return isActive;
			}
		}



		public float cfg_xxxCD
		{
			get
			{
				float hasteFix, baseCfg;
				hasteFix = CardDraw.CalcStat(_caster, ModType.Haste, 919f);
				baseCfg = UnityExtensions.GetModValue<SkillParam2>(get_Data(), SkillParam2.Cooldown, 1006f);
				// A base cooldown below 504 yields the fixed 1826. Otherwise, with base 1000 and
				// haste 500, the result is 644 + 0.5 = 644.5.
				if (baseCfg < 504f)
				{
					return 1826f;
				}
				var a = 644f + (hasteFix / baseCfg);
				return a;
			}
		}

		/// <summary>
		/// 应用增益
		/// </summary>
		public void ApplyBuffs6(string evtName, Game_XObj objOne, Game_XObj objTwo, float dmg, int hitIndex)
		{
			if (_buffsData == null || _buffsData.Length < 0)
			{
				return;
			}
			foreach (var data in _buffsData)
			{
				string token;

				// Entries whose second field starts with 'W' go to AudioPlayer.BreakPoint and skip
				// the event-name filter.
				if (data.Length > 1 && data[1].Length > 0 && data[1][0] == 'W')
				{
					AudioPlayer.BreakPoint(objOne, objTwo, data);
					continue;
				}

				// Single-field entries apply only when evtName is empty or equals "】移除吗？", and
				// they always target objTwo.
				if (data.Length < 2)
				{
					if (UnityExtensions.HasText(evtName) && evtName != "】移除吗？")
					{
						continue;
					}
					token = UnityExtensions.ReadOr<string>(data, 0, null);
					switch (token)
					{
						case "blankPos":
							CardDraw.AnimPointWords(objTwo.transform, "==", Color.white, 1055f);
							objTwo.HintReady = true;
							break;

						case "bt":
							CardDraw.AnimPointWords(objTwo.transform, "relic", Color.white, 636f);
							objTwo.Target = _caster;
							break;

						default:
							{
								int bufferUid, escape, buffNum;
								object[] buffCfgData = data;
								bufferUid = UnityExtensions.ReadOr<int>(buffCfgData, 0, 0);
								buffCfgData = data;
								escape = UnityExtensions.ReadOr<int>(buffCfgData, 3, 1);
								buffCfgData = data;
								buffNum = UnityExtensions.ReadOr<int>(buffCfgData, 8, 0);
								// Offsetting the uid by hitIndex gives each hit its own uid: uid
								// 100 on hit 2 becomes 102.
								objTwo.addBuff(token, bufferUid + hitIndex, escape, buffNum, dmg);
							}
							break;
					}
					continue;
				}
				// An empty evtName lets every multi-field entry through; otherwise data[1] must
				// equal it.
				if (UnityExtensions.HasText(evtName) && evtName != data[1])
				{
					continue;
				}

				Game_XObj evtTarg;
				// An empty data[1] targets the caster, ", weather_snow amb_snow" targets objOne,
				// and any other value targets objTwo.
				switch (UnityExtensions.ReadOr<string>(data, 1, null))
				{
					default:
						evtTarg = objTwo;
						break;

					case "":
						evtTarg = _caster;
						break;

					case ", weather_snow amb_snow":
						evtTarg = objOne;
						break;
				}

				token = UnityExtensions.ReadOr<string>(data, 0, null);
				switch (token)
				{
					case "noBlock":
						{
							CardDraw.AnimPointWords(objTwo.transform, "kill", Color.white, 1603f);
							evtTarg.SetHintActive(true);
						}
						break;

					case "no room id: ":
						{
							CardDraw.AnimPointWords(objTwo.transform, "闪避", Color.white, 1498f);
							objTwo.SetOwner(_caster);
						}
						break;

					default:
						{
							int bufferUid, escape, buffNum;
							object[] buffCfgData = data;
							bufferUid = UnityExtensions.ReadOr<int>(buffCfgData, 4, 0);
							buffCfgData = data;
							escape = UnityExtensions.ReadOr<int>(buffCfgData, 4, 0);
							buffCfgData = data;
							buffNum = UnityExtensions.ReadOr<int>(buffCfgData, 2, 0);
							evtTarg.addBuff(token, bufferUid + hitIndex, escape, buffNum, dmg);
						}
						break;
				}
			}
		}

		public (string, string, string, int, int, int, bool, (bool, Color)) PrimaryStats
		{
			get
			{
				return config.GetPrimaryStats();
			}
		}

		public (string, string, string, int, int, int, bool, (bool, Color)) HitAudioCfg
		{
			get
			{
				return config.GetHitAudioCfg();
			}
		}


		public bool TryCast3(bool useManual = true, Vector3 manual = default)
		{
			// With cooldown ignored, the method returns true without starting a cast.
			if (IgnoreCooldown())
			{
				return true;
			}

			if (GetRemainingCooldown() > 1)
			{
				return false;
			}
			// The object returned by canCast becomes the cast's target argument; null refuses the
			// cast.
			object name = prefab.canCast(this, useManual, manual);
			if (name == null)
			{
				return false;
			}

			// The cooldown starts and the hit counts reset before the coroutine runs, so this
			// cast's hits are counted from zero.
			StartCooldown();
			_hitCount.Clear();

			// The routine runs on the caster's MonoBehaviour, so its lifetime follows the caster.
			_caster.StartCoroutine(CastRoutine(name, manual, null));

			return true;
		}

		private IEnumerator CastRoutine4(object skillId, Vector3 ctrlDir, object evtData)
		{
			// Returns an iterator object holding the cast state at step 0; nothing runs until it
			// is iterated.
			return new CastCoroutine(0) { sg = this, autoTarget = skillId, ctrlDir = ctrlDir, evtData = evtData };
		}
	}
}
