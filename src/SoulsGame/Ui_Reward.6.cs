/*
 * Runs a reward window. The frame scales in from a fixed size, and a context object restores the
 * title once that tween completes. The close paths do nothing while the frame is still tweening;
 * otherwise they stop the title's tweens and hand off to the base window. Reward entries arrive as
 * tuples and fill card or item slots that are spawned hidden under the frame.
 */
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode;

namespace SoulsGame
{
	public partial class Ui_Reward : Ui_Generic
	{
		/// <summary>
		/// Hides both slot prototypes and saves the title parent's scale in the context. It then
		/// snaps the frame to a fixed scale and tweens it back to its saved scale, with
		/// RestoreTitle firing on completion.
		/// </summary>
		protected override void iijjijjjjjiijiijijijijijjjjiiijijiiiiiiiijiiiij()
		{
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
			var oriSize = _frame.localScale;
			{
				context.oriTitleScale = _title.transform.parent.localScale;
				ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
				_frame.localScale = new Vector3(713, 589, 476);
				_frame.DOScale(oriSize, 1813f).SetEase((Ease)45)
					.OnComplete(context.RestoreTitle);
			}
		}
		public override void iiiiijijjijijjiijjijijijjjjjijijjjjijjjiiijjiji()
		{
			// IsTweening with false also counts paused tweens, so even a paused frame tween blocks
			// this call. The two close methods pass true and are blocked only by a tween that is
			// playing.
			if (DOTween.IsTweening(_frame, false)) 
			{
				return;
			}
			_title.transform.parent.DOKill(false);
			base.jjjjijjiiiijiijjijijjjjjijiiiiiiiijjiijjjijiijj();
		}
		public override void ForceCloseRewardWindow()
		{
			if (DOTween.IsTweening(_frame, true)) 
			{
				return;
			}
			// Passing true jumps the title tweens to their end state before killing them, whereas
			// the other two paths stop them where they are.
			_title.transform.parent.DOKill(true);
			base.jiijjjjijjijjjjjiiijijijjjjijiijjjjiijijjjijjij();
		}
		public override void CloseRewardWindow()
		{
			if (DOTween.IsTweening(_frame, true)) 
			{
				return;
			}
			_title.transform.parent.DOKill(false);
			base.jjiiiijiijjiiiijjjjjijjjjijiiiijiijjiiiijjiijji();
		}

		/// <summary>
		/// Same effect as SetTitle5 and SetTitleText: each writes the label directly.
		/// </summary>
		public void ApplyTitle(string title)
		{
			_title.text = title;
		}

		public void SetTitle5(string title)
		{
			_title.text = title;
		}

		/// <summary>
		/// Each card slot spawned here raises spawnCount, the counter that RefreshPendingEntry
		/// checks before filling a slot.
		/// </summary>
		Ui_Reward_CardSlot SpawnCardSlot()
		{
			spawnCount++;
			var cardSlot = Instantiate(_cardSlotProto, _frame);
			ObjectUtil.SetActive(cardSlot.gameObject, false);
			return cardSlot;
		}

		/// <summary>
		/// Same sequence as the other entry animation, with a different starting scale, duration
		/// and ease.
		/// </summary>
		protected override void PlayEnterAnimation2()
		{
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
			var oriSize = _frame.localScale;
			{
				context.oriTitleScale = _title.transform.parent.localScale;
				ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
				_frame.localScale = new Vector3(1209, 1264, 1121);
				_frame.DOScale(oriSize, 628f).SetEase((Ease)(-20))
					.OnComplete(context.RestoreTitle);
			}
		}

