using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The player's jobs (G1, G8-G12, G14, G16-G18 and the snow) on Dune, the hangar's first ship, built as the player's own
// in the sandbox on a host (G18, and G8's wait in a recon pod, on a deathmatch client); and the rules they rest on:
// scrap clamping, the fall damage formula.
public class PlayerTests
{
    // The hangar's ship (0 Dune, 1 Exam, 2 Short, 3 Undertow) built as the player's own in the sandbox (C): the player
    // stands at its helm.
    public static World Own(int ship, out shipManager sm, int invertLook = 0)
    {
        World w = new World("hangar");
        // Mouse look reads these at the start.
        PlayerPrefs.SetFloat("sensitvity", 100);
        PlayerPrefs.SetInt("invertLook", invertLook);
        w.Do("select Ship_Names " + ship, "click Load_Ship", "load sandbox", "click Play_Solo", "wait 1", "key C");
        sm = GMData.GMDataScript.allAirships[0].GetComponent<shipManager>();
        return w;
    }

    // Dune built as the player's own, held still so its deck stays level, the HUD on (Tab twice).
    public static World Aboard(out shipManager sm, int invertLook = 0)
    {
        World w = Own(0, out sm, invertLook);
        sm.rb.isKinematic = true;
        // C carries the player there from its fall at the spawn without stopping the fall's clock. It lands.
        Pc.hpModule.resetFallTimer();
        w.Do("key Tab", "key Tab", "wait 0.5");
        return w;
    }

    public static playercontrol Pc => playercontrol.localPC.GetComponent<playercontrol>();

    public static string Note() => CrosshairManager.crosshair.note.text;

    public static int Count(string clone) => Host.LiveObjects().Count(g => g.name == clone + "(Clone)");

    // A second player, another machine's client: the host sees its third-person body (its battle player, not a lobby
    // player, which is tagged Player too).
    public static playerHP Join(World w, out NetworkClient other)
    {
        other = new NetworkClient();
        other.Connect("any", 7777);
        // The position sync holds a new player's avatar for its first second.
        w.Do("wait 1");
        return GameObject.FindGameObjectsWithTag("Player").Select(p => p.GetComponent<playerHP>()).First(p => p != null && p.gameObject != playercontrol.localPC);
    }

    public static T Part<T>(shipManager sm) where T : Component => sm.GetComponentInChildren<T>();

    // Stands the player at an offset in cells from a deck-level part (beside it on the deck, or on top of it), looking at
    // the part's centre; carried off its platform there, as the game's own moves do.
    internal static void Look(World w, Component part, Vector3 offset)
    {
        playercontrol pc = Pc;
        pc.activePlatform = null;
        pc.transform.position = part.transform.TransformPoint(offset + new Vector3(0, 0.13f, 0));
        Aim(w, part.transform.position);
    }

    // The player's eye 1.6 m above and 0.9 m behind a part, looking at its centre (off its platform, as above).
    internal static void Look(World w, GameObject target)
    {
        Pc.activePlatform = null;
        Pc.transform.position = target.transform.TransformPoint(new Vector3(0, 1.6f, 0.9f)) - Vector3.up * Pc.camHeight;
        Aim(w, target.transform.position);
    }

    // Turns the player and its camera to look at a point.
    internal static void Aim(World w, Vector3 at)
    {
        playercontrol pc = Pc;
        Vector3 d = at - pc.transform.position - Vector3.up * pc.camHeight;
        pc.transform.rotation = Quaternion.LookRotation(new Vector3(d.x, 0, d.z));
        pc.cam.GetComponent<cameraControl>().v3Rotate.x = Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
        pc.hpModule.resetFallTimer();
        w.Do("frames 1");
    }

