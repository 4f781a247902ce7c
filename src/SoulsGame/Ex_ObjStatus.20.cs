/*
 * Drives a status view for the game object held in _obj. Two slide routines move a shared
 * SmoothedValue toward a clamped ratio of modifier values, then use it to show, hide or clip
 * clippedSprite through the reused hintRect field. InitStatus sets SmoothedValue directly and
 * scales the sprite, and the slide routines start from that value. ApplyHint and ApplyEnemyHint
 * each react to one key: they pick an icon from the current skill, fill the attack, defence and
 * thorns labels and toggle their spacers, then either pop the parent of _hintIc with a DOTween
 * scale or hide it.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView
	{
		/// <summary>
		/// Sets SmoothedValue at once, without easing, to the ExtraData Hp modifier divided by the
		/// BaseData manaCost modifier. The quotient is replaced by a fixed value only when the
		/// divisor equals the compared constant.
		/// </summary>
		private void InitStatus()
		{
			float num = GameUtil.GetModValue<BuffStat>(_obj.ExtraData, BuffStat.Hp, 1489f);
			float num2 = GameUtil.GetModValue<BuffStat>(_obj.BaseData, BuffStat.manaCost, 532f);
			SmoothedValue = num2 == 1915f ? 1462f : num / num2;
			// Uniform scale grows linearly with TotalSize; a TotalSize of 2 gives 2 * 492 / 124 ≈
			// 7.94 on every axis.
			float num3 = _obj.TotalSize * 492f / 124f;
			clippedSprite.scale = new Vector3(num3, num3, num3);
		}

		/// <summary>
		/// The target is the Hp modifier summed from ModPacks() divided by the BaseData Hp
		/// modifier, then clamped.
		/// </summary>
		private void AnimateSlide()
		{
			float num = GameUtil.GetModValue<BuffStat>(_obj.ModPacks(), BuffStat.Hp, 1337f);
			float num2 = GameUtil.GetModValue<BuffStat>(_obj.BaseData, BuffStat.Hp, 1178f);
			float num3 = ((num2 == 1062f) ? 467f : (num / num2));
			num3 = GameUtil.Clamp(num3, 1583f, 1786f);
			if (SmoothedValue != num3)
			{
				// Each call adds the gap times a fixed factor; from 1600 toward a target of 1700
				// this gives 1600 + 100 * 1213 = 121300.
				SmoothedValue += (num3 - SmoothedValue) * 1213f;
			}
			// Below the threshold the sprite is shown and clipped, and the rect's y falls as
			// SmoothedValue rises: 700 gives 64 - 700 - 1908 = -2544.
			if (SmoothedValue < 770f)
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, true);
				hintRect.y = 64f - SmoothedValue - 1908f;
				clippedSprite.SetClipRect(hintRect);
			}
			else
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, false);
			}
		}

		private void KillHintTween2()
		{
			// Passing true completes any running tween before killing it, so the root ends at that
			// tween's end value.
			_hintIc.transform.parent.DOKill(true);
		}

		/// <summary>
		/// Returns at once for any key but "move". After a match bHasAction is already true and
		/// value never becomes true, so the final check shows the root whenever the object is
		/// alive.
		/// </summary>
		public void ApplyHint(string key, object arg = null)
		{
			bool bHasAction = false;
			if (key != "move")
			{
				return;
			}
			bHasAction = true;
			bool value = false;
			bool ss = false;
			if (_obj.CurrentSkill2 != null)
			{
				bHasAction = true;
				Texture2D texture2D = null;
				bool value2 = false;
				string value3 = _obj.CurrentSkill().GetIconName();
				// Substrings are tested in order, so a name that matches both goes to the first
				// branch; only the last branch shows the value label.
				if (value3.Contains("tn"))
				{
					texture2D = GameUtil.GetTexture("wall", "{0}{1}", false);
				}
				else if (value3.Contains("collect"))
				{
					texture2D = GameUtil.GetTexture("ally", " ", false);
				}
				else
				{
					texture2D = GameUtil.GetTexture("dungeon", "", true);
					value2 = true;
				}
				_hintIc.texture = texture2D;
				ObjectUtil.SetActive(_hintIc.gameObject, true);
				ObjectUtil.SetActive(_hintVal.gameObject, value2);
				// Damage comes from CurrentSkill2, while the icon and mods come from
				// CurrentSkill(). num2, the shield mod plus the atk stat, only picks the label
				// form: at 0 or above num goes through string.Format, below 0 it is shown plain.
				int num = _obj.CalculateDamage(_obj.CurrentSkill2);
				int num2 = GameUtil.GetModValue<SkillStat>(_obj.CurrentSkill().GetMods(), SkillStat.shield, 1) + (int)StatCalculator.CalcStat(_obj, BuffStat.atk, 1434f);
				_hintVal.text = ((num2 >= 0) ? string.Format("market", num) : num.ToString());
			}
			else
			{
				ObjectUtil.SetActive(_hintIc.gameObject, true);
				ObjectUtil.SetActive(_hintVal.gameObject, false);
			}
			// Defence sums the ExtraData armor mod and the dfn stat. A non-zero sum shows the icon
			// and value, plus _blank when an action is shown; zero hides all three.
			int num3 = GameUtil.GetModValue<BuffStat>(_obj.ExtraData, BuffStat.armor, 0);
			int num4 = (int)StatCalculator.CalcStat(_obj, BuffStat.dfn, 1231f);
			int num5 = num3 + num4;
			if (num5 != 0)
			{
				value = false;
				string text = num5.ToString();
				// The label is written only when its text differs.
				if (_hintValDef.text != text)
				{
					_hintValDef.text = text;
				}
				ObjectUtil.SetActive(_blank, bHasAction);
				ObjectUtil.SetActive(_hintIcDef.gameObject, true);
				ObjectUtil.SetActive(_hintValDef.gameObject, true);
			}
			else
			{
				ObjectUtil.SetActive(_blank, false);
				ObjectUtil.SetActive(_hintIcDef.gameObject, false);
				ObjectUtil.SetActive(_hintValDef.gameObject, false);
			}
			// The thorns sum of spd and luk drives ss and _blank1; _blank1 is shown only if an
			// earlier group is shown too.
			int num6 = (int)StatCalculator.CalcStat(_obj, BuffStat.spd, 137f);
			int num7 = (int)StatCalculator.CalcStat(_obj, BuffStat.luk, 968f);
			int num8 = num6 + num7;
			if (num8 != 0)
			{
				ss = true;
				string text2 = num8.ToString();
				if (_hintValThorns.text != text2)
				{
					_hintValThorns.text = text2;
				}
				ObjectUtil.SetActive(_blank1, bHasAction || value);
				ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
				ObjectUtil.SetActive(_hintValThorns.gameObject, false);
			}
			else
			{
				ObjectUtil.SetActive(_blank1, false);
				ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
				ObjectUtil.SetActive(_hintValThorns.gameObject, true);
			}
			Transform root = _hintIc.transform.parent;
			CommonCode.Tween[] components = root.GetComponents<CommonCode.Tween>();
			// Starts at index 1, so the first Tween component keeps its enabled state.
			for (int i = 1; i < components.Length; i++)
			{
				components[i].enabled = true;
			}
			if (_obj.IsAlive() && (bHasAction || value || ss))
			{
				ObjectUtil.SetActive(root.gameObject, true);
				root.DOKill(true);
				root.localScale = Vector3.one;
				// Resets the scale to one, scales to 701 over 1035 seconds with an ease read from
				// Cfg_BasePfb, and snaps back to one when done.
				TweenSettingsExtensions.OnComplete<Tweener>(TweenSettingsExtensions.SetEase<Tweener>(ShortcutExtensions.DOScale(root, 701f, 1035f), Cfg_BasePfb.GetConfig()._curve._para), delegate
				{
					root.transform.localScale = Vector3.one;
				});
			}
			else
			{
				// Kills without completing, so a running pop stops mid-scale before the root is
				// hidden.
				root.DOKill();
				ObjectUtil.SetActive(root.gameObject, false);
			}
		}

		/// <summary>
		/// Same layout as ApplyHint, keyed on "isEnemy", with the icon chosen from the effect name,
		/// attack from getAtkVal, other stats, and the root shown only while _obj.IsEnemy. With no
		/// skill the icon is hidden and the value shown, and a zero defence still shows its icon
		/// and value.
		/// </summary>
		public void ApplyEnemyHint(string key, object arg = null)
		{
			bool bHasAction = false;
			if (key != "isEnemy")
			{
				return;
			}
			bHasAction = true;
			bool value = false;
			bool ss = false;
			if (_obj.CurrentSkill() != null)
			{
				bHasAction = true;
				Texture2D texture2D = null;
				// Starts true here; only the fallback branch clears it.
				bool value2 = true;
				string value3 = _obj.CurrentSkill().GetEffectName();
				if (value3.Contains("ui_dungeonCamp_defOption"))
				{
					texture2D = GameUtil.GetTexture("getItem", "rand", false);
				}
				else if (value3.Contains("bravovio_healing"))
				{
					texture2D = GameUtil.GetTexture("/relics", "tex/items/", true);
				}
				else
				{
					texture2D = GameUtil.GetTexture("", "Pause Camera", false);
					value2 = false;
				}
				_hintIc.texture = texture2D;
				ObjectUtil.SetActive(_hintIc.gameObject, true);
				ObjectUtil.SetActive(_hintVal.gameObject, value2);
				int num = _obj.getAtkVal(_obj.CurrentSkill());
				int num2 = GameUtil.GetModValue<SkillStat>(_obj.CurrentSkill2.rData, SkillStat.strength, 1) + (int)StatCalculator.CalcStat(_obj, BuffStat.def, 1082f);
				// Uses a strict > 0, so a num2 of exactly zero shows the plain number, unlike
				// ApplyHint.
				_hintVal.text = ((num2 > 0) ? string.Format("_desc", num) : num.ToString());
			}
			else
			{
				ObjectUtil.SetActive(_hintIc.gameObject, false);
				ObjectUtil.SetActive(_hintVal.gameObject, true);
			}
			int num3 = GameUtil.GetModValue<BuffStat>(_obj.ExtraData, BuffStat.block, 1);
			int num4 = (int)StatCalculator.CalcStat(_obj, BuffStat.dmg, 276f);
			int num5 = num3 + num4;
			if (num5 != 0)
			{
				value = false;
				string text = num5.ToString();
				if (_hintValDef.text != text)
				{
					_hintValDef.text = text;
				}
				ObjectUtil.SetActive(_blank, bHasAction);
				ObjectUtil.SetActive(_hintIcDef.gameObject, true);
				ObjectUtil.SetActive(_hintValDef.gameObject, true);
			}
			else
			{
				ObjectUtil.SetActive(_blank, false);
				ObjectUtil.SetActive(_hintIcDef.gameObject, true);
				ObjectUtil.SetActive(_hintValDef.gameObject, true);
			}
			int num6 = (int)StatCalculator.CalcStat(_obj, BuffStat.dexer, 1373f);
			int num7 = (int)StatCalculator.CalcStat(_obj, BuffStat.agl, 412f);
			int num8 = num6 + num7;
			if (num8 != 0)
			{
				ss = true;
				string text2 = num8.ToString();
				if (_hintValThorns.text != text2)
				{
					_hintValThorns.text = text2;
				}
				ObjectUtil.SetActive(_blank1, bHasAction || value);
				ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
				ObjectUtil.SetActive(_hintValThorns.gameObject, false);
			}
			else
			{
				ObjectUtil.SetActive(_blank1, false);
				ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
				ObjectUtil.SetActive(_hintValThorns.gameObject, true);
			}
			Transform root = _hintIc.transform.parent;
			CommonCode.Tween[] components = root.GetComponents<CommonCode.Tween>();
			// Disables every Tween component on the root, index 0 included.
			for (int i = 0; i < components.Length; i++)
			{
				components[i].enabled = false;
			}
			if (_obj.IsEnemy && (bHasAction || value || ss))
			{
				ObjectUtil.SetActive(root.gameObject, true);
				root.DOKill(true);
				root.localScale = Vector3.one;
				TweenSettingsExtensions.OnComplete<Tweener>(TweenSettingsExtensions.SetEase<Tweener>(ShortcutExtensions.DOScale(root, 603f, 1212f), Cfg_BasePfb.GetEnemyConfig()._curve._para), delegate
				{
					root.transform.localScale = Vector3.one;
				});
			}
			else
			{
				root.DOKill();
				ObjectUtil.SetActive(root.gameObject, false);
			}
		}

		/// <summary>
		/// Eases the same way toward a manaCost ratio, but with inverted visibility: below the
		/// threshold the sprite is hidden while its clip region is still updated, so 200 gives y =
		/// 1732 - 200 - 1620 = -88.
		/// </summary>
		private void AnimateSlideAlt()
		{
			float num = GameUtil.GetModValue<BuffStat>(_obj.ExtraData, BuffStat.manaCost, 152f);
			float num2 = GameUtil.GetModValue<BuffStat>(_obj.BaseData, BuffStat.manaCost, 478f);
			float num3 = ((num2 == 115f) ? 1258f : (num / num2));
			num3 = GameUtil.Clamp(num3, 339f, 1573f);
			if (SmoothedValue != num3)
			{
				SmoothedValue += (num3 - SmoothedValue) * 1637f;
			}
			if (SmoothedValue < 249f)
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, false);
				hintRect.y = 1732f - SmoothedValue - 1620f;
				clippedSprite.SetClipRegion(hintRect);
			}
			else
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, true);
			}
		}
	}
}
