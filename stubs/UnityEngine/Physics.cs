// Stand-in for the Unity engine: plain physics. Colliders have world bounds (box and sphere from
// their size and the transform); rays and overlaps test enabled colliders of active objects;
// rigidbodies integrate forces (no gravity, no contact response, plain friction on the ground) and
// raise trigger and collision messages when their colliders start or stop overlapping others.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Material sharedMaterial;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual void AttachDefaults() { }
        internal bool Live => enabled && !destroyed && gameObject != null && !gameObject.destroyed && gameObject.activeInHierarchy;
        public virtual Bounds bounds => Physics.BoxBounds(transform, Vector3.zero, Vector3.one);
        public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
        internal virtual bool Overlaps(Collider o) => bounds.Intersects(o.bounds);
        /// <summary>
        /// Rays, overlaps and sphere casts here test the axis-aligned world bounds, so a rotated
        /// box counts as the larger box that encloses it. Unity tests the collider's oriented
        /// shape.
        /// </summary>
        internal virtual bool Raycast(Ray ray, out float distance) => bounds.IntersectRay(ray, out distance);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Physics.BoxBounds(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * WorldRadius * 2);
        internal override bool Overlaps(Collider o)
        {
            if (o is SphereCollider s) return (s.WorldCenter - WorldCenter).magnitude <= s.WorldRadius + WorldRadius;
            return o.bounds.SqrDistance(WorldCenter) <= WorldRadius * WorldRadius;
        }
        internal override bool Raycast(Ray ray, out float distance)
        {
            Vector3 oc = ray.origin - WorldCenter;
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - WorldRadius * WorldRadius, disc = b * b - c;
            distance = 0;
            if (disc < 0) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0) t = -b + Mathf.Sqrt(disc);
            distance = t;
            return t >= 0;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag = 0.05f;
        /// <summary>
        /// angularVelocity and angularDrag are never applied by Step, so bodies never spin as they
        /// would in Unity.
        /// </summary>
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true, isKinematic;
        internal Vector3 force;
        public Vector3 centerOfMass;
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void AddForce(Vector3 f) => force += f / mass;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        /// <summary>
        /// Does nothing: a Unity body can fall asleep and this wakes it, but bodies here never
        /// sleep.
        /// </summary>
        public void WakeUp() { }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>As in Unity, the hit body's transform when the collider has one.</summary>
        public Transform transform => rigidbody != null ? rigidbody.transform : collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        // as in Unity: the body's object when the collider has one
        public GameObject gameObject => collider.attachedRigidbody != null ? collider.attachedRigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = ~0, IgnoreRaycastLayer = 1 << 2;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers = true;
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider a, Collider b, bool trigger)> touching = new Dictionary<(int, int), (Collider, Collider, bool)>();

        internal static void Reset() { ignored.Clear(); touching.Clear(); }

        internal static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
        {
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }

        static (int, int) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (a == null || b == null) return;
            if (ignore) ignored.Add(Key(a, b)); else ignored.Remove(Key(a, b));
        }

        static IEnumerable<Collider> AllLive() =>
            GameObject.all.ToArray().Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live);

        static bool Query(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || queriesHitTriggers);

        static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (Collider c in AllLive())
            {
                if (!Query(c, layerMask)) continue;
                // as in Unity, a ray that starts inside a collider does not hit it
                if (c.bounds.Contains(origin)) continue;
                if (c.Raycast(ray, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = -ray.direction });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] all = RaycastAll(origin, direction, maxDistance, layerMask);
            hit = all.FirstOrDefault();
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);

        /// <summary>A ray against colliders grown by the radius.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var ray = new Ray(origin, direction);
            hit = default;
            float best = float.PositiveInfinity;
            foreach (Collider c in AllLive())
            {
                if (!Query(c, layerMask)) continue;
                Bounds b = c.bounds;
                if (b.SqrDistance(origin) <= radius * radius) continue;
                b.extents += Vector3.one * radius;
                if (b.IntersectRay(ray, out float d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = -ray.direction };
                }
            }
            return best < float.PositiveInfinity;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            AllLive().Where(c => Query(c, layerMask) && c.bounds.SqrDistance(position) <= radius * radius)
                     .OrderBy(c => c.bounds.SqrDistance(position)).ToArray();

        /// <summary>One fixed step: integrate rigidbodies, then raise enter/exit messages.</summary>
        internal static void Step(float dt)
        {
            var bodies = GameObject.all.ToArray().Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).Where(r => !r.destroyed).ToList();
            var live = AllLive().ToList();
            foreach (Rigidbody rb in bodies)
            {
                if (rb.isKinematic) { rb.force = Vector3.zero; continue; }
                rb.velocity += rb.force * dt;
                rb.force = Vector3.zero;
                rb.velocity *= Mathf.Clamp01(1f - rb.drag * dt);
                // contact friction: a body resting on a collider below it slows by a constant rate
                float speed = rb.velocity.magnitude;
                if (speed > 0 && OnGround(rb, live)) rb.velocity *= Mathf.Max(0, speed - friction * dt) / speed;
                rb.transform.position += rb.velocity * dt;
            }
            var now = new Dictionary<(int, int), (Collider a, Collider b, bool trigger)>();
            foreach (Rigidbody rb in bodies)
            {
                foreach (Collider a in rb.GetComponentsInChildren<Collider>().Where(c => c.Live && c.attachedRigidbody == rb))
                    foreach (Collider b in live)
                    {
                        if (b.attachedRigidbody == rb) continue;
                        var key = Key(a, b);
                        if (now.ContainsKey(key) || ignored.Contains(key)) continue;
                        if (a.Overlaps(b)) now[key] = (a, b, a.isTrigger || b.isTrigger);
                    }
            }
            var previous = touching;
            touching = now;
            foreach (var kv in now)
                if (!previous.ContainsKey(kv.Key)) Notify(kv.Value.a, kv.Value.b, kv.Value.trigger ? "OnTriggerEnter" : "OnCollisionEnter");
            // Only trigger pairs get an exit message. Unity also sends OnCollisionExit, and it
            // sends OnTriggerStay and OnCollisionStay on each step while a pair keeps touching.
            foreach (var kv in previous)
                if (!now.ContainsKey(kv.Key) && kv.Value.trigger && kv.Value.a.Live && kv.Value.b.Live) Notify(kv.Value.a, kv.Value.b, "OnTriggerExit");
        }

        /// <summary>Ground friction as a constant deceleration: a tank at top speed coasts about 4.5 units.</summary>
        const float friction = 9f, skin = 0.25f;

        /// <summary>Whether a solid collider of the body lies on another solid collider, within the skin below it.</summary>
        static bool OnGround(Rigidbody rb, List<Collider> live)
        {
            foreach (Collider a in rb.GetComponentsInChildren<Collider>().Where(c => c.Live && !c.isTrigger && c.attachedRigidbody == rb))
            {
                Bounds own = a.bounds;
                var feet = new Bounds(own.center - new Vector3(0, own.extents.y + skin / 2, 0), new Vector3(own.size.x, skin, own.size.z));
                if (live.Any(b => !b.isTrigger && b.attachedRigidbody != rb && b.bounds.center.y < own.min.y && b.bounds.Intersects(feet))) return true;
            }
            return false;
        }

        static void Notify(Collider a, Collider b, string message)
        {
            Send(a, b, message);
            Send(b, a, message);
        }

        static void Send(Collider self, Collider other, string message)
        {
            object arg = message == "OnCollisionEnter" ? new Collision { collider = other } : (object)other;
            EngineHost.SendToObject(self.gameObject, message, arg);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) EngineHost.SendToObject(body.gameObject, message, arg);
        }
    }
}
