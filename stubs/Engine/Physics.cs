// Stand-in for Unity's physics and cameras: colliders (boxes; capsules as boxes), Rigidbody with gravity and landing, Physics.Raycast, Camera projection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public abstract class Collider : Component
    {
        bool isEnabled = true;
        internal override bool IsEnabled => isEnabled;
        public bool enabled { get => isEnabled; set => isEnabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The collider's box in its own transform's space.</summary>
        internal abstract Bounds LocalBox { get; }

        /// <summary>The world-space box that holds the collider.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds b = LocalBox;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 w = transform.TransformPoint(corner);
                    min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                    max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal bool Live => owner.Running && isEnabled && !destroyed;

        /// <summary>Slab test in the collider's own space: the entry distance along the ray, or null; a ray starting inside misses.</summary>
        internal float? Intersect(Ray ray, out Vector3 normal)
        {
            normal = Vector3.zero;
            Bounds b = LocalBox;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = (i == 0 ? b.min.x : i == 1 ? b.min.y : b.min.z), hi = (i == 0 ? b.max.x : i == 1 ? b.max.y : b.max.z);
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return null;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return null;
            }
            if (tMin < 0 || axis < 0) return null;
            float sign = -Math.Sign(axis == 0 ? d.x : axis == 1 ? d.y : d.z);
            Vector3 localNormal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
            normal = (transform.rotation * localNormal).normalized;
            return tMin;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>
        /// Capsules are boxes here, radius*2 wide and at least as tall as they are wide (radius 0.5
        /// and height 2 give 1 by 2 by 1), so rays and landings meet the box corners, while Unity
        /// tests the rounded capsule shape.
        /// </summary>
        internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2));
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        /// <summary>The rigidbody's transform when the collider has one, else the collider's.</summary>
        public Transform transform => collider == null ? null : rigidbody != null ? rigidbody.transform : collider.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static IEnumerable<Collider> LiveColliders() =>
            EngineHost.SceneObjects.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) =>
            Raycast(new Ray(origin, direction), out _, maxDistance, DefaultRaycastLayers);

        /// <summary>The nearest active, enabled collider on the mask along the ray; colliders that hold the origin are skipped.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float? t = c.Intersect(ray, out Vector3 normal);
                if (t == null || t.Value > best) continue;
                best = t.Value;
                found = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(t.Value), normal = normal, distance = t.Value, collider = c };
            }
            return found;
        }
    }

    public sealed class Rigidbody : Component
    {
        Vector3? target;
        Vector3 velocity;
        public bool useGravity { get; set; } = true;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>Moves the body there in the next physics step.</summary>
        public void MovePosition(Vector3 position) => target = position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // No mass is applied, so every body acts as if its mass were 1, while Unity divides
            // both Force and Impulse by the rigidbody's mass.
            velocity += mode == ForceMode.Impulse ? force : force * Time.fixedDeltaTime;
        }

        /// <summary>The physics step: the pending move, then gravity and the velocity, stopping on the highest collider below the body's middle.</summary>
        internal void Step()
        {
            if (target.HasValue) { transform.position = target.Value; target = null; }
            if (useGravity) velocity += Physics.gravity * Time.fixedDeltaTime;
            if (velocity == Vector3.zero) return;
            Collider[] own = gameObject.GetComponentsInChildren<Collider>().Where(c => c.Live).ToArray();
            Collider body = own.FirstOrDefault(c => c.gameObject == gameObject) ?? own.FirstOrDefault();
            Vector3 from = transform.position;
            transform.position = from + velocity * Time.fixedDeltaTime;
            if (body == null || velocity.y > 0) return;
            Bounds b = body.bounds;
            float bottom = b.min.y, oldBottom = bottom - (transform.position.y - from.y);
            float? floor = null;
            // Only landing is resolved here: sideways or upward motion passes through other
            // colliders, and a landing zeroes the whole velocity, while Unity resolves contacts on
            // every side and keeps sliding motion subject to friction.
            foreach (Collider c in Physics.LiveColliders())
            {
                if (own.Contains(c) || c.attachedRigidbody == this) continue;
                Bounds o = c.bounds;
                if (b.center.x < o.min.x || b.center.x > o.max.x || b.center.z < o.min.z || b.center.z > o.max.z) continue;
                if (o.max.y <= Math.Max(oldBottom + 0.01f, b.center.y) && (floor == null || o.max.y > floor)) floor = o.max.y;
            }
            if (floor.HasValue && bottom <= floor.Value)
            {
                transform.position += new Vector3(0, floor.Value - bottom, 0);
                velocity = new Vector3(0, 0, 0);
            }
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Always the whole screen here, while Unity's pixelRect follows the camera's viewport
        /// rectangle.
        /// </summary>
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        float TanHalf => (float)Math.Tan(fieldOfView * Math.PI / 360.0);
        float Aspect => (float)Screen.width / Screen.height;

        /// <summary>A ray from the camera through a viewport point (0..1 on both axes).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var local = new Vector3((2 * position.x - 1) * TanHalf * Aspect, (2 * position.y - 1) * TanHalf, 1);
            // The ray starts at the camera's position, while Unity's ray starts on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>A world point in screen pixels; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3((local.x / (z * TanHalf * Aspect) + 1) * 0.5f * Screen.width,
                               (local.y / (z * TanHalf) + 1) * 0.5f * Screen.height, local.z);
        }
    }
}
