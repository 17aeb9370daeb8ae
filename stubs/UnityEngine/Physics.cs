// Stand-in for the Unity engine: physics over collider bounds. Raycasts and overlaps test the world
// bounds (axis-aligned boxes) of the enabled colliders on active objects. Each physics step (EngineLoop)
// moves the free rigidbodies by their velocity and sends the contact messages for pairs of colliders
// whose bounds start or stop overlapping; there is no collision response, no gravity and no joint.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collision
    {
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders(int mask)
        {
            foreach (Collider c in EngineLoop.colliders)
                if (c.enabled && !c.destroyed && (mask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy) yield return c;
        }

        /// A ray starting inside a collider does not hit it.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                if (!b.Contains(ray.origin) && c.Raycast(b, ray, out RaycastHit h, maxDistance)) hits.Add(h);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(new Ray(origin, direction), maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = all.FirstOrDefault();
            return all.Length > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0) =>
            Colliders(layerMask).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        /// The pair gets no more contact messages.
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) ignored.Add((a, b)); else ignored.Remove((a, b));
        }

        // ---- the engine's physics step ----
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        internal static void Reset() { ignored.Clear(); bodies.Clear(); touching.Clear(); }

        /// Moves the free bodies (not kinematic, not held by a joint) by their velocity, pushed by their
        /// ConstantForce, slowed by their drag and kept on their frozen axes (a deactivated body stops), then
        /// sends OnTriggerEnter/Exit for pairs where one collider is a trigger and one side has a Rigidbody (on
        /// its object or a parent), and OnCollisionEnter/Exit for two solid colliders where one side's
        /// Rigidbody is not kinematic. A contact ends with its Exit message
        /// when the bounds part or a collider is disabled or destroyed; when an object is deactivated its
        /// contacts end without one, as in the engine, and start again with an Enter when it is back.
        internal static void Step(float dt)
        {
            if (dt <= 0) return;
            foreach (Rigidbody r in bodies)
            {
                if (r.destroyed || r.isKinematic || r.GetComponent<HingeJoint>() != null) continue;
                if (!r.gameObject.activeInHierarchy) { r.velocity = Vector3.zero; continue; }
                ConstantForce f = r.GetComponent<ConstantForce>();
                if (f != null) r.velocity += r.transform.rotation * f.relativeForce / r.mass * dt;
                r.velocity *= Mathf.Clamp01(1f - r.drag * dt);
                Vector3 v = r.velocity * dt;
                if ((r.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
                if ((r.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
                if ((r.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
                if (v != Vector3.zero) r.transform.position += v;
            }
            var live = new List<(Collider c, Bounds b, Rigidbody r)>();
            foreach (Collider c in Colliders(~0))
            {
                Rigidbody r = null;
                for (Transform t = c.transform; r == null && t != null; t = t._parent) r = t.gameObject.GetComponent<Rigidbody>();
                live.Add((c, c.bounds, r));
            }
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < live.Count; i++)
            {
                var a = live[i];
                if (a.r == null) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    var b = live[j];
                    if (j == i || b.r != null && j < i || a.r == b.r || !Overlap(a.b, b.b)) continue;
                    if (!(a.c.isTrigger || b.c.isTrigger) && a.r.isKinematic && (b.r == null || b.r.isKinematic)) continue;
                    if (ignored.Contains((a.c, b.c)) || ignored.Contains((b.c, a.c))) continue;
                    var p = a.c.GetHashCode() < b.c.GetHashCode() ? (a.c, b.c) : (b.c, a.c);
                    now[p] = touching.TryGetValue(p, out bool was) ? was : a.c.isTrigger || b.c.isTrigger;
                }
            }
            var before = touching;
            touching = now;
            foreach (var p in before) if (!now.ContainsKey(p.Key) && !Asleep(p.Key.Item1) && !Asleep(p.Key.Item2)) Contact(p.Key, p.Value, "Exit");
            foreach (var p in now) if (!before.ContainsKey(p.Key)) Contact(p.Key, p.Value, "Enter");
        }

        static bool Asleep(Collider c) => !c.destroyed && !c.gameObject.activeInHierarchy;
        static bool Overlap(Bounds a, Bounds b) =>
            a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;

        static void Contact((Collider a, Collider b) p, bool trigger, string phase)
        {
            Send(p.a, p.b, trigger, phase);
            Send(p.b, p.a, trigger, phase);
        }
        static void Send(Collider to, Collider other, bool trigger, string phase)
        {
            GameObject g = to.gameObject;
            if (g.destroyed || !g.activeInHierarchy) return;
            if (trigger) g.Receive("OnTrigger" + phase, other);
            else g.Receive("OnCollision" + phase, new Collision { collider = other });
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual Bounds local => new Bounds(Vector3.zero, Vector3.zero);

        /// World box around the local shape: its centre moved, its half-axes turned and scaled (a ball's
        /// box does not turn).
        public Bounds bounds
        {
            get
            {
                Bounds l = local;
                Transform t = transform;
                if (this is SphereCollider)
                {
                    Vector3 s = t.lossyScale;
                    return new Bounds(t.position, l.size * System.Math.Max(abs(s.x), System.Math.Max(abs(s.y), abs(s.z))));
                }
                Vector3 o = t.TransformPoint(Vector3.zero), e = l.extents;
                Vector3 ax = t.TransformPoint(new Vector3(e.x, 0, 0)) - o, ay = t.TransformPoint(new Vector3(0, e.y, 0)) - o, az = t.TransformPoint(new Vector3(0, 0, e.z)) - o;
                return new Bounds(t.TransformPoint(l.center), new Vector3(abs(ax.x) + abs(ay.x) + abs(az.x), abs(ax.y) + abs(ay.y) + abs(az.y), abs(ax.z) + abs(ay.z) + abs(az.z)) * 2f);
            }
        }
        static float abs(float f) => System.Math.Abs(f);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(bounds, ray, out hitInfo, maxDistance);
        internal bool Raycast(Bounds b, Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!b.IntersectRay(ray, out float d) || d > maxDistance) return false;
            Vector3 p = ray.GetPoint(d), rel = p - b.center, e = b.extents;
            int axis = 0;
            float best = -1;
            for (int i = 0; i < 3; i++)
            {
                float f = e[i] > 0 ? System.Math.Abs(rel[i]) / e[i] : 1f;
                if (f > best) { best = f; axis = i; }
            }
            Vector3 n = Vector3.zero;
            n[axis] = rel[axis] >= 0 ? 1 : -1;
            hitInfo = new RaycastHit { point = p, normal = n, distance = d, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds local => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Bounds local => new Bounds(Vector3.zero, Vector3.one * radius * 2);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override Bounds local
        {
            get
            {
                Vector3 s = Vector3.one * radius * 2;
                s[direction] = Mathf.Max(height, radius * 2);
                return new Bounds(center, s);
            }
        }
    }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    /// A force changes the velocity, which the physics step applies.
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public RigidbodyConstraints constraints;
        public void AddForce(Vector3 force) => velocity += force / mass * Time.fixedDeltaTime;
        public void AddTorque(Vector3 torque) => angularVelocity += torque / mass * Time.fixedDeltaTime;
        public void AddTorque(float x, float y, float z) => AddTorque(new Vector3(x, y, z));
        public bool IsSleeping() => velocity.sqrMagnitude < 1e-4f && angularVelocity.sqrMagnitude < 1e-4f;
    }

    /// Pushes its Rigidbody each physics step by a force in the object's own axes.
    public class ConstantForce : Component
    {
        public Vector3 relativeForce;
    }

    public class HingeJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public bool useLimits, enablePreprocessing = true, autoConfigureConnectedAnchor = true;
        [SerializeField] Vector3 connected;
        /// Like the engine: with no connected body an auto-configured connected anchor is the anchor's world point.
        public Vector3 connectedAnchor
        {
            get => autoConfigureConnectedAnchor && connectedBody == null ? transform.TransformPoint(anchor) : connected;
            set => connected = value;
        }
    }
}
