/*
 * Coroutines for story commands: play_talk runs a colour transition that hides the talk message
 * panel, play_msg waits a set time, and close chains both steps, then fades the background and
 * destroys the UI.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Story : Ui_Generic
    {
        IEnumerator play_talk(string[] cmdData)
        {
            var c = UnityExtensions.ToColor(UnityExtensions.ReadOr(cmdData, 0, "#000000ff"));

            // Polled each frame below, so play_talk resumes only after colorInOut invokes the
            // second callback.
            bool bWait = true;
            Ui_Loading.colorInOut(c, () =>
            {
                ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, false);
            }, () =>
            {
                bWait = false;
            }, true, 0.3f, 0.9f);
            while (bWait)
                yield return null;
            CanProceed = false;
        }

        IEnumerator play_msg(string[] cmdData)
        {
            // Defaults to 0.5 seconds when index 0 gives no value.
            var showtime = UnityExtensions.ReadOr(cmdData, 0, 0.5f);
            yield return new WaitForSeconds(showtime);
            CanProceed = false;
        }

        IEnumerator close()
        {
            HideMessageNow(null);
            yield return play_talk(new[] { "all" });
            _bg.DOFade(0f, 0.3f);
            // Matches the 0.3-second fade, so the background finishes fading before destruction
            // and ContinueAction.
            yield return new WaitForSeconds(0.3f);

            ui_destroy();
            ContinueAction?.Invoke();
        }
    }
}
