// Scene "sandbox": a play scene in the test mode (GameModesData.GameModes.none) with its spawn points, the HUD
// and a "network" object that can start a server. Minimal for now.
using UnityEngine;
using UnityEngine.Networking;

public static partial class Scenes
{
    static void Sandbox()
    {
        Obj("network", null, typeof(NetworkManager)).tag = "network";
        Battle(GameModesData.GameModes.none);
    }

    // What a play scene's GMData reads at load: the HUD canvas with the match clock, and the spawn manager with
    // the player spawn and eight ship spawn points, four per team facing each other.
    static GMData Battle(GameModesData.GameModes mode)
    {
        UI_HUDManager hud = Add<UI_HUDManager>("HUD");
        GMData gm = Add<GMData>("GMData");
        gm.GameMode = mode;
        gm.gameTimeText = Label("Game Time", hud.transform);

        spawnManager spm = Add<spawnManager>("Spawn Manager");
        spm.tag = "spawnMan";
        spm.playerSpawn = Obj("Player Spawn", spm.transform);
        spm.spawnPoints = new GameObject[8];
        for (int i = 0; i < 8; i++)
        {
            spm.spawnPoints[i] = Obj("Ship Spawn " + i, spm.transform);
            spm.spawnPoints[i].transform.position = new Vector3((i % 4 - 1.5f) * 100, 100, i < 4 ? -300 : 300);
        }
        return gm;
    }
}
