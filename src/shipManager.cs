using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sits on the ship root next to shipProps and the Rigidbody: the ship's team, pilot, controls, pressure and
/// lift bookkeeping. The parts add themselves to these totals as they initialise.
/// </summary>
public class shipManager : NetworkBehaviour
{
    // disabled and dead are separate bits; alive (0) means fully operational.
    [System.Flags]
    public enum ShipState
    {
        alive = 0,
        disabled = 1,
        dead = 2
    }

    // A part's current pressure draw.
    public delegate int GetPressureDraw();

    // The sounds one weapon group shares; slot 4 is the group's loop.
    [System.Serializable]
    public class WeaponAudioGroup
    {
        public AudioSource[] audios;
    }

    // Team index 0 or 1; -1 is no team. Every set recolours the team-coloured parts, and a change starts the
    // grace time in which damage to this ship does not count as team damage.
    public int team
    {
        get { return _team; }
        set
        {
            if (value != _team)
                teamSwapTimer = teamSwapTime;
            _team = value;
            if (sProps != null && sProps.TeamColoredParts != null)
            {
                foreach (TeamColoredPart p in sProps.TeamColoredParts)
                {
                    p.SwapTeam(value);
                }
            }
        }
    }
    int _team;
    const float teamSwapTime = 5f;
    // The player at the wheel, null for none or AI.
    public GameObject pilot;
    public shipProps sProps;
    public Rigidbody rb;
    public ShipState shipState;
    // Pressure supply over demand; 1 and above is full.
    public float efficiency = 1f;
    public int pressureMax;
    public int pressureReq;
    public int totalLift;
    // Centre of lift in ship space, the lift-weighted average of the balloons.
    public Vector3 CoL;
    public int BalCt;
    public WeaponAudioGroup[] WeaponAudios;
    public AudioSource engineHuff;
    public bool isAI;
    // Players at the wheel; AI steering waits while above 0.
    public int overrideAI;
    public float rammingCD;
    public bool smokeScreen;
    // Counts down; below zero once the last team change is over.
    public float teamSwapTimer;

    // Control inputs -1, 0 or 1, and the four weapon groups' triggers.
    [SyncVar]
    public float vTurn;
    [SyncVar]
    public float fThrust;
    [SyncVar]
    public float uLift;
    [SyncVar]
    public bool firePort;
    [SyncVar]
    public bool fireStarboard;
    [SyncVar]
    public bool fireForward;
    [SyncVar]
    public bool fireAft;

    // Kept as a list because a multicast int delegate would return only its last result.
    List<GetPressureDraw> draws = new List<GetPressureDraw>();

    void Awake()
    {
        // Parts register with sProps and rb as they initialise, so both are set first.
        sProps = GetComponent<shipProps>();
        rb = GetComponent<Rigidbody>();
    }

    // A client lists the ship too (on the server its builder does): the match's team sets, the capture contest and
    // the victory HUD read GMData.allAirships.
    void Start()
    {
        if (!isServer && GMData.GMDataScript != null && !GMData.GMDataScript.allAirships.Contains(gameObject))
            GMData.GMDataScript.allAirships.Add(gameObject);
    }

    public void SubscribeDraw(GetPressureDraw draw)
    {
        draws.Add(draw);
    }

    // Delegates with the same target and method compare equal, so a new delegate removes the earlier one.
    public void UnsubscribeDraw(GetPressureDraw draw)
    {
        draws.Remove(draw);
    }

    // The sum of the subscribed parts' current draws.
    public int PressureDraw
    {
        get
        {
            int sum = 0;
            foreach (GetPressureDraw d in draws)
            {
                sum += d();
            }
            return sum;
        }
    }

    // Set on every peer: everyone's gauges, guns and propellers read efficiency and the weapon groups.
    void Update()
    {
        int required = pressureReq + PressureDraw;
        // Full (1) while the engines cover the demand; no engine pressure gives 0.
        if (pressureMax <= 0)
            efficiency = 0f;
        else if (required <= 0)
            efficiency = 1f;
        else
            efficiency = Mathf.Min(1f, (float)pressureMax / required);

        // A group fires while its flag is on: cannons clear active after each shot and get it back here, so they
        // keep firing as they reload.
        SetGroup(sProps.portsideCannons, firePort);
        SetGroup(sProps.starboardCannons, fireStarboard);
        SetGroup(sProps.forwardCannons, fireForward);
        SetGroup(sProps.aftCannons, fireAft);

        // The rudders lean with the helm; a rudder draws pressure while its Turn is not 0.
        foreach (rudder r in sProps.vRudders)
        {
            if (r.a != null)
                r.a.SetFloat(r.turnHash, vTurn * r.turnMod);
        }

        if (engineHuff != null && !engineHuff.isPlaying && sProps.engines.Count > 0)
            engineHuff.Play();
        if (rammingCD > 0f)
            rammingCD -= Time.deltaTime;
        teamSwapTimer -= Time.deltaTime;
    }

