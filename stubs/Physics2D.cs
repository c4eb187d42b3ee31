// Stand-in for the Unity engine's 2D physics, plain: bodies under velocity and gravity, the push out of solid
// colliders, contact messages, ray and overlap queries, all on axis-aligned bounds. It is no physics engine;
// own code, written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Moves each Rigidbody2D under a fixed gravity and its summed forces, pushes dynamic bodies
    /// out of solid colliders, sends OnCollision and OnTrigger Enter, Stay and Exit messages, and
    /// answers ray and circle queries, all on each collider's axis-aligned world bounds; Step runs
    /// one whole frame of this, and Reset clears the ignore lists and remembered contacts. Unlike
    /// Unity, which collides the true circle, polygon and edge shapes, every collider here acts as
    /// its bounding box.
    /// </summary>
    public class PhysicsMaterial2D : Object { }

    public class Rigidbody2D : Component
    {
        Vector2 _velocity;
        float _gravityScale = 1f;
        bool _isKinematic;
        [NonSerialized] internal Vector2 _force;

        public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }
        public float gravityScale { get { return _gravityScale; } set { _gravityScale = value; } }
        public bool isKinematic { get { return _isKinematic; } set { _isKinematic = value; } }

        public void AddForce(Vector2 force) { _force += force; }
        /// <summary>
        /// The position is ignored here, unlike Unity, which also applies the torque this force
        /// gives about the centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position) { _force += force; }
        public void AddRelativeForce(Vector2 relativeForce) { _force += (Vector2)(transform.rotation * (Vector3)relativeForce); }
    }

    public abstract class Collider2D : Behaviour
    {
        bool _isTrigger;
        Vector2 _offset;
        PhysicsMaterial2D _material;

        public bool isTrigger { get { return _isTrigger; } set { _isTrigger = value; } }
        public Vector2 offset { get { return _offset; } set { _offset = value; } }
        public PhysicsMaterial2D sharedMaterial { get { return _material; } set { _material = value; } }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t._parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>The shape's points in local space, before the offset.</summary>
        internal abstract Vector2[] LocalPoints();

        public Bounds bounds
        {
            get
            {
                var circle = this as CircleCollider2D;
                if (circle != null)
                {
                    // A circle's bounds don't grow as it turns.
                    Vector3 s = transform.lossyScale;
                    float r = circle._radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)) * 2;
                    return new Bounds(transform.TransformPoint(_offset), new Vector3(r, r, 0));
                }
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                foreach (var p in LocalPoints())
                {
                    Vector3 w = transform.TransformPoint(p + _offset);
                    x0 = Math.Min(x0, w.x); y0 = Math.Min(y0, w.y); x1 = Math.Max(x1, w.x); y1 = Math.Max(y1, w.y);
                }
                return new Bounds(new Vector3((x0 + x1) / 2, (y0 + y1) / 2, transform.position.z), new Vector3(x1 - x0, y1 - y0, 0));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 _size = new Vector2(1, 1);
        public Vector2 size { get { return _size; } set { _size = value; } }
        internal override Vector2[] LocalPoints()
        {
            float x = _size.x / 2, y = _size.y / 2;
            return new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        internal float _radius = 0.5f;
        public float radius { get { return _radius; } }
        internal override Vector2[] LocalPoints()
        {
            float r = _radius;
            return new[] { new Vector2(-r, -r), new Vector2(r, -r), new Vector2(r, r), new Vector2(-r, r) };
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        internal Vector2[] _points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
        internal override Vector2[] LocalPoints() { return _points; }
    }

    public class PolygonCollider2D : Collider2D
    {
        internal Vector2[] _points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        internal override Vector2[] LocalPoints() { return _points; }
    }

    public struct ContactPoint2D
    {
        internal Collider2D _collider;
        internal Vector2 _point, _normal;
        public Collider2D collider { get { return _collider; } }
        public Vector2 normal { get { return _normal; } }
        public Vector2 point { get { return _point; } }
    }

    public class Collision2D
    {
        internal Collider2D _collider;
        internal Rigidbody2D _rigidbody;
        internal ContactPoint2D[] _contacts;
        public Collider2D collider { get { return _collider; } }
        public ContactPoint2D[] contacts { get { return _contacts; } }
        // The other body's object when the other collider has one (a child collider reports its body), else the collider's.
        public GameObject gameObject { get { return _rigidbody != null ? _rigidbody.gameObject : _collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
    }

    public struct RaycastHit2D
    {
        internal Collider2D _collider;
        internal Vector2 _point, _normal;
        internal float _distance;
        public Collider2D collider { get { return _collider; } }
        public Vector2 normal { get { return _normal; } }
        public Vector2 point { get { return _point; } }
        internal float distance { get { return _distance; } }
        public Transform transform { get { return _collider == null ? null : _collider.transform; } }
    }

    public static class Physics2D
    {
        static readonly Vector2 Gravity = new Vector2(0, -9.81f);
        const float Touch = 0.005f;
        static readonly HashSet<(int, int)> IgnoredLayers = new HashSet<(int, int)>();
        static readonly HashSet<(Collider2D, Collider2D)> IgnoredPairs = new HashSet<(Collider2D, Collider2D)>();
        static Dictionary<(Collider2D, Collider2D), bool> _contacts = new Dictionary<(Collider2D, Collider2D), bool>();
        // Where a pair overlapped this step before the push: its contact point, in the middle of the overlap as Box2D gives it.
        static readonly Dictionary<(Collider2D, Collider2D), Vector2> Overlaps = new Dictionary<(Collider2D, Collider2D), Vector2>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore) IgnoredLayers.Add(key); else IgnoredLayers.Remove(key);
        }
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            IgnoredPairs.Add((collider1, collider2));
            IgnoredPairs.Add((collider2, collider1));
        }

        static bool Ignored(Collider2D a, Collider2D b)
        {
            int la = a.gameObject.layer, lb = b.gameObject.layer;
            return IgnoredLayers.Contains((Math.Min(la, lb), Math.Max(la, lb))) || IgnoredPairs.Contains((a, b));
        }

        static List<Collider2D> Colliders()
        {
            var list = new List<Collider2D>();
            foreach (var go in Engine.AllObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go._components)
                        if (c is Collider2D col && col.enabled && !col._destroyed) list.Add(col);
            return list;
        }

        static bool Dynamic(Rigidbody2D rb) { return rb != null && !rb.isKinematic; }

        internal static void Step(float dt)
        {
            var bodies = Engine.AllObjects().Where(g => g.activeInHierarchy)
                .Select(g => g.GetComponent<Rigidbody2D>()).Where(r => r != null).ToList();
            var colliders = Colliders();
            var owner = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            var solids = colliders.Where(c => !c.isTrigger && owner[c] != null).ToLookup(c => owner[c]);
            Overlaps.Clear();
            foreach (var rb in bodies)
            {
                Vector2 v = rb.velocity;
                // Force becomes a velocity change with no mass, as Unity's would on a body of mass
                // 1; Unity divides force by the body's mass.
                if (!rb.isKinematic) v += Gravity * (rb.gravityScale * dt) + rb._force * dt;
                rb._force = Vector2.zero;
                rb.velocity = v;
                if (v.x == 0 && v.y == 0) continue;
                // A dynamic body moves in pieces no longer than half its smallest solid collider, pushed out after
                // each, so that however fast it goes it can't pass through a solid one.
                int pieces = 1;
                if (Dynamic(rb))
                {
                    float piece = solids[rb].SelectMany(c => new[] { c.bounds.size.x, c.bounds.size.y })
                        .Where(size => size > 1e-3f).DefaultIfEmpty(float.MaxValue).Min() / 2;
                    pieces = Math.Max(1, (int)Math.Ceiling((v * dt).magnitude / piece));
                }
                for (int i = 1; i < pieces; i++)
                {
                    rb.transform.position = rb.transform.position + (Vector3)(rb.velocity * (dt / pieces));
                    PushOut(colliders, owner, rb);
                }
                rb.transform.position = rb.transform.position + (Vector3)(rb.velocity * (dt / pieces));
            }

            PushOut(colliders, owner);
            Contacts(colliders, owner);
        }

        /// <summary>
        /// Bodies are only moved apart, with their velocity into the other collider set to zero;
        /// unlike Unity, no bounce or friction is applied, and sharedMaterial is never read.
        /// </summary>
        static void PushOut(List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> owner, Rigidbody2D only = null)
        {
            var solid = colliders.Where(c => !c.isTrigger).ToList();
            foreach (var a in solid)
            {
                var rb = owner[a];
                if (!Dynamic(rb) || only != null && !ReferenceEquals(rb, only)) continue;
                foreach (var b in solid)
                {
                    var other = owner[b];
                    if (ReferenceEquals(other, rb) || Ignored(a, b)) continue;
                    Bounds ba = a.bounds, bb = b.bounds;
                    float px = Math.Min(ba.max.x, bb.max.x) - Math.Max(ba.min.x, bb.min.x);
                    float py = Math.Min(ba.max.y, bb.max.y) - Math.Max(ba.min.y, bb.min.y);
                    if (px <= 1e-5f || py <= 1e-5f) continue;
                    Overlaps[(a, b)] = Overlaps[(b, a)] = new Vector2((Math.Max(ba.min.x, bb.min.x) + Math.Min(ba.max.x, bb.max.x)) / 2,
                        (Math.Max(ba.min.y, bb.min.y) + Math.Min(ba.max.y, bb.max.y)) / 2);
                    float share = Dynamic(other) ? 0.5f : 1f;
                    Vector2 v = rb.velocity;
                    if (px < py)
                    {
                        float dir = ba.center.x < bb.center.x ? -1f : 1f;
                        rb.transform.position = rb.transform.position + new Vector3(dir * px * share, 0, 0);
                        if (v.x * dir < 0) v.x = 0;
                    }
                    else
                    {
                        float dir = ba.center.y < bb.center.y ? -1f : 1f;
                        rb.transform.position = rb.transform.position + new Vector3(0, dir * py * share, 0);
                        if (v.y * dir < 0) v.y = 0;
                    }
                    rb.velocity = v;
                }
            }
        }

        static void Contacts(List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> owner)
        {
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = owner[a], rb = owner[b];
                    if (ra == null && rb == null) continue;
                    if (ReferenceEquals(ra, rb)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !Dynamic(ra) && !Dynamic(rb)) continue;
                    if (Ignored(a, b)) continue;
                    Bounds ba = a.bounds, bb = b.bounds;
                    if (ba.min.x > bb.max.x + Touch || bb.min.x > ba.max.x + Touch || ba.min.y > bb.max.y + Touch || bb.min.y > ba.max.y + Touch) continue;
                    now[(a, b)] = trigger;
                }

            foreach (var pair in now)
            {
                bool was = _contacts.ContainsKey(pair.Key);
                Send(pair.Key.Item1, pair.Key.Item2, owner, pair.Value, was ? "Stay" : "Enter");
            }
            foreach (var pair in _contacts)
                if (!now.ContainsKey(pair.Key))
                    Send(pair.Key.Item1, pair.Key.Item2, owner, pair.Value, "Exit");
            _contacts = now;
        }

        static void Send(Collider2D a, Collider2D b, Dictionary<Collider2D, Rigidbody2D> owner, bool trigger, string phase)
        {
            Deliver(a, b, owner, trigger, phase);
            Deliver(b, a, owner, trigger, phase);
        }

        static void Deliver(Collider2D self, Collider2D other, Dictionary<Collider2D, Rigidbody2D> owner, bool trigger, string phase)
        {
            if (self._destroyed || other._destroyed || !self.gameObject.activeInHierarchy) return;
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            object arg = other;
            if (!trigger)
            {
                Bounds bs = self.bounds, bo = other.bounds;
                Vector2 point;
                if (!Overlaps.TryGetValue((self, other), out point)) point = bo.ClosestPoint(bs.center);
                float px = Math.Min(bs.max.x, bo.max.x) - Math.Max(bs.min.x, bo.min.x);
                float py = Math.Min(bs.max.y, bo.max.y) - Math.Max(bs.min.y, bo.min.y);
                Vector2 normal = px < py
                    ? new Vector2(bs.center.x < bo.center.x ? -1 : 1, 0)
                    : new Vector2(0, bs.center.y < bo.center.y ? -1 : 1);
                // Only one contact point is reported, with a normal along x or y, where Unity
                // reports the points and normal of the actual shapes' contact.
                arg = new Collision2D
                {
                    _collider = other,
                    _rigidbody = owner.TryGetValue(other, out var body) ? body : other.attachedRigidbody,
                    _contacts = new[] { new ContactPoint2D { _collider = other, _point = point, _normal = normal } },
                };
            }
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody2D rb;
            if (owner.TryGetValue(self, out rb) && rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var c in go._components.ToList())
                    if (c is MonoBehaviour && go.activeInHierarchy) Messages.Send(c, message, arg);
        }

        // ---- queries ----
        static IEnumerable<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                float t0 = 0f, t1 = distance;
                Vector2 n = -d;
                if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref t0, ref t1, new Vector2(-1, 0), ref n)) continue;
                if (!Slab(origin.y, d.y, b.min.y, b.max.y, ref t0, ref t1, new Vector2(0, -1), ref n)) continue;
                hits.Add(new RaycastHit2D { _collider = c, _distance = t0, _point = origin + d * t0, _normal = t0 == 0 ? -d : n });
            }
            return hits.OrderBy(h => h._distance);
        }

        static bool Slab(float o, float d, float min, float max, ref float t0, ref float t1, Vector2 lowNormal, ref Vector2 n)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
            float a = (min - o) / d, b = (max - o) / d;
            Vector2 na = lowNormal, nb = -lowNormal;
            if (a > b) { float t = a; a = b; b = t; Vector2 tn = na; na = nb; nb = tn; }
            if (a > t0) { t0 = a; n = na; }
            if (b < t1) t1 = b;
            return t0 <= t1;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, direction, distance, layerMask).FirstOrDefault();
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, direction, distance, layerMask).ToArray();
        }
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            return Raycast(start, end - start, (end - start).magnitude, layerMask);
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0
                && Vector2.Distance(c.bounds.ClosestPoint(point), point) <= radius).ToArray();
        }

        internal static void Reset()
        {
            IgnoredLayers.Clear();
            IgnoredPairs.Clear();
            _contacts = new Dictionary<(Collider2D, Collider2D), bool>();
        }
    }
}
