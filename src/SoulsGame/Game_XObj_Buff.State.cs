/*
 * Fields for a buff tied to a Game_XObj owner: id, tag, modifier pack, level, time, effect,
 * message data and a stored effect scale.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Game_XObj_Buff {
        private Game_XObj     _self;
        private String        buffId;
        public String         _tag;
        public Json_XObjMod[] _modPack;
        public int            _lv;
        public int            _time;
        public Game_Fx        _fx;
        public String[]       _onMsgData;
        private Vector3       _oriFxScale;

        /// <summary>
        /// Sets only owner and id; every other field stays null or zero after construction.
        /// </summary>
        public Game_XObj_Buff(Game_XObj self, string id) {
            _self = self;
            buffId = id;
        }
    }
}
