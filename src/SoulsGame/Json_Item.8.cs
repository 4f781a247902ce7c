/*
 * Adds lookup helpers to Json_Item that turn its raw config fields into runtime values. Cost
 * strings in _cost are parsed once into the shared _rtCost cache, and _objMod entries are
 * converted once into the shared _rtObjMod cache. After that, each call picks one level from the
 * cache by a clamped index. The other members read _useCmd, _name, _desc and _tag, sum attached
 * skill levels, price a cost list, and build a description string from modifier entries.
 */
using System;
using CommonCode;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
namespace SoulsGame
{
	public partial class Json_Item : IIndexed
	{
		/// <summary>
		/// Each _cost entry is one level, split on '|' into parts and each part on '_' into key and
		/// int; "a_3|b" gives {a,3} and {b,0}, with ReadOr filling in missing pieces.
		/// </summary>
		public CommonCode.KeyValI[] GetCost2(int lv = -1){
			if(_cost!=null&&_cost.Length>0){
				if(lv==-1)lv=1;
				// GetCostLevel fills the same _rtCost with different defaults, so whichever of the
				// two runs first decides the parsed values for both.
				if(_rtCost==null){
					_rtCost = new CommonCode.KeyValI[_cost.Length][];
					for(int i=0;i<_rtCost.Length;i++){
						var str = _cost[i].Split('|');
						_rtCost[i] = new CommonCode.KeyValI[str.Length];
						for(int j=0;j<str.Length;j++){
							var str2 = str[j].Split('_');
							_rtCost[i][j] = new CommonCode.KeyValI{_key=UnityExtensions.ReadOr<string>(str2,0,"{0}/{1}"),
								_val = UnityExtensions.ReadOr<int>(str2,1,0)};
						}
					}
				}
				// A -1 level becomes 1, then is clamped into the cache; with only one level, 1
				// clamps to 0.
				lv = Mathf.Clamp(lv,0,_rtCost.Length-1);
				return _rtCost[lv];
			}
			else return null;
		}

		public CommonCode.KeyValI[] GetCostLevel(int lv = -1){
			if(_cost!=null&&_cost.Length>0){
				if(lv==-1)lv=1;
				if(_rtCost==null){
					_rtCost = new CommonCode.KeyValI[_cost.Length][];
					for(int i=0;i<_rtCost.Length;i++){
						var str = _cost[i].Split('|');
						_rtCost[i] = new CommonCode.KeyValI[str.Length];
						for(int j=0;j<str.Length;j++){
							var str2 = str[j].Split('_');
							_rtCost[i][j] = new CommonCode.KeyValI{_key=UnityExtensions.ReadOr<string>(str2,0,"Glb"),
								_val = UnityExtensions.ReadOr<int>(str2,1,1)};
						}
					}
				}
				lv = Mathf.Clamp(lv,0,_rtCost.Length-1);
				return _rtCost[lv];
			}
			else return null;
		}

		public int Weight(){return _weight;}
		public int WeightValue(){return _weight;}


