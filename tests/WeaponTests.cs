using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// Weapons (F1-F5, F8) on a host: the local player pilots ship 0 and a second, enemy ship stands off its port side.
public class WeaponTests
{
    // A raft of five hulls in a row along x with the helm and an engine on top.
    public const string Raft = "0 22 20 24 0 0 0 1 0\n0 23 20 24 0 0 0 1 0\n0 24 20 24 0 0 0 1 0\n0 25 20 24 0 0 0 1 0\n0 26 20 24 0 0 0 1 0\n6 24 21 24 0 0 0 1 0\n3 23 21 24 0 0 0 1 0\n";
    // Turned so that a gun (shooting along its -z) faces port (-x); a railgun (along +z) with RailPort.
    public const string Port = " 0 0.7071068 0 0.7071068 0\n", RailPort = " 0 -0.7071068 0 0.7071068 0\n";

    // A match played solo from the lobby (after the given lobby lines), a sandbox match (mode sand) unless given: it
    // makes the player's scoreboard row.
    public static World Solo(string lobby = "wait 0", GameModesData.GameModes mode = GameModesData.GameModes.sand)
    {
        World w = new World("multiplayerLobby", mode);
        w.Do("click Public_Host", "click Play_Solo", "wait 1", lobby, "click Start_Match", "wait 10");
        return w;
    }

    // Both ships built on the host and held still.
    public static (World, shipManager, shipManager) Battle(string ours, string theirs, float apart = 25f)
    {
        World w = Solo();
        shipManager a = Ship(ours, Vector3.up * 100, 0, false), b = Ship(theirs, new Vector3(-apart, 100, 0), 1, true);
        a.pilot = playercontrol.localPC;
        w.Do("frames 2");
        return (w, a, b);
    }

    public static shipManager Ship(string save, Vector3 at, int team, bool ai)
    {
        GameObject ship = AirshipGenerator.FileToShip(AirshipGenerator.TextToSave(Encoding.UTF8.GetBytes(save)), at, team, ai);
        ship.GetComponent<Rigidbody>().isKinematic = true;
        return ship.GetComponent<shipManager>();
    }

    internal static readonly string Dune = Scenes.AiShips()[0].text, Short = Scenes.AiShips()[3].text;

    static float[] Lost(shipManager ship)
    {
        return ship.sProps.parts.Select(p => p.props.maxHp - p.hp).ToArray();
    }

    [Fact]
    public void ACannonFiresRecoilsAndReloadsAtTheShipsEfficiency()
    {
        var (w, ours, theirs) = Battle(Dune, Short);
        fixedCannon c = ours.sProps.portsideCannons[0].GetComponent<fixedCannon>();
        // The port group on, as key 1 at the helm turns it (E4).
        ours.firePort = true;
        w.Do("frames 1");
        Assert.True(c.a.ConsumeTrigger("Fire"));
        Assert.False(c.cloaded);
        Assert.True(c.temp > 2.9f);
        Assert.True(ours.WeaponAudios[0].audios[0].isPlaying);
        Assert.True(c.p.gameObject.activeSelf);
        Assert.True(Vector3.Distance(c.p.transform.position, c.transform.TransformPoint(c.projSpawnPoint)) < 0.01f);
        Assert.True(Vector3.Angle(c.p.transform.forward, -c.barrel.transform.forward) < 1f);
        w.Do("frames 3");
        Assert.False(c.a.ConsumeTrigger("Fire"));
        Assert.Equal(1f, c.a.GetFloat("ReloadSpeed"));
        // The reload clip's events; loaded again, the group still on fires again.
        c.StartReload();
        c.FinishReload();
        w.Do("frames 1");
        Assert.True(c.a.ConsumeTrigger("Fire"));
        // Short of pressure the clip runs at 0.6 x efficiency.
        ours.pressureMax = 10;
        w.Do("frames 2");
        Assert.True(ours.efficiency < 1f);
        Assert.Equal(ours.efficiency * 0.6f, c.a.GetFloat("ReloadSpeed"), 4);
    }

