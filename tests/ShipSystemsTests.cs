using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static PlayerTests;

// Ship systems and piloting (E1-E11) on the built-in ships, flown from the sandbox on a host, and the rules they
// rest on: efficiency with draws, removing a draw, weapon groups, the disabled and dead states.
public class ShipSystemsTests
{
    // The hangar's ship built as the player's own (Own), with the HUD on (Tab shows the menu, Tab again plays).
    static World Aboard(int ship, out shipManager sm)
    {
        World w = Own(ship, out sm);
        w.Do("key Tab", "key Tab");
        return w;
    }

    // Takes the helm.
    static GameObject Helm(World w, shipManager sm)
    {
        GameObject helm = sm.sProps.controlStation;
        Look(w, helm);
        w.Do("key E", "frames 1");
        return helm;
    }

    [Fact]
    public void G16_PlayingSoloSpawnsTheLocalPlayerAtThePlayerSpawn()
    {
        World w = new World("sandbox");
        w.Do("click Play_Solo", "frames 1");
        GameObject player = playercontrol.localPC;
        Assert.Equal("localPC", player.name);
        Assert.True(Vector3.Distance(player.transform.position, Player.Find("Player Spawn").transform.position) < 0.1f);
        Assert.All(Camera.allCameras, c => Assert.Same(player.transform, c.transform.root));
        Assert.Equal(0.5f, World.Find<UnityEngine.UI.Image>("Scrap Bar").fillAmount);
    }

    [Fact]
    public void E1_PartsAssembleTheShipsSystems()
    {
        Aboard(2, out shipManager sm);
        shipProps p = sm.sProps;
        // Short: an engine of 100, a propellor drawing 10 and pushing 200 N just off the middle, two balloons of
        // 1200 N above the centre of mass, a rudder of 10 N 2.5 m aft, a ballast, the helm and a forward cannon.
        Assert.Equal(100, sm.pressureMax);
        Assert.Equal(10, sm.pressureReq);
        Assert.Equal(2400, sm.totalLift);
        Assert.Equal(2, sm.BalCt);
        Assert.Equal(0f, sm.CoL.x, 1);
        Assert.Equal(1.3f, sm.CoL.y, 1);
        Assert.Equal(0f, sm.CoL.z, 1);
        Assert.Equal(200f, p.PropellorThrust);
        Assert.Equal(3.95f, p.PropellorTorque, 2);
        Assert.Equal(25.1f, p.rudderTorque, 1);
        Assert.Equal(150, p.ballastThrust);
        Assert.Equal(new[] { 1, 1, 1, 2, 1, 1, 1 }, new[] { p.engines.Count, p.thrustParts.Count, p.vRudders.Count, p.liftParts.Count,
            p.uThrustParts.Count, p.controlStations.Count, p.forwardCannons.Count });
        Assert.Same(p.controlStations[0].gameObject, p.controlStation);
        Assert.All(p.parts, s => Assert.True(s.alive && s.hp == s.props.maxHp));
        Assert.Equal(1f, sm.efficiency);
    }

    [Fact]
    public void E2_ADisabledPartTakesItsSystemsWithIt()
    {
        World w = Aboard(2, out shipManager sm);
        Rigidbody rb = sm.rb;
        float mass = rb.mass, drag = rb.drag;
        propellor prop = Part<propellor>(sm);
        balloon bal = Part<balloon>(sm);
        engine eng = Part<engine>(sm);
        w.Do("frames 2");
        int draw = sm.PressureDraw;
        prop.GetComponent<shipPart>().disablePart();
        bal.GetComponent<shipPart>().disablePart();
        Assert.Empty(sm.sProps.thrustParts);
        Assert.Equal(draw - 10, sm.PressureDraw);
        Assert.Single(sm.sProps.liftParts);
        Assert.Equal(1, sm.BalCt);
        Assert.True(rb.drag < drag);
        Assert.Equal(mass - 9f, rb.mass);
        Assert.True(sm.engineHuff.isPlaying);
        ParticleSystem smoke = eng.transform.Find("Smoke").GetComponent<ParticleSystem>();
        eng.GetComponent<shipPart>().disablePart();
        Assert.Null(smoke.transform.parent);
        Assert.True(smoke.isPlaying);
        Assert.False(eng.GetComponent<shipPart>().alive);
        Assert.Empty(sm.sProps.engines);
        Assert.False(sm.engineHuff.isPlaying);
        // Without its propellor the ship keeps still at the helm.
        Helm(w, sm);
        Vector3 at = sm.transform.position;
        w.Do("key W down", "wait 2");
        Assert.Equal(1f, sm.fThrust);
        Assert.True(Vector3.Distance(at, sm.transform.position) < 0.2f);
    }

