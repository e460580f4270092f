using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class spinTree : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
        print("poop");
	}
	
}
