/*
 * Moves a gauge needle by setting its animator Blend to the ship's required pressure over maximum
 * pressure, scaled by 0.75 and damped over dampTime.
 */
using UnityEngine;

public class manometer : MonoBehaviour {

	shipManager ship;

	public Animator controller;

	public float dampTime;

	int blendHash;

	// Use this for initialization
	void Start () {
		ship = transform.root.GetComponent<shipManager> ();
		blendHash = Animator.StringToHash("Blend");
	}
	
	// Update is called once per frame
	void Update () {
		// Skipped while pressureMax is 0 to avoid dividing by zero; required 50 of maximum 100
		// gives 0.375.
		if(ship.pressureMax > 0)
		{
			controller.SetFloat (blendHash, (float)ship.pressureReq / ship.pressureMax * 0.75f,dampTime,Time.deltaTime);
		}
	}
}