    [Fact]
    public void E3_TheHelmPilotsTheShip()
    {
        World w = Aboard(2, out _);
        // N spawns the loaded ship as an enemy; the player boards it and takes its helm.
        w.Do("key N", "wait 1.5");
        shipManager sm = GMData.GMDataScript.allAirships[1].GetComponent<shipManager>();
        Assert.Equal(1, sm.team);
        GameObject helm = sm.sProps.controlStation;
        Look(w, helm);
        Assert.Equal("E: Pilot Airship", Note());
        Material envelope = Part<TeamColoredPart>(sm).r.material;
        Assert.Equal(1f, envelope.GetFloat("_Team"));
        w.Do("key E", "frames 1");
        GameObject player = playercontrol.localPC;
        playercontrol pc = player.GetComponent<playercontrol>();
        Assert.Same(player, helm.GetComponent<controlStation>().user);
        Assert.Same(player, sm.pilot);
        Assert.True(pc.movementOverride);
        Assert.True(pc.skeleton.GetComponent<Animator>().GetBool("hideArms"));
        Assert.False(CrosshairManager.crosshair.dot.activeSelf);
        Assert.True(player.transform.position == helm.transform.TransformPoint(new Vector3(0, 0.9f, 0.75f)));
        // The ship takes the pilot's team: its balloons turn, and team damage is not counted for a while.
        Assert.Equal(0, sm.team);
        Assert.InRange(sm.teamSwapTimer, 4.9f, 5f);

        // A second player cannot take a helm while one is manned.
        NetworkClient other = new NetworkClient();
        other.Connect("any", 7777);
        w.Do("frames 2");
        GameObject second = GameObject.FindGameObjectsWithTag("Player").First(p => p != player);
        second.GetComponent<commands>().CmdWheelMountRequest(helm);
        Assert.Same(player, helm.GetComponent<controlStation>().user);
        Assert.DoesNotContain(other.rpcs, r => r.Key == "RpcMountWheel");

        // W, D and Space: forward, turning right and rising over the next seconds.
        Vector3 at = sm.transform.position, forward = sm.transform.forward;
        float yaw = sm.transform.eulerAngles.y;
        w.Do("key W down", "key D down", "key Space down", "wait 3");
        Assert.Equal(new[] { 1f, 1f, 1f }, new[] { sm.fThrust, sm.vTurn, sm.uLift });
        Assert.True(Vector3.Dot(sm.transform.position - at, forward) > 2f);
        Assert.True(sm.transform.position.y - at.y > 2f);
        Assert.InRange(Mathf.DeltaAngle(yaw, sm.transform.eulerAngles.y), 5f, 60f);
        Assert.Equal(0f, envelope.GetFloat("_Team"));
        Assert.InRange(sm.teamSwapTimer, 1.5f, 2f);
        w.Do("key W up", "key D up", "key Space up", "key S down", "key A down", "key LeftShift down", "frames 1");
        Assert.Equal(new[] { -1f, -1f, -1f }, new[] { sm.fThrust, sm.vTurn, sm.uLift });
        w.Do("key S up", "key A up", "key LeftShift up", "frames 1");
        Assert.Equal(new[] { 0f, 0f, 0f }, new[] { sm.fThrust, sm.vTurn, sm.uLift });

        // With the menu up (Tab) the helm takes no keys.
        w.Do("key Tab", "key W down", "frames 2");
        Assert.Equal(0f, sm.fThrust);
        w.Do("key Tab", "frames 1");
        Assert.Equal(1f, sm.fThrust);
        w.Do("key W up", "key LeftControl", "frames 1");
        Assert.Null(helm.GetComponent<controlStation>().user);
        Assert.False(pc.movementOverride);
        Assert.True(CrosshairManager.crosshair.dot.activeSelf);
        Assert.Equal(0, sm.overrideAI);
    }

    [Fact]
    public void E4_E8_NumberKeysAtTheHelmToggleTheWeaponGroupsAndTheSmokeScreen()
    {
        World w = Aboard(0, out shipManager sm);
        Animator wheel = Helm(w, sm).GetComponent<controlStation>().a;
        shipPart smoke = Part<SmokeScreen>(sm).GetComponent<shipPart>();
        w.Do("key Alpha1", "key Alpha4", "frames 1");
        Assert.Equal(new[] { true, false, false, true }, new[] { sm.firePort, sm.fireStarboard, sm.fireForward, sm.fireAft });
        Assert.Equal(new[] { true, false, false, true }, new[] { "g1", "g2", "g3", "g4" }.Select(wheel.GetBool));
        Assert.True(smoke.active && sm.smokeScreen);
        Assert.True(smoke.transform.Find("Fluid").up == Vector3.up);
        Assert.Equal(2, sm.sProps.portsideCannons.Count);
        w.Do("key Alpha4", "frames 1");
        Assert.False(sm.fireAft);
        Assert.False(wheel.GetBool("g4"));
        Assert.False(smoke.active || sm.smokeScreen);
        Assert.True(sm.firePort);
    }

