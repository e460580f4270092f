/*
 * Server-only motion that drives the rigidbody along z at 3 units per second, reversing once it
 * passes z = 10 or z = -10.
 */
using UnityEngine;
using UnityEngine.Networking;

public class jog : NetworkBehaviour {

    private Rigidbody rb;
    private int dir = 1;

	// Use this for initialization
	void Start ()
    {
        rb = gameObject.GetComponent<Rigidbody>();

        if (!isServer)
            return;

        rb.velocity = new Vector3(0, 0, dir*3); 
	}

    private void FixedUpdate()
    {
        if (!isServer)
            return;

        // Velocity is set before the bound check, so a reversal takes effect on the next physics
        // step.
        rb.velocity = new Vector3(0, 0, 3 * dir);

        if (gameObject.transform.position.z > 10)
            dir = -1;
        else if (gameObject.transform.position.z <-10)
            dir = 1;
    }
}
