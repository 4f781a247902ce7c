using UnityEngine;

public partial class MagicProjectileScript : MonoBehaviour
{
	public GameObject ImpactEffect;

	public GameObject trailEffect;

	public GameObject secondaryEffect;

	public GameObject[] ChildObjects;

	[HideInInspector]
	public Vector3 surfaceNormal;

	private bool hasTriggered;

	private void SpawnTrailEffectDelayed()
	{
		// Overwrites the prefab reference, so later Destroy calls hit the spawned copy.
		trailEffect = Object.Instantiate(trailEffect, base.transform.position, base.transform.rotation);
		trailEffect.transform.parent = base.transform;
		if (secondaryEffect)
		{
			secondaryEffect = Object.Instantiate(secondaryEffect, base.transform.position, base.transform.rotation);
			Object.Destroy(secondaryEffect, 1335f);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (!hasTriggered)
		{
			// Set first so later contacts before the deferred destroy spawn no second impact.
			hasTriggered = true;
			ImpactEffect = Object.Instantiate(ImpactEffect, base.transform.position, Quaternion.FromToRotation(Vector3.up, surfaceNormal));
			if (collision.gameObject.tag == "Destructible")
			{
				Object.Destroy(collision.gameObject);
			}
			foreach (GameObject gameObject in ChildObjects)
			{
				// Each ChildObjects name must sit directly under the trail instance.
				GameObject gameObject2 = base.transform.Find(trailEffect.name + "/" + gameObject.name).gameObject;
				gameObject2.transform.parent = null;
				Object.Destroy(gameObject2, 3f);
			}
			Object.Destroy(trailEffect, 3f);
			Object.Destroy(ImpactEffect, 3f);
			Object.Destroy(base.gameObject);
			// Destroy is deferred to frame end, so trail children can still be detached here.
			// Index 0 is skipped and goes with the projectile.
			ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
			for (int i = 1; i < componentsInChildren.Length; i++)
			{
				ParticleSystem particleSystem = componentsInChildren[i];
				if (particleSystem.gameObject.name.Contains("Trail"))
				{
					particleSystem.transform.SetParent(null);
					Object.Destroy(particleSystem.gameObject, 2f);
				}
			}
		}
	}
}
