/*
 * Builds ships from text saves through AirshipGenerator and checks where they land and how they
 * are laid out. Save turns inline text into a saveData2, which is then fed to FileToShip,
 * AsyncFileToShip, SaveToDisplay or the bottle copier. Each test loads its own World scene. Some
 * drive it with key, click and frame commands; others call the builders directly and inspect
 * parts, rigidbody values and network identities.
 */
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Ships built from saves: the sandbox keys (H7), bottled ships (D4), the lobby's one-part-a-frame build and previews
// (C4), and the layout rules (neighbours, centre of mass, inertia).
public class ShipBuildTests
{
    /// <summary>
    /// Encodes the text as UTF-8 bytes for TextToSave, so a layout can be written inline with one
    /// part per line.
    /// </summary>
    static saveData2 Save(string text)
    {
        return AirshipGenerator.TextToSave(Encoding.UTF8.GetBytes(text));
    }

    [Fact]
    public void SandboxKeysSpawnShipsWhereNothingIsNear()
    {
        World w = new World("hangar");
        w.Do("select Ship_Names 2", "click Load_Ship", "load sandbox", "click Play_Solo", "wait 1");
        // Z, N and M take points 2, 3 and 1; Z again finds point 2 taken. C always takes point 0.
        w.Do("key Z", "key N", "key M", "key Z", "key C");
        GameObject[] ships = GMData.GMDataScript.allAirships.ToArray();
        GameObject[] points = World.Find<spawnManager>("Spawn Manager").spawnPoints;
        Assert.Equal(4, ships.Length);
        Assert.All(ships.Zip(new[] { 2, 3, 1, 0 }), s => Assert.True(Vector3.Distance(s.First.transform.position, points[s.Second].transform.position) < 1f));
        // Z and N spawn team 1 ships and M and C spawn team 0 ships; only C's ship, the player's
        // own, is not AI.
        Assert.Equal(new[] { 1, 1, 0, 0 }, ships.Select(s => s.GetComponent<shipManager>().team));
        Assert.Equal(new[] { true, true, true, false }, ships.Select(s => s.GetComponent<shipManager>().isAI));
        // ships[3] is the one C built from Ship_Names 2, the design selected in the hangar.
        Assert.Equal(17, ships[3].GetComponent<shipProps>().parts.Length);
        Assert.All(ships, s => Assert.NotEqual(0u, s.GetComponent<NetworkIdentity>().netId.Value));
        GameObject helm = ships[3].GetComponent<shipProps>().controlStation;
        Assert.Same(ships[3], playercontrol.localPC.GetComponent<playercontrol>().homeShip);
        // Unity's Vector3 == compares within a small tolerance, so this checks that the player was
        // placed at the helm's (0, 0.9, 0.9) offset.
        Assert.True(playercontrol.localPC.transform.position == helm.transform.TransformPoint(new Vector3(0f, 0.9f, 0.9f)));
    }

    [Fact]
    public void ABottledShipIsCopiedIntoANewNode()
    {
        World w = new World("sandbox");
        // The source ship, built at the origin from AI save 3, is copied into a new node at height
        // 200. The copy must keep its 17 parts as direct children and match the source's mass and
        // inertia tensor.
        GameObject ship = AirshipGenerator.FileToShip(Save(GMData.GMDataScript.aiShips[3].text), Vector3.zero, 0, true);
        GameObject copy = new GameObject("Bottle").AddComponent<shipInABottle>().buildAirship(ship, new bottledShip { shipNode = ship }, new Vector3(0, 200, 0));
        Assert.Equal("new Airship", copy.name);
        Assert.Equal(17, copy.GetComponentsInChildren<shipPart>().Length);
        Assert.All(copy.GetComponent<shipProps>().parts, p => Assert.Same(copy.transform, p.transform.parent));
        Assert.NotNull(copy.GetComponent<NetworkIdentity>());
        Assert.Equal(ship.GetComponent<Rigidbody>().mass, copy.GetComponent<Rigidbody>().mass);
        Assert.True(copy.GetComponent<Rigidbody>().inertiaTensor == ship.GetComponent<Rigidbody>().inertiaTensor);
        Assert.True(copy.transform.position == new Vector3(0, 200, 0));
    }

