using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

// A1-A3, A5-A9, A15, B4: the multiplayer menu of the lobby scene and multiBattleBegin's menu in the sandbox.
public class MenuTests
{
    static bool Shown(string name)
    {
        return Player.Find(name).activeInHierarchy;
    }

    // The message ids the server of this process handles.
    static short[] ServerHandlers()
    {
        IDictionary handlers = (IDictionary)typeof(NetworkServer).GetField("handlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return handlers.Keys.Cast<short>().OrderBy(id => id).ToArray();
    }

    [Fact]
    public void HostStartsADedicatedLobbyServer()
    {
        World w = new World("multiplayerLobby");
        // Hosting privately skips the server list and hosts at once.
        string shown = w.Do("click Public_Host", "click Host");
        Assert.Contains("Connecting Label: Connecting.", shown);
        Assert.True(Shown("Connecting"));
        w.Do("wait 0.5");
        Assert.True(NetworkServer.active);
        Assert.False(NetworkClient.active);
        Assert.Equal(64, NetworkManager.singleton.maxConnections);
        Assert.Equal(new short[] { 101, 102, 103, 104, 106, 107, 108, 110 }, ServerHandlers());
        Assert.Equal(0, PlayerPrefs.GetInt("public host", 1));
        Assert.True(Shown("Disconnect") && Shown("Start Match") && Shown("Lobby"));
        Assert.False(Shown("Host") || Shown("Connecting") || Shown("Servers") || Shown("Ready Up"));
    }

    [Fact]
    public void SandboxMenuHostsToo()
    {
        World w = new World("sandbox");
        w.Do("click Host", "wait 0.5");
        Assert.True(NetworkServer.active);
        Assert.Equal(64, NetworkManager.singleton.maxConnections);
        Assert.Equal(new short[] { 101, 102, 106, 107 }, ServerHandlers());
        Assert.False(Shown("Host") || Shown("IP Field") || Shown("Sandbox Menus") || Shown("To Hangar") || Shown("Connecting"));
    }

    [Fact]
    public void JoinConnectsAndRemembersTheAddress()
    {
        World w = new World("multiplayerLobby");
        // The server runs in this process, the only place a client reaches.
        NetworkManager.singleton.StartServer();
        w.Do("type IP_Field 127.0.0.1", "click Join", "wait 0.5");
        Assert.True(NetworkManager.singleton.IsClientConnected());
        Assert.False(Shown("Main Menu") || Shown("Connecting"));
        // With the server in this process the menu offers Start Match where a remote server's client gets Ready Up.
        Assert.True(Shown("Disconnect") && Shown("Lobby") && Shown("Start Match"));
        // The next start shows the address again.
        new Player(w.log).Start("multiplayerLobby");
        Assert.Equal("127.0.0.1", World.Find<InputField>("IP Field").text);
    }

    [Fact]
    public void JoinWithNoServerGivesUpAfterTenSeconds()
    {
        World w = new World("multiplayerLobby");
        string shown = w.Do("click Settings_Tab", "type IP_Field 10.1.2.3", "click Join", "wait 0.5", "wait 0.5");
        Assert.Contains("Connecting Label: Connecting..\n", shown);
        Assert.Contains("Connecting Label: Connecting...\n", shown);
        shown = w.Do("wait 9.5");
        Assert.Contains("Chat Text: <color=#ff0000><i>Could not connect to server: may be offline or on an unconfigured network</i></color>", shown);
        Assert.True(Shown("Servers") && Shown("Join"));
        Assert.False(Shown("Settings") || Shown("Connecting") || NetworkClient.active);
    }

    [Fact]
    public void PlayAloneHostsForOne()
    {
        World w = new World("multiplayerLobby");
        w.Do("click Play_Solo", "wait 0.5");
        Assert.True(NetworkServer.localClientActive);
        Assert.Equal(1, NetworkManager.singleton.maxConnections);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible || Shown("Main Menu"));
    }

