/*
 * Holds one chest slot's widgets and its ChestData payload, which the treasure panel fills and
 * later casts back to a quest-config tuple.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    //宝箱奖励格子
    public class Ui_Treasure_chest:MonoBehaviour
    {
        public RawImage Icon;
        public Text Label;
        public Button btn;
        public Button SecondaryButton;
        public Button ActionButton;

        /// <summary>
        /// 锁定难度格子传递任务
        /// </summary>
        public object ChestData;
    }
}
