using UnityEngine;

namespace EpicToonFX
{
	public class BRAVOVIOLightFade : MonoBehaviour
	{
		//The speed at which the light will dim out over time
		public float FadeDuration = 0.2f;

		//If true, light will be destroyed after dimming out
		public bool DestroyWhenFaded = true;
		
		//private
		private Light _light;
		private float _initIntensity;
		
		void Start ()
		{
			if(gameObject.GetComponent<Light>())
			{
				_light = gameObject.GetComponent<Light>();
				_initIntensity = _light.intensity;
			}
			else
				print("No light object found on " + gameObject.name); //Warning message to make fixing issues easier, you should remove this if you use this in your own project
		}
		
		void Update ()
		{
			// Re-checked every frame so fading stops once the Light is destroyed.
			if (gameObject.GetComponent<Light>())
			{
				//Dim out the light
				_light.intensity -= _initIntensity * (Time.deltaTime / FadeDuration);
				if(DestroyWhenFaded && _light.intensity <= 0)
					Destroy(gameObject.GetComponent<Light>());
			}
		}
	}
}