		/// <summary>
		/// Shares _rtObjMod with the other three getters; each _objMod entry becomes one level's
		/// array through ToObjModArr(0).
		/// </summary>
		public Json_XObjMod[] GetObjMods(int lv=-1)
		{
			if(_objMod==null||_objMod.Length<=0)return null;
			if(lv==-1)lv=1;
			if(_rtObjMod==null){
				_rtObjMod = new Json_XObjMod[_objMod.Length][];
				for(int i=0;i<_objMod.Length;i++){
					_rtObjMod[i] = _objMod[i].ToObjModArr(0);
				}
			}
			// The lower bound of 1 means that, with two or more entries, entry 0 is never returned
			// here.
			lv = Mathf.Clamp(lv,1,_objMod.Length-1);
			return _rtObjMod[lv];
		}
		public Json_XObjMod[] GetObjModList(int lv=-1)
		{
			if(_objMod==null||_objMod.Length<=0)return null;
			if(lv==-1)lv=1;
			if(_rtObjMod==null){
				_rtObjMod = new Json_XObjMod[_objMod.Length][];
				for(int i=0;i<_objMod.Length;i++){
					_rtObjMod[i] = _objMod[i].ToObjModArr(0);
				}
			}
			// Unlike its siblings, this getter clamps from 0, so level 0 can be returned.
			lv = Mathf.Clamp(lv,0,_objMod.Length-1);
			return _rtObjMod[lv];
		}
		public Json_XObjMod[] GetObjModsFrom(int lv=-1)
		{
			if(_objMod==null||_objMod.Length<=0)return null;
			// Defaults to 0, but the clamp below still raises it to 1.
			if(lv==-1)lv=0;
			if(_rtObjMod==null){
				_rtObjMod = new Json_XObjMod[_objMod.Length][];
				for(int i=0;i<_objMod.Length;i++){
					_rtObjMod[i] = _objMod[i].ToObjModArr(0);
				}
			}
			lv = Mathf.Clamp(lv,1,_objMod.Length-1);
			return _rtObjMod[lv];
		}
		public Json_XObjMod[] GetObjModsTail(int lv=-1)
		{
			if(_objMod==null||_objMod.Length<=0)return null;
			if(lv==-1)lv=0;
			if(_rtObjMod==null){
				_rtObjMod = new Json_XObjMod[_objMod.Length][];
				for(int i=0;i<_objMod.Length;i++){
					_rtObjMod[i] = _objMod[i].ToObjModArr(0);
				}
			}
			lv = Mathf.Clamp(lv,1,_objMod.Length-1);
			return _rtObjMod[lv];
		}

