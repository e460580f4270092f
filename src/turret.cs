using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A mountable gun turret: a player or turretAI aims the ring at desiredRot and spools its one or two slave guns.
/// </summary>
public class turret : Activatable
{
    // The player manning it, null when free.
    public GameObject user;
    public bool isActive;
    public bool isAI;
    // True once the ring has reached desiredRot.
    public bool onTarget;
    // Left gun, and the optional right gun.
    public fixedCannon g1;
    public fixedCannon g2;
    // The rotating ring; its axes are the aim reference.
    public GameObject ring;
    // Aim in the turret's local space.
    [SyncVar]
    public Quaternion desiredRot;
    [SyncVar]
    public bool g1On;
    [SyncVar]
    public bool g2On;

    public void mount(GameObject player)
    {
    }

    public void dismount()
    {
    }

    public IEnumerator rotateTowardsAI()
    {
        yield break;
    }
}
