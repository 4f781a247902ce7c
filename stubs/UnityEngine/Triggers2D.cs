// Stand-in for the engine's 2D trigger messages: after each fixed step, pairs of enabled 2D
// colliders that overlap (one of them a trigger) get OnTriggerEnter2D when they start to overlap,
// OnTriggerStay2D while they do and OnTriggerExit2D when they stop or one is disabled. Overlap is a
// simple shape test (circle and box), with no physics simulation.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
    static class Triggers2D
    {
        static HashSet<(Collider2D, Collider2D)> s_Pairs = new HashSet<(Collider2D, Collider2D)>();

        static Triggers2D() { Engine.Resetting += () => s_Pairs.Clear(); }

        internal static void Step()
        {
            var live = Engine.FindObjects(typeof(Collider2D), false).Cast<Collider2D>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i]; var b = live[j];
                    if ((!a.isTrigger && !b.isTrigger) || a.gameObject == b.gameObject) continue;
                    if (!Overlap(a, b)) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(key);
                }
            var before = s_Pairs;
            s_Pairs = now;
            foreach (var p in before.Where(p => !now.Contains(p)).ToArray()) Send(p, "OnTriggerExit2D");
            foreach (var p in now.ToArray())
                Send(p, before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
        }

        static void Send((Collider2D a, Collider2D b) p, string message)
        {
            if (Object.IsAlive(p.a) && Object.IsAlive(p.b)) { SendTo(p.a, p.b, message); SendTo(p.b, p.a, message); }
        }

        static void SendTo(Collider2D self, Collider2D other, string message)
        {
            if (!Object.IsAlive(self) || !Object.IsAlive(other)) return;
            foreach (var mb in self.GetComponents<MonoBehaviour>())
                if (Object.IsAlive(mb) && mb.isActiveAndEnabled) Messages.Send(mb, message, other);
        }

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D && b is CircleCollider2D)
            {
                float r = a.bounds.extents.x + b.bounds.extents.x;
                return ((Vector2)a.bounds.center - (Vector2)b.bounds.center).sqrMagnitude <= r * r;
            }
            if (b is CircleCollider2D) { var t = a; a = b; b = t; }
            if (a is CircleCollider2D)
            {
                float r = a.bounds.extents.x;
                return Physics2D.SqrDistanceToBox(b.bounds, a.bounds.center) <= r * r;
            }
            var x = a.bounds; var y = b.bounds;
            return x.min.x <= y.max.x && x.max.x >= y.min.x && x.min.y <= y.max.y && x.max.y >= y.min.y;
        }
    }
}