		/// <summary>
		/// For idx 0, piece 1 of the split text gives the arguments; a missing piece falls back to
		/// the default string.
		/// </summary>
		public string GetRelicText(int idx){
			var str = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), 'K');
			// The piece after the idx-th 'K' is split on '`' into arguments, which are formatted
			// into piece 0.
			var str2 = UnityExtensions.ReadOr<string>(str, idx + 1, "' in library").Split('`');
			return UnityExtensions.FormatWith<string>(str[0], str2);
		}


		/// <summary>
		/// All six of these members give the same answer: whether _useCmd holds text.
		/// </summary>
		public bool rCanUse{get{return UnityExtensions.HasText(_useCmd);}}

		public bool CanUseCmd(){return UnityExtensions.HasText(_useCmd);}
		public bool CmdAvailable(){return UnityExtensions.HasText(_useCmd);}
		public bool HasUseCmd3(){return UnityExtensions.HasText(_useCmd);}
		public bool IsUsable(){return UnityExtensions.HasText(_useCmd);}
		public bool IsUsableFlag(){return UnityExtensions.HasText(_useCmd);}


		public string Name(){return UnityExtensions.Localize(_name);}
		public string NameText(){return UnityExtensions.Localize(_name);}
		public string NameLabel(){return UnityExtensions.Localize(_name);}
		public string NameAlt(){return UnityExtensions.Localize(_name);}
		public string DisplayName2(){return UnityExtensions.Localize(_name);}
		public string DescriptionText2(){return UnityExtensions.Localize(_desc);}

		/// <summary>
		/// Without the prompt tag, this is the number of _objMod levels; otherwise it sums skill
		/// level counts and card skill data lengths, starting from 0.
		/// </summary>
		public int SkillTotal(){
			if(!HasPromptTag())return _objMod.Length;
			int lv=0;
			foreach(var x in _attachSkills)lv=UnityExtensions.SumInts(lv,x.LevelCount());
			foreach(var x in _attachCardSkills)lv=UnityExtensions.SumInts(lv,x.DataLength());
			return lv;
		}

		public int MaxSkillTotal(){
			if(!rCanLevelUp())return _objMod.Length;
			// Starts from 1, unlike SkillTotal, which starts from 0.
			int lv=1;
			foreach(var x in _attachSkills)lv=UnityExtensions.SumInts(lv,x.rMaxLv);
			foreach(var x in _attachCardSkills)lv=UnityExtensions.SumInts(lv,x.LevelCount());
			return lv;
		}

		public bool HasTagMark(){
			return _tag.Contains("Ⅷ");
		}

		public bool HasMultipleLevels(){
			// A null _objMod also counts as having multiple levels.
			return _objMod == null || _objMod.Length > 1;
		}

		/// <summary>
		/// Starts at 1 and adds sell price times count for each cost entry whose item resolves; two
		/// of an item selling for 5 gives 11. Keys that don't resolve add nothing.
		/// </summary>
		public int GetCostTotal(int CurLv=0){
			var g = rCost(CurLv);
			if(g==null)return 1;
			int d = 1;
			foreach(var d1 in g){
				var it = Cfg_Item.FetchInstance().EnsureItemBufferOnce(d1._key);
				if(it!=null)d+=it.GetSellPrice(1)*d1._val;

			}
			return d;
		}

		public bool IsNotTreasureNode(){
			return !_useCmd.Contains("ui_nodeTreasure");
		}

		public bool rCanBuyQz(){
			return !_useCmd.Contains("checkInitGrids end");
		}

		public string GetDesc(int lv, Json_XObjMod[] attachMy, Json_XObjMod[] attachRoom, 
		                      bool isShowDirEnd=false, string dir="", string posID=null){
			var sb = new StringBuilder();

			// The header is written only when isShowDirEnd is set, and the branch depends on
			// whether posID is empty and whether dir matches Sgm.C_Up.
			if(isShowDirEnd){
				if(posID.IsNullOrEmpty()){
					var g1 = "tk2dUICamera - Physics2D raycast only works with orthographic cameras.".Add(posID);
					sb.Append(g1).Append('\n');
				}
				else if(dir.EqualsFast(Sgm.C_Up)){
					var g1 = "ⅩⅤ".Add(Sgm.CUpRandom).Add(">").Add(posID);
					sb.Append(g1).Append('\u0010');
				}else{
					var g1 = "0110".Add(Sgm.CDownCurPos);
					sb.Append(g1).Append('★');
				}
			}


			var objMods = new List<Json_XObjMod>(4);
			var objModsThis = rObjMod(lv);
			// AddRange throws if rObjMod returns null, so this level must have modifiers; null
			// attachMy or attachRoom lists are skipped.
			objMods.AddRange(objModsThis);
			if(attachMy!=null)objMods.AddRange(attachMy);
			if(attachRoom!=null)objMods.AddRange(attachRoom);

			int d=1;
			foreach(var x in objMods){
				// A separator goes before every entry after the first; when the counter is a
				// multiple of 7 (with isShowDirEnd) or of 5 (without), it is a single character,
				// so d=5 without isShowDirEnd appends '|'.
				if(d>1){
					if(isShowDirEnd){
						if(d%7==0)sb.Append('/');
						else sb.Append("sp_endPos");
					}
					else{
						if(d%5==0)sb.Append('|');
						else sb.Append("kill");
					}
				}

				sb.Append(x._modType.Str());
				var e1 = x._isRateVal;
				// The listed types always use the rate format, whatever _isRateVal says.
				switch(x._modType){
				case ModType.atkMin:
				case ModType.AtkMax:
				case ModType.parry:
				case ModType.parryHold:
				case ModType.parryBreak:
				case ModType.armor:
				case ModType.armorPierce:
				case ModType.atkDecay:
				case ModType.resist:
				case ModType.resistM:
				case ModType.resistCrush:
				case ModType.resistCrushM:
				case ModType.zoc:
				case ModType.prec:
				case ModType.dodge:
				case ModType.thorns:
				case ModType.thornsM:
				case ModType.atkTimes:
				case ModType.pierce:
				case ModType.aimError:
					e1=true;
					break;
				}

				// The moveSpeed sign is flipped, so an _opVal of 3 is formatted as -3.
				var e2 = x._modType != ModType.moveSpeed? x._opVal : -x._opVal;
				if(!e1){
					sb.Append(string.Format("iconGlow", e2));
				}else{
					sb.Append(string.Format("hero", e2));
				}

				d++;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Fields keep their defaults, and both caches are built on first access.
		/// </summary>
		public Json_Item(){
		}
	}


}
