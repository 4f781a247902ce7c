using System;
using UnityEngine;
using Sirenix.OdinInspector;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_Title : Ui_Generic
    {
        [Button]
        public void ui_btnTestEvt()
        {
            // The text is wrapped in brackets so its comma-separated entries decode as one array
            // of arrays; the second entry becomes the extras, so the text needs at least two
            // entries.
            var arr = ResLoader.JsonDecode<object[][]>("[" + Main.TranslateTxt.text + "]", false);
            DialogData mode = new DialogData()
            {
                Key = "test",
                Extras = arr[1],
            };

            UiManager.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, new ValueTuple<DialogData, Action>(mode, null), true);
        }

        void CloseSelf()
        {
            UiUtil.Close(gameObject);
        }

        void ContinueGame()
        {
            Ui_Loading.colorInOut(Color.black, LoadSavedGame, TitleHandlers.Instance.ShowTownGuide, true, 0.3f, 0.9f);
        }

        void ResetAndExit()
        {
            Hint.ResetGame();
            UiUtil.Close(gameObject);
        }

        protected override void OnShow()
        {
            UiUtil.SetActive(_btnContinue, SaveData.IsNewGame);
            SoundManager.GetInstance().PlayBgmGroupInst("lv", AudioIds.Inst);
            _ver.text = "tr" + Application.version;

            if (Screen.width / Screen.height >= 1235f)
            {
                Vector3 scale = _fxFireTrans.localScale;
                // The fire effect stretches in proportion to a 1532 px base width, e.g. a 3064 px
                // wide screen doubles its x scale.
                scale.x *= Screen.width / 1532f;
                _fxFireTrans.localScale = scale;
                foreach (var obj in _screenPatch)
                {
                    UiUtil.SetActive(obj, true);
                }
            }
        }

        [Button]
        public void ui_btnTest()
        {
            // Clearing first keeps earlier save data out of the test hero's card list.
            SaveData.Clear();
            SaveData.CurrentSave = UiManager.CreateCard("hero_player_melee", 0);
            SaveData.CurrentSave._name = "testPlayer";
            string grp = SaveData.CurrentSave.rObjCfg._initCardsGrp;

            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(grp, out initCards);
            // The test deck is added only when the hero's group has starting cards in config.
            if (initCards != null)
            {
                foreach (var id in initCards)
                {
                    Save_Card card = UiManager.CreateCard(id, 0);
                    SaveData.CardList.Add(card);
                }

                foreach (var id in Main.Inst._testDeck)
                {
                    Save_Card card = UiManager.CreateCard(id, 0);
                    SaveData.CardList.Add(card);
                }
            }

            string[] heroTags;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(grp, out heroTags);

            Json_Quest quest = Cfg_Quest.Inst.GetQuest("test");
            Hint.StartBattle("testRoom", quest.GetStage(), quest.GetLevel(), "kill", false, DeactivateBossView);
        }

        void StartNewGame()
        {
            Hint.BeginNewGame();
            SceneLoader.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._newGame.loaded);
            UiUtil.Close(gameObject);
        }

        public void ui_btnContinue()
        {
            Action act = ContinueGame;

            // When the save's version differs, loading runs only if the player confirms the
            // message box; otherwise it runs at once.
            if (SaveData.GameVersion != Application.version)
            {
                UiManager.ShowMessageBox("警告", "存档版本与当前不一致，可能需要新开游戏，确定继续读取吗？", null, false, act, null);
            }
            else
            {
                act();
            }
        }
    }
}
