/*
 * Sets up one room from its config strings: it fills monster pools and drop tables, chooses spawn
 * rate, spawn position value, AI wake state and background music by room type, then places the
 * configured objects on the room's grids and finishes with RefreshEndDataData. SetupRoom reads
 * `config` and `_grids`, so both must be ready before it runs. GetBlankGrid picks a random grid
 * that passes the grid's own walkable test. SpawnObject2 turns a space-separated spec string into
 * a spawned object, resolving its level and optional name.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	/// <summary>
	/// 一关
	/// </summary>
	public partial class Game_Room
	{
		#region 公共方法。


		/// <summary>
		/// 获取空白网格 exceptEvt 为空则不用排除特殊事件点
		/// </summary>
		public Game_RoomGrid GetBlankGrid(string exceptEM = "", string exceptEvt = "")
		{
			// _blankGrids is a reused buffer, so it is cleared on each call to keep candidates
			// from earlier calls out of this pick.
			_blankGrids.Clear();
			// Index 0 is skipped, so only grids from index 1 upward can be chosen.
			for (var i = 1; i < _grids.Length; i++)
			{
				var grid = _grids[i];
				// Both exclusions go to the grid's own check; an empty exceptEvt means special
				// event points are not excluded.
				if (grid.HasWalkableFloor(exceptEM, exceptEvt))
				{
					_blankGrids.Add(grid);
				}
			}
			// Picks from the candidates collected above, with null passed as the fallback when
			// none qualified.
			return UnityExtensions.LoadOrDefault<Game_RoomGrid>(_blankGrids, null);
		}

		public void SetupRoom(
			(string, string, string, string, string, string) monsCnt,
			(string, string, string, string, string, string) dropCnt,
			string eliteNumRand,
			bool isTreasureRoom)
		{
			//怪物
			if (UnityExtensions.HasText(monsCnt.Item1))
			{
				// An empty string leaves its pool unchanged, so a pool filled by an earlier call
				// stays in place.
				_monMeleeList = UnityExtensions.CalcAsRand(monsCnt.Item1, 'O');
			}
			if (UnityExtensions.HasText(monsCnt.Item2))
			{
				_monDefenseList = UnityExtensions.CalcAsRand(monsCnt.Item2, '防');
			}
			if (UnityExtensions.HasText(monsCnt.Item3))
			{
				_monRangeList = UnityExtensions.CalcAsRand(monsCnt.Item3, '4');
			}
			if (UnityExtensions.HasText(monsCnt.Item4))
			{
				_monSpList = UnityExtensions.CalcAsRand(monsCnt.Item4, '魔');
			}
			if (UnityExtensions.HasText(monsCnt.Item5))
			{
				_monEliteList = UnityExtensions.CalcAsRand(monsCnt.Item5, '精');
			}
			if (UnityExtensions.HasText(monsCnt.Item6))
			{
				_monBossList = UnityExtensions.CalcAsRand(monsCnt.Item6, ' ');
			}
			if (_monMeleeList != null)
			{
				// For each pool that exists, one entry is drawn and fixed for this room; a null
				// pool leaves its fixed value unchanged.
				_fixedMonMelee = UnityExtensions.GetRandom<string>(_monMeleeList, 1).Item1;
			}
			if (_monDefenseList != null)
			{
				_fixedMonDefense = UnityExtensions.GetRandom<string>(_monDefenseList, 1).Item1;
			}
			if (_monRangeList != null)
			{
				_fixedMonRange = UnityExtensions.GetRandom<string>(_monRangeList, 1).Item1;
			}
			if (_monSpList != null)
			{
				_fixedMonSp = UnityExtensions.GetRandom<string>(_monSpList, 1).Item1;
			}
			if (_monEliteList != null)
			{
				_fixedMonElite = UnityExtensions.GetRandom<string>(_monEliteList, 1).Item1;
			}
			if (_monBossList != null)
			{
				_fixedMonBoss = UnityExtensions.GetRandom<string>(_monBossList, 1).Item1;
			}

			//奖励
			if (UnityExtensions.HasText(dropCnt.Item1))
			{
				_monDrop = UnityExtensions.CalcAsRand(dropCnt.Item1, '#');
			}
			if (UnityExtensions.HasText(dropCnt.Item2))
			{
				// EliteDrops and EliteDropTable both return this table.
				_eliteDrop = UnityExtensions.CalcAsRand(dropCnt.Item2, '防');
			}
			if (UnityExtensions.HasText(dropCnt.Item3))
			{
				_bossDrop = UnityExtensions.CalcAsRand(dropCnt.Item3, 'Q');
			}
			if (UnityExtensions.HasText(dropCnt.Item4))
			{
				_goldGround = UnityExtensions.CalcAsRand(dropCnt.Item4, '防');
			}
			if (UnityExtensions.HasText(dropCnt.Item5))
			{
				_commonItems = UnityExtensions.CalcAsRand(dropCnt.Item5, '=');
			}
			if (UnityExtensions.HasText(dropCnt.Item6))
			{
				_rareItems = UnityExtensions.CalcAsRand(dropCnt.Item6, '4');
			}

			//无尽快速刷怪
			if (UnityExtensions.HasText(eliteNumRand))
			{
				// The first part of this split decides below whether the room runs in endless
				// mode.
				_endCheckData = UnityExtensions.Split2(eliteNumRand, '漿');
			}
			var saveData = GameState.CurrentQuest;
			// Uses the active quest's current city when there is a quest, otherwise a config
			// lookup stands in as the camp.
			var camp = saveData != null ? saveData.CurCity() : Cfg_Quest.GetInst().GetQuestByIdAlt("/camp");

			//无尽数据
			if (UnityExtensions.HasText<string>(_endCheckData) && _endCheckData[0] == "enemy")
			{
				// Endless mode fixes the rate at 1 and the position value at 999, and wakes the AI
				// whatever isTreasureRoom is.
				_monGenRate = 1;
				_monPosRand = 999;
				_aiStartAwake = true;
				if (UnityExtensions.IsEmpty(camp._bgm))
				{
					SoundManager.Get().PlayBgm("camp", FadeMode.Fade);
				}
				else
				{
					var clipX = UnityExtensions.LoadClip(camp._bgm, ") error - Unable to determine anchor upgrading from legacy mode. Please fix this manually.", true);
					// If the camp's music clip fails to load, a music group plays instead.
					if (clipX != null)
					{
						SoundManager.Instance().SwitchBgm(clipX, FadeMode.Fade);
					}
					else
					{
						SoundManager.Current().PlayBgmGroupInst("1", FadeMode.Fade);
					}
				}
			}
			//普通房间
			else if (config._id.Contains("★") || config._id == "0#0")
			{
				// If TryParse fails, _monGenRate is set to 0.
				float.TryParse(UnityExtensions.GetRandom<string>(UnityExtensions.CalcAsRand("audio/cv/", '\uFFF9'), 0).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetRandom<string>(UnityExtensions.CalcAsRand(" (Inactive)", '\uFF86'), 1).Item1, out _monPosRand);
				if (UnityExtensions.IsEmpty(camp._bgm))
				{
					SoundManager.Shared().PlayMusic("buff", FadeMode.Fade);
				}
				else
				{
					var clipY = UnityExtensions.LoadClip(camp._bgm, "{0}_{1}", true);
					if (clipY != null)
					{
						SoundManager.Primary().PlayClip(clipY, FadeMode.Fade);
					}
					else
					{
						SoundManager.Instance().PlayMusic("1", FadeMode.Inst);
					}
				}
				// In the three non-endless branches the AI starts awake only in treasure rooms.
				_aiStartAwake = isTreasureRoom;
			}
			else if (config._id.Contains("◆"))
			{
				// The camp's own values are used when they are present, otherwise built-in default
				// strings are parsed.
				float.TryParse(UnityExtensions.GetRandom<string>(UnityExtensions.CalcAsRand(UnityExtensions.HasText(camp._eliteNumRand) ? camp._eliteNumRand : "+199", '\uFFB2'), 1).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetRandom<string>(UnityExtensions.CalcAsRand(UnityExtensions.HasText(camp._monPosRand) ? camp._monPosRand : "|+0;+0<>+-1", '|'), 1).Item1, out _monPosRand);
				SoundManager.Shared().PlayBgmGroup("bravovio_magic2", FadeMode.Fade);
				_aiStartAwake = isTreasureRoom;
			}
			else
			{
				float.TryParse(UnityExtensions.GetRandom<string>(UnityExtensions.CalcAsRand(UnityExtensions.HasText(camp._monNumRand) ? camp._monNumRand : "防", '\uFF9D'), 1).Item1, out _monGenRate);
				float.TryParse(UnityExtensions.GetRandom<string>(UnityExtensions.CalcAsRand(UnityExtensions.HasText(camp._monPosRand) ? camp._monPosRand : "志", '\uFFF5'), 1).Item1, out _monPosRand);
				SoundManager.Default().PlayBgmGroup("pfb/dragIcon", FadeMode.Inst);
				_aiStartAwake = isTreasureRoom;
			}

			//位置刷新
			for (var i = 1; i < config._grids.Length; i += 1)
			{
				// config._objs is read at the same index as the grid, and each non-empty name is
				// placed at that grid's root position.
				var name = config._objs[i];
				if (!UnityExtensions.IsEmpty(name))
				{
					var grid = _grids[i];
					SetGridObj(name, grid.RootTransform().position, grid);
				}
			}

			//预备工作
			RefreshEndDataData();
		}

		public List<Vector3> GetLastEndPos()
		{
			// Returns the stored list itself, so a caller that changes it changes the room's
			// state.
			return _endPosList;
		}

		/// <summary>
		/// 精英怪的固定掉落抽奖组
		/// </summary>
		public (string, int)[] EliteDrops()
		{
			return _eliteDrop;
		}

		/// <summary>
		/// 获取地图体型
		/// </summary>
		public (int, int) GetSize3()
		{
			// Width comes first, then height.
			return (config._sizeW, config._sizeH);
		}

		/// <summary>
		/// 精英怪的固定掉落抽奖组
		/// </summary>
		public (string, int)[] EliteDropTable()
		{
			return _eliteDrop;
		}

		#endregion

		#region 私有方法。

		Game_XObj SpawnObject2(string text, Vector3 pos, bool isAddEffect, string extra = "")
		{
			// Spec layout is name, level, a float and a name key, separated by spaces; for example
			// "Wolf -2" gives name Wolf and level -2.
			var split = text.Split(' ');
			var xName = split[0];
			var xCfg = ObjectConfig.Inst._Get(xName);
			if (xCfg == null)
			{
				// If there is no exact config match, one is drawn at random from FindAll's
				// matches; if there are none, nothing spawns.
				xCfg = UnityExtensions.GetRandom<Json_XObj>(ObjectConfig.Inst.FindAll(xName, true), 1);
				if (xCfg == null)
				{
					return null;
				}
			}
			var num = UnityExtensions.ReadOr<int>(split, 1, 0);
			// A missing level field reads as 0. A level of -1 rolls a wild level, and anything
			// below -1 adds that roll to the player's level before LimitTo with 4 is applied.
			if (num == -1)
			{
				num = UnityExtensions.RollValue(Cfg_Vals.Inst._wildMonLv);
			}
			else if (num < -1)
			{
				num = GameState.PlayerStats._lv + UnityExtensions.RollValue(Cfg_Vals.Inst._wildMonLv);
				num = UnityExtensions.LimitTo(num, 4);
			}
			var nLv = UnityExtensions.ReadOr<float>(split, 2, 0f);
			var nameC = UnityExtensions.ReadOr<string>(split, 3, "");
			// _aiStartAwake is set by SetupRoom, so spawns made before setup do not get its value.
			var xObj = CardDraw.CreateObject(xCfg._id, pos, num, null, true, extra, _aiStartAwake, isAddEffect, nLv);
			if (UnityExtensions.HasText(nameC))
			{
				var leftNameL = Cfg_TrueName.Inst._Get(nameC);
				if (leftNameL == null)
				{
					// "???" clears the name, and a '#' prefix is stripped with '/' turned into
					// spaces, so "#Old/Wolf" becomes "Old Wolf". Otherwise the spawned object's
					// label is used.
					if (nameC == "???")
					{
						nameC = "";
					}
					else if (nameC[0] == '#')
					{
						nameC = nameC.Substring(1).Replace('/', ' ');
					}
					else
					{
						if (xObj == null)
						{
							return null;
						}
						nameC = xObj.Label;
					}
					// If no generated name exists, the method returns null even when the object
					// has already been created.
					leftNameL = UnityExtensions.GetRandom<Json_TrueName>(Cfg_TrueName.Inst.MakeHardName(nameC, false), 1);
					if (leftNameL == null)
					{
						return null;
					}
				}
				// The ?. skips naming when creation returned null, and the level num also shapes
				// the title text.
				xObj?.setExMod(leftNameL.rName, leftNameL.GetTachName(num, false));
			}
			return xObj;
		}

		#endregion
	}
}
