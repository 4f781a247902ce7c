/*
 * Keeps a UI Text label localized: Awake stores a lookup key and registers with LangPack, then
 * Start and each public callback redraw the label from that key using LangPack's font.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode
{
    [RequireComponent(typeof(Text))]
    public class LangPack_Comp : MonoBehaviour
    {
        /// <summary>
        /// When this has text, it replaces the label's initial text as the key.
        /// </summary>
        [SerializeField]
        private string _customText;

        private Text _text;

        private string _langKey;

        private void Awake()
        {
            _text = GetComponent<Text>();
            // Capture the key here, before RefreshText overwrites the label; read later, the
            // translated text would become the key.
            _langKey = UnityExtensions.HasText(_customText) ? _customText : _text.text;
            LangPack.RegComp(this);
        }

        private void Start()
        {
            RefreshText();
        }

        private void OnDestroy()
        {
            // Balances the Add in Awake.
            LangPack.UnregComp(this);
        }

        public void onLangPackChanged()
        {
            RefreshText();
        }

        public void ijjiiijijjjjjijijiijjiiiijijjiiiijjiijjjijjiijj()
        {
            RefreshText();
        }

        public void jjijiiiijijiiijiijjjiijjijiiijijjijijiijjjijjij()
        {
            RefreshText();
        }

        private void RefreshText()
        {
            // Always translates from the key stored in Awake, never the current label, so repeated
            // calls don't chain translations.
            UnityExtensions.SetLocalizedText(_text, _langKey, LangPack.rFont);
        }
    }
}
