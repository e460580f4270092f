// Boots the start's world for a test: fresh folders, the lobby's play mode (deathmatch unless given), the build
// scenes, the given scene, and the player's console.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class World
{
    public readonly StringWriter log = new StringWriter();
    public readonly Player player;

    public World(string scene, GameModesData.GameModes mode = GameModesData.GameModes.dm)
    {
        Settings.mode = mode;
        string root = Path.Combine(Path.GetTempPath(), "airships-tests", Guid.NewGuid().ToString("N"));
        Settings.dataPath = Path.Combine(root, "Data");
        Settings.persistentDataPath = Path.Combine(root, "PersistentData");
        player = new Player(log);
        player.Start(scene);
    }

    // Runs console lines and returns what they printed.
    public string Do(params string[] lines)
    {
        int start = log.GetStringBuilder().Length;
        foreach (string line in lines)
            player.Do(line);
        return log.ToString().Substring(start);
    }

    public static T Find<T>(string name) where T : Component
    {
        return Player.Find(name).GetComponent<T>();
    }
}
