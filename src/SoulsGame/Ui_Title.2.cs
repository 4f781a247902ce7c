/*
 * Handles the title screen. OnShow shows the continue button only for an existing save, starts the
 * title music, writes the version label and, on wide screens, widens the fire effect and shows the
 * screen patches. ContinueGame fades to black around loading the save and then shows the town
 * guide. StartNewGame and ResetAndExit call into Hint before closing the panel, and StartNewGame
 * also requests the new-game scene.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_Title : Ui_Generic
    {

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
            UiUtil.SetActive(_btnContinue, !SaveData.IsNewGame);
            SoundManager.GetInstance().PlayBgmGroupInst("lv", AudioIds.Inst);
            // The label is the application version with a fixed prefix.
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


        void StartNewGame()
        {
            Hint.BeginNewGame();
            SceneLoader.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._newGame.loaded);
            UiUtil.Close(gameObject);
        }

    }
}
