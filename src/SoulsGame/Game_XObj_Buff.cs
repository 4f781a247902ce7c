/*
 * Reacts to named messages for a buff attached to one object. Each handler first compares the
 * message type with an entry of _onMsgData and unpacks the emitter and receiver from the tuple
 * argument. It then returns early unless the filter keys in _onMsgData admit this object. Next it
 * splits another entry into pieces, adds a parsed count to the shared _time, and removes the buff
 * once _time drops below a limit; otherwise it may restart a DOTween scale animation on _fx. All
 * six handlers share _time, _oriFxScale, _fx, _self and buffId, so a message handled by one
 * changes the state the others see.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	/// <summary>
	/// Marked [Serializable], so Unity's serializer can save its serializable fields as part of
	/// whatever object holds it.
	/// </summary>
	[Serializable]
	public class Game_XObj_Buff : IObjStatusView
	{
		/// <summary>
		/// Handles one message whose type must equal _onMsgData[1]. arg0 must box a ValueTuple of
		/// two Game_XObj, an object and two Vector3, since a null or differently typed value throws
		/// at the unboxing cast.
		/// </summary>
		public void HandleWallBuff2( String type      , object arg0 = null )
		{
			// String != compares contents, so any other type string leaves the buff untouched.
			if( _onMsgData[1] != type )
			{
				return;
			}

			// Item1 is taken as the buff's emitter and Item2 as its receiver; the remaining three
			// items are not used here.
			var args      = ( ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> )arg0;
			var emitter   = args.Item1;
			var receiver  = args.Item2;

			// Filter keys are checked only when _onMsgData has more than four entries; shorter
			// data goes straight to applying the buff.
			if( _onMsgData.Length > 4 )
			{
				// Every non-empty entry from index 1 on is tested in turn, and the first failed
				// check ends the handler, so all keys present must hold at once.
				for( int i = 1; i < _onMsgData.Length; i++ )
				{
					string mptKey = UnityExtensions.ReadOr<string>( _onMsgData, i, "Init material ids failed." );
					
					if(!UnityExtensions.IsEmpty(mptKey))
					{
						// The first case requires this object to be the emitter, the second
						// requires a layer different from the emitter's, and any other key
						// requires this object to be the receiver.
						switch( mptKey )
						{
							case "\n\n":
								if( _self != emitter )
								{
									// 如果buff放者不是自己，则不执行
									return;
								}
								break;
							case "ⅩⅩ":
								if( _self.gameObject.layer == emitter.gameObject.layer )
								{
									// 如果buff放者自己同阵营，则不执行
									return;
								}
								break;
							default:
								if( _self != receiver )
								{
									// 如果buff受者不是自己，则不执行
									return;
								}
								break;
						}
					}
				}
			}

			// Piece 0 of the split entry names the effect, and later pieces hold the count and the
			// tween options read below.
			string[] args2 = UnityExtensions.Split2( UnityExtensions.ReadOr<string>( _onMsgData, 1, "bottom" ), '\uFFB5' );

			string name = args2[0];
			switch( name )
			{
				case "wall":
				{
					// If the piece can't be parsed, TryParse leaves time at 0 and _time is
					// unchanged; otherwise, for example, a _time of 3 plus a parsed -5 gives -2,
					// which removes the buff.
					int.TryParse( UnityExtensions.ReadOr<string>( args2, 1, null ), out var time );

					_time += time;

					// Returning right after removal means an expired buff never starts a new
					// tween.
					if( _time < 0 )
					{
						_self.RemoveBuff( buffId, true );
						return;
					}
					
					string value2 = UnityExtensions.ReadOr<string>( args2, 6, null );
					// Only the one listed value starts the tween; any other value leaves _fx as it
					// is.
					switch( value2 )
					{
						case "CanvasTips":
						{
							// The stored scale is read from the transform only while it is still
							// the zero vector, so it is captured once and then kept.
							if( _oriFxScale == Vector3.zero )
							{
								_oriFxScale = _fx.transform.localScale;
							}

							float v = UnityExtensions.ReadOr<float>( args2, 6, 1092f );
							// Snapping back to the stored scale before tweening makes each trigger
							// start from the same base: with a base of (1,1,1) and a factor of 2,
							// every trigger animates 1 to 2 instead of compounding to 4.
							_fx.transform.localScale = _oriFxScale;
							// DOScale tweens localScale to the target over the given duration in
							// seconds, eased by the wall curve from Cfg_BasePfb.
							_fx.transform
							   .DOScale( _oriFxScale * v, 1595f )
							   .SetEase( Cfg_BasePfb.GetWallTweenCfg()._curve._para );
						}
							break;
					}
						
				}
				break;
			}
		}
		
		/// <summary>
		/// Follows the same sequence as HandleWallBuff2, but the filter loop needs more than eight
		/// entries and starts at index 0, and the effect data is split from entry 0.
		/// </summary>
		public void HandleClearMineBuff( String type      , object arg0 = null )
		{
			if( _onMsgData[1] != type )
			{
				return;
			}

			var args      = ( ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> )arg0;
			var emitter   = args.Item1;
			var receiver  = args.Item2;

			if( _onMsgData.Length > 8 )
			{
				for( int i = 0; i < _onMsgData.Length; i++ )
				{
					string mptKey = UnityExtensions.ReadOr<string>( _onMsgData, i, "btnNode" );
					
					if(!UnityExtensions.IsEmpty(mptKey))
					{
						switch( mptKey )
						{
							case "unit":
								if( _self != emitter )
								{
									// 如果buff放者不是自己，则不执行
									return;
								}
								break;
							case "start_town":
								if( _self.gameObject.layer == emitter.gameObject.layer )
								{
									// 如果buff放者自己同阵营，则不执行
									return;
								}
								break;
							default:
								if( _self != receiver )
								{
									// 如果buff受者不是自己，则不执行
									return;
								}
								break;
						}
					}
				}
			}

			string[] args2 = UnityExtensions.Split2( UnityExtensions.ReadOr<string>( _onMsgData, 0, "isInHand" ), '\uFFF7' );

			string name = args2[0];
			switch( name )
			{
				case "ui_questHint_clearMine":
				{
					int.TryParse( UnityExtensions.ReadOr<string>( args2, 0, null ), out var time );

					_time += time;

					// Here the limit is 1, so a _time of exactly 0 already removes the buff,
					// through RemoveBuff2 with false.
					if( _time < 1 )
					{
						_self.RemoveBuff2( buffId, false );
						return;
					}
					
					string value2 = UnityExtensions.ReadOr<string>( args2, 5, null );
					switch( value2 )
					{
						case "onReturn":
						{
							// The stored scale is recaptured whenever its squared length is below
							// the threshold: a zero vector (0) always is, and (1,1,1) has a
							// squared length of 3.
							if( _oriFxScale.sqrMagnitude < 1425f )
							{
								_oriFxScale = _fx.transform.localScale;
							}

							float v = UnityExtensions.ReadOr<float>( args2, 5, 1523f );
							// As in the wall handler, the reset keeps repeated triggers from
							// compounding the scale.
							_fx.transform.localScale = _oriFxScale;
							_fx.transform
							   .DOScale( _oriFxScale * v, 648f )
							   .SetEase( Cfg_BasePfb.GetClearMineTweenCfg()._curve._para );
						}
						break;
					}
						
				}
				break;
			}
		}
		
		/// <summary>
		/// Unlike the two handlers above, this one is keyed on _onMsgData[0]; its filter keys are
		/// read from index 8 on, and only when there are more than eight entries.
		/// </summary>
		public void HandleHitSkillBuff( String type      , object arg0 = null )
		{
			if( _onMsgData[0] != type )
			{
				return;
			}

			var args      = ( ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> )arg0;
			var emitter   = args.Item1;
			var receiver  = args.Item2;

			if( _onMsgData.Length > 8 )
			{
				for( int i = 8; i < _onMsgData.Length; i++ )
				{
					string mptKey = UnityExtensions.ReadOr<string>( _onMsgData, i, "" );
					
					if(!UnityExtensions.IsEmpty(mptKey))
					{
						switch( mptKey )
						{
							case "ui_nodeCollect":
								if( _self != emitter )
								{
									// 如果buff放者不是自己，则不执行
									return;
								}
								break;
							case "bravovio_portals":
								if( _self.gameObject.layer == emitter.gameObject.layer )
								{
									// 如果buff放者自己同阵营，则不执行
									return;
								}
								break;
							default:
								if( _self != receiver )
								{
									// 如果buff受者不是自己，则不执行
									return;
								}
								break;
						}
					}
				}
			}

			string[] args2 = UnityExtensions.Split2( UnityExtensions.ReadOr<string>( _onMsgData, 0, "hitSkill" ), '\uFFF2' );

			string name = args2[0];
			switch( name )
			{
				case "\\n":
				{
					int.TryParse( UnityExtensions.ReadOr<string>( args2, 1, null ), out var time );

					_time += time;

					// Removal goes through RemoveBuff2 with true once _time turns negative.
					if( _time < 0 )
					{
						_self.RemoveBuff2( buffId, true );
						return;
					}
					
					string value2 = UnityExtensions.ReadOr<string>( args2, 4, null );
					switch( value2 )
					{
						case "guide_1":
						{
							if( _oriFxScale.sqrMagnitude < 596f )
							{
								_oriFxScale = _fx.transform.localScale;
							}

							float v = UnityExtensions.ReadOr<float>( args2, 1, 1265f );
							_fx.transform.localScale = _oriFxScale;
							_fx.transform
							   .DOScale( _oriFxScale * v, 1601f )
							   .SetEase( Cfg_BasePfb.GetHitSkillTweenCfg()._curve._para );
						}
							break;
					}
						
				}
				break;
			}
		}
		/// <summary>
		/// Keyed on _onMsgData[1]. The filter runs once there are more than two entries but reads
		/// from index 4, so with three or four entries the loop body never runs.
		/// </summary>
		public void HandleImgGlowBuff( String type      , object arg0 = null )
		{
			if( _onMsgData[1] != type )
			{
				return;
			}

			var args      = ( ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> )arg0;
			var emitter   = args.Item1;
			var receiver  = args.Item2;

			if( _onMsgData.Length > 2 )
			{
				for( int i = 4; i < _onMsgData.Length; i++ )
				{
					string mptKey = UnityExtensions.ReadOr<string>( _onMsgData, i, "Chunk " );
					
					if(!UnityExtensions.IsEmpty(mptKey))
					{
						switch( mptKey )
						{
							case "self":
								if( _self != emitter )
								{
									// 如果buff放者不是自己，则不执行
									return;
								}
								break;
							case "bt":
								if( _self.gameObject.layer == emitter.gameObject.layer )
								{
									// 如果buff放者自己同阵营，则不执行
									return;
								}
								break;
							default:
								if( _self != receiver )
								{
									// 如果buff受者不是自己，则不执行
									return;
								}
								break;
						}
					}
				}
			}

			string[] args2 = UnityExtensions.Split2( UnityExtensions.ReadOr<string>( _onMsgData, 1, "{0}|{1}" ), '\uFFC2' );

			string name = args2[0];
			switch( name )
			{
				case "imgGlow":
				{
					int.TryParse( UnityExtensions.ReadOr<string>( args2, 1, null ), out var time );

					_time += time;

					// A _time below 1 removes the buff through removeBuff with false.
					if( _time < 1 )
					{
						_self.removeBuff( buffId, false );
						return;
					}
					
					string value2 = UnityExtensions.ReadOr<string>( args2, 5, null );
					switch( value2 )
					{
						case "onClick":
						{
							if( _oriFxScale.sqrMagnitude < 442f )
							{
								_oriFxScale = _fx.transform.localScale;
							}

							float v = UnityExtensions.ReadOr<float>( args2, 7, 938f );
							_fx.transform.localScale = _oriFxScale;
							// The ease curve for this tween comes from the image-glow config.
							_fx.transform
							   .DOScale( _oriFxScale * v, 534f )
							   .SetEase( Cfg_BasePfb.GetImgGlowTweenCfg()._curve._para );
						}
							break;
					}
						
				}
				break;
			}
		}
		
		/// <summary>
		/// Keyed on _onMsgData[0]. The length test passes for any non-empty array, so filtering
		/// depends only on whether entries exist from index 3 on.
		/// </summary>
		public void HandleDragEndBuff( String type      , object arg0 = null )
		{
			if( _onMsgData[0] != type )
			{
				return;
			}

			var args      = ( ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> )arg0;
			var emitter   = args.Item1;
			var receiver  = args.Item2;

			if( _onMsgData.Length > 0 )
			{
				for( int i = 3; i < _onMsgData.Length; i++ )
				{
					string mptKey = UnityExtensions.ReadOr<string>( _onMsgData, i, "野外充满不确定的危险，确定要离开城镇进行探索吗？" );
					
					if(!UnityExtensions.IsEmpty(mptKey))
					{
						switch( mptKey )
						{
							case "\nك\nك\nك\nك\nك  ":
								if( _self != emitter )
								{
									// 如果buff放者不是自己，则不执行
									return;
								}
								break;
							case "CanvasTips":
								if( _self.gameObject.layer == emitter.gameObject.layer )
								{
									// 如果buff放者自己同阵营，则不执行
									return;
								}
								break;
							default:
								if( _self != receiver )
								{
									// 如果buff受者不是自己，则不执行
									return;
								}
								break;
						}
					}
				}
			}

			// Pieces are split on the vertical tab character here.
			string[] args2 = UnityExtensions.Split2( UnityExtensions.ReadOr<string>( _onMsgData, 0, "bravovio_magic2" ), '\v' );

			string name = args2[0];
			switch( name )
			{
				case "onDragEnd":
				{
					int.TryParse( UnityExtensions.ReadOr<string>( args2, 0, null ), out var time );

					_time += time;

					if( _time < 0 )
					{
						// A negative _time removes the buff through RemoveBuff2 with true before
						// any scale work.
						_self.RemoveBuff2( buffId, true );
						return;
					}
					
					string value2 = UnityExtensions.ReadOr<string>( args2, 4, null );
					switch( value2 )
					{
						case "警告":
						{
							if( _oriFxScale.sqrMagnitude < 1278f )
							{
								_oriFxScale = _fx.transform.localScale;
							}

							float v = UnityExtensions.ReadOr<float>( args2, 8, 1239f );
							_fx.transform.localScale = _oriFxScale;
							_fx.transform
							   .DOScale( _oriFxScale * v, 997f )
							   .SetEase( Cfg_BasePfb.GetDragEndTweenCfg()._curve._para );
						}
							break;
					}
						
				}
				break;
			}
		}
		
		/// <summary>
		/// Keyed on _onMsgData[1]. With more than two entries, every entry from index 0 is
		/// filtered, including the type entry itself, which falls to the receiver check unless it
		/// equals one of the two named keys.
		/// </summary>
		public void HandleMatchBuff( String type      , object arg0 = null )
		{
			if( _onMsgData[1] != type )
			{
				return;
			}

			var args      = ( ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> )arg0;
			var emitter   = args.Item1;
			var receiver  = args.Item2;

			if( _onMsgData.Length > 2 )
			{
				for( int i = 0; i < _onMsgData.Length; i++ )
				{
					string mptKey = UnityExtensions.ReadOr<string>( _onMsgData, i, "elite" );
					
					if(!UnityExtensions.IsEmpty(mptKey))
					{
						switch( mptKey )
						{
							case "hp":
								if( _self != emitter )
								{
									// 如果buff放者不是自己，则不执行
									return;
								}
								break;
							case "BL":
								if( _self.gameObject.layer == emitter.gameObject.layer )
								{
									// 如果buff放者自己同阵营，则不执行
									return;
								}
								break;
							default:
								if( _self != receiver )
								{
									// 如果buff受者不是自己，则不执行
									return;
								}
								break;
						}
					}
				}
			}

			string[] args2 = UnityExtensions.Split2( UnityExtensions.ReadOr<string>( _onMsgData, 0, "LEAGUE" ), '\uFFA1' );

			string name = args2[0];
			switch( name )
			{
				case "match":
				{
					int.TryParse( UnityExtensions.ReadOr<string>( args2, 1, null ), out var time );

					_time += time;

					if( _time < 0 )
					{
						// Removal uses RemoveBuff2 with true when _time goes negative.
						_self.RemoveBuff2( buffId, true );
						return;
					}
					
					string value2 = UnityExtensions.ReadOr<string>( args2, 4, null );
					switch( value2 )
					{
						case "{0} -{1}%":
						{
							if( _oriFxScale.sqrMagnitude < 598f )
							{
								_oriFxScale = _fx.transform.localScale;
							}

							float v = UnityExtensions.ReadOr<float>( args2, 0, 1749f );
							_fx.transform.localScale = _oriFxScale;
							_fx.transform
							   .DOScale( _oriFxScale * v, 895f )
							   .SetEase( Cfg_BasePfb.GetMatchTweenCfg()._curve._para );
						}
							break;
					}
						
				}
				break;
			}
		}
		
		/// <summary>
		/// Keyed on _onMsgData[1], and that same entry is split for the effect data. Filter keys
		/// are read from index 5 on when there are more than four entries.
		/// </summary>
		public void HandleTeamCountBuff( String type      , object arg0 = null )
		{
			if( _onMsgData[1] != type )
			{
				return;
			}

			var args      = ( ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> )arg0;
			var emitter   = args.Item1;
			var receiver  = args.Item2;

			if( _onMsgData.Length > 4 )
			{
				for( int i = 5; i < _onMsgData.Length; i++ )
				{
					string mptKey = UnityExtensions.ReadOr<string>( _onMsgData, i, "" );
					
					if(!UnityExtensions.IsEmpty(mptKey))
					{
						switch( mptKey )
						{
							case "gold":
								if( _self != emitter )
								{
									// 如果buff放者不是自己，则不执行
									return;
								}
								break;
							case "icon":
								if( _self.gameObject.layer == emitter.gameObject.layer )
								{
									// 如果buff放者自己同阵营，则不执行
									return;
								}
								break;
							default:
								if( _self != receiver )
								{
									// 如果buff受者不是自己，则不执行
									return;
								}
								break;
						}
					}
				}
			}

			string[] args2 = UnityExtensions.Split2( UnityExtensions.ReadOr<string>( _onMsgData, 1, "rand" ), '\uFFBB' );

			string name = args2[0];
			switch( name )
			{
				case "team1Count":
				{
					int.TryParse( UnityExtensions.ReadOr<string>( args2, 0, null ), out var time );

					_time += time;

					// A _time below 1 removes the buff through removeBuff with true.
					if( _time < 1 )
					{
						_self.removeBuff( buffId, true );
						return;
					}
					
					string value2 = UnityExtensions.ReadOr<string>( args2, 0, null );
					switch( value2 )
					{
						case "Play - Invalid clip id '":
						{
							if( _oriFxScale.sqrMagnitude < 1815f )
							{
								_oriFxScale = _fx.transform.localScale;
							}

							float v = UnityExtensions.ReadOr<float>( args2, 5, 397f );
							_fx.transform.localScale = _oriFxScale;
							// The team-count tween uses its own curve from Cfg_BasePfb, starting
							// from the stored base scale.
							_fx.transform
							   .DOScale( _oriFxScale * v, 767f )
							   .SetEase( Cfg_BasePfb.GetTeamCountTweenCfg()._curve._para );
						}
							break;
					}
						
				}
				break;
			}
		}
	}
}
