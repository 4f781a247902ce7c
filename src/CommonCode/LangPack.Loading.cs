/*
 * Loads a language asset from Resources into static state, then serves translations and a font
 * from it. LoadLangPack fills _langData from the asset's flat pair array and records _langFont and
 * _langLoaded. TranslateEntry reads _langData, and the font getters return _langFont. A static
 * _compList holds LangPack_Comp instances, and the two notify methods walk it in order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace CommonCode
{
    public partial class LangPack : ScriptableObject
    {
        /// <summary>
        /// These three getters and rFont all return the same _langFont that LoadLangPack sets.
        /// </summary>
        public static Font GetLangFontCached()
            => _langFont;
        public static Font GetLangFontCurrent()
            => _langFont;
        public static Font GetLangFontSecond()
            => _langFont;

        public static Font rFont
            => _langFont;


        //----------------------------------
        // #加载
        //----------------------------------
        static bool LoadLangPack(string langName)
        {
            //OPTI_前置判断
            if (_langLoaded == langName)
                return true;

            // For example, langName "en" loads the asset at "lang/en" under a Resources folder; a
            // missing asset returns false and leaves the earlier data in place.
            LangPack idat = Resources.Load<LangPack>("lang/" + langName);
            if (idat == null)
                return false;

            // A new table replaces the old one, so entries from the previous language are not
            // kept.
            _langData = new Hashtable(2048);
            // _rawData alternates key then value, so index 0 is a key and index 1 its text.
            for (int i = 0; i < idat._rawData.Length; i += 2)
                _langData[idat._rawData[i]] = idat._rawData[i + 1];

            _langFont = idat._fontL;
            _langLoaded = langName;

            jjjjijiijjiiijijijiijiiiijjijijjjiiijiiiijjjijj();
            return true;
        }


        //==================================
        //LangPack
        //----------------------------------
        public static void RegisterComp2(LangPack_Comp comp)
        {
            _compList.Add(comp);
        }
        public static void RegisterCompC(LangPack_Comp comp)
        {
            _compList.Add(comp);
        }

        public static void RegisterCompB(LangPack_Comp comp)
        {
            _compList.Add(comp);
        }
        public static void UnregisterCompB(LangPack_Comp comp)
        {
            _compList.Remove(comp);
        }
        public static void UnregisterCompF(LangPack_Comp comp)
        {
            _compList.Remove(comp);
        }
        public static void UnregisterCompD(LangPack_Comp comp)
        {
            _compList.Remove(comp);
        }
        public static void UnregisterComp(LangPack_Comp comp)
        {
            _compList.Remove(comp);
        }

        static void NotifyCompsUpdate()
        {
            foreach (var comp in _compList)
            {
                comp.ijjiiijijjjjjijijiijjiiiijijjiiiijjiijjjijjiijj();
            }
        }

        static void NotifyCompsSync()
        {
            foreach (var comp in _compList)
            {
                comp.jjijiiiijijiiijiijjjiijjijiiijijjijijiijjjijjij();
            }
        }

        /// <summary>
        /// With no table, or with a missing or non-string entry, the key itself comes back; an
        /// untranslated "btn_ok" returns "btn_ok".
        /// </summary>
        public static string TranslateEntry(string key)
        {
            if (_langData == null)
                return key;

            var r = _langData[key] as string;
            if (r == null)
                return key;
            return r;
        }
    }
}
