/*
 * Spawns every prefab in Prefabs at each point where this object's particle system hits something,
 * orients each one, and schedules the spawns and optionally this object for destruction. Start
 * must run first so the cached ParticleSystem exists when Unity calls OnParticleCollision, and
 * collisionEvents is a single list reused by every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleCollisionInstance : MonoBehaviour
{
    public float DestroyDelay = 5;

    public GameObject[] Prefabs;
    public bool DetachSpawned;

    public float SpawnOffset;

    public bool FaceSource;

    //You can set custom rotation
    public Vector3 RotationOffset = new Vector3(0, 0, 0);

    public bool UseRotationOffset = true;

    public bool DestroyParent = true;

    private List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
    private ParticleSystem part;

    void Start()
    {
        part = GetComponent<ParticleSystem>();
    }

    // Get the list on collision position
    void OnParticleCollision(GameObject other)
    {
        //this will return how many collision objects has 
        int eventCount = ParticlePhysicsExtensions.GetCollisionEvents(part, other, collisionEvents);

        for (int i = 0; i < eventCount; i++)
        {
                // Each collision event spawns every prefab once, so 3 events with 2 prefabs make 6
                // instances.
                for (int prefabIndex = 0; prefabIndex < Prefabs.Length; prefabIndex++)
            {
                    // The spawn point is pushed off the surface along its normal, so intersection
                    // (0,0,0), normal (0,1,0) and SpawnOffset 0.5 give (0,0.5,0).
                    GameObject go = Instantiate(Prefabs[prefabIndex],
                        collisionEvents[i].intersection + collisionEvents[i].normal * SpawnOffset,
                        new Quaternion());
                    if (!DetachSpawned)
                    {
                        go.transform.parent = transform;
                    }
                    // Rotation priority: FaceSource first, then a non-zero RotationOffset when
                    // UseRotationOffset is set, otherwise a look along the normal with the offset
                    // added.
                    if (FaceSource)
                    {
                        go.transform.LookAt(transform.position);
                    }
                    else if (RotationOffset != Vector3.zero && UseRotationOffset)
                    {
                        go.transform.rotation = Quaternion.Euler(RotationOffset);
                    }
                    else
                    {
                        go.transform.LookAt(collisionEvents[i].intersection + collisionEvents[i].normal);
                        go.transform.rotation *= Quaternion.Euler(RotationOffset);
                    }

                    Destroy(go, DestroyDelay);
            }

        }

        if (DestroyParent)
        {
            // The extra half second keeps this object, possibly the parent of the spawns, alive
            // past their own DestroyDelay.
            Destroy(transform.gameObject, DestroyDelay + 0.5f);
        }
    }
}