    [Fact]
    public void AShotDropsHitsTheOtherShipAndItsBlastDamagesThroughArmour()
    {
        var (w, ours, theirs) = Battle(Dune, Short);
        // Armour 10 against penetration 5: 20 - 10 + 5 = 15.
        foreach (shipPart p in theirs.sProps.parts)
            p.props.damageReduction = 10;
        projectile shot = ours.sProps.portsideCannons[0].GetComponent<fixedCannon>().p;
        ours.firePort = true;
        w.Do("frames 1");
        ours.firePort = false;
        w.Do("frames 2");
        Assert.True(shot.moveForce.y < 0f);
        w.Do("frames 20");
        Assert.False(shot.gameObject.activeSelf);
        Assert.True(shot.hitPuff.isPlaying);
        shipPart struck = shot.predict.collider.GetComponent<shipPart>();
        Assert.Same(theirs.transform, struck.transform.parent);
        Assert.Equal(struck.props.maxHp - 15, struck.hp);
        Assert.All(Lost(theirs), l => Assert.Contains(l, new[] { 0f, 15f }));
        // A second detonation is ignored.
        Vector3 puff = shot.hitPuff.transform.position;
        shot.transform.position += Vector3.up * 50;
        shot.Detonate();
        Assert.True(shot.hitPuff.transform.position == puff);
        // A player in the next shot's way takes its 20 once, on the host as well.
        playerHP them = PlayerTests.Join(w, out _);
        fixedCannon c = ours.sProps.portsideCannons[0].GetComponent<fixedCannon>();
        them.transform.position = c.transform.TransformPoint(c.projSpawnPoint) - c.barrel.transform.forward * 3;
        c.StartReload();
        c.FinishReload();
        ours.firePort = true;
        w.Do("frames 1");
        ours.firePort = false;
        w.Do("frames 5");
        Assert.Equal(80f, them.hp);
    }

    [Fact]
    public void AGatlingSpoolsThenFiresAboutEighteenRaysASecondAndHeats()
    {
        var (w, ours, theirs) = Battle(Raft + "13 21 20 24" + Port, Short);
        fixedGatling g = ours.sProps.portsideCannons[0].GetComponent<fixedGatling>();
        ours.firePort = true;
        w.Do("wait 4");
        Assert.Equal(0f, g.temp);
        Assert.InRange(g.Bloom(), 0.5f, 1.5f);
        w.Do("wait 1.5");
        // Firing from 4.5 s on; each shot heats the barrels by 0.01, and a hit costs 4, or 3 on a hull (its armour 2
        // less the gatling's penetration 1).
        Assert.InRange(g.temp / 0.01f, 15, 19);
        float[] hits = theirs.sProps.parts.Select(p => (p.props.maxHp - p.hp) / (p.props.type == 0 ? 3f : 4f)).ToArray();
        Assert.All(hits, h => Assert.Equal(h, System.MathF.Round(h)));
        Assert.Contains(theirs.sProps.parts, p => p.props.type == 0 && p.hp < p.props.maxHp);
        Assert.InRange(hits.Sum(), 5, g.temp / 0.01f);
        Assert.True(ours.WeaponAudios[0].audios[4].isPlaying);
        Assert.NotEqual(0f, g.transform.Find("Barrels").localEulerAngles.z);
        // A player in its line of fire takes each hit's 4 once, on the host as well.
        playerHP them = PlayerTests.Join(w, out UnityEngine.Networking.NetworkClient other);
        them.transform.position = g.transform.TransformPoint(new Vector3(0, 0, -2.6f));
        other.rpcs.Clear();
        w.Do("wait 0.5");
        int struck = other.rpcs.Count(r => r.Key == "RpcPropagateDamage");
        Assert.True(struck > 0);
        Assert.Equal(100f - 4 * struck, them.hp);
    }

    [Fact]
    public void ARailgunChargesAndItsBeamHurtsEveryPartAlongItMoreThroughAnAlignedLens()
    {
        var (w, ours, theirs) = Battle(Raft + "14 21 20 24" + RailPort + "0 20 20 24 0 0 0 1 0\n15 19 20 24" + RailPort, Short);
        railGun r = ours.sProps.portsideCannons[0].GetComponent<railGun>();
        ours.firePort = true;
        w.Do("frames 2");
        Assert.True(r.a.GetBool("Fire"));
        Assert.False(r.cloaded);
        // The charge clip's event fires the beam: 40 through one lens.
        r.StartRecoil();
        float[] once = Lost(theirs);
        Assert.All(once, l => Assert.Contains(l, new[] { 0f, 40f }));
        Assert.True(once.Count(l => l > 0) > 3);
        // Turned across the beam, the lens is struck instead: 20.
        shipPart lens = ours.sProps.parts[9];
        lens.transform.Rotate(0, 90, 0);
        r.StartRecoil();
        Assert.Equal(once.Select(l => l * 1.5f), Lost(theirs));
        Assert.Equal(10f, lens.hp);
        // A player in the beam takes its 20 once, on the host as well.
        playerHP them = PlayerTests.Join(w, out _);
        them.transform.position = r.transform.TransformPoint(new Vector3(0, 0, 10));
        r.StartRecoil();
        Assert.Equal(80f, them.hp);
    }

