/*
 * A system menu panel. On setup it hides its root by scaling it to zero for one frame, then
 * restores the scale. Its buttons return to the title screen behind a black fade, close the menu,
 * or quit the application. Leaving from outside the title also destroys the cached dungeon UI
 * before the title UI is created.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SoulsGame
{
    public class Ui_SysMenu : Ui_Generic
    {
        [SerializeField]
        RectTransform _root;

        protected override void OnSetupBase()
        {
            // The scale is captured before it is zeroed so that the delayed callback can restore
            // the value set in the inspector.
            var defaultScale = _root.localScale;
            _root.localScale = Vector3.zero;

            UnityExtensions.DelayFrames(1, () =>
            {
                // Unity's overloaded equality treats a destroyed object as null, so the callback
                // stops if the menu was destroyed within that frame.
                if (this == null)
                {
                    return;
                }

                _root.localScale = defaultScale;
            });
        }

        #region 버튼 만들어 붙이시요

        public void ui_btnMainTitle()
        {
            if (GameFlow.isTitle)
            {
                Ui_Loading.colorInOut(Color.black, () =>
                {
                    GameFlow.hideCommonAndOtherUi();
                    ObjectUtil.SetActive(Ui_Navi.Instance.gameObject, false);
                    SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
                    ui_destroy();
                }, null, true, 0.3f, 0.9f);
            }
            else
            {
                Ui_Loading.colorInOut(Color.black, () =>
                {
                    // The room and battle end here too, and the flow is back at the title.
                    GameFlow.hideCommonAndOtherUi();
                    ObjectUtil.SetActive(Ui_Navi.Instance.gameObject, false);
                    // The dungeon UI is destroyed before the title UI is created, and both happen
                    // while the screen is covered by the fade.
                    SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._dungeon.loaded);
                    SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
                    ui_destroy();
                }, null, true, 0.3f, 0.9f);
            }
        }

        public void ui_btnCancel()
        {
            ui_destroy();
        }

        public void ui_btnExit()
        {
            // Application.Quit does nothing inside the Unity editor.
            Application.Quit();
        }

        public void QuitGame()
        {
            Application.Quit();
        }

        #endregion
    }
}