    [Fact]
    public void ALobbyShipIsBuiltOverFramesThroughTheCommandsRpcs()
    {
        World w = new World("sandbox");
        w.Do("click Play_Solo", "wait 1");
        // A spawned networked object carrying commands gives the async build's RPCs an object to
        // travel through.
        GameObject player = new GameObject("Commands", typeof(NetworkIdentity), typeof(commands));
        NetworkServer.Spawn(player);
        DMTeamManager dm = new GameObject("Team Manager").AddComponent<DMTeamManager>();
        // Disabled so the manager's Update does not run; the test uses only its captainShips and
        // workingShip fields.
        dm.enabled = false;
        dm.captainShips = new[] { Save(GMData.GMDataScript.aiShips[3].text) };
        w.Do("frames 1");
        // While building, the ship is tagged newNode and kept kinematic. After 10 frames it is not
        // yet handed over. After 20 frames it has all 17 parts, its tag is gone, its physics is
        // on, and it sits on team 1.
        dm.StartCoroutine(AirshipGenerator.AsyncFileToShip(0, new Vector3(0, 100, 0), 1, true));
        GameObject ship = GameObject.FindGameObjectWithTag("newNode");
        Assert.True(ship.GetComponent<Rigidbody>().isKinematic);
        w.Do("frames 10");
        Assert.Null(dm.workingShip);
        w.Do("frames 10");
        shipProps sp = ship.GetComponent<shipProps>();
        Assert.Same(ship, dm.workingShip);
        Assert.Empty(GameObject.FindGameObjectsWithTag("newNode"));
        Assert.False(ship.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(1, ship.GetComponent<shipManager>().team);
        Assert.Equal(17, sp.partsAdded);
        Assert.All(sp.parts, p => Assert.Same(ship.transform, p.transform.parent));
        // The host's client ran RpcSyncShipTransform: the build instructions came from captainShips[0].
        Assert.Equal(17, sp.buildInstructions.partPositions.Length);
    }

    [Fact]
    public void AMultiCellPartNeighboursWhatTouchesAnyOfItsCells()
    {
        World w = new World("sandbox");
        // A balloon on its side fills (24,24,24) and (23,24,24); a hull beside each cell, one two cells above.
        shipPart[] parts = AirshipGenerator.FileToShip(Save("1 24 24 24 0 0 0.7071068 0.7071068 0\n0 25 24 24 0 0 0 1 0\n0 22 24 24 0 0 0 1 0\n0 24 26 24 0 0 0 1 0\n"),
            Vector3.zero, 0, false).GetComponent<shipProps>().parts;
        // Trace: the balloon's cells at x 24 and 23 touch hull 1 at x 25 and hull 2 at x 22. Hull
        // 3 at y 26 is two cells above, so it has no neighbours.
        Assert.Equal(new[] { 1, 2 }, parts[0].props.neighbors);
        Assert.Equal(new[] { 0 }, parts[2].props.neighbors);
        Assert.Empty(parts[3].props.neighbors);
    }

    [Fact]
    public void AShipTurnsAboutItsCentreOfMass()
    {
        World w = new World("hangar");
        w.Do("load sandbox");
        // Two hulls (10 each) 40 apart: inertia is 1 + sum of mass x offset² on each axis, at least 200.
        saveData2 save = Save("0 4 24 24 0 0 0 1 0\n0 44 24 24 0 0 0 1 0\n");
        GameObject ship = AirshipGenerator.FileToShip(save, new Vector3(0, 100, 0), 0, false);
        Rigidbody rb = ship.GetComponent<Rigidbody>();
        Assert.Equal(20f, rb.mass);
        Assert.True(rb.centerOfMass == Vector3.zero);
        // Trace: hulls at cells 4 and 44 are centred on 24, so they sit at x −20 and +20. On x
        // that gives 1 + 10·400 + 10·400 = 8001. On y and z the offsets are 0, so the value of 1
        // rises to the 200 floor.
        Assert.True(rb.inertiaTensor == new Vector3(8001, 200, 200));
        Assert.True(ship.GetComponent<shipProps>().parts[0].transform.localPosition == new Vector3(-20, 0, 0));
        // The lobby preview lays the parts out the same way, with no networking.
        GameObject display = AirshipGenerator.SaveToDisplay(save, localPlayer.localBottle);
        // Child 1 is the second hull at +20, laid out the same way as the built ship.
        Assert.True(display.transform.GetChild(1).localPosition == new Vector3(20, 0, 0));
        Assert.Null(display.GetComponentInChildren<NetworkIdentity>());
    }
}
