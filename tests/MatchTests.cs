using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static LobbyTests;

// H1-H6: the deathmatch from the lobby to its end on the lobby's dedicated server, where other clients of this
// process stand for the players, and between starts as the players' clients play it; then the rules they rest on:
// TryToEnd's winners, the scoreboard's merge, the capture contest.
public class MatchTests
{
    // The server's match: Ann captains blue (team 0) with Cid in her crew, Bob captains red; all brought Short.
    internal class Game
    {
        public World w;
        public NetworkClient[] clients = new NetworkClient[3];
        public lobbyPlayerManager[] lobby = new lobbyPlayerManager[3];
        public GameObject[] players = new GameObject[3];
        public shipManager[] ships;

        public object[][] Rpcs(string name, int client = 0)
        {
            return clients[client].rpcs.Where(r => r.Key == name).Select(r => r.Value).ToArray();
        }
    }

    internal static saveData2 Short { get { return AirshipGenerator.TextToSave(Scenes.AiShips()[3].bytes); } }

    // A command from that player's client, run on the server.
    internal static void Cmd(NetworkBehaviour b, string name, params object[] args)
    {
        NetworkWeaver.Command(b, b.GetType(), name, args);
    }

    // Everyone seated and ready: the server loads the play scene with a battle player for each.
    internal static Game Launch()
    {
        Game g = new Game { w = Server() };
        string[] names = { "Ann", "Bob", "Cid" };
        for (int i = 0; i < 3; i++)
            g.lobby[i] = Join(names[i], Short, out g.clients[i]);
        Cmd(g.lobby[0], "CmdSendSmartCaptainRequest", 0);
        Cmd(g.lobby[1], "CmdSendSmartCaptainRequest", 1);
        Cmd(g.lobby[2], "CmdSendCrewRequest", 0, 0);
        foreach (lobbyPlayerManager p in g.lobby)
            p.GetComponent<NetworkLobbyPlayer>().SendReadyToBeginMessage();
        g.w.Do("frames 3");
        for (int i = 0; i < 3; i++)
            g.players[i] = g.clients[i].connection.playerControllers[0].gameObject;
        return g;
    }

    // A player's battle player reports it has loaded.
    internal static void Loaded(Game g, int i)
    {
        Cmd(g.players[i].GetComponent<playercontrol>(), "CmdPlayerLoaded", g.players[i], g.lobby[i].gameObject);
    }

    // Launched, everyone loaded and the match released.
    internal static Game Match()
    {
        Game g = Launch();
        for (int i = 0; i < 3; i++)
            Loaded(g, i);
        g.w.Do("wait 7");
        g.ships = GMData.GMDataScript.allAirships.Select(s => s.GetComponent<shipManager>()).OrderBy(s => s.team).ToArray();
        return g;
    }

    static int[] Ends(Game g)
    {
        return g.Rpcs("RpcEndDeathmatchForPlayers").Select(a => (int)a[0]).ToArray();
    }

    static int[] EarlyEnds(Game g)
    {
        return g.Rpcs("RpcStartEarlyEnd").Select(a => (int)a[0]).ToArray();
    }

