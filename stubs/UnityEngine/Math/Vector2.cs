// Stand-in for Unity's Vector2: a 2D float vector that converts to Vector3.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 2D float vector that widens implicitly to a Vector3 with z set to 0.
    /// </summary>
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new(0f, 0f);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);
        public static Vector2 operator *(Vector2 v, float d) => new(v.x * d, v.y * d);
        public static Vector2 operator /(Vector2 v, float d) => new(v.x / d, v.y / d);

        public override string ToString() => FormattableString.Invariant($"({x:F1}, {y:F1})");
    }
}
