/*
 * Fills a floating info panel above a game object with its name and hit points, then shows it with
 * a delay. init places the frame, picks a name, writes both texts and collapses the frame to zero
 * scale; RestoreScale, handed to DelayFrames with a count of 1, brings back the scale cached in
 * _originalScale. Each override hook and protected helper refreshes that cache from the frame's
 * current scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public class Ui_ObjInfo : Ui_Generic
    {
        [SerializeField] private RectTransform _frame;
        [SerializeField] private Text _objName, _objHp;

        private Vector3 _originalScale;

        public override void init(object victim)
        {
            Game_XObj v = victim as Game_XObj;
            Vector3 pos = v.transform.position;
            // Raises the panel by the object's size plus 64; a TotalSize of 32 puts it 96 above
            // the object's position.
            pos.y += v.TotalSize + 64f;
            _frame.position = pos;
            Json_XObj json = v.ObjData;
            bool isSelf = json.rTagMatchHero;
            string name;
            Save_Card tmp = null;
            if(isSelf)
            {
                tmp = v.obj as Save_Card;
                // When obj is not a Save_Card, the current save's name is shown.
                if (tmp == null) tmp = GameState.PlayerStats;
                name = tmp._name;
            }
            else name = json.rName;

            // The title, when it has text, is joined to the name with no separator; both forms end
            // in two spaces.
            _objName.text = UnityExtensions.HasText(v.Title) ? v.Title + name + "  " : name + "  ";
            _objHp.text = v.getHpVal().ToString();

            _frame.localScale = Vector3.zero;
            UnityExtensions.DelayFrames(1, new System.Action(RestoreScale));
        }

        private void RestoreScale()
        {
            _frame.localScale = _originalScale;
        }

        protected override void OnSetupBase()
        {
            _originalScale = _frame.localScale;
        }

        protected override void OnHide3()
        {
            _originalScale = _frame.localScale;
        }

        protected override void SetupOptionHandlers()
        {
            _originalScale = _frame.localScale;
        }

        protected override void OnExitPanel()
        {
            _originalScale = _frame.localScale;
        }

        protected void CacheOriginalScale()
        {
            _originalScale = _frame.localScale;
        }

        protected void RestoreScaleStep23()
        {
            _originalScale = _frame.localScale;
        }

        protected void RestoreScaleStep26()
        {
            _originalScale = _frame.localScale;
        }
    }
}
