/*
 * Fades the Light on this GameObject linearly from its Start intensity to zero over fadeDuration
 * seconds, then destroys the GameObject if destroyOnFadeOut is set.
 */
using System;
using UnityEngine;

namespace MagicArsenal
{
	
	public class MagicLightFade : MonoBehaviour
	{
		private void Start()
		{
			if (base.gameObject.GetComponent<Light>())
			{
				this.lightSource = base.gameObject.GetComponent<Light>();
				this.initialIntensity = this.lightSource.intensity;
				return;
			}
			MonoBehaviour.print("No light object found on " + base.gameObject.name);
		}
		
		private void Update()
		{
			if (base.gameObject.GetComponent<Light>())
			{
				// Each frame removes the share of the starting intensity that matches that frame's
				// time; for example, intensity 2, duration 0.2 and a 0.02 s frame take off 0.2.
				this.lightSource.intensity -= this.initialIntensity * (Time.deltaTime / this.fadeDuration);
				if (this.destroyOnFadeOut && this.lightSource.intensity <= 0f)
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
		}
		
		public MagicLightFade()
		{
		}
		
		
		public float fadeDuration = 0.2f;
		
		public bool destroyOnFadeOut = true;
		
		private Light lightSource;
		
		private float initialIntensity;
	}
}
