// The build scenes and prefabs of the game, made in code with only the objects, components, inspector values and
// wiring the scripts read (the repository has no Unity assets). Missing art is a blank placeholder.
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly string[] names = { "hangar", "sandbox", "multiplayerLobby", "deathmatch", "build", "tools", "listhost" };

    public static void Register()
    {
        Host.RegisterScene(0, names[0], Hangar);
        Host.RegisterScene(1, names[1], Sandbox);
        Host.RegisterScene(2, names[2], MultiplayerLobby);
        Host.RegisterScene(3, names[3], Deathmatch);
        Host.RegisterScene(4, names[4], Build);
        Host.RegisterScene(5, names[5], Tools);
        Host.RegisterScene(6, names[6], ListHost);
    }

    public static int Index(string name)
    {
        return Array.IndexOf(names, name);
    }

    // A new object under parent, with the given components.
    static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        GameObject g = new GameObject(name, components);
        if (parent != null)
            g.transform.SetParent(parent, false);
        return g;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        Text t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }
}
