using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// B1-B3 (with A7 and A8 on a public server): the server list between three starts of the game on this machine;
// then the list rules the browser rests on.
public class BrowserTests
{
    [Fact]
    public void PublicServerIsListedBrowsedAndRelisted()
    {
        using Start list = new Start("listhost");
        World.Until(() => list.Output.Contains("scene: listhost"), null);
        using Start server = new Start("multiplayerLobby", "--listhost", "127.0.0.1");
        // The server's own look at the list comes in before its player hosts.
        int frames = 0;
        World.Until(() => server.Output.Contains("scene: multiplayerLobby") && ++frames > 10, null, list, server);
        // B3: the public server registers "<name>/<version>" with the list host (B2), then hosts.
        server.Do("click Host");
        World.Until(() => list.Output.Contains("Server Names: New Airmen Server/1.0") && server.Output.Contains("Start Match: shown"), null, list, server);

        // B1: a browsing client gets the list; the server's button joins it through the menu.
        World w = new World("multiplayerLobby");
        World.Until(() => Player.Find("Server List").transform.childCount == 1, w, list);
        w.Do("click New Airmen Server/1.0");
        Assert.Equal("127.0.0.1", PlayerPrefs.GetString("lastIP"));
        Assert.True(Player.Find("Connecting").activeSelf);

        // A7, public: the server is re-listed "(In Game)", then changes to the play scene; 45 s on StartAnyway fires.
        server.Do("click Start_Match");
        World.Until(() => server.Output.Contains("scene: deathmatch"), null, list, server);
        Assert.Contains("New Airmen Server (In Game)/1.0", list.Output);
        server.Do("wait 45");
        server.Do("show Team_Manager");
        World.Until(() => server.Output.Contains("skipAnyway=True"), null);

        // A8: after the match the reloaded lobby registers again, as public as before.
        int mark = server.Output.Length;
        server.Do("call Team_Manager DMTeamManager endDeathmatch -2");
        World.Until(() => list.Output.Contains("(In Game)/1.0\nNew Airmen Server/1.0\n") && server.Output.Substring(mark).Contains("Start Match: shown"), null, list, server);
    }

    static void Receive(ServerBrowser sb, string method, object payload)
    {
        byte[] buffer = new byte[1024];
        new BinaryFormatter().Serialize(new MemoryStream(buffer, 0, 1023), payload);
        typeof(ServerBrowser).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sb, new object[] { buffer });
    }

    // What the list host sends a browser: the payload, and its kind (0 the size, 1 a chunk) in the last byte.
    static void Send(int host, int connection, object payload, byte kind)
    {
        byte[] buffer = new byte[1024];
        new BinaryFormatter().Serialize(new MemoryStream(buffer, 0, 1023), payload);
        buffer[1023] = kind;
        NetworkTransport.Send(host, connection, 0, buffer, buffer.Length, out _);
    }

    [Fact]
    public void ListIsKeptAndSentInChunksOfKnownTypes()
    {
        // A known address is refreshed in place; a full list grows by ten.
        ServerBrowser.AllServers list = new ServerBrowser.AllServers(10);
        list.Add("10.0.0.1", "A/1.0");
        list.timers[0] = 100;
        list.Add("10.0.0.1", "A (In Game)/1.0");
        Assert.Equal("A (In Game)/1.0", list.names[0]);
        Assert.Equal(0, list.timers[0]);
        for (int i = 2; i <= 11; i++)
            list.Add("10.0.0." + i, "S" + i + "/1.0");
        Assert.Equal(20, list.len);
        Assert.Equal("10.0.0.11", list.IPs[10]);

        // A browser takes the size, then the list host's chunks of ten, and redraws once all have come.
        World w = new World("multiplayerLobby");
        ServerBrowser sb = World.Find<ServerBrowser>("Server Browser");
        Receive(sb, "ReceiveServerListSize", list.len);
        Receive(sb, "ReceiveServerData", list.GetSubset(0, 10));
        Assert.Equal(0, Player.Find("Server List").transform.childCount);
        Receive(sb, "ReceiveServerData", list.GetSubset(10, 10));
        w.Do("frames 1");
        Assert.Equal(list.names, sb.servers.names);
        Assert.Equal(11, Player.Find("Server List").transform.childCount);

        // Any other type in the data is refused.
        Exception e = Assert.Throws<TargetInvocationException>(() => Receive(sb, "ReceiveServerListSize", new ArrayList()));
        Assert.IsType<SerializationException>(e.InnerException);

        // A list host that drops the browser before the list has come: the refresh 30 s on asks again, and gets it.
        int listHost = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 10), 8888);
        w.Do("click Refresh", "frames 2");
        NetworkTransport.Disconnect(listHost, 1, out _);
        w.Do("frames 2", "wait 31");
        Send(listHost, 2, 1, 0);
        Send(listHost, 2, list.GetSubset(0, 1), 1);
        w.Do("frames 3");
        Assert.Equal(new[] { "A (In Game)/1.0" }, sb.servers.names);
    }
}
