// Stand-ins for the engine's 2D physics: bodies keep what the code sets; queries test points,
// circles, boxes and rays against the live 2D colliders' world bounds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        /// <summary>
        /// The base bounds here are a 1-by-1 box scaled by the transform, which capsule and edge
        /// colliders keep, while Unity's bounds follow each collider's real shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.Scale(new Vector3(1, 1, 0), transform.lossyScale));
        /// <summary>
        /// This stub tests the point against the bounds box, so a polygon answers for its box,
        /// where Unity tests the actual shape.
        /// </summary>
        public virtual bool OverlapPoint(Vector2 p) { var b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
        /// <summary>
        /// Here only the two bounds boxes are compared, while Unity reports contacts found by its
        /// last physics step.
        /// </summary>
        public bool IsTouching(Collider2D other) => bounds.Intersects(other.bounds);
        public bool IsTouchingLayers(int layerMask = -1) => Physics2D.OverlapBoxAll(bounds.center, bounds.size, 0, layerMask).Any(c => c != this);
        public Vector2 ClosestPoint(Vector2 p) => bounds.ClosestPoint(p);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }
        /// <summary>
        /// This stub leaves edgeRadius out of the bounds, though Unity widens the box by it.
        /// </summary>
        public override Bounds bounds { get { var s = transform.lossyScale; return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0)); } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(offset), new Vector3(WorldRadius * 2, WorldRadius * 2, 0));
        public override bool OverlapPoint(Vector2 p) => ((Vector2)transform.TransformPoint(offset) - p).sqrMagnitude <= WorldRadius * WorldRadius;
    }

    public class CapsuleCollider2D : Collider2D { public Vector2 size { get; set; } = new Vector2(0.5f, 1f); }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[][] m_Paths = { new Vector2[0] };
        public Vector2[] points { get => m_Paths[0]; set => m_Paths[0] = value ?? new Vector2[0]; }
        public int pathCount { get => m_Paths.Length; set { Array.Resize(ref m_Paths, Math.Max(1, value)); for (int i = 0; i < m_Paths.Length; i++) if (m_Paths[i] == null) m_Paths[i] = new Vector2[0]; } }
        public Vector2[] GetPath(int index) => m_Paths[index];
        public void SetPath(int index, Vector2[] points) { if (index >= m_Paths.Length) pathCount = index + 1; m_Paths[index] = points; }
        public void SetPath(int index, List<Vector2> points) => SetPath(index, points.ToArray());
        public int GetTotalPointCount() => m_Paths.Sum(p => p.Length);
        public override Bounds bounds
        {
            get
            {
                var all = m_Paths.SelectMany(p => p).Select(p => transform.TransformPoint(p + offset)).ToList();
                if (all.Count == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(all[0], Vector3.zero); foreach (var p in all) b.Encapsulate(p); return b;
            }
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
        public float edgeRadius { get; set; }
        public int pointCount => points.Length;
    }

    /// <summary>
    /// This stub does nothing here, while Unity rebuilds the composite shape from its source
    /// colliders.
    /// </summary>
    public class CompositeCollider2D : Collider2D { public void GenerateGeometry() { } }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public RigidbodyType2D bodyType { get; set; }
        public bool simulated { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.eulerAngles = new Vector3(0, 0, value); }
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        /// <summary>
        /// Here velocity changes at once and nothing ever moves the body by it, while Unity applies
        /// forces in its physics step and integrates velocity into position.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        public void AddTorque(float torque) { }
        public void AddTorque(float torque, ForceMode2D mode) { }
        /// <summary>
        /// This stub moves the transform at once, while Unity moves the body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector2 p) => position = p;
        public void MoveRotation(float angle) => rotation = angle;
        public void Sleep() { }
        public void WakeUp() { }
        /// <summary>
        /// Torque, Sleep and WakeUp do nothing in this stub, and the body never reports sleeping.
        /// </summary>
        public bool IsSleeping() => false;
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector2 relativeVelocity { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public int contactCount => contacts.Length;
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask, useTriggers;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        public ContactFilter2D NoFilter() { useLayerMask = false; useTriggers = true; return this; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;
        public static bool autoSimulation { get; set; } = true;
        /// <summary>
        /// These three do nothing in this stub, while Unity records ignored pairs and layers and
        /// Simulate steps its physics world.
        /// </summary>
        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true) { }
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { }
        public static void Simulate(float step) { }

        static IEnumerable<Collider2D> Live(int mask)
            => Engine.FindObjects(typeof(Collider2D), false).Cast<Collider2D>()
                     .Where(c => c.enabled && ((1 << c.gameObject.layer) & mask) != 0 && (!c.isTrigger || queriesHitTriggers));

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => OverlapPointAll(point, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) => Live(layerMask).Where(c => c.OverlapPoint(point)).ToArray();
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        /// <summary>
        /// This stub tests each collider as its bounds box, so a circle collider counts as a
        /// square, while Unity tests the actual shape.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Live(layerMask).Where(c => { var b = c.bounds; b.extents = new Vector3(b.extents.x, b.extents.y, 1); return b.SqrDistance(new Vector3(point.x, point.y, b.center.z)) <= radius * radius; }).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            var all = OverlapCircleAll(point, radius, layerMask); int n = Math.Min(all.Length, results.Length); Array.Copy(all, results, n); return n;
        }
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) => OverlapBoxAll(point, size, angle, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            var box = new Bounds(point, new Vector3(size.x, size.y, 0));
            // This stub ignores angle and takes each collider as its bounds box, while Unity
            // rotates the query box.
            return Live(layerMask).Where(c => { var b = c.bounds; return b.min.x <= box.max.x && b.max.x >= box.min.x && b.min.y <= box.max.y && b.max.y >= box.min.y; }).ToArray();
        }
        public static Collider2D OverlapArea(Vector2 a, Vector2 b, int layerMask = DefaultRaycastLayers) => OverlapBox((a + b) / 2, Vector2.Max(a, b) - Vector2.Min(a, b), 0, layerMask);

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var ray = new Ray(new Vector3(origin.x, origin.y, 0), new Vector3(direction.x, direction.y, 0));
            var hits = new List<RaycastHit2D>();
            foreach (var c in Live(layerMask))
            {
                var b = c.bounds; b.extents = new Vector3(b.extents.x, b.extents.y, 1); b.center = new Vector3(b.center.x, b.center.y, 0);
                // This stub never reads queriesStartInColliders, so a ray starting inside a
                // collider always hits it at distance 0, while Unity skips such colliders when
                // that flag is false.
                if (b.IntersectRay(ray, out float d) && d <= distance)
                    hits.Add(new RaycastHit2D { collider = c, distance = d, point = ray.GetPoint(d), normal = d > 0 ? FaceNormal(c, ray.GetPoint(d)) : -direction.normalized, fraction = float.IsInfinity(distance) ? 0 : d / distance });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        // The outward normal of the collider's side at a point on its edge.
        static Vector2 FaceNormal(Collider2D c, Vector2 p)
        {
            var b = c.bounds;
            if (c is CircleCollider2D) return (p - (Vector2)b.center).normalized;
            float l = Mathf.Abs(p.x - b.min.x), r = Mathf.Abs(p.x - b.max.x), d = Mathf.Abs(p.y - b.min.y), u = Mathf.Abs(p.y - b.max.y);
            float m = Mathf.Min(l, r, d, u);
            return m == l ? Vector2.left : m == r ? Vector2.right : m == d ? Vector2.down : Vector2.up;
        }

        /// <summary>A circle swept along the ray: every collider it touches, nearest first (those it starts in at distance 0).</summary>
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Live(layerMask))
            {
                var b = c.bounds;
                float t;
                if (c is CircleCollider2D)
                {
                    // |origin + dir * t - centre| = both radii.
                    Vector2 oc = origin - (Vector2)b.center; float rr = b.extents.x + radius;
                    float bq = Vector2.Dot(oc, dir), cq = oc.sqrMagnitude - rr * rr;
                    if (cq <= 0) t = 0;
                    else { float disc = bq * bq - cq; if (bq > 0 || disc < 0) continue; t = -bq - Mathf.Sqrt(disc); }
                }
                else
                {
                    if (SqrDistanceToBox(b, origin) <= radius * radius) t = 0;
                    else
                    {
                        var grown = new Bounds(new Vector3(b.center.x, b.center.y, 0), new Vector3(b.size.x + 2 * radius, b.size.y + 2 * radius, 2));
                        if (!grown.IntersectRay(new Ray(new Vector3(origin.x, origin.y, 0), new Vector3(dir.x, dir.y, 0)), out t)) continue;
                    }
                }
                if (t > distance) continue;
                Vector2 centroid = origin + dir * t;
                Vector2 point = c is CircleCollider2D ? (Vector2)b.center + (centroid - (Vector2)b.center).normalized * b.extents.x
                    : new Vector2(Mathf.Clamp(centroid.x, b.min.x, b.max.x), Mathf.Clamp(centroid.y, b.min.y, b.max.y));
                var normal = (centroid - point).sqrMagnitude > 1E-12f ? (centroid - point).normalized : -dir;
                hits.Add(new RaycastHit2D { collider = c, distance = t, centroid = centroid, point = point, normal = normal, fraction = float.IsInfinity(distance) ? 0 : t / distance });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>An axis-aligned box swept along the ray (angle not applied): every collider it touches, nearest first.</summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Live(layerMask))
            {
                var b = c.bounds;
                var grown = new Bounds(new Vector3(b.center.x, b.center.y, 0), new Vector3(b.size.x + size.x, b.size.y + size.y, 2));
                float t;
                if (grown.Contains(new Vector3(origin.x, origin.y, 0))) t = 0;
                else if (!grown.IntersectRay(new Ray(new Vector3(origin.x, origin.y, 0), new Vector3(dir.x, dir.y, 0)), out t)) continue;
                if (t > distance) continue;
                Vector2 centroid = origin + dir * t;
                Vector2 point = new Vector2(Mathf.Clamp(centroid.x, b.min.x, b.max.x), Mathf.Clamp(centroid.y, b.min.y, b.max.y));
                // Here the normal is always the reverse of the cast direction, not the surface
                // normal Unity reports.
                hits.Add(new RaycastHit2D { collider = c, distance = t, centroid = centroid, point = point, normal = -dir, fraction = float.IsInfinity(distance) ? 0 : t / distance });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        internal static float SqrDistanceToBox(Bounds b, Vector2 p)
        {
            float dx = Mathf.Max(b.min.x - p.x, 0f, p.x - b.max.x), dy = Mathf.Max(b.min.y - p.y, 0f, p.y - b.max.y);
            return dx * dx + dy * dy;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        /// <summary>
        /// This stub ignores minDepth and maxDepth.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth = Mathf.Infinity)
            => Raycast(origin, direction, distance, layerMask);
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => Raycast(start, end - start, (end - start).magnitude, layerMask);
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => RaycastAll(start, end - start, (end - start).magnitude, layerMask);
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => CircleCastAll(origin, radius, direction, distance, layerMask).FirstOrDefault();
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => BoxCastAll(origin, size, angle, direction, distance, layerMask).FirstOrDefault();
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => GetRayIntersectionAll(ray, distance, layerMask).FirstOrDefault();
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            // The point where the ray crosses z = 0, tested against the 2D colliders.
            if (Mathf.Abs(ray.direction.z) < 1E-6f) return new RaycastHit2D[0];
            // This stub uses only the point where the ray crosses z = 0 and ignores distance, so
            // every hit shares one point, while Unity tests the 3D ray against colliders at their
            // own z.
            float t = -ray.origin.z / ray.direction.z;
            Vector2 p = ray.GetPoint(t);
            return OverlapPointAll(p, layerMask).Select(c => new RaycastHit2D { collider = c, point = p, distance = t }).ToArray();
        }
    }
}
