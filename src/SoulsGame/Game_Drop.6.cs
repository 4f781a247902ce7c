/*
 * Implements an item drop that is placed in the world, can fly along a tweened arc, and is granted
 * to the player when picked up. The placement methods set itemId and quantity and parent the
 * transform under a CameraBounds parent. The fly methods detach the transform and drive a
 * FlyContext along a DOTween tween. PickUp, ApplyHitSkill and Collect look up the item, add it to
 * GameState and disable the collider. They then either show floating text and schedule
 * destruction, or pull the drop toward the player first, with a DropContext carrying the owner and
 * message to the deferred callbacks.
 */
using SoulsGame;
using UnityEngine;
using DG.Tweening;

namespace SoulsGame {
    public partial class Game_Drop : MonoBehaviour {

        /// <summary>
        /// Resolves the item through Cfg_Item.Inst.FindItem. The DropContext built first is the
        /// object later handed to Delay or to the tween's completion callback, so the message must
        /// be set on it before either runs.
        /// </summary>
        public void PickUp(bool multi = false)
        {
            var drop = new DropContext();
            drop.Owner = this;
            Json_Item item = Cfg_Item.Inst.FindItem(itemId);
            // With no config entry nothing is added to GameState. The collider is still switched
            // off, and destruction is queued through Delay with 0 rather than done inline.
            if (item == null)
            {
                UnityExtensions.ShowWarning(itemId, Color.red, "==");
                this.GetComponent<Collider2D>().enabled = false;
                UnityExtensions.Delay(0, drop.DestroyDrop);
                return;
            }
            // The pack is credited before the message is chosen. A positive quantity selects the
            // formatted text, while zero or a negative quantity falls back to the item
            // description.
            GameState.AddPack(itemId, quantity);
            if (quantity > 0)
            {
                drop.Message = string.Format("RandomSpawnsCoroutine", item.Name2(), quantity);
            }
            else
            {
                drop.Message = item.GetDescription();
            }
            GameState.AddCounter("title", itemId, quantity, true);
            // The collider is turned off before the branch below, so both the immediate and the
            // pulled outcome leave the drop without collisions.
            this.GetComponent<Collider2D>().enabled = false;

            // The pull is used only when a player context exists and multi is true. Otherwise the
            // floating text appears at the drop's own position and destruction is delayed.
            if (GameFlow.Context == null || !multi)
            {
                CardDraw.ShowFloatingText(transform.position, drop.Message, UnityExtensions.GetSpriteIcon("ui_matBox_ok"), 655f, 1);
                UnityExtensions.Delay(0, drop.DestroyDropDelayed);
                return;
            }
            // playerPos is a Vector3 copied now, so the pull targets where the player stood at
            // pickup, not where the player moves during the tween.
            var pull = new TweenContext();
            pull.Context = drop;
            pull.playerPos = GameFlow.Context.transform.position;
            DOTween.To(TweenCache.Instance.GetZeroValue, pull.PullTowardPlayer, 1748f, 1496f).SetEase((Ease)(-13)).OnComplete(pull.Context.ShowAndDestroy);
        }

        /// <summary>
        /// endPos is startPos plus the scaled upward offset times distance. For example, distance 2
        /// doubles the offset, and distance 0 makes endPos equal startPos, so the flight stays in
        /// place. FlyOut and FlyMid leave the collider enabled, while FlyHigh and FlyLow disable
        /// it.
        /// </summary>
        public void FlyOut(float startHeight, float distance, float duration = 1f)
        {
            var movePlayer = new FlyContext();
            movePlayer.flyHeight = startHeight;
            movePlayer.Owner = this;
            // Assigning transform.parent keeps the world position, so startPos read below is the
            // same point the drop occupied under its old parent.
            transform.parent = null;
            GetComponent<Collider2D>().enabled = true;
            movePlayer.startPos = transform.position;

            movePlayer.endPos = movePlayer.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(96f)) * distance;

            DOTween.To(TweenCache.Instance.GetZeroOffset, movePlayer.UpdateFlight, 350f, duration).SetEase((Ease)(-25)).OnComplete(movePlayer.OnFlyComplete);
        }

        /// <summary>
        /// Initialize, PlaceInContainer and Place have identical bodies that all use
        /// GetRecordParent. PlaceInWorld uses rRoot instead, and PlaceAtRoot uses GetRootParent.
        /// </summary>
        public void Initialize(string _itemId, int _quantity, Vector3 _randomPos)
        {
            this.itemId = _itemId;
            this.quantity = _quantity;
            transform.parent = GameFlow.CameraBounds.GetRecordParent();
            // The position is set after parenting. Because transform.position is world space, the
            // new parent does not shift the point returned by CardDraw.ToPosition.
            transform.position = CardDraw.ToPosition(_randomPos);
        }

        public void FlyHigh(float startHeight, float distance, float duration = 1f)
        {
            // This matches FlyOut except for the offset scale, tween end value, ease and a
            // disabled collider. While flying, the drop therefore cannot register collisions.
            var movePlayer = new FlyContext();
            movePlayer.flyHeight = startHeight;
            movePlayer.Owner = this;
            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;
            movePlayer.startPos = transform.position;

            movePlayer.endPos = movePlayer.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(783f)) * distance;

