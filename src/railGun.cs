/*
 * Runs a charged beam weapon off its Animator. Update starts a charge whenever the part is active
 * and the animator sits in an idle-tagged state, and scales reload speed by ship efficiency.
 * StartRecoil fires the shot: a raycast sets the beam length, the trail and exhaust visuals play,
 * and on the local pilot's client a box along the beam collects ship parts, players and aligned
 * focusers. Each aligned focuser moves the damage lookup one step along damagePerLens. Damage then
 * goes out as network commands, or is applied directly when the ship has no pilot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;

public class railGun : fixedCannon{
	
	// Visuals
	public ParticleSystem lExhaustEmitter;
	public ParticleSystem rExhaustEmitter;
	// railgun trail renderer
	[SerializeField]
	private ParticleSystem firePS;
	// Stats
	public float[] damagePerLens;
	public float armorPenetration;
	public float blastRadius;
	public float range;
	public GameObject fireEffect;
	private string focuserTag = "focuser";
	public override void Update() {
		// The single & evaluates both sides. A charge starts only from an idle-tagged state, so a
		// shot already in progress is not restarted, and turning the part off clears the fire
		// flag.
		if(sp.active & a.GetCurrentAnimatorStateInfo(0).IsTag("idle")) {
			startCharge();
		}else if(!sp.active) {
			a.SetBool(fireHash, false);
		}
		// The animator's reload speed is the inverse of efficiency, so an efficiency of 2 plays
		// the reload at half speed.
		a.SetFloat(reloadSpeedHash, 1.0f/shipMan.efficiency);
	}
	public void startCharge() {
		// cloaded stays false while charging, and StartRecoil sets it back to true.
		cloaded = false;
		a.SetBool(fireHash, true);
	}
	/// <summary>
	/// Left empty so the base class's FixedUpdate logic does not run for this weapon.
	/// </summary>
	public override void FixedUpdate() {
	}
	public override void StartRecoil() {
		cloaded = true;
		// The shared group audio is started only if it is not already playing, so it is not
		// restarted while still playing.
		if(!shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].isPlaying) {
			shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].Play();
		}
		lExhaustEmitter.Play();
		rExhaustEmitter.Play();
		RaycastHit hit;
		// A layer mask of 1 hits only layer 0 and ignores triggers. The hit distance becomes the
		// beam length.
		bool detectHit = Physics.Raycast(transform.TransformPoint(projSpawnPoint), transform.forward, out hit, range, 1, QueryTriggerInteraction.Ignore);
		// On a miss the beam runs the full range.
		hit.distance = (detectHit) ? hit.distance : range;
		// The box is centred hit.distance + 2 ahead of the gun and one unit up. With half-length
		// hit.distance it covers forward distances 2 to 2·hit.distance + 2, so a hit at 10 covers
		// 2 to 22.
		Vector3 box = (transform.position + transform.forward * (hit.distance + 2f)) + transform.up;
		Vector3 halfBeamVect = new Vector3(blastRadius, blastRadius, hit.distance);
		var main = firePS.main;
		// The trail's lifetime scales with beam length: a hit at 10 with range 40 gives 0.125.
		main.startLifetimeMultiplier = hit.distance / range / 2f;
		// Unparented so the trail stays fixed in world space instead of following the gun.
		firePS.transform.parent = null;
		firePS.transform.position = transform.TransformPoint(projSpawnPoint);
		firePS.transform.right = transform.forward;
		firePS.Play();
		// Return nothing if the shooter isn't a local player's ship, the puppet networking is causing phantom colliders to get caught in blast
		if (shipMan.pilot == playercontrol.localPC) {
			int activeLens = 0;
			// Parts that are hit and are ours
			HashSet<shipPart> hitParts = new HashSet<shipPart>();
			// Players that will be hit
			HashSet<GameObject> playersHit = new HashSet<GameObject>();
			// Ships that will be hit
			HashSet<GameObject> shipsHit = new HashSet<GameObject>();
			HashSet<GameObject> focusersHit = new HashSet<GameObject>();
			// Checks layers 0, 8, 17 and 19.
			foreach (Collider col in Physics.OverlapBox(box, halfBeamVect, transform.rotation, (1 << 0) | (1 << 8) | (1 << 17) | (1 << 19))) {
				GameObject hitObj = col.gameObject;
				// A subPart collider is counted as its root part.
				if (hitObj.GetComponent<subPart>() != null) {
					hitObj = hitObj.GetComponent<subPart>().rootPart;
				}
				// Each non-focuser part is recorded together with its parent ship object.
				if (hitObj.GetComponent<shipPart>() != null && !hitObj.CompareTag(focuserTag)) {
					shipsHit.Add(hitObj.transform.parent.gameObject);
					hitParts.Add(hitObj.GetComponent<shipPart>());
				} else if (hitObj.CompareTag(focuserTag)) {
					// Y&&X distance
					Vector3 shift = transform.InverseTransformPoint(hitObj.transform.TransformPoint(hitObj.GetComponent<shipPart>().props.thrustOff)) - GetComponent<shipPart>().props.thrustOff;
					Vector2 offset = new Vector2(shift.x, shift.y);
					// The focuser counts as a lens only if it faces along the beam, either way,
					// within a dot of 0.95 and sits within 0.25 sideways. A misaligned focuser is
					// damaged like any other part.
					if (Math.Abs(Vector3.Dot(transform.forward, hitObj.transform.forward)) > 0.95f && offset.magnitude < 0.25f) {
						// A focuser with several colliders is counted once.
						if (!focusersHit.Contains(hitObj)) {
							focusersHit.Add(hitObj);
							activeLens +=  1;
						}
					} else {
						shipsHit.Add(hitObj.transform.parent.gameObject);
						hitParts.Add(hitObj.GetComponent<shipPart>());
					}
				} else if (hitObj.transform.root.GetComponent<playerHP>() != null) {
					playersHit.Add(hitObj.transform.root.gameObject);
				}
			}
			// Lens counts past the table use its last entry: with 3 entries, 5 lenses give index
			// 2.
			if (activeLens >= damagePerLens.Length)
				activeLens = damagePerLens.Length - 1;
			float damageToDo = damagePerLens[activeLens];
			foreach(GameObject ship in shipsHit) {
				HashSet<shipPart> shipParts = new HashSet<shipPart>();
				shipParts.UnionWith(hitParts);
				// Keeps only the parts whose parent is this ship.
				shipParts.RemoveWhere(delegate(shipPart part) { return part.transform.parent.gameObject != ship; });
				float[] damages = new float[shipParts.Count];
				shipPart[] hitPartsArr = new shipPart[shipParts.Count];
				shipParts.CopyTo(hitPartsArr);
				int[] partNums = new int[hitPartsArr.Length];
				int j = 0;
				foreach(shipPart part in hitPartsArr) {
					partNums[j] = part.partNum;
					// Damage equals base damage minus reduction plus penetration capped at
					// reduction: 50 base, reduction 10 and penetration 4 give 44. These values are
					// used only on the pilotless path.
					damages[j] = damageToDo - part.props.damageReduction + Mathf.Clamp(armorPenetration, 0, part.props.damageReduction);
					j++;
				}
				if(shipMan.pilot != null) {
					// The piloted path sends raw damage and penetration rather than the per-part
					// values.
					shipMan.pilot.GetComponent<commands>().CallCmdDamageManyParts(ship, partNums, damageToDo, armorPenetration);
					CrosshairManager.crosshair.HitMarker();
				} else {
					commands.cmds.damageParts(hitPartsArr, damages);
				}
			}
			foreach(GameObject player in playersHit) {
				if(shipMan.pilot != null) {
					// On a host the command lowers it.
					if(!isServer) player.GetComponent<playerHP>().hp -= damageToDo;
					shipMan.pilot.GetComponent<playerHP>().CallCmdSendDamage(damageToDo, player);
					CrosshairManager.crosshair.HitMarker();
				} else {
					player.GetComponent<playerHP>().hp -= damageToDo;
					commands.cmds.CallRpcServerDamagePlayer(damageToDo, player);
				}
			}
		}
	}
	/// <summary>
	/// True when the part's direct parent is the given ship.
	/// </summary>
	private bool compareShip(GameObject part, GameObject ship) {
		return part.transform.parent.gameObject == ship;
	}
}
