/*
 * Ram part that, on a trigger contact, works out how fast it is moving into the struck object
 * along its own up axis, then plays sound and particles. If the local player is the pilot, it asks
 * the server to damage the struck part and to reflect part of that damage back onto the ram. The
 * ship's rammingCD is the shared cooldown.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Ram : NetworkBehaviour {

	public float speedThreshold;
	public float damageMultiplier, reflectionMultiplier;
	public float cooldown;


	public ParticleSystem ps;
	public AudioSource aud;
    shipManager sm;
	Rigidbody rb;
    public float speedInDamage;
    public float armorPenetration = 100;


    void Start()
    {
        sm = transform.root.GetComponent<shipManager>();
        rb = transform.root.GetComponent<Rigidbody>();
    }

    void dealDamage(GameObject target)
    {
        shipPart hurtPart = target.GetComponent<shipPart>();
        // Armor penetration restores damage up to the target's reduction; e.g. speed damage 300,
        // reduction 200 and penetration 100 give 300 - 200 + 100 = 200, clamped to [0, 1500].
        float implementingDamage = Mathf.Clamp(speedInDamage - hurtPart.props.damageReduction + Mathf.Clamp(armorPenetration, 0, hurtPart.props.damageReduction), 0, 1500);

        if (!isServer || isClient) // a client's or a host's pilot; a dedicated server has no local player
        {
            playercontrol.localPC.GetComponent<commands>().CallCmdDamagePart(target, implementingDamage);
            // Reflected damage is capped at the target's remaining hp before scaling, so overkill
            // does not rebound onto the ram.
            playercontrol.localPC.GetComponent<commands>().CallCmdDamagePart(gameObject, Mathf.Clamp(implementingDamage, 0, hurtPart.hp) * reflectionMultiplier);
        }
    }

    void OnTriggerEnter(Collider col) {


		//create a velocity for self-relative velocity
		Vector3 projectedRotVel = transform.InverseTransformDirection(Vector3.Cross (rb.angularVelocity, transform.parent.TransformPoint(rb.centerOfMass)-transform.position));
		// The ram's own velocity in its local space, including the point velocity that comes from
		// the ship's spin.
		Vector3 selfVel = transform.InverseTransformDirection (rb.velocity) + projectedRotVel;

        //impact with vehicle rotational movement
        Rigidbody hitRB = col.transform.root.GetComponent<Rigidbody>();
        if (hitRB != null)
        {
            // Subtracting the other body's point velocity makes the speed relative, so ramming a
            // ship that is moving away does less.
            selfVel -= transform.InverseTransformDirection(hitRB.velocity + (Vector3.Cross(hitRB.angularVelocity, (hitRB.transform.TransformPoint(hitRB.centerOfMass) - transform.position))));
        }

        // Only local y counts, so the ram's up axis is its striking direction; speeds under
        // speedThreshold give negative values.
        speedInDamage = damageMultiplier * (selfVel.y - speedThreshold) * rb.mass;

        if (speedInDamage > 1 && (sm.rammingCD <= 0)) // to prevent particles + sound without damage
        {
            aud.Play();
            ps.Play();

            cooldown = 1f;
            // The damage commands and the cooldown come from the pilot's client alone, so each
            // impact is reported once.
            if (sm.pilot == playercontrol.localPC)
            {
                sm.rammingCD = cooldown; // to prevent UI from being wonky in case online latency ever goes over a second
                if (col.GetComponent<shipPart>() != null)
                {
                    dealDamage(col.gameObject);
                } else if (col.GetComponent<subPart>() != null)
                {
                    // A hit on a sub-collider is redirected to the part it belongs to.
                    dealDamage(col.GetComponent<subPart>().rootPart);
                }
            }
        }
	}
}
