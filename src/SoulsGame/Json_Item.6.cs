/*
 * Provides read-only views over an item's raw fields: localized name and description, substring
 * checks on the tag and use-command strings, and the weight. GetObjMods2 parses every raw
 * object-mod string into a cached array on first use, then returns one parsed set by index. The
 * two relic text methods split the localized relic description into a template and per-grade value
 * lists, then fill the template with one grade's values.
 */
namespace SoulsGame
{
    public partial class Json_Item : IIndexed
    {
        public string NameText2()
        {
            return UnityExtensions.Localize(_name);
        }

        public bool HasEightTag()
        {
            // Tag checks are plain substring matches on _tag, which must be non-null.
            return _tag.Contains("Ⅷ");
        }

        public bool HasCommand()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public bool IsUseCommandSet()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public bool HasMultipleObjMods()
        {
            // A null array counts as false here but true in HasMultipleOrNoObjMods.
            return _objMod != null && _objMod.Length > 1;
        }

        public bool HasDangerTag()
        {
            return _tag.Contains("危险");
        }

        public string DescriptionText()
        {
            return UnityExtensions.Localize(_desc);
        }

        public int GetWeight()
        {
            return _weight;
        }

        public bool HasItemTexture()
        {
            // Matches the path fragment anywhere in the tag, not only as a whole tag.
            return _tag.Contains("tex/items/");
        }

        public bool HasNoConfigError()
        {
            // Calls Contains on _useCmd directly, so unlike the HasText checks it needs a non-null
            // command.
            return !_useCmd.Contains("cfg file error");
        }

        #region Script
        public string DisplayName()
        {
            return UnityExtensions.Localize(_name);
        }

        public bool HasMultipleOrNoObjMods()
        {
            return _objMod == null || _objMod.Length > 1;
        }
        #endregion

        public Json_XObjMod[] GetObjMods2(int index =-1)
        {
            // Null or empty raw mods return null before the cache is touched, so callers must
            // handle null.
            if(_objMod==null||_objMod.Length<1)
            {
                return null;
            }
            // The default -1 selects the first set, the same as 0.
            if(index==-1)
            {
                index=0;
            }
            // Every entry is parsed in one pass, and the cache is only built while _rtObjMod is
            // null.
            if(_rtObjMod==null)
            {
                _rtObjMod=new Json_XObjMod[_objMod.Length][];
                for(int i=0;i<_objMod.Length;i++)
                {
                    _rtObjMod[i]= ModApplier.ParseMods(_objMod[i], 0);
                }
            }
            // The index goes through Clamp with bounds 0 and Length-1 before it reads the cache.
            index = UnityExtensions.Clamp(index, 0, _objMod.Length - 1);
            return _rtObjMod[index];
        }

        public bool HasUseCommandValue()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public bool HasObjMods3()
        {
            // Both null and non-empty arrays give true, and only an empty array gives false.
            return _objMod == null || _objMod.Length != 0;
        }

        public bool HasUseCommand()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public string DescriptionAlt()
        {
            return UnityExtensions.Localize(_desc);
        }

        public bool HasUsableCommand()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public bool HasActiveCommand()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public bool HasPromptTag()
        {
            return _tag.Contains("提示");
        }


        public bool IsNotBagCommand()
        {
            return !_useCmd.Contains("bag");
        }

        public string GetRelicGradeText(int index)
        {
            string[] values1 = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), unchecked((char)(-62)));
            // If index+1 is past the end, the fallback string becomes the only value list.
            string[] curValStrs = UnityExtensions.ReadOr<string>(values1, index + 1, "普通的").Split(new char[] { unchecked((char)(-39)) });
            return UnityExtensions.FormatWith<string>(values1[0], curValStrs);
        }

        public string DescriptionLabel()
        {
            return UnityExtensions.Localize(_desc);
        }

        public string GetRelicBlockText(int index)
        {
            // Element 0 is the template, and element index+1 holds that grade's values.
            string[] values1 = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), '\r');
            // Grades are separated by carriage returns, so index 0 reads the first line after the
            // template.
            string[] curValStrs = UnityExtensions.ReadOr<string>(values1, index + 1, "block").Split(new char[] { unchecked((char)(-31)) });
            return UnityExtensions.FormatWith<string>(values1[0], curValStrs);
        }

        public bool HasCommandText()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public bool HasCommandSet()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        /// <summary>
        /// Gives the same localized description as DescriptionText.
        /// </summary>
        public string rDesc => UnityExtensions.Localize(_desc);
    }
}
