using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static MatchTests;

// A10-A14: ships and players kept in step. What a server sends its remote clients (other clients of this process)
// and does with what they send (a client start's side is in MatchTests); then the guards: packets for unknown
// ships or from a non-owner, stale player updates.
public class SyncTests
{
    // The messages of that id the server has sent this client since the last look.
    static T[] Take<T>(NetworkClient c, short id) where T : MessageBase, new()
    {
        T[] got = c.received.Where(m => m.msgType == id).Select(m => m.ReadMessage<T>()).ToArray();
        c.received.RemoveAll(m => m.msgType == id);
        return got;
    }

    // A ship's pose from the client that owns it, sent 40 ms ago.
    static void Send(NetworkClient c, GameObject ship, Vector3 at)
    {
        c.Send(102, new syncPos.shipPositionMsgClient2Serv { ship = ship, position = at, rotation = ship.transform.rotation, timeOut = NetworkTransport.GetNetworkTimestamp() - 40 });
    }

    [Fact]
    public void A10_A11_TheServerSendsItsAiShipsPoseAndRotation()
    {
        World w = new World("sandbox");
        w.Do("click Host", "wait 0.5");
        NetworkClient c = new NetworkClient();
        c.Connect("any", 7777);
        w.Do("key Z", "frames 1");
        GameObject ship = GMData.GMDataScript.allAirships[0];
        c.received.Clear();
        w.Do("wait 1.2");
        syncPos.shipPositionMsgServ2Client[] poses = Take<syncPos.shipPositionMsgServ2Client>(c, 101);
        syncRot.shipRotationMsgServ2Client[] turns = Take<syncRot.shipRotationMsgServ2Client>(c, 106);
        // Every 0.1 s (six steps of 0.02) and every 0.05 s (three steps).
        Assert.Equal(10, poses.Length);
        Assert.Equal(20, turns.Length);
        Assert.All(poses, p => Assert.Same(ship, p.ship));
        Assert.All(turns, p => Assert.Same(ship, p.ship));
        Assert.True(Vector3.Distance(ship.transform.position, poses.Last().position) < 0.01f);
    }

    [Fact]
    public void A14_A10_ThePilotsClientGetsTheShipAndItsPosesAreRelayed()
    {
        Game g = Match();
        GameObject blue = g.ships[0].gameObject;
        NetworkIdentity ni = blue.GetComponent<NetworkIdentity>();
        Cmd(g.players[0].GetComponent<playercontrol>(), "CmdGiveOwnership", blue);
        Assert.Same(g.clients[0].connection, ni.clientAuthorityOwner);
        Assert.Same(g.players[0], g.ships[0].pilot);
        Assert.Single(g.Rpcs("RpcShareOwnership", 1));
        // The server no longer sends the ship's pose; Ann's client does, relayed to everyone with its delay.
        g.w.Do("frames 1");
        Take<syncPos.shipPositionMsgServ2Client>(g.clients[1], 101);
        g.w.Do("wait 0.5");
        Assert.DoesNotContain(Take<syncPos.shipPositionMsgServ2Client>(g.clients[1], 101), p => p.ship == blue);
        Vector3 at = blue.transform.position;
        Send(g.clients[0], blue, at + Vector3.right);
        syncPos.shipPositionMsgServ2Client relayed = Take<syncPos.shipPositionMsgServ2Client>(g.clients[1], 101).Single();
        Assert.Equal(at + Vector3.right, relayed.position);
        Assert.Equal(40, relayed.delayIn);
        // Bob's packets for Ann's ship are dropped.
        Take<syncPos.shipPositionMsgServ2Client>(g.clients[0], 101);
        Take<syncRot.shipRotationMsgServ2Client>(g.clients[0], 106);
        Send(g.clients[1], blue, at + Vector3.left * 10);
        g.clients[1].Send(107, new syncRot.shipRotationMsgClient2Serv { ship = blue, rotation = Quaternion.Euler(0, 90, 0), timeOut = NetworkTransport.GetNetworkTimestamp() });
        Assert.DoesNotContain(Take<syncPos.shipPositionMsgServ2Client>(g.clients[0], 101), p => p.ship == blue);
        Assert.DoesNotContain(Take<syncRot.shipRotationMsgServ2Client>(g.clients[0], 106), p => p.ship == blue);
        // The server's copy steers toward Ann's pose, and snaps to it from beyond 2 units.
        g.w.Do("wait 1");
        Assert.InRange(blue.transform.position.x - at.x, 0.01f, 0.5f);
        Send(g.clients[0], blue, at + Vector3.right * 5);
        g.w.Do("frames 1");
        Assert.True(Vector3.Distance(at + Vector3.right * 5, blue.transform.position) < 0.01f);
        g.clients[0].Send(102, new syncPos.shipPositionMsgClient2Serv());
        Assert.Contains("null ship", g.w.log.ToString());
        // Pitched up and turning at 1 rad/s about the world's up: the server's targets turn on about that axis, at that
        // rate (half a second, and the packet's 40 ms).
        Quaternion pitched = Quaternion.Euler(-90, 0, 0);
        Vector3 pos = blue.transform.position;
        g.clients[0].Send(102, new syncPos.shipPositionMsgClient2Serv { ship = blue, position = pos, rotation = pitched, rotVelocity = Vector3.up, timeOut = NetworkTransport.GetNetworkTimestamp() - 40 });
        g.clients[0].Send(107, new syncRot.shipRotationMsgClient2Serv { ship = blue, rotation = pitched, rotVelocity = Vector3.up, timeOut = NetworkTransport.GetNetworkTimestamp() - 40 });
        g.w.Do("wait 0.5");
        foreach (Quaternion target in new[] { blue.GetComponent<syncPos>().netRotation, blue.GetComponent<syncRot>().netRotation })
        {
            Quaternion turn = target * Quaternion.Inverse(pitched);
            Assert.True(Vector3.Angle(Vector3.up, turn * Vector3.up) < 0.5f);
            Assert.InRange(Quaternion.Angle(Quaternion.identity, turn), 28f, 34f);
        }
        // Bob takes the helm: the ship is his.
        Cmd(g.players[1].GetComponent<playercontrol>(), "CmdGiveOwnership", blue);
        Assert.Same(g.clients[1].connection, ni.clientAuthorityOwner);
        Assert.Same(g.players[1], g.ships[0].pilot);
    }

