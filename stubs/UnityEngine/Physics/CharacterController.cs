// Stand-in for Unity's CharacterController and ControllerColliderHit: an upright capsule that Move carries through
// the solid colliders in small steps, pushing it out of each one it enters (straight up off walkable ground, along
// the normal otherwise) so it slides along them, and reports each collider touched to OnControllerColliderHit, its
// footing last.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Vector3 normal { get; internal set; }
    }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public float slopeLimit { get; set; } = 45f;
        // Whether other controllers are stopped by this one.
        public bool detectCollisions { get; set; } = true;
        [NonSerialized] bool grounded;
        [NonSerialized] Vector3 lastVelocity;

        public bool isGrounded { get { return grounded; } }
        public Vector3 velocity { get { return lastVelocity; } }

        void Segment(out Vector3 a, out Vector3 b)
        {
            Vector3 c = transform.TransformPoint(center), half = Vector3.up * Math.Max(height * 0.5f - radius, 0f);
            a = c - half;
            b = c + half;
        }

        public override Bounds bounds { get { Segment(out Vector3 a, out Vector3 b); return CapsuleBounds(a, b, radius); } }

        internal override float Distance(Vector3 p, out Vector3 n)
        {
            Segment(out Vector3 a, out Vector3 b);
            return CapsuleDistance(p, a, b, radius, out n);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!Live)
                return CollisionFlags.None;
            Vector3 start = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            Dictionary<Collider, ControllerColliderHit> hits = new Dictionary<Collider, ControllerColliderHit>();
            int steps = Math.Min(Math.Max(Mathf.CeilToInt(motion.magnitude / (radius * 0.5f)), 1), 50);
            for (int i = 0; i < steps; i++)
            {
                transform.position += motion / steps;
                flags |= Resolve(hits);
            }
            grounded = (flags & CollisionFlags.Below) != 0;
            lastVelocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            // Walls before the ground, as the controller's last pass is the one down onto its footing.
            foreach (ControllerColliderHit hit in hits.Values.OrderBy(h => h.normal.y))
                Host.SendTo(gameObject, "OnControllerColliderHit", hit);
            return flags;
        }

        // Pushes the capsule out of every solid collider it overlaps, a few rounds over all of them.
        CollisionFlags Resolve(Dictionary<Collider, ControllerColliderHit> hits)
        {
            CollisionFlags flags = CollisionFlags.None;
            float walkable = Mathf.Cos(slopeLimit * Mathf.Deg2Rad);
            for (int round = 0; round < 4; round++)
            {
                bool pushed = false;
                foreach (Collider c in Physics.colliders.ToArray())
                {
                    if (c.isTrigger || !c.Live || Own(c) || (c is CharacterController cc && !cc.detectCollisions))
                        continue;
                    Segment(out Vector3 a, out Vector3 b);
                    if (!CapsuleBounds(a, b, radius).Intersects(c.bounds))
                        continue;
                    // The point of the capsule's axis nearest the collider.
                    Vector3 s = (a + b) * 0.5f, n;
                    float d = 0f;
                    for (int k = 0; k < 4; k++)
                    {
                        d = c.Distance(s, out n);
                        s = OnSegment(s - n * d, a, b);
                    }
                    d = c.Distance(s, out n);
                    if (d >= radius)
                        continue;
                    float depth = radius - d;
                    transform.position += n.y >= walkable ? Vector3.up * (depth / n.y) : n * depth;
                    pushed = true;
                    Vector3 point = s - n * d;
                    flags |= point.y <= a.y ? CollisionFlags.Below : point.y >= b.y ? CollisionFlags.Above : CollisionFlags.Sides;
                    hits[c] = new ControllerColliderHit { collider = c, normal = n };
                }
                if (!pushed)
                    break;
            }
            return flags;
        }

        bool Own(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t == transform)
                    return true;
            return false;
        }
    }
}
