using UnityEngine;

public partial class BRAVOVIOProjectileScript : MonoBehaviour
{
    public GameObject HitEffect; //This is the explosion prefab to instantiate
    public GameObject TrailEffect; //Effect that travels attached to the projectile
    public GameObject LaunchEffect; //Effect spawned where the projectile is launched
    public float DefaultRadius = 0f; //Radius used for the hit check when the projectile has no sphere collider.
    [Range(0, 1)]
    public float SurfaceOffset = 0; //Use to set offset for decal along normal.

    void FixedUpdate()
    {
        // LookRotation needs a non-zero direction.
        if (GetComponent<Rigidbody>().velocity.magnitude != 0f)
            transform.rotation = Quaternion.LookRotation(GetComponent<Rigidbody>().velocity);

        RaycastHit hit;

        float projectileRadius;
        if (transform.GetComponent<SphereCollider>())
        {
            projectileRadius = transform.GetComponent<SphereCollider>().radius;
        }
        else projectileRadius = DefaultRadius;

        Vector3 new_velocity = transform.GetComponent<Rigidbody>().velocity;

        // Bend the cast direction by this step's gravity.
        if (transform.GetComponent<Rigidbody>().useGravity)
            new_velocity += Physics.gravity * Time.deltaTime;

        new_velocity = new_velocity.normalized;
        // Cast only as far as this step travels: at speed 50 and a 0.02 s step that is 1 unit.
        float projectileMoveLength = transform.GetComponent<Rigidbody>().velocity.magnitude * Time.deltaTime;

        if (Physics.SphereCast(transform.position, projectileRadius, new_velocity, out hit, projectileMoveLength))
        {
            transform.position = hit.point + hit.normal * SurfaceOffset;

            GameObject impactInst = Instantiate(HitEffect, transform.position, Quaternion.FromToRotation(Vector3.up, hit.normal));

            ParticleSystem[] trails = GetComponentsInChildren<ParticleSystem>();
            // Starts at 1, so the first particle system found, the projectile's own when it has
            // one, is not detached.
            for (int i = 1; i < trails.Length; i++)
            {
                ParticleSystem trail = trails[i];

                if (trail.gameObject.name.Contains("Trail"))
                {
                    // Disconnect child trail from parent
                    trail.transform.SetParent(null);
                    // Unparented trails outlive the projectile's destruction and get 2 seconds to
                    // fade.
                    Destroy(trail.gameObject, 2f);
                }
            }
            Destroy(TrailEffect, 3f);
            Destroy(impactInst, 3.5f);
            Destroy(gameObject);
        }
    }
}
