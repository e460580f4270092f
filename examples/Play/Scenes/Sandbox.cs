// Scene "sandbox": a play scene in the test mode (GameModesData.GameModes.none) with its spawn points, the HUD,
// the part catalogue and a "network" object that can start a server and spawns ships from its node prefab. On a
// host, Z / N / M / C spawn ships (H7).
using UnityEngine;
using UnityEngine.Networking;

public static partial class Scenes
{
    static void Sandbox()
    {
        GameObject network = Obj("network", null, typeof(NetworkManager));
        network.tag = "network";
        SpawnPrefabs(network.GetComponent<NetworkManager>());
        // A host spawns the local player at the spawn manager's player spawn.
        network.GetComponent<NetworkManager>().playerPrefab = PlayerPrefab();
        SandboxMenu();
        Battle(GameModesData.GameModes.none);
    }

    // What a play scene's GMData reads at load: the HUD canvas with the match clock, the AI ships, the part catalogue
    // ships are built from, the terrain, and the spawn manager with the player spawn and eight ship spawn points, four
    // per team facing each other; and the scene's camera, which the local player's own replaces.
    static GMData Battle(GameModesData.GameModes mode)
    {
        UI_HUDManager hud = Add<UI_HUDManager>("HUD");
        GMData gm = Add<GMData>("GMData");
        gm.GameMode = mode;
        gm.gameTimeText = Label("Game Time", hud.transform);
        PlayerHud(hud);
        MatchHud(hud);
        gm.aiShips = AiShips();
        gm.lc = LayerCakeTerrain();
        Add<Camera>("Main Camera").tag = "MainCamera";
        Add<buildPrefabs>("Build Prefabs").prefabs = PartPrefabs();

        spawnManager spm = Add<spawnManager>("Spawn Manager");
        spm.tag = "spawnMan";
        spm.playerSpawn = Obj("Player Spawn", spm.transform);
        // On the ground at the centre.
        spm.playerSpawn.transform.position = new Vector3(0, gm.lc.terr.terrainData.GetInterpolatedHeight(0.5f, 0.5f) + 1, 0);
        spm.spawnPoints = new GameObject[8];
        for (int i = 0; i < 8; i++)
        {
            spm.spawnPoints[i] = Obj("Ship Spawn " + i, spm.transform);
            spm.spawnPoints[i].transform.position = new Vector3((i % 4 - 1.5f) * 100, 100, i < 4 ? -300 : 300);
        }
        return gm;
    }
}
