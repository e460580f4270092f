/*
 * Ship ladder trigger that puts a touching player into ladder mode and, unless the local player is
 * already riding this ship, attaches them to the ship root as their moving platform.
 */
using UnityEngine;

public class ladder : MonoBehaviour {

	void OnTriggerStay (Collider col)
	{
		if (col!=null && col.GetComponent<playercontrol>() != null) {
			playercontrol pc = col.GetComponent<playercontrol> ();

			if (col.transform.root.gameObject == playercontrol.localPC && pc.activePlatform != null && pc.activePlatform.gameObject == transform.root.gameObject) {

				pc.lastLadder = gameObject;

				pc.ladderMode = true;
				return;
			} else {

				// This branch also runs for non-local players.
				pc.activeLocalPlatformPoint = transform.root.InverseTransformPoint (col.transform.position);

				pc.activePlatform = transform.root;

				pc.lastLadder = gameObject;

				pc.newPlat = true;
				pc.ladderMode = true;
			}

		}
	}

	void OnTriggerExit (Collider col)
	{
		// Only a collider named localPC leaves ladder mode.
		if (col.gameObject.GetComponent<playercontrol> () != null && col.name == "localPC") {
			col.gameObject.GetComponent<playercontrol> ().ladderMode=false;
		}
	}


}
