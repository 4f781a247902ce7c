/*
 * Fades a Light's intensity to EndIntensity over FadeDuration seconds, after an optional delay
 * with the light off, then optionally destroys the object; each enable restarts it.
 */
using UnityEngine;
[RequireComponent(typeof(Light))]
public class CFX_LightIntensityFade : MonoBehaviour
{
	public float StartDelay = 0.0f;
	public float EndIntensity = 0;
	private float baseIntensity     = 0;
	public bool DestroyOnFinish = false;
	private float elapsed     = 0;
	private float delay     = 0;
	public float FadeDuration = 1.0f;
	void Start ()
	{
		// Read once, so later enables fade from the original intensity.
		baseIntensity   = GetComponent<Light>().intensity;
	}
	void OnEnable ()
	{
		elapsed   = 0;
		delay   = StartDelay;
		if (StartDelay  > 0)	
			GetComponent<Light>().enabled = false;
	}
	void Update ()
	{
		if (delay  > 0)
		{
			delay  -= Time.deltaTime;
			if (delay  <= 0)
			{
				GetComponent<Light>().enabled = true;
			}
		}
		else
		{
			// Example: FadeDuration 2 and elapsed 1 give a lerp factor of 0.5, halfway.
			if (elapsed  / FadeDuration   < 1)
			{
				GetComponent<Light>().intensity = Mathf.Lerp (baseIntensity  , EndIntensity, elapsed   / FadeDuration  );
				elapsed   += Time.deltaTime;
			}
			else
			{
				if (DestroyOnFinish)
					Destroy (gameObject);
			}
		}
	}
}
