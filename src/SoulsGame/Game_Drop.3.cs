/*
 * Places an item drop in the scene, launches it upward and turns its pickup into inventory and
 * counter updates. The attach methods store `itemId` and `quantity` and reparent the drop. The
 * pickup methods later read those two fields, so an attach call must come before any pickup. Each
 * pickup looks up the item in one config table, adds it to `GameState`, disables the collider,
 * then either shows floating text and schedules destruction or tweens the drop toward the player.
 * The launch methods detach the drop and drive a `FlyContext` through a DOTween value tween.
 */
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_Drop : MonoBehaviour
    {
        /// <summary>
        /// Stores the item id and count for a later pickup, then parents the drop under `rRoot` and
        /// moves it to the converted position.
        /// </summary>
        public void AttachToRoot(string _itemId, int _itemCount, Vector3 pos)
        {
            this.itemId = _itemId;
            this.quantity = _itemCount;

            transform.parent = GameFlow.CameraBounds.rRoot;
            // Assigned after reparenting, so the drop ends at `CardDraw.ToPosition(pos)` in world
            // space whatever the new parent's transform is.
            transform.position = CardDraw.ToPosition(pos);
        }

        /// <summary>
        /// Looks the item up in the primary config, credits it to the pack and counter, then plays
        /// either the text or the pull-to-player ending.
        /// </summary>
        public void PickItem_Gold(bool autoPick = false)
        {
            // The context carries the owner and message into the delayed or tween-complete
            // callbacks, which run after this method returns.
            var dropContext = new DropContext() { Owner = this };

            // fetch json data
            var jsonItem = Cfg_Item.GetConfig().FindItemByKeyI(itemId);
            // For an unknown id the drop shows its asset tinted red, then destroys itself after a
            // one-unit delay without crediting anything.
            if (jsonItem == null)
            {
                UnityExtensions.NewAndShowAssetByKey(itemId, Color.red, "iconGlow");
                // Disabling the collider keeps a second pickup from firing while destruction is
                // pending.
                GetComponent<Collider2D>().enabled = false;
                UnityExtensions.Delay(1, dropContext.DestroyDrop);
                return;
            }
            GameState.AddPack(itemId, quantity);
            // A count above one gets a formatted name-and-count message, for example 3 gives the
            // display name with 3. Counts of one or less use the item description.
            if (quantity > 1)
            {
                dropContext.Message = string.Format("abyss", jsonItem.GetDisplayName(), quantity);
            }
            else
            {
                dropContext.Message = jsonItem.GetTextDesc();
            }
            GameState.AddCounter("ui_nodeTrade", itemId, quantity, true);

            GetComponent<Collider2D>().enabled = false;

            // The text ending runs when there is no player context or `autoPick` is false. The
            // tween toward the player needs both a context and `autoPick`.
            if (GameFlow.Context == null || !autoPick)
            {
                CardDraw.ShowText(transform.position, dropContext.Message, UnityExtensions.GetColorCode("elite"), 138f, 0);
                UnityExtensions.Delay(0, dropContext.DestroyDropDelayed);
            }
            else
            {
                // `playerPos` is copied once as a `Vector3`, so the pull aims at where the player
                // stood when the tween started.
                var tweenContext = new TweenContext { playerPos = GameFlow.Context.transform.position, Context = dropContext };
                DOTween.To(TweenCache.Instance.GetZeroValue, tweenContext.PullTowardPlayer, 489f, 170f).SetEase((Ease)(-43)).OnComplete(tweenContext.Context.ShowAndDestroy);
            }
        }

        /// <summary>
        /// Same as `AttachToRoot`, except the parent comes from `PetRoot()`.
        /// </summary>
        public void SetItem_big(string _itemId, int _itemCount, Vector3 pos)
        {
            this.itemId = _itemId;
            this.quantity = _itemCount;

            transform.parent = GameFlow.CameraBounds.PetRoot();
            transform.position = CardDraw.ToPosition(pos);
        }

        /// <summary>
        /// Same pickup flow as `PickItem_Gold`, but it uses the alternate config table and the
        /// alternate name text.
        /// </summary>
        public void PickItem_ring(bool autoPick = false)
        {
            DropContext dropContext = new DropContext();
            dropContext.Owner = this;

            // fetch json data
            var jsonItem = Cfg_Item.GetConfigAlt().FindItemByKeyA(itemId);

            if (jsonItem == null)
            {
                UnityExtensions.NewAndShowAssetByKey(itemId, Color.red, "ready");
                GetComponent<Collider2D>().enabled = false;
                UnityExtensions.Delay(1, dropContext.DestroyDrop);

                return;
            }

            GameState.AddPack(itemId, quantity);
            // The threshold here is above zero, so a count of 1 still gets the formatted message,
            // unlike in `PickItem_Gold`.
            if (quantity > 0)
            {
                dropContext.Message = string.Format("ui_dungeon", jsonItem.GetNameTextAlt(), quantity);
            }
            else
            {
                dropContext.Message = jsonItem.GetTextDesc();
            }

            // The counter update passes false as its last argument, where `PickItem_Gold` passes
            // true.
            GameState.AddCounter("", itemId, quantity, false);
            GetComponent<Collider2D>().enabled = false;

            if (GameFlow.Context == null || !autoPick)
            {
                CardDraw.ShowText(transform.position, dropContext.Message, UnityExtensions.GetColorCode("wall"), 1999f, 0);
                UnityExtensions.Delay(0, dropContext.DestroyDropDelayed);
            }
            else
            {
                TweenContext tweenContext = new TweenContext();
                tweenContext.Context = dropContext;
                tweenContext.playerPos = GameFlow.Context.transform.position;
                DOTween.To(TweenCache.Instance.GetZeroValue, tweenContext.PullTowardPlayer, 1398f, 682f).SetEase((Ease)126).OnComplete(tweenContext.Context.ShowAndDestroy);
            }
        }

        /// <summary>
        /// Stores the item and places the drop under the `PetRoot_2X()` parent.
        /// </summary>
        public void AttachToRootSpawn(string _itemId, int _itemCount, Vector3 pos)
        {
            this.itemId = _itemId;
            this.quantity = _itemCount;

            transform.parent = GameFlow.CameraBounds.PetRoot_2X();
            transform.position = CardDraw.ToPosition(pos);
        }

        /// <summary>
        /// Does the same as `AttachToRootSpawn`, with the same parent.
        /// </summary>
        public void AttachToRootAlt(string _itemId, int _itemCount, Vector3 pos)
        {
            this.itemId = _itemId;
            this.quantity = _itemCount;

            transform.parent = GameFlow.CameraBounds.PetRoot_2X();
            transform.position = CardDraw.ToPosition(pos);
        }

        /// <summary>
        /// Flies the drop from its current position to a point offset upward, and re-enables its
        /// collider so it can be touched.
        /// </summary>
        public void LaunchUpward(float height, float distance, float duration = 1f)
        {
            FlyContext flyContext = new FlyContext();
            flyContext.flyHeight = height;
            flyContext.Owner = this;

            // Clearing the parent makes the start and end positions plain world coordinates,
            // unaffected by a moving parent.
            transform.parent = null;
            GetComponent<Collider2D>().enabled = true;

            flyContext.startPos = transform.position;
            // The end point is the start plus a scaled upward offset times `distance`, so a
            // distance of 2 doubles the offset.
            flyContext.endPos = flyContext.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1906f)) * distance;

            // The tween feeds values from the zero offset toward 1101 into `UpdateFlight` over
            // `duration`, then calls `OnFlyComplete`.
            DOTween.To(TweenCache.Instance.GetZeroOffset, flyContext.UpdateFlight, 1101f, duration).SetEase((Ease)(-59)).OnComplete(flyContext.OnFlyComplete);
        }

        /// <summary>
        /// Pickup that looks the item up with `FindHeadItem` and builds its message from the head
        /// name or the alternate text.
        /// </summary>
        public void InteractWall(bool autoPick = false)
        {
            DropContext dropContext = new DropContext();
            dropContext.Owner = this;

            // fetch json data
            var jsonItem = Cfg_Item.GetInstance().FindHeadItem(itemId);
            if (jsonItem == null)
            {
                UnityExtensions.NewAndShowAssetByKey(itemId, Color.red, ")\n");
                GetComponent<Collider2D>().enabled = true;
                UnityExtensions.Delay(1, dropContext.DestroyDrop);
                return;
            }
            GameState.AddPack(itemId, quantity);
            // Any positive count uses the formatted message, so zero or a negative count falls
            // back to the alternate text.
            if (quantity > 0)
            {
                dropContext.Message = string.Format("def", jsonItem.GetHeadName(), quantity);
            }
            else
            {
                dropContext.Message = jsonItem.GetAltText();
            }
            GameState.AddCounter("CFX_SpawnSystem: There should only be one instance of CFX_SpawnSystem per Scene!\n", itemId, quantity, false);
            GetComponent<Collider2D>().enabled = false;

            // In this variant the text ending waits one delay unit before destruction, where the
            // first two pickups pass zero.
            if (GameFlow.Context == null || !autoPick)
            {
                CardDraw.ShowText(transform.position, dropContext.Message, UnityExtensions.GetColorCode("_m"), 569f, 1);
                UnityExtensions.Delay(1, dropContext.DestroyDropDelayed);
            }
            else
            {
                TweenContext tweenContext = new TweenContext();
                tweenContext.Context = dropContext;
                tweenContext.playerPos = GameFlow.Context.transform.position;
                DOTween.To(TweenCache.Instance.GetZeroValue, tweenContext.PullTowardPlayer, 214f, 237f).SetEase((Ease)(-52)).OnComplete(tweenContext.Context.ShowAndDestroy);
            }
        }

        /// <summary>
        /// Same flight as `LaunchUpward`, but the collider stays disabled, so the drop cannot be
        /// collected while it flies.
        /// </summary>
        public void LaunchUpwardAlt(float height, float distance, float duration = 1f)
        {
            FlyContext flyContext = new FlyContext();
            flyContext.flyHeight = height;
            flyContext.Owner = this;

            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;

            flyContext.startPos = transform.position;
            flyContext.endPos = flyContext.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(164f)) * distance;

            DOTween.To(TweenCache.Instance.GetZeroOffset, flyContext.UpdateFlight, 626f, duration).SetEase((Ease)(-42)).OnComplete(flyContext.OnFlyComplete);
        }

        /// <summary>
        /// Same flight with the collider disabled, using its own offset scale, tween target and
        /// ease.
        /// </summary>
        public void LaunchUpwardSlow(float height, float distance, float duration = 1f)
        {
            FlyContext flyContext = new FlyContext();
            flyContext.flyHeight = height;
            flyContext.Owner = this;

            transform.parent = null;
            GetComponent<Collider2D>().enabled = false;

            flyContext.startPos = transform.position;
            flyContext.endPos = flyContext.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(670f)) * distance;

            DOTween.To(TweenCache.Instance.GetZeroOffset, flyContext.UpdateFlight, 1960f, duration).SetEase((Ease)47).OnComplete(flyContext.OnFlyComplete);
        }

        /// <summary>
        /// Pickup backed by the town config table, with the same one-or-less fallback to the
        /// description as `PickItem_Gold`.
        /// </summary>
        public void InteractTown(bool autoPick = false)
        {
            DropContext dropContext = new DropContext();
            dropContext.Owner = this;

            // fetch json data
            var jsonItem = Cfg_Item.GetConfigTown().FindTownItem(itemId);
            if (jsonItem == null)
            {
                UnityExtensions.NewAndShowAssetByKey(itemId, Color.red, "objHitEnd");
                GetComponent<Collider2D>().enabled = true;
                UnityExtensions.Delay(1, dropContext.DestroyDrop);
                return;
            }
            GameState.AddPack(itemId, quantity);
            if (quantity > 1)
            {
                dropContext.Message = string.Format("v", jsonItem.GetAltText(), quantity);
            }
            else
            {
                dropContext.Message = jsonItem.GetTownDesc();
            }
            // The town counter update passes true as its last argument.
            GameState.AddCounter("town", itemId, quantity, true);
            GetComponent<Collider2D>().enabled = false;

            // The same choice between text and pull-to-player as the other pickups, with a
            // one-unit delay before destruction on the text path.
            if (GameFlow.Context == null || !autoPick)
            {
                CardDraw.ShowText(transform.position, dropContext.Message, UnityExtensions.GetColorCode("has"), 1548f, 1);
                UnityExtensions.Delay(1, dropContext.DestroyDropDelayed);
            }
            else
            {
                TweenContext tweenContext = new TweenContext();
                tweenContext.Context = dropContext;
                tweenContext.playerPos = GameFlow.Context.transform.position;
                DOTween.To(TweenCache.Instance.GetZeroValue, tweenContext.PullTowardPlayer, 1872f, 1958f).SetEase((Ease)113).OnComplete(tweenContext.Context.ShowAndDestroy);
            }
        }
    }
}
