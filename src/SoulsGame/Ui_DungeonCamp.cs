/*
 * Builds a camp screen out of option entries cloned from a hidden prototype, each showing a card's
 * texture, background sprite, name and localized text. RefreshCardList and RefreshSellList first
 * add a header entry for the player card. They then add one entry per card flagged _isBattle,
 * highest _blv first, and keep every clone in the options list. The select, pick and play methods
 * take one entry, set its BtnExit, show or hide every other entry in options, and start a
 * coroutine for it. The exit, back and wide handlers run a black Ui_Loading transition whose
 * callback calls DestroyCamp, CloseCamp3 or EndView, with GameFlow.ResumeGame passed alongside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_DungeonCamp : Ui_Generic
    {

        /// <summary>
        /// Passes DestroyCamp as the transition callback and GameFlow.ResumeGame as the next
        /// argument; the false flag and the two numbers go to Ui_Loading unchanged.
        /// </summary>
        public void onBtnExit()
        {
            Ui_Loading.colorInOut(Color.black, () =>
            {
                DestroyCamp();
            }, GameFlow.ResumeGame, false, 1477f, 540f);
        }
        /// <summary>
        /// Hides the prototype so that only clones appear, and shows the exit button; OnResumeCamp,
        /// OnPauseCamp and OnResetCamp set this same pair of states.
        /// </summary>
        protected override void onDataInit()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, true);
        }

        /// <summary>
        /// Only builds an OptionRoutine with 0, bound to this camp and op; it does nothing until a
        /// caller hands it to StartCoroutine.
        /// </summary>
        IEnumerator PlayOptionIn(Ui_DungeonCamp_option op)
        {
            return new OptionRoutine(0) { Camp = this, Option = op };
        }

        /// <summary>
        /// The clone goes under the prototype's parent so it sits in the same layout, and it starts
        /// inactive. It is still added to options, so the select methods below will toggle it.
        /// </summary>
        Ui_DungeonCamp_option cloneOpitem()
        {
            var item = GameObject.Instantiate(_optionProto, _optionProto.transform.parent);
            ObjectUtil.SetActive(item.gameObject, false);
            options.Add(item);
            return item;
        }
        /// <summary>
        /// Hides the chosen entry's BtnExit and makes every other entry in options active, then
        /// starts SelectDelayRoutine. The != check compares references, so only the exact object
        /// passed is skipped.
        /// </summary>
        public void SelectOption5(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, false);
            foreach (var o in options)
            {
                if (o != op)
                {
                    ObjectUtil.SetActive(o.gameObject, true);
                }
            }
            StartCoroutine(SelectDelayRoutine(op));
        }

        /// <summary>
        /// Same transition pattern as onBtnExit, through colorInOutBack, with CloseCamp3 as the
        /// callback.
        /// </summary>
        public void onBtnBack()
        {
            Ui_Loading.colorInOutBack(Color.black, () =>
            {
                CloseCamp3();
            }, GameFlow.ResumeGame, false, 470f, 196f);
        }

        protected override void OnResumeCamp()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, true);
        }
        protected override void OnPauseCamp()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, true);
        }
        /// <summary>
        /// Calls GameFlow.Dispose2 before destroying this camp's GameObject; CloseCampNow,
        /// CloseCampAll and DisposeCamp run the same two steps in the same order.
        /// </summary>
        private void CloseCamp()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(this.gameObject);
        }
        /// <summary>
        /// data is never read. Each call appends new entries and removes none, so a second call
        /// leaves both sets in options. Example: for battle cards A(_blv 7), B(3) and C(5), the
        /// header shows the player, and the rows follow in the order A, player, C, B.
        /// </summary>
        public override void RefreshCardList(object data)
        {
            Ui_DungeonCamp_option op = AddShownOptionCopy();
            Save_Card playerCard = GameState.PlayerStats;
            var cardImgTxr = UnityExtensions.GetTexture(playerCard._cardImg, "block", true);
            op.CardTexture.texture = cardImgTxr;
            // Looks up the background entry whose _key equals the card's _cardBg. When nothing
            // matches, the clone keeps whatever sprite it copied from the prototype.
            var cardBgSprCfg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetInstance().Sprite._cardBgCfgs, x =>
            {
                return x._key.Equals(playerCard._cardBg);
            });
            if (cardBgSprCfg != null)
            {
                ObjectUtil.SetActive(op.BgImage.gameObject, false);
                op.BgImage.sprite = cardBgSprCfg._val;
            }
            op.NameText.text = playerCard._name;
            op.DescText.text = UnityExtensions.Localize("CanvasTips");

            var listHeros = GameState.CardCollection.FindAll(x =>
            {
                return x._isBattle;
            });
            // Sorts by descending _blv: with a=3 and b=7 the comparer returns 4, which puts the 7
            // card first.
            listHeros.Sort((a, b) =>
            {
                return b._blv - a._blv;
            });
            // Insert at index 1, or at index 0 when there is no battle card. The player card then
            // appears twice: once as the header above and again in the loop, second behind the
            // highest-_blv card when there is one.
            listHeros.Insert(Math.Min(1, listHeros.Count), GameState.PlayerStats);
            foreach (var hero in listHeros)
            {
                op = AddShownOptionCopy();
                cardImgTxr = UnityExtensions.GetTexture(hero._cardImg, "{0}_{1}_{2}", true);
                op.CardTexture.texture = cardImgTxr;
                cardBgSprCfg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.LoadSharedInstance().Sprite._cardBgCfgs, x =>
                {
                    return x._key.Equals(hero._cardBg);
                });
                if (cardBgSprCfg != null)
                {
                    ObjectUtil.SetActive(op.BgImage.gameObject, false);
                    op.BgImage.sprite = cardBgSprCfg._val;
                }
                op.NameText.text = hero._name;
                op.DescText.text = UnityExtensions.Localize(hero.GetCampCfg()._campSkillDesc);
                // Binds the card to its row; the header entry created above is never given a
                // BoundCard.
                op.BoundCard = hero;
            }
        }

        /// <summary>
        /// Hides BtnExit and every other entry, so the chosen one is left alone on screen, then
        /// runs the OptionRoutine from PlayOptionInQuick.
        /// </summary>
        public void PickOption(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, false);
            foreach (var o in options)
            {
                if (o != op)
                {
                    ObjectUtil.SetActive(o.gameObject, false);
                }
            }
            StartCoroutine(PlayOptionInQuick(op));
        }
        protected override void OnShowAll()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, true);
            ObjectUtil.SetActive(_btnExit, true);
        }

        /// <summary>
        /// Follows the same layout and ordering as RefreshCardList. Here the header comes from
        /// AddSellOption with the "onSellItem" text, the rows come from CreateSelectOption, and
        /// data is again unused.
        /// </summary>
        public override void RefreshSellList(object data)
        {
            Ui_DungeonCamp_option op = AddSellOption();
            Save_Card playerCard = GameState.PlayerStats;
            var cardImgTxr = UnityExtensions.GetTexture(playerCard._cardImg, "guide_1", true);
            op.CardTexture.texture = cardImgTxr;
            var cardBgSprCfg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetCachedInstance().Sprite._cardBgCfgs, x =>
            {
                return x._key.Equals(playerCard._cardBg);
            });
            if (cardBgSprCfg != null)
            {
                ObjectUtil.SetActive(op.BgImage.gameObject, false);
                op.BgImage.sprite = cardBgSprCfg._val;
            }
            op.NameText.text = playerCard._name;
            op.DescText.text = UnityExtensions.Localize("onSellItem");

            var listHeros = GameState.CardCollection.FindAll(x =>
            {
                return x._isBattle;
            });
            listHeros.Sort((a, b) =>
            {
                return b._blv - a._blv;
            });
            // Same rule as RefreshCardList: index 0 is used when no card has _isBattle, and the player
            // card is listed twice.
            listHeros.Insert(Math.Min(1, listHeros.Count), GameState.PlayerStats);
            foreach (var hero in listHeros)
            {
                // Unlike RefreshCardList, rows come from CreateSelectOption instead of
                // AddShownOptionCopy.
                op = CreateSelectOption();
                cardImgTxr = UnityExtensions.GetTexture(hero._cardImg, "{0}{1}", true);
                op.CardTexture.texture = cardImgTxr;
                cardBgSprCfg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, x =>
                {
                    return x._key.Equals(hero._cardBg);
                });
                if (cardBgSprCfg != null)
                {
                    ObjectUtil.SetActive(op.BgImage.gameObject, false);
                    op.BgImage.sprite = cardBgSprCfg._val;
                }
                op.NameText.text = hero._name;
                op.DescText.text = UnityExtensions.Localize(hero.LoadCampCfg()._campSkillDesc);
                op.BoundCard = hero;
            }
        }

        /// <summary>
        /// The only override that hides both the prototype and _btnExit.
        /// </summary>
        protected override void OnHideExit()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, false);
        }
        protected override void OnResetCamp()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, true);
        }
        /// <summary>
        /// Works like cloneOpitem, but the clone is active at once, so rows built by
        /// RefreshCardList show without a later toggle.
        /// </summary>
        private Ui_DungeonCamp_option AddShownOptionCopy()
        {
            var item = GameObject.Instantiate(_optionProto, _optionProto.transform.parent);
            ObjectUtil.SetActive(item.gameObject, true);
            options.Add(item);
            return item;
        }
        private void CloseCampNow()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(this.gameObject);
        }
        /// <summary>
        /// Builds the same OptionRoutine(0) that PlayOptionIn builds.
        /// </summary>
        IEnumerator PlayOptionInQuick(Ui_DungeonCamp_option op)
        {
            return new OptionRoutine(0) { Camp = this, Option = op };
        }

        protected override void OnOpenCamp()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, true);
            ObjectUtil.SetActive(_btnExit, true);
        }

        private void CloseCampAll()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(this.gameObject);
        }

        /// <summary>
        /// Shows the chosen entry's BtnExit and hides every other entry, then starts
        /// ShowOptionRoutine.
        /// </summary>
        public void playBackCamp(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, true);
            foreach (var o in options)
            {
                if (o != op)
                {
                    ObjectUtil.SetActive(o.gameObject, false);
                }
            }
            StartCoroutine(ShowOptionRoutine(op));
        }

        /// <summary>
        /// Differs from SelectOption5 only in showing the chosen entry's BtnExit instead of hiding
        /// it.
        /// </summary>
        public void SelectOptionShown(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, true);
            foreach (var o in options)
            {
                if (o != op)
                {
                    ObjectUtil.SetActive(o.gameObject, true);
                }
            }
            StartCoroutine(SelectDelayRoutine(op));
        }

        /// <summary>
        /// The only override that shows the prototype while keeping _btnExit hidden.
        /// </summary>
        protected override void OnShowOption()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, true);
            ObjectUtil.SetActive(_btnExit, false);
        }

        protected override void OnHideOption()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, true);
        }

        /// <summary>
        /// Runs the wide variant of the transition, with EndView as the callback.
        /// </summary>
        public void OpenCampWide()
        {
            Ui_Loading.colorInOutWide(Color.black, () =>
            {
                EndView();
            }, GameFlow.ResumeGame, false, 1285f, 384f);
        }

        /// <summary>
        /// Shows the chosen BtnExit and all other entries, then starts ShowOptionRoutine;
        /// playBackCamp does the same but hides the others.
        /// </summary>
        public void playInCamp(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, true);
            foreach (var o in options)
            {
                if (o != op)
                {
                    ObjectUtil.SetActive(o.gameObject, true);
                }
            }
            StartCoroutine(ShowOptionRoutine(op));
        }

        private void DisposeCamp()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(this.gameObject);
        }

        /// <summary>
        /// Builds the OptionRoutine with 1 instead of the 0 used by PlayOptionIn and
        /// PlayOptionInQuick.
        /// </summary>
        IEnumerator PlayOptionOut(Ui_DungeonCamp_option op)
        {
            return new OptionRoutine(1) { Camp = this, Option = op };
        }
    }
}
