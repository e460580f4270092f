using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ship damage on the server and the clients: effects of a hit, killing parts and the parts cut off with them.
/// </summary>
public static class damageManager
{
    public static void damageEffects(shipPart part, float damage)
    {
    }

    public static void instantKillPart(shipPart part)
    {
    }

    public static IEnumerable<shipPart> reconcileOrphans(shipPart killed)
    {
        return new List<shipPart>();
    }

    public static IEnumerable<shipPart> reconcileManyOrphans(List<shipPart> killed)
    {
        return new List<shipPart>();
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

    public static void destroyShip(GameObject shipRoot)
    {
    }
}