    [Fact]
    public void A12_APlayerIsShownWhereItsClientSaysOnItsPlatform()
    {
        Game g = Match();
        GameObject ann = g.players[0];
        Transform ship = g.ships[0].transform;
        commands cmds = ann.GetComponent<commands>();
        Vector3 onDeck = new Vector3(0, 1, 0.5f);
        for (int i = 0; i < 6; i++)
        {
            Cmd(cmds, "CmdSendPlayerPosV2", new BattlePlayerSync.PlayerState { relativePosition = onDeck, relativePlatform = ship.gameObject, timeFromClient = NetworkTransport.GetNetworkTimestamp() });
            // One a fixed step: a second in the same step is dropped.
            Cmd(cmds, "CmdSendPlayerPosV2", new BattlePlayerSync.PlayerState { relativePlatform = ship.gameObject });
            g.w.Do("wait 0.07");
        }
        Assert.Equal(6, g.Rpcs("RpcSendPlayerPosV2", 1).Length);
        Assert.True(Vector3.Distance(ship.TransformPoint(onDeck), ann.transform.position) < 0.05f);
        // Facing: the yaw turns the body, the pitch leans it.
        Cmd(cmds, "CmdSendPlayerRot", ann, Quaternion.Euler(20, 90, 0));
        g.w.Do("wait 0.1");
        Cmd(cmds, "CmdSendPlayerRot", ann, Quaternion.Euler(20, 90, 0));
        g.w.Do("wait 0.2");
        Assert.Equal(90f, ann.transform.eulerAngles.y, 1);
        Assert.Equal((85 - 20) / 170f, ann.GetComponent<playercontrol>().skeleton.GetComponent<Animator>().GetFloat("lean"), 2);
        Assert.Single(g.Rpcs("RpcSendPlayerRot", 1).Where(a => (GameObject)a[0] == ann).Skip(1));
        // The avatar stays on its platform, until an update is over a second old.
        ship.position += Vector3.forward * 3;
        g.w.Do("frames 2");
        // (Still drawing in from the spawn on the terrain: a little off.)
        Assert.True(Vector3.Distance(ship.TransformPoint(onDeck), ann.transform.position) < 0.25f);
        g.w.Do("wait 1");
        Vector3 frozen = ann.transform.position;
        ship.position += Vector3.forward * 3;
        g.w.Do("frames 2");
        Assert.Equal(frozen, ann.transform.position);
    }
}
