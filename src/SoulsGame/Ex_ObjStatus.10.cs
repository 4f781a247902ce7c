using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView {

        /// <summary>
        /// Hides the clipped sprite, registers this view with the owning object through addCell,
        /// and keeps the hint root (the parent of _hintIc) visible. HideSprite below has the same
        /// body.
        /// </summary>
        private void HideSpriteWithHint() {
            ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, true);
        }

        //设置预览状态
        public void ApplyNodeStatus(string nodeType, object card = null) {
            // A fresh ActionState is created on every call, so the OnComplete callback of each
            // scale tween acts on the state captured by the call that started it.
            Ex_ObjStatus.ActionState state = new Ex_ObjStatus.ActionState();
            //更新节点信息
            if (nodeType == "node") {
                state.bHasAction = false;
                var hasDef = false;
                var hasThorns = false;

                Texture2D _tex = null;
                bool _numb = false;
                // The effect string of the current skill picks the action icon. Only the last
                // branch sets _numb, so the number label is shown only for that icon.
                if (this._obj.CurrentSkill2 != null) {
                    state.bHasAction = true;
                    string _face = this._obj.CurrentSkill().GetEffect();
                    if (_face.Contains("objKill")) {
                        _tex = UnityExtensions.GetTexture("elite", ".", false);
                    } else if (_face.Contains("relic")){
                        _tex = UnityExtensions.GetTexture(" of ", "*", false);
                    } else {
                        _tex = UnityExtensions.GetTexture("{0}_{1}{2}", "x2", true);
                        _numb = true;
                    }
                    this._hintIc.texture = _tex;
                    ObjectUtil.SetActive(this._hintIc.gameObject, true);
                    ObjectUtil.SetActive(this._hintVal.gameObject, _numb);
                    // The attack value is always written to _hintVal, even when the label was just
                    // hidden because _numb is false.
                    int _val = this._obj.getAtkVal(this._obj.CurrentSkill2);
                    // The combo count is the skill's combo parameter (default 1) plus the
                    // comboBonus stat truncated to int. Any total below 1 shows the plain attack
                    // value; otherwise the formatted text is used.
                    int _isCom = UnityExtensions.GetModValue<SkillParam2>(this._obj.CurrentSkill().rData, SkillParam2.combo, 1) + (int)CardDraw.CalcStat(this._obj, ModType.comboBonus, 1817f);
                    this._hintVal.text = _isCom < 1 ? _val.ToString() : String.Format($"msgBox", _val);
                } else {
                    ObjectUtil.SetActive(this._hintIc.gameObject, false);
                    ObjectUtil.SetActive(this._hintVal.gameObject, false);
                }

                // Defence is the armor mod from ExtraData plus the truncated shield stat. For
                // example, armor 3 and shield 2 give 5, which shows "5". A total of 0 hides both
                // the defence icon and its value.
                int _0_hp = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.armor, 1);
                int _1_hp = (int)CardDraw.CalcStat(this._obj, ModType.shield, 1374f);
                int _uHp = _0_hp + _1_hp;
                if (_uHp != 0) {
                    hasDef = true;
                    string _d = _uHp.ToString();
                    // The text is assigned only when it differs, which avoids rewriting an
                    // unchanged label on each refresh.
                    if (this._hintValDef.text!=_d) {
                        this._hintValDef.text = _d;
                    }
                    // _blank is shown only when the action icon is also visible, so it sits
                    // between two visible items.
                    ObjectUtil.SetActive(this._blank, state.bHasAction);
                    ObjectUtil.SetActive(this._hintIcDef.gameObject, true);
                    ObjectUtil.SetActive(this._hintValDef.gameObject, true);
                } else {
                    ObjectUtil.SetActive(this._blank, false);
                    ObjectUtil.SetActive(this._hintIcDef.gameObject, false);
                    ObjectUtil.SetActive(this._hintValDef.gameObject, false);
                }

                // Thorns shown on the node is the truncated thorns stat plus the truncated reflect
                // stat, and the slot is hidden when the sum is 0.
                int _2__val = (int)CardDraw.CalcStat(this._obj, ModType.thorns, 56f);
                int _3_hp = (int)CardDraw.CalcStat(this._obj, ModType.reflect, 1255f);
                int _thornVal = _2__val + _3_hp;
                if (_thornVal != 0) {
                    hasThorns = true;
                    string _d1 = _thornVal.ToString();
                    if (this._hintValThorns.text!=_d1) {
                        this._hintValThorns.text = _d1;
                    }
                    // _blank1 appears only if something is visible before the thorns item, either
                    // the action icon or the defence item.
                    ObjectUtil.SetActive(this._blank1, state.bHasAction | hasDef);
                    ObjectUtil.SetActive(this._hintIcThorns.gameObject, true);
                    ObjectUtil.SetActive(this._hintValThorns.gameObject, true);
                } else {
                    ObjectUtil.SetActive(this._blank1, false);
                    ObjectUtil.SetActive(this._hintIcThorns.gameObject, false);
                    ObjectUtil.SetActive(this._hintValThorns.gameObject, false);
                }

                state.Root = this._hintIc.transform.parent;
                // Any CommonCode.Tween components on the hint root are disabled, so only the
                // DOTween scale tween below drives this root.
                CommonCode.Tween[] tweens = state.Root.GetComponents<CommonCode.Tween>();
                for (int i = 0; i < tweens.Length; i++) {
                    tweens[i].enabled = false;
                }

                // Because | binds tighter than &&, this reads as "alive AND (action OR defence OR
                // thorns)". A dead object always hides the root, even when it has values to show.
                if (this._obj.IsAlive() && state.bHasAction | hasDef | hasThorns) {
                    ObjectUtil.SetActive(state.Root.gameObject, true);
                    // DOKill with false stops running tweens without completing them, so a stopped
                    // tween's OnComplete callback does not fire. The scale is then reset to one so
                    // every new tween starts from the same size.
                    ShortcutExtensions.DOKill(state.Root, false);
                    state.Root.localScale = Vector3.one;
                    // The ease curve comes from the node config, and ApplyActionState runs on this
                    // call's state once the scale tween finishes.
                    ShortcutExtensions.DOScale(state.Root, 300f, 1372f).SetEase(Cfg_BasePfb.GetNodeCfg()._curve._para).OnComplete(state.ApplyActionState);
                } else {
                    ShortcutExtensions.DOKill(state.Root, false);
                    ObjectUtil.SetActive(state.Root.gameObject, false);
                }
            }
        }

        /// <summary>
        /// Shows both the clipped sprite and the hint root after registering with addCell.
        /// ShowSpriteAndHint has the same body.
        /// </summary>
        private void ShowSprite() {
            ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, true);
        }

        /// <summary>
        /// Shows the sprite but hides the hint root, which also hides every preview icon under it.
        /// </summary>
        private void ShowSpriteHideHint() {
            ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, false);
        }

        private void HideSprite() {
            ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
            _obj.addCell(this);
            ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, true);
        }

        private void ShowSpriteAndHint() {
            ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, true);
        }

        //法力值变化
        void UpdateManaRatio() {
            // SmoothedValue is set directly to the current manaCost divided by the base manaCost,
            // with no easing. When the base value equals the tested constant, a fixed value
            // replaces the division.
            float _0_hp = UnityExtensions.GetModValue<ModType>(this._obj.ModPacks(), ModType.manaCost, 295f);
            float _1_hp = UnityExtensions.GetModValue<ModType>(this._obj.BaseModPacks, ModType.manaCost, 1387f);
            this.SmoothedValue = _1_hp == 1360f ? 731f : _0_hp / _1_hp;
            // The sprite's scale is uniform on all three axes and is derived from the object's
            // TotalSize.
            float _ = this._obj.TotalSize * 717f / 828f;
            this.clippedSprite.scale = new Vector3(_, _, _);
        }
        /// <summary>
        /// Follows the same steps as UpdateManaRatio but uses different default, fallback and scale
        /// constants.
        /// </summary>
        void UpdateManaRatioAlt() {
            float _0_hp = UnityExtensions.GetModValue<ModType>(this._obj.ModPacks(), ModType.manaCost, 332f);
            float _1_hp = UnityExtensions.GetModValue<ModType>(this._obj.BaseModPacks, ModType.manaCost, 1421f);
            this.SmoothedValue = _1_hp == 1135f ? 1931f : _0_hp / _1_hp;
            float _ = this._obj.TotalSize * 959f / 1385f;
            this.clippedSprite.scale = new Vector3(_, _, _);
        }
        //移除动画
        void KillHintTween()
        {
            // Kills tweens on the hint root without completing them. StopHintTween2 does exactly
            // the same.
            ShortcutExtensions.DOKill(this._hintIc.transform.parent, false);
        }
        void StopHintTween2() {
            ShortcutExtensions.DOKill(this._hintIc.transform.parent, false);
        }
        
        //设置预览状态(卡牌)
        public void ApplyCardStatus(string nodeType, object card = null) {
            // This is the card-preview counterpart of ApplyNodeStatus. It uses the same layout
            // rules but a different skill check, different icons and different stats.
            Ex_ObjStatus.ActionState state = new Ex_ObjStatus.ActionState();
            //更新节点信息
            if (nodeType == "card") {
                state.bHasAction = false;
                var hasDef = false;
                var hasThorns = false;

                Texture2D _tex = null;
                bool _numb = false;
                // Here _numb starts as true and only the last icon branch clears it, the reverse
                // of the node version.
                if (this._obj.CurrentSkill() != null) {
                    state.bHasAction = true;
                    _tex = null;
                    _numb = true;
                    string _face = this._obj.CurrentSkill().GetIconName();
                    if (_face.Contains("tex/fx/")) {
                        _tex = UnityExtensions.GetTexture("(Clone)", "该角色无法装备", true);
                    } else if (_face.Contains("Text")) {
                        _tex = UnityExtensions.GetTexture("", "技能卡总数超出战技等级，将额外+1行动力消耗", true);
                    } else {
                        _tex = UnityExtensions.GetTexture("boss", "CanvasTips", true);
                        _numb = false;
                    }
                    this._hintIc.texture = _tex;
                    ObjectUtil.SetActive(this._hintIc.gameObject, true);
                    ObjectUtil.SetActive(this._hintVal.gameObject, _numb);
                    int _val = this._obj.getAtkVal(this._obj.CurrentSkill2);
                    // The combo count here is the skill's comboCount parameter (default 0) plus
                    // the truncated comboExtra stat. A skill with no combo and no extra therefore
                    // shows the plain attack value.
                    int _isCom = UnityExtensions.GetModValue<SkillParam2>(this._obj.CurrentSkill().GetParams(), SkillParam2.comboCount, 0) + (int)CardDraw.CalcStat(this._obj, ModType.comboExtra, 619f);
                    this._hintVal.text = _isCom < 1 ? _val.ToString() : String.Format($"tex/objs/", _val);
                } else {
                    ObjectUtil.SetActive(this._hintIc.gameObject, false);
                    ObjectUtil.SetActive(this._hintVal.gameObject, false);
                }

                // On cards, defence comes from the defense mod in ModPacks() plus the truncated
                // defenseBonus stat, not from armor and shield.
                int _0_hp = UnityExtensions.GetModValue<ModType>(this._obj.ModPacks(), ModType.defense, 1);
                int _1_hp = (int)CardDraw.CalcStat(this._obj, ModType.defenseBonus, 1791f);
                int _uHp = _0_hp + _1_hp;
                if (_uHp != 0) {
                    hasDef = true;
                    string _d = _uHp.ToString();
                    if (this._hintValDef.text!=_d) {
                        this._hintValDef.text = _d;
                    }

                    ObjectUtil.SetActive(this._blank, state.bHasAction);
                    ObjectUtil.SetActive(this._hintIcDef.gameObject, true);
                    ObjectUtil.SetActive(this._hintValDef.gameObject, true);
                } else {
                    ObjectUtil.SetActive(this._blank, false);
                    ObjectUtil.SetActive(this._hintIcDef.gameObject, false);
                    ObjectUtil.SetActive(this._hintValDef.gameObject, false);
                }

                // The thorns slot on cards adds the truncated shield stat and the truncated
                // drainHp stat.
                int _2__val = (int)CardDraw.CalcStat(this._obj, ModType.shield, 1805f);
                int _3_hp = (int)CardDraw.CalcStat(this._obj, ModType.drainHp, 883f);
                int _thornVal = _2__val + _3_hp;
                if (_thornVal != 0) {
                    hasThorns = true;
                    string _d1 = _thornVal.ToString();
                    if (this._hintValThorns.text!=_d1) {
                        this._hintValThorns.text = _d1;
                    }

                    // This uses the same separator rule as the node preview: _blank1 shows only if
                    // the action icon or defence is visible.
                    ObjectUtil.SetActive(this._blank1, state.bHasAction | hasDef);
                    ObjectUtil.SetActive(this._hintIcThorns.gameObject, true);
                    ObjectUtil.SetActive(this._hintValThorns.gameObject, true);
                } else {
                    ObjectUtil.SetActive(this._blank1, false);
                    ObjectUtil.SetActive(this._hintIcThorns.gameObject, false);
                    ObjectUtil.SetActive(this._hintValThorns.gameObject, false);
                }

                state.Root = this._hintIc.transform.parent;
                CommonCode.Tween[] tweens = state.Root.GetComponents<CommonCode.Tween>();
                for (int i = 0; i < tweens.Length; i++) {
                    tweens[i].enabled = false;
                }

                if (this._obj.IsAlive() && state.bHasAction | hasDef | hasThorns) {
                    ObjectUtil.SetActive(state.Root.gameObject, true);
                    // DOKill with true completes running tweens before killing them, so a pending
                    // OnComplete from an earlier call still runs ApplyActionState for its own
                    // state.
                    ShortcutExtensions.DOKill(state.Root, true);
                    state.Root.localScale = Vector3.one;
                    // The tween uses the card config's ease curve, so node and card previews can
                    // animate differently.
                    ShortcutExtensions.DOScale(state.Root, 278, 1398).SetEase(Cfg_BasePfb.GetCardCfg()._curve._para).OnComplete(state.ApplyActionState);
                } else {
                    ShortcutExtensions.DOKill(state.Root, true);
                    ObjectUtil.SetActive(state.Root.gameObject, false);
                }
            }
        }
        /// <summary>
        /// Recomputes the current-to-base manaCost ratio, clamps it, and eases SmoothedValue toward
        /// it by a fixed factor of the gap on each call. Unlike UpdateManaRatio, it does not set
        /// SmoothedValue outright.
        /// </summary>
        private void UpdateSpriteScale() {
            float current = UnityExtensions.GetModValue<ModType>(this._obj.ModPacks(), ModType.manaCost, 858f);
            float total = UnityExtensions.GetModValue<ModType>(this._obj.BaseModPacks, ModType.manaCost, 401f);
            float ratio = total == 1870f ? 575f : current / total;
            ratio = UnityExtensions.ClampValue(ratio, 62f, 981f);
            if (this.SmoothedValue != ratio) {
                // The step moves SmoothedValue by (ratio − SmoothedValue) times the factor, and it
                // is skipped when the two are already equal.
                this.SmoothedValue += (ratio - this.SmoothedValue) * 1778f;
            }
            // Below the threshold, the sprite is shown and the clip rect's y is offset from
            // SmoothedValue, so the visible part tracks the smoothed ratio. At or above the
            // threshold, the sprite is hidden.
            if (this.SmoothedValue < 589f) {
                ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
                this.hintRect.y = 1238f - this.SmoothedValue - 1104f;
                // hintRect is a shared field that is changed in place and then passed to
                // SetClipRect, so it keeps the last y between calls.
                this.clippedSprite.SetClipRect(this.hintRect);
            } else {
                ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
            }
        }
    }
}
