/*
 * Shows the quest-clear screen: it mutes ambient and effect sounds, plays the clear music, and
 * chooses its buttons from the first word of the current quest's check string. Return fades to
 * black, then hides navigation, destroys the cached dungeon UI, shows quest info and closes the
 * screen.
 */
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
    public class Ui_QuestClear : Ui_Generic
    {
        [SerializeField] private GameObject _btnContinue;
        [SerializeField] private GameObject _btnReturn;

        public void ui_btnReturn()
        {
            // The teardown runs in the fade callback, so it happens behind the black screen.
            Ui_Loading.colorInOut(Color.black, OnReturnFaded, null, true, 0.3f, 0.9f);
        }

        void OnReturnFaded()
        {
            ObjectUtil.SetActive(Ui_Navi.Inst.gameObject, false);
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._dungeon.loaded);
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._questInfo.loaded, null, true);
            ui_destroy();
        }

        public void ui_btnContinue()
        {
            // The flag is set whether or not the player is in a dungeon.
            GameFlow.ResultShown = true;
            // In a dungeon the quest goes on: the won room is cleared and the map shows again.
            if (GameFlow.IsInDungeon())
            {
                GameFlow.ClearRoom();
                GameFlow.ResumeGame();
            }
            ui_destroy();
        }

        public override void init(object args)
        {
            SoundManager.Instance.AmbMute = true;
            SoundManager.Instance.SndMute = true;
            SoundManager.Instance.PlayBgmGroup("clear", FadeMode.Inst);
            var a = GameState.CurrentQuest;
            // With no current quest the first word is "clear", so both buttons show; a check of
            // "reach 3" gives "reach" first, so only a centred Return shows.
            string[] clips = a == null ? new string[] { "clear" } : UnityExtensions.SplitTrimmed(a._check, ' ');
            if (clips[0] == "reach" || clips[0] == "vipReach")
            {
                ObjectUtil.SetActive(_btnReturn, true);
                var rect = (_btnReturn.transform as RectTransform);
                Vector3 pos = rect.anchoredPosition3D;
                pos.x = 0;
                rect.anchoredPosition3D = pos;
            }
            else
            {
                ObjectUtil.SetActive(_btnContinue, true);
                ObjectUtil.SetActive(_btnReturn, true);
            }
        }
    }
}
