// The player at the keyboard: one line of input at a time, then what changed (texts, objects shown or hidden,
// scenes, files written) is printed. Lines:
//   key <KeyCode> [down|up|tap]     button <name> [down|up|tap]     axis <name> <value>
//   mouse <dx> <dy> [wheel]         mousepos <x> <y>
//   click <object>                  type <object> <text>            select <object> <option index>
//   press <object> [left|right]     (a mouse button pressed on a UI element, at the mouse position)
//   call <object> <Component> <Method> [args...]   (numbers, true/false, x,y,z vectors, object names, text with _
//                                                   for spaces, or a static factory: Type.Method(arg;arg))
//   wait <seconds>                  frames <n>                      show <object>
//   load <scene>                    quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player
{
    readonly TextWriter output;
    // Keyed by the line and its object too: objects of the same path (two lobby players' name tags) are told apart.
    Dictionary<(string line, GameObject of), string> seen = new Dictionary<(string line, GameObject of), string>();

    public Player(TextWriter output)
    {
        this.output = output;
    }

    // Boots the world: folders, build scenes, then the first scene as the player would load it.
    public void Start(string scene)
    {
        Host.Reset();
        Host.Out = output;
        Host.SetPaths(Settings.dataPath, Settings.persistentDataPath);
        // The asset folders the editor tools write into.
        foreach (string folder in new[] { "images/Particles", "images/Scenery", "prefabs/battle/scenery/Terrains" })
            Directory.CreateDirectory(System.IO.Path.Combine(Application.dataPath, folder));
        Scenes.Register();
        Host.LoadScene(SceneIndex(scene));
        Host.Frame();
        Report();
    }

    static int SceneIndex(string scene)
    {
        return int.TryParse(scene, out int i) ? i : Scenes.Index(scene);
    }

    // Runs one line; false once the player quits.
    public bool Do(string line)
    {
        try
        {
            return Run(line);
        }
        catch (Exception e)
        {
            output.WriteLine("! " + (e.InnerException ?? e).Message);
            return true;
        }
    }

    bool Run(string line)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#"))
            return true;
        string rest = w.Length > 2 ? string.Join(" ", w.Skip(2)) : "";
        switch (w[0])
        {
            case "quit":
                return false;
            case "key":
                Press(w.Length > 2 ? w[2] : "tap", d => Input.SetKey(Key(w[1]), d), () => Input.Tap(Key(w[1])));
                break;
            case "button":
                Press(w.Length > 2 ? w[2] : "tap", d => Input.SetButton(w[1], d), () => { Input.SetButton(w[1], true); Host.Frame(); Input.SetButton(w[1], false); });
                break;
            case "axis":
                Input.SetAxis(w[1], Number(w[2]));
                Host.Frame();
                break;
            case "mouse":
                Input.MoveMouse(Number(w[1]), Number(w[2]), w.Length > 3 ? Number(w[3]) : 0);
                Host.Frame();
                break;
            case "mousepos":
                Input.mousePosition = new Vector3(Number(w[1]), Number(w[2]), 0);
                break;
            case "click":
                Click(Control(string.Join(" ", w.Skip(1))));
                Host.Frame();
                break;
            case "press":
                EventSystem.PointerDown(Control(w[1]), w.Length > 2 && w[2] == "right" ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
                Host.Frame();
                break;
            case "type":
                InputField field = Control(w[1]).GetComponent<InputField>();
                field.text = rest;
                field.onEndEdit.Invoke(rest);
                Host.Frame();
                break;
            case "select":
                Control(w[1]).GetComponent<Dropdown>().value = (int)Number(w[2]);
                Host.Frame();
                break;
            case "call":
                Call(Find(w[1]), w[2], w[3], w.Skip(4).ToArray());
                Host.Frame();
                break;
            case "wait":
                Host.Seconds(Number(w[1]));
                break;
            case "frames":
                Host.Frames((int)Number(w[1]));
                break;
            case "show":
                // Every object of that name: the ships of a match are all Airship(Clone), with parts of the same names
                // (Find says when there is none).
                string name = string.Join(" ", w.Skip(1));
                GameObject[] named = Named(name);
                foreach (GameObject g in named.Length > 0 ? named : new[] { Find(name) })
                    Show(g);
                break;
            case "load":
                SceneManager.LoadScene(SceneIndex(w[1]));
                Host.Frames(2);
                break;
            default:
                output.WriteLine("? " + line);
                break;
        }
        Report();
        return true;
    }

    void Press(string how, Action<bool> set, Action tap)
    {
        if (how == "tap")
            tap();
        else
            set(how == "down");
        Host.Frame();
    }

    static KeyCode Key(string name)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // The live objects of that name (_ standing for spaces).
    static GameObject[] Named(string name)
    {
        return Host.LiveObjects().Where(g => g.name == name || g.name == name.Replace('_', ' ')).ToArray();
    }

    // The first live object of that name, active ones first.
    public static GameObject Find(string name)
    {
        GameObject[] all = Named(name);
        GameObject found = all.FirstOrDefault(g => g.activeInHierarchy) ?? all.FirstOrDefault();
        if (found == null)
            throw new ArgumentException("no object named " + name);
        return found;
    }

    // A control the player sees: a Unity player gives a hidden one no input, so the line changes nothing.
    static GameObject Control(string name)
    {
        GameObject found = Find(name);
        if (!found.activeInHierarchy)
            throw new InvalidOperationException(name + " is hidden");
        return found;
    }

    static void Click(GameObject target)
    {
        Toggle t = target.GetComponent<Toggle>();
        if (t != null)
            t.isOn = !t.isOn;
        else
            target.GetComponent<Button>().onClick.Invoke();
    }

    void Call(GameObject target, string component, string method, string[] args)
    {
        Component c = target.GetComponents<Component>().First(x => x.GetType().Name == component);
        MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .First(x => x.Name == method && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional));
        ParameterInfo[] ps = m.GetParameters();
        object[] values = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
        object result = m.Invoke(m.IsStatic ? null : c, values);
        if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb)
            mb.StartCoroutine(routine);
        else if (m.ReturnType != typeof(void))
            output.WriteLine("= " + result);
    }

    static object Convert(string s, Type t)
    {
        int open = s.IndexOf('(');
        if (open > 0 && s.EndsWith(")") && s.Substring(0, open).Contains('.'))
        {
            string[] name = s.Substring(0, open).Split('.');
            MethodInfo factory = typeof(Scenes).Assembly.GetReferencedAssemblies().Select(Assembly.Load).Append(typeof(Scenes).Assembly)
                .Select(a => a.GetType(name[0])).First(x => x != null).GetMethod(name[1]);
            string[] parts = s.Substring(open + 1, s.Length - open - 2).Split(';');
            return factory.Invoke(null, factory.GetParameters().Select((p, i) => Convert(parts[i], p.ParameterType)).ToArray());
        }
        if (t == typeof(string))
            return s.Replace('_', ' ');
        if (t == typeof(Vector3))
        {
            float[] v = s.Split(',').Select(Number).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }
        if (t == typeof(GameObject))
            return Find(s);
        if (typeof(Component).IsAssignableFrom(t))
            return Find(s).GetComponent(t);
        if (t.IsEnum)
            return Enum.Parse(t, s, true);
        return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    void Show(GameObject g)
    {
        output.WriteLine(Path(g) + (g.activeInHierarchy ? "" : " (inactive)") + " at " + g.transform.position + " rotation " + g.transform.eulerAngles);
        foreach (Component c in g.GetComponents<Component>().Where(x => !(x is Transform)))
        {
            IEnumerable<string> fields = c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Select(f => f.Name + "=" + Describe(f.GetValue(c)));
            // Engine components show their plain properties instead (enabled, velocity, fieldOfView...).
            if (c.GetType().Assembly == typeof(Component).Assembly)
                fields = c.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.DeclaringType != typeof(Component) && p.DeclaringType != typeof(UnityEngine.Object) && p.GetIndexParameters().Length == 0
                        && (p.PropertyType.IsPrimitive || p.PropertyType == typeof(Vector3) || p.PropertyType == typeof(string)))
                    .Select(p => p.Name + "=" + Describe(p.GetValue(c)));
            // A renderer's material too, with its values (_Color, _Team...).
            if (c is Renderer r && r.sharedMaterial != null)
                fields = fields.Append("material=" + r.sharedMaterial.name).Concat(r.sharedMaterial.values.Select(v => v.Key + "=" + Describe(v.Value)));
            output.WriteLine("  " + c.GetType().Name + " " + string.Join(" ", fields));
        }
    }

    static string Describe(object v)
    {
        if (v is UnityEngine.Object o)
            return o == null ? "null" : o.name;
        if (v is System.Collections.ICollection list && !(v is string))
            return "[" + list.Count + "]";
        return v == null ? "null" : System.Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    static string Path(GameObject g)
    {
        return g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;
    }

    // Prints what changed since the last report: the scene, texts, objects shown or hidden, files written.
    void Report()
    {
        Dictionary<(string line, GameObject of), string> now = new Dictionary<(string line, GameObject of), string>();
        now[("scene", null)] = SceneManager.GetActiveScene().name;
        foreach (GameObject g in Host.LiveObjects())
        {
            string p = Path(g);
            now[("active " + p, g)] = g.activeInHierarchy ? "shown" : "hidden";
            foreach (Text t in g.GetComponents<Text>())
                now[("text " + p, g)] = t.text;
        }
        foreach (string dir in new[] { Application.dataPath, Application.persistentDataPath })
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                now[("file " + System.IO.Path.GetFileName(dir) + "/" + System.IO.Path.GetRelativePath(dir, f), null)] = new FileInfo(f).Length + " bytes " + File.GetLastWriteTimeUtc(f).Ticks;
        foreach (var kv in now)
        {
            if (!seen.TryGetValue(kv.Key, out string was) || was != kv.Value)
            {
                if (kv.Key.line.StartsWith("active ") && was == null && kv.Key.line.Contains('/'))
                    continue;
                string value = kv.Key.line.StartsWith("file ") ? kv.Value.Substring(0, kv.Value.IndexOf(" bytes") + 6) : kv.Value;
                output.WriteLine(kv.Key.line + ": " + value);
            }
        }
        foreach (var gone in seen.Keys.Except(now.Keys).Where(k => k.line.StartsWith("active ") && !k.line.Contains('/')))
            output.WriteLine(gone.line + ": gone");
        seen = now;
    }
}
