using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the battle player: the players of its crew, itself included.
/// </summary>
public class playerCrewManager : MonoBehaviour
{
    public List<GameObject> crewMates = new List<GameObject>();
}