    [Fact]
    public void H1_MatchStartsOnceEveryoneHasLoaded()
    {
        Game g = Launch();
        Assert.Equal("deathmatch", SceneManager.GetActiveScene().name);
        Loaded(g, 0);
        Loaded(g, 1);
        g.w.Do("wait 10");
        Assert.Empty(GMData.GMDataScript.allAirships);
        Loaded(g, 2);
        g.w.Do("wait 7");
        GMData gm = GMData.GMDataScript;
        Assert.True(gm.matchStarted);
        Assert.InRange(gm.matchTime, 0f, 2f);
        Assert.Equal(new[] { 0, 1, 0 }, g.players.Select(p => p.GetComponent<playerHP>().team).ToArray());
        Assert.Equal(new[] { 0, 1, 2 }, g.players.Select(p => p.GetComponent<commands>().scoreboardPosition).ToArray());
        Assert.Equal(new[] { 2, 1 }, gm.livingPlayers.Select(l => l.Count).ToArray());
        // Ann's crew as her client hears it: herself and Cid.
        Assert.Equal(new[] { g.players[0], g.players[2] }, (GameObject[])g.Rpcs("RpcSetPlayerTeam")[0][5]);
        // Team 1's first seat at spawn point 0, team 2's at 4; captains and crews moved to their ship, then released.
        GameObject[] ships = gm.allAirships.ToArray();
        Assert.Equal(new[] { 0, 1 }, ships.Select(s => s.GetComponent<shipManager>().team).ToArray());
        Assert.True(Vector3.Distance(Player.Find("Ship Spawn 0").transform.position, ships[0].transform.position) < 1);
        Assert.True(Vector3.Distance(Player.Find("Ship Spawn 4").transform.position, ships[1].transform.position) < 1);
        Assert.Equal(new[] { ships[0], ships[1], ships[0] }, g.players.Select(p => (GameObject)g.Rpcs("RpcMoveToNewShip").Single(a => (GameObject)a[0] == p)[1]));
        Assert.Equal("RpcReleaseAllPlayers", g.clients[0].rpcs.Last().Key);
        Assert.Empty(GameObject.FindGameObjectsWithTag("newNode"));
        // H2: a scoreboard row per player, blue first and red last.
        Transform rows = Player.Find("Scoreboard").transform;
        Assert.Equal(new[] { "Cid", "Ann", "Bob" }, Enumerable.Range(0, 3).Select(i => rows.GetChild(i).GetComponent<ScoreboardPlayer>().name.text));
        Assert.Equal(new[] { gm.blueTeamColor, gm.blueTeamColor, gm.redTeamColor }, Enumerable.Range(0, 3).Select(i => rows.GetChild(i).GetComponent<ScoreboardPlayer>().bg.color));
    }

    [Fact]
    public void H1_StartsWithoutAPlayer45sLaterAndEndsIfNotStarted130sLater()
    {
        Game g = Launch();
        // On a public server launchDM leaves the start to this fallback.
        DMTeamManager.DMTM.StartCoroutine(DMTeamManager.DMTM.StartAnyway());
        Loaded(g, 0);
        Loaded(g, 1);
        // A ship whose parts never all arrive keeps its "newNode" tag.
        GameObject stuck = new GameObject("Stuck Ship");
        stuck.tag = "newNode";
        g.w.Do("wait 44");
        Assert.Empty(GMData.GMDataScript.allAirships);
        g.w.Do("wait 8");
        Assert.Equal(2, GMData.GMDataScript.allAirships.Count);
        Assert.Equal(2, g.Rpcs("RpcSetPlayerTeam").Length);
        g.w.Do("wait 122");
        Assert.Empty(Ends(g));
        g.w.Do("wait 1.5");
        Assert.False(GMData.GMDataScript.matchStarted);
        Assert.Equal(new[] { -2 }, Ends(g));
        // H5: with no winner the lobby is refreshed at once.
        g.w.Do("wait 5", "frames 2");
        Assert.Equal("multiplayerLobby", SceneManager.GetActiveScene().name);
        hostReset.reHost = false;
    }

    [Fact]
    public void H3_HoldingAllFourBeaconsWinsAfterA30sCountdown()
    {
        Game g = Match();
        GMData gm = GMData.GMDataScript;
        Transform blue = g.ships[0].transform, red = g.ships[1].transform;
        Vector3 home = red.position, near = new Vector3(100, 50, 0);
        // Beacons count from 3:00 (the clock on from 2:59), each going to the one team near it.
        blue.position = gm.captureBeacons[0].position + near;
        gm.matchTime = 179f;
        g.w.Do("wait 0.5");
        Assert.Equal(-1, gm.captureBeacons[0].owner);
        g.w.Do("wait 1");
        Assert.Equal(0, gm.captureBeacons[0].owner);
        Assert.Equal(Color.Lerp(gm.blueTeamColor, Color.white, 0.2f), gm.captureBeacons[0].sprite.color);
        // Both teams near: neutral. Left alone again: blue's.
        red.position = gm.captureBeacons[0].position - near;
        g.w.Do("wait 1.1");
        Assert.Equal(-1, gm.captureBeacons[0].owner);
        red.position = home;
        g.w.Do("wait 1.1");
        Assert.Equal(0, gm.captureBeacons[0].owner);
        // Holding all four starts blue's 30 s countdown; it ends the match for blue.
        for (int i = 1; i < 4; i++)
        {
            blue.position = gm.captureBeacons[i].position + near;
            g.w.Do("wait 1.1");
        }
        Assert.All(gm.captureBeacons, b => Assert.Equal(0, b.owner));
        Assert.Equal(new[] { 0 }, EarlyEnds(g));
        // Capture outweighs red having the only ship that fights.
        Hit<engine>(g, 1, g.ships[0], 100);
        g.w.Do("wait 28");
        Assert.Equal(new[] { 0 }, EarlyEnds(g));
        Assert.Empty(Ends(g));
        g.w.Do("wait 1.5");
        Assert.Equal(new[] { 0 }, Ends(g));
        Assert.True(gm.matchover);
        // H5: the lobby is refreshed 10 s later.
        g.w.Do("wait 14");
        Assert.Equal("deathmatch", SceneManager.GetActiveScene().name);
        g.w.Do("wait 1", "frames 2");
        Assert.Equal("multiplayerLobby", SceneManager.GetActiveScene().name);
        hostReset.reHost = false;
    }

