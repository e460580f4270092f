// Scene 0, the hangar.
using UnityEngine;

public static partial class Scenes
{
    static void Hangar()
    {
        // The quest menus sit on the manager's own canvas, which it keeps across scene loads.
        QuestManager qm = Add<QuestManager>("QuestManager");
        Transform canvas = Obj("Quest Canvas", qm.transform).transform;
        qm.allQuests = new[]
        {
            Quest("Build a ship", canvas, "Place a part with the build wand", "Save your ship", "Launch it into the sandbox"),
            Quest("Fly", canvas, "Take the helm", "Fire a weapon group")
        };
    }

    // A tutorial quest with stage ids 0, 10, 20... and its menu (inactive until QuestManager shows it).
    static Quest Quest(string name, Transform canvas, params string[] stages)
    {
        QuestMenu menu = Add<QuestMenu>(name + " Menu", canvas);
        menu.objectiveText = Label("Objective", menu.transform);
        menu.gameObject.SetActive(false);
        Quest q = new Quest { questMenu = menu, questName = name, stageDescription = stages };
        q.stages = new int[stages.Length];
        q.stageComplete = new bool[stages.Length];
        for (int i = 0; i < stages.Length; i++)
            q.stages[i] = i * 10;
        return q;
    }
}
