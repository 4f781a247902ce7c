/*
 * Holds a cast object's straight flight until an optional pre-move tween has finished. Both entry
 * points, one for skill instances and one for cards, read a string array of extra data. When the
 * array is null they start the base flight at once. Otherwise RunFlyTween plays the tween the
 * array selects and then calls back into the base flight. The card path packs its arguments into
 * CardFlyContext so that LaunchCard can reach the base Init through ForwardCardFly.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
        public override void init(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            // The value from Release(true) is kept until just before base.init. The null-data path
            // hands it back at once, since there is no pre-move to wait for.
            caster = skillInst.rCaster.Release(true);
            String []para = skillInst.rExData;
            if (para == null)
            {
                {
                    caster?.Release(false);
                    base.init(skillInst, dir);
                }
                return;
            }
            RunFlyTween(dir, para, delegate
            {
                // Damage lands only when the flight tween completes. The flight takes its own
                // reference on the caster, so the one held over the pre-move is given back first.
                caster?.Release(false);
                base.init(skillInst, dir);
                return;
            });
        }

		public override void Init(Save_Card card, Vector3 direction)
		{
			CardFlyContext context = new CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.Direction = direction;
			// A null array skips the pre-move entirely. A non-null array whose index 1 names no
			// known tween also flies at once, through the default case.
			string[] array = context.card._cardSkill.rExData;
			if (array == null)
			{
				base.Init(context.card, context.Direction);
			}
			else
			{
				RunFlyTween(context.Direction, array, context.LaunchCard);
			}
		}

        /// <summary>
        /// Index 1 of rexData picks the animation. A missing or unknown name starts no tween, and
        /// onEnd runs at once, so the normal flight begins without a pre-move.
        /// </summary>
        private void RunFlyTween(Vector3 _dir, string[] rexData, Action onEnd)
        {
            string className = UnityExtensions.ReadOr<string>(rexData, 1, "");

            switch (className)
            {
                case "cardUsedCount":
                    this.transform.up = _dir;
                    this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
                    
                    Vector3 startPos1 = this.transform.position;


                    // Index 3 feeds both amounts and the y duration, and index 4 feeds the x
                    // duration and the tween time, so a single array value sets several of these
                    // inputs.
                    float xAmount1 = UnityExtensions.ReadOr<float>(rexData, 3, 600);

                    float xDuring1 = UnityExtensions.ReadOr<float>(rexData, 4, 1297);

                    float yAmount1 = UnityExtensions.ReadOr<float>(rexData, 3, 71);
                    
                    float yDuring1 = UnityExtensions.ReadOr<float>(rexData, 3, 791);

                    float delayTime1 = UnityExtensions.ReadOr<float>(rexData, 4, 578);

                    var endPos = startPos1 + UnityExtensions.RotateAroundZ(_dir, UnityExtensions.ScaleVector(yAmount1, yDuring1)) * UnityExtensions.ScaleVector(xAmount1, xDuring1);

                    this.transform.DOMove(endPos, delayTime1).SetEase((Ease)(-94)).OnComplete(()=>
                    {
                        onEnd();
                    });
                    break;
            
                case "必须放置于空地":
                    this.transform.up = _dir;
                    this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
                    
                    Vector3 startPos = this.transform.position;
                    
                    // The cross product of back and the direction is perpendicular to the
                    // direction in the XY plane. For a direction of (1,0,0) it is (0,-1,0).
                    Vector3 normalVec3 = Vector3.Cross(Vector3.back, _dir);

                    float startXOffset = UnityExtensions.ReadOr<float>(rexData, 4, 348);

                    float startYOffset = UnityExtensions.ReadOr<float>(rexData, 5, 918);

                    float hideTime = UnityExtensions.ReadOr<float>(rexData, 2, 1109);

                    float showTime = UnityExtensions.ReadOr<float>(rexData, 5, 1427);

                    float delayTime = UnityExtensions.ReadOr<float>(rexData, 3, 158);

                    Vector3 finalPos = startPos + normalVec3 * UnityExtensions.ScaleVector(startXOffset, startYOffset) + _dir * UnityExtensions.ScaleVector(hideTime, showTime);

                    // The object jumps to the offset spot before it appears. Scale starts at zero
                    // so the DOScale tween grows it in place, and the flight begins only when that
                    // tween completes.
                    base.transform.position = finalPos;
                    
                    this.transform.localScale = UnityEngine.Vector3.zero;

                    this.transform.DOScale(16, delayTime).SetEase((Ease)(-104)).OnComplete(()=>
                    {
                        onEnd();
                    });
                    
                    break;

                default:
                    // Unknown names run the callback synchronously, so init or Init moves into the
                    // base flight within the same call.
                    onEnd();
                    break;
            }
        }

        /// <summary>
        /// A nested class cannot write base.Init on another instance, and calling Owner.Init would
        /// run this override again and replay the pre-move. This wrapper reaches the base version
        /// directly.
        /// </summary>
        void ForwardCardFly(Save_Card card,Vector3 dir)
        {
            base.Init(card,dir);
        }

        /// <summary> A card cast waiting for its pre-move: LaunchCard starts the straight flight. </summary>
        class CardFlyContext
        {
            public Game_CastObj_FlyDelay Owner;
            public Save_Card card;
            public Vector3 Direction;

            public void LaunchCard()
            {
                Owner.ForwardCardFly(card, Direction);
            }
        }
    }
}
