/*
 * When the projectile starts, it spawns a trail that follows it and, if one is set, a brief
 * secondary effect left where it launched.
 */
using UnityEngine;

public partial class MagicProjectileScript : MonoBehaviour
{
    void Start()
    {
        trailEffect = Instantiate(trailEffect, transform.position, transform.rotation);
        // Parenting makes the trail move with the projectile.
        trailEffect.transform.parent = transform;

        if(secondaryEffect)
        {
            secondaryEffect = Instantiate(secondaryEffect, transform.position, transform.rotation);
            // It is not parented, so it stays at the launch point until it is destroyed after 1.5
            // seconds.
            Destroy(secondaryEffect, 1.5f);
        }
    }
}
