/*
 * Stops this object's looping particle system ResetDelay seconds after each enable, and disables a
 * CFX_Demo_Translate component on it if one is present.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour
{
	public float ResetDelay = 2.5f;
	
	float timer;
	void Update()
	{
		// If ResetDelay is zero or negative, the countdown never runs and nothing is stopped.
		if(timer > 0f)
		{
			timer -= Time.deltaTime;
			
			if(timer <= 0f)
			{
				GetComponent<ParticleSystem>().Stop(true);
				
				var demoTranslateScript = gameObject.GetComponent<CFX_Demo_Translate>();
				if(demoTranslateScript != null)
					demoTranslateScript.enabled = false;
			}
		}
	}
	
	void OnEnable()
	{
		timer = ResetDelay;
	}
}
