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
    public Quaternion desiredRot = Quaternion.identity;
    [SyncVar]
    public bool g1On;
    [SyncVar]
    public bool g2On;
    // Degrees a second the ring turns, and the angle within which it counts as on target.
    const float turnSpeed = 90f;
    const float aimTolerance = 2f;
    GameObject userCam;
    bool activationFrame;

    // The guns have no shipPart of their own: they take the ship and a spread seed from the turret, and the server
    // spawns them so that they can be named in commands.
    public override void Init()
    {
        base.Init();
        int seed = GetComponent<shipPart>().partNum * 2;
        foreach (fixedCannon g in new[] { g1, g2 })
        {
            if (g != null)
            {
                g.shipMan = sm;
                g.Seed(seed++);
                if (NetworkServer.active)
                {
                    NetworkServer.Spawn(g.gameObject);
                }
            }
        }
    }

    public override string GetNote()
    {
        if (user == null)
            return "E: Man Turret";
        else if (user == playercontrol.localPC)
            return "E: Dismount";
        else
            return "Busy";
    }

    // On a host the request is served at once, so the press that mounts must not also dismount in Update.
    public override void Activate(GameObject activator)
    {
        activationFrame = !isActive || user == null;
        activator.transform.parent.GetComponent<commands>().CallCmdTurretMountRequest(gameObject);
    }

    public override void Deactivate(GameObject activator)
    {
        user.GetComponent<commands>().CallCmdTurretDismount(gameObject, user);
    }

    // The local player takes the seat: no walking or tools, the camera's looking part is the turret.
    public void mount(GameObject player)
    {
        activationFrame = true;
        user = player;
        isActive = true;
        userCam = player.GetComponent<playercontrol>().cam;
        player.GetComponent<playercontrol>().movementOverride = true;
        player.GetComponent<playerHP>().resetFallTimer();
        userCam.GetComponent<playerBrain>().activePart = gameObject;
        player.GetComponent<playerInventory>().setActiveTool(-1);
    }

    // Only the local player is dismounted this way; on a host the command already cleared user.
    public void dismount()
    {
        GameObject player = playercontrol.localPC;
        player.GetComponent<playercontrol>().movementOverride = false;
        player.GetComponent<playercontrol>().cam.GetComponent<playerBrain>().activePart = null;
        player.GetComponent<playerHP>().resetFallTimer();
        user = null;
        isActive = false;
        userCam = null;
        g1.fireOverride = false;
        if (g2 != null)
        {
            g2.fireOverride = false;
        }
    }

    // A destroyed turret drops its local user.
    public override void ExtraDisable()
    {
        if (isActive && user != null && user == playercontrol.localPC)
        {
            dismount();
        }
    }

    void Update()
    {
        if (sm == null)
        {
            return;
        }
        g1.fireOverride = g1On;
        if (g2 != null)
        {
            g2.fireOverride = g2On;
        }
        if (isActive && user != null && user == playercontrol.localPC)
        {
            Control();
        }
        if (!isAI)
        {
            Turn();
        }
    }

    // The user aims with the camera and spools the left and right gun with the mouse buttons; E or left control
    // leaves, but not on the frame of mounting.
    void Control()
    {
        user.transform.position = transform.TransformPoint(new Vector3(0, 0.9f, 0.75f));
        commands cmd = user.GetComponent<commands>();
        if (activationFrame)
        {
            activationFrame = false;
        }
        else if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.LeftControl))
        {
            cmd.CallCmdTurretDismount(gameObject, user);
            return;
        }
        Quaternion aim = Quaternion.LookRotation(transform.InverseTransformDirection(userCam.transform.forward));
        if (Quaternion.Angle(aim, desiredRot) > 0.1f)
        {
            cmd.CallCmdRotateTurret(gameObject, aim);
        }
        if (Input.GetButton("lmb") != g1On)
        {
            cmd.CallCmdSpoolLeft(gameObject, !g1On);
        }
        if (Input.GetButton("rmb") != g2On)
        {
            cmd.CallCmdSpoolRight(gameObject, !g2On);
        }
    }

    // The guns shoot along -forward, as every gun of a ship does, so the ring turns its back to the aim.
    void Turn()
    {
        Quaternion target = desiredRot * Quaternion.Euler(0f, 180f, 0f);
        ring.transform.localRotation = Quaternion.RotateTowards(ring.transform.localRotation, target, turnSpeed * Time.deltaTime);
        onTarget = Quaternion.Angle(ring.transform.localRotation, target) < aimTolerance;
    }

    // The server turns an AI turret's ring every frame.
    public IEnumerator rotateTowardsAI()
    {
        while (true)
        {
            Turn();
            yield return null;
        }
    }
}
