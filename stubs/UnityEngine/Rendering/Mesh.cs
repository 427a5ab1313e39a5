// Stand-in for Unity's UnityEngine.Mesh and UnityEngine.MeshFilter (plain mesh data; bounds and normals computed).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];

        public Mesh()
        {
            name = "";
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); }
        }

        public int[] triangles
        {
            get { return (int[])tris.Clone(); }
            set
            {
                foreach (int i in value)
                {
                    if (i < 0 || i >= verts.Length)
                    {
                        throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    }
                }
                tris = (int[])value.Clone();
            }
        }

        /// <summary>
        /// Any length is accepted, while Unity rejects a uv array whose length differs from the
        /// vertex count.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted vertex normals from the triangles, as Unity computes them.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                Vector3 a = verts[tris[t]], b = verts[tris[t + 1]], c = verts[tris[t + 2]];
                var face = Vector3.Cross(b - a, c - a);
                n[tris[t]] += face;
                n[tris[t + 1]] += face;
                n[tris[t + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            normals = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;

        public Mesh sharedMesh
        {
            get { return shared; }
            set { shared = value; instanced = false; }
        }

        // Reading gives this filter its own copy of the shared mesh the first time, as in Unity.
        public Mesh mesh
        {
            get
            {
                if (shared == null)
                {
                    shared = new Mesh();
                    instanced = true;
                }
                else if (!instanced)
                {
                    var copy = new Mesh { name = shared.name + " Instance", vertices = shared.vertices, triangles = shared.triangles };
                    copy.uv = shared.uv;
                    copy.normals = shared.normals;
                    copy.colors = shared.colors;
                    copy.bounds = shared.bounds;
                    shared = copy;
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }
}
