// Stand-in for Unity's Input: a device the host drives. Changes made between frames take effect on the next
// frame; GetKeyDown holds only on the frame of the change. Mouse motion and the wheel last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Space, Tab, Return, Escape, LeftShift, LeftControl, Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly Dictionary<string, bool> held = new Dictionary<string, bool>();
        static readonly Dictionary<string, int> changed = new Dictionary<string, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<KeyValuePair<string, float>> pending = new List<KeyValuePair<string, float>>();
        static readonly List<KeyValuePair<string, float>> later = new List<KeyValuePair<string, float>>();

        public static Vector3 mousePosition { get; set; }

        // Host side: a key or a button ("lmb" is Mouse0, "rmb" Mouse1) goes down or up on the next frame.
        public static void SetKey(KeyCode key, bool down) { Queue(key.ToString(), down ? 1 : 0); }
        public static void SetButton(string button, bool down) { Queue(Name(button), down ? 1 : 0); }

        // Host side: down on the next frame, up on the frame after.
        public static void Tap(KeyCode key)
        {
            SetKey(key, true);
            later.Add(new KeyValuePair<string, float>(key.ToString(), 0));
        }

        // Host side: an axis keeps its value until set again ("Horizontal", "Vertical", "Jump" also follow keys).
        public static void SetAxis(string axis, float value) { Queue("axis:" + axis, value); }

        // Host side: "Mouse X", "Mouse Y" and "Wheel" move for one frame.
        public static void MoveMouse(float x, float y, float wheel = 0)
        {
            SetAxis("Mouse X", x);
            SetAxis("Mouse Y", y);
            SetAxis("Wheel", wheel);
            later.Add(new KeyValuePair<string, float>("axis:Mouse X", 0));
            later.Add(new KeyValuePair<string, float>("axis:Mouse Y", 0));
            later.Add(new KeyValuePair<string, float>("axis:Wheel", 0));
        }

        static void Queue(string name, float value) { pending.Add(new KeyValuePair<string, float>(name, value)); }

        internal static void NextFrame()
        {
            foreach (var p in pending)
            {
                if (p.Key.StartsWith("axis:"))
                    axes[p.Key.Substring(5)] = p.Value;
                else if (State(p.Key) != (p.Value != 0))
                {
                    held[p.Key] = p.Value != 0;
                    changed[p.Key] = Time.frameCount;
                }
            }
            pending.Clear();
            pending.AddRange(later);
            later.Clear();
        }

        internal static void Clear()
        {
            held.Clear();
            changed.Clear();
            axes.Clear();
            pending.Clear();
            later.Clear();
        }

        static string Name(string key)
        {
            switch (key.ToLowerInvariant())
            {
                case "lmb": return "Mouse0";
                case "rmb": return "Mouse1";
                case "tab": return "Tab";
                case "space": return "Space";
                case "left shift": return "LeftShift";
                case "left ctrl": return "LeftControl";
            }
            if (key.Length == 1 && char.IsDigit(key[0]))
                return "Alpha" + key;
            if (key.Length == 1 && char.IsLetter(key[0]))
                return key.ToUpperInvariant();
            return key;
        }

        static bool State(string name) { return held.TryGetValue(name, out bool d) && d; }
        static bool Changed(string name) { return changed.TryGetValue(name, out int f) && f == Time.frameCount; }

        public static bool GetKey(KeyCode key) { return State(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return GetKey(key) && Changed(key.ToString()); }
        public static bool GetKeyDown(string name) { return GetButton(name) && Changed(Name(name)); }
        public static bool GetButton(string name) { return State(Name(name)); }

        public static float GetAxis(string name)
        {
            if (axes.TryGetValue(name, out float v) && v != 0)
                return v;
            switch (name)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.A);
                case "Vertical": return Pair(KeyCode.W, KeyCode.S);
                case "Jump": return GetKey(KeyCode.Space) ? 1 : 0;
            }
            return 0;
        }

        static float Pair(KeyCode plus, KeyCode minus) { return (GetKey(plus) ? 1 : 0) - (GetKey(minus) ? 1 : 0); }
    }
}
