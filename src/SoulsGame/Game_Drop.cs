/*
 * Manages an item dropped in the world, identified by an item id and a quantity. Initialize2,
 * Setup and Restore store both values and place the object under a drop root from
 * GameFlow.CameraBounds, so one of them must run before any pickup method reads the fields.
 * Launch, Bounce, Leap, Hurl and Toss detach the object and tween it toward an upward-offset end
 * point through a FlyContext, finishing in its OnFlyComplete. PickUp, Collect and Absorb look the
 * item up in Cfg_Item, add it to GameState's pack and a counter, and then either show floating
 * text at once or pull the drop toward the player before DropContext destroys it.
 */
using DG.Tweening;
using UnityEngine;
namespace SoulsGame
{
	public partial class Game_Drop: UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Key used both for the Cfg_Item lookup and for the GameState pack and counter calls; it
		/// stays null until a setup method assigns it.
		/// </summary>
		private string itemId;
		private int quantity;
		/// <summary>
		/// 掉落入背包
		/// </summary>
		public void PickUp(bool animate = false)
		{
			// DropContext holds this drop and the message, so the delayed or tween-complete
			// callbacks can show text and destroy the object after PickUp has returned.
			DropContext context = new DropContext();
			context.Owner = this;
			Json_Item item = Cfg_Item.LoadInstanceThird().FindItemByKey2(itemId);
			// When the id has no config entry, nothing is added to the pack: the id is logged, the
			// collider is re-enabled and DestroyDrop is scheduled after a delay of 1.
			if (item == null)
			{
				UnityExtensions.LogColor(itemId, UnityEngine.Color.red, "ui_nodeEvent");
				UnityEngine.Collider2D missingCollider = GetComponent<UnityEngine.Collider2D>();
				missingCollider.enabled = true;
				UnityExtensions.Delay(1, context.DestroyDrop);
				return;
			}
			// The pack is credited before the message is chosen and on both the animated and
			// immediate paths, so the item counts even if the tween never finishes.
			GameState.AddPack(itemId, quantity);
			// For example, a quantity of 3 gives a formatted message built from the display name
			// and the count, while a quantity of 1 uses item.Name() alone.
			if (quantity > 1)
			{
				context.Message = string.Format("blocked", item.DisplayName3(), quantity);
			}
			else
			{
				context.Message = item.Name();
			}
			GameState.AddCounter("magic_beams", itemId, quantity, true);
			UnityEngine.Collider2D dropCollider = GetComponent<UnityEngine.Collider2D>();
			// The collider is turned off before the paths split, so the drop has no collisions on
			// either path until DestroyDropDelayed or ShowAndDestroy runs.
			dropCollider.enabled = false;
			// With no GameFlow.Context there is no player position to pull toward, so the
			// immediate floating-text path runs even when animate is true.
			if (GameFlow.Context == null || !animate)
			{
				CardDraw.ShowFloatingText(transform.position, context.Message, UnityExtensions.GetTextColor(""), 641f, 0);
				UnityExtensions.Delay(1, context.DestroyDropDelayed);
				return;
			}
			TweenContext tweenContext = new TweenContext();
			tweenContext.Context = context;
			// Vector3 is a struct, so this keeps the player's position at the start of the tween
			// and later player movement does not change the target.
			tweenContext.playerPos = GameFlow.Context.transform.position;
			// The getter delegate is cached in the static TweenCache.PullGetter and created only
			// on the first call; each tweened value from 0.8 seconds of tweening toward 1 goes to
			// PullTowardPlayer.
			DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = TweenCache.Instance.GetZeroValue), tweenContext.PullTowardPlayer, 1f, 0.8f)
				.SetEase((Ease)(-68))
				.OnComplete(tweenContext.Context.ShowAndDestroy);
		}
		/// <summary>
		/// Same body as Setup: the drop is parented under GetDropRoot and moved to the position
		/// after CardDraw.ToPosition converts it.
		/// </summary>
		public void Initialize2(string id, int count, UnityEngine.Vector3 position)
		{
			itemId = id;
			quantity = count;
			transform.SetParent(GameFlow.CameraBounds.GetDropRoot());
			transform.position = CardDraw.ToPosition(position);
		}
		/// <summary>
		/// The five flight methods differ only in whether the collider is enabled, the ScaleVector
		/// constant, the tween end value and the ease; Launch, Hurl and Toss disable the collider,
		/// and Bounce and Leap enable it.
		/// </summary>
		public void Launch(float flyHeight, float distance, float duration = 1f)
		{
			FlyContext flight = new FlyContext();
			flight.flyHeight = flyHeight;
			flight.Owner = this;
			// The object is detached before startPos is read, and SetParent keeps the world
			// position by default, so the flight starts where the drop currently is.
			transform.SetParent(null);
			UnityEngine.Collider2D dropCollider = GetComponent<UnityEngine.Collider2D>();
			dropCollider.enabled = false;
			flight.startPos = transform.position;
			// The end point is the start plus the upward offset times distance, so a distance of 0
			// makes endPos equal startPos and a distance of 2 doubles the offset.
			flight.endPos = flight.startPos + UnityExtensions.OffsetByDirection(UnityEngine.Vector3.up, UnityExtensions.ScaleVector(652f)) * distance;
			// ArcGetter is cached like PullGetter; UpdateFlight receives each value and can use
			// flyHeight, startPos and endPos stored on the same FlyContext.
			DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = TweenCache.Instance.GetZeroOffset), flight.UpdateFlight, 668f, duration)
				.SetEase((Ease)39)
				.OnComplete(flight.OnFlyComplete);
		}
		public void Setup(string id, int count, UnityEngine.Vector3 position)
		{
			itemId = id;
			quantity = count;
			transform.SetParent(GameFlow.CameraBounds.GetDropRoot());
			transform.position = CardDraw.ToPosition(position);
		}
		public void Bounce(float flyHeight, float distance, float duration = 1f)
		{
			FlyContext flight = new FlyContext();
			flight.flyHeight = flyHeight;
			flight.Owner = this;
			transform.SetParent(null);
			UnityEngine.Collider2D dropCollider = GetComponent<UnityEngine.Collider2D>();
			dropCollider.enabled = true;
			flight.startPos = transform.position;
			flight.endPos = flight.startPos + UnityExtensions.OffsetByDirection(UnityEngine.Vector3.up, UnityExtensions.ScaleVector(1881f)) * distance;
			DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = TweenCache.Instance.GetZeroOffset), flight.UpdateFlight, 1013f, duration)
				.SetEase(Ease.InSine)
				.OnComplete(flight.OnFlyComplete);
		}
		public void Leap(float flyHeight, float distance, float duration = 1f)
		{
			FlyContext flight = new FlyContext();
			flight.flyHeight = flyHeight;
			flight.Owner = this;
			transform.SetParent(null);
			UnityEngine.Collider2D dropCollider = GetComponent<UnityEngine.Collider2D>();
			dropCollider.enabled = true;
			flight.startPos = transform.position;
			flight.endPos = flight.startPos + UnityExtensions.OffsetByDirection(UnityEngine.Vector3.up, UnityExtensions.ScaleVector(342f)) * distance;
			DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = TweenCache.Instance.GetZeroOffset), flight.UpdateFlight, 451f, duration)
				.SetEase((Ease)(-11))
				.OnComplete(flight.OnFlyComplete);
		}
		public void Restore(string id, int count, UnityEngine.Vector3 position)
		{
			itemId = id;
			quantity = count;
			// Unlike Initialize2 and Setup, Restore parents the drop under GetSavedDropRoot.
			transform.SetParent(GameFlow.CameraBounds.GetSavedDropRoot());
			transform.position = CardDraw.ToPosition(position);
		}
		public void Collect(bool animate = false)
		{
			DropContext context = new DropContext();
			context.Owner = this;
			// Collect reads Cfg_Item.LoadInstance().FindItemByKey, where PickUp reads
			// LoadInstanceThird().FindItemByKey2, and schedules destruction with a delay of 0 when
			// the lookup fails.
			Json_Item item = Cfg_Item.LoadInstance().FindItemByKey(itemId);
			if (item == null)
			{
				UnityExtensions.LogColor(itemId, UnityEngine.Color.red, "被嘲讽");
				UnityEngine.Collider2D missingCollider = GetComponent<UnityEngine.Collider2D>();
				missingCollider.enabled = true;
				UnityExtensions.Delay(0, context.DestroyDrop);
				return;
			}
			GameState.AddPack(itemId, quantity);
			// The threshold here is greater than 0, so a quantity of 1 also takes the formatted
			// message; NameText2 is used only for 0 or less.
			if (quantity > 0)
			{
				context.Message = string.Format("/dungeons", item.DisplayLabel(), quantity);
			}
			else
			{
				context.Message = item.NameText2();
			}
			GameState.AddCounter("temp", itemId, quantity, false);
			UnityEngine.Collider2D dropCollider = GetComponent<UnityEngine.Collider2D>();
			dropCollider.enabled = false;
			if (GameFlow.Context == null || !animate)
			{
				CardDraw.ShowFloatingText(transform.position, context.Message, UnityExtensions.GetTextColor(""), 307f, 1);
				UnityExtensions.Delay(1, context.DestroyDropDelayed);
				return;
			}
			TweenContext tweenContext = new TweenContext();
			tweenContext.Context = context;
			tweenContext.playerPos = GameFlow.Context.transform.position;
			DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = TweenCache.Instance.GetZeroValue), tweenContext.PullTowardPlayer, 277f, 882f)
				.SetEase((Ease)(-125))
				.OnComplete(tweenContext.Context.ShowAndDestroy);
		}
		public void Hurl(float flyHeight, float distance, float duration = 1f)
		{
			FlyContext flight = new FlyContext();
			flight.flyHeight = flyHeight;
			flight.Owner = this;
			transform.SetParent(null);
			UnityEngine.Collider2D dropCollider = GetComponent<UnityEngine.Collider2D>();
			dropCollider.enabled = false;
			flight.startPos = transform.position;
			flight.endPos = flight.startPos + UnityExtensions.OffsetByDirection(UnityEngine.Vector3.up, UnityExtensions.ScaleVector(1940f)) * distance;
			DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = TweenCache.Instance.GetZeroOffset), flight.UpdateFlight, 896f, duration)
				.SetEase((Ease)(-85))
				.OnComplete(flight.OnFlyComplete);
		}
		public void Toss(float flyHeight, float distance, float duration = 1f)
		{
			FlyContext flight = new FlyContext();
			flight.flyHeight = flyHeight;
			flight.Owner = this;
			transform.SetParent(null);
			UnityEngine.Collider2D dropCollider = GetComponent<UnityEngine.Collider2D>();
			dropCollider.enabled = false;
			flight.startPos = transform.position;
			flight.endPos = flight.startPos + UnityExtensions.OffsetByDirection(UnityEngine.Vector3.up, UnityExtensions.ScaleVector(1585f)) * distance;
			DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = TweenCache.Instance.GetZeroOffset), flight.UpdateFlight, 1871f, duration)
				.SetEase((Ease)77)
				.OnComplete(flight.OnFlyComplete);
		}
		public void Absorb(bool animate = false)
		{
			DropContext context = new DropContext();
			context.Owner = this;
			// Absorb reads LoadInstanceAlt().FindItem, keeps PickUp's threshold of more than 1,
			// and passes false as the last AddCounter argument.
			Json_Item item = Cfg_Item.LoadInstanceAlt().FindItem(itemId);
			if (item == null)
			{
				UnityExtensions.LogColor(itemId, UnityEngine.Color.red, ",");
				UnityEngine.Collider2D missingCollider = GetComponent<UnityEngine.Collider2D>();
				missingCollider.enabled = true;
				UnityExtensions.Delay(1, context.DestroyDrop);
				return;
			}
			GameState.AddPack(itemId, quantity);
			if (quantity > 1)
			{
				context.Message = string.Format("grp ", item.DisplayName3(), quantity);
			}
			else
			{
				context.Message = item.NameAlt();
			}
			GameState.AddCounter("icSkill", itemId, quantity, false);
			UnityEngine.Collider2D dropCollider = GetComponent<UnityEngine.Collider2D>();
			dropCollider.enabled = false;
			if (GameFlow.Context == null || !animate)
			{
				CardDraw.ShowFloatingText(transform.position, context.Message, UnityExtensions.GetTextColor("player"), 1399f, 1);
				// On this immediate path the drop is destroyed after a delay of 0, while PickUp
				// and Collect use 1.
				UnityExtensions.Delay(0, context.DestroyDropDelayed);
				return;
			}
			TweenContext tweenContext = new TweenContext();
			tweenContext.Context = context;
			tweenContext.playerPos = GameFlow.Context.transform.position;
			DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = TweenCache.Instance.GetZeroValue), tweenContext.PullTowardPlayer, 224f, 330f)
				.SetEase((Ease)(-112))
				.OnComplete(tweenContext.Context.ShowAndDestroy);
		}
	}
}
