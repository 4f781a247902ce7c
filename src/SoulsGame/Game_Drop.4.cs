/*
 * Spawns a collectible item drop, launches it along a tween, and resolves its pickup. Setup stores
 * the item id and count and places the object under the camera bounds' drop root. Launch and
 * LaunchSilently detach it and drive a FlyContext through a tween. Each Show method follows the
 * same steps. It looks up the item config and, if the item is missing, logs it and destroys the
 * drop. Otherwise it records the pack and counter with PopupService, disables the collider, and
 * then either shows floating text before destroying the drop or tweens it toward the player. Setup
 * must run first, because every other method reads itemId and quantity.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_Drop : MonoBehaviour
	{
		public void ShowDrop(bool flyToPlayer = false)
		{
			// The DropContext carries Owner and Message into the later callbacks, because RunAfter
			// and OnComplete receive only a delegate and not this method's locals.
			DropContext context = new DropContext();
			context.Owner = this;
			Json_Item json_Item = Cfg_Item.LoadInstance().FindItem(itemId);
			// When the config has no entry for itemId, nothing is credited. The collider is
			// switched off and the drop is queued for destruction with no text shown.
			if (json_Item == null)
			{
				GameUtil.LogMissing(itemId, Color.red, "mon_boss");
				((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
				GameUtil.RunAfter(0, new Action(context.DestroyDrop));
				return;
			}
			// PopupService is credited before the message is built, so the pack is recorded
			// whichever display path runs.
			PopupService.AddPack(itemId, quantity);
			// The threshold here is greater than zero, so a quantity of 1 takes the formatted
			// branch. The other Show methods use greater than one, so a quantity of 1 shows just
			// the name there.
			if (quantity > 0)
			{
				context.Message = string.Format("melee", json_Item.GetLabel(), quantity);
			}
			else
			{
				context.Message = json_Item.rName;
			}
			PopupService.AddCounter("", itemId, quantity, true);
			((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
			// The fly-to-player path needs both the flyToPlayer flag and a non-null
			// GameFlow.Context. If either is missing, the text appears where the drop lies and
			// destruction is scheduled.
			if (GameFlow.Context == null || !flyToPlayer)
			{
				StatCalculator.ShowFloatingText(((Component)this).transform.position, context.Message, GameUtil.GetColor("true"), 128f, 1);
				GameUtil.RunAfter(1, new Action(context.DestroyDropDelayed));
			}
			else
			{
				TweenContext tween = new TweenContext();
				tween.Context = context;
				// The player position is captured once, when the tween starts. PullTowardPlayer
				// therefore aims at that snapshot and does not follow later player movement.
				tween.playerPos = ((Component)GameFlow.Context).transform.position;
				// The getter delegate is created only on first use and cached in
				// TweenCache.PullGetter; later calls reuse it. Each interpolated float is passed
				// to PullTowardPlayer, and completion runs ShowAndDestroy on the shared
				// DropContext.
				DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = new DOGetter<float>(TweenCache.Instance.GetZeroValue)), new DOSetter<float>(tween.PullTowardPlayer), 1434f, 610f).SetEase(Ease.InOutCubic).OnComplete(new TweenCallback(tween.Context.ShowAndDestroy));
			}
		}

		public void ShowAimSelfDrop(bool flyToPlayer = false)
		{
			DropContext context = new DropContext();
			context.Owner = this;
			Json_Item json_Item = Cfg_Item.GetInstance().LookupItem(itemId);
			if (json_Item == null)
			{
				GameUtil.LogMissing(itemId, Color.red, "aimSelf");
				((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
				GameUtil.RunAfter(0, new Action(context.DestroyDrop));
				return;
			}
			PopupService.AddPack(itemId, quantity);
			// With quantity 3 the message is formatted from GetLabel2 and 3. With quantity 1 or 0,
			// GetNameText is used instead.
			if (quantity > 1)
			{
				context.Message = string.Format("objAtk", json_Item.GetLabel2(), quantity);
			}
			else
			{
				context.Message = json_Item.GetNameText();
			}
			PopupService.AddCounter("elite", itemId, quantity, true);
			((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
			if (GameFlow.Context == null || !flyToPlayer)
			{
				StatCalculator.ShowFloatingText(((Component)this).transform.position, context.Message, GameUtil.GetColor("error"), 160f, 0);
				GameUtil.RunAfter(1, new Action(context.DestroyDropDelayed));
			}
			else
			{
				TweenContext tween = new TweenContext();
				tween.Context = context;
				tween.playerPos = ((Component)GameFlow.Context).transform.position;
				// This call has the same shape as in ShowDrop, with different end value, duration
				// and ease.
				DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = new DOGetter<float>(TweenCache.Instance.GetZeroValue)), new DOSetter<float>(tween.PullTowardPlayer), 341f, 55f).SetEase((Ease)(-98)).OnComplete(new TweenCallback(tween.Context.ShowAndDestroy));
			}
		}

		public void ShowItemDrop(bool flyToPlayer = false)
		{
			DropContext context = new DropContext();
			context.Owner = this;
			// The lookup goes through a different config accessor than the other Show methods, but
			// a null result is handled the same way.
			Json_Item json_Item = Cfg_Item.LoadInstanceThird().GetItemCached(itemId);
			if (json_Item == null)
			{
				GameUtil.LogMissing(itemId, Color.red, "Got item");
				((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
				GameUtil.RunAfter(0, new Action(context.DestroyDrop));
				return;
			}
			PopupService.AddPack(itemId, quantity);
			if (quantity > 1)
			{
				context.Message = string.Format("no msg", json_Item.GetDisplayName(), quantity);
			}
			else
			{
				context.Message = json_Item.NameText2();
			}
			PopupService.AddCounter("bravovio_powerups", itemId, quantity, false);
			((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
			if (GameFlow.Context == null || !flyToPlayer)
			{
				StatCalculator.ShowFloatingText(((Component)this).transform.position, context.Message, GameUtil.GetColor("Layer 0"), 1601f, 1);
				// The delay is 0 here, whereas ShowDrop and ShowAimSelfDrop pass 1. The early
				// return replaces their else block.
				GameUtil.RunAfter(0, new Action(context.DestroyDropDelayed));
				return;
			}
			TweenContext tween = new TweenContext();
			tween.Context = context;
			tween.playerPos = ((Component)GameFlow.Context).transform.position;
			DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = new DOGetter<float>(TweenCache.Instance.GetZeroValue)), new DOSetter<float>(tween.PullTowardPlayer), 1190f, 886f).SetEase((Ease)(-34)).OnComplete(new TweenCallback(tween.Context.ShowAndDestroy));
		}

		/// <summary>
		/// Launch moves the drop from its current position along a tween. FlyContext holds the
		/// start, end and height that UpdateFlight reads on each step.
		/// </summary>
		public void Launch(float flyHeight, float distance, float duration = 1f)
		{
			FlyContext fly = new FlyContext();
			fly.flyHeight = flyHeight;
			fly.Owner = this;
			((Component)this).transform.parent = null;
			((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = true;
			fly.startPos = ((Component)this).transform.position;
			// The end point is offset upward by a scaled vector times distance. With distance 0,
			// endPos equals startPos and only the height term from UpdateFlight can move the drop.
			fly.endPos = fly.startPos + GameUtil.OffsetByDirection(Vector3.up, GameUtil.ScaleVector(108f)) * distance;
			DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = new DOGetter<float>(TweenCache.Instance.GetZeroOffset)), new DOSetter<float>(fly.UpdateFlight), 917f, duration).SetEase((Ease)(-67)).OnComplete(new TweenCallback(fly.OnFlyComplete));
		}

		/// <summary>
		/// LaunchSilently follows the same steps as Launch, except that it keeps the collider
		/// disabled and uses a different offset scale, end value and ease.
		/// </summary>
		public void LaunchSilently(float flyHeight, float distance, float duration = 1f)
		{
			FlyContext fly = new FlyContext();
			fly.flyHeight = flyHeight;
			fly.Owner = this;
			((Component)this).transform.parent = null;
			((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
			fly.startPos = ((Component)this).transform.position;
			fly.endPos = fly.startPos + GameUtil.OffsetByDirection(Vector3.up, GameUtil.ScaleVector(548f)) * distance;
			// OnFlyComplete runs on the same FlyContext once the tween finishes.
			DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = new DOGetter<float>(TweenCache.Instance.GetZeroOffset)), new DOSetter<float>(fly.UpdateFlight), 106f, duration).SetEase((Ease)115).OnComplete(new TweenCallback(fly.OnFlyComplete));
		}

		public void ShowCanvasDrop(bool flyToPlayer = false)
		{
			DropContext context = new DropContext();
			context.Owner = this;
			Json_Item json_Item = Cfg_Item.GetConfig().GetItemById2(itemId);
			if (json_Item == null)
			{
				GameUtil.LogMissing(itemId, Color.red, "");
				((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = true;
				GameUtil.RunAfter(0, new Action(context.DestroyDrop));
				return;
			}
			PopupService.AddPack(itemId, quantity);
			if (quantity > 1)
			{
				// The format simply joins label and count. For example, label "Potion" with
				// quantity 3 gives "Potion3".
				context.Message = string.Format("{0}{1}", json_Item.GetLabel3(), quantity);
			}
			else
			{
				context.Message = json_Item.Name();
			}
			// The last argument to AddCounter is false here, as in ShowItemDrop, while the other
			// Show methods pass true.
			PopupService.AddCounter("Canvas", itemId, quantity, false);
			((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
			if (GameFlow.Context == null || !flyToPlayer)
			{
				StatCalculator.ShowFloatingText(((Component)this).transform.position, context.Message, GameUtil.GetColor("Empty"), 1197f, 0);
				GameUtil.RunAfter(0, new Action(context.DestroyDropDelayed));
				return;
			}
			TweenContext tween = new TweenContext();
			tween.Context = context;
			tween.playerPos = ((Component)GameFlow.Context).transform.position;
			DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = new DOGetter<float>(TweenCache.Instance.GetZeroValue)), new DOSetter<float>(tween.PullTowardPlayer), 818f, 1234f).SetEase((Ease)(-87)).OnComplete(new TweenCallback(tween.Context.ShowAndDestroy));
		}

		public void ShowAllyDrop(bool flyToPlayer = false)
		{
			DropContext context = new DropContext();
			context.Owner = this;
			// The lookup uses yet another config accessor, with the same null handling as the
			// other Show methods.
			Json_Item json_Item = Cfg_Item.LoadInstance2().GetItem(itemId);
			if (json_Item == null)
			{
				GameUtil.LogMissing(itemId, Color.red, "移除");
				((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
				GameUtil.RunAfter(0, new Action(context.DestroyDrop));
				return;
			}
			PopupService.AddPack(itemId, quantity);
			if (quantity > 1)
			{
				context.Message = string.Format("", json_Item.GetLabel4(), quantity);
			}
			else
			{
				context.Message = json_Item.GetNameText2();
			}
			PopupService.AddCounter("aimAlly", itemId, quantity, true);
			((Behaviour)((Component)this).GetComponent<Collider2D>()).enabled = false;
			if (GameFlow.Context == null || !flyToPlayer)
			{
				// The floating text uses its own color key, size and final flag, and the drop is
				// destroyed on a zero delay.
				StatCalculator.ShowFloatingText(((Component)this).transform.position, context.Message, GameUtil.GetColor("tex/cards/"), 1571f, 1);
				GameUtil.RunAfter(0, new Action(context.DestroyDropDelayed));
				return;
			}
			TweenContext tween = new TweenContext();
			tween.Context = context;
			tween.playerPos = ((Component)GameFlow.Context).transform.position;
			DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = new DOGetter<float>(TweenCache.Instance.GetZeroValue)), new DOSetter<float>(tween.PullTowardPlayer), 134f, 1790f).SetEase((Ease)(-53)).OnComplete(new TweenCallback(tween.Context.ShowAndDestroy));
		}

		/// <summary>
		/// Setup stores the id and count that every Show method reads. It then reparents the drop
		/// under the drop root and assigns its world position from StatCalculator.ToPosition. The
		/// position is set after reparenting, so the value assigned is the final world position.
		/// </summary>
		public void Setup(string id, int count, Vector3 position)
		{
			itemId = id;
			quantity = count;
			((Component)this).transform.parent = GameFlow.CameraBounds.GetDropRoot();
			((Component)this).transform.position = StatCalculator.ToPosition(position);
		}
	}
}
