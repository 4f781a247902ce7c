using System;

namespace SoulsGame
{
	[Serializable]
	public class Json_Quest : IIndexed
	{
		public string _id;
		public string _name;
		public string _desc;
		public string _bgm;
		public int _weight;
		public bool _noGiveUp;
		public string _dungeon;
		public string _reward;
		public string[] _condition;
		public string _check;
		public string[] _cmdEnd;
		public string[] _cmdFail;
		public string _monNumRand;
		public string _eliteNumRand;
		public string _monPosRand;
		public string[] _monList;
		public string _monDrop;
		public string _eliteDrop;
		public string _bossDrop;
		public string _goldGround;
		public string _commonItems;
		public string _rareItems;
		public string _chest;
		public string _chestItems0;
		public string _chestItems1;
		public string _chestItems2;
		public string _defBg;
		public string _collectItems;

		public int GetIndex()
		{
			// The weight serves as this quest's IIndexed index, so changing a quest's weight also
			// changes its index.
			return this._weight;
		}

		/// <summary>
		/// These initializers set the values a new instance has before any loaded data is applied.
		/// </summary>
		public string _tag = "";
		public int _timeOut = 30;

		/// <summary>
		/// The six monster lists a room is built with, in the order Game_Room.initDatas reads them:
		/// melee, defense, range, special, elite, boss. A missing entry gives null (no list).
		/// </summary>
		public (string, string, string, string, string, string) GetMonList()
		{
			string[] monsters = _monList ?? new string[0];
			return (monsters.ReadOr<string>(0, null), monsters.ReadOr<string>(1, null), monsters.ReadOr<string>(2, null),
				monsters.ReadOr<string>(3, null), monsters.ReadOr<string>(4, null), monsters.ReadOr<string>(5, null));
		}

		/// <summary>
		/// The six drop tables of a room, in the order Game_Room.initDatas reads them.
		/// </summary>
		public (string, string, string, string, string, string) GetDropList()
		{
			return (_monDrop, _eliteDrop, _bossDrop, _goldGround, _commonItems, _rareItems);
		}
	}
}