    [Fact]
    public void G1_G14_EActsOnThePartLookedAtAndAChannelNeedsEHeld()
    {
        World w = Aboard(out shipManager sm);
        playercontrol pc = Pc;
        playerInventory inv = pc.GetComponent<playerInventory>();
        scrapBox box = Part<scrapBox>(sm);
        Look(w, box, Vector3.left);
        Assert.Equal("E: Refill Scrap: 40.0", Note());
        Assert.Equal(1.5f, CrosshairManager.crosshair.baseBloomMult);
        // Half the channel, then E released: the player was held still, and nothing is taken.
        w.Do("key E down", "wait 0.5");
        Assert.InRange(CrosshairManager.crosshair.spinOverride, 0.4f, 0.6f);
        Assert.True(CrosshairManager.crosshair.channelRing.enabled);
        Assert.Equal(0f, pc.speedMod);
        w.Do("key E up", "frames 1");
        Assert.Equal(0f, CrosshairManager.crosshair.spinOverride);
        Assert.Equal(1f, pc.speedMod);
        // Looking away cancels too.
        w.Do("key E down", "wait 0.5");
        Aim(w, box.transform.position + Vector3.up * 3);
        Assert.Equal("", Note());
        Assert.Equal(0f, CrosshairManager.crosshair.spinOverride);
        Assert.Equal(40f, box.scrapCount);
        // A full second: with 80 scrap the box gives the 20 there is room for.
        inv.scrap = 80;
        w.Do("key E up");
        Look(w, box, Vector3.left);
        w.Do("key E down", "wait 1.1", "key E up");
        Assert.Equal(100f, inv.scrap);
        Assert.Equal(20f, box.scrapCount);
        Assert.Equal(1f, World.Find<UnityEngine.UI.Image>("Scrap Bar").fillAmount);
        // The hint is redrawn when the gaze comes back.
        Aim(w, box.transform.position + Vector3.up * 3);
        Look(w, box, Vector3.left);
        Assert.Equal("Inventory Full", Note());
        // Another team's box channels ten times slower.
        inv.scrap = 0;
        w.Do("key N");
        scrapBox theirs = Part<scrapBox>(GMData.GMDataScript.allAirships[1].GetComponent<shipManager>());
        Look(w, theirs, Vector3.left);
        w.Do("key E down", "wait 1.1");
        Assert.InRange(CrosshairManager.crosshair.spinOverride, 0.1f, 0.12f);
        Assert.Equal(0f, inv.scrap);
        // Scrap stays within 0 and maxScrap.
        inv.scrap = 130;
        Assert.Equal(100f, inv.scrap);
        inv.scrap -= 150;
        Assert.Equal(0f, inv.scrap);
        // A tagged collider with nothing to activate shows no hint, and E there does nothing.
        w.Do("key E up");
        GameObject sign = new GameObject("Sign", typeof(BoxCollider));
        sign.tag = Scenes.ActivatableTag;
        sign.transform.position = pc.cam.transform.position + pc.cam.transform.forward;
        w.Do("frames 1");
        Assert.Equal("", Note());
        Assert.DoesNotContain("Exception", w.Do("key E", "frames 1"));
    }

