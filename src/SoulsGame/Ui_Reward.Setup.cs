/*
 * Builds a reward popup that lists card and item entries as slots cloned from hidden prototypes
 * under a frame that scales in on setup. OnSetupBase runs the opening tween, SetData2 turns each
 * tuple entry into one filled slot, and the close methods refuse to act while that frame tween is
 * still running. A shared spawnCount, raised by the create helpers, caps how many entries SetData2
 * will accept.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_Reward : Ui_Generic
    {
        /// <summary>
        /// Prototypes are hidden so only clones show. The frame starts at half scale and grows back
        /// to its saved scale over 0.382s with an overshooting ease. For example, a frame at scale
        /// 1 goes from 0.5 past 1 and settles at 1. The title's parent stays hidden until that
        /// tween completes and is then restored to its saved scale.
        /// </summary>
        protected override void OnSetupBase()
        {
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
            var oriPartScale = _frame.localScale;

            var oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
            _frame.localScale = new Vector3(0.5f, 0.5f, 0.5f);

            _frame.DOScale(oriPartScale, 0.382f).SetEase(Ease.OutBack).OnComplete(() => {
                _title.transform.parent.localScale = oriTitleScale;
                _title.transform.parent.gameObject.SetActive(true);
            });
        }

        /// <summary>
        /// Counts toward spawnCount and parents the clone under _frame so it joins the frame's
        /// layout and scaling; the clone is shown at once.
        /// </summary>
        private Ui_Reward_CardSlot CreateActiveCardSlot()
        {
            spawnCount++;
            var slot = Instantiate(_cardSlotProto, _frame);

            ObjectUtil.SetActive(slot.gameObject, true);
            return slot;
        }

        /// <summary>
        /// Same as CreateActiveCardSlot, but the clone is left inactive for the caller to reveal
        /// later.
        /// </summary>
        private Ui_Reward_CardSlot CreateCardSlotCopy()
        {
            spawnCount++;
            var slot = Instantiate(_cardSlotProto, _frame);

            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        /// <summary>
        /// Only two tuple shapes are handled, (Save_Card, hidden) and (itemKey, count, hidden); any
        /// other object does nothing. Once spawnCount reaches 26, every later call returns before a
        /// slot is made.
        /// </summary>
        public void SetData2(object config)
        {
            if (spawnCount >= 26)
                return;
            switch (config)
            {
                case ValueTuple<Save_Card, bool> cardEntry:
                    {
                        var card = cardEntry.Item1;
                        var hidden = cardEntry.Item2;
                        var slot = SpawnCardSlot();

                        // Skill cards load their art from a different texture folder than other
                        // cards.
                        slot.CardImage.texture = card.rIsSkillCard ? UnityExtensions.GetTexture(card._cardImg, "Enemy", false) : UnityExtensions.GetTexture(card._cardImg, "tex/ui/", false);

                        var bg = UnityExtensions.FindFirst<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, (KeyValSpr pair) => pair._key == card._cardBg);
                        // With no matching background key, the slot keeps whatever background the
                        // prototype had.
                        if (bg != null)
                        {
                            ObjectUtil.SetActive(slot.CardBackground.gameObject, true);
                            slot.CardBackground.sprite = bg._val;
                        }

                        slot.CardName.text = card.rName;

                        // The hidden flag hides only the card's content, so the slot still takes
                        // its place in the frame.
                        ObjectUtil.SetActive(slot.CardRoot, !hidden);

                        return;
                    }
                case ValueTuple<string, int, bool> itemEntry:
                    {
                        var slot = SpawnItemSlot();
                        var iconName = itemEntry.Item1;
                        var count = itemEntry.Item2;
                        var hidden = itemEntry.Item3;

                        // Plain item names go through the item config; encoded keys are parsed
                        // instead.
                        if (!CardDraw.IsItemKey(iconName))
                        {
                            var cfg = Cfg_Item.Inst.FindItem(iconName);

                            // Relics show a fixed label instead of their configured name.
                            slot.NameText.text = !cfg.rIsRelic ? cfg.rName : "clear";

                            slot.Icon.texture = UnityExtensions.GetTexture(cfg._icon, "Ⅱ", true);
                            // The number shows only when count is above 1; counts of 0 or 1 show
                            // fixed text instead, so 3 shows "3".
                            slot.CountText.text = count <= 1 ? "icon" : count.ToString();

                            ObjectUtil.SetActive(slot.ItemRoot, !hidden);

                            if (cfg.rIsRelic)
                            {
                                var enchantmentDic = Cfg_BasePfb.Inst._color._enchant;

                                var mat = UnityExtensions.FindKeyVal<Material>(enchantmentDic, "x{0}", null);
                                slot.Icon.material = mat;
                                return;
                            }
                        }
                        else
                        {
                            // Parsing yields the base config, an optional object config, and an
                            // optional override text.
                            var (cfg, spdCount, objCfg, txt, nine) = CardDraw.ParseItemKey(iconName);

                            slot.NameText.text = cfg.rName;

                            if (objCfg != null)
                            {
                                slot.NameText.text += "unlock" + objCfg.rName;
                            }

                            if (UnityExtensions.HasText(txt))
                            {
                                // Override text replaces the whole name, including any suffix
                                // added just above, so this step must stay last.
                                slot.NameText.text = txt;
                            }

                            slot.Icon.texture = UnityExtensions.GetTexture(cfg._icon, "{0}_{1}:{2}", false);
                            slot.CountText.text = count <= 1 ? "magic_cleave" : count.ToString();

                            ObjectUtil.SetActive(slot.ItemRoot, !hidden);

                            if (objCfg != null)
                            {
                                var enchantmentDic = Cfg_BasePfb.Inst._color._enchant;

                                var mat = UnityExtensions.FindKeyVal<Material>(enchantmentDic, objCfg._color, null);
                                slot.Icon.material = mat;
                            }
                        }
                        return;
                    }
            }
        }

        private Ui_Reward_ItemSlot CreateItemSlot2()
        {
            spawnCount++;
            var slot = Instantiate(_itemSlotProto, _frame);

            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        public void Dismiss2()
        {
            // DOTween's second argument set to false counts paused tweens as well, so the popup
            // can't hide until the opening scale tween is gone; passing true to DOKill jumps any
            // title tween to its end before killing it.
            if (DOTween.IsTweening(_frame, false))
                return;
            _title.transform.parent.DOKill(true);
            base.Hide();
        }

        public void FadeOut()
        {
            // Here only a tween that is actually playing blocks hiding, and the title tween is
            // stopped where it is, not completed.
            if (DOTween.IsTweening(_frame, true))
                return;
            _title.transform.parent.DOKill(false);
            base.Hide();
        }

        public override void Close()
        {
            if (DOTween.IsTweening(_frame, false))
                return;
            _title.transform.parent.DOKill(true);
            base.Close();
        }

        public void CollapseInstant()
        {
            if (DOTween.IsTweening(_frame, false))
                return;
            // Closes like Close, but leaves any title tween wherever it stopped rather than
            // finishing it.
            _title.transform.parent.DOKill(false);
            base.Close();
        }

        /// <summary>
        /// All three setters below write to the same title label, so the last call wins.
        /// </summary>
        public void SetTitle7(string title)
        {
            _title.text = title;
        }

        public void SetSubtitle2(string val)
        {
            _title.text = val;
        }

        public void SetCaption(string val)
        {
            _title.text = val;
        }
    }
}