    [Fact]
    public void E5_InstrumentsFollowTheShip()
    {
        World w = Aboard(2, out shipManager sm);
        Helm(w, sm);
        w.Do("key W down", "wait 3");
        Transform dial = sm.GetComponentInChildren<speedometer>().dial.transform;
        Assert.Equal(sm.rb.velocity.magnitude / 12f * 360f, dial.localEulerAngles.z, 1);
        Assert.InRange(dial.localEulerAngles.z, 60f, 180f);
        // Pressure 10 of 100: the needle at 0.075, the exhaust at 13.5 x 0.1 + 1.5.
        Assert.Equal(0.075f, sm.GetComponentInChildren<manometer>().controller.GetFloat("Blend"), 3);
        Assert.Equal(2.85f, Part<engine>(sm).ps.emission.rateOverTimeMultiplier, 3);
        propellor prop = Part<propellor>(sm);
        Assert.Equal(30f, Mathf.Abs(prop.a.GetFloat(prop.aSpeed)));
    }

    [Fact]
    public void E6_DamageScalesLiftAndPressure()
    {
        World w = Aboard(2, out shipManager sm);
        balloon bal = Part<balloon>(sm);
        engine eng = Part<engine>(sm);
        // Above half hp a part works fully; 15 of 60 hp is half a balloon, moving the lift toward the other one.
        bal.partData.hp = 15;
        bal.recalcLift(45);
        Assert.Equal(1800, sm.totalLift);
        Assert.True(sm.CoL.x * bal.transform.localPosition.x < -0.1f);
        Assert.Equal(shipManager.ShipState.alive, sm.shipState);
        eng.partData.hp = 20;
        eng.damageEngine(60);
        Assert.Equal(50, sm.pressureMax);
        // 1200 N no longer carries Short's 152 kg: the ship is disabled and sinks.
        bal.partData.hp = 0;
        bal.recalcLift(15);
        Assert.Equal(1200, sm.totalLift);
        Assert.Equal(shipManager.ShipState.disabled, sm.shipState);
        Assert.True(GMData.GMDataScript.checkForDisabled);
        float y = sm.transform.position.y;
        w.Do("wait 2");
        Assert.True(sm.transform.position.y < y - 1f);
    }

    [Fact]
    public void E7_AReconPodSetsTheHomeShip()
    {
        World w = Aboard(0, out shipManager own);
        w.Do("key M");
        GameObject ally = GMData.GMDataScript.allAirships[1];
        Look(w, ally.GetComponentInChildren<reconPod>().gameObject);
        Assert.Equal("Set Homeship", Note());
        w.Do("key E");
        Assert.Same(ally, playercontrol.localPC.GetComponent<playercontrol>().homeShip);
        Assert.Equal("Current Homeship", Note());
    }

    [Fact]
    public void E8_AnEngineDropsItsSmokeAtTheExhaust()
    {
        Aboard(2, out shipManager sm);
        engine eng = Part<engine>(sm);
        ParticleSystem smoke = eng.transform.Find("Smoke").GetComponent<ParticleSystem>();
        eng.DropSmokeScreen();
        Assert.Null(smoke.transform.parent);
        Assert.True(smoke.isPlaying && smoke.transform.position == eng.ps.transform.position);
    }

    [Fact]
    public void E9_DoorsOpenForTheirOwnTeamOnly()
    {
        World w = Aboard(0, out shipManager sm);
        Door door = Part<Door>(sm);
        Look(w, door.gameObject);
        Assert.Equal("Open", Note());
        w.Do("key E");
        Assert.Equal("Close", Note());
        w.Do("wait 1.6");
        Assert.True(door.isActive);
        Assert.Equal(1f, door.a.GetFloat("active"));
        w.Do("key E", "wait 0.75");
        Assert.False(door.isActive);
        Assert.InRange(door.a.GetFloat("active"), 0.4f, 0.6f);
        // An enemy ship's door stays shut.
        w.Do("key N");
        Door locked = GMData.GMDataScript.allAirships[1].GetComponentInChildren<Door>();
        Look(w, locked.gameObject);
        Assert.Equal("Locked", Note());
        w.Do("key E", "frames 2");
        Assert.False(locked.isActive);
    }

