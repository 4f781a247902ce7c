/*
 * On start, spawns a trail that follows the projectile and, if one is set, a launch effect
 * destroyed after 1.5 seconds.
 */
using UnityEngine;

public partial class BRAVOVIOProjectileScript : MonoBehaviour
{
    void Start()
    {
        TrailEffect = Instantiate(TrailEffect,
            transform.position,
            transform.rotation);
        // Parenting keeps the trail moving with the projectile.
        TrailEffect.transform.parent = transform;
        if (LaunchEffect)
        {
            LaunchEffect = Instantiate(LaunchEffect, transform.position, transform.rotation);
            Destroy(LaunchEffect, 1.5f);
        }
    }
}
