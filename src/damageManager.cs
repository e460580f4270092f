using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ship damage on the server and the clients: effects of a hit, killing parts and the parts cut off with them.
/// </summary>
public static class damageManager
{
    // Runs after the part's hp changed by damage (negative for a repair): the hit sound, and balloons and engines
    // scale their lift and pressure with the hp left.
    public static void damageEffects(shipPart part, float damage)
    {
        if (damage > 0f && part.damageSoundSource != null)
        {
            part.damageSoundSource.GetComponent<AudioSource>().Play();
        }
        balloon b = part.GetComponent<balloon>();
        if (b != null)
        {
            b.recalcLift(damage);
        }
        engine e = part.GetComponent<engine>();
        if (e != null)
        {
            e.damageEngine(damage);
        }
    }

    // The part's disable handlers take it out of the ship's systems, then it is hidden.
    public static void instantKillPart(shipPart part)
    {
        part.disablePart();
        part.gameObject.SetActive(false);
    }

    public static IEnumerable<shipPart> reconcileOrphans(shipPart killed)
    {
        return reconcileManyOrphans(new List<shipPart> { killed });
    }

    // The killed parts and every live part that no longer reaches a live root part through its neighbours.
    public static IEnumerable<shipPart> reconcileManyOrphans(List<shipPart> killed)
    {
        shipPart[] parts = killed[0].transform.parent.GetComponent<shipProps>().parts;
        bool[] joined = new bool[parts.Length];
        Queue<shipPart> open = new Queue<shipPart>();
        foreach (shipPart p in parts)
        {
            if (p.root && p.alive && !killed.Contains(p))
            {
                joined[p.partNum] = true;
                open.Enqueue(p);
            }
        }
        while (open.Count > 0)
        {
            foreach (int n in open.Dequeue().props.neighbors)
            {
                if (!joined[n] && parts[n].alive && !killed.Contains(parts[n]))
                {
                    joined[n] = true;
                    open.Enqueue(parts[n]);
                }
            }
        }
        List<shipPart> dead = new List<shipPart>(killed);
        foreach (shipPart p in parts)
        {
            if (!joined[p.partNum] && p.alive && !killed.Contains(p))
            {
                dead.Add(p);
            }
        }
        return dead;
    }

    // Parts to their part numbers, for the RPC; convertToSP turns them back.
    public static int[] convertToPNums(shipPart[] parts)
    {
        int[] nums = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            nums[i] = parts[i].partNum;
        }
        return nums;
    }

    public static shipPart[] convertToSP(shipProps ship, int[] partNums)
    {
        shipPart[] parts = new shipPart[partNums.Length];
        for (int i = 0; i < partNums.Length; i++)
        {
            parts[i] = ship.parts[partNums[i]];
        }
        return parts;
    }

    // Fewer than five parts left: the ship is dead, so it stops flying and sinks, and GMData drops it (which may end
    // the match).
    public static void destroyShip(GameObject shipRoot)
    {
        shipRoot.GetComponent<shipManager>().shipState |= shipManager.ShipState.dead;
        if (GMData.GMDataScript != null && GMData.GMDataScript.allAirships.Contains(shipRoot))
        {
            GMData.GMDataScript.checkForDisabled = true;
            GMData.GMDataScript.RemoveShip(shipRoot);
        }
    }
}
