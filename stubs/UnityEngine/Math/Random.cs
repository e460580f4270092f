// Stand-in for Unity's Random: one seeded generator shared by the game, reseeded by InitState.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new(0);

        public static void InitState(int seed) => rng = new System.Random(seed);

        // 0..1 with both ends included.
        public static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float r = MathF.Sqrt(value), t = value * 2f * MathF.PI;
                return new Vector2(r * MathF.Cos(t), r * MathF.Sin(t));
            }
        }
    }
}
