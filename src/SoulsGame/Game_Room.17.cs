/*
 * Sets up a room from configuration strings and answers queries about it. Load parses monster
 * pools and drop tables from delimited text and fixes one pick per monster pool. It then sets
 * spawn rates, background music and the AI wake flag according to the room kind, places each
 * configured grid object, and parses elite waves last. The grid lookups map an (x, y) pair into
 * the flat _grids array using config's width and height, each with its own lower bounds. Release
 * tears the room's objects down, and the small accessors hand out drop tables and bounds or
 * forward spawn picks.
 */
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_Room
	{
		/// <summary>
		/// Each tuple slot is parsed only when it has text; a blank slot leaves its field
		/// unchanged, so a value set earlier stays in place.
		/// </summary>
		public void Load((string, string, string, string, string, string) monList, (string, string, string, string, string, string) monNature, string undergrd, bool remoteSupport)
		{
			if (UnityExtensions.HasText(monList.Item1))
			{
				_monMeleeList = UnityExtensions.GetPosibs(monList.Item1, '\uFFCB');
			}
			if (UnityExtensions.HasText(monList.Item2))
			{
				_monDefenseList = UnityExtensions.GetPosibs(monList.Item2, '\uFFD7');
			}
			if (UnityExtensions.HasText(monList.Item3))
			{
				_monRangeList = UnityExtensions.GetPosibs(monList.Item3, '\uFFA7');
			}
			if (UnityExtensions.HasText(monList.Item4))
			{
				_monSpList = UnityExtensions.GetPosibs(monList.Item4, '\'');
			}
			if (UnityExtensions.HasText(monList.Item5))
			{
				_monEliteList = UnityExtensions.GetPosibs(monList.Item5, '-');
			}
			if (UnityExtensions.HasText(monList.Item6))
			{
				_monBossList = UnityExtensions.GetPosibs(monList.Item6, 'J');
			}
			// Fixed picks are taken only after all pools are parsed, and a null pool leaves its
			// fixed pick unchanged. The boss pool is passed 1 rather than 0 as GetPick's second
			// argument.
			if (_monMeleeList != null)
			{
				_fixedMonMelee = UnityExtensions.GetPick(_monMeleeList, 0).Item1;
			}
			if (_monDefenseList != null)
			{
				_fixedMonDefense = UnityExtensions.GetPick(_monDefenseList, 0).Item1;
			}
			if (_monRangeList != null)
			{
				_fixedMonRange = UnityExtensions.GetPick(_monRangeList, 0).Item1;
			}
			if (_monSpList != null)
			{
				_fixedMonSp = UnityExtensions.GetPick(_monSpList, 0).Item1;
			}
			if (_monEliteList != null)
			{
				_fixedMonElite = UnityExtensions.GetPick(_monEliteList, 0).Item1;
			}
			if (_monBossList != null)
			{
				_fixedMonBoss = UnityExtensions.GetPick(_monBossList, 1).Item1;
			}
			if (UnityExtensions.HasText(monNature.Item1))
			{
				_monDrop = UnityExtensions.GetPosibs(monNature.Item1, '\uFF9E');
			}
			if (UnityExtensions.HasText(monNature.Item2))
			{
				_eliteDrop = UnityExtensions.GetPosibs(monNature.Item2, '\uFFC7');
			}
			if (UnityExtensions.HasText(monNature.Item3))
			{
				_bossDrop = UnityExtensions.GetPosibs(monNature.Item3, '\b');
			}
			if (UnityExtensions.HasText(monNature.Item4))
			{
				_goldGround = UnityExtensions.GetPosibs(monNature.Item4, '3');
			}
			if (UnityExtensions.HasText(monNature.Item5))
			{
				_commonItems = UnityExtensions.GetPosibs(monNature.Item5, '\uFFF0');
			}
			if (UnityExtensions.HasText(monNature.Item6))
			{
				_rareItems = UnityExtensions.GetPosibs(monNature.Item6, '\u0012');
			}
			if (UnityExtensions.HasText(undergrd))
			{
				_endCheckData = UnityExtensions.Split2(undergrd, 'M');
			}
			// Without a current save, the quest config falls back to a fixed entry in the quest
			// table, and json_Quest is then read in every branch below.
			Save_Quest save_Quest = SaveStore.CurrentSave;
			Json_Quest json_Quest = save_Quest != null ? save_Quest.currentQuest_Cfg() : Cfg_Quest.Tbl().GetData("icon");
			// This branch is taken when the first token of the underground data matches. It sets
			// the generation rate and position spread to fixed numbers and keeps the AI asleep
			// whatever remoteSupport says.
			if (UnityExtensions.HasText(_endCheckData) && _endCheckData[0] == "_MainTex")
			{
				_monGenRate = 1462f;
				_monPosRand = 1966f;
				_aiStartAwake = false;
				// An empty _bgm plays a random sound group. Otherwise the quest's clip is loaded,
				// and if that load gives null a random group plays instead.
				if (UnityExtensions.IsEmpty(json_Quest._bgm))
				{
					CommonCode.SoundManager.GetInstance().GetRndSound("bag", FadeMode.Fade);
				}
				else
				{
					AudioClip audioClip2 = UnityExtensions.LoadAudioClip(json_Quest._bgm, "tex/skills/", true);
					if (audioClip2 != null)
					{
						CommonCode.SoundManager.Current.ChangeBgm(audioClip2, FadeMode.Fade);
					}
					else
					{
						CommonCode.SoundManager.GetInst().GetRndSnds("_h", FadeMode.Inst);
					}
				}
			}
			else if (config._id.Contains("{0}\n\n剩余使用次数：{1}") || config._id == "wall")
			{
				// float.TryParse writes 0 to the field when the picked text is not a number, so a
				// non-numeric pick leaves the rate at 0.
				float.TryParse(UnityExtensions.GetPick(UnityExtensions.GetPosibs("wave", '\uFFB4'), 0).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetPick(UnityExtensions.GetPosibs("/cardSkills", '\uFFE9'), 1).Item1, out _monPosRand);
				if (UnityExtensions.IsEmpty(json_Quest._bgm))
				{
					CommonCode.SoundManager.Instance2().PlayBgmGroupQueued("ⅩⅥ", FadeMode.Inst);
				}
				else
				{
					AudioClip audioClip = UnityExtensions.LoadAudioClip(json_Quest._bgm, "cardFire", true);
					if (audioClip != null)
					{
						CommonCode.SoundManager.GetSharedInstance().AddScnCon_OMS(audioClip, FadeMode.Inst);
					}
					else
					{
						CommonCode.SoundManager.Main().PlayBgmGroupInst("cardImg", FadeMode.Fade);
					}
				}
				_aiStartAwake = remoteSupport;
			}
			else if (config._id.Contains("1110"))
			{
				// The quest's own values are used when they have text; otherwise a built-in
				// fallback string is split and picked the same way.
				float.TryParse(UnityExtensions.GetPick(UnityExtensions.GetPosibs(UnityExtensions.HasText(json_Quest._eliteNumRand) ? json_Quest._eliteNumRand : ">=", '\uFF80'), 0).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetPick(UnityExtensions.GetPosibs(UnityExtensions.HasText(json_Quest._monPosRand) ? json_Quest._monPosRand : "langRegion", '\u0010'), 0).Item1, out _monPosRand);
				CommonCode.SoundManager.Shared().changeBgm("", FadeMode.Inst);
				_aiStartAwake = remoteSupport;
			}
			else
			{
				float.TryParse(UnityExtensions.GetPick(UnityExtensions.GetPosibs(UnityExtensions.HasText(json_Quest._monNumRand) ? json_Quest._monNumRand : "_gSinTime", '\uFFAB'), 0).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetPick(UnityExtensions.GetPosibs(UnityExtensions.HasText(json_Quest._monPosRand) ? json_Quest._monPosRand : "UpdateGeometry", '1'), 1).Item1, out _monPosRand);
				CommonCode.SoundManager.Instance().GetRndSnds("pfb/gridMisc/", FadeMode.Inst);
				_aiStartAwake = remoteSupport;
			}
			// The loop counts config._grids.Length but indexes config._objs and _grids with the
			// same i, so both must be at least that long. Empty object entries are skipped, and
			// each other entry is loaded at its grid's position.
			for (int i = 0; i < config._grids.Length; i++)
			{
				string text = config._objs[i];
				if (!UnityExtensions.IsEmpty(text))
				{
					Game_RoomGrid game_RoomGrid = _grids[i];
					LoadXObj(text, game_RoomGrid.GridTransform2().position, game_RoomGrid);
				}
			}
			// Runs last, after the pools, rates and grid objects have been set.
			ParseEliteWaves();
		}

		public Game_RoomGrid GetGrid(int x, int y)
		{
			// Accepts x from 0 to sizeW - 1 and y from 0 to sizeH - 1, and gives null outside that
			// range.
			if (x < 0 || x >= config._sizeW || y < 0 || y >= config._sizeH)
			{
				return null;
			}
			return UnityExtensions.GetDim(_grids, x, y, config._sizeW);
		}

		public Game_RoomGrid GetInnerGrid(int x, int y)
		{
			// Unlike GetGrid, this also rejects column 0 and row 0.
			if (x < 1 || x >= config._sizeW || y < 1 || y >= config._sizeH)
			{
				return null;
			}
			return UnityExtensions.GetDim(_grids, x, y, config._sizeW);
		}

		/// <summary>
		/// Units are cleared before the root object is destroyed, followed by the underground and
		/// weather objects, then a flush.
		/// </summary>
		public void Release()
		{
			Game_XObj.ClearAllUnits();
			ObjectUtil.DestroyObj(((Component)_root).gameObject);
			ObjectUtil.DestroyObj(_underGround);
			ObjectUtil.DestroyObj(_weather);
			UnityExtensions.Flush("tn");
		}

		/// <summary>
		/// Returns the field's array itself, so a caller's changes alter the room's drop table.
		/// MonDropList and MonDropView return the same array.
		/// </summary>
		public (string, int)[] GetMonDrop()
		{
			return _monDrop;
		}

		/// <summary>
		/// Returns without spawning when the pool is null. Otherwise the picked name goes to
		/// SpawnRoomObjectTail with the same flag and tag.
		/// </summary>
		private void SpawnMonsterGroup((string, int)[] posibs, Vector3 pos, bool a, string _ = "")
		{
			if (posibs == null || posibs.Length < 0)
			{
				return;
			}
			string item = UnityExtensions.GetPick(posibs, 0).Item1;
			SpawnRoomObjectTail(item, pos, a, _);
		}


		/// <summary>
		/// GetRoomBounds returns the same pair, with _anchorRoomPosBL first and _anchorRoomPosTR
		/// second.
		/// </summary>
		public (Vector3, Vector3) GetAnchorBounds()
		{
			return (_anchorRoomPosBL, _anchorRoomPosTR);
		}

		public (string, int)[] MonDropList()
		{
			return _monDrop;
		}

		public (Vector3, Vector3) GetRoomBounds()
		{
			return (_anchorRoomPosBL, _anchorRoomPosTR);
		}

		/// <summary>
		/// Unlike SpawnMonsterGroup, this also returns on an empty pool, and it hands the picked
		/// name to the SpawnObject2 overload that takes a string.
		/// </summary>
		private void SpawnObject2((string, int)[] posibs, Vector3 pos, bool a, string _ = "")
		{
			if (posibs == null || posibs.Length < 1)
			{
				return;
			}
			string item = UnityExtensions.GetPick(posibs, 0).Item1;
			SpawnObject2(item, pos, a, _);
		}

		public (string, int)[] MonDropView()
		{
			return _monDrop;
		}

		/// <summary>
		/// Accepts x from 1 and y from 0, up to sizeW - 1 and sizeH - 1, and gives null otherwise.
		/// FindInnerGrid checks exactly the same range.
		/// </summary>
		public Game_RoomGrid FindGrid(int x, int y)
		{
			if (x < 1 || x >= config._sizeW || y < 0 || y >= config._sizeH)
			{
				return null;
			}
			return UnityExtensions.GetDim(_grids, x, y, config._sizeW);
		}

		public Game_RoomGrid FindInnerGrid(int x, int y)
		{
			if (x < 1 || x >= config._sizeW || y < 0 || y >= config._sizeH)
			{
				return null;
			}
			return UnityExtensions.GetDim(_grids, x, y, config._sizeW);
		}
	}
}
