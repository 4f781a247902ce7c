/*
 * The rFxCast property parses the four fx setting strings into a cached array of tuples the first
 * time it is read, then returns slot 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SoulsGame {
	public partial class Json_CardSkill {
		public (string, string, string, int, int, int, bool, bool, Color) rFxCast { get {
			// Parsing runs only while _fxData is null, so later reads reuse the cached tuples even
			// if the fx strings change afterwards.
			if (_fxData == null) ParseFxData();
			return _fxData[1];
		} }
		private void ParseFxData() {
			// Slot 1 holds fxCast; empty settings keep their default tuple.
			_fxData = new(string, string, string, int, int, int, bool, bool, Color)[4];
			// HasText guards each slot, so ParseFx is never called for an empty setting.
			if (GameUtil.HasText(fx)) _fxData[0] = StatCalculator.ParseFx(fx);
			if (GameUtil.HasText(fxCast)) _fxData[1] = StatCalculator.ParseFx(fxCast);
			if (GameUtil.HasText(fxHit)) _fxData[2] = StatCalculator.ParseFx(fxHit);
			if (GameUtil.HasText(fxEnd)) _fxData[3] = StatCalculator.ParseFx(fxEnd);
		}
	}
}
