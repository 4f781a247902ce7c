/*
 * Each frame, multiplies a Light's starting color by a named periodic or random wave, so the light
 * pulses or flickers around that color.
 */
using UnityEngine;

namespace MagicArsenal
{
	public class MagicLightFlicker : MonoBehaviour
	{
		public string waveform = "sin";

		public float amplitude = 1f;

		public float offset;

		public float timeOffset;

		public float frequency = 0.5f;

		/// <summary>
		/// Captured once in Start, so each frame scales the original color instead of compounding
		/// on the previous frame's result.
		/// </summary>
		private Color baseColor;

		private void Start()
		{
			baseColor = GetComponent<Light>().color;
		}

		private void Update()
		{
			GetComponent<Light>().color = baseColor * EvaluateWave();
		}

		private float EvaluateWave()
		{
			float x = (Time.time + timeOffset) * frequency;
			// Keeps only the fractional part, so x runs over one cycle in [0, 1).
			x -= Mathf.Floor(x);
			float wave;
			switch (waveform)
			{
			case "sin":
				wave = Mathf.Sin(x * 2f * Mathf.PI);
				break;
			case "tri":
				// Rises from -1 at x=0 to 1 at x=0.5, then falls back; x=0.75 gives -3+3=0.
				wave = ((!(x < 0.5f)) ? ((0f - 4f) * x + 3f) : (4f * x - 1f));
				break;
			case "sqr":
				wave = ((x < 0.5f) ? 1f : (-1f));
				break;
			case "saw":
				wave = x;
				break;
			case "inv":
				wave = 1f - x;
				break;
			case "noise":
				wave = 1f - Random.value * 2f;
				break;
			default:
				// An unrecognised waveform gives a steady factor of amplitude + offset.
				wave = 1f;
				break;
			}
			return wave * amplitude + offset;
		}
	}
}
