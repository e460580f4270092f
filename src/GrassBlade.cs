/*
 * While its sprite is visible, turns toward the main camera, then flattens its forward vector so
 * it only yaws.
 */
using UnityEngine;

public class GrassBlade : MonoBehaviour {
	public SpriteRenderer sr;
	void Update () {
		if(Camera.main != null & sr.isVisible){
			transform.LookAt(Camera.main.transform.position);
			transform.forward = new Vector3(transform.forward.x,0f,transform.forward.z);
		}
	}
}
