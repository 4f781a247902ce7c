using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SoulsGame {
	public partial class Json_CardSkill {
		public (string, string, string, int, int, int, bool, bool, Color) rFxCast { get {
			if (_fxData == null) ParseFxData();
			return _fxData[1];
		} }
		public (bool, string[], string[], string[]) rSndData { get {
			if (!_sndData.Item1) {
				if (GameUtil.HasText(snd)) {
					foreach (var t in GameUtil.Split2(snd, ',')) {
						var key = GameUtil.SubBefore(t, ' ');
						var rng = GameUtil.SubAfter(t, ' ');
						string[] ss2;
						if (rng.IndexOf('~')!=-1) {
							var raw = GameUtil.SubBefore(rng, '~');
							int count;
							// An unparsable count leaves count at 0, giving an empty array.
							int.TryParse(GameUtil.SubAfter(rng, '~'), out count);
							ss2 = new string[count];
							// A range "slash~3" expands to slash1, slash2, slash3.
							for (var i = 1; i <= count; i++) ss2[i-1] = string.Format("{0}{1}", raw, i);
						} else
							ss2 = GameUtil.SubAfter(t, ' ').Split('/');
						// Unknown keys are ignored; a repeated key overwrites the earlier list.
						switch (key) {
							case "cast": _sndData.Item2 = ss2; break;
							case "hit": _sndData.Item3 = ss2; break;
							case "miss": _sndData.Item4 = ss2; break;
						}
					}
				}
				// Set even when snd is empty, so parsing runs once; absent keys stay null.
				_sndData.Item1 = true;
			}
			return _sndData;
		} }
		private void ParseFxData() {
			// Slot 1 holds fxCast; empty settings keep their default tuple.
			_fxData = new(string, string, string, int, int, int, bool, bool, Color)[4];
			if (GameUtil.HasText(fx)) _fxData[0] = StatCalculator.ParseFx(fx);
			if (GameUtil.HasText(fxCast)) _fxData[1] = StatCalculator.ParseFx(fxCast);
			if (GameUtil.HasText(fxHit)) _fxData[2] = StatCalculator.ParseFx(fxHit);
			if (GameUtil.HasText(fxEnd)) _fxData[3] = StatCalculator.ParseFx(fxEnd);
		}
	}
}
