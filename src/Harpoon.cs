using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The harpoon shot (pID 50): attaches to what it hits until it is reeled in or destroyed.
/// </summary>
public class Harpoon : projectile
{
    public bool pooned;
    // Seconds it holds before it is reeled in.
    public float holdTime = 10f;
    Transform held;
    Vector3 heldPoint;
    float heldFor;

    // Every peer: the cannon cannot reload while its harpoon is out.
    public override void ExtraFire()
    {
        c.lastShot = gameObject;
        pooned = false;
    }

    // Flies as a shot; the machine that fired it attaches it to the networked object it hits, and reels it in when
    // it misses or has held long enough or its hold is gone. Held, it moves with the hit point.
    public override void FixedUpdate()
    {
        bool authority = sender == playercontrol.localPC | serverShot;
        if (pooned)
        {
            heldFor += Time.fixedDeltaTime;
            if (held == null || !held.gameObject.activeInHierarchy || heldFor > holdTime)
            {
                if (authority)
                {
                    TryToDestroy();
                }
                return;
            }
            transform.position = held.TransformPoint(heldPoint);
            return;
        }
        timeAlive += Time.fixedDeltaTime;
        moveForce += Turn();
        transform.forward = moveForce;
        RaycastHit hit = new RaycastHit();
        if (authority && Physics.Raycast(transform.position, moveForce, out hit, moveForce.magnitude * Time.fixedDeltaTime * 1.1f, 655617))
        {
            GameObject target = hit.collider.GetComponent<subPart>() != null ? hit.collider.GetComponent<subPart>().rootPart : hit.collider.gameObject;
            if (target.GetComponent<NetworkIdentity>() != null)
            {
                Commands().CallCmdAttachHarpoon(c.gameObject, target, hit.point);
                return;
            }
        }
        if (authority && (timeAlive >= lifeTime || hit.collider != null))
        {
            TryToDestroy();
            return;
        }
        transform.Translate(moveForce * Time.fixedDeltaTime, Space.World);
    }

    // Runs on the server and on every client, so all agree where it holds.
    public void ForceAttach(Transform target, Vector3 pos)
    {
        gameObject.SetActive(true);
        pooned = true;
        held = target;
        heldPoint = target.InverseTransformPoint(pos);
        heldFor = 0f;
        moveForce = Vector3.zero;
        transform.position = pos;
    }

    // The server hides it on every peer; hidden, it frees the cannon to reload.
    public void TryToDestroy()
    {
        Commands().CallCmdDestroyPoon(c.gameObject);
    }

    void OnDisable()
    {
        if (c != null && c.lastShot == gameObject)
        {
            c.lastShot = null;
        }
    }

    static commands Commands()
    {
        return playercontrol.localPC != null ? playercontrol.localPC.GetComponent<commands>() : commands.cmds;
    }
}
