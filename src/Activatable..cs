/*
 * Base for interactable ship parts. Once the part's shipPart raises initialize, Init finds the
 * root shipManager. TryActivate calls Activate at once for instant parts. For channelled parts it
 * starts Channel, which freezes the player's speed and shows progress through the crosshair spin.
 * Channel activates only after channelTime, and only if E stays held while aimed at this object.
 * Subclasses override Activate, Deactivate, ExtraDisable and GetNote.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Activatable : NetworkBehaviour
{
	public bool channelled;
	public float channelTime;
	public bool channelling;
	public shipManager sm;
	playerBrain lastAct;
	float spd = 1f;

	public virtual void Awake ()
	{
		GetComponent<shipPart> ().initialize += Init;
	}

	public void TryActivate (GameObject activator)
	{
		// The channelling flag allows one channel at a time, so a press while one runs does
		// nothing.
		if (channelled && !channelling) {
			lastAct = activator.GetComponent<playerBrain> ();
			StartCoroutine (Channel (lastAct));
		} else if (!channelled) {
			Activate (activator);
		}
	}

	public virtual void Init()
	{
		sm = transform.root.GetComponent<shipManager> ();
	}

	public virtual void Activate (GameObject activator)
	{
		return;
	}

	public virtual void Deactivate (GameObject activator)
	{
		return;
	}

	void OnDisable ()
	{
		ExtraDisable ();
		// Disabling stops the coroutine, so the saved speed, the crosshair and the channel flag are
		// restored here instead.
		if (channelling) {
			lastAct.pc.speedMod = spd;
			CrosshairManager.crosshair.spinOverride = 0f;
			channelling = false;
		}
	}

	public virtual void ExtraDisable()
	{
		return;
	}

	public virtual string GetNote()
	{
		return "null";
	}

	IEnumerator Channel (playerBrain activator)
	{
		channelling = true;
		spd = activator.pc.speedMod;
		activator.pc.speedMod = 0f;
		float t = 0;
		while (true) {
			yield return new WaitForEndOfFrame ();
			// Friendly or home-ship users fill at full rate and everyone else at one tenth, so a
			// channelTime of 2 takes 2 s or 20 s.
			if (sm.team == activator.pc.hpModule.team || activator.pc.homeShip == sm.gameObject) {
				t += Time.deltaTime;
			} else {
				t += Time.deltaTime / 10;
			}
			CrosshairManager.crosshair.spinOverride = t / channelTime;
			if (!Input.GetKey (KeyCode.E) || activator.passTarg != gameObject) {
				activator.pc.speedMod = spd;
				break;
			} else if (t >= channelTime) {
				activator.pc.speedMod = spd;
				Activate (activator.gameObject);
				break;
			}
		}
		CrosshairManager.crosshair.spinOverride = 0f;
		channelling = false;
	}
	private void UNetVersion ()
	{
	}

	public override bool OnSerialize (NetworkWriter writer, bool forceAll)
	{
		return false;
	}

	public override void OnDeserialize (NetworkReader reader, bool initialState)
	{
	}
}
