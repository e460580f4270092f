/*
 * A projectile that is reactivated by fire or NetFire, flies under its own velocity each physics
 * step, and is put away by Detonate, which plays its effects and deactivates it. Only the
 * shooter's own copy or a server-side shot raycasts ahead; a hit runs explode, which works out
 * player and ship-part damage, sends it through the network commands or RPCs, and then detonates.
 * Turn, SpeedAdjust, ExtraFire and ExtraDetonate are virtual hooks that subclasses can use to
 * change flight and firing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class projectile : MonoBehaviour
{
    /// <summary>
    /// Seconds of timeAlive after which FixedUpdate detonates the projectile without a hit.
    /// </summary>
    public float lifeTime;
    public int pID;
    /// <summary>
    /// Downward acceleration from Turn: with drop 5 and a 0.02 s step, moveForce gains 0.1 downward
    /// each step, which is 5 units per second squared.
    /// </summary>
    public float drop = 5f;
    public float tempBloom = 1f;
    public float damage;
    public float armorPenetration;
    /// <summary>
    /// Half-extent of the splash box in explode; 0 or less turns splash off.
    /// </summary>
    public float blastRadius;

    public float speed;
    public GameObject sender;
    public fixedCannon c;
    /// <summary>
    /// When true, this copy works out damage itself and broadcasts it by RPC instead of sending
    /// commands.
    /// </summary>
    public bool serverShot;

    public ParticleSystem hitPuff;
    [SerializeField] private TrailRenderer tr;
    [SerializeField] private AudioSource audSrc;
    
    public Vector3 pointOfImpact;
    /// <summary>
    /// Result of the last look-ahead raycast, read by explode for the impact point and collider.
    /// </summary>
    public RaycastHit predict;
    /// <summary>
    /// Velocity in world units per second; it also sets the heading each step.
    /// </summary>
    public Vector3 moveForce;
    Ray predictRay = new Ray();
    [SerializeField] float raycastAdvance;
    public float timeAlive;
    public bool detonated;

    /// <summary>
    /// A projectile with pID 50 registers itself as its cannon's last shot.
    /// </summary>
    void Start(){
        if(pID == 50){
            c.lastShot = gameObject;
        } 
    }

    public virtual void FixedUpdate()
    {
        timeAlive += Time.fixedDeltaTime;
        if (timeAlive < lifeTime)
        {
            moveForce += Turn();
            moveForce += SpeedAdjust();
            // A zero velocity has no direction, so the heading is kept.
            if (moveForce != Vector3.zero)
            {
                transform.forward = moveForce;
            }
            if (sender == playercontrol.localPC | serverShot)
            {
                
                predictRay.direction = transform.forward;
                predictRay.origin = transform.position + transform.forward * raycastAdvance;
                // The ray is 1.1 times this step's travel, so a collider reached during the step
                // is found before moving. At speed 100 and a 0.02 s step it moves 2 units and
                // casts 2.2.
                Physics.Raycast(predictRay, out predict, moveForce.magnitude * Time.fixedDeltaTime * 1.1f, 655617);
                if (predict.collider != null)
                {
                    explode();
                }
            }
            // explode may have just detonated and deactivated the projectile, so it must not move
            // on.
            if (!detonated)
            {
                transform.Translate(moveForce * Time.fixedDeltaTime, Space.World);
            }
        }
        else
        {
            Detonate();
        }
    }

    public virtual Vector3 SpeedAdjust()
    {
        return Vector3.zero;
    }

    // Downward hook
    public virtual Vector3 Turn()
    {
        // Adds the drop velocity for one step; the gain adds up in moveForce.
        return Time.fixedDeltaTime * drop * Vector3.down;
    }

    /// <summary>
    /// Local firing: resets state, sets this player as sender and places the shot at the cannon's
    /// spawn point with velocity speed along the barrel. Needs c set.
    /// </summary>
    public void fire()
    {
        ExtraFire();
        detonated = false;
        gameObject.SetActive(true);
        sender = playercontrol.localPC;
        timeAlive = 0;
        if (hitPuff != null)
        {
            hitPuff.transform.parent = transform;
            hitPuff.transform.localPosition = Vector3.zero;
            if (tr != null)
            {
                tr.Clear();
            }
        }
        
        transform.position = c.transform.root.rotation * (c.transform.root.transform.InverseTransformPoint(c.transform.TransformPoint(c.projSpawnPoint))) + c.transform.root.position;
        // The root rotation and its inverse cancel, leaving the reversed barrel forward plus a
        // random barrel-space offset scaled by (temp * tempBloom + baseAccuracy) / 300. For
        // example, temp 2, tempBloom 1 and baseAccuracy 1 give a factor of 0.01.
        transform.forward = c.transform.root.rotation * Quaternion.Inverse(c.transform.root.rotation) * -(c.barrel.transform.forward) + c.barrel.transform.TransformDirection(c.randomCV2()) / 300 * (c.temp * tempBloom + c.baseAccuracy);
        moveForce = transform.TransformDirection(0,0,speed);
    }

    /// <summary>
    /// Same reset as fire, but sender, position, heading and moveForce are left as they are.
    /// </summary>
    public void NetFire()
    {
        ExtraFire();
        detonated = false;
        gameObject.SetActive(true);
        timeAlive = 0;
        if (hitPuff != null)
        {
            hitPuff.transform.parent = transform;
            hitPuff.transform.localPosition = Vector3.zero;
            if (tr != null)
            {
                tr.Clear();
            }
        }
    }

    public virtual void ExtraFire()
    {

    }

    /// <summary>
    /// The puff and audio are destroyed on their own because Detonate unparents them.
    /// </summary>
    public void CleanUp()
    {
        Destroy(gameObject, 10);
        if (hitPuff != null)
        {
            Destroy(hitPuff.gameObject, 10);
        }
        if (audSrc != null)
        {
            Destroy(audSrc.gameObject, 10);
        }
    }

    public void explode()
    {
        bool hit = false;

        // The projectile is moved back a quarter unit along its heading from the hit point.
        pointOfImpact = predict.point - transform.forward / 4;
        transform.position = pointOfImpact;
        if (c == null) //enemy projectiles for making sounds
        {
            Detonate();
            return;
        }
        if (sender == playercontrol.localPC | serverShot) //we calc all damage off the server cast if we are it
        {

            HashSet<GameObject> hitParts = new HashSet<GameObject>(); // temporary storage for hit parts. we need to prevent making multiple damage calls on the same airship

            if (predict.collider != null)
            {
                // Hits on a subPart count against its root part, so one ship part takes damage
                // once.
                if (predict.collider.gameObject.layer == 8 | predict.collider.gameObject.layer == 19) //ship part or ground
                {
                    if (predict.collider.gameObject.GetComponent<subPart>() != null)
                        {
                            hitParts.Add(predict.collider.gameObject.GetComponent<subPart>().rootPart);
                            hit = true;
                        }
                        else
                        {
                            hitParts.Add(predict.collider.gameObject);
                            // The ground (layer 19) is no hit.
                            hit = predict.collider.gameObject.layer == 8;
                        }
                }
                // Players with playerHP on their root take flat damage, with no armor reduction.
                playerHP hp = predict.collider.transform.root.GetComponent<playerHP>();
                if (hp != null)
                {
                    if (!serverShot)
                    {
                        hit = true;
                        playercontrol.localPC.GetComponent<playerHP>().CallCmdSendDamage(damage, hp.gameObject);
                        // On a host the command has already lowered it.
                        if (!NetworkServer.active) hp.hp -= damage;
                    }
                    else
                    {
                        hp.hp -= damage;
                        commands.cmds.CallRpcServerDamagePlayer(damage, hp.gameObject);
                    }
                }

            }
            if (blastRadius > 0)
            {
                // The box is a cube 2 * blastRadius wide, turned with the projectile.
                Collider[] hitColliders = Physics.OverlapBox(pointOfImpact, blastRadius * Vector3.one, transform.rotation, 655617);

                foreach (Collider c in hitColliders)
                {
                    GameObject g = c.gameObject;
                    if (g.GetComponent<subPart>() != null)
                    {
                        g = g.GetComponent<subPart>().rootPart;
                    }
                    if (g.GetComponent<shipPart>() != null)
                    {
                        // A part in the box takes splash damage only if a line from the impact to
                        // at least one of its bounding-box corners hits nothing on the mask.
                        Vector3[] corners = findBoundCorners(c.bounds);
                        foreach (Vector3 v in corners)
                        {
                            if (!Physics.Linecast(pointOfImpact, v, 655617))
                            {
                                hitParts.Add(g);
                                hit = true;
                                break;
                            }
                        }
                    }

                }
            }
            if (hitParts.Count > 0)
            {
                foreach (GameObject g in hitParts)
                {
                    if (g.GetComponent<shipPart>() != null)
                    {
                        // Damage is base damage minus the part's reduction plus penetration capped
                        // at that reduction, then clamped to 0..1000. With damage 30 and reduction
                        // 20, penetration 5 gives 15, and penetration 50 gives 30, so penetration
                        // can at most cancel the reduction.
                        float damage = Mathf.Clamp(this.damage - g.GetComponent<shipPart>().props.damageReduction + Mathf.Clamp(armorPenetration, 0, g.GetComponent<shipPart>().props.damageReduction), 0, 1000);
                        if (!serverShot)
                        {
                            playercontrol.localPC.GetComponent<commands>().CallCmdDamagePart(g, damage);

                        }
                        else
                        {
                            
                            commands.cmds.damagePart(g.GetComponent<shipPart>(), damage);
                        }
                    }
                }
            }
        }
        
        if(hit && CrosshairManager.crosshair != null)
        {
            CrosshairManager.crosshair.HitMarker();
        }
        // The shooter detonates locally and asks the server to show the detonation elsewhere; a
        // server shot broadcasts it by RPC instead.
        if (sender == playercontrol.localPC & sender != null) //more fun particle sounds
        {
            Detonate();
            sender.GetComponent<commands>().CallCmdDetonateCannonShot(c.gameObject, transform.position);

        }
        else if (serverShot)
        {
            commands.cmds.CallRpcDetonateCannonShot(c.gameObject, transform.position);
            Detonate();
        }

    }

    /// <summary>
    /// The detonated flag lets this run only once per firing. The puff and audio are unparented so
    /// they keep playing after the projectile is deactivated.
    /// </summary>
    public void Detonate()
    {
        if (!detonated)
        {
            detonated = true;
            if (hitPuff != null)
            {
                hitPuff.transform.parent = null;
                hitPuff.transform.position = transform.position;
                hitPuff.gameObject.SetActive(true);
                hitPuff.Play();
            }
            if (audSrc != null)
            {
                audSrc.transform.position = transform.position;
                audSrc.transform.parent = null;
                audSrc.gameObject.SetActive(true);
                audSrc.enabled = true;
                audSrc.Play();
            }
            ExtraDetonate();
            gameObject.SetActive(false);
        }
    }

    public virtual void ExtraDetonate()
    {

    }


    /// <summary>
    /// Returns min, max and the six mixed corners of an axis-aligned box.
    /// </summary>
    Vector3[] findBoundCorners(Bounds boundingBox) // helper function to get the corners of a bouding box when you lacK a bounding box object :/
    {
        Vector3[] boundingPts = new Vector3[8];
        boundingPts[0] = boundingBox.min;
        boundingPts[1] = boundingBox.max;
        boundingPts[2] = new Vector3(boundingPts[0].x, boundingPts[0].y, boundingPts[1].z);
        boundingPts[3] = new Vector3(boundingPts[0].x, boundingPts[1].y, boundingPts[0].z);
        boundingPts[4] = new Vector3(boundingPts[1].x, boundingPts[0].y, boundingPts[0].z);
        boundingPts[5] = new Vector3(boundingPts[0].x, boundingPts[1].y, boundingPts[1].z);
        boundingPts[6] = new Vector3(boundingPts[1].x, boundingPts[0].y, boundingPts[1].z);
        boundingPts[7] = new Vector3(boundingPts[1].x, boundingPts[1].y, boundingPts[0].z);
        return boundingPts;
    }


}
