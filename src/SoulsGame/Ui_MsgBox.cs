/*
 * Shows a modal message with a title, a text, an OK button and an optional Cancel button. init
 * fills the texts and stores the callbacks. Each button handler runs its callback and then
 * destroys the box's GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public class Ui_MsgBox : Ui_Generic
    {
        [SerializeField]
        Text _title;
        [SerializeField]
        Text _msg;
        [SerializeField]
        Text _btnText;
        [SerializeField]
        GameObject _btnCancel;
        Action okAct;
        Action cancelAct;
        public void ui_btnOk()
        {
            okAct?.Invoke();
            // A callback may already have destroyed this box, and Unity's overloaded null check
            // then reports it as null.
            if (this != null)
                ObjectUtil.SafeDestroy(gameObject);
        }
        public void ui_btnCancel()
        {
            cancelAct?.Invoke();
            if (this != null)
                ObjectUtil.SafeDestroy(gameObject);
        }
        public void init(string title, string msg, string btnText = null, bool okOnly = true,
            Action ok = null, Action cancel = null)
        {
            _title.text = title;
            // The title's parent container is hidden when there is no title text.
            ObjectUtil.SetActive(_title.transform.parent.gameObject, UnityExtensions.HasText(title));
            // An empty message leaves whatever text _msg already held.
            if (UnityExtensions.HasText(msg))
            {
                _msg.text = msg;
            }
            // This is measured after the text is set, so a message under 40 units tall is anchored
            // top-center.
            if (_msg.preferredHeight < 40)
            {
                _msg.alignment = TextAnchor.UpperCenter;
            }
            if (UnityExtensions.HasText(btnText))
            {
                _btnText.text = btnText;
            }
            else
            {
                _btnText.text = UnityExtensions.Localize("OK");
            }
            // The Cancel button appears only when okOnly is false.
            ObjectUtil.SetActive(_btnCancel, !okOnly);
            this.okAct = ok;
            this.cancelAct = cancel;
        }
    }
}
