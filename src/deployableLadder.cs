/*
 * Ladder whose rungs slide along local Y between upPos and downPos. Activation flips the deploy
 * state locally and sends it through the activator's commands.
 */
using UnityEngine;

public class deployableLadder : Activatable {

	public bool isActive;
	public GameObject[] rungs;
    public float upPos = -0.05f;
    public float downPos = -1.3f;

    [SerializeField] Transform raycastPoint;

	void Update () {

		if (!isActive) {
			// The first rung stands in for all of them; each step covers the remaining gap times
			// deltaTime, so movement eases out and stops within 0.05 (e.g. a gap of 1.25 moves
			// about 0.021 at 60 fps).
			float deltaY = upPos - rungs [0].transform.localPosition.y;
			if (Mathf.Abs (deltaY) > 0.05f) {
				foreach (GameObject rung in rungs) {
					rung.transform.Translate (new Vector3 (0, deltaY * Time.deltaTime, 0), Space.Self);
				}
			}
		} else {
			float deltaY = downPos - rungs [0].transform.localPosition.y;
			//for groundingCheck
			Ray ray = new Ray (raycastPoint.position, -transform.up);

			// Extending halts once a 0.5-long downward ray from raycastPoint hits layer 0, 8 or
			// 20, so the ladder stops at the ground.
			if (Mathf.Abs (deltaY) > 0.05f && !Physics.Raycast(ray, 0.5f, (1<<0 | 1<<8 | 1<<20),QueryTriggerInteraction.Ignore)) {
				foreach (GameObject rung in rungs) {
					// Destroyed rungs are skipped while extending.
					if (rung != null) {
						rung.transform.Translate (new Vector3 (0, deltaY * Time.deltaTime, 0), Space.Self);
					}
				}
			}
		}
	}

	public override string GetNote ()
	{
		if (isActive)
			return "Retract";
		else
			return "Deploy";
	}
	public override void Activate(GameObject activator){
		if (!isActive) {
            activator.transform.parent.gameObject.GetComponent<commands>().CallCmdSendActiveState(gameObject, true, false);
            isActive = true;
		} else if (isActive) {
            activator.transform.parent.gameObject.GetComponent<commands>().CallCmdSendActiveState(gameObject, false, false);
                isActive = false;
        }
	}
}
