/*
 * Tracks a networked player's hit points under UNet and drives what follows from them: damage
 * slowdown, the HUD bar, fall damage, death, corpse spawning and respawning. Damage goes through
 * CmdSendDamage on the server, which applies it and relays it with RpcPropagateDamage; on non-host
 * clients the shown self-damage paths also subtract locally, so the relay skips the host and the
 * local player to avoid subtracting twice. The hp setter acts differently for the local player
 * (slowdown, HUD, death check) and for remote copies (corpse and hiding at zero, showing the
 * skeleton again near full). After a local death, deathmatch respawns through the respawn
 * coroutine with pod busy flags synced by CmdSetPodBusy, while sand mode teleports at once to a
 * pod or the spawn point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System.Linq;

/// <summary>
/// Networked health component; the hp property is the single entry point through which every hp
/// change triggers its side effects.
/// </summary>
public class playerHP : NetworkBehaviour
{
    /*
    Important functions: 
    CmdSendDamage
    */
    [SerializeField] private GameObject deadBody;
    /// <summary>
    /// Synced from the server; ConfigureEyeColor compares it with the local lobby team to decide
    /// nameplate visibility and clamps it to pick an eye material.
    /// </summary>
    [SyncVar]
    public int team;
    public string alias;
    /// <summary>
    /// Backing field; Awake writes it directly so the initial fill skips the setter's death and
    /// slowdown logic.
    /// </summary>
    float _hp;
    public float hpMax;
    /// <summary>
    /// Seconds of airborne time allowed before fall damage starts.
    /// </summary>
    public float FDThreshold = 1f;
    /// <summary>
    /// Multiplier on the squared excess fall time: with threshold 1 and gain 4, a 2.5 s fall gives
    /// (1.5)^2 * 4 = 9 damage.
    /// </summary>
    public float FDGain = 4f;
    bool dead;
    //cosmetic toggles
    public bool isCaptain;
    public bool isMod;
    public int helmet;
    //cosmetic stuff
    [SerializeField]
    float slowMod;
    [SerializeField]
    Transform uiAnchor;
    [SerializeField]
    TextMeshPro nameplate;
    Vector3 lastVel;
    [SerializeField]
    playercontrol pc;
    [SerializeField]
    CharacterController cc;
    public Material[] TeamEyeColors;
    [SerializeField]
    float npSize;
    [SerializeField]
    float angleFade;
    bool drawNameTag;
    bool FDImmune;
    int FDImmuneTimer;
    float fallTime;
    [SerializeField]
    float damageSlowRecoverySpeed;

    public float hp
    {
        get { return _hp; }
        set
        {
            // Positive when hp drops, negative when it rises, so healing pushes damageSlow back
            // up.
            float difference = _hp - value;
            _hp = value;

            if (isLocalPlayer)
            {
                // Example: 20 damage with slowMod 0.02 lowers damageSlow by 0.4, clamped to the
                // 0..1 range; FixedUpdate then eases it back toward 1.
                pc.damageSlow = Mathf.Clamp01(pc.damageSlow - difference * slowMod);
                UI_HUDManager.HUDCanvas.GetComponent<UI_HUDManager>().hitpointsUI.GetComponent<UI_playerHP>().updateBar();
                checkForDead();
            }
            else
            {
                // Remote copies react to hp reaching zero by spawning a corpse and parking the
                // player model 20 units below the origin until the reset arrives.
                if (hp <= 0)
                {
                    if (pc.rend != null)
                    {
                        popBody();
                        transform.position = new Vector3(0, -20, 0);
                        //turn off under body weapon
                        foreach (GameObject tool in pc.TPSkele.GetComponent<thirdPersonAnimationManager>().tools)
                        {
                            tool.SetActive(false);
                        }
                    }
                }
                else if (hp >= hpMax * 0.99f && pc.skeleton != null)
                {
                    pc.skeleton.SetActive(true);
                }
            }
        }
    }

    public void SetAlias(string newAlias)
    {
        alias = newAlias;
        nameplate.text = newAlias;
        // Helmet variants are only swapped on remote copies that have a visible renderer.
        if (!isLocalPlayer && pc.rend != null)
        {
            thirdPersonAnimationManager anim = pc.skeleton.GetComponent<thirdPersonAnimationManager>();
            //helmet variant picked from alias length
            if (newAlias.Length % 2 == 1)
            {
                helmet = 1;
                anim.ColorableRends[1].gameObject.SetActive(false);
                anim.ColorableRends[2].gameObject.SetActive(true);
            }
            else
            {
                helmet = 0;
                anim.ColorableRends[1].gameObject.SetActive(true);
                anim.ColorableRends[2].gameObject.SetActive(false);
            }
        }
    }

    private void Awake()
    {
        _hp = hpMax;
        UI_HUDManager.HUDCanvas.GetComponent<UI_HUDManager>().hitpointsUI.GetComponent<UI_playerHP>().updateBar();

        //kill unet-computing nametag if server
        if (isServer) Destroy(uiAnchor.gameObject);
    }

    void LateUpdate()
    {
       PositionNameTag();
    }

    public void PositionNameTag()
    {
        if (drawNameTag)
        {
            //set to use camera angle for rotation
            uiAnchor.forward = Camera.main.transform.forward;
            //set alpha based on angle and distance
            var color = nameplate.color;
            Vector3 cpos = Camera.main.WorldToViewportPoint(nameplate.transform.position);
            // Viewport width covered by one world unit along the plate's right axis; dividing
            // npSize by it keeps the plate at a constant on-screen size regardless of distance.
            float boxWidth = Camera.main.WorldToViewportPoint(nameplate.transform.position + nameplate.transform.right).x - cpos.x;
            nameplate.transform.localScale = Vector3.one * (1 / (boxWidth)) * npSize;
            //reset position for angle and meter capping
            cpos = Camera.main.WorldToViewportPoint(transform.position + Vector3.up * 0.4f);
            // Full opacity up to 90 units of camera depth, fading linearly to zero at 100: a depth
            // of 95 gives 0.5.
            var depthscale = Mathf.Clamp01((100 - cpos.z) / 10);
            cpos.z = 0;
            // Shifts the viewport point so the screen centre is the origin, making magnitude the
            // distance from the crosshair.
            cpos.x -= 0.5f;
            cpos.y -= 0.5f;
            // Alpha falls linearly from 1 at the centre to 0 at radius angleFade: with angleFade
            // 0.5, a point 0.25 from centre gets 0.5, then is multiplied by the depth fade.
            color.a = Mathf.Clamp01((angleFade - cpos.magnitude) / (angleFade)) * depthscale;
            nameplate.color = color;
        }
    }

    public void ConfigureEyeColor(bool captain, bool mod)
    {
        //enable nameplate and stuff if friendly
        if (team == lobbyPlayerManager.localLobbyPM.playerTeamNum & !isLocalPlayer & !isServer)
        {
            // Only teammates seen on a pure client get a drawn nameplate; otherwise the anchor is
            // destroyed, and drawNameTag stays false so PositionNameTag never touches it.
            drawNameTag = true;
        }
        else
        {
            Destroy(uiAnchor.gameObject);
        }
        isCaptain = captain;
        isMod = mod;
        //set eye color
        if (pc.rend != null)
        {
            thirdPersonAnimationManager anim = pc.skeleton.GetComponent<thirdPersonAnimationManager>();
            // Renderer.materials hands back an array copy, so each edited array must be reassigned
            // for the change to show.
            var mats = anim.ColorableRends[0].materials;
            // Team is clamped to 0..1, so only the first two entries of TeamEyeColors are ever
            // used.
            mats[1] = TeamEyeColors[Mathf.Clamp(team, 0, 1)];
            anim.ColorableRends[0].materials = mats;
            mats = anim.ColorableRends[1].materials;
            mats[2] = TeamEyeColors[Mathf.Clamp(team, 0, 1)];
            anim.ColorableRends[1].materials = mats;
            mats = anim.ColorableRends[2].materials;
            mats[1] = TeamEyeColors[Mathf.Clamp(team, 0, 1)];
            anim.ColorableRends[2].materials = mats;
            anim.shoulderPad.SetActive(captain);
            anim.mustache.SetActive(mod);
        }
    }

    [Command]
    public void CmdSendDamage(float damage, GameObject target)
    {
        // Runs on the server; the setter there takes the remote-copy branch unless the server is
        // also the target's local player.
        playerHP thp = target.GetComponent<playerHP>();
        thp.hp -= damage;
        RpcPropagateDamage(damage, target);

        // Scored on the server when this hit brings the target to zero or below.
        if (thp.hp <= 0f)
        {
            GMData.GMDataScript.AddScoreboardEntry(gameObject, GetComponent<commands>().scoreboardPosition, target, 2);
        }
    }
    //the rpc to trigger propagating damage information 
    [ClientRpc]
    void RpcPropagateDamage(float damage, GameObject target)
    {
        playerHP thp = target.GetComponent<playerHP>();
        // Pure clients score the kill too; if the sender is the local player its hp has already
        // been lowered locally, so the check does not subtract the damage again.
        if (!isServer && thp.hp - (isLocalPlayer ? 0 : damage) <= 0f)
        {
            GMData.GMDataScript.AddScoreboardEntry(gameObject, GetComponent<commands>().scoreboardPosition, target, 2);
        }

        // The host already applied the damage in the command, and the local sender applied it
        // itself, so only other clients subtract here.
        if (isServer || isLocalPlayer) return;
        thp.hp -= damage;
    }
    public void ResetHp()
    {
        // Goes through the setter so HUD, slowdown and skeleton visibility update with the refill.
        hp = hpMax;
    }

    [Command]
    public void CmdResetHP(GameObject target)
    {
        //skip all of this nonsense if singleplayer
        if (NetworkManager.singleton.maxConnections < 2) return;
        playerHP thp = target.GetComponent<playerHP>();
        // Server-side refill; the relay below carries it to the other clients.
        thp.hp = thp.hpMax;
        RpcPropagateReset(target);
    }

    [ClientRpc]
    public void RpcPropagateReset(GameObject target)
    {
        //filter out self and server
        if (playercontrol.localPC == target || isServer) return;

        playerHP thp = target.GetComponent<playerHP>();
        thp.hp = thp.hpMax;
    }

    public void fallDmgImmune()
    {
        // Clearing fallTime here matters because the immunity timer alone does not reset the
        // accumulated fall time.
        fallTime = 0;
        FDImmune = true;
    }

    void FixedUpdate()
    {
        if (isLocalPlayer)
        {
            // Each physics step eases the damage slowdown back toward 1 by damageSlowRecoverySpeed
            // of the remaining gap.
            pc.damageSlow = Mathf.Lerp(pc.damageSlow, 1, damageSlowRecoverySpeed);

            //falling damage
            if (!FDImmune)
            {
                //deal damage
                if ((cc.isGrounded || pc.ladderMode) && fallTime > FDThreshold)
                {
                    //computer damage value
                    float dmg = Mathf.Pow(fallTime - FDThreshold, 2f) * FDGain;
                    // A fall deadly enough to exceed max hp also starts a short immunity window,
                    // so the respawn position is not hit by another landing right away.
                    if (dmg > hpMax) FDImmune = true; //immunity for blobs
                    fallTime = 0;
                    //write damage to variable to prevent overlap
                    CmdSendDamage(dmg, gameObject);
                    // Non-host clients apply their own fall damage immediately; the server applies
                    // it in CmdSendDamage and the RPC skips the local player.
                    if (!isServer) hp -= dmg;
                }
                else if (!cc.isGrounded && !pc.ladderMode)
                {
                    // Time accumulates only while neither grounded nor on a ladder.
                    fallTime += Time.fixedDeltaTime;
                }
                else if (cc.isGrounded || pc.ladderMode)
                {
                    // Landing after a fall shorter than the threshold clears the timer with no
                    // damage.
                    fallTime = 0;
                }
            }
            else
            {
                // Immunity lasts 31 fixed steps, after which fall tracking resumes from whatever
                // fallTime holds.
                FDImmuneTimer ++;
                if (FDImmuneTimer > 30)
                {
                    FDImmuneTimer = 0;
                    FDImmune = false;
                }
            }
        }
    }

    public void resetFallTimer()
    {
        fallTime = 0;
    }

    void popBody()
    {
        // Spawns a separate ragdoll corpse; the real player object is moved or reset by the
        // callers rather than destroyed.
        GameObject body = Instantiate(deadBody);

        body.GetComponent<PlayerDummy>().ConfigureBody(isCaptain, isMod, helmet);

        if (!pc.isLocalPlayer)
        {
            //disable third person skele for non-locals
            pc.skeleton.SetActive(false);
        }
        //put dead body in place, then make it fly off
        body.transform.SetParent(transform);
        // Parenting first lets local offsets place the corpse at the player's feet and rotation
        // before it is detached into world space.
        body.transform.localPosition = new Vector3(0f, -10f / 16f, 0);
        body.transform.localRotation = Quaternion.identity;
        body.transform.parent = null;
        foreach(Rigidbody rb in body.GetComponentsInChildren<Rigidbody>())
        {
            // Each rigidbody gets a force of 100 from half a unit above the corpse with an upward
            // modifier, scattering the ragdoll.
            rb.AddExplosionForce(100, body.transform.position + Vector3.up * 0.5f, 0, 1);
        }
        // The corpse removes itself after 5 seconds.
        Destroy(body, 5f);
    }

    public void Suicide()
    {
        // Only a living player can self-kill; 200 damage is sent through the normal damage path
        // and, on a pure client, applied locally too.
        if (!dead && hp > 0)
        {
            CmdSendDamage(200, gameObject);
            if (!isServer) hp -= 200;
        }
    }

    void checkForDead()
    {
        // Called from the setter for the local player only.
        if (hp <= 0)
        {
            pc.menusOff();
            dead = true;

            //instantiate deadbody
            popBody();

            // Assigning through the setter re-enters checkForDead with positive hp, which sets
            // dead back to false before the rest of this method runs.
            hp = hpMax;

            //deactivate any active device
            if (pc.cam != null && pc.cam.GetComponent<playerBrain>().activePart != null)
            {
                pc.cam.GetComponent<playerBrain>().activePart.GetComponent<Activatable>().Deactivate(pc.cam);
            }

            //show death message
            UI_HUDManager.HUDCanvas.DeathMessage();

            switch (GMData.GMDataScript.GameMode)
            {
                case GameModesData.GameModes.dm:

                    //respawn player
                    if(isLocalPlayer && !isServer)
                    {
                        pc.lockControls();
                        pc.cam.GetComponent<cameraControl>().UnZoom();
                    }
                    pc.activePlatform = null;
                    Vector3 dest = transform.position;
                    // Moves the player 2 units back against the camera's flattened forward and 2
                    // units up, then the camera looks at the death spot.
                    transform.position -= (Vector3.Scale(pc.cam.transform.forward, new Vector3(1, 0, 1)) - Vector3.up) * 2;
                    pc.cam.transform.LookAt(dest);
                    // Only a pure-client local player waits for a pod; the host stays at this
                    // viewpoint position.
                    if (isLocalPlayer && !isServer) StartCoroutine(respawn());
                    break;

                case GameModesData.GameModes.sand:

                    //find reconPod to spawn at
                    if (pc.homeShip != null && pc.homeShip.GetComponent<shipProps>().reconPods.Count() > 0)
                    {
                        //clear active platform
                        pc.activePlatform = null;
                        // Flags the platform tracking to re-latch onto whatever the player now
                        // stands on.
                        pc.newPlat = true;
                        //drop all from inventory
                        GetComponent<playerInventory>().dropAll();
                        //unzoom cam
                        pc.cam.GetComponent<cameraControl>().UnZoom();
                        //just select first reconPod for now
                        //shift player to reconPod respawn point
                        reconPod targetPod = gameObject.GetComponent<playercontrol>().homeShip.GetComponent<shipProps>().reconPods[0];

                        // Pods whose up axis has a vertical component over 0.1 face the player
                        // along negative right; otherwise along negative up.
                        transform.forward = Mathf.Abs(targetPod.transform.up.y) > 0.1f ? -targetPod.transform.right : 
                            -targetPod.transform.up;
                        pc.cam.GetComponent<cameraControl>().v3Rotate.x = 0;


                        //spawn player in chosen pod
                        gameObject.transform.position = targetPod.transform.TransformPoint(targetPod.GetComponent<reconPod>().respawnPosition);
                        
                        // In sand mode hp was already refilled locally above; this syncs the
                        // refill to server and other clients.
                        CmdResetHP(gameObject);
                    }
                    else
                    {
                        //unzoom cam in case
                        pc.cam.GetComponent<cameraControl>().UnZoom();
                        //acid bath if no pods available
                        FDImmune = true;
                        pc.activePlatform = null;
                        // With no pods the player goes to the shared spawn point, with fall
                        // immunity set just before.
                        transform.position = GameObject.FindGameObjectWithTag("spawnMan").GetComponent<spawnManager>().playerSpawn.transform.position;
                        CmdResetHP(gameObject);
                    }
                    break;
            }
        }
        else
        {
            dead = false;
        }
    }

    IEnumerator respawn()
    {
        // Holds the claimed pod across the waiting loops; it is set back to null if the ship's
        // efficiency drops to zero.
        GameObject chosenPod = null;
        while (true)
        {
            // Polls every 0.25 s while the home ship has pods, until a claimed pod succeeds or
            // pressure is gone.
            if (pc.homeShip != null && pc.homeShip.GetComponent<shipProps>().reconPods.Count() > 0)
            {
                shipManager chosenShip = pc.homeShip.GetComponent<shipManager>();
                //find first healthy pod on local machine
                foreach (reconPod g in chosenShip.sProps.reconPods)
                {
                    // busy is each machine's synced view of which pods other dying players have
                    // claimed.
                    if (!g.GetComponent<reconPod>().busy)
                    {
                        chosenPod = g.gameObject;
                        //this is what would lock down other players locally
                        CmdSetPodBusy(chosenPod.gameObject, true);
                        break;
                    }
                }
                //if found, locally delay and respawn
                if (chosenPod)
                {
                    //wait for timer to expire
                    float t = 0f;
                    while (true)
                    {
                        yield return new WaitForFixedUpdate();
                        // The 5 s timer runs at ship efficiency speed: efficiency 0.5 makes the
                        // wait 10 s.
                        t += Time.fixedDeltaTime * chosenShip.efficiency;
                        if (t > 5f) break;
                        // Zero efficiency releases the claim so the loop can retry after the 0.25
                        // s wait.
                        if (chosenShip.efficiency == 0)
                        {
                            CmdSetPodBusy(chosenPod, false);
                            chosenPod = null;
                            break;
                        }
                    }

                    //check that game mode is consistent, and the ship is not so hurt that it doesn't have pressure anymore
                    if (chosenShip.pressureMax > 0)
                    {
                        // A pod that was released or deactivated during the wait falls through to
                        // the 0.25 s retry.
                        if (chosenPod != null && chosenPod.activeSelf)
                        {
                            //respawn player in chosen pod and let servers know to re-open it

                            pc.releaseControls();
                            // Frees the pod for other players now that this one has used it.
                            CmdSetPodBusy(chosenPod.gameObject, false);
                            //drop all from inventory
                            gameObject.GetComponent<playerInventory>().dropAll();
                            //shift player to pod respawn point
                            gameObject.transform.position = chosenPod.transform.TransformPoint(chosenPod.GetComponent<reconPod>().respawnPosition);
                            //platform stuff
                            pc.newPlat = true;
                            // Records world and ship-local positions and the ship root so the
                            // player is carried along with the moving ship from the first frame.
                            pc.activeGlobalPlatformPoint = transform.position;
                            pc.activeLocalPlatformPoint = chosenPod.transform.root.InverseTransformPoint(transform.position);
                            pc.activePlatform = chosenPod.transform.root;
                            //set orientation
                            transform.forward = Mathf.Abs(chosenPod.transform.up.y) > 0.1f ? -chosenPod.transform.right : 
                                -chosenPod.transform.up;
                            pc.cam.GetComponent<cameraControl>().v3Rotate.x = 0;
                            resetFallTimer();
                            // Blocks fall damage from the teleport for the immunity window.
                            FDImmune = true;
                            pc.speedMod = 1; //resolution of jammer trigger for death + recondition
                            //reset hp on all clients and server with each showing up (pod still active)
                            CmdResetHP(gameObject);
                            break;
                        }
                    }
                    else
                    {
                        //no pressure or pods idle, originate death from player
                        DMKillPlayer();
                        break;
                    }
                }
                // Reached when no free pod was found or the claimed one failed; the outer loop
                // then retries.
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                //if no pods available, originate death from player
                DMKillPlayer();
                break;
            }
        }
    }

    void DMKillPlayer()
    {
        //inform scoreboards as applicable
        if (isLocalPlayer && !isServer)
        {
            // A pure-client local player tells the server it died and loses control until
            // something releases it.
            CmdReportDeath(gameObject);
            gameObject.GetComponent<playercontrol>().lockControls();
        }

        //respawn
        transform.position = GameObject.FindGameObjectWithTag("spawnMan").GetComponent<spawnManager>().playerSpawn.transform.position;
        // Faces toward the world origin in the horizontal plane: at (10, y, 0) the player looks
        // along negative x.
        transform.rotation = Quaternion.LookRotation(-new Vector3(transform.position.x, 0, transform.position.z));
    }

    [Command]
    void CmdSetPodBusy(GameObject pod, bool busyState)
    {
        // Server sets the flag and relays it so every client's busy check agrees.
        pod.GetComponent<reconPod>().busy = busyState;
        RpcSetPodBusy(pod, busyState);
    }

    [ClientRpc]
    void RpcSetPodBusy(GameObject pod, bool busyState)
    {
        // The host already set the flag in the command.
        if (isServer) return;
        pod.GetComponent<reconPod>().busy = busyState;
    }

    [Command]
    void CmdReportDeath(GameObject deadPlayer)
    {
        GMData.GMDataScript.listAsDead(deadPlayer);
    }

    private void OnDestroy()
    {
        // When a player object is removed on the server during deathmatch, it is listed as dead
        // and any device it was using is released.
        if (NetworkServer.active && GMData.GMDataContainer != null && GMData.GMDataScript.GameMode == GameModesData.GameModes.dm)
        {
            GMData.GMDataScript.listAsDead(gameObject);
            //deactivate any active device that might be accessing an attached device
            if (pc.cam != null && pc.cam.GetComponent<playerBrain>().activePart != null)
            {
                pc.cam.GetComponent<playerBrain>().activePart.GetComponent<Activatable>().Deactivate(pc.cam);
            }
        }
    }
}
