/*
 * Lazily parses the skill's raw text fields (snd, exData, ani, castType, data and the fx strings)
 * into cached arrays and tuples, filling a private cache on first read and returning it
 * afterwards. Several members share one cache: the five sound parsers all write _sndData, rExArr
 * and ExDataParts2 share _exData, CastTypeParts and CastTypeArray share _castTypeData, the three
 * command getters share _cmds, and every Fx property reads _fxData. The exData, castType, command
 * and fx caches are filled only while null, so the first member called fixes their contents, and a
 * sibling using a different separator then returns that earlier result unchanged. The sound
 * parsers are guarded by the isSet flag in the tuple instead of a null check. Effect strings are
 * turned into tuples by CardDraw.ParseFxData and stored in fixed slots of _fxData.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Json_CardSkill
    {
        #region prop
        /// <summary>
        /// Parses snd into three name arrays by cast type, only while isSet is false. Each entry of
        /// snd carries a cast type and its sound names, written either as a literal list or as a
        /// prefix plus a count.
        /// </summary>
        public (bool isSet , string[] thrSndName, string[] bossSndName, string[] msgSndName ) rSnd {
            get { 
                // isSet is set after the HasText block, so an snd with no text still marks the
                // tuple as parsed; its arrays stay null and snd is not read again.
                if ( !_sndData.isSet  ) {
                    if ( UnityExtensions.HasText( snd ) )
                    {
                        string[] castSndArr = UnityExtensions.Split2(snd, '\u0015');
                        // Starts at 1, so the first piece Split2 returns from snd is never treated
                        // as an entry.
                        for (int i = 1; i < castSndArr.Length; i++)
                        {
                            string castType_sndData = castSndArr[i];
                            string castType = UnityExtensions.SubstringBefore(castType_sndData, '\uFF9C');
                            string sndNameArrData = UnityExtensions.SubstringAfter(castType_sndData, 's');
                            string[] sndArr;
                            // The marker character picks the prefix-plus-count form; without it,
                            // the names are the pieces split from the text after another
                            // separator.
                            if (sndNameArrData.IndexOf('\u0015') != -1)
                            {
                                string pf = UnityExtensions.SubstringBefore(sndNameArrData, '\uFFEB');
                                // An unparsable count leaves max at 0, giving an empty array; a
                                // negative count makes the array allocation throw
                                // OverflowException.
                                int.TryParse(UnityExtensions.SubstringAfter(sndNameArrData, '\uFF97'), out int max);
                                sndArr = new string[max];
                                for (int j = 1; j <= max; j++)
                                    sndArr[j - 1] = string.Format("_desc", pf, j); 
                            }
                            else
                            {
                                string tData = UnityExtensions.SubstringAfter(castType_sndData, '\uFFB6');
                                sndArr = tData.Split(new char[] { '\uFF80' });
                            }
                            // An entry whose cast type matches no case is parsed and then dropped;
                            // a later entry with the same cast type replaces the earlier entry's
                            // array.
                            switch (castType)
                            {   case "":      // 默认音效音源
                                    _sndData.thrSndName = sndArr;
                                    break;
                                case "mon_boss":        // 怪物发音音效音源
                                    _sndData.bossSndName = sndArr;
                                    break;
                                case "icon":        //界面弹框音效
                                    _sndData.msgSndName = sndArr;
                                    break;
                            }
                        }
                    }
                    _sndData.isSet = true;
                }
                return _sndData;
            }
        }
        /// <summary>
        /// Same entry layout as rSnd but with its own separators, and it reads from the first piece
        /// onward, since the loop starts at index 0.
        /// </summary>
        public (bool isSet , string[] thrSndName, string[] bossSndName, string[] msgSndName ) ParseSoundDataB {
            get {
                if ( !_sndData.isSet ) {
                    if ( UnityExtensions.HasText( snd ) )
                    {
                        string[] castSndArr = UnityExtensions.Split2(snd, '(');
                        for (int i = 0; i < castSndArr.Length; i++)
                        {
                            string castType_sndData = castSndArr[i];
                            string castType = UnityExtensions.SubstringBefore(castType_sndData, '\u0012');
                            string sndNameArrData = UnityExtensions.SubstringAfter(castType_sndData, '\uFF8D');
                            string[] sndArr;
                            // A name list holding this marker is read as a prefix and a count
                            // instead of as literal names.
                            if (sndNameArrData.IndexOf('\uFFE9') != -1)
                            {
                                string pf = UnityExtensions.SubstringBefore(sndNameArrData, '\r');
                                // As in rSnd, an unparsable count gives max 0 and an empty array.
                                int.TryParse(UnityExtensions.SubstringAfter(sndNameArrData, '\uFFF4'), out int max);
                                sndArr = new string[max];
                                for (int j = 1; j <= max; j++)
                                {
                                    // Numbers run from 1 to max, so prefix "hit" with count 3
                                    // gives hit1, hit2, hit3 in slots 0 to 2.
                                    sndArr[j - 1] = string.Format("{0}{1}", pf, j);
                                }
                            }
                            else
                            {
                                string tData = UnityExtensions.SubstringAfter(castType_sndData, '\uFFB8');
                                sndArr = tData.Split(new char[] { '\uFFF8' });
                            }
                            // Cast type chooses which of the three arrays receives the names;
                            // unmatched types are discarded.
                            switch (castType)
                            {
                                case ":\n":
                                    _sndData.thrSndName = sndArr;
                                    break;
                                case "":
                                    _sndData.bossSndName = sndArr;
                                    break;
                                case "msgBox":
                                    _sndData.msgSndName = sndArr;
                                    break;
                            }
                        }
                    }
                    // Marks the tuple parsed even when snd is empty, so later reads return the
                    // cached arrays without re-splitting.
                    _sndData.isSet = true;
                }
                return _sndData;
            }
        }
        /// <summary>
        /// Same entry layout as the other sound parsers, with its own separators and cast-type
        /// labels.
        /// </summary>
        public (bool isSet , string[] thrSndName, string[] bossSndName, string[] msgSndName ) ParseSoundDataC {
            get {
                if ( !_sndData.isSet ) {
                    if ( UnityExtensions.HasText( snd ) )
                    {
                        // foreach visits every piece Split2 returns, including the first.
                        foreach ( string castType_sndData in UnityExtensions.Split2(snd, '\uFFE5') )
                        {
                            string castType = UnityExtensions.SubstringBefore(castType_sndData, '\b');
                            string sndNameArrData = UnityExtensions.SubstringAfter(castType_sndData, '%');
                            string[] sndArr;
                            if (sndNameArrData.IndexOf('C') != -1)
                            {
                                string pf = UnityExtensions.SubstringBefore(sndNameArrData, '\uFFAA');
                                // An unparsable count leaves max at 0, producing an empty name
                                // array.
                                int.TryParse(UnityExtensions.SubstringAfter(sndNameArrData, '\uFFDE'), out int max);
                                sndArr = new string[max];
                                for (int j = 1; j <= max; j++)
                                {
                                    sndArr[j - 1] = string.Format("ë", pf, j);
                                }
                            }
                            else
                            {
                                string tData = UnityExtensions.SubstringAfter(castType_sndData, '\u0011');
                                sndArr = tData.Split(new char[] { '\uFF9E' });
                            }
                            // Entries whose cast type matches none of the three labels leave the
                            // tuple unchanged.
                            switch (castType)
                            {
                                case "_gSkyFogColor":
                                    _sndData.thrSndName = sndArr;
                                    break;
                                case " ":
                                    _sndData.bossSndName = sndArr;
                                    break;
                                case "town":
                                    _sndData.msgSndName = sndArr;
                                    break;
                            }
                        }
                    }
                    _sndData.isSet = false;
                }
                return _sndData;
            }
        }
        /// <summary>
        /// Same entry layout as the other sound parsers with its own separators, skipping the first
        /// piece as rSnd does.
        /// </summary>
        public (bool isSet , string[] thrSndName, string[] bossSndName, string[] msgSndName ) ParseSoundDataD {
            get {
                if ( !_sndData.isSet ) {
                    if ( UnityExtensions.HasText( snd ) )
                    {
                        string[] castSndArr = UnityExtensions.Split2(snd, '\uFFB3');
                        for (int i = 1; i < castSndArr.Length; i++)
                        {
                            string castType_sndData = castSndArr[i];
                            string castType = UnityExtensions.SubstringBefore(castType_sndData, '\uFFA7');
                            string sndNameArrData = UnityExtensions.SubstringAfter(castType_sndData, '\u0004');
                            string[] sndArr;
                            if (sndNameArrData.IndexOf('\uFF8B') != -1)
                            {
                                string pf = UnityExtensions.SubstringBefore(sndNameArrData, 'k');
                                int.TryParse(UnityExtensions.SubstringAfter(sndNameArrData, 'g'), out int max);
                                sndArr = new string[max];
                                // Fills the array with 0-based j from 0 to max - 1, unlike the
                                // 1-based loops in the other parsers.
                                for (int j = 0; j < max; j++)
                                {
                                    sndArr[j] = string.Format("tex/skills/", pf, j);
                                }
                            }
                            else
                            {
                                string tData = UnityExtensions.SubstringAfter(castType_sndData, '\t');
                                sndArr = tData.Split(new char[] { '\uFFFC' });
                            }
                            // Cast type picks the target array; a repeated type overwrites the
                            // earlier array.
                            switch (castType)
                            {
                                case "mon_melee":
                                    _sndData.thrSndName = sndArr;
                                    break;
                                case "{0:#0.0%}":
                                    _sndData.bossSndName = sndArr;
                                    break;
                                case "???":
                                    _sndData.msgSndName = sndArr;
                                    break;
                            }
                        }
                    }
                    _sndData.isSet = false;
                }
                return _sndData;
            }
        }
        /// <summary>
        /// Same entry layout as the other sound parsers with its own separators; the loop also
        /// starts at index 1.
        /// </summary>
        public (bool isSet , string[] thrSndName, string[] bossSndName, string[] msgSndName ) ParseSoundDataE {
            get {
                if ( !_sndData.isSet ) {
                    if ( UnityExtensions.HasText( snd ) )
                    {
                        string[] castSndArr = UnityExtensions.Split2(snd, '\uFF8D');
                        for (int i = 1; i < castSndArr.Length; i++)
                        {
                            string castType_sndData = castSndArr[i];
                            string castType = UnityExtensions.SubstringBefore(castType_sndData, '\uFF93');
                            string sndNameArrData = UnityExtensions.SubstringAfter(castType_sndData, '\u0015');
                            string[] sndArr;
                            if (sndNameArrData.IndexOf('p') != -1)
                            {
                                string pf = UnityExtensions.SubstringBefore(sndNameArrData, 'H');
                                // Count text that fails to parse leaves max at 0 and an empty
                                // array.
                                int.TryParse(UnityExtensions.SubstringAfter(sndNameArrData, '\u0007'), out int max);
                                sndArr = new string[max];
                                for (int j = 1; j <= max; j++)
                                {
                                    sndArr[j - 1] = string.Format("ui_deck", pf, j);
                                }
                            }
                            else
                            {
                                string tData = UnityExtensions.SubstringAfter(castType_sndData, '7');
                                sndArr = tData.Split(new char[] { '\u0002' });
                            }
                            // Cast type picks the target array; unmatched types are discarded.
                            switch (castType)
                            {
                                case "chest1":
                                    _sndData.thrSndName = sndArr;
                                    break;
                                case "rand":
                                    _sndData.bossSndName = sndArr;
                                    break;
                                case "★到达房间出口":
                                    _sndData.msgSndName = sndArr;
                                    break;
                            }
                        }
                    }
                    _sndData.isSet = false;
                }
                return _sndData;
            }
        }
        /// <summary>
        /// Caches the pieces of exData in _exData. When exData has no text the cache stays null and
        /// the check runs again on the next read. ExDataParts2 shares this cache, so whichever of
        /// the two runs first decides the separator.
        /// </summary>
        public string[] rExArr
        {
            get {
                if ( _exData == null && UnityExtensions.HasText(exData))
                    _exData = UnityExtensions.Split2( exData, '1');
                return _exData;
            }
        }
        /// <summary>
        /// Shares _exData with rExArr; if rExArr filled it first, this returns those pieces rather
        /// than re-splitting.
        /// </summary>
        public string[] ExDataParts2
        {
            get {
                if ( _exData == null && UnityExtensions.HasText(exData))
                    _exData = UnityExtensions.Split2( exData, '\uFF97');
                return _exData;
            }
        }
        /// <summary>
        /// Stays null while ani has no text, and retries on each read until ani does.
        /// </summary>
        public string[] RuntimeAniData {
            get {
                if ( _rtAniData == null && UnityExtensions.HasText(ani) )
                    _rtAniData = UnityExtensions.Split2( ani, '\uFFCB');
                return _rtAniData;
            }
        }
        /// <summary>
        /// No text check here: castType goes straight to Split2 when the cache is null.
        /// CastTypeArray shares _castTypeData, so the first of the two to run picks the separator.
        /// </summary>
        public string[] CastTypeParts {
            get {
                if ( _castTypeData == null )
                    _castTypeData = UnityExtensions.Split2( castType, '-');
                return _castTypeData;
            }
        }
        /// <summary>
        /// Returns whatever CastTypeParts cached if that ran first.
        /// </summary>
        public string[] CastTypeArray {
            get {
                if ( _castTypeData == null )
                    _castTypeData = UnityExtensions.Split2( castType, '\uFFBF');
                return _castTypeData;
            }
        }
        /// <summary>
        /// Reads data.Length directly, so a null data throws NullReferenceException.
        /// </summary>
        public int DataCount2 {
            get { return data.Length; }
        }
        public int DataLength {
            get { return data.Length; }
        }
        /// <summary>
        /// Returns null when LinkedSkillKeys is empty; otherwise it fetches a Game_CardSkill
        /// through GetData using the first entry of LinkedSkillIds.
        /// </summary>
        public Game_CardSkill LinkedCardSkill {
            get {
                if ( UnityExtensions.IsEmpty<string>( LinkedSkillKeys ) )
                    return null;
                return UnityExtensions.GetData<Game_CardSkill>( LinkedSkillIds[0], "#ffffffff", true );
            }
        }
        /// <summary>
        /// Builds _cmds once for every row of data, then returns one row's parsed args and command
        /// pieces. Returns (null, null) when data is null or empty. _cmds is shared with
        /// GetCommandsAlt and GetCommandsByIndex, so the first method called decides the separators
        /// used for all rows.
        /// </summary>
        public (object[] rArgs, string[][] rCmd) rCmds( int rdRsIndex = -1)
        {
            if ( data == null || data.Length < 1 )
                return ( null, null );
            // The default -1 becomes 0 here, but the bound of 1 applied below turns it into row 1.
            if ( rdRsIndex == -1 ) rdRsIndex = 0;
            if ( _cmds == null ) {
                // Sized to data.Length, but the loop starts at 1, so slot 0 keeps its default
                // (null, null) value.
                _cmds = new (object[] rArgs, string[][] rCmd)[data.Length];
                for (int i = 1; i < data.Length; i++) {
                    string[] cmdArgs = UnityExtensions.Split2(data[i], 'q');
                    string[][] cmds = new string[cmdArgs.Length][];
                    for (int k = 0; k < cmdArgs.Length; k++) {
                        cmds[k] = UnityExtensions.Split2(cmdArgs[k], '\uFF97');
                    }
                    // Args come from the second piece of the row through ParseArgs<SkillParam>,
                    // while cmds holds every piece split again into words.
                    _cmds[i] = ( UnityExtensions.ParseArgs<SkillParam>(cmdArgs[1]) , cmds);
                }
            }
            // Keeps the index between 1 and data.Length - 1; with four rows, 0 becomes 1 and 7
            // becomes 3.
            rdRsIndex = UnityExtensions.Clamp(rdRsIndex, 1, data.Length - 1);
            return _cmds[rdRsIndex];
        }
        /// <summary>
        /// Same caching and layout as rCmds with other separators; the default index is 1 directly.
        /// </summary>
        public (object[] rArgs, string[][] rCmd) GetCommandsAlt( int rdRsIndex = -1)
        {
            if ( data == null || data.Length < 1 )
                return ( null, null );
            if ( rdRsIndex == -1 ) rdRsIndex = 1;
            if ( _cmds == null ) {
                _cmds = new (object[] rArgs, string[][] rCmd)[data.Length];
                for (int i = 1; i < data.Length; i++) {
                    string[] cmdArgs = UnityExtensions.Split2(data[i], 'J');
                    string[][] cmds = new string[cmdArgs.Length][];
                    for (int k = 0; k < cmdArgs.Length; k++) {
                        cmds[k] = UnityExtensions.Split2(cmdArgs[k], '\uFFBF');
                    }
                    // Args again come from the second piece of each row.
                    _cmds[i] = ( UnityExtensions.ParseArgs<SkillParam>(cmdArgs[1]) , cmds);
                }
            }
            rdRsIndex = UnityExtensions.Clamp(rdRsIndex, 1, data.Length - 1);
            return _cmds[rdRsIndex];
        }
        /// <summary>
        /// Parses every row, including row 0, into _cmds and allows any index from 0 to data.Length
        /// - 1.
        /// </summary>
        public (object[] rArgs, string[][] rCmd) GetCommandsByIndex( int rdRsIndex = -1)
        {
            if ( data == null || data.Length < 1 )
                return ( null, null );
            if ( rdRsIndex == -1 ) rdRsIndex = 1;
            if ( _cmds == null ) {
                _cmds = new (object[] rArgs, string[][] rCmd)[data.Length];
                for (int i = 0; i < data.Length; i++) {
                    string[] cmdArgs = UnityExtensions.Split2(data[i], 'm');
                    string[][] cmds = new string[cmdArgs.Length][];
                    // Starts at 1 because piece 0 is parsed as args below, so cmds[0] stays null.
                    for (int k = 1; k < cmdArgs.Length; k++) {
                        cmds[k] = UnityExtensions.Split2(cmdArgs[k], '\uFFBF');
                    }
                    _cmds[i] = ( UnityExtensions.ParseArgs<SkillParam>(cmdArgs[0]) , cmds);
                }
            }
            // With three rows, -1 first becomes 1 and stays 1; an index of 5 becomes 2.
            rdRsIndex = UnityExtensions.Clamp(rdRsIndex, 0, data.Length - 1);
            return _cmds[rdRsIndex];
        }
        /// <summary>
        /// Runs InitFxData when _fxData is null, then returns slot 1. Each Fx property calls its
        /// own initializer, so whichever property is read first decides how _fxData is filled for
        /// all of them.
        /// </summary>
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) rdRs) FxCast
        {
            get {
                if ( _fxData == null ) InitFxData();
                return _fxData[1];
            }
        }
        /// <summary>
        /// Fills _fxData through InitFxDataTwo if it is still null, then returns slot 0.
        /// </summary>
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) rdRs) FxHit
        {
            get {
                if ( _fxData == null ) InitFxDataTwo();
                return _fxData[0];
            }
        }
        /// <summary>
        /// Reads slot 6, so the array in _fxData must hold at least seven slots; InitFxDataThree
        /// runs only when the cache is null.
        /// </summary>
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) rdRs) FxGroupSix
        {
            get {
                if ( _fxData == null ) InitFxDataThree();
                return _fxData[6];
            }
        }
        /// <summary>
        /// Initializes through InitFxDataFive on first use and returns slot 2.
        /// </summary>
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) rdRs) FxThirdData
        {
            get {
                if ( _fxData == null ) InitFxDataFive();
                return _fxData[2];
            }
        }
        /// <summary>
        /// Initializes through InitFxDataSix on first use and returns slot 1.
        /// </summary>
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) rdRs) FxSecondData
        {
            get {
                if ( _fxData == null ) InitFxDataSix();
                return _fxData[1];
            }
        }
        /// <summary>
        /// Uses the same initializer as FxGroupSix but returns slot 0.
        /// </summary>
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) rdRs) FxMainData
        {
            get {
                if ( _fxData == null ) InitFxDataThree();
                return _fxData[0];
            }
        }
        /// <summary>
        /// Initializes through InitFxDataEight on first use and returns slot 0.
        /// </summary>
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) rdRs) FxBaseData
        {
            get {
                if ( _fxData == null ) InitFxDataEight();
                return _fxData[0];
            }
        }
        /// <summary>
        /// Initializes through InitFxDataSeven on first use and returns slot 5.
        /// </summary>
        public ( string ani, string anih, string anie, int shakePow,int shakeTime, int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) rdRs) FxFifthData
        {
            get {
                if ( _fxData == null ) InitFxDataSeven();
                return _fxData[5];
            }
        }
        #endregion
        /// <summary>
        /// Allocates seven slots and parses each effect string that has text into a fixed slot: fx
        /// into 0, fxCast into 1, fxHit into 4, fxEnd into 3. Slots with no source text keep
        /// default values, meaning null strings, zero ints, false flags and a zeroed Color.
        /// </summary>
        void LoadFxData() {
            _fxData = new ( string ani, string anih, string anie, int shakePow,int shakeTime , int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) setRd  )[7];
            if ( UnityExtensions.HasText(fx) ) {
                _fxData[0] = CardDraw.ParseFxData(fx);
            }
            if ( UnityExtensions.HasText( fxCast ) ) {
                _fxData[1] = CardDraw.ParseFxData(fxCast);
            }
            if ( UnityExtensions.HasText( fxHit ) ) {
                _fxData[4] = CardDraw.ParseFxData(fxHit);
            }
            if ( UnityExtensions.HasText( fxEnd ) ) {
                _fxData[3] = CardDraw.ParseFxData(fxEnd);
            }
        }
        /// <summary>
        /// Same parsing as LoadFxData into nine slots, with fxHit stored in slot 8 and fxEnd in
        /// slot 4; fx and fxCast keep slots 0 and 1.
        /// </summary>
        void LoadFxDataAlt() {
            _fxData = new ( string ani, string anih, string anie, int shakePow,int shakeTime , int shakeLyRdAng, bool bRemoveSame , (bool bHit, Color color) setRd  )[9];
            if ( UnityExtensions.HasText(fx) ) {
                _fxData[0] = CardDraw.ParseFxData(fx);
            }
            if ( UnityExtensions.HasText( fxCast ) ) {
                _fxData[1] = CardDraw.ParseFxData(fxCast);
            }
            if ( UnityExtensions.HasText( fxHit ) ) {
                _fxData[8] = CardDraw.ParseFxData(fxHit);
            }
            if ( UnityExtensions.HasText( fxEnd ) ) {
                _fxData[4] = CardDraw.ParseFxData(fxEnd);
            }
        }
    }
}
