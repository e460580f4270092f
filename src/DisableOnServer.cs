/*
 * Turns off this object's Camera if a network server is active at startup.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DisableOnServer : MonoBehaviour {

	void Start () {
		if (NetworkServer.active) {
			GetComponent<Camera>().enabled = false;
		}
	}
}