    [Fact]
    public void G8_ADeadPlayerDropsEverythingAndComesBackInAReconPod()
    {
        // A sandbox match (mode sand) with an AI captain's Dune, held still. With no home ship: the player spawn.
        World w = WeaponTests.Solo("click Captain_Team_1");
        shipManager sm = GMData.GMDataScript.allAirships[0].GetComponent<shipManager>();
        sm.rb.isKinematic = true;
        playercontrol pc = Pc;
        playerInventory inv = pc.GetComponent<playerInventory>();
        reconPod pod = Part<reconPod>(sm);
        // The sandbox shows the arms.
        Assert.True(pc.skeleton.transform.GetChild(0).GetComponent<Renderer>().enabled);
        // A few steps off the spawn, on the terrain, the player dies, and comes back there to stay. On a host the
        // command alone lowers its hp: one body.
        w.Do("key Tab", "key Tab", "key W down", "wait 1", "key W up", "call localPC playerHP Suicide", "wait 1");
        Assert.True(Vector3.Distance(Player.Find("Player Spawn").transform.position, pc.transform.position) < 0.5f);
        Assert.Equal(1, Count("Dead Body"));
        // Its pod made the home ship, the player comes back in the first pod at once.
        w.Do("wait 1");
        Look(w, pod.gameObject);
        w.Do("key E");
        ToolTests.Take(w, sm, 4);
        pc.cam.GetComponent<cameraControl>().ToggleZoom();
        pc.hpModule.hp = 0;
        w.Do("frames 1");
        Assert.Equal(2, Count("Dead Body"));
        // Dressed as the player: no captain's pad, helmet 0.
        PlayerDummy body = World.Find<PlayerDummy>("Dead Body(Clone)");
        Assert.Equal(new[] { false, true, false }, new[] { body.shoulderPad.activeSelf, body.helmets[0].activeSelf, body.helmets[1].activeSelf });
        Assert.True(Vector3.Distance(pod.transform.TransformPoint(pod.respawnPosition), pc.transform.position) < 0.3f);
        Assert.Equal(100f, pc.hpModule.hp);
        Assert.Null(pc.activeTool);
        Assert.False(Player.Find("Tool Slot 1").transform.GetChild(4).gameObject.activeSelf);
        Assert.Equal(0f, inv.scrap);
        Assert.False(pc.cam.GetComponent<cameraControl>().zoom);
        Assert.True(Player.Find("Death Message").activeSelf);
        // A clip's Blackout event covers the screen for 1.5 s.
        w.Do("call Arms animationManager Blackout");
        Assert.True(UI_HUDManager.HUDCanvas.blackout.activeSelf);
        w.Do("wait 1.5");
        Assert.False(UI_HUDManager.HUDCanvas.blackout.activeSelf);
    }

    // G8 on a deathmatch client, the captain of Dune against an AI: the dead player waits in its home ship's free recon
    // pod, which every machine then holds as busy; when the ship loses its pressure meanwhile, the pod is free again.
    [Fact]
    public void G8_ADeathmatchClientWaitsInAReconPodThatALostShipFreesAgain()
    {
        using Start server = LobbyTests.ServerStart("click Add_AI_Team_2");
        World w = LobbyTests.Joined(server, 0);
        w.Do("wait 1.1", "click Captain_Team_1");
        World.Until(() => LobbyTests.Text("Captain 1-1 Label") == "Me", w, server);
        server.Do("wait 60");
        w.Do("wait 60", "click Ready_Up");
        World.Until(() => GMData.GMDataScript != null && GMData.GMDataScript.matchStarted, w, server);
        shipManager sm = Pc.homeShip.GetComponent<shipManager>();
        reconPod pod = Part<reconPod>(sm);
        w.Do("call localPC playerHP Suicide");
        World.Until(() => pod.busy, w, server);
        // Its engine lost, the ship has no pressure left.
        engine eng = Part<engine>(sm);
        eng.partData.hp = 0;
        eng.damageEngine(eng.partData.props.maxHp);
        World.Until(() => !pod.busy, w, server);
    }

    // Drops the player from a height above the deck behind the helm and returns the hp it lost.
    static float Drop(World w, shipManager sm, float height)
    {
        playerHP hp = Pc.hpModule;
        float before = hp.hp;
        Pc.transform.position = sm.sProps.controlStation.transform.TransformPoint(new Vector3(0, 0.13f + height, 1));
        w.Do("wait 3");
        return before - hp.hp;
    }

    [Fact]
    public void G9_ALongFallHurtsUnlessJustTeleported()
    {
        World w = Aboard(out shipManager sm);
        // 12 m take about 1.26 s, a quarter second past the 1 s threshold: 0.26 squared times 4, taken once on a host
        // (its own command).
        Assert.InRange(Drop(w, sm, 12), 0.2f, 0.35f);
        // Straight after a teleport the first 30 steps do not count.
        Pc.hpModule.fallDmgImmune();
        Assert.Equal(0f, Drop(w, sm, 12));
        // 30 m, 2 s: 1 squared times 4.
        Assert.InRange(Drop(w, sm, 30), 3.75f, 4.25f);
        Assert.Equal(Pc.hpModule.hp / 100, World.Find<UnityEngine.UI.Image>("HP Bar").fillAmount);
    }

