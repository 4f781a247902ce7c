/*
 * Handles a drop's pickup and its launch animations. SetGoods, RemoveGoods and TryCrush look up
 * the item for itemId, add quantity to the pack and to a counter, and disable the collider. They
 * then either show floating text and schedule destruction, or tween the drop toward the player and
 * finish through ShowAndDestroy. The fly methods detach the drop, work out a start and end point,
 * and drive a FlyContext with a DOTween float tween that calls OnFlyComplete at the end. SetSprite
 * and PlaceAt store itemId and quantity, which the pickup methods read, so placement has to come
 * before pickup.
 */
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public partial class Game_Drop : MonoBehaviour
    {
        public void SetGoods(bool notifyServer = false)
        {
            // The context keeps the owner and the message so that the callbacks scheduled below
            // can still reach this drop after the method returns.
            DropContext drop = new DropContext();
            drop.Owner = this;
            Json_Item item = Cfg_Item.FetchInstance().FindItem(itemId);
            //物品不存在
            if (item == null)
            {
                // This is the unknown-item path: it shows itemId in red and destroys the drop
                // without adding anything to the pack. Here the collider is turned back on, while
                // the other two pickup methods turn it off on this path.
                UnityExtensions.ShowBubbleText(itemId, Color.red, "reach");
                GetComponent<Collider2D>().enabled = true;
                UnityExtensions.StartCountdown(0, drop.DestroyDrop);
                return;
            }
            // The pack is credited at once, before any text or tween is shown.
            GameState.AddPack(itemId, quantity);
            // The threshold here is above 1, so a count of 1 uses the plain name label.
            // RemoveGoods and TryCrush test above 0, so a count of 1 takes their formatted branch.
            if (quantity > 1)
            {
                drop.msg = string.Format("dungeon", item.ShortName(), quantity);
            }
            else
            {
                drop.msg = item.NameLabel();
            }
            GameState.AddCounter("chest1", itemId, quantity, false);
            // A disabled Collider2D produces no contacts, so the drop stops reporting touches
            // while it animates away.
            GetComponent<Collider2D>().enabled = false;
            // The pull tween runs only when a player context exists and notifyServer is true.
            // Every other case shows floating text at the drop and destroys it after a countdown.
            if (GameFlow.Context == null || !notifyServer)
            {
                CardDraw.FlyContentInPosition(transform.position, drop.msg, UnityExtensions.Localize("SetSprite - Sprite not found in collection: "), 75f, 1);
                UnityExtensions.StartCountdown(1, drop.DestroyDropDelayed);
                return;
            }

            // The player position is copied here as a Vector3 value, so later player movement does
            // not change this field during the tween.
            TweenContext pull = new TweenContext();
            pull.Context = drop;
            pull.playerPos = GameFlow.Context.transform.position;
            // The tween reads its start value from the getter and feeds each step to
            // PullTowardPlayer. On completion it calls ShowAndDestroy on the same DropContext that
            // holds msg.
            DOTween.To(TweenCache.Instance.GetZeroValue, pull.PullTowardPlayer, 1637f, 1591f)
                .SetEase((Ease)64)
                .OnComplete(pull.Context.ShowAndDestroy);
        }

        /// <summary>
        /// animationSpeed is passed as the tween duration, so a larger value gives a slower flight.
        /// popupHeight is stored for UpdateFlight to use.
        /// </summary>
        public void HpRecoveryDrop(float popupHeight, float targetDistanceX, float animationSpeed = 1f)
        {
            FlyContext fly = new FlyContext();
            fly.flyHeight = popupHeight;
            fly.Owner = this;
            // Clearing the parent keeps the world position, so startPos, read next, is the same
            // world point, now free of any parent's movement.
            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;
            fly.startPos = transform.position;
            // The offset is scaled by targetDistanceX. A value of 2 doubles the distance to
            // endPos, 0 puts endPos on startPos, and a negative value flips the offset.
            fly.endPos = fly.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1105f)) * targetDistanceX;
            DOTween.To(TweenCache.Instance.GetZeroOffset, fly.UpdateFlight, 864f, animationSpeed)
                .SetEase((Ease)(-80))
                .OnComplete(fly.OnFlyComplete);
        }

        /// <summary>
        /// This follows the same flow as SetGoods, but uses different names for the item text and
        /// passes true as the last counter argument.
        /// </summary>
        public void RemoveGoods(bool notifyServer = false)
        {
            DropContext drop = new DropContext();
            drop.Owner = this;
            Json_Item item = Cfg_Item.GetInstance().GetItem(itemId);
            //物品不存在
            if (item == null)
            {
                UnityExtensions.ShowBubbleText(itemId, Color.red, "btnRemove");
                GetComponent<Collider2D>().enabled = false;
                UnityExtensions.StartCountdown(1, drop.DestroyDrop);
                return;
            }
            GameState.AddPack(itemId, quantity);
            // A quantity of 0 or less falls to the plain rName text.
            if (quantity > 0)
            {
                drop.msg = string.Format("tk2dSpriteFromTexture - Missing sprite object. Creating.", item.Name2(), quantity);
            }
            else
            {
                drop.msg = item.rName;
            }
            // The last argument is true here and false in SetGoods and TryCrush.
            GameState.AddCounter("Need to rebuild font.", itemId, quantity, true);
            GetComponent<Collider2D>().enabled = false;
            if (GameFlow.Context == null || !notifyServer)
            {
                CardDraw.FlyContentInPosition(transform.position, drop.msg, UnityExtensions.Localize("清理"), 746f, 1);
                UnityExtensions.StartCountdown(0, drop.DestroyDropDelayed);
                return;
            }

            TweenContext pull = new TweenContext();
            pull.Context = drop;
            pull.playerPos = GameFlow.Context.transform.position;
            DOTween.To(TweenCache.Instance.GetZeroValue, pull.PullTowardPlayer, 1397f, 1124f)
                .SetEase((Ease)(-33))
                .OnComplete(pull.Context.ShowAndDestroy);
        }

        /// <summary>
        /// Only the fields and transform are set here. No collider change or tween happens until a
        /// pickup or fly method is called.
        /// </summary>
        public void SetSprite(string goodsId, int count, Vector3 pos)
        {
            itemId = goodsId;
            quantity = count;
            // The drop is parented under the container from CameraBounds, and pos is converted by
            // CardDraw.ToPosition before it is assigned.
            transform.parent = GameFlow.CameraBounds.GetDropParent();
            transform.position = CardDraw.ToPosition(pos);
        }

        /// <summary>
        /// This uses the same flight setup as HpRecoveryDrop, with its own offset scale, end value
        /// and ease.
        /// </summary>
        public void FlyAwayMid(float popupHeight, float targetDistanceX, float animationSpeed = 1f)
        {
            FlyContext fly = new FlyContext();
            fly.flyHeight = popupHeight;
            fly.Owner = this;
            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;
            fly.startPos = transform.position;
            fly.endPos = fly.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1605f)) * targetDistanceX;
            DOTween.To(TweenCache.Instance.GetZeroOffset, fly.UpdateFlight, 722f, animationSpeed)
                .SetEase((Ease)(-89))
                .OnComplete(fly.OnFlyComplete);
        }

        /// <summary>
        /// This is the third pickup variant. Its lookup and text calls differ, but the order of
        /// steps is the same as SetGoods.
        /// </summary>
        public void TryCrush(bool notifyServer = false)
        {
            DropContext drop = new DropContext();
            drop.Owner = this;
            Json_Item item = Cfg_Item.get_Instance().LookupItem(itemId);
            //物品不存在
            if (item == null)
            {
                UnityExtensions.ShowBubbleText(itemId, Color.red, "·");
                GetComponent<Collider2D>().enabled = false;
                UnityExtensions.StartCountdown(0, drop.DestroyDrop);
                return;
            }
            GameState.AddPack(itemId, quantity);
            if (quantity > 0)
            {
                drop.msg = string.Format("crushAble", item.FullName(), quantity);
            }
            else
            {
                // For a quantity of 0 or less, the item's Tips text becomes the message.
                drop.msg = item.Tips();
            }
            GameState.AddCounter("Need to rebuild font.", itemId, quantity, false);
            GetComponent<Collider2D>().enabled = false;
            if (GameFlow.Context == null || !notifyServer)
            {
                CardDraw.FlyContentInPosition(transform.position, drop.msg, UnityExtensions.Localize("lv2"), 471f, 1);
                UnityExtensions.StartCountdown(1, drop.DestroyDropDelayed);
                return;
            }

            TweenContext pull = new TweenContext();
            pull.Context = drop;
            pull.playerPos = GameFlow.Context.transform.position;
            DOTween.To(TweenCache.Instance.GetZeroValue, pull.PullTowardPlayer, 361f, 1656f)
                .SetEase((Ease)(-111))
                .OnComplete(pull.Context.ShowAndDestroy);
        }

        /// <summary>
        /// This is the same flight setup, with its own offset scale, end value and ease.
        /// </summary>
        public void ItemDrop(float popupHeight, float targetDistanceX, float animationSpeed = 1f)
        {
            FlyContext fly = new FlyContext();
            fly.flyHeight = popupHeight;
            fly.Owner = this;
            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;
            fly.startPos = transform.position;
            fly.endPos = fly.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1155f)) * targetDistanceX;
            DOTween.To(TweenCache.Instance.GetZeroOffset, fly.UpdateFlight, 1993f, animationSpeed)
                .SetEase((Ease)(-56))
                .OnComplete(fly.OnFlyComplete);
        }

        /// <summary>
        /// This is the same flight setup, with its own offset scale, end value and ease.
        /// </summary>
        public void CirCirDrop(float popupHeight, float targetDistanceX, float animationSpeed = 1f)
        {
            FlyContext fly = new FlyContext();
            fly.flyHeight = popupHeight;
            fly.Owner = this;
            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;
            fly.startPos = transform.position;
            fly.endPos = fly.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(523f)) * targetDistanceX;
            DOTween.To(TweenCache.Instance.GetZeroOffset, fly.UpdateFlight, 578f, animationSpeed)
                .SetEase((Ease)(-124))
                .OnComplete(fly.OnFlyComplete);
        }

        /// <summary>
        /// This is the same flight setup. Its ease value is positive, where most of the others are
        /// negative.
        /// </summary>
        public void FlyAwayWide(float popupHeight, float targetDistanceX, float animationSpeed = 1f)
        {
            FlyContext fly = new FlyContext();
            fly.flyHeight = popupHeight;
            fly.Owner = this;
            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;
            fly.startPos = transform.position;
            fly.endPos = fly.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(473f)) * targetDistanceX;
            DOTween.To(TweenCache.Instance.GetZeroOffset, fly.UpdateFlight, 513f, animationSpeed)
                .SetEase((Ease)123)
                .OnComplete(fly.OnFlyComplete);
        }

        /// <summary>
        /// This is the same flight setup, with its own offset scale, end value and ease.
        /// </summary>
        public void FlyAwayShort(float popupHeight, float targetDistanceX, float animationSpeed = 1f)
        {
            FlyContext fly = new FlyContext();
            fly.flyHeight = popupHeight;
            fly.Owner = this;
            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;
            fly.startPos = transform.position;
            fly.endPos = fly.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1827f)) * targetDistanceX;
            DOTween.To(TweenCache.Instance.GetZeroOffset, fly.UpdateFlight, 288f, animationSpeed)
                .SetEase((Ease)(-48))
                .OnComplete(fly.OnFlyComplete);
        }

        /// <summary>
        /// This does the same steps as SetSprite: it stores the id and count, reparents the drop,
        /// and converts the position.
        /// </summary>
        public void PlaceAt(string goodsId, int count, Vector3 pos)
        {
            itemId = goodsId;
            quantity = count;
            transform.parent = GameFlow.CameraBounds.GetDropParent();
            transform.position = CardDraw.ToPosition(pos);
        }
    }
}
