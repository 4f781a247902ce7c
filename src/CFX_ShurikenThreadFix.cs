using UnityEngine;
using System.Collections;

public class CFX_ShurikenThreadFix : MonoBehaviour
{
	private ParticleSystem[] particleSystems;

	void OnEnable()
	{
		// Cached so the coroutine replays the same systems.
		this.particleSystems = base.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem c in this.particleSystems)
		{
			c.Stop(true);
			c.Clear(true);
		}
		StartCoroutine("WaitFrame");
	}

	IEnumerator WaitFrame()
	{
		// Replays one frame after enabling, so the cleared systems start fresh.
		yield return null;
		foreach(ParticleSystem c in this.particleSystems)
		{
			c.Play(true);
		}
	}
}