    void SetGroup(List<shipPart> group, bool fire)
    {
        foreach (shipPart sp in group)
        {
            sp.active = fire;
        }
    }

    // The flight model, run on every peer from the synced controls: where syncPos sends from (the ship's authority,
    // or the server for an AI ship or one no client owns) it moves the ship; elsewhere it matches the sender's
    // velocities, so syncPos only has to pull the small error to the sent pose (a follower without lift would sink).
    void FixedUpdate()
    {
        if (rb.isKinematic || (shipState & ShipState.dead) > 0)
            return;

        // Balloons carry the ship's weight up to their lift, pushing at the centre of lift, so a ship with lift
        // to spare floats level and one short of lift sinks.
        float weight = rb.mass * -Physics.gravity.y;
        rb.AddForceAtPosition(Vector3.up * Mathf.Min(totalLift, weight), transform.TransformPoint(CoL));

        // The parts still fitted, summed as their initProps sum them into sProps (those totals only ever grow):
        // the forward propellers' thrust; the rudders' force * lever arm, the arm along z for upright rudders and
        // x for flat ones. The ship steers with its rudders: the propellers' differential torque (PropellorTorque)
        // would spin a ship about the small yaw inertia the part layout gives (sum of m y^2, at least 200).
        float thrust = 0f, torque = 0f;
        foreach (propellor p in sProps.thrustParts)
        {
            if (p.sideMode == 0)
                thrust += p.GetComponent<shipPart>().props.thrust;
        }
        foreach (rudder r in sProps.vRudders)
        {
            Vector3 arm = transform.InverseTransformPoint(r.transform.TransformPoint(r.partData.props.thrustOff));
            if (r.sideMode == 0)
                torque += r.force * Mathf.Abs(arm.z);
            else if (r.sideMode == 1)
                torque += r.force * Mathf.Abs(arm.x);
        }
        int lift = 0;
        foreach (ballast b in sProps.uThrustParts)
        {
            lift += b.lift;
        }

        // The powered parts work in proportion to the pressure they get.
        rb.AddForce(transform.forward * fThrust * thrust * efficiency);
        rb.AddTorque(transform.up * vTurn * torque * efficiency);
        rb.AddForce(Vector3.up * uLift * lift * efficiency);

        // Air drag on the hull, 1/2 rho Cd v|v| (air 1.2 kg/m3, Cd 1), on the area facing each of the ship's axes;
        // turning about an axis, the hull's length along each other axis sweeps the air, so a hull of height h
        // and length L yawing at w meets 0.6 * h * L^4 / 32 * w|w|. The balloons' drag acts through rb.drag.
        // Parts are unit cells, so the hull spans the box of its part centres plus one.
        Vector3 size = sProps.extents.size + Vector3.one;
        Vector3 area = new Vector3(size.y * size.z, size.x * size.z, size.x * size.y);
        rb.AddRelativeForce(-airDrag * Vector3.Scale(area, Square(transform.InverseTransformDirection(rb.velocity))));
        Vector3 s4 = Vector3.Scale(Vector3.Scale(size, size), Vector3.Scale(size, size));
        Vector3 sweep = airDrag / 32f * Vector3.Scale(size, new Vector3(s4.y + s4.z, s4.x + s4.z, s4.x + s4.y));
        rb.AddRelativeTorque(-Vector3.Scale(sweep, Square(transform.InverseTransformDirection(rb.angularVelocity))));
    }

    const float airDrag = 0.6f;

    static Vector3 Square(Vector3 v)
    {
        return new Vector3(v.x * Mathf.Abs(v.x), v.y * Mathf.Abs(v.y), v.z * Mathf.Abs(v.z));
    }

    // A ship without engine pressure, or whose balloons no longer carry its weight, is disabled until repaired.
    public void CheckIfDisabled()
    {
        if (pressureMax <= 0 || totalLift < rb.mass * -Physics.gravity.y)
            shipState |= ShipState.disabled;
        else
            shipState &= ~ShipState.disabled;
        TellGMData();
    }

    // A root part died; the ship is dead once none of its root parts is left alive.
    public void decreaseRootCt()
    {
        foreach (shipPart sp in GetComponentsInChildren<shipPart>())
        {
            if (sp.root && sp.alive)
                return;
        }
        shipState |= ShipState.dead;
        TellGMData();
    }

    void TellGMData()
    {
        if (GMData.GMDataScript != null)
            GMData.GMDataScript.checkForDisabled = true;
    }
}
