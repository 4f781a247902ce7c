/*
 * Adjusts the camera image's hue, saturation and brightness each frame by passing three inspector
 * values to the material and blitting through it; without a material, the image is copied through
 * unchanged.
 */
using UnityEngine;

namespace CommonCode
{
	public class ScreenEffect_Hsb : ScreenEffect
	{
		[SerializeField]
		[Range(-0.5f, 0.5f)]
		private float _h;

		[Range(0f, 2f)]
		[SerializeField]
		private float _s = 1f;

		[Range(0f, 2f)]
		[SerializeField]
		private float _b = 1f;

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (material != null)
			{
				material.SetFloat("_h", _h);
				material.SetFloat("_s", _s);
				material.SetFloat("_b", _b);
				Graphics.Blit(source, destination, material);
			}
			else
			{
				Graphics.Blit(source, destination);
			}
		}

		private void Awake()
		{
			// A shader assigned in the inspector is kept; the name lookup runs only when the field
			// is empty.
			if (_shader == null)
			{
				_shader = Shader.Find("Hidden/screenHsb");
			}
		}
	}
}
