// Stand-in for Unity's UnityEngine.Collider, BoxCollider, MeshCollider, Collider2D, Physics, RaycastHit (not Unity's code).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Physics.Raycast goes through each collider the object search returns, skips disabled ones
    /// and those whose layer bit is not set in the mask, and keeps the hit with the smallest
    /// distance. Boxes and plain colliders get a slab test against their world bounds. Mesh
    /// colliders first check their bounds and then test each front-facing triangle.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>
        /// This is always the collider's own transform, while Unity returns the transform of the
        /// attached Rigidbody when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal virtual bool Cast(Ray ray, float maxDistance, out RaycastHit hit) => CastBox(bounds, ray, maxDistance, out hit);

        internal bool CastBox(Bounds b, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!Slab(b, ray, out float tmin, out _, out int axis) || axis < 0 || tmin < 0 || tmin > maxDistance) return false;
            var n = Vector3.zero;
            n[axis] = ray.direction[axis] > 0 ? -1f : 1f;
            hit = new RaycastHit { point = ray.GetPoint(tmin), normal = n, distance = tmin, collider = this };
            return true;
        }

        internal static bool Slab(Bounds b, Ray ray, out float tmin, out float tmax, out int axis)
        {
            Vector3 o = ray.origin, d = ray.direction, mn = b.min, mx = b.max;
            tmin = float.NegativeInfinity; tmax = float.PositiveInfinity; axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
            }
            return tmin <= tmax && tmax >= 0;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Mesh.ToWorld(transform, new Bounds(center, size));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh != null ? Mesh.ToWorld(transform, sharedMesh.bounds) : base.bounds;
        // The nearest front-facing triangle (winding a, b, c faces along Cross(b - a, c - a)), with its face normal.
        internal override bool Cast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null || !Slab(bounds, ray, out float tmin, out _, out _) || tmin > maxDistance) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] tris = sharedMesh.triangles;
            bool any = false;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(v[tris[i]]);
                Vector3 e1 = transform.TransformPoint(v[tris[i + 1]]) - a, e2 = transform.TransformPoint(v[tris[i + 2]]) - a;
                Vector3 p = Vector3.Cross(ray.direction, e2), s = ray.origin - a;
                float det = Vector3.Dot(e1, p);
                if (det <= 1e-9f) continue;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det, t = Vector3.Dot(e2, q) / det;
                if (u < 0 || w < 0 || u + w > 1 || t < 0 || t > maxDistance || (any && t >= hit.distance)) continue;
                hit = new RaycastHit { point = ray.GetPoint(t), normal = Vector3.Cross(e1, e2).normalized, distance = t, collider = this };
                any = true;
            }
            return any;
        }
    }

    public class Collider2D : Behaviour { }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool any = false;
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.InstanceID))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Cast(ray, maxDistance, out var h) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
            }
            return any;
        }
    }
}
