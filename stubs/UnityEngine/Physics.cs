// Stand-in for the engine's physics (colliders, rigidbodies, queries, trigger messages, layers):
// not the engine's code. Colliders are axis-aligned; there is no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
        internal abstract Vector3 ClosestPoint(Vector3 point);
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal);

        internal bool OverlapsSphere(Vector3 center, float radius) => (ClosestPoint(center) - center).sqrMagnitude < radius * radius;
        internal virtual bool Overlaps(Collider other) =>
            other is SphereCollider s ? OverlapsSphere(s.WorldCenter, s.WorldRadius) : other.Overlaps(this);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 offset = point - WorldCenter;
            return offset.magnitude <= WorldRadius ? point : WorldCenter + offset.normalized * WorldRadius;
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 toOrigin = origin - WorldCenter;
            float b = Vector3.Dot(toOrigin, direction), c = toOrigin.sqrMagnitude - WorldRadius * WorldRadius;
            if (c <= 0f || b > 0f || b * b - c < 0f) return false;
            distance = -b - Mathf.Sqrt(b * b - c);
            normal = (origin + direction * distance - WorldCenter).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal Vector3 Min => transform.TransformPoint(center) - HalfSize;
        internal Vector3 Max => transform.TransformPoint(center) + HalfSize;

        private Vector3 HalfSize
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Vector3.Scale(size, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))) * 0.5f;
            }
        }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 min = Min, max = Max;
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }

        internal override bool Overlaps(Collider other)
        {
            if (other is not BoxCollider box) return base.Overlaps(other);
            Vector3 aMin = Min, aMax = Max, bMin = box.Min, bMax = box.Max;
            return aMin.x < bMax.x && bMin.x < aMax.x && aMin.y < bMax.y && bMin.y < aMax.y && aMin.z < bMax.z && bMin.z < aMax.z;
        }

        // Slab test; a ray that starts inside the box, or on it going out, does not hit it.
        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 min = Min, max = Max;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(direction[axis]) < 1e-8f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (min[axis] - origin[axis]) / direction[axis], t2 = (max[axis] - origin[axis]) / direction[axis];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    normal = Vector3.zero;
                    normal[axis] = -Mathf.Sign(direction[axis]);
                }
                exit = Mathf.Min(exit, t2);
            }
            distance = Mathf.Max(enter, 0f);
            return enter <= exit && enter >= -1e-4f && exit > 1e-4f;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }

        /// <summary>
        /// Sets the position at once; Unity moves a body given to MovePosition during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;

        // The impulse pushes the body away from the origin (lowered by upwardsModifier), fading out to radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 offset = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
            float falloff = explosionRadius > 0f ? 1f - Mathf.Clamp01((transform.position - explosionPosition).magnitude / explosionRadius) : 1f;
            Vector3 change = offset.normalized * explosionForce * falloff;
            // No mass is kept, so Force and Impulse change velocity just as Acceleration and
            // VelocityChange do; Unity divides those two by the body's mass.
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) change *= Time.fixedDeltaTime;
            velocity += change;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        private static IEnumerable<Collider> Colliders(int layerMask) =>
            Engine.Components<Collider>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) =>
            Colliders(layerMask).Where(c => c.OverlapsSphere(position, radius)).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = -1) => OverlapSphere(position, radius, layerMask).Length > 0;

        /// <summary>
        /// A layerMask of -1 also takes in the Ignore Raycast layer, which Unity's default mask for
        /// Raycast leaves out.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Colliders(layerMask))
            {
                if (!c.Raycast(origin, direction, out float distance, out Vector3 normal) || distance > best) continue;
                best = distance;
                found = true;
                hitInfo = new RaycastHit { point = origin + direction * distance, normal = normal, distance = distance, collider = c };
            }
            return found;
        }

        internal static void Reset() => touching = new HashSet<(Collider, Collider)>();

        // One physics step: bodies move by their velocity, then trigger messages for pairs of
        // colliders (one a trigger, on different objects) that start or stop overlapping.
        internal static void Simulate()
        {
            // Only velocity moves a body: no gravity is added and angularVelocity never turns it,
            // unlike Unity.
            foreach (Rigidbody body in Engine.Components<Rigidbody>())
                if (!body.isKinematic && body.gameObject.activeInHierarchy) body.transform.position += body.velocity * Time.fixedDeltaTime;

            List<Collider> all = Colliders(-1).ToList();
            var now = new HashSet<(Collider, Collider)>();
            // Neither collider needs a Rigidbody to get a trigger message here, whereas Unity
            // needs one on at least one of the two; OnTriggerStay is never sent.
            foreach (Collider trigger in all.Where(c => c.isTrigger))
                foreach (Collider other in all)
                    if (other != trigger && other.transform.root != trigger.transform.root && !now.Contains((other, trigger)) && trigger.Overlaps(other))
                        now.Add((trigger, other));
            foreach (var pair in now.Where(p => !touching.Contains(p) && !touching.Contains((p.Item2, p.Item1))).ToList())
                Notify("OnTriggerEnter", pair.Item1, pair.Item2);
            foreach (var pair in touching.Where(p => !now.Contains(p) && !now.Contains((p.Item2, p.Item1)) && p.Item1.Live && p.Item2.Live).ToList())
                Notify("OnTriggerExit", pair.Item1, pair.Item2);
            touching = now;
        }

        private static void Notify(string message, Collider a, Collider b)
        {
            foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>().ToList()) if (a.Live && b.Live) Engine.Send(m, message, b);
            foreach (MonoBehaviour m in b.gameObject.components.OfType<MonoBehaviour>().ToList()) if (a.Live && b.Live) Engine.Send(m, message, a);
        }
    }

    public struct LayerMask
    {
        private static readonly string[] names = new string[32];
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>Host's part: names a layer, as the project's settings do.</summary>
        public static void Define(int layer, string name) => names[layer] = name;

        /// <summary>
        /// Only Default and names given to Define are known; Unity also knows its other built-in
        /// layers, such as UI, without project settings.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "Default" ? 0 : Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        // The points p with Dot(normal, p) + distance == 0.
        public Plane(Vector3 inNormal, float d)
        {
            normal = inNormal.normalized;
            distance = d;
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            enter = 0f;
            if (Mathf.Abs(along) < 1e-6f) return false;
            enter = (-Vector3.Dot(ray.origin, normal) - distance) / along;
            return enter > 0f;
        }
    }
}
