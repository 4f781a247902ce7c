/*
 * On each enable, stops and clears every particle system on this object and its children, then
 * plays them all again one frame later.
 */
using UnityEngine;
using System.Collections;

public class CFX_ShurikenThreadFix : MonoBehaviour
{
	private ParticleSystem[] particleSystems;

	void OnEnable()
	{
		this.particleSystems = base.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem system in this.particleSystems)
		{
			system.Stop(true);
			system.Clear(true);
		}
		StartCoroutine("WaitFrame");
	}

	IEnumerator WaitFrame()
	{
		yield return null;
		// Plays the same array that OnEnable cached, rather than looking the systems up again.
		foreach(ParticleSystem system in this.particleSystems)
		{
			system.Play(true);
		}
	}
}