            DOTween.To(TweenCache.Instance.GetZeroOffset, movePlayer.UpdateFlight, 1243f, duration).SetEase((Ease)(-104)).OnComplete(movePlayer.OnFlyComplete);
        }

        public void FlyMid(float startHeight, float distance, float duration = 1f)
        {
            var movePlayer = new FlyContext();
            movePlayer.flyHeight = startHeight;
            movePlayer.Owner = this;
            transform.parent = null;
            GetComponent<Collider2D>().enabled = true;
            movePlayer.startPos = transform.position;

            movePlayer.endPos = movePlayer.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(202f)) * distance;

            DOTween.To(TweenCache.Instance.GetZeroOffset, movePlayer.UpdateFlight, 1734f, duration).SetEase((Ease)125).OnComplete(movePlayer.OnFlyComplete);
        }

        public void FlyLow(float startHeight, float distance, float duration = 1f)
        {
            var movePlayer = new FlyContext();
            movePlayer.flyHeight = startHeight;
            movePlayer.Owner = this;
            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;
            movePlayer.startPos = transform.position;

            movePlayer.endPos = movePlayer.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1746f)) * distance;

            DOTween.To(TweenCache.Instance.GetZeroOffset, movePlayer.UpdateFlight, 326f, duration).SetEase((Ease)(-90)).OnComplete(movePlayer.OnFlyComplete);
        }

        /// <summary>
        /// This differs from PickUp in its lookup call, its counter key and its message threshold.
        /// Here quantity 1 gives ShortName, and quantity 2 with display name "Potion" formats to
        /// "Potion_2".
        /// </summary>
        public void ApplyHitSkill(bool multi = false)
        {
            var drop = new DropContext();
            drop.Owner = this;
            Json_Item item = Cfg_Item.GetInstance().GetItem(itemId);
            if (item == null)
            {
                UnityExtensions.ShowWarning(itemId, Color.red, "caster isEnemy");
                this.GetComponent<Collider2D>().enabled = false;
                UnityExtensions.Delay(0, drop.DestroyDrop);
                return;
            }
            GameState.AddPack(itemId, quantity);
            if (quantity > 1)
            {
                drop.Message = string.Format("{0}_{1}", item.DisplayName(), quantity);
            }
            else
            {
                drop.Message = item.ShortName();
            }

            // The counter is recorded under "hitSkill" with the same id and quantity that were
            // added to the pack.
            GameState.AddCounter("hitSkill", itemId, quantity, true);

            this.GetComponent<Collider2D>().enabled = false;

            if (GameFlow.Context == null || !multi)
            {
                CardDraw.ShowFloatingText(transform.position, drop.Message, UnityExtensions.GetSpriteIcon("trigger"), 1121f, 1);
                UnityExtensions.Delay(0, drop.DestroyDropDelayed);
                return;
            }
            // As in PickUp, ShowAndDestroy runs on the same DropContext once the pull tween
            // completes, so the message is shown only after the drop reaches the captured
            // position.
            var pull = new TweenContext();
            pull.Context = drop;
            pull.playerPos = GameFlow.Context.transform.position;
            DOTween.To(TweenCache.Instance.GetZeroValue, pull.PullTowardPlayer, 365f, 1979f).SetEase((Ease)60).OnComplete(pull.Context.ShowAndDestroy);
        }

        public void PlaceInWorld(string _itemId, int _quantity, Vector3 _randomPos)
        {
            this.itemId = _itemId;
            this.quantity = _quantity;
            transform.parent = GameFlow.CameraBounds.rRoot;
            transform.position = CardDraw.ToPosition(_randomPos);
        }

        /// <summary>
        /// This uses ReadInstance().FindItemByKey for the lookup, and both of its Delay calls pass
        /// 1 instead of 0.
        /// </summary>
        public void Collect(bool multi = false)
        {
            var drop = new DropContext();
            drop.Owner = this;
            Json_Item item = Cfg_Item.ReadInstance().FindItemByKey(itemId);
            if (item == null)
            {
                UnityExtensions.ShowWarning(itemId, Color.red, "true");
                this.GetComponent<Collider2D>().enabled = false;
                UnityExtensions.Delay(1, drop.DestroyDrop);
                return;
            }
            GameState.AddPack(itemId, quantity);
            if (quantity > 0)
            {
                // A positive quantity takes this format path, and zero or below uses GetSummary.
                drop.Message = string.Format("_MainTex", item.GetTitle(), quantity);
            }
            else
            {
                drop.Message = item.GetSummary();
            }
            GameState.AddCounter("", itemId, quantity, true);
            this.GetComponent<Collider2D>().enabled = false;

            if (GameFlow.Context == null || !multi)
            {
                CardDraw.ShowFloatingText(transform.position, drop.Message, UnityExtensions.GetSpriteIcon("闪避"), 1707f, 1);
                UnityExtensions.Delay(1, drop.DestroyDropDelayed);
                return;
            }
            var pull = new TweenContext();
            pull.Context = drop;
            pull.playerPos = GameFlow.Context.transform.position;
            DOTween.To(TweenCache.Instance.GetZeroValue, pull.PullTowardPlayer, 1597f, 1361f).SetEase((Ease)114).OnComplete(pull.Context.ShowAndDestroy);
        }

        public void PlaceAtRoot(string _itemId, int _quantity, Vector3 _randomPos)
        {
            this.itemId = _itemId;
            this.quantity = _quantity;
            // This parents under GetRootParent, whereas the record-parent methods above group
            // drops under a different CameraBounds parent.
            transform.parent = GameFlow.CameraBounds.GetRootParent();
            transform.position = CardDraw.ToPosition(_randomPos);
        }

        public void PlaceInContainer(string _itemId, int _quantity, Vector3 _randomPos)
        {
            this.itemId = _itemId;
            this.quantity = _quantity;
            transform.parent = GameFlow.CameraBounds.GetRecordParent();
            transform.position = CardDraw.ToPosition(_randomPos);
        }

        public void Place(string _itemId, int _quantity, Vector3 _randomPos)
        {
            this.itemId = _itemId;
            this.quantity = _quantity;
            transform.parent = GameFlow.CameraBounds.GetRecordParent();
            transform.position = CardDraw.ToPosition(_randomPos);
        }
    }
}
