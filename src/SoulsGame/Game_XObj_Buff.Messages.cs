/*
 * Reacts to a message sent to a buff. The message must match the first entry of _onMsgData, and
 * any filter entries from index 2 onward can reject it based on the caster or the hit object.
 * Entry 1 names the operation. The only one handled, "time", adds to the buff's remaining time,
 * removes the buff when that falls below 1, and can pulse the effect's scale.
 */
using UnityEngine;
using DG.Tweening;

namespace SoulsGame {
    public partial class Game_XObj_Buff : IMessageReceiver {

        public void onMsg(string msg, object msgData = null) {
            if (_onMsgData[0] != msg) {
                return;
            }
            // msgData must be this exact tuple. Unboxing null or any other type throws.
            var xobjMsgData = ((Game_XObj _caster, Game_XObj _hitted, object _msgData, Vector3 _pos, Vector3 _dir))msgData;
            var caster = xobjMsgData._caster;
            var hitted = xobjMsgData._hitted;
            #region 过滤条件
            if (_onMsgData.Length>2) {
                // Every non-empty filter must pass. The first one that fails returns without
                // applying anything.
                for (var i = 2; i < _onMsgData.Length; i++) {
                    var filter = UnityExtensions.ReadOr<string>(_onMsgData, i, "");
                    if (UnityExtensions.IsEmpty(filter)) {
                        continue;
                    }
                    switch (filter) {
                        case "caster isSelf":
                            //是否是自己
                            if (_self != caster) {
                                return;
                            }
                            break;
                        case "caster isEnemy":
                                //是否是敌人
                                if (_self.gameObject.layer == caster.gameObject.layer) {
                                    return;
                                }
                            break;
                        // Any other non-empty filter text requires that the hit object is this
                        // buff's owner.
                        default:
                            //是否是自己
                            if (_self != hitted) {
                                return;
                            }
                            break;
                    }
                }

            }
            #endregion


            // Entry 1 defaults to "time" when absent. For example, "time -3 scale 1.5" gives op
            // "time", -3 seconds, effect "scale" and rate 1.5.
            var datas = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr<string>(_onMsgData, 1, "time"), ' ');
            var op = datas[0];
            switch (op) {
                case "time": {
                        //叠加计时
                        int addTime;
                        // A missing or unparsable amount leaves addTime at 0. With _time 2 and
                        // amount -2, _time becomes 0 and the buff is removed.
                        int.TryParse(UnityExtensions.ReadOr<string>(datas, 1, null), out addTime);
                        _time += addTime;
                        if (_time < 1) {
                            _self.removeBuff(buffId, true);
                            return;
                        }
                        var fxType = UnityExtensions.ReadOr<string>(datas, 2, null);
                        switch (fxType) {
                            case "scale": {
                                    //变大特效
                                    if (_oriFxScale.sqrMagnitude < 0.001f) {
                                        _oriFxScale = _fx.transform.localScale;
                                    }
                                    var rate = UnityExtensions.ReadOr<float>(datas, 3, 2f);
                                    _fx.transform.localScale = _oriFxScale;
                                    // Grows from the original scale to rate times it (2 by
                                    // default) over 0.2 seconds.
                                    _fx.transform.DOScale(_oriFxScale * rate, 0.2f)
                                        .SetEase(Cfg_BasePfb.Inst._curve._para);
                                }
                                        break;
                                }
                        break;
                    }
            }
        }
    }
}
