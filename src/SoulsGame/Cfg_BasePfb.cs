/*
 * Holds prefab and config references for battle, curves, UI, colours, sprites, effects and audio
 * in one asset that is lazily loaded and cached, and picks a UI set by build type.
 */
using UnityEngine;
namespace SoulsGame
{
    [CreateAssetMenu(menuName = "Cfg/Cfg_BasePfb")]
    public class Cfg_BasePfb : ScriptableObject
    {
        #region  单例
        static Cfg_BasePfb _inst;
        public static Cfg_BasePfb Inst
        {
            get
            {
                if (_inst == null)
                {
                    // The asset must sit in a Resources folder and be named after the class; if it
                    // is missing, the result stays null and loading is retried on the next access.
                    _inst = Resources.Load<Cfg_BasePfb>(typeof(Cfg_BasePfb).Name);
                }
                return _inst;
            }
        }
        #endregion
        public Cfg_BasePfb_Battle _battle;
        public Cfg_BasePfb_Curve _curve;
        [SerializeField] Cfg_BasePfb_Ui _ui;
        [SerializeField] Cfg_BasePfb_Ui _uiMobile;
        public Cfg_BasePfb_Color _color;
        public Cfg_BasePfb_Spr Sprite;
        public Cfg_BasePfb_Fx Effects;
        public Cfg_BasePfb_Audio Sound;
        #region 配置类型接口
        /// <summary>
        /// Reads Main.IsMobileBuild on every access, so callers get the mobile UI set or the
        /// desktop one without touching the two private fields.
        /// </summary>
        public Cfg_BasePfb_Ui ActiveUi { get { return Main.IsMobileBuild ? _uiMobile : _ui; } }//推荐
        #endregion
    }
}
