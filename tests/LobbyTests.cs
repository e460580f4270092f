using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MatchTests;

// C1-C13: the lobby of multiplayerLobby on its dedicated server, where other clients of this process stand for the
// players, and in a client's world handed what the server sends.
public class LobbyTests
{
    static DMTeamManager Team { get { return DMTeamManager.DMTM; } }

    internal static string Text(string name)
    {
        return World.Find<Text>(name).text;
    }

    static float Bar()
    {
        return Player.Find("Mass Balance").GetComponent<RectTransform>().sizeDelta.x;
    }

    // A ship of that many parts of one catalogue part (0 is a hull of mass 10).
    static saveData2 Ship(int parts, int id = 0)
    {
        saveData2 s = new saveData2(parts);
        for (int i = 0; i < parts; i++)
            s.objID[i] = id;
        return s;
    }

    static float Mass(int aiShip)
    {
        return AirshipGenerator.TextToSave(Scenes.AiShips()[aiShip].bytes).objID.Sum(id => buildPrefabs.bpf.prefabs[id].GetComponent<cubeProps>().mass);
    }

    // The lobby hosted privately: a dedicated server.
    internal static World Server()
    {
        World w = new World("multiplayerLobby");
        w.Do("click Public_Host", "click Host", "wait 0.5");
        return w;
    }

    // A remote player joins; its lobby player's Start sends its name and the ship it brought.
    internal static lobbyPlayerManager Join(string alias, saveData2 ship, out NetworkClient c)
    {
        c = new NetworkClient();
        c.Connect("any", 7777);
        lobbyPlayerManager pm = c.connection.playerControllers[0].gameObject.GetComponent<lobbyPlayerManager>();
        Cmd(pm, "CmdSetAlias", alias);
        Cmd(pm, "CmdSetShip", ship);
        return pm;
    }

    static lobbyPlayerManager Join(string alias, saveData2 ship = null)
    {
        return Join(alias, ship, out _);
    }

    // A client's world: joined at an address no server answers, so what its server sends is the test's to hand it
    // (within the 10 s the menu waits), with the Ready button the menu shows once connected.
    internal static World Client(bool fromHangar = false)
    {
        World w = new World(fromHangar ? "hangar" : "multiplayerLobby");
        if (fromHangar)
            w.Do("click Load_Ship", "load multiplayerLobby");
        w.Do("type IP_Field 10.0.0.1", "click Join");
        DMManager.mainMenu.readyUpButton.SetActive(true);
        return w;
    }

    // A lobby player the server spawned in this client world.
    internal static lobbyPlayerManager Spawn(string alias, uint netId, bool local = false)
    {
        GameObject g = Object.Instantiate(((NetworkLobbyManager)NetworkManager.singleton).lobbyPlayerPrefab.gameObject);
        g.GetComponent<lobbyPlayerManager>().alias = alias;
        ClientScene.SpawnAsServer(g, netId, local);
        return g.GetComponent<lobbyPlayerManager>();
    }

    // The server's message 104 about one seat; no player means an AI captain with built-in ship aiShip.
    static void Seat(lobbyPlayerManager p, int team, int cap, int crew, saveData2 ship = null, bool locked = false, int aiShip = 0)
    {
        NetworkManager.singleton.client.Deliver(104, new DMTeamManager.returnLobbyState
        {
            player = p == null ? null : p.gameObject, teamNum = team, captainNum = cap, crewNum = crew, crewLocked = locked,
            ship = ship ?? new saveData2(), isAI = p == null, aiShip = aiShip
        });
    }

    static GameObject AiBadge(int n = 0)
    {
        return GameObject.FindGameObjectsWithTag("ai")[n].GetComponent<AILobbyPlayer>().pb.gameObject;
    }

    static void RightClick(GameObject target)
    {
        EventSystem.PointerDown(target, PointerEventData.InputButton.Right);
    }

