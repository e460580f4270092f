using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hangar's ship builder.
/// </summary>
public class garage : MonoBehaviour
{
    public static GameObject garageObj;
    // Parallel lists, always added to and removed from together; undoReason 2 is a new cube.
    public static List<GameObject> undoCubes = new List<GameObject>();
    public static List<int> undoReason = new List<int>();

    // Holds the Dropdown of saved ship names.
    public GameObject nameLoader;
    // The parts on the ship being built.
    public List<cubeProps> partsThatExist = new List<cubeProps>();
    public int totalPressure;

    void Awake()
    {
        garageObj = gameObject;
    }

    // Loads the ship named in nameLoader's caption.
    public void hardLoad(bool flag)
    {
    }
}
