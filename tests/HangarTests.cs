using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The hangar (scene 0): part tooltips (D1), undo backups (D2), the build wand (D3), going back to the hangar (A4),
// building with the wand and the ship saves.
public class HangarTests
{
    static garage Garage { get { return garage.garageObj.GetComponent<garage>(); } }

    [Fact]
    public void SelectingAPartShowsItsFiguresAfterTheTooltipCloses()
    {
        World w = new World("hangar");
        UI_HangarManager tip = UI_HangarManager.HangarHUD;
        // With no ship there is no pressure supply, so the propellor's draw shows as Infinity.
        w.Do("call Garage garage selectPart 2", "frames 2");
        Assert.Equal(new[] { "Propellor", "5", "Infinity", "% Pressure Draw" }, new[] { tip.partName.text, tip.e0.text, tip.e1.text, tip.e1l.text });
        Assert.Equal(1, tip.a.GetInteger("TipType"));
        // Dune has one engine (100) and two cannons (15 each) in group 0.
        w.Do("click Load_Ship", "call Garage garage selectPart 7", "wait 1");
        Assert.Equal(new[] { "Fixed Cannon", "12", 0.15f.ToString("P1"), "1", 0.3f.ToString("P1") }, new[] { tip.partName.text, tip.e0.text, tip.e1.text, tip.e2.text, tip.e3.text });
        Assert.Equal(3, tip.a.GetInteger("TipType"));
        Assert.Equal(1f, tip.a.GetFloat("Blend"));
        // Something without cubeProps closes it.
        w.Do("call Part_Tooltip UI_HangarManager UpdateToolTips Garage", "wait 1");
        Assert.Equal(-0.25f, tip.a.GetFloat("Blend"));
    }

    [Fact]
    public void BackupsAreInactiveCopiesAndTheHistoryStopsAtAHundred()
    {
        World w = new World("hangar");
        w.Do("click Load_Ship");
        hitpoints cube = Garage.partsThatExist[0].GetComponent<hitpoints>();
        for (int i = 0; i < 3; i++)
            cube.createBackup(2);
        Assert.Equal(2, cube.backupCt);
        Assert.All(cube.backup, b => Assert.False(b.activeSelf));
        // Back at the first backup, as an undo leaves it, a new cube drops the two redo copies.
        GameObject[] redo = { cube.backup[1], cube.backup[2] };
        cube.backupCt = 0;
        cube.createBackup(2);
        w.Do("frames 1");
        Assert.Equal(2, cube.backup.Count);
        Assert.All(redo, b => Assert.True(b == null));
        for (int i = 0; i < 100; i++)
            cube.createBackup(2);
        Assert.Equal(100, garage.undoCubes.Count);
        Assert.Equal(100, garage.undoReason.Count);
    }

    [Fact]
    public void TheWandHoldsAColliderFreeScaledCopy()
    {
        World w = new World("hangar");
        w.Do("call Garage garage selectPart 0", "call Garage garage selectPart 1");
        currentCube wand = World.Find<currentCube>("Build Wand");
        Assert.Equal(1, wand.transform.childCount);
        Assert.Equal("Balloon(Clone)", wand.subObj.name);
        Assert.Null(wand.subObj.GetComponentInChildren<Collider>());
        // 0.2 x scale 1 x handScale 0.5.
        Assert.True(wand.transform.localScale == Vector3.one * 0.1f);
    }

    [Fact]
    public void LeavingForTheHangarShowsAndLoadsTheLastShip()
    {
        World w = new World("hangar");
        w.Do("select Ship_Names 2", "click Load_Ship", "load sandbox", "click Play_Solo", "wait 1");
        // While playing To Hangar is hidden, so a click on it does nothing; Disconnect in the menu shows it.
        Assert.Contains("! To_Hangar is hidden", w.Do("click To_Hangar", "frames 2"));
        Assert.True(NetworkServer.active);
        w.Do("key Tab", "click Disconnect", "click To_Hangar", "frames 2");
        Dropdown names = Garage.nameLoader.GetComponent<Dropdown>();
        Assert.Equal("hangar", SceneManager.GetActiveScene().name);
        Assert.False(NetworkServer.active);
        Assert.Equal(2, names.value);
        Assert.Equal("Short", names.captionText.text);
        Assert.Equal(17, Garage.partsThatExist.Count);
        Assert.Equal(17, localPlayer.localBottle.shipFile.objID.Length);

        // From the lobby menu: a last ship with no save is shown but loads nothing and leaves the choice.
        PlayerPrefs.SetString("lastShip", "Gone");
        GameObject net = new GameObject("network");
        net.tag = "network";
        net.AddComponent<NetworkLobbyManager>().StartHost();
        GameObject menu = new GameObject("Menu", typeof(InputField));
        menu.AddComponent<DMManager>().ipField = menu;
        menu.GetComponent<DMManager>().toHangar();
        w.Do("frames 2");
        names = Garage.nameLoader.GetComponent<Dropdown>();
        Assert.Equal("Gone", names.captionText.text);
        Assert.Equal(0, names.value);
        Assert.Empty(Garage.partsThatExist);
        Assert.True(menu == null && net == null);

        // From the sandbox menu as well: the choice is left and the menu goes.
        w.Do("load sandbox", "click Play_Solo", "wait 1", "key Tab", "click Disconnect", "click To_Hangar", "frames 2");
        Assert.Equal("Gone", Garage.nameLoader.GetComponent<Dropdown>().captionText.text);
        Assert.DoesNotContain(Host.LiveObjects(), g => g.GetComponent<multiBattleBegin>() != null);
    }

    [Fact]
    public void TheWandBuildsAShipThatSavesAndSailsInTheSandbox()
    {
        World w = new World("hangar");
        // The first part goes to the grid's centre, the next against the hull's face the camera looks at (-z).
        w.Do("click Pick_Hull", "button lmb tap", "click Pick_Helm", "button lmb tap");
        Assert.Equal("Save your ship", QuestManager.qm.allQuests[0].questMenu.objectiveText.text);
        // From below, the two-cell balloon would reach into the hull, so nothing is added; from above it goes on top.
        w.Do("click Pick_Balloon", "mouse 0 90", "button lmb tap");
        Assert.Equal(2, Garage.partsThatExist.Count);
        w.Do("mouse 0 -180", "button lmb tap", "type Save_Name Kite");
        Assert.Equal("0 24 24 24 0 0 0 1 0\n6 24 24 23 0 0 0 1 0\n1 24 25 24 0 0 0 1 0\n", File.ReadAllText(Path.Combine(garage.saveFolder, "Kite.txt")));
        Assert.Equal(3, garage.undoCubes.Count);
        Assert.True(QuestManager.qm.IsComplete(0));
        w.Do("load sandbox", "click Play_Solo", "wait 1", "key C");
        shipProps ship = GMData.GMDataScript.allAirships[0].GetComponent<shipProps>();
        Assert.Equal(3, ship.parts.Length);
        Assert.NotNull(ship.controlStation);
    }

    [Fact]
    public void ABuiltInShipLoadsAndSavesToTheSameText()
    {
        World w = new World("hangar");
        w.Do("click Load_Ship", "type Save_Name Copy");
        Assert.Equal(File.ReadAllText(Path.Combine(garage.saveFolder, "Dune.txt")), File.ReadAllText(Path.Combine(garage.saveFolder, "Copy.txt")));
        Assert.Equal("Copy", PlayerPrefs.GetString("lastShip"));
    }
}
