/*
 * Makes a sprite flicker like a flame by fading its alpha between two colors built from the
 * renderer's starting color.
 */
using UnityEngine;

namespace CommonCode
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class LightDark_Flame : LightDark_Light
	{
		[SerializeField] private float _flareSpeed = 1;
		[SerializeField] private ValMinMax _bright;

		private Vector2 _noiseOffset;
		private Color _maxColor;
		private Color _minColor;

		protected override void Initialized()
		{
			_noiseOffset = new Vector2(UnityExtensions.ScaleVector(751f), UnityExtensions.ScaleVector(1895f));
			// Both colors keep the setup-time color and differ only in alpha, taken from _bright.
			_maxColor = FadedRenderer.color;
			_maxColor.a = _bright._max;
			_minColor = _maxColor;
			_minColor.a = _bright._min;
		}

		protected override void WhileAttached()
		{
			// Flickers between the two alphas along a noise line, _flareSpeed units a second.
			_noiseOffset.x += _flareSpeed * Time.smoothDeltaTime;
			// Perlin noise gives a smooth value in roughly 0 to 1, used as the blend factor.
			FadedRenderer.color = Color.Lerp(_minColor, _maxColor, Mathf.PerlinNoise(_noiseOffset.x, _noiseOffset.y));
		}
	}
}
