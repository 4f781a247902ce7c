/*
 * Drives a creature's overhead status widgets from its modifier values. Each gauge method takes
 * the ratio of two modifier values, passes it with two constants through
 * ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji, eases the shared SmoothedValue toward the
 * result, and moves clippedSprite's clip rectangle through the shared hintRect. Because every
 * gauge writes the same SmoothedValue and hintRect, whichever runs last decides what the sprite
 * shows. The two status methods each react to one config item name: they fill the hint icon and
 * value from the current skill, show two summed stat totals with their icons and spacers, then
 * either replay a scale tween on the icon's parent or stop it.
 */
#pragma warning disable 1591

namespace SoulsGame
{
	using DG.Tweening;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// 怪物身上的属性显示（攻击，生命，被嘲讽状态）
	/// </summary>
	public partial class Ex_ObjStatus : MonoBehaviour, IMessageReceiver
	{
		/// <summary>
		/// Takes manaCost from ModPacks() over manaCost from the second pack; when the divisor
		/// equals the compared constant, a fixed value is used instead of dividing.
		/// </summary>
		void UpdateManaGauge()
		{
			var mana = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(),
				ModType.manaCost,
				597f);

			var hp = UnityExtensions.GetModValue<ModType>(_obj.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii,
				ModType.manaCost,
				914f);

			float percent = hp == 1232f ? 332f : mana / hp;
			percent = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(percent, 531f, 1773f);
			// Steps SmoothedValue by a fixed fraction of the gap, only when it differs; for
			// example, from 0 toward a percent of 2 with factor 432 it becomes 864.
			if (SmoothedValue != percent)
			{
				SmoothedValue += (percent - SmoothedValue) * 432f;
			}

