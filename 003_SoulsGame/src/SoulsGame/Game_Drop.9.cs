using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using SoulsGame;
namespace SoulsGame
{
    public partial class Game_Drop : MonoBehaviour
    {

        private string itemId;//id
        private int quantity;//数量

        /// <summary>
        /// Stores id and count as given, with no check, so a null id or a zero or negative count is
        /// kept unchanged. Nothing here reads them back.
        /// </summary>
        public void AttachToCaster(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            // Parents the drop under the drop root. DropToGround clears this parent again before
            // the flight starts.
            transform.parent = GameFlow.CameraBounds.GetDropRoot();
            // Assigns world position, so the new parent does not offset the converted point.
            transform.position = CardDraw.ToPosition(position);
        }

        /// <summary>
        /// 掉落
        /// </summary>
        /// <param name="flyHeight"></param>
        /// <param name="flyDistance"></param>
        /// <param name="flyDuration"></param>
        public void DropToGround(float flyHeight, float flyDistance, float flyDuration = 1f)
        {
            //初始化Data
            FlyContext flyData = new FlyContext();
            //设置飞行最高点
            flyData.flyHeight = flyHeight;
            //设置self
            flyData.Owner = this;
            //脱离parent
            this.transform.parent = null;
            //禁用碰撞体防止碰到正在掉落的Item
            this.GetComponent<Collider2D>().enabled = false;
            //设置出发点
            flyData.startPos = this.transform.position;
            //设置结局点
            flyData.endPos = flyData.startPos + UnityExtensions.OffsetByDirection(
                                  Vector3.up, UnityExtensions.ScaleVector(180f)
                              ) * flyDistance;
            //开始移动，移动结束调用OnFlyComplete
            DOTween
                .To(
                    TweenCache.Instance.GetZeroOffset,
                    flyData.UpdateFlight,
                    1f,
                    flyDuration
                )
                .SetEase(Ease.OutCirc)
                .OnComplete(flyData.OnFlyComplete);
        }
    }
}