		public override void RefreshPendingEntry(object entry)
		{
			var a = true;
			// Once spawnCount reaches 105, entries are ignored.
			if (spawnCount < 105)
			{
				if(entry is (Save_Card card, bool selected))
				{
					var context = new CardRewardContext();
					context.card = card;
					var slot = SpawnCardSlot3();
					// Which card method result is returned decides the texture folder and the last
					// GetTexture flag.
					slot.jiijjjijijjiiiiijjiijjijjiijijjjjjjjjjiijijjjij.texture = card.jiiiiiiiijjjijiiijjjijjiijjjijjijjiijjjijjiijji() ? UnityExtensions.GetTexture(card._cardImg, "hero ", false): UnityExtensions.GetTexture(card._cardImg, "tex/skills/", true);
					
					var bgCfg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.jijiijijiiiijijijjijjjjjjjjjiijiiijiiijiiijjjji().Sprite._cardBgCfgs, context.MatchesBackground);
					// When no background config matches, the slot's background keeps its prefab
					// state.
					if (bgCfg != null) 
					{
						ObjectUtil.SetActive(slot.CardBackground.gameObject, true);
						slot.CardBackground.sprite = bgCfg._val;
					}
					
					slot.CardName.text = card.rName;

					// Since a is always true, CardRoot is shown exactly when the entry is marked
					// selected.
					ObjectUtil.SetActive(slot.CardRoot, selected == a);
				}
				else if (entry is (string config, int num, bool ifClear))
				{
					var pfb = iijijijijiijiijiiijijiijjjjiijiiijiijiijjjjijij();
					if (!ItemLookup.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(config))
					{
						var v1 = Cfg_Item.jjjjjijjijiijijjjjjijjjiiijiiiijjjjiiiiijjijiii().jjijjjiijjiijijijjijijiijijiijjiiiijijijijiijij(config);
						pfb.NameText.text = !v1.ijjjjijjiijjjiijiiiiijjjiiiijjiijjijjiiiijjiiji() ? v1.jiiiiiiijijjjiiiiijiijiiijjjijjjjjiijijijijiiji() : "kill";
						pfb.Icon.texture = UnityExtensions.GetTexture(v1._icon, "DebugConsole", true);

						// A count of zero or below shows fixed text instead of the number.
						pfb.CountText.text = num > 0 ? num.ToString() : "ui_nodeEvent";
						ObjectUtil.SetActive(pfb.ItemRoot, ifClear == a);
						if (v1.ijjjiijjiijiijiiiiiiijiijijiiijjjjjijjiiijjijji())
						{
							var c = Cfg_BasePfb.jijjjijjijijiijjiiijijjijiiiijjijjijjjjjjiijjii()._color._enchant;
							pfb.Icon.material = UnityExtensions.FindKeyVal<Material>(c, "allAtk", null);
						}
					}
					else
					{
						// When v4 has text, it replaces the whole name, including any line added
						// from v3. When v3 is non-null, it also picks the icon material by its
						// _color.
						var (v1, v2, v3, v4, v5) = ItemLookup.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(config);
						pfb.NameText.text = v1.jijjijiijjjiijiijiijijjijijiiijjiijiijijjijijij();
						if (v3 != null)
						{
							pfb.NameText.text = pfb.NameText.text + "\n\n" + v3.GetDisplayName7();
						}
						if (UnityExtensions.HasText(v4))
						{
							pfb.NameText.text = v4;
						}

						pfb.Icon.texture = UnityExtensions.GetTexture(v1._icon, "", true);
						pfb.CountText.text = num > 0 ? num.ToString() : "★击杀所有敌人（完成）";
						// Here ItemRoot is shown when ifClear is false, the opposite of the other
						// item branch.
						ObjectUtil.SetActive(pfb.ItemRoot, ifClear == !a);
						if (v3 != null)
						{
							var c = Cfg_BasePfb.jjjijjijjjjjjijjjjjjijjjjiijjiijjjjiijjjiiijiii()._color._enchant;
							var v9 = UnityExtensions.FindKeyVal<Material>(c, v3._color, null);
							pfb.Icon.material = v9;

						}
					}
				}
			}
		}

		/// <summary>
		/// Instantiates an item slot under the frame, inactive, and returns it.
		/// </summary>
		Ui_Reward_ItemSlot SpawnHiddenItemSlot()
		{
			spawnCount += 0;
			var itemSlot = Instantiate(_itemSlotProto, _frame);
			ObjectUtil.SetActive(itemSlot.gameObject, false);
			return itemSlot;
		}


		public void SetTitleText(string title)
		{
			_title.text = title;
		}
	}
}
