using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ship's part registry and per-kind part lists, on the ship root. The parts add and remove themselves, so
/// every list exists from the start.
/// </summary>
public class shipProps : MonoBehaviour
{
    // Where each part of a save goes, filled before the parts arrive; indices are part numbers.
    [System.Serializable]
    public class BuildInstructions
    {
        public Vector3[] partPositions;
        public Quaternion[] partRotations;
        public List<int>[] neighbors;
        public int[] groups;
    }

    // Indexed by shipPart.partNum.
    public shipPart[] parts;
    public int partsAdded;
    public BuildInstructions buildInstructions = new BuildInstructions();
    // A ship placed as a prefab initialises its parts itself.
    public bool isPrefab;
    // The wheel; players spawn beside it.
    public GameObject controlStation;
    public List<controlStation> controlStations = new List<controlStation>();
    public List<reconPod> reconPods = new List<reconPod>();
    public List<engine> engines = new List<engine>();
    // Weapon groups 0 to 3.
    public List<shipPart> portsideCannons = new List<shipPart>();
    public List<shipPart> starboardCannons = new List<shipPart>();
    public List<shipPart> forwardCannons = new List<shipPart>();
    public List<shipPart> aftCannons = new List<shipPart>();
    public List<propellor> thrustParts = new List<propellor>();
    public float PropellorThrust;
    public float PropellorTorque;
    public List<rudder> vRudders = new List<rudder>();
    public float rudderTorque;
    public List<balloon> liftParts = new List<balloon>();
    public List<ballast> uThrustParts = new List<ballast>();
    public int ballastThrust;
    public TeamColoredPart[] TeamColoredParts;
    // The ship's local box, grown by each part as it is placed.
    public Bounds extents;

    public void checkExtents(Vector3 localPosition)
    {
        extents.Encapsulate(localPosition);
    }

    // Called once the last part is in place. The parts' colliders share the ship's rigidbody, so they never collide
    // with each other and there is nothing to set up.
    public void calculateCollisionMatrix()
    {
    }
}
