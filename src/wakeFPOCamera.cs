/*
 * Start turns the object 90 degrees about x and straight back, then logs.
 */
using UnityEngine;

public class wakeFPOCamera : MonoBehaviour {

    // Use this for initialization
    void Start ()
    {
        transform.Rotate(new Vector3(90,0,0));
        transform.Rotate(new Vector3(-90, 0, 0));
        print("done");
    }
	
	
}
