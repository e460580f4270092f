// Stand-in for Unity's AudioSource: nothing is heard; a source keeps its settings and plays from Play until Stop
// (it has no clip to run out).
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [NonSerialized] bool playing;

        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;

        public bool isPlaying => playing;

        public void Play() => playing = true;

        public void Stop() => playing = false;
    }
}
