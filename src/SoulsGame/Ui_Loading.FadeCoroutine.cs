/*
 * Fades the shared color screen to or from the full color c over a given time, shaping progress
 * with the instance's color curve and optionally locking input until it ends. It then clears
 * fadeRoutine and runs the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Loading : Ui_Generic
	{
		private static IEnumerator LerpColorScreen_Coroutine(bool bAutoLock, float time, bool bIn, Color c, Action onEnd)
		{
			if (bAutoLock) InputLocked = true;

			// Clamping the duration to at least 0.1 seconds keeps elapsed / time from dividing by
			// zero.
			time = time.Max(0.1f);

			float elapsed = 0;

			//离开本界面
			if (bIn)
			{
				Color fromColor = c;
				fromColor.a = 0;

				while (elapsed < time)
				{
					float p = elapsed / time;
					float lerp = Instance._colorCurve.Evaluate(p);

					//修改颜色
					Instance._colorScreen.color = Color.Lerp(fromColor, c, lerp);

					if (Instance._useAbsTime)
						elapsed += Time.unscaledDeltaTime;
					else
						elapsed += Time.smoothDeltaTime;

					yield return null;
				}

				//最后校正
				Instance._colorScreen.color = c;
			}
            else
            {
				Color fromColor = Instance._colorScreen.color;

				// A nearly transparent screen would make the fade-out barely visible, so it starts
				// from the full color c instead.
				if(fromColor.a < 0.1f)
                {
					fromColor = c;
				}

				Color toColor = c;
				toColor.a = 0;

				while (elapsed < time)
				{
					// Progress runs backwards here: at a quarter of the time, p is 0.75.
					float p = 1 - elapsed / time;
					float lerp = Instance._colorCurve.Evaluate(p);

					//修改颜色
					Instance._colorScreen.color = Color.Lerp(toColor, fromColor, lerp);

					if (Instance._useAbsTime)
						elapsed += Time.unscaledDeltaTime;
					else
						elapsed += Time.smoothDeltaTime;

					yield return null;
				}

				//最后校正
				Instance._colorScreen.color = toColor;
			}

			// Input is unlocked only when this call locked it.
			if (bAutoLock) InputLocked = false;

			//释放协程
			fadeRoutine = null;

			//如果有回调
			onEnd?.Invoke();
		}
	}
}
