// Scene 0, the hangar: the quest menus, the part catalogue, the local player that carries the current ship across
// scenes, the garage (the ship being built under "Ship", the camera, the part palette, the "Ship Names" dropdown of
// saves, the "Load Ship" button, the "Save Name" field that saves on enter), the build wand and the part tooltip. The
// saves start with the AI ships.
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Hangar()
    {
        // The quest menus sit on the manager's own canvas, which it keeps across scene loads.
        QuestManager qm = Add<QuestManager>("QuestManager");
        Transform canvas = Obj("Quest Canvas", qm.transform).transform;
        qm.allQuests = new[]
        {
            Quest("Build a ship", canvas, "Place a part with the build wand", "Save your ship"),
            Quest("Fly", canvas, "Enter the sandbox")
        };

        GameObject[] catalogue = PartPrefabs();
        Add<buildPrefabs>("Build Prefabs").prefabs = catalogue;
        // Its build parts show saved ships as lobby previews.
        Add<localPlayer>("Local Player").buildParts = catalogue;

        Directory.CreateDirectory(garage.saveFolder);
        foreach (TextAsset ship in AiShips())
        {
            string file = Path.Combine(garage.saveFolder, ship.name + ".txt");
            if (!File.Exists(file))
                File.WriteAllBytes(file, ship.bytes);
        }

        garage g = Add<garage>("Garage");
        g.ship = Obj("Ship", g.transform).transform;
        g.wand = Add<currentCube>("Build Wand");
        // The camera looks at the grid's centre from 50 cells off its -z side; the garage turns it about the centre.
        Transform pivot = Obj("Camera Pivot", g.transform).transform;
        pivot.localPosition = Vector3.one * (AirshipGenerator.gridSize / 2);
        g.cam = Add<Camera>("Hangar Camera", pivot).transform;
        g.cam.localPosition = new Vector3(0, 0, -50);
        // The part palette: "Pick <part>" puts a catalogue part on the wand.
        for (int i = 0; i < catalogue.Length; i++)
        {
            int id = i;
            Add<Button>("Pick " + catalogue[i].name, g.transform).onClick.AddListener(() => g.selectPart(id));
        }
        Dropdown names = Add<Dropdown>("Ship Names", g.transform);
        names.captionText = Label("Ship Name", names.transform);
        g.nameLoader = names.gameObject;
        Add<Button>("Load Ship", g.transform).onClick.AddListener(() => g.hardLoad(false));
        Add<InputField>("Save Name", g.transform).onEndEdit.AddListener(g.saveShip);

        UI_HangarManager tip = Add<UI_HangarManager>("Part Tooltip");
        tip.a = tip.gameObject.AddComponent<Animator>();
        tip.speed = 4;
        tip.partName = Label("Part Name", tip.transform);
        foreach (string f in new[] { "e0", "e0l", "e1", "e1l", "e2", "e2l", "e3", "e3l" })
            Set(tip, f, Label(f, tip.transform));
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