    [Fact]
    public void OnADedicatedServerAnAIShipsRailgunDamagesToo()
    {
        World w = new World("sandbox");
        w.Do("click Host", "wait 1");
        new UnityEngine.Networking.NetworkClient().Connect("any", 7777);
        shipManager ours = Ship(Raft + "14 21 20 24" + RailPort, Vector3.up * 100, 0, true), theirs = Ship(Short, new Vector3(-25, 100, 0), 1, true);
        w.Do("frames 2");
        ours.sProps.portsideCannons[0].GetComponent<railGun>().StartRecoil();
        Assert.All(Lost(theirs), l => Assert.Contains(l, new[] { 0f, 20f }));
        Assert.Contains(20f, Lost(theirs));
    }

    [Fact]
    public void AnAITurretAimsAtTheNearestEnemyWithDropAndFiresWhenOnTarget()
    {
        var (w, ours, theirs) = Battle(Raft + "17 25 21 24 0 0 0 1 0\n", Short, 100);
        turret t = ours.GetComponentInChildren<turret>();
        w.Do("wait 5");
        Assert.True(t.isAI && t.isActive && t.onTarget);
        // The guns point along -ring.forward: at the enemy's engine, a little above it for the drop.
        Vector3 aim = -t.ring.transform.forward, to = theirs.sProps.engines[0].transform.position - t.g1.transform.position;
        Assert.True(Vector3.Angle(new Vector3(aim.x, 0, aim.z), new Vector3(to.x, 0, to.z)) < 3f);
        Assert.True(aim.y > to.normalized.y);
        Assert.False(t.g1.cloaded);
        Assert.False(t.g2.cloaded);
        Assert.True(Lost(theirs).Sum() > 0);
    }

    [Fact]
    public void APlayerMansATurretAimsItWithTheCameraFiresAndLeaves()
    {
        var (w, ours, theirs) = Battle(Raft + "16 25 21 24 0 0 0 1 0\n", Short);
        turret t = ours.GetComponentInChildren<turret>();
        playercontrol pc = PlayerTests.Pc;
        // The HUD on (Tab twice), the player stands by the turret looking at it.
        w.Do("key Tab", "key Tab");
        PlayerTests.Look(w, t.gameObject);
        Assert.Equal("E: Man Turret", CrosshairManager.crosshair.note.text);
        w.Do("key E", "frames 1");
        Assert.Same(pc.gameObject, t.user);
        Assert.True(pc.movementOverride);
        Assert.True(Quaternion.Angle(t.desiredRot, Quaternion.LookRotation(t.transform.InverseTransformDirection(pc.cam.transform.forward))) < 0.5f);
        // The left button spools the left gun, which fires on the user's machine.
        w.Do("button lmb down", "frames 1");
        Assert.True(t.g1On && t.g1.fireOverride && !t.g2On);
        Assert.True(t.g1.a.ConsumeTrigger("Fire"));
        w.Do("button lmb up", "key E", "frames 1");
        Assert.Null(t.user);
        Assert.False(t.isActive || t.g1On || pc.movementOverride);
    }

    [Fact]
    public void TurretAIHoldsFireWhileAFriendIsInTheWay()
    {
        var (w, ours, theirs) = Battle(Raft + "17 25 21 24 0 0 0 1 0\n", Short, 80);
        turret t = ours.GetComponentInChildren<turret>();
        // Turned so that the ring starts facing the enemy, with a friendly ship in the cannons' line.
        ours.transform.Rotate(0, 90, 0);
        Vector3 gun = t.g1.transform.position;
        Ship(Short, new Vector3(-6, gun.y + 0.7f, gun.z), 0, true);
        w.Do("wait 5");
        // The cannons reach 200 and aim, but hold fire.
        Assert.True(t.onTarget);
        Assert.True(t.g1.cloaded && t.g2.cloaded);
    }

    [Fact]
    public void AHarpoonHoldsWhatItHitsAndTheCannonWaitsForItToBeReeledIn()
    {
        var (w, ours, theirs) = Battle(Raft + "18 21 20 24" + Port, Short);
        fixedCannon c = ours.sProps.portsideCannons[0].GetComponent<fixedCannon>();
        Harpoon h = (Harpoon)c.p;
        h.holdTime = 1;
        ours.firePort = true;
        w.Do("frames 1");
        ours.firePort = false;
        w.Do("frames 20");
        Assert.True(h.pooned);
        Assert.Same(h.gameObject, c.lastShot);
        Assert.Equal(0f, c.a.GetFloat("ReloadSpeed"));
        // It moves with the ship it holds.
        Vector3 at = h.transform.position;
        theirs.transform.position += Vector3.up;
        w.Do("frames 2");
        Assert.True(h.transform.position == at + Vector3.up);
        w.Do("wait 1");
        Assert.False(h.pooned || h.gameObject.activeSelf);
        Assert.Null(c.lastShot);
        Assert.Equal(1f, c.a.GetFloat("ReloadSpeed"));
    }
}