    [Fact]
    public void DisconnectReloadsTheLobby()
    {
        World w = LobbyTests.Server();
        DMManager before = DMManager.mainMenu;
        Assert.Contains("unloading scene", w.Do("click Disconnect", "frames 1"));
        Assert.False(NetworkServer.active || NetworkManager.singleton.isNetworkActive);
        Assert.NotSame(before, DMManager.mainMenu);
        Assert.True(Shown("Host") && Shown("Servers"));
    }

    [Fact]
    public void RejectionStopsTheClient()
    {
        // A6: a client of another version is told why and stopped.
        using Start server = LobbyTests.ServerStart();
        World w = new World("multiplayerLobby");
        World.Find<DMTeamManager>("Team Manager").version = "0.9";
        w.Do("type IP_Field 127.0.0.1", "click Join");
        World.Until(() => w.log.ToString().Contains("rejected\ndisconnected due to mismatched version"), w, server);
        Assert.False(NetworkClient.active);
    }

    [Fact]
    public void LaunchThenRefreshAfterTheMatch()
    {
        World w = LobbyTests.Server();
        // A7, private: the server changes to the play scene and the menu goes.
        w.Do("click Start_Match", "frames 1");
        Assert.Equal("deathmatch", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.False(DMManager.mainMenu.gameObject.activeSelf);
        // A8: a match ended with no winner; 5 s later the lobby is reloaded and hosts again.
        w.Do("call Team_Manager DMTeamManager endDeathmatch -2", "wait 4.5");
        Assert.Equal("deathmatch", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        w.Do("wait 1");
        Assert.True(hostReset.reHost);
        // The flag outlives the world, as a static of the game does; later starts in this process begin without it.
        hostReset.reHost = false;
        Assert.Equal("multiplayerLobby", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(NetworkServer.active && Shown("Start Match"));
    }

    [Fact]
    public void PingAndVisibilityRelays()
    {
        World w = new World("multiplayerLobby");
        w.Do("click Play_Solo", "wait 0.5");
        NetworkClient remote = new NetworkClient();
        remote.Connect("any", 7777);
        // A remote player's body (its scripts asleep), the object its commands arrive on.
        GameObject p = new GameObject("Remote Player");
        p.SetActive(false);
        p.AddComponent<NetworkIdentity>();
        commands cmds = p.AddComponent<commands>();
        GameObject skeleton = new GameObject("Skeleton");
        p.AddComponent<playercontrol>().skeleton = skeleton;
        NetworkServer.AddPlayerForConnection(remote.connection, p, 1);

        // A ping that left the client 50 ms ago.
        MatchTests.Cmd(cmds, "CmdPing", Time.fixedTime - 0.05f);
        Assert.Equal(50f, float.Parse(w.Do("frames 1").Split('\n')[0]), 2);

        MatchTests.Cmd(cmds, "CmdToggleVisibility", false);
        w.Do("frames 1");
        Assert.False(skeleton.activeSelf);
        Assert.Contains(remote.rpcs, r => r.Key == "RpcToggleVisibility" && (bool)r.Value[0] == false);
        // On the server the call itself is skipped.
        cmds.toggleVisibility(true);
        Assert.False(skeleton.activeSelf);
    }

    [Fact]
    public void ServerNameIsSavedAndReadBack()
    {
        World w = new World("multiplayerLobby");
        string file = Path.Combine(Application.persistentDataPath, "ServerSettings.txt");
        Assert.Equal("New Airmen Server", JsonUtility.FromJson<ServerInfo>(File.ReadAllText(file)).name);
        Assert.Equal("New Airmen Server", DMTeamManager.DMTM.serverInfo.name);
        w.Do("type Server_Name Sky Pirates");
        Assert.Equal("Sky Pirates", PlayerPrefs.GetString("servName"));
        new Player(w.log).Start("multiplayerLobby");
        Assert.Equal("Sky Pirates", World.Find<InputField>("Server Name").text);
        Assert.Equal("Sky Pirates", DMTeamManager.DMTM.serverInfo.name);
    }
}
