/*
 * Serializable data holder grouping a chest level, icon name, message and lock level.
 */
using System;


namespace SoulsGame
{
    [Serializable]
    public class Ui_Treasure_ChestCfg
    {
        public string _chestLv; // 宝箱等级
        public string _iconName;
        public string _msg;
        public int _lockLv; // 目标锁等级(房间等级)
    }
}
