/*
 * Carries most of the match's networked traffic for one player object: Command methods run on the
 * server for the owning client, and ClientRpc methods replay the result on every client. Many
 * pairs follow one pattern: the Command changes server state and calls its Rpc twin, and that Rpc
 * returns early when isServer is true, so a host does not apply the change twice. Ship loading
 * needs an order: RpcSyncShipTransform fills the ship's buildInstructions, and each
 * RpcSyncPartFromSave then reads those arrays by part index. Ship damage runs on the server
 * through damagePart or damageManyParts, which update hp, kill cut-off parts and recompute mass
 * properties, then send RpcDamagePart and RpcPropagateDamage so clients match.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Linq;

public class commands : NetworkBehaviour {
    /// <summary>
    /// Set in Start by the first commands instance to start; later instances leave it as it is, so
    /// it is one shared handle and not one per player.
    /// </summary>
    public static commands cmds;

    // Player stuff
    public int scoreboardPosition;
    /// <summary>
    /// Limits CmdSendPlayerPosV2 to one accepted state per physics step. That method sets it, and
    /// FixedUpdate clears it.
    /// </summary>
    bool sentPosThisFrame;

    #region DIRTY
    void Start() {
        if(cmds == null) {
            cmds = this;
        }
    }

    /// <summary>
    /// Puts the ship root at pos/rot, then rebuilds its mass, centre of mass, inertia and part
    /// layout from captainShips[savePosition]. Part positions are stored relative to the computed
    /// centre of mass, so the rigidbody's centerOfMass ends up at zero. The body stays kinematic
    /// until RpcResetKinematic clears it.
    /// </summary>
    [ClientRpc]
    public void RpcSyncShipTransform(GameObject targ, Quaternion rot, Vector3 pos, int savePosition) {
        targ.transform.rotation = rot;
        targ.transform.position = pos;
        
        saveData2 ship = DMTeamManager.DMTM.captainShips[savePosition];

        // Running total of part masses. It also serves as the divisor in the incremental
        // centre-of-mass update below.
        float tempMass = 0f;
        Vector3 com = Vector3.zero;
        Vector3 tensor = Vector3.one;
        // objID sets the part count. posx..posz, rotx..rotw and savedWeaponGroups are read with
        // the same index, so they must be at least this long.
        int shipSize = ship.objID.Length;

        cubeProps cp;

        Vector3[] intPos = new Vector3[shipSize];
        Quaternion[] intRot = new Quaternion[shipSize];
        shipPart[] free = new shipPart[shipSize];
        // Temporary transforms, one per part, built so brother offsets can be rotated with
        // TransformDirection and findSaveNeighbors can read part poses. They are destroyed at the
        // end of the method.
        Transform[] dumbarts = new Transform[shipSize];

        // Maps each grid cell to the index of the part occupying it. Cells come from rounding
        // saved positions, so every part and brother position must round into 0..gridSize-1, or
        // the indexing throws.
        int[,,] spGrid = new int[AirshipGenerator.gridSize, AirshipGenerator.gridSize, AirshipGenerator.gridSize];
        List<int>[] neighborsToCut = new List<int>[shipSize];

        for(int i = 0; i < AirshipGenerator.gridSize; i++) {
            for(int j = 0; j < AirshipGenerator.gridSize; j++) {
                for(int k = 0; k < AirshipGenerator.gridSize; k++) {
                    // -1 marks an empty cell, because 0 is a valid part index.
                    spGrid[i, j, k] = -1;
                }
            }
        }

        for(int i = 0; i < shipSize; i++) {
            cp = buildPrefabs.bpf.prefabs[ship.objID[i]].GetComponent<cubeProps>();

            dumbarts[i] = new GameObject().transform;
            dumbarts[i].position = new Vector3(ship.posx[i], ship.posy[i], ship.posz[i]);
            dumbarts[i].rotation = new Quaternion(ship.rotx[i], ship.roty[i], ship.rotz[i], ship.rotw[i]);

            tempMass += cp.mass;
            intPos[i] = new Vector3(ship.posx[i], ship.posy[i], ship.posz[i]);
            intRot[i] = new Quaternion(ship.rotx[i], ship.roty[i], ship.rotz[i], ship.rotw[i]);
            // Incremental weighted mean: com moves toward this part's centre of mass by the part's
            // share of the mass so far. Example: a 2 kg part at x=0 gives com 0. A second 2 kg
            // part at x=4 makes tempMass 4, and com += (4-0)*2/4 = 2, the midpoint.
            com += ((intPos[i]) + intRot[i] * cp.COMOffset - com) * cp.mass / tempMass;

            // Marks the part's own cell with its index.
            spGrid[Mathf.RoundToInt(ship.posx[i]),
                    Mathf.RoundToInt(ship.posy[i]),
                        Mathf.RoundToInt(ship.posz[i])] = i;

            // Brothers are extra cells covered by a multi-cell part. Each offset is rotated by the
            // part's saved rotation, added to its position and marked with the same index, so
            // neighbour search treats those cells as one part.
            foreach(Vector3 b in cp.brothers) {
                Vector3 brother = dumbarts[i].TransformDirection(b) + intPos[i];
                spGrid[Mathf.RoundToInt(brother.x),
                        Mathf.RoundToInt(brother.y),
                            Mathf.RoundToInt(brother.z)] = i;
            }
        }

        // Re-expresses every position relative to the centre of mass. These values become the
        // parts' localPosition, so the ship's centre of mass sits at the root origin.
        for(int i = 0; i < shipSize; i++) {
            intPos[i] = intPos[i] - com;
        }

        // Zero, because positions are now relative to the centre of mass. This is the value given
        // to rb.centerOfMass.
        com = Vector3.zero;

        // Diagonal inertia, treating each part as a point mass. Each axis adds mass times the
        // squared coordinate of the part's centre of mass, on top of the starting one per axis.
        // Example: 10 kg at local (3,0,0) adds (90,0,0).
        for(int i = 0; i < shipSize; i++) {
            cp = buildPrefabs.bpf.prefabs[ship.objID[i]].GetComponent<cubeProps>();

            Vector3 localCOM = (intPos[i] + intRot[i] * cp.COMOffset);

            tensor += new Vector3(localCOM.x * localCOM.x, localCOM.y * localCOM.y, localCOM.z * localCOM.z) * cp.mass;
            // Collects the shipPart from each part's battle prefab. findSaveNeighbors takes these
            // as input.
            free[i] = cp.battlePF.GetComponent<shipPart>();
        }

        // Each inertia axis is raised to at least 200, so a light or compact ship still gets this
        // much rotational inertia.
        float MMOI = 200f;
        tensor.x = Mathf.Clamp(tensor.x, MMOI, Mathf.Infinity);
        tensor.y = Mathf.Clamp(tensor.y, MMOI, Mathf.Infinity);
        tensor.z = Mathf.Clamp(tensor.z, MMOI, Mathf.Infinity);

        // A separate pass, because findSaveNeighbors needs spGrid and free fully filled before it
        // can find the neighbours of part i.
        for(int i = 0; i < shipSize; i++) {
            cp = buildPrefabs.bpf.prefabs[ship.objID[i]].GetComponent<cubeProps>();
            neighborsToCut[i] = AirshipGenerator.findSaveNeighbors(free, spGrid, i, dumbarts);
        }

        Rigidbody rb = targ.GetComponent<Rigidbody>();
        rb.mass = tempMass;
        rb.centerOfMass = com;
        rb.inertiaTensor = tensor;
        // Sized to the part count. assignProps fills one slot per partNum as parts attach on this
        // client.
        targ.GetComponent<shipProps>().parts = new shipPart[ship.objID.Length];
        // Stays kinematic until RpcResetKinematic sets it back to false.
        rb.isKinematic = true;

        shipProps pp = targ.GetComponent<shipProps>();
        // RpcSyncPartFromSave indexes these arrays by partNum, so this method must have run on a
        // client before any part sync reaches it.
        pp.buildInstructions.partPositions = intPos;
        pp.buildInstructions.partRotations = intRot;
        pp.buildInstructions.neighbors = neighborsToCut;
        pp.buildInstructions.groups = ship.savedWeaponGroups;

        // The grid and neighbour lists are already built, so the helper transforms can go.
        for(int i = 0; i < dumbarts.Length; i++) {
            Destroy(dumbarts[i].gameObject);
        }
    }

    /// <summary>
    /// Reads the part's local pose, neighbour list and weapon group from buildInstructions right
    /// away, then hands them to a coroutine that waits for the objects to exist.
    /// </summary>
    [ClientRpc]
    public void RpcSyncPartFromSave(GameObject ship, GameObject part, int partNum) {
        StartCoroutine(syncSubTranDelayed(ship, part, ship.GetComponent<shipProps>().buildInstructions.partRotations[partNum],
            ship.GetComponent<shipProps>().buildInstructions.partPositions[partNum],
            ship.GetComponent<shipProps>().buildInstructions.neighbors[partNum].ToArray(),
            ship.GetComponent<shipProps>().buildInstructions.groups[partNum], partNum));
    }

    /// <summary>
    /// The ship or part may not exist yet on this client when the Rpc arrives, so this polls in
    /// three stages. It parents the part to the ship (every 0.1 s), sets its local pose once
    /// parented (every 0.05 s), then assigns group and props (every 0.1 s). Each stage exits on its
    /// first success and keeps polling while its object is null.
    /// </summary>
    IEnumerator syncSubTranDelayed(GameObject ship, GameObject targ, Quaternion locRot, Vector3 locPos, int[] neighbors, int groupNum, int partNum) {
        while(true) {
            if(targ != null && ship != null) {
                targ.transform.parent = ship.transform;
                break;
            }
            else {
                yield return new WaitForSeconds(0.1f);
            }
        }
        while(true) {
            if(targ != null && targ.transform.parent.gameObject != targ) {
                targ.transform.localRotation = locRot;
                targ.transform.localPosition = locPos;
                // The local position is reported to the parent's shipProps through checkExtents.
                targ.transform.parent.gameObject.GetComponent<shipProps>().checkExtents(locPos);
                break;
            }
            else {
                yield return new WaitForSeconds(0.05f);
            }
        }
        while(true) {
            if(targ != null) {
                targ.GetComponent<shipPart>().groupNum = groupNum;
                assignProps(targ, partNum, neighbors);
                break;
            }
            else {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    /// <summary>
    /// Calls syncProps first, then overwrites neighbors and partNum, so those two reflect the saved
    /// layout. The part is registered in its root ship's parts[partNum]. calculateCollisionMatrix
    /// is triggered by the part whose index is the last slot, not by counting filled slots.
    /// </summary>
    void assignProps(GameObject part, int partNum, int[] neighbors) {
        part.GetComponent<shipPart>().syncProps();
        part.GetComponent<shipPart>().props.neighbors = neighbors;
        part.GetComponent<shipPart>().partNum = partNum;
        part.transform.root.gameObject.GetComponent<shipProps>().parts[partNum] = part.GetComponent<shipPart>();
        if(partNum == part.transform.root.gameObject.GetComponent<shipProps>().parts.Length - 1) {
            part.transform.root.gameObject.GetComponent<shipProps>().calculateCollisionMatrix();
        }
        // initialize is invoked on clients that are not the server.
        if(!isServer) {
            part.GetComponent<shipPart>().initialize.Invoke();
        }
    }

    /// <summary>
    /// Makes the ship physical again after loading and caches the team-coloured parts found among
    /// its children at that moment.
    /// </summary>
    [ClientRpc]
    public void RpcResetKinematic(GameObject targ) {
        targ.GetComponent<Rigidbody>().isKinematic = false;
        targ.GetComponent<shipProps>().TeamColoredParts = targ.GetComponentsInChildren<TeamColoredPart>();
    }

    /// <summary>
    /// Caches the team-coloured parts, then sets the ship's team.
    /// </summary>
    [ClientRpc]
    public void RpcFirstSetShipTeam(GameObject targ, int team) {
        targ.GetComponent<shipProps>().TeamColoredParts = targ.GetComponentsInChildren<TeamColoredPart>();
        targ.GetComponent<shipManager>().team = team;
    }
    #endregion

    #region chat
    /// <summary>
    /// Runs on the server on channel 1 and passes the message, sender and team to ChatManager.
    /// </summary>
    [Command(channel = 1)]
    public void CmdSendChatMessage(string m, GameObject sender, int team) {
        ChatManager.RecieveMessage(m, sender, team);
    }
    #endregion

    #region Early End
    /// <summary>
    /// Starts the early-end timer on every client, passing w through.
    /// </summary>
    [ClientRpc]
    public void RpcStartEarlyEnd(int w) {
        GMData.GMDataScript.ToggleEarlyEndTimer(true, w);
    }

    [ClientRpc]
    public void RpcEndEarlyEnd() {
        GMData.GMDataScript.ToggleEarlyEndTimer(false, 0);
    }
    #endregion

    #region TOW
    /// <summary>
    /// Tells the target to spawn dropable ID, with offset from parent position
    /// </summary>
    [Command]
    public void CmdSendDropable(int id, GameObject par, Vector3 lPos, Quaternion lRot) {
        // Spawns spawnPrefabs[id] on the server first. It then places the object at lPos/lRot
        // relative to par, parents it to par's root, and records par and this player on its
        // Dropable. The pose is set after Spawn, so RpcSendDropable repeats the placement on
        // clients.
        GameObject DRP = Instantiate(NetworkManager.singleton.spawnPrefabs[id]);
        NetworkServer.Spawn(DRP);
        DRP.transform.position = par.transform.TransformPoint(lPos);
        DRP.transform.rotation = par.transform.rotation * lRot;
        DRP.transform.parent = par.transform.root;
        DRP.GetComponent<Dropable>().parent = par.transform;
        DRP.GetComponent<Dropable>().placer = this.gameObject;
        RpcSendDropable(DRP, par, lPos, lRot);
    }

    [ClientRpc]
    public void RpcSendDropable(GameObject dropable, GameObject par, Vector3 lPos, Quaternion lRot) {
        // The host already placed the object in CmdSendDropable.
        if(isServer) {
            return;
        }
        dropable.transform.position = par.transform.TransformPoint(lPos);
        dropable.transform.rotation = par.transform.rotation * lRot;
        dropable.transform.parent = par.transform.root;
        dropable.GetComponent<Dropable>().parent = par.transform;
    }
    #endregion

    #region Melee
    [Command]
    public void CmdMeleeHitEffect(int tool) {
        // Relays the hit effect to all clients. The effect prefab is chosen by tool index.
        RpcMeleeHitEffect(tool);
    }

    [ClientRpc]
    void RpcMeleeHitEffect(int tool) {
        // The owning client is skipped. Others spawn the tool's hit-success effect at the player
        // and destroy it after 3.5 s.
        if(!isLocalPlayer) {
            thirdPersonAnimationManager tpam = GetComponent<playercontrol>().TPSkele.GetComponent<thirdPersonAnimationManager>();
            Destroy(Instantiate(tpam.tools[tool].GetComponent<toolBase>().a1HitSuccess, transform.position, Quaternion.identity), 3.5f);
        }
    }
    #endregion

    #region POS/ROT
    /// <summary>
    /// Clears the one-per-step gate. Extra position states in a step are dropped, not queued.
    /// </summary>
    private void FixedUpdate() {
        if(sentPosThisFrame) {
            sentPosThisFrame = false;
        }
    }

    /// <summary>
    /// The server applies the state to syncPlayerPos, stamps it with server time and a
    /// NetworkTransport timestamp, then rebroadcasts it on channel 2. RpcSendPlayerPosV2 applies it
    /// on every client except the host.
    /// </summary>
    [Command(channel = 2)]
    public void CmdSendPlayerPosV2(BattlePlayerSync.PlayerState pState) {
        if(!sentPosThisFrame) {
            sentPosThisFrame = true;
            GetComponent<syncPlayerPos>().setNewState(pState);
            pState.setServerTime(gameObject);
            pState.timeFromServer = NetworkTransport.GetNetworkTimestamp();
            RpcSendPlayerPosV2(pState);
        }
    }

    public static void OnReceivePlayerPosFromServer(NetworkMessage netMsg) {
    }

    /// <summary>
    /// Bounces t back through RpcPing. Each client prints its own Time.fixedTime minus t in
    /// milliseconds. On the sending client this is the round trip: sent at 10.00 and received at
    /// 10.08 prints 80.
    /// </summary>
    [Command(channel = 1)]
    public void CmdPing(float t) {
        RpcPing(t);
    }

    [ClientRpc(channel = 1)]
    public void RpcPing(float t) {
        print((Time.fixedTime - t) * 1000f);
    }

    [ClientRpc(channel = 2)]
    public void RpcSendPlayerPosV2(BattlePlayerSync.PlayerState pState) {
        if(isServer) {
            return;
        }
        GetComponent<syncPlayerPos>().setNewState(pState);
    }

    //Rotation

    /// <summary>
    /// Sends the rotation of the players firepoint
    /// </summary>
    [Command]
    public void CmdSendPlayerRot(GameObject player, Quaternion compositeRot) {
        // lastPosTime keeps the time since the previous update before timeSinceLastUpdate restarts
        // at zero. Swapping these two lines would always store zero.
        player.GetComponent<syncPlayerRot>().desRot = compositeRot;
        player.GetComponent<syncPlayerRot>().lastPosTime = player.GetComponent<syncPlayerRot>().timeSinceLastUpdate;
        player.GetComponent<syncPlayerRot>().timeSinceLastUpdate = 0f;
        RpcSendPlayerRot(player, compositeRot);
    }

    /// <summary>
    /// Send the rotation of the netPlayer to all non-local players.
    /// </summary>
    [ClientRpc]
    public void RpcSendPlayerRot(GameObject player, Quaternion compositeRot) {
        // The host already applied the rotation in CmdSendPlayerRot.
        if(isServer) {
            return;
        }
        player.GetComponent<syncPlayerRot>().desRot = compositeRot;
        player.GetComponent<syncPlayerRot>().lastPosTime = player.GetComponent<syncPlayerRot>().timeSinceLastUpdate;
        player.GetComponent<syncPlayerRot>().timeSinceLastUpdate = 0f;
    }
    #endregion

    #region Tools
    [Command]
    public void CmdDecrementToolCount(GameObject cab) {
        // The count changes through the Network-prefixed property, not the field.
        toolCabinent tc = cab.GetComponent<toolCabinent>();
        tc.NetworktoolCount = tc.toolCount - 1;
    }

    [Command]
    public void CmdIncrementToolCount(GameObject cab) {
        toolCabinent tc = cab.GetComponent<toolCabinent>();
        tc.NetworktoolCount = tc.toolCount + 1;
    }
    #endregion

    #region SCRAP
    [Command]
    public void CmdDecrementScrap(GameObject box, float scrapAmt) {
        box.GetComponent<scrapBox>().open = true;
        scrapBox sb = box.GetComponent<scrapBox>();
        sb.NetworkscrapCount = sb.scrapCount - scrapAmt;
        RpcSyncScrap(box, scrapAmt);
    }

    [ClientRpc]
    public void RpcSyncScrap(GameObject box, float scrapAmt) {
        if(isServer) {
            return;
        }
        scrapBox sb = box.GetComponent<scrapBox>();
        sb.NetworkscrapCount = sb.scrapCount - scrapAmt;
        box.GetComponent<scrapBox>().open = true;
    }
    #endregion

    #region DOOR
    [Command]
    public void CmdSendDoorState(GameObject d, bool s) {
        // Sets the door state on the server, then on every client through RpcSendDoorState, the
        // host included.
        d.GetComponent<Door>().isActive = s;
        RpcSendDoorState(d, s);
    }

    [ClientRpc]
    public void RpcSendDoorState(GameObject d, bool s) {
        d.GetComponent<Door>().isActive = s;
    }
    #endregion

    #region AS_MANUEVERING
    /// <summary>
    /// Sent to manager, sets the current control states
    /// </summary>
    [Command]
    public void CmdSendControlState(GameObject sender, float vTurn, float fThrust, float uLift, bool fp, bool fs, bool fa, bool ff) {
        // Writes the sender ship's movement and firing inputs through the Network-prefixed
        // properties of its shipManager.
        shipManager BSC = sender.GetComponent<shipManager>();
        BSC.NetworkvTurn = vTurn;
        BSC.NetworkfThrust = fThrust;
        BSC.NetworkuLift = uLift;
        BSC.NetworkfirePort = fp;
        BSC.NetworkfireStarboard = fs;
        BSC.NetworkfireAft = fa;
        BSC.NetworkfireForward = ff;
    }

    /// <summary>
    /// Sent by command script to server to change the state of the control wheel/ladder/turrets
    /// </summary>
    [Command]
    public void CmdSendActiveState(GameObject actObj, bool state, bool lockedControls) {
        // A controlStation is checked before a deployableLadder. Releasing a station with
        // lockedControls false zeroes thrust, turn and lift on its node, so the ship drops the
        // last input. With lockedControls true, those values stay.
        if(actObj.GetComponent<controlStation>() != null) {
            controlStation station = actObj.GetComponent<controlStation>();
            station.isActive = state;
            if(!state && !lockedControls) {
                station.node.NetworkfThrust = 0f;
                station.node.NetworkvTurn = 0f;
                station.node.NetworkuLift = 0f;
            }
        } else if(actObj.GetComponent<deployableLadder>() != null) {
            actObj.GetComponent<deployableLadder>().isActive = state;
        }
        RpcPropagateActiveState(actObj, state, lockedControls);
    }

    [ClientRpc]
    public void RpcPropagateActiveState(GameObject actObj, bool state, bool lockedControls) {
        if(actObj.GetComponent<controlStation>() != null) {
            actObj.GetComponent<controlStation>().isActive = state;
            if(!state && !lockedControls) {
                // Clients zero the same three inputs through the node's shipManager.
                actObj.GetComponent<controlStation>().node.GetComponent<shipManager>().NetworkfThrust = 0f;
                actObj.GetComponent<controlStation>().node.GetComponent<shipManager>().NetworkvTurn = 0f;
                actObj.GetComponent<controlStation>().node.GetComponent<shipManager>().NetworkuLift = 0f;
            }
        } else if(actObj.GetComponent<deployableLadder>() != null) {
            actObj.GetComponent<deployableLadder>().isActive = state;
        }
    }

    #endregion

    #region TURRETS
    /// <summary>
    /// Sets the first gun's spool flag. CmdSpoolRight does the same for the second.
    /// </summary>
    [Command]
    public void CmdSpoolLeft(GameObject actObj, bool state) {
        turret t = actObj.GetComponent<turret>();
        t.Networkg1On = state;
    }

    [Command]
    public void CmdSpoolRight(GameObject actObj, bool state) {
        turret t = actObj.GetComponent<turret>();
        t.Networkg2On = state;
    }

    /// <summary>
    /// Changes only turrets, and only on the server. No Rpc is sent.
    /// </summary>
    [Command]
    public void CmdSendPlainActiveState(GameObject actObj, bool state) {
        if(actObj.GetComponent<turret>() != null) {
            actObj.GetComponent<turret>().isActive = state;
        }
    }

    [Command]
    public void CmdTurretMountRequest(GameObject actObj) {
        // There are two outcomes. If the turret belongs to the requester's team and an enemy is
        // using it, the enemy is dismounted and the turret freed, but the requester is not mounted
        // in this call. If instead the turret is inactive or has no user, the requester mounts it.
        // Otherwise, for example when a teammate is on it, nothing happens.
        turret actState = actObj.GetComponent<turret>();
        int ourTeam = GetComponent<playerHP>().team;

        if(actState.sm.team == ourTeam && actState.isActive && actState.user != null && actState.user.GetComponent<playerHP>().team != ourTeam) {
            RpcDismountTurret(actState.gameObject, actState.user);
            actState.user = null;
            actState.isActive = false;
        } else if(!actState.isActive || actState.user == null) {
            actState.user = this.gameObject;
            actState.isActive = true;
            RpcMountTurret(actObj, this.gameObject);
        }
    }

    [Command]
    public void CmdTurretDismount(GameObject actObj, GameObject player) {
        if(actObj.GetComponent<turret>() != null) {
            turret actState = actObj.GetComponent<turret>();
            actState.user = null;
            actState.isActive = false;
            actState.Networkg1On = false;
            actState.Networkg2On = false;
            actState.g1.fireOverride = false;
            if(actState.g2 != null) {
                actState.g2.fireOverride = false;
            }
            RpcDismountTurret(actObj, player);
        }
    }

    [ClientRpc]
    public void RpcDismountTurret(GameObject actObj, GameObject player) {
        // The client whose local player is leaving calls the full dismount(). Other clients only
        // clear the shared state.
        turret actState = actObj.GetComponent<turret>();
        if(player == playercontrol.localPC) {
            actState.dismount();
        } else {
            actState.user = null;
            actState.isActive = false;
            actState.g1.fireOverride = false;
            if(actState.g2 != null) {
                actState.g2.fireOverride = false;
            }
        }
    }

    [ClientRpc]
    public void RpcMountTurret(GameObject actObj, GameObject player) {
        // The mounting player's own client runs mount(). Other clients only record the user and
        // active flag.
        turret actState = actObj.GetComponent<turret>();
        if(player == playercontrol.localPC) {
            actState.mount(player);
        } else {
            actState.user = player;
            actState.isActive = true;
        }
    }
    #endregion

    #region WHEEL
    [Command]
    public void CmdWheelMountRequest(GameObject actObj) {
        // isCaptain needs both the captain flag and the same team as the ship root. For each live,
        // active station on the ship, a captain kicks its user, while anyone else returns at once.
        // A non-captain therefore mounts only when no live station is active. A captain always
        // ends up mounted.
        controlStation actState = actObj.GetComponent<controlStation>();
        bool isCaptain = GetComponent<playerHP>().isCaptain && GetComponent<playerHP>().team == actObj.transform.root.GetComponent<shipManager>().team;
        bool noOneAtOtherPositions = true;
        foreach(controlStation wheel in actState.sm.sProps.controlStations) {
            if(wheel.isActive && wheel.GetComponent<shipPart>().alive) {
                if(isCaptain) {
                    RpcDismountWheel(wheel.gameObject, wheel.user);
                    wheel.user = null;
                    wheel.isActive = false;
                } else {
                    noOneAtOtherPositions = false;
                    return;
                }
            }   
        }
        if((noOneAtOtherPositions && !actState.isActive) || isCaptain) {
            actState.user = this.gameObject;
            actState.isActive = true;
            RpcMountWheel(actObj, this.gameObject);
            // Mounting a wheel on a ship of another team adds a scoreboard entry with category 3
            // and value -5000.
            if(actState.sm.team != GetComponent<playerHP>().team) {
                GMData.GMDataScript.AddScoreboardEntry(gameObject, scoreboardPosition, null, 3, -5000f);
            }
        }
    }

    [Command]
    public void CmdWheelDismount(GameObject actObj, GameObject player) {
        // Clears the station on the server whatever its current user, then tells clients who left.
        controlStation actState = actObj.GetComponent<controlStation>();
        actState.user = null;
        actState.isActive = false;
        RpcDismountWheel(actObj, player);
    }

    [ClientRpc]
    public void RpcDismountWheel(GameObject actObj, GameObject player) {
        controlStation actState = actObj.GetComponent<controlStation>();
        // Same split as the turret: full Dismount() on the leaving player's client, bare state
        // reset elsewhere.
        if(player == playercontrol.localPC) {
            actState.Dismount();
        } else {
            actState.user = null;
            actState.isActive = false;
        }
    }

    [ClientRpc]
    public void RpcMountWheel(GameObject actObj, GameObject player) {
        controlStation actState = actObj.GetComponent<controlStation>();
        if(player == playercontrol.localPC) {
            actState.Mount(player);
        } else {
            actState.user = player;
            actState.isActive = true;
        }
    }
    #endregion

    #region DAMAGE
    [ClientRpc]
    public void RpcServerDamagePlayer(float damage, GameObject target) {
        // The host is skipped, so its hp is not changed by this Rpc.
        if(!isServer) {
            target.GetComponent<playerHP>().hp -= damage;
        }
    }

    /// <summary>
    /// Server vs Client damageparts
    /// </summary>
    public void damageParts(shipPart[] targets, float[] damage) {
            // targets and damage are parallel arrays, paired by index.
            damageManyParts(targets, damage);
    }

    /// <summary>
    /// Sent from OG, damages part
    /// </summary>
    [Command]
    public void CmdDamagePart(GameObject target, float damage) {
        // Scoreboard entries are recorded only for parts that have neighbours. Negative damage, a
        // repair, gives category 1. Otherwise damage to another team's ship gives 0 and to one's
        // own team gives 3. The value recorded is the damage as received, before clamping.
        damagePart(target.GetComponent<shipPart>(), damage);
        if(target.GetComponent<shipPart>().props.neighbors.Length > 0) {
            if(target.transform.root.GetComponent<shipManager>().team != GetComponent<playerHP>().team) {
                GMData.GMDataScript.AddScoreboardEntry(gameObject, scoreboardPosition, target, damage < 0 ? 1 : 0, damage);
            } else {
                GMData.GMDataScript.AddScoreboardEntry(gameObject, scoreboardPosition, target, damage < 0 ? 1 : 3, damage);
            }
        }
    }

    [Command]
    public void CmdDamageManyParts(GameObject ship, int[] targets, float damage, float pen) {
        // targets are indices into the ship's parts array. Each part's damage is damage minus its
        // damageReduction plus pen clamped to 0..damageReduction. Example: damage 50, reduction
        // 20, pen 5 gives 35. Pen 30 clamps to 20 and gives 50, so penetration can cancel the
        // reduction but never add more.
        shipProps sp = ship.GetComponent<shipProps>();
        shipPart[] realTargets = new shipPart[targets.Length];
        float[] damages = new float[targets.Length];
        // Holds this player's team, which is compared with the ship's team for scoring.
        int targTeam = GetComponent<playerHP>().team;
        int shipTeam = ship.GetComponent<shipManager>().team;
        float sentDamage;
        int i = 0;
        foreach(int g in targets) {
            realTargets[i] = sp.parts[g];
            sentDamage = damage - sp.parts[g].props.damageReduction + Mathf.Clamp(pen, 0, sp.parts[g].props.damageReduction);
            damages[i] = sentDamage;
            if(sp.parts[g].props.neighbors.Length > 0) {
                if(shipTeam != targTeam) {
                    GMData.GMDataScript.AddScoreboardEntry(gameObject, scoreboardPosition, sp.parts[g].gameObject, sentDamage < 0 ? 1 : 0, sentDamage);
                } else {
                    GMData.GMDataScript.AddScoreboardEntry(gameObject, scoreboardPosition, sp.parts[g].gameObject, sentDamage < 0 ? 1 : 3, sentDamage);
                }
            }
            i++;
        }
        damageManyParts(realTargets, damages);
    }

    /// <summary>
    /// The main damage function for shooting a single part
    /// </summary>
    /// <param name="target">The part being shot</param>
    /// <param name="sentDamage">The amount of damage</param>
    public void damagePart(shipPart target, float sentDamage) {
        // Dead parts and an inactive network manager end the call. With the | operator, both
        // checks are always evaluated.
        if(!target.alive | !NetworkManager.singleton.isNetworkActive) {
            return;
        }
        // Damage is clamped between minus the missing hp and the current hp. Example: maxHp 100
        // and hp 30 give the range [-70, 30]. 50 becomes 30 and leaves hp 0, while -90 becomes -70
        // and the else branch sets hp to 100.
        float damage = Mathf.Clamp(sentDamage, -(target.props.maxHp - target.hp), target.hp);
        if(target.hp - damage < target.props.maxHp) {
            target.hp -= damage;
        } else {
            target.hp = target.props.maxHp;
        }
        damageManager.damageEffects(target, damage);
        // Clients receive the clamped amount, not sentDamage.
        RpcDamagePart(target.gameObject, damage);
        // Below 0.01 hp counts as destroyed. A part with no neighbours is killed alone and the
        // method returns, with no mass update. Otherwise reconcileOrphans supplies the parts to
        // kill, and their indices go to clients.
        if(target.hp < 0.01f) {
            GameObject rt = target.transform.root.gameObject;
            shipPart[] killedParts;
            if(target.props.neighbors.Length == 0 && target.alive) {
                damageManager.instantKillPart(target);
                return;
            } else {
                killedParts = damageManager.reconcileOrphans(target).ToArray();
                RpcPropagateDamage(damageManager.convertToPNums(killedParts), rt);
            }
            int partsAlive = 0;
            foreach(shipPart partToKill in killedParts) {
                if(partToKill.alive) {
                    damageManager.instantKillPart(partToKill);
                }
            }

            // Recomputes the centre of mass in the parent's space. Each alive part adds its centre
            // of mass scaled by its mass over rb.mass, and rb.mass is not changed in this method.
            // partsAlive is counted in the same pass.
            Vector3 MMOI = new Vector3(1f, 1f, 1f);
            Vector3 tCOM = Vector3.zero;
            Rigidbody rb = rt.GetComponent<Rigidbody>();

            foreach(shipPart sp in rt.GetComponent<shipProps>().parts) {
                if(sp.alive) {
                    tCOM += sp.props.mass / rb.mass * new Vector3(sp.transform.parent.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).x, sp.transform.parent.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).y, sp.transform.parent.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).z);
                    partsAlive++;
                }
            }

            rb.centerOfMass = tCOM;

            // Inertia is rebuilt the same way as at load, but around the new centre of mass. It
            // starts at one per axis, and each axis is floored at 200 below.
            foreach(shipPart sp in rt.GetComponent<shipProps>().parts) {
                if(sp.alive) {
                    MMOI += new Vector3(Mathf.Pow(sp.transform.parent.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).x - rb.centerOfMass.x, 2) * sp.props.mass, Mathf.Pow(sp.transform.parent.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).y - rb.centerOfMass.y, 2) * sp.props.mass, Mathf.Pow(sp.transform.parent.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).z - rb.centerOfMass.z, 2) * sp.props.mass);
                }
            }

            float MMOItemp = 200f;
            MMOI.x = Mathf.Clamp(MMOI.x, MMOItemp, Mathf.Infinity);
            MMOI.y = Mathf.Clamp(MMOI.y, MMOItemp, Mathf.Infinity);
            MMOI.z = Mathf.Clamp(MMOI.z, MMOItemp, Mathf.Infinity);

            rb.inertiaTensor = MMOI;

            // Fewer than five surviving parts destroys the whole ship. For example, four left
            // triggers destroyShip.
            if(partsAlive < 5) {
                damageManager.destroyShip(target.transform.parent.gameObject);
            }
        }
    }

    /// <summary>
    /// Applies every damage first and collects parts that fall below 0.01 hp. It then runs one
    /// orphan reconciliation, one RpcPropagateDamage and one mass update for the whole batch. Parts
    /// with no neighbours get no special case here. All targets must be direct children of the same
    /// ship.
    /// </summary>
    public void damageManyParts(shipPart[] targets, float[] sentDamages) {
        bool shouldRecalcAfter = false;
        List<shipPart> killedParts = new List<shipPart>();
        for(int i = 0; i < targets.Length; i++) {
            #region preDamageChecks
            shipPart target = targets[i];
            float sentDamage = sentDamages[i];
            #endregion preDamageChecks
            if(target.alive) {
                float damage = Mathf.Clamp(sentDamage, -(target.props.maxHp - target.hp), target.hp);
                if(target.hp - damage < target.props.maxHp) {
                    target.hp -= damage;
                } else {
                    target.hp = target.props.maxHp;
                }
                if(target.hp < 0.01f) {
                    killedParts.Add(target);
                    if(!shouldRecalcAfter) {
                        shouldRecalcAfter = true;
                    }
                }
                damageManager.damageEffects(target, damage);
                RpcDamagePart(target.gameObject, damage);
            }
        }
        if(shouldRecalcAfter) {
            // The ship is taken from the first target's parent.
            Transform rt = targets[0].transform.parent;
            shipPart[] deadGuys;
                deadGuys = damageManager.reconcileManyOrphans(killedParts).ToArray();
                RpcPropagateDamage(damageManager.convertToPNums(deadGuys), rt.gameObject);
            int partsAlive = 0;
            foreach(shipPart partToKill in deadGuys) {
                if(partToKill.alive) {
                    damageManager.instantKillPart(partToKill);
                }
            }

            Vector3 MMOI = new Vector3(1f, 1f, 1f);
            Vector3 tCOM = Vector3.zero;
            Rigidbody rb = rt.GetComponent<Rigidbody>();

            foreach(shipPart sp in rt.GetComponent<shipProps>().parts) {
                if(sp.alive) {
                    tCOM += sp.props.mass / rb.mass * new Vector3(rt.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).x, rt.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).y, rt.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).z);
                    partsAlive++;
                }
            }

            rb.centerOfMass = tCOM;

            foreach(shipPart sp in rt.GetComponent<shipProps>().parts) {
                if(sp.alive) {
                    MMOI += new Vector3(Mathf.Pow(rt.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).x - rb.centerOfMass.x, 2) * sp.props.mass, Mathf.Pow(rt.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).y - rb.centerOfMass.y, 2) * sp.props.mass, Mathf.Pow(rt.InverseTransformPoint(sp.transform.TransformPoint(sp.props.COMOff)).z - rb.centerOfMass.z, 2) * sp.props.mass);
                }
            }

            float MMOItemp = 200f;
            MMOI.x = Mathf.Clamp(MMOI.x, MMOItemp, Mathf.Infinity);
            MMOI.y = Mathf.Clamp(MMOI.y, MMOItemp, Mathf.Infinity);
            MMOI.z = Mathf.Clamp(MMOI.z, MMOItemp, Mathf.Infinity);

            rt.GetComponent<Rigidbody>().inertiaTensor = MMOI;

            if(partsAlive < 5) {
                damageManager.destroyShip(rt.gameObject);
            }
        }
    }

    /// <summary>
    /// Clients apply the already-clamped damage and kill the part once hp reaches zero. Scoreboard
    /// entries use the same categories as CmdDamagePart and are recorded only when this object has
    /// the "Player" tag.
    /// </summary>
    [ClientRpc]
    void RpcDamagePart(GameObject target, float damage) {
        if(isServer) {
            return;
        }
        shipPart realTarget = target.GetComponent<shipPart>();
        if(realTarget.hp - damage < realTarget.props.maxHp) {
            realTarget.hp -= damage;
        } else {
            realTarget.hp = realTarget.props.maxHp;
        }
        damageManager.damageEffects(realTarget, damage);
        if(realTarget.hp <= 0f & realTarget.alive) {
            damageManager.instantKillPart(realTarget);
        }
        if(target.GetComponent<shipPart>().props.neighbors.Length > 0 & CompareTag("Player")) {
            if(target.transform.root.GetComponent<shipManager>().team != GetComponent<playerHP>().team) {
                GMData.GMDataScript.AddScoreboardEntry(gameObject, scoreboardPosition, target, damage < 0 ? 1 : 0, damage);
            } else {
                GMData.GMDataScript.AddScoreboardEntry(gameObject, scoreboardPosition, target, damage < 0 ? 1 : 3, damage);
            }
        }
    }

    /// <summary>
    /// Clients mirror the server's kill list and then its centre-of-mass and inertia rebuild. The
    /// host and a null ship are skipped. destroyShip reads killedParts[0], so the list must hold at
    /// least one id whenever fewer than five parts survive.
    /// </summary>
    [ClientRpc]
    public void RpcPropagateDamage(int[] killedPartIDs, GameObject ship) {
        if(!isServer & ship != null) {
            shipProps sp = ship.GetComponent<shipProps>();
            shipPart[] killedParts = damageManager.convertToSP(sp, killedPartIDs);
            int partsAlive = 0;
            foreach(shipPart toKill in killedParts) {
                if(toKill.alive) {
                    damageManager.instantKillPart(toKill);
                }
            }

            Vector3 MMOI = new Vector3(1f, 1f, 1f);
            Vector3 tCOM = Vector3.zero;

            foreach(shipPart pt in sp.parts) {
                if(pt.alive) {
                    tCOM += pt.props.mass / ship.GetComponent<Rigidbody>().mass * new Vector3(pt.transform.parent.InverseTransformPoint(pt.transform.TransformPoint(pt.props.COMOff)).x, pt.transform.parent.InverseTransformPoint(pt.transform.TransformPoint(pt.props.COMOff)).y, pt.transform.parent.InverseTransformPoint(pt.transform.TransformPoint(pt.props.COMOff)).z);
                    partsAlive++;
                }
            }

            ship.GetComponent<Rigidbody>().centerOfMass = tCOM;

            foreach(shipPart pt in sp.parts) {
                if(pt.alive) {
                    MMOI += new Vector3(Mathf.Pow(pt.transform.parent.InverseTransformPoint(pt.transform.TransformPoint(pt.props.COMOff)).x - ship.GetComponent<Rigidbody>().centerOfMass.x, 2) * pt.props.mass, Mathf.Pow(pt.transform.parent.InverseTransformPoint(pt.transform.TransformPoint(pt.props.COMOff)).y - ship.GetComponent<Rigidbody>().centerOfMass.y, 2) * pt.props.mass, Mathf.Pow(pt.transform.parent.InverseTransformPoint(pt.transform.TransformPoint(pt.props.COMOff)).z - ship.GetComponent<Rigidbody>().centerOfMass.z, 2) * pt.props.mass);
                }
            }

            float MMOItemp = 200f;
            MMOI.x = Mathf.Clamp(MMOI.x, MMOItemp, Mathf.Infinity);
            MMOI.y = Mathf.Clamp(MMOI.y, MMOItemp, Mathf.Infinity);
            MMOI.z = Mathf.Clamp(MMOI.z, MMOItemp, Mathf.Infinity);

            ship.GetComponent<Rigidbody>().inertiaTensor = MMOI;

            if(partsAlive < 5) {
                damageManager.destroyShip(killedParts[0].transform.parent.gameObject);
            }
        }
    }
    #endregion

    #region WEAPONS
    [Command]
    public void CmdRotateTurret(GameObject turret, Quaternion desiredRot) {
        // Sets the turret's desired rotation through its Network-prefixed property.
        turret.GetComponent<turret>().NetworkdesiredRot = desiredRot;
    }

    /// <summary>
    /// Reuses the cannon's single projectile fc.p instead of spawning one. server true leaves
    /// sender null and marks serverShot. moveForce is speed along the projectile's final forward
    /// direction. Recoil starts here only when no local client is active. Clients then get
    /// RpcFireCannon.
    /// </summary>
    public void FireCannon(GameObject cannon, bool server) {
        syncPos sPos = cannon.transform.root.GetComponent<syncPos>();
        fixedCannon fc = cannon.GetComponent<fixedCannon>();
        projectile p = fc.p;
        p.sender = server ? null : gameObject;
        p.NetFire();
        // The spawn point is taken into the ship's local space with its actual transform, then
        // back out using syncPos's networked rotation and position. The shot therefore starts
        // where the networked ship state places the cannon.
        p.transform.position = sPos.netRotation * sPos.transform.InverseTransformPoint(cannon.transform.TransformPoint(fc.projSpawnPoint)) + sPos.netPosition;
        // Aims along the barrel's backward axis, rotated from the actual ship rotation into the
        // networked one. A random spread is added, scaled by (temp + baseAccuracy) / 300.
        p.transform.forward = sPos.netRotation * Quaternion.Inverse(sPos.transform.rotation) * -fc.barrel.transform.forward + fc.barrel.transform.TransformDirection(fc.randomCV2()) / 300f * (fc.temp + fc.baseAccuracy);
        if(server) {
            p.serverShot = true;
        } else {
            p.serverShot = false;
        }
        p.moveForce = p.transform.TransformDirection(0f, 0f, p.speed);
        if(!NetworkClient.active) {
            fc.StartRecoil();
        }
        RpcFireCannon(cannon, server);
    }

    [Command]
    public void CmdFireCannon(GameObject cannon) {
        // Called by a player, so server is false and this player becomes the projectile's sender.
        FireCannon(cannon, false);
    }

    [Command]
    public void CmdDetonateCannonShot(GameObject c, Vector3 p) {
        // Clients move the projectile to the impact point and detonate it. The server only
        // deactivates its projectile.
        RpcDetonateCannonShot(c, p);
        c.GetComponent<fixedCannon>().p.gameObject.SetActive(false);
    }

    [ClientRpc]
    public void RpcDetonateCannonShot(GameObject c, Vector3 poi) {
        fixedCannon cp = c.GetComponent<fixedCannon>();
        if(isServer) {
            return;
        }
        cp.p.transform.position = poi;
        cp.p.Detonate();
    }

    [ClientRpc]
    public void RpcFireCannon(GameObject cannon, bool server) {
        // The host and the owning player's client return, and so does a missing cannon. Others
        // repeat FireCannon's placement using their own syncPos state.
        if(isServer | isLocalPlayer) {
            return;
        }
        if(cannon == null) {
            return;
        }
        syncPos sPos = cannon.transform.root.GetComponent<syncPos>();
        fixedCannon fc = cannon.GetComponent<fixedCannon>();
        projectile p = fc.p;
        p.sender = server ? null : gameObject;
        p.NetFire();
        p.transform.position = sPos.netRotation * sPos.transform.InverseTransformPoint(cannon.transform.TransformPoint(fc.projSpawnPoint)) + sPos.netPosition;
        p.transform.forward = sPos.netRotation * Quaternion.Inverse(sPos.transform.rotation) * -fc.barrel.transform.forward + fc.barrel.transform.TransformDirection(fc.randomCV2()) / 300f * (fc.temp + fc.baseAccuracy);
        p.moveForce = p.transform.TransformDirection(0f, 0f, p.speed);
        if(!isLocalPlayer) {
            fc.StartRecoil();
        }
    }

    [Command]
    public void CmdFireRailGun(GameObject gun) {
        // Starts charging on the server, then on every client except the host.
        gun.GetComponent<railGun>().startCharge();
        RpcFireRailGun(gun);
    }

    [ClientRpc]
    public void RpcFireRailGun(GameObject gun) {
        if(isServer) {
            return;
        }
        gun.GetComponent<railGun>().startCharge();
    }
    #endregion
    #region TOOLS
    /// <summary>
    /// Called locally. From a client it goes through the Command. On a host isServer is true, so
    /// nothing is sent. The server plays the overhead swing, and the Rpc plays it on every client
    /// except the owner.
    /// </summary>
    public void repairSwing() {
        if(!isServer) {
            CmdRepairSwing();
        }
    }

    [Command]
    void CmdRepairSwing() {
        RpcRepairSwing();
        gameObject.GetComponent<playercontrol>().skeleton.GetComponent<thirdPersonAnimationManager>().overheadSwing();
    }

    [ClientRpc]
    void RpcRepairSwing() {
        if(!isLocalPlayer) {
            gameObject.GetComponent<playercontrol>().skeleton.GetComponent<thirdPersonAnimationManager>().overheadSwing();
        }
    }

    /// <summary>
    /// Same relay as repairSwing, for the right-hand grip with a tool index.
    /// </summary>
    public void adjustGrip(bool grip, int tool) {
        if(!isServer) {
            CmdAdjustGrip(grip, tool);
        }
    }

    [Command]
    void CmdAdjustGrip(bool grip, int tool) {
        RpcAdjustGrip(grip, tool);
        gameObject.GetComponent<playercontrol>().skeleton.GetComponent<thirdPersonAnimationManager>().rightHandGrip(grip, tool);
    }

    [ClientRpc]
    void RpcAdjustGrip(bool grip, int tool) {
        if(!isLocalPlayer) {
            gameObject.GetComponent<playercontrol>().skeleton.GetComponent<thirdPersonAnimationManager>().rightHandGrip(grip, tool);
        }
    }

    /// <summary>
    /// Same relay as repairSwing, playing the right swing.
    /// </summary>
    public void damageSwing() {
        if(!isServer) {
            CmdDamageSwing();
        }
    }

    [Command]
    void CmdDamageSwing() {
        RpcDamageSwing();
        gameObject.GetComponent<playercontrol>().skeleton.GetComponent<thirdPersonAnimationManager>().rightSwing();
    }

    [ClientRpc]
    void RpcDamageSwing() {
        if(!isLocalPlayer) {
            gameObject.GetComponent<playercontrol>().skeleton.GetComponent<thirdPersonAnimationManager>().rightSwing();
        }
    }

    /// <summary>
    /// Same relay, passing the target point to the third-person revolver animation.
    /// </summary>
    public void FireRevolver(Vector3 targetPoint) {
        if(!isServer) {
            CmdFireRevolver(targetPoint);
        }
    }

    [Command]
    void CmdFireRevolver(Vector3 targetPoint) {
        RpcFireRevolver(targetPoint);
        gameObject.GetComponent<playercontrol>().skeleton.GetComponent<thirdPersonAnimationManager>().FireRevolver(targetPoint);
    }

    [ClientRpc]
    void RpcFireRevolver(Vector3 targetPoint) {
        if(!isLocalPlayer) {
            gameObject.GetComponent<playercontrol>().skeleton.GetComponent<thirdPersonAnimationManager>().FireRevolver(targetPoint);
        }
    }

    /// <summary>
    /// Same relay, turning the third-person skeleton on or off for everyone except the owner.
    /// </summary>
    public void toggleVisibility(bool state) {
        if(!isServer) {
            CmdToggleVisibility(state);
        }
    }

    [Command]
    void CmdToggleVisibility(bool state) {
        RpcToggleVisibility(state);
        gameObject.GetComponent<playercontrol>().skeleton.SetActive(state);
    }

    [ClientRpc]
    void RpcToggleVisibility(bool state) {
        if(!isLocalPlayer) {
            GetComponent<playercontrol>().skeleton.SetActive(state);
        }
    }
    #endregion
    #region NetworkedVars
    [Command]
    public void CmdSetShipTeam(int team, GameObject ship) {
        // Sets the team on the server, then through RpcSetShipTeam on every client, the host
        // included.
        ship.GetComponent<shipManager>().team = team;
        RpcSetShipTeam(team, ship);
    }

    [ClientRpc]
    public void RpcSetShipTeam(int team, GameObject ship) {
        ship.GetComponent<shipManager>().team = team;
    }
    #endregion
    #region Harpoon Specific
    [Command]
    public void CmdDestroyPoon(GameObject poonC) {
        // Tells clients first, then hides the harpoon projectile and clears pooned on the server.
        // The cannon's projectile must be a Harpoon, or the cast throws.
        RpcDestroyPoon(poonC);
        poonC.GetComponent<fixedCannon>().p.gameObject.SetActive(false);
        ((Harpoon)poonC.GetComponent<fixedCannon>().p).pooned = false;
    }

    [ClientRpc]
    public void RpcDestroyPoon(GameObject poonC) {
        poonC.GetComponent<fixedCannon>().p.gameObject.SetActive(false);
        ((Harpoon)poonC.GetComponent<fixedCannon>().p).pooned = false;
    }

    [Command]
    public void CmdAttachHarpoon(GameObject poonC, GameObject targ, Vector3 pos) {
        // A null cannon is ignored. targ must exist, because its transform is passed to
        // ForceAttach on the server and again on clients.
        if(poonC != null) {
            ((Harpoon)poonC.GetComponent<fixedCannon>().p).ForceAttach(targ.transform, pos);
            RpcAttachHarpoon(poonC, targ, pos);
        }
    }

    [ClientRpc]
    public void RpcAttachHarpoon(GameObject poonC, GameObject targ, Vector3 pos) {
        if(poonC != null) {
            ((Harpoon)poonC.GetComponent<fixedCannon>().p).ForceAttach(targ.transform, pos);
        }
    }
    #endregion
}
