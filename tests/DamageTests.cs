using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Damage to ship parts and players on the host (F6, F7), and the rules they rest on: the orphan search over the parts'
// neighbours, hp clamping, armour and penetration.
public class DamageTests
{
    static List<GMData.ScoreboardEntry> Scores { get { return GMData.GMDataScript.scoreBoard[0]; } }

    [Fact]
    public void PartDamageKillsCutsOffRecomputesTheMassAndScores()
    {
        var (w, ours, theirs) = WeaponTests.Battle(WeaponTests.Raft, WeaponTests.Short);
        // Team damage counts where GMData started on a server, as in a match's scene.
        typeof(GMData).GetField("serverMode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GMData.GMDataScript, true);
        commands cmd = playercontrol.localPC.GetComponent<commands>();
        shipPart[] p = theirs.sProps.parts;
        Rigidbody rb = theirs.GetComponent<Rigidbody>();
        // Short's hull 7 carries the cannon (16) alone. Damage, then a repair past full (hp stays at 100).
        cmd.CmdDamagePart(p[7].gameObject, 30);
        Assert.Equal(70f, p[7].hp);
        cmd.CmdDamagePart(p[7].gameObject, -50);
        Assert.Equal(100f, p[7].hp);
        // More than its hp: it dies at 0, and the cannon with it; the centre of mass moves back.
        float mass = rb.mass;
        Vector3 com = rb.centerOfMass;
        cmd.CmdDamagePart(p[7].gameObject, 500);
        Assert.Equal(0f, p[7].hp);
        Assert.False(p[7].alive || p[16].alive || p[7].gameObject.activeSelf || p[16].gameObject.activeSelf);
        Assert.Equal(mass - 22, rb.mass);
        Assert.True(rb.centerOfMass.z < com.z - 0.1f);
        Assert.All(new[] { rb.inertiaTensor.x, rb.inertiaTensor.y, rb.inertiaTensor.z }, i => Assert.True(i >= 200));
        // Damage to the own ship is team damage.
        cmd.CmdDamagePart(ours.sProps.parts[0].gameObject, 10);
        Assert.Equal(new[] { 30f, 0f, 500f, 0f }, Scores.Select(e => e.shipDamageDealt));
        Assert.Equal(50f, Scores[1].shipDamageRepaired);
        Assert.Equal(10f, Scores[3].teamShipDamage);
        // A volley that kills the propellor (5) takes its mass off the centre of mass, as a single hit does.
        com = rb.centerOfMass;
        Vector3 propellor = theirs.transform.InverseTransformPoint(p[13].transform.position);
        cmd.CmdDamageManyParts(theirs.gameObject, new[] { 13 }, 500, 0);
        Assert.False(p[13].alive);
        Assert.True(Vector3.Distance((com * rb.mass + com * 5 - propellor * 5) / rb.mass, rb.centerOfMass) < 0.001f);
        // A volley through the hull row leaves fewer than five parts: the ship is dead.
        cmd.CmdDamageManyParts(theirs.gameObject, new[] { 0, 1, 2, 3, 4, 5 }, 1000, 0);
        Assert.True(p.Count(x => x.alive) < 5);
        Assert.Equal(shipManager.ShipState.dead, theirs.shipState & shipManager.ShipState.dead);
    }

    [Fact]
    public void CmdSendDamageLowersAPlayersHpOnceAndAKillIsRecorded()
    {
        World w = WeaponTests.Solo();
        NetworkClient remote = new NetworkClient();
        remote.Connect("any", 7777);
        w.Do("frames 2");
        playerHP other = remote.connection.playerControllers[0].gameObject.GetComponent<playerHP>();
        other.team = 1;
        playerHP me = playercontrol.localPC.GetComponent<playerHP>();
        float hp = other.hp;
        me.CmdSendDamage(30, other.gameObject);
        w.Do("frames 2");
        Assert.Equal(hp - 30, other.hp);
        Assert.Single(remote.rpcs, r => r.Key == "RpcPropagateDamage");
        me.CmdSendDamage(hp, other.gameObject);
        w.Do("frames 2");
        Assert.Contains(Scores, e => e.playerKill == 1 && e.target == other.gameObject);
    }

    [Fact]
    public void PartsCutOffFromTheHelmDieWithTheKilledOnes()
    {
        World w = new World("sandbox");
        // The helm on hull a; hulls a, b, c, d in a loop, then e and f in a tail from d.
        shipManager ship = WeaponTests.Ship("6 24 21 24 0 0 0 1 0\n0 24 20 24 0 0 0 1 0\n0 25 20 24 0 0 0 1 0\n0 25 20 25 0 0 0 1 0\n0 24 20 25 0 0 0 1 0\n0 24 20 26 0 0 0 1 0\n0 24 20 27 0 0 0 1 0\n",
            Vector3.zero, 0, false);
        shipPart[] p = ship.sProps.parts;
        int[] Cut(params int[] killed)
        {
            return damageManager.reconcileManyOrphans(killed.Select(i => p[i]).ToList()).Select(x => x.partNum).OrderBy(i => i).ToArray();
        }
        Assert.Equal(new[] { 2 }, Cut(2));
        Assert.Equal(new[] { 4, 5, 6 }, Cut(4));
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, Cut(2, 4));
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, Cut(0));
        // Parts already dead are not cut again.
        damageManager.instantKillPart(p[5]);
        Assert.Equal(new[] { 4, 6 }, damageManager.reconcileOrphans(p[4]).Select(x => x.partNum).OrderBy(i => i));
    }

    [Fact]
    public void AVolleyTakesEachPartsArmourAndPenetrationAndKeepsHpWithinBounds()
    {
        var (w, ours, theirs) = WeaponTests.Battle(WeaponTests.Raft, WeaponTests.Short);
        shipPart[] p = theirs.sProps.parts;
        // 20 against armour 0, 10 and 40 with penetration 5: 20, 15, and -15 (a repair, already at full hp).
        p[1].props.damageReduction = 10;
        p[2].props.damageReduction = 40;
        playercontrol.localPC.GetComponent<commands>().CmdDamageManyParts(theirs.gameObject, new[] { 0, 1, 2 }, 20, 5);
        Assert.Equal(new[] { 80f, 85f, 100f }, p.Take(3).Select(x => x.hp));
    }
}
