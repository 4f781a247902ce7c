/*
 * Holds a serialized array of world-position entries and merges more entries into it from resource
 * files, matching by _id so that a loaded entry overwrites the one with the same _id or else goes
 * through a helper that returns the new array. Lookups and filters read a Hashtable keyed by _id,
 * built once from the array on first use. Loads must happen before the first lookup or filter,
 * because later changes to the array never reach an already built table. The static accessors
 * lazily load and cache the one asset whose resource name is the class name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame {
    
	[CreateAssetMenu(menuName = "Cfg/Cfg_WorldPos")]
	public partial class Cfg_WorldPos : ScriptableObject ,IPoolable{
        /// <summary>
        /// Shared cache for the static accessors; while Resources.Load yields null, each call tries
        /// again.
        /// </summary>
        static Cfg_WorldPos _inst;
 
		[SerializeField]
		[ListDrawerSettings(NumberOfItemsPerPage = 5,DraggableItems =false)]
		Json_WorldPos[] _initWorldPosList;
 
		/// <summary>
		/// Null until the first lookup or filter; when built, a later entry with a repeated _id
		/// overwrites an earlier one in the table.
		/// </summary>
		Hashtable _bufWorldPosTable;
 
		/// <summary>
		/// Leaves the array unchanged and logs an error when the loader returns null; entries with
		/// an empty _id are skipped.
		/// </summary>
		public void LoadSplashPositions(){
			var execWorldPosList = ResourceLoader.iijjiiijjiiijjijjijjjjiijijjjjijjiijijjjijiijii<Json_WorldPos[]>(ResourcePaths.BasePath+"Splash",true);
			if(execWorldPosList == null){
				Debug.LogError("ally");
				return;
			}
				
			for( int i = 0 ;i < execWorldPosList.Length ; i++){
				var refWorldPos = execWorldPosList[i];
				if(! UnityExtensions.IsEmpty(refWorldPos._id)){
					// The match is found by _id; a null entry means the _id is new, and otherwise
					// the index is used to overwrite in place.
					var (outInitWorldPos,outInitWorldPosIndex) = UnityExtensions.jijiijjjjijijiiijijjjjiiijiiiijiiiijiiijijjiiij<Json_WorldPos>(_initWorldPosList, (_)=>_._id == refWorldPos._id);
 
					if(outInitWorldPos == null)
						_initWorldPosList = UnityExtensions.jijjjjiijjjiijijjiijjijjjjjjjijjjjjjjjiijiijiji<Json_WorldPos>(_initWorldPosList, refWorldPos);
					else
						_initWorldPosList[outInitWorldPosIndex] = refWorldPos;
				}
			}
		}
 
		public Json_WorldPos GetWorldPosByKey(string _in_key){
			// An absent key gives null through the Hashtable indexer and the as cast.
			EnsureTableEmpty();
			return _bufWorldPosTable[_in_key] as Json_WorldPos;
		}
 
		public static Cfg_WorldPos LoadInstance(){
			if(_inst == null)
				_inst = Resources.Load<Cfg_WorldPos> (nameof (Cfg_WorldPos));
			return _inst;
		}
 
		/// <summary>
		/// Keeps entries whose _gameLv is at most _in_gameLv, so with level 3 an entry at 2 or 3
		/// stays and one at 4 is dropped. Result order follows the Hashtable's enumeration, which
		/// is not defined.
		/// </summary>
		public List<Json_WorldPos> FilterByLevel(int _in_gameLv ,string _in_tag,bool IncludeAll = false){
			EnsureTableFromSource();
			var ret = new List<Json_WorldPos>(16);
 
			foreach (DictionaryEntry _entry in _bufWorldPosTable){
				var _curCfg = (_entry.Value as Json_WorldPos);
 
				if(_curCfg._gameLv <= _in_gameLv){
					// With no tag text the level test alone decides; otherwise IncludeAll picks
					// which tag helper must accept the entry.
					if(UnityExtensions.HasText(_in_tag)){
						if(IncludeAll) {
							if(!UnityExtensions.ijiiijjjijijjjjiiiiijjjjijiiiiiiijjijiijjjjiijj(_curCfg._tag, _in_tag, '\uFFE7'))
								continue;
						} else {
							if(!UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(_curCfg._tag, _in_tag, '\u000E'))
								continue;
						}
					}
					ret.Add(_curCfg);
				}
			}
			return ret;
		}
 
		/// <summary>
		/// Only resets the array; a table already built keeps its old entries.
		/// </summary>
		public void FakerWorldPosInit(){
			_initWorldPosList = new Json_WorldPos[0];
		}
 
		/// <summary>
		/// Same merge as LoadSplashPositions, reading the "boss" resource with false as the
		/// loader's flag.
		/// </summary>
		public void LoadBossPositions(){
			var execWorldPosList = ResourceLoader.iijjiiijjiiijjijjijjjjiijijjjjijjiijijjjijiijii<Json_WorldPos[]>(ResourcePaths.BasePath+"boss",false);
			if(execWorldPosList == null){
				Debug.LogError("pfb/env/");
				return;
			}
				
			for( int i = 0 ;i < execWorldPosList.Length ; i++){
				var refWorldPos = execWorldPosList[i];
				if(! UnityExtensions.IsEmpty(refWorldPos._id)){
					var (outInitWorldPos,outInitWorldPosIndex) = UnityExtensions.jijiijjjjijijiiijijjjjiiijiiiijiiiijiiijijjiiij<Json_WorldPos>(_initWorldPosList, (_)=>_._id == refWorldPos._id);
 
					if(outInitWorldPos == null)
						_initWorldPosList = UnityExtensions.jijjjjiijjjiijijjiijjijjjjjjjijjjjjjjjiijiijiji<Json_WorldPos>(_initWorldPosList, refWorldPos);
					else
						_initWorldPosList[outInitWorldPosIndex] = refWorldPos;
				}
			}
		}
 
		public void EmptyWorldPosInit(){
			_initWorldPosList = new Json_WorldPos[0];
		}
 
		/// <summary>
		/// Same build as EnsureTable but with an initial Hashtable capacity of 63.
		/// </summary>
		private void EnsureTableSmall(){
			if(_bufWorldPosTable == null){
				_bufWorldPosTable = new Hashtable(63);
 
				foreach (var WorldPos in _initWorldPosList)
					_bufWorldPosTable[WorldPos._id] = WorldPos;	
			}
		}
 
		/// <summary>
		/// Like FakerWorldPosInit, leaves any built table in place.
		/// </summary>
		public void ReinitPosList(){
			_initWorldPosList = new Json_WorldPos[0];
		}
 
		/// <summary>
		/// Same filtering as FilterByLevel, with other separator characters passed to the tag
		/// helpers.
		/// </summary>
		public List<Json_WorldPos> FilterByLevelAndTag(int _in_gameLv ,string _in_tag,bool IncludeAll = false){
			EnsureTable();
			var ret = new List<Json_WorldPos>(19);
 
			foreach (DictionaryEntry _entry in _bufWorldPosTable){
				var _curCfg = (_entry.Value as Json_WorldPos);
 
				if(_curCfg._gameLv <= _in_gameLv){
					if(UnityExtensions.HasText(_in_tag)){
						if(IncludeAll) {
							if(!UnityExtensions.ijiiijjjijijjjjiiiiijjjjijiiiiiiijjijiijjjjiijj(_curCfg._tag, _in_tag, '\uFF85'))
								continue;
						} else {
							if(!UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(_curCfg._tag, _in_tag, '\uFF88'))
								continue;
						}
					}
					ret.Add(_curCfg);
				}
			}
			return ret;
		}
 
		/// <summary>
		/// Same lazy load as LoadInstance, sharing _inst.
		/// </summary>
		public static Cfg_WorldPos FetchInstance(){
			if(_inst == null)
				_inst = Resources.Load<Cfg_WorldPos> (nameof (Cfg_WorldPos));
			return _inst;
		}
 
		/// <summary>
		/// Builds the table only when it is null, so it reflects the array as it was at first use.
		/// </summary>
		private void EnsureTableEmpty(){
			if(_bufWorldPosTable == null){
				_bufWorldPosTable = new Hashtable();
 
				foreach (var WorldPos in _initWorldPosList)
					_bufWorldPosTable[WorldPos._id] = WorldPos;	
			}
		}
 
		/// <summary>
		/// Same merge as LoadSplashPositions, from the "bravovio_combat" resource.
		/// </summary>
		public void LoadCombatEffects(){
			var execWorldPosList = ResourceLoader.iijjiiijjiiijjijjijjjjiijijjjjijjiijijjjijiijii<Json_WorldPos[]>(ResourcePaths.BasePath+"bravovio_combat",true);
			if(execWorldPosList == null){
				Debug.LogError("isAlly");
				return;
			}
				
			for( int i = 0 ;i < execWorldPosList.Length ; i++){
				var refWorldPos = execWorldPosList[i];
				if(! UnityExtensions.IsEmpty(refWorldPos._id)){
					var (outInitWorldPos,outInitWorldPosIndex) = UnityExtensions.jijiijjjjijijiiijijjjjiiijiiiijiiiijiiijijjiiij<Json_WorldPos>(_initWorldPosList, (_)=>_._id == refWorldPos._id);
 
					if(outInitWorldPos == null)
						_initWorldPosList = UnityExtensions.jijjjjiijjjiijijjiijjijjjjjjjijjjjjjjjiijiijiji<Json_WorldPos>(_initWorldPosList, refWorldPos);
					else
						_initWorldPosList[outInitWorldPosIndex] = refWorldPos;
				}
			}
		}
 
		/// <summary>
		/// Called by FilterByLevelAndTag; builds the table only once.
		/// </summary>
		private void EnsureTable(){
			if(_bufWorldPosTable == null){
				_bufWorldPosTable = new Hashtable();
 
				foreach (var WorldPos in _initWorldPosList)
					_bufWorldPosTable[WorldPos._id] = WorldPos;	
			}
		}
 
		/// <summary>
		/// Same lazy load as LoadInstance and FetchInstance; all three return the same cached
		/// asset.
		/// </summary>
		public static Cfg_WorldPos ResolveSingleton(){
			if(_inst == null)
				_inst = Resources.Load<Cfg_WorldPos> (nameof (Cfg_WorldPos));
			return _inst;
		}
	}
}
