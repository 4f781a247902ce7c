/*
 * Holds game-wide tuning constants as a Unity asset and lazily loads a JSON value table. The first
 * read of Inst loads the Cfg_Vals asset from Resources, runs check with "vals" to parse that text
 * resource into Json_Vals, and returns the parsed table; later reads reuse the cached asset.
 * rwGameRootPath derives a cfg folder beside the project's Assets folder unless a path has been
 * set.
 */
using  System ;

using UnityEngine.EventSystems;
using UnityEngine ;

using JsonFx.Json;
using Sirenix.OdinInspector ;

namespace SoulsGame {
    [CreateAssetMenu( menuName = "Cfg/Cfg_Vals" )]
    public class Cfg_Vals : ScriptableObject {

        /// <summary>
        /// Cached once loaded; it stays set even when parsing fails, so later Inst reads do not
        /// retry and keep returning null.
        /// </summary>
        static Cfg_Vals _inst ;
        [ShowInInspector]
        Json_Vals _vals ;

        public const float _gridSize = 80f ;
        /// <summary>
        /// Half of _gridSize (80 / 2).
        /// </summary>
        public const float _gridSizeHalf = 40f ;

        public const float _showSizeDef = 40f ;
        public const float _roofOffset = 30f ;

        public const float _skillPlayTimeDef = 0.15f ;
        public const float _skillPlayTimeMin = 0.01f ;

        public const float _skillAimErrorPos = 64 ;
        public const float _skillAimErrorDir = 10 ;

        public const float _skillRangeDef = 1600 ;
        public const float _skillFlySpeedDef = 3200f ;
        public const float _skillFlyColDef = 4f ;

        public const float _skillAtkDecayDef = 0.5f ;
        public const float _skillAtkDecayMinDef = 0.1f ;

        public const float _dungeonNodeDis = 384 ;
        /// <summary>
        /// Half of _dungeonNodeDis (384 / 2).
        /// </summary>
        public const float _dungeonNodeDisHalf = 192 ;
        public const float _dungeonNodeOffset = 112 ;
        
        public const int _startYear = 1322 ;
        public const float _secPerDay = 3f ;
        /// <summary>
        /// Float form of 1 / _secPerDay (1 / 3), so code can multiply instead of divide.
        /// </summary>
        public const float _secPerDay_div = 0.33333334f ;
        public const float _worldPos_tradeValMin = 0.75f ;
        public const float _worldPos_tradeValMax = 1.25f ;
        public const float _cvPitchRange = 0.06f ;

        string _gameRootPath ;

        static public Json_Vals Inst {
            get {
                if( _inst == null ) {
                    _inst = Resources.Load<Cfg_Vals>( nameof( Cfg_Vals ) ) ;
                    _inst.check( "vals" ) ;
                }

                return _inst._vals ;
            }
        }

        public string rwGameRootPath {
            get {
                if( UnityExtensions.IsEmpty( _gameRootPath ) ) {
                    // For example, a dataPath of ".../Game/Assets" becomes ".../Game/cfg".
                    _gameRootPath = Application.dataPath.Replace( "/Assets", "/cfg" ) ;
                }

                return _gameRootPath ;
            }

            set {
                _gameRootPath = value ;
            }
        }

        public void check( string realVals ) {
            var json = UnityExtensions.LoadResource<TextAsset>( realVals, "", false ) ;

            // A missing text asset, like a parse failure, is only logged, so Inst then returns null
            // (Main checks Inst for null).
            _vals = json == null ? null : ResourceLoader.FromJson<Json_Vals>( json.text, false ) ;
            if( _vals == null ) {
                Debug.LogError( $@"vals cfg file error" ) ;
            }
        }
    }
}