    [Fact]
    public void JoiningClientGetsTheLobbyState()
    {
        World w = Server();
        lobbyPlayerManager ann = Join("Ann", Ship(150));
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 1);
        Cmd(ann, "CmdSendLockRequest", true);
        w.Do("click Add_AI_Team_2");
        Join("Bob", null, out NetworkClient bob);
        bob.Send(103, new DMTeamManager.requestLobbyState { version = "1.0" });
        w.Do("wait 1");
        // The seat count, then Ann's seat, then the AI's; nothing about Bob himself.
        Assert.Equal(new short[] { 108, 104, 104 }, bob.received.Select(m => m.msgType).ToArray());
        string[] mass = { Text("Team 1 Mass"), Text("Team 2 Mass") };
        float bar = Bar();
        uint annId = ann.netId.Value;
        // A client of another version is sent away.
        Join("Cid", null, out NetworkClient cid);
        cid.Send(103, new DMTeamManager.requestLobbyState { version = "0.9" });
        Assert.False(cid.isConnected);

        Client();
        Spawn("Ann", annId);
        NetworkManager.singleton.client.Deliver(108, bob.received[0].ReadMessage<DMTeamManager.LobbySize>());
        foreach (NetworkMessage m in bob.received.Skip(1))
            NetworkManager.singleton.client.Deliver(104, m.ReadMessage<DMTeamManager.returnLobbyState>());
        Assert.Equal("Ann", Text("Captain 1-2 Label"));
        Assert.Equal("AI Captain", Text("Captain 2-1 Label"));
        Assert.True(Team.isCrewLocked[0][1]);
        Assert.Equal(mass, new[] { Text("Team 1 Mass"), Text("Team 2 Mass") });
        Assert.Equal(bar, Bar());
    }

    [Fact]
    public void ShipsPerTeamShowsTheTeamsAndEmptiesTheSeats()
    {
        World w = Server();
        w.Do("click Captain_Team_1", "type Ships_Per_Team 2");
        Assert.True(Player.Find("Seat 1-2").activeInHierarchy && Player.Find("Seat 2-2").activeInHierarchy);
        Assert.False(Player.Find("Seat 1-3").activeInHierarchy || Player.Find("Seat 2-4").activeInHierarchy);
        Assert.All(Team.teamCaptains, seats => Assert.Equal(new GameObject[2], seats));
        Assert.Equal(2, PlayerPrefs.GetInt("shipsPerTeam"));
        w.Do("type Ships_Per_Team 9");
        Assert.Equal("4", World.Find<InputField>("Ships Per Team").text);
        Assert.True(Player.Find("Seat 2-4").activeInHierarchy);
    }

    [Fact]
    public void CaptainTakesASeatWithAValidShip()
    {
        World w = Server();
        lobbyPlayerManager ann = Join("Ann", Ship(150), out NetworkClient c);
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 1);
        Assert.Equal("Ann", Text("Captain 1-2 Label"));
        Assert.Equal(new[] { 0, 1, -1 }, new[] { ann.playerTeamNum, ann.playerCaptainNum, ann.playerCrewNum });
        Assert.Equal("2K", Text("Team 1 Mass"));
        Assert.Equal(128.3f, Bar(), 3);
        Assert.Contains(c.rpcs, r => r.Key == "RpcPropogateCaptainPosition");
        // Over 1000 parts, an unknown part, no mass: refused.
        foreach (saveData2 ship in new[] { Ship(1001), Ship(3, 99), Ship(0) })
        {
            lobbyPlayerManager bob = Join("Bob", ship);
            Cmd(bob, "CmdSendSmartCaptainRequest", 0);
            Assert.Equal(-1, bob.playerTeamNum);
        }
        Assert.Equal("No Captain", Text("Captain 1-1 Label"));
        Assert.Equal(1500f, Team.tMass[0]);

        // A client changes seats at most once a second.
        World cw = Client();
        Spawn("Me", 9, true);
        Assert.Contains("You cannot change positions so rapidly", cw.Do("wait 1.1", "click Captain_Team_1", "click Captain_Team_2"));
    }

    [Fact]
    public void CrewJoinsACaptainUpToFour()
    {
        World w = Server();
        lobbyPlayerManager ann = Join("Ann", Ship(150));
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 1);
        lobbyPlayerManager[] crew = new[] { "Bob", "Cid", "Dan", "Eve", "Fay" }.Select(n => Join(n)).ToArray();
        foreach (lobbyPlayerManager p in crew)
            Cmd(p, "CmdSendCrewRequest", 0, 1);
        Assert.Equal("4 / 4", Text("Crew 1-2 Label"));
        Assert.Equal(new[] { 0, 1, 1 }, new[] { crew[0].playerTeamNum, crew[0].playerCaptainNum, crew[0].playerCrewNum });
        Assert.Equal(-1, crew[4].playerTeamNum);

        // A client is told when a crew is private.
        World cw = Client();
        Seat(Spawn("Ann", 2), 0, 1, -1, Ship(150), true);
        Spawn("Me", 9, true);
        Assert.Contains("This crew is private", cw.Do("wait 1.1", "click Crew_1-2"));
    }

    [Fact]
    public void CaptainLocksAndUnlocksTheCrew()
    {
        World w = Server();
        lobbyPlayerManager ann = Join("Ann", Ship(150), out NetworkClient c), bob = Join("Bob");
        // Only the seated captain may lock.
        Cmd(bob, "CmdSendLockRequest", true);
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 1);
        Assert.False(Team.isCrewLocked[0][1]);
        Cmd(ann, "CmdSendLockRequest", true);
        Assert.True(Team.isCrewLocked[0][1]);
        Assert.Contains(c.rpcs, r => r.Key == "RpcLockSlot" && (bool)r.Value[2]);
        Cmd(bob, "CmdSendCrewRequest", 0, 1);
        Assert.Equal("0 / 4", Text("Crew 1-2 Label"));
        Cmd(ann, "CmdSendLockRequest", false);
        Cmd(bob, "CmdSendCrewRequest", 0, 1);
        Assert.Equal("1 / 4", Text("Crew 1-2 Label"));

        // A client's lock toggle asks at most once a second; too soon it flips back.
        World cw = Client();
        Seat(Spawn("Me", 9, true), 0, 0, -1, Ship(150));
        string said = cw.Do("wait 1.1", "click Lock_Crew", "click Lock_Crew");
        Assert.Contains("You cannot change crew privacy so rapidly", said);
        Assert.True(World.Find<Toggle>("Lock Crew").isOn);
    }

    [Fact]
    public void SpectatingLeavesTheSeatWithItsCrew()
    {
        World w = Server();
        lobbyPlayerManager ann = Join("Ann", Ship(150)), bob = Join("Bob");
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 1);
        Cmd(bob, "CmdSendCrewRequest", 0, 1);
        Cmd(ann, "CmdSendLockRequest", true);
        Cmd(ann, "CmdSpectate");
        Assert.Equal("No Captain", Text("Captain 1-2 Label"));
        Assert.Equal("0 / 4", Text("Crew 1-2 Label"));
        Assert.Equal("0K", Text("Team 1 Mass"));
        Assert.False(Team.isCrewLocked[0][1]);
        Assert.All(new[] { ann, bob }, p => Assert.Equal(new[] { -1, -1, -1 }, new[] { p.playerTeamNum, p.playerCaptainNum, p.playerCrewNum }));
    }

    [Fact]
    public void HostAddsAiCaptainsUpToMaxAI()
    {
        World w = Server();
        Assert.Contains("Name Tag: AI: Dune", w.Do("click Captain_Team_1", "frames 1"));
        Assert.Equal("AI Captain", Text("Captain 1-1 Label"));
        Assert.Equal(Mass(0), Team.tMass[0]);
        // A seat button's tens digit picks the seat and the ship: Undertow for team 2's second seat.
        Assert.Contains("Name Tag: AI: Undertow", w.Do("click Captain_2-2", "frames 1"));
        w.Do("click Add_AI_Team_2", "click Add_AI_Team_1", "click Add_AI_Team_2");
        Assert.Equal(4, GameObject.FindGameObjectsWithTag("ai").Length);
        Assert.Equal("No Captain", Text("Captain 2-3 Label"));
    }

    [Fact]
    public void AiOptionsChangeTheShip()
    {
        World w = Server();
        Join("Ann", null, out NetworkClient c);
        w.Do("click Captain_2-3", "frames 1");
        Assert.Equal(Mass(2), Team.tMass[1]);
        RightClick(AiBadge());
        // The menu's code is team * 10 + seat.
        Assert.Equal(12, World.Find<PopupMenu>("AI Options").id);
        Assert.Contains("Name Tag: AI: Short", w.Do("click Short"));
        Assert.Equal(Mass(3), Team.tMass[1]);
        Assert.Single(c.rpcs, r => r.Key == "RpcChangeAIShip");
        Assert.False(Player.Find("AI Options").activeSelf);
    }

    [Fact]
    public void AiOptionsRemoveTheAi()
    {
        World w = Server();
        w.Do("click Captain_2-3", "frames 1");
        RightClick(AiBadge());
        w.Do("click Remove_AI", "frames 2");
        Assert.Equal("No Captain", Text("Captain 2-3 Label"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("ai"));
        Assert.Equal(0, Player.Find("Player List").transform.childCount);
        Assert.Equal(0f, Team.tMass[1]);
    }

    [Fact]
    public void ReadyOnlyAfterAMinuteOfLobby()
    {
        World w = new World("multiplayerLobby");
        // A client for longer than the menu waits for an answer.
        NetworkManager.singleton.StartClient();
        DMManager.mainMenu.readyUpButton.SetActive(true);
        Spawn("Me", 9, true);
        w.Do("wait 29.5", "click Ready_Up");
        Assert.Equal("Ready Up", Text("Ready Label"));
        Assert.Equal("4:30", Text("Lobby Timer"));
        w.Do("wait 31", "click Ready_Up");
        Assert.Equal("Unready", Text("Ready Label"));
        Assert.Equal(Color.green, World.Find<Button>("Ready Up").targetGraphic.color);
    }

    [Fact]
    public void EveryoneReadyLaunchesTheMatch()
    {
        World w = Server();
        lobbyPlayerManager ann = Join("Ann"), bob = Join("Bob");
        // What their ready messages do on the server.
        ann.GetComponent<NetworkLobbyPlayer>().SendReadyToBeginMessage();
        w.Do("frames 2");
        Assert.Equal("multiplayerLobby", SceneManager.GetActiveScene().name);
        bob.GetComponent<NetworkLobbyPlayer>().SendReadyToBeginMessage();
        w.Do("frames 2");
        Assert.Equal("deathmatch", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LobbyClockLaunchesOnlyWithACaptainOnEachTeam()
    {
        World w = Server();
        lobbyPlayerManager ann = Join("Ann", Ship(150), out NetworkClient c), bob = Join("Bob", Ship(150));
        Cmd(ann, "CmdSendSmartCaptainRequest", 0);
        w.Do("wait 299");
        Assert.Equal("0:00", Text("Lobby Timer"));
        Assert.DoesNotContain(c.rpcs, r => r.Key == "RpcEndDeathmatchForPlayers");
        w.Do("wait 1");
        Assert.Contains(c.rpcs, r => r.Key == "RpcEndDeathmatchForPlayers" && (int)r.Value[0] == -2);
        w.Do("wait 5");
        hostReset.reHost = false;

        w = Server();
        ann = Join("Ann", Ship(150));
        bob = Join("Bob", Ship(150));
        Cmd(ann, "CmdSendSmartCaptainRequest", 0);
        Cmd(bob, "CmdSendSmartCaptainRequest", 1);
        w.Do("wait 300", "frames 1");
        Assert.Equal("deathmatch", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PlayerListOrdersAndColoursTheBadges()
    {
        World w = Client();
        lobbyPlayerManager cid = Spawn("Cid", 4), ann = Spawn("Ann", 2), bob = Spawn("Bob", 3), me = Spawn("Me", 9, true);
        Seat(ann, 0, 1, -1, Ship(150));
        Seat(bob, 0, 1, 1);
        Seat(null, 1, 0, 0);
        w.Do("frames 2");
        Transform list = Player.Find("Player List").transform;
        string[] order = Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<PlayerBlock>().nameTag.text).ToArray();
        Assert.Equal(new[] { "Ann", "Bob", "AI: Dune", "Cid", "Me" }, order);
        Color[] colours = Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<PlayerBlock>().nameTagBackground.color).ToArray();
        Assert.Equal(new[] { new Color(0, 0.2f, 1), new Color(0, 0.2f, 1), new Color(1, 0, 0), Color.white, Color.white }, colours);
        Assert.Equal(1, bob.pb.md);
        Assert.Equal(Color.red, ann.pb.isYouFlag.color);
        Assert.Equal(Color.green, AiBadge().GetComponent<PlayerBlock>().isYouFlag.color);
        Assert.Equal(new Color(1, 0.84f, 0), me.pb.isYouFlag.color);
    }

    [Fact]
    public void BackgroundShowsTheShipTurningAndZooming()
    {
        World w = Client(true);
        Transform location = Player.Find("Ship Location").transform;
        Transform own = location.GetChild(0);
        Assert.Equal(localPlayer.localBottle.shipFile.objID.Length, own.childCount);
        float turned = location.eulerAngles.y;
        w.Do("wait 1");
        Assert.Equal(turned + 20f, location.eulerAngles.y, 1);
        // One frame of spin with the button down, then one more with the mouse moved.
        w.Do("button lmb down", "mouse 5 0");
        Assert.Equal(turned + 20f + 0.8f - 2f, location.eulerAngles.y, 1);
        w.Do("mouse 0 0 1000");
        Assert.Equal(1f, Camera.main.orthographicSize);
        w.Do("mouse 0 0 -5000");
        Assert.Equal(50f, Camera.main.orthographicSize);

        // Seated as captain, the captain's ship (as the server stored it) takes the place of the own one.
        lobbyPlayerManager me = Spawn("Me", 9, true);
        w.Do("frames 1");
        saveData2 ship = Short;
        Rpc(Team, "RpcPropogateCaptainPosition", me.gameObject, 0, 0, false, ship);
        w.Do("frames 1");
        Assert.False(own.gameObject.activeSelf);
        Assert.Equal(ship.objID.Length, location.GetChild(1).childCount);
    }

    [Fact]
    public void RightClickOpensTheSeatsMenuAtTheCursor()
    {
        World w = Client();
        lobbyPlayerManager me = Spawn("Me", 9, true), bob = Spawn("Bob", 3), cid = Spawn("Cid", 4);
        Seat(me, 0, 0, -1, Ship(150));
        Seat(bob, 0, 0, 1);
        Seat(null, 1, 2, 0, aiShip: 2);
        w.Do("frames 2", "mousepos 300 200", "press Crew_1-1 right");
        PopupMenu seat = World.Find<PopupMenu>("Seat Options");
        Assert.True(seat.gameObject.activeSelf);
        Assert.Equal(new Vector3(301, 199, 0), seat.transform.position);
        Assert.Equal(1, seat.id);
        // In the top half the AI menu opens 130 lower.
        w.Do("mousepos 300 900");
        RightClick(AiBadge());
        Assert.Equal(new Vector3(301, 770, 0), Player.Find("AI Options").transform.position);
        Assert.Equal(12, World.Find<PopupMenu>("AI Options").id);
        // The own crew's member can be kicked, anyone else invited; a left click does nothing.
        RightClick(bob.pb.gameObject);
        Assert.Same(bob, World.Find<PopupMenu>("Kick Options").target);
        Assert.False(Player.Find("Invite Options").activeSelf);
        EventSystem.PointerDown(cid.pb.gameObject, PointerEventData.InputButton.Left);
        Assert.False(Player.Find("Invite Options").activeSelf);
        RightClick(cid.pb.gameObject);
        Assert.Same(cid, World.Find<PopupMenu>("Invite Options").target);
        Assert.True(UIAudiomanager.UIAM.mouseover.isPlaying);
    }

    [Fact]
    public void TeamMassIsKeptWithoutDoubleCounting()
    {
        World w = Server();
        lobbyPlayerManager ann = Join("Ann", Ship(150));
        w.Do("click Captain_Team_1");
        // Ann takes the AI's seat: its ship's mass goes, hers comes; moving seats or teams moves it.
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 0);
        Assert.Equal(1500f, Team.tMass[0]);
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 2);
        Assert.Equal(1500f, Team.tMass[0]);
        Cmd(ann, "CmdSendSmartCaptainRequest", 1);
        Assert.Equal(new[] { 0f, 1500f }, Team.tMass);
    }
}
