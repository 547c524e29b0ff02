// Stand-in for Unity's physics queries: UnityEngine.Physics (OverlapSphereNonAlloc,
// SphereCastNonAlloc), Collider, SphereCollider, BoxCollider, Rigidbody, RaycastHit and Bounds.
// Queries test the enabled colliders on active objects of the loaded scene, placed in world space
// by their transform's position and lossy scale (rotation is not applied; boxes stay axis-aligned).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size { get { return extents * 2f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public Bounds bounds { get { return WorldBounds(); } }

        internal abstract Bounds WorldBounds();

        // Distance from point to the collider's surface (0 inside) and the closest surface point.
        internal abstract float Distance(Vector3 point, out Vector3 closest);

        internal Vector3 WorldPoint(Vector3 local)
        {
            return transform.position + Vector3.Scale(local, transform.lossyScale);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override Bounds WorldBounds()
        {
            float r = WorldRadius;
            return new Bounds(WorldPoint(center), new Vector3(r, r, r) * 2f);
        }

        internal override float Distance(Vector3 point, out Vector3 closest)
        {
            Vector3 c = WorldPoint(center);
            float r = WorldRadius;
            Vector3 d = point - c;
            float len = d.magnitude;
            closest = len > 0f ? c + d * (r / len) : c + new Vector3(0f, r, 0f);
            return Mathf.Max(0f, len - r);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds()
        {
            Vector3 s = Vector3.Scale(size, transform.lossyScale);
            return new Bounds(WorldPoint(center), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal override float Distance(Vector3 point, out Vector3 closest)
        {
            Bounds b = WorldBounds();
            Vector3 lo = b.min, hi = b.max;
            closest = new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
            return (point - closest).magnitude;
        }
    }

    // A body that follows its transform: its position is the transform's.
    public class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public static class Physics
    {
        private static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Engine.AllObjects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Collider c in go.GetComponents<Collider>())
                    if (c.enabled) list.Add(c);
            }
            return list;
        }

        // Fills results with the colliders touching the sphere, at most results.Length of them.
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
        {
            int count = 0;
            foreach (Collider c in LiveColliders())
            {
                if (count == results.Length) break;
                if (c.Distance(position, out _) <= radius) results[count++] = c;
            }
            return count;
        }

        // Sweeps a sphere from origin along direction for maxDistance and fills results with the
        // colliders it touches, nearest first. A collider already overlapping at the start is
        // reported with distance 0, point zero and the normal opposite to the sweep.
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders())
            {
                if (c.Distance(origin, out _) <= radius)
                {
                    hits.Add(new RaycastHit { collider = c, distance = 0f, point = Vector3.zero, normal = -dir });
                    continue;
                }
                // March along the sweep by the free distance to the collider; the steps never pass
                // through a convex shape, and they shrink towards the first contact.
                float t = 0f;
                for (int i = 0; i < 128 && t <= maxDistance; i++)
                {
                    float gap = c.Distance(origin + dir * t, out Vector3 closest) - radius;
                    if (gap < 1e-5f)
                    {
                        Vector3 normal = (origin + dir * t - closest).normalized;
                        hits.Add(new RaycastHit { collider = c, distance = t, point = closest, normal = normal });
                        break;
                    }
                    t += gap;
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }
    }
}
