/*
 * Sixteen private collider handlers share one gate and differ only in the message they send and
 * the value they write to a shared lock. Each reads the Game_XObj on the incoming collider and
 * accepts it only if it is GameFlow.ExitTarget, or GameFlow.Context when no exit target is set.
 * Each then does nothing while GameFlow.PoolRecycler.IsLocked is true. Past the gate, a handler
 * writes the lock and passes its key or text to LayerUtil.ShowMessage. Because every handler
 * returns early while the lock is set, none of them can clear it once a locking handler has run.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ex_EndPosReachCheck : MonoBehaviour
    {
        void ShowObjectHint(Collider2D other)
        {
            // GetComponent yields null when the collider's object carries no Game_XObj. If
            // ExitTarget is unset and Context is also null, that null matches and the collider is
            // accepted.
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            // A set ExitTarget takes precedence, so Context is ignored entirely even when the
            // collider belongs to it.
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            // The lock is read only after the target matched, so a collider that does not match
            // never reaches it.
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Locking before showing means the next matching overlap, in this or any sibling
            // handler, stops at the check above and shows nothing.
            GameFlow.PoolRecycler.IsLocked = true;
            // Every handler passes default as the second argument, so only the first and last
            // arguments vary between them.
            LayerUtil.ShowMessage("objHint", default, false);
        }

        void HideClearHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // This line only runs while the flag is false, so the write leaves it false and later
            // handlers still pass the gate.
            GameFlow.PoolRecycler.IsLocked = false;
            LayerUtil.ShowMessage("clear", default, true);
        }

        void ShowEmptyHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            GameFlow.PoolRecycler.IsLocked = true;
            // Locks like ShowObjectHint but passes an empty key and true as the last argument.
            LayerUtil.ShowMessage("", default, true);
        }

        void HideCastHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // The flag stays false here, so a repeat overlap shows the message again.
            GameFlow.PoolRecycler.IsLocked = false;
            LayerUtil.ShowMessage("cast", default, false);
        }

        void ShowQuestClearMineHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Non-locking, like HideCastHint, so this hint can be shown on every matching overlap.
            GameFlow.PoolRecycler.IsLocked = false;
            LayerUtil.ShowMessage("ui_questHint_clearMine", default, false);
        }

        void ShowBlankHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Non-locking, like the two handlers above.
            GameFlow.PoolRecycler.IsLocked = false;
            // Passes a single space as the message, unlike the empty string used by ShowEmptyHint.
            LayerUtil.ShowMessage(" ", default, false);
        }

        void HideVoiceHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Non-locking, so the gate stays open after this call.
            GameFlow.PoolRecycler.IsLocked = false;
            LayerUtil.ShowMessage("audio/cv/", default, true);
        }

        void ShowSelfTarget(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Locking, so after this runs no handler in this class shows anything until the flag
            // is cleared elsewhere.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("isSelf", default, false);
        }

        void ShowSelectTargetHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Non-locking, so the gate stays open after this call.
            GameFlow.PoolRecycler.IsLocked = false;
            // Passes a literal display text where the other handlers pass identifier-style keys.
            LayerUtil.ShowMessage("请选择合适的目标", default, true);
        }

        void HideTargetHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Sets the lock and passes the same arguments as HideEffect, so both have the same
            // effect.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("", default, false);
        }

        void HideSeparatorHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Non-locking, so the gate stays open after this call.
            GameFlow.PoolRecycler.IsLocked = false;
            LayerUtil.ShowMessage("_", default, true);
        }

        void ShowTestPlayer(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Locking, so only the first matching overlap shows this message.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("testPlayer", default, false);
        }

        void ShowFireEffect(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Locking, and the last argument is true, unlike in ShowTestPlayer.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("bravovio_fire", default, true);
        }

        void HideEffect(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Locks and sends an empty key with false, the same call HideTargetHint makes.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("", default, false);
        }

        void ShowMagicSphereBlast(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Non-locking, so every matching overlap shows this message again.
            GameFlow.PoolRecycler.IsLocked = false;
            LayerUtil.ShowMessage("magic_sphereblast", default, false);
        }

        void ShowProductHint(Collider2D other)
        {
            Game_XObj xobj = other.GetComponent<Game_XObj>();
            if (GameFlow.ExitTarget != null)
            {
                if (xobj != GameFlow.ExitTarget)
                    return;
            }
            else if (xobj != GameFlow.Context)
                return;
            if (GameFlow.PoolRecycler.IsLocked)
                return;
            // Locking, so later matching overlaps stop at the lock check and show nothing.
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("product", default, false);
        }
    }
}