    [Fact]
    public void G10_I3_ThePlayerWalksJumpsCrouchesClimbsAndRidesTheShipUnderTheSnow()
    {
        World w = Aboard(out shipManager sm);
        playercontrol pc = Pc;
        Transform helm = sm.sProps.controlStation.transform, snow = Player.Find("Snow").transform;
        Assert.Same(pc.transform, snow.parent);
        Assert.Equal(new Vector3(0, 6, 0), snow.localPosition);
        // W walks toward the bow until the engine; the snow's top leans into the walk, so it falls back past the player.
        pc.transform.position = helm.TransformPoint(new Vector3(0, 0.13f, 1));
        Aim(w, helm.TransformPoint(new Vector3(0, 0.58f, 3)));
        w.Do("key W down", "wait 0.3");
        Assert.True(Vector3.Dot(snow.up, helm.forward) > 0.05f);
        Assert.True(pc.skeleton.GetComponent<Animator>().GetFloat("speed") > 0.1f);
        w.Do("key W up", "wait 0.3");
        Assert.InRange(helm.InverseTransformPoint(pc.transform.position).z, 1.5f, 2.25f);
        // Space jumps.
        float y = pc.transform.position.y;
        w.Do("key Space", "frames 8");
        Assert.True(pc.transform.position.y > y + 0.4f);
        // LeftControl crouches; under a ceiling the player stays down.
        w.Do("wait 1", "key LeftControl down", "wait 0.3");
        Assert.Equal(0.75f, pc.cc.height, 3);
        GameObject ceiling = new GameObject("Ceiling", typeof(BoxCollider));
        ceiling.layer = 8;
        ceiling.transform.position = pc.transform.position + Vector3.up * 0.6f;
        ceiling.transform.localScale = new Vector3(1, 0.1f, 1);
        w.Do("key LeftControl up", "wait 0.3");
        Assert.Equal(0.75f, pc.cc.height, 3);
        Object.Destroy(ceiling);
        w.Do("wait 0.3");
        Assert.Equal(1.25f, pc.cc.height, 3);
        // The ladder let down (E), W and Space climb its outer side up onto it; from then on the player rides the ship.
        deployableLadder ladder = Part<deployableLadder>(sm);
        Look(w, ladder, new Vector3(0, 1, 0.4f));
        w.Do("key E", "wait 4");
        pc.transform.position = ladder.transform.TransformPoint(new Vector3(0.8f, -1.3f, 0));
        Aim(w, ladder.transform.TransformPoint(new Vector3(-2, -0.85f, 0)));
        w.Do("key W down", "key Space down", "wait 0.2");
        Assert.True(pc.ladderMode);
        w.Do("wait 2", "key W up", "key Space up", "wait 0.5");
        Assert.False(pc.ladderMode);
        Vector3 on = ladder.transform.InverseTransformPoint(pc.transform.position);
        Assert.InRange(on.y, 1.1f, 1.15f);
        Assert.Same(sm.transform, pc.activePlatform);
        sm.transform.position += new Vector3(3, 0, 0);
        w.Do("frames 2");
        Assert.True(Vector3.Distance(on, ladder.transform.InverseTransformPoint(pc.transform.position)) < 0.05f);
        // A platform that is one of the ship's parts carries the player as well.
        pc.activePlatform = helm;
        w.Do("frames 2");
        Assert.True(Vector3.Distance(on, ladder.transform.InverseTransformPoint(pc.transform.position)) < 0.05f);
    }

