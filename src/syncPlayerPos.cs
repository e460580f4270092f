/*
 * Sends and replays a player's position and look direction over the network. On the owning side,
 * FixedUpdate builds a snapshot every 0.07 seconds and sends it through commands while the player
 * has no parent. On other sides, setNewState pushes received snapshots into a ten-slot ring.
 * Update then moves the player from the previous slot toward the newest one, extrapolating past it
 * until a newer one arrives, and sets walking and lean on the skeleton.
 */
using UnityEngine;
using UnityEngine.Networking;

public class syncPlayerPos : NetworkBehaviour {

	public float maxExtrap = 30.0f;
	private float timer;

	private Vector3 oldPos;

	public float timeSinceLastUpdate = 0f;
	public float lastPosTime;

	BattlePlayerSync.PlayerState newState;

	BattlePlayerSync.PlayerState[] stateBuffer = new BattlePlayerSync.PlayerState[10];

	private bool freshState = false;

	private int _bufferPosition;
	private float syncInterval = .07f;

	private int bufferPosition {
		get {return _bufferPosition; }
		set {
			// Wraps 10 back to 0, so increments cycle through the ten buffer slots.
			if (value > 9) { 
				_bufferPosition = 0;
			} else {
				_bufferPosition = value;
			}
		}
	}

	float timeZero;
	playercontrol connectedController;

	public bool matchStarted = false;

	void Awake(){
		for(int i = 0; i < 10; i++){
			stateBuffer[i] = new BattlePlayerSync.PlayerState ();
			// Every slot starts with a state tied to the object tagged terrain, so currentState
			// and lastState are non-null before any snapshot arrives.
			stateBuffer [i].relativePlatform = GameObject.FindGameObjectWithTag ("terrain");
		}
	}

	void Start(){
		connectedController = GetComponent<playercontrol>();
	}

	[SerializeField]
	int ping;

	void FixedUpdate(){
		if (hasAuthority & matchStarted) {
			timer += Time.fixedDeltaTime;
			if (timer >= syncInterval) {
				buildState ();

					if (transform.parent == null) {
						GetComponent<commands> ().CallCmdSendPlayerPosV2 (newState);
					}
				timer = 0;
			}
		}
	}

	public Vector3 relativePosition;
	float lastSetLean;

	void Update(){
		if (!hasAuthority) {
//			used for when controlling the other connection's player
			applyState ();
		}
	}

	public void SnapToMostRecent(){
		transform.position = currentState.relativePlatform.transform.TransformPoint (currentState.relativePosition);
		// Storing currentState in the previous slot makes both slots match, so the player holds
		// still at this point until the next snapshot.
		lastState = currentState;
	}

	void applyState(){
		float percentTravelled = 0f;
		if (freshState) {
			// relativePosition was measured against the platform of the state that is now
			// lastState. Rebasing it to the shown spot makes motion continue from there instead of
			// jumping back; the same is done for rotation below.
			lastState.relativePosition = relativePosition;
			if (!isServer) {
				lastPosTime = currentState.getClient2ClientDelay ();
			} else {
				lastPosTime = currentState.getServ2ClientDelay (this.gameObject);
			}
			// Lean is read only when this instance is not both server and client.
			if (!(isServer == true && isClient == true) && connectedController.skeleton != null && connectedController.skeleton.GetComponent<Animator> ().isInitialized) {
				lastSetLean = connectedController.skeleton.GetComponent<Animator> ().GetFloat ("lean");
			}
			lastState.worldRotation = transform.rotation;

			freshState = false;
		}
		timeSinceLastUpdate += Time.deltaTime;
		// At 0.035 seconds after a snapshot, this is 0.5.
		percentTravelled = timeSinceLastUpdate/syncInterval;

		// After one second without a snapshot, the player stays where it is.
		if (timeSinceLastUpdate < 1f & !(currentState == null) && lastState != null) {
			if (currentState.relativePlatform != null && lastState.relativePlatform != null) {
				interpolate (percentTravelled);
				animate ();
			} else {
				// A missing platform parks the player 20 units below the world origin.
				transform.position = Vector3.down * 20f;
			}
			lerpToRot (percentTravelled);
		}
	}

