using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>
    /// 漂浮提示
    /// 播放入场特效
    /// </summary>
    public class Ui_FloatTip:Ui_Generic
    {
        [SerializeField] private RectTransform _frame;
        [SerializeField] private Text _msg;

        private Vector3 _scale;

        

        private void ResetScale()
        {
            // Needs OnSetupBase (from Awake) to have run first, otherwise _scale is still zero and the tip
            // stays hidden.
            _frame.localScale = _scale;
        }

        protected override void OnSetupBase()
        {
            _scale = _frame.localScale;
        }

        public override void init(object arg)
        {
            var (msg, pos) = UnityExtensions.CastTo<(string, Vector4)>(arg, default((string, Vector4)));

            Vector3 framePos = pos;
            // w is a vertical lift added to y; the Vector4-to-Vector3 conversion drops w itself.
            framePos.y += pos.w;
            _frame.position = framePos;
            _msg.text = msg;
            _frame.localScale = Vector3.zero; // 归零
            UnityExtensions.DelayFrames(1, ResetScale);
        }
    }
}
