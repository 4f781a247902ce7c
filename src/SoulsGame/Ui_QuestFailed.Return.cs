/*
 * Handles the quest-failed return button with a black fade, which either just closes this screen
 * or tears down the dungeon before returning to town.
 */
#pragma warning disable 1591

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Ui_QuestFailed : Ui_Generic
    {
        public void ui_btnReturn()
        {
            // A new-game quest only destroys this screen and uses the standard town-entry trigger.
            if (GameFlow.IsNewGameQuest)
            {
                Ui_Loading.colorInOut(Color.black, DestroySelf, TownEvents.Instance.TriggerEnterTown, true, 0.3f, 0.9f);
            }
            else
            {
                Ui_Loading.colorInOut(Color.black, doQuitQuest, TownEvents.Instance.TriggerEnterTownAlt, true, 0.3f, 0.9f);
            }
        }

        /// <summary>
        /// The full teardown passed to the fade for other quests, which also uses the alternate
        /// town-entry trigger.
        /// </summary>
        void doQuitQuest()
        {
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._dungeon.loaded);
            GameFlow.ClearRoom();
            ui_destroy();
            TownEvents.Instance.ShowTown();
        }
    }
}
