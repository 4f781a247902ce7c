/*
 * Drives part of a story dialogue panel: focusing and unfocusing choice options with scale tweens,
 * opening panels, resetting child objects and starting script playback from passed-in data. The
 * two data entry points unpack a (StoryState, Action) tuple, keep it as CurrentScript and
 * ContinueAction, and wrap CurrentScript.Extras in a new ScriptCommand before handing it on.
 * RunScript and RunTalkScript store the command in ScriptRunner and replace whatever coroutine
 * currentRoutine holds. GetOption grows optionTransforms and OptionDataList together, so an
 * option's position in one list finds its data in the other.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Ui_Story : Ui_Generic
    {
        #region 接口定义
        /// <summary>
        /// A new OptionClickHandler is made on every call, and its Show runs only when the scale
        /// tween completes. IndexOf returns -1 when option is not in optionTransforms, which is not
        /// a valid index for OptionDataList.
        /// </summary>
        public void FocusOption(RectTransform option)
        {
            OptionClickHandler _ = new OptionClickHandler();
            _.optionTrans = option;
            _.owner = this;
            var index = optionTransforms.IndexOf(_.optionTrans);
            foreach (var item in optionTransforms)
                if (item != _.optionTrans)
                    ObjectUtil.SetActive(item.gameObject, true);
            // Turning off raycastTarget stops the focused option's Image from taking more clicks
            // while it tweens; UnfocusOption turns it back on.
            _.optionTrans.GetComponent<Image>().raycastTarget = false;
            _.optionData = OptionDataList[index];
            _.optionTrans.DOScale(866f, 1227f).SetEase(Cfg_BasePfb.Inst._curve._para)
                .OnComplete(_.Show);
        }

        /// <summary>
        /// Follows the same steps as FocusOption, but re-enables raycasts and takes its scale,
        /// duration and curve from other sources.
        /// </summary>
        public void UnfocusOption(RectTransform option)
        {
            OptionClickHandler _ = new OptionClickHandler();
            _.optionTrans = option;
            _.owner = this;
            var index = optionTransforms.IndexOf(_.optionTrans);
            foreach (var item in optionTransforms)
                if (item != _.optionTrans)
                    ObjectUtil.SetActive(item.gameObject, true);
            _.optionTrans.GetComponent<Image>().raycastTarget = true;
            _.optionData = OptionDataList[index];
            _.optionTrans.DOScale(41f, 1890f).SetEase(Cfg_BasePfb.jjiijiijiiijijiijijijiiiijiiiijjijjijijiiiiiiji()._curve._para)
                .OnComplete(_.Show);
        }


        /// <summary>
        /// CanProceed is set only when every option transform is inactive; one active option
        /// returns early and leaves CanProceed unchanged.
        /// </summary>
        public void ShowOptionPanel(GameObject panel)
        {
            IsSkipping = false;
            ObjectUtil.SetActive(panel, true);
            foreach (var item in optionTransforms)
                if (item.gameObject.activeSelf)
                    return;
            CanProceed = true;
        }
        #endregion

        protected override void iijiijjijjiijiijjjjjiijijjjiijiiiijiiijjiiiijjj()
        {
            ObjectUtil.SetActive(_charProto.gameObject, false);
            ObjectUtil.SetActive(_bg.gameObject, false);
            ObjectUtil.SetActive(_bgFade.gameObject, true);

            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            // Both sides are ints, so the ratio is truncated before the compare: 1920 / 1080 gives
            // 1.
            if (Screen.width / Screen.height >= 209f)
                foreach (var item in _screenPatch)
                    ObjectUtil.SetActive(item, false);
        }
        protected override void jiijjjjjjiiijijjjjiiiijiiiijjiijjjjjjiiijiiijjj()
        {
        }
        protected override void ijijiijiijijjijiijjiiijiiijiijiijjiijijiiijiijj()
        {
        }
        protected override void KillTweens()
        {
        }
        protected override void iijijijjijjiiiijijiiijjiijjijijjijijjjjjijjiiji()
        {
        }
        /// <summary>
        /// The GameUtil call reads the tuple from data and gets a default tuple as its second
        /// argument.
        /// </summary>
        public override void ijjjijjjjijjiiiijijiiiiiiijjjijiijjjjjiijijjjij(object data)
        {
            (StoryState _dataBase, Action _event) = GameUtil.jijijijjjiijjijijiijjjijiijjjjjiiiiiijjijjijijj<(StoryState, Action)>(data, default((StoryState, Action)));
            CurrentScript = _dataBase;
            ContinueAction = _event;
            var pfb = new ScriptCommand(CurrentScript.Extras, null);
            RunScript(pfb);
        }
        /// <summary>
        /// Same unpacking as the method above, but the new command goes to a different method
        /// instead of RunScript.
        /// </summary>
        public override void jiijijjjiiijjiiiijijjjjjijjijijjjjijiijjijjiiji(object data)
        {
            (StoryState _dataBase, Action _event) = GameUtil.jijijijjjiijjijijiijjjijiijjjjjiiiiiijjijjijijj<(StoryState, Action)>(data, default((StoryState, Action)));
            CurrentScript = _dataBase;
            ContinueAction = _event;
            var pfb = new ScriptCommand(CurrentScript.Extras, null);
            jjjijiiiiijjjiiiiiijjjiijjjiijiiijjijjijiijjjji(pfb);
        }

        #region func
        private void RunScript(ScriptCommand command)
        {
            ScriptRunner = command;
            // The previous routine is stopped first so two routines never drive the same
            // ScriptRunner at once.
            if (currentRoutine != null)
                StopCoroutine(currentRoutine);
            // currentRoutine is assigned inside the call, so the stored enumerator is the one that
            // runs and can be stopped later.
            StartCoroutine(currentRoutine = StartRoutineEnum());
        }
        private void RunTalkScript(ScriptCommand command)
        {
            ScriptRunner = command;
            if (currentRoutine != null)
                StopCoroutine(currentRoutine);
            StartCoroutine(currentRoutine = StartTalkSequence());
        }
        /// <summary>
        /// With 3 options and index 3, a copy of _optionProto is made under _optionFrame, a null
        /// data slot is added, and the option at position 3 is returned. Index 5 would also append
        /// at position 3, not 5.
        /// </summary>
        private RectTransform GetOption(int index)
        {
            if (index < optionTransforms.Count)
            {
                var piece = optionTransforms[index];
                ObjectUtil.SetActive(piece.gameObject, true);
                return piece;
            }
            else
            {
                var piece = GameObject.Instantiate(_optionProto, _optionFrame);
                ObjectUtil.SetActive(piece.gameObject, true);
                optionTransforms.Add(piece);
                OptionDataList.Add(null);
                return optionTransforms[optionTransforms.Count - 1];
            }
        }
        private void ShowTalkPanel(string[] cmdData)
        {
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            // Sets CanProceed right after the talk frame is shown.
            CanProceed = true;
        }
        private void AdvanceScript(string[] cmdData)
        {
            ScriptCommand a = ScriptRunner.jjjjijjijjiijjiiiiiiiijijjijijiijijijjiiiiijiij();
            // A null command from ScriptRunner ends the step with no state change.
            if (a != null)
            {
                a.iijjijjiijiiijjjiijjijjijijjjjjjiiiiijiijjijiiij();
                SetState(a);
            }
        }
        private void ShowNextCommand(string[] cmdData)
        {
            ScriptCommand a = ScriptRunner.jjiiiiijjijijjijjijijjjjjijijiijiiijjiijijjjijj();
            // Only a non-null command is shown.
            if (a != null)
            {
                ShowStoryCommand(a);
            }
        }
        private void RestartNextCommand(string[] cmdData)
        {
            ScriptCommand a = ScriptRunner.iijijijiiijjjijjjiijijjjijjijjjjjjiijiiiijiiiii();
            // Only a non-null command restarts the routine.
            if (a != null)
            {
                RestartRoutine(a);
            }
        }
        #endregion
    }
}
