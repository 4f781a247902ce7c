/*
 * Abstract base for pooled cast objects: each registers its GameObject with the pool recycler when
 * Unity wakes it, is set up from a skill instance or a card plus a position, and exposes two
 * callbacks for subclasses to raise.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    public abstract class Game_CastObj : MonoBehaviour
    {
        /// <summary> 施法主体 </summary>
        protected Game_XObj caster;

        #region 需要忽视的对象

        /// <summary> 需要忽视的施法体 </summary>
        protected Game_XObj skipObj;

        public void addSkipObj(Game_XObj obj)
        {
            // Only one object is held; a later call replaces the previous one.
            skipObj = obj;
        }

        #endregion

        protected void Awake()
        {
            GameFlow.PoolRecycler.Register(base.gameObject);
        }

        #region 传参与施法

        public abstract void init(Game_XSkill_Inst skill, Vector3 position);
        public abstract void Init(Save_Card card, Vector3 position);

        #endregion

        #region 委托事件留接口

        /// <summary> 施法接口 </summary>
        public Action<Game_XObj, Vector3, Vector3> OnCast;
        /// <summary> 施法点变更接口 </summary>
        public Action<Game_XObj, Vector3, Vector3> OnBlock;

        #endregion
    }
}
