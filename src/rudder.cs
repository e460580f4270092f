/*
 * Sets up a ship part as a rudder when its shipPart raises initialize, sorting the mount into one
 * of three orientation modes and, for two of them, adding torque to the parent shipProps. It also
 * reports pressure draw to the shipManager through a callback that counts only while the
 * animator's Turn value is nonzero. disableSpecial reverses that subscription and the vRudders
 * entry.
 */
using UnityEngine;

public class rudder : MonoBehaviour {
	public GameObject rudd;
	public int upMod = 0;
	public Transform buldge;
	public Animator a;
	public int turnHash;
	public float bGain;
	public int draw = 0;
	public float force;
	public int backMod;
	public int turnMod;
	public int sideMode;
	public Vector3 ruddUp;
	public Vector3 ruddFor;

	public shipPart partData;

	void Awake(){
		partData = GetComponent<shipPart> ();

	turnHash = Animator.StringToHash ("Turn");
					GetComponent<shipPart> ().initialize += initProps;
					GetComponent<shipPart> ().disablePart += disableSpecial;
		}

	int GetPressureDraw(){
		// Draw counts only while turning: draw 3 with Turn 0.4 gives 3, and Turn 0 gives 0.
		int doesDraw = (a.GetFloat(turnHash) != 0) ? 1 : 0; 
		return draw*doesDraw;
	}

	public void initProps(){
		transform.root.GetComponent<shipManager>().SubscribeDraw(GetPressureDraw);

		// Rounds the world y of ruddUp, so upright gives 1, inverted gives -1 and sideways gives
		// 0.
		upMod = Mathf.RoundToInt(transform.TransformDirection(ruddUp).y);
		if(transform.localPosition.z > 0){
			backMod = 1;
		}

		// Mode 0 needs ruddUp along the ship's vertical axis and ruddFor along its forward axis.
		// The torque lever arm is the z distance of the thrust offset.
		if(Mathf.Abs(transform.root.InverseTransformDirection(transform.TransformDirection(ruddUp)).y) > (.5)){
						if (Mathf.Abs(transform.root.InverseTransformDirection(transform.TransformDirection(ruddFor)).z) > (.5)) {
								sideMode = 0;
								shipProps partPropSub = gameObject.transform.parent.GetComponent<shipProps> ();
								partPropSub.vRudders.Add (this);

				partPropSub.rudderTorque += force * Mathf.Abs (transform.root.InverseTransformPoint (transform.TransformPoint (partData.props.thrustOff)).z);

						// For example, z > 0 and y < 0 sets turnMod to upMod, and the flip below
						// then makes it -upMod.
						if ((transform.localPosition.z > 0 && transform.localPosition.y < 0) || (transform.localPosition.z <= 0 && transform.localPosition.y >= 0)) {
										turnMod = upMod;
								} else if ((transform.localPosition.z <= 0 && transform.localPosition.y < 0) || (transform.localPosition.z > 0 && transform.localPosition.y >= 0)) {
										turnMod = -1 * upMod;
								}
								if (transform.localPosition.y < 0) {
										turnMod *= -1;
								}
				// Returning here keeps a vertical rudder from being added again by the side check.
				return;
						}
		}
		// A dot product above 0.9 means ruddUp lies within about 26 degrees of the ship's right
		// axis. This mode uses the x lever arm.
		if (Mathf.Abs (Vector3.Dot (transform.TransformDirection (ruddUp), transform.root.right)) > 0.9f) {
			shipProps partPropS = gameObject.transform.parent.GetComponent<shipProps> ();
					partPropS.vRudders.Add (this);
			sideMode = 1;
			partPropS.rudderTorque += force * Mathf.Abs(transform.root.InverseTransformPoint(transform.TransformPoint(partData.props.thrustOff)).x);


			if (Mathf.Abs (Vector3.Dot (transform.forward, transform.root.up)) > 0.9f) {
								upMod = -1;
						} else {
								upMod = 1;
						}
						if (transform.localPosition.y > 0) {
			if(transform.position.x < (0) & (Vector3.Dot(transform.TransformDirection(ruddUp), transform.root.right) > (.9f)) ){
				turnMod = -1;
			} else {
				turnMod = 1;
			}
						} else if (transform.position.x  < (0) & (Vector3.Dot (transform.TransformDirection (ruddUp), -transform.root.right) > (.9f))) {
				turnMod = -1;
						} else {
								turnMod = 1;
						}
				} else if (Mathf.Abs (Vector3.Dot (transform.TransformDirection (ruddUp), transform.root.forward)) > .9f) {
						//back setup
			sideMode = 2;
						shipProps partPropB = gameObject.transform.parent.GetComponent<shipProps> ();
						partPropB.vRudders.Add (this);
				}
		}

	public void disableSpecial(){
		// Reverses initProps by removing the draw callback and this rudder's list entry.
		transform.root.GetComponent<shipManager>().UnsubscribeDraw(GetPressureDraw);

		shipProps partPropFin = gameObject.transform.parent.GetComponent<shipProps> ();
				partPropFin.vRudders.Remove (this);			
	}
}
