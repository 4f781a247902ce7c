/*
 * Keeps one shared translation table and font, filled by parsing lines of the form key|value, and
 * exposes the current language through a PlayerPrefs-backed property. Reading or writing rwLang
 * normalizes the language name, loads its pack through LoadLangPack and falls back to English when
 * loading fails; the setter also saves the choice. GetLang then maps source strings through the
 * table, and registered LangPack_Comp instances are tracked in a static set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode {
    public partial class LangPack : ScriptableObject {
        static string _langLoaded = "";
        private static System.Collections.Hashtable _langData;
        private static Font _langFont;
        private const string _ppKey = "langRegion";
        [SerializeField] string[] _rawData;
        [SerializeField] Font _fontL;
        [SerializeField] Font _fontS;

        /// <summary>
        /// Plain Chinese is mapped to ChineseSimplified and Unknown to English, so a device set to
        /// Chinese with no saved choice loads ChineseSimplified. The getter calls LoadLangPack
        /// again on every read.
        /// </summary>
        public static string rwLang {
            get {
                string rValue = PlayerPrefs.GetString(_ppKey, Application.systemLanguage.ToString());
                switch (rValue) {
                    case nameof(SystemLanguage.Chinese):
                        rValue = nameof(SystemLanguage.ChineseSimplified);
                        break;
                    case nameof(SystemLanguage.Unknown):
                        rValue = nameof(SystemLanguage.English);
                        break;
                }

                if (LoadLangPack(rValue) == false) {
                    rValue = nameof(SystemLanguage.English);
                    LoadLangPack(rValue);
                }

                return rValue;
            }
            set {
                string tValue = value;
                switch (tValue) {
                    case nameof(SystemLanguage.Chinese):
                        tValue = nameof(SystemLanguage.ChineseSimplified);
                        break;
                    case nameof(SystemLanguage.Unknown):
                        tValue = nameof(SystemLanguage.English);
                        break;
                }

                if (LoadLangPack(tValue) == false) {
                    tValue = nameof(SystemLanguage.English);
                    LoadLangPack(tValue);
                }

                // Saves the name that loaded, or English if that load failed, rather than the raw
                // value passed in.
                PlayerPrefs.SetString(_ppKey, tValue);
                PlayerPrefs.Save();
            }
        }

        #region Lang Comps
        static HashSet<LangPack_Comp> _compList = new HashSet<LangPack_Comp>();
        public static void RegComp(LangPack_Comp comp) {
            _compList.Add(comp);
        }
        public static void UnregComp(LangPack_Comp comp) {
            _compList.Remove(comp);
        }
        static void jjjjijiijjiiijijijiijiiiijjijijjjiiijiiiijjjijj() {
            NotifyCompsUpdate();
        }
        #endregion



        #region Lang Data
        /// <summary>
        /// Returns src unchanged when no table exists or the key has no string value, so text
        /// without a translation still displays.
        /// </summary>
        public static string GetLang(string src) {
            if (_langData == null)
                return src;

            var result = _langData[src] as string;
            if (result == null)
                return src;

            return result;
        }
        public static Font langFont {
            get {
                return _langFont;
            }
        }
        #endregion





        /// <summary>
        /// _langData must already exist, since entries are written straight into it. Lines without
        /// '|' are skipped. Each line splits at its first '|', so values may contain '|', and a
        /// later duplicate key overwrites an earlier one. For example, Hi | Salut\nami gives key Hi
        /// and a two-line value, because a literal \n becomes a line break.
        /// </summary>
        private void ParseLangText(string data) {
            string[] lines = data.Trim().Split('\n');
            for (int i = 0; i < lines.Length; i++) {
                string line = lines[i];
                if (line.Length == 0 || line[0] == '\n')
                    continue;
                int chScr = line.IndexOf('|');
                if (chScr == -1)
                    continue;
                var k = line.Substring(0, chScr).Trim();
                var v = line.Substring(chScr + 1).Trim().Replace("\\n", "\n");
                _langData[k] = v;
            }
        }
    }
}