	public void setNewState(BattlePlayerSync.PlayerState newState){
		freshState = true;
		timeSinceLastUpdate = 0;
		// ping is the sum of the two time fields as they arrived.
		ping = newState.timeFromClient + newState.timeFromServer;
		bufferPosition++;
		stateBuffer [bufferPosition] = newState;
	}

	BattlePlayerSync.PlayerState currentState{
		get {return stateBuffer [bufferPosition];}
	}

	BattlePlayerSync.PlayerState lastState{
		get {
			int val = bufferPosition - 1;
			if (val < 0) {
				val = 9;
			}
			return stateBuffer [val];
		 }
		set {
			int val = bufferPosition - 1;
			if (val < 0) {
				val = 9;
			}
			stateBuffer [val] = value;
		}
	}

	void interpolate(float percentTravelled){
			Vector3 lastPosition = lastState.relativePlatform.transform.TransformPoint (lastState.relativePosition);
			Vector3 currentPosition = currentState.relativePlatform.transform.TransformPoint(currentState.relativePosition);
			// Past 1 the lerp extrapolates along the last step. The one-second gate in applyState
			// caps this near 14.3 (1 / 0.07), below maxExtrap's default of 30.
			transform.position = Vector3.LerpUnclamped (lastPosition, currentPosition, Mathf.Clamp (percentTravelled, 0f, maxExtrap));
		relativePosition = currentState.relativePlatform.transform.InverseTransformPoint (transform.position);
	}



	void lerpToRot(float percentTravelled){
		Vector3 euler = currentState.worldRotation.eulerAngles;
		float newLean = euler.x;
		// Maps pitch to a 0..1 lean: x of 85 gives 0, 0 or 360 gives 0.5, and 275 gives 1. Only
		// yaw turns the body.
		if(newLean >= 270){
			newLean = 1 - (newLean-275)/170;
		} else {
			newLean = (85-newLean)/170;
		}
		if (connectedController.skeleton != null) {
			connectedController.skeleton.GetComponent<thirdPersonAnimationManager> ().setLean (Mathf.Lerp (lastSetLean, newLean, percentTravelled));
		}
		Vector3 desRotVec = new Vector3(0f, euler.y, 0f);
		transform.rotation = Quaternion.Slerp (lastState.worldRotation, Quaternion.Euler(desRotVec), percentTravelled);
	}

	void animate(){
		//if we've moved from our current position then we're moving
		if((currentState.relativePlatform.transform.TransformPoint (currentState.relativePosition) - lastState.relativePlatform.transform.TransformPoint (lastState.relativePosition)).magnitude > 0.05f) {
			if (connectedController.skeleton != null) {
				connectedController.skeleton.GetComponent<thirdPersonAnimationManager> ().setWalkingState (true);
			}
		} else if (connectedController.skeleton != null) {
			connectedController.skeleton.GetComponent<thirdPersonAnimationManager> ().setWalkingState (false);
		}
	}

	void buildState(){
		newState = new BattlePlayerSync.PlayerState ();
		if(connectedController.activePlatform != null){
			newState.relativePosition = connectedController.activePlatform.transform.InverseTransformPoint (transform.position);
		} else {
			newState.relativePosition = transform.position;
		}
		if(connectedController.activePlatform != null){
			newState.relativePlatform = connectedController.activePlatform.gameObject;
		}

		newState.timeFromClient = NetworkTransport.GetNetworkTimestamp ();
		// Includes the first child's local rotation, so pitch held on that child is sent too.
		newState.worldRotation = transform.rotation * transform.GetChild(0).localRotation;
	}
}
