/*
 * Sets up, aims and tears down a unit. init reads a Json_XObj and picks the layer from isEnemy. It
 * loads an image, builds skill instances, scales the shadow and parry effect, recalculates data,
 * parses AI entries and registers the unit by team. OnDrag turns a pointer drag into an aim
 * direction and arrow. del destroys the object at once, while moveOut hides it and drops one
 * reference through Release, which destroys it only when the count falls below 1.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Events;
using System.Runtime.CompilerServices;
using DG.Tweening;
using System;
using System.Linq;
using SoulsGame;
using CommonCode;

namespace SoulsGame
{
	public partial class Game_XObj : Game_Cell, IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{

		public int GetMaxHp(){
			return (int)CardDraw.CalcStat (this, ModType.Hp, 478f);
		}

		public void init(Json_XObj json, int subType = 0, Hashtable skillLevels = null,bool isEnemy=true,string tag="",float backExp=0.0f){
			objData = json;
			level = UnityExtensions.Max(subType, 0);
			buffInstances = skillLevels;
			rtData = json.GetRtData(level);
			colliderOffset = backExp;

			if ( _cvComp == null )
				_cvComp = SoundManager.Inst.getObjCvComp (objData._id);

			gameObject.layer = isEnemy == true? LayerUtil.ToLayerIndex(LayerKind.team_1) :  LayerUtil.ToLayerIndex(LayerKind.Team);
			if ( UnityExtensions.HasText(json._img) == true )
			{
				// The "tex/objs/" folder is tried first, and "tex/cards/" is used only when that
				// lookup returns null.
				Texture2D img_tex2d = UnityExtensions.GetTexture (json._img, "tex/objs/",false );
				
				if ( img_tex2d == null )
					img_tex2d = UnityExtensions.GetTexture(json._img, "tex/cards/",false );

			     _imgComp.setImg(img_tex2d, TotalSize, _mask, _frame, _bg);

                // Any collider that is not a BoxCollider2D is handled as a CircleCollider2D; the
                // box gets a side of twice ColliderRadius.
                if (_col is BoxCollider2D)
                    (_col as BoxCollider2D).size = new Vector2(ColliderRadius * 2f, ColliderRadius * 2f);
                else
                    (_col as CircleCollider2D).radius = ColliderRadius;
				
				base.transform.Find ("hintFrame").localPosition = new Vector3 (0f, -TotalSize);
            }         
           
			if ( objData._skills != null )
			{
				// A "vip" tag replaces the passed table so that every skill reads the unit's
				// level.
				if ( objData._tag.Contains("vip") == true )
				{
					buffInstances = new Hashtable( 4 );
					foreach( Json_XObjSkill skill in objData._skills )
						buffInstances[skill.id] = level;
				}
	
				List<Game_XSkill_Inst> inst_skills = new List<Game_XSkill_Inst>();
				for ( int idx=0; idx < objData._skills.Length; idx++ )
				{
					Json_XObjSkill jskill = objData._skills[idx];
					int curLv = UnityExtensions.ReadOr<int>( buffInstances, jskill.id, -1 );
					
					// The first skill, and every skill when isEnemy is true, gets a level clamped
					// to 0..rMaxLv. Other skills need a level of 0 or more in buffInstances, or
					// they are left out.
					if ( idx == 0 || isEnemy == true )
						curLv = UnityExtensions.Clamp( level, 0, jskill.rMaxLv );
					else if ( curLv < 0) 
						continue;
					
					inst_skills.Add( new Game_XSkill_Inst(this, jskill, curLv) );
				}
					
				skillInstances = inst_skills;
				// activeSkills is the subset of skillInstances that passes
				// CastFilter.Instance.IsCast.
				activeSkills = UnityExtensions.SelectWhere<Game_XSkill_Inst>(skillInstances, CastFilter.Instance.IsCast);
			}
			
			// The shadow gets a 32-unit margin around the doubled size: with TotalSize 16 and
			// subscale 1 it is 1 × (32 + 32) = 64. anchorPosition keeps that scale vector.
			float scale = subscale * (TotalSize * 2f + 32f);
			if (_shadow != null)
			{
				_shadow.localScale = new Vector3(scale, scale, scale);
				anchorPosition = _shadow.localScale;
			}
			// The parry effect uses a 48-unit margin instead, so the same TotalSize 16 with
			// parryScale 1 gives 80.
			scale = parryScale * (TotalSize * 2f + 48f);
			tk2dSprite fx = _fxParry == null ? null : _fxParry.GetComponent<tk2dSprite>();
			if (fx != null)
				fx.scale = new Vector3(scale, scale, scale);
			
			reCalData(true, true, false, true);
            
            string[] list = objData._ai;
            if (list != null && list.Length != 0)
                ParseAiEntries(list);
            // An extra tag is appended after a space, so json tag "boss" with tag "elite" gives
            // "boss elite"; an empty tag keeps the json tag alone.
            this.tag = UnityExtensions.HasText(tag) ? json._tag + " " + tag : json._tag;
			RegisterByTeam (this);
		}
		/// <summary>
		/// Coroutines and tweens stop before the card data is saved. Unlike moveOut, this destroys
		/// the object without looking at refCount.
		/// </summary>
		public void del(){
			base.StopAllCoroutines ();
			DG.Tweening.ShortcutExtensions.DOKill (base.transform, false);
			clearImgTween ();
			SaveCardData ();
			refreshCol (this);
			hitbox.enabled = false;
			if (base.transform == Game_CamMgr.Ins.NowLookAtObj)
				Game_CamMgr.Ins.NowLookAtObj = null;

			ObjectUtil.SafeDestroy(base.gameObject);
		}
		void DisableTrail(){
			ObjectUtil.SetActive (_trail, false);
		}
		void ResetTrail(){
			ObjectUtil.SetActive (_trail, false);
		}
		public void OnDrag (PointerEventData eventData)
		{
			// DraggingObj is set before any of the checks, so drags on enemy-layer units are
			// recorded too.
			GameFlow.PoolRecycler.DraggingObj = this;
			if ( gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_1) )
				return;
			if ( HintReady == false )
				return;
			if ( GameFlow.PoolRecycler.IsLocked )
				return;
			
			Ui_Battle.Instance.objAimCaster = base.transform;
			Vector3 my_pos = base.transform.position;
			Vector2 screen_pos = LayerUtil.ScreenToRectSize (Camera.main.WorldToScreenPoint(my_pos), Camera.main, Ui_Battle.Instance.transform as RectTransform);
			// local_pos is the pointer minus the unit's screen point, both in Ui_Battle rect
			// space.
			Vector2 local_pos = LayerUtil.ScreenToRectSize( eventData.position,Camera.main, Ui_Battle.Instance.transform as RectTransform) - screen_pos;
			float localPos_mag = local_pos.magnitude;
			// Drags shorter than 64 units are a dead zone: they clear the aim, hide the arrow,
			// switch weak points off and set lastAimArrowDis to 0.
			if (localPos_mag < 64f) {
				aimDirection = Vector3.zero;
				Ui_Battle.Instance.showAimArrow (Vector3.zero, Vector3.zero, -1f);
				UpdateWeakPoints(false);
				Ui_Battle.Instance.lastAimArrowDis = 0f;
				return;
			}
			bool isMelee = FirstSkill != null && FirstSkill.rTag.Contains("melee");
			
			// Pierce holds when the first skill's pierce parameter plus the unit's pierce stat is
			// above 0.
			bool isPierce = FirstSkill != null && (UnityExtensions.GetModValue<SkillParam2>(FirstSkill.rData, SkillParam2.pierce, 0)+(int)CardDraw.CalcStat(this, ModType.pierce, 0f)) > 0;
			
			// The aim points opposite the drag. The arrow length is 0.01 per unit, capped at 1.5,
			// so a 100-unit drag gives 1.0 and a 200-unit drag gives 1.5.
			aimDirection = (-local_pos).normalized;
			float aimlen = localPos_mag * 0.01f;
			Ui_Battle.Instance.showAimArrow (screen_pos, aimDirection, UnityExtensions.Min(aimlen, 1.5f));
			if (isMelee == true)
				Ui_Battle.Instance.showAimLine (my_pos, aimDirection, ColliderRadius, isPierce);
			UpdateWeakPoints (true);
			Ui_Battle.Instance.lastAimArrowDis = 1f;
		}
		public void HideChildObject (){
			canAct = false;
			var tobj = transform.Find("{0}/{1}");
			if ( tobj != null )
				ObjectUtil.SetActive( tobj.gameObject, true );
		}
		public void ApplyObjMods(string buffrid, Json_XObjMod[] buffValue){
			// A null or empty list returns before Title changes.
			if ( buffValue == null || buffValue.Length < 1 )
				return;
			Title = buffrid;
			addObjMod(buffValue);
			reCalData(true, true, false, false);
		}
		public bool IsHintReady
		{
			get{ return hintReady; }
		}
		/// <summary>
		/// retain=true adds one reference and returns this. false removes one, and when the count
		/// drops below 1 it destroys the object and returns null. For example, a count of 1 becomes
		/// 0 and the object is destroyed.
		/// </summary>
		public Game_XObj Release(bool retain=true)
		{ 
			if ( retain == true )
			{
				refCount++;
				return this;
			}
			
			refCount -= 1;
			if (refCount < 1)
			{
				if (this != null)
					ObjectUtil.SafeDestroy(base.gameObject);
				return null;
			}

			return this;
		}
		
		public void SetPosition(Vector3 value) {
			basePosition = value;
		}

		public static HashSet<Game_XObj> AllyUnits {
			get { return allyUnits; }
		}

		/// <summary>
		/// Runs the same cleanup steps as del, but deactivates the object and then releases one
		/// reference instead of destroying it.
		/// </summary>
		public void moveOut(float delay = 1f){
			SaveCardData ();
			refreshCol (this);
			hitbox.enabled = false;
			if (base.transform == Game_CamMgr.Ins.NowLookAtObj)
				Game_CamMgr.Ins.NowLookAtObj = null;
			ObjectUtil.SetActive (base.gameObject, false);
			Release (false);
		}

		
		public int getHpVal(){
			return UnityExtensions.GetModValue<ModType>(ExtraData, ModType.Hp, 0);
		}
		public int getParryVal(){
			return UnityExtensions.GetModValue<ModType>(ExtraData, ModType.parry, 0);
		}
		/// <summary>
		/// Backed by pendingTag; in this file only ApplyObjMods sets it.
		/// </summary>
		public string Title {
			get { return pendingTag; }
			private set { pendingTag = value; }
		}
		public int Cost {
			get { return level; }
		}

	}
}
