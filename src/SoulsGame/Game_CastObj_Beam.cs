/*
 * Beam cast object: Update and several callback methods all run the same optional tickAction, and
 * ReleaseBeam2 returns this GameObject to the pool before releasing the caster.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// 施法者本人身上的射线检测物体生成器
    /// </summary>
    public partial class Game_CastObj_Beam : Game_CastObj
    {
        #region --字段--

        [SerializeField] Game_Fx_Beam _fx;
        [SerializeField] float _checkCd; //射线检测cd
        [SerializeField] float _stopCheckTime; //射线检测时间
        [SerializeField] bool _attachCaster;
        float cooldownTimer;
        float startTime;

        #endregion

        #region --事件--

        /// <summary>
        /// Delegate shared by Update and the callback methods; while it is null, each of them does
        /// nothing.
        /// </summary>
        Action tickAction;

        #endregion

        #region --方法--

        void LastMeActionImpl()
        {
            tickAction?.Invoke();
        }

        void NotifyHitCallback()
        {
            tickAction?.Invoke();
        }

        void ReleaseBeam2()
        {
            // Recycling comes first, so the caster release below runs only after this object is
            // back in the pool.
            GameFlow.PoolRecycler.Recycle(gameObject);
            // caster may be null here; the null-conditional call then skips the Release
            // step entirely.
            caster?.Release(false);
        }

        void InvokeHitCallback2()
        {
            tickAction?.Invoke();
        }

        #endregion


		private void Update()
		{
			this.tickAction?.Invoke();
		}
    }
}
