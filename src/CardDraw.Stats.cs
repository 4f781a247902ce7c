/*
 * Gathers extension helpers for reward popups, effect spawning, display strings, quest creation
 * and stat totals. Stats are resolved by CalcStat. It sums an additive part and a multiplier from
 * the "tn" and "bt" stores in SharedRunner, looked up by instance, id, each tag, then the bare
 * key. The final value is (base + additive) * multiplier. Team totals walk
 * GameState.CardCollection, Camp and CampUnits in turn.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using JsonFx.Json;
using SoulsGame;
using UnityEngine;
using UnityEngine.UI;

public static partial class CardDraw
{
	/// <summary>
	/// Uses the title text as given, while the other overload localizes its key first. Both fetch
	/// the reward panel from SharedRunner and pass init a tuple carrying the payload and the detail
	/// flag.
	/// </summary>
	public static void ShowReward(this string title, SoulsGame.Save_Card card, bool showDetail = true)
	{ SoulsGame.Ui_Reward reward = SharedRunner.GetOrCreate(SoulsGame.Cfg_BasePfb.Inst.ActiveUi._reward.loaded).GetComponent<SoulsGame.Ui_Reward>();
		reward.SetTitle(title);
		reward.init(new ValueTuple<SoulsGame.Save_Card, bool>(card, showDetail)); }
	
	public static void ShowReward(this string titleKey, string itemId, int count, bool showDetail = true)
	{ SoulsGame.Ui_Reward reward = SharedRunner.GetOrCreate(SoulsGame.Cfg_BasePfb.Inst.ActiveUi._reward.loaded).GetComponent<SoulsGame.Ui_Reward>();
		reward.SetTitle(UnityExtensions.Localize(titleKey));
		reward.init(new ValueTuple<string, int, bool>(itemId, count, showDetail)); }
	
	/// <summary>
	/// Item1 of the config tuple is the prefab name under "pfb/fx/"; the other fields are not read
	/// here. Returns null when no prefab loads, and also when the instance has no Game_Fx
	/// component.
	/// </summary>
	public static SoulsGame.Game_Fx SpawnFx(this ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> fxConfig, Vector3 position)
	{ GameObject prefab = UnityExtensions.LoadResource<GameObject>(fxConfig.Item1, "pfb/fx/", false);
		if (prefab == null)
		{ return null; }
		
		GameObject instance = UnityEngine.Object.Instantiate<GameObject>(prefab, position, Quaternion.identity);
		// Copies the prefab's own local rotation onto the instance, replacing the identity
		// rotation passed to Instantiate.
		instance.transform.localEulerAngles = prefab.transform.localEulerAngles;
		return instance.GetComponent<SoulsGame.Game_Fx>(); }
	
	public static SoulsGame.Game_Fx SpawnFx(this ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> fxConfig, Transform parent)
	{ GameObject prefab = UnityExtensions.LoadResource<GameObject>(fxConfig.Item1, "pfb/fx/", false);
		if (prefab == null)
		{ return null; }
		
		// Same load and rotation copy as the position overload, but the instance is parented to
		// the given transform.
		GameObject instance = UnityEngine.Object.Instantiate<GameObject>(prefab, parent);
		instance.transform.localEulerAngles = prefab.transform.localEulerAngles;
		return instance.GetComponent<SoulsGame.Game_Fx>(); }
	
	/// <summary>
	/// The result is offset by one: 0 gives an empty string, 1 gives Ⅱ, and 18 gives ⅩⅨ. Every
	/// value from 19 up, and every negative value, falls to the default ⅩⅩ.
	/// </summary>
	public static string ToRomanNumeral(this int level)
	{ switch (level)
		{ case 0:
				return "";
			
			case 1:
				return "Ⅱ";
			
			case 2:
				return "Ⅲ";
			
			case 3:
				return "Ⅳ";
			
			case 4:
				return "Ⅴ";
			
			case 5:
				return "Ⅵ";
			
			case 6:
				return "Ⅶ";
			
			case 7:
				return "Ⅷ";
			
			case 8:
				return "Ⅸ";
			
			case 9:
				return "Ⅹ";
			
			case 10:
				return "ⅩⅠ";
			
			case 11:
				return "ⅩⅡ";
			
			case 12:
				return "ⅩⅢ";
			
			case 13:
				return "ⅩⅣ";
			
			case 14:
				return "ⅩⅤ";
			
			case 15:
				return "ⅩⅥ";
			
			case 16:
				return "ⅩⅦ";
			
			case 17:
				return "ⅩⅧ";
			
			case 18:
				return "ⅩⅨ";
			
			default:
				return "ⅩⅩ"; } }
	
	public static string GetLocalizedName(this ModType modType)
	{ return UnityExtensions.Localize(modType.ToString()); }
	
	/// <summary>
	/// Only qualities 0 and 1 return text; every other value returns an empty string.
	/// </summary>
	public static string GetQualityName(this int quality)
	{ switch (quality)
		{ case 0:
				return "简陋的";
			
			case 1:
				return "普通的";
			
			case 2:
				return "";
			
			case 3:
				return "";
			
			default:
				return ""; } }
	
	public static void RandomizeSpriteVariant(this tk2dSprite sprite, int variantCount = 4)
	{ int variant = UnityExtensions.ScaleVector(0, variantCount);
		string spriteName = sprite.CurrentSprite.name;
		
		if (variant > 0)
		{ spriteName = string.Format("{0}{1}", spriteName, variant); }
		
		// The sprite is changed only when the lookup returns a nonzero id; otherwise it keeps its
		// current frame.
		if (sprite.GetSpriteIdByName(spriteName) != 0)
		{ sprite.SetSprite(spriteName); } }
	
	/// <summary>
	/// Reads a space-separated list: name, extra name, anchor, count, repeat, sorting order, loop
	/// flag, a second flag and a color string. Missing fields take defaults. For example "spark"
	/// yields ("spark", "", "O", 1, 1, 24, false, (false, color of "#ffffffff")).
	/// </summary>
	public static ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> ParseFxConfig(this string config)
	{ string[] parts = UnityExtensions.SplitTrimmed(config, ' ');
		string fxName = UnityExtensions.ReadOr<string>(parts, 0, "");
		string extraName = UnityExtensions.ReadOr<string>(parts, 1, "");
		string anchor = UnityExtensions.ReadOr<string>(parts, 2, "O");
		object[] boxedParts = parts;
		int count = UnityExtensions.ReadOr<int>(boxedParts, 3, 1);
		
		boxedParts = parts;
		int repeat = UnityExtensions.ReadOr<int>(boxedParts, 4, 1);
		
		boxedParts = parts;
		int sortingOrder = UnityExtensions.ReadOr<int>(boxedParts, 5, 24);
		
		boxedParts = parts;
		bool loop = UnityExtensions.ReadOr<bool>(boxedParts, 6, false);
		
		boxedParts = parts;
		return (new ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>>(fxName, extraName, anchor, count, repeat, sortingOrder, loop, (new ValueTuple<bool, Color>(UnityExtensions.ReadOr<bool>(boxedParts, 7, false), UnityExtensions.ToColor(UnityExtensions.ReadOr<string>(parts, 8, "#ffffffff")))))); }
	
	/// <summary>
	/// Sums GetCardValue over the three lists with no null check. A card present in more than one
	/// list is counted once per list.
	/// </summary>
	public static int GetTotalCardValue()
	{ int total = 0;
		
		foreach (SoulsGame.Save_Card collectionCard in GameState.CardCollection)
		{ total += collectionCard.GetCardValue(); }
		
		foreach (SoulsGame.Save_Card campCard in GameState.Camp)
		{ total += campCard.GetCardValue(); }
		
		foreach (SoulsGame.Save_Card unitCard in GameState.CampUnits)
		{ total += unitCard.GetCardValue(); }
		
		return total; }
	
	/// <summary>
	/// The team's upkeep (开支): the gold entries of each unit card's cost at its level, across
	/// collection, camp and camp units. Skill cards and cards without a cost add nothing.
	/// </summary>
	public static int GetSalary()
	{ int total = 0;
		foreach (List<SoulsGame.Save_Card> cards in new[] { GameState.CardCollection, GameState.Camp, GameState.CampUnits })
		{ foreach (SoulsGame.Save_Card card in cards)
			{ if (card == null || card.rIsSkillCard)
				{ continue; }
				// Cost is looked up at the card's current level. Several gold entries in one cost
				// are all summed, so [(gold, 5), (gold, 3)] adds 8.
				CommonCode.KeyValI[] cost = card.rCost(card._lv);
				if (cost == null)
				{ continue; }
				foreach (CommonCode.KeyValI entry in cost)
				{ if (entry._key == SoulsGame.Cfg_Item._idGold)
					{ total += entry._val; } } } }
		
		return total; }
	
	public static SoulsGame.Save_Quest CreateMainQuest()
	{ SoulsGame.Json_Quest quest = null;
		// Starts from every quest tagged "main", then drops those whose _condition fails
		// CheckCmds. Returns null when nothing is left.
		List<SoulsGame.Json_Quest> candidates = SoulsGame.Cfg_Quest.Inst.GetQuestsByTag("main", false);
		
		candidates.RemoveAll(new Predicate<SoulsGame.Json_Quest>((SoulsGame.Json_Quest val) =>
		{
			if (!AudioPlayer.CheckCmds(val._condition, true))
			{ return true; }
			return false; }));
		
		if (candidates.Count > 0)
		{ quest = UnityExtensions.PickWeighted<SoulsGame.Json_Quest>(candidates, 1); }
		
		if (quest == null)
		{ return null; }
		
		return ToSaveQuest(quest); }
	
	/// <summary>
	/// Builds a saved quest from its template. It stamps the current day and picks one dungeon from
	/// the comma-separated _dungeon list. It expands the reward list into concrete item strings.
	/// </summary>
	public static SoulsGame.Save_Quest ToSaveQuest(this SoulsGame.Json_Quest questData)
	{ SoulsGame.Save_Quest saveQuest = new SoulsGame.Save_Quest();
		saveQuest._id = questData._id;
		saveQuest._name = questData._name;
		saveQuest._desc = questData._desc;
		saveQuest._tag = questData._tag;
		saveQuest._startDay = GameState.DaysPast;
		saveQuest._dungeon = UnityExtensions.RandomElement<string>(UnityExtensions.SplitTrimmed(questData._dungeon, ','), null);
		
		// Each Replace call fetches its own name and fills every occurrence of that placeholder.
		// So "<name>" and "<nameF>" can get different names, while repeated uses of one
		// placeholder match.
		saveQuest._desc = saveQuest._desc.Replace("<name>", ConstantStrings.GetRandomLastName(true));
		saveQuest._desc = saveQuest._desc.Replace("<nameF>", ConstantStrings.GetRandomLastName(true));
		
		// Each reward entry reads "id min max", separated by spaces. An id that matches no item is
		// used as a filter for stackable items. The id "rand" means no filter, and one item is
		// then picked from the result.
		foreach (string rewardEntry in UnityExtensions.SplitTrimmed(questData._reward, ','))
		{ string[] fields = UnityExtensions.SplitTrimmed(rewardEntry, ' ');
			SoulsGame.Json_Item item = SoulsGame.Cfg_Item.Inst.FindItem(fields[0]);
			
			if (item == null)
			{ item = UnityExtensions.PickWeighted<SoulsGame.Json_Item>(SoulsGame.Cfg_Item.Inst.GetStackableItems(fields[0] == "rand" ? "" : fields[0], false), 0); }
			
			if (item != null)
			{ if (item.rIsEquip)
				{ string equipReward = BuildItemKey(item._id, 0, null, 0.65f, null);
					saveQuest._reward.Add(equipReward); }
				else
				{ int minAmount;
					int maxAmount;
					int amount;
					object[] boxedFields = fields;
					minAmount = UnityExtensions.ReadOr<int>(boxedFields, 1, 1);
					boxedFields = fields;
					// Max defaults to min, so "herb 3" behaves like "herb 3 3". The amount is then
					// floored at 1.
					maxAmount = UnityExtensions.ReadOr<int>(boxedFields, 2, minAmount);
					amount = UnityExtensions.Max(UnityExtensions.ScaleVector(minAmount, maxAmount + 1), 1);
					saveQuest._reward.Add(string.Format("{0} {1}", item._id, amount)); } } }
		
		SoulsGame.Cfg_Dungeon.Inst.Get(saveQuest._dungeon);
		saveQuest._check = questData._check;
		saveQuest._cmdEnd = questData._cmdEnd;
		saveQuest._cmdFail = questData._cmdFail;
		return saveQuest; }
	
	/// <summary>
	/// Returns only the additive part, truncated toward zero by the cast; the multiplier is
	/// ignored.
	/// </summary>
	public static int GetStatBonus(this SoulsGame.Save_Card card, string statKey)
	{ return (int)CalcStat(card, statKey).Item1; }
	
	/// <summary>
	/// Each lookup adds its pair into a running (additive, multiplier) total that starts at (0, 1).
	/// Keys are the stat name joined directly to the card's hash code, to the skill id, to each
	/// skill tag, and then the bare stat name. Every key is read from "tn" and then from "bt".
	/// </summary>
	private static ValueTuple<float, float> CalcStat(this SoulsGame.Save_Card card, string statKey)
	{ string key = statKey;
		ValueTuple<float, float> result = new ValueTuple<float, float>(0f, 1f);
		string[] tags = UnityExtensions.SplitTrimmed(card._cardSkill.tag, ' ');
		ValueTuple<float, float> modifier = SharedRunner.GetValue("tn", string.Format("{0}{1}", key, card.GetHashCode()));
		
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		modifier = SharedRunner.GetValue("tn", key + card._cardSkill.id);
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		
		foreach (string tag in tags)
		{ modifier = SharedRunner.GetValue("tn", key + tag);
			result.Item1 += modifier.Item1;
			result.Item2 += modifier.Item2; }
		
		modifier = SharedRunner.GetValue("tn", key);
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		modifier = SharedRunner.GetValue("bt", string.Format("{0}{1}", key, card.GetHashCode()));
		
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		modifier = SharedRunner.GetValue("bt", key + card._cardSkill.id);
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		
		foreach (string tag in tags)
		{ modifier = SharedRunner.GetValue("bt", key + tag);
			result.Item1 += modifier.Item1;
			result.Item2 += modifier.Item2; }
		
		modifier = SharedRunner.GetValue("bt", key);
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		return result; }
	
	public static float CalcStat(this SoulsGame.Save_Card card, SkillParam param, float baseValue)
	{ float value = UnityExtensions.GetModValue<SkillParam>(card._cardSkill.GetCmdAndData(card._lv).Item1, param, baseValue);
		ValueTuple<float, float> modifier = CalcStat(card, param);
		
		return (value + modifier.Item1) * modifier.Item2; }
	
	public static ValueTuple<float, float> CalcStat(this SoulsGame.Save_Card card, SkillParam param)
	{ string key = param.ToString();
		return CalcStat(card, key); }
	
	public static float CalcStat(this SoulsGame.Game_XObj obj, ModType modType, float baseValue)
	{ // No unit, as for a skill cast without a caster, adds nothing to the base value.
		if (obj is null) return baseValue;
		float value = UnityExtensions.GetModValue<ModType>(obj.ExtraData, modType, baseValue);
		ValueTuple<float, float> modifier = CalcStat(obj, modType);
		return (value + modifier.Item1) * modifier.Item2; }
	
	/// <summary>
	/// Same accumulation as the card version, but each key is prefixed with the object's side as
	/// "0_" or "1_". Tag keys use the form "side_tag:stat" rather than stat followed by tag.
	/// </summary>
	public static ValueTuple<float, float> CalcStat(this SoulsGame.Game_XObj obj, ModType modType)
	{ string key = modType.ToString();
		ValueTuple<float, float> result = new ValueTuple<float, float>(0f, 1f);
		string[] tags = UnityExtensions.SplitTrimmed(obj.ObjData._tag, ' ');
		// Side 0 is chosen when the object's layer equals reservedSeed; any other layer gives side
		// 1.
		int side = obj.gameObject.layer == reservedSeed ? 0 : 1;
		// When the object has a Target, per-instance entries are keyed by the target's hash, so
		// the object reads bonuses stored under that target.
		int ownerHash = obj.Target != null ? obj.Target.GetHashCode() : obj.GetHashCode();
		ValueTuple<float, float> modifier = SharedRunner.GetValue("tn", string.Format("{0}_{1}{2}", side, key, ownerHash));
		
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		modifier = SharedRunner.GetValue("tn", string.Format("{0}_{1}{2}", side, key, obj.ObjData._id));
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		
		foreach (string tag in tags)
		{ modifier = SharedRunner.GetValue("tn", string.Format("{0}_{1}:{2}", side, tag, key));
			result.Item1 += modifier.Item1;
			result.Item2 += modifier.Item2; }
		
		modifier = SharedRunner.GetValue("tn", string.Format("{0}_{1}", side, key));
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		modifier = SharedRunner.GetValue("bt", string.Format("{0}_{1}{2}", side, key, ownerHash));
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		modifier = SharedRunner.GetValue("bt", string.Format("{0}_{1}{2}", side, key, obj.ObjData._id));
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		
		foreach (string tag in tags)
		{ modifier = SharedRunner.GetValue("bt", string.Format("{0}_{1}:{2}", side, tag, key));
			result.Item1 += modifier.Item1;
			result.Item2 += modifier.Item2; }
		
		modifier = SharedRunner.GetValue("bt", string.Format("{0}_{1}", side, key));
		result.Item1 += modifier.Item1;
		result.Item2 += modifier.Item2;
		return result; } }
