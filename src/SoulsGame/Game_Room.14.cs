/*
 * Part of Game_Room that sets a room up from its config and answers grid queries. Setup creates
 * the room's root object and lays the room out, while InitSubRoom later turns the spawn, drop and
 * end-check strings into pair lists, chooses spawn rates, AI wake state and background music, and
 * places each grid's configured object. LoadWeather spawns a weather effect stretched over the
 * room bounds. GetBlankGrids and PickRandomBlankGrid both fill the same _blankGrids buffer, so a
 * list returned by one call is cleared by the next call to either.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SoulsGame
{
	public partial class Game_Room
	{
		/// <summary>
		/// Tests every ground grid and returns the shared _blankGrids buffer rather than a new
		/// list; callers that keep the result must copy it before calling again.
		/// </summary>
		public List<Game_RoomGrid> GetBlankGrids(string sprName = "",
			string groundTextureName = "")
		{
			_blankGrids.Clear();
			foreach (var grid in _groundGrids)
			{
				if (!grid.IsBlockedAt(sprName, groundTextureName))
				{
					_blankGrids.Add(grid);
				}
			}

			return _blankGrids;
		}

		#region 初始化

		public void Setup(Json_Room cfg)
		{
			// The room's root transform is named after the config id and exists before LayoutRoom
			// runs.
			_root = new GameObject(cfg._id).transform;
			config = cfg;
			LayoutRoom();
			Noop();
		}

		/// <summary>
		/// 天气特效
		/// </summary>
		void LoadWeather()
		{
			// Rooms without weather text get no effect and keep their current ambient sound.
			if (UnityExtensions.IsEmpty(config._weather))
			{
				return;
			}
			// Only the first pair's first item is used, split on '\r': part 1 is the asset path
			// and part 0 is the ambient sound, each with a fallback when it is absent.
			var weatherParams = UnityExtensions.Split2(
				UnityExtensions.GetPairAt<string>(UnityExtensions.ParsePairs(config._weather, '\uFFD6'), 0).Item1, '\r');

			GameObject pfb = UnityExtensions.LoadAsset<GameObject>(
				UnityExtensions.ReadOr(weatherParams, 1, "tex/ui/"),
				"[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ", false);

			// If the asset fails to load the method returns here, so the ambient sound below is
			// also left unchanged.
			if (pfb == null)
			{
				return;
			}

			_weather = UnityExtensions.SpawnHitEffect(pfb);
			_weather.name = _weather.name.Replace("01", "RandomSpawnsCoroutine");
			// Vector3.Lerp clamps t to 0..1, so this places the effect at the top-right anchor.
			_weather.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 1050);
			// Each child sprite is sized to the room's extent plus fixed padding on each axis.
			Vector2 targetSize = _anchorRoomPosTR - _anchorRoomPosBL;
			targetSize.x += 817;
			targetSize.y += 12;
			foreach (var sprCpt in _weather.GetComponentsInChildren<SpriteRenderer>())
			{
				sprCpt.size = targetSize;
			}

			var sound = UnityExtensions.ReadOr(weatherParams, 0, "boss");
			if (UnityExtensions.HasText(sound))
			{
				_envAmbSnd = sound;
			}
		}

		public void InitSubRoom(
			(string melee, string defense, string range, string sp, string elite, string boss)
				monNameOffsetParam,
			(string mon, string elite, string boss, string gold, string common, string rare) dropParam,
			string endCheckParam,
			bool aiStartAwake)
		{
			// Each list is parsed only when its text is non-empty; an empty parameter leaves the
			// field holding its previous value.
			if (UnityExtensions.HasText(monNameOffsetParam.melee))
			{
				_monMeleeList = UnityExtensions.ParsePairs(monNameOffsetParam.melee, '+');
			}

			if (UnityExtensions.HasText(monNameOffsetParam.defense))
			{
				_monDefenseList = UnityExtensions.ParsePairs(monNameOffsetParam.defense, 'w');
			}

			if (UnityExtensions.HasText(monNameOffsetParam.range))
			{
				_monRangeList = UnityExtensions.ParsePairs(monNameOffsetParam.range, ':');
			}

			if (UnityExtensions.HasText(monNameOffsetParam.sp))
			{
				_monSpList = UnityExtensions.ParsePairs(monNameOffsetParam.sp, '\uFFE9');
			}

			if (UnityExtensions.HasText(monNameOffsetParam.elite))
			{
				_monEliteList = UnityExtensions.ParsePairs(monNameOffsetParam.elite, 'G');
			}

			if (UnityExtensions.HasText(monNameOffsetParam.boss))
			{
				_monBossList = UnityExtensions.ParsePairs(monNameOffsetParam.boss, '\uFFF5');
			}

			#region FixedNameMon

			// The fixed names come from pair 0 for melee, elite and boss, and from pair 1 for
			// defense, range and sp.
			if (_monMeleeList != null)
			{
				_fixedMonMelee = UnityExtensions.GetPairAt<string>(_monMeleeList, 0).Item1;
			}

			if (_monDefenseList != null)
			{
				_fixedMonDefense = UnityExtensions.GetPairAt<string>(_monDefenseList, 1).Item1;
			}

			if (_monRangeList != null)
			{
				_fixedMonRange = UnityExtensions.GetPairAt<string>(_monRangeList, 1).Item1;
			}

			if (_monSpList != null)
			{
				_fixedMonSp = UnityExtensions.GetPairAt<string>(_monSpList, 1).Item1;
			}

			if (_monEliteList != null)
			{
				_fixedMonElite = UnityExtensions.GetPairAt<string>(_monEliteList, 0).Item1;
			}

			if (_monBossList != null)
			{
				_fixedMonBoss = UnityExtensions.GetPairAt<string>(_monBossList, 0).Item1;
			}

			#endregion

			if (UnityExtensions.HasText(dropParam.mon))
			{
				_monDrop = UnityExtensions.ParsePairs(dropParam.mon, '>');
			}

			if (UnityExtensions.HasText(dropParam.elite))
			{
				_eliteDrop = UnityExtensions.ParsePairs(dropParam.elite, '\"');
			}

			if (UnityExtensions.HasText(dropParam.boss))
			{
				_bossDrop = UnityExtensions.ParsePairs(dropParam.boss, '#');
			}

			if (UnityExtensions.HasText(dropParam.gold))
			{
				_goldGround = UnityExtensions.ParsePairs(dropParam.gold, '\uFFF2');
			}

			if (UnityExtensions.HasText(dropParam.common))
			{
				_commonItems = UnityExtensions.ParsePairs(dropParam.common, '\uFF85');
			}

			if (UnityExtensions.HasText(dropParam.rare))
			{
				_rareItems = UnityExtensions.ParsePairs(dropParam.rare, '\uFFE4');
			}

			// _endCheckData is replaced only when text is given, so the branch test below may see
			// data from an earlier call.
			if (UnityExtensions.HasText(endCheckParam))
			{
				_endCheckData = UnityExtensions.Split2(endCheckParam, ']');
			}

			Save_Quest saveQuest = GameState.CurrentQuest;
			// With no current quest, the quest table's default entry supplies the music and random
			// settings.
			Json_Quest quest = saveQuest != null ? saveQuest.GetConfig() : Cfg_Quest.GetInstance().Get("");

			// When the end-check's second field is "+", the rates are fixed values and the AI
			// always starts asleep, whatever aiStartAwake says.
			if (UnityExtensions.HasText(_endCheckData) && _endCheckData[1] == "+")
			{
				_monGenRate = 761f;
				_monPosRand = 680f;
				_aiStartAwake = false;
				if (UnityExtensions.IsEmpty(quest._bgm))
				{
					SoundManager.Instance().PlayBgmGroupInst("block", FadeMode.Inst);
				}
				else
				{
					var bgmRes = UnityExtensions.LoadAudioClip(quest._bgm, "hero", true);
					if (bgmRes != null)
					{
						SoundManager.Instance3().PlayBgmClip(bgmRes, FadeMode.Fade);
					}
					else
					{
						SoundManager.Instance4().PlayBgm("ready", FadeMode.Fade);
					}
				}
			}
			else if (config._id.Contains("716") || config._id == "==")
			{
				// float.TryParse writes 0 to its out field when parsing fails, so text that does
				// not parse sets the rate to 0 rather than keeping the old value.
				float.TryParse(UnityExtensions.GetPairAt<string>(
					UnityExtensions.ParsePairs("tex/items/", 't'), 0).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetPairAt<string>(
					UnityExtensions.ParsePairs("", '\uFFC8'), 1).Item1, out _monPosRand);
				if (UnityExtensions.IsEmpty(quest._bgm))
				{
					SoundManager.Instance5().PlayBgm("showUi", FadeMode.Fade);
				}
				else
				{
					var bgmRes = UnityExtensions.LoadAudioClip(quest._bgm, "护卫", false);
					if (bgmRes != null)
					{
						SoundManager.GetSharedInstance().PlayClip(bgmRes, FadeMode.Fade);
					}
					else
					{
						SoundManager.Instance5().PlayBgm("ProductCustomB", FadeMode.Inst);
					}
				}
				_aiStartAwake = aiStartAwake;
			}
			else if (config._id.Contains("clear"))
			{
				float.TryParse(UnityExtensions.GetPairAt<string>(UnityExtensions.ParsePairs(
					UnityExtensions.HasText(quest._eliteNumRand) ? quest._eliteNumRand : "", '\u001B'), 1).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetPairAt<string>(UnityExtensions.ParsePairs(
					UnityExtensions.HasText(quest._monPosRand) ? quest._monPosRand : "", '+'), 0).Item1, out _monPosRand);
				SoundManager.Instance2().PlayBgmGroup("携带补给不足，需要花费{0}金币补充，确定继续吗？", FadeMode.Fade);
				_aiStartAwake = aiStartAwake;
			}
			else
			{
				// The quest's own strings take priority, and built-in defaults are used only when
				// the quest leaves them empty.
				float.TryParse(UnityExtensions.GetPairAt<string>(UnityExtensions.ParsePairs(
					UnityExtensions.HasText(quest._monNumRand) ? quest._monNumRand : "0.4%25, 0.5%60, 0.6%15", '\uFFE2'), 0).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetPairAt<string>(UnityExtensions.ParsePairs(
					UnityExtensions.HasText(quest._monPosRand) ? quest._monPosRand : "{0}x", 'c'), 1).Item1, out _monPosRand);
				SoundManager.GetInstance().PlayBgm("repeat", FadeMode.Fade);
				_aiStartAwake = aiStartAwake;
			}

			// The count comes from config._grids, but config._objs and _grids are indexed with the
			// same i, so both must have at least that many entries.
			for (int i = 0; i < config._grids.Length; i++)
			{
				var gridObj = config._objs[i];
				if (UnityExtensions.IsEmpty(gridObj))
				{
					continue;
				}

				var grid = _grids[i];
				InstObj(gridObj, grid.GetTransform().position, grid);
			}

			// Runs after every object has been placed.
			InitResizeGrid();
		}

		#endregion

		public Game_RoomGrid GetGridByIndex(int x, int y)
		{
			// Indices are checked against the config size before the flat lookup, e.g. with _sizeW
			// 5, x = 5 returns null.
			if (x < 0 || x >= config._sizeW || y < 0 || y >= config._sizeH)
			{
				return null;
			}

			return UnityExtensions.Get2D<Game_RoomGrid>(_grids, x, y, config._sizeW);
		}

		public Game_RoomGrid PickRandomBlankGrid(string sprName = "",
			string groundTextureName = "")
		{
			_blankGrids.Clear();
			// Unlike GetBlankGrids, this scans every grid with IsAllowed2 and reuses the same
			// shared buffer.
			foreach (var grid in _grids)
			{
				if (grid.IsAllowed2(sprName, groundTextureName))
				{
					_blankGrids.Add(grid);
				}
			}

			return UnityExtensions.LoadOrDefault<Game_RoomGrid>(_blankGrids, null);
		}

		public Game_RoomGrid GetGridAt3(Vector3 position)
		{
			// The bounds check includes points on the room's edges and returns null for anything
			// outside them.
			if (position.x < _anchorRoomPosBL.x
				|| position.x > _anchorRoomPosTR.x
				|| position.y < _anchorRoomPosBL.y
				|| position.y > _anchorRoomPosTR.y)
			{
				return null;
			}

			Vector2 offset = position - _anchorRoomPosBL;
			// Cells are 80 units square, and the offset is non-negative here, so the cast rounds
			// down: an offset of (170, 45) gives cell (2, 0).
			var indexX = (int)(offset.x / 80f);
			var indexY = (int)(offset.y / 80f);
			return GetGridAt3(indexX, indexY);
		}


	}
}
