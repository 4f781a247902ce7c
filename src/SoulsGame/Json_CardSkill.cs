/*
 * A serializable skill record whose string fields are parsed on first read and cached in private
 * fields. The four effect strings fill one shared four-slot array read by rFx, rFxCast, rFxHit and
 * rFxEnd. The snd string becomes cast, hit and miss sound lists, exData is split into words, and
 * each data entry becomes a command table plus argument lists. ResolveDescription fills the
 * localized description template using the command arguments and a caller-supplied formatter. No
 * cache is ever reset, so editing a source field after its first read has no effect.
 */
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
		/// <summary>
		/// Slots are 0 fx, 1 fxCast, 2 fxHit, 3 fxEnd; a slot whose source has no text keeps the
		/// default tuple.
		/// </summary>
		private (string, string, string, int, int, int, bool, bool, Color)[] _fxData;
		private (bool, string[], string[], string[]) _sndData;
		[NonSerialized] private string[] _exData;
		[NonSerialized] private string[] _rtAniData;

		private void InitFxData()
		{
			// The array is allocated even when every source is empty, so a null _fxData means the
			// parse has not run yet.
			_fxData = new (string, string, string, int, int, int, bool, bool, Color)[4];
			if (UnityExtensions.HasText(fx)) _fxData[0] = CardDraw.ParseFxConfig(fx);
			if (UnityExtensions.HasText(fxCast)) _fxData[1] = CardDraw.ParseFxConfig(fxCast);
			if (UnityExtensions.HasText(fxHit)) _fxData[2] = CardDraw.ParseFxConfig(fxHit);
			if (UnityExtensions.HasText(fxEnd)) _fxData[3] = CardDraw.ParseFxConfig(fxEnd);
		}


		public string[] rExData
		{
			get
			{
				// When exData has no text, _exData stays null, so this getter returns null and
				// checks again on every call.
				if (_exData == null && UnityExtensions.HasText(exData)) _exData = UnityExtensions.SplitTrimmed(exData, ' ');
				return _exData;
			}
		}

		public Json_CardSkill()
		{
		}

		public (bool, string[], string[], string[]) rSndData { get {
			// Item1 marks the parse as done and is set even when snd is empty, so parsing runs
			// once.
			if (!_sndData.Item1) {
				if (UnityExtensions.HasText(snd)) {
					foreach (var t in UnityExtensions.SplitTrimmed(snd, ',')) {
						var key = UnityExtensions.SubstringBefore(t, ' ');
						var rng = UnityExtensions.SubstringAfter(t, ' ');
						string[] variants;
						// With "hit h~3", raw is "h" and count is 3, which gives h1, h2, h3; an
						// unparsable count leaves 0 and an empty list.
						if (rng.IndexOf('~')!=-1) {
							var raw = UnityExtensions.SubstringBefore(rng, '~');
							int count;
							int.TryParse(UnityExtensions.SubstringAfter(rng, '~'), out count);
							variants = new string[count];
							for (var i = 1; i <= count; i++) variants[i-1] = string.Format("{0}{1}", raw, i);
						} else
							variants = UnityExtensions.SubstringAfter(t, ' ').Split('/');
						// Unknown keys are ignored, and a repeated key replaces the earlier list.
						switch (key) {
							case "cast": _sndData.Item2 = variants; break;
							case "hit": _sndData.Item3 = variants; break;
							case "miss": _sndData.Item4 = variants; break;
						}
					}
				}
				_sndData.Item1 = true;
			}
			return _sndData;
		} }

        public (string start, string each, string end, int count, int countStart, int countDelta, bool onCaster,
            bool ok, Color col) rFx
        {
            get
            {
                if (_fxData == null)
                {
                    InitFxData();
                }

                return _fxData[0];
            }
        }

        public (string start, string each, string end, int count, int countStart, int countDelta, bool onCaster, bool ok, Color col
            ) rFxCast
        {
            get
            {
                if (_fxData == null)
                {
                    InitFxData();
                }

                return _fxData[1];
            }
        }

        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , bool bHit, Color color) rFxHit
        {
            get {
                if ( _fxData == null ) InitFxData();
                return _fxData[2];
            }
        }
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , bool bHit, Color color) rFxEnd
        {
            get {
                if ( _fxData == null ) InitFxData();
                return _fxData[3];
            }
        }

        /// <summary>
        /// An index of -1 means 0, and other indexes are clamped to the data range; empty data
        /// gives (null, null).
        /// </summary>
        public ValueTuple<object[], string[][]> GetCmdAndData(int index = -1)
        {
            if (data == null || data.Length < 1)
            {
                return new ValueTuple<object[], string[][]>(null, null);
            }

            if (index == -1)
            {
                index = 0;
            }

            if (_cmds == null)
            {
                _cmds = new ValueTuple<object[], string[][]>[data.Length];
                for (int i = 0; i < data.Length; i++)
                {
                    // For "X|1,2|3", arrCmds is ["X","1,2","3"], X goes to
                    // ParseModTable<SkillParam>, and arrArgs is [["1","2"],["3"]].
                    string[] arrCmds = UnityExtensions.SplitTrimmed(data[i], '|');
                    string[][] arrArgs = new string[arrCmds.Length - 1][];
                    for (int j = 1; j < arrCmds.Length; j++)
                    {
                        arrArgs[j - 1] = UnityExtensions.SplitTrimmed(arrCmds[j], ',');
                    }

                    _cmds[i] = new ValueTuple<object[], string[][]>(UnityExtensions.ParseModTable<SkillParam>(arrCmds[0]), arrArgs);
                }
            }

            index = UnityExtensions.Clamp(index, 0, data.Length - 1);

            return _cmds[index];
        }

		public string ResolveDescription(int index, Func<string[], string[][], object[]> formatter)
		{
			string[] parts = UnityExtensions.SplitTrimmed(UnityExtensions.Localize(this.desc), '\uFFCD');
			string fallback = parts[parts.Length - 1];
			string line = UnityExtensions.ReadOr<string>(parts, index, fallback);
			string[] args = line.Split(new char[]
			{
				'\uFFBA'
			});
			System.ValueTuple<object[], string[][]> command = this.GetCmdAndData(index);
			// parts[0] is always the template, whatever the index.
			return UnityExtensions.FormatWith<object>(parts[0], formatter.Invoke(args, command.Item2));
		}
	}
}
