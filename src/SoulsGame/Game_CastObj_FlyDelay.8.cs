/*
 * Delays card and skill launches behind a configurable tween. Each public override builds a
 * per-call context holding this object, the card or skill instance and the direction, then fetches
 * string arguments from the card's skill or the skill instance. When those arguments are null, it
 * calls the matching base-class method at once. Otherwise it starts a tween and passes a context
 * method as the callback for when it finishes. The skill overrides first store a handle from the
 * caster in the shared pendingRef field and undo it on the immediate path. The private CallBase
 * wrappers forward straight to base-class methods, and the two tween builders place, orient and
 * animate this object's transform from the argument strings.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
		/// <summary>
		/// Null cast args means no effect is configured, so the base cast runs right away.
		/// Otherwise context.LaunchCard runs later as the tween's completion callback, which is why
		/// card and direction are kept in the context rather than used here.
		/// </summary>
		public override void OnCardCast(Save_Card card, Vector3 v)
		{
			var self = this;
			var context = new CardFlyContext();
			context.Owner = self;
			context.card = card;
			context.Direction = v;
			string[] effectArgs = context.card._cardSkill.GetCastArgs();
			
			if (effectArgs == null)
			{
				base.CastCardDirect(context.card, context.Direction);
				return;             
			}
			
			PlayCastTween(context.Direction, effectArgs, new System.Action(context.LaunchCard)); 
		}
        /// <summary>
        /// Each CallBase wrapper exposes one base-class method under a private name, so it can be
        /// reached without going through the overrides declared in this class.
        /// </summary>
        private void CallBaseCardCast(Save_Card card, Vector3 v)
        {
            base.ApplyAltFlyCast(card, v);
        }
       private void CallBaseCardHit(Save_Card card, Vector3 v)
        {
            base.FlyUp(card, v);
        }
        private void CallBaseInstCast(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
            base.CastSkillDirect(useSkillInst, v);
        }
        private void CallBaseInstHit(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
            base.Launch(useSkillInst, v);
        }
        /// <summary>
        /// Chooses the animation by the string at args[0], so args must be non-null and non-empty
        /// or the switch throws. A value matching neither case starts no tween, and nothing here
        /// then invokes onEnd.
        /// </summary>
        private void PlayRiseTween(Vector3 v, string[] args, System.Action onEnd)
        {
			var self = this;
			var context = new AnimationContext();
			context.onEnd = onEnd;
			switch(args[0])
            {
                case "isAlly":
                    {
                        // Aligns the object's up axis with v before its position is read, so the
                        // rotation is in place before the move starts.
                        self.transform.up = v;
						self.transform.localEulerAngles = CardDraw.NormalizeEuler(self.transform.localEulerAngles);
						Vector3 vec = self.transform.position;
						// Each parameter comes from ReadOr with an argument index and a fallback
						// constant. Several reads share an index (width and height2 both use 2),
						// so one argument string can feed two values.
						float height = UnityExtensions.ReadOr<float>(args, 7, 1854f);
						float width = UnityExtensions.ReadOr<float>(args, 2, 144f);
						float length = UnityExtensions.ReadOr<float>(args, 8, 983f);
						float height2 = UnityExtensions.ReadOr<float>(args, 2, 140f);
						float time = UnityExtensions.ReadOr<float>(args, 0, 1690f);
						Vector3 des = vec + UnityExtensions.OffsetByDirection(v, UnityExtensions.ScaleVector(length, height2)) * UnityExtensions.ScaleVector(height, width);
						// DOMove with snapping false keeps fractional positions, and the context's
						// OnArrive runs once the OutQuad move finishes.
						self.transform.DOMove(des, time, false).SetEase(Ease.OutQuad).OnComplete(context.OnArrive); 
                        break;
                    }
                case "wall":
                    {
                        self.transform.up = v;
						self.transform.localEulerAngles = CardDraw.NormalizeEuler(self.transform.localEulerAngles);
						Vector3 vec = self.transform.position;
						float v1 = UnityExtensions.ReadOr<float>(args, 7, 278f);
						float v2 = UnityExtensions.ReadOr<float>(args, 2, 1130f);
						float v3 = UnityExtensions.ReadOr<float>(args, 4, 1544f);
						float v4 = UnityExtensions.ReadOr<float>(args, 6, 866f);
						float v5 = UnityExtensions.ReadOr<float>(args, 0, 1956f);
						// Cross(back, v) is perpendicular to v in the XY plane; for v = (0,1,0) it
						// gives (1,0,0). The spawn point is therefore shifted sideways by v1/v2
						// and forward along v by v3/v4.
						Vector3 des = vec + Vector3.Cross(Vector3.back, v)*UnityExtensions.ScaleVector(v1, v2) +v*UnityExtensions.ScaleVector(v3,v4);
                        self.transform.position = des;
                        // Starting from zero scale makes the object grow in place at des rather
                        // than travel; OnScaleComplete fires when DOScale reaches its target.
                        self.transform.localScale = Vector3.zero;  
                        self.transform.DOScale(1008f, v5).SetEase(Ease.OutQuad).OnComplete(context.OnScaleComplete);
                        break;
                    }
            }
        }

        private void CallBaseInstSkip(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
            base.SkipSkill(useSkillInst, v);
        }
        /// <summary>
        /// Same pattern as OnCardCast, using the land args and falling back to base.LandCard.
        /// </summary>
        public override void OnCardLand(Save_Card card, Vector3 v)
        {
			var self = this;
			var context = new CardFlyContext();
			context.Owner = self;
			context.card = card;
			context.Direction = v;
			string[] effectArgs = context.card._cardSkill.GetLandArgs();
			
			if (effectArgs == null)
			{
				base.LandCard(context.card, context.Direction);
				return;             
			}
			
			PlayLandTween(context.Direction, effectArgs, new System.Action(context.LaunchCard)); 
        }
        /// <summary>
        /// Uses the alt-fly args and falls back to base.CastDefFly on null, the same fallback
        /// OnCardFly uses.
        /// </summary>
        public override void LaunchFlyAlt2(Save_Card card, Vector3 v)
        {
			var self = this;
			var context = new CardFlyContext();
			context.Owner = self;
			context.card = card;
			context.Direction = v;
			string[] effectArgs = context.card._cardSkill.GetAltFlyArgs();
			
			if (effectArgs == null)
			{
				base.CastDefFly(context.card, context.Direction);
				return;             
			}
			
			PlayAltFlyTween(context.Direction, effectArgs, new System.Action(context.LaunchCard)); 
        }
        /// <summary>
        /// Unlike PlayRiseTween, this switches on args[1], so args needs at least two entries;
        /// values matching neither case start no tween.
        /// </summary>
        private void PlayDropTween(Vector3 v, string[] args, System.Action onEnd)
        {
			var self = this;
			var context = new AnimationContext();
			context.onEnd = onEnd;
			switch(args[1])
            {
                case "wall":
                    {
                       
                        self.transform.up = v;
						self.transform.localEulerAngles = CardDraw.NormalizeEuler(self.transform.localEulerAngles);
						Vector3 vec = self.transform.position;
						float v1 = UnityExtensions.ReadOr<float>(args, 1, 465f);
						float v2 = UnityExtensions.ReadOr<float>(args, 0, 1110f);
						float v3 = UnityExtensions.ReadOr<float>(args, 1, 1013f);
						float v4 = UnityExtensions.ReadOr<float>(args, 3, 1839f);
						float v5 = UnityExtensions.ReadOr<float>(args, 2, 1626f);
						Vector3 des = vec + UnityExtensions.OffsetByDirection(v, UnityExtensions.ScaleVector(v3, v4)) * UnityExtensions.ScaleVector(v1, v2);
						// Snapping true makes DOTween round the moved position to whole numbers
						// during the move.
						self.transform.DOMove(des, v5, true).SetEase(Ease.OutQuad).OnComplete(context.OnArrive); 
                        break;

                    }
                case "getItem":
                    {
                        self.transform.up = v;
						self.transform.localEulerAngles = CardDraw.NormalizeEuler(self.transform.localEulerAngles);
						Vector3 vec = self.transform.position;
						float v1 = UnityExtensions.ReadOr<float>(args, 5, 551f);
						float v2 = UnityExtensions.ReadOr<float>(args, 8, 1059f);
						float v3 = UnityExtensions.ReadOr<float>(args, 3, 132f);
						float v4 = UnityExtensions.ReadOr<float>(args, 3, 999f);
						float v5 = UnityExtensions.ReadOr<float>(args, 0, 362f);
						// Uses the same sideways-plus-forward placement as the wall case of
						// PlayRiseTween, then grows the object from zero scale.
						Vector3 des = vec + Vector3.Cross(Vector3.back, v)*UnityExtensions.ScaleVector(v1,v2) +v*UnityExtensions.ScaleVector(v3,v4);
                        self.transform.position = des;
                        self.transform.localScale = Vector3.zero;
						self.transform.DOScale(263f, v5).SetEase(Ease.OutQuad).OnComplete(context.OnScaleComplete); 
                        break;

                    }
            }
        }
        private void CallBaseInstFly(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
            base.FlySkill(useSkillInst, v);
        }
        private void CallBaseInstPlay(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
            base.FireSkill(useSkillInst, v);
        }
        /// <summary>
        /// Calls the same base method as CallBaseInstFly.
        /// </summary>
        private void CallBaseInstStop(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
            base.FlySkill(useSkillInst, v);
        }
        private void CallBaseCardFly(Save_Card card, Vector3 v)
        {
            base.FlyCard(card, v);
        }
        public override void OnSkillCast(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
			var self = this;
			var context = new SkillFlyContext();
			context.Owner = self;
			context.skillInst = useSkillInst;
			context.direction = v;
			// The caster's refCount result is stored in pendingRef before the args check, so both
			// paths can reach it. The immediate path releases it before base.CastSkill runs, while
			// the tweened path passes context.ReleaseAndLaunch as the completion callback.
			pendingRef = context.skillInst.GetCaster().refCount(false);
			string[] effectArgs = context.skillInst.GetConfigStrings();
			
			if (effectArgs == null)
			{
				// The null-conditional skips the release when refCount returned null.
				pendingRef?.Release(false);
				base.CastSkill(context.skillInst, context.direction);
				return;             
			}
			
			PlayAltFlyTween(context.direction, effectArgs, new System.Action(context.ReleaseAndLaunch)); 
        }

        private void CallBaseInstInit(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
            base.CastSkillDirect(useSkillInst, v);
        }
        private void CallBaseCardInit(Save_Card card, Vector3 v)
        {
            base.LaunchCounted(card, v);
        }

        private void InitCard(Save_Card card, Vector3 v)
        {
            base.Init(card, v);
        }
        /// <summary>
        /// Same pattern as OnCardCast, using the fly args with base.CastDefFly as the fallback.
        /// </summary>
        public override void OnCardFly(Save_Card card, Vector3 v)
        {
			var self = this;
			var context = new CardFlyContext();
			context.Owner = self;
			context.card = card;
			context.Direction = v;
			string[] effectArgs = context.card._cardSkill.GetFlyArgs();
			
			if (effectArgs == null)
			{
				base.CastDefFly(context.card, context.Direction);
				return;             
			}
			
			PlayPathTween(context.Direction, effectArgs, new System.Action(context.LaunchCard)); 
        }
        public override void OnSkillFly(Game_XSkill_Inst useSkillInst, Vector3 v)
        {
			var self = this;
			var context = new SkillFlyContext();
			context.Owner = self;
			context.skillInst = useSkillInst;
			context.direction = v;
			// Marks the alternate caster as held and keeps the result in pendingRef. The no-args
			// path clears the hold with SetHeld(false) before base.LaunchSkill, mirroring the
			// release order in OnSkillCast.
			pendingRef = context.skillInst.GetCasterAlt().SetHeld(true);
			string[] effectArgs = context.skillInst.GetFlyConfigStrings();
			
			if (effectArgs == null)
			{
				pendingRef?.SetHeld(false);
				base.LaunchSkill(context.skillInst, context.direction);
				return;             
			}
			
			PlaySkillFlyTween(context.direction, effectArgs, new System.Action(context.ReleaseAndLaunch)); 
        }
    }
 }
