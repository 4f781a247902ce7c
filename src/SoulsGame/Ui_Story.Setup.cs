/*
 * Handles skip taps, lays out the story screen, starts a story from a (ConfigEntry, Action)
 * request, and animates a picked option. While any pooled option frame is active, the skip and
 * finish-talk handlers leave CanProceed alone. SelectOption finds a frame's data by its shared
 * index in optionTransforms and OptionDataList, then calls the handler's Show once the scale tween
 * ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Story : Ui_Generic
	{
		public void ui_btnSkip(GameObject objTag)
		{
			IsSkipping = true;
			ObjectUtil.SetActive(objTag, false);
			
			foreach(var trans in optionTransforms)
			{
				if (trans.gameObject.activeSelf)
				{
					return;
				}
			}
			
			CanProceed = false;
		}
		
		protected override void OnPrepare()
		{
		}

		protected void ApplyLayout()
		{
			ObjectUtil.SetActive(_charProto.gameObject, false);
			ObjectUtil.SetActive(_bg.gameObject, false);
			ObjectUtil.SetActive(_bgFade.gameObject, false);
			ObjectUtil.SetActive(_talkMsg.rectTransform.parent.gameObject, true);
			ObjectUtil.SetActive(_talkCharName.rectTransform.parent.gameObject, true);
			ObjectUtil.SetActive(_optionProto.gameObject, false);
			// The float cast keeps the fraction. For example, 2340 by 1080 gives about 2.17, so
			// the patches switch on.
			if ((float)Screen.width / Screen.height >= 1.7777778f)
			{
				GameObject[] patches = _screenPatch;
				for (int i = 0; i < patches.Length; i += 1)
				{
					ObjectUtil.SetActive(patches[i], true);
				}
			}
		}

		public override void init(object uiReq)
		{
			(ConfigEntry script, Action callback) = UnityExtensions.CastTo(uiReq, default((ConfigEntry, Action)));
			CurrentScript = script;
			ContinueAction = callback;
			ItemCursor cursor = new ItemCursor(CurrentScript.Extras, null);
			ShowStoryCommand(cursor);
		}

		public void SelectOption(RectTransform optionTrans)
		{
			var handler = new OptionClickHandler();
			handler.optionTrans = optionTrans;
			handler.owner = this;
			// The frame must be in optionTransforms, because -1 would throw at the OptionDataList
			// lookup.
			int index = optionTransforms.IndexOf(handler.optionTrans);
			foreach (var trans in optionTransforms)
			{
				if (trans != handler.optionTrans)
				{
					ObjectUtil.SetActive(trans.gameObject, false);
				}
			}
			// The chosen frame ignores taps while it scales.
			handler.optionTrans.GetComponent<Image>().raycastTarget = false;
			handler.optionData = OptionDataList[index];
			handler.optionTrans.DOScale(918f, 802f)
				.SetEase(Cfg_BasePfb.Inst._curve._para)
				.OnComplete(handler.Show);
		}

		public void TryFinishTalk()
		{
			foreach(var trans in optionTransforms)
			{
				if (trans.gameObject.activeSelf)
				{
					return;
				}
			}
			
			// When this returns true, CanProceed keeps its value.
			if (CardDraw.FinishTypewriter(_talkMsg))
				return;
			
			CanProceed = false;
		}
	}
}
