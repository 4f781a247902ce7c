/*
 * Queues and shows icon-plus-text tips in a fixed set of slots, one tip per slot at a time. Each
 * public Show method either starts a tip coroutine on a slot whose isRunning is false, or adds the
 * texture and split text to pendingTips when no slot is free or its MatchesKey check passes. The
 * private ShowNext methods take the oldest queued entry once a slot frees up, so tips come out in
 * arrival order. OnOpen registers the panel as the battle or idle instance that the static getters
 * return.
 */
using DG.Tweening;
using UnityEngine;
namespace SoulsGame
{
	public partial class Ui_TipHero : Ui_Generic
	{
		public void ShowBonusTip(Texture2D tex, string tipText)
		{
			// When this check passes, the tip is queued even if a slot is free, and it waits for
			// one of the ShowNext methods to drain it.
			if (UnityExtensions.MatchesKey("{0} +{1}%", 1242f))
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFA1')));
				return;
			}

			// A slot is free when isRunning is false; FindKeyVal yields null when every slot is
			// busy.
			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFF97')));
				return;
			}
			// Each branch splits the text with its own separator character, so the same input can
			// give different pieces depending on which path it takes.
			StartCoroutine(CreateShowTipRoutineFourth(slot, tex, UnityExtensions.Split2(tipText, '\uFFBA')));
		}

		protected override void OnHide()
		{
			foreach (var slot in _slots)
			{
				// With false, DOTween stops the slot tweens where they are instead of jumping them
				// to their end values.
				slot.SlotRect11().DOKill(false);
			}
		}

		public void ClearPendingTips()
		{
			pendingTips.Clear();
		}

		/// <summary>
		/// Does nothing if the queue is empty or no slot is free; otherwise exactly one entry is
		/// shown per call.
		/// </summary>
		private void ShowNextQueuedTip()
		{
			if (pendingTips.Count < 1)
			{
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				return;
			}
			var next = pendingTips.First.Value;
			// The entry is removed before the coroutine starts, so a later call can't pick up the
			// same tip.
			pendingTips.RemoveFirst();
			StartCoroutine(MakeTipRoutineC(slot, next.Item1, next.Item2));
		}

		public void ShowSkillCastTip(Texture2D tex, string tipText)
		{
			if (UnityExtensions.MatchesKey("skillCastType", 301f))
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\u001E')));
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, ' ')));
				return;
			}
			StartCoroutine(BuildTipRoutine3(slot, tex, UnityExtensions.Split2(tipText, 'r')));
		}

		public void ShowPlainTip(Texture2D tex, string tipText)
		{
			if (UnityExtensions.MatchesKey("", 1871f))
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFBD')));
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFE0')));
				return;
			}
			StartCoroutine(CreateShowTipRoutineSecond(slot, tex, UnityExtensions.Split2(tipText, '\uFFFC')));
		}

		public void ShowTexFxTip(Texture2D tex, string tipText)
		{
			if (UnityExtensions.MatchesKey("tex/fx/", 1935f))
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFC5')));
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '5')));
				return;
			}
			StartCoroutine(ShowEffectTipRoutine(slot, tex, UnityExtensions.Split2(tipText, '\uFF9F')));
		}

		/// <summary>
		/// Chooses by GameFlow.IsInBattle at call time and returns the panel that OnOpen last
		/// registered for that mode.
		/// </summary>
		public static Ui_TipHero GetActiveInstance2()
		{
			if (!GameFlow.IsInBattle)
			{
				return idleInstance;
			}
			return battleInstance;
		}

		public void ShowFloatSwordTip(Texture2D tex, string tipText)
		{
			if (UnityExtensions.MatchesKey("floatSword", 701f))
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFF8')));
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, 'O')));
				return;
			}
			StartCoroutine(ShowEffectTipRoutine(slot, tex, UnityExtensions.Split2(tipText, '\uFF86')));
		}

		public void ShowKeepTip(Texture2D tex, string tipText)
		{
			if (UnityExtensions.MatchesKey("keep", 1412f))
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\u0012')));
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFF9D')));
				return;
			}
			StartCoroutine(ShowTipRoutine2(slot, tex, UnityExtensions.Split2(tipText, '\uFFE0')));
		}

		private void ShowNextTipAtSlot()
		{
			if (pendingTips.Count < 1)
			{
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				return;
			}
			var next = pendingTips.First.Value;
			pendingTips.RemoveFirst();
			StartCoroutine(ShowTipRoutine2(slot, next.Item1, next.Item2));
		}

		protected override void OnRemove()
		{
			foreach (var slot in _slots)
			{
				// Unlike OnHide and OnClose, true completes the tweens before killing them, so the
				// slots land in their final animated state.
				slot.SlotRect21().DOKill(true);
			}
		}

		protected override void OnOpen()
		{
			// The most recently opened panel of each mode replaces any earlier one in the static
			// field.
			if (_useInBattle)
			{
				battleInstance = this;
			}
			else
			{
				idleInstance = this;
			}

			foreach (var slot in _slots)
			{
				slot.m_tex.texture = null;
				// Saves the slot's starting anchored position as HiddenOffset, which is the
				// position the slot is in before it is hidden.
				slot.HiddenOffset = slot.SlotRect30().anchoredPosition3D;
				// Slots start inactive with no texture until a tip routine uses them.
				ObjectUtil.SetActive(slot.gameObject, false);
			}
		}

		private void ShowNextPending()
		{
			if (pendingTips.Count < 1)
			{
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				return;
			}
			var next = pendingTips.First.Value;
			pendingTips.RemoveFirst();
			// Same dequeue rule as ShowNextQueuedTip, but it drives a different tip routine.
			StartCoroutine(CreateQueuedTipRoutine(slot, next.Item1, next.Item2));
		}

		protected override void OnClose()
		{
			foreach (var slot in _slots)
			{
				slot.SlotRect39().DOKill(false);
			}
		}

		public void ClearQueue2()
		{
			pendingTips.Clear();
		}

		private void ShowNextWaiting()
		{
			if (pendingTips.Count < 1)
			{
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				return;
			}
			var next = pendingTips.First.Value;
			pendingTips.RemoveFirst();
			StartCoroutine(CreateHideTipRoutineSecond(slot, next.Item1, next.Item2));
		}

		public void ClearAll()
		{
			pendingTips.Clear();
		}

		public static Ui_TipHero GetActiveTip()
		{
			if (!GameFlow.IsInBattle)
			{
				return idleInstance;
			}
			return battleInstance;
		}

		public void ShowRunDateTip(Texture2D tex, string tipText)
		{
			if (UnityExtensions.MatchesKey("runDate", 1863f))
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFFF')));
				return;
			}

			var slot = UnityExtensions.FindKeyVal(_slots, i => !i.isRunning);
			if (slot == null)
			{
				pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFEC')));
				return;
			}
			StartCoroutine(BuildTipRoutine(slot, tex, UnityExtensions.Split2(tipText, 'x')));
		}

		public void ClearPending()
		{
			pendingTips.Clear();
		}
	}
}
