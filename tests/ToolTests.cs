using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static PlayerTests;

// The tools (G2-G7, G13) from Dune's cabinets, on a host; animation events are called as the clips would (the arms'
// animationManager.hit, ToggleZoom). And the rules: equip timing, the menu (G15) and the HUD bits gating input.
public class ToolTests
{
    // Takes tool id (0 axe, 1 revolver, 2 morning star, 3 boarding charge, 4 spyglass) from its cabinet, standing on
    // it, and lets the equip finish.
    public static toolBase Take(World w, shipManager sm, int id)
    {
        toolCabinent cab = sm.GetComponentsInChildren<toolCabinent>().First(c => c.toolCarried.GetComponent<toolBase>().toolID == id);
        Look(w, cab, new Vector3(0, 1, 0.4f));
        w.Do("key E", "wait 0.4");
        return Pc.activeTool;
    }

    static Animator Arms => Pc.skeleton.GetComponent<Animator>();

    static playerInventory Inv => Pc.GetComponent<playerInventory>();

    // The part at the given offset, in cells, from Dune's helm; the player stands on the deck behind the helm.
    static shipPart Cell(shipManager sm, Vector3 offset)
    {
        Vector3 at = sm.sProps.controlStation.transform.TransformPoint(offset);
        return sm.sProps.parts.OrderBy(p => Vector3.Distance(p.transform.position, at)).First();
    }

    [Fact]
    public void G2_ACabinetHandsOutItsToolsAndTakesThemBack()
    {
        World w = Aboard(out shipManager sm);
        toolCabinent cab = Part<toolCabinent>(sm);
        Look(w, cab, new Vector3(0, 1, 0.4f));
        Assert.Equal("E: Take Boarding Axe: 2", Note());
        w.Do("key E", "wait 0.4");
        Assert.Equal(0, Pc.activeTool.toolID);
        Assert.Same(Pc.skeleton.GetComponent<animationManager>().rightHand.transform, Pc.activeTool.transform.parent);
        Assert.True(Player.Find("Tool Slot 1").transform.Find("Boarding Axe Icon").gameObject.activeSelf);
        Assert.Equal(1, cab.toolCount);
        Assert.Equal(new[] { true, false }, cab.hammers.Select(h => h.activeSelf));
        Assert.Equal("Return Tool", Note());
        w.Do("key E", "frames 1");
        Assert.Null(Pc.activeTool);
        Assert.False(Player.Find("Tool Slot 1").transform.Find("Boarding Axe Icon").gameObject.activeSelf);
        Assert.Equal(2, cab.toolCount);
        // Holstering between takes fills two slots and empties the cabinet, which then refuses.
        w.Do("key E", "wait 0.4", "key Alpha0", "wait 0.4", "key E", "wait 0.4", "key Alpha0", "wait 0.4", "key E", "wait 0.4");
        Assert.Equal(0, cab.toolCount);
        Assert.Equal("Empty", Note());
        Assert.Null(Pc.activeTool);
        Assert.True(Player.Find("Tool Slot 2").transform.Find("Boarding Axe Icon").gameObject.activeSelf);
        Assert.False(Player.Find("Tool Slot 3").transform.Find("Boarding Axe Icon").gameObject.activeSelf);
    }

