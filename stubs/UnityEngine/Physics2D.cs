// Stand-in for the Unity engine's 2D physics: circle and box colliders (boxes stay axis aligned),
// bodies moved by their velocity and gravity, ray and circle casts, and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        internal Vector2 WorldCenter => transform.TransformPoint(offset);

        /// <summary>The Rigidbody2D on this object or the nearest parent that has one.</summary>
        internal Rigidbody2D AttachedBody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        internal abstract bool Contains(Vector2 point);
        internal abstract Vector2 ClosestPoint(Vector2 point);

        /// <summary>Where a ray from outside first meets the shape grown by the margin.</summary>
        internal abstract bool Cast(Vector2 origin, Vector2 dir, float margin, out float distance, out Vector2 normal);

        internal bool Overlaps(Vector2 center, float radius) =>
            Contains(center) || Vector2.Distance(ClosestPoint(center), center) <= radius;

        internal abstract bool Overlaps(Collider2D other);

        /// <summary>How far a circle must move to leave this shape: zero when it is outside.</summary>
        internal abstract Vector2 PushOut(Vector2 center, float radius);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal override bool Contains(Vector2 point) => Vector2.Distance(point, WorldCenter) <= WorldRadius;

        internal override Vector2 ClosestPoint(Vector2 point)
        {
            Vector2 center = WorldCenter;
            return Contains(point) ? point : center + (point - center).normalized * WorldRadius;
        }

        internal override bool Cast(Vector2 origin, Vector2 dir, float margin, out float distance, out Vector2 normal)
        {
            Vector2 center = WorldCenter;
            float r = WorldRadius + margin;
            Vector2 f = origin - center;
            float b = Vector2.Dot(f, dir);
            float disc = b * b - (f.sqrMagnitude - r * r);
            distance = -b - Mathf.Sqrt(Math.Max(disc, 0f));
            normal = (origin + dir * distance - center).normalized;
            return disc >= 0f && distance >= 0f;
        }

        internal override bool Overlaps(Collider2D other) => other.Overlaps(WorldCenter, WorldRadius);

        internal override Vector2 PushOut(Vector2 center, float radius)
        {
            Vector2 d = center - WorldCenter;
            float depth = WorldRadius + radius - d.magnitude;
            if (depth <= 0f) return Vector2.zero;
            return (d == Vector2.zero ? Vector2.up : d.normalized) * depth;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal Vector2 HalfSize
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) * 0.5f;
            }
        }

        internal override bool Contains(Vector2 point)
        {
            Vector2 d = point - WorldCenter;
            Vector2 h = HalfSize;
            return Math.Abs(d.x) <= h.x && Math.Abs(d.y) <= h.y;
        }

        internal override Vector2 ClosestPoint(Vector2 point)
        {
            Vector2 c = WorldCenter;
            Vector2 h = HalfSize;
            return new Vector2(Mathf.Clamp(point.x, c.x - h.x, c.x + h.x), Mathf.Clamp(point.y, c.y - h.y, c.y + h.y));
        }

        internal override bool Cast(Vector2 origin, Vector2 dir, float margin, out float distance, out Vector2 normal)
        {
            Vector2 c = WorldCenter;
            Vector2 h = HalfSize + Vector2.one * margin;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            normal = Vector2.zero;
            distance = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = (axis == 0 ? c.x - h.x : c.y - h.y), hi = (axis == 0 ? c.x + h.x : c.y + h.y);
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
                }
                tMax = Math.Min(tMax, t2);
            }
            distance = tMin;
            return tMin <= tMax && tMin >= 0f;
        }

        internal override bool Overlaps(Collider2D other)
        {
            if (other is CircleCollider2D circle) return Overlaps(circle.WorldCenter, circle.WorldRadius);
            var box = (BoxCollider2D)other;
            Vector2 d = box.WorldCenter - WorldCenter;
            Vector2 h = HalfSize + box.HalfSize;
            return Math.Abs(d.x) <= h.x && Math.Abs(d.y) <= h.y;
        }

        internal override Vector2 PushOut(Vector2 center, float radius)
        {
            if (!Contains(center))
            {
                Vector2 away = center - ClosestPoint(center);
                float depth = radius - away.magnitude;
                return depth > 0f ? away.normalized * depth : Vector2.zero;
            }
            // A centre inside leaves by the nearest side.
            Vector2 d = center - WorldCenter;
            Vector2 h = HalfSize;
            float x = h.x + radius - Math.Abs(d.x), y = h.y + radius - Math.Abs(d.y);
            return x < y ? new Vector2(d.x < 0f ? -x : x, 0f) : new Vector2(0f, d.y < 0f ? -y : y);
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.deltaTime;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        private static Dictionary<(int, int), (Collider2D, Collider2D)> touching = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        internal static void Clear() => touching.Clear();

        private static List<Collider2D> Colliders() =>
            Engine.LiveComponents().OfType<Collider2D>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();

        /// <summary>The nearest hit, or one with no collider.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            return RaycastAll(origin, direction, distance).FirstOrDefault();
        }

        /// <summary>Triggers included; a ray that starts inside a collider hits it at distance 0.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            return CircleCastAll(origin, 0f, direction, distance);
        }

        /// <summary>A zero direction makes this an overlap test of the circle at the origin.</summary>
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in Colliders())
            {
                if (c.Overlaps(origin, radius))
                {
                    Vector2 point = c.ClosestPoint(origin);
                    hits.Add(new RaycastHit2D { collider = c, point = point, normal = (origin - point).normalized, distance = 0f });
                }
                else if (dir != Vector2.zero && c.Cast(origin, dir, radius, out float d, out Vector2 normal) && d <= distance)
                {
                    hits.Add(new RaycastHit2D { collider = c, point = origin + dir * d - normal * radius, normal = normal, distance = d });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in Engine.LiveComponents().OfType<Rigidbody2D>().ToList())
            {
                if (body.isKinematic || !body.gameObject.activeInHierarchy) continue;
                body.velocity += gravity * body.gravityScale * dt;
                body.transform.position += (Vector3)(body.velocity * dt);
                if (body.angularVelocity != 0f) body.transform.Rotate(0f, 0f, body.angularVelocity * dt);
                KeepOutOfSolids(body);
            }
            SendTriggers();
        }

        /// <summary>
        /// A body whose own circle collider is solid is put back at the surface of each solid
        /// collider that belongs to no moving body (ground, walls, a tree's trunk), and its velocity
        /// into that surface drops to 0.
        /// </summary>
        private static void KeepOutOfSolids(Rigidbody2D body)
        {
            CircleCollider2D own = body.GetComponent<CircleCollider2D>();
            if (own == null || !own.enabled || own.isTrigger) return;
            foreach (Collider2D solid in Colliders())
            {
                if (solid.isTrigger) continue;
                Rigidbody2D solidBody = solid.AttachedBody;
                if (solidBody != null && !solidBody.isKinematic) continue;
                Vector2 push = solid.PushOut(own.WorldCenter, own.WorldRadius);
                if (push == Vector2.zero) continue;
                body.transform.position += (Vector3)push;
                Vector2 normal = push.normalized;
                float into = Vector2.Dot(body.velocity, normal);
                if (into < 0f) body.velocity -= normal * into;
            }
        }

        private static void SendTriggers()
        {
            List<Collider2D> colliders = Colliders();
            var now = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D bodyA = a.AttachedBody, bodyB = b.AttachedBody;
                    if (bodyA == null && bodyB == null) continue;
                    if (bodyA != null && ReferenceEquals(bodyA, bodyB)) continue;
                    if (!a.Overlaps(b)) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
                    now[key] = (a, b);
                }
            }

            var before = touching;
            touching = now;
            foreach (var pair in now)
            {
                string message = before.ContainsKey(pair.Key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Notify(pair.Value.Item1, pair.Value.Item2, message);
            }
            foreach (var pair in before)
            {
                if (!now.ContainsKey(pair.Key) && pair.Value.Item1 != null && pair.Value.Item2 != null)
                    Notify(pair.Value.Item1, pair.Value.Item2, "OnTriggerExit2D");
            }
        }

        private static void Notify(Collider2D a, Collider2D b, string message)
        {
            foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>().ToList())
                if (a.gameObject != null && !m.destroyed) Engine.Send(m, message, b);
            foreach (MonoBehaviour m in b.gameObject.components.OfType<MonoBehaviour>().ToList())
                if (b.gameObject != null && !m.destroyed) Engine.Send(m, message, a);
        }
    }
}
