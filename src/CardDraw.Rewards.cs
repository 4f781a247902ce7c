/*
 * Hands out rewards: chest loot with a relic or ancient shards, drafts of unit and skill cards,
 * and generated hero cards. OpenChest rolls loot and then a relic whose pool depends on the boss
 * flag and on how many relics CountOwnedRelics finds in GameState packs. BuildRewardCards draws a
 * rarity per slot, forcing rarity 3 or 4 once the GameState counters AfricanChief or
 * SuperAfricanChief pass a threshold, and sends those slots to TakeRareCard or FindLeaderCard.
 * Every card, drafted or generated, is built from an id by CreateCard. The static RewardDay,
 * RareTakenToday and LeaderTakenToday values are shared by successive BuildRewardCards calls.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class CardDraw
{
	public static void OpenChest(bool isBoss)
	{
		// Chooses between the two ordinary chest tables with one random roll; a boss chest ignores
		// this and uses "chest2".
		string chestKey = (UnityExtensions.ScaleVector(0f, 1f) < 0.5f) ? "chest0" : "chest1";
		SoulsGame.Json_Quest qCfg = GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij.QuestData;
		// One more than the value drawn from _chestRandTimes, so at least one roll is granted
		// whenever that call returns zero or more.
		int lootRolls = UnityExtensions.jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(SoulsGame.Cfg_Vals.Inst._chestRandTimes) + 1;
		if (isBoss)
		{
			GrantChestLoot(qCfg, "chest2", lootRolls, -1f);
		}
		else
		{
			GrantChestLoot(qCfg, chestKey, lootRolls, -1f);
		}
		// A boss chest always gives a relic attempt, and so does any chest while the player owns
		// no relic; other chests take the elite branch below.
		if (isBoss || CountOwnedRelics() < 1)
		{
			// With no relic owned the pick comes from "relic1"; otherwise a boss draws from
			// "relic".
			string relicPool = (CountOwnedRelics() < 1) ? "relic1" : "relic";
			SoulsGame.Json_Item relic = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<SoulsGame.Json_Item>(SoulsGame.Cfg_Item.Inst.GetStackableItems(relicPool, false), 1);
			// A relic already held is not given twice; a larger shard payout is granted instead.
			if (GameState.GetPackCount(relic._id) < 1)
			{
				GameState.AddPack(relic._id, 1);
				jijiijjiiiiiiijiiiiijiiijjjjijjijjiijiijjjiijji("Got item", relic._id, 1, true);
			}
			else
			{
				int shardCount = UnityExtensions.ScaleVector(2, 7);
				GameState.AddPack("ancientShard", shardCount);
				jijiijjiiiiiiijiiiiijiiijjjjijjijjiijiijjjiijji("Got item", "ancientShard", shardCount, true);
			}
		}
		else
		{
			SoulsGame.Json_Item relic = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<SoulsGame.Json_Item>(SoulsGame.Cfg_Item.Inst.GetStackableItems("relic0", false), 1);
			// An elite chest gives its relic when the chance roll passes or fewer than two relics
			// are owned, and only if that relic is not already held; otherwise it pays a smaller
			// shard count.
			if ((UnityExtensions.ScaleVector(0f, 1f) < SoulsGame.Cfg_Vals.Inst._eliteRelicChance || CountOwnedRelics() < 2) && GameState.GetPackCount(relic._id) < 1)
			{
				GameState.AddPack(relic._id, 1);
				jijiijjiiiiiiijiiiiijiiijjjjijjijjiijiijjjiijji("Got item", relic._id, 1, true);
			}
			else
			{
				int shardCount = UnityExtensions.ScaleVector(1, 3);
				GameState.AddPack("ancientShard", shardCount);
				jijiijjiiiiiiijiiiiijiiijjjjijjijjiijiijjjiijji("Got item", "ancientShard", shardCount, true);
			}
		}
		UnityExtensions.PlaySound("openLock", -1f, 1f);
	}

	/// <summary>
	/// Counts pack keys that stay after filtering: keys that IsItemKey accepts are dropped, as are
	/// keys whose item config says not a relic. A key with no Json_Item config fails the pattern
	/// and is still counted.
	/// </summary>
	public static int CountOwnedRelics()
	{
		List<string> keys = GameState.PackKeys();
		keys.RemoveAll((string val) => ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(val) || SoulsGame.Cfg_Item.Inst.FindItem(val) is SoulsGame.Json_Item { rIsRelic: false });
		return keys.Count;
	}

	/// <summary>
	/// Draws up to count distinct skill cards from the pool for tag; each pick is removed from the
	/// pool, so when the pool runs out the loop stops and fewer cards come back.
	/// </summary>
	public static List<SoulsGame.Save_Card> DrawSkillCards(int count, string tag)
	{
		List<SoulsGame.Save_Card> cards = new List<SoulsGame.Save_Card>(count);
		List<SoulsGame.Save_Card> pool = SoulsGame.Cfg_Card.Inst.iijiijjijjjiiiijjiiiijiijijiijiiiijjiijjjiiijij(tag, false);
		for (int i = 0; i < count; i++)
		{
			if (pool.Count < 1)
			{
				break;
			}
			SoulsGame.Save_Card save_Card = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<SoulsGame.Save_Card>(pool, 0);
			// A card starts at level 0 unless the roll gives 19, in which case it takes the
			// player's current level.
			cards.Add(CreateCard(save_Card._cardSkill.id, (UnityExtensions.ScaleVector(0, 20) != 19) ? 0 : GameState.PlayerStats._lv));
			pool.Remove(save_Card);
		}
		return cards;
	}

	public static List<SoulsGame.Save_Card> BuildRewardCards(int count, bool noRare = false, bool noLegend = false)
	{
		// RareTakenToday and LeaderTakenToday persist across calls until this GameState value changes.
		// Within one value, at most one forced rare and one forced leader can pass the caps below.
		if (RewardDay != GameState.jiijjiiiijjijjiiiiiijjijjjijjiiijjijjiijijijiij)
		{
			RewardDay = GameState.jiijjiiiijjijjiiiiiijjijjjijjiiijjijjiijijijiij;
			RareTakenToday = false;
			LeaderTakenToday = false;
		}
		List<SoulsGame.Save_Card> cards = new List<SoulsGame.Save_Card>(count);
		(int, int, int, int) deckCounts = iiijjjijjjiijjijjjijjjjjijiijjiijiijiiiiijjijii(GameState.CardCollection);
		int rareCount = deckCounts.Item1;
		int legendCount = deckCounts.Item2;
		(int, int, int, int) campCounts = iiijjjijjjiijjijjjijjjjjijiijjiijiijiiiiijjijii(GameState.Camp);
		rareCount += campCounts.Item1;
		legendCount += campCounts.Item2;
		// Threshold for forcing a rare: 10 draws when none is owned; otherwise 10000 divided by
		// the rarity-3 weight, times 1.5. With 400 in that slot: 10000 / 400 = 25, times 1.5 =
		// 37.5, truncated to 37.
		int rarePity = (rareCount < 1) ? 10 : (int)(10000 / SoulsGame.Cfg_Vals.Inst._cardRareLv5[3] * 1.5f);
		// Same rule for legends, using the rarity-4 weight and a base of 50 draws when none is
		// owned.
		int legendPity = (legendCount < 1) ? 50 : (int)(10000 / SoulsGame.Cfg_Vals.Inst._cardRareLv5[4] * 1.5f);
		// One weighted unit list per tier 0 to 2, built once per call and reused for every slot.
		List<(string, int)>[] pools = new List<(string, int)>[3];
		pools[0] = GetUnitWeights(0);
		pools[1] = GetUnitWeights(1);
		pools[2] = GetUnitWeights(2);
		for (int i = 0; i < count; i++)
		{
			int rarity = UnityExtensions.jjjiijjjijjiijjjiiiijjijiiijiiijiiiijijiiijijji(SoulsGame.Cfg_Vals.Inst._cardRareLv5);
			// The rare threshold is checked first, so when both counters are over, the slot
			// becomes rarity 3 and the legend stays pending.
			if (GameState.AfricanChief > rarePity)
			{
				rarity = 3;
			}
			else if (GameState.SuperAfricanChief > legendPity)
			{
				rarity = 4;
			}
			if (noLegend || LeaderTakenToday)
			{
				rarity = UnityExtensions.ijjijjjijjiiijijiiijijiiiiijijjiiiiijjjjiiiijji(rarity, 3);
			}
			if (noRare || RareTakenToday)
			{
				rarity = UnityExtensions.ijjijjjijjiiijijiiijijiiiiijijjiiiiijjjjiiiijji(rarity, 2);
			}
			SoulsGame.Save_Card card = null;
			// The flag is set and the counter reset even when no card is found, and such a slot
			// falls through to a common pick below.
			if (rarity == 3)
			{
				card = TakeRareCard(null);
				RareTakenToday = true;
				GameState.AfricanChief = 0;
			}
			else if (rarity == 4)
			{
				card = FindLeaderCard("");
				LeaderTakenToday = true;
				GameState.SuperAfricanChief = 0;
			}
			if (card != null)
			{
				cards.Add(card);
				continue;
			}
			// pools has three entries, so the index used next has to come out in 0..2.
			rarity = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(rarity, 0, 2);
			string id = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<string>(pools[rarity], 1).Item1;
			cards.Add(CreateCard(id, 0));
			// Only common picks advance both counters. A forced slot that came back empty is reset
			// to 0 and then raised to 1 here.
			GameState.AfricanChief++;
			GameState.SuperAfricanChief++;
		}
		return cards;
	}

	/// <summary>
	/// Pairs each config object tagged "unit" plus the tier (tier 1 gives "unit1") with its
	/// GetIndex value, which serves as its draw weight in BuildRewardCards.
	/// </summary>
	public static List<(string, int)> GetUnitWeights(int tier)
	{
		List<(string, int)> weights = new List<(string, int)>(128);
		foreach (SoulsGame.Json_XObj item in SoulsGame.ObjectConfig.Inst.ijijijijjiiiiiijijjjiijjijiiijiijijjijjjjjijjji($"{"unit"}{tier}", false))
		{
			weights.Add((item._id, item.GetIndex()));
		}
		return weights;
	}

	/// <summary>
	/// Builds a random hero card from one base hero, with a random portrait and skills borrowed
	/// from two other picks. Returns null when no hero or no image is left after filtering.
	/// </summary>
	public static SoulsGame.Save_Card TakeRareCard(string tag = null)
	{
		jiijiiijijjijjijjjijiijjijiijiijjjiijjiiijiiiii filter = new jiijiiijijjijjijjjijiijjijiijiijjjiijjiiijiiiii();
		// The class word comes from the five-word list unless the roll gives 19, which leaves the
		// tag empty and allows any class.
		filter.tag = (UnityExtensions.ScaleVector(0, 20) != 19) ? UnityExtensions.RandomElement(jiijiijijijjiijjijjjjjjiijijijiiiiijiiijiiijjij, null) : "";
		SoulsGame.Save_Card save_Card2 = null;
		// Taken before the caller's tag is applied, so "classChaos" below depends only on the
		// random roll.
		bool tagWasEmpty = UnityExtensions.IsEmpty(filter.tag);
		if (UnityExtensions.HasText(tag))
		{
			filter.tag = tag;
		}
		List<SoulsGame.Json_XObj> heroes = ((!UnityExtensions.IsEmpty(filter.tag)) ? SoulsGame.ObjectConfig.Inst.ijijijijjiiiiiijijjjiijjijiiijiijijjijjjjjijjji("hero " + filter.tag, true) : SoulsGame.ObjectConfig.Inst.ijijijijjiiiiiijijjjiijjijiiijiijijjijjjjjijjji("hero", false));
		heroes.RemoveAll((SoulsGame.Json_XObj val) => val._tag.Contains("copyOff") || val._tag.Contains("leader"));
		List<string> images = new List<string>(SoulsGame.Cfg_Vals.Inst._randCharImg);
		// Each image entry holds space-separated fields: the first is the class word or words,
		// checked by qc, and the second and third are the unit and card images.
		images.RemoveAll(filter.qc);
		if (heroes.Count > 0 && images.Count > 0)
		{
			save_Card2 = CreateCard(UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<SoulsGame.Json_XObj>(heroes, 1)._id, 0);
			save_Card2._name = ConstantStrings.jiiijijjjijjijjiijiiiiijiiiijjjijjiijijijjijjii(true);
			string[] imgParts = UnityExtensions.SplitTrimmed(UnityExtensions.RandomElement(images, null), ' ');
			save_Card2._img = imgParts[1];
			save_Card2._cardImg = imgParts[2];
			SoulsGame.Json_XObj rObjCfg = save_Card2.rObjCfg;
			save_Card2._customObjCfg = UnityExtensions.ijjjijijjiijjjijjjiiijijjjijjijjjjiiiijiijjijji<SoulsGame.Json_XObj>(rObjCfg);
			// A unique tick-based suffix on the base id keeps each generated config's id distinct
			// from its base and from other generated ones.
			save_Card2._customObjCfg._id = $"{rObjCfg._id}+{jjjjijiiijiiiiiijijjjjjijjjjjiijiijiijiiijijiii()}";
			save_Card2._customObjCfg._img = imgParts[1];
			save_Card2._customObjCfg._cardImg = imgParts[2];
			save_Card2._customObjCfg._tag += " rand";
			save_Card2._skillLv = null;
			// Keeps the base hero's first skill and empties the other two slots, which are filled
			// from the donor heroes below.
			save_Card2._customObjCfg._skills = new SoulsGame.Json_XObjSkill[3] { save_Card2._customObjCfg._skills[0], null, null };
			SoulsGame.Json_XObj json_XObj = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<SoulsGame.Json_XObj>(heroes, 1);
			SoulsGame.Json_XObj json_XObj2 = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<SoulsGame.Json_XObj>(heroes, 1);
			UnityExtensions.jijjjijijiiijijijjiiiijijiiiiijjijjjijiiiijjjji("copy " + json_XObj._id + " / " + json_XObj2._id, default(Color), "");
			// Donor heroes must have at least four skills, since slot 1 takes their skill 3 or
			// skill 1 at random; slot 2 takes the second donor's skill 2.
			save_Card2._customObjCfg._skills[1] = ((UnityExtensions.ScaleVector(0, 2) != 1) ? UnityExtensions.ijjjijijjiijjjijjjiiijijjjijjijjjjiiiijiijjijji<SoulsGame.Json_XObjSkill>(json_XObj._skills[3]) : UnityExtensions.ijjjijijjiijjjijjjiiijijjjijjijjjjiiiijiijjijji<SoulsGame.Json_XObjSkill>(json_XObj._skills[1]));
			save_Card2._customObjCfg._skills[2] = UnityExtensions.ijjjijijjiijjjijjjiiijijjjijjijjjjiiiijiijjijji<SoulsGame.Json_XObjSkill>(json_XObj2._skills[2]);
			// The borrowed skills are renamed to the slot names the card expects.
			save_Card2._customObjCfg._skills[1].id = "skill_1";
			save_Card2._customObjCfg._skills[2].id = "skill_2";
			save_Card2._customObjCfg._campSkillCmd = "";
			save_Card2._customObjCfg._campSkillDesc = "";
			save_Card2._customObjCfg._campSkillFail = "";
			// Tags are checked in this order, so a hero tagged both "melee" and "guard" becomes
			// "classMelee".
			if (save_Card2._customObjCfg._tag.Contains("melee"))
			{
				save_Card2._customObjCfg._trueName = "classMelee";
			}
			else if (save_Card2._customObjCfg._tag.Contains("guard"))
			{
				save_Card2._customObjCfg._trueName = "classGuard";
			}
			else if (save_Card2._customObjCfg._tag.Contains("range"))
			{
				save_Card2._customObjCfg._trueName = "classRange";
			}
			else if (save_Card2._customObjCfg._tag.Contains("aoe"))
			{
				save_Card2._customObjCfg._trueName = "classMage";
			}
			else if (save_Card2._customObjCfg._tag.Contains("assist"))
			{
				save_Card2._customObjCfg._trueName = "classAssist";
			}
			else if (tagWasEmpty)
			{
				save_Card2._customObjCfg._trueName = "classChaos";
			}
			else
			{
				save_Card2._customObjCfg._trueName = "";
			}
			string snd = save_Card2._customObjCfg._snd;
			// Replaces the text before the first '|' with a new random value, for example "x|hit"
			// becomes "<value>|hit"; a sound with no bar gets the value and a bar in front.
			int barIndex = snd.IndexOf('|');
			if (barIndex != -1)
			{
				float sndHead = UnityExtensions.ScaleVector(0.06f);
				save_Card2._customObjCfg._snd = sndHead + "|" + snd.Substring(barIndex + 1);
			}
			else
			{
				float sndHead = UnityExtensions.ScaleVector(0.06f);
				save_Card2._customObjCfg._snd = sndHead + "|" + snd;
			}
		}
		return save_Card2;
	}

	/// <summary>
	/// Picks a random hero that is not tagged "leader" or "hide" and matches no card held. Returns
	/// null when none is left, and the caller then falls back to a common draw.
	/// </summary>
	public static SoulsGame.Save_Card FindLeaderCard(string tag = "")
	{
		SoulsGame.Save_Card result = null;
		List<SoulsGame.Json_XObj> list = ((!UnityExtensions.IsEmpty(tag)) ? SoulsGame.ObjectConfig.Inst.ijijijijjiiiiiijijjjiijjijiiijiijijjijjjjjijjji("hero " + tag, false) : SoulsGame.ObjectConfig.Inst.ijijijijjiiiiiijijjjiijjijiiijiijijjijjjjjijjji("hero", false));
		list.RemoveAll(delegate(SoulsGame.Json_XObj val)
		{
			if (val._tag.Contains("leader"))
			{
				return true;
			}
			if (val._tag.Contains("hide"))
			{
				return true;
			}
			foreach (SoulsGame.Save_Card item in GameState.CardCollection)
			{
				// Skill cards in the collection are skipped; config matches are by reference, not
				// by id.
				if (!item.rIsSkillCard && (object)item.rObjCfg == val)
				{
					return true;
				}
			}
			foreach (SoulsGame.Save_Card item2 in GameState.Graveyard)
			{
				if ((object)item2.rObjCfg == val)
				{
					return true;
				}
			}
			foreach (SoulsGame.Save_Card item3 in GameState.Camp)
			{
				if ((object)item3.rObjCfg == val)
				{
					return true;
				}
			}
			return false;
		});
		if (list.Count > 0)
		{
			result = CreateCard(UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<SoulsGame.Json_XObj>(list, 1)._id, 0);
		}
		return result;
	}

	/// <summary>
	/// Resolves id first as an object config, building a new card at full health, then as a card
	/// config, whose result has any custom object config cleared. Logs the id in red and returns
	/// null when neither lookup finds it.
	/// </summary>
	public static SoulsGame.Save_Card CreateCard(string id, int level = 0)
	{
		SoulsGame.Json_XObj json_XObj = SoulsGame.ObjectConfig.Inst.ijjijjijiijjjjijiiijjjjjjiiiiiiiiiiijiiiijijiji(id);
		if (json_XObj != null)
		{
			SoulsGame.Save_Card card = new SoulsGame.Save_Card
			{
				_name = json_XObj.rName,
				_objTypeId = id,
				_img = json_XObj._img,
				_cardImg = json_XObj._cardImg,
				_cardBg = json_XObj._cardBg,
				_lv = level,
				_hpRate = 1f,
				_weight = json_XObj._weight
			};
			// Starting skill levels are set only when the config lists some, so an empty entry
			// leaves the card's default.
			if (UnityExtensions.HasText(json_XObj._initSkills))
			{
				card._skillLv = json_XObj._initSkills;
			}
			return card;
		}
		SoulsGame.Save_Card save_Card = SoulsGame.Cfg_Card.Inst.iiiiiiiijjijijiijijijjiijjiiijjijjjijjijijijiii(id);
		if (save_Card != null)
		{
			SoulsGame.Save_Card save_Card2 = UnityExtensions.ijjjijijjiijjjijjjiiijijjjijjijjjjiiiijiijjijji<SoulsGame.Save_Card>(save_Card);
			save_Card2._customObjCfg = null;
			return save_Card2;
		}
		UnityExtensions.jijjjijijiiijijijjiiiijijiiiiijjijjjijiiiijjjji(id, Color.red, "no card id : ");
		return null;
	}

	static void jijiijjiiiiiiijiiiiijiiijjjjijjijjiijiijjjiijji(string titleKey, string itemId, int count, bool showDetail = true)
	{
		ShowReward(titleKey, itemId, count, showDetail);
	}

	public static (int, int, int, int) iiijjjijjjiijjijjjijjjjjijiijjiijiijiiiiijjijii(List<SoulsGame.Save_Card> cards)
	{
		return CountCards(cards);
	}

	public static bool ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(string key)
	{
		return IsItemKey(key);
	}

	static long jjjjijiiijiiiiiijijjjjjijjjjjiijiijiijiiijijiii()
	{
		return NextUniqueTicks();
	}

	public static bool ijijjiiiijjiijjijijijjjjjiijijjjijjijjiijjjiiji(string key)
	{
		return TryShowGuide(key);
	}

	/// <summary>
	/// Always reports success once the event is registered.
	/// </summary>
	public static bool jiiiijiijiijjijjijiijjijiiiiiiiiiijiijijjjjiijj(string key, System.Action onEnd)
	{
		RegisterEvent(key, onEnd);
		return true;
	}

	/// <summary>
	/// Class words used for random hero cards; the trueName branches in TakeRareCard check the same
	/// five words.
	/// </summary>
	static readonly string[] jiijiijijijjiijjijjjjjjiijijijiiiiijiiijiiijjij = { "melee", "guard", "range", "aoe", "assist" };

	/// <summary>
	/// Holds the tag chosen in TakeRareCard; qc is its RemoveAll predicate for the image list.
	/// </summary>
	sealed class jiijiiijijjijjijjjijiijjijiijiijjjiijjiiijiiiii
	{
		public string tag;

		// An empty tag keeps every image; otherwise an image whose class word differs goes.
		public bool qc(string img)
		{
			return UnityExtensions.HasText(tag) && !UnityExtensions.ContainsAnyToken(UnityExtensions.SubstringBefore(img, ' '), tag);
		}
	}
}