    // Player i hits a part of the given ship (by script type) for damage, as its weapon would report it.
    static void Hit<T>(Game g, int i, shipManager ship, float damage) where T : Component
    {
        Cmd(g.players[i].GetComponent<commands>(), "CmdDamagePart", ship.GetComponentInChildren<T>().gameObject, damage);
    }

    [Fact]
    public void H2_ATeamGrieferIsKicked()
    {
        Game g = Match();
        // Bob's own ship; its grace after taking its team has passed.
        g.w.Do("wait 5");
        Hit<ballast>(g, 1, g.ships[1], 300);
        Assert.True(g.clients[1].isConnected);
        Hit<propellor>(g, 1, g.ships[1], 300);
        Assert.False(g.clients[1].isConnected);
        Assert.Contains("kicked Bob for griefing", g.w.log.ToString());
        // H4: red's last player gone, blue wins.
        g.w.Do("frames 1");
        Assert.Equal(new[] { 0 }, Ends(g));
    }

    [Fact]
    public void H3_TryToEndFindsTheOnlyTeamWithAnEnabledShipAndTimesOutAsADraw()
    {
        Game g = Match();
        GMData gm = GMData.GMDataScript;
        // Red's engine gone: no pressure, disabled; no winner is judged in the first 10 s.
        Hit<engine>(g, 0, g.ships[1], 100);
        Assert.True((g.ships[1].shipState & shipManager.ShipState.disabled) > 0);
        g.w.Do(FormattableString.Invariant($"wait {9.5f - gm.matchTime}"));
        Assert.Empty(EarlyEnds(g));
        g.w.Do("wait 1");
        Assert.Equal(new[] { 0 }, EarlyEnds(g));
        // Both disabled: no winner, the countdown stops.
        Hit<engine>(g, 1, g.ships[0], 100);
        g.w.Do("frames 2");
        Assert.Single(g.Rpcs("RpcEndEarlyEnd"));
        g.w.Do("wait 40");
        Assert.Empty(Ends(g));
        // The clock on from 9:59.
        gm.matchTime = 599.5f;
        g.w.Do("frames 1");
        Assert.Empty(Ends(g));
        g.w.Do("wait 1");
        Assert.Equal(new[] { -1 }, Ends(g));

        // Blue's capture countdown runs, blue's ship is disabled, then red takes a beacon back: red is the winner at
        // once, and its own countdown starts.
        g = Match();
        gm = GMData.GMDataScript;
        Transform blue = g.ships[0].transform, red = g.ships[1].transform;
        gm.matchTime = 179f;
        for (int i = 0; i < 4; i++)
        {
            blue.position = gm.captureBeacons[i].position + new Vector3(100, 50, 0);
            g.w.Do("wait 1.1");
        }
        Hit<engine>(g, 1, g.ships[0], 100);
        red.position = gm.captureBeacons[3].position - new Vector3(100, 50, 0);
        g.w.Do("wait 1.1");
        Assert.Equal(new[] { 0, 1 }, EarlyEnds(g));
        g.w.Do("wait 30");
        Assert.Equal(new[] { 1 }, Ends(g));
    }

