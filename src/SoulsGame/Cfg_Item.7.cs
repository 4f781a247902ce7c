/*
 * Lazily loads one Cfg_Item asset from Resources, named after the type, through several equivalent
 * static accessors that share the cached _inst field. It also looks up Json_Item entries by id in
 * _bufItems, and compares two keys by their items' sort order.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
	public partial class Cfg_Item : ScriptableObject, IPoolable
	{
		public static Cfg_Item ResolveInstance ( )
		{
			// The load runs only while _inst is still null, so later calls reuse the cached asset.
			if ( _inst == null )
			{
				_inst = Resources . Load < Cfg_Item > ( typeof ( Cfg_Item ) . Name )  ;
			}
			return _inst ;
		}
		public void ResetInitItems2 ( )
		{
			// The array is replaced with an empty one, not null, so code that reads it still gets
			// an array.
			_initItems = new Json_Item[0] ;
		}
		public static Cfg_Item FetchInstance ( )
		{
			if ( _inst == null )
			{
				_inst = Resources . Load < Cfg_Item > ( typeof ( Cfg_Item ) . Name )  ;
			}
			return _inst ;
		}
		public static Cfg_Item Inst
		{
			get { if ( _inst == null ) { _inst = Resources . Load < Cfg_Item > ( typeof ( Cfg_Item ) . Name ) ; } return _inst ; }
		}
		public void ClearInitItems ( )
		{
			_initItems = new Json_Item[0] ;
		}
		public static int CompareSortOrder ( string firstKey , string secondKey )
		{
			// Keys that SortKeyRules.IsRuleKey accepts are turned into a rule id and found in the
			// rule source; other keys are looked up as plain item ids.
			Json_Item firstItem = SortKeyRules . IsRuleKey ( firstKey ) ? GetRuleSource ( ) . FindRuleItem ( SortKeyRules . ToRuleId ( firstKey ) ) : GetItemSource ( ) . FindItem2 ( firstKey ) ;
			Json_Item secondItem = SortKeyRules . IsRuleKey ( secondKey ) ? GetRuleTable ( ) . FindRuleEntry ( SortKeyRules . ToRuleId ( secondKey ) ) : ReadInstance ( ) . FindItemEntry ( secondKey ) ;
			// Example: sort orders 3 and 5 give -2, so the first key sorts earlier.
			return firstItem . _sortOrder  -  secondItem . _sortOrder  ;
		}
		public static Cfg_Item ReadInstance ( )
		{
			if ( _inst == null )
			{
				_inst = Resources . Load < Cfg_Item > ( typeof ( Cfg_Item ) . Name )  ;
			}
			return _inst ;
		}
		public static Cfg_Item GetInstance ( )
		{
			if ( _inst == null )
			{
				_inst = Resources . Load < Cfg_Item > ( typeof ( Cfg_Item ) . Name )  ;
			}
			return _inst ;
		}
		public static Cfg_Item LoadInstance ( )
		{
			if ( _inst == null )
			{
				_inst = Resources . Load < Cfg_Item > ( typeof ( Cfg_Item ) . Name )  ;
			}
			return _inst ;
		}
		public Json_Item LookupItem ( string id )
		{
			EnsureItemTable (  )  ;
			// The ensure call comes first so _bufItems is filled before indexing; the as cast
			// gives null when the stored value is not a Json_Item.
			return _bufItems [ id ]  as Json_Item ;
		}
		public Json_Item GetItemById2 ( string id )
		{
			EnsureItemIndex (  )  ;
			return _bufItems [ id ]  as Json_Item ;
		}
		public static Cfg_Item AcquireInstance ( )
		{
			if ( _inst == null )
			{
				_inst = Resources . Load < Cfg_Item > ( typeof ( Cfg_Item ) . Name )  ;
			}
			return _inst ;
		}
		public Json_Item FindItemByIdentifier ( string id )
		{
			EnsureItemMap (  )  ;
			return _bufItems [ id ]  as Json_Item ;
		}
		public Json_Item FindItemById ( string id )
		{
			EnsureItemHash (  )  ;
			return _bufItems [ id ]  as Json_Item ;
		}
	}
}
