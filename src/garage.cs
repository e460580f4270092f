using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    // The hangar's camera: the mouse turns it about its parent, and the wand places where it points.
    public Transform cam;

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

    // The mouse turns the camera about the grid's centre; the left button places the part on the wand.
    void Update()
    {
        cam.parent.Rotate(0, Input.GetAxis("Mouse X"), 0, Space.World);
        cam.parent.Rotate(-Input.GetAxis("Mouse Y"), 0, 0, Space.Self);
        if (Input.GetKeyDown(KeyCode.Mouse0) && wand.subObj != null)
            placePart(wand.subObj.GetComponent<hitpoints>().ObjID);
    }

    /// <summary>
    /// Places a copy of catalogue part id, turned as the wand, one grid cell out from the face of the placed part
    /// the camera points at; on an empty ship at the grid's centre. Nothing is placed where a part already stands
    /// or outside the grid.
    /// </summary>
    void placePart(int id)
    {
        Vector3 cell = Vector3.one * (AirshipGenerator.gridSize / 2);
        RaycastHit hit;
        if (partsThatExist.Count > 0)
        {
            if (!Physics.Raycast(cam.position, cam.forward, out hit) || hit.collider.transform.parent != ship)
                return;
            cell = ship.InverseTransformPoint(hit.point + hit.normal * 0.5f);
        }
        cubeProps cp = addPart(id, new Vector3(Mathf.RoundToInt(cell.x), Mathf.RoundToInt(cell.y), Mathf.RoundToInt(cell.z)), wand.transform.localRotation);
        Bounds grid = new Bounds(Vector3.one * (AirshipGenerator.gridSize / 2), Vector3.one * AirshipGenerator.gridSize);
        foreach (Vector3 c in AirshipGenerator.Cells(cp, cp.transform))
        {
            bool taken = partsThatExist.Exists(p => p != cp && AirshipGenerator.Cells(p, p.transform).Any(o => Vector3.Distance(o, c) < 0.5f));
            if (taken || !grid.Contains(ship.InverseTransformPoint(c)))
            {
                partsThatExist.Remove(cp);
                totalPressure -= cp.pressure;
                DestroyImmediate(cp.gameObject);
                return;
            }
        }
        StartCoroutine(backUpNewCube(cp.GetComponent<hitpoints>()));
        UI_HangarManager.HangarHUD.UpdateToolTips(buildPrefabs.bpf.prefabs[id]);
        QuestManager.qm.AdvanceQuest(0, 0);
    }

    // A new cube's first backup waits a frame for its Start, which readies its backup count.
    IEnumerator backUpNewCube(hitpoints cube)
    {
        yield return null;
        cube.createBackup(2);
    }

    // A copy of catalogue part id on the ship at a save grid position, counted in its parts and pressure.
    cubeProps addPart(int id, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = buildPrefabs.bpf.prefabs[id];
        GameObject cube = Instantiate(prefab, ship);
        cube.name = prefab.name;
        cube.transform.localPosition = position;
        cube.transform.localRotation = rotation;
        cubeProps cp = cube.GetComponent<cubeProps>();
        partsThatExist.Add(cp);
        totalPressure += cp.pressure;
        return cp;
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
            addPart(save.objID[i], new Vector3(save.posx[i], save.posy[i], save.posz[i]),
                new Quaternion(save.rotx[i], save.roty[i], save.rotz[i], save.rotw[i])).groupNum = save.savedWeaponGroups[i];
        }
        localPlayer.localBottle.shipFile = save;
        PlayerPrefs.SetString("lastShip", shipName);
    }

    // Saves the ship being built under shipName, lists it and makes it the local player's ship and the last ship.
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
        localPlayer.localBottle.shipFile = save;
        PlayerPrefs.SetString("lastShip", shipName);
        QuestManager.qm.AdvanceQuest(0, 10);
    }
}
