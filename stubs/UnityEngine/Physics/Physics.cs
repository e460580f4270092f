// Stand-in for Unity's Physics: ray, sphere and line casts and overlap queries over the live colliders with int layer
// masks and trigger rules, and the fixed step: rigidbodies integrate (no solver), then trigger enter/stay/exit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>
    /// Only point, normal, distance and collider are filled in here, unlike Unity's RaycastHit,
    /// which also offers transform, rigidbody and other members.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider hitCollider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return hitCollider; } }
    }

    public static class Physics
    {
        // Every layer but Ignore Raycast (2).
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static Physics()
        {
            Host.PhysicsStep = Step;
            Host.Resetting += () => touching.Clear();
        }

        internal delegate float Sdf(Vector3 p, out Vector3 n);

        static bool Queried(Collider c, int mask, QueryTriggerInteraction q)
        {
            // UseGlobal behaves the same as Collide here, so triggers are hit unless Ignore is
            // passed. In Unity, UseGlobal follows Physics.queriesHitTriggers, a setting this stub
            // does not have.
            return c.Live && (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);
        }

        static bool Cast(Vector3 o, Vector3 d, float r, out RaycastHit hit, float max, int mask, QueryTriggerInteraction q)
        {
            hit = default(RaycastHit);
            d = d.normalized;
            if (d == Vector3.zero)
                return false;
            bool found = false;
            foreach (Collider c in colliders)
            {
                if (Queried(c, mask, q) && c.Cast(o, d, max, r, out float t, out Vector3 n) && t <= max)
                {
                    max = t;
                    found = true;
                    hit = new RaycastHit { hitCollider = c, distance = t, normal = n, point = o + d * t - n * r };
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, 0f, out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(start, end - start, 0f, out _, (end - start).magnitude, layerMask, queryTriggerInteraction);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return colliders.FindAll(c => Queried(c, layerMask, queryTriggerInteraction) && c.Distance(position, out _) <= radius).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default(Quaternion), int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (orientation.w == 0f && orientation.x == 0f && orientation.y == 0f && orientation.z == 0f)
                orientation = Quaternion.identity;
            Vector3 h = Collider.Abs(halfExtents);
            Bounds box = Collider.BoxBounds(center, orientation, h);
            Sdf sdf = (Vector3 p, out Vector3 n) => Collider.BoxDistance(p, center, orientation, h, out n);
            return colliders.FindAll(c => Queried(c, layerMask, queryTriggerInteraction) && box.Intersects(c.bounds) && Touch(sdf, c.Distance, center)).ToArray();
        }

        // Whether two shapes meet: alternating projections from p onto each, which close in on a common point when
        // the shapes overlap and stay apart when they do not.
        internal static bool Touch(Sdf a, Sdf b, Vector3 p)
        {
            for (int i = 0; i < 24; i++)
            {
                float da = a(p, out Vector3 na);
                if (da > 0f)
                    p -= na * da;
                float db = b(p, out Vector3 nb);
                if (db <= 1e-4f)
                    return true;
                p -= nb * db;
                if (a(p, out _) <= 1e-4f)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only trigger messages come out of this step. It never sends OnCollisionEnter,
        /// OnCollisionStay or OnCollisionExit, unlike Unity, which sends them for solid contacts
        /// involving a rigidbody.
        /// </summary>
        static void Step(float dt)
        {
            foreach (Rigidbody rb in bodies.ToArray())
                if (!rb.destroyed && rb.gameObject.activeInHierarchy)
                    rb.Step(dt);
            Triggers();
        }

        // Pairs where one side is a trigger and one side has a rigidbody or is a character controller get
        // OnTriggerEnter, OnTriggerStay each later step, and OnTriggerExit once they part.
        static void Triggers()
        {
            List<Collider> live = colliders.FindAll(c => c.Live);
            Rigidbody[] rbs = live.ConvertAll(c => c.attachedRigidbody).ToArray();
            Bounds[] boxes = live.ConvertAll(c => c.bounds).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (!live[i].isTrigger)
                    continue;
                for (int j = 0; j < live.Count; j++)
                {
                    Collider t = live[i], c = live[j];
                    if (i == j || (c.isTrigger && j < i) || (rbs[i] != null && rbs[i] == rbs[j]))
                        continue;
                    if (rbs[i] == null && rbs[j] == null && !(t is CharacterController) && !(c is CharacterController))
                        continue;
                    if (boxes[i].Intersects(boxes[j]) && Touch(t.Distance, c.Distance, boxes[i].center))
                        now.Add((t, c));
                }
            }
            HashSet<(Collider, Collider)> before = touching;
            touching = now;
            foreach ((Collider, Collider) p in now)
                Send(p, before.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach ((Collider, Collider) p in before)
                if (!now.Contains(p) && p.Item1.Live && p.Item2.Live)
                    Send(p, "OnTriggerExit");
        }

        static void Send((Collider, Collider) pair, string message)
        {
            Notify(pair.Item1, pair.Item2, message);
            Notify(pair.Item2, pair.Item1, message);
        }

        // The collider's object hears of the other collider, and so does its rigidbody's object when that is another.
        static void Notify(Collider self, Collider other, string message)
        {
            if (self.destroyed)
                return;
            Host.SendTo(self.gameObject, message, other);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject)
                Host.SendTo(rb.gameObject, message, other);
        }
    }
}
