/*
 * Drives a ship-mounted cannon that fires when its ship part is activated or fireOverride is set.
 * It plays recoil and reload animation, heats its barrel glow, and reports a pressure draw while
 * unloaded. On the server, Start spawns a private projectile copy, and an RPC links it to the
 * cannon on every client. Update then fires through that projectile and a network command only on
 * the machine with authority, while FixedUpdate scales the animator's reload speed by ship
 * efficiency. StartRecoil clears cloaded and FinishReload sets it again, which gates both the next
 * shot and the pressure draw.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections.Generic;

public class fixedCannon : NetworkBehaviour {

	public AudioSource audSrc;

	public GameObject reloadAudioGO;

	public AudioSource reloadedSound;

	/// <summary>
	/// Cleared by StartRecoil and set by FinishReload; while false, GetPressureDraw reports
	/// pressureDraw and Update will not fire.
	/// </summary>
	public bool cloaded = true;  // ready to fire again

	/// <summary>
	/// When true, authority comes from master.user and sounds play from audSrc and reloadedSound
	/// instead of the ship's shared group audio.
	/// </summary>
	public bool slaveMode = false;

	public turret master;

	public float damage;

	public float baseAccuracy;

	public GameObject lastShot;

	public GameObject barrel;

	GameObject shot;

	public bool fireOverride;

	public GameObject cannonShot;

	/// <summary>
	/// Projectile used for every shot; on the server Start replaces the prefab reference with a
	/// spawned instance, and clients receive that instance through RpcSyncProj.
	/// </summary>
	public projectile p;

	public Vector3 projSpawnPoint = new Vector3 (0f, 0.3f, -1.8f);

	public Color heated, cool;

	/// <summary>
	/// Barrel heat: each shot adds 3 while it is below 30, Update removes 2 per second, and temp/30
	/// sets the glow, so temp 15 gives a half-way colour.
	/// </summary>
	public float temp;

	Vector3 unRecoiledPos,recoiledPos;


	public GameObject smokePuff;
	ParticleSystem smokePuffParticleSys;  // reference of particle system

	public ParticleSystem shells;
	public ParticleSystem.MainModule shellsM;

	// hierarchy structure
	public shipManager shipMan;
	/// <summary>
	/// Spread generator; seeding from the part number makes every machine with the same seed draw
	/// the same offsets in randomCV2.
	/// </summary>
	public System.Random r;

	public Material bMat;

	public shipPart sp;

	public Animator a;
	public int fireHash, reloadSpeedHash;
	int reloadingHash;

	public bool doShells=false;

	public int pressureDraw;
	[SerializeField]
	private float BaseReloadSpeedMult = 1f;
	[SerializeField]
	public int fireAudioType;
	[SerializeField]
	private int reloadAudioType;

	public string emKeyWord = "_EmissionColor";

	/// <summary>
	/// Registered with the ship in initProps; for example pressureDraw 4 reports 4 after a shot and
	/// 0 once FinishReload has run.
	/// </summary>
	public virtual int GetPressureDraw()
	{
		int draw = pressureDraw;

		int fired;
		if(!cloaded)
		{
			fired = 1;
		}
		else
		{
			fired = 0;
		}

		return  draw*fired;
	}

	/// <summary>
	/// Runs on the shipPart initialize event: subscribes the draw, files the part into the cannon
	/// list for groupNum 0 to 3 (any other value joins no list), and seeds r from partNum for
	/// non-slave cannons.
	/// </summary>
	public void initProps()
	{
		shipMan = gameObject.transform.root.GetComponent<shipManager>();

		shipMan.SubscribeDraw(new shipManager.GetPressureDraw(GetPressureDraw));

		if (gameObject.GetComponent<shipPart>().groupNum == 0) {
			shipMan.sProps.portsideCannons.Add (GetComponent<shipPart> ());
		} else if (gameObject.GetComponent<shipPart> ().groupNum == 1) {
			shipMan.sProps.starboardCannons.Add (GetComponent<shipPart> ());
		} else if (gameObject.GetComponent<shipPart> ().groupNum == 2) {
			shipMan.sProps.forwardCannons.Add (GetComponent<shipPart> ());
		} else if (gameObject.GetComponent<shipPart> ().groupNum == 3) {
			shipMan.sProps.aftCannons.Add (GetComponent<shipPart> ());
		}


		if (!slaveMode && sp!=null) {
			Seed (sp.partNum);
		}

	}

	/// <summary>
	/// Without a shipPart the events are never hooked, so the cannon never subscribes its draw,
	/// never joins a group list and keeps shipMan null.
	/// </summary>
	void Awake()
	{
		// Gather the ParticleSystem component
		if(smokePuff!=null)
			smokePuffParticleSys = smokePuff.GetComponent<ParticleSystem>();

		fireHash = Animator.StringToHash("Fire");
		reloadSpeedHash = Animator.StringToHash ("ReloadSpeed");
		reloadingHash = Animator.StringToHash ("reloading");

		if (GetComponent<shipPart> () != null) {
				GetComponent<shipPart> ().initialize += initProps;
				GetComponent<shipPart> ().disablePart += disableSpecial;

		}

	}

	public void Seed(int s)
	{
		r = new System.Random (s);
	}

	// Use this for initialization
	public virtual void Start()
	{	
		// toggle shells
		doShells = PlayerPrefs.GetInt("emitShells")>0;



		// Slave cannons keep whatever sp was assigned; others take their own shipPart.
		if(!slaveMode)
			sp = GetComponent<shipPart>();

		// set up segmented audio
		audSrc = gameObject.GetComponent<AudioSource>();

		if(reloadAudioGO!=null)
			reloadedSound = reloadAudioGO.GetComponent<AudioSource> ();


		// material color shit
		if(barrel!=null && barrel.GetComponent<Renderer>()!=null)
		{
			// Emission must be enabled on the barrel's first material for Update's glow colour to
			// show; bMat keeps that material for tinting.
			barrel.GetComponent<Renderer>().materials[0].EnableKeyword("_EMISSION");
			bMat = barrel.GetComponent<Renderer>().materials[0];
		}



		// Server only: spawns a separate projectile, hides it and tells clients to link it to this
		// cannon, so each cannon owns its own projectile rather than the prefab.
		if( p != null &  NetworkServer.active )
		{
			p = GameObject.Instantiate(p.gameObject).GetComponent<projectile>();
			NetworkServer.Spawn(p.gameObject);
			p.gameObject.SetActive(false);
			CallRpcSyncProj(gameObject,p.gameObject);
			p.c = this;
		}

		// Same hue at both ends: value 0 gives black and value 5 an over-bright emission colour,
		// the two limits of the heat glow.
		cool = Color.HSVToRGB(0.09f,1f,0);
		heated = Color.HSVToRGB(0.09f,1f,5f);

		if(shells!=null)
			shellsM = shells.main;

	}

	/// <summary>
	/// Runs on each client to link cannon and projectile both ways and hide the projectile until it
	/// is fired.
	/// </summary>
	[ClientRpc]
	void RpcSyncProj(GameObject cannon,GameObject proj)
	{
		proj.GetComponent<projectile>().c = cannon.GetComponent<fixedCannon>();
		cannon.GetComponent<fixedCannon>().p = proj.GetComponent<projectile> ();

		if (proj.GetComponent<projectile> ().pID == 50) {
			cannon.GetComponent<fixedCannon> ().lastShot = gameObject;
		}

		proj.gameObject.SetActive (false);
	}

	/// <summary>
	/// Runs on the shipPart disablePart event; a new delegate built from the same method compares
	/// equal, so the earlier subscription is removed.
	/// </summary>
	public void disableSpecial ()
	{


		gameObject.transform.root.GetComponent<shipManager>().UnsubscribeDraw(new shipManager.GetPressureDraw(GetPressureDraw));

		if (sp != null & !slaveMode) {
			if (gameObject.GetComponent<shipPart> ().groupNum == 0) {
				gameObject.transform.parent.GetComponent<shipProps> ().portsideCannons.Remove (sp);

				// Audio slot 4 is shared by the group, so it is stopped only when no gatling is
				// left in the list after this part's removal.
				if(fireAudioType ==4)
				{
					bool another=false;
					foreach (shipPart thisPart in shipMan.sProps.portsideCannons) {

						if(thisPart.GetComponent<fixedGatling>())
						{
							another = true;
							break;
						}
							
					}

					if(!another)
					{
						shipMan.WeaponAudios[sp.groupNum].audios[4].Stop();
					}
				}

			} else if (gameObject.GetComponent<shipPart> ().groupNum == 1) {
				gameObject.transform.parent.GetComponent<shipProps> ().starboardCannons.Remove (sp);

				if(fireAudioType ==4)
				{
					bool another=false;
					foreach (shipPart thisPart in shipMan.sProps.starboardCannons) {

						if(thisPart.GetComponent<fixedGatling>())
						{
							another = true;
							break;
						}

					}

					if(!another)
					{
						shipMan.WeaponAudios[sp.groupNum].audios[4].Stop();
					}
				}

			} else if (gameObject.GetComponent<shipPart> ().groupNum == 2) {
				gameObject.transform.parent.GetComponent<shipProps> ().forwardCannons.Remove (sp);

				if(fireAudioType ==4)
				{
					bool another=false;
					foreach (shipPart thisPart in shipMan.sProps.forwardCannons) {

						if(thisPart.GetComponent<fixedGatling>())
						{
							another = true;
							break;
						}

					}

					if(!another)
					{
						shipMan.WeaponAudios[sp.groupNum].audios[4].Stop();
					}
				}
			} else if (gameObject.GetComponent<shipPart> ().groupNum == 3) {
				gameObject.transform.parent.GetComponent<shipProps> ().aftCannons.Remove (sp);

				if(fireAudioType ==4)
				{
					bool another=false;
					foreach (shipPart thisPart in shipMan.sProps.aftCannons) {

						if(thisPart.GetComponent<fixedGatling>())
						{
							another = true;
							break;
						}

					}

					if(!another)
					{
						shipMan.WeaponAudios[sp.groupNum].audios[4].Stop();
					}
				}
			}
		} 

		// When the cannonShot prefab carries pID 22, the pooled projectile detonates at the cannon
		// with five times its damage and is then cleaned up.
		if (cannonShot != null && cannonShot.GetComponent<projectile>().pID == 22) {
			p.sender = null;
			p.transform.position = transform.position;
			p.serverShot = isServer;
			p.damage *= 5f;
			p.predict.point = transform.position;
			p.explode ();
			p.CleanUp ();
		}

		// A harpoon still out from this cannon is asked to destroy itself.
		if (lastShot != null  && lastShot.GetComponent<Harpoon>() != null) {
			lastShot.GetComponent<Harpoon> ().TryToDestroy ();

		}

	}

	/// <summary>
	/// Frozen at 0 while a projectile with pID 50 or 1 still has lastShot; otherwise efficiency
	/// times BaseReloadSpeedMult, with a further 0.6 below full efficiency, so efficiency 0.5 and
	/// mult 1 give 0.3.
	/// </summary>
	public virtual void FixedUpdate() {

		if (a != null & shipMan != null) {
			if ((p.pID == 50 | p.pID == 1)  & lastShot != null) {
				a.SetFloat (reloadSpeedHash, 0);
			} else {
				if (shipMan.efficiency >= 1) {
					a.SetFloat (reloadSpeedHash, shipMan.efficiency * BaseReloadSpeedMult);
				} else {
					a.SetFloat (reloadSpeedHash, shipMan.efficiency * 0.6f* BaseReloadSpeedMult);
				}
			}
		}

	}

	// Update is called once per frame
	public virtual void Update () 
	{
		// shipMan is set in initProps, so nothing cools, glows or fires before the part is
		// initialized.
		if (shipMan == null) {
			return;
		}
		
		if(temp>0)
			temp-=Time.deltaTime*2f;

		if(bMat!=null)
			bMat.SetColor(emKeyWord,Color.Lerp(cool,heated,temp/30f));

		// Clearing sp.active at once makes one activation give one shot, even when the authority
		// check below fails.
		if((fireOverride || (!slaveMode && sp!=null && sp.active)) && cloaded)
		{
			if(sp!=null && !slaveMode)
				sp.active = false;

			// Only the pilot's machine, the turret user's machine, or the server for an AI turret
			// sends the shot, so it is not fired once per client.
			if((shipMan.pilot == playercontrol.localPC && !slaveMode) || (slaveMode && master.user == playercontrol.localPC) || (slaveMode && master.isServer && master.isAI)) // only do this for authority objects
			{
				// This local p is the firing user and hides the projectile field, hence this.p
				// below.
				GameObject p;
                if (slaveMode)
                {
					p = master.user;
				}
				else
				{
					p = shipMan.pilot;
				}
				// Without an animator nothing fires and StartRecoil is skipped, so cloaded stays
				// true.
				if(a!=null)
				{
					if(p != null)
					{
						this.p.fire ();
						playercontrol.localPC.GetComponent<commands>().CallCmdFireCannon(gameObject);
					}
					else
					{ // AGENT fired
						commands.cmds.FireCannon(gameObject,true);

					}
					StartRecoil(); // trigger animation and effects
				}
			}
		}
	} // end cannon fire


	/// <summary>
	/// Reload progress for display: before the reloading-tagged state, normalizedTime 1 maps to
	/// 0.15; inside it, 0 maps to 0.15 and 1 to 1.0, so the two phases join without a jump.
	/// </summary>
	public virtual float Spin()
	{
		AnimatorStateInfo stateinfo = a.GetCurrentAnimatorStateInfo(0);

		if( stateinfo.tagHash != reloadingHash & !cloaded)
		{
			return (stateinfo.normalizedTime*9f/60f);   // clamp to pre-animation reload timer
		}
		else if( stateinfo.tagHash == reloadingHash)
		{ // cannon is spinning to reload
			return (stateinfo.normalizedTime*51f/60f+0.15f);
		}
		
		return 0;
	}

	/// <summary>
	/// Spread grows with heat; temp 30 gives 15.
	/// </summary>
	public virtual float Bloom()
	{
		return temp/2f;
	}

	/// <summary>
	/// Point in the unit disc from a uniform angle and a radius uniform in [0, 1), so points gather
	/// toward the centre; r must be set first.
	/// </summary>
	public Vector2 randomCV2()
	{
		Vector2 tempVect = Vector2.zero;
		float a = (float)(r.NextDouble()*2.0*Mathf.PI);

		tempVect.x = Mathf.Cos(a);
		tempVect.y = Mathf.Sin(a);
		tempVect *= (float)r.NextDouble();

		return tempVect;
	}

	/// <summary>
	/// The shared group sound restarts only if it is not already playing, so cannons in one group
	/// share a single sound.
	/// </summary>
	public virtual void StartRecoil()
	{

		if(smokePuffParticleSys!=null )
		{
				smokePuffParticleSys.Play();
		}

		if (audSrc != null & slaveMode) {
			audSrc.Play ();
		}

		if(!slaveMode && !shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].isPlaying)
		{
			shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].Play();
		}
			

		cloaded =false;



		if(temp<30)
			temp+=3f;

		if(a!=null)
		{
			a.SetTrigger (fireHash);
		}
			
	}

	/// <summary>
	/// Shells are emitted only on non-server clients; multiplying the negated Euler angles by
	/// pi/180 turns degrees into radians for the particle start rotation.
	/// </summary>
	public void StartReload()
	{
		if (shells != null & doShells) {
			Vector3 v = new Vector3 ();

			v = -transform.rotation.eulerAngles;

			if ((sp != null && !isServer) | (slaveMode && !master.isServer)) {
				shellsM.startRotationX = Mathf.Deg2Rad * v.x;
				shellsM.startRotationY = Mathf.Deg2Rad * v.y;
				shellsM.startRotationZ = Mathf.Deg2Rad * v.z;
				shells.Play ();

			}
		}
	}

	/// <summary>
	/// Setting cloaded lets Update fire again and drops the pressure draw to 0.
	/// </summary>
	public void FinishReload()
	{
		if(!slaveMode)
		{
			if(!shipMan.WeaponAudios[sp.groupNum].audios[reloadAudioType].isPlaying)
				shipMan.WeaponAudios[sp.groupNum].audios[reloadAudioType].Play();
		}else
		{
			reloadedSound.Play ();
		}
		cloaded = true;

	}

	void UNetVersion()
	{
	}

	static int kRpcRpcSyncProj = -1001947297;

	/// <summary>
	/// Client side of RpcSyncProj: reads the two objects in the order CallRpcSyncProj wrote them.
	/// </summary>
	protected static void InvokeRpcRpcSyncProj(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError("RPC RpcSyncProj called on server.");
			return;
		}
		((fixedCannon)obj).RpcSyncProj(reader.ReadGameObject(), reader.ReadGameObject());
	}

	/// <summary>
	/// Server only: writes the message header, the RPC id, this object's netId and both objects,
	/// then sends on channel 0.
	/// </summary>
	public void CallRpcSyncProj(GameObject cannon,GameObject proj)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSyncProj called on client.");
			return;
		}

		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSyncProj);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(cannon);
		networkWriter.Write(proj);
		SendRPCInternal(networkWriter, 0, "RpcSyncProj");
	}

	/// <summary>
	/// Registers the RPC handler under kRpcRpcSyncProj so clients route incoming calls to
	/// InvokeRpcRpcSyncProj.
	/// </summary>
	static fixedCannon()
	{
		NetworkBehaviour.RegisterRpcDelegate(typeof(fixedCannon), kRpcRpcSyncProj, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSyncProj));
		NetworkCRC.RegisterBehaviour("fixedCannon", 0);
	}

	/// <summary>
	/// No state is synced; the cannon always reports no change.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		return false;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
	}
}
