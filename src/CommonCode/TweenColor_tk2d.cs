/*
 * Blends the sprite's color from _from to _to by the inherited CurveValue, caching the tk2dSprite
 * in SetupTween and writing the color in ApplyTween.
 */
using UnityEngine;

namespace CommonCode
{
	[RequireComponent(typeof (tk2dSprite))]
	public class TweenColor_tk2d : Tween
	{
		[SerializeField]private Color _from = new Color(1f, 1f, 1f, 1f);
		[SerializeField]private Color _to = new Color(1f, 1f, 1f, 1f);

		private tk2dSprite _sprite;

		protected override void SetupTween()
		{
			_sprite = GetComponent<tk2dSprite>();
		}

		protected override void ApplyTween()
		{
			// Color.Lerp clamps CurveValue to 0..1, so 0.5 between white and black gives mid grey.
			var color = Color.Lerp(_from, _to, CurveValue);

			_sprite.color = color;
		}

		private void Start()
		{
			ApplyTween();
		}
	}
}
