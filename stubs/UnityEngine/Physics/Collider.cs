// Stand-in for Unity's Collider and its shapes (box, sphere, capsule, mesh as its bounds box, terrain height field):
// each shape follows its transform's world pose and lossy scale and answers queries by its signed distance.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody { get { return go.GetComponentInParent<Rigidbody>(); } }

        // The world axis-aligned box around the shape.
        public abstract Bounds bounds { get; }

        // Signed distance from p to the surface (negative inside) and the outward normal there.
        internal abstract float Distance(Vector3 p, out Vector3 n);

        internal bool Live { get { return enabled && !destroyed && go.activeInHierarchy; } }

        internal override void OnAdded()
        {
            if (!go.isAsset)
                Physics.colliders.Add(this);
        }

        internal override void OnRemoved() { Physics.colliders.Remove(this); }

        // Casts a sphere of radius r (0 for a ray) from o along the unit d; a shape the cast starts in is not hit.
        internal virtual bool Cast(Vector3 o, Vector3 d, float max, float r, out float t, out Vector3 n)
        {
            t = 0f;
            n = Vector3.zero;
            Bounds b = bounds;
            b.extents += Vector3.one * r;
            if (!Slab(b, o, d, out float t0, out float t1) || t0 > max || Distance(o, out _) <= r)
                return false;
            t = Math.Max(t0, 0f);
            float end = Math.Min(t1, max);
            // The march gives up after 200 steps. A cast that grazes a surface for longer reports
            // no hit, where Unity's exact shape tests would find one.
            for (int i = 0; i < 200 && t <= end; i++)
            {
                float s = Distance(o + d * t, out n) - r;
                if (s < 1e-5f)
                    return true;
                t += s;
            }
            return false;
        }

        internal static bool Slab(Bounds b, Vector3 o, Vector3 d, out float t0, out float t1)
        {
            t0 = float.NegativeInfinity;
            t1 = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                        return false;
                    continue;
                }
                float a = (lo[i] - o[i]) / d[i], c = (hi[i] - o[i]) / d[i];
                t0 = Math.Max(t0, Math.Min(a, c));
                t1 = Math.Min(t1, Math.Max(a, c));
            }
            return t0 <= t1 && t1 >= 0f;
        }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }

        internal static float BoxDistance(Vector3 p, Vector3 c, Quaternion rot, Vector3 h, out Vector3 n)
        {
            Vector3 l = Quaternion.Inverse(rot) * (p - c);
            Vector3 q = Abs(l) - h;
            Vector3 o = Vector3.Max(q, Vector3.zero);
            float outside = o.magnitude;
            if (outside > 0f)
            {
                n = rot * new Vector3(Math.Sign(l.x) * o.x, Math.Sign(l.y) * o.y, Math.Sign(l.z) * o.z) / outside;
                return outside;
            }
            int i = q.x > q.y ? (q.x > q.z ? 0 : 2) : (q.y > q.z ? 1 : 2);
            Vector3 axis = Vector3.zero;
            axis[i] = l[i] < 0f ? -1f : 1f;
            n = rot * axis;
            return q[i];
        }

        internal static Bounds BoxBounds(Vector3 c, Quaternion rot, Vector3 h)
        {
            return new Bounds(c, 2f * (Abs(rot * new Vector3(h.x, 0f, 0f)) + Abs(rot * new Vector3(0f, h.y, 0f)) + Abs(rot * new Vector3(0f, 0f, h.z))));
        }

        internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        internal static float CapsuleDistance(Vector3 p, Vector3 a, Vector3 b, float r, out Vector3 n)
        {
            Vector3 d = p - OnSegment(p, a, b);
            float m = d.magnitude;
            n = m > 1e-6f ? d / m : Vector3.up;
            return m - r;
        }

        internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r)
        {
            Bounds box = new Bounds(a, Vector3.zero);
            box.Encapsulate(b);
            box.extents += Vector3.one * r;
            return box;
        }

        // A box given in local space, placed by the transform.
        internal float LocalBoxDistance(Vector3 center, Vector3 size, Vector3 p, out Vector3 n)
        {
            return BoxDistance(p, transform.TransformPoint(center), transform.rotation, Abs(Vector3.Scale(size * 0.5f, transform.lossyScale)), out n);
        }

        internal Bounds LocalBoxBounds(Vector3 center, Vector3 size)
        {
            return BoxBounds(transform.TransformPoint(center), transform.rotation, Abs(Vector3.Scale(size * 0.5f, transform.lossyScale)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds { get { return LocalBoxBounds(center, size); } }
        internal override float Distance(Vector3 p, out Vector3 n) { return LocalBoxDistance(center, size, p, out n); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        float WorldRadius
        {
            get { Vector3 s = Abs(transform.lossyScale); return radius * Math.Max(s.x, Math.Max(s.y, s.z)); }
        }

        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * WorldRadius); } }

        internal override float Distance(Vector3 p, out Vector3 n)
        {
            Vector3 c = transform.TransformPoint(center);
            return CapsuleDistance(p, c, c, WorldRadius, out n);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // The axis the capsule lies along: 0 = x, 1 = y, 2 = z.
        public int direction { get; set; } = 1;

        void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = Abs(transform.lossyScale), axis = Vector3.zero;
            axis[direction] = 1f;
            r = radius * Math.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            Vector3 half = transform.rotation * axis * Math.Max(height * 0.5f * s[direction] - r, 0f);
            Vector3 c = transform.TransformPoint(center);
            a = c - half;
            b = c + half;
        }

        public override Bounds bounds { get { Segment(out Vector3 a, out Vector3 b, out float r); return CapsuleBounds(a, b, r); } }

        internal override float Distance(Vector3 p, out Vector3 n)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            return CapsuleDistance(p, a, b, r, out n);
        }
    }

    // Acts as the box of its mesh's bounds.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override void OnAdded()
        {
            base.OnAdded();
            MeshFilter filter = GetComponent<MeshFilter>();
            if (sharedMesh == null && filter != null)
                sharedMesh = filter.sharedMesh;
        }

        public override Bounds bounds
        {
            get { return sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : LocalBoxBounds(sharedMesh.bounds.center, sharedMesh.bounds.size); }
        }

        /// <summary>
        /// Queries use the box of the mesh's local bounds, not its triangles as Unity's
        /// MeshCollider does. So a concave or sloped mesh collides as its whole bounding box.
        /// </summary>
        internal override float Distance(Vector3 p, out Vector3 n)
        {
            n = Vector3.up;
            return sharedMesh == null ? float.PositiveInfinity : LocalBoxDistance(sharedMesh.bounds.center, sharedMesh.bounds.size, p, out n);
        }
    }

    // The height field of its terrain data over the data's size, from the transform's position.
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }

        TerrainData Data
        {
            get
            {
                if (terrainData != null)
                    return terrainData;
                Terrain t = GetComponent<Terrain>();
                return t != null ? t.terrainData : null;
            }
        }

        public override Bounds bounds
        {
            get
            {
                TerrainData d = Data;
                Vector3 size = d != null ? d.size : Vector3.zero;
                return new Bounds(transform.position + size * 0.5f, size);
            }
        }

        // The surface height under p and its normal; false outside the terrain.
        bool Surface(TerrainData d, Vector3 p, out float h, out Vector3 n)
        {
            bool inside = Height(d, p, out h);
            Vector3 o = transform.position;
            n = inside ? d.GetInterpolatedNormal((p.x - o.x) / d.size.x, (p.z - o.z) / d.size.z) : Vector3.up;
            return inside;
        }

        bool Height(TerrainData d, Vector3 p, out float h)
        {
            Vector3 o = transform.position, size = d.size;
            float u = (p.x - o.x) / size.x, v = (p.z - o.z) / size.z;
            bool inside = u >= 0f && u <= 1f && v >= 0f && v <= 1f;
            h = inside ? o.y + d.GetInterpolatedHeight(u, v) : float.NegativeInfinity;
            return inside;
        }

        internal override float Distance(Vector3 p, out Vector3 n)
        {
            TerrainData d = Data;
            n = Vector3.up;
            if (d == null || !Surface(d, p, out float h, out n))
                return float.PositiveInfinity;
            return (p.y - h) * n.y;
        }

        // Marches along the ray over the height field by half cells, then halves the step that crosses it.
        internal override bool Cast(Vector3 o, Vector3 d, float max, float r, out float t, out Vector3 n)
        {
            t = 0f;
            n = Vector3.zero;
            TerrainData data = Data;
            if (data == null)
                return false;
            Bounds b = bounds;
            b.extents += Vector3.one * r;
            if (!Slab(b, o, d, out float t0, out float t1) || t0 > max)
                return false;
            float lo = Math.Max(t0, 0f), end = Math.Min(t1, max);
            if (Above(data, o, d, lo, r) <= 0f)
                return false;
            float horizontal = new Vector2(d.x, d.z).magnitude;
            if (horizontal < 1e-6f && r == 0f)
            {
                // Straight down: the surface height under the ray is the hit.
                if (d.y >= 0f || !Surface(data, o, out float h, out n) || o.y - h > end)
                    return false;
                t = o.y - h;
                return true;
            }
            float cell = Math.Min(data.size.x, data.size.z) / Math.Max(data.heightmapWidth - 1, 1);
            // A sloped ray is sampled every half cell, so a ridge or dip narrower than that can be
            // stepped over. Unity tests the ray against the height field's triangles exactly.
            float step = horizontal < 1e-6f ? end - lo : Math.Max(cell * 0.5f / horizontal, 1e-4f);
            while (lo < end)
            {
                float hi = Math.Min(lo + step, end);
                if (Above(data, o, d, hi, r) <= 0f)
                {
                    for (int i = 0; i < 40 && hi - lo > 1e-5f; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (Above(data, o, d, mid, r) <= 0f)
                            hi = mid;
                        else
                            lo = mid;
                    }
                    t = hi;
                    Surface(data, o + d * t, out _, out n);
                    return true;
                }
                lo = hi;
            }
            return false;
        }

        float Above(TerrainData data, Vector3 o, Vector3 d, float t, float r)
        {
            Vector3 p = o + d * t;
            return Height(data, p, out float h) ? p.y - r - h : 1f;
        }
    }
}