    [Fact]
    public void G3_NumberKeysSwitchToolsOnceTheEquipHasRun()
    {
        World w = Aboard(out shipManager sm);
        toolBase axe = Take(w, sm, 0), gun = Take(w, sm, 1);
        Assert.Same(gun, Pc.activeTool);
        // The revolver reloads as it comes up.
        Assert.True(Arms.ConsumeTrigger("reloadRevolver"));
        Assert.Equal(new[] { Color.white, Color.yellow, Color.white }, UI_HUDManager.HUDCanvas.toolSlots.Select(i => i.color));
        w.Do("key Alpha1", "wait 0.3");
        Assert.Same(gun, Pc.activeTool);
        Assert.True(Arms.ConsumeTrigger("equipTool"));
        w.Do("wait 0.1");
        Assert.Same(axe, Pc.activeTool);
        Assert.False(gun.gameObject.activeSelf);
        Assert.Equal(0, Arms.GetInteger("Grip"));
        // A second key while the equip runs is ignored; an empty slot unequips.
        w.Do("key Alpha2", "key Alpha0", "wait 0.4");
        Assert.Same(gun, Pc.activeTool);
        w.Do("key Alpha3", "wait 0.4");
        Assert.Null(Pc.activeTool);
        Assert.Equal(-1, Arms.GetInteger("Grip"));
        Assert.All(UI_HUDManager.HUDCanvas.toolSlots, i => Assert.Equal(Color.white, i.color));
        // Keys need an idle hand.
        Arms.SetState(0, "swing");
        w.Do("key Alpha1", "wait 0.4");
        Assert.Null(Pc.activeTool);
        Arms.SetState(0, "idle");
        // A full inventory takes nothing more.
        Take(w, sm, 2);
        Take(w, sm, 4);
        Assert.Equal(2, sm.GetComponentsInChildren<toolCabinent>().First(c => c.toolName == "Spyglass").toolCount);
    }

