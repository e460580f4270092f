// Stand-in for Unity's ParticleSystem: nothing is simulated; it keeps whether it plays, how many particles were
// emitted and its module settings (Play on an inactive object does nothing). The modules are handles: setting a
// stored copy changes the live system.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [NonSerialized] bool playing;
        [NonSerialized] int emitted;
        float lifetimeMultiplier = 5f, rotationX, rotationY, rotationZ, rateMultiplier = 10f;

        public bool isPlaying => playing;
        public int particleCount => emitted;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => playing |= gameObject.activeInHierarchy;
        public void Stop() => playing = false;

        public void Emit(int count) => emitted += count;
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        public struct EmitParams
        {
            // Overrides the shape's start position.
            public Vector3 position { get; set; }
        }

        public struct MainModule
        {
            ParticleSystem ps;

            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public float startLifetimeMultiplier { get => ps.lifetimeMultiplier; set => ps.lifetimeMultiplier = value; }
            public float startRotationX { get => ps.rotationX; set => ps.rotationX = value; }
            public float startRotationY { get => ps.rotationY; set => ps.rotationY = value; }
            public float startRotationZ { get => ps.rotationZ; set => ps.rotationZ = value; }
        }

        public struct EmissionModule
        {
            ParticleSystem ps;

            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public float rateOverTimeMultiplier { get => ps.rateMultiplier; set => ps.rateMultiplier = value; }
        }
    }
}
