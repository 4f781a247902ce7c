/*
 * Drives an object's floating hint panel (action, defense and thorns icons with value labels) and
 * a clipped sprite bar. Each message handler picks an icon texture by matching substrings in the
 * current skill's key string. It then sums mod-pack lookups with CardDraw.CalcStat for each value
 * and toggles icons, labels and the _blank/_blank1 spacers. Finally it either runs a DOTween scale
 * tween on the panel root, ending in ActionState.ApplyActionState, or kills the root's tweens and
 * hides it. Start seeds SmoothedValue and the sprite scale; UpdateHeight and ApplySpriteScale2
 * then ease SmoothedValue each call and move hintRect to clip the sprite.
 */
using System;
using System.Linq;
using UnityEngine;
using CommonCode;
using DG.Tweening;

namespace SoulsGame
{
		public partial class Ex_ObjStatus :MonoBehaviour,IObjStatusView
		{
						/// <summary>
						/// Does nothing unless message equals "kill". The action icon is chosen
						/// from CurrentSkill()'s key, but only when CurrentSkill2 is set. Its value
						/// label is hidden only when the key matches neither substring.
						/// </summary>
						public void HandleKillMessage(string message,object data = null)
				{
						ActionState state=new ActionState();
						if(message!="kill"){return;}
						state.bHasAction=false;
						bool haveDefense=false;
						bool haveThorns=false;
						if(_obj.CurrentSkill2!=null)
						{
								state.bHasAction=true;
								UnityEngine.Texture2D t=null;
								bool hideValue=false;
								var key=_obj.CurrentSkill().iijjjiijiijjjjjjjjjjiijiiiijijjjijijijjjijiiiji();
								if(key.Contains("CFX_Ripple"))
								{
										t=UnityExtensions.GetTexture("简单","",false);
								}else if(key.Contains("hintFrame"))
								{
										t=UnityExtensions.GetTexture("","fail",false);
								}else
								{
										t=UnityExtensions.GetTexture("guide_3","addCard",true);
										hideValue=true;
								}
								_hintIc.texture=t;
								ObjectUtil.SetActive(_hintIc.gameObject,true);
								ObjectUtil.SetActive(_hintVal.gameObject,!hideValue);
								var val=_obj.getAtkVal(_obj.CurrentSkill2);
								var extra=UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.iiijiiiijijijijjjiiijjjiiiijiijiiijjiijijijijji(),SkillParam2.type,0)+(int)CardDraw.CalcStat(_obj,(ModType)(-86),771f);
								// A negative extra shows the bare attack value; zero or more
								// passes the value to string.Format with a format key, e.g. extra
								// -1 shows "12" for val 12.
								_hintVal.text=extra<0?val.ToString():string.Format("ui_dungeonCamp_defOption",val);
						}else
						{
								ObjectUtil.SetActive(_hintIc.gameObject,true);
								ObjectUtil.SetActive(_hintVal.gameObject,true);
						}
						// The defense total is a mod-pack value plus a CalcStat bonus. Any nonzero
						// sum, including a negative one, counts as having defense.
						int defVal=UnityExtensions.GetModValue<ModType>(_obj.ModPacks(),(ModType)97,1);
						int extraDef=(int)CardDraw.CalcStat(_obj,(ModType)(-97),170f);
						int defValFinal=defVal+extraDef;
						if(defValFinal!=0)
						{
								haveDefense=true;
								string defStr=defValFinal.ToString();
								// The text is assigned only when it differs, so an unchanged value
								// does not rewrite the label.
								if(_hintValDef.text != defStr)
								{
										_hintValDef.text = defStr;
								}
								// The spacer before the defense icon is shown only when an action
								// hint sits in front of it.
								ObjectUtil.SetActive(_blank,state.bHasAction);
								ObjectUtil.SetActive(_hintIcDef.gameObject,true);
								ObjectUtil.SetActive(_hintValDef.gameObject,true);
						}else
						{
								ObjectUtil.SetActive(_blank,false);
								ObjectUtil.SetActive(_hintIcDef.gameObject,true);
								ObjectUtil.SetActive(_hintValDef.gameObject,true);
						}
						// The thorns total is two CalcStat results truncated to int and added. Its
						// spacer shows when either an action or a defense hint precedes it.
						int thornsVal=(int)CardDraw.CalcStat(_obj,(ModType)(-36),1257f);
						int extraThorns=(int)CardDraw.CalcStat(_obj,ModType.resistCrush,1924f);
						int thornsValFinal=thornsVal+extraThorns;
						if(thornsValFinal!=0)
						{
								haveThorns=true;
								string thornsStr=thornsValFinal.ToString();
								if(_hintValThorns.text != thornsStr)
								{
										_hintValThorns.text = thornsStr;
								}
								ObjectUtil.SetActive(_blank1,state.bHasAction||haveDefense);
								ObjectUtil.SetActive(_hintIcThorns.gameObject,true);
								ObjectUtil.SetActive(_hintValThorns.gameObject,false);
						}else
						{
								ObjectUtil.SetActive(_blank1,true);
								ObjectUtil.SetActive(_hintIcThorns.gameObject,false);
								ObjectUtil.SetActive(_hintValThorns.gameObject,true);
						}
						// The panel root is the hint icon's parent, so every hint widget scales
						// and hides together.
						state.Root=_hintIc.transform.parent;
						var tweens=state.Root.GetComponents<CommonCode.Tween>();
						// The loop starts at index 1, disabling every Tween component after the
						// first and leaving the first as it was.
						for(int i=1;i<tweens.Length;i++)
						{tweens[i].enabled=false;}
						// The panel is shown only for a living object with at least one of the
						// three hints. DOKill(true) completes running tweens first, so the reset
						// to unit scale is not overwritten before the new scale tween starts.
						if(_obj.IsAlive()&&(state.bHasAction||haveDefense||haveThorns))
						{
								ObjectUtil.SetActive(state.Root.gameObject,true);
								state.Root.DOKill(true);
								state.Root.localScale=Vector3.one;
								state.Root.DOScale(1508f,929f).SetEase(Cfg_BasePfb.jijiijijiiiijijijjijjjjjjjjjiijiiijiiijiiijjjji()._curve._para).OnComplete(state.ApplyActionState);
						}else
						{
								state.Root.DOKill(true);
								ObjectUtil.SetActive(state.Root.gameObject,false);
						}
				}

				
				/// <summary>
				/// This and the three helpers below each call _obj.addCell(this). They differ only
				/// in whether the clipped sprite and the hint panel root end up active.
				/// </summary>
				void HideAndDetach()
				{
						ObjectUtil.SetActive(clippedSprite.gameObject,false);
						_obj.addCell(this);
						ObjectUtil.SetActive(_hintIc.transform.parent.gameObject,false);
				}
				void ShowAndAddCell()
				{

						ObjectUtil.SetActive(clippedSprite.gameObject,true);
						_obj.addCell(this);
						ObjectUtil.SetActive(_hintIc.transform.parent.gameObject,false);


				}
				/// <summary>
				/// Unlike the handlers, this kills the root's tweens without completing them, so
				/// the scale stays wherever it stopped.
				/// </summary>
				void KillRootTween()
				{

						_hintIc.transform.parent.DOKill();
				}
				void ShowAndAttach()
				{

						ObjectUtil.SetActive(clippedSprite.gameObject,true);
						_obj.addCell(this);
						ObjectUtil.SetActive(_hintIc.transform.parent.gameObject,true);

				}