    [Fact]
    public void H4_ATeamEndsWithItsLastLivingPlayerOrItsLastShip()
    {
        Game g = Match();
        playerHP[] hp = g.players.Select(p => p.GetComponent<playerHP>()).ToArray();
        // Cid dies; Ann is still alive for blue.
        Cmd(hp[2], "CmdReportDeath", g.players[2]);
        Assert.Empty(Ends(g));
        Cmd(hp[0], "CmdReportDeath", g.players[0]);
        Assert.Equal(new[] { 1 }, Ends(g));

        g = Match();
        damageManager.destroyShip(g.ships[0].gameObject);
        Assert.Equal(new[] { 1 }, Ends(g));
        Assert.DoesNotContain(g.ships[0].gameObject, GMData.GMDataScript.allAirships);
    }

    [Fact]
    public void H6_AShipChangingTeamMovesBetweenTheTeamSetsAndRecolours()
    {
        Game g = Match();
        GMData gm = GMData.GMDataScript;
        Material envelope = g.ships[1].GetComponentInChildren<TeamColoredPart>().r.material;
        Assert.Equal(1f, envelope.GetFloat("_Team"));
        gm.ChangeShipTeam(g.ships[1], 0);
        Assert.Equal(new[] { 2, 0 }, gm.shipManagers.Select(s => s.Count).ToArray());
        g.w.Do("wait 0.5");
        Assert.InRange(envelope.GetFloat("_Team"), 0.4f, 0.6f);
        g.w.Do("wait 0.6");
        Assert.Equal(0f, envelope.GetFloat("_Team"));
        // Red has no ship left that fights: blue's countdown runs.
        g.w.Do("wait 10");
        Assert.Equal(new[] { 0 }, EarlyEnds(g));
        // A team other than 0 and 1 moves no set.
        gm.ChangeShipTeam(g.ships[1], -1);
        Assert.Equal(-1, g.ships[1].team);
        Assert.Equal(2, gm.shipManagers[0].Count);
    }

    // Turns this player's view to a point with the mouse (at sensitivity 100 a unit is two degrees).
    static void LookAt(World w, Vector3 at)
    {
        playercontrol pc = playercontrol.localPC.GetComponent<playercontrol>();
        Vector3 d = at - pc.cam.transform.position;
        float yaw = (Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg - pc.transform.eulerAngles.y + 540) % 360 - 180;
        float pitch = Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg - pc.cam.GetComponent<cameraControl>().v3Rotate.x;
        w.Do(FormattableString.Invariant($"mouse {yaw / 2} 0"), FormattableString.Invariant($"mouse 0 {pitch / 2}"));
    }

