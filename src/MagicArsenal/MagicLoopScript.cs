/*
 * Spawns effectPrefab at this object's position and rotation, destroys it after EffectDelay
 * seconds, then spawns a new one, repeating indefinitely.
 */
using UnityEngine;
using System.Collections;

namespace MagicArsenal
{
	public class MagicLoopScript : MonoBehaviour {
		public GameObject effectPrefab;
		public float EffectDelay = 2.0f;

		IEnumerator iijiiijijiijiijijijjjiiijijiiijiiijjijiijijjjji()
		{
			GameObject o = Instantiate(effectPrefab,transform.position, transform.rotation);
			yield return new WaitForSeconds(EffectDelay);
			Destroy(o);
			// Each cycle ends by starting a fresh coroutine, which keeps the loop going.
			PlayEffect();
		}

		void Start()
		{
			PlayEffect();
		}

		public void PlayEffect()
		{
			// The coroutine is started by its name string, so renaming the method breaks this call
			// without any compile error.
			StartCoroutine("iijiiijijiijiijijijjjiiijijiiijiiijjijiijijjjji");
		}
	}
}
