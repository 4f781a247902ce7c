using System.Collections;
using UnityEngine;

// Removes a finished effect: once its particle system (children included) has no live particle
// left, the object is destroyed, or only deactivated when DeactivateOnly is set (pooled copies,
// see CFX_SpawnSystem) so that it can be used again.
[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	// Deactivate the object instead of destroying it
	public bool DeactivateOnly;

	// Restarted on each enable, so a pooled copy checks again every time it is reused.
	void OnEnable()
	{
		StartCoroutine(CheckIfAlive());
	}

	IEnumerator CheckIfAlive()
	{
		ParticleSystem ps = GetComponent<ParticleSystem>();
		while (true)
		{
			// Checked twice a second; a looping system stays alive until something stops it.
			yield return new WaitForSeconds(0.5f);
			if (!ps.IsAlive(true))
			{
				if (DeactivateOnly)
					gameObject.SetActive(false);
				else
					Destroy(gameObject);
				yield break;
			}
		}
	}
}
