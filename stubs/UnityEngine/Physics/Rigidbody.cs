// Stand-in for Unity's Rigidbody: each physics step a non-kinematic body takes gravity, its accumulated forces and
// torques (through the inertia tensor), drag, and moves its transform, turning about the centre of mass. No solver:
// bodies pass through each other. A kinematic body moves only by MovePosition/MoveRotation.
using System;

namespace UnityEngine
{
    /// <summary>
    /// No constraints exist here, unlike Unity's Rigidbody, which can freeze chosen position or
    /// rotation axes; every axis moves freely.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        // Radians per second.
        public Vector3 angularVelocity { get; set; }
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

        // Values set by scripts; until then they come from the colliders.
        [NonSerialized] Vector3? com, tensor;
        // Accelerations and velocity changes gathered for the next step.
        [NonSerialized] Vector3 acc, dv, angAcc, angDv;
        [NonSerialized] Vector3? movePos;
        [NonSerialized] Quaternion? moveRot;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        // Local to the transform, unscaled; by default the volume-weighted centre of the body's colliders.
        public Vector3 centerOfMass
        {
            get
            {
                if (com.HasValue)
                    return com.Value;
                Vector3 sum = Vector3.zero;
                float volume = 0f;
                foreach (Bounds b in ColliderBounds())
                {
                    float v = Math.Max(b.size.x * b.size.y * b.size.z, 1e-6f);
                    sum += b.center * v;
                    volume += v;
                }
                return volume > 0f ? Local(sum / volume) : Vector3.zero;
            }
            set { com = value; }
        }

        // By default a solid box of this mass spanning the body's colliders.
        public Vector3 inertiaTensor
        {
            get
            {
                if (tensor.HasValue)
                    return tensor.Value;
                Bounds? box = null;
                foreach (Bounds b in ColliderBounds())
                {
                    Bounds local = new Bounds(Local(b.min), Vector3.zero);
                    for (int i = 1; i < 8; i++)
                        local.Encapsulate(Local(new Vector3((i & 1) != 0 ? b.max.x : b.min.x, (i & 2) != 0 ? b.max.y : b.min.y, (i & 4) != 0 ? b.max.z : b.min.z)));
                    if (box.HasValue)
                        local.Encapsulate(box.Value);
                    box = local;
                }
                Vector3 s = box.HasValue ? box.Value.size : Vector3.one;
                return Vector3.Max(new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f), Vector3.one * 1e-4f);
            }
            set { tensor = value; }
        }

        Vector3 Local(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }

        System.Collections.Generic.IEnumerable<Bounds> ColliderBounds()
        {
            foreach (Collider c in GetComponentsInChildren<Collider>())
                if (!c.isTrigger && c.enabled && c.attachedRigidbody == this)
                    yield return c.bounds;
        }

        Vector3 WorldCenterOfMass { get { return transform.position + transform.rotation * centerOfMass; } }

        internal override void OnAdded()
        {
            if (!go.isAsset)
                Physics.bodies.Add(this);
        }

        internal override void OnRemoved() { Physics.bodies.Remove(this); }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
                force /= mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
                acc += force;
            else
                dv += force;
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                // Into the tensor's principal axes, divided by the moments, and back.
                Quaternion axes = transform.rotation * inertiaTensorRotation;
                Vector3 l = Quaternion.Inverse(axes) * torque, moments = inertiaTensor;
                torque = axes * new Vector3(l.x / moments.x, l.y / moments.y, l.z / moments.z);
            }
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
                angAcc += torque;
            else
                angDv += torque;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - WorldCenterOfMass, force), mode);
        }

        // Pushes away from the explosion, which seems upwardsModifier lower; the force fades to nothing at the
        // radius, and a radius of 0 gives the full force at any distance.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 c = WorldCenterOfMass;
            float distance = (c - explosionPosition).magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
                return;
            float f = explosionRadius > 0f ? explosionForce * (1f - distance / explosionRadius) : explosionForce;
            AddForce((c - (explosionPosition - Vector3.up * upwardsModifier)).normalized * f, mode);
        }

        public void MovePosition(Vector3 position) { movePos = position; }
        public void MoveRotation(Quaternion rot) { moveRot = rot; }

        internal void Step(float dt)
        {
            if (movePos.HasValue)
                transform.position = movePos.Value;
            if (moveRot.HasValue)
                transform.rotation = moveRot.Value;
            movePos = null;
            moveRot = null;
            if (!isKinematic)
            {
                velocity = (velocity + (useGravity ? Physics.gravity : Vector3.zero) * dt + acc * dt + dv) / (1f + drag * dt);
                // Angular velocity has no cap here, unlike Unity, where maxAngularVelocity (7
                // radians per second by default) clamps it each step.
                angularVelocity = (angularVelocity + angAcc * dt + angDv) / (1f + angularDrag * dt);
                Vector3 local = centerOfMass;
                Quaternion q = transform.rotation;
                Vector3 c = transform.position + q * local + velocity * dt;
                float w = angularVelocity.magnitude;
                if (w > 0f)
                {
                    q = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * q;
                    float n = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                    q = new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
                }
                transform.rotation = q;
                transform.position = c - q * local;
            }
            acc = dv = angAcc = angDv = Vector3.zero;
        }
    }
}
