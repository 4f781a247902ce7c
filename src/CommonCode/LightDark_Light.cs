/*
 * A sprite light that unparents itself on Start and fades its alpha in. If it is a flash, it fades
 * straight back out. Otherwise it copies its former parent's position each frame until that parent
 * is destroyed or the parent's Game_Fx reports Finished, then fades out. It destroys its own
 * GameObject once the fade-out ends. Subclasses hook in through Initialized during Awake and
 * WhileAttached on each attached frame.
 */
#region Using
using SoulsGame;
using System.Collections;
using UnityEngine;
#endregion

namespace CommonCode
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class LightDark_Light : MonoBehaviour
    {
        [SerializeField] private float _fadeIn = 0.1f;
        [SerializeField] private float _fadeOut = 0.618f;
        [SerializeField] private AnimationCurve _curveFadeIn;
        [SerializeField] private AnimationCurve _curveFadeOut;
        [SerializeField] private bool _isFlash;

        protected SpriteRenderer FadedRenderer;
        private Transform transformParent;
        private Color colorBegin;
        private Color colorEnd;

        protected void Awake()
        {
            FadedRenderer = GetComponent<SpriteRenderer>();
            // The parent is cached before Start clears it, so Update can keep following it.
            transformParent = transform.parent;
            _fadeIn = UnityExtensions.Max(_fadeIn, 0.05f);
            _fadeOut = UnityExtensions.Max(_fadeOut, 0.05f);
            Initialized();
        }

        protected void Update()
        {
            if (_isFlash) return;
            // Unity's == null turns true once the former parent is destroyed, which also ends the
            // attached loop.
            if (transformParent == null) return;
            transform.position = transformParent.position;
        }

        protected void Start()
        {
            // Unparenting lets the light outlive its parent long enough to fade out.
            transform.parent = null;
            colorBegin = FadedRenderer.color;
            colorEnd = FadedRenderer.color;
            // colorBegin keeps the authored color, and the sprite starts fully transparent.
            colorEnd.a = 0f;
            FadedRenderer.color = colorEnd;
            StartCoroutine(Default_Light());
        }

        private IEnumerator Default_Light()
        {
            var alpha = 0f;
            // alpha counts elapsed seconds, not opacity. With _fadeIn 0.1 and 0.02s frames, the
            // curve is sampled at 0, 0.2 … 0.8.
            while (alpha < _fadeIn)
            {
                var __percent = alpha / _fadeIn;
                FadedRenderer.color = Color.LerpUnclamped(colorEnd, colorBegin, _curveFadeIn.Evaluate(__percent));
                alpha += Time.smoothDeltaTime;
                yield return null;
            }

            // The loop never samples 1, so the full color is set explicitly.
            FadedRenderer.color = colorBegin;

            if (_isFlash)
            {
                yield return null;
            }
            else
            {
                Game_Fx fx = (transformParent != null) ? transformParent.GetComponent<Game_Fx>() : null;
                while (transformParent != null)
                {
                    if (fx != null && fx.Finished) break;
                    WhileAttached();
                    yield return null;
                }
            }

            // The fade-out starts from the current color, which WhileAttached may have changed.
            var colorFrom = FadedRenderer.color;
            alpha = 0f;
            while (alpha < _fadeOut)
            {
                var __percent = alpha / _fadeOut;
                FadedRenderer.color = Color.LerpUnclamped(colorFrom, colorEnd, _curveFadeOut.Evaluate(__percent));
                alpha += Time.smoothDeltaTime;
                yield return null;
            }

            ObjectUtil.SafeDestroy(gameObject);
        }

        protected virtual void Initialized() { }

        protected virtual void WhileAttached() { }
    }
}
