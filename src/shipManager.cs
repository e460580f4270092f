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

    // Team index 0 or 1; -1 is no team.
    public int team;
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

    public void CheckIfDisabled()
    {
    }

    public void decreaseRootCt()
    {
    }
}
