/*
 * Ship helm. Activating it requests a mount, and when the request is granted, Mount seats the
 * player, gives them the ship and its team, and raises the AI override. While the local pilot is
 * mounted, Update maps keys to the ship's networked thrust, turn, lift and gun-side flags, and
 * sends one control-state command on each frame where any of them changed. Dismount undoes the
 * player setup, and the server clears a station left active with no user.
 */
using UnityEngine;
using UnityEngine.Networking;

public class controlStation : Activatable
{

    public GameObject user;
    GameObject userCam;
    public bool isActive = false;
    public shipManager node;
    bool newState;

    public GameObject wheel;
    public Animator a;
    /// <summary>
    /// Hashed animator parameters for the four gun-side indicators.
    /// </summary>
    int g1, g2, g3, g4;
    bool activationFrame;

    public shipPart partData;

    public override void Awake()
    {
        base.Awake();
        partData = GetComponent<shipPart>();
        g1 = Animator.StringToHash("g1");
        g2 = Animator.StringToHash("g2");
        g3 = Animator.StringToHash("g3");
        g4 = Animator.StringToHash("g4");
        GetComponent<shipPart>().initialize += new shipPart.InitPart(initProps);
        GetComponent<shipPart>().disablePart += new shipPart.DisablePart(disableSpecial);
    }

    public void initProps()
    {

        node = gameObject.transform.parent.gameObject.GetComponent<shipManager>();
        // The last station to initialize becomes the ship's primary controlStation, and every
        // station is also kept in the list.
        node.sProps.controlStation = gameObject;
        node.sProps.controlStations.Add(this);
        // Expects the wheel as the first child.
        wheel = gameObject.transform.GetChild(0).gameObject;
    }

    public override string GetNote()
    {

        if (user == null)
            return "E: Pilot Airship";
        else if (user == playercontrol.localPC)
            return "E: Dismount";
        else
            return "Busy";
    }

    public override void Activate(GameObject activator)
    {
        // On a host the request is served at once, so the press that mounts must not also dismount in Update.
        activationFrame = !isActive;
        // Mounting happens in Mount once the command path grants this request, not here.
        activator.transform.parent.GetComponent<commands>().CallCmdWheelMountRequest(gameObject);
    }

    public override void Deactivate(GameObject activator)
    {

        // Local state is undone right away, without waiting for the server round trip.
        user.GetComponent<commands>().CallCmdWheelDismount(gameObject, user);
        Dismount();
    }

    public void Mount(GameObject activator) {

        // Marks this frame so the E press that caused the mount is not read as a dismount in
        // Update.
        activationFrame = true;
        userCam = activator.GetComponent<playercontrol>().cam;
        CrosshairManager.crosshair.toggleDot(false);
        user = activator;
        isActive = true;
        user.GetComponent<playercontrol>().movementOverride = true;
        user.GetComponent<playercontrol>().skeleton.GetComponent<Animator>().SetBool("hideArms", true);
        user.GetComponent<playerHP>().resetFallTimer();
        // Seat offset in station space: 0.9 up and 0.75 along z; Update reapplies it every frame.
        user.transform.position = transform.TransformPoint(new Vector3(0, 0.9f, 0.75f));
        user.GetComponent<playercontrol>().newPlat = true;
        userCam.GetComponent<playerBrain>().activePart = gameObject;
        user.GetComponent<playerInventory>().setActiveTool(-1);
        // Gives the pilot network ownership of the ship.
        user.GetComponent<playercontrol>().CallCmdGiveOwnership(node.gameObject);
        node.pilot = user;
        // The team is set locally and also sent by command, so it shows before the server replies.
        transform.root.GetComponent<shipManager>().team = user.GetComponent<playerHP>().team;
        user.GetComponent<commands>().CallCmdSetShipTeam(user.GetComponent<playerHP>().team, transform.root.gameObject);
        // overrideAI is a counter: each Mount adds one and each Dismount removes one.
        node.overrideAI++;
    }

