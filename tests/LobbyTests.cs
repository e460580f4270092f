using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MatchTests;

// C1-C13: the lobby of multiplayerLobby on its dedicated server, where other clients of this process stand for the
// players, and between starts, where a client (this process's world) asks a server start for seats.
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

    // The lobby played alone: a host, whose own client runs each RPC the server sends.
    static World Solo()
    {
        World w = new World("multiplayerLobby");
        w.Do("click Play_Solo", "wait 0.5");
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

    // The lobby hosted privately by a start of its own, which then runs lines.
    internal static Start ServerStart(params string[] lines)
    {
        // The world an earlier test left in this process lets go of the server's port.
        Host.Reset();
        Start s = new Start("multiplayerLobby");
        s.Do("click Public_Host", "click Host");
        World.Until(() => s.Output.Contains("Start Match: shown"), null, s);
        s.Do(lines);
        return s;
    }

    // A player's start, named alias, with its first saved ship from the hangar, joined to the server start.
    internal static Start PlayerStart(string alias, Start server)
    {
        Start s = new Start(new[] { "hangar" }, "{\"alias\": \"" + alias + "\", \"sensitvity\": 100}");
        s.Do("click Load_Ship", "load multiplayerLobby", "type IP_Field 127.0.0.1", "click Join");
        World.Until(() => s.Output.Contains("Name Tag: " + alias), null, server, s);
        return s;
    }

    // This world as the player "Me" (mouse look on), with that saved ship (in name order) from the hangar, joined to
    // the server start.
    internal static World Joined(Start server, int ship, params Start[] others)
    {
        World w = new World("hangar");
        PlayerPrefs.SetString("alias", "Me");
        PlayerPrefs.SetFloat("sensitvity", 100);
        w.Do("select Ship_Names " + ship, "click Load_Ship", "load multiplayerLobby", "type IP_Field 127.0.0.1", "click Join");
        World.Until(() => lobbyPlayerManager.localLobbyPlayer != null && lobbyPlayerManager.localLobbyPM.alias == "Me", w, others.Append(server).ToArray());
        return w;
    }

    static GameObject AiBadge(int n = 0)
    {
        return GameObject.FindGameObjectsWithTag("ai")[n].GetComponent<AILobbyPlayer>().pb.gameObject;
    }

    // The badges of the Player List, in its order.
    static PlayerBlock[] Badges()
    {
        Transform list = Player.Find("Player List").transform;
        return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<PlayerBlock>()).ToArray();
    }

    static void RightClick(GameObject target)
    {
        EventSystem.PointerDown(target, PointerEventData.InputButton.Right);
    }

    [Fact]
    public void AClientStartGetsTheLobbyAndAsksForSeats()
    {
        using Start server = ServerStart("click Add_AI_Team_2");
        using Start ann = PlayerStart("Ann", server);
        // Ann's start locks only once it knows her as captain; shown after the lock, which is then on its way to the
        // server, ahead of this client.
        ann.Do("wait 1.1", "click Captain_Team_1");
        World.Until(() => ann.Output.Contains("Captain 1-1 Label: Ann"), null, server, ann);
        ann.Do("wait 1.1", "click Lock_Crew", "show Lock_Crew");
        World.Until(() => ann.Output.Contains("Lock Crew at"), null, server, ann);
        // C1: the seats taken before this client came, Ann's crew locked, her ship in her team's mass.
        World w = Joined(server, 0, ann);
        World.Until(() => Text("Captain 1-1 Label") == "Ann" && Text("Captain 2-1 Label") == "AI Captain", w, server, ann);
        Assert.True(Team.isCrewLocked[0][0]);
        Assert.Equal(Mass(0), Team.tMass[0]);
        // C5: a private crew takes nobody. C4: a crew seat whose captain seat is empty has no ship to preview.
        Assert.Contains("This crew is private", w.Do("wait 1.1", "click Crew_1-1"));
        w.Do("wait 1.1", "click Crew_2-2");
        World.Until(() => Text("Crew 2-2 Label") == "1 / 4", w, server, ann);
        Transform location = Player.Find("Ship Location").transform;
        Assert.False(location.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0, location.GetChild(1).childCount);
        // C3: the next captain seat, as the server and Ann see it; at most one change a second.
        Assert.Contains("You cannot change positions so rapidly", w.Do("wait 1.1", "click Captain_Team_1", "click Captain_Team_2"));
        World.Until(() => Text("Captain 1-2 Label") == "Me" && ann.Output.Contains("Captain 1-2 Label: Me"), w, server, ann);
        Assert.Contains("You cannot change crew privacy so rapidly", w.Do("wait 1.1", "click Lock_Crew", "click Lock_Crew"));
        // C6: leaving the seat empties it everywhere.
        w.Do("wait 1.1", "click Spectate");
        World.Until(() => Text("Captain 1-2 Label") == "No Captain" && server.Output.Contains("Captain 1-2 Label: No Captain"), w, server, ann);
        // C4: once Ann opens her crew, this client joins it.
        ann.Do("click Lock_Crew");
        World.Until(() => !Team.isCrewLocked[0][0], w, server, ann);
        w.Do("wait 1.1", "click Crew_1-1");
        World.Until(() => Text("Crew 1-1 Label") == "1 / 4" && ann.Output.Contains("Crew 1-1 Label: 1 / 4"), w, server, ann);
        // C12: a start that came to the lobby with no ship of its own has no preview to build for its seat.
        using Start cid = new Start("multiplayerLobby");
        cid.Do("type IP_Field 127.0.0.1", "click Join");
        World.Until(() => cid.Output.Contains("Captain 2-1 Label: AI Captain"), w, server, ann, cid);
        cid.Do("wait 1.1", "click Crew_2-1");
        World.Until(() => cid.Output.Contains("Crew 2-1 Label: 1 / 4"), w, server, ann, cid);
        Assert.DoesNotContain("Exception", cid.Output);
    }

    [Fact]
    public void AClientGetsEachAiCaptainOnce()
    {
        // C1: the AIs seated before this client came (a seat's number picks the ship, Add AI the next seat's).
        using Start server = ServerStart("type Ships_Per_Team 3", "click Captain_1-1", "click Captain_2-2", "click Add_AI_Team_1");
        World.Until(() => server.Output.Contains("Captain 1-2 Label: AI Captain"), null, server);
        World w = Joined(server, 2);
        World.Until(() => Text("Captain 1-2 Label") == "AI Captain" && Text("Captain 2-2 Label") == "AI Captain", w, server);
        Assert.Equal(Mass(0) + Mass(1), Team.tMass[0], 1);
        Assert.Equal(Mass(1), Team.tMass[1], 1);
        // C7: one seated while it is here.
        server.Do("click Captain_2-1");
        World.Until(() => Text("Captain 2-1 Label") == "AI Captain", w, server);
        w.Do("wait 0.5");
        Assert.Equal(new[] { "AI: Dune", "AI: Undertow", "AI: Dune", "AI: Undertow", "Me" }, Badges().Select(b => b.nameTag.text));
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

        // On a host the seats stay as the server gave them, and each seat left is told once.
        w = Solo();
        ann = Join("Ann", Ship(150), out NetworkClient c);
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 1);
        lobbyPlayerManager bob = Join("Bob");
        Cmd(bob, "CmdSendCrewRequest", 0, 1);
        w.Do("frames 3");
        Assert.Equal(new[] { "Ann", "1 / 4" }, new[] { Text("Captain 1-2 Label"), Text("Crew 1-2 Label") });
        Assert.Equal(new[] { 0, 1, 1 }, new[] { bob.playerTeamNum, bob.playerCaptainNum, bob.playerCrewNum });
        Assert.Equal(2, c.rpcs.Count(r => r.Key == "RpcAbandonPost"));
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

        // On a host too, each AI is one object.
        w = Solo();
        w.Do("click Captain_Team_1", "frames 1", "click Captain_2-2", "frames 1", "click Add_AI_Team_2", "click Add_AI_Team_1", "frames 1");
        Assert.Equal(4, GameObject.FindGameObjectsWithTag("ai").Length);
        Assert.Equal(new[] { "AI Captain", "AI Captain" }, new[] { Text("Captain 2-1 Label"), Text("Captain 1-2 Label") });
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

        // On a host, whose own client runs the RPC, it is still sent once.
        w = Solo();
        Join("Ann", null, out c);
        w.Do("click Captain_2-3", "frames 1");
        RightClick(AiBadge());
        w.Do("click Short", "frames 3");
        Assert.Single(c.rpcs, r => r.Key == "RpcChangeAIShip");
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
    public void AClientShowsItsShipListsThePlayersAndOpensTheirMenus()
    {
        using Start server = ServerStart("click Add_AI_Team_2");
        using Start ann = PlayerStart("Ann", server), bob = PlayerStart("Bob", server);
        World w = Joined(server, 0, ann, bob);
        // C12: the own ship turns behind the lobby: one frame of spin with the button down, then one more with the
        // mouse moved; the wheel zooms.
        Transform location = Player.Find("Ship Location").transform;
        Transform own = location.GetChild(0);
        Assert.Equal(localPlayer.localBottle.shipFile.objID.Length, own.childCount);
        float turned = location.eulerAngles.y;
        w.Do("wait 1");
        Assert.Equal(turned + 20f, location.eulerAngles.y, 1);
        w.Do("button lmb down", "mouse 5 0");
        Assert.Equal(turned + 20f + 0.8f - 2f, location.eulerAngles.y, 1);
        w.Do("mouse 0 0 1000");
        Assert.Equal(1f, Camera.main.orthographicSize);
        w.Do("mouse 0 0 -5000");
        Assert.Equal(50f, Camera.main.orthographicSize);

        // This client captains blue's first seat with Bob in its crew; Ann captains the second.
        w.Do("wait 1.1", "click Captain_Team_1");
        World.Until(() => Text("Captain 1-1 Label") == "Me", w, server, ann, bob);
        bob.Do("wait 1.1", "click Crew_1-1");
        ann.Do("wait 1.1", "click Captain_Team_1");
        World.Until(() => Text("Crew 1-1 Label") == "1 / 4" && Text("Captain 1-2 Label") == "Ann", w, server, ann, bob);
        // The captain's ship, as the server stored it, takes the place of the own one.
        Assert.False(own.gameObject.activeSelf);
        Assert.Equal(localPlayer.localBottle.shipFile.objID.Length, location.GetChild(1).childCount);
        // C11: captains by seat with their crews, the AIs, then the others; seat colours; flags for this
        // player, the AI and who is not ready.
        PlayerBlock[] badges = Badges();
        Assert.Equal(new[] { "Me", "Bob", "Ann", "AI: Dune" }, badges.Select(b => b.nameTag.text));
        Assert.Equal(new[] { new Color(0, 0, 1), new Color(0, 0, 1), new Color(0, 0.2f, 1), new Color(1, 0, 0) }, badges.Select(b => b.nameTagBackground.color));
        Assert.Equal(1, badges[1].md);
        Assert.Equal(new[] { new Color(1, 0.84f, 0), Color.red, Color.red, Color.green }, badges.Select(b => b.isYouFlag.color));

        // C13: a right click on a seat opens its menu at the cursor; in the top half the AI menu opens 130 lower.
        w.Do("mousepos 300 200", "press Crew_1-1 right");
        PopupMenu seat = World.Find<PopupMenu>("Seat Options");
        Assert.True(seat.gameObject.activeSelf);
        Assert.Equal(new Vector3(301, 199, 0), seat.transform.position);
        Assert.Equal(1, seat.id);
        w.Do("mousepos 300 900");
        RightClick(AiBadge());
        Assert.Equal(new Vector3(301, 770, 0), Player.Find("AI Options").transform.position);
        Assert.Equal(10, World.Find<PopupMenu>("AI Options").id);
        // The own crew's member can be kicked, anyone else invited; a left click does nothing.
        RightClick(badges[1].gameObject);
        Assert.Same(badges[1].lb, World.Find<PopupMenu>("Kick Options").target);
        Assert.False(Player.Find("Invite Options").activeSelf);
        EventSystem.PointerDown(badges[2].gameObject, PointerEventData.InputButton.Left);
        Assert.False(Player.Find("Invite Options").activeSelf);
        RightClick(badges[2].gameObject);
        Assert.Same(badges[2].lb, World.Find<PopupMenu>("Invite Options").target);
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

        // On a host as well, Ann keeps the AI's seat and her ship's mass.
        w = Solo();
        ann = Join("Ann", Ship(150));
        w.Do("click Captain_Team_1", "frames 1");
        Cmd(ann, "CmdSendCaptainRequest", ann.gameObject, 0, 0);
        w.Do("frames 2");
        Assert.Equal("Ann", Text("Captain 1-1 Label"));
        Assert.Equal(1500f, Team.tMass[0]);
    }
}
