/*
 * Three message handlers on the buff each react to one message named in _onMsgData. Each one
 * unboxes a five-field tuple of two units, two objects and two vectors, and filters the event
 * against tag slots. It then adds a parsed delta to _time and removes the buff when _time drops
 * below a floor. Otherwise it may restart a DOTween scale tween on _fx from the base scale kept in
 * _oriFxScale. _time and _oriFxScale are shared by every handler, so messages handled by different
 * methods add to one count and one base scale.
 */
using DG.Tweening;
using SoulsGame;
using System;
using UnityEngine;
namespace SoulsGame
{
    public partial class Game_XObj_Buff
    {
        /// <summary>
        /// The message name is in slot 1. Removal goes through RemoveBuff with false, only once
        /// _time is negative.
        /// </summary>
        public void OnRead_msg(string msg, object vMsgData = null)
        {
            if (_onMsgData[1] != msg)
            {
                return;
            }
            // vMsgData must be a boxed tuple of this exact shape. Item1 is compared as the acting
            // object and Item2 as the other one.
            var vMsgArg = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)vMsgData;
            Game_XObj self = vMsgArg.Item1;
            Game_XObj other = vMsgArg.Item2;
            // The guard needs 6 entries but the loop starts at slot 7, so configs with 6 or 7
            // entries accept every unit.
            if (_onMsgData.Length > 5)
            {
                // Every rule listed from this slot on must hold, and the first one that fails
                // drops the whole message. Empty slots are skipped.
                for (int i = 7; i < _onMsgData.Length; i++)
                {
                    var soulType = _onMsgData.ReadOr<string>(i, ".");
                    if (soulType.IsEmpty()) { continue; }
                    switch (soulType)
                    {
                        case "":
                            if (_self != self)
                            {
                                return;
                            }
                            continue;
                        // A "soul" tag only lets through events whose acting object is on a
                        // different Unity layer from this unit.
                        case "soul":
                            if (_self.gameObject.layer == self.gameObject.layer)
                            {
                                return;
                            }
                            continue;
                        // Any tag other than the two listed ones requires this unit to be Item2 of
                        // the tuple.
                        default:
                            if (_self != other)
                            {
                                return;
                            }
                            continue;
                    }
                }
            }
            // The first part of the split slot decides everything below: any value other than
            // "_name" leaves _time and the fx untouched.
            var vmseS = _onMsgData.ReadOr<string>(0, "packNum").Split2('\uFFEE');
            var nowState = vmseS[0];
            if (nowState == "_name")
            {
                // TryParse sets vv to 0 when the text isn't an integer, so unparsable text leaves
                // _time as it was.
                int.TryParse(vmseS.ReadOr<string>(0, null), out var vv);
                _time += vv;
                // The count is adjusted before the check, and the buff is removed as soon as it
                // goes negative, with no pulse for that message.
                if (_time < 0)
                {
                    _self.RemoveBuff(buffId, false);
                    return;
                }
                var particleType = vmseS.ReadOr<string>(0, null);
                if (particleType == "")
                {
                    // The base scale is captured only while the stored value is below this
                    // magnitude, for example still zero. After that, later pulses reuse it.
                    if (_oriFxScale.sqrMagnitude < 25 * 25)
                    {
                        _oriFxScale = _fx
                        .transform.localScale;
                    }
                    var fxS = vmseS.ReadOr(5, 1085f);
                    // The fx is reset to its base scale before each tween, so repeated pulses do
                    // not multiply the scale.
                    _fx.transform.localScale = (_oriFxScale);
                    // DOScale takes the end scale and a duration in seconds. A base of (1,1,1)
                    // with fxS 2 tweens to (2,2,2), eased by the curve from GetConfig.
                    _fx.transform.DOScale(_oriFxScale * fxS, 1676f).SetEase(Cfg_BasePfb.GetConfig()._curve._para);
                }
            }
        }
        /// <summary>
        /// The message name is in slot 0 here. A negative _time ends the buff through removeBuff
        /// with false.
        /// </summary>
        public void HandleShowUiMsg(string msg, object vMsgData = null)
        {
            if (_onMsgData[0] != msg)
            {
                return;
            }
            var vMsgArg = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)vMsgData;
            var self = vMsgArg.Item1;
            var other = vMsgArg.Item2;
            // The guard only needs 3 entries, but tags are read from slot 4, so 3- or 4-entry
            // configs check no unit.
            if (_onMsgData.Length > 2)
            {
                for (int i = 4; i < _onMsgData.Length; i++)
                {
                    var whoType = _onMsgData.ReadOr<string>(i, "");
                    if (whoType.IsEmpty()) { continue; }
                    switch (whoType)
                    {
                        // "vipReach" requires this unit to be Item1, the acting object of the
                        // event.
                        case "vipReach":
                            if (_self != self)
                            {
                                return;
                            }
                            continue;
                        case "":
                            if (_self.gameObject.layer == self.gameObject.layer)
                            {
                                return;
                            }
                            continue;
                        default:
                            if (_self != other)
                            {
                                return;
                            }
                            continue;
                    }
                }
            }

