/*
 * Lazily loads a single Cfg_Buff asset from Resources and caches it in the static _inst. On first
 * use it builds a Hashtable index of _initBuffs keyed by _id, then answers id lookups from it. The
 * Add helpers each append four generated Json_Buff entries to _tempBuffList, built from a key, a
 * value and an overlap flag.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame{

public partial class Cfg_Buff : ScriptableObject, IPoolable
{
	/// <summary>
	/// All three accessors work the same way: the first call loads the asset named after the class
	/// and caches it in _inst. If nothing loads, _inst stays null and the next call tries again.
	/// </summary>
	public static Cfg_Buff GetInstance2()
	{
		if(_inst == null){ _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name); }
		return _inst;
	}

	public static Cfg_Buff GetInstance()
	{
		if(_inst == null){ _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name); }
		return _inst;
	}

	public static Cfg_Buff FetchInstance()
	{
		if(_inst == null){ _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name); }
		return _inst;
	}

	void EnsureBuffTable3()
	{
		// The index is built only once and later calls reuse it. Each entry is stored under its
		// _id, so a repeated id keeps the last entry, and an empty array gives an empty table. 181
		// is only the starting capacity.
		if(_bufBuffs == null)
		{
			_bufBuffs = new Hashtable(181);
			for(int i = 0; i < _initBuffs.Length; i++){ var buf = _initBuffs[i]; _bufBuffs[buf._id] = buf; }
		}
	}

	void EnsureBuffTableSizedAlt()
	{
		if(_bufBuffs == null)
		{
			// This builds the same contents as above, starting from a smaller capacity.
			_bufBuffs = new Hashtable(52);
			for(int i = 0; i < _initBuffs.Length; i++){ var buf = _initBuffs[i]; _bufBuffs[buf._id] = buf; }
		}
	}

	public Json_Buff FindBuffCached(string bufid)
	{
		EnsureBuffTable();
		// Hashtable returns null for a missing key, and the as cast gives null for a value that is
		// not a Json_Buff, so callers must handle null. A null bufid throws ArgumentNullException.
		return _bufBuffs[bufid] as Json_Buff;
	}

	public Json_Buff FindBuff5(string bufid)
	{
		EnsureBuffIndex();
		return _bufBuffs[bufid] as Json_Buff;
	}

	public Json_Buff FindBuffLookup(string bufid)
	{
		RebuildLookup();
		return _bufBuffs[bufid] as Json_Buff;
	}

	public Json_Buff FindBuffSafe(string bufid)
	{
		EnsureBuffTable2();
		return _bufBuffs[bufid] as Json_Buff;
	}

	void AddEffectBuffEntries(string k, object v, bool b = true)
	{
		// Each _id is k plus a fixed suffix, and each _desc is that _id plus another suffix. All
		// four entries take _lvOverlap from b, which defaults to true.
		var buff = new Json_Buff();
		buff._id = k + "pfb/fx/";
		buff._desc = buff._id + "num";
		buff._objMod = string.Format("_g", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "{0} x{1}";
		buff._desc = buff._id + "/trueNames";
		buff._objMod = string.Format("{0}年{1}月", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "getItem";
		buff._desc = buff._id + "Fire1";
		buff._objMod = string.Format("", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "addCard";
		buff._desc = buff._id + "tex/ui/";
		buff._objMod = string.Format("超出边界", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
	}
	void AddSpawnBuffEntries(string k, object v, bool b = true)
	{
		var buff = new Json_Buff();
		// The first two entries both get an _id equal to k, so indexing them by _id would keep
		// only one.
		buff._id = k + "";
		buff._desc = buff._id + "[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ";
		buff._objMod = string.Format("", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "";
		buff._desc = buff._id + "addCard";
		// k and v fill the pattern; for example, k = "atk" and v = 5 give "atk +5".
		buff._objMod = string.Format("{0} +{1}", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "cardUse";
		buff._desc = buff._id + "vipReach";
		buff._objMod = string.Format("0100", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "magic_pillarblast";
		buff._desc = buff._id + "chest1";
		buff._objMod = string.Format("10", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
	}
	void AddTipBuffs(string k, object v, bool b = true)
	{
		var buff = new Json_Buff();
		buff._id = k + "magic_projectiles";
		buff._desc = buff._id + "_desc";
		buff._objMod = string.Format("melee", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "RandomSpawnsCoroutine";
		buff._desc = buff._id + "elite";
		buff._objMod = string.Format("treasure", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "caster isSelf";
		buff._desc = buff._id + ".";
		buff._objMod = string.Format("kill", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
		buff = new Json_Buff();
		buff._id = k + "CanvasTips";
		buff._desc = buff._id + "guide_3";
		buff._objMod = string.Format("Add", k, v);
		buff._lvOverlap = b;
		_tempBuffList.Add( buff );
	}
}

}
