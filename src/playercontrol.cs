using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class playercontrol : NetworkBehaviour {

	public static GameObject localPC;

	public double netTime = 0;//debug timer for network performance measuring

	public GameObject newShip = null;
	public GameObject homeShip;

	// Connect to element objects
	public GameObject cam;//player camera perspective
	public float camHeight;//player camera Y Pos from head
	public GameObject node;//ship node for building config
	public float speedMax;//Player's base movement speed in units per second
	public float speedMod;//Player's movement speed multiplier
	public float backPedalSlow = 0.65f;//how much slower the user is moving if backpedaling instead of forward
	public float damageSlow = 1.0f;//how much the player is slowed by taking damage

	// Input variables
	private float strafe = 0.0f;
	private float stride = 0.0f;
	private float twist = 0.0f;
	public float sensitvity;//Player sensitivity is set on wake from PlayerPrefs

	// Live controller physics
	public CharacterController cc;
	private RaycastHit hitData;
	private Vector3 moveDirection = Vector3.zero;
	private Vector3 airMoveDirection = Vector3.zero;
	public float jumpSpeed;//player jump velocity
	public float gravity;//gravity acceleration applied to the player
	public Vector3 moveForce = Vector3.zero;//storage of player velocity
	public bool movementOverride = false;//bypasses standard movement script to allow for outside control
	public bool lookOverride = false;//disables player control over camera
	public GameObject lastLadder = null;//keeps track of the last ladder the player interacted with
	public bool ladderMode = false;//determines if player is on a ladder
	private bool ladderModeLate = false;//One cycle late value of ladderMode, used for smoothing camera performance at collider joints
	public bool waterMode = false;//determines if player is swimming in water, currently unimplimented
    [SerializeField] private float acceleration;
    [SerializeField] private float maxSlope;
    [SerializeField] private float ladderSpeed;


	public Transform activePlatform = null;//keeps track of the platform the player is standing on
	public Vector3 activeLocalPlatformPoint = Vector3.zero;//players last position local to their parent platform
	public Vector3 activeGlobalPlatformPoint = Vector3.zero;//players last world position
	public bool newPlat = false;//prevents the player from being transported from their old platform to new one after switching parents
	public bool skipRot = false;//bypasses player rotation from platform movement
	public bool skipShift = false;
	public playerBrain brain; // Brain is a script attached to the camera so if you need access to a player's camera, you need to access its brain.
	public playerHP hpModule; // Pointer to player HP
	public Quaternion activeLocalPlatformRotation;//players last rotation local to their parent platform
	public Quaternion activeGlobalPlatformRotation;//players last world rotation

	// Visuals and tools
	public GameObject skeleton;//animated arms/body of the player
	public GameObject TPSkele;//third person skeleton shown for other players
	public SkinnedMeshRenderer rend;
	private Animator anim;
	private float reloadTimer;
	public float reloadTime;
	public toolBase activeTool;
	private float directionModifier;

	//variables related to player specific movement equations
	private Vector3 lastMove;
	private float slopeSlow;
	private Vector3 playerInput;
	private bool spaceWentDown = false;
    [SerializeField] private AnimationCurve slopeSlowCurve;

    //variables related to player crouching
    public float crouchSpeed;
    [SerializeField] private float headBubbleLocation;
    [SerializeField] private float headBubbleRadius;
    [SerializeField] private bool crouch = false;

    //variables related to surface interactions
    private bool jumpFlag;
    public float jumpLimit; //minimum surface normal Y the player can still jump from
    private float hillSlow;//not currently in use
    private Vector3 norm;

    [SerializeField] private Vector3 grad; //vector that represents derivitave of surface normal from controller collider
    [SerializeField] private float slope;    //angle relative to XZ plane that player is on 
    [SerializeField] private float slideMag;//how fast the player slides, 
    [SerializeField] private float slideStart;//degrees after which definition of slope will be considered sliding
    [SerializeField] private float maxSlide;//maximum percent that slide is considered, slideMag * maxSlide = maxSlideVelocity
    private Vector3 slide;


	void Awake(){
        sensitvity = PlayerPrefs.GetFloat("sensitvity");
        activeGlobalPlatformPoint = transform.position;
		activeLocalPlatformPoint = transform.position;
        cc = gameObject.GetComponent<CharacterController>();//grabs character controller on instantiation
        cc.detectCollisions = false;
	}

	// Use this for initialization
	void Start () {
		//other players get a third person skeleton and no local collision
		if (!isLocalPlayer) {
			GameObject thirdPerson = Instantiate (TPSkele);
			thirdPerson.transform.SetParent (transform);
			thirdPerson.transform.localPosition = new Vector3 (0f, -0.625f, 0f);
			thirdPerson.transform.localRotation = Quaternion.identity;
			skeleton = thirdPerson;
			rend = thirdPerson.GetComponentInChildren<SkinnedMeshRenderer> ();
			cc.enabled = false;
			GetComponent<CapsuleCollider> ().enabled = false;
		}

		//if we are the local player
		if (isLocalPlayer && localPC == null) {//set the local PC
			
			localPC = this.gameObject;
			UI_HUDManager.HUDCanvas.hitpointsUI.GetComponent<UI_playerHP> ().init ();//initialize hp visuals
            UI_HUDManager.HUDCanvas.scrapUI.GetComponent<UI_playerScrap>().init();
			this.gameObject.name = "localPC";
			cam = Instantiate (cam);// I am currently the player, spawn me in

			brain = cam.GetComponent<playerBrain> ();
			cam.transform.parent = gameObject.transform;
			cam.transform.localPosition = new Vector3 (0.0f, camHeight, 0.0f);
			skeleton = cam.transform.GetChild (0).gameObject;
			anim = skeleton.GetComponent<Animator> ();
			hpModule = GetComponent<playerHP> ();
			Camera[] temp = Camera.allCameras;
			for (int i = 0; i < temp.Length; i++) {
				if (temp [i].transform.root.gameObject != gameObject) {
					Destroy (temp [i].gameObject);
				}
			}
           
            if (lobbyPlayerManager.localLobbyPlayer != null)
            {
                StartCoroutine(DelayedReadyUp());
            }
            if (GMData.GMDataScript.GameMode == GameModesData.GameModes.dm)
            {
                lockControls();
            }
            if (GMData.GMDataScript.GameMode == GameModesData.GameModes.ctf) {
				UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.hud;
			}
		}
		moveToSpawn ();//spawns all, ensures that new player models are visible
		GameObject terrain = GameObject.FindGameObjectWithTag ("terrain");
		if (terrain != null) {
			activePlatform = terrain.transform;
			activeGlobalPlatformPoint = transform.position;
			activeLocalPlatformPoint = activePlatform.root.InverseTransformPoint(activeGlobalPlatformPoint);
			terrain = null;
		}

		switch (GMData.GMDataScript.GameMode) {
		case GameModesData.GameModes.sand:
			gameObject.GetComponent<playercontrol> ().skeleton.transform.GetChild (0).GetComponent<SkinnedMeshRenderer> ().enabled = true;//shows arms in sandbox
			break;
		case GameModesData.GameModes.dm:
            if (isLocalPlayer) spectating = true;
			break;
		}
	}

	void moveToSpawn(){
		transform.position = GameObject.FindGameObjectWithTag ("spawnMan").GetComponent<spawnManager> ().playerSpawn.transform.position;
		transform.rotation = Quaternion.LookRotation (-new Vector3 (transform.position.x, 0f, transform.position.z), Vector3.up);
	}

    IEnumerator DelayedReadyUp()
    {
        
        yield return new WaitForSeconds(5.0f);
        CmdPlayerLoaded(gameObject, lobbyPlayerManager.localLobbyPlayer);

        yield break;
    }
    
	[Command]
	void CmdPlayerLoaded(GameObject gamePlayer, GameObject lobbyPlayer){
		DMTeamManager.DMTM.GetComponent<DMTeamManager> ().readyPlayer (gamePlayer, lobbyPlayer);
	}
	////--------------------Pilot control commands---------------------------------------------
	//A set of commands shared amongst all ship control classes
	//This set is for when a player gets into or out of the pilot seat
	#region ShipControlCommands
	/// <summary>
	/// Gives the ship network authority to the player who controls it's pilot seat. This allows the ship to move properly for the owner, and puppeteers it client side for everyone else.
	/// </summary>
	/// <param name="targ">Targ.</param>
	[Command]
	public void CmdGiveOwnership(GameObject targ){
		foreach (NetworkConnection con in NetworkServer.connections) {
			if (con != null && con.playerControllers.Count > 0 && con.playerControllers [0].gameObject == gameObject) {
				if (targ.GetComponent<NetworkIdentity> ().clientAuthorityOwner != null) {
					targ.GetComponent<NetworkIdentity> ().RemoveClientAuthority (targ.GetComponent<NetworkIdentity> ().clientAuthorityOwner);
				}
				if (targ.GetComponent<NetworkIdentity> ().localPlayerAuthority) {
					targ.GetComponent<NetworkIdentity> ().AssignClientAuthority (con);
				}
				targ.GetComponent<shipManager> ().pilot = gameObject;
				RpcShareOwnership (targ);
				break;
			}
		}
	}

	/// <summary>
	/// Emulates giving network authority to the puppets. It probably shoudln;t, but it gets the job done and removes sync problems.
	/// </summary>
	/// <param name="targ">Targ.</param>
	[ClientRpc]
	public void RpcShareOwnership(GameObject targ){
		targ.GetComponent<shipManager> ().pilot = gameObject;
	}
	#endregion

	////-----------------------Node Grab Commands-------------------------------
	//A set of commands that relate to the ship building process, whenever a player is on the ship this manages all RPCs necessary through calls to shipProps and shipPart
	#region ShipBuildCommands
	/// <summary>
	/// Called whenever a ship node is attached to a ship, from either grab or place
	/// this gives client authority of the newly attached partto the player who sent it
	/// </summary>
	/// <param name="ship">the airship being grabbed</param>
	[Command]
	public void CmdGiveNewShipOwnership(GameObject sender, GameObject ship){
		GameObject temp = ship;
		if (temp == null || temp.GetComponent<NetworkIdentity> () == null) {
			return;
		}
		foreach (NetworkConnection con in NetworkServer.connections) {
			if (con != null && con == connectionToClient && con.playerControllers.Count > 0 && con.playerControllers [0].gameObject == gameObject) {
				if (temp.GetComponent<NetworkIdentity> ().clientAuthorityOwner != null) {
					temp.GetComponent<NetworkIdentity> ().RemoveClientAuthority (temp.GetComponent<NetworkIdentity> ().clientAuthorityOwner);
				}
				temp.GetComponent<NetworkIdentity> ().AssignClientAuthority (con);
				break;
			}
		}
	}
	//This activates whenever a new part is initialized and it's properties need to be synced
	[ClientRpc]
	public void RpcSyncRB(GameObject targ, float mass, Vector3 com, Vector3 moi, int partNum){
		Rigidbody temp = targ.GetComponent<Rigidbody> ();
		temp.mass = mass;
		temp.centerOfMass = com;
		temp.inertiaTensor = moi;
		targ.GetComponent<shipProps> ().parts = new shipPart[partNum];
		temp.isKinematic = true;
	}

	//this RPC syncs the properties of a partm including it's partNum in it's parent's parts array
	//it is always called after RpcSyncRB, so this call checks to make sure the parent exists before activating
	[ClientRpc]
	public void RpcSyncProps(GameObject targ, int[] neighbors, int partNum, int groupNum){
		if (targ != null) {
			targ.GetComponent<shipPart> ().groupNum = groupNum;
			assignProps (targ, partNum, neighbors);
		} else {
			StartCoroutine (assignPropsDelay (targ, partNum, neighbors));
		}
	}
	/// <summary>
	/// Assigns the properties of the new ship part sent over
	/// </summary>
	/// <param name="part">newly created part</param>
	/// <param name="partNum">the parts new PartNum index</param>
	/// <param name="neighbors">the neighbor connected to the part at time of initialization</param>
	void assignProps(GameObject part, int partNum, int[] neighbors){
		part.GetComponent<shipPart> ().syncProps ();
		part.GetComponent<shipPart> ().props.neighbors = neighbors;
		part.GetComponent<shipPart> ().partNum = partNum;
		part.transform.root.gameObject.GetComponent<shipProps> ().parts [partNum] = part.GetComponent<shipPart> ();
		if (partNum == part.transform.root.gameObject.GetComponent<shipProps> ().parts.Length - 1) {
			part.transform.root.gameObject.GetComponent<shipProps> ().calculateCollisionMatrix ();
		}
		if (!isServer) {
			part.GetComponent<shipPart> ().initialize.Invoke ();
		}
	}

	IEnumerator assignPropsDelay(GameObject part, int partNum, int[] neighbors){
		while (true) {
			if (part != null) {
				assignProps (part, partNum, neighbors);
				yield break;
			} else {
				yield return new WaitForSeconds (0.1f);
			}
		}
	}

	//Syncs the kinematic state of the requester's ship
	[ClientRpc]
	void RpcSetKinematic(GameObject targ){
		targ.GetComponent<Rigidbody> ().isKinematic = true;
	}

	[ClientRpc]
	public void RpcResetKinematic(GameObject targ){
		targ.GetComponent<Rigidbody> ().isKinematic = false;
		targ.GetComponent<shipProps> ().TeamColoredParts = targ.GetComponentsInChildren<TeamColoredPart>();
	}

	[ClientRpc]
	public void RpcSetShipTeam(GameObject targ, int team){
		targ.GetComponent<shipProps> ().TeamColoredParts = targ.GetComponentsInChildren<TeamColoredPart>();
		targ.GetComponent<shipManager>().team = team;
	}

	[Command]
	void CmdResetKinematic(GameObject ship){
		ship.GetComponent<Rigidbody> ().isKinematic = false;
	}

	/// <summary>
	/// In order for nodes to stay attached to the proper ship, a temporary "newNode" tag is created for the ship who's
	/// node the player grabs. When that node meets a ship with an arm's reach the script searches for a GameObject with the tag
	/// that matches.
	/// RPC allows all players to see that their ship has been temporarily tagged
	/// </summary>
	/// <param name="targ">ship meant to be tagged</param>
	[ClientRpc]
	void RpcSynctNewTag(GameObject targ){
		targ.tag = "newNode";
	}

	[Command]
	void CmdResetNewTag(GameObject ship){
		GameObject temp = ship;
		if (temp.GetComponent<shipProps> ().partsAdded == temp.GetComponent<shipProps> ().parts.Length) {
			temp.tag = "Default";
			temp.GetComponent<Rigidbody> ().isKinematic = false;
			RpcResetKinematic (temp);
		} else {
			StartCoroutine (resetTag (temp));
		}
	}

	IEnumerator resetTag (GameObject shipOfImport) {
		while (true) {
			if (shipOfImport.GetComponent<shipProps> ().partsAdded >= shipOfImport.GetComponent<shipProps> ().parts.Length) {
				shipOfImport.tag = "Default";
				shipOfImport.GetComponent<Rigidbody> ().isKinematic = false;
				RpcResetKinematic (shipOfImport);
				yield break;
			} else {
				yield return new WaitForSeconds (0.1f);
			}
		}
	}

	/// <summary>
	/// Resets the tag of the node to be ready for whatever other node is being grabbed
	/// if synctNewTag is a message to the client, resetNewTag is a message to the server. It is summing up the node's addition on the player's end, and resetting the tag appropriately
	/// </summary>
	[ClientRpc]
	void RpcResetNewTag(){
		GameObject.FindGameObjectWithTag ("newNode").tag = "Default";
	}
		
	/// <summary>
	/// Syncs player's global rotation and global position, meant for attached objects, currently unimplimented for players
	/// </summary>
	/// <param name="targ">the thing being synced</param>
	/// <param name="rot">intended global rotation</param>
	/// <param name="pos">intended global positiion</param>
	[ClientRpc]
	public void RpcSyncTransform(GameObject targ, Quaternion rot, Vector3 pos){
		targ.transform.rotation = rot;
		targ.transform.position = pos;
	}

	/// <summary>
	/// Syncs local transform with client side local transform of equivelant of targ's parent
	/// </summary>
	/// <param name="targ">the sub object being synced</param>
	/// <param name="rot">intended local rotation to be synced with targ</param>
	/// <param name="pos">intended local position to be synced with targ</param>
	[ClientRpc]
	public void RpcSyncSubTransform (GameObject targ, Quaternion rot, Vector3 pos){
		StartCoroutine (syncSubTranDelayed (targ, rot, pos));
	}


	/// <summary>
	/// Ensures the transform isn't synced before it's new props are synced as well
	/// </summary>
	/// <returns>The sub transform delayed.</returns>
	/// <param name="targ">Targ.</param>
	/// <param name="locRot">Local rot.</param>
	/// <param name="locPos">Local position.</param>
	IEnumerator syncSubTranDelayed(GameObject targ, Quaternion locRot, Vector3 locPos){
		while (true) {
			if (targ != null && targ.transform.parent != null) {
				targ.transform.localRotation = locRot;
				targ.transform.localPosition = locPos;
				targ.transform.parent.gameObject.GetComponent<shipProps> ().checkExtents (locPos);
				yield break;
			} else {
				yield return new WaitForSeconds (0.05f);
			}

		}
	}

	/// <summary>
	/// Syncs the parent of targ with it's client side equivelant, ensures the local transform is not synced
	/// </summary>
	/// <param name="targ">object having its parent synced</param>
	/// <param name="par">intended parent of targ</param>
	[ClientRpc]
	public void RpcSyncParent(GameObject targ, GameObject par){
		StartCoroutine (syncParDelayed (targ, par));
	}

	IEnumerator syncParDelayed(GameObject targ, GameObject par){
		while (true) {
			if (targ != null && par != null) {
				targ.transform.parent = par.transform;
				yield break;
			} else {
				yield return new WaitForSeconds (0.1f);
			}
		}
	}
	#endregion

	/// <summary>
	/// These ClientRpcs are used for logistical support of the CmdCalls above/below
	/// </summary>
	/// <param name="captain">captain requiring the correct ship</param>
	/// <param name="ship">ship intended for the captain</param>
	[ClientRpc]
	private void RpcSetNewShip(GameObject captain, GameObject ship){
		captain.GetComponent<playercontrol> ().newShip = ship;
	}

	///<summary>
	///passes along the new ship to each client and syncs correspondingly
	/// </summary>
	[ClientRpc]
	public void RpcMoveToNewShip(GameObject sender, GameObject ship){
        sender.GetComponent<playerHP> ().fallDmgImmune ();
		sender.GetComponent<playercontrol> ().homeShip = ship;
		UI_HUDManager.HUDCanvas.RedrawVictoryHUD ();
		if (ship.GetComponent<shipProps> ().controlStation == null)
			return;
		if (sender == localPC) {
			GetComponent<playerHP> ().fallDmgImmune ();
			sender.GetComponent<playercontrol> ().releaseControls ();
		}
		sender.transform.position = ship.GetComponent<shipProps>().controlStation.transform.TransformPoint(new Vector3(0f, 0.9f, 0.9f));
		sender.GetComponent<playerHP> ().ResetHp ();
	}

	/// <summary>
	/// Releases the player control of a ship they don't own, something that typically happens in DM
	/// </summary>
	public void releaseForDM(){
		foreach (GameObject ship in GMData.GMDataScript.allAirships) {
			if (ship.GetComponent<shipManager> ().pilot == gameObject) {
				newShip = ship;
				break;
			}
		}
		if (newShip != null) {
			newShip = null;
		}
	}
	#region Block Player
	/////////////////////////////////////////////////////////
	///  Simple controls for locking out player commands  ///
	///	 any critical player control should be done by    ///
	///  this module!                                     ///
	/////////////////////////////////////////////////////////  

	/// <summary>
	/// Locks the player's ability to interact with the world, stops movement, looking, interacting, etc.
	/// </summary>
	public void lockControls() {
        spectating = true;
        cam.GetComponent<playerBrain>().passTarg = null;
        movementOverride = true;//disables active player control over capsule
		skeleton.GetComponent<Animator>().SetBool("hideArms", true);//hides arms
    }

	/// <summary>
	/// Restores the player's ability to interact with the world, starts movement, looking, interacting, etc.
	/// </summary>
	public void releaseControls() {
        spectating = false;
        movementOverride = false;//restores active player control over capsule
		skeleton.GetComponent<Animator>().SetBool("hideArms", false);//shows arms
    }

    public bool spectating
    {
        get { return _spectating; }
        set { _spectating = value; cc.detectCollisions = value; if (value) { UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none; activePlatform = null; } else { UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.hud; cam.transform.localRotation = Quaternion.identity; cam.transform.localPosition = new Vector3(0f, camHeight, 0.0f); } }
    }
    bool _spectating = false;

	#endregion

	#region Ladder Control Block
	/////////////////////////////////////////////////////////
	///   Block of controls relevant to player ladder     ///
	///   climbing and detaching from ladders             ///
	/////////////////////////////////////////////////////////

	/// <summary>
	/// Simple control, just returns whether a player is in fact on a ladder or not, trusts the gameobject is actually a ladder
	/// will not count as on a ladder if ladder has been destroyed
	/// </summary>
	bool OnLadder {
		get{ return ladderMode && lastLadder && lastLadder.activeInHierarchy; }
	}

	#endregion
	/// <summary>
	/// Main control for player movement, rotation, ladder control, platform attaching
	/// </summary>
	void FixedUpdate () {
		//If we aren't the local player, we do not determine player location
		if (!isLocalPlayer) {
			return;
		}

		gameObject.layer = 18;//prevents player capsule from colliding with player camera

		if (activePlatform != null) {
			Vector3 newGlobalPlatformPoint = activePlatform.root.TransformPoint (activeLocalPlatformPoint);//finds where the player would actually be
			Quaternion platformRotation = activePlatform.root.transform.rotation * activeLocalPlatformRotation;
			Quaternion playerRotationDif = platformRotation * Quaternion.Inverse (activeGlobalPlatformRotation);
			//ignore changes in platform rotation if player switches parents from a hierarchy
			if (!newPlat) {
				transform.position = newGlobalPlatformPoint;
				if (!lookOverride && transform.parent == null) {
					playerRotationDif = Quaternion.FromToRotation (playerRotationDif * transform.up, transform.up) * playerRotationDif;
					transform.rotation = playerRotationDif * transform.rotation;//don't know why this has to be multiplied by player rotation, but it does or else it is wrong
					transform.rotation = Quaternion.Euler (0, transform.rotation.eulerAngles.y, 0);
				}
			} else {
				newPlat = false;
			}
		}

		if (!movementOverride) {
			//Determines if player is on ground, calculates movement direction in basic free-fall manner 

            //while the player is on the ground, apply the input straight to the movement transform
            bool controlsOn = (((int)UI_HUDManager.HUDCanvas.huds & 4) > 0 & (ChatManager.chatManager == null || !ChatManager.chatManager.ipf.isFocused));
            if (cc.isGrounded || OnLadder ) {
                
                crouch = Input.GetKey(KeyCode.LeftControl) || (cc.height < 1.249f & !Input.GetKey(KeyCode.LeftControl) && Physics.CheckSphere(transform.position + (Vector3.up * ((-cc.height * 0.6f) + headBubbleLocation)),headBubbleRadius, 256 , QueryTriggerInteraction.Ignore) );
                moveForce = Vector3.zero;
                if (controlsOn)
                {
                    playerInput = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
                    float crouchTarg = (1.25f) * (1 - (crouch ? 1:0)) + (0.75f)*(crouch ? 1 : 0);
                    transform.Translate((Vector3.up * (crouchSpeed / 2.0f)) * ((cc.height <= 1.249f & !crouch) ? 1 : 0) - (Vector3.up * (crouchSpeed / 2.0f)) * ((cc.height >= 0.751f & crouch) ? 1 : 0));
                    cc.height = Mathf.MoveTowards(cc.height, crouchTarg, crouchSpeed);
                }
                else
                {
                    playerInput = Vector3.zero;
                }
                anim.SetFloat("speed", Mathf.Lerp(anim.GetFloat("speed"), playerInput.magnitude, 0.1f));
                if (!OnLadder)
                {
                    playerInput = transform.TransformDirection(playerInput);
                }
                else if (controlsOn)
                {
                    playerInput = cam.transform.TransformDirection(playerInput) + (transform.up*Input.GetAxis("Jump") * ladderSpeed);
                    playerInput.y = Mathf.Clamp(playerInput.y, float.NegativeInfinity, ladderSpeed);
                }

                playerInput.Normalize();
                playerInput = Vector3.MoveTowards(lastMove, playerInput, acceleration);
                lastMove = playerInput;

                if (!OnLadder)
                {
                    slopeSlow = slopeSlowCurve.Evaluate(Mathf.Acos(Vector3.Dot(norm, Vector3.up))*Mathf.Rad2Deg);

                    playerInput.y = -Mathf.Abs((playerInput.x * norm.x + playerInput.z * norm.z) / norm.y);
                }
                else
                {
                    slide = Vector3.zero;
                    dSlide = Vector3.zero;
                    slopeSlow = 1.0f;
                }
                directionModifier = Vector3.Dot(new Vector3(cam.transform.forward.x, 0, cam.transform.forward.z), new Vector3(playerInput.x, 0, playerInput.z));
                directionModifier = Mathf.Lerp(1.0f, backPedalSlow, (directionModifier + 0.5f) / -0.5f);
                playerInput *= speedMax * speedMod * directionModifier * slopeSlow * damageSlow*(0.6f*(crouch?0:1)+0.4f);
                
                if (spaceWentDown & !OnLadder & jumpFlag & ((int)UI_HUDManager.HUDCanvas.huds & 4) > 0 & speedMod > 0)
                {
                    moveForce.y = jumpSpeed * Mathf.Clamp01(Mathf.Cos(Mathf.Clamp(slope-50.0f, 0.0f, 90.0f) * 1.25f * Mathf.Deg2Rad));
                    moveForce.x += Mathf.Sign(norm.x) * jumpSpeed * Mathf.Sin(Mathf.Clamp(slope - 50.0f, 0.0f, 90.0f) * 1.25f * Mathf.Deg2Rad);
                    moveForce.z += Mathf.Sign(norm.z) * jumpSpeed * Mathf.Sin(Mathf.Clamp(slope - 50.0f, 0.0f, 90.0f) * 1.25f * Mathf.Deg2Rad);
                }

            }
            //the rest of the time, calculate gravity and jump as though we're in the air, grant the player much less control over the direction they move
            else if (!cc.isGrounded)
            {
                slide = Vector3.zero;
                dSlide = Vector3.zero;
                Vector3 playerAirMovement = Vector3.zero;
                if (controlsOn)
                {
                    playerAirMovement = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
                }
                playerAirMovement.Normalize();

                

                playerAirMovement = transform.TransformDirection(playerAirMovement);
                playerAirMovement = Vector3.MoveTowards(lastMove, playerAirMovement, acceleration);
                lastMove = playerAirMovement;

                directionModifier = Vector3.Dot(new Vector3(cam.transform.forward.x, 0, cam.transform.forward.z), new Vector3(playerAirMovement.x, 0, playerAirMovement.z));
                directionModifier = Mathf.Lerp(1.0f, backPedalSlow, (directionModifier + 0.5f) / -0.5f);
                playerAirMovement *= speedMax * speedMod * directionModifier / 1.5f * damageSlow;
                playerInput.x = playerAirMovement.x;
                playerInput.z = playerAirMovement.z;

            }
            if (!OnLadder)
            {
                moveForce.y -= gravity * Time.fixedDeltaTime;
            }

            dSlide = Vector3.Lerp(dSlide, slide, 0.1f);
            cc.Move((moveForce + playerInput + dSlide * ((cc.isGrounded ? 1:0)))*Time.fixedDeltaTime);

			}
		if (activePlatform != null) {
			activeGlobalPlatformPoint = transform.position;//updates the player's local position every frame, in case the platform changes in the next frame
			activeLocalPlatformPoint = activePlatform.root.InverseTransformPoint (transform.position);
			activeGlobalPlatformRotation = transform.rotation;
			activeLocalPlatformRotation = Quaternion.Inverse (activePlatform.root.transform.rotation) * transform.rotation;
		}

		twist = Input.GetAxis ("Mouse X") * sensitvity;
        if (Cursor.lockState == CursorLockMode.Locked && !lookOverride && !spectating)
        {
            transform.Rotate(new Vector3(0.0f, twist * Time.fixedDeltaTime, 0.0f));//finally, if player has mouse control, apply player turn to rotation
            anim.SetFloat("sway_hor", Mathf.Lerp(anim.GetFloat("sway_hor"), twist / 1000f, 0.1f));
        }
        spaceWentDown = false;
		gameObject.layer = 17;
	}
    Vector3 dSlide = Vector3.zero;
    void Update() {
		if (!isLocalPlayer)//only local player has control over movement
			return;
        spaceWentDown = spaceWentDown || Input.GetKeyDown(KeyCode.Space);

		if (activePlatform != null) {
			transform.position = activePlatform.root.TransformPoint (activeLocalPlatformPoint);
		}

		if (reloadTimer < reloadTime) {
			reloadTimer += Time.deltaTime;
		}

        if (Input.GetKeyDown("tab") && Cursor.lockState == CursorLockMode.None) {
			menusOff ();
		} else if(Input.GetKeyDown("tab") && Cursor.lockState == CursorLockMode.Locked){
			menusOn ();
		}

        if (GMData.GMDataScript.GameMode == GameModesData.GameModes.ctf && Input.GetKeyDown(KeyCode.V))
        {
            if (spectating)
            {
                releaseControls();
                
            }
            else if (!movementOverride)
            {
                lockControls();
            }
        }

		if (((int)UI_HUDManager.HUDCanvas.huds & 4) > 0) {
			//Movement and Mouse input all parsed to if statements separately
			if (Input.GetKeyDown ("0") && Cursor.lockState == CursorLockMode.Locked && !lookOverride) {
				if (skeleton.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsTag ("idle")) {
					gameObject.GetComponent<playerInventory> ().startEquipLoop (-1);
				}
			}
			if (Input.GetKeyDown ("1") && Cursor.lockState == CursorLockMode.Locked && !lookOverride) {
				if (skeleton.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsTag ("idle")) {
					gameObject.GetComponent<playerInventory> ().startEquipLoop (0);
				}
			}
			if (Input.GetKeyDown ("2") && Cursor.lockState == CursorLockMode.Locked && !lookOverride) {
				if (skeleton.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsTag ("idle")) {
					gameObject.GetComponent<playerInventory> ().startEquipLoop (1);
				}
			}
			if (Input.GetKeyDown ("3") && Cursor.lockState == CursorLockMode.Locked && !lookOverride) {
				if (skeleton.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsTag ("idle")) {
					gameObject.GetComponent<playerInventory> ().startEquipLoop (2);
				}
			}
			if (Input.GetButton ("lmb") && reloadTimer >= reloadTime && activeTool != null && !lookOverride && !Cursor.visible) {
				activeTool.PrimaryAtk ();
			}

			if (Input.GetButton ("rmb") && reloadTimer >= reloadTime && activeTool != null && !lookOverride && !Cursor.visible) {
				activeTool.SecondaryAtk();
			}
		}
	}
	#region menucontrol
	/// <summary>
	/// Turns off the menu openned box, so users cannot interact with the UI
	/// </summary>
	 public void menusOff () {
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		if (menus.mainMenu != null) {
			menus.mainMenu.SetActive (false);
		}
		if (UI_HUDManager.HUDCanvas != null) {
			if (!spectating) {
				UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.hud;
			} else {
				UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;
			}
		}
	}

	/// <summary>
	/// Enables UI control, and sets up the canvas object for 
	/// use by the UI Manager rather than the in game manager
	/// </summary>
	public void menusOn () {
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		if (menus.mainMenu != null) {
			menus.mainMenu.SetActive (true);
		}
		if (UI_HUDManager.HUDCanvas.gameObject != null) {
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.menus;
		}
	}
	#endregion

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        norm = hit.normal;
        Vector2 horizNormal = new Vector2(norm.x, norm.z);
        horizNormal = horizNormal.normalized;

        grad = new Vector3(-horizNormal.x * norm.y, Mathf.Sign(norm.y) * Mathf.Sqrt(norm.x * norm.x + norm.z * norm.z), -horizNormal.y * norm.y);
        slope = 90 - (Mathf.Acos(Vector3.Dot(grad, Vector3.up))) * Mathf.Rad2Deg;
        slide = -grad * slideMag * Mathf.Clamp(slope - slideStart, 0.0f, maxSlide);//scales slide by how far the slope exceeds slideStart, capped at maxSlide
                                                                                //normal is of the terrain, so it is backwards from directional 
        if (slope < 0.0f & slope > -5.0f){
            moveForce.y = Mathf.Clamp(moveForce.y, float.NegativeInfinity, 0.0f);
        }
        if (hit.normal.y > jumpLimit)
        {
            jumpFlag = true;
        }
        else
        {
            jumpFlag = false;
        }
    }

    /// <summary>
    /// A message that lets the server tell a client which ship it has been assigned. Replaced by direct RPCs.
    /// </summary>
    public class newShipToClient : MessageBase
    {
        public GameObject ship;
    }

}