    [Fact]
    public void G11_WaterSlowsThePlayerAndShowsItsOverlayWithTheHeadUnder()
    {
        World w = Aboard(out shipManager sm);
        playercontrol pc = Pc;
        GameObject overlay = UI_HUDManager.HUDCanvas.waterOverlay;
        Transform water = Part<waterManager>(sm).transform.parent;
        pc.transform.position = water.TransformPoint(new Vector3(0, 0.13f, 0));
        w.Do("frames 3");
        Assert.True(pc.waterMode);
        Assert.Equal(0.75f, pc.speedMod);
        Assert.Equal(1, Count("Splash"));
        Assert.False(overlay.activeSelf);
        // Crouching puts the head more than 0.4 under the surface.
        w.Do("key LeftControl down", "wait 0.4");
        Assert.True(overlay.activeSelf);
        Assert.Equal(1, Count("Submerge"));
        w.Do("key LeftControl up", "wait 0.4");
        Assert.False(overlay.activeSelf);
        Assert.Equal(1, Count("Emerge"));
        pc.transform.position = water.TransformPoint(new Vector3(1, 0.13f, 0));
        w.Do("frames 3");
        Assert.False(pc.waterMode);
        Assert.Equal(1f, pc.speedMod);
    }

    [Fact]
    public void G12_TheMouseTurnsAndPitchesWithinEightyFiveDegreesAndSpectatorsFly()
    {
        World w = Aboard(out shipManager sm, -1);
        playercontrol pc = Pc;
        Transform view = pc.cam.transform;
        float yaw = pc.transform.eulerAngles.y;
        // Sensitivity 100: 10 of mouse turn 20 degrees in a step; with invertLook negative, up looks down.
        w.Do("mouse 10 10");
        Assert.Equal(20f, Mathf.DeltaAngle(yaw, pc.transform.eulerAngles.y), 2);
        Assert.Equal(20f, view.localEulerAngles.x, 2);
        w.Do("mouse 0 -100");
        Assert.Equal(-85f, Mathf.DeltaAngle(0, view.localEulerAngles.x), 2);
        // The legacy camera script (never inverted) pitches only while no menu has focus.
        camera legacy = new GameObject("Legacy Camera").AddComponent<camera>();
        w.Do("key Tab", "mouse 0 10");
        Assert.Equal(0f, legacy.transform.localEulerAngles.x);
        w.Do("key Tab", "mouse 0 10");
        Assert.Equal(-20f, Mathf.DeltaAngle(0, legacy.transform.localEulerAngles.x), 2);
        // A capture-the-flag match has the HUD on from the start, and V flies the camera, faster with the mouse button
        // held, until V again.
        w = WeaponTests.Solo(mode: GameModesData.GameModes.ctf);
        pc = Pc;
        view = pc.cam.transform;
        Assert.Equal(UI_HUDManager.hudState.hud, UI_HUDManager.HUDCanvas.huds);
        w.Do("key V");
        Assert.Equal(UI_HUDManager.hudState.none, UI_HUDManager.HUDCanvas.huds);
        Vector3 at = view.position;
        w.Do("key W down", "wait 1");
        float cruise = Vector3.Distance(at, view.position);
        Assert.InRange(cruise, 8f, 14f);
        w.Do("button lmb down", "wait 1", "key W up", "button lmb up");
        Assert.True(Vector3.Distance(at, view.position) > cruise + 15f);
        w.Do("key V");
        Assert.Equal(new Vector3(0, pc.camHeight, 0), view.localPosition);
        Assert.Equal(UI_HUDManager.hudState.hud, UI_HUDManager.HUDCanvas.huds);
    }

    // What the other player's client reports every 0.07 s: its position on the ship.
    static void Report(World w, commands them, shipManager sm, Vector3 at, int times)
    {
        for (int i = 0; i < times; i++)
        {
            them.CmdSendPlayerPosV2(new BattlePlayerSync.PlayerState { relativePlatform = sm.gameObject, relativePosition = sm.transform.InverseTransformPoint(at) });
            w.Do("wait 0.07");
        }
    }

