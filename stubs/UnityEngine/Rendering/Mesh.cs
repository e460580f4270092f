// Stand-in for Unity's Mesh and MeshFilter: vertex arrays, submesh triangle lists, computed normals and bounds.
// Arrays are copied in and out, so a caller's array never aliases the mesh.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        // Replaced whole on every change, so a copy of the mesh never shares a list with it.
        int[][] subs = { new int[0] };

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value.Clone(); }
        public Bounds bounds { get; private set; }

        public int subMeshCount
        {
            get => subs.Length;
            set
            {
                int[][] s = new int[value][];
                for (int i = 0; i < value; i++)
                    s[i] = i < subs.Length ? subs[i] : new int[0];
                subs = s;
            }
        }

        // All submeshes' triangles in one list; setting makes a single submesh.
        public int[] triangles
        {
            get => subs.SelectMany(t => t).ToArray();
            set
            {
                subs = new[] { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) => (int[])subs[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh)
        {
            int[][] s = (int[][])subs.Clone();
            s[submesh] = (int[])triangles.Clone();
            subs = s;
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts)
                b.Encapsulate(v);
            bounds = b;
        }

        // Each vertex gets the sum of its triangles' face normals, weighted by their areas, normalised.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            foreach (int[] t in subs)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 face = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                    n[t[i]] += face;
                    n[t[i + 1]] += face;
                    n[t[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            norms = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized] Mesh own;

        public Mesh sharedMesh { get => shared; set => shared = value; }

        // The first read copies the shared mesh for this filter alone; later reads return that copy.
        public Mesh mesh
        {
            get
            {
                if (shared != null && own != shared)
                    own = shared = Instantiate(shared);
                return shared;
            }
            set => own = shared = value;
        }
    }
}