    public void Dismount() {
        // On a server that has a local player, Dismount acts on that player instead of the stored
        // user.
        if (isServer && playercontrol.localPC != null) {
            user = playercontrol.localPC;
            userCam = playercontrol.localPC.GetComponent<playercontrol>().cam;
        }
        isActive = false;
        CrosshairManager.crosshair.toggleDot(true);
        user.GetComponent<playercontrol>().movementOverride = false;
        user.GetComponent<playercontrol>().skeleton.GetComponent<Animator>().SetBool("hideArms", false);
        userCam.GetComponent<playerBrain>().activePart = null;
        user.GetComponent<playerHP>().resetFallTimer();

        userCam = null;
        user = null;
        node.overrideAI--;
    }

    public void disableSpecial() {
        sm.sProps.controlStations.Remove(this);
        // Only the mounted pilot's own client dismounts when the station is disabled.
        if (isActive && user == playercontrol.localPC)
            Dismount();
    }

    void Update()
    {
        // Input is read only on the client of the mounted pilot, and only while the ship HUD layer
        // is shown.
        if (isActive && user == playercontrol.localPC)
        {
            user.transform.position = transform.TransformPoint(new Vector3(0, 0.9f, 0.75f));

            if ((UI_HUDManager.HUDCanvas.huds & UI_HUDManager.HUDLayers.SHIP) > 0)
            {
                //fireControl
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    // The number keys toggle a gun side once per press.
                    newState = true;
                    node.NetworkfirePort = !node.firePort;
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    newState = true;
                    node.NetworkfireStarboard = !node.fireStarboard;
                }
                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    newState = true;
                    node.NetworkfireForward = !node.fireForward;
                }
                if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    newState = true;
                    node.NetworkfireAft = !node.fireAft;
                }

                //movement
                if (Input.GetKey(KeyCode.W))
                {
                    // Each axis is -1, 0 or 1 from held keys, and newState is set only when a
                    // value changes, so commands are not sent every frame.
                    if (node.fThrust != 1)
                        newState = true;
                    node.NetworkfThrust = 1;
                }
                else if (Input.GetKey(KeyCode.S))
                {
                    if (node.fThrust != -1)
                        newState = true;
                    node.NetworkfThrust = -1;
                }
                else
                {
                    if (node.fThrust != 0)
                        newState = true;
                    node.NetworkfThrust = 0;
                }
                if (Input.GetKey(KeyCode.D))
                {
                    if (node.vTurn != 1)
                        newState = true;
                    node.NetworkvTurn = 1;
                }
                else if (Input.GetKey(KeyCode.A))
                {
                    if (node.vTurn != -1)
                        newState = true;
                    node.NetworkvTurn = -1;
                }
                else
                {
                    if (node.vTurn != 0)
                        newState = true;
                    node.NetworkvTurn = 0;
                }

                if (Input.GetKey(KeyCode.Space))
                {
                    if (node.uLift != 1)
                        newState = true;
                    node.NetworkuLift = 1;
                }
                else if (Input.GetKey(KeyCode.LeftShift))
                {
                    if (node.uLift != -1)
                        newState = true;
                    node.NetworkuLift = -1;
                }
                else
                {
                    if (node.uLift != 0)
                        newState = true;
                    node.NetworkuLift = 0;
                }

                // E or LeftControl asks to dismount, except on the mount frame itself, when the
                // flag is cleared instead.
                if ((Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.LeftControl)) && !activationFrame)
                {
                    user.GetComponent<commands>().CallCmdWheelDismount(gameObject, user);
                }
                else if (activationFrame)
                    activationFrame = false;

                if (newState)
                {
                    // Sends the full control state, not only the field that changed.
                    playercontrol.localPC.GetComponent<commands>().CallCmdSendControlState(node.gameObject, node.vTurn, node.fThrust, node.uLift, node.firePort,
                        node.fireStarboard, node.fireAft, node.fireForward);
                }
                newState = false;
            }
        }
        // Gun indicators are updated on every client, not only the pilot's.
        a.SetBool(g1, node.firePort);
        a.SetBool(g2, node.fireStarboard);
        a.SetBool(g3, node.fireForward);
        a.SetBool(g4, node.fireAft);
    }

    private void LateUpdate()
    {
        // The server clears a station still marked active whose user has gone null, and tells
        // clients through an RPC.
        if (isServer && isActive && user == null)
        {
            isActive = false;
            commands.cmds.CallRpcDismountWheel(gameObject, null);
        }
    }
}
