// Stand-in for Unity's AnimationCurve and Keyframe: cubic Hermite segments between keys, held flat outside them.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] k;

        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])k.Clone();
            set => k = value.OrderBy(f => f.time).ToArray();
        }

        public float Evaluate(float time)
        {
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            int i = 1;
            while (i < k.Length && k[i].time < time) i++;
            if (i == k.Length) return k[^1].value;
            Keyframe a = k[i - 1], b = k[i];
            // Tangents are taken unweighted here; Unity's Keyframe also carries in and out weights
            // for weighted tangents.
            float m0 = a.outTangent, m1 = b.inTangent;
            // An infinite tangent makes the segment a step.
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return a.value;
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * m0
                + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * dt * m1;
        }
    }
}
