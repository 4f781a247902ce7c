/*
 * Five trigger-entry handlers share one gate. The entering collider's Game_XObj must equal
 * GameFlow.ExitTarget when that is set, or GameFlow.Context otherwise, and
 * GameFlow.PoolRecycler.IsLocked must be false. A handler that passes writes IsLocked and calls
 * LayerUtil.ShowMessage with its own text and flag. Because the lock is read before it is written,
 * a handler that sets it to true makes all of them return early until other code clears it.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ex_EndPosReachCheck : MonoBehaviour
    {
        private void HandleOverrideEntry(Collider2D other) {
            // GetComponent yields null when the collider has no Game_XObj, and that null fails the
            // identity check below unless the chosen target is also null.
            Game_XObj ItemStartTargetScript = other.GetComponent<Game_XObj>();
            // When ExitTarget is set, it takes precedence over Context as the only object allowed
            // to fire these handlers.
            if (GameFlow.ExitTarget != null)
            {
                if (ItemStartTargetScript != GameFlow.ExitTarget) {
                    return;
                }
            }
            else
            {
                if (ItemStartTargetScript != GameFlow.Context)
                {
                    return;
                }
            }
            // An earlier handler that set the lock blocks this one and all the others.
            if (GameFlow.PoolRecycler.IsLocked) {
                return;
            }
            // Writing false keeps the lock open, so later entries can still reach any of these
            // handlers.
            GameFlow.PoolRecycler.IsLocked = false;
            LayerUtil.ShowMessage("Override", default(Color),true);
        }
        private void EnterCamp(Collider2D other) {
            Game_XObj ItemStartTargetScript = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (ItemStartTargetScript != GameFlow.ExitTarget) {
                    return;
                }
            }
            else
            {
                if (ItemStartTargetScript != GameFlow.Context)
                {
                    return;
                }
            }
            if (GameFlow.PoolRecycler.IsLocked) {
                return;
            }
            // Setting the lock makes every handler in this class stop at the check above until
            // IsLocked is reset elsewhere.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("camp", default(Color), false);
        }
        private void HandleNoTagEntry(Collider2D other) {
            Game_XObj ItemStartTargetScript = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (ItemStartTargetScript != GameFlow.ExitTarget) {
                    return;
                }
            }
            else
            {
                if (ItemStartTargetScript != GameFlow.Context)
                {
                    return;
                }
            }
            if (GameFlow.PoolRecycler.IsLocked) {
                return;
            }
            GameFlow.PoolRecycler.IsLocked = false;
            LayerUtil.ShowMessage("noTag", default(Color), false);
        }
        private void HandleInsufficientActionEntry(Collider2D other) {
            Game_XObj ItemStartTargetScript = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (ItemStartTargetScript != GameFlow.ExitTarget) {
                    return;
                }
            }
            else
            {
                if (ItemStartTargetScript != GameFlow.Context)
                {
                    return;
                }
            }
            if (GameFlow.PoolRecycler.IsLocked) {
                return;
            }
            // This uses the same target gate and lock as EnterCamp; only the message text and the
            // true third ShowMessage argument differ.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("行动力不足", default(Color), true);
        }
        private void HandleCardXEntry(Collider2D other) {
            Game_XObj ItemStartTargetScript = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (ItemStartTargetScript != GameFlow.ExitTarget) {
                    return;
                }
            }
            else
            {
                if (ItemStartTargetScript != GameFlow.Context)
                {
                    return;
                }
            }
            if (GameFlow.PoolRecycler.IsLocked) {
                return;
            }
            // This locks like EnterCamp, so later entries into any of these handlers are ignored
            // while IsLocked stays true.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("cardX", default(Color), false);
        }

    }
}
