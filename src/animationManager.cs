/*
 * Carries out the effects of the local player's hand animations: each public method performs one
 * step of an action, such as a melee, firearm or repair hit, placing a boarding charge, moving the
 * held tool between hands, or setting animator parameters. The hit methods cast from the player
 * camera, replace a struck subPart with its rootPart, then branch on whether the target belongs to
 * a player or is a shipPart. They send damage through command calls and spawn a success, fail or
 * miss effect that is destroyed after 3.5 seconds. Start must run first, since it finds the player
 * and camera they all use.
 */
using UnityEngine;

public class animationManager : MonoBehaviour
{
    private GameObject player;
    private GameObject playerCam;
    public playercontrol pc;

    public GameObject rightHand;
    [SerializeField] private Transform leftHand;
    public Animator a;
    private int equipHash;
    private int gripHash;
    private int reloadRevolverHash;

    /// <summary>
    /// Chooses what hit() does: 0 calls the active tool's PrimaryHit, 1 its SecondaryHit, and any
    /// other value does nothing.
    /// </summary>
    public int hitMode;

    /// <summary>
    /// The animator parameter names are hashed once here, so the setters below never look up
    /// strings per call.
    /// </summary>
    private void Awake()
    {
        equipHash = Animator.StringToHash("equipTool");
        gripHash = Animator.StringToHash("Grip");
        reloadRevolverHash = Animator.StringToHash("reloadRevolver");
    }

    // Start is called before the first frame update
    void Start()
    {
        // Assumes this object sits two levels below the player root; pc and playerCam are both
        // read from that grandparent.
        player = transform.parent.parent.gameObject;
        playerCam = player.GetComponent<playercontrol>().cam;
        pc = player.GetComponent<playercontrol>();
        if (playerCam == null)
        {
            print("null Cam");
        }
    }

    public void Blackout()
    {
        UI_HUDManager.HUDCanvas.blackoutTimer = 1.5f;
    }

    public void ToggleZoom()
    {
        pc.cam.GetComponent<cameraControl>().ToggleZoom();
    }

    public void hit()
    {
        switch (hitMode)
        {
            case 0:
                pc.activeTool.PrimaryHit();
                break;
            case 1:
                pc.activeTool.SecondaryHit();
                break;
        }
    }

    /// <summary>
    /// Assigning transform.parent keeps the tool's world pose, so it stays where it is and follows
    /// the left hand from then on.
    /// </summary>
    public void SwapToLeft()
    {
        pc.activeTool.transform.parent = leftHand;
    }

    /// <summary>
    /// Unlike SwapToLeft, this also snaps the tool to its heldPosition and heldRotation relative to
    /// the right hand.
    /// </summary>
    public void SwapToRight()
    {
        pc.activeTool.transform.parent = rightHand.transform;
        pc.activeTool.transform.localPosition = pc.activeTool.heldPosition;
        pc.activeTool.transform.localRotation = Quaternion.Euler(pc.activeTool.heldRotation);
    }

