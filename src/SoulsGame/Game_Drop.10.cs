/*
 * Runs the life of an item drop. The Place methods store the item id and quantity and parent the
 * drop under a scene root. The Launch methods detach it, tween it along an arc whose height
 * follows a shared curve, and then call collect(true). The Collect methods look up the item config
 * and add the item to the inventory. They then either show a float text and recycle the drop, or
 * pull it into the player over 0.8 s before showing the text and recycling.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_Drop : MonoBehaviour
	{

		public void CollectSlot(bool isSelfDrop = false)
		{
			Json_Item cfg = Cfg_Item.GetSharedInstance().GetItemById2(this.itemId);
			// An unknown id logs in red, adds nothing to the inventory, and recycles the drop
			// after disabling its collider.
			if (cfg == null)
			{
				UnityExtensions.LogColored(this.itemId, Color.red, "slotNum");
				base.GetComponent<Collider2D>().enabled = false;
				UnityExtensions.DelayFrames(0, delegate
				{
					ObjectUtil.Recycle(base.gameObject);
				});
				return;
			}
			GameState.AddPack(this.itemId, this.quantity);
			string msg;
			// Quantities above 1 show the count, so 3 gives the name followed by +3. A quantity of
			// 1 or less shows the display name alone.
			if (this.quantity > 1)
			{
				msg = string.Format("{0} +{1}", cfg.NameAlt(), this.quantity);
			}
			else
			{
				msg = cfg.DisplayName4();
			}
			GameState.AddCounter("tk2dUIManager", this.itemId, this.quantity, true);
			base.GetComponent<Collider2D>().enabled = false;
			// If there is no player context, or the drop was not self-collected, the text appears
			// where the drop is and the drop is not moved.
			if (GameFlow.Context == null || !isSelfDrop)
			{
				CardDraw.ShowFloatText(base.transform.position, msg, UnityExtensions.HexToColor("x2"), 1234f, 0);
				UnityExtensions.DelayFrames(1, delegate
				{
					ObjectUtil.Recycle(base.gameObject);
				});
				return;
			}
			Vector3 playerPos = GameFlow.Context.transform.position;
			// The target is refreshed on every step, so the drop chases a moving player. If the
			// context goes away mid-tween, the last known position is kept.
			DOTween.To(() => 0f, delegate(float val)
			{
				if (GameFlow.Context != null)
				{
					playerPos = GameFlow.Context.transform.position;
				}
				// Lerp starts from the current position rather than the start, so each step closes
				// part of the remaining gap. At val 1 the drop lands exactly on playerPos.
				Vector3 position = Vector3.Lerp(base.transform.position, playerPos, val);
				base.transform.position = position;
			}, 1f, 0.8f).SetEase(Ease.InExpo).OnComplete(delegate
			{
				if (GameFlow.Context != null)
				{
					CardDraw.ShowFloatText(GameFlow.Context, msg, UnityExtensions.HexToColor("#FFFFDBFF"), 4f, 0);
				}
				else
				{
					CardDraw.ShowFloatText(base.transform.position, msg, UnityExtensions.HexToColor("#FFFFDBFF"), 4f, 0);
				}
				ObjectUtil.Recycle(base.gameObject);
			});
		}

		public void LaunchDrop(float floatHight, float moveSpeed, float dalitnaTime = 1f)
		{
			float flyHeight = floatHight;
			// Detached so the arc runs in world space and a moving former parent cannot drag it.
			base.transform.parent = null;
			base.GetComponent<Collider2D>().enabled = false;
			Vector3 startPos = base.transform.position;
			// moveSpeed multiplies the offset, so here it acts as a distance, not a rate.
			Vector3 endPos = startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1308f)) * moveSpeed;
			DOTween.To(() => 0f, delegate (float val)
			{
				Vector3 vector = Vector3.Lerp(startPos, endPos, val);
				// The curve adds a vertical offset, scaled by flyHeight, on top of the straight
				// path to form the arc.
				vector.y += Cfg_BasePfb.Inst._curve._para.Evaluate(val) * flyHeight;
				base.transform.position = vector;
			}, 1f, dalitnaTime).SetEase(Ease.InOutQuart).OnComplete(delegate
			{
				// Always collected with isSelfDrop true, so a launched drop flies to the player
				// whenever a context exists.
				this.collect(true);
			});
		}

		public void LaunchDropCollidable(float floatHight, float moveSpeed, float dalitnaTime = 1f)
		{
			float flyHeight = floatHight;
			base.transform.parent = null;
			// Unlike LaunchDrop, the collider stays enabled during the arc.
			base.GetComponent<Collider2D>().enabled = true;
			Vector3 startPos = base.transform.position;
			Vector3 endPos = startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(66f)) * moveSpeed;
			DOTween.To(() => 0f, delegate (float val)
			{
				Vector3 vector = Vector3.Lerp(startPos, endPos, val);
				vector.y += Cfg_BasePfb.Inst._curve._para.Evaluate(val) * flyHeight;
				base.transform.position = vector;
			}, 1f, dalitnaTime).SetEase(Ease.InOutQuart).OnComplete(delegate
			{
				this.collect(true);
			});
		}

		public void PlaceItem(string type, int typeId, Vector3 localPos)
		{
			this.itemId = type;
			// typeId is stored as the quantity that collect later adds to the inventory.
			this.quantity = typeId;
			base.transform.parent = GameFlow.CameraBounds.GetDropRoot();
			base.transform.position = CardDraw.ToPosition(localPos);
		}

		public void PlaceItemInEffects(string type, int typeId, Vector3 localPos)
		{
			this.itemId = type;
			this.quantity = typeId;
			// Same as PlaceItem, but parented under the effect root.
			base.transform.parent = GameFlow.CameraBounds.GetEffectRoot();
			base.transform.position = CardDraw.ToPosition(localPos);
		}

		/// <summary>
		/// Identical to PlaceItem.
		/// </summary>
		public void PlaceItemSecondary(string type, int typeId, Vector3 localPos)
		{
			this.itemId = type;
			this.quantity = typeId;
			base.transform.parent = GameFlow.CameraBounds.GetDropRoot();
			base.transform.position = CardDraw.ToPosition(localPos);
		}

		/// <summary>
		/// Same arc as LaunchDropCollidable but with a different offset scale. The collider stays
		/// enabled while the drop flies.
		/// </summary>
		public void LaunchDropSettled(float floatHight, float moveSpeed, float dalitnaTime = 1f)
		{
			float flyHeight = floatHight;
			base.transform.parent = null;
			base.GetComponent<Collider2D>().enabled = true;
			Vector3 startPos = base.transform.position;
			Vector3 endPos = startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1108f)) * moveSpeed;
			DOTween.To(() => 0f, delegate (float val)
			{
				Vector3 vector = Vector3.Lerp(startPos, endPos, val);
				vector.y += Cfg_BasePfb.Inst._curve._para.Evaluate(val) * flyHeight;
				base.transform.position = vector;
			}, 1f, dalitnaTime).SetEase(Ease.InOutQuart).OnComplete(delegate
			{
				this.collect(true);
			});
		}

		/// <summary>
		/// Like CollectSlot, but it looks the item up with FindItemByKeyC and passes false as
		/// AddCounter's last argument. It shows the count for any positive quantity, so a quantity
		/// of 1 gives +1.
		/// </summary>
		public void CollectKill(bool isSelfDrop = false)
		{
			Json_Item cfg = Cfg_Item.get_Instance().FindItemByKeyC(this.itemId);
			if (cfg == null)
			{
				UnityExtensions.LogColored(this.itemId, Color.red, "objKill");
				base.GetComponent<Collider2D>().enabled = false;
				UnityExtensions.DelayFrames(0, delegate
				{
					ObjectUtil.Recycle(base.gameObject);
				});
				return;
			}
			GameState.AddPack(this.itemId, this.quantity);
			string msg;
			if (this.quantity > 0)
			{
				msg = string.Format("{0} +{1}", cfg.GetNameText(), this.quantity);
			}
			else
			{
				msg = cfg.GetDisplayName();
			}
			GameState.AddCounter("vals cfg file error", this.itemId, this.quantity, false);
			base.GetComponent<Collider2D>().enabled = false;
			if (GameFlow.Context == null || !isSelfDrop)
			{
				CardDraw.ShowFloatText(base.transform.position, msg, UnityExtensions.HexToColor(""), 1352f, 1);
				UnityExtensions.DelayFrames(1, delegate
				{
					ObjectUtil.Recycle(base.gameObject);
				});
				return;
			}
			Vector3 playerPos = GameFlow.Context.transform.position;
			DOTween.To(() => 0f, delegate(float val)
			{
				if (GameFlow.Context != null)
				{
					playerPos = GameFlow.Context.transform.position;
				}
				Vector3 position = Vector3.Lerp(base.transform.position, playerPos, val);
				base.transform.position = position;
			}, 1f, 0.8f).SetEase(Ease.InExpo).OnComplete(delegate
			{
				if (GameFlow.Context != null)
				{
					CardDraw.ShowFloatText(GameFlow.Context, msg, UnityExtensions.HexToColor("#FFFFDBFF"), 4f, 0);
				}
				else
				{
					CardDraw.ShowFloatText(base.transform.position, msg, UnityExtensions.HexToColor("#FFFFDBFF"), 4f, 0);
				}
				ObjectUtil.Recycle(base.gameObject);
			});
		}
	}
}
