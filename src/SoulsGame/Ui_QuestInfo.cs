/*
 * Shows the end-of-quest summary screen. init plays the quest-end music and names the quest, and
 * ui_onFadeEnd starts a coroutine that fills in the summary rows one by one from the quest
 * counters in GameState: monsters, elites and bosses killed, gold and souls gained, and units
 * lost. A touch on the screen sets _isEnter, which makes the coroutine skip its waits and row
 * sounds and fill in the remaining rows at once. After the rows, the coroutine grants the quest's
 * listed rewards, saves the game and shows the return button, whose handler fades to black, clears
 * the room and enters the town.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    public class Ui_QuestInfo : Ui_Generic {

        #region serialized fields

        /// <summary>
        /// Each of these row objects is looked up by child name, as an "icon" raw image and a
        /// "count" text.
        /// </summary>
        [SerializeField]
        private Text _questName;
        [SerializeField]
        private GameObject _killMon;
        [SerializeField]
        private GameObject _killElite;
        [SerializeField]
        private GameObject _killBoss;
        [SerializeField]
        private GameObject _getGold;
        [SerializeField]
        private GameObject _getSoul;
        [SerializeField]
        private GameObject _deadUnit;
        [SerializeField]
        private GameObject _btnReturn;

        /// <summary>
        /// Clips played when a row finishes counting; all three kill rows share _sndKill, and the
        /// units-lost row plays none.
        /// </summary>
        [SerializeField]
        [Header("-------------")]
        private CommonCode.RefAudioClip _sndKill;
        [SerializeField]
        private CommonCode.RefAudioClip _sndGold;
        [SerializeField]
        private CommonCode.RefAudioClip _sndSoul;

        #endregion


        #region UnityEvent method

        /// <summary>
        /// The return button stays hidden until showRewardCoroutine has granted rewards and saved
        /// the game, so the player cannot leave before the save.
        /// </summary>
        protected override void OnSetupBase() {
            ObjectUtil.SetActive(_btnReturn, false);
        }

        #endregion


        #region other

        /// <summary>
        /// Set by a screen touch and never cleared here. Once it is true, every later step of the
        /// reveal runs without yielding or playing row sounds.
        /// </summary>
        private bool _isEnter;

        public override void init(object obj) {
            CommonCode.SoundManager.inst.PlayBgmGroup("questEnd", FadeMode.Fade);

            var quest = GameState.CurrentQuest;
            _questName.text = UnityExtensions.Localize(quest._name);
        }

        public void ui_onFadeEnd() {
            StartCoroutine(showRewardCoroutine());
        }

        /// <summary>
        /// Rows are revealed in a fixed order, each followed by a half-second pause unless skipped.
        /// A row whose count is zero just shows x0 and leaves its icon untouched.
        /// </summary>
        private IEnumerator showRewardCoroutine() {
            int killNum = 0;
            // The kill counter is a dictionary keyed by kind. Entries named boss and elite are
            // left out of this sum, and a null dictionary leaves the sum at 0.
            var killDic = GameState.GetQuestCounter("kill");
            if (killDic != null) {
                foreach (var kv in killDic) {
                    if (kv.Key != "boss" && kv.Key != "elite") {
                        killNum += (int)kv.Value;
                    }
                }
            }
            int killElite = GameState.GetQuestCounter("kill", "elite");
            int killBoss = GameState.GetQuestCounter("kill", "boss");
            int killMon = killNum - killElite - killBoss;
            int gold = GameState.GetQuestCounter("getItem", "gold");
            int soul = 0;
            var getItemDic = GameState.GetQuestCounter("getItem");
            if (getItemDic != null) {
                foreach (var kv in getItemDic) {
                    // Any getItem key containing "soul" adds to the soul total, so several soul
                    // item kinds add up into one row.
                    if (kv.Key.Contains("soul")) {
                        soul += (int)kv.Value;
                    }
                }                
            }
            int kia = GameState.GetQuestCounter("kia", "any");
                        

            if (killMon > 0) {
                var killRaw = UnityExtensions.GetRawImage(_killMon, "icon");
                killRaw.rectTransform.localScale = Vector3.one;
                // The icon is the image of GameState.LastGenMon only, not of every kind that was
                // killed.
                var objCfg = ObjectConfig.Inst.GetObjCfg(GameState.LastGenMon);
                killRaw.texture = UnityExtensions.GetTexture(objCfg._img, "tex/objs/", false);
                var killTxt = UnityExtensions.GetText(_killMon, "count");
                
                // Advances one step per frame, so a count of 30 shows x1 through x30 over 30
                // frames. After a touch, the loop finishes without yielding and lands on the final
                // count.
                for (int i = 1; i <= killMon; ++i) {
                    killTxt.text = $"x{i}";
                    if (!_isEnter) {
                        yield return null;
                    }
                }
                if (!_isEnter) {
                    UnityExtensions.PlaySound(_sndKill.loaded, -1f, 1f);
                }                
                killTxt = null;
            }
            else {
                UnityExtensions.GetText(_killMon, "count").text = "x0";
            }
            if (!_isEnter) {
                yield return new WaitForSeconds(0.5f);
            }

            // The elite row also needs LastGenElite to have text, since its config supplies the
            // icon. Otherwise the row shows x0 even when the count is positive.
            if (killElite > 0 && UnityExtensions.HasText(GameState.LastGenElite)) {
                var killRaw = UnityExtensions.GetRawImage(_killElite, "icon");
                killRaw.rectTransform.localScale = Vector3.one;
                var objCfg = ObjectConfig.Inst.GetObjCfg(GameState.LastGenElite);
                killRaw.texture = UnityExtensions.GetTexture(objCfg._img, "tex/objs/", false);
                var killTxt = UnityExtensions.GetText(_killElite, "count");
               
                for (int i = 1; i <= killElite; ++i) {
                    killTxt.text = $"x{i}";
                    if (!_isEnter) {
                        yield return null;
                    }
                }
                if (!_isEnter) {
                    UnityExtensions.PlaySound(_sndKill.loaded, -1f, 1f);
                }                
                killTxt = null;
            }
            else {
                UnityExtensions.GetText(_killElite, "count").text = "x0";
            }
            if (!_isEnter) {
                yield return new WaitForSeconds(0.5f);
            }

            if (killBoss > 0 && UnityExtensions.HasText(GameState.LastGenBoss)) {
                var killRaw = UnityExtensions.GetRawImage(_killBoss, "icon");
                killRaw.rectTransform.localScale = Vector3.one;
                var objCfg = ObjectConfig.Inst.GetObjCfg(GameState.LastGenBoss);
                killRaw.texture = UnityExtensions.GetTexture(objCfg._img, "tex/objs/", false);
                var killTxt = UnityExtensions.GetText(_killBoss, "count");

                for (int i = 1; i <= killBoss; ++i) {
                    killTxt.text = $"x{i}";
                    if (!_isEnter) {
                        yield return null;
                    }
                }
                if (!_isEnter) {
                    UnityExtensions.PlaySound(_sndKill.loaded, -1f, 1f);
                }                
                killTxt = null;
            }
            else {
                UnityExtensions.GetText(_killBoss, "count").text = "x0";
            }
            if (!_isEnter) {
                yield return new WaitForSeconds(0.5f);
            }

            if (gold > 0) {
                UnityExtensions.GetRawImage(_getGold, "icon").rectTransform.localScale = Vector3.one;
                var txt = UnityExtensions.GetText(_getGold, "count");
                float second = 0f;
                // Counts up over about one second of unscaled time, so a paused time scale does
                // not stall it. t is the elapsed fraction of that second.
                while (second < 1f) {
                    second += Time.unscaledDeltaTime;
                    if (!_isEnter) {
                        yield return null;
                    }
                    float t = second / 1f;
                    txt.text = $"x{UnityExtensions.Lerp(0, gold, t)}";
                }
                // The loop exits once second reaches or passes 1, so t can end above 1. This line
                // sets the exact total as the final text.
                txt.text = $"x{gold}";
                if (!_isEnter) {
                    UnityExtensions.PlaySound(_sndGold.loaded, -1f, 1f);
                }                
                txt = null;
            } else {
                UnityExtensions.GetText(_getGold, "count").text = "x0";
            }
            if (!_isEnter) {
                yield return new WaitForSeconds(0.5f);
            }


            if (soul > 0) {
                UnityExtensions.GetRawImage(_getSoul, "icon").rectTransform.localScale = Vector3.one;
                var txt = UnityExtensions.GetText(_getSoul, "count");
                float second = 0f;
                while (second < 1f) {
                    second += Time.unscaledDeltaTime;
                    if (!_isEnter) {
                        yield return null;
                    }
                    float t = second / 1f;
                    txt.text = $"x{UnityExtensions.Lerp(0, soul, t)}";
                }
                txt.text = $"x{soul}";
                if (!_isEnter) {
                    UnityExtensions.PlaySound(_sndSoul.loaded, -1f, 1f);
                }
                
                txt = null;
            }
            else {
                UnityExtensions.GetText(_getSoul, "count").text = "x0";
            }
            if (!_isEnter) {
                yield return new WaitForSeconds(0.5f);
            }

            if (kia > 0) {
                var killRaw = UnityExtensions.GetRawImage(_deadUnit, "icon");
                killRaw.rectTransform.localScale = Vector3.one;
                var objCfg = ObjectConfig.Inst.GetObjCfg(GameState.LastDeadUnit);
                // Lost units take their image from the cards folder rather than objs.
                killRaw.texture = UnityExtensions.GetTexture(objCfg._img, "tex/cards/", false);
                var killTxt = UnityExtensions.GetText(_deadUnit, "count");

                for (int i = 1; i <= kia; ++i) {
                    killTxt.text = $"x{i}";
                    if (!_isEnter) {
                        yield return null;
                    }
                }                
                killTxt = null;
            }
            else {
                UnityExtensions.GetText(_deadUnit, "count").text = "x0";
            }
            if (!_isEnter) {
                yield return new WaitForSeconds(0.5f);
            }

            var quest = GameState.CurrentQuest;
            var reward = quest._reward;
            if (reward != null && reward.Count > 0) {
                foreach (var rewStr in reward) {
                    // Each reward string is space-separated: the first token is the type and the
                    // second the id, with 1 passed to ReadOr as the fallback. For example, "pack
                    // 3" gives type pack and id 3.
                    string[] rewArr = UnityExtensions.SplitTrimmed(rewStr, ' ');
                    var type = rewArr[0];
                    int id = UnityExtensions.ReadOr<int>(rewArr, 1, 1);
                    GameState.AddPack(type, id);
                    CardDraw.ShowReward(UnityExtensions.Localize("Quest Reward"), type, id, true);
                }
                // This sound plays once after all the rewards, even after a touch, unlike the row
                // sounds.
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, -1f, 1f);
            }

            GameFlow.PopupUploadQuest(true);

            // The stay position is cleared before SaveGame, so the save holds it empty.
            GameState.StayWorldPos = "";
            // A quest is done: the save is a game to continue (the title shows Continue).
            GameState.IsNewGame = false;
            GameState.SaveGame();

            ObjectUtil.SetActive(_btnReturn, true);
        }

        /// <summary>
        /// Affects only the steps of the reveal that have not yet run.
        /// </summary>
        public void ui_touchScreen() {
            _isEnter = true;
        }

        public void ui_btnReturn() {
            // The first callback disposes the flow and destroys this screen. The second registers
            // the town guide for the next town entry, but only when StayWorldPos has text, and
            // enters the town.
            Ui_Loading.colorInOut(Color.black, () => {
                GameFlow.ClearRoom();
                ui_destroy();
                // The town shows again under the fade (the clear screen hid it).
                TownEvents.Instance.ShowTown();
            }, () => {
                if (UnityExtensions.HasText(GameState.StayWorldPos)) {
                    CardDraw.RegisterEvent("onEnterTown", () => {
                        CardDraw.TryShowGuide("guide_town");
                    });
                }
                TownEvents.Instance.TriggerEnterTown();
            }, true, 0.3f, 0.9f);
        }
        #endregion

    }
}
