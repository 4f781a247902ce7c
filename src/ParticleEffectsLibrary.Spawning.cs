using UnityEngine;

public partial class ParticleEffectsLibrary : MonoBehaviour 
{
	// Instantiates the current particle effect from the Prefabs array at the given position plus its offset, with the prefab's own rotation
	public void SpawnParticleEffect(Vector3 position)
	{
		SpawnPosition=position+SpawnOffsets[CurrentIndex];
		GameObject effect = GameObject.Instantiate(Prefabs[CurrentIndex], SpawnPosition, Prefabs[CurrentIndex].transform.rotation);
		// Concatenating the prefab object uses its ToString, not just its name.
		effect.name="PE_"+Prefabs[CurrentIndex];
		if(Lifetimes[CurrentIndex]==0f)
		{
			SpawnedTransforms.Add(effect.transform);
		}
		// A lifetime of 0 keeps the effect; any other value destroys it after that many seconds.
		if(Lifetimes[CurrentIndex] != 0f)
		{
			Destroy(effect, Lifetimes[CurrentIndex]);
		}
	}
}
