// Stand-in for Unity's physics as plain geometry: colliders are their world bounds (AABB), rigidbodies move by their velocity, no gravity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Fighters", "DeadFighters", "Armies", "StrategicAreas", "SoldierWalkthruPreventLayer", "LiveSoldierPassthruPreventLayer" };
        int mask;

        public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(names, layerName); }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { LayerMask m; m.mask = i; return m; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// This is always the collider's transform here, while Unity gives the transform of the
        /// attached Rigidbody when there is one.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2), AllLayers = ~0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Live(layerMask))
            {
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            List<Collider> found = new List<Collider>();
            // As with raycasts, the sphere is tested against the collider's world bounds, not
            // against the collider's own shape as in Unity.
            foreach (Collider c in Live(layerMask))
                if (c.bounds.SqrDistance(position) <= radius * radius) found.Add(c);
            return found.ToArray();
        }

        // Every collider made (a Unity broadphase in short): the live ones are those of active scene objects.
        internal static List<Collider> colliders = new List<Collider>();
        internal static List<Rigidbody> rigidbodies = new List<Rigidbody>();

        static IEnumerable<Collider> Live(int layerMask)
        {
            colliders.RemoveAll(c => c.destroyed);
            foreach (Collider c in colliders.ToArray())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy && !c.gameObject.IsPrefab) yield return c;
        }

        // The engine's player loop calls this once a frame: one physics step for every live rigidbody.
        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            rigidbodies.RemoveAll(rb => rb.destroyed);
            foreach (Rigidbody rb in rigidbodies.ToArray()) if (rb.gameObject.activeInHierarchy && !rb.gameObject.IsPrefab) rb.Step(dt);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        public Collider() { Physics.colliders.Add(this); }

        // The shape in local space; a plain Collider is a point at its transform.
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.zero; }

        public Bounds bounds
        {
            get
            {
                Vector3 c, s;
                LocalBox(out c, out s);
                Transform t = transform;
                Vector3 scale = Vector3.one;
                for (Transform p = t; p != null; p = p.parent) scale = Vector3.Scale(scale, p.localScale);
                Quaternion r = t.rotation;
                Vector3 h = Vector3.Scale(s * 0.5f, scale), ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
                h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
                Vector3 e = new Vector3(Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
                                        Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
                                        Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
                return new Bounds(t.position + r * Vector3.Scale(c, scale), e * 2f);
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float d;
            Vector3 n;
            // Only the world axis-aligned bounds are tested, so a rotated box is also hit in the
            // empty corners of its bounds, while Unity tests the collider's own shape.
            if (!bounds.RayEntry(ray, out d, out n) || d > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    public class Rigidbody : Component
    {
        public Rigidbody() { Physics.rigidbodies.Add(this); }

        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        /// <summary>
        /// Step never reads this field, so bodies do not fall, while Unity pulls such bodies by
        /// Physics.gravity; likewise, detectCollisions changes nothing here and bodies pass through
        /// each other.
        /// </summary>
        public bool useGravity = true;
        public bool detectCollisions = true;
        Vector3 acceleration, angularAcceleration;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { Add(force, ref velocity, ref acceleration, mode); }

        // Inertia is taken as the mass (a unit sphere's tensor up to a constant).
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { Add(torque, ref angularVelocity, ref angularAcceleration, mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }

        void Add(Vector3 v, ref Vector3 speed, ref Vector3 accel, ForceMode mode)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force) accel += v / mass;
            else if (mode == ForceMode.Acceleration) accel += v;
            else if (mode == ForceMode.Impulse) speed += v / mass;
            else speed += v;
        }

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                velocity += acceleration * dt;
                // No drag is applied, so a body with no force on it keeps its speed and spin,
                // while Unity's default angular drag of 0.05 slows the spin.
                angularVelocity += angularAcceleration * dt;
                if (angularVelocity.sqrMagnitude > 49f) angularVelocity = angularVelocity.normalized * 7f;
                Transform t = transform;
                if (velocity != Vector3.zero) t.position += velocity * dt;
                float w = angularVelocity.magnitude;
                if (w > 0f) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * t.rotation;
            }
            acceleration = angularAcceleration = Vector3.zero;
        }
    }
}
