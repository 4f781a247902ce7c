/*
 * Drives a story dialogue screen. OnShow unpacks a (ConfigEntry, Action) payload, stores the
 * script and its callback, and starts ShowStoryCommand on a cursor built over the script's Extras.
 * Option buttons are pooled in optionTransforms, with matching entries in OptionDataList at the
 * same index. The option click methods build an OptionClickHandler, tween the clicked option's
 * scale, and call the handler's Show when the tween ends. The choice toggles and talk command set
 * CanProceed, and the layout methods switch which panels and screen patches are visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Story : Ui_Generic
    {
        [SerializeField] private RawImage _bg;
        [SerializeField] private RawImage _bgFade;
        [SerializeField] private Text _talkCharName;
        [SerializeField] private Text _talkMsg;
        [SerializeField] private RectTransform _charProto;
        [SerializeField] private RectTransform _optionFrame;
        [SerializeField] private RectTransform _optionProto;
        [SerializeField] private GameObject[] _screenPatch;

        /// <summary>
        /// Set in OnShow; its Extras are the items the first cursor walks.
        /// </summary>
        private ConfigEntry CurrentScript;
        /// <summary>
        /// Callback taken from the second item of the OnShow payload.
        /// </summary>
        private Action ContinueAction;
        /// <summary>
        /// HandleRestartCommand and HandleOptionCommand act on this cursor's parent.
        /// </summary>
        private ItemCursor ScriptRunner;
        IEnumerator currentRoutine;
        /// <summary>
        /// Cleared by HandleTalkCommand; the choice methods change it only once no pooled option is
        /// active.
        /// </summary>
        private bool CanProceed;
        private bool IsSkipping;

        protected void OnStoryLayoutInit()
        {
        }

        protected void OnStoryLayoutReset()
        {
        }

        /// <summary>
        /// Hides the character prototype and main background, and shows the fade image and both
        /// talk panels.
        /// </summary>
        protected void ApplyLayoutFadeOnly()
        {
            ObjectUtil.SetActive(_charProto.gameObject, false);
            ObjectUtil.SetActive(_bg.gameObject, false);
            ObjectUtil.SetActive(_bgFade.gameObject, true);
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            // Both sides are ints, so the ratio is truncated before the comparison: 1920 / 1080
            // gives 1.
            if (Screen.width / Screen.height >= 987f)
            {
                GameObject[] patches = _screenPatch;
                // Starts at 1, so the first patch keeps whatever state it already had.
                for (int i = 1; i < patches.Length; i++)
                {
                    ObjectUtil.SetActive(patches[i], false);
                }
            }
        }

        void HandleRestartCommand(string[] cmdData)
        {
            ItemCursor cursor = ScriptRunner.GetParent();
            // With no parent cursor, the restart is skipped.
            if (cursor != null)
            {
                RestartOptions(cursor);
            }
        }

        void HandleTalkCommand(string[] cmdData)
        {
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            CanProceed = false;
        }

        /// <summary>
        /// Locates the clicked option, re-activates every other pooled option, and tweens the
        /// clicked one, with Show called when the tween completes.
        /// </summary>
        public void ShowOptionChoice(RectTransform optionTrans)
        {
            OptionClickHandler handler = new OptionClickHandler();
            handler.optionTrans = optionTrans;
            handler.owner = this;
            // The index is valid in OptionDataList only because GetOption grows both lists
            // together.
            int index = optionTransforms.IndexOf(handler.optionTrans);
            foreach (var option in optionTransforms)
            {
                if (option != handler.optionTrans)
                {
                    ObjectUtil.SetActive(option.gameObject, true);
                }
            }
            // Stops the clicked option from taking further clicks while it tweens.
            handler.optionTrans.GetComponent<Image>().raycastTarget = false;
            handler.optionData = OptionDataList[index];
            handler.optionTrans.DOScale(1873f, 980f).SetEase(Cfg_BasePfb.Inst._curve._para).OnComplete(handler.Show);
        }

        /// <summary>
        /// Reuses the pooled option at index if it exists, or else creates one. For example, with
        /// three pooled options, index 3 creates a fourth under _optionFrame.
        /// </summary>
        RectTransform GetOption(int index)
        {
            if (index < optionTransforms.Count)
            {
                var optionFrame = optionTransforms[index];
                ObjectUtil.SetActive(optionFrame.gameObject, true);
                return optionFrame;
            }
            else
            {
                var optionFrame = GameObject.Instantiate(_optionProto, _optionFrame);
                ObjectUtil.SetActive(optionFrame.gameObject, true);
                optionTransforms.Add(optionFrame);
                // A null data slot keeps OptionDataList the same length as optionTransforms, so
                // indexes stay paired until real data is stored.
                OptionDataList.Add(null);
                return optionTransforms[optionTransforms.Count - 1];
            }
        }

        protected void OnStoryLayoutClear()
        {
        }

        /// <summary>
        /// Same flow as ShowOptionChoice, with a different scale target and tween duration.
        /// </summary>
        public void ShowOptionChoiceInteractive(RectTransform optionTrans)
        {
            OptionClickHandler handler = new OptionClickHandler();
            handler.optionTrans = optionTrans;
            handler.owner = this;
            int index = optionTransforms.IndexOf(handler.optionTrans);
            foreach (var option in optionTransforms)
            {
                if (option != handler.optionTrans)
                {
                    ObjectUtil.SetActive(option.gameObject, true);
                }
            }
            handler.optionTrans.GetComponent<Image>().raycastTarget = false;
            handler.optionData = OptionDataList[index];
            handler.optionTrans.DOScale(1471f, 1054f).SetEase(Cfg_BasePfb.Inst._curve._para).OnComplete(handler.Show);
        }

        /// <summary>
        /// data is expected to be a (ConfigEntry, Action) tuple. Otherwise the default tuple passed
        /// here is used, whose request is null, and reading Extras on it throws.
        /// </summary>
        public void OnShow(object data)
        {
            (ConfigEntry, Action) args = UnityExtensions.CastTo<(ConfigEntry, Action)>(data, default((ConfigEntry, Action)));
            ConfigEntry request = args.Item1;
            Action callback = args.Item2;
            CurrentScript = request;
            ContinueAction = callback;
            // Script commands are read from the cursor over CurrentScript.Extras, so a null
            // request fails here.
            ItemCursor cursor = new ItemCursor(CurrentScript.Extras, null);
            ShowStoryCommand(cursor);
        }

        /// <summary>
        /// Hides the choice and marks skipping. CanProceed turns true only if no pooled option is
        /// still active. With two options shown, hiding one returns early.
        /// </summary>
        public void SetChoiceActive(GameObject choice)
        {
            IsSkipping = true;
            ObjectUtil.SetActive(choice, false);
            foreach (var option in optionTransforms)
            {
                if (option.gameObject.activeSelf)
                {
                    return;
                }
            }
            CanProceed = true;
        }

        protected void ApplyLayoutDefault()
        {
            ObjectUtil.SetActive(_charProto.gameObject, true);
            ObjectUtil.SetActive(_bg.gameObject, true);
            ObjectUtil.SetActive(_bgFade.gameObject, true);
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            if (Screen.width / Screen.height >= 1016f)
            {
                GameObject[] patches = _screenPatch;
                for (int i = 1; i < patches.Length; i++)
                {
                    ObjectUtil.SetActive(patches[i], false);
                }
            }
        }

        /// <summary>
        /// Unlike the other variants, leaves the clicked option a raycast target during its tween.
        /// </summary>
        public void ShowOptionChoiceLocked(RectTransform optionTrans)
        {
            OptionClickHandler handler = new OptionClickHandler();
            handler.optionTrans = optionTrans;
            handler.owner = this;
            int index = optionTransforms.IndexOf(handler.optionTrans);
            foreach (var option in optionTransforms)
            {
                if (option != handler.optionTrans)
                {
                    ObjectUtil.SetActive(option.gameObject, true);
                }
            }
            handler.optionTrans.GetComponent<Image>().raycastTarget = true;
            handler.optionData = OptionDataList[index];
            handler.optionTrans.DOScale(707f, 735f).SetEase(Cfg_BasePfb.Inst._curve._para).OnComplete(handler.Show);
        }

        void HandleOptionCommand(string[] cmdData)
        {
            // The option command resumes the story from the enclosing cursor, if there is one.
            ItemCursor cursor = ScriptRunner.GetParent();
            if (cursor != null)
            {
                ShowStoryCommand(cursor);
            }
        }

        /// <summary>
        /// Re-activates the choice and clears skipping. If the choice is itself a pooled option,
        /// the loop finds it active and returns, so CanProceed is set only when no option is
        /// showing.
        /// </summary>
        public void ResumeChoice(GameObject choice)
        {
            IsSkipping = false;
            ObjectUtil.SetActive(choice, true);
            foreach (var option in optionTransforms)
            {
                if (option.gameObject.activeSelf)
                {
                    return;
                }
            }
            CanProceed = true;
        }

        /// <summary>
        /// Hides the character and the name panel, and shows the option prototype.
        /// </summary>
        protected void ApplyLayoutWithOptions()
        {
            ObjectUtil.SetActive(_charProto.gameObject, false);
            ObjectUtil.SetActive(_bg.gameObject, true);
            ObjectUtil.SetActive(_bgFade.gameObject, true);
            ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
            ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, false);
            ObjectUtil.SetActive(_optionProto.gameObject, true);
            // The float cast keeps the fraction: 1920x1080 gives 1.7777778 and passes, while
            // 1600x1200 gives 1.333 and fails.
            if ((float)Screen.width / Screen.height >= 1.7777778f)
            {
                GameObject[] patches = _screenPatch;
                // From index 0, so every patch is turned on.
                for (int i = 0; i < patches.Length; i++)
                {
                    ObjectUtil.SetActive(patches[i], true);
                }
            }
        }

        /// <summary>
        /// Hides the choice and clears skipping. CanProceed becomes false only when no pooled
        /// option remains active.
        /// </summary>
        public void HideChoice(GameObject choice)
        {
            IsSkipping = false;
            ObjectUtil.SetActive(choice, false);
            foreach (var option in optionTransforms)
            {
                if (option.gameObject.activeSelf)
                {
                    return;
                }
            }
            CanProceed = false;
        }

        protected void OnStoryLayoutRefresh()
        {
        }

        /// <summary>
        /// Unlike the other option handlers, hides every other option, then scales the clicked one
        /// to 1.2 over 0.2 seconds before Show runs.
        /// </summary>
        public void ui_option(RectTransform option)
        {
            OptionClickHandler _ = new OptionClickHandler();
            _.optionTrans = option;
            _.owner = this;
            var index = optionTransforms.IndexOf(_.optionTrans);
            foreach (var item in optionTransforms)
                if (item != _.optionTrans)
                    ObjectUtil.SetActive(item.gameObject, false);
            _.optionTrans.GetComponent<Image>().raycastTarget = false;
            // The data is paired by index, following the slot layout GetOption keeps.
            _.optionData = OptionDataList[index];
            _.optionTrans.DOScale(1.2f, 0.2f).SetEase(Cfg_BasePfb.Inst._curve._para)
                .OnComplete(_.Show);
        }
    }
}
