using UnityEngine;

/// <summary>
/// On the object tagged "spawnMan": where players and ships appear.
/// </summary>
public class spawnManager : MonoBehaviour
{
    public GameObject playerSpawn;
    // Four per team in deathmatch: team * 4 + seat.
    public GameObject[] spawnPoints;
}