    [Fact]
    public void G15_TabOpensTheMenuAndTheHudBitsGateInput()
    {
        World w = Aboard(out shipManager sm);
        Take(w, sm, 0);
        // The menu (Tab) frees the cursor and takes the HUD's bits: no tool keys, swings, E or walking.
        w.Do("key Tab");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.True(menus.mainMenu.activeSelf);
        Assert.Equal(UI_HUDManager.hudState.menus, UI_HUDManager.HUDCanvas.huds);
        toolCabinent cab = sm.GetComponentsInChildren<toolCabinent>().First(c => c.toolName == "Revolver");
        Look(w, cab, new Vector3(0, 1, 0.4f));
        w.Do("key Alpha0", "button lmb tap", "key E", "key W down", "wait 0.5", "key W up");
        Assert.Equal(0, Pc.activeTool.toolID);
        Assert.False(Arms.ConsumeTrigger("Axe Swing"));
        Assert.Equal(2, cab.toolCount);
        Assert.True(Vector3.Distance(cab.transform.TransformPoint(new Vector3(0, 1.13f, 0.4f)), Pc.transform.position) < 0.3f);
        w.Do("key Tab");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible || menus.mainMenu.activeSelf);
        Assert.Equal(UI_HUDManager.hudState.hud, UI_HUDManager.HUDCanvas.huds);
        w.Do("button lmb tap");
        Assert.True(Arms.ConsumeTrigger("Axe Swing"));
    }

    [Fact]
    public void G4_ASwingHurtsThePartOrPlayerItMeetsAndPartsGiveScrap()
    {
        World w = Aboard(out shipManager sm);
        playerHP them = Join(w, out NetworkClient other);
        Take(w, sm, 0);
        shipPart hull = Cell(sm, new Vector3(0, -1, 2));
        Look(w, sm.sProps.controlStation.transform, Vector3.forward);
        Aim(w, hull.transform.position);
        w.Do("button lmb tap");
        Assert.True(Arms.ConsumeTrigger("Axe Swing"));
        Assert.True(CrosshairManager.crosshair.bloom > 0f);
        // Only from an idle hand.
        Arms.SetState(0, "swing");
        w.Do("button lmb tap");
        Assert.False(Arms.ConsumeTrigger("Axe Swing"));
        Arms.SetState(0, "idle");
        // The clip's hit event: 20 damage through no armour, and half a scrap.
        w.Do("call Arms animationManager hit");
        Assert.Equal(80f, hull.hp);
        Assert.Equal(50.5f, Inv.scrap);
        Assert.True(CrosshairManager.crosshair.hitMarker.activeSelf);
        Assert.Equal(1, Count("Hit Effect"));
        // Armour beyond the axe's penetration (5) stops it all.
        hull.props.damageReduction = 30;
        w.Do("call Arms animationManager hit");
        Assert.Equal(80f, hull.hp);
        Assert.Equal(50.5f, Inv.scrap);
        Assert.Equal(1, Count("Glance Effect"));
        // A player: 20, taken once on a host (by its command). Others see the hit.
        them.transform.position = Pc.transform.position + Pc.transform.forward;
        Aim(w, them.transform.position + Vector3.up * 0.3f);
        w.Do("call Arms animationManager hit");
        Assert.Equal(80f, them.hp);
        Assert.Contains(other.rpcs, r => r.Key == "RpcMeleeHitEffect");
        w.Do("wait 3.5");
        Assert.Equal(0, Count("Hit Effect"));
        // A swing at nothing shows its miss at the end of its reach.
        Aim(w, Pc.transform.position + Vector3.up * 5);
        w.Do("call Arms animationManager hit");
        Assert.InRange(Vector3.Distance(Pc.cam.transform.position, Player.Find("Miss Effect(Clone)").transform.position), 1.9f, 2.1f);
    }

    [Fact]
    public void G5_TheMorningStarMendsAPartAndItsDamagedNeighboursForScrap()
    {
        World w = Aboard(out shipManager sm);
        Take(w, sm, 2);
        shipPart hull = Cell(sm, new Vector3(0, -1, 2)), next = Cell(sm, new Vector3(0, -1, 3));
        hull.hp = 50;
        next.hp = 80;
        Look(w, sm.sProps.controlStation.transform, Vector3.forward);
        Aim(w, hull.transform.position);
        w.Do("button rmb tap");
        Assert.True(Arms.ConsumeTrigger("Star Repair"));
        // 20 for a scrap, and 10 for half a scrap to each damaged neighbour.
        w.Do("call Arms animationManager hit");
        Assert.Equal(70f, hull.hp);
        Assert.Equal(90f, next.hp);
        Assert.Equal(48.5f, Inv.scrap);
        Assert.Equal(1, Count("Repair Effect"));
        // Nothing to mend: nothing spent.
        hull.hp = next.hp = 100;
        w.Do("call Arms animationManager hit");
        Assert.Equal(48.5f, Inv.scrap);
        Assert.NotEqual(0, Count("Glance Effect"));
    }

    [Fact]
    public void G6_ABoardingChargeSticksToAPartAndBlowsAfterItsFuse()
    {
        World w = Aboard(out shipManager sm);
        Take(w, sm, 3);
        shipPart hull = Cell(sm, new Vector3(0, -1, 2));
        Look(w, sm.sProps.controlStation.transform, Vector3.forward);
        // With no part under the crosshair it stays in hand.
        Aim(w, Pc.transform.position + Vector3.up * 5);
        w.Do("button lmb tap", "call Arms animationManager hit");
        Assert.True(Arms.ConsumeTrigger("Place Charge"));
        Assert.Equal(3, Pc.activeTool.toolID);
        Aim(w, hull.transform.position);
        w.Do("button lmb tap", "call Arms animationManager hit");
        ArmedCharge charge = World.Find<ArmedCharge>("Armed Charge(Clone)");
        Assert.Same(hull.transform, charge.parent);
        Assert.Same(sm.transform, charge.transform.parent);
        Assert.Same(playercontrol.localPC, charge.placer);
        Assert.Null(Pc.activeTool);
        Assert.False(Player.Find("Tool Slot 1").transform.GetChild(3).gameObject.activeSelf);
        // 60 damage after 5 s.
        w.Do("wait 4.9");
        Assert.Equal(100f, hull.hp);
        w.Do("wait 0.2");
        Assert.Equal(40f, hull.hp);
        Assert.True(charge == null);
        ParticleSystem boom = World.Find<ParticleSystem>("Detonation");
        Assert.True(boom.isPlaying && boom.transform.parent == null);
    }

    [Fact]
    public void G7_TheRevolverShootsWhereItLooksWiderOnTheMoveAndHardestAtTheHead()
    {
        World w = Aboard(out shipManager sm);
        playerHP them = Join(w, out _);
        Revolver gun = (Revolver)Take(w, sm, 1);
        Transform helm = sm.sProps.controlStation.transform;
        Pc.transform.position = helm.TransformPoint(new Vector3(0, 0.13f, 1));
        them.transform.position = helm.TransformPoint(new Vector3(0, 0.13f, 2.5f));
        Aim(w, them.transform.position + Vector3.up * 0.3f);
        w.Do("button lmb tap");
        Assert.True(Arms.ConsumeTrigger("Revolver Fire") && gun.selfA.ConsumeTrigger("Fire"));
        Assert.Equal(0.6f, Pc.reloadTime);
        // Standing still it goes where it looks: 25 (once on a host, as for a swing).
        Assert.Equal(Vector2.zero, gun.e);
        Assert.Equal(75f, them.hp);
        Assert.True(Vector3.Distance(gun.barrelTip.transform.position, gun.lr.GetPosition(0)) < 0.05f);
        Assert.True(Vector3.Distance(them.transform.position + Vector3.up * 0.3f, gun.lr.GetPosition(1)) < 0.4f);
        Assert.True(gun.ps.isPlaying && gun.audSrc.isPlaying);
        Assert.InRange(gun.lr.material.GetColor("_Color").a, 0.45f, 0.5f);
        // Not while the gun's own animation plays.
        gun.selfA.SetState(0, "fire");
        w.Do("button lmb tap");
        Assert.Equal(75f, them.hp);
        gun.selfA.SetState(0, "idle");
        // The head takes 2.5 times as much (after the gun's 0.6 s).
        them.hp = 100;
        Aim(w, them.transform.position + Vector3.up * 0.82f);
        w.Do("wait 0.6", "button lmb tap");
        Assert.Equal(100f - 62.5f, them.hp);
        // On the move (the other player stepped aside, short of the engine) the shot strays; a miss still draws the
        // tracer out to the gun's reach, and shows its miss there.
        them.transform.position = helm.TransformPoint(new Vector3(3, 0.13f, 2.5f));
        Aim(w, Pc.transform.position + new Vector3(0, 10, 3));
        w.Do("key W down", "wait 0.3", "button lmb tap", "key W up");
        Assert.InRange(gun.e.magnitude, 0.001f, 0.5f * 5);
        Assert.InRange(Vector3.Distance(Pc.cam.transform.position, gun.lr.GetPosition(1)), 59f, 62f);
        Assert.True(Vector3.Distance(gun.lr.GetPosition(1), Player.Find("Miss Effect(Clone)").transform.position) < 0.01f);
    }

    [Fact]
    public void G13_TheSpyglassZoomsTenfoldAndBack()
    {
        World w = Aboard(out shipManager sm);
        cameraControl view = Pc.cam.GetComponent<cameraControl>();
        Take(w, sm, 4);
        // Held, the button raises the glass once; the clip's event zooms both cameras and the look.
        w.Do("button lmb down", "frames 2", "button lmb up");
        Assert.True(Arms.ConsumeTrigger("Spyglass"));
        Assert.False(Arms.ConsumeTrigger("Spyglass"));
        w.Do("call Arms animationManager ToggleZoom");
        Assert.True(view.zoom);
        Assert.Equal(new[] { 6f, 6f, 10f, 10f }, new[] { view.cam.fieldOfView, view.fpCam.fieldOfView, view.sensitivity, Pc.sensitvity });
        // Raising it again works while zoomed, even out of idle; the event zooms back out.
        Arms.SetState(0, "zoomed");
        w.Do("button lmb tap", "call Arms animationManager ToggleZoom");
        Assert.True(Arms.ConsumeTrigger("Spyglass"));
        Assert.Equal(new[] { 60f, 60f, 100f, 100f }, new[] { view.cam.fieldOfView, view.fpCam.fieldOfView, view.sensitivity, Pc.sensitvity });
        // Not zoomed, UnZoom leaves it.
        view.UnZoom();
        Assert.False(view.zoom);
        Assert.Equal(60f, view.cam.fieldOfView);
    }
}
