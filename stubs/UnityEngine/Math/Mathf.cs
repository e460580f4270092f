// Stand-in for Unity's Mathf: float maths helpers with Unity's rounding, clamping and noise behaviour.
using System;
using System.Numerics;

namespace UnityEngine
{
    public struct Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) => MathF.Abs(f);
        public static float Acos(float f) => MathF.Acos(f);
        public static float Atan(float f) => MathF.Atan(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Tan(float f) => MathF.Tan(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
        public static float MoveTowards(float current, float target, float maxDelta) =>
            MathF.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
        public static int NextPowerOfTwo(int v) => v <= 0 ? 0 : (int)BitOperations.RoundUpToPowerOf2((uint)v);
        public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);

        public static float DeltaAngle(float current, float target)
        {
            float d = Repeat(target - current, 360f);
            return d > 180f ? d - 360f : d;
        }

        // Classic 2D gradient noise, 0.5 at lattice points and roughly within 0..1.
        public static float PerlinNoise(float x, float y)
        {
            // At whole-number points this returns exactly 0.5 and the hash is its own, so values
            // differ from Unity's PerlinNoise, which is not 0.5 at (0, 0).
            float fx = MathF.Floor(x), fy = MathF.Floor(y);
            int ix = (int)fx, iy = (int)fy;
            float dx = x - fx, dy = y - fy;
            float u = Fade(dx), v = Fade(dy);
            float n0 = Lerp1(Grad(ix, iy, dx, dy), Grad(ix + 1, iy, dx - 1f, dy), u);
            float n1 = Lerp1(Grad(ix, iy + 1, dx, dy - 1f), Grad(ix + 1, iy + 1, dx - 1f, dy - 1f), u);
            return 0.5f + Lerp1(n0, n1, v) * 0.7071f;
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
        static float Lerp1(float a, float b, float t) => a + (b - a) * t;

        // Dot product of the offset with one of eight unit gradients picked by hashing the lattice point.
        static float Grad(int ix, int iy, float dx, float dy)
        {
            int h = unchecked(ix * 374761393 + iy * 668265263);
            h = unchecked((h ^ (h >> 13)) * 1274126177);
            float a = ((h ^ (h >> 16)) & 7) * (MathF.PI / 4f);
            return MathF.Cos(a) * dx + MathF.Sin(a) * dy;
        }
    }
}
