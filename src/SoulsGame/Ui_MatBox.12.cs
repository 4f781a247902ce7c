/*
 * Fills the material slots from a boxed tuple holding requirement pairs, a ratio and a callback.
 * Each pair's key is looked up first in ObjectConfig, where the owned count is the number of
 * matching non-skill cards. If that lookup fails, the key is looked up in Cfg_Item, where the
 * owned count comes from the pack. Any shortfall is shown in red and clears isSuccess, which sets
 * the title and decides whether the callback is stored or the cancel button is hidden.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_MatBox : Ui_Generic
	{
		#region 编辑器
#pragma warning disable 0649

		[SerializeField] Text _title;
		[SerializeField] GameObject[] _matSlot;
		[SerializeField] GameObject _btnCancel;

#pragma warning restore 0649
		#endregion
		Action completionCallback;
		public override void InitData(System.Object obj1)
		{
			// The cast fails at run time unless obj1 is exactly this tuple type.
			var tmp = ((KeyValI[] res, float ratio, Action f))obj1;
			var mats = tmp.res;
			var ratio = tmp.ratio;
			var f = tmp.f;
			bool isSuccess = true;
			for (int i = 0; i < mats.Length; i++)
			{
				// Entries beyond the number of slots are dropped without any check, so they never
				// affect isSuccess.
				if (i > _matSlot.Length - 1)
				{
					break;
				}
				var slot = _matSlot[i];
				var curMat = mats[i];

				ObjectUtil.SetActive(slot, true);
				//obj
				var objCfg = ObjectConfig.FetchInstance().GetById(curMat._key);
				if (objCfg != null)
				{
					UnityExtensions.FindText(slot, "boss").text = objCfg.GetName();
					var tex2d = UnityExtensions.GetTexture(objCfg._img, "\r", false);
					UnityExtensions.FindRawImage(slot, "tradeValue").texture = tex2d;
					UnityExtensions.FindText(slot, "objKill").text = curMat._val.ToString();
					var goHasCnt = UnityExtensions.FindText(slot, "{0}_{1}_{2}");
					// Object entries ignore ratio and compare the card count directly with _val.
					var fnL = GameState.CardCollection.FindAll(val => !val.rIsSkillCard && val.rObjCfg._id == curMat._key);
					if (fnL.Count >= curMat._val)
					{
						goHasCnt.text = fnL.Count.ToString();
					}
					else
					{
						goHasCnt.text = UnityExtensions.LookupText(fnL.Count.ToString(), Color.red, 0);
						isSuccess = false;
					}

					// Skipping ahead means a key found in ObjectConfig is never also checked in
					// Cfg_Item.
					continue;
				}
				//材料
				var matCfg = Cfg_Item.GetInstance().GetById(curMat._key);
				if (matCfg != null)
				{
					UnityExtensions.FindText(slot, "defect").text = matCfg.GetName();
					var tex2d = UnityExtensions.GetTexture(matCfg._icon, " (", true);
					UnityExtensions.FindRawImage(slot, "ic/Effect_eq_icon_nb").texture = tex2d;
					var goHasCnt = UnityExtensions.FindText(slot, "_g");
					// The cast truncates, so with _val 5 and ratio 1.5 the product 7.5 becomes 7
					// before it is passed to SumInts.
					var needCnt = UnityExtensions.SumInts((int)(curMat._val * ratio), 0);
					goHasCnt.text = needCnt.ToString();
					var goDef = UnityExtensions.FindText(slot, "defect");
					var defCnt = GameState.GetPackCount(curMat._key);
					if (defCnt >= needCnt)
					{
						goDef.text = defCnt.ToString();
					}
					else
					{
						goDef.text = UnityExtensions.LookupText(defCnt.ToString(), Color.red, 1);
						isSuccess = false;
					}
				}
			}
			// isSuccess starts true, so an empty array, or keys found in neither config, still
			// counts as success.
			if (isSuccess)
			{
				_title.text = UnityExtensions.Localize("lv0");
				completionCallback = f;
			}
			else
			{
				ObjectUtil.SetActive(_btnCancel, false);
				_title.text = UnityExtensions.Localize("Button");
			}
		}
	}
}
