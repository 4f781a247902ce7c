/*
 * Drives the dialogue part of a story screen: it pools option frames, ignores screen taps while
 * any option is visible, switches the screen between preset layouts and starts story commands. A
 * caller passes a (ConfigEntry, Action) tuple to ApplyState or RunRawCommand. That stores the
 * script and continuation in CurrentScript and ContinueAction, then builds an ItemCursor from the
 * script's Extras. The tap handlers and the talk-box toggles share the CanProceed flag with the
 * command routines. Most IEnumerator methods here return another routine's enumerator directly, so
 * that routine runs when the caller starts iterating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

namespace SoulsGame
{
    public partial class Ui_Story : Ui_Generic
    {
        /// <summary>
        /// Serialized, so a value set in the Inspector replaces this default.
        /// </summary>
        [SerializeField] float _talkSpeedPerChar = 0.035f;

        /// <summary>
        /// Pooled option frames, index-aligned with OptionDataList; GetOptionFrame adds to both
        /// lists together so the same index finds a frame and its data.
        /// </summary>
        List<RectTransform> optionTransforms = new List<RectTransform>(8);
        List<object[]> OptionDataList = new List<object[]>(8);

        /// <summary>
        /// Keyed by string; each entry pairs an instance RectTransform with an object named pfb.
        /// </summary>
        Dictionary<string, (RectTransform instance, object pfb)> CardEntries = new Dictionary<string, (RectTransform instance, object pfb)>(8);

        /// <summary>
        /// Returns the pooled frame at index, deactivated, when one exists. Otherwise it
        /// instantiates one active copy of _optionProto under _optionFrame and appends a null data
        /// slot. With 3 frames pooled, index 1 reuses an existing frame. Index 3 or index 5 both
        /// create exactly one frame and return it at position 3.
        /// </summary>
        RectTransform GetOptionFrame(int index)
        {
            if (index < optionTransforms.Count)
            {
                RectTransform frame = optionTransforms[index];
                ObjectUtil.SetActive(frame.gameObject, false);
                return frame;
            }

            RectTransform created = Instantiate(_optionProto, _optionFrame);
            ObjectUtil.SetActive(created.gameObject, true);
            optionTransforms.Add(created);
            OptionDataList.Add(null);
            return optionTransforms[optionTransforms.Count - 1];
        }
        /// <summary>
        /// Tap handler: while any option frame is active the tap is ignored. Otherwise
        /// CardDraw.FinishTypewriter runs on _talkMsg, and CanProceed is cleared when it returns
        /// false.
        /// </summary>
        public void ui_tapScreen()
        {
            foreach (var i in optionTransforms)
            {
                if(i.gameObject.activeSelf)
                {
                    return;
                }
            }
            if(!CardDraw.FinishTypewriter(_talkMsg))
            {
                CanProceed = false;
            }
        }
        IEnumerator RunScript(string[] data)
        {
            return CommandRoutine(data);
        }
        protected void ApplyDefaultLayout()
        {
            ObjectUtil.SetActive(_charProto.gameObject, false);
            ObjectUtil.SetActive(_bg.gameObject, false);
            ObjectUtil.SetActive(_bgFade.gameObject, true);
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_optionProto.gameObject, true);

            // Width divided by height as floats; 1920x1080 gives 1.7777778 and takes this branch,
            // while 1024x768 gives about 1.33 and does not.
            if ((float)Screen.width / Screen.height >= 1.7777778f)
            {
                foreach (var i in _screenPatch)
                {
                    ObjectUtil.SetActive(i, true);
                }
            }
        }
        IEnumerator StartClearCards(string[] data)
        {
            return ClearCardsRoutine(data);
        }
        public void ClearTalkOnTap()
        {
            foreach (var i in optionTransforms)
            {
                if (i.gameObject.activeSelf)
                {
                    return;
                }
            }
            if (!CardDraw.FinishTypewriter(_talkMsg))
            {
                CanProceed = false;
            }
        }
        public void ReleaseTalkOnTap()
        {
            foreach (var i in optionTransforms)
            {
                if (i.gameObject.activeSelf)
                {
                    return;
                }
            }
            if (!CardDraw.FinishTypewriter(_talkMsg))
            {
                CanProceed = false;
            }
        }
        protected void ResetView()
        {
        }
        /// <summary>
        /// Looks up ScriptRunner.GetParent() and shows that command; when it is null nothing
        /// happens.
        /// </summary>
        void RunNextCommand(string[] data)
        {
            ItemCursor command = ScriptRunner.GetParent();

            if (command != null)
            {
                ShowStoryCommand(command);
            }
        }
        /// <summary>
        /// Hides the talk box and lets the script continue.
        /// </summary>
        void HideTalkBox(string[] data)
        {
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, false);
            CanProceed = true;
        }
        IEnumerator CommandLoop(string[] data)
        {
            return CommandRoutine(data);
        }
        public void ApplyState(object state)
        {
            // A state of another shape yields the default tuple instead of the caller's values.
            var (request, callback) = UnityExtensions.CastTo<(ConfigEntry, Action)>(state, default((ConfigEntry, Action)));
            CurrentScript = request;
            ContinueAction = callback;
            // The cursor starts at the script's Extras with a null second argument; RestartRoutine
            // then takes over the run, whereas RunRawCommand passes the cursor to ShowStoryCommand
            // directly.
            ItemCursor command = new ItemCursor(CurrentScript.Extras, null);
            RestartRoutine(command);
        }
        IEnumerator RunOptionScript(string[] data)
        {
            return ScreenRoutine(data);
        }
        protected void ApplyPortraitLayout()
        {
            ObjectUtil.SetActive(_charProto.gameObject, true);
            ObjectUtil.SetActive(_bg.gameObject, false);
            ObjectUtil.SetActive(_bgFade.gameObject, true);
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_optionProto.gameObject, false);

            if ((float)Screen.width / Screen.height >= 1.7777778f)
            {
                // Starts at 1, so _screenPatch[0] keeps its current state in this layout.
                for (int i = 1; i < _screenPatch.Length; i++)
                {
                    ObjectUtil.SetActive(_screenPatch[i], true);
                }
            }
        }
        IEnumerator StartSkip(string[] data)
        {
            return play_msg(data);
        }
        /// <summary>
        /// Same tap guard as ui_tapScreen, but when FinishTypewriter returns false CanProceed is
        /// set to true instead of false.
        /// </summary>
        public void SetTalkDone()
        {
            foreach (var i in optionTransforms)
            {
                if (i.gameObject.activeSelf)
                {
                    return;
                }
            }

            if (!CardDraw.FinishTypewriter(_talkMsg))
            {
                CanProceed = true;
            }
        }
        protected void ApplyNarrationLayout()
        {
            ObjectUtil.SetActive(_charProto.gameObject, false);
            ObjectUtil.SetActive(_bg.gameObject, true);
            ObjectUtil.SetActive(_bgFade.gameObject, true);
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, false);
            ObjectUtil.SetActive(_optionProto.gameObject, false);

            if ((float)Screen.width / Screen.height >= 1.7777778f)
            {
                foreach (var i in _screenPatch)
                {
                    ObjectUtil.SetActive(i, true);
                }
            }
        }
        /// <summary>
        /// Reacts to a chosen option. Every other option frame is activated, and the chosen frame
        /// stops taking raycasts so it cannot be clicked again during the tween. A handler carrying
        /// the frame's OptionDataList entry is built, and handler.Show runs when the DOTween scale
        /// tween completes. A frame not in optionTransforms gives index -1, and OptionDataList[-1]
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void ShowOption(RectTransform optionTrans)
        {
            OptionClickHandler handler = new OptionClickHandler();
            handler.optionTrans = optionTrans;
            handler.owner = this;
            int index = optionTransforms.IndexOf(handler.optionTrans);

            foreach (var i in optionTransforms)
            {
                if (i != handler.optionTrans)
                {
                    ObjectUtil.SetActive(i.gameObject, true);
                }
            }

            // Requires an Image component on the option frame; GetComponent returns null
            // otherwise.
            handler.optionTrans.GetComponent<Image>().raycastTarget = false;
            handler.optionData = OptionDataList[index];
            handler.optionTrans.DOScale(1831f, 1319f)
                .SetEase(Cfg_BasePfb.Inst._curve._para)
                .OnComplete(handler.Show);
        }
        IEnumerator StartFadeOut()
        {
            return close();
        }
        IEnumerator StartAutoRoutineAlt()
        {
            return close();
        }
        protected void ReleaseView()
        {
        }
        IEnumerator StartScreenAlt(string[] data)
        {
            return ScreenRoutine(data);
        }
        IEnumerator StartFadeOutAlt()
        {
            return close();
        }
        /// <summary>
        /// Shows the talk box and lets the script continue.
        /// </summary>
        void ShowTalkAndSet(string[] data)
        {
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            CanProceed = true;
        }
        IEnumerator StartBackground(string[] data)
        {
            return BackgroundRoutine(data);
        }
        public void SetTalkWaiting()
        {
            foreach (var i in optionTransforms)
            {
                if (i.gameObject.activeSelf)
                {
                    return;
                }
            }

            if (!CardDraw.FinishTypewriter(_talkMsg))
            {
                CanProceed = true;
            }
        }
        public void ResumeTalkOnTap()
        {
            foreach (var i in optionTransforms)
            {
                if (i.gameObject.activeSelf)
                {
                    return;
                }
            }

            if (!CardDraw.FinishTypewriter(_talkMsg))
            {
                CanProceed = false;
            }
        }
        /// <summary>
        /// Same flow as ShowOption; only the DOScale arguments differ.
        /// </summary>
        public void ShowOptionLegacy(RectTransform optionTrans)
        {
            OptionClickHandler handler = new OptionClickHandler();
            handler.optionTrans = optionTrans;
            handler.owner = this;
            int index = optionTransforms.IndexOf(handler.optionTrans);

            foreach (var i in optionTransforms)
            {
                if (i != handler.optionTrans)
                {
                    ObjectUtil.SetActive(i.gameObject, true);
                }
            }

            handler.optionTrans.GetComponent<Image>().raycastTarget = false;
            handler.optionData = OptionDataList[index];
            handler.optionTrans.DOScale(637f, 1875f)
                .SetEase(Cfg_BasePfb.Inst._curve._para)
                .OnComplete(handler.Show);
        }
        protected void ApplyOptionOnlyLayout()
        {
            ObjectUtil.SetActive(_charProto.gameObject, false);
            ObjectUtil.SetActive(_bg.gameObject, false);
            ObjectUtil.SetActive(_bgFade.gameObject, true);
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, false);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, false);
            ObjectUtil.SetActive(_optionProto.gameObject, true);

            if (Screen.width / Screen.height >= 183f)
            {
                // Turns off patches from index 1 onward, leaving the first one unchanged.
                for (int i = 1; i < _screenPatch.Length; i++)
                {
                    ObjectUtil.SetActive(_screenPatch[i], false);
                }
            }
        }
        /// <summary>
        /// StartRawRoutine and RunRawRoutine differ only in the value given to CommandEnumerator's
        /// constructor; both hand this screen and the raw command to the enumerator.
        /// </summary>
        IEnumerator StartRawRoutine(object rawCmd)
        {
            return new CommandEnumerator(1) { story3 = this, rawCmd = rawCmd };
        }
        IEnumerator RunRawRoutine(object rawCmd)
        {
            return new CommandEnumerator(0) { story3 = this, rawCmd = rawCmd };
        }
        /// <summary>
        /// Same unpacking as ApplyState, but the built cursor is shown immediately through
        /// ShowStoryCommand instead of going through RestartRoutine.
        /// </summary>
        public void RunRawCommand(object state)
        {
            var (request, callback) = UnityExtensions.CastTo<(ConfigEntry, Action)>(state, default((ConfigEntry, Action)));
            CurrentScript = request;
            ContinueAction = callback;
            ItemCursor command = new ItemCursor(CurrentScript.Extras, null);
            ShowStoryCommand(command);
        }
        IEnumerator StartSkipAlt(string[] data)
        {
            return play_msg(data);
        }
        /// <summary>
        /// Activates the talk box, not hides it, and blocks the script by clearing CanProceed.
        /// </summary>
        void HideTalkAndClear(string[] data)
        {
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            CanProceed = false;
        }
    }
}