    // From the lobby to the end of a match between starts: this client captains blue in Short (no recon pod to come
    // back in) with Bob in its crew, red's captain is an AI; the server is a start of its own.
    [Fact]
    public void ClientStartsPlayTheMatchFromTheLobbyToItsEnd()
    {
        using Start server = ServerStart("click Add_AI_Team_2");
        using Start bob = PlayerStart("Bob", server);
        World w = Joined(server, 2, bob);
        w.Do("wait 1.1", "click Captain_Team_1");
        World.Until(() => Text("Captain 1-1 Label") == "Me", w, server, bob);
        bob.Do("wait 1.1", "click Crew_1-1");
        World.Until(() => Text("Crew 1-1 Label") == "1 / 4", w, server, bob);
        // C10: ready only after the lobby's first minute; once everyone is, the match launches.
        w.Do("click Ready_Up");
        Assert.Equal("Ready Up", Text("Ready Label"));
        server.Do("wait 60");
        bob.Do("wait 60");
        w.Do("wait 60", "click Ready_Up");
        Assert.Equal("Unready", Text("Ready Label"));
        Assert.Equal(Color.green, World.Find<Button>("Ready Up").targetGraphic.color);
        bob.Do("click Ready_Up");
        // G16, H1: each start loads the play scene and reports it has; the server builds the ships, sends the
        // players to their helm and releases them. A9: the menu offers only the way back to the hangar.
        World.Until(() => GMData.GMDataScript != null && GMData.GMDataScript.matchStarted, w, server, bob);
        Assert.Equal("localPC", playercontrol.localPC.name);
        Assert.True(Player.Find("To Hangar").activeInHierarchy);
        Assert.False(Player.Find("Lobby UI").activeInHierarchy);
        playercontrol me = playercontrol.localPC.GetComponent<playercontrol>();
        shipManager blue = me.homeShip.GetComponent<shipManager>();
        Assert.Equal(0, blue.team);
        // A13: the ship rebuilt here from the server's spawns and RPCs, every part in place.
        Assert.Equal(localPlayer.localBottle.shipFile.objID.Length, blue.GetComponentsInChildren<shipPart>().Length);
        Assert.True(Vector3.Distance(blue.sProps.controlStation.transform.position, me.transform.position) < 2);
        // H2, H3: the HUD's clock, the teams' status and a scoreboard row for each player.
        World.Until(() => Text("Game Time") == "0:02", w, server, bob);
        Assert.Equal("Blue: 1 ship, 0/4 points", Text("Blue Status"));
        Assert.Equal("Red: 1 ship, 0/4 points", Text("Red Status"));
        Assert.Equal(new[] { "Bob", "Me" }, Player.Find("Scoreboard").GetComponentsInChildren<ScoreboardPlayer>().Select(r => r.name.text).OrderBy(n => n));
        // G17, G18: Bob has a body here with a teammate's nameplate (on the deck, which is no platform of his, syncPlayerPos
        // shows it parked below the world).
        playerHP them = GameObject.FindGameObjectsWithTag("Player").Select(p => p.GetComponent<playerHP>()).Single(p => p != null && p.gameObject != me.gameObject);
        Assert.NotNull(them.GetComponentInChildren<thirdPersonAnimationManager>());
        Assert.Equal("Bob", them.GetComponentInChildren<TMPro.TextMeshPro>().text);

        // A14: taking the helm gives this client the ship. A10: as it flies, the server and Bob see it move. F1: flown
        // level with red's ship (Space held while below its height, a second ahead) to 60 behind it, the forward
        // cannon's shot takes hp off red's parts on every start.
        LookAt(w, blue.sProps.controlStation.transform.position);
        w.Do("key E");
        World.Until(() => blue.hasAuthority, w, server, bob);
        Vector3 start = blue.transform.position;
        shipManager red = GMData.GMDataScript.allAirships.Select(s => s.GetComponent<shipManager>()).Single(s => s != blue);
        w.Do("key W down");
        // In legs of at most 150, each well within Until's minute.
        foreach (float gap in new[] { 450f, 300f, 180f, 60f })
            World.Until(() =>
            {
                w.Do(red.transform.position.y + 0.6f - blue.transform.position.y - blue.rb.velocity.y > 0 ? "key Space down" : "key Space up");
                return blue.transform.position.z > red.transform.position.z - gap;
            }, w, server, bob);
        w.Do("key Alpha3", "key W up", "key Space up");
        World.Until(() => red.sProps.parts.Any(p => p.hp < p.props.maxHp), w, server, bob);
        shipPart struck = red.sProps.parts.First(p => p.hp < p.props.maxHp);
        foreach (Start s in new[] { bob, server })
        {
            int mark = s.Output.Length;
            s.Do("wait 0.5", "show Airship(Clone)", "show " + struck.name.Replace(' ', '_'));
            World.Until(() => s.Output.IndexOf(FormattableString.Invariant($" hp={struck.hp}"), mark) > 0, w, server, bob);
            Assert.DoesNotContain("Airship(Clone) at " + start, s.Output.Substring(mark));
        }

        // A15: a chat line reaches Bob with this player's name.
        w.Do("type Chat_Input hello");
        World.Until(() => bob.Output.Contains("Me: hello"), w, server, bob);
        // F7, H4, H5: a dead player with no recon pod to come back in waits at the player spawn; with blue's last
        // player dead, red wins on every start.
        bob.Do("call localPC playerHP Suicide");
        w.Do("call localPC playerHP Suicide", "frames 2");
        Assert.True(Vector3.Distance(Player.Find("Player Spawn").transform.position, me.transform.position) < 0.3f);
        Assert.True(me.movementOverride);
        World.Until(() => Text("Victory Message") == "Defeat. Red team wins" && bob.Output.Contains("Defeat. Red team wins"), w, server, bob);
    }
}
