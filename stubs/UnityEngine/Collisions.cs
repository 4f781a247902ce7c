// Stand-in for the engine's 3D body motion and collision messages, after each fixed step: a
// non-kinematic Rigidbody moves by its velocity (gravity added where it uses gravity), and when a
// moving body's collider starts to touch another collider (neither a trigger) both get
// OnCollisionEnter, with one contact: the point on the other's bounds nearest the mover's centre
// and the normal from it toward the mover. Touch is a simple shape test (spheres, boxes); nothing
// is pushed apart.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
    static class Collisions
    {
        static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        static Collisions() { Engine.Resetting += () => s_Touching.Clear(); }

        internal static void Step()
        {
            var bodies = Engine.FindObjects(typeof(Rigidbody), false).Cast<Rigidbody>().Where(b => !b.isKinematic).ToList();
            if (bodies.Count == 0) { s_Touching.Clear(); return; }
            foreach (var b in bodies)
            {
                if (b.useGravity) b.velocity += Physics.gravity * Time.deltaTime;
                b.transform.position += b.velocity * Time.deltaTime;
            }
            var colliders = Engine.FindObjects(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled && !c.isTrigger).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var b in bodies)
                foreach (var mover in colliders.Where(c => c.attachedRigidbody == b))
                    foreach (var other in colliders)
                    {
                        if (other.attachedRigidbody == b || !Touch(mover, other)) continue;
                        var pair = mover.GetInstanceID() < other.GetInstanceID() ? (mover, other) : (other, mover);
                        if (now.Add(pair) && !s_Touching.Contains(pair)) Enter(mover, other);
                    }
            s_Touching = now;
        }

        static void Enter(Collider mover, Collider other)
        {
            Vector3 centre = mover.bounds.center, point = other.ClosestPoint(centre), normal = (centre - point).normalized;
            if (normal == Vector3.zero) normal = -mover.attachedRigidbody.velocity.normalized;
            Vector3 va = mover.attachedRigidbody.velocity, vb = other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector3.zero;
            Send(mover, other, point, normal, va - vb);
            Send(other, mover, point, -normal, vb - va);
        }

        static void Send(Collider self, Collider other, Vector3 point, Vector3 normal, Vector3 relativeVelocity)
        {
            if (!Object.IsAlive(self) || !Object.IsAlive(other)) return;
            var collision = new Collision
            {
                collider = other,
                relativeVelocity = relativeVelocity,
                contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } },
            };
            foreach (var mb in self.GetComponents<MonoBehaviour>())
                if (Object.IsAlive(mb) && mb.isActiveAndEnabled) Messages.Send(mb, "OnCollisionEnter", collision);
        }

        static bool Touch(Collider a, Collider b)
        {
            if (b is SphereCollider && !(a is SphereCollider)) { var t = a; a = b; b = t; }
            if (a is SphereCollider)
            {
                float r = a.bounds.extents.x;
                if (b is SphereCollider) { float rr = r + b.bounds.extents.x; return (a.bounds.center - b.bounds.center).sqrMagnitude <= rr * rr; }
                return b.bounds.SqrDistance(a.bounds.center) <= r * r;
            }
            return a.bounds.Intersects(b.bounds);
        }
    }
}
