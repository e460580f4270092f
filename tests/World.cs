// Boots the start's world for a test: fresh folders, the lobby's play mode (deathmatch unless given), the build
// scenes, the given scene, and the player's console; and starts of the game in processes of their own, run alongside
// it.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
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

    // Runs the starts (and this process's world) a tenth of a second at a time until done, for at most 60 s.
    public static void Until(Func<bool> done, World here, params Start[] starts)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 60, "timed out; the starts said:\n" + string.Join("\n--\n", Array.ConvertAll(starts, s => s.Output.Substring(Math.Max(0, s.Output.Length - 3000)))));
            foreach (Start s in starts)
                s.Do("wait 0.1");
            here?.Do("wait 0.1");
            Thread.Sleep(20);
        }
    }
}

// A start of the game in a process of its own, with its own folders (PlayerPrefs given as JSON), driven through its
// console.
public sealed class Start : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    readonly string dir;

    public Start(params string[] args) : this(args, null)
    {
    }

    public Start(string[] args, string prefs)
    {
        dir = Path.Combine(Path.GetTempPath(), "airships-tests", Guid.NewGuid().ToString("N"));
        if (prefs != null)
        {
            Directory.CreateDirectory(Path.Combine(dir, "Persistent"));
            File.WriteAllText(Path.Combine(dir, "Persistent", "PlayerPrefs.json"), prefs);
        }
        ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Play.dll"));
        foreach (string a in args)
            info.ArgumentList.Add(a);
        foreach (string a in new[] { "--data", Path.Combine(dir, "Data"), "--persistent", Path.Combine(dir, "Persistent") })
            info.ArgumentList.Add(a);
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void Do(params string[] lines)
    {
        foreach (string line in lines)
            process.StandardInput.WriteLine(line);
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        process.Dispose();
        Directory.Delete(dir, true);
    }
}
