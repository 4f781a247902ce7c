/*
 * Holds a quest's saved fields as serializable data and fetches its configured quest record by _id
 * on each read.
 */
using System;
using System.Collections.Generic;
using SoulsGame;
namespace SoulsGame
{
	[Serializable]
	public class Save_Quest
	{
		public string _id;
		public string _name;
		public string _desc;
		public string _tag;
		public string _from;
		public int _startDay;
		public string _dungeon;
		public string _check;
		public string[] _cmdEnd;
		public string[] _cmdFail;
		/// <summary>
		/// Initialized so a new instance starts with an empty, non-null reward list.
		/// </summary>
		public List<string> _reward = new List<string>();
		public Json_Quest QuestData
		{
			get
			{
				return Cfg_Quest.Inst.GetQuestByIdAlt(_id);
			}
		}
	}
}
