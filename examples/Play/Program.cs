// The start: plays the part of the Unity player. Registers the build scenes, loads the one named on the command
// line and runs frames, reading the player's input from standard input one line at a time (see Player).
//   dotnet run --project examples/Play -- <scene> [--data DIR] [--persistent DIR] [--listhost ADDRESS] [--mode MODE]
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "0";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data")
                Settings.dataPath = args[++i];
            else if (args[i] == "--persistent")
                Settings.persistentDataPath = args[++i];
            else if (args[i] == "--listhost")
                Settings.listHost = args[++i];
            else if (args[i] == "--mode")
                Settings.mode = (GameModesData.GameModes)Enum.Parse(typeof(GameModesData.GameModes), args[++i]);
            else
                scene = args[i];
        }
        Player player = new Player(Console.Out);
        player.Start(scene);
        string line;
        while ((line = Console.ReadLine()) != null && player.Do(line))
        {
        }
        Host.Quit();
        return 0;
    }
}

// Settings of the start: the folders behind Application.dataPath and persistentDataPath, the address of the
// server-list host (this machine unless set) and the game mode of the lobby's play scene (deathmatch unless set).
public static class Settings
{
    public static string dataPath = "Data";
    public static string persistentDataPath = "PersistentData";
    public static string listHost = "127.0.0.1";
    public static GameModesData.GameModes mode = GameModesData.GameModes.dm;
}
