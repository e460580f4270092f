/*
 * Provides a ship part that a player activates to make its ship their home ship. It hooks into its
 * shipPart's initialize and disablePart delegates to register a pressure-draw callback with the
 * shipManager and to add itself to the parent node's reconPods list, undoing both on disable.
 * While busy it draws pressure, and when busy goes from true to false it plays a door
 * open-and-close animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class reconPod : Activatable {
	private bool _busy;
	/// <summary>
	/// The animation starts only on a true-to-false change while the object is active.
	/// </summary>
	public bool busy{ get { return _busy; } set { if(_busy && !value && gameObject.activeSelf) { StartCoroutine(openClose()); } _busy = value; } }
	public GameObject podDoor;
	public GameObject particleEmit;
    private GameObject node;
    public Vector3 respawnPosition;
	public shipPart partData;
	public override void Awake() {
		base.Awake();
		partData = GetComponent<shipPart>();
		// initProps and disableSpecial are chained onto the part's lifecycle delegates.
		GetComponent<shipPart>().initialize += new shipPart.InitPart(initProps);
		GetComponent<shipPart>().disablePart += new shipPart.DisablePart(disableSpecial);
	}
	public override void Activate(GameObject activator) {
		// The activator's parent is expected to carry playercontrol.
		activator.transform.parent.gameObject.GetComponent<playercontrol>().homeShip = transform.root.gameObject;
	}
	public override string GetNote() {
		return (playercontrol.localPC.GetComponent<playercontrol>().homeShip == null || transform.root != playercontrol.localPC.GetComponent<playercontrol>().homeShip.transform) ? "Set Homeship" : "Current Homeship";
	}
	private int GetPressureDraw() {
		// Draws the full pressureDraw while busy and zero otherwise.
		return partData.props.pressureDraw * ((busy) ? 1 : 0);
	}
	public void initProps() {
		transform.root.GetComponent<shipManager>().SubscribeDraw(GetPressureDraw);
		node = gameObject.transform.parent.gameObject;
		node.GetComponent<shipProps>().reconPods.Add(this);
	}
	public void disableSpecial() {
		transform.root.GetComponent<shipManager>().UnsubscribeDraw(GetPressureDraw);
		gameObject.transform.parent.GetComponent<shipProps>().reconPods.Remove(this);
	}
	/// <summary>
	/// Opens the door to 90° over 0.5 s, holds for 0.25 s, then closes over 0.5 s, with particles
	/// running throughout.
	/// </summary>
	IEnumerator openClose() {
		float timer = 0f;
		particleEmit.GetComponent<ParticleSystem>().Play();
		while(timer < 0.5f) {
			// Clamp01 caps the angle at 90° if the timer overshoots.
			podDoor.transform.localRotation = Quaternion.Euler(new Vector3(-90f, 0f, 90f * Mathf.Clamp01(timer / 0.5f)));
			yield return new WaitForEndOfFrame();
			timer += Time.deltaTime;
		}
		timer = 0f;
		while(timer < 0.25f) {
			yield return new WaitForEndOfFrame();
			timer += Time.deltaTime;
		}
		timer = 0.5f;
		while(timer > 0f) {
			podDoor.transform.localRotation = Quaternion.Euler(new Vector3(-90f, 0f, 90f * Mathf.Clamp01(timer / 0.5f)));
			yield return new WaitForEndOfFrame();
			timer -= Time.deltaTime;
		}
		particleEmit.GetComponent<ParticleSystem>().Stop();
	}
}