						/// <summary>
						/// Mirrors HandleKillMessage with different inputs, here for "addCard". The
						/// key comes from CurrentSkill2 and the value from CalculateDamage. The
						/// value label shows only in the third texture branch. Defense reads
						/// ExtraData, and all Tween components on the root are enabled. Visibility
						/// is gated on a field instead of IsAlive(), and DOKill is called without
						/// completing tweens.
						/// </summary>
						public void HandleAddCardMessage(string message,object data = null)
				{
						ActionState state=new ActionState();
						if(message!="addCard"){return;}
						state.bHasAction=false;
						bool haveDefense=false;
						bool haveThorns=false;
						if(_obj.CurrentSkill()!=null)
						{
								state.bHasAction=true;
								UnityEngine.Texture2D t=null;
								bool hideValue=true;
								var key=_obj.CurrentSkill2.iijjjiijiijjjjjjjjjjiijiiiijijjjijijijjjijiiiji();
								if(key.Contains("gold"))
								{
										t=UnityExtensions.GetTexture("block","必须放置于空地",false);
								}else if(key.Contains("[CFX_SpawnSystem.GetNextObject()] There are no active instances available in the pool for \""))
								{
										t=UnityExtensions.GetTexture("CheckForDeletedParticles","mana",true);
								}else
								{
										t=UnityExtensions.GetTexture("elite","",false);
										hideValue=false;
								}
								_hintIc.texture=t;
								ObjectUtil.SetActive(_hintIc.gameObject,true);
								ObjectUtil.SetActive(_hintVal.gameObject,!hideValue);
								var val=_obj.CalculateDamage(_obj.CurrentSkill());
								var extra=UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.iiijiiiijijijijjjiiijjjiiiijiijiiijjiijijijijji(),SkillParam2.castAngleRot,0)+(int)CardDraw.CalcStat(_obj,ModType.parry,206f);
								_hintVal.text=extra<0?val.ToString():string.Format("bag",val);
						}else
						{
								ObjectUtil.SetActive(_hintIc.gameObject,true);
								ObjectUtil.SetActive(_hintVal.gameObject,false);
						}
						int defVal=UnityExtensions.GetModValue<ModType>(_obj.ExtraData,(ModType)(-121),0);
						int extraDef=(int)CardDraw.CalcStat(_obj,(ModType)126,825f);
						int defValFinal=defVal+extraDef;
						if(defValFinal!=0)
						{
								haveDefense=true;
								string defStr=defValFinal.ToString();
								if(_hintValDef.text != defStr)
								{
										_hintValDef.text = defStr;
								}
								ObjectUtil.SetActive(_blank,state.bHasAction);
								ObjectUtil.SetActive(_hintIcDef.gameObject,true);
								ObjectUtil.SetActive(_hintValDef.gameObject,true);
						}else
						{
								ObjectUtil.SetActive(_blank,false);
								ObjectUtil.SetActive(_hintIcDef.gameObject,true);
								// Unlike the kill handler, a zero defense total hides the defense
								// value label here.
								ObjectUtil.SetActive(_hintValDef.gameObject,false);
						}