    /// <summary>
    /// Casts a 0.1-radius sphere up to 1.8 units along the camera view. If it strikes a shipPart,
    /// directly or through a subPart, this asks for the charge to be placed there and returns true;
    /// otherwise it sends nothing and returns false. The active tool must be a BoardingCharge or
    /// the cast throws.
    /// </summary>
    public bool DropCharge()
    {
        RaycastHit cData;
        Physics.SphereCast(new Ray(playerCam.transform.position, playerCam.transform.forward), 0.1f, out cData, 1.8f, 655617);
        BoardingCharge charge = (BoardingCharge)pc.activeTool;
        if (cData.collider != null)
        {
            GameObject passTarg = cData.collider.gameObject;
            if (passTarg.GetComponent<subPart>() != null)
            {
                passTarg = passTarg.GetComponent<subPart>().rootPart;
            }
            if (passTarg.GetComponent<shipPart>() != null)
            {
                // The rotation faces along the surface normal and, like the point, is expressed in
                // the part's local space.
                Quaternion localRotation = Quaternion.Inverse(passTarg.transform.rotation) * Quaternion.LookRotation(cData.normal, Vector3.up);
                pc.GetComponent<commands>().CallCmdSendDropable(charge.dropID, passTarg, passTarg.transform.InverseTransformPoint(cData.point), localRotation);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This is the melee hit: the cast starts 0.2 units ahead of the camera, with the same 0.1
    /// radius and 1.8 reach as DropCharge.
    /// </summary>
    public void damageEvent()
    {
        RaycastHit cData;
        Physics.SphereCast(new Ray(playerCam.transform.position + (playerCam.transform.forward * 0.2f), playerCam.transform.forward), 0.1f, out cData, 1.8f, 655617);
        toolBase tool = pc.activeTool;
        if (cData.collider != null)
        {
            GameObject passTarg = cData.collider.gameObject;
            if (passTarg.GetComponent<subPart>() != null)
            {
                passTarg = passTarg.GetComponent<subPart>().rootPart;
            }
            // Any collider whose root carries playercontrol counts as a player hit, and the damage
            // goes to that root's playerHP.
            if (passTarg.transform.root.GetComponent<playercontrol>() != null)
            {
                passTarg = passTarg.transform.root.gameObject;
                float dmg = tool.damage;
                // Players at zero hp or below get no damage or effect. On a client the local hp is
                // lowered straight after the command, so later checks on this client see the
                // reduced value; on a host the command has already lowered it.
                if (passTarg.GetComponent<playerHP>().hp > 0)
                {
                    CrosshairManager.crosshair.HitMarker();
                    player.GetComponent<playerHP>().CallCmdSendDamage(dmg, passTarg);
                    Destroy(Instantiate(tool.a1HitSuccess, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                    player.GetComponent<commands>().CallCmdMeleeHitEffect(tool.toolID);
                    if (!pc.isServer) passTarg.GetComponent<playerHP>().hp -= dmg;
                }
            }
            else if (passTarg.GetComponent<shipPart>() != null)
            {
                float dmg = tool.damage;
                // Armour only counts beyond the tool's penetration. For example, damage 20,
                // damageReduction 15 and armorPen 5 give 20 - max(15 - 5, 0) = 10, clamped to
                // 0..1000.
                float finalDmg = Mathf.Clamp(dmg - Mathf.Clamp(passTarg.GetComponent<shipPart>().props.damageReduction - tool.armorPen, 0, float.PositiveInfinity), 0, 1000);
                if (finalDmg > 0)
                {
                    CrosshairManager.crosshair.HitMarker();

                    player.GetComponent<commands>().CallCmdDamagePart(passTarg, finalDmg);
                    Destroy(Instantiate(tool.a1HitSuccess, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                    player.GetComponent<commands>().CallCmdMeleeHitEffect(tool.toolID);
                    // The scrap earned scales with the share of damage that got through: with the
                    // numbers above, 10/20 * 0.5 = 0.25 scrap.
                    player.GetComponent<playerInventory>().scrap += (finalDmg / dmg) * 0.5f;
                }
                else
                {
                    Destroy(Instantiate(tool.a1HitFail, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                }
            }
            else
            {
                Destroy(Instantiate(tool.a1HitFail, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
            }
        }
        else
        {
            Destroy(Instantiate(tool.a1HitMiss, playerCam.transform.position + playerCam.transform.forward * 2f, Quaternion.identity), 3.5f);
        }
    }

    /// <summary>
    /// Fires one shot with the tool's spread and reach and returns the hit point. The spread,
    /// turned into world space, is added to a forward vector of length 30, so a 1-unit offset tilts
    /// the shot by about 1.9 degrees.
    /// </summary>
    public Vector3 FirearmAttack()
    {
        RaycastHit cData;
        toolBase tool = pc.activeTool;
        Physics.Raycast(new Ray(playerCam.transform.position + (playerCam.transform.forward * 0.2f), (playerCam.transform.forward * 30) + playerCam.transform.TransformDirection(tool.GetSpread())), out cData, tool.reach, 655617);
        if (cData.collider != null)
        {
            GameObject passTarg = cData.collider.gameObject;
            if (passTarg.GetComponent<subPart>() != null)
            {
                passTarg = passTarg.GetComponent<subPart>().rootPart;
            }
            if (passTarg.transform.root.GetComponent<playercontrol>() != null)
            {
                float mult = 1f;
                // The tag is read before passTarg is replaced by the player root, so the struck
                // object decides the 2.5 multiplier.
                if (passTarg.CompareTag("head"))
                {
                    mult = 2.5f;
                }
                passTarg = passTarg.transform.root.gameObject;
                float dmg = tool.damage * mult;
                if (passTarg.GetComponent<playerHP>().hp > 0)
                {
                    CrosshairManager.crosshair.HitMarker();
                    player.GetComponent<playerHP>().CallCmdSendDamage(dmg, passTarg);
                    Destroy(Instantiate(tool.a1HitSuccess, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                    if (!pc.isServer) passTarg.GetComponent<playerHP>().hp -= dmg;
                }
            }
            else if (passTarg.GetComponent<shipPart>() != null)
            {
                shipPart part = passTarg.GetComponent<shipPart>();
                float dmg = tool.damage;
                // Penetration is capped at the part's reduction, so it can cancel armour but never
                // add damage. Damage 20 and damageReduction 15 with armorPen 25 give 20 - 15 + 15
                // = 20, and with armorPen 5 they give 10.
                float finalDmg = Mathf.Clamp(dmg - part.props.damageReduction + Mathf.Clamp(tool.armorPen, 0, part.props.damageReduction), 0, 1000);
                if (finalDmg > 0)
                {
                    CrosshairManager.crosshair.HitMarker();
                    player.GetComponent<commands>().CallCmdDamagePart(passTarg, finalDmg);
                    Destroy(Instantiate(tool.a1HitSuccess, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                }
                else
                {
                    Destroy(Instantiate(tool.a1HitFail, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                }
            }
            else
            {
                Destroy(Instantiate(tool.a1HitFail, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
            }
        }
        else
        {
            Destroy(Instantiate(tool.a1HitMiss, playerCam.transform.position + playerCam.transform.forward * tool.reach + playerCam.transform.TransformDirection(tool.e) * tool.reach / 30, Quaternion.identity), 3.5f);
        }
        return cData.point;
    }

    /// <summary>
    /// Repairs by sending negative damage, and needs a shipPart within 1.9 units plus at least 1
    /// scrap. A struck part below maxHp gets repairVal for 1 scrap, then each damaged, alive
    /// neighbour gets half of repairVal for 0.5 scrap while scrap lasts. With 2 scrap, a damaged
    /// part and three damaged neighbours, the part and two neighbours are repaired and scrap ends
    /// at 0.
    /// </summary>
    public void repairEvent()
    {
        RaycastHit cData;
        Physics.Raycast(new Ray(playerCam.transform.position, playerCam.transform.forward), out cData, 1.9f, 131068);
        toolBase tool = transform.root.GetComponent<playercontrol>().activeTool.GetComponent<toolBase>();
        if (cData.collider != null)
        {
            shipPart targ = cData.collider.gameObject.GetComponent<shipPart>();
            if (cData.collider.GetComponent<subPart>())
            {
                targ = cData.collider.GetComponent<subPart>().rootPart.GetComponent<shipPart>();
            }
            if (targ != null && player.GetComponent<playerInventory>().scrap >= 1)
            {
                shipManager sm = targ.transform.root.GetComponent<shipManager>();
                bool hit = false;
                if (targ.hp < targ.props.maxHp) //Parts that we hit
                {
                    hit = true;
                    player.GetComponent<commands>().CallCmdDamagePart(targ.gameObject, -tool.repairVal);
                    player.GetComponent<playerInventory>().scrap -= 1;
                }
                else
                {
                    Destroy(Instantiate(tool.a2HitFail, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                }

                // Neighbours are still tried when the struck part is already full, as long as the
                // 1-scrap check passed. Their indices refer to the parts list of the shipManager
                // on the ship root.
                foreach (int index in targ.props.neighbors) //Parts that are neightbors of parts that we hit
                {
                    if (sm.sProps.parts[index].hp < sm.sProps.parts[index].props.maxHp && sm.sProps.parts[index].alive && player.GetComponent<playerInventory>().scrap >= 0.5f)
                    {
                        player.GetComponent<playerInventory>().scrap -= 0.5f;
                        player.GetComponent<commands>().CallCmdDamagePart(sm.sProps.parts[index].gameObject, -tool.repairVal / 2);
                        hit = true;
                    }
                }

                // A single hit marker and success effect covers the whole repair, however many
                // parts were mended.
                if (hit)
                {
                    CrosshairManager.crosshair.HitMarker();
                    Destroy(Instantiate(tool.a2HitSuccess, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                }
                else
                {
                    Destroy(Instantiate(tool.a2HitFail, cData.point, Quaternion.FromToRotation(Vector3.forward, cData.normal)), 3.5f);
                }
            }
        }
    }

    public void ReloadRevolver()
    {
        a.SetTrigger(reloadRevolverHash);
    }

    public void setRHGripState(int state)
    {
        a.SetInteger(gripHash, state);
    }

    public void animateEquip()
    {
        a.SetTrigger(equipHash);
    }
}