    [Fact]
    public void E10_ALadderDeploysDownToTheGroundAndRetracts()
    {
        World w = Aboard(0, out shipManager sm);
        deployableLadder ladder = Part<deployableLadder>(sm);
        GameObject ground = new GameObject("Ground", typeof(BoxCollider));
        ground.transform.position = ladder.transform.position - new Vector3(0, 1.6f, 0);
        ground.transform.localScale = new Vector3(4, 0.2f, 4);
        Look(w, ladder.gameObject);
        Assert.Equal("Deploy", Note());
        w.Do("key E");
        Assert.Equal("Retract", Note());
        w.Do("wait 4");
        Assert.True(ladder.isActive);
        // It stops once the ground is within half a metre of its foot, 1.5 m below the ladder.
        Assert.InRange(ladder.rungs[3].transform.localPosition.y, -1.1f, -0.95f);
        Look(w, ladder.gameObject);
        w.Do("key E", "wait 5");
        Assert.False(ladder.isActive);
        Assert.InRange(ladder.rungs[0].transform.localPosition.y, -0.11f, -0.05f);
    }

    [Fact]
    public void E11_ARamHitsWhatItMeetsFastEnough()
    {
        World w = Aboard(0, out shipManager sm);
        Helm(w, sm);
        Ram ram = Part<Ram>(sm);
        // An enemy coming at the bow at 6 m/s, its stern a metre off the ram.
        w.Do("key N");
        Rigidbody enemy = GMData.GMDataScript.allAirships[1].GetComponent<Rigidbody>();
        enemy.transform.rotation = sm.transform.rotation;
        enemy.transform.position = sm.transform.position + sm.transform.forward * 9f;
        enemy.velocity = -sm.transform.forward * 6f;
        w.Do("wait 0.5");
        Assert.True(ram.speedInDamage > 1f);
        Assert.True(ram.aud.isPlaying && ram.ps.isPlaying);
        Assert.InRange(sm.rammingCD, 0.4f, 1f);
        // The host's pilot deals the damage.
        Assert.Contains(enemy.GetComponent<shipProps>().parts, p => p.hp < p.props.maxHp);
        enemy.velocity = Vector3.zero;
        // During the cooldown, or below 1 damage, a contact does nothing.
        System.Reflection.MethodInfo hit = typeof(Ram).GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Collider col = enemy.GetComponentInChildren<Collider>();
        ram.ps.Stop();
        hit.Invoke(ram, new object[] { col });
        Assert.False(ram.ps.isPlaying);
        w.Do("wait 1");
        Assert.True(sm.rammingCD <= 0f);
        ram.ps.Stop();
        hit.Invoke(ram, new object[] { col });
        Assert.True(ram.speedInDamage < 1f);
        Assert.False(ram.ps.isPlaying);
    }

    int Seven()
    {
        return 7;
    }

    [Fact]
    public void EfficiencyIsEnginePressureOverWhatThePartsDraw()
    {
        World w = Aboard(2, out shipManager sm);
        engine eng = Part<engine>(sm);
        // 100 of pressure against the propellor's 10 and its spinning draw of 10.
        Assert.Equal(10, sm.PressureDraw);
        Assert.Equal(1f, sm.efficiency);
        eng.partData.hp = 10;
        eng.damageEngine(70);
        sm.uLift = 1;
        w.Do("frames 1");
        // 25 against 10 + 10 + the ballast's 10 while lifting.
        Assert.Equal(25f / 30f, sm.efficiency, 3);
        // A new delegate of the same method removes the draw subscribed before.
        sm.SubscribeDraw(Seven);
        Assert.Equal(27, sm.PressureDraw);
        sm.UnsubscribeDraw(new shipManager.GetPressureDraw(Seven));
        Assert.Equal(20, sm.PressureDraw);
        eng.partData.hp = 0;
        eng.damageEngine(10);
        w.Do("frames 2");
        Assert.Equal(0f, sm.efficiency);
        Assert.Equal(shipManager.ShipState.disabled, sm.shipState);
    }

    [Fact]
    public void DisabledShipsRecoverWhenRepairedButDeadOnesFall()
    {
        World w = Aboard(2, out shipManager sm);
        balloon bal = Part<balloon>(sm);
        bal.partData.hp = 0;
        bal.recalcLift(60);
        Assert.Equal(shipManager.ShipState.disabled, sm.shipState);
        bal.partData.hp = 60;
        bal.recalcLift(-60);
        Assert.Equal(shipManager.ShipState.alive, sm.shipState);
        // The helm is the root part: with it gone the ship is dead, and a wreck has no lift.
        GMData.GMDataScript.checkForDisabled = false;
        sm.sProps.controlStation.GetComponent<shipPart>().disablePart();
        Assert.Equal(shipManager.ShipState.dead, sm.shipState);
        Assert.True(GMData.GMDataScript.checkForDisabled);
        float y = sm.transform.position.y;
        w.Do("wait 1");
        Assert.True(sm.transform.position.y < y - 3f);
    }
}
