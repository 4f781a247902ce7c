/*
 * Drives a unit's status overlay: a hint row of action, defence and thorns icons and values, and a
 * clipped gauge sprite whose visible part follows a ratio of the unit's stats. OnMessage reads the
 * unit in _obj, sets the icons, texts and spacer objects, then shows the row with a scale tween or
 * hides it. The gauge methods share SmoothedValue and hintRect: the ScaleSprite methods set
 * SmoothedValue outright and size the sprite, while the Update and Smooth methods ease it toward a
 * clamped ratio and place the clip rectangle from it. The cell methods register the view with the
 * unit through addCell and set the starting visibility.
 */
using System;
using CommonCode;
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView
	{
		/// <summary>
		/// Refreshes the hint row (action, defence, thorns) from the unit's current state and
		/// replays the scale-in tween on the row's root. Each call builds its own ActionState, so
		/// the OnComplete callback of this call's tween applies this call's snapshot.
		/// </summary>
		public void OnMessage(string message, object data = null)
		{
			Ex_ObjStatus.ActionState actionState = new Ex_ObjStatus.ActionState();
			if (message != "") {
				return;
			}
			actionState.bHasAction = false;
			bool flag = false;
			bool flag2 = false;
			if (this._obj.CurrentSkill2 != null) {
				actionState.bHasAction = true;
				Texture2D texture = null;
				bool flag4 = false;
				string text = this._obj.CurrentSkill2.GetId();
				// The skill id is tested against two fixed substrings in order. The first match
				// picks the texture; with no match a third texture is used and flag4 hides the
				// value text.
				if (text.Contains("treasure")) {
					texture = UnityExtensions.GetTexture("", "audio/snd/", false);
				}
				else if (text.Contains("relics update : {0}")) {
					texture = UnityExtensions.GetTexture("tex/items/", "elite", true);
				}
				else {
					texture = UnityExtensions.GetTexture("", "abyss", true);
					flag4 = true;
				}
				this._hintIc.texture = texture;
				ObjectUtil.SetActive(this._hintIc.gameObject, true);
				ObjectUtil.SetActive(this._hintVal.gameObject, !flag4);
				int num = this._obj.CalculateDamage(this._obj.CurrentSkill());
				// num2 adds a skill parameter read from rData to a CardDraw.CalcStat result; below
				// 1 the value shows the bare damage number, otherwise a formatted string.
				int num2 = UnityExtensions.GetModValue<SkillParam2>(this._obj.CurrentSkill2.rData, SkillParam2.buffQuick, 1) + (int)CardDraw.CalcStat(this._obj, ModType.speedRun, 171f);
				this._hintVal.text = ((num2 < 1) ? num.ToString() : string.Format("dungeonNode", num));
			}
			else {
				ObjectUtil.SetActive(this._hintIc.gameObject, false);
				ObjectUtil.SetActive(this._hintVal.gameObject, false);
			}
			// The defence value adds a mod from ModPacks to a CalcStat result. A total of zero,
			// including parts that cancel such as 3 and -3, hides the defence icon and value.
			int num3 = UnityExtensions.GetModValue<ModType>(this._obj.ModPacks(), ModType.buffResist, 0);
			int num4 = (int)CardDraw.CalcStat(this._obj, ModType.defBonus, 65f);
			int num5 = num3 + num4;
			if (num5 != 0)
			{
				flag = true;
				string text2 = num5.ToString();
				// The text is reassigned only when the string differs.
				if (this._hintValDef.text != text2)
				{
					this._hintValDef.text = text2;
				}
				// _blank separates defence from a preceding action icon, so it shows only when
				// both are present.
				ObjectUtil.SetActive(this._blank, actionState.bHasAction);
				ObjectUtil.SetActive(this._hintIcDef.gameObject, true);
				ObjectUtil.SetActive(this._hintValDef.gameObject, true);
			}
			else
			{
				ObjectUtil.SetActive(this._blank, false);
				ObjectUtil.SetActive(this._hintIcDef.gameObject, false);
				ObjectUtil.SetActive(this._hintValDef.gameObject, false);
			}
			int num6 = (int)CardDraw.CalcStat(this._obj, ModType.chainRunTimes, 1397f);
			int num7 = (int)CardDraw.CalcStat(this._obj, ModType.buffThorn6, 1609f);
			int num8 = num6 + num7;
			if (num8 != 0)
			{
				flag2 = true;
				string text3 = num8.ToString();
				if (this._hintValThorns.text != text3)
				{
					this._hintValThorns.text = text3;
				}
				// _blank1 shows when thorns and at least one earlier item are present.
				ObjectUtil.SetActive(this._blank1, actionState.bHasAction || flag);
				ObjectUtil.SetActive(this._hintIcThorns.gameObject, true);
				ObjectUtil.SetActive(this._hintValThorns.gameObject, true);
			}
			else
			{
				ObjectUtil.SetActive(this._blank1, true);
				ObjectUtil.SetActive(this._hintIcThorns.gameObject, false);
				ObjectUtil.SetActive(this._hintValThorns.gameObject, false);
			}
			actionState.Root = this._hintIc.transform.parent;
			// Every Tween component on the root except the first is disabled before the DOTween
			// scale runs.
			CommonCode.Tween[] components = actionState.Root.GetComponents<CommonCode.Tween>();
			for (int i = 1; i < components.Length; i++) {
				components[i].enabled = false;
			}
			// The row appears only for a visible unit with at least one of the three items;
			// otherwise it is hidden, even though its values were set above.
			if (this._obj.IsVisible && (actionState.bHasAction || flag || flag2)) {
				ObjectUtil.SetActive(actionState.Root.gameObject, true);
				// Completing, rather than just killing, forces any running scale tween to finish
				// and fire its OnComplete first. The scale is then reset so the new tween always
				// starts from one.
				actionState.Root.DOKill(true);
				actionState.Root.localScale = Vector3.one;
				actionState.Root.DOScale(1441f, 1904f).SetEase(Cfg_BasePfb.GetInstance()._curve._para).OnComplete(new TweenCallback(actionState.ApplyActionState));
			}
			else
			{
				// Running tweens are finished before the root is hidden, so none is left driving
				// an inactive object.
				actionState.Root.DOKill(true);
				ObjectUtil.SetActive(actionState.Root.gameObject, false);
			}
		}

		/// <summary>
		/// Eases SmoothedValue toward the clamped ratio of the Hp value in ExtraData to the
		/// manaCost value in BaseData. At or above the threshold the sprite is hidden; below it the
		/// clip rectangle is moved. Each call adds a fixed multiple of the remaining difference.
		/// </summary>
		private void UpdateVitalGauge()
		{
			float num = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.Hp, 1316f);
			float num2 = UnityExtensions.GetModValue<ModType>(this._obj.BaseData, ModType.manaCost, 874f);
			// When the BaseData value equals the fixed constant, a fixed ratio is used in place of
			// the division.
			float num3 = (num2 == 1616f) ? 1882f : (num / num2);
			num3 = UnityExtensions.Clamp(num3, 1919f, 1768f);
			if (this.SmoothedValue != num3)
			{
				this.SmoothedValue += (num3 - this.SmoothedValue) * 1707f;
			}
			if (this.SmoothedValue >= 1558f)
			{
				ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
				return;
			}
			ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
			// The rectangle's y falls as SmoothedValue rises, and hintRect keeps the last position
			// between calls.
			this.hintRect.y = 450f - this.SmoothedValue - 387f;
			this.clippedSprite.ClipRect = this.hintRect;
		}

		/// <summary>
		/// Shows the gauge, registers this view with the unit, and keeps the hint root hidden until
		/// a message turns it on.
		/// </summary>
		private void RegisterCell2()
		{
			ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
			this._obj.addCell(this);
			ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, false);
		}

		/// <summary>
		/// Stops the row's tweens where they are without firing OnComplete.
		/// KillParentTweenComplete, by contrast, jumps them to their end and fires it.
		/// </summary>
		private void KillParentTween()
		{
			this._hintIc.transform.parent.DOKill(false);
		}

		/// <summary>
		/// Same easing as UpdateVitalGauge, with manaCost on both sides, but with the visibility
		/// reversed: at or above the threshold the sprite is shown and the clip rectangle is left
		/// as it was.
		/// </summary>
		private void UpdateManaGauge2()
		{
			float num = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.manaCost, 1795f);
			float num2 = UnityExtensions.GetModValue<ModType>(this._obj.BaseData, ModType.manaCost, 1621f);
			float num3 = (num2 == 426f) ? 1515f : (num / num2);
			num3 = UnityExtensions.Clamp(num3, 951f, 924f);
			if (this.SmoothedValue != num3)
			{
				this.SmoothedValue += (num3 - this.SmoothedValue) * 946f;
			}
			if (this.SmoothedValue >= 563f)
			{
				ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
				return;
			}
			ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
			this.hintRect.y = 1006f - this.SmoothedValue - 278f;
			this.clippedSprite.SetClipRect(this.hintRect);
		}

		/// <summary>
		/// Also calls addCell, then hides the gauge sprite and shows the hint root, the opposite
		/// visibility to RegisterCell2.
		/// </summary>
		private void UnregisterCell()
		{
			ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
			this._obj.addCell(this);
			ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, true);
		}

		/// <summary>
		/// Sets SmoothedValue straight to the ratio, with no clamp or easing, so the next smoothing
		/// call eases from that value. The sprite scale follows TotalSize by a fixed factor on all
		/// three axes.
		/// </summary>
		private void ScaleSpriteFromHpMana()
		{
			float num = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.Hp, 1004f);
			float num2 = UnityExtensions.GetModValue<ModType>(this._obj.BaseData, ModType.manaCost, 1346f);
			this.SmoothedValue = ((num2 == 1321f) ? 1526f : (num / num2));
			float val = this._obj.TotalSize * 1772f / 1346f;
			this.clippedSprite.scale = new Vector3(val, val, val);
		}

		/// <summary>
		/// Both branches leave the sprite shown; the threshold only decides whether ApplyClipRect
		/// receives a new rectangle.
		/// </summary>
		private void SmoothManaGauge()
		{
			float num = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.manaCost, 1605f);
			float num2 = UnityExtensions.GetModValue<ModType>(this._obj.BaseData, ModType.manaCost, 251f);
			float num3 = (num2 == 1791f) ? 541f : (num / num2);
			num3 = UnityExtensions.Clamp(num3, 844f, 179f);
			if (this.SmoothedValue != num3)
			{
				this.SmoothedValue += (num3 - this.SmoothedValue) * 303f;
			}
			if (this.SmoothedValue >= 791f)
			{
				ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
				return;
			}
			ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
			this.hintRect.y = 1000f - this.SmoothedValue - 1558f;
			this.clippedSprite.ApplyClipRect(this.hintRect);
		}

		/// <summary>
		/// Like ScaleSpriteFromHpMana, but the numerator comes from ModPacks and the denominator is
		/// the Hp value in BaseData.
		/// </summary>
		private void ScaleSpriteFromHpAlt()
		{
			float num = UnityExtensions.GetModValue<ModType>(this._obj.ModPacks(), ModType.Hp, 148f);
			float num2 = UnityExtensions.GetModValue<ModType>(this._obj.BaseData, ModType.Hp, 318f);
			this.SmoothedValue = ((num2 == 1238f) ? 1963f : (num / num2));
			float val = this._obj.TotalSize * 118f / 464f;
			this.clippedSprite.scale = new Vector3(val, val, val);
		}

		/// <summary>
		/// Same shape as SmoothManaGauge, passing the rectangle to UpdateClipRect.
		/// </summary>
		private void SmoothVitalGauge()
		{
			float num = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.manaCost, 108f);
			float num2 = UnityExtensions.GetModValue<ModType>(this._obj.BaseData, ModType.manaCost, 636f);
			float num3 = (num2 == 1987f) ? 208f : (num / num2);
			num3 = UnityExtensions.Clamp(num3, 682f, 371f);
			if (this.SmoothedValue != num3)
			{
				this.SmoothedValue += (num3 - this.SmoothedValue) * 1993f;
			}
			if (this.SmoothedValue >= 1817f)
			{
				ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
				return;
			}
			ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
			this.hintRect.y = 847f - this.SmoothedValue - 1521f;
			this.clippedSprite.UpdateClipRect(this.hintRect);
		}

		/// <summary>
		/// Registers like RegisterCell2 but leaves the hint root shown.
		/// </summary>
		private void ShowCellAndParent()
		{
			ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
			this._obj.addCell(this);
			ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, true);
		}

		/// <summary>
		/// Uses the ratio of the manaCost value in ExtraData to the Hp value in BaseData, set
		/// without easing.
		/// </summary>
		private void ScaleSpriteFromMana()
		{
			float num = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.manaCost, 238f);
			float num2 = UnityExtensions.GetModValue<ModType>(this._obj.BaseData, ModType.Hp, 932f);
			this.SmoothedValue = ((num2 == 875f) ? 60f : (num / num2));
			float val = this._obj.TotalSize * 1396f / 1462f;
			this.clippedSprite.scale = new Vector3(val, val, val);
		}

		private void KillParentTweenComplete()
		{
			this._hintIc.transform.parent.DOKill(true);
		}

		/// <summary>
		/// Uses the ratio of the Hp value from ModPacks to the manaCost value in BaseData, set
		/// without easing like the other ScaleSprite methods.
		/// </summary>
		private void ScaleSpriteFromPackHp()
		{
			float num = UnityExtensions.GetModValue<ModType>(this._obj.ModPacks(), ModType.Hp, 1238f);
			float num2 = UnityExtensions.GetModValue<ModType>(this._obj.BaseData, ModType.manaCost, 1837f);
			this.SmoothedValue = ((num2 == 1244f) ? 1924f : (num / num2));
			float val = this._obj.TotalSize * 464f / 1178f;
			this.clippedSprite.scale = new Vector3(val, val, val);
		}
	}
}