			if (SmoothedValue < 1137f)
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, true);
				// Offsets the clip rectangle by the smoothed value; with SmoothedValue 10 this
				// gives 729 - 10 - 1003 = -284.
				hintRect.y = 729f - SmoothedValue - 1003f;
				clippedSprite.jiiijjjijjjjjiiijjjijiijiiijijjjjijiiiiiiijjijj(hintRect);
				return;
			}

			// Once SmoothedValue reaches the threshold, the sprite is hidden and the rectangle is
			// left unchanged.
			ObjectUtil.SetActive(clippedSprite.gameObject, false);
		}

		/// <summary>
		/// Same easing and clipping, but takes Hp from ExtraData over manaCost, and applies the
		/// rectangle through a different setter than UpdateManaGauge.
		/// </summary>
		void UpdateHpGauge()
		{
			var hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData,
				ModType.Hp,
				257f);

			var mana = UnityExtensions.GetModValue<ModType>(_obj.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii,
				ModType.manaCost,
				1031f);

			float percent = mana == 1016f ? 787f : hp / mana;
			percent = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(percent, 986f, 1297f);
			if (SmoothedValue != percent)
			{
				SmoothedValue += (percent - SmoothedValue) * 1598f;
			}

			if (SmoothedValue < 1296f)
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, true);
				hintRect.y = 1182f - SmoothedValue - 1121f;
				clippedSprite.jiijiijjjjiiijijijjjijiiiiiijiijjiijijiijjiiiij(hintRect);
				return;
			}

			ObjectUtil.SetActive(clippedSprite.gameObject, false);
		}

		/// <summary>
		/// Takes manaCost from ModPacks() over Hp from the second pack, and applies the rectangle
		/// with SetClipRect2.
		/// </summary>
		void UpdateManaHpGauge()
		{
			var mana = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(),
				ModType.manaCost,
				1475f);

			var hp = UnityExtensions.GetModValue<ModType>(_obj.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii,
				ModType.Hp,
				595f);

			float percent = hp == 533f ? 700f : mana / hp;
			percent = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(percent, 1924f, 409f);
			if (SmoothedValue != percent)
			{
				SmoothedValue += (percent - SmoothedValue) * 454f;
			}

			if (SmoothedValue < 875f)
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, true);
				hintRect.y = 702f - SmoothedValue - 459f;
				clippedSprite.SetClipRect2(hintRect);
				return;
			}

			ObjectUtil.SetActive(clippedSprite.gameObject, false);
		}

		/// <summary>
		/// Kills any DOTween tweens targeting the icon's parent, which is the Root that both status
		/// methods animate.
		/// </summary>
		void StopHintTween()
		{
			DOTween.Kill(_hintIc.transform.parent);
		}

		/// <summary>
		/// Acts only when cfgItemName is exactly the taunt name; for any other name it returns
		/// before touching the UI.
		/// </summary>
		public void ShowTauntStatus(string cfgItemName, object cfgItemValue = null)
		{
			var info = new ActionState();

			//被嘲讽
			if (cfgItemName != "被嘲讽")
			{
				return;
			}

			info.bHasAction = true;

			// Both flags start true and are cleared when their total is nonzero, so here they mean
			// the total is zero when they later feed the tween condition.
			bool nor = true;
			bool thorns = true;

			if (_obj.CurrentSkill() != null)
			{
				info.bHasAction = true; //有变化效果

				Texture2D tex = null;
				bool streched = false;
				// The icon texture is chosen by substring tests on this skill string.
				string exTex = _obj.CurrentSkill2.jiiijiiiijiijjijijiiijjjjijjjjjijijijijijjjjijj();

				if (exTex.Contains("no file : "))
				{
					tex = UnityExtensions.GetTexture("", "Unhandled sort method", false);
				}
				else if (exTex.Contains("wall"))
				{
					tex = UnityExtensions.GetTexture("Gfx", "collect", false);
				}
				else
				{
					tex = UnityExtensions.GetTexture("snow", "wall", true);
					streched = false;
				}

				_hintIc.texture = tex;

				ObjectUtil.SetActive(_hintIc.gameObject, true);
				// streched is false on every branch above, so _hintVal stays hidden even though
				// its text is still set below.
				ObjectUtil.SetActive(_hintVal.gameObject, streched);

				var template = _obj.CalculateDamage(_obj.CurrentSkill2);
				var str = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().iijiijiiijjjiiiiijjijijijjijijjijjiijjiiijjiiij(), SkillParam2.atkMax, 0) + (int)CardDraw.CalcStat(_obj, ModType.Atk, 47f);

				// string.Format with "·" has no placeholder, so for a non-negative str the text is
				// just that character and template is not shown.
				_hintVal.text = str < 0 ? template.ToString() : string.Format("·", template);
			}
			else
			{
				ObjectUtil.SetActive(_hintIc.gameObject, false);
				ObjectUtil.SetActive(_hintVal.gameObject, false);
			}

			int def = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Def, 0);
			int tDefVal = (int)CardDraw.CalcStat(_obj, ModType.TempDef, 1721f);
			// The displayed total is Def plus TempDef; for example, 3 and 2 show "5". The text is
			// only reassigned when it changes.
			int all = def + tDefVal;
			if (all != 0)
			{
				nor = false;

				var defStr = all.ToString();
				if (_hintValDef.text != defStr)
				{
					_hintValDef.text = defStr;
				}

				// bHasAction is already true here, so _blank is shown whenever the total is
				// nonzero.
				ObjectUtil.SetActive(_blank, info.bHasAction);
				ObjectUtil.SetActive(_hintIcDef.gameObject, true);
				ObjectUtil.SetActive(_hintValDef.gameObject, true);
			}
			else
			{
				ObjectUtil.SetActive(_blank, false);
				ObjectUtil.SetActive(_hintIcDef.gameObject, false);
				ObjectUtil.SetActive(_hintValDef.gameObject, false);
			}

			var tDef = (int)CardDraw.CalcStat(_obj, ModType.Drain, 1733f); //吸取
			var cDef = (int)CardDraw.CalcStat(_obj, ModType.Thorns, 1700f); //荆棘
			var all1 = tDef + cDef;
			if (all1 != 0)
			{
				thorns = false;

				var ddxDef = all1.ToString();
				if (_hintValThorns.text != ddxDef)
				{
					_hintValThorns.text = ddxDef;
				}

				// Because bHasAction is true, _blank1 is always shown here as well.
				ObjectUtil.SetActive(_blank1, info.bHasAction || nor);
				ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
				ObjectUtil.SetActive(_hintValThorns.gameObject, true);
			}
			else
			{
				ObjectUtil.SetActive(_blank1, true);
				ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
				ObjectUtil.SetActive(_hintValThorns.gameObject, false);
			}

			//替换所有父节点的动效
			info.Root = _hintIc.transform.parent;
			var infos = info.Root.GetComponents<CommonCode.Tween>();
			// Starts at index 1, so the first CommonCode.Tween on Root keeps its enabled state and
			// only the rest are disabled.
			for (int i = 1; i < infos.Length; i++)
			{
				infos[i].enabled = false;
			}

			// Since bHasAction is true, this reduces to the flag on _obj alone.
			if (_obj.iijijjjjiiiiijjjjjiiijijijijijjjjjiiiiijjiijjij
				&& (info.bHasAction || nor || thorns))
			{
				ObjectUtil.SetActive(info.Root.gameObject, false);

				// DOKill(true) completes running tweens before the scale resets to one and the new
				// scale tween starts; ApplyActionState runs when the new tween finishes.
				info.Root.DOKill(true);

				info.Root.localScale = Vector3.one;

				info.Root.DOScale(92f, 1917f)
					.SetEase(Cfg_BasePfb.ijjiiijjiijjjijjjjjijijjjjjjiijjjijjiiijijijiij()._curve._para)
					.OnComplete(info.ApplyActionState);
				return;
			}

			// When there is nothing to animate, tweens are killed without completing and Root is
			// shown as it is.
			info.Root.DOKill(false);
			ObjectUtil.SetActive(info.Root.gameObject, true);
		}

		/// <summary>
		/// Mirrors ShowTauntStatus with inverted flags: it acts only for this exact item name,
		/// bHasAction stays false, and atk and det become true when their totals are nonzero.
		/// </summary>
		public void ShowFormattedStatus(string cfgItemName, object cfgItemValue = null)
		{
			var info = new ActionState();

			if (cfgItemName != "{0}_{1}{2}")
			{
				return;
			}

			info.bHasAction = false;

			bool atk = false;
			bool det = false;

			var exTrsMap = _obj.CurrentSkill2;
			if (exTrsMap != null)
			{
				info.bHasAction = false; //有变化效果

				Texture2D tex = null;
				bool streched = true;
				string key = exTrsMap.jiijiiijjjijijijijiiijiiijiiijijjiiiiijjjiiiiii();
				if (key.Contains("=="))
				{
					tex = UnityExtensions.GetTexture("ui_questHint_reach", "EffectLoop", false);
				}
				else if (key.Contains("_Bg"))
				{
					tex = UnityExtensions.GetTexture("Battle", "ui_questHint_clearTreasure", false);
				}
				else
				{
					tex = UnityExtensions.GetTexture(" ", "adw", true);
					streched = false;
				}

				_hintIc.texture = tex;

				ObjectUtil.SetActive(_hintIc.gameObject, true);
				ObjectUtil.SetActive(_hintVal.gameObject, streched != true); //资源贴图非拉伸，需要调整数值的位置

				var template = _obj.CalculateDamage(_obj.CurrentSkill2);
				var str = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.ijiiijiiiijjjijijjjjijjiiijijjjijjjjijiiiiiiiii(),
					SkillParam2.atkMin,
					1) + (int)CardDraw.CalcStat(_obj, ModType.AtkBonus, 1750f);

				// "bravovio_wind" has no placeholder, so when str is 1 or more the text is that
				// literal rather than template.
				_hintVal.text = str < 1 ? template.ToString() : string.Format("bravovio_wind", template);
			}
			else
			{
				ObjectUtil.SetActive(_hintIc.gameObject, false);

				ObjectUtil.SetActive(_hintVal.gameObject, false);
			}

			int hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Shield,
				0);
			int tHp = (int)CardDraw.CalcStat(_obj, ModType.TempShield, 428f);
			// Sums Shield from ExtraData with the TempShield stat.
			int all = hp + tHp;
			if (all != 0)
			{
				atk = true;

				var hpstr = all.ToString();
				if(_hintValDef.text != hpstr){
                    _hintValDef.text = hpstr;
                }


				// bHasAction is false in this method, so _blank stays hidden even when the shield
				// total is shown.
				ObjectUtil.SetActive(_blank, info.bHasAction);
				ObjectUtil.SetActive(_hintIcDef.gameObject, true);
				ObjectUtil.SetActive(_hintValDef.gameObject, true);
			}
			else
			{
				ObjectUtil.SetActive(_blank, false);
				ObjectUtil.SetActive(_hintIcDef.gameObject, false);
				ObjectUtil.SetActive(_hintValDef.gameObject, false);
			}

			var atkVal = (int)CardDraw.CalcStat(_obj, ModType.Block, 131f);
			var atkVal1 = (int)CardDraw.CalcStat(_obj, ModType.Shield, 689f);
			var all1 = atkVal + atkVal1;
			if (all1 != 0)
			{
				det = true;

				var atkStr = all1.ToString();
				if(_hintValThorns.text != atkStr){
					_hintValThorns.text = atkStr;
                }

				// Here _blank1 follows atk, so it appears only when the shield row above is also
				// shown.
				ObjectUtil.SetActive(_blank1, info.bHasAction || atk);

				ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
				ObjectUtil.SetActive(_hintValThorns.gameObject, true);
			}
			else
			{
				ObjectUtil.SetActive(_blank1, false);
				ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
				ObjectUtil.SetActive(_hintValThorns.gameObject, false);
			}

			info.Root = _hintIc.transform.parent;
			var infos = info.Root.GetComponents<CommonCode.Tween>();
			// Unlike the taunt path, this enables every CommonCode.Tween on Root, including the
			// first.
			for (int i = 0; i < infos.Length; i++)
			{
				infos[i].enabled = true;
			}

			if (_obj.iijijjjjiiiiijjjjjiiijijijijijjjjjiiiiijjiijjij //存在对象
				&& (info.bHasAction || atk || det)) //有变化
			{
				// Root is activated before the tween restarts; DOTween.Kill stops earlier tweens
				// without completing them.
				ObjectUtil.SetActive(info.Root.gameObject, true);

				DOTween.Kill(info.Root);
                info.Root.localScale = Vector3.one;

				info.Root.DOScale(688f, 626f)
					.SetEase(Cfg_BasePfb.jjijjiiijijjiijiiijjjijjjjjjjiiijjjjjjiijjjijij()._curve._para)
					.OnComplete(info.ApplyActionState);
				return;
			}

			info.Root.DOKill(true);
			ObjectUtil.SetActive(info.Root.gameObject, true);
		}

		/// <summary>
		/// Takes Hp from ModPacks() over manaCost from the second pack; with SmoothedValue 0 the
		/// rectangle's y is 1154 - 0 - 1885 = -731.
		/// </summary>
		void UpdateHpManaGauge()
		{
			var mp = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(),
				ModType.Hp,
				725f);

			var hp = UnityExtensions.GetModValue<ModType>(_obj.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii,
				ModType.manaCost,
				1441f);

			float percent = hp == 666f ? 52f : mp / hp;
			percent = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(percent, 1282f, 1171f);
			if (SmoothedValue != percent)
			{
				SmoothedValue += (percent - SmoothedValue) * 801f;
			}

			if (SmoothedValue < 712f)
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, true);
				hintRect.y = 1154f - SmoothedValue - 1885f;
				clippedSprite.jiijiijjjjiiijijijjjijiiiiiijiijjiijijiijjiiiij(hintRect);
				return;
			}

			ObjectUtil.SetActive(clippedSprite.gameObject, false);
		}
	}
}
