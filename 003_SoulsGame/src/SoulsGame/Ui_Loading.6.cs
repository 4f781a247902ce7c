using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>
    /// 加载界面.
    /// </summary>
    public partial class Ui_Loading : Ui_Generic
    {
        public static void colorInOut(Color c, System.Action onEndIn = null, System.Action onEndOut = null, bool bAutoLock = true, float time = 0.3f, float timeOut = 0.9f)
        {
            // Fade-out is started from the fade-in callback, so it begins only after fade-in ends;
            // onEndIn runs in between, while the screen is fully colored.
            colorIn(c, time, () =>
            {
                if (onEndIn != null)
                    onEndIn();
                colorOut(c, timeOut, onEndOut, bAutoLock);
            }, bAutoLock);
        }

        public static void showLoadRate(float iRate)
        {
            if (Instance2._loadBar != null)
            {
                ObjectUtil.SetActive(Instance2._loadBar.gameObject, true);

                // iRate is a 0..1 fraction.
                Instance2._loadBar.fillAmount = iRate;

                if (Instance2._loadBar.transform.parent != null)
                    ObjectUtil.SetActive(Instance2._loadBar.transform.parent.gameObject, true);
            }

            if (Instance2._loadRate != null)
            {
                ObjectUtil.SetActive(Instance2._loadRate.gameObject, true);

                // Percent format multiplies by 100, so 0.456 shows as "45.6%".
                Instance2._loadRate.text = string.Format("{0:#0.0%}", iRate);
            }

            ObjectUtil.SetActive(Instance2._tipFrame.gameObject, true);
            ObjectUtil.SetActive(Instance2._glow, true);
        }
    }
}
