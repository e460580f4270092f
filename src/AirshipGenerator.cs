using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns ship saves into ships: battle ships, lobby previews and the saves bundled as text.
/// </summary>
public static class AirshipGenerator
{
    public static GameObject FileToShip(saveData2 save, Vector3 position, int team, bool ai)
    {
        return null;
    }

    public static IEnumerator AsyncFileToShip(int savePosition, Vector3 position, int team, bool ai)
    {
        yield break;
    }

    public static saveData2 TextToSave(byte[] data)
    {
        return null;
    }

    public static GameObject SaveToDisplay(saveData2 save, localPlayer bottle)
    {
        return null;
    }

    public static List<int> findSaveNeighbors(shipPart[] battleParts, int[,,] grid, int index, Transform[] partTransforms)
    {
        return new List<int>();
    }
}
