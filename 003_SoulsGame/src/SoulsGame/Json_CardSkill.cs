using System;
using UnityEngine;

namespace SoulsGame
{
	[Serializable]
	public partial class Json_CardSkill
	{
		public string id;
		public string desc;
		public string tag;
		public string castType = "";
		public string fxCast;
		public string fx;
		public string fxHit;
		public string fxEnd;
		public string snd;
		public string[] data;
		public string exData;
		public string ani;

		[NonSerialized] private (object[], string[][])[] _cmds;
		[NonSerialized] private string[] _castTypeData;
		private (string, string, string, int, int, int, bool, (bool, Color))[] _fxData;
		private (bool, string[], string[], string[]) _sndData;
		[NonSerialized] private string[] _exData;
		[NonSerialized] private string[] _rtAniData;

		private void InitFxData()
		{
			_fxData = new (string, string, string, int, int, int, bool, (bool, Color))[4];
			// Slots go fx, fxCast, fxHit, fxEnd, which is not the field order; an entry without
			// text keeps the default tuple.
			if (UnityExtensions.HasText(fx)) _fxData[0] = StatCalculator.ParseFxData(fx);
			if (UnityExtensions.HasText(fxCast)) _fxData[1] = StatCalculator.ParseFxData(fxCast);
			if (UnityExtensions.HasText(fxHit)) _fxData[2] = StatCalculator.ParseFxData(fxHit);
			if (UnityExtensions.HasText(fxEnd)) _fxData[3] = StatCalculator.ParseFxData(fxEnd);
		}


		public string[] rExData
		{
			get
			{
				// The split runs once and is cached, so later changes to exData are not seen.
				// Returns null while exData has no text.
				if (_exData == null && UnityExtensions.HasText(exData)) _exData = UnityExtensions.Split2(exData, ' ');
				return _exData;
			}
		}

		public Json_CardSkill()
		{
		}
	}
}
