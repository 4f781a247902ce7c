/*
 * Spawns, flies and collects item drops; each drop holds an item id and a count. The Place methods
 * store the id and count, parent the drop under one of the CameraBounds roots and set its position
 * through CardDraw.ToPosition. The Launch methods detach the drop and drive a per-launch
 * FlyContext with a DOTween float tween. The TryCollect-style methods read the stored itemId and
 * quantity, so a Place method must run first. Each collect method looks the item up in Cfg_Item,
 * adds it to GameState, disables the collider, and then either shows a popup and destroys the drop
 * or pulls it toward the player before ShowAndDestroy runs.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using JsonFx.Json;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Drop : MonoBehaviour
    {

        /// <summary>
        /// Sets the drop's end point straight up from its current position, scaled by distance, and
        /// tweens FlyContext.UpdateFlight toward 1759 over duration. OnFlyComplete runs when the
        /// tween ends. The Medium and Long variants differ only in the offset scale, the tween end
        /// value and the ease.
        /// </summary>
        public void LaunchDropShort(float flyHeight, float distance, float duration = 1f)
        {
            // Each launch gets its own FlyContext, so drops launched together do not share flight
            // state.
            FlyContext context = new FlyContext();
            context.flyHeight = flyHeight;
            context.Owner = this;
            // Clearing the parent puts the drop in world space, so a former parent moving during
            // the flight does not carry it along.
            base.transform.parent = null;
            base.GetComponent<Collider2D>().enabled = true;
            context.startPos = base.transform.position;
            // The upward offset is multiplied by distance; a distance of 0 gives an endPos equal
            // to startPos.
            context.endPos = context.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(795f)) * distance;
            // The getter delegate is built only the first time and stored in TweenCache.ArcGetter
            // by the ?? assignment; later launches from any of the three Launch methods reuse it.
            DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = new DOGetter<float>(TweenCache.Instance.GetZeroOffset)), new DOSetter<float>(context.UpdateFlight), 1759f, duration).SetEase((Ease)(-74)).OnComplete(new TweenCallback(context.OnFlyComplete));
        }

        /// <summary>
        /// Stores the id and count that a later collect call reads, then parents the drop under
        /// CameraBounds.rRoot; the Place methods differ only in which root they use.
        /// </summary>
        public void PlaceAtRoot(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            base.transform.parent = GameFlow.CameraBounds.rRoot;
            base.transform.position = CardDraw.ToPosition(position);
        }

        public void PlaceAtHomeAlt(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            base.transform.parent = GameFlow.CameraBounds.GetHomeRoot();
            base.transform.position = CardDraw.ToPosition(position);
        }

        public void PlaceAtGround(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            base.transform.parent = GameFlow.CameraBounds.GetGroundRoot();
            base.transform.position = CardDraw.ToPosition(position);
        }

        /// <summary>
        /// Reads itemId and quantity as set by a Place method.
        /// </summary>
        public void TryCollect(bool flyToPlayer = false)
        {
            // The DropContext carries the owner and the popup message into the delayed and
            // tween-completion callbacks.
            DropContext context = new DropContext();
            context.Owner = this;
            Json_Item json_Item = Cfg_Item.GetInstance().FindItemByKey2(itemId);
            // An unknown id is logged and the collider is disabled. The drop is destroyed through
            // DestroyDrop, and nothing is added to GameState.
            if (json_Item == null)
            {
                GameUtil.LogColor(itemId, Color.red, "");
                base.GetComponent<Collider2D>().enabled = false;
                GameUtil.RunDelayed(1, new Action(context.DestroyDrop));
                return;
            }
            // The item is credited before any visuals, so the gain stands whichever display path
            // follows.
            GameState.AddPack(itemId, quantity);
            // A quantity of 3 takes the formatted branch with ShortName and the count; a quantity
            // of 1 or less uses DisplayName2 alone.
            if (quantity > 1)
            {
                context.msg = string.Format("tl", json_Item.ShortName(), quantity);
            }
            else
            {
                context.msg = json_Item.DisplayName2();
            }
            GameState.AddCounter("确定要现在开始【", itemId, quantity, false);
            // A disabled Collider2D no longer reports collisions, so no more contacts reach this
            // drop while it plays out.
            base.GetComponent<Collider2D>().enabled = false;
            // With no player context, or when flyToPlayer is false, the popup shows at the drop's
            // own position and destruction is scheduled. Otherwise the drop is pulled toward the
            // player.
            if (GameFlow.Context == null || !flyToPlayer)
            {
                CardDraw.ShowPopupText(base.transform.position, context.msg, GameUtil.ResolveTextStyle("bravovio_powerups2"), 1990f, 0);
                GameUtil.RunDelayed(0, new Action(context.DestroyDropDelayed));
                return;
            }
            TweenContext tweenContext = new TweenContext();
            tweenContext.Context = context;
            // The player position is captured once, when the pull starts.
            tweenContext.playerPos = GameFlow.Context.transform.position;
            // Reuses the cached PullGetter delegate; ShowAndDestroy runs only after the pull tween
            // completes.
            DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = new DOGetter<float>(TweenCache.Instance.GetZeroValue)), new DOSetter<float>(tweenContext.PullTowardPlayer), 155f, 542f).SetEase((Ease)(-125)).OnComplete(new TweenCallback(tweenContext.Context.ShowAndDestroy));
        }

        /// <summary>
        /// Parents under the player root, the same as PlaceAtSpawn.
        /// </summary>
        public void PlaceAtPlayer(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            base.transform.parent = GameFlow.CameraBounds.GetPlayerRoot();
            base.transform.position = CardDraw.ToPosition(position);
        }

        /// <summary>
        /// Follows the same flow as TryCollect but uses the AcquireInstance/FindItemByKeyA lookup,
        /// NameAlt and DisplayNameAlt, and passes true as the last counter argument.
        /// </summary>
        public void TryCollectSplash(bool flyToPlayer = false)
        {
            DropContext context = new DropContext();
            context.Owner = this;
            Json_Item json_Item = Cfg_Item.AcquireInstance().FindItemByKeyA(itemId);
            if (json_Item == null)
            {
                GameUtil.LogColor(itemId, Color.red, "同伴总数超出统率力，请在卡组中移除后继续任务");
                base.GetComponent<Collider2D>().enabled = false;
                GameUtil.RunDelayed(0, new Action(context.DestroyDrop));
                return;
            }
            GameState.AddPack(itemId, quantity);
            // The threshold here is 0, not 1: a quantity of 1 already takes the formatted branch,
            // and only 0 or less falls back to DisplayNameAlt.
            if (quantity > 0)
            {
                context.msg = string.Format("_Bg", json_Item.NameAlt(), quantity);
            }
            else
            {
                context.msg = json_Item.DisplayNameAlt();
            }
            GameState.AddCounter("Splash", itemId, quantity, true);
            base.GetComponent<Collider2D>().enabled = false;
            if (GameFlow.Context == null || !flyToPlayer)
            {
                CardDraw.ShowPopupText(base.transform.position, context.msg, GameUtil.ResolveTextStyle("606060"), 1277f, 0);
                GameUtil.RunDelayed(1, new Action(context.DestroyDropDelayed));
                return;
            }
            TweenContext tweenContext = new TweenContext();
            tweenContext.Context = context;
            tweenContext.playerPos = GameFlow.Context.transform.position;
            DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = new DOGetter<float>(TweenCache.Instance.GetZeroValue)), new DOSetter<float>(tweenContext.PullTowardPlayer), 1699f, 207f).SetEase((Ease)(-77)).OnComplete(new TweenCallback(tweenContext.Context.ShowAndDestroy));
        }

        /// <summary>
        /// Same flight setup as LaunchDropShort, with offset scale 539, tween end value 530 and a
        /// different ease.
        /// </summary>
        public void LaunchDropMedium(float flyHeight, float distance, float duration = 1f)
        {
            FlyContext context = new FlyContext();
            context.flyHeight = flyHeight;
            context.Owner = this;
            base.transform.parent = null;
            base.GetComponent<Collider2D>().enabled = true;
            context.startPos = base.transform.position;
            context.endPos = context.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(539f)) * distance;
            DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = new DOGetter<float>(TweenCache.Instance.GetZeroOffset)), new DOSetter<float>(context.UpdateFlight), 530f, duration).SetEase((Ease)95).OnComplete(new TweenCallback(context.OnFlyComplete));
        }

        /// <summary>
        /// Same flight setup as LaunchDropShort, with offset scale 1619, tween end value 1064 and
        /// Ease.OutCubic.
        /// </summary>
        public void LaunchDropLong(float flyHeight, float distance, float duration = 1f)
        {
            FlyContext context = new FlyContext();
            context.flyHeight = flyHeight;
            context.Owner = this;
            base.transform.parent = null;
            base.GetComponent<Collider2D>().enabled = true;
            context.startPos = base.transform.position;
            context.endPos = context.startPos + UnityExtensions.OffsetByDirection(Vector3.up, UnityExtensions.ScaleVector(1619f)) * distance;
            DOTween.To(TweenCache.ArcGetter ?? (TweenCache.ArcGetter = new DOGetter<float>(TweenCache.Instance.GetZeroOffset)), new DOSetter<float>(context.UpdateFlight), 1064f, duration).SetEase(Ease.OutCubic).OnComplete(new TweenCallback(context.OnFlyComplete));
        }

        /// <summary>
        /// Follows the TryCollect flow but looks the item up through
        /// GetSharedInstance().GetItemById and formats the message with CampName.
        /// </summary>
        public void TryJoinCamp(bool flyToPlayer = false)
        {
            DropContext context = new DropContext();
            context.Owner = this;
            Json_Item json_Item = Cfg_Item.GetSharedInstance().GetItemById(itemId);
            if (json_Item == null)
            {
                GameUtil.LogColor(itemId, Color.red, "no camp id: ");
                base.GetComponent<Collider2D>().enabled = true;
                GameUtil.RunDelayed(0, new Action(context.DestroyDrop));
                return;
            }
            GameState.AddPack(itemId, quantity);
            // As in TryCollect, a quantity above 1 uses the formatted message; 1 or less uses
            // DisplayName2.
            if (quantity > 1)
            {
                context.msg = string.Format("magic_slash", json_Item.CampName(), quantity);
            }
            else
            {
                context.msg = json_Item.DisplayName2();
            }
            GameState.AddCounter("name", itemId, quantity, false);
            base.GetComponent<Collider2D>().enabled = false;
            // Shows the popup and schedules destruction unless a player context exists and
            // flyToPlayer is true, in which case the pull tween below runs.
            if (GameFlow.Context == null || !flyToPlayer)
            {
                CardDraw.ShowPopupText(base.transform.position, context.msg, GameUtil.ResolveTextStyle("ParticleSysDisplayCanvas"), 1856f, 1);
                GameUtil.RunDelayed(1, new Action(context.DestroyDropDelayed));
                return;
            }
            TweenContext tweenContext = new TweenContext();
            tweenContext.Context = context;
            tweenContext.playerPos = GameFlow.Context.transform.position;
            DOTween.To(TweenCache.PullGetter ?? (TweenCache.PullGetter = new DOGetter<float>(TweenCache.Instance.GetZeroValue)), new DOSetter<float>(tweenContext.PullTowardPlayer), 552f, 1898f).SetEase((Ease)71).OnComplete(new TweenCallback(tweenContext.Context.ShowAndDestroy));
        }

        /// <summary>
        /// Identical to PlaceAtPlayer: parents under the player root.
        /// </summary>
        public void PlaceAtSpawn(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            base.transform.parent = GameFlow.CameraBounds.GetPlayerRoot();
            base.transform.position = CardDraw.ToPosition(position);
        }


        /// <summary>
        /// Identical to PlaceAtHomeAlt: parents under the home root.
        /// </summary>
        public void PlaceAtHome(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            base.transform.parent = GameFlow.CameraBounds.GetHomeRoot();
            base.transform.position = CardDraw.ToPosition(position);
        }

        /// <summary>
        /// Uses the same id, count and position steps as the other Place methods, but parents under
        /// CameraBounds.GetDropRoot.
        /// </summary>
        public void AttachToCaster(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            transform.parent = GameFlow.CameraBounds.GetDropRoot();
            transform.position = CardDraw.ToPosition(position);
        }
    }
}
