using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hangar's ship builder: the ship being built from catalogue parts, the saved ships (one text file each,
/// named after the ship, in saveFolder) and the undo history.
/// </summary>
public class garage : MonoBehaviour
{
    public static GameObject garageObj;
    // Parallel lists, always added to and removed from together; undoReason 2 is a new cube.
    public static List<GameObject> undoCubes = new List<GameObject>();
    public static List<int> undoReason = new List<int>();

    // Holds the Dropdown of saved ship names.
    public GameObject nameLoader;
    // The parts on the ship being built.
    public List<cubeProps> partsThatExist = new List<cubeProps>();
    public int totalPressure;
    // The placed cubes' parent; their local positions are save grid positions.
    public Transform ship;
    public currentCube wand;

    public static string saveFolder
    {
        get { return Path.Combine(Application.persistentDataPath, "ships"); }
    }

    // A new hangar starts a new history and lists the saved ships by name.
    void Awake()
    {
        garageObj = gameObject;
        undoCubes.Clear();
        undoReason.Clear();
        Directory.CreateDirectory(saveFolder);
        List<string> names = new List<string>();
        foreach (string file in Directory.GetFiles(saveFolder, "*.txt"))
        {
            names.Add(Path.GetFileNameWithoutExtension(file));
        }
        names.Sort();
        nameLoader.GetComponent<Dropdown>().AddOptions(names);
    }

    // Puts catalogue part id on the wand and in the tooltip.
    public void selectPart(int id)
    {
        GameObject part = buildPrefabs.bpf.prefabs[id];
        wand.updateWand(part, wand.transform);
        UI_HangarManager.HangarHUD.UpdateToolTips(part);
    }

    /// <summary>
    /// Replaces the ship being built with the saved ship named in nameLoader's caption, which becomes the local
    /// player's ship and the last ship. A name with no save loads nothing. The callers always pass false; what
    /// the flag would change is not visible.
    /// </summary>
    public void hardLoad(bool flag)
    {
        string shipName = nameLoader.GetComponent<Dropdown>().captionText.text;
        string file = Path.Combine(saveFolder, shipName + ".txt");
        if (!File.Exists(file))
            return;
        saveData2 save = AirshipGenerator.TextToSave(File.ReadAllBytes(file));
        foreach (Transform t in ship)
        {
            Destroy(t.gameObject);
        }
        partsThatExist.Clear();
        totalPressure = 0;
        for (int i = 0; i < save.objID.Length; i++)
        {
            GameObject prefab = buildPrefabs.bpf.prefabs[save.objID[i]];
            GameObject cube = Instantiate(prefab, ship);
            cube.name = prefab.name;
            cube.transform.localPosition = new Vector3(save.posx[i], save.posy[i], save.posz[i]);
            cube.transform.localRotation = new Quaternion(save.rotx[i], save.roty[i], save.rotz[i], save.rotw[i]);
            cubeProps cp = cube.GetComponent<cubeProps>();
            cp.groupNum = save.savedWeaponGroups[i];
            partsThatExist.Add(cp);
            totalPressure += cp.pressure;
        }
        localPlayer.localBottle.shipFile = save;
        PlayerPrefs.SetString("lastShip", shipName);
    }

    // Saves the ship being built under shipName, lists it and makes it the last ship.
    public void saveShip(string shipName)
    {
        int n = partsThatExist.Count;
        saveData2 save = new saveData2(n);
        for (int i = 0; i < n; i++)
        {
            Transform t = partsThatExist[i].transform;
            save.objID[i] = t.GetComponent<hitpoints>().ObjID;
            save.posx[i] = t.localPosition.x;
            save.posy[i] = t.localPosition.y;
            save.posz[i] = t.localPosition.z;
            save.rotx[i] = t.localRotation.x;
            save.roty[i] = t.localRotation.y;
            save.rotz[i] = t.localRotation.z;
            save.rotw[i] = t.localRotation.w;
            save.savedWeaponGroups[i] = partsThatExist[i].groupNum;
        }
        File.WriteAllText(Path.Combine(saveFolder, shipName + ".txt"), AirshipGenerator.SaveToText(save));
        Dropdown names = nameLoader.GetComponent<Dropdown>();
        if (!names.options.Exists(o => o.text == shipName))
            names.AddOptions(new List<string> { shipName });
        PlayerPrefs.SetString("lastShip", shipName);
    }
}
