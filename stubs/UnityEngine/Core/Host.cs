// Stand-in for the Unity player loop: the host (the start or a test) registers scenes and runs frames; the
// engine sends the script messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable,
// OnDestroy) by name, resumes coroutines, steps physics, destroys objects and loads scenes at the end of a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
        static readonly List<GameObject> deferred = new List<GameObject>();
        static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
        static int deferDepth;
        static int pendingScene = -1;

        internal static bool assetMode, buildingScene;
        internal static double time;
        internal static int fixedSteps;
        internal static Scene activeScene = new Scene(-1, "");

        // The step of one frame; physics always steps by Time.fixedDeltaTime.
        public static float frameTime = 0.02f;
        // Where Debug.Log and print write.
        public static TextWriter Out = Console.Out;
        // Engine hooks run by other parts of the stand-in (networking) each frame and on Reset.
        internal static event Action EarlyUpdate;
        internal static event Action EndOfFrame;
        internal static Action<float> PhysicsStep;
        internal static event Action Resetting;

        public static void SetPaths(string dataPath, string persistentDataPath)
        {
            Directory.CreateDirectory(dataPath);
            Directory.CreateDirectory(persistentDataPath);
            Application.dataPath = Path.GetFullPath(dataPath);
            Application.persistentDataPath = Path.GetFullPath(persistentDataPath);
        }

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            scenes[buildIndex] = new KeyValuePair<string, Action>(name, build);
        }

        internal static int SceneIndex(string name)
        {
            foreach (var s in scenes)
                if (s.Value.Key == name)
                    return s.Key;
            return -1;
        }

        internal static string SceneName(int index) { return scenes.TryGetValue(index, out var s) ? s.Key : null; }

        internal static void RequestScene(int index)
        {
            if (!scenes.ContainsKey(index))
                throw new ArgumentException("Scene " + index + " couldn't be loaded because it has not been added to the build settings");
            pendingScene = index;
        }

        // Loads a scene at once, as at the start of the player.
        public static void LoadScene(int index)
        {
            RequestScene(index);
            LoadPending();
        }

        // Builds a prefab: objects made by build are assets that never awake; Instantiate makes live copies.
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            bool was = assetMode;
            assetMode = true;
            try
            {
                GameObject go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally
            {
                assetMode = was;
            }
        }

        // Runs build with Awake and OnEnable held back until it returns, as a scene's objects awake after loading.
        public static void Build(Action build)
        {
            deferDepth++;
            try
            {
                build();
            }
            finally
            {
                if (--deferDepth == 0)
                {
                    GameObject[] pending = deferred.ToArray();
                    deferred.Clear();
                    foreach (GameObject g in pending)
                        if (!g.destroyed && g.activeInHierarchy)
                            Activate(g);
                }
            }
        }

        public static void Frame()
        {
            // A scene asked for between frames (by the host) loads before this frame's scripts run, after the
            // objects destroyed meanwhile have gone, as at the end of a frame.
            if (pendingScene >= 0)
            {
                DestroyDue();
                LoadPending();
                DestroyDue();
            }
            Time.frameCount++;
            float dt = frameTime;
            time += dt;
            Time.deltaTime = dt;
            Time.time = (float)time;
            Input.NextFrame();
            EarlyUpdate?.Invoke();
            StartPending();
            // Fixed steps catch up on all the elapsed time here, with no cap; Unity limits the
            // time they may cover in one frame by Time.maximumDeltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= time + 1e-5)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                fixedSteps++;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                PhysicsStep?.Invoke(Time.fixedDeltaTime);
                Coroutine.Resume(Coroutine.Phase.Fixed);
                Time.deltaTime = dt;
            }
            StartPending();
            SendAll("Update");
            Coroutine.Resume(Coroutine.Phase.Update);
            SendAll("LateUpdate");
            // OnGUI is sent once a frame here; Unity calls it at least twice a frame (a layout and
            // a repaint event) and again for each input event.
            SendAll("OnGUI");
            Coroutine.Resume(Coroutine.Phase.EndOfFrame);
            DestroyDue();
            EndOfFrame?.Invoke();
            if (pendingScene >= 0)
            {
                LoadPending();
                DestroyDue();
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        public static void Seconds(float seconds)
        {
            double end = time + seconds - 1e-6;
            while (time < end)
                Frame();
        }

        // Ends the running world: every object goes (OnDisable, OnDestroy), time restarts, the other parts reset.
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.tr.parent == null)
                    DestroyNow(g);
            objects.Clear();
            behaviours.Clear();
            doomed.Clear();
            deferred.Clear();
            deferDepth = 0;
            pendingScene = -1;
            Coroutine.Clear();
            SceneManager.ClearListeners();
            Resetting?.Invoke();
            time = 0;
            fixedSteps = 0;
            Time.Restart();
            Input.Clear();
            activeScene = new Scene(-1, "");
        }

        public static void Quit()
        {
            SendAll("OnApplicationQuit");
        }

        static void LoadPending()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && !g.isAsset && g.tr.parent == null && !g.keepOnLoad)
                    DestroyNow(g);
            Scene previous = activeScene;
            activeScene = new Scene(index, scenes[index].Key);
            Build(() =>
            {
                buildingScene = true;
                try
                {
                    scenes[index].Value();
                }
                finally
                {
                    buildingScene = false;
                }
            });
            SceneManager.RaiseActiveSceneChanged(previous, activeScene);
        }

        internal static IEnumerable<GameObject> Live()
        {
            return objects.Where(g => !g.destroyed && !g.isAsset);
        }

        // The live objects of the world, for the host to look up and show.
        public static GameObject[] LiveObjects() { return Live().ToArray(); }

        internal static void Register(GameObject g)
        {
            if (!g.isAsset)
                objects.Add(g);
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour m) || c.go.isAsset)
                return;
            behaviours.Add(m);
            if (deferDepth > 0)
                Deferred(c.go);
            else if (c.go.activeInHierarchy)
                Awaken(m);
        }

        static void Deferred(GameObject g)
        {
            if (!deferred.Contains(g))
                deferred.Add(g);
        }

        static void Activate(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed)
                    Awaken(m);
        }

        static void Awaken(MonoBehaviour m)
        {
            if (!m.awoken)
            {
                m.awoken = true;
                m.EngineAwake();
                Send(m, "Awake");
            }
            if (m.enabled && !m.enabledSent && !m.destroyed && m.go.activeInHierarchy)
            {
                m.enabledSent = true;
                Send(m, "OnEnable");
            }
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (g.isAsset || g.activeInHierarchy == was)
                return;
            if (was)
                Deactivate(g);
            else if (deferDepth > 0)
                Deferred(g);
            else
                Activate(g.tr);
        }

        static void Activate(Transform t)
        {
            if (!t.gameObject.activeSelf)
                return;
            Activate(t.gameObject);
            foreach (Transform c in t.children.ToArray())
                Activate(c);
        }

        static void Deactivate(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour m)
                    Disable(m);
            foreach (Transform c in g.tr.children.ToArray())
                if (c.gameObject.activeSelf)
                    Deactivate(c.gameObject);
        }

        static void Disable(MonoBehaviour m)
        {
            m.StopAllCoroutines();
            if (m.enabledSent)
            {
                m.enabledSent = false;
                Send(m, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour m) || b.go.isAsset || !m.awoken || !b.go.activeInHierarchy)
                return;
            if (b.enabled)
                Awaken(m);
            else if (m.enabledSent)
            {
                m.enabledSent = false;
                Send(m, "OnDisable");
            }
        }

        static void StartPending()
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (!m.started && m.awoken && !m.destroyed && m.enabled && m.go.activeInHierarchy)
                {
                    m.started = true;
                    object r = Send(m, "Start");
                    if (r is IEnumerator e)
                        m.StartCoroutine(e);
                }
            }
        }

        static void SendAll(string message)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (m.started && !m.destroyed && m.enabled && m.go.activeInHierarchy)
                {
                    if (message == "Update")
                        m.EngineUpdate();
                    Send(m, message);
                }
            }
        }

        // Sends a message to every live behaviour on the object that defines it (OnTrigger*, OnControllerColliderHit).
        internal static void SendTo(GameObject g, string message, object arg)
        {
            // Disabled behaviours are skipped here; Unity sends trigger and collision messages to
            // disabled scripts too.
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour m && m.awoken && !m.destroyed && m.enabled)
                    Send(m, message, arg);
        }

        internal static object Send(MonoBehaviour m, string message, params object[] args)
        {
            MethodInfo method = Messages.Find(m.GetType(), message);
            // A message may be declared without its argument.
            return method == null ? null : Invoke(method, m, args.Length > 0 && method.GetParameters().Length == 0 ? null : args);
        }

        // Runs a script's method; what it throws is logged and the caller goes on, as in Unity.
        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void QueueDestroy(Object o, float delay)
        {
            doomed.Add(new KeyValuePair<Object, double>(o, time + delay));
        }

        static void DestroyDue()
        {
            foreach (var d in doomed.ToArray())
            {
                if (d.Value <= time + 1e-6)
                {
                    doomed.Remove(d);
                    if (!d.Key.destroyed)
                        DestroyNow(d.Key);
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject g)
            {
                if (g.activeInHierarchy)
                    Deactivate(g);
                Gone(g);
                if (g.tr.parent != null)
                    g.tr.parent.children.Remove(g.tr);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour m)
                {
                    Disable(m);
                    if (m.awoken)
                        Send(m, "OnDestroy");
                    behaviours.Remove(m);
                }
                // A Transform is removed like any other component here; Unity refuses to destroy a
                // Transform and logs an error asking for its GameObject to be destroyed instead.
                c.go.components.Remove(c);
                c.destroyed = true;
                c.OnRemoved();
            }
            else
                o.destroyed = true;
        }

        static void Gone(GameObject g)
        {
            // Every script hears OnDestroy while the object is still whole (one may detach a child to outlive it).
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour m && m.awoken)
                    Send(m, "OnDestroy");
            foreach (Component c in g.components.ToArray())
            {
                if (c is MonoBehaviour m)
                    behaviours.Remove(m);
                c.destroyed = true;
                c.OnRemoved();
            }
            foreach (Transform child in g.tr.children.ToArray())
                Gone(child.gameObject);
            g.destroyed = true;
            objects.Remove(g);
        }
    }

    // Finds a script message by name over any access level, the most derived declaration first.
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name);
                if (found != null)
                    break;
            }
            cache[(type, name)] = found;
            return found;
        }
    }
}
