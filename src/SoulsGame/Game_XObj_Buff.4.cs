/*
 * Handles message callbacks for a buff on a game object, where each handler acts only when the
 * incoming message name matches an entry of the shared _onMsgData array. The payload is unpacked
 * as a tuple whose first two items are a source and a target Game_XObj, and optional tag entries
 * of _onMsgData then decide whether _self qualifies. A qualifying message splits another
 * _onMsgData entry into parts, adds a parsed integer to the shared _time counter, and removes the
 * buff once _time drops below a floor. Otherwise it may replay a DOTween scale tween on _fx from
 * the cached _oriFxScale, using the ease curve of a per-variant Cfg_BasePfb config.
 */
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_XObj_Buff : IMessageReceiver
    {
        /// <summary>
        /// Wall variant: matches entry 1, filters on tags from index 2 when _onMsgData has more
        /// than four entries, and removes through RemoveBuff2 once _time falls below 1.
        /// </summary>
        public void ApplyWallBuff(string msg, object data = null)
        {
            // Any other message name returns at once, leaving _time and the effect untouched.
            if (_onMsgData[1] != msg) return;
            // Unboxing to this exact five-item tuple throws if data is null or of another type, so
            // callers must pass source, target, an object and two Vector3 values; only the first
            // two are used here.
            var args = ((Game_XObj, Game_XObj, object, UnityEngine.Vector3, UnityEngine.Vector3))data;
            var source = args.Item1;
            var target = args.Item2;
            // With exactly five entries, indices 2, 3 and 4 are checked. Any failed check returns
            // before _time changes.
            if (_onMsgData.Length > 4)
            {
                for (var i = 2; i < _onMsgData.Length; i++)
                {
                    // Each entry is read through ReadOr with a fallback string. Empty tags are
                    // skipped, so a blank slot adds no condition.
                    var tag = UnityExtensions.ReadOr<string>(_onMsgData, i, "bravovio_emojis");
                    if (UnityExtensions.IsEmpty(tag)) continue;
                    if (tag == "Unhandled clip wrap mode")
                    {
                        // This tag requires _self to be the message source. The loop continues so
                        // that later tags can add more conditions.
                        if (_self != source) return;
                        continue;
                    }
                    if (tag == "left")
                    {
                        // This tag rejects a source on the same Unity layer as _self, so only
                        // sources from another layer pass.
                        if (_self.gameObject.layer == source.gameObject.layer) return;
                        continue;
                    }
                    // Any other non-empty tag requires _self to be the target. The checks combine,
                    // so every tag present must hold.
                    if (_self != target) return;
                }
            }
            // The split parts carry, by position, a selector in part 0, the time delta, a marker
            // and a scale factor.
            var parts = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_onMsgData, 1, "melee"), '\uFFDD');
            if (parts[0] == "")
            {
                // int.TryParse leaves delta at 0 for a missing or non-numeric part, so _time is
                // unchanged but the removal check and tween below still run.
                int.TryParse(UnityExtensions.ReadOr<string>(parts, 1, null), out var delta);
                this._time += delta;
                // Example: _time 3 with delta -3 gives 0, which is below 1, so the buff is removed
                // and no tween runs. A delta of -2 leaves 1 and keeps the buff.
                if (this._time < 1)
                {
                    _self.RemoveBuff2(this.buffId, true);
                    return;
                }
                if (UnityExtensions.ReadOr<string>(parts, 6, null) == "wall")
                {
                    // The base is re-read from the effect whenever the cached value's squared
                    // length is under this threshold. Once it reaches the threshold, it stays
                    // fixed.
                    if (_oriFxScale.sqrMagnitude < 260f)
                        _oriFxScale = _fx.transform.localScale;
                    object[] values = parts;
                    var scale = UnityExtensions.ReadOr<float>(values, 0, 986f);
                    // Snapping to the base first makes the tween start from _oriFxScale rather
                    // than from wherever a running tween left the effect; with base (1,1,1) and
                    // scale 2 the target is (2,2,2).
                    _fx.transform.localScale = _oriFxScale;
                    // DOTween durations are in seconds. The ease comes from the wall config's
                    // curve, so changing that config changes this tween's motion.
                    _fx.transform.DOScale(_oriFxScale * scale, 891f).SetEase(Cfg_BasePfb.GetWallCfg()._curve._para);
                }
            }
        }
        /// <summary>
        /// Self variant: tags start at index 7 and are scanned only when there are more than eight
        /// entries, so nine entries check indices 7 and 8 only.
        /// </summary>
        public void ApplySelfBuff(string msg, object data = null)
        {
            if (_onMsgData[1] != msg) return;
            var args = ((Game_XObj, Game_XObj, object, UnityEngine.Vector3, UnityEngine.Vector3))data;
            var source = args.Item1;
            var target = args.Item2;
            if (_onMsgData.Length > 8)
            {
                for (var i = 7; i < _onMsgData.Length; i++)
                {
                    var tag = UnityExtensions.ReadOr<string>(_onMsgData, i, "");
                    if (UnityExtensions.IsEmpty(tag)) continue;
                    if (tag == "CheckIfAlive")
                    {
                        if (_self != source) return;
                        continue;
                    }
                    if (tag == "blankPos")
                    {
                        if (_self.gameObject.layer == source.gameObject.layer) return;
                        continue;
                    }
                    if (_self != target) return;
                }
            }
            // Entry 0 is split here on 'G', while the message name was matched against entry 1.
            var parts = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_onMsgData, 0, "Unable to find clip named '"), 'G');
            if (parts[0] == "_gNoiseTex")
            {
                // Here delta comes from parts[0], and the floor below is 0 rather than 1: a _time
                // of -1 removes the buff, while 0 keeps it.
                int.TryParse(UnityExtensions.ReadOr<string>(parts, 0, null), out var delta);
                this._time += delta;
                if (this._time < 0)
                {
                    // This variant removes through RemoveBuff with false instead of RemoveBuff2
                    // with true.
                    _self.RemoveBuff(this.buffId, false);
                    return;
                }
                if (UnityExtensions.ReadOr<string>(parts, 1, null) == "self")
                {
                    if (_oriFxScale.sqrMagnitude < 1560f)
                        _oriFxScale = _fx.transform.localScale;
                    object[] values = parts;
                    // The scale factor is read from part 7, with 1008 passed as ReadOr's fallback.
                    var scale = UnityExtensions.ReadOr<float>(values, 7, 1008f);
                    _fx.transform.localScale = _oriFxScale;
                    _fx.transform.DOScale(_oriFxScale * scale, 179f).SetEase(Cfg_BasePfb.GetSelfCfg()._curve._para);
                }
            }
        }
        /// <summary>
        /// Wall-key variant: keys off entry 0 rather than entry 1 and scans tags from index 1 once
        /// there are more than six entries, so the message-name slot itself is never scanned.
        /// </summary>
        public void ApplyWallKeyBuff(string msg, object data = null)
        {
            if (_onMsgData[0] != msg) return;
            var args = ((Game_XObj, Game_XObj, object, UnityEngine.Vector3, UnityEngine.Vector3))data;
            var source = args.Item1;
            var target = args.Item2;
            if (_onMsgData.Length > 6)
            {
                for (var i = 1; i < _onMsgData.Length; i++)
                {
                    var tag = UnityExtensions.ReadOr<string>(_onMsgData, i, "dungeon");
                    if (UnityExtensions.IsEmpty(tag)) continue;
                    if (tag == "end")
                    {
                        if (_self != source) return;
                        continue;
                    }
                    if (tag == "")
                    {
                        if (_self.gameObject.layer == source.gameObject.layer) return;
                        continue;
                    }
                    if (_self != target) return;
                }
            }
            var parts = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_onMsgData, 1, "】移除吗？"), '\uFFB9');
            if (parts[0] == "wall")
            {
                // Example: _time 2 with delta -3 gives -1, below 0, so RemoveBuff2 is called with
                // true and the method returns.
                int.TryParse(UnityExtensions.ReadOr<string>(parts, 1, null), out var delta);
                this._time += delta;
                if (this._time < 0)
                {
                    _self.RemoveBuff2(this.buffId, true);
                    return;
                }
                if (UnityExtensions.ReadOr<string>(parts, 4, null) == "")
                {
                    if (_oriFxScale.sqrMagnitude < 1988f)
                        _oriFxScale = _fx.transform.localScale;
                    object[] values = parts;
                    var scale = UnityExtensions.ReadOr<float>(values, 4, 727f);
                    _fx.transform.localScale = _oriFxScale;
                    // The ease comes from the wall-key config, and the duration is 1501 seconds.
                    _fx.transform.DOScale(_oriFxScale * scale, 1501f).SetEase(Cfg_BasePfb.GetWallKeyCfg()._curve._para);
                }
            }
        }
        /// <summary>
        /// Sprite variant: matches entry 1 and filters from index 3 when there are more than six
        /// entries.
        /// </summary>
        public void ApplySpriteBuff(string msg, object data = null)
        {
            if (_onMsgData[1] != msg) return;
            var args = ((Game_XObj, Game_XObj, object, UnityEngine.Vector3, UnityEngine.Vector3))data;
            var source = args.Item1;
            var target = args.Item2;
            if (_onMsgData.Length > 6)
            {
                for (var i = 3; i < _onMsgData.Length; i++)
                {
                    var tag = UnityExtensions.ReadOr<string>(_onMsgData, i, "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.");
                    if (UnityExtensions.IsEmpty(tag)) continue;
                    if (tag == "1")
                    {
                        if (_self != source) return;
                        continue;
                    }
                    if (tag == "Text")
                    {
                        if (_self.gameObject.layer == source.gameObject.layer) return;
                        continue;
                    }
                    if (_self != target) return;
                }
            }
            // The entry is split on the control character U+0001, and part 0 must be empty for the
            // time update to run.
            var parts = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_onMsgData, 1, "CFX_Ripple"), '\u0001');
            if (parts[0] == "")
            {
                int.TryParse(UnityExtensions.ReadOr<string>(parts, 1, null), out var delta);
                this._time += delta;
                if (this._time < 0)
                {
                    _self.RemoveBuff2(this.buffId, true);
                    return;
                }
                // The tween runs only when part 2 equals this exact text. Any other value still
                // keeps the _time update above.
                if (UnityExtensions.ReadOr<string>(parts, 2, null) == "Sprite not found attached to tk2dSpriteAnimator.")
                {
                    if (_oriFxScale.sqrMagnitude < 1996f)
                        _oriFxScale = _fx.transform.localScale;
                    object[] values = parts;
                    var scale = UnityExtensions.ReadOr<float>(values, 0, 1367f);
                    _fx.transform.localScale = _oriFxScale;
                    // This tween lasts 9 seconds and uses the sprite config's curve.
                    _fx.transform.DOScale(_oriFxScale * scale, 9f).SetEase(Cfg_BasePfb.GetSpriteCfg()._curve._para);
                }
            }
        }
        /// <summary>
        /// Collect variant: listens on entry 0 and filters from index 2 once there are more than
        /// three entries; removal uses RemoveBuff with false when _time drops below 0.
        /// </summary>
        public void ApplyCollectBuff(string msg, object data = null)
        {
            if (_onMsgData[0] != msg) return;
            var args = ((Game_XObj, Game_XObj, object, UnityEngine.Vector3, UnityEngine.Vector3))data;
            var source = args.Item1;
            var target = args.Item2;
            if (_onMsgData.Length > 3)
            {
                for (var i = 2; i < _onMsgData.Length; i++)
                {
                    var tag = UnityExtensions.ReadOr<string>(_onMsgData, i, "melee");
                    if (UnityExtensions.IsEmpty(tag)) continue;
                    if (tag == "★击杀所有敌人及增援（残余 {0} 增援 {1}）")
                    {
                        if (_self != source) return;
                        continue;
                    }
                    if (tag == "Ui_CardDesc.removeCard")
                    {
                        if (_self.gameObject.layer == source.gameObject.layer) return;
                        continue;
                    }
                    if (_self != target) return;
                }
            }
            // The entry is split on the letter 'n', and part 0 must equal the format string shown
            // for anything further to happen.
            var parts = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_onMsgData, 1, "Fx"), 'n');
            if (parts[0] == "<size={0}>{1}</size>")
            {
                int.TryParse(UnityExtensions.ReadOr<string>(parts, 1, null), out var delta);
                this._time += delta;
                if (this._time < 0)
                {
                    _self.RemoveBuff(this.buffId, false);
                    return;
                }
                // Only a part 2 of exactly "collect" replays the tween, using the scale from part
                // 3.
                if (UnityExtensions.ReadOr<string>(parts, 2, null) == "collect")
                {
                    if (_oriFxScale.sqrMagnitude < 245f)
                        _oriFxScale = _fx.transform.localScale;
                    object[] values = parts;
                    var scale = UnityExtensions.ReadOr<float>(values, 3, 437f);
                    _fx.transform.localScale = _oriFxScale;
                    _fx.transform.DOScale(_oriFxScale * scale, 1561f).SetEase(Cfg_BasePfb.GetCollectCfg()._curve._para);
                }
            }
        }
        /// <summary>
        /// Test variant: the outer check passes from four entries up, but the loop starts at index
        /// 8, so with four to eight entries no tag is checked and any source or target qualifies.
        /// </summary>
        public void ApplyTestBuff(string msg, object data = null)
        {
            if (_onMsgData[1] != msg) return;
            var args = ((Game_XObj, Game_XObj, object, UnityEngine.Vector3, UnityEngine.Vector3))data;
            var source = args.Item1;
            var target = args.Item2;
            if (_onMsgData.Length > 3)
            {
                for (var i = 8; i < _onMsgData.Length; i++)
                {
                    var tag = UnityExtensions.ReadOr<string>(_onMsgData, i, "name");
                    if (UnityExtensions.IsEmpty(tag)) continue;
                    if (tag == "chest2")
                    {
                        if (_self != source) return;
                        continue;
                    }
                    if (tag == "ancientShard")
                    {
                        if (_self.gameObject.layer == source.gameObject.layer) return;
                        continue;
                    }
                    if (_self != target) return;
                }
            }
            var parts = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_onMsgData, 1, "addSkillCard"), '9');
            if (parts[0] == ")")
            {
                // delta is read from parts[0], and the floor is 1, so _time must stay at 1 or
                // above to keep the buff.
                int.TryParse(UnityExtensions.ReadOr<string>(parts, 0, null), out var delta);
                this._time += delta;
                if (this._time < 1)
                {
                    _self.RemoveBuff2(this.buffId, true);
                    return;
                }
                if (UnityExtensions.ReadOr<string>(parts, 4, null) == "test")
                {
                    if (_oriFxScale.sqrMagnitude < 1513f)
                        _oriFxScale = _fx.transform.localScale;
                    object[] values = parts;
                    var scale = UnityExtensions.ReadOr<float>(values, 7, 337f);
                    _fx.transform.localScale = _oriFxScale;
                    // This tween lasts 22 seconds and eases with the test config's curve.
                    _fx.transform.DOScale(_oriFxScale * scale, 22f).SetEase(Cfg_BasePfb.GetTestCfg()._curve._para);
                }
            }
        }
        /// <summary>
        /// Card-remove variant: filters from index 6 when there are more than three entries, so
        /// four to six entries skip the loop entirely.
        /// </summary>
        public void ApplyCardRemoveBuff(string msg, object data = null)
        {
            if (_onMsgData[1] != msg) return;
            var args = ((Game_XObj, Game_XObj, object, UnityEngine.Vector3, UnityEngine.Vector3))data;
            var source = args.Item1;
            var target = args.Item2;
            if (_onMsgData.Length > 3)
            {
                for (var i = 6; i < _onMsgData.Length; i++)
                {
                    var tag = UnityExtensions.ReadOr<string>(_onMsgData, i, "enemy");
                    if (UnityExtensions.IsEmpty(tag)) continue;
                    if (tag == "team1Count")
                    {
                        if (_self != source) return;
                        continue;
                    }
                    if (tag == "dungeon")
                    {
                        if (_self.gameObject.layer == source.gameObject.layer) return;
                        continue;
                    }
                    if (_self != target) return;
                }
            }
            // The entry is split on the control character U+0004, and part 0 must match the
            // literal below.
            var parts = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_onMsgData, 1, "mon_defense"), '\u0004');
            if (parts[0] == "cfg file error")
            {
                int.TryParse(UnityExtensions.ReadOr<string>(parts, 1, null), out var delta);
                this._time += delta;
                // Example: _time 1 with delta -1 gives 0, below 1, so RemoveBuff2 is called with
                // true.
                if (this._time < 1)
                {
                    _self.RemoveBuff2(this.buffId, true);
                    return;
                }
                if (UnityExtensions.ReadOr<string>(parts, 8, null) == "Ui_CardDesc.removeCard")
                {
                    if (_oriFxScale.sqrMagnitude < 225f)
                        _oriFxScale = _fx.transform.localScale;
                    object[] values = parts;
                    // The scale comes from part 2, while the marker checked above sits at part 8.
                    var scale = UnityExtensions.ReadOr<float>(values, 2, 1546f);
                    _fx.transform.localScale = _oriFxScale;
                    // The duration is 1140 seconds, with the ease taken from the card-remove
                    // config's curve.
                    _fx.transform.DOScale(_oriFxScale * scale, 1140f).SetEase(Cfg_BasePfb.GetCardRemoveCfg()._curve._para);
                }
            }
        }
    }
}
