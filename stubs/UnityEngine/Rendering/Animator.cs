// Stand-in for Unity's Animator: the controller and its clips are assets this build lacks, so it keeps the
// parameters (by name or hash) and pending triggers, and each layer's current state is the host's to set
// (tag "idle" until then). The host reads and consumes triggers and calls the clips' animation events itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int tagHash, float normalizedTime)
        {
            this.tagHash = tagHash;
            this.normalizedTime = normalizedTime;
        }

        public int tagHash { get; }
        public float normalizedTime { get; }

        public bool IsTag(string tag) => tagHash == Animator.StringToHash(tag);
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        [NonSerialized] readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized] readonly HashSet<int> triggers = new HashSet<int>();
        [NonSerialized] readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        // Whether a controller is bound; the host clears it for an animator whose controller has not loaded.
        public bool isInitialized { get; set; } = true;

        // FNV-1a of the name: the same name always gives the same id.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
                h = (h ^ c) * 16777619;
            return (int)h;
        }

        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => floats[id] = value;

        // Moves toward value, closing 63% of the gap every dampTime seconds.
        public void SetFloat(int id, float value, float dampTime, float deltaTime) =>
            floats[id] = dampTime <= 0f ? value : value + (GetFloat(id) - value) * MathF.Exp(-deltaTime / dampTime);

        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out bool v) && v;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;

        public int GetInteger(string name) => ints.TryGetValue(StringToHash(name), out int v) ? v : 0;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => ints[id] = value;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);

        // For the host playing the controller: whether the trigger was pending; it is used up.
        public bool ConsumeTrigger(string name) => triggers.Remove(StringToHash(name));

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            states.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : new AnimatorStateInfo(StringToHash("idle"), 0f);

        // For the host playing the controller: the layer's current state by its tag and progress.
        public void SetState(int layer, string tag, float normalizedTime = 0f) =>
            states[layer] = new AnimatorStateInfo(StringToHash(tag), normalizedTime);
    }
}
