using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Turns ship saves into ships: battle ships, lobby previews and the saves bundled as text.
/// A save in text is one part per line: objID posx posy posz rotx roty rotz rotw savedWeaponGroup.
/// </summary>
public static class AirshipGenerator
{
    // Cells per axis of the grid the save positions index.
    public const int gridSize = 49;
    static readonly Vector3[] sides = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };

    // A save laid out as commands.RpcSyncShipTransform lays it out: part poses about the centre of mass, the mass
    // and the inertia (at least 200 on each axis).
    class Layout
    {
        public Vector3[] positions;
        public Quaternion[] rotations;
        public float mass;
        public Vector3 inertia = Vector3.one;
        public List<int>[] neighbors;
    }

    /// <summary>
    /// Builds the ship at once on the server, each part initialised, and adds it to GMData.allAirships.
    /// </summary>
    public static GameObject FileToShip(saveData2 save, Vector3 position, int team, bool ai)
    {
        Layout plan = Plan(save);
        GameObject ship = Node(plan, position);
        for (int i = 0; i < plan.positions.Length; i++)
        {
            PlacePart(ship, save, plan, i);
        }
        Finish(ship, team, ai);
        return ship;
    }

    /// <summary>
    /// Builds DMTeamManager.DMTM.captainShips[savePosition] one part a frame, replicating it through the commands
    /// RPCs. The ship is tagged "newNode" and kinematic until its parts are placed; then it is handed over as
    /// DMTeamManager.DMTM.workingShip.
    /// </summary>
    public static IEnumerator AsyncFileToShip(int savePosition, Vector3 position, int team, bool ai)
    {
        saveData2 save = DMTeamManager.DMTM.captainShips[savePosition];
        Layout plan = Plan(save);
        GameObject ship = Node(plan, position);
        // syncPos and syncRot read isAI when they start, a frame before the parts are done.
        ship.GetComponent<shipManager>().isAI = ai;
        string tag = ship.tag;
        ship.tag = "newNode";
        Rigidbody rb = ship.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        commands.cmds.CallRpcSyncShipTransform(ship, ship.transform.rotation, position, savePosition);
        for (int i = 0; i < plan.positions.Length; i++)
        {
            yield return null;
            commands.cmds.CallRpcSyncPartFromSave(ship, PlacePart(ship, save, plan, i), i);
        }
        Finish(ship, team, ai);
        commands.cmds.CallRpcFirstSetShipTeam(ship, team);
        rb.isKinematic = false;
        commands.cmds.CallRpcResetKinematic(ship);
        ship.tag = tag;
        DMTeamManager.DMTM.workingShip = ship;
    }

    public static saveData2 TextToSave(byte[] data)
    {
        List<string[]> lines = new List<string[]>();
        foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
        {
            string[] f = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            if (f.Length > 0)
                lines.Add(f);
        }
        int n = lines.Count;
        saveData2 save = new saveData2(n);
        for (int i = 0; i < n; i++)
        {
            string[] f = lines[i];
            save.objID[i] = int.Parse(f[0], CultureInfo.InvariantCulture);
            save.posx[i] = float.Parse(f[1], CultureInfo.InvariantCulture);
            save.posy[i] = float.Parse(f[2], CultureInfo.InvariantCulture);
            save.posz[i] = float.Parse(f[3], CultureInfo.InvariantCulture);
            save.rotx[i] = float.Parse(f[4], CultureInfo.InvariantCulture);
            save.roty[i] = float.Parse(f[5], CultureInfo.InvariantCulture);
            save.rotz[i] = float.Parse(f[6], CultureInfo.InvariantCulture);
            save.rotw[i] = float.Parse(f[7], CultureInfo.InvariantCulture);
            save.savedWeaponGroups[i] = int.Parse(f[8], CultureInfo.InvariantCulture);
        }
        return save;
    }

    // The text form TextToSave reads.
    public static string SaveToText(saveData2 save)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < save.objID.Length; i++)
        {
            sb.Append(string.Join(" ", save.objID[i], F(save.posx[i]), F(save.posy[i]), F(save.posz[i]),
                F(save.rotx[i]), F(save.roty[i]), F(save.rotz[i]), F(save.rotw[i]), save.savedWeaponGroups[i])).Append('\n');
        }
        return sb.ToString();
    }

    static string F(float v)
    {
        return v.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A local preview from the bottle's build parts, posed about the centre of mass (empty for no ship); the caller
    /// parents and destroys it.
    /// </summary>
    public static GameObject SaveToDisplay(saveData2 save, localPlayer bottle)
    {
        save = save?.objID != null ? save : new saveData2(0);
        Layout plan = Plan(save, bottle.buildParts);
        GameObject display = new GameObject("Ship Display");
        for (int i = 0; i < plan.positions.Length; i++)
        {
            GameObject part = Object.Instantiate(bottle.buildParts[save.objID[i]], display.transform);
            part.transform.localPosition = plan.positions[i];
            part.transform.localRotation = plan.rotations[i];
        }
        return display;
    }

    /// <summary>
    /// The parts next to part index: those filling a grid cell beside one of its cells (its own and its
    /// brothers, turned with it). Cells hold a part index, -1 when empty.
    /// </summary>
    public static List<int> findSaveNeighbors(shipPart[] battleParts, int[,,] grid, int index, Transform[] partTransforms)
    {
        List<int> found = new List<int>();
        foreach (Vector3 cell in Cells(battleParts[index].buildGO.GetComponent<cubeProps>(), partTransforms[index]))
        {
            foreach (Vector3 side in sides)
            {
                Vector3 c = cell + side;
                int x = Mathf.RoundToInt(c.x), y = Mathf.RoundToInt(c.y), z = Mathf.RoundToInt(c.z);
                if (x < 0 || y < 0 || z < 0 || x >= gridSize || y >= gridSize || z >= gridSize)
                    continue;
                int j = grid[x, y, z];
                if (j >= 0 && j != index && !found.Contains(j))
                    found.Add(j);
            }
        }
        return found;
    }

    public static IEnumerable<Vector3> Cells(cubeProps cp, Transform t)
    {
        yield return t.position;
        foreach (Vector3 b in cp.brothers)
            yield return t.TransformDirection(b) + t.position;
    }

    static Layout Plan(saveData2 save)
    {
        Layout plan = Plan(save, buildPrefabs.bpf.prefabs);
        plan.neighbors = Neighbors(save);
        return plan;
    }

    // Poses, mass and inertia as commands.RpcSyncShipTransform computes them.
    static Layout Plan(saveData2 save, GameObject[] catalogue)
    {
        int n = save.objID.Length;
        Layout plan = new Layout { positions = new Vector3[n], rotations = new Quaternion[n] };
        Vector3 com = Vector3.zero;
        for (int i = 0; i < n; i++)
        {
            cubeProps cp = catalogue[save.objID[i]].GetComponent<cubeProps>();
            plan.positions[i] = new Vector3(save.posx[i], save.posy[i], save.posz[i]);
            plan.rotations[i] = new Quaternion(save.rotx[i], save.roty[i], save.rotz[i], save.rotw[i]);
            plan.mass += cp.mass;
            com += (plan.positions[i] + plan.rotations[i] * cp.COMOffset - com) * cp.mass / plan.mass;
        }
        for (int i = 0; i < n; i++)
        {
            cubeProps cp = catalogue[save.objID[i]].GetComponent<cubeProps>();
            plan.positions[i] -= com;
            Vector3 c = plan.positions[i] + plan.rotations[i] * cp.COMOffset;
            plan.inertia += Vector3.Scale(c, c) * cp.mass;
        }
        plan.inertia = Vector3.Max(plan.inertia, Vector3.one * 200f);
        return plan;
    }

    // Fills the grid as commands.RpcSyncShipTransform does, with a temporary transform at each saved pose.
    static List<int>[] Neighbors(saveData2 save)
    {
        int n = save.objID.Length;
        int[,,] grid = new int[gridSize, gridSize, gridSize];
        for (int i = 0; i < gridSize; i++)
            for (int j = 0; j < gridSize; j++)
                for (int k = 0; k < gridSize; k++)
                    grid[i, j, k] = -1;
        shipPart[] battleParts = new shipPart[n];
        Transform[] poses = new Transform[n];
        for (int i = 0; i < n; i++)
        {
            cubeProps cp = buildPrefabs.bpf.prefabs[save.objID[i]].GetComponent<cubeProps>();
            battleParts[i] = cp.battlePF.GetComponent<shipPart>();
            poses[i] = new GameObject().transform;
            poses[i].position = new Vector3(save.posx[i], save.posy[i], save.posz[i]);
            poses[i].rotation = new Quaternion(save.rotx[i], save.roty[i], save.rotz[i], save.rotw[i]);
            foreach (Vector3 c in Cells(cp, poses[i]))
                grid[Mathf.RoundToInt(c.x), Mathf.RoundToInt(c.y), Mathf.RoundToInt(c.z)] = i;
        }
        List<int>[] neighbors = new List<int>[n];
        for (int i = 0; i < n; i++)
            neighbors[i] = findSaveNeighbors(battleParts, grid, i, poses);
        foreach (Transform t in poses)
            Object.DestroyImmediate(t.gameObject);
        return neighbors;
    }

    // The ship root from the network's spawnPrefabs[0], its rigidbody set from the plan and its part registry sized.
    static GameObject Node(Layout plan, Vector3 position)
    {
        GameObject ship = Object.Instantiate(NetworkManager.singleton.spawnPrefabs[0], position, Quaternion.identity);
        Rigidbody rb = ship.GetComponent<Rigidbody>();
        rb.mass = plan.mass;
        rb.centerOfMass = Vector3.zero;
        rb.inertiaTensor = plan.inertia;
        ship.GetComponent<shipProps>().parts = new shipPart[plan.positions.Length];
        Spawn(ship);
        return ship;
    }

    // Part i from its battle prefab at its pose, given its props, neighbours, number and group, then initialised,
    // as commands.assignProps does on clients.
    static GameObject PlacePart(GameObject ship, saveData2 save, Layout plan, int i)
    {
        shipProps sp = ship.GetComponent<shipProps>();
        GameObject part = Object.Instantiate(buildPrefabs.bpf.prefabs[save.objID[i]].GetComponent<cubeProps>().battlePF, ship.transform);
        part.transform.localPosition = plan.positions[i];
        part.transform.localRotation = plan.rotations[i];
        Spawn(part);
        shipPart p = part.GetComponent<shipPart>();
        p.groupNum = save.savedWeaponGroups[i];
        p.syncProps();
        p.props.neighbors = plan.neighbors[i].ToArray();
        p.partNum = i;
        sp.parts[i] = p;
        sp.partsAdded++;
        sp.checkExtents(plan.positions[i]);
        if (i == sp.parts.Length - 1)
            sp.calculateCollisionMatrix();
        p.initialize();
        return part;
    }

    static void Finish(GameObject ship, int team, bool ai)
    {
        shipManager sm = ship.GetComponent<shipManager>();
        sm.sProps.TeamColoredParts = ship.GetComponentsInChildren<TeamColoredPart>();
        sm.team = team;
        sm.isAI = ai;
        if (GMData.GMDataScript != null)
            GMData.GMDataScript.allAirships.Add(ship);
    }

    // Ships built while no server runs stay local.
    static void Spawn(GameObject go)
    {
        if (NetworkServer.active)
            NetworkServer.Spawn(go);
    }
}
