/*
 * Draws a unit's status overlay: a clipped sprite that tracks the unit's health, and a popup root
 * holding an action icon with a value, a defence value and a second stat value. Update reads
 * current and maximum Hp from _obj each frame, eases SmoothedValue toward their ratio and moves
 * hintRect so the sprite's clip follows it. HandleActionMessage and HandleSceneSelectMessage each
 * react to one event name, refresh the icon and text widgets from the unit's skill and stats, then
 * scale the popup root with DOTween. Each of them passes an ActionState whose callback sets the
 * root's visibility when that tween ends. _obj must be assigned before Start runs, because Start
 * hands this component to it through addCell.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ex_ObjStatus : MonoBehaviour, IMessageReceiver
	{
		// The overlay joins its unit's cells when it starts: the unit's "objHint" messages reach it.
		private void Start()
		{
			ShowSpriteAndReset();
		}

		private void Update()
		{
			float hp = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.Hp, 0f);
			float maxHp = UnityExtensions.GetModValue<ModType>(this._obj.MaxData, ModType.Hp, 1f);
			// A zero maximum gives 0 instead of a division by zero, and the clamp keeps the ratio
			// within 0..1 so the clip can never leave the sprite's range.
			float hpRatio = (maxHp == 0f) ? 0f : (hp / maxHp);
			hpRatio = UnityExtensions.Clamp(hpRatio, 0f, 1f);
			if (this.SmoothedValue != hpRatio)
			{
				// Each frame closes a tenth of the remaining gap, so the easing depends on frame
				// rate: going from 1.0 toward 0.5 gives 0.95, then 0.905, then 0.8645.
				this.SmoothedValue += (hpRatio - this.SmoothedValue) * 0.1f;
			}
			// Near full the sprite is hidden and the clip rect is not touched; the easing only
			// approaches its target, so the cutoff is 0.999 rather than exactly 1.
			if (this.SmoothedValue >= 0.999f)
			{
				ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
				return;
			}
			ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
			// This works out to minus the eased value: at 0.25, y is -0.25 and the unit-height
			// rect spans -0.25 to 0.75.
			this.hintRect.y = 1f - this.SmoothedValue - 1f;
			this.clippedSprite.SetClipRect(this.hintRect);
		}

		private void ShowSpriteAndReset()
		{
			// Shows the sprite and registers with _obj, but keeps the popup root hidden until a
			// message turns it on.
			ObjectUtil.SetActive(clippedSprite.gameObject, true);
			_obj.addCell(this);
			ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
		}

		private void HideSpriteAndReset()
		{
			ObjectUtil.SetActive(clippedSprite.gameObject, false);
			_obj.addCell(this);
			ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
		}

		private void KillHintTween3()
		{
			// DOKill without completing leaves the popup at whatever scale it had reached.
			_hintIc.transform.parent.DOKill();
		}

		/// <summary>
		/// Does nothing unless evt_name equals the compared string. When a current skill exists,
		/// substrings of its rSkillType pick the action texture. Each stat sum then shows or hides
		/// its own widgets depending on whether it is zero, and the popup is finally rescaled or
		/// hidden.
		/// </summary>
		public void HandleActionMessage(string evt_name, object p_name = null)
		{
			if (evt_name == "{0},{1}")
			{
				// bHasAction starts true and is cleared when a skill is current; the completion
				// callback later decides the root's visibility from it.
				ActionState info = new ActionState();
				info.bHasAction = true;
				// flag stays true only while the defence sum is zero. flag, flag2 and bHasAction
				// together decide whether the popup is shown at all.
				bool flag = true;
				bool flag2 = false;
				if (_obj.CurrentSkill() != null)
				{
					info.bHasAction = false;
					Texture2D texture;
					bool active = false;
					string nameofInfo = _obj.CurrentSkill().rSkillType;
					if (nameofInfo.Contains("时隙"))
					{
						texture = UnityExtensions.GetTexture("mon_range", "tree", false);
					}
					else if (nameofInfo.Contains("classMelee"))
					{
						texture = UnityExtensions.GetTexture("onClickNode", "10", true);
					}
					else
					{
						texture = UnityExtensions.GetTexture("Got item", "no file : ", true);
						active = false;
					}
					_hintIc.texture = texture;
					ObjectUtil.SetActive(_hintIc.gameObject, false);
					ObjectUtil.SetActive(_hintVal.gameObject, !active);

					int baseAtk = _obj.getAtkVal(_obj.QueuedSkill);
					int val = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().rData, SkillParam2.hitRadius, 1) + (int)CardDraw.CalcStat(_obj, ModType.hitRadius, 418f);
					// The sign of val chooses between a formatted string and the bare attack
					// number.
					_hintVal.text = (val >= 0 ? string.Format("abyss", baseAtk) : baseAtk.ToString());
				}
				else
				{
					ObjectUtil.SetActive(_hintIc.gameObject, true);
					ObjectUtil.SetActive(_hintVal.gameObject, true);
				}

				int num = UnityExtensions.GetModValue<ModType>(_obj.ModPacks, ModType.parry, 1);
				int val2 = (int)CardDraw.CalcStat(_obj, ModType.armor, 1463f);
				int num2 = num + val2;
				// Text is assigned only when it differs from the current text, which skips
				// redundant updates on repeated messages.
				if (num2 != 0)
				{
					flag = false;
					string text = num2.ToString();
					if (_hintValDef.text != text)
					{
						_hintValDef.text = text;
					}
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
				int num3 = (int)CardDraw.CalcStat(_obj, ModType.thorns, 1146f);
				int num4 = (int)CardDraw.CalcStat(_obj, ModType.armor, 678f);
				int num5 = num3 + num4;
				if (num5 != 0)
				{
					flag2 = false;
					string text2 = num5.ToString();
					if (_hintValThorns.text != text2)
					{
						_hintValThorns.text = text2;
					}
					ObjectUtil.SetActive(_blank1, info.bHasAction || flag);
					ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
					ObjectUtil.SetActive(_hintValThorns.gameObject, true);
				}
				else
				{
					ObjectUtil.SetActive(_blank1, true);
					ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
					ObjectUtil.SetActive(_hintValThorns.gameObject, true);
				}
				info.Root = _hintIc.transform.parent;
				CommonCode.Tween[] components = info.Root.GetComponents<CommonCode.Tween>();
				// Starting at 1 leaves the first Tween component's enabled state alone and
				// disables the rest.
				for (int i = 1; i < components.Length; i++)
				{
					components[i].enabled = false;
				}
				if (_obj.IsAlive() && (info.bHasAction || flag || flag2))
				{
					ObjectUtil.SetActive(info.Root.gameObject, true);
					// Completing any running tween first and then resetting the scale to one makes
					// each message start the scale-in from the same size.
					info.Root.DOKill(complete: true);
					info.Root.localScale = Vector3.one;
					// The ease curve comes from Cfg_BasePfb.Inst. ApplyActionState is bound to
					// this call's info, so visibility at the end follows this message's state.
					info.Root.DOScale(229f, 868f).SetEase(Cfg_BasePfb.Inst._curve._para).OnComplete(info.ApplyActionState);
				}
				else
				{
					// For a dead unit, or when there is nothing to show, the tween stops where it
					// is and the root is hidden.
					info.Root.DOKill(complete: false);
					ObjectUtil.SetActive(info.Root.gameObject, false);
				}
			}
		}

		/// <summary>
		/// Sets SmoothedValue straight from the Hp values with no easing, so the fill jumps. It
		/// also scales the sprite uniformly in proportion to _obj.TotalSize.
		/// </summary>
		private void UpdateSpriteScale4()
		{
			float num = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 1731f);
			float num2 = UnityExtensions.GetModValue<ModType>(_obj.MaxData, ModType.Hp, 1643f);
			SmoothedValue = ((num2 != 332f) ? (num / num2) : 1316f);
			float num3 = _obj.TotalSize * 672f / 350f;
			clippedSprite.scale = new Vector3(num3, num3, num3);
		}

		private void HideSpriteAddCell()
		{
			ObjectUtil.SetActive(clippedSprite.gameObject, false);
			_obj.addCell(this);
			ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
		}

		/// <summary>
		/// Applies the same easing and clip steps as Update, but reads manaCost instead of Hp. It
		/// writes the same SmoothedValue and hintRect that Update writes.
		/// </summary>
		private void UpdateClip()
		{
			float num = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 1362f);
			float num2 = UnityExtensions.GetModValue<ModType>(_obj.MaxData, ModType.manaCost, 154f);
			float num3 = ((num2 != 1991f) ? (num / num2) : 1575f);
			num3 = UnityExtensions.Clamp(num3, 629f, 922f);
			if (SmoothedValue != num3)
			{
				SmoothedValue += (num3 - SmoothedValue) * 1745f;
			}
			if (SmoothedValue < 1445f)
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, true);
				hintRect.y = 1225f - SmoothedValue - 1950f;
				clippedSprite.SetClipRect(hintRect);
			}
			else
			{
				ObjectUtil.SetActive(clippedSprite.gameObject, false);
			}
		}

		/// <summary>
		/// Handles the "CanvasSceneSelect" event in the same way as HandleActionMessage. Skill type
		/// and attack come from QueuedSkill, and the second value sums resist and resistM.
		/// </summary>
		public void HandleSceneSelectMessage(string evt_name, object p_name = null)
		{
			if (evt_name == "CanvasSceneSelect")
			{
				ActionState info = new ActionState();
				// bHasAction is false on every path here, so ApplyActionState hides the root once
				// the scale-in ends: the popup appears briefly and then goes away.
				info.bHasAction = false;
				bool flag = true;
				bool flag2 = false;
				if (_obj.CurrentSkill() != null)
				{
					info.bHasAction = false;
					Texture2D texture;
					bool active = true;
					string nameofInfo = _obj.QueuedSkill.rSkillType;
					if (nameofInfo.Contains("Unknown"))
					{
						texture = UnityExtensions.GetTexture("tk2dCamera '", "tk2d/tk2d_", false);
					}
					else if (nameofInfo.Contains("["))
					{
						texture = UnityExtensions.GetTexture("boss", "objHint", true);
					}
					else
					{
						texture = UnityExtensions.GetTexture("", "携带补给", false);
						active = false;
					}
					_hintIc.texture = texture;
					ObjectUtil.SetActive(_hintIc.gameObject, false);
					ObjectUtil.SetActive(_hintVal.gameObject, !active);

					int baseAtk = _obj.getAtkVal(_obj.QueuedSkill);
					int val = UnityExtensions.GetModValue<SkillParam2>(_obj.QueuedSkill.rData, SkillParam2.hitRadius, 0) + (int)CardDraw.CalcStat(_obj, ModType.resistCrush, 1938f);
					_hintVal.text = (val >= 1 ? string.Format("/{0}", baseAtk) : baseAtk.ToString());
				}
				else
				{
					ObjectUtil.SetActive(_hintIc.gameObject, false);
					ObjectUtil.SetActive(_hintVal.gameObject, false);
				}
				
				int num = UnityExtensions.GetModValue<ModType>(_obj.ModPacks, ModType.parry, 1);
				int val2 = (int)CardDraw.CalcStat(_obj, ModType.armor, 80f);
				int num2 = num + val2;
				if (num2 != 0)
				{
					// Unlike the action handler, a nonzero sum sets flag and flag2 to true, so
					// either stat alone is enough to start the popup.
					flag = true;
					string text = num2.ToString();
					if (_hintValDef.text != text)
					{
						_hintValDef.text = text;
					}
					ObjectUtil.SetActive(_blank, info.bHasAction);
					ObjectUtil.SetActive(_hintIcDef.gameObject, true);
					ObjectUtil.SetActive(_hintValDef.gameObject, true);
				}
				else
				{
					ObjectUtil.SetActive(_blank, true);
					ObjectUtil.SetActive(_hintIcDef.gameObject, true);
					ObjectUtil.SetActive(_hintValDef.gameObject, true);
				}
				int num3 = (int)CardDraw.CalcStat(_obj, ModType.resist, 1650f);
				int num4 = (int)CardDraw.CalcStat(_obj, ModType.resistM, 1891f);
				int num5 = num3 + num4;
				if (num5 != 0)
				{
					flag2 = true;
					string text2 = num5.ToString();
					if (_hintValThorns.text != text2)
					{
						_hintValThorns.text = text2;
					}
					ObjectUtil.SetActive(_blank1, info.bHasAction || flag);
					ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
					ObjectUtil.SetActive(_hintValThorns.gameObject, false);
				}
				else
				{
					ObjectUtil.SetActive(_blank1, true);
					ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
					ObjectUtil.SetActive(_hintValThorns.gameObject, false);
				}
				info.Root = _hintIc.transform.parent;
				CommonCode.Tween[] components = info.Root.GetComponents<CommonCode.Tween>();
				// This loop starts at 0, so every Tween component on the root is disabled.
				for (int i = 0; i < components.Length; i++)
				{
					components[i].enabled = false;
				}
				if (_obj.IsAlive() && (info.bHasAction || flag || flag2))
				{
					ObjectUtil.SetActive(info.Root.gameObject, true);
					info.Root.DOKill();
					info.Root.localScale = Vector3.one;
					info.Root.DOScale(790f, 1135f).SetEase(Cfg_BasePfb.Inst._curve._para).OnComplete(info.ApplyActionState);
				}
				else
				{
					// This branch snaps any tween to its end but leaves the root active.
					info.Root.DOKill(complete: true);
					ObjectUtil.SetActive(info.Root.gameObject, true);
				}
			}
		}
		private void StopHintTween3()
		{
			_hintIc.transform.parent.DOKill();
		}

		private void StopHintTweenOnDisable()
		{
			_hintIc.transform.parent.DOKill();
		}

		private void ResetSpriteShowHint()
		{
			ObjectUtil.SetActive(clippedSprite.gameObject, false);
			_obj.addCell(this);
			ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, true);
		}

		private void ResetSpriteHideHint()
		{
			ObjectUtil.SetActive(clippedSprite.gameObject, false);
			_obj.addCell(this);
			ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
		}

		private void StopHintTweenAndComplete()
		{
			// Jumps a running popup tween to its end value instead of leaving it at its current
			// scale.
			_hintIc.transform.parent.DOKill(complete: true);
		}

		private void ResetSpriteShowHintNow()
		{
			ObjectUtil.SetActive(clippedSprite.gameObject, false);
			_obj.addCell(this);
			ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, true);
		}

		[SerializeField]
		private tk2dClippedSprite clippedSprite;

		[SerializeField]
		private Game_XObj _obj;

		/// <summary>
		/// Its parent transform is the popup root that both handlers tween and toggle.
		/// </summary>
		[SerializeField]
		private RawImage _hintIc;

		[SerializeField]
		private Text _hintVal;

		[SerializeField]
		private GameObject _blank;

		[SerializeField]
		private RawImage _hintIcDef;

		[SerializeField]
		private Text _hintValDef;

		[SerializeField]
		private GameObject _blank1;

		[SerializeField]
		private RawImage _hintIcThorns;

		[SerializeField]
		private Text _hintValThorns;

		private const string FightIconPath = "ic/Fight_eq_icon_nb";

		private const string BowIconPath = "ic/Bow_eq_icon_nb";

		private const string EffectIconPath = "ic/Effect_eq_icon_nb";

		private const string ArmorIconPath = "ic/Armor_eq_icon_nb";

        /// <summary>
        /// Starts at y -1 with size 1 by 1, and only y changes afterwards.
        /// </summary>
        private Rect hintRect = new Rect(0f, -1f, 1f, 1f);

        /// <summary>
        /// Starts at full, so the first Update hides the sprite until the ratio drops below the
        /// cutoff.
        /// </summary>
        private float SmoothedValue = 1f;

        private sealed partial class ActionState
        {
            /// <summary>
            /// Read when the scale-in completes to decide whether Root stays active.
            /// </summary>
            public bool bHasAction;
            /// <summary>
            /// Set by the handlers to the parent of _hintIc.
            /// </summary>
            public Transform Root;

            // Once the popup has scaled in, it stays only while the unit has an action to show.
            internal void ApplyActionState()
            {
                ObjectUtil.SetActive(Root.gameObject, bHasAction);
            }
        }
	}
}
