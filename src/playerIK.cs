/*
 * Solves a two-bone chain after animation each frame, with this object as the upper bone, forearm
 * as the lower bone and hand as the end, aimed at target. Awake keeps the rest pose, and Start
 * builds two helper transforms and measures bone lengths. LateUpdate then rebuilds the pose from
 * rest, bends the elbow by the law of cosines, can reshape it for a leg and foot, and blends the
 * result with the animated pose. ExecuteInEditMode makes this run in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class playerIK : MonoBehaviour {

	public Transform forearm;
	public Transform hand;
	public Transform target;
	public float elbowAngle;
	public float forearmOff;
	public bool fpFix;
	Transform armIK;
	Transform armRotation;

	public float transition = 1.0f;
	public float legAngle1;
	public float legAngle2;
	public bool legFix = false;
	public Vector3 footNorm;
	public float footAngle;
	public int footFlip;

	float upperArmLength;
	float forearmLength;
	public float armLength;
	Vector3 footLine;

	Quaternion upperStart;
	Quaternion lowerStart;

	void Awake(){
		// Each solve starts from these rest rotations instead of last frame's result.
		upperStart = transform.localRotation;
		lowerStart = forearm.localRotation;
	}

	// Use this for initialization
	void Start () {
		GameObject armIKObj = new GameObject("Arm IK");
		armIK = armIKObj.transform;
		armIK.parent = transform;

		GameObject armRotationObj = new GameObject("Arm Rotation");
		armRotation = armRotationObj.transform;
		armRotation.parent = armIK;

		upperArmLength = Vector3.Distance (transform.position, forearm.position);
		forearmLength = Vector3.Distance (forearm.position, hand.position);
		armLength = upperArmLength + forearmLength;

	}
	
	public void ReassignHand(Transform h){
		hand = h;
		// Relies on upperArmLength from Start, so call this only after Start has run.
		forearmLength = Vector3.Distance (forearm.position, hand.position);
		armLength = upperArmLength + forearmLength;
	}

	[SerializeField]
	float footAngle2;

	// Update is called once per frame
	void LateUpdate () {

		Quaternion c_upperRotation = transform.rotation;
		Quaternion c_forearmRotation = forearm.rotation;
		Quaternion c_handRotation = hand.rotation;

		transform.localRotation = upperStart;
		forearm.localRotation = lowerStart;

		armIK.position = transform.position;
		if(fpFix){ armIK.LookAt(forearm, transform.up); }
		else { armIK.LookAt (forearm); }
		// armRotation is a child of armIK, so once it copies the bone's rotation, turning armIK
		// toward target carries it along; copying it back aims the bone at target.
		armRotation.position = transform.position;
		armRotation.rotation = transform.rotation;

		armIK.LookAt (target);
		transform.rotation = armRotation.rotation;
		
		float distance = Vector3.Distance (transform.position, target.position);

		distance = Mathf.Min (distance, (armLength-0.00001f));
		// This is the elbow's projection onto the shoulder-to-target line. With both bones 1 and
		// distance 1 it is 0.5, and Acos(0.5 / 1) gives a 60 degree bend.
		float cosineAngle = (upperArmLength*upperArmLength - forearmLength*forearmLength + distance*distance)/(2*distance);
		float angle = Mathf.Acos(cosineAngle/upperArmLength)*Mathf.Rad2Deg;
		// A NaN comes from a target closer than the bones can fold, or at zero distance. The rest
		// of the solve is skipped for that frame, and the bones keep their animated pose.
		if(float.IsNaN(angle)){ transform.rotation = c_upperRotation; forearm.rotation = c_forearmRotation; return; }
		transform.RotateAround (transform.position, transform.forward, angle);

		armIK.position = forearm.position;
		if(fpFix){ armIK.LookAt (hand, forearm.up); }
		else { armIK.LookAt (hand); }
		armRotation.position = forearm.position;
		armRotation.rotation = forearm.rotation;
		armIK.LookAt (target, transform.forward);

		// Keeps only the pitch left by the LookAt, shifted by forearmOff, with yaw fixed at 90.
		armRotation.localRotation = Quaternion.Euler(new Vector3(armRotation.localEulerAngles.x + forearmOff, 90f, 0.0f));

		forearm.rotation = armRotation.rotation;

		transform.RotateAround (transform.position, target.position - transform.position, elbowAngle);

		if (legFix) {
			transform.RotateAround (transform.position, transform.right, legAngle1);
			forearm.RotateAround (forearm.position, transform.right, legAngle2);
			if (footNorm == Vector3.zero) {
				footNorm = Vector3.up;
			}
			// Flattens the hand-to-upper-bone vector along down onto the plane with normal
			// footNorm. With footNorm up, (1, 1, 0) becomes (1, 0, 0), and the foot then faces the
			// opposite way with footNorm as its up.
			footLine = distToPlane (transform.position - hand.position, Vector3.down, footNorm) * Vector3.down + transform.position - hand.position;
			hand.LookAt (hand.position - footLine, footNorm);
			hand.transform.Rotate (90*footFlip, 0f, 0.0f, Space.Self);
			hand.transform.Rotate (0f, 0.0f, footAngle2, Space.Self);
			hand.transform.Rotate (0f, footAngle, 0f, Space.Self);
		}

		// A transition of 0 keeps the animated pose, and 1 keeps the full solve.
		transition = Mathf.Clamp01 (transition);
		transform.rotation = Quaternion.Slerp (c_upperRotation, transform.rotation, transition);
		forearm.rotation = Quaternion.Slerp (c_forearmRotation, forearm.rotation, transition);
		hand.rotation = Quaternion.Slerp (c_handRotation, hand.rotation, transition);
	}


	//plane definition:
	// (p - pointOnTheMoon) dot (normal) = 0;
	// p = pointOnTheMoon + line * t;
	float distToPlane(Vector3 pointOnLine, Vector3 line, Vector3 normal){
		// Returns t such that pointOnLine + t * line lies on the plane through the origin with
		// this normal.
		return Vector3.Dot(-pointOnLine, normal)/Vector3.Dot (line, normal);
	}
}