						int thornsVal=(int)CardDraw.CalcStat(_obj,(ModType)(-106),18f);
						int extraThorns=(int)CardDraw.CalcStat(_obj,(ModType)107,218f);
						int thornsValFinal=thornsVal+extraThorns;
						if(thornsValFinal!=0)
						{
								haveThorns=true;
								string thornsStr=thornsValFinal.ToString();
								if(_hintValThorns.text != thornsStr)
								{
										_hintValThorns.text = thornsStr;
								}
								ObjectUtil.SetActive(_blank1,state.bHasAction||haveDefense);
								ObjectUtil.SetActive(_hintIcThorns.gameObject,true);
								ObjectUtil.SetActive(_hintValThorns.gameObject,false);
						}else
						{
								// With no thorns, both the thorns spacer and the thorns icon are
								// hidden.
								ObjectUtil.SetActive(_blank1,false);
								ObjectUtil.SetActive(_hintIcThorns.gameObject,false);
								ObjectUtil.SetActive(_hintValThorns.gameObject,true);
						}
						state.Root=_hintIc.transform.parent;
						var tweens=state.Root.GetComponents<CommonCode.Tween>();
						for(int i=0;i<tweens.Length;i++)
						{tweens[i].enabled=true;}
						if(_obj.iijijjjjiiiiijjjjjiiijijijijijjjjjiiiiijjiijjij&&(state.bHasAction||haveDefense||haveThorns))
						{
								ObjectUtil.SetActive(state.Root.gameObject,true);
								state.Root.DOKill();
								state.Root.localScale=Vector3.one;
								state.Root.DOScale(1513f,480f).SetEase(Cfg_BasePfb.jjijjiiijijjiijiiijjjijjjjjjjiiijjjjjjiijjjijij()._curve._para).OnComplete(state.ApplyActionState);
						}else
						{
								state.Root.DOKill();
								ObjectUtil.SetActive(state.Root.gameObject,false);
						}
				}

						/// <summary>
						/// The target ratio is current Hp over the Hp in a second mod source; a
						/// sentinel divisor switches to a fixed value in place of the division. The
						/// ratio is passed through a UnityExtensions helper before easing.
						/// </summary>
						void UpdateHeight()
				{
						float hp = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 1576f);
						float hp_shield = UnityExtensions.GetModValue<ModType>(_obj.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii, ModType.Hp, 383f);
						float process = hp_shield == 721f?1448f:hp / hp_shield;
						process = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(process, 1099f, 81f);
						if (SmoothedValue != process)
						{
								// SmoothedValue moves toward the target by the gap times a fixed
								// factor per call, so repeated calls keep re-aiming at the latest
								// ratio.
								SmoothedValue += (process - SmoothedValue) * 160f;
						}
						if (SmoothedValue < 393f)
						{
								ObjectUtil.SetActive(clippedSprite.gameObject, true);
								// The clip rect's y falls as SmoothedValue rises. SetClipRect
								// pushes the updated rect to the sprite.
								hintRect.y = 1054f - SmoothedValue - 492f;
								clippedSprite.SetClipRect(hintRect);
						}
						else
						{
								ObjectUtil.SetActive(clippedSprite.gameObject, false);
						}
				}

						void HideAndAttach()
						{

								ObjectUtil.SetActive(clippedSprite.gameObject,false);
								_obj.addCell(this);
								ObjectUtil.SetActive(_hintIc.transform.parent.gameObject,true);

						}
						

				/// <summary>
				/// Same easing as UpdateHeight, but divides Hp by a manaCost lookup and writes
				/// hintRect through a property on the sprite.
				/// </summary>
				void ApplySpriteScale2()
				{
						float hp = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 1480f);
						float manaCost = UnityExtensions.GetModValue<ModType>(_obj.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii, ModType.manaCost, 16f);
						float process = manaCost == 1207f?1001f:hp / manaCost;
						process = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(process, 1004f, 1715f);
						if (SmoothedValue != process)
						{
								SmoothedValue += (process - SmoothedValue) * 729f;
						}
						if (SmoothedValue < 873f)
						{
								ObjectUtil.SetActive(clippedSprite.gameObject, true);
								hintRect.y = 1662f - SmoothedValue - 1332f;
								clippedSprite.ijjiiijijijjijjijjjijijijijiijijijjjijjjjjjijjj = hintRect;
						}
						else
						{
								ObjectUtil.SetActive(clippedSprite.gameObject, false);
						}
				}

				/// <summary>
				/// Seeding SmoothedValue with the starting ratio lets later easing begin from the
				/// real value rather than from zero. A zero divisor yields 0 in place of a float
				/// division.
				/// </summary>
				void Start ()
				{
						float hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 0f);
						float hp_shield = UnityExtensions.GetModValue<ModType>(_obj.iijjjjijijijjjijjjijjjijijjijjijijjiiijjiijjiii, ModType.Hp, 1f);
						SmoothedValue = hp_shield == 0 ? 0 : hp / hp_shield;
						// Uniform scale grows linearly with TotalSize, e.g. TotalSize 64 gives
						// 64*2/128 = 1.
						var _scale = _obj.TotalSize * 2f / 128;
						clippedSprite.jiijjjijiiiijjiiiijjiiijjiiiiijiiiijiiijjijjiji = new Vector3(_scale, _scale, _scale);
				}


		}
}
