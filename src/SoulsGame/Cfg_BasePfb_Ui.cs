/*
 * Serializable holder for RefGameObject references, one public field per slot, which Unity stores
 * with whichever object embeds it and shows in the Inspector. The class has no logic, defaults or
 * checks, so any code reading a field gets whatever was assigned there.
 */
using System;
using CommonCode;

namespace SoulsGame
{
    [Serializable]
    public class Cfg_BasePfb_Ui
    {
        /// <summary>
        /// Unity matches serialized data to fields by name, so renaming or removing any field here
        /// drops the value already stored for it; reordering fields is harmless.
        /// </summary>
        public RefGameObject _loading;
        public RefGameObject _sysMenu;
        public RefGameObject _title;
        public RefGameObject _tip;
        public RefGameObject _tipHero;
        public RefGameObject _tipBattle;
        public RefGameObject _floatTip;
        public RefGameObject _navi;
        public RefGameObject _msgBox;
        public RefGameObject _matBox;
        public RefGameObject _sellBox;
        public RefGameObject _newGame;
        public RefGameObject _battle;
        public RefGameObject _cardDesc;
        public RefGameObject _questInfo;
        public RefGameObject _questClear;
        public RefGameObject _questFailed;
        public RefGameObject _goHome;
        public RefGameObject _deck;
        public RefGameObject _cardDescEquip;
        public RefGameObject _backpack;
        public RefGameObject _itemDesc;
        public RefGameObject _trade;
        public RefGameObject _recruit;
        public RefGameObject _pray;
        public RefGameObject _quest;
        public RefGameObject _reward;
        public RefGameObject _cardChoose;
        public RefGameObject _summonHero;
        public RefGameObject _objInfo;
        public RefGameObject _guide;
        public RefGameObject _story;
        public RefGameObject _relic;
        public RefGameObject _dungeon;
        public RefGameObject _dungeonCamp;
        public RefGameObject _treasure;
        public RefGameObject _collect;
        public RefGameObject _simpleEvent;
        public RefGameObject _uiGame_unlock;
        public RefGameObject _uiGame_collect;
    }
}
