/*
 * Returns the aim-line node at an index, cloning a new one from the prototype when the pool is too
 * short and keeping AimLineNodes and AimLineData the same length.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    public partial class Ui_Battle : Ui_Generic
    {
        /// <summary>
        /// 获取锁头栏（可能是新创建）
        /// </summary>
        private RectTransform GetOrCreateZocRect(int index)
        {
            if (index >= AimLineNodes.Count)
            {
                RectTransform rt = Instantiate(_zocProto, _zocProto.parent);
                ObjectUtil.SetActive(rt.gameObject, true);
                AimLineNodes.Add(rt);
                // A zeroed entry keeps AimLineData aligned by index with AimLineNodes.
                AimLineData.Add((Vector3.zero, Vector2.zero));
                return rt;
            }

            RectTransform rt2 = AimLineNodes[index];
            // A reused node comes back hidden, while a new clone comes back active.
            ObjectUtil.SetActive(rt2.gameObject, false);
            return rt2;
        }

    }
}
