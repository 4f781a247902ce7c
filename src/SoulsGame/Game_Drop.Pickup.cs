/*
 * Runs the life of a dropped item: init places it under a scene root, DropToGround tweens it along
 * an arc to a landing point, and collect credits the item, shows rising text and destroys the
 * object. A self drop collected while GameFlow.Context exists first flies toward that object's
 * position before its text appears; otherwise the text shows at once where the drop is. An itemId
 * with no config is logged and destroyed without credit.
 */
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
        /// 掉落
        /// </summary>
        /// <param name="flyHeight"></param>
        /// <param name="flyDistance"></param>
        /// <param name="flyDuration"></param>
        public void DropToGround(float flyHeight, float flyDistance, float flyDuration = 1f)
        {
            //初始化Data
            var flyData = (flyHeight: 0f, startPos: Vector3.zero, endPos: Vector3.zero);
            //设置飞行最高点
            flyData.flyHeight = flyHeight;
            //脱离parent
            this.transform.parent = null;
            //禁用碰撞体防止碰到正在掉落的Item
            this.GetComponent<Collider2D>().enabled = false;
            //设置出发点
            flyData.startPos = this.transform.position;
            //设置结局点
            flyData.endPos = flyData.startPos + UnityExtensions.RotateAroundZ(
                                  Vector3.up, UnityExtensions.ScaleVector(180f)
                              ) * flyDistance;
            //开始移动，移动结束调用OnFlyComplete
            DOTween
                .To(
                    () => 0f,
                    val => {
                        // val runs from 0 to 1 under OutCirc easing, and the straight path from
                        // start to end gets a vertical offset of the curve value times flyHeight,
                        // so the arc's height follows the curve's shape.
                        Vector3 vector = Vector3.Lerp(flyData.startPos, flyData.endPos, val);
                        vector.y += Cfg_BasePfb.Inst._curve._para.Evaluate(val) * flyData.flyHeight;
                        this.transform.position = vector;
                    },
                    1f,
                    flyDuration
                )
                .SetEase(Ease.OutCirc)
                .OnComplete(() => this.collect(true));
        }

        /// <summary>
        /// Must run before collect, which reads itemId and quantity.
        /// </summary>
        public void init(string id, int count, Vector3 position)
        {
            itemId = id;
            quantity = count;
            base.transform.parent = GameFlow.CameraBounds.rRoot;
            base.transform.position = CardDraw.ToPosition(position);
        }

		public void collect(bool isSelfDrop = false)
		{
			Json_Item cfg = Cfg_Item.Inst.FindItem(this.itemId);
			if (cfg == null)
			{
				UnityExtensions.Log(this.itemId, Color.red, "no item cfg : ");
				base.GetComponent<Collider2D>().enabled = false;
				UnityExtensions.DelayFrames(0, delegate
				{
					ObjectUtil.SafeDestroy(base.gameObject);
				});
				return;
			}
			// The item is credited here, before any fly animation, so the pack gains it even if
			// the object is destroyed mid-flight.
			GameState.AddPack(this.itemId, this.quantity);
			string msg;
			// For example, a quantity of 3 gives "name +3", while 1 or less shows the name alone.
			if (this.quantity > 1)
			{
				msg = string.Format("{0} +{1}", cfg.rName, this.quantity);
			}
			else
			{
				msg = cfg.rName;
			}
			GameState.AddCounter("getItem", this.itemId, this.quantity, true);
			base.GetComponent<Collider2D>().enabled = false;
			// Calls with isSelfDrop false skip the fly-to animation.
			if (GameFlow.Context == null || !isSelfDrop)
			{
				CardDraw.ShowRisingText(base.transform.position, msg, UnityExtensions.ToColor("#FFFFDBFF"), 4f);
				UnityExtensions.DelayFrames(0, delegate
				{
					ObjectUtil.SafeDestroy(base.gameObject);
				});
				return;
			}
			Vector3 playerPos = GameFlow.Context.transform.position;
			DOTween.To(() => 0f, delegate(float val)
			{
				if (GameFlow.Context != null)
				{
					// The target is refreshed on every tween step, so the item follows a moving
					// Context.
					playerPos = GameFlow.Context.transform.position;
				}
				// Each step lerps from the current position rather than a fixed start, closing
				// fraction val of the remaining gap and reaching the target exactly at val 1.
				Vector3 position = Vector3.Lerp(base.transform.position, playerPos, val);
				base.transform.position = position;
			}, 1f, 0.8f).SetEase(Ease.InExpo).OnComplete(delegate
			{
				// Context may be gone after the 0.8 second flight, so the text falls back to the
				// item's own position.
				if (GameFlow.Context != null)
				{
					CardDraw.ShowRisingText(GameFlow.Context.transform.position, msg, UnityExtensions.ToColor("#FFFFDBFF"), 4f);
				}
				else
				{
					CardDraw.ShowRisingText(base.transform.position, msg, UnityExtensions.ToColor("#FFFFDBFF"), 4f);
				}
				ObjectUtil.SafeDestroy(base.gameObject);
			});
		}
    }
}
