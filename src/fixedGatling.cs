/*
 * Turns the cannon into a spinning gatling with no reload: while its part is active the barrel
 * spools up, and above 90% of spoolTime Update fires repeated raycast shots at a rate set by
 * fireTimer and fireDelay. Every client raycasts to draw tracers, shells and hit puffs, but only
 * the pilot's or turret user's machine sends damage. Heat, audio volume and pitch, barrel spin and
 * glow all follow the spool speed. FireEffect and FadeEffects cycle a small ring of line renderers
 * as fading tracers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class fixedGatling : fixedCannon {

	/// <summary>
	/// Time owed in shots; each shot pays fireDelay, and a negative remainder carries into the next
	/// frame.
	/// </summary>
	float fireTimer;

	public float armorPenetration;


	[SerializeField]
	private Vector3 firingPoint;
	[SerializeField]
	private ParticleSystem ps;
	[SerializeField]
	private Transform psT;
	[SerializeField]
	ParticleSystem hitPs;
	[SerializeField]
	ParticleSystem.MainModule puffM;
	[SerializeField]
	private Renderer barrelRend;
	/// <summary>
	/// Spool speed from 0 to spoolTime; firing needs more than 0.9*spoolTime.
	/// </summary>
	[SerializeField]
	private float speed;

	RaycastHit hitData;
	int effectQueue;

	[SerializeField]
	LineRenderer[] vaporTrails;

	[SerializeField]
	Color FadedColor;

	[SerializeField]
	Color FullColor;

	[SerializeField]
	float fireDelay = 0.0556f;

	[SerializeField]
	float spoolTime = 5f;

	/// <summary>
	/// Fade timers for the tracers; there are six of them, so vaporTrails may hold at most six
	/// renderers.
	/// </summary>
	float[] trailTimers = new float[6];
	Vector3[] points = new Vector3[2];

	/// <summary>
	/// Replaces the base Start without calling it, so no projectile is spawned and sp is not
	/// fetched here; r is seeded only if sp is already set.
	/// </summary>
	public override void Start()
	{
		// set shell toggle
		doShells = PlayerPrefs.GetInt("emitShells")>0;
		shellsM = shells.main;
		puffM = hitPs.main;

		shipMan = transform.root.GetComponent<shipManager>();


		psT.transform.position = transform.position + transform.TransformDirection(firingPoint);
		barrelRend.materials[0].EnableKeyword("_EMISSION");  // color on


		cool = Color.HSVToRGB(0.09f,1f,0);
		heated = Color.HSVToRGB(0.09f,1f,5f);

		bMat = barrelRend.materials [0];

		if (sp != null) {
			r = new System.Random (sp.partNum);
		}
	}

	bool Active()
	{
		return fireOverride || (sp != null && sp.active);
	}



	/// <summary>
	/// Left empty so the base reload-speed logic never touches this animator.
	/// </summary>
	public override void FixedUpdate() {
		
	}

	public override float Spin()
	{
		return 0;
	}

	/// <summary>
	/// With spoolTime 5 this gives 9 at rest and -1 at full speed, so spread narrows as the barrel
	/// spins up.
	/// </summary>
	public override float Bloom()
	{


		return (0.9f*spoolTime - speed)*2f;
	}
	
	// Update is called once per frame
	public override void Update () {

		if(Active())
		{
			// At efficiency 1 and the default spoolTime 5, firing starts after 4.5 seconds of
			// activity.
			speed = Mathf.Clamp(speed + Time.deltaTime*shipMan.efficiency,0,spoolTime);
		}else
		{
			// When idle, heat drops 5 per second and the spool winds down 1 per second.
			temp-=5f*Time.deltaTime;
			speed = Mathf.Clamp(speed - Time.deltaTime,0,spoolTime);
		}

		// render effects
		FadeEffects();


		if(speed > .9f*spoolTime)
		{

			cloaded = false; // cannon is not cloaded

			// At full spool and efficiency 1 fireTimer gains deltaTime, so the loop fires about
			// 1/0.0556, roughly 18 shots per second.
			fireTimer+= Time.deltaTime*(speed/spoolTime)*shipMan.efficiency;

			if (slaveMode) {
				if (!audSrc.isPlaying)
					audSrc.Play ();
				
				// Audio fades in over the last 10% of spool: speed 4.75 of 5 gives volume 0.5 and
				// pitch 0.95.
				audSrc.volume = ((speed / spoolTime) - (0.9f)) / (.1f);
				audSrc.pitch = speed / spoolTime;
			} else {
				if(!shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].isPlaying)
					shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].Play ();

				shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].volume = ((speed / spoolTime) - (0.9f)) / (.1f);
				shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].pitch = speed / spoolTime;
			}

			while(fireTimer >0)
			{

				temp+=0.01f;

				fireTimer-=fireDelay;

				// Shots leave along -forward with up to 0.2 of sideways offset from randomCV2.
				Vector3 dir =  -transform.forward + 0.2f*transform.TransformDirection(randomCV2());


				psT.forward = dir; // turn

				// shoot particles
				ps.Play();


				float damageAmount;
				shipPart hitpart;
				// Only the pilot or turret user applies damage; other machines only draw effects.
				bool authoritive = ((shipMan.pilot == playercontrol.localPC && !slaveMode) || (slaveMode && master.user == playercontrol.localPC));
				if(NetworkClient.active)
				{
					Vector3 v4 = -transform.rotation.eulerAngles;
					if (doShells) {

						shellsM.startRotationX = Mathf.Deg2Rad * v4.x;
						shellsM.startRotationY = Mathf.Deg2Rad * v4.y;
						shellsM.startRotationZ = Mathf.Deg2Rad * v4.z;
						shells.Play();
					}


					// The ray reaches 60 units against the given layer mask; on a miss the tracer
					// is drawn at full length.
					if(Physics.Raycast (new Ray(transform.position + transform.TransformDirection(firingPoint), dir), out hitData, 60f, 655617))
					{

						points[0] = transform.TransformPoint(firingPoint);
						points[1] = hitData.point;

						// particle sys for HIT impact marker
						hitPs.transform.localPosition = Vector3.forward*hitData.distance;

						hitPs.transform.right = hitData.normal;
						v4 = hitPs.transform.rotation.eulerAngles;
						puffM.startRotationX = Mathf.Deg2Rad * v4.x;
						puffM.startRotationY = Mathf.Deg2Rad * v4.y;
						puffM.startRotationZ = Mathf.Deg2Rad * v4.z;
						hitPs.Play();							
					}else
					{
						
						points[0] = transform.TransformPoint(firingPoint);
						points[1] = transform.TransformPoint(firingPoint) + dir*60f;
					}

					FireEffect();
				}

				if(authoritive && hitData.collider != null)
				{
					
					hitpart = hitData.collider.GetComponent<shipPart>();

					if(hitpart == null & hitData.collider.GetComponent<subPart>() != null)
					{
						hitpart = hitData.collider.GetComponent<subPart>().rootPart.GetComponent<shipPart>();
					}

					if(hitpart!=null)
					{
						// Falloff is 1 up to 30 units and 0.5 at 60; armour subtracts
						// damageReduction and armorPenetration restores up to that amount. Damage
						// 10 at 60 units against reduction 4 and penetration 2 gives 5 - 4 + 2 =
						// 3.
						damageAmount = Mathf.Clamp(damage*Mathf.Clamp01(-(hitData.distance-30)/60 + 1) - hitpart.props.damageReduction + Mathf.Clamp(armorPenetration,0,hitpart.props.damageReduction),0,1000);


						playercontrol.localPC.GetComponent<commands>().CallCmdDamagePart(hitpart.gameObject,damageAmount);
						CrosshairManager.crosshair.HitMarker();

					}else
					{
						if(hitData.collider.transform.root.GetComponent<playercontrol>())
						{
							// Besides the command, a client lowers the local copy's hp at once; on a host
							// the command already has.
							playercontrol.localPC.GetComponent<playerHP>().CallCmdSendDamage(damage,hitData.collider.transform.root.gameObject);
							if(!isServer) hitData.collider.transform.root.gameObject.GetComponent<playerHP>().hp-= damage;
							CrosshairManager.crosshair.HitMarker();
						}
					}
				}
			} // end fire timer
		}else
		{
			cloaded = true; // cannon is cloaded

			if (slaveMode) {
				audSrc.Stop ();
			} else {
				shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].Stop ();
			}
		}

		temp = Mathf.Clamp(temp,0,30);
		// The barrel turns up to 600 degrees per second at full spool and efficiency 1.
		barrelRend.transform.Rotate(0,0,600f*Time.deltaTime*Mathf.Clamp01(speed/spoolTime)*shipMan.efficiency);
		bMat.SetColor(emKeyWord,Color.Lerp(cool,heated,temp/30f));
	}

	/// <summary>
	/// Advances the ring index and restarts that tracer's 0.333 second fade.
	/// </summary>
	void FireEffect()
	{
		effectQueue = (effectQueue+1) % vaporTrails.Length;
		vaporTrails[effectQueue].SetPositions(points);
		trailTimers[effectQueue] = 0.333f;
	}

	/// <summary>
	/// Fresh tracers are full colour and 0.07 wide; as their timer runs out they fade and widen to
	/// 0.24.
	/// </summary>
	void FadeEffects()
	{
		for(int i = 0;i<vaporTrails.Length;i++)
		{
			trailTimers[i] = Mathf.Clamp01(trailTimers[i]-Time.deltaTime);
			vaporTrails[i].endColor = Color.Lerp(FadedColor,FullColor,trailTimers[i]/0.333f);
			vaporTrails[i].startColor = Color.Lerp(FadedColor,FullColor,trailTimers[i]/0.333f);
			vaporTrails[i].widthMultiplier = Mathf.Lerp(0.24f,0.07f,trailTimers[i]/0.333f);
		}
	}



	void UNetVersion()
	{
	}

	/// <summary>
	/// The base result is false, so this reports no change.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		return base.OnSerialize(writer, forceAll);
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}
}