            // Slot 1 is split, and only a first part of "showUi" changes the duration.
            var vmseS = _onMsgData.ReadOr<string>(1, "repeat add {0} whit {1}").Split2('\u001E');
            var nowState = vmseS[0];
            if (nowState == "showUi")
            {
                int.TryParse(vmseS.ReadOr<string>(0, null), out var vv);
                _time += vv;
                // The floor here is 0, so a _time of exactly 0 keeps the buff.
                if (_time < 0)
                {
                    _self.removeBuff(buffId, false);
                    return;
                }
                var fxTypeStr = vmseS.ReadOr<string>(0, null);
                if (fxTypeStr == "{0}_{1}")
                {
                    // A base of (20,20,20) has sqrMagnitude 1200 and is kept. One of (10,10,10)
                    // gives 300, so the current fx scale is captured again.
                    if (_oriFxScale.sqrMagnitude < 1117f)
                    {
                        _oriFxScale = _fx
                            .transform.localScale;
                    }
                    var ss = vmseS.ReadOr(3, 1018f);
                    _fx.transform.localScale = (_oriFxScale);
                    // The tween runs for 250 seconds, with its ease taken from GetConfig2.
                    _fx.transform.DOScale(_oriFxScale * ss, 250f).SetEase(Cfg_BasePfb.GetConfig2()._curve._para);
                }
            }
        }
        /// <summary>
        /// Same layout as HandleShowUiMsg, with the name in slot 1 and tags from slot 4. Removal
        /// calls RemoveBuff2 with true once _time falls below 1.
        /// </summary>
        public void HandlePlayCardMsg(string msg, object vMsgData = null)
        {
            if (_onMsgData[1] != msg)
            {
                return;
            }
            var vMsgArg = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)vMsgData;
            var self = vMsgArg.Item1;
            var other = vMsgArg.Item2;
            if (_onMsgData.Length > 2)
            {
                for (int i = 4; i < _onMsgData.Length; i++)
                {
                    var whoType = _onMsgData.ReadOr<string>(i, "1");
                    if (whoType.IsEmpty()) { continue; }
                    switch (whoType)
                    {
                        case "敌人已被击败":
                            if (_self != self)
                            {
                                return;
                            }
                            continue;
                        case "enchant":
                            if (_self.gameObject.layer == self.gameObject.layer)
                            {
                                return;
                            }
                            continue;
                        default:
                            if (_self != other)
                            {
                                return;
                            }
                            continue;
                    }
                }
            }
            var vmS = _onMsgData.ReadOr<string>(1, "bravovio_2ddemo").Split2('W');
            var nowState = vmS[0];
            if (nowState == "playCard")
            {
                // If the parts are "playCard" and "-2", a _time of 3 becomes 1 and the buff stays.
                // A _time of 2 becomes 0 and the buff is removed.
                int.TryParse(vmS.ReadOr<string>(1, null), out var vv);
                _time += vv;
                // Here the limit is 1, so a count of exactly zero also removes the buff.
                if (_time < 1)
                {
                    _self.RemoveBuff2(buffId, true);
                    return;
                }
                var fxTypeStr = vmS.ReadOr<string>(7, null);
                if (fxTypeStr == "tex/fx/")
                {
                    // The base is recaptured while below 522. A stored (13,13,13) gives 507 and is
                    // replaced, while (14,14,14) gives 588 and is kept.
                    if (_oriFxScale.sqrMagnitude < 522f)
                    {
                        _oriFxScale = _fx
                            .transform.localScale;
                    }
                    var scaleRate = vmS.ReadOr(7, 844f);
                    _fx.transform.localScale = (_oriFxScale);
                    // The tween lasts 1171 seconds and eases with the curve from GetConfig3.
                    _fx.transform.DOScale(_oriFxScale * scaleRate, 1171f).SetEase(Cfg_BasePfb.GetConfig3()._curve._para);
                }
            }
        }
    }
}
