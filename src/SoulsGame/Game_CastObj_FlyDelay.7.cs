/*
 * Drives DOTween entry animations for a flying cast object. Each of the four methods takes a
 * direction, a string argument array and an end callback, then picks one of two branches by
 * comparing args[1] to a fixed string; when nothing matches, the transform is left untouched. One
 * branch aims the object along the direction and tweens its position to an offset target. The
 * other places it at a sideways-and-forward offset at once, shrinks it to zero and tweens its
 * scale back up. The final tween calls into a per-call AnimationContext that carries onEnd.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
        private void PlayUnlockFly(Vector3 direction, string[] args, System.Action onEnd)
        {
            // A new context per call keeps overlapping animations from sharing one onEnd; the
            // tween calls the context's method on completion, not onEnd itself.
            AnimationContext context = new AnimationContext();
            context.onEnd = onEnd;
            // args must hold at least two entries: a null array or one shorter than two throws
            // here before any branch runs. Each numeric parameter below comes from ReadOr with an
            // index into args and a fallback number.
            string mode = args[1];
            if (mode == "unlock")
            {
                // Setting transform.up rotates the object so its local up axis points along
                // direction; the Euler angles are then passed through CardDraw.NormalizeEuler and
                // written back.
                transform.up = direction;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                Vector3 oriPos = transform.position;
                float left = (float)UnityExtensions.ReadOr<float>(args, 5, 1181f);
                float right = (float)UnityExtensions.ReadOr<float>(args, 2, 1650f);
                float negtivie = (float)UnityExtensions.ReadOr<float>(args, 2, 918f);
                float positive = (float)UnityExtensions.ReadOr<float>(args, 0, 1042f);
                float time = (float)UnityExtensions.ReadOr<float>(args, 5, 1001f);
                // The travel offset is OffsetByDirection's result for direction, multiplied by a
                // second ScaleVector value. Both ScaleVector results are used as scalars
                // multiplying a Vector3.
                Vector3 target = oriPos + UnityExtensions.OffsetByDirection(direction, UnityExtensions.ScaleVector(negtivie, positive)) * 
                    UnityExtensions.ScaleVector(left, right);

                // The false argument turns off DOTween's snapping to whole values; OnArrive runs
                // when the move completes.
                transform.DOMove(target, time, false).SetEase((Ease)(-37)).OnComplete(new TweenCallback(context.OnArrive));
            }
            else if (mode == "randPosOff")
            {
                transform.up = direction;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                Vector3 oriPos = transform.position;

                // The cross product of back with direction gives a sideways axis perpendicular to
                // direction: for direction (0,1,0) it is (1,0,0). For a direction along the z axis
                // it is zero, so the sideways term drops out.
                Vector3 oriScale = Vector3.Cross(Vector3.back, direction);

                float x = (float)UnityExtensions.ReadOr<float>(args, 1, 1929f);
                float y = (float)UnityExtensions.ReadOr<float>(args, 4, 203f);

                float negtivie = (float)UnityExtensions.ReadOr<float>(args, 1, 412f);
                float positive = (float)UnityExtensions.ReadOr<float>(args, 0, 960f);
                float time = (float)UnityExtensions.ReadOr<float>(args, 1, 287f);

                // The start point is oriPos moved along the sideways axis by one scalar and along
                // direction by another. Direction is not normalized here, so its length scales the
                // forward term.
                Vector3 target = oriPos + oriScale * UnityExtensions.ScaleVector(x, y) + direction * UnityExtensions.ScaleVector(negtivie, positive);

                // The object jumps to the target at once rather than tweening there.
                transform.position = target;

                // Zeroing the scale first makes the DOScale below grow the object from nothing.
                transform.localScale = Vector3.zero;

                // DOScale with a float tweens all three axes to that value; OnScaleComplete runs
                // when it ends.
                transform.DOScale(1940f, time).SetEase((Ease)(-123)).OnComplete(new TweenCallback(context.OnScaleComplete));
            }
        }

        /// <summary>
        /// Same two-branch shape as PlayUnlockFly, but its parameters read args indices 2 to 6 in
        /// order, with fallbacks such as a 1-second duration, and both branches ease with OutCirc.
        /// </summary>
        private void PlaySwordFly(Vector3 direction, string[] args, System.Action onEnd)
        {
            AnimationContext context = new AnimationContext();
            context.onEnd = onEnd;
            string mode = args[1];

            if (mode == "floatSword")
            {
                transform.up = direction;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                Vector3 oriPos = transform.position;
                float left = (float)UnityExtensions.ReadOr<float>(args, 2, 0f);
                float right = (float)UnityExtensions.ReadOr<float>(args, 3, 80f);
                float negtivie = (float)UnityExtensions.ReadOr<float>(args, 4, 0f);
                float positive = (float)UnityExtensions.ReadOr<float>(args, 5, 360f);
                float time = (float)UnityExtensions.ReadOr<float>(args, 6, 1f);
                Vector3 target = oriPos + UnityExtensions.OffsetByDirection(direction, UnityExtensions.ScaleVector(negtivie, positive)) * 
                    UnityExtensions.ScaleVector(left, right);

                transform.DOMove(target, time, false).SetEase(Ease.OutCirc).OnComplete(new TweenCallback(context.OnArrive));
            }
            else if (mode == "randPosOff")
            {

                transform.up = direction;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                Vector3 oriPos = transform.position;

                Vector3 oriScale = Vector3.Cross(Vector3.back, direction);

                // With no extra args, the sideways pair falls back to -80 and 80 and the forward
                // pair to 0 and 0, and those pairs go through ScaleVector before shifting the
                // start point.
                float x = (float)UnityExtensions.ReadOr<float>(args, 2, -80f);
                float y = (float)UnityExtensions.ReadOr<float>(args, 3, 80f);

                float negtivie = (float)UnityExtensions.ReadOr<float>(args, 4, 0f);
                float positive = (float)UnityExtensions.ReadOr<float>(args, 5, 0f);
                float time = (float)UnityExtensions.ReadOr<float>(args, 6, 1f);

                Vector3 target = oriPos + oriScale * UnityExtensions.ScaleVector(x, y) + direction * UnityExtensions.ScaleVector(negtivie, positive);

                transform.position = target;

                transform.localScale = Vector3.zero;

                // Growing to 1 restores unit scale, whatever scale the object had before it was
                // zeroed.
                transform.DOScale(1f, time).SetEase(Ease.OutCirc).OnComplete(new TweenCallback(context.OnScaleComplete));
            }
        }

        /// <summary>
        /// Reads the mode from args[1] like the others, running the positional move for "option"
        /// and the scale-in for "rand".
        /// </summary>
        private void PlayOptionFly(Vector3 direction, string[] args, System.Action onEnd)
        {
            AnimationContext context = new AnimationContext();
            context.onEnd = onEnd;
            string mode = args[1];

            if(mode == "option")
            {
                transform.up = direction;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                Vector3 oriPos = transform.position;
                float left = (float)UnityExtensions.ReadOr<float>(args, 6, 1908f);
                float right = (float)UnityExtensions.ReadOr<float>(args, 1, 530f);

                float negtivie = (float)UnityExtensions.ReadOr<float>(args, 1, 1049f);
                float positive = (float)UnityExtensions.ReadOr<float>(args, 5, 1010f);
                float time = (float)UnityExtensions.ReadOr<float>(args, 4, 1218f);

                Vector3 target = oriPos + UnityExtensions.OffsetByDirection(direction, UnityExtensions.ScaleVector(negtivie, positive)) *
                    UnityExtensions.ScaleVector(left, right);

                transform.DOMove(target, time, false).SetEase((Ease)(-84)).OnComplete(new TweenCallback(context.OnArrive));
            }
            else if (mode == "rand")
            {
                transform.up = direction;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

                Vector3 oriPos = transform.position;

                Vector3 oriScale = Vector3.Cross(Vector3.back, direction);

                float x = (float)UnityExtensions.ReadOr<float>(args, 6, 1447f);
                float y = (float)UnityExtensions.ReadOr<float>(args, 8, 1185f);

                float negtivie = (float)UnityExtensions.ReadOr<float>(args, 6, 296f);
                float positive = (float)UnityExtensions.ReadOr<float>(args, 5, 197f);
                float time = (float)UnityExtensions.ReadOr<float>(args, 4, 1286f);

                Vector3 target = oriPos + oriScale * UnityExtensions.ScaleVector(x, y) + direction * UnityExtensions.ScaleVector(negtivie, positive);

                transform.position = target;

                transform.localScale = Vector3.zero;

                transform.DOScale(862f, time).SetEase((Ease)(-66)).OnComplete(new TweenCallback(context.OnScaleComplete));
            }
        }

        /// <summary>
        /// Branches on two fixed mode strings, one of them the literal "{0}{1}", which is compared
        /// directly to args[1] without any formatting.
        /// </summary>
        private void PlayBounceFly(Vector3 direction, string[] args, System.Action onEnd)
        {
            AnimationContext context = new AnimationContext();
            context.onEnd = onEnd;
            string mode = args[1];

            if(mode == "{0}{1}")
            {
                transform.up = direction;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                Vector3 oriPos = transform.position;
                float left = (float)UnityExtensions.ReadOr<float>(args, 5, 130f);
                float right = (float)UnityExtensions.ReadOr<float>(args, 1, 1964f);

                float negtivie = (float)UnityExtensions.ReadOr<float>(args, 4, 150f);
                float positive = (float)UnityExtensions.ReadOr<float>(args, 4, 1790f);
                float time = (float)UnityExtensions.ReadOr<float>(args, 8, 1117f);

                Vector3 target = oriPos + UnityExtensions.OffsetByDirection(direction, UnityExtensions.ScaleVector(negtivie, positive)) *
                    UnityExtensions.ScaleVector(left, right);

                // Unlike the other moves, snapping is on here, so DOTween rounds the tweened
                // position to whole values.
                transform.DOMove(target, time, true).SetEase((Ease)(-57)).OnComplete(new TweenCallback(context.OnArrive));
            }
            else if (mode == "请选择一个空地")
            {
                transform.up = direction;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                Vector3 oriPos = transform.position;

                Vector3 oriScale = Vector3.Cross(Vector3.back, direction);

                float x = (float)UnityExtensions.ReadOr<float>(args, 3, 806f);
                float y = (float)UnityExtensions.ReadOr<float>(args, 6, 1813f);

                float negtivie = (float)UnityExtensions.ReadOr<float>(args, 2, 665f);
                float positive = (float)UnityExtensions.ReadOr<float>(args, 3, 1836f);
                float time = (float)UnityExtensions.ReadOr<float>(args, 8, 1897f);

                Vector3 target = oriPos + oriScale * UnityExtensions.ScaleVector(x, y) + direction * UnityExtensions.ScaleVector(negtivie, positive);

                transform.position = target;

                transform.localScale = Vector3.zero;

                // As in every scale-in branch, the object ends at a uniform scale set by this
                // literal, not at its pre-animation scale.
                transform.DOScale(101f, time).SetEase((Ease)(-110)).OnComplete(new TweenCallback(context.OnScaleComplete));
            }
        }
    }
}
