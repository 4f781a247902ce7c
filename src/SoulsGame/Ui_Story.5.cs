/*
 * Drives a story screen from a ScriptRunner and a shared set of option objects. OnShow and
 * OnResume unpack a (StoryState, Action) parameter into CurrentScript and ContinueAction, then
 * wrap CurrentScript.Extras in a ScriptCommand: OnShow displays it through ShowStoryCommand and
 * OnResume runs it through ExecuteCommand. The command handlers fetch a command or cursor from
 * ScriptRunner, sometimes adjust it, and pass it on, doing nothing when the result is null.
 * BlockProceed, AllowProceed, CancelProceed and RestoreView all write the shared CanProceed flag,
 * and every one leaves it untouched while any option object is active.
 */
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace SoulsGame
{
    public partial class Ui_Story : Ui_Generic
    {
        private void ShowNextCommand(string[] cmdData)
        {
            var cmdObj = ScriptRunner.NextCommand();
            if (cmdObj != null)
            {
                cmdObj.Reset();
                ShowStoryCommand(cmdObj);
            }
        }

        public override void OnShow(object param)
        {
            // If param is not a (StoryState, Action) tuple, CastOr returns the default tuple, so
            // both CurrentScript and ContinueAction become null.
            var (script, callBack) = GameUtil.CastOr<(StoryState, Action)>(param, default((StoryState, Action)));

            CurrentScript = script;
            ContinueAction = callBack;

            // The Extras of the new script become a command with a null second argument, which is
            // shown before any ScriptRunner handler runs.
            ScriptCommand cmdObj = new ScriptCommand(CurrentScript.Extras, null);
            ShowStoryCommand(cmdObj);
        }

        public void RestoreView(GameObject target)
        {
            // Skipping is turned off even when an active option makes the method return early.
            IsSkipping = false;
            ObjectUtil.SetActive(target, true);
            foreach (var element in optionTransforms)
            {
                if (element.gameObject.activeSelf)
                {
                    return;//如果剩余选项商业存在则返回
                }
            }
            // This reaches true only when no option is active, and unlike AllowProceed it does not
            // check whether _talkMsg is typing.
            CanProceed = true;
        }

        private void RunCurrentCommand(string[] cmdData)
        {
            var cmdObj = ScriptRunner.CurrentCommand();
            if (cmdObj != null)
            {
                RunCommand(cmdObj);
            }
        }

        public void BlockProceed()
        {
            foreach (var element in optionTransforms)
            {
                if (element.gameObject.activeSelf)
                {
                    return;//如果剩余选项商业存在则返回
                }
            }

            //有文字渲染中不发动
            if (!StatCalculator.IsTyping(_talkMsg))
            {
                CanProceed = false;
            }
        }

        public void AllowProceed()
        {
            foreach (var element in optionTransforms)
            {
                if (element.gameObject.activeSelf)
                {
                    return;//如果剩余选项商业存在则返回
                }
            }
            //有文字渲染中不发动
            if (!StatCalculator.IsTyping(_talkMsg))
            {
                CanProceed = true;
            }
        }

        private RectTransform GetOption(int index)
        {
            // An index inside the pool reuses and reactivates an existing option, so with three
            // pooled options GetOption(1) creates nothing.
            if (index < optionTransforms.Count)
            {
                RectTransform option = optionTransforms[index];
                ObjectUtil.SetActive(option.gameObject, true);
                return option;
            }
            // Otherwise one clone of the prototype is added under _optionFrame, so with three
            // pooled options GetOption(3) creates a fourth.
            var newOption = UnityEngine.Object.Instantiate<RectTransform>(_optionProto, _optionFrame);
            ObjectUtil.SetActive(newOption.gameObject, true);
            optionTransforms.Add(newOption);

            // A default entry is added so that OptionDataList stays index-aligned with
            // optionTransforms.
            OptionDataList.Add(default);
            return optionTransforms[optionTransforms.Count - 1];
        }

        public void CancelProceed()
        {
            foreach (var element in optionTransforms)
            {
                if (element.gameObject.activeSelf)
                {
                    return;//如果剩余选项商业存在则返回
                }
            }
            //有文字渲染中不发动
            if (!StatCalculator.IsTyping(_talkMsg))
            {
                CanProceed = false;
            }
        }

        private void ExecuteLastCommand(string[] cmdData)
        {
            var cmdObj = ScriptRunner.LastCommand();
            if (cmdObj != null)
            {
                ExecuteCommand(cmdObj);
            }
        }

        protected override void OnSetupBase()
        {
            // The prototypes are hidden so that only their clones appear, and the text fields are
            // hidden through their parent containers.
            ObjectUtil.SetActive(_charProto.gameObject, false);
            ObjectUtil.SetActive(_bg.gameObject, false);
            ObjectUtil.SetActive(_bgFade.gameObject, false);
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, false);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, false);
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            // The float cast avoids integer division: 1920x1080 gives 1.7777778 and turns the
            // patches on, while 1024x768 gives about 1.33 and leaves them as they were.
            if ((float)Screen.width / Screen.height >= 1.7777778f)
            {
                foreach (var patch in _screenPatch)
                {
                    ObjectUtil.SetActive(patch, true);
                }
            }
        }

        public override void OnResume(object param)
        {
            var (script, callBack) = GameUtil.CastOr<(StoryState, Action)>(param, default((StoryState, Action)));

            CurrentScript = script;
            ContinueAction = callBack;

            ScriptCommand cmdObj = new ScriptCommand(CurrentScript.Extras, null);
            // Unlike OnShow, resuming passes the command to ExecuteCommand rather than to
            // ShowStoryCommand.
            ExecuteCommand(cmdObj);
        }

        protected override void OnCleanup()
        {
        }

        void RunScriptCommand(string[] cmdData)
        {
            // These handlers all work on the cursor from GetParent and differ only in the cursor
            // call made before the cursor is shown again.
            ItemCursor cursor = ScriptRunner.GetParent();
            if (cursor != null)
            {
                cursor.Advance();
                ShowStoryCommand(cursor);
            }
        }

        void HandleApplyCommand(string[] cmdData)
        {
            ItemCursor cursor = ScriptRunner.GetParent();
            if (cursor != null)
            {
                cursor.Skip();
                ShowStoryCommand(cursor);
            }
        }

        void HandleShowCommand(string[] cmdData)
        {
            ItemCursor cursor = ScriptRunner.GetParent();
            if (cursor != null)
            {
                cursor.Reset();
                ShowStoryCommand(cursor);
            }
        }

        void HandleNextCommand(string[] cmdData)
        {
            ItemCursor cursor = ScriptRunner.GetParent();
            if (cursor != null)
            {
                cursor.Rewind();
                ShowStoryCommand(cursor);
            }
        }

        void RunBranchCommand(string[] data)
        {
            // The branch cursor is shown as returned, with no cursor call first.
            ItemCursor command = ScriptRunner.TakeBranch();

            if (command != null)
            {
                ShowStoryCommand(command);
            }
        }

        void RunLastCommand(string[] data)
        {
            ItemCursor command = ScriptRunner.GetParent();

            if (command != null)
            {
                command.Reset();
                ShowStoryCommand(command);
            }
        }
    }
}
