/*
 * Sends the owner's look rotation when it changes and eases the other copies toward it. The owning
 * side sends through commands once the rotation, including the first child's, has turned over 0.5
 * degrees and more than 0.1 seconds have passed. On other sides, setting desRot records the start
 * pose, and LateUpdate slerps the yaw and lerps the lean.
 */
using UnityEngine;
using UnityEngine.Networking;

public class syncPlayerRot : NetworkBehaviour {

	private float timer;

	Quaternion oldRot;

	public float timeSinceLastUpdate = 0f;
	public float lastPosTime;
	Quaternion _desRot;
	Quaternion lastSetRot;
	float lastSetLean;

	public Quaternion desRot{
		get {
			return _desRot;
		}
		set {
			_desRot = value;
			// Captures the shown rotation and lean, so each new target is eased from where the
			// player is now.
			lastSetRot = transform.rotation;
			if (!hasAuthority) {
				lastSetLean = gameObject.GetComponent<playercontrol> ().skeleton.GetComponent<Animator> ().GetFloat ("lean");
			}
		}
	}

	// Use this for initialization
	void Start () {

	}
	
	void LateUpdate () {
		if (!hasAuthority) {
			timeSinceLastUpdate += Time.deltaTime;
			lerpToRot ();
		} else {
			timer += Time.deltaTime;
			if(transform.childCount > 0 && Quaternion.Angle(oldRot, transform.rotation * transform.GetChild(0).localRotation) > 0.5f && timer > 0.1f){
				gameObject.GetComponent<commands>().CallCmdSendPlayerRot(gameObject, transform.rotation * transform.GetChild(0).localRotation);
				timer = 0;
				oldRot = transform.rotation * transform.GetChild(0).localRotation;
			}
		}
	}

	void lerpToRot(){
		float percentTravelled = 0f;
		// While lastPosTime is 0, progress stays 0 and the player keeps the start pose.
		if (lastPosTime != 0f) {
			percentTravelled = timeSinceLastUpdate / lastPosTime; 
		}
		Vector3 euler = desRot.eulerAngles;
		float newLean = euler.x;
		if(newLean >= 270){
			newLean = 1 - (newLean-275)/170;
		} else {
			newLean = (85-newLean)/170;
		}
		if (gameObject.GetComponent<playercontrol> ().skeleton != null) {
			gameObject.GetComponent<playercontrol> ().skeleton.GetComponent<thirdPersonAnimationManager> ().setLean (Mathf.Lerp (lastSetLean, newLean, percentTravelled));
		}
		Vector3 desRotVec = new Vector3(0f, euler.y, 0f);
		transform.rotation = Quaternion.Slerp (lastSetRot, Quaternion.Euler(desRotVec), percentTravelled);
	}
}
