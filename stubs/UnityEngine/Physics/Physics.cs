// Stand-in for Unity's physics queries (UnityEngine.Physics, colliders, RaycastHit, LayerMask; engine host,
// see README): real ray tests against boxes and mesh triangles in world space. No simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;

        /// <summary>Distance along the (normalised) ray to this collider, or false.</summary>
        internal abstract bool Intersect(Ray ray, out float distance, out Vector3 normal);

        /// <summary>The ray in the collider's local space; a local hit at t is the world hit at t.</summary>
        protected void ToLocal(Ray ray, out Vector3 localOrigin, out Vector3 localDir)
        {
            localOrigin = transform.InverseTransformPoint(ray.origin);
            localDir = transform.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            ToLocal(ray, out Vector3 o, out Vector3 d);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = 0;
            float sign = -1f;
            distance = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -Math.Sign(d[i]);
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    axis = i;
                    sign = s;
                }
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar || tFar < 0f)
                {
                    return false;
                }
            }
            // When the ray starts inside the box this reports a hit at distance 0, while Unity's
            // raycasts skip colliders that contain the ray origin.
            distance = Math.Max(tNear, 0f);
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            normal = transform.TransformDirection(n);
            return true;
        }
    }

    /// <summary>Tests every triangle of the mesh (its own, or the MeshFilter's), both faces.</summary>
    public class MeshCollider : Collider
    {
        private Mesh mesh;

        public Mesh sharedMesh
        {
            get
            {
                if (mesh == null)
                {
                    var filter = GetComponent<MeshFilter>();
                    return filter != null ? filter.sharedMesh : null;
                }
                return mesh;
            }
            set => mesh = value;
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            Mesh m = sharedMesh;
            if (m == null)
            {
                return false;
            }
            Vector3[] v = m.vertices;
            int[] tri = m.triangles;
            var w = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                w[i] = transform.TransformPoint(v[i]);
            }
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = w[tri[i]], e1 = w[tri[i + 1]] - a, e2 = w[tri[i + 2]] - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f)
                {
                    continue;
                }
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                Vector3 qv = Vector3.Cross(s, e1);
                float vv = Vector3.Dot(ray.direction, qv) / det, t = Vector3.Dot(e2, qv) / det;
                // Both windings pass this test, so back faces are hit too. Unity's mesh colliders
                // are not hit from behind unless Physics.queriesHitBackfaces is set.
                if (u >= 0f && vv >= 0f && u + vv <= 1f && t >= 0f && t < distance)
                {
                    distance = t;
                    normal = Vector3.Cross(e1, e2).normalized;
                }
            }
            return !float.IsPositiveInfinity(distance);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            ray = new Ray(ray.origin, ray.direction.normalized);
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (c.Intersect(ray, out float d, out Vector3 n) && d <= maxDistance)
                {
                    hits.Add(new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c });
                }
            }
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (var h in RaycastAll(ray, maxDistance, layerMask))
            {
                if (!found || h.distance < hitInfo.distance)
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }
    }

    /// <summary>Plain 2D physics parts: the body keeps its position, nothing is simulated.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        /// <summary>
        /// The body moves at once, while Unity's MovePosition applies the move during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector2 position) => this.position = position;
    }

    public class Collider2D : Component
    {
    }
}