    [Fact]
    public void G16_G17_OtherPlayersAreBodiesThatPlantTheirFeetWalkLeanAndSwing()
    {
        World w = Aboard(out shipManager sm);
        playerHP them = Join(w, out _);
        Assert.Equal("localPC", playercontrol.localPC.name);
        Assert.All(Camera.allCameras, c => Assert.Same(playercontrol.localPC.transform, c.transform.root));
        Assert.False(them.GetComponent<CharacterController>().enabled || them.GetComponent<CapsuleCollider>().enabled);
        thirdPersonAnimationManager body = them.GetComponentInChildren<thirdPersonAnimationManager>();
        Animator a = body.GetComponent<Animator>();
        commands cmd = them.GetComponent<commands>();
        Transform helm = sm.sProps.controlStation.transform;
        // On the deck (come from the spawn), then a metre on: it walks, its feet let go.
        Report(w, cmd, sm, helm.TransformPoint(new Vector3(0, 0.13f, 1)), 4);
        Report(w, cmd, sm, helm.TransformPoint(new Vector3(0, 0.13f, 2)), 1);
        Assert.True(a.GetBool("isMoving"));
        Assert.True(body.lFootController.transition < 1f);
        // Standing and looking 30 degrees down, it leans and plants its feet on the deck.
        Report(w, cmd, sm, helm.TransformPoint(new Vector3(0, 0.13f, 2)), 4);
        cmd.CmdSendPlayerRot(them.gameObject, Quaternion.Euler(30, 0, 0));
        w.Do("wait 0.1");
        cmd.CmdSendPlayerRot(them.gameObject, Quaternion.Euler(30, 0, 0));
        w.Do("wait 0.4");
        Assert.False(a.GetBool("isMoving"));
        Assert.Equal((85 - 30) / 170f, a.GetFloat("lean"), 3);
        Assert.InRange(body.lFootIK.position.y - helm.TransformPoint(new Vector3(0, -0.45f, 2)).y, -0.01f, 0.01f);
        Assert.True(Vector3.Distance(body.lFoot.position, body.lFootIK.position) < 0.02f);
        Assert.Equal(0f, a.GetFloat("Height"));
        // Its swings, grip and shots as its client's commands arrive.
        MatchTests.Cmd(cmd, "CmdDamageSwing");
        Assert.True(a.ConsumeTrigger("Secondary Attack"));
        MatchTests.Cmd(cmd, "CmdRepairSwing");
        Assert.True(a.ConsumeTrigger("Primary Attack"));
        MatchTests.Cmd(cmd, "CmdAdjustGrip", true, 1);
        Assert.Equal(new[] { false, true, false, false, false }, body.tools.Select(t => t.activeSelf));
        Assert.Equal(1, a.GetInteger("Grip"));
        MatchTests.Cmd(cmd, "CmdFireRevolver", Vector3.one);
        Assert.Equal(Vector3.one, body.tools[1].GetComponent<Revolver>().lr.GetPosition(1));
        // At the deck's side edge, its left foot over it: that foot stands at its default height, by the other, and the
        // body stays up, not drawn toward the world's zero height.
        Report(w, cmd, sm, helm.TransformPoint(new Vector3(-1.5f, 0.13f, 2)), 4);
        w.Do("wait 0.5");
        Assert.InRange(body.lFootIK.position.y - helm.TransformPoint(new Vector3(0, -0.45f, 2)).y, -0.05f, 0.05f);
        Assert.InRange(body.transform.localPosition.y, -0.7f, -0.55f);
        // A knee turned about its own length keeps that turn through the solve: two copies of the left leg, one with
        // its knee at rest and one with it turned 40 degrees, reach for the same foot and end 40 degrees apart.
        Transform knee = body.lFootController.forearm;
        knee.localRotation = Quaternion.identity;
        playerIK straight = Object.Instantiate(body.lFootController);
        knee.localRotation = Quaternion.Euler(40, 0, 0);
        playerIK turned = Object.Instantiate(body.lFootController);
        straight.transition = turned.transition = 1;
        w.Do("frames 1");
        Assert.Equal(40f, Quaternion.Angle(straight.forearm.rotation, turned.forearm.rotation), 0);
    }
}
