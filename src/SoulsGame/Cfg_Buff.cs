/*
 * Keeps the game's buff definitions in one ScriptableObject asset, which is loaded lazily from
 * Resources and cached in a static field. The serialized _initBuffs array is the master list.
 * Several loaders read a Json_Buff array from a file under ResourcePaths.BasePath and merge it in
 * by _id: an entry with the same id is replaced, and a new id is appended. Lookups go through a
 * Hashtable that is built from _initBuffs on first use and never rebuilt, so every merge or
 * ResetTable must run before the first lookup on that instance to be seen. ResetTable regenerates
 * _initBuffs from generated stat buffs gathered in a static scratch list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using JsonFx.Json;

namespace SoulsGame
{
	[CreateAssetMenu( menuName = "Cfg/Cfg_Buff" )]
	public partial class Cfg_Buff : ScriptableObject, IPoolable
	{
		/// <summary>
		/// Shared cache for every accessor below. It stays null while the asset cannot be found, so
		/// each access tries the load again.
		/// </summary>
		private static Cfg_Buff _inst;
		[SerializeField]
		private Json_Buff[] _initBuffs;
		/// <summary>
		/// Index from id to Json_Buff, built once from _initBuffs by BuildBufferTable. It is not
		/// serialized, so it starts null each time the asset is loaded.
		/// </summary>
		private Hashtable _bufBuffs;

		/// <summary>
		/// On first call, loads the asset named after the class from a Resources folder.
		/// ResolveInstance2, ResolveInstanceAlt and Inst do the same and share _inst.
		/// </summary>
		public static Cfg_Buff LoadInstance()
		{
			if( _inst == null )
			{
				_inst = Resources.Load<Cfg_Buff>( typeof( Cfg_Buff ).Name );

			}

			return _inst;
		}

		public static Cfg_Buff ResolveInstance2()
		{
			if( _inst == null )
			{
				_inst = Resources.Load<Cfg_Buff>( typeof( Cfg_Buff ).Name );

			}

			return _inst;
		}

		public static Cfg_Buff ResolveInstanceAlt()
		{
			if( _inst == null )
			{
				_inst = Resources.Load<Cfg_Buff>( typeof( Cfg_Buff ).Name );

			}

			return _inst;
		}

		/// <summary>
		/// Returns null for an unknown id, because the Hashtable indexer yields null and the as
		/// cast keeps it; a null id throws. The other GetBuff* methods and GetBufferByKey work the
		/// same way.
		/// </summary>
		public Json_Buff GetBuff( string id )
		{

			BuildBufferTable();

			return _bufBuffs[id] as Json_Buff;
		}

		public Json_Buff GetBuffLookup( string id )
		{

			BuildBufferTable();

			return _bufBuffs[id] as Json_Buff;
		}



		void BuildBufferTable()
		{
			// Built only once, so later changes to _initBuffs never reach the lookups on this
			// instance.
			if( _bufBuffs == null )
			{
				_bufBuffs = new Hashtable();
				foreach( Json_Buff cfg in _initBuffs )
				{
					// Indexer assignment instead of Add, so a duplicate id keeps the last entry
					// rather than throwing.
					_bufBuffs[ cfg._id ] = cfg;
				}
			}
		}

		public void LoadInitBuffs()
		{
			// Reads the same file as ApplyDefaultBuffs, so the two methods perform the same merge.
			Json_Buff[] res = ResourceLoader.LoadFromFile<Json_Buff[]>( ResourcePaths.BasePath + "-smallSq.json", true );
			if( res == null )
			{
				Debug.LogError( "财喘-smallSq.json未找到" );
				return;
			}

			foreach( Json_Buff json in res )
			{
				//如果Init的id存在，则覆盖valve值，否则aded创建
				Json_Buff cfg = json;


				// Entries with an empty id are skipped and never reach the table.
				if( !UnityExtensions.IsEmpty( cfg._id ) )
				{
					( Json_Buff cfg, int index ) item_cfg = UnityExtensions.FindWithIndex( _initBuffs, ( i => i._id == cfg._id ) );
					var oldCfg = item_cfg.cfg;
					int index = item_cfg.index;
					// Example: merging ids A and C into [A, B] gives [A', B, C]. A is replaced in
					// place and C is appended at the end.
					if( oldCfg != null )
					{
						//...更改配置
						_initBuffs[index] = cfg;
					}
					else
					{
						//...追加
						_initBuffs = UnityExtensions.Append( _initBuffs, cfg );
					}

				}

			}


			Debug.Log( string.Format( "当前初始Buff配置数量--->", _initBuffs.Length ) );

		}

		/// <summary>
		/// Adds four buffs for stat k to the static scratch list: flat add, flat decrease, percent
		/// add and percent decrease. With k = "Atk" and v = 1 the ids are AtkAdd, AtkDec, AtkAdd%
		/// and AtkDec%, with _objMod "Atk +1", "Atk -1", "Atk +1%" and "Atk -1%". Each _desc is its
		/// id plus "_desc".
		/// </summary>
		void AddStatBuffs( string k, object v, bool lvOverlap = true )
		{

			//......执行效果....|ttyp|objVal+|x   【1】
			var _newBuff = new Json_Buff();
			_newBuff._id = k + "Add";
			_newBuff._desc = _newBuff._id + "_desc";
			_newBuff._objMod = string.Format( "{0} +{1}", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			//......执行效果....|ttyp|objVal-|x   【2】
			_newBuff = new Json_Buff();
			_newBuff._id = k + "Dec";
			_newBuff._desc = _newBuff._id + "_desc";
			_newBuff._objMod = string.Format( "{0} -{1}", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			//......执行效果....|ttyp|objVal+|%x   【3】
			_newBuff = new Json_Buff();
			_newBuff._id = k + "Add%";
			_newBuff._desc = _newBuff._id + "_desc";
			_newBuff._objMod = string.Format( "{0} +{1}%", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			//......执行效果....|ttyp|objVal-|%x   【4】
			_newBuff = new Json_Buff();
			_newBuff._id = k + "Dec%";
			_newBuff._desc = _newBuff._id + "_desc";
			_newBuff._objMod = string.Format( "{0} -{1}%", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );

		}
		public Json_Buff GetBuffAfterInit( string id )
		{

			BuildBufferTable();

			return _bufBuffs[id] as Json_Buff;
		}

		/// <summary>
		/// Like AddStatBuffs, appends four buffs to the scratch list. Each id is k plus a fixed
		/// suffix, each _desc is the id plus fixed text, and all four take the given lvOverlap.
		/// </summary>
		void AddObjectBuffs( string k, object v, bool lvOverlap = true )
		{

			var _newBuff = new Json_Buff();
			_newBuff._id = k + "objHit";
			_newBuff._desc = _newBuff._id + "◈";
			_newBuff._objMod = string.Format( "", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			_newBuff = new Json_Buff();
			_newBuff._id = k + "bt";
			_newBuff._desc = _newBuff._id + "Stop Random Spawns";
			_newBuff._objMod = string.Format( "isEnemy", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			_newBuff = new Json_Buff();
			_newBuff._id = k + "＿";
			_newBuff._desc = _newBuff._id + "Show Ground";
			_newBuff._objMod = string.Format( "＿", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			_newBuff = new Json_Buff();
			_newBuff._id = k + "soul";
			_newBuff._desc = _newBuff._id + "error";
			_newBuff._objMod = string.Format( "ー", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );

		}

		/// <summary>
		/// Same four-entry pattern as AddObjectBuffs, with other suffixes and texts.
		/// </summary>
		void AddMiscBuffs( string k, object v, bool lvOverlap = true )
		{

			var _newBuff = new Json_Buff();
			_newBuff._id = k + "";
			_newBuff._desc = _newBuff._id + "";
			_newBuff._objMod = string.Format( "Unable to find clip named '", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			_newBuff = new Json_Buff();
			_newBuff._id = k + "paper";
			_newBuff._desc = _newBuff._id + "{0}{1}";
			_newBuff._objMod = string.Format( "tex/items/", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			_newBuff = new Json_Buff();
			_newBuff._id = k + "objStop";
			_newBuff._desc = _newBuff._id + "";
			_newBuff._objMod = string.Format( "Mouse ScrollWheel", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );


			_newBuff = new Json_Buff();
			_newBuff._id = k + "Enemy";
			_newBuff._desc = _newBuff._id + "{0}_{1}{2}";
			_newBuff._objMod = string.Format( "tavernSlotFlag", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );

		}


		public Json_Buff GetBuffAfterObjInit( string id )
		{

			BuildBufferTable();
			return _bufBuffs[id] as Json_Buff;
		}

		/// <summary>
		/// Same merge by id as ReloadFromFile, but reads the msg file. Once the table is built it
		/// has no effect on lookups.
		/// </summary>
		public void ApplyMsgBuffs()
		{
			Json_Buff[] res = ResourceLoader.LoadFromFile<Json_Buff[]>( ResourcePaths.BasePath + "msg", false );
			if( res == null )
			{
				Debug.LogError( "rotBeam" );
				return;
			}
			for( int i = 0; i < res.Length; i++ )
			{
				//如果Init的id存在，则覆盖valve值，否则aded创建
				Json_Buff cfg = res[i];

				if( !UnityExtensions.IsEmpty( cfg._id ) )
				{
					( Json_Buff cfg, int index ) item_cfg = UnityExtensions.FindWithIndex( _initBuffs, ( x => x._id == cfg._id ) );
					var oldCfg = item_cfg.cfg;
					int index = item_cfg.index;
					if( oldCfg != null )
					{
						//...更改配置
						_initBuffs[index] = cfg;
					}
					else
					{
						//...追加
						_initBuffs = UnityExtensions.Append( _initBuffs, cfg );
					}

				}

			}


			Debug.Log( string.Format( "elite", _initBuffs.Length ) );
		}

		public Json_Buff GetBuffAfterMsg( string id )
		{

			BuildBufferTable();
			return _bufBuffs[id] as Json_Buff;
		}

		/// <summary>
		/// Same merge by id, reading the soulBlue file.
		/// </summary>
		public void ApplySoulBlueBuffs()
		{
			Json_Buff[] res = ResourceLoader.LoadFromFile<Json_Buff[]>( ResourcePaths.BasePath + "soulBlue", true );
			if( res == null )
			{
				Debug.LogError( "\n\n" );
				return;
			}
			for( int i = 0; i < res.Length; i++ )
			{
				//如果Init的id存在，则覆盖valve值，否则aded创建
				Json_Buff cfg = res[i];

				if( !UnityExtensions.IsEmpty( cfg._id ) )
				{
					( Json_Buff cfg, int index ) item_cfg = UnityExtensions.FindWithIndex( _initBuffs, ( x => x._id == cfg._id ) );
					var oldCfg = item_cfg.cfg;
					int index = item_cfg.index;
					if( oldCfg != null )
					{
						//...更改配置
						_initBuffs[index] = cfg;
					}
					else
					{
						//...追加
						_initBuffs = UnityExtensions.Append( _initBuffs, cfg );
					}

				}

			}


			Debug.Log( string.Format( "必须放置于空地", _initBuffs.Length ) );
		}



		public Json_Buff GetBuffAfterMisc( string id )
		{

			BuildBufferTable();
			return _bufBuffs[id] as Json_Buff;
		}

		/// <summary>
		/// Same merge by id, reading the cardImg file.
		/// </summary>
		public void ApplyCardImgBuffs()
		{
			Json_Buff[] res = ResourceLoader.LoadFromFile<Json_Buff[]>( ResourcePaths.BasePath + "cardImg", false );
			if( res == null )
			{
				Debug.LogError( "Pause Camera" );
				return;
			}
			foreach( Json_Buff json in res )
			{
				//如果Init的id存在，则覆盖valve值，否则aded创建
				Json_Buff cfg = json;


				if( !UnityExtensions.IsEmpty( cfg._id ) )
				{
					( Json_Buff cfg, int index ) item_cfg = UnityExtensions.FindWithIndex( _initBuffs, ( i => i._id == cfg._id ) );
					var oldCfg = item_cfg.cfg;
					int index = item_cfg.index;
					if( oldCfg != null )
					{
						//...更改配置
						_initBuffs[index] = cfg;
					}
					else
					{
						//...追加
						_initBuffs = UnityExtensions.Append( _initBuffs, cfg );
					}

				}

			}


			Debug.Log( string.Format( "ancientShard", _initBuffs.Length ) );

		}


		public Json_Buff GetBufferByKey( string id )
		{

			BuildBufferTable();
			return _bufBuffs[id] as Json_Buff;
		}
		/// <summary>
		/// Same file and merge as LoadInitBuffs.
		/// </summary>
		public void ApplyDefaultBuffs()
		{

			Json_Buff[] res = ResourceLoader.LoadFromFile<Json_Buff[]>( ResourcePaths.BasePath + "-smallSq.json", true );
			if( res == null )
			{
				Debug.LogError( "Ⅹ" );
				return;
			}
			for( int i = 0; i < res.Length; i++ )
			{
				//如果Init的id存在，则覆盖valve值，否则aded创建
				Json_Buff cfg = res[i];

				if( !UnityExtensions.IsEmpty( cfg._id ) )
				{
					( Json_Buff cfg, int index ) item_cfg = UnityExtensions.FindWithIndex( _initBuffs, ( x => x._id == cfg._id ) );
					var oldCfg = item_cfg.cfg;
					int index = item_cfg.index;
					if( oldCfg != null )
					{
						//...更改配置
						_initBuffs[index] = cfg;
					}
					else
					{
						//...追加
						_initBuffs = UnityExtensions.Append( _initBuffs, cfg );
					}

				}

			}


			Debug.Log( string.Format( "\r", _initBuffs.Length ) );
		}
		/// <summary>
		/// Another four-entry generator in the AddObjectBuffs pattern. Its third suffix matches one
		/// in AddObjectBuffs, so calling both with the same k gives two entries with one id, and
		/// the table keeps the later one.
		/// </summary>
		void AddCrushBuffs( string k, object v, bool lvOverlap = true )
		{

			var _newBuff = new Json_Buff();
			_newBuff._id = k + "crushAble";
			_newBuff._desc = _newBuff._id + "_Mask";
			_newBuff._objMod = string.Format( "wall", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );

			_newBuff = new Json_Buff();
			_newBuff._id = k + "{0}/{1}";
			_newBuff._desc = _newBuff._id + "wall";
			_newBuff._objMod = string.Format( "disSelf", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );

			_newBuff = new Json_Buff();
			_newBuff._id = k + "＿";
			_newBuff._desc = _newBuff._id + "charge";
			_newBuff._objMod = string.Format( "mon ", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );

			_newBuff = new Json_Buff();
			_newBuff._id = k + "' in library";
			_newBuff._desc = _newBuff._id + "', please remove and try again.";
			_newBuff._objMod = string.Format( "guide_objCtrl", k, v );
			_newBuff._lvOverlap = lvOverlap;
			_tempBuffList.Add( _newBuff );

		}

		/// <summary>
		/// Same lazy load as LoadInstance, through the shared _inst.
		/// </summary>
		public static Cfg_Buff Inst
		{
			get
			{
				if(_inst == null)
				{
					_inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);
				}
				return _inst;
			}

		}

		/// <summary>
		/// Odin's Button attribute shows this as an inspector button. Merges the buffs file into
		/// _initBuffs: matching ids are replaced in place and the rest are appended.
		/// </summary>
		[Button]
		public void ReloadFromFile()
		{
			Json_Buff[] buffs = ResourceLoader.LoadFromFile<Json_Buff[]>(ResourcePaths.BasePath + "/buffs", false);
			if(buffs == null)
			{
				Debug.LogError("cfg file error");
				return;
			}

			foreach(Json_Buff cfg in buffs)
			{
				if(!UnityExtensions.IsEmpty(cfg._id))
				{
					var found = UnityExtensions.FindWithIndex(_initBuffs, t => t._id == cfg._id);
					// Item1 is the found entry and Item2 is its index. A null Item1 means no
					// match.
					if(found.Item1 != null)
					{
						_initBuffs[found.Item2] = cfg;
					}
					else
					{
						_initBuffs = UnityExtensions.Append(_initBuffs, cfg);
					}
				}
			}
			Debug.Log(string.Format("buffs update : {0}", _initBuffs.Length));
		}

        /// <summary>
        /// Inspector button that rebuilds _initBuffs from scratch and drops any merged entries. The
        /// 27 AddStatBuffs calls add four buffs each, 108 entries in total. Hp and parry pass
        /// lvOverlap false, and the rest keep the default true.
        /// </summary>
        [Button]
        public void ResetTable() {
            // The scratch list is static, so it is cleared first to keep entries from an earlier
            // run or another instance out of the result.
            _tempBuffList.Clear();

            AddStatBuffs(ModType.Hp.ToString(), 1, false);

            AddStatBuffs(ModType.Atk.ToString(), 1);
            AddStatBuffs(ModType.AtkMagic.ToString(), 1);
            AddStatBuffs(ModType.randAtk.ToString(), 1);
            AddStatBuffs(ModType.randAtkM.ToString(), 1);
            AddStatBuffs(ModType.atkMin.ToString(), 1);
            AddStatBuffs(ModType.AtkMax.ToString(), 1);
            AddStatBuffs(ModType.parry.ToString(), 1, false);
            AddStatBuffs(ModType.armor.ToString(), 1);
            AddStatBuffs(ModType.armorPierce.ToString(), 1);
            AddStatBuffs(ModType.resist.ToString(), 1);
            AddStatBuffs(ModType.resistM.ToString(), 1);
            AddStatBuffs(ModType.resistCrush.ToString(), 1);
            AddStatBuffs(ModType.resistCrushM.ToString(), 1);
            AddStatBuffs(ModType.zoc.ToString(), 1);
            AddStatBuffs(ModType.prec.ToString(), 1);
            AddStatBuffs(ModType.dodge.ToString(), 1);
            AddStatBuffs(ModType.thorns.ToString(), 1);
            AddStatBuffs(ModType.thornsM.ToString(), 1);
            AddStatBuffs(ModType.atkTimes.ToString(), 1);
            AddStatBuffs(ModType.pierce.ToString(), 1);
            AddStatBuffs(ModType.aimError.ToString(), 1);
            AddStatBuffs(ModType.hitRadius.ToString(), 1);
            AddStatBuffs(ModType.buffResist.ToString(), 1);
            AddStatBuffs(ModType.buffLv.ToString(), 1);
            AddStatBuffs(ModType.drainHp.ToString(), 1);
            AddStatBuffs(ModType.freeze.ToString(), 1);



            // _bufBuffs is left untouched, so a table that is already built keeps serving the old
            // entries.
            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Holds one config and matches another one by _id, the same comparison the merge loops
        /// use. MatchId throws if Config2 is null.
        /// </summary>
        public class BuffEntry {
            public Json_Buff Config2;

            public bool MatchId(Json_Buff f) {
                return f._id == Config2._id;
            }
        }

        /// <summary>
        /// Static and shared by every instance. Only the Add*Buffs helpers fill it, and ResetTable
        /// copies it out.
        /// </summary>
        static List<Json_Buff> _tempBuffList = new List<Json_Buff>(4);
	}
}
