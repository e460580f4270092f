/*
 * Runs a turret automatically on the server. Start links to the parent turret and launches two
 * coroutines. acquireTarget picks the nearest enemy ship every five seconds, along with a part of
 * it to aim at. Update turns that part's position into a ballistic aim point and firing flags,
 * written to the turret's networked fields. Line-of-fire results are cached in lClear and rClear
 * and refreshed only inside FireLeft, so FireLeft must run before FireRight each frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

public class turretAI : NetworkBehaviour
{
    const float projSpeedSq = 57600f;
    GameObject turret;
    turret turr;
    GameObject priTarg, subTarget;
    bool onServer;
    /// <summary>
    /// 0 for normal guns, 1 when the first gun has fixedGatling. Mode 1 has a 60-unit range instead
    /// of 200 and fires without checking cloaded.
    /// </summary>
    int mode = 0;
    float dropAdjustment;
    bool lClear, rClear;
    float clearTimer;
    RaycastHit preFireCheck;
    shipManager potentialTargetShip;
    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
        // Only the server runs the AI. Elsewhere onServer stays false, so Update returns at once.
        if (!NetworkServer.active)
            return;

        turret = this.gameObject.transform.parent.gameObject;
        turr = turret.GetComponent<turret>();
        if (turr.g1.GetComponent<fixedGatling>() != null)
        {
            mode = 1;
        }
        onServer = true;
        // A random start spreads the three-second clear-shot rechecks of many turrets over
        // different frames.
        clearTimer = Random.Range(0f, 3f);
        turr.isActive = true;
        turr.isAI = true;

        turr.StartCoroutine(turr.rotateTowardsAI());
        StartCoroutine(acquireTarget());
    }

    // Update is called once per frame
    void Update()
    {
        if (!onServer || !GMData.GMDataScript.matchStarted)
            return;

        // Both are set by acquireTarget. Until then, or once either is destroyed, both guns are
        // switched off.
        if (priTarg != null && subTarget != null)
        {
            float yDist = subTarget.transform.position.y - transform.position.y - 1;
            Vector2 horPos = new Vector2(subTarget.transform.position.x - transform.position.x, subTarget.transform.position.z - transform.position.z);
            float horDist = horPos.magnitude - 1f;
            if (mode == 0)
            {
                if (horDist > 200)
                    return;
            }
            else
            {
                if (horDist > 60)
                    return;
            }

            // This is the low-arc launch-angle formula with projectile speed squared projSpeedSq
            // and a gravity term of 5. For example, horDist 100 and yDist 0 give tan(angle) of
            // about 0.00434, so dropAdjustment is about 0.434 units above the turret.
            float dropAngle = Mathf.Atan((projSpeedSq - Mathf.Sqrt((projSpeedSq * projSpeedSq) - (5 * ((5 * (horDist * horDist)) + (2 * yDist * projSpeedSq))))) / (5 * horDist));
            dropAdjustment = horDist * Mathf.Tan(dropAngle);
            Vector3 aPoint = new Vector3(subTarget.transform.position.x, transform.position.y + dropAdjustment, subTarget.transform.position.z);
            // Within 30 units, the aim point is shifted one unit against the ring's right axis.
            if (horDist < 30f)
            {
                aPoint -= turr.ring.transform.TransformDirection(Vector3.right);
            }
            // The aim point is converted into turret-local space, so the requested rotation is
            // relative to the turret base.
            turr.NetworkdesiredRot = Quaternion.LookRotation(turret.transform.InverseTransformPoint(aPoint), turret.transform.up);
            clearTimer += Time.deltaTime;
            turr.Networkg1On = FireLeft();
            turr.Networkg2On = FireRight();
        }
        else
        {
            turr.Networkg1On = false;
            turr.Networkg2On = false;
        }

    }

    bool FireLeft()
    {
        // == binds tighter than &, and & tighter than |. So mode 1 ignores cloaded, while mode 0
        // needs the gun loaded.
        if (turr.g1.cloaded & mode == 0 | mode == 1)
        {
            // Every three seconds both sides are rechecked and this gun holds fire for that frame.
            if (clearTimer > 3f)
            {
                clearTimer = 0;
                lClear = ClearShot(1);
                rClear = ClearShot(-1);
            }
            else
            {
                if (lClear & turr.onTarget & (turr.g1.cloaded & mode == 0 | mode == 1))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Casts 10 units from the chosen gun's muzzle along the ring's backward axis with layer mask
    /// 256. mod 1 means g1; any other value means g2, and a missing g2 gives false.
    /// </summary>
    bool ClearShot(int mod)
    {
        if (mod == 1)
        {
            Physics.Raycast(new Ray(turr.g1.transform.TransformPoint(turr.g1.projSpawnPoint), -turr.ring.transform.forward), out preFireCheck, 10f, 256);
        }
        else
        {
            if (turr.g2 != null)
                Physics.Raycast(new Ray(turr.g2.transform.TransformPoint(turr.g2.projSpawnPoint), -turr.ring.transform.forward), out preFireCheck, 10f, 256);
            else
                return false;
        }
        // if there is a nonzero chance we'll hit an enemy ship, something worth shooting, then we'll take the clear shot
        if (preFireCheck.collider == null || preFireCheck.collider.transform.root.gameObject != this.gameObject.transform.root.gameObject)
        {
            if (preFireCheck.collider != null)
                potentialTargetShip = preFireCheck.collider.transform.root.GetComponent<shipManager>();
            else
                potentialTargetShip = null;

            if (potentialTargetShip == null || potentialTargetShip.team != turr.sm.team)
                return true;
        }
        return false;
    }

    bool FireRight()
    {
        // && binds loosest, so a null g2 short-circuits before g2.cloaded is read.
        if (turr.g2 != null && turr.g2.cloaded & mode == 0 | mode == 1)
        {
            if (rClear & turr.onTarget & (turr.g2.cloaded & mode == 0 | mode == 1))
            {
                return true;
            }
        }
        return false;

    }

    IEnumerator acquireTarget()
    {
        int maxPartCt = 0;
        float maxDistance = float.PositiveInfinity;
        GameObject tempTarg = null;
        while (true)
        {
            if (GMData.GMDataScript == null || !GMData.GMDataScript.matchStarted)
            {
                yield return new WaitForSeconds(5f);
            }
            else
            {
                maxDistance = float.PositiveInfinity;
                foreach (GameObject sTarg in GMData.GMDataScript.allAirships)
                {
                    if (sTarg != null)
                    {
                        shipManager targShip = sTarg.transform.root.GetComponent<shipManager>();

                        // Ships on team -1 and on the turret's own team are skipped.
                        if (targShip.team != this.transform.root.GetComponent<shipManager>().team && targShip.team != -1)
                        {
                            // Squared distance, plus 10000 when the ship has no engines. An
                            // engineless ship at 50 units scores 12500, so it loses to an engined
                            // ship at 100 units, which scores 10000.
                            float distToTarg = (this.transform.position - sTarg.transform.position).sqrMagnitude + (1 - Mathf.Clamp(targShip.sProps.engines.Count, 0, 1)) * 10000f;
                            if (distToTarg < maxDistance)
                            {
                                maxDistance = distToTarg;
                                tempTarg = sTarg;
                            }
                        }
                    }
                }
                if (tempTarg != null)
                {
                    int parts = tempTarg.GetComponent<shipProps>().parts.Length;
                    if (parts >= maxPartCt)
                    {
                        findSubTarget(tempTarg);
                    }
                }
                // priTarg is set after findSubTarget, and Update only aims when both are non-null.
                priTarg = tempTarg;
                yield return new WaitForSeconds(5f);
            }
        }
    }

    void findSubTarget(GameObject ship)
    {
        shipProps targProps = ship.GetComponent<shipProps>();
        // A live engine is taken first, in list order. Otherwise the alive part with the lowest hp
        // is chosen. If neither exists, subTarget keeps its previous value.
        if (targProps.engines.Exists(targ => targ.GetComponent<shipPart>().hp > 0))
        {
            var engineSorted = targProps.engines.Where(targ => targ.GetComponent<shipPart>().hp > 0);
            subTarget = engineSorted.First().gameObject;
        }
        else
        {
            var partSorted = targProps.parts.Where(targ => targ.alive).OrderBy(targ => targ.hp);
            if (partSorted.Count() > 0)
                subTarget = partSorted.First().gameObject;
        }
    }
}
