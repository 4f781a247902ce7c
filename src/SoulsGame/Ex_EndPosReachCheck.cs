/*
 * Reacts to a 2D collider entering the trigger, shows an arrival message when the right object
 * enters, and locks the recycler first.
 */
using UnityEngine;
using Sirenix.OdinInspector;
namespace SoulsGame
{
    /// <summary>
    /// 弹窗于指定位置
    /// </summary>
    public partial class Ex_EndPosReachCheck : MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D other)
        {
            Game_XObj xObj = other.GetComponent<Game_XObj>();
            // A set ExitTarget is the only object that counts; otherwise the Context object must
            // enter.
            if (GameFlow.ExitTarget != null)
            {
                if (xObj != GameFlow.ExitTarget)
                {
                    return;
                }
            }
            else
            {
                if (xObj != GameFlow.Context)
                {
                    return;
                }
            }
            // While the lock is set, later entries return here and show no message again.
            if (GameFlow.PoolRecycler.IsLocked) return;
            GameFlow.PoolRecycler.IsLocked = true;
            LayerUtil.ShowMessage("已到达房间出口", default(Color), true);
        }
    }
}
