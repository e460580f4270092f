// Stand-in for Unity's AudioSource and AudioClip: nothing is heard; a source keeps its settings and plays from Play
// until Stop, or until a non-looping clip of known length has run out at its pitch.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] bool playing;
        [NonSerialized] float started;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying =>
            playing && (loop || clip == null || pitch == 0f || Time.time - started < clip.length / Mathf.Abs(pitch));

        public void Play()
        {
            playing = true;
            started = Time.time;
        }

        public void Stop() => playing = false;
    }
}
