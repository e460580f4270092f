using UnityEngine;

public class speedometer : MonoBehaviour {
	Rigidbody rb;
	public float maxSpeed = 12;
	public GameObject dial;
	Quaternion startRot;
	// Use this for initialization
	public void Start () {
		rb = transform.root.GetComponent<Rigidbody>();
		startRot = dial.transform.localRotation;
	}
	
	// Update is called once per frame
	void Update () {
		dial.transform.localRotation = startRot;
		dial.transform.Rotate(new Vector3(0, 0, rb.velocity.magnitude / maxSpeed * 360f));
	}
}
