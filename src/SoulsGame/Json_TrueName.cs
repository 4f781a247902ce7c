/*
 * Holds one serialized true-name entry from data, with its localized name and description and a
 * per-level list of parsed object modifiers. getLvModList parses the _objMod strings into the
 * _rtObjMod cache on its first call, then returns the entry for a level.
 */
using JsonFx.Json;
using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame{
[Serializable]
public class Json_TrueName : IIndexed {
	public string _id;
	public string _name;
	public string _desc;
	public int _weight;
	public string _color;
	/// <summary>
	/// Entry i holds the modifier text for level i, and getLvModList never parses entry 0.
	/// </summary>
	public string[] _objMod;
	[System.NonSerialized]
	Json_XObjMod[][] _rtObjMod;
	public string _tag="";
	public float _addTradeVal=0.5f;
	public string rName { get{return UnityExtensions.Localize(_name);}}
	public string rDesc { get{return UnityExtensions.Localize(_desc);}}
	public int GetIndex(){ return _weight;}
	public int GetWeight(){ return _weight;}
	public int GetWeight2(){ return _weight;}
	public string GetDisplayName(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayName2(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayName4(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayName5(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayName7(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayName8(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayName9(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayName10(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayName11(){ return UnityExtensions.Localize(_name);}
	public string GetDisplayDesc(){ return UnityExtensions.Localize(_desc);}
	public string GetDisplayDesc2(){ return UnityExtensions.Localize(_desc);}
	public string GetDisplayDesc3(){ return UnityExtensions.Localize(_desc);}
	public string GetDisplayDesc4(){ return UnityExtensions.Localize(_desc);}
	public string GetDisplayDesc5(){ return UnityExtensions.Localize(_desc);}
public Json_XObjMod[] getLvModList(int setLv=-1,bool resetLvRel=false){
	if(_objMod==null || _objMod.Length<1)return null;
	// -1 means no level was given, so level 1 is used.
	if(setLv==-1)setLv=1;
	// Parsing happens once, and later calls reuse the cache unless resetLvRel forces a rebuild.
	if(_rtObjMod==null || resetLvRel){
		_rtObjMod = new Json_XObjMod[_objMod.Length][];
		for(int i=1;i<_objMod.Length;i++){
			_rtObjMod[i] = _objMod[i].toXObjMods(1);
		}
	}
	// An out-of-range level picks the nearest parsed entry: with five _objMod entries, level 9
	// becomes 4 and level 0 becomes 1.
	setLv = Mathf.Clamp(setLv,1,_objMod.Length-1);
	return _rtObjMod[setLv]; 
}
}
}
