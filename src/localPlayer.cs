/*
 * Keeps one persistent localPlayer reachable through localBottle. Each newly awakened instance
 * destroys the previous one's object and takes its place.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class localPlayer : MonoBehaviour
{
    
    public static localPlayer localBottle;
    public bottledShip savedAirship;
    public saveData2 shipFile;

    public GameObject[] buildParts;

    public string ipTarget;
    public int portTarget;

    void Awake()
    {
              
        if (localBottle != null)
        {
            Destroy(localBottle.gameObject);
        }

        DontDestroyOnLoad(gameObject);
        
        localBottle = this;
    }

}
