// Stand-in for Unity's ParticleSystem: nothing is simulated; it keeps whether it plays, the particles emitted (their
// positions) and its module settings. The modules are handles: setting a stored copy changes the live system.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [NonSerialized] bool playing;
        [NonSerialized] readonly List<Vector3> emitted = new List<Vector3>();
        float lifetimeMultiplier = 5f, rotationX, rotationY, rotationZ, rateMultiplier = 10f;
        bool emissionEnabled = true;

        public bool isPlaying => playing;
        public int particleCount => emitted.Count;
        // Where each emitted particle started, for the host to read.
        public IReadOnlyList<Vector3> emittedPositions => emitted;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => playing = true;
        public void Stop() => playing = false;

        public void Emit(int count) => Emit(new EmitParams(), count);

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++)
                emitted.Add(emitParams.set ? emitParams.pos : transform.position);
        }

        public struct EmitParams
        {
            internal Vector3 pos;
            internal bool set;

            // Overrides the shape's start position.
            public Vector3 position { get => pos; set { pos = value; set = true; } }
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

            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public float rateOverTimeMultiplier { get => ps.rateMultiplier; set => ps.rateMultiplier = value; }
        }
    }
}
