using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Game_XObj_Buff {
        /// <summary>
        /// Stores the affected object and the buff id exactly as given.
        /// </summary>
        public Game_XObj_Buff(Game_XObj self, string id) {
            _self = self;
            buffId = id;
        }
    }
}
